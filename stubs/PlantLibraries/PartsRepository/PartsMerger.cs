// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): the parts of two repositories (a
// spec's and its catalog's) compared column by column, matched by a key column of each, and the differences written
// into one of them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>The source the differences are written into.</summary>
    public enum CompareTarget
    {
        PartSource1,
        PartSource2
    }

    /// <summary>The parts of a class of a repository to compare, the key column they are matched by and the columns compared.</summary>
    public class RepositoryPartsSource
    {
        public RepositoryPartsSource(PartsRepository repository, string className, string keyColumn, bool readOnly, StringCollection columns)
        {
            Repository = repository;
            ClassName = className;
            KeyColumn = keyColumn;
            ReadOnly = readOnly;
            Columns = columns;
        }

        public PartsRepository Repository { get; private set; }

        public string ClassName { get; private set; }

        public string KeyColumn { get; private set; }

        /// <summary>A source that differences are never written into.</summary>
        public bool ReadOnly { get; private set; }

        public StringCollection Columns { get; private set; }

        /// <summary>Only these rows of the class (all of them when not set).</summary>
        public PnPRowIdArray PartIds { get; set; }

        /// <summary>Only the rows the filter selects (all of them when empty).</summary>
        public string PartsFilter { get; set; }

        internal PnPRow[] SelectRows()
        {
            PnPTable table = Repository.GetPartTable(ClassName);
            return table == null ? new PnPRow[0] : table.Select(PartsFilter, PartIds);
        }
    }

    /// <summary>A column whose value differs between a part of source 1 and its match in source 2.</summary>
    public class ColumnValueDifference
    {
        public ColumnValueDifference(int partId1, int partId2, string columnName, object value1, object value2)
        {
            PartId1 = partId1;
            PartId2 = partId2;
            ColumnName = columnName;
            Value1 = value1;
            Value2 = value2;
        }

        public int PartId1 { get; private set; }
        public int PartId2 { get; private set; }
        public string ColumnName { get; private set; }
        public object Value1 { get; private set; }
        public object Value2 { get; private set; }
    }

    public class PartsMerger
    {
        private readonly RepositoryPartsSource m_source1;
        private readonly RepositoryPartsSource m_source2;

        public PartsMerger(RepositoryPartsSource source1, RepositoryPartsSource source2)
        {
            m_source1 = source1;
            m_source2 = source2;
        }

        private static string Text(object value)
        {
            return value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The differences of every part of source 1 that has a match in source 2 (the same key value), in the
        /// compared columns that both parts have.
        /// </summary>
        public ColumnValueDifference[] ComparePartsDeep()
        {
            Dictionary<string, PnPRow> matches = new Dictionary<string, PnPRow>(StringComparer.OrdinalIgnoreCase);
            foreach (PnPRow row in m_source2.SelectRows())
            {
                string key = row.Table.AllColumns.Contains(m_source2.KeyColumn) ? Text(row[m_source2.KeyColumn]) : string.Empty;
                if (key.Length > 0 && !matches.ContainsKey(key))
                    matches.Add(key, row);
            }
            List<ColumnValueDifference> differences = new List<ColumnValueDifference>();
            foreach (PnPRow row1 in m_source1.SelectRows())
            {
                PnPRow row2;
                if (!row1.Table.AllColumns.Contains(m_source1.KeyColumn) || !matches.TryGetValue(Text(row1[m_source1.KeyColumn]), out row2))
                    continue;
                foreach (string column in m_source1.Columns)
                {
                    if (!row1.Table.AllColumns.Contains(column) || !row2.Table.AllColumns.Contains(column))
                        continue;
                    if (Text(row1[column]) != Text(row2[column]))
                        differences.Add(new ColumnValueDifference(row1.RowId, row2.RowId, column, row1[column], row2[column]));
                }
            }
            return differences.ToArray();
        }

        /// <summary>Writes the other source's values of the differences into the target source's parts.</summary>
        public void MergeDifferences(ColumnValueDifference[] differences, CompareTarget target)
        {
            RepositoryPartsSource to = target == CompareTarget.PartSource1 ? m_source1 : m_source2;
            if (to.ReadOnly)
                throw new InvalidOperationException(to.ClassName + " of " + to.Repository.Name + " is read-only");
            foreach (ColumnValueDifference difference in differences)
            {
                PnPRow row = to.Repository.Database.GetRow(target == CompareTarget.PartSource1 ? difference.PartId1 : difference.PartId2);
                if (row != null)
                    row[difference.ColumnName] = target == CompareTarget.PartSource1 ? difference.Value2 : difference.Value1;
            }
            if (to.Repository.AutoAccept)
                to.Repository.AcceptChanges();
        }
    }
}
