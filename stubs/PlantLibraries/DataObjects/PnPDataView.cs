// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects): a view over rows of one or more tables with a
// chosen list of columns, and distinct selections of a table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;

namespace Autodesk.ZenlaTro.DataObjects
{
    /// <summary>A read view of rows; each row shows the view's columns in order.</summary>
    public class PnPDataView : IEnumerable
    {
        private readonly List<KeyValuePair<PnPTable, PnPColumn>> m_columns;
        private readonly List<PnPRowView> m_rows = new List<PnPRowView>();

        /// <summary>A view of the given rows showing the given columns (table and column each).</summary>
        public PnPDataView(IEnumerable<KeyValuePair<PnPTable, PnPColumn>> columns, IEnumerable<PnPRow> rows)
        {
            m_columns = new List<KeyValuePair<PnPTable, PnPColumn>>(columns);
            foreach (PnPRow row in rows)
                m_rows.Add(new PnPRowView(this, row));
        }

        /// <summary>A view of the rows of a table (derived tables included) matching the filter, showing the named columns.</summary>
        public PnPDataView(PnPTable table, StringCollection columnNames, string filter)
        {
            m_columns = new List<KeyValuePair<PnPTable, PnPColumn>>();
            foreach (string name in columnNames)
                m_columns.Add(new KeyValuePair<PnPTable, PnPColumn>(table, table.AllColumns[name]));
            foreach (PnPRow row in table.Select(filter))
                m_rows.Add(new PnPRowView(this, row));
        }

        public int Count
        {
            get { return m_rows.Count; }
        }

        public object this[int index]
        {
            get { return m_rows[index]; }
        }

        /// <summary>The view's columns, each with the table it comes from.</summary>
        public List<KeyValuePair<PnPTable, PnPColumn>> DescribeResults()
        {
            return m_columns;
        }

        internal List<KeyValuePair<PnPTable, PnPColumn>> Columns
        {
            get { return m_columns; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_rows.GetEnumerator();
        }
    }

    /// <summary>A row of a view: values by the view's column positions; a column the row's table lacks reads as null.</summary>
    public class PnPRowView
    {
        private readonly PnPDataView m_view;
        private readonly PnPRow m_row;

        internal PnPRowView(PnPDataView view, PnPRow row)
        {
            m_view = view;
            m_row = row;
        }

        public PnPRow Row
        {
            get { return m_row; }
        }

        public object this[int index]
        {
            get
            {
                string name = m_view.Columns[index].Value.Name;
                return m_row.Table.AllColumns.Contains(name) ? m_row[name] : null;
            }
        }
    }

    public static class PnPTableSelectExtensions
    {
        /// <summary>The distinct value combinations of the columns over the rows matching the filter, in row order (sort: null keeps it).</summary>
        public static DataTable SelectDistinct(this PnPTable table, StringCollection columns, string filter, List<PnPSortItem> sort)
        {
            DataTable result = new DataTable(table.Name);
            foreach (string name in columns)
                result.Columns.Add(name, table.AllColumns[name].DataType);
            HashSet<string> seen = new HashSet<string>();
            foreach (PnPRow row in table.SelectSorted(filter, null, sort))
            {
                object[] values = new object[columns.Count];
                for (int i = 0; i < columns.Count; i++)
                    values[i] = row.Table.AllColumns.Contains(columns[i]) ? row[columns[i]] : DBNull.Value;
                if (seen.Add(string.Join("\u0001", Array.ConvertAll(values, v => Convert.ToString(v)))))
                    result.Rows.Add(values);
            }
            return result;
        }
    }
}
