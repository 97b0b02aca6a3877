using System;
using System.Collections.Generic;
using System.Collections;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// a collection which represents key-value pair
    /// and the key is unique in this collection
    /// </summary>
    /// <typeparam name="K">type of property key</typeparam>
    /// <typeparam name="V">type of property value</typeparam>
    public class OrderedKeyValueCollection<K, V>
    {
        /// <summary>
        /// create a new instance of a collection of key-value pair
        /// </summary>
        public OrderedKeyValueCollection() 
        {
            m_items = new ArrayList();
            m_itemsmap = new Dictionary<K, int>(5);
        }

        /// <summary>
        /// create a new instance of a collection of key-value pair
        /// with specified initial capacity
        /// </summary>
        /// <param name="capacity">initial capacity</param>
        public OrderedKeyValueCollection(int capacity)
        {
            m_items = new ArrayList();
            // Zero or negative capacity falls back to 5.
            int icapacity = capacity > 0 ? capacity : 5;
            m_itemsmap = new Dictionary<K, int>(icapacity);
        }

        /// <summary>
        /// count of items
        /// </summary>
        public virtual int Count
        {
            get
            {
                return m_items.Count;
            }
        }

        /// <summary>
        /// add value with key
        /// note: this method ignore values with existed key
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="value">value</param>
        public virtual void Add(K key, V value)
        {
            // A duplicate key is ignored silently; the existing value stays, so use the key
            // indexer to replace it.
            if (Contains(key)) return;
            m_items.Add(value);
            // The new value is last, so its index is Count-1.
            m_itemsmap.Add(key, m_items.Count-1);
        }
        
        /// <summary>
        /// append new list to this instance
        /// note: this method ignore values with existed key
        /// </summary>
        /// <param name="newlist">desired list</param>
        public virtual void Append(OrderedKeyValueCollection<K, V> newlist)
        {
            if (newlist == null || newlist.Count == 0) return;
            // Keys come in newlist order, so appended items keep their relative order.
            foreach (K key in newlist.Keys)
            {
                if (!Contains(key))
                {
                    Add(key, newlist[key]);
                }
            }
        }

        /// <summary>
        /// remove the item by key
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>True, if the item removed; else, false</returns>
        public virtual bool Remove(K key)
        {
            // Removal costs O(n): every index above the removed one shifts down. Example: keys
            // a,b,c at 0,1,2; removing b leaves a at 0 and c at 1.
            if (Contains(key))
            {
                int index = m_itemsmap[key];
                m_items.RemoveAt(index);
                m_itemsmap.Remove(key);

                // item's value after index remove one
                Dictionary<K, int> newitemmap = new Dictionary<K, int>();
                foreach (KeyValuePair<K, int> item in m_itemsmap)
                {
                    // if item has index after remove, index--, else save it
                    if (item.Value > index)
                    {
                        newitemmap.Add(item.Key, item.Value - 1);
                    }
                    else
                    {
                        newitemmap.Add(item.Key, item.Value);
                    }                    
                }
                m_itemsmap = newitemmap;
                return true;
            }
            return false;
        }

        /// <summary>
        /// determine whether the key exists in this collection
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>
        /// True, if at least one item match the key
        /// </returns>
        public virtual bool Contains(K key)
        {
            return m_itemsmap.ContainsKey(key);
        }

        /// <summary>
        /// remove all items
        /// </summary>
        public virtual void Clear()
        {
            m_itemsmap.Clear();
            m_items.Clear();
        }

        /// <summary>
        /// the value by the order index
        /// </summary>
        /// <param name="index">index</param>
        /// <returns>value at the index</returns>
        public virtual V this[int index]
        {
            get
            {
                // Out-of-range indexes throw IndexOutOfRangeException rather than
                // ArgumentOutOfRangeException.
                if (index < 0 || index >= Count)
                {
                    throw new IndexOutOfRangeException();
                }
                return (V)m_items[index];
            }
            set
            {
                if (index < 0 || index >= Count)
                {
                    throw new IndexOutOfRangeException();
                }
                m_items[index] = value;
            }
        }

        /// <summary>
        /// the value by the key
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>value associated with the key</returns>
        public virtual V this[K key]
        {
            get
            {
                // An unknown key also throws IndexOutOfRangeException, not KeyNotFoundException.
                if (!Contains(key))
                {
                    throw new IndexOutOfRangeException();
                }
                return (V)m_items[m_itemsmap[key]];
            }
            set
            {
                // Setting through a key only replaces an existing value; it never adds, so new
                // keys must go through Add.
                if (!Contains(key))
                {
                    throw new IndexOutOfRangeException();
                }
                m_items[m_itemsmap[key]] = value;
            }
        }

        /// <summary>
        /// get the index by given key
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>index of the given key</returns>
        public virtual int GetIndex(K key)
        {
            if (!Contains(key))
            {
                throw new IndexOutOfRangeException();
            }
            return m_itemsmap[key];
        }

        /// <summary>
        /// Rebuilds a new list on each call, placing each key at its stored index so keys come out
        /// in insertion order; this relies on the indexes staying 0..Count-1 with no gaps.
        /// </summary>
        public List<K> Keys
        {
            get
            {
                K[] keyvalue = new K[m_itemsmap.Count];
                foreach (KeyValuePair<K, int> item in m_itemsmap)
                {                 
                    keyvalue[item.Value] = item.Key;
                }
                List<K> keys = new List<K>(keyvalue);
                return keys;
            }
        }

        /// <summary>
        /// Returns the internal list itself; adding or removing through it breaks the key-to-index
        /// map.
        /// </summary>
        public ArrayList Values
        {
            get
            {
                return m_items;
            }
        }

        protected ArrayList m_items;
        protected Dictionary<K, int> m_itemsmap;
    }

}
