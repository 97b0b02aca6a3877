// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects): queries over one table or joined tables, run on the DataSet.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;

namespace Autodesk.ZenlaTro.DataObjects
{
    public enum JoinType
    {
        Inner,
        LeftOuter
    }

    /// <summary>
    /// What a query reads from: a table or a join of two specifications.
    /// </summary>
    public abstract class PnPQuerySpecification
    {
        // Each result is one row per table taking part (null for the missing side of an outer join),
        // in the order the tables appear in the specification.
        internal abstract List<PnPRow[]> Evaluate(PnPDatabase db, List<string> tableNames);
    }

    /// <summary>
    /// The rows of a table's class, optionally limited by a DataTable.Select filter.
    /// </summary>
    public class PnPTableQuerySpecification : PnPQuerySpecification
    {
        private readonly string m_table;
        private readonly string m_filter;

        public PnPTableQuerySpecification(string tableName, string filter)
        {
            m_table = tableName;
            m_filter = filter;
        }

        public string TableName
        {
            get { return m_table; }
        }

        internal override List<PnPRow[]> Evaluate(PnPDatabase db, List<string> tableNames)
        {
            tableNames.Add(m_table);
            List<PnPRow[]> res = new List<PnPRow[]>();
            foreach (PnPRow r in db.Tables[m_table].Select(m_filter))
                res.Add(new PnPRow[] { r });
            return res;
        }
    }

    public abstract class PnPJoinQuerySpecification : PnPQuerySpecification
    {
        private readonly JoinType m_type;
        private readonly PnPQuerySpecification m_left;
        private readonly PnPQuerySpecification m_right;

        protected PnPJoinQuerySpecification(JoinType type, PnPQuerySpecification left, PnPQuerySpecification right)
        {
            m_type = type;
            m_left = left;
            m_right = right;
        }

        public JoinType JoinType
        {
            get { return m_type; }
        }

        internal override List<PnPRow[]> Evaluate(PnPDatabase db, List<string> tableNames)
        {
            List<PnPRow[]> left = m_left.Evaluate(db, tableNames);
            int nLeft = tableNames.Count;
            List<PnPRow[]> right = m_right.Evaluate(db, tableNames);
            int nRight = tableNames.Count - nLeft;
            List<string> leftNames = tableNames.GetRange(0, nLeft);
            List<string> rightNames = tableNames.GetRange(nLeft, nRight);
            List<PnPRow[]> res = new List<PnPRow[]>();
            foreach (PnPRow[] l in left)
            {
                bool bMatched = false;
                foreach (PnPRow[] r in right)
                {
                    if (!Matches(l, leftNames, r, rightNames))
                        continue;
                    bMatched = true;
                    PnPRow[] both = new PnPRow[nLeft + nRight];
                    l.CopyTo(both, 0);
                    r.CopyTo(both, nLeft);
                    res.Add(both);
                }
                if (!bMatched && m_type == JoinType.LeftOuter)
                {
                    PnPRow[] both = new PnPRow[nLeft + nRight];
                    l.CopyTo(both, 0);
                    res.Add(both);
                }
            }
            return res;
        }

        protected abstract bool Matches(PnPRow[] left, List<string> leftNames, PnPRow[] right, List<string> rightNames);
    }

    /// <summary>
    /// Joins where each left column equals the right column at the same position.
    /// </summary>
    public class PnPEqualJoinQuerySpecification : PnPJoinQuerySpecification
    {
        private readonly StringCollection m_leftColumns;
        private readonly StringCollection m_rightColumns;

        public PnPEqualJoinQuerySpecification(JoinType type, StringCollection leftColumns, StringCollection rightColumns,
            PnPQuerySpecification left, PnPQuerySpecification right)
            : base(type, left, right)
        {
            if (leftColumns == null || rightColumns == null || leftColumns.Count != rightColumns.Count || leftColumns.Count == 0)
                throw new ArgumentException("An equal join needs the same number of left and right columns.");
            m_leftColumns = leftColumns;
            m_rightColumns = rightColumns;
        }

        protected override bool Matches(PnPRow[] left, List<string> leftNames, PnPRow[] right, List<string> rightNames)
        {
            for (int i = 0; i < m_leftColumns.Count; i++)
            {
                object lv = PnPQuery.Resolve(left, leftNames, m_leftColumns[i]);
                object rv = PnPQuery.Resolve(right, rightNames, m_rightColumns[i]);
                if (lv == DBNull.Value || rv == DBNull.Value || PnPTable.CompareValues(ToComparable(lv, rv), ToComparable(rv, lv)) != 0)
                    return false;
            }
            return true;
        }

        // Compares numbers of different types (e.g. int id and long id column) by value.
        private static object ToComparable(object v, object other)
        {
            if (v.GetType() != other.GetType() && v is IConvertible && other is IConvertible && IsNumber(v) && IsNumber(other))
                return Convert.ToDecimal(v);
            return v;
        }

        private static bool IsNumber(object v)
        {
            return v is int || v is long || v is short || v is decimal || v is double || v is float;
        }
    }

