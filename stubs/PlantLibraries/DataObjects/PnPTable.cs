// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects): a class table, here a System.Data DataTable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text;

namespace Autodesk.ZenlaTro.DataObjects
{
    /// <summary>
    /// A table (class) of a PnPDatabase. A derived table holds its own columns plus a copy of all
    /// columns of its base table (marked inherited), and keeps a reference to the base table; a row
    /// lives in the table of its most derived class. Selecting from a base table also returns the
    /// rows of its derived tables. Every table has the row id column PnPID as primary key.
    /// </summary>
    public class PnPTable : DataTable
    {
        private PnPTable m_baseTable;
        private bool m_bAbstract;
        private readonly PnPColumnCollection m_columns;
        private readonly PnPColumnCollection m_allColumns;
        private readonly PnPRowCollection m_rows;

        /// <summary>
        /// A root table (no base) with its PnPID key column.
        /// </summary>
        public PnPTable(string name)
            : this(name, null, false)
        {
        }

        /// <summary>
        /// A table derived from baseTable (null for a root table); its rows carry the base table's
        /// columns too. An abstract table takes no rows of its own.
        /// </summary>
        public PnPTable(string name, PnPTable baseTable, bool isAbstract)
            : this(name, baseTable, isAbstract, true)
        {
        }

        private PnPTable(string name, PnPTable baseTable, bool isAbstract, bool bColumns)
            : base(name)
        {
            Locale = CultureInfo.InvariantCulture;
            m_baseTable = baseTable;
            m_bAbstract = isAbstract;
            m_columns = new PnPColumnCollection(this, true);
            m_allColumns = new PnPColumnCollection(this, false);
            m_rows = new PnPRowCollection(this);
            if (!bColumns)
                return;
            if (baseTable == null)
            {
                PnPColumn id = new PnPColumn(PnPDatabase.PnPID, typeof(int), 4);
                id.AllowDBNull = false;
                base.Columns.Add(id);
            }
            else
            {
                foreach (PnPColumn c in baseTable.AllColumns)
                    base.Columns.Add(c.CloneInherited());
            }
            PrimaryKey = new DataColumn[] { base.Columns[PnPDatabase.PnPID] };
        }

        internal static PnPTable CreateEmpty(string name, PnPTable baseTable, bool isAbstract)
        {
            return new PnPTable(name, baseTable, isAbstract, false);
        }

        // A table without key column, for query results.
        internal static PnPTable CreateResultTable(string name)
        {
            return new PnPTable(name, null, false, false);
        }

        public string Name
        {
            get { return TableName; }
        }

        public PnPDatabase Database
        {
            get { return DataSet as PnPDatabase; }
        }

        public PnPTable BaseTable
        {
            get { return m_baseTable; }
        }

        public bool IsAbstract
        {
            get { return m_bAbstract; }
        }

        /// <summary>
        /// Names of the tables directly derived from this one.
        /// </summary>
        public string[] DerivedTables
        {
            get
            {
                List<string> names = new List<string>();
                foreach (PnPTable t in DerivedTableObjects)
                    names.Add(t.Name);
                return names.ToArray();
            }
        }

        internal List<PnPTable> DerivedTableObjects
        {
            get
            {
                List<PnPTable> list = new List<PnPTable>();
                PnPDatabase db = Database;
                if (db != null)
                {
                    foreach (PnPTable t in db.Tables)
                    {
                        if (t.BaseTable == this)
                            list.Add(t);
                    }
                }
                return list;
            }
        }

        // This table and all tables derived from it, depth first.
        internal List<PnPTable> KindTables
        {
            get
            {
                List<PnPTable> list = new List<PnPTable>();
                list.Add(this);
                foreach (PnPTable d in DerivedTableObjects)
                    list.AddRange(d.KindTables);
                return list;
            }
        }

