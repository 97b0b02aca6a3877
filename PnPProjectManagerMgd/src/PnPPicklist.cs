using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// A value of a pick list with its description and its row in the pick list values table.
    /// </summary>
    public class PnPPicklistItem
    {
        private string m_value;
        private string m_description;
        private int m_rowId = -1;

        internal PnPPicklistItem(string value, string description)
        {
            m_value = value;
            m_description = description;
        }

        public string Value
        {
            get { return m_value; }
        }

        public string Description
        {
            get { return m_description; }
        }

        /// <summary>
        /// Row id in the pick list values table; -1 for a value that exists only in memory.
        /// </summary>
        public int RowId
        {
            get { return m_rowId; }
            set { m_rowId = value; }
        }

        /// <summary>
        /// Changes the description in memory only; the database row is not touched.
        /// </summary>
        public void SetDescriptionLocal(string description)
        {
            m_description = description;
        }
    }

    /// <summary>
    /// A pick list of the project. Add(value, desc) and Remove write through the project to the
    /// pick list values table; Add(value, desc, true) only fills the list in memory, as done when
    /// the lists are read from the database. Values match ignoring case.
    /// </summary>
    public class PnPPicklist : IEnumerable<PnPPicklistItem>
    {
        private Project m_project;
        private string m_type;
        private string m_name;
        private string m_displayName;
        private bool m_readOnly;
        private int m_rowId;
        private List<PnPPicklistItem> m_items = new List<PnPPicklistItem>();

        public PnPPicklist(Project prj, string type, string name, string displayName, bool readOnly, int rowId)
        {
            m_project = prj;
            m_type = type;
            m_name = name;
            m_displayName = displayName;
            m_readOnly = readOnly;
            m_rowId = rowId;
        }

        protected Project Project
        {
            get { return m_project; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string DisplayName
        {
            get { return m_displayName; }
        }

        /// <summary>
        /// The pick list type, e.g. Project.PicklistRegular or Project.PicklistSymbol.
        /// </summary>
        public string Type
        {
            get { return m_type; }
        }

        public bool IsReadOnly
        {
            get { return m_readOnly; }
        }

        /// <summary>
        /// Row id of the list header in the pick lists table.
        /// </summary>
        public int RowId
        {
            get { return m_rowId; }
            internal set { m_rowId = value; }
        }

        public bool Contains(string value)
        {
            return this[value] != null;
        }

        /// <summary>
        /// The item with this value, or null.
        /// </summary>
        public PnPPicklistItem this[string value]
        {
            get
            {
                foreach (PnPPicklistItem item in m_items)
                {
                    if (string.Compare(item.Value, value, StringComparison.OrdinalIgnoreCase) == 0)
                        return item;
                }
                return null;
            }
        }

        /// <summary>
        /// Adds a value to the list and to the project database.
        /// </summary>
        public PnPPicklistItem Add(string value, string description)
        {
            return Add(value, description, false);
        }

        /// <summary>
        /// With bLocalOnly the value is added in memory only and duplicates are not checked.
        /// Otherwise the value must be new and the list writable; the database row is added
        /// through the project, and its id becomes the item's RowId.
        /// </summary>
        public virtual PnPPicklistItem Add(string value, string description, bool bLocalOnly)
        {
            if (bLocalOnly)
            {
                PnPPicklistItem local = new PnPPicklistItem(value, description);
                m_items.Add(local);
                return local;
            }

            CheckWritable();
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("A pick list value cannot be empty.");
            if (Contains(value))
                throw new ArgumentException(string.Format("The value '{0}' is already in the pick list '{1}'.", value, m_name));
            int rowId = m_project.AddPickListValue(m_name, value, description);
            if (rowId < 0)
                throw new InvalidOperationException(string.Format("The value '{0}' could not be added to the pick list '{1}'.", value, m_name));
            PnPPicklistItem item = Add(value, description, true);
            item.RowId = rowId;
            return item;
        }

        /// <summary>
        /// Removes the value from the list and its row from the project database; false when the
        /// value is unknown or its row cannot be removed.
        /// </summary>
        public virtual bool Remove(string value)
        {
            PnPPicklistItem item = this[value];
            if (item == null)
                return false;
            CheckWritable();
            if (!m_project.RemovePickListValue(item.RowId))
                return false;
            m_items.Remove(item);
            return true;
        }

        protected void CheckWritable()
        {
            if (m_readOnly)
                throw new InvalidOperationException(string.Format("The pick list '{0}' is read-only.", m_name));
        }

        public IEnumerator<PnPPicklistItem> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The pick lists of a project, matched by name ignoring case. Add(name, displayName) and
    /// Remove go through the project to the pick lists tables.
    /// </summary>
    public class PnPPicklistCollection : IEnumerable<PnPPicklist>
    {
        private Project m_project;
        private List<PnPPicklist> m_lists = new List<PnPPicklist>();

        public PnPPicklistCollection(Project prj)
        {
            m_project = prj;
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        /// <summary>
        /// The list with this name, or null.
        /// </summary>
        public PnPPicklist this[string name]
        {
            get
            {
                foreach (PnPPicklist list in m_lists)
                {
                    if (string.Compare(list.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        return list;
                }
                return null;
            }
        }

        /// <summary>
        /// Adds a list object. Unless bLocalOnly, its header row is added to the database first
        /// and its RowId set from it.
        /// </summary>
        public void Add(PnPPicklist list, bool bLocalOnly)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            if (!bLocalOnly)
            {
                int rowId = m_project.AddPicklist(list.Name, list.DisplayName, list.Type);
                if (rowId < 0)
                    throw new ArgumentException(string.Format("The pick list '{0}' could not be added.", list.Name));
                list.RowId = rowId;
            }
            m_lists.Add(list);
        }

        /// <summary>
        /// Creates a new regular pick list in the project database and returns it.
        /// </summary>
        public PnPPicklist Add(string name, string displayName)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A pick list name is required.");
            int rowId = m_project.AddPicklist(name, displayName, Project.PicklistRegular);
            if (rowId < 0)
                throw new ArgumentException(string.Format("The pick list '{0}' could not be added.", name));
            PnPPicklist list = null;
            PicklistProvider provider = m_project.PicklistProvidersManager.Find(Project.PicklistRegular);
            if (provider != null)
                list = provider.CreateInstance(Project.PicklistRegular, name, displayName, false, rowId);
            if (list == null)
                list = new PnPPicklist(m_project, Project.PicklistRegular, name, displayName, false, rowId);
            m_lists.Add(list);
            return list;
        }

        /// <summary>
        /// Removes the list and its values from the project database; false when unknown.
        /// </summary>
        public bool Remove(string name)
        {
            PnPPicklist list = this[name];
            if (list == null)
                return false;
            if (!m_project.RemovePickList(name))
                return false;
            m_lists.Remove(list);
            return true;
        }

        public IEnumerator<PnPPicklist> GetEnumerator()
        {
            return m_lists.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