    /// <summary>
    /// The columns to return (plain names or Table.Column), the source, an optional filter over
    /// the result columns and the sort order.
    /// </summary>
    public class PnPQueryDefinition
    {
        private readonly StringCollection m_columns;
        private readonly PnPQuerySpecification m_spec;
        private readonly string m_filter;
        private readonly List<PnPSortItem> m_sort;

        public PnPQueryDefinition(StringCollection selectColumns, PnPQuerySpecification specification, string filter, List<PnPSortItem> sort)
        {
            m_columns = selectColumns;
            m_spec = specification;
            m_filter = filter;
            m_sort = sort;
        }

        public StringCollection SelectColumns
        {
            get { return m_columns; }
        }

        public PnPQuerySpecification Specification
        {
            get { return m_spec; }
        }

        public string Filter
        {
            get { return m_filter; }
        }

        public List<PnPSortItem> Sort
        {
            get { return m_sort; }
        }
    }

    /// <summary>
    /// Runs a query definition on a database. Result rows have one column per selected name; a
    /// plain name is taken from the first table (in join order) that has the column.
    /// </summary>
    public class PnPQuery
    {
        private readonly PnPDatabase m_db;
        private readonly PnPQueryDefinition m_def;

        public PnPQuery(PnPDatabase db, PnPQueryDefinition definition)
        {
            m_db = db;
            m_def = definition;
        }

        public PnPQueryResults Execute()
        {
            List<string> tableNames = new List<string>();
            List<PnPRow[]> tuples = m_def.Specification.Evaluate(m_db, tableNames);

            PnPTable result = PnPTable.CreateResultTable("PnPQueryResults");
            foreach (string name in m_def.SelectColumns)
            {
                Type t = ColumnType(tableNames, name);
                result.BaseColumns.Add(new PnPColumn(name, t, -1));
            }
            result.BeginLoadData();
            foreach (PnPRow[] tuple in tuples)
            {
                PnPRow row = result.NewRowWithoutId();
                foreach (string name in m_def.SelectColumns)
                    row[name] = Resolve(tuple, tableNames, name);
                result.BaseRows.Add(row);
            }
            result.EndLoadData();
            result.AcceptChanges();

            List<PnPRow> rows = new List<PnPRow>();
            foreach (DataRow r in result.Select(string.IsNullOrEmpty(m_def.Filter) ? null : m_def.Filter, SortExpression()))
                rows.Add((PnPRow)r);
            return new PnPQueryResults(rows);
        }

        private string SortExpression()
        {
            if (m_def.Sort == null || m_def.Sort.Count == 0)
                return null;
            List<string> parts = new List<string>();
            foreach (PnPSortItem s in m_def.Sort)
            {
                parts.Add(PnPDatabase.ToSQLIdentifier(s.ColumnName) +
                    (s.Direction == System.ComponentModel.ListSortDirection.Descending ? " DESC" : " ASC"));
            }
            return string.Join(", ", parts.ToArray());
        }

        private Type ColumnType(List<string> tableNames, string name)
        {
            string table;
            string column;
            Split(name, out table, out column);
            foreach (string tn in tableNames)
            {
                if (table != null && PnPDatabase.CompareIdentifiers(tn, table) != 0)
                    continue;
                PnPTable t = m_db.Tables[tn];
                if (t.AllColumns.Contains(column))
                    return t.AllColumns[column].DataType;
            }
            throw new ArgumentException(string.Format("The query has no column '{0}'.", name));
        }

        private static void Split(string name, out string table, out string column)
        {
            int dot = name.LastIndexOf('.');
            table = dot > 0 ? name.Substring(0, dot) : null;
            column = dot > 0 ? name.Substring(dot + 1) : name;
        }

        // The value of a plain or table-qualified column in a tuple; DBNull for an outer join's
        // missing side.
        internal static object Resolve(PnPRow[] tuple, List<string> tableNames, string name)
        {
            string table;
            string column;
            Split(name, out table, out column);
            for (int i = 0; i < tableNames.Count; i++)
            {
                if (table != null && PnPDatabase.CompareIdentifiers(tableNames[i], table) != 0)
                    continue;
                PnPRow r = tuple[i];
                if (r == null)
                {
                    if (table != null)
                        return DBNull.Value;
                    continue;
                }
                if (r.Table.AllColumns.Contains(column))
                    return r[column];
                if (table != null)
                    break;
            }
            return DBNull.Value;
        }
    }

    /// <summary>
    /// Query result rows, read forward with Next and CurrentRow.
    /// </summary>
    public class PnPQueryResults
    {
        private List<PnPRow> m_rows;
        private int m_pos = -1;

        internal PnPQueryResults(List<PnPRow> rows)
        {
            m_rows = rows;
        }

        public int Count
        {
            get { return m_rows == null ? 0 : m_rows.Count; }
        }

        public bool Next()
        {
            if (m_rows == null || m_pos + 1 >= m_rows.Count)
                return false;
            m_pos++;
            return true;
        }

        public PnPRow CurrentRow
        {
            get
            {
                if (m_rows == null || m_pos < 0 || m_pos >= m_rows.Count)
                    throw new InvalidOperationException("No current row: call Next first.");
                return m_rows[m_pos];
            }
        }

        public void Close()
        {
            m_rows = null;
        }
    }
}
