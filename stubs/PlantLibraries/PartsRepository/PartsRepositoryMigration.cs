// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): what a migration into a spec or catalog
// uses: new part properties, finding a part by its guid, the valve-actuator map and closing the repository.
using System;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>A row of the ValveActuatorMap table: the actuator size used for a valve family's sizes in a range.</summary>
    public class ValveActuatorMapEntry
    {
        public NominalDiameter NdFrom { get; set; }
        public NominalDiameter NdTo { get; set; }
        public Guid ActuatorSizeRecordId { get; set; }
        /// <summary>The valve (body) family the entry maps (the row's ValvePartFamilyId).</summary>
        public Guid ValveBodyFamilyId { get; set; }
    }

    public partial class PartsRepository
    {
        /// <summary>Adds a property (a column) to a part class and so to the classes below it.</summary>
        public void AddPartProperty(string className, PartProperty property)
        {
            PnPTable table = GetPartTable(className) ?? ClassTable(className, true);
            if (table.AllColumns.Contains(property.Name))
                throw new PartRepositoryException(ErrorStatus.DuplicateKey);
            int length = property.Type == typeof(string) ? (property.Length > 0 ? property.Length : PnPDatabase.MaxStringValueLength) : 0;
            PnPColumn column = new PnPColumn(property.Name, property.Type, length);
            if (property.DefaultValue != null)
                column.DefaultValue = property.DefaultValue;
            table.Columns.Add(column);
            if (!string.IsNullOrEmpty(property.DisplayName) && property.DisplayName != property.Name)
                table.SetColumnAttribute(property.Name, PnPDatabase.DisplayNameAttribute, property.DisplayName);
            foreach (KeyValuePair<string, string> attribute in property.Attributes)
                table.SetColumnAttribute(property.Name, attribute.Key, attribute.Value);
        }

        /// <summary>Removes a property (a column) from the part class that holds it.</summary>
        public void RemovePartProperty(string className, string propertyName)
        {
            PnPTable table = GetPartTable(className);
            if (table == null || !table.Columns.Contains(propertyName))
                throw new PartRepositoryException(ErrorStatus.NotFound);
            table.Columns.Remove(propertyName);
        }

        /// <summary>Properties are read from the class's columns on each call, so no description is kept to drop.</summary>
        public void ClearPartPropertyCache(string className)
        {
        }

        /// <summary>The part of the guid (its size record id); null when there is none.</summary>
        public Part FindPart(string partGuid)
        {
            if (string.IsNullOrEmpty(partGuid))
                return null;
            PnPRow[] rows = EngineeringItemsTable.Select(string.Format("{0} = {1}", PartGuidProperty, PnPDatabase.ToSQLLiteral(partGuid)));
            if (rows.Length == 0)
                return null;
            PnPRow row = m_database.GetRow(rows[0].RowId);
            return row == null ? null : Load(row);
        }

        internal const string ValveActuatorMapTableName = "ValveActuatorMap";

        /// <summary>The valve-actuator map is in the schema of every spec and catalog: it has its columns before its first row.</summary>
        private PnPTable ValveActuatorMapTable
        {
            get
            {
                PnPTable table = ClassTable(ValveActuatorMapTableName, true);
                foreach (string name in new[] { "ValvePartFamilyId", "ActuatorPartSizeId", "NominalUnit", "ValveNominalDiameterFrom", "ValveNominalDiameterTo" })
                {
                    Type type = name.StartsWith("ValveNominal") ? typeof(double) : typeof(string);
                    if (!table.AllColumns.Contains(name))
                        table.Columns.Add(new PnPColumn(name, type, type == typeof(string) ? PnPDatabase.MaxStringValueLength : 0));
                }
                return table;
            }
        }

        /// <summary>All ValveActuatorMap rows.</summary>
        public ValveActuatorMapEntry[] SelectValveActuatorMapEntries()
        {
            return SelectValveActuatorMapEntries(null);
        }

        // The actuator of a map row; the empty guid when the row names none.
        private static Guid ActuatorId(PnPRow row)
        {
            Guid id;
            return Guid.TryParse(Convert.ToString(row["ActuatorPartSizeId"]), out id) ? id : Guid.Empty;
        }

        /// <summary>The part of the guid; null when there is none.</summary>
        public Part FindPart(Guid partGuid)
        {
            return FindPart(partGuid.ToString());
        }

        /// <summary>The part of the row id; null when there is none.</summary>
        public Part FindPart(int partId)
        {
            PnPRow row = m_database.GetRow(partId);
            return row == null || !row.Table.IsKindOf(EngineeringItemsTableName) ? null : Load(row);
        }

        /// <summary>The ValveActuatorMap rows of a valve family.</summary>
        public ValveActuatorMapEntry[] SelectValveActuatorMapEntries(Guid valvePartFamilyId)
        {
            return SelectValveActuatorMapEntries((Guid?)valvePartFamilyId);
        }

        private ValveActuatorMapEntry[] SelectValveActuatorMapEntries(Guid? valvePartFamilyId)
        {
            List<ValveActuatorMapEntry> entries = new List<ValveActuatorMapEntry>();
            foreach (PnPRow row in ValveActuatorMapTable.Select())
            {
                Guid family;
                if (!Guid.TryParse(Convert.ToString(row["ValvePartFamilyId"]), out family) || (valvePartFamilyId.HasValue && family != valvePartFamilyId.Value))
                    continue;
                string unit = Convert.ToString(row["NominalUnit"]);
                entries.Add(new ValveActuatorMapEntry
                {
                    NdFrom = new NominalDiameter(unit, Convert.ToDouble(row["ValveNominalDiameterFrom"])),
                    NdTo = new NominalDiameter(unit, Convert.ToDouble(row["ValveNominalDiameterTo"])),
                    ActuatorSizeRecordId = ActuatorId(row),
                    ValveBodyFamilyId = family,
                });
            }
            return entries.ToArray();
        }

        /// <summary>Drops what is not accepted and lets go of the file.</summary>
        public void Close()
        {
            m_database.Close();
        }

        public void Dispose()
        {
            m_database.Dispose();
        }
    }
}
