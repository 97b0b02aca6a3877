// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): an ordered collection of items looked up by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// Items keep their insertion order; names are unique and compared ignoring case.
    /// It is an ICollection with an int indexer and Add(T), so XmlSerializer reads and writes it as
    /// a list of T (root element ArrayOfT unless the derived class names it with XmlType).
    /// Lookups scan the list, so renaming an item while it is in the collection stays consistent.
    /// </summary>
    [Serializable]
    public class PnPGenericNamedCollection<T> : ICollection, IEnumerable<T> where T : PnPCollectionItem
    {
        private readonly List<T> m_items = new List<T>();

        public PnPGenericNamedCollection()
        {
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public T this[int index]
        {
            get { return m_items[index]; }
        }

        /// <summary>
        /// Returns null when no item has this name.
        /// </summary>
        public T this[string name]
        {
            get
            {
                int index = IndexOf(name);
                return index < 0 ? null : m_items[index];
            }
        }

        private int IndexOf(string name)
        {
            if (name == null)
            {
                return -1;
            }
            for (int i = 0; i < m_items.Count; i++)
            {
                if (string.Equals(m_items[i].Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool Contains(string name)
        {
            return IndexOf(name) >= 0;
        }

        /// <summary>
        /// Throws for a null item, an item without a name, or a name already in the collection.
        /// </summary>
        public virtual void Add(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (string.IsNullOrEmpty(item.Name))
            {
                throw new ArgumentException("The item has no name.", "item");
            }
            if (IndexOf(item.Name) >= 0)
            {
                throw new ArgumentException(string.Format("An item named '{0}' already exists.", item.Name), "item");
            }
            m_items.Add(item);
        }

        /// <summary>
        /// Removes the item of the same name as the given one. Returns false when there is none.
        /// </summary>
        public virtual bool Remove(T item)
        {
            return item != null && Remove(item.Name);
        }

        public virtual bool Remove(string name)
        {
            int index = IndexOf(name);
            if (index < 0)
            {
                return false;
            }
            m_items.RemoveAt(index);
            return true;
        }

        public virtual void Clear()
        {
            m_items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)m_items).CopyTo(array, index);
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return ((ICollection)m_items).SyncRoot; }
        }
    }
}
