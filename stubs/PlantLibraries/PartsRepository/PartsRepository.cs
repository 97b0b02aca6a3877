// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): a spec or catalog file of the data
// layer holding parts (a table per part class) and their ports (table "Port", linked by the part's row id).
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartsRepository
    {
        internal const string PortTableName = "Port";
        internal const string PortPartIdColumn = "PartId";
        internal const string PortIndexColumn = "PortIndex";
        internal const string PortNameProperty = "PortName";
        internal const string PartGuidProperty = "SizeRecordId";
        internal const string ClassNameProperty = "PnPClassName";
        internal const string FamilyIdProperty = "PartFamilyId";
        internal const string ContentDomainProperty = "ContentDomain";
        internal const string CustomSizePropertiesAttribute = "CUSTOMSIZEPROPERTIES";
        internal const string VersionAttribute = "VERSION";
        internal const string NameAttribute = "NAME";

        private readonly PnPDatabase m_database;
        private readonly Dictionary<string, Dictionary<string, List<int>>> m_familyCache = new Dictionary<string, Dictionary<string, List<int>>>(StringComparer.OrdinalIgnoreCase);

        public PartsRepository(PnPDatabase database)
        {
            m_database = database;
            AutoAccept = true;
        }

        public PnPDatabase Database
        {
            get { return m_database; }
        }

        /// <summary>When set, every added or deleted part is accepted into the database at once.</summary>
        public bool AutoAccept { get; set; }

        /// <summary>The name given to the repository; until one is given, its file's name.</summary>
        public string Name
        {
            get
            {
                string name = PortTable.GetTableAttributeValue(NameAttribute);
                if (!string.IsNullOrEmpty(name))
                    return name;
                return string.IsNullOrEmpty(m_database.FileName) ? string.Empty : Path.GetFileNameWithoutExtension(m_database.FileName);
            }
            set { PortTable.SetTableAttribute(NameAttribute, value, "String"); }
        }

        public string Version
        {
            get
            {
                string version = PortTable.GetTableAttributeValue(VersionAttribute);
                return string.IsNullOrEmpty(version) ? "1.0" : version;
            }
        }

        internal PnPTable PortTable
        {
            get
            {
                if (!m_database.Tables.Contains(PortTableName))
                {
                    PnPTable table = new PnPTable(PortTableName);
                    table.Columns.Add(new PnPColumn(PortPartIdColumn, typeof(int), 0));
                    table.Columns.Add(new PnPColumn(PortIndexColumn, typeof(int), 0));
                    table.Columns.Add(new PnPColumn(PortNameProperty, typeof(string), PnPDatabase.MaxStringValueLength));
                    m_database.Tables.Add(table);
                }
                return m_database.Tables[PortTableName];
            }
        }

        private PnPTable ClassTable(string className, bool create)
        {
            if (m_database.Tables.Contains(className))
                return m_database.Tables[className];
            if (!create)
                return null;
            PnPTable table = new PnPTable(className, EngineeringItemsTable, false);
            m_database.Tables.Add(table);
            return table;
        }

        /// <summary>The part object of a row: a catalog's parts are CatalogParts.</summary>
        internal virtual Part NewPartObject(PnPRow row)
        {
            return new Part(this, row);
        }

        internal Part Load(PnPRow row)
        {
            Part part = NewPartObject(row);
            PnPRow[] portRows = PortTable.Select(string.Format("{0} = {1}", PortPartIdColumn, row.RowId));
            Array.Sort(portRows, (a, b) => Convert.ToInt32(a[PortIndexColumn]).CompareTo(Convert.ToInt32(b[PortIndexColumn])));
            foreach (PnPRow portRow in portRows)
                part.Ports.Items.Add(new Port(part, portRow));
            return part;
        }

        /// <summary>A new part of the class, not yet in the repository (see AddPart).</summary>
        public Part NewPart(string className)
        {
            PnPTable table = ClassTable(className, true);
            Part part = NewPartObject(table.NewRow());
            part[ClassNameProperty] = className;
            part.PartGuid = Guid.NewGuid().ToString();
            return part;
        }

        /// <summary>
        /// A new part of the sibling's class with the sibling's values and a new guid, in the given family when one
        /// is named; with copyPorts the sibling's ports are copied too. It is not yet in the repository.
        /// </summary>
        public Part NewPart(Part sibling, string partFamilyId, bool copyPorts)
        {
            Part part = NewPart(sibling.PartType);
            foreach (string name in sibling.PropertyNames)
            {
                if (name != PartGuidProperty)
                    part[name] = sibling[name];
            }
            if (!string.IsNullOrEmpty(partFamilyId))
                part[FamilyIdProperty] = partFamilyId;
            if (copyPorts)
            {
                foreach (Port port in sibling.Ports)
                {
                    Port copy = part.NewPort(port.Name);
                    foreach (string name in port.PropertyNames)
                        copy[name] = port[name];
                    part.Ports.Add(copy);
                }
            }
            return part;
        }

        /// <summary>Stores a new part and its ports.</summary>
        public void AddPart(Part part)
        {
            if (part.IsAttached)
                throw new PartRepositoryException(ErrorStatus.DuplicateKey);
            part.Row.Table.Rows.Add(part.Row);
            for (int i = 0; i < part.Ports.Count; i++)
                StorePort(part, part.Ports[i], i);
            OnPartsChanged(part.PartType);
        }

        internal void StorePort(Part part, Port port, int index)
        {
            port[PortPartIdColumn] = part.Row.RowId;
            port[PortIndexColumn] = index;
            PortTable.Rows.Add(port.Row);
            if (AutoAccept)
                m_database.AcceptChanges();
        }

        internal void OnPartsChanged(string partType)
        {
            ClearFilterCache(partType);
            if (AutoAccept)
                m_database.AcceptChanges();
        }

        /// <summary>The parts of a class that match a data-layer filter ("PnPID = 12", "PartFamilyId = '...'").</summary>
        public PartQueryResults SelectParts(string className, string filter)
        {
            PnPTable table = ClassTable(className, false);
            PnPRow[] rows = table == null ? new PnPRow[0] : table.Select(filter);
            return new PartQueryResults(this, rows);
        }

        /// <summary>The parts of one family of a class, in row order; the row ids of each family are cached per class.</summary>
        public PartQueryResults SelectPartsByFamilyGuid(string className, string partFamilyGuid)
        {
            PnPTable table = ClassTable(className, false);
            if (table == null)
                return new PartQueryResults(this, new PnPRow[0]);
            Dictionary<string, List<int>> families;
            if (!m_familyCache.TryGetValue(className, out families))
            {
                families = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
                foreach (PnPRow row in table.Select())
                {
                    string id = row.IsNull(FamilyIdProperty) ? string.Empty : Convert.ToString(row[FamilyIdProperty]);
                    List<int> ids;
                    if (!families.TryGetValue(id, out ids))
                        families[id] = ids = new List<int>();
                    ids.Add(row.RowId);
                }
                m_familyCache[className] = families;
            }
            List<PnPRow> result = new List<PnPRow>();
            List<int> rowIds;
            if (families.TryGetValue(partFamilyGuid ?? string.Empty, out rowIds))
            {
                foreach (int rowId in rowIds)
                {
                    PnPRow row = table.Rows.Find(rowId);
                    if (row != null)
                        result.Add(row);
                }
            }
            return new PartQueryResults(this, result.ToArray());
        }

        /// <summary>The parts of one family of a class that have the nominal diameter (value and unit).</summary>
        public PartQueryResults SelectPartByFamilyGuidNominalDiameter(string className, string partFamilyGuid, NominalDiameter nd)
        {
            List<PnPRow> rows = new List<PnPRow>();
            PartQueryResults family = SelectPartsByFamilyGuid(className, partFamilyGuid);
            for (Part part = family.NextPart(); part != null; part = family.NextPart())
            {
                if (nd != null && part.NominalDiameter.Value == nd.Value && string.Equals(part.NominalDiameter.Units, nd.Units, StringComparison.OrdinalIgnoreCase))
                    rows.Add(part.Row);
            }
            return new PartQueryResults(this, rows.ToArray());
        }

        /// <summary>Drops what was cached of the class's families.</summary>
        public void ClearFilterCache(string className)
        {
            m_familyCache.Remove(className);
        }

        public void AcceptChanges()
        {
            m_database.AcceptChanges();
        }

        /// <summary>Puts back every row changed since the last accept; cached families are dropped.</summary>
        public void RejectChanges()
        {
            m_database.RejectChanges();
            m_familyCache.Clear();
        }
    }

    /// <summary>A forward-only reader over the parts a query found.</summary>
    public class PartQueryResults : IDisposable
    {
        private readonly PartsRepository m_repository;
        private readonly PnPRow[] m_rows;
        private int m_next;

        internal PartQueryResults(PartsRepository repository, PnPRow[] rows)
        {
            m_repository = repository;
            m_rows = rows;
        }

        public int Count
        {
            get { return m_rows.Length; }
        }

        /// <summary>The next part; null after the last one.</summary>
        public Part NextPart()
        {
            if (m_rows == null || m_next >= m_rows.Length)
                return null;
            return m_repository.Load(m_rows[m_next++]);
        }

        public void Dispose()
        {
            m_next = int.MaxValue;
        }
    }
}
