// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Catalog): a catalog's wall-thickness
// mapping table, the wall thickness a port takes for its size and other matching properties. Each entry is a row of the
// catalog's table WallThicknessMapping (size as NominalDiameter and NominalUnit, the other properties by name).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Catalog
{
    public class WallThicknessMapEntry
    {
        private readonly WallThicknessMappingTable m_table;
        private readonly PnPRow m_row;

        internal WallThicknessMapEntry(WallThicknessMappingTable table, PnPRow row)
        {
            m_table = table;
            m_row = row;
        }

        internal PnPRow Row
        {
            get { return m_row; }
        }

        /// <summary>The entry's row id.</summary>
        public int Id
        {
            get { return m_row.RowId; }
        }

        /// <summary>A property of the entry (a database null when not set); setting one the table lacks adds it to the table.</summary>
        public object this[string name]
        {
            get { return m_row.Table.Columns.Contains(name) ? m_row[name] : DBNull.Value; }
            set
            {
                if (!m_row.Table.Columns.Contains(name))
                    m_row.Table.Columns.Add(new PnPColumn(name, typeof(string), PnPDatabase.MaxStringValueLength));
                m_row[name] = value == null ? DBNull.Value : (object)Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                m_table.Accept();
            }
        }

        public NominalDiameter NominalDiameter
        {
            get
            {
                if (m_row.IsNull(WallThicknessMappingTable.NominalDiameterColumn) || m_row.IsNull(WallThicknessMappingTable.NominalUnitColumn))
                    return NominalDiameter.Null;
                return new NominalDiameter(Convert.ToString(m_row[WallThicknessMappingTable.NominalUnitColumn]),
                    Convert.ToDouble(m_row[WallThicknessMappingTable.NominalDiameterColumn]));
            }
            set
            {
                m_row[WallThicknessMappingTable.NominalDiameterColumn] = value.IsNull ? DBNull.Value : (object)value.Value;
                m_row[WallThicknessMappingTable.NominalUnitColumn] = value.IsNull ? DBNull.Value : (object)value.Units;
                m_table.Accept();
            }
        }

        public void Delete()
        {
            m_row.Delete();
            m_table.Accept();
        }
    }

    /// <summary>A forward-only reader over the entries of the table.</summary>
    public class WallThicknessMappingResults
    {
        private readonly Queue<WallThicknessMapEntry> m_entries;

        internal WallThicknessMappingResults(IEnumerable<WallThicknessMapEntry> entries)
        {
            m_entries = new Queue<WallThicknessMapEntry>(entries);
        }

        /// <summary>The next entry; null after the last one.</summary>
        public WallThicknessMapEntry Next()
        {
            return m_entries.Count == 0 ? null : m_entries.Dequeue();
        }
    }

    public class WallThicknessMappingTable
    {
        internal const string TableName = "WallThicknessMapping";
        internal const string NominalDiameterColumn = "NominalDiameter";
        internal const string NominalUnitColumn = "NominalUnit";
        private readonly PipePartCatalog m_catalog;

        internal WallThicknessMappingTable(PipePartCatalog catalog)
        {
            m_catalog = catalog;
        }

        private PnPTable Table
        {
            get
            {
                PnPDatabase database = m_catalog.Database;
                if (!database.Tables.Contains(TableName))
                {
                    PnPTable table = new PnPTable(TableName);
                    table.Columns.Add(new PnPColumn(NominalDiameterColumn, typeof(double), 0));
                    table.Columns.Add(new PnPColumn(NominalUnitColumn, typeof(string), PnPDatabase.MaxStringValueLength));
                    table.Columns.Add(new PnPColumn("WallThickness", typeof(string), PnPDatabase.MaxStringValueLength));
                    database.Tables.Add(table);
                }
                return database.Tables[TableName];
            }
        }

        internal void Accept()
        {
            if (m_catalog.AutoAccept)
                m_catalog.Database.AcceptChanges();
        }

        /// <summary>The entry's properties: the size (as NominalDiameter) and every other column.</summary>
        public StringCollection PropertyNames
        {
            get
            {
                StringCollection names = new StringCollection();
                foreach (PnPColumn column in Table.Columns)
                {
                    if (column.ColumnName != PnPDatabase.PnPID && column.ColumnName != NominalUnitColumn)
                        names.Add(column.ColumnName);
                }
                return names;
            }
        }

        /// <summary>A new entry, not yet in the table (see Add).</summary>
        public WallThicknessMapEntry NewMapEntry()
        {
            return new WallThicknessMapEntry(this, Table.NewRow());
        }

        public void Add(WallThicknessMapEntry entry)
        {
            Table.Rows.Add(entry.Row);
            Accept();
        }

        public WallThicknessMappingResults Select()
        {
            List<WallThicknessMapEntry> entries = new List<WallThicknessMapEntry>();
            foreach (PnPRow row in Table.Select())
                entries.Add(new WallThicknessMapEntry(this, row));
            return new WallThicknessMappingResults(entries);
        }

        /// <summary>The entry of the id; null when there is none.</summary>
        public WallThicknessMapEntry Find(int id)
        {
            PnPRow row = Table.Rows.Find(id);
            return row == null ? null : new WallThicknessMapEntry(this, row);
        }
    }

    public partial class PipePartCatalog
    {
        private WallThicknessMappingTable m_wallThicknessMappingTable;

        public WallThicknessMappingTable WallThicknessMappingTable
        {
            get { return m_wallThicknessMappingTable ?? (m_wallThicknessMappingTable = new WallThicknessMappingTable(this)); }
        }
    }
}
