// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects): a table column, here a System.Data DataColumn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Autodesk.ZenlaTro.DataObjects
{
    /// <summary>
    /// A column of a PnPTable. Its attributes are the DataColumn's extended properties, so they are
    /// saved with the database file.
    /// </summary>
    public class PnPColumn : DataColumn
    {
        private bool m_bInherited;

        /// <summary>
        /// A column of the given type; length is the maximum length of a string column.
        /// </summary>
        public PnPColumn(string name, Type type, int length)
            : base(name, type)
        {
            if (type == typeof(string) && length > 0)
                MaxLength = length;
        }

        public string Name
        {
            get { return ColumnName; }
        }

        public new PnPTable Table
        {
            get { return base.Table as PnPTable; }
        }

        public bool IsUnique
        {
            get { return Unique; }
            set { Unique = value; }
        }

        // True for the copy of a base table's column in a derived table.
        internal bool IsInherited
        {
            get { return m_bInherited; }
            set { m_bInherited = value; }
        }

        internal PnPColumn CloneInherited()
        {
            PnPColumn c = new PnPColumn(ColumnName, DataType, MaxLength);
            c.AllowDBNull = AllowDBNull;
            c.DefaultValue = DefaultValue;
            c.m_bInherited = true;
            return c;
        }
    }

    /// <summary>
    /// The columns of a table: either its own columns or all of them (inherited included).
    /// Adding or removing a column reaches every derived table too.
    /// </summary>
    public class PnPColumnCollection : IEnumerable<PnPColumn>
    {
        private readonly PnPTable m_table;
        private readonly bool m_bOwnOnly;

        internal PnPColumnCollection(PnPTable table, bool bOwnOnly)
        {
            m_table = table;
            m_bOwnOnly = bOwnOnly;
        }

        public int Count
        {
            get
            {
                int n = 0;
                foreach (PnPColumn c in this)
                    n++;
                return n;
            }
        }

        public PnPColumn this[string name]
        {
            get
            {
                if (!Contains(name))
                    throw new ArgumentException(string.Format("Column '{0}' does not exist in table '{1}'.", name, m_table.Name));
                return (PnPColumn)m_table.BaseColumns[name];
            }
        }

        public bool Contains(string name)
        {
            if (!m_table.BaseColumns.Contains(name))
                return false;
            PnPColumn c = m_table.BaseColumns[name] as PnPColumn;
            return !m_bOwnOnly || c == null || !c.IsInherited;
        }

        /// <summary>
        /// Adds a column defined by this table; derived tables get an inherited copy.
        /// </summary>
        public void Add(PnPColumn column)
        {
            foreach (PnPTable t in m_table.KindTables)
            {
                if (t.BaseColumns.Contains(column.ColumnName))
                    throw new DuplicateNameException(string.Format("Column '{0}' already exists in table '{1}'.", column.ColumnName, t.Name));
            }
            m_table.BaseColumns.Add(column);
            foreach (PnPTable t in m_table.KindTables)
            {
                if (t != m_table)
                    t.BaseColumns.Add(column.CloneInherited());
            }
        }

        /// <summary>
        /// Removes a column defined by this table, from this table and all derived tables.
        /// </summary>
        public void Remove(string name)
        {
            PnPColumn c = m_table.BaseColumns[name] as PnPColumn;
            if (c == null || c.IsInherited || name == PnPDatabase.PnPID)
                throw new ArgumentException(string.Format("Column '{0}' is not a removable column of table '{1}'.", name, m_table.Name));
            foreach (PnPTable t in m_table.KindTables)
                t.BaseColumns.Remove(name);
        }

        public IEnumerator<PnPColumn> GetEnumerator()
        {
            List<PnPColumn> list = new List<PnPColumn>();
            foreach (DataColumn dc in m_table.BaseColumns)
            {
                PnPColumn c = dc as PnPColumn;
                if (c != null && (!m_bOwnOnly || !c.IsInherited))
                    list.Add(c);
            }
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
