// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects): rows and row ids, here System.Data DataRows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace Autodesk.ZenlaTro.DataObjects
{
    /// <summary>
    /// A row of a PnPTable; RowId is its database-wide id (column PnPID).
    /// </summary>
    public class PnPRow : DataRow
    {
        protected internal PnPRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        /// <summary>
        /// The row id; a deleted row still reports the id it had.
        /// </summary>
        public int RowId
        {
            get
            {
                DataRowVersion v = RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
                object id = this[PnPDatabase.PnPID, v];
                return id == DBNull.Value ? -1 : Convert.ToInt32(id);
            }
        }

        public new PnPTable Table
        {
            get { return (PnPTable)base.Table; }
        }
    }

    /// <summary>
    /// The current rows of a table's class (derived tables included); Find looks a row up by id.
    /// </summary>
    public class PnPRowCollection : IEnumerable<PnPRow>
    {
        private readonly PnPTable m_table;

        internal PnPRowCollection(PnPTable table)
        {
            m_table = table;
        }

        public int Count
        {
            get { return m_table.Select().Length; }
        }

        /// <summary>
        /// Adds a row made by NewRow of this table. A row without id gets one now.
        /// </summary>
        public void Add(PnPRow row)
        {
            if (m_table.IsAbstract)
                throw new InvalidOperationException(string.Format("Table '{0}' is abstract and takes no rows.", m_table.Name));
            if (row.IsNull(PnPDatabase.PnPID) && m_table.Database != null)
                row[PnPDatabase.PnPID] = m_table.Database.AllocateRowId();
            m_table.BaseRows.Add(row);
        }

        /// <summary>Deletes the row (it goes when changes are accepted).</summary>
        public void Remove(PnPRow row)
        {
            row.Delete();
        }

        /// <summary>
        /// The current row with the id in this table or a derived one; null when there is none.
        /// </summary>
        public PnPRow Find(int rowId)
        {
            foreach (PnPTable t in m_table.KindTables)
            {
                PnPRow row = t.FindOwnRow(rowId, false);
                if (row != null)
                    return row;
            }
            return null;
        }

        public IEnumerator<PnPRow> GetEnumerator()
        {
            return ((IEnumerable<PnPRow>)m_table.Select()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// An ordered list of row ids.
    /// </summary>
    public class PnPRowIdArray : IEnumerable<int>
    {
        private readonly List<int> m_ids = new List<int>();

        public int Count
        {
            get { return m_ids.Count; }
        }

        public int this[int index]
        {
            get { return m_ids[index]; }
        }

        public void AddLast(int rowId)
        {
            m_ids.Add(rowId);
        }

        public bool Contains(int rowId)
        {
            return m_ids.Contains(rowId);
        }

        public IEnumerator<int> GetEnumerator()
        {
            return m_ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PnPSortItem
    {
        private readonly string m_column;
        private readonly ListSortDirection m_direction;

        public PnPSortItem(string columnName, ListSortDirection direction)
        {
            m_column = columnName;
            m_direction = direction;
        }

        public string ColumnName
        {
            get { return m_column; }
        }

        public ListSortDirection Direction
        {
            get { return m_direction; }
        }
    }

    /// <summary>
    /// A filter and sort order prepared over a table's class.
    /// </summary>
    public class PnPSelectFilter
    {
        private readonly PnPTable m_table;
        private readonly string m_filter;
        private readonly List<PnPSortItem> m_sort;

        internal PnPSelectFilter(PnPTable table, string filter, List<PnPSortItem> sort)
        {
            m_table = table;
            m_filter = filter;
            m_sort = sort;
        }

        public PnPRow[] Execute()
        {
            return m_table.SelectSorted(m_filter, null, m_sort);
        }
    }
}