        /// <summary>
        /// True when this table is the named table or derives from it.
        /// </summary>
        public bool IsKindOf(string tableName)
        {
            for (PnPTable t = this; t != null; t = t.BaseTable)
            {
                if (PnPDatabase.CompareIdentifiers(t.Name, tableName) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The columns defined by this table itself (not inherited).
        /// </summary>
        public new PnPColumnCollection Columns
        {
            get { return m_columns; }
        }

        /// <summary>
        /// All columns of this table: its own and the inherited ones.
        /// </summary>
        public PnPColumnCollection AllColumns
        {
            get { return m_allColumns; }
        }

        internal DataColumnCollection BaseColumns
        {
            get { return base.Columns; }
        }

        /// <summary>
        /// The current rows of this class, including those of derived tables.
        /// </summary>
        public new PnPRowCollection Rows
        {
            get { return m_rows; }
        }

        internal DataRowCollection BaseRows
        {
            get { return base.Rows; }
        }

        #region Rows

        /// <summary>
        /// A new row of this table with a fresh database-wide row id; add it with Rows.Add.
        /// </summary>
        public new PnPRow NewRow()
        {
            PnPRow row = NewRowWithoutId();
            PnPDatabase db = Database;
            if (db != null)
                row[PnPDatabase.PnPID] = db.AllocateRowId();
            return row;
        }

        internal PnPRow NewRowWithoutId()
        {
            return (PnPRow)base.NewRow();
        }

        protected override Type GetRowType()
        {
            return typeof(PnPRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new PnPRow(builder);
        }

        // The row with the id in this table only (not derived ones).
        internal PnPRow FindOwnRow(int rowId, bool bIncludeDeleted)
        {
            if (PrimaryKey.Length == 1)
            {
                PnPRow row = base.Rows.Find(rowId) as PnPRow;
                if (row != null || !bIncludeDeleted)
                    return row;
            }
            foreach (DataRow r in base.Rows)
            {
                DataRowVersion v = r.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                if (!bIncludeDeleted && r.RowState == DataRowState.Deleted)
                    continue;
                if (BaseColumns.Contains(PnPDatabase.PnPID) && r[PnPDatabase.PnPID, v] != DBNull.Value && Convert.ToInt32(r[PnPDatabase.PnPID, v]) == rowId)
                    return (PnPRow)r;
            }
            return null;
        }

        public new PnPRow[] Select()
        {
            return Select(null, null);
        }

        /// <summary>
        /// The rows of this class (derived tables included) matching a DataTable.Select filter,
        /// ordered by row id.
        /// </summary>
        public new PnPRow[] Select(string filter)
        {
            return Select(filter, null);
        }

        /// <summary>
        /// As Select(filter), limited to the given row ids (null: no limit).
        /// </summary>
        public PnPRow[] Select(string filter, PnPRowIdArray rowIds)
        {
            return SelectSorted(filter, rowIds, null);
        }

        /// <summary>
        /// As Select(filter, rowIds). bUseCache asks for rows from the row cache instead of the
        /// store; here both are the DataSet, so it changes nothing.
        /// </summary>
        public PnPRow[] Select(string filter, PnPRowIdArray rowIds, bool bUseCache)
        {
            return SelectSorted(filter, rowIds, null);
        }

        internal PnPRow[] SelectSorted(string filter, PnPRowIdArray rowIds, IList<PnPSortItem> sort)
        {
            HashSet<int> ids = null;
            if (rowIds != null)
            {
                ids = new HashSet<int>();
                foreach (int id in rowIds)
                    ids.Add(id);
            }
            List<PnPRow> rows = new List<PnPRow>();
            foreach (PnPTable t in KindTables)
            {
                DataRow[] found = t.BaseSelect(filter);
                foreach (DataRow r in found)
                {
                    PnPRow row = (PnPRow)r;
                    if (ids == null || ids.Contains(row.RowId))
                        rows.Add(row);
                }
            }
            rows.Sort(new RowComparer(sort));
            return rows.ToArray();
        }

        private DataRow[] BaseSelect(string filter)
        {
            return base.Select(string.IsNullOrEmpty(filter) ? null : filter);
        }

        /// <summary>
        /// Ids of the rows of this class that are deleted but not yet accepted.
        /// </summary>
        public PnPRowIdArray SelectDeletedRowIds()
        {
            PnPRowIdArray ids = new PnPRowIdArray();
            foreach (PnPTable t in KindTables)
            {
                foreach (DataRow r in t.BaseRows)
                {
                    if (r.RowState == DataRowState.Deleted)
                        ids.AddLast(((PnPRow)r).RowId);
                }
            }
            return ids;
        }

        /// <summary>
        /// A reusable filter with sort order over this class; run it with Execute.
        /// </summary>
        public PnPSelectFilter PrepareFilter(string filter, List<PnPSortItem> sort)
        {
            return new PnPSelectFilter(this, filter, sort);
        }

        /// <summary>
        /// Re-reads the committed rows of this table from the database file when another writer
        /// changed it; rows with pending changes here are kept.
        /// </summary>
        public void RefreshCachedRows()
        {
            PnPDatabase db = Database;
            if (db != null)
            {
                foreach (PnPTable t in KindTables)
                    db.RefreshTableFromFile(t);
            }
        }

        // Orders rows by the sort items, then by row id.
        private class RowComparer : IComparer<PnPRow>
        {
            private readonly IList<PnPSortItem> m_sort;

            public RowComparer(IList<PnPSortItem> sort)
            {
                m_sort = sort;
            }

            public int Compare(PnPRow a, PnPRow b)
            {
                if (m_sort != null)
                {
                    foreach (PnPSortItem s in m_sort)
                    {
                        int n = CompareValues(a[s.ColumnName], b[s.ColumnName]);
                        if (n != 0)
                            return s.Direction == ListSortDirection.Descending ? -n : n;
                    }
                }
                if (a.Table.BaseColumns.Contains(PnPDatabase.PnPID) && b.Table.BaseColumns.Contains(PnPDatabase.PnPID))
                    return a.RowId.CompareTo(b.RowId);
                return 0;
            }
        }

        internal static int CompareValues(object x, object y)
        {
            bool xNull = x == null || x == DBNull.Value;
            bool yNull = y == null || y == DBNull.Value;
            if (xNull || yNull)
                return xNull == yNull ? 0 : (xNull ? -1 : 1);
            if (x.GetType() == y.GetType() && x is IComparable)
                return ((IComparable)x).CompareTo(y);
            return string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Sets a table attribute; the type names the attribute's value type (e.g. "String").
        /// </summary>
        public void SetTableAttribute(string name, string value, string type)
        {
            ExtendedProperties[name] = value;
            ExtendedProperties[PnPDatabase.AttributeTypePrefix + name] = type;
        }

        /// <summary>
        /// The value of a table attribute, or an empty string when the table does not have it.
        /// </summary>
        public string GetTableAttributeValue(string name)
        {
            object v = ExtendedProperties[name];
            return v == null ? string.Empty : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets an attribute of a column; it is kept on the table that defines the column, so all
        /// derived tables see it. A null value removes it.
        /// </summary>
        public void SetColumnAttribute(string columnName, string name, string value)
        {
            PnPColumn col = DefiningColumn(columnName);
            if (value == null)
                col.ExtendedProperties.Remove(name);
            else
                col.ExtendedProperties[name] = value;
        }

        /// <summary>
        /// The value of a column attribute, or an empty string when the column does not have it.
        /// </summary>
        public string GetColumnAttribute(string columnName, string name)
        {
            PnPColumn col = DefiningColumn(columnName);
            object v = col.ExtendedProperties[name];
            return v == null ? string.Empty : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private PnPColumn DefiningColumn(string columnName)
        {
            if (!base.Columns.Contains(columnName))
                throw new ArgumentException(string.Format("Column '{0}' does not exist in table '{1}'.", columnName, Name));
            PnPTable t = this;
            PnPColumn col = (PnPColumn)base.Columns[columnName];
            while (col.IsInherited && t.BaseTable != null && t.BaseTable.BaseColumns.Contains(columnName))
            {
                t = t.BaseTable;
                col = (PnPColumn)t.BaseColumns[columnName];
            }
            return col;
        }

        #endregion
    }

    /// <summary>
    /// The tables of a PnPDatabase by name.
    /// </summary>
    public class PnPTableCollection : IEnumerable<PnPTable>
    {
        private readonly PnPDatabase m_db;

        internal PnPTableCollection(PnPDatabase db)
        {
            m_db = db;
        }

        public int Count
        {
            get { return m_db.BaseTables.Count; }
        }

        public PnPTable this[string name]
        {
            get
            {
                PnPTable t = m_db.BaseTables[name] as PnPTable;
                if (t == null)
                    throw new ArgumentException(string.Format("Table '{0}' does not exist.", name));
                return t;
            }
        }

        public bool Contains(string name)
        {
            return m_db.BaseTables.Contains(name);
        }

        /// <summary>
        /// Adds a table; a derived table's base table must be in this database already.
        /// </summary>
        public void Add(PnPTable table)
        {
            if (table.BaseTable != null && table.BaseTable.Database != m_db)
                throw new ArgumentException(string.Format("The base table of '{0}' is not in this database.", table.Name));
            m_db.BaseTables.Add(table);
        }

        /// <summary>
        /// Removes a table that no other table derives from.
        /// </summary>
        public void Remove(string name)
        {
            PnPTable t = this[name];
            if (t.DerivedTableObjects.Count > 0)
                throw new InvalidOperationException(string.Format("Table '{0}' has derived tables.", name));
            m_db.BaseTables.Remove(t);
        }

        public IEnumerator<PnPTable> GetEnumerator()
        {
            List<PnPTable> list = new List<PnPTable>();
            foreach (DataTable t in m_db.BaseTables)
                list.Add((PnPTable)t);
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
