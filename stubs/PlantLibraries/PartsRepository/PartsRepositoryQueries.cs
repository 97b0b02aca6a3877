// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): the part classes of a repository,
// their property and size lists, and queries over them, read from the repository's data-layer tables.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartsRepository
    {
        internal const string EngineeringItemsTableName = "EngineeringItems";

        /// <summary>The abstract base class of every part class, holding the class name, guid and family of a part.</summary>
        internal PnPTable EngineeringItemsTable
        {
            get
            {
                if (!m_database.Tables.Contains(EngineeringItemsTableName))
                {
                    PnPTable table = new PnPTable(EngineeringItemsTableName, null, true);
                    table.Columns.Add(new PnPColumn(ClassNameProperty, typeof(string), PnPDatabase.MaxStringValueLength));
                    table.Columns.Add(new PnPColumn(PartGuidProperty, typeof(string), PnPDatabase.MaxStringValueLength));
                    table.Columns.Add(new PnPColumn(FamilyIdProperty, typeof(string), PnPDatabase.MaxStringValueLength));
                    m_database.Tables.Add(table);
                }
                return m_database.Tables[EngineeringItemsTableName];
            }
        }

        /// <summary>The table of a part class, or of EngineeringItems (all parts); null for an unknown class.</summary>
        public PnPTable GetPartTable(string className)
        {
            if (string.Compare(className, EngineeringItemsTableName, true) == 0)
                return EngineeringItemsTable;
            if (string.Compare(className, ValveActuatorMapTableName, true) == 0)
                return ValveActuatorMapTable;
            return ClassTable(className, false);
        }

        /// <summary>The part classes that hold parts of their own.</summary>
        public StringCollection GetAvailablePartTypes()
        {
            StringCollection types = new StringCollection();
            foreach (PnPTable table in m_database.Tables)
            {
                if (!table.IsAbstract && table.IsKindOf(EngineeringItemsTableName) && table.Name != EngineeringItemsTableName)
                    types.Add(table.Name);
            }
            return types;
        }

        /// <summary>The display name of a part class (its DISPLAYNAME attribute), else its name.</summary>
        public string GetPartTypeDisplayName(string className)
        {
            PnPTable table = ClassTable(className, false);
            string display = table == null ? null : table.GetTableAttributeValue(PnPDatabase.DisplayNameAttribute);
            return string.IsNullOrEmpty(display) ? className : display;
        }

        /// <summary>The property names of a part class; hidden ones only with includeHidden.</summary>
        public StringCollection GetPartPropertyNames(string className, bool includeHidden, bool includeInternal)
        {
            return PropertyNames(ClassTable(className, false), includeHidden, false);
        }

        /// <summary>The property names of the ports; hidden ones only with includeHidden.</summary>
        public StringCollection GetPortPropertyNames(string className, bool includeHidden)
        {
            return PropertyNames(PortTable, includeHidden, true);
        }

        private static StringCollection PropertyNames(PnPTable table, bool includeHidden, bool port)
        {
            StringCollection names = new StringCollection();
            if (table == null)
                return names;
            foreach (PnPColumn column in table.AllColumns)
            {
                if (column.Name == PnPDatabase.PnPID || (port && (column.Name == PortPartIdColumn || column.Name == PortIndexColumn)))
                    continue;
                if (!includeHidden && new PartProperty(table, column).IsHidden)
                    continue;
                names.Add(column.Name);
            }
            return names;
        }

        /// <summary>The description of a property of a class (or of the ports); null when there is no such property.</summary>
        public PartProperty GetPartProperty(string className, string propertyName, bool port)
        {
            PnPTable table = port ? PortTable : m_database.Tables.Contains(className) ? m_database.Tables[className] : null;
            if (table == null || !table.AllColumns.Contains(propertyName))
                return null;
            return new PartProperty(table, table.AllColumns[propertyName]);
        }

        /// <summary>The parts of a class matching the filter, limited to the row ids (null: all), in the given order.</summary>
        public PartQueryResults SelectParts(string className, string filter, PnPRowIdArray rowIds, List<PnPSortItem> sort)
        {
            PnPTable table = ClassTable(className, false);
            PnPRow[] rows = table == null ? new PnPRow[0] : table.SelectSorted(filter, rowIds, sort);
            return new PartQueryResults(this, rows);
        }

        /// <summary>The distinct sizes (property Size) of a family, as text, in row order.</summary>
        public StringCollection GetPartTypeSizes(string className, string partFamilyGuid, Units linearUnit, bool includeNull)
        {
            StringCollection sizes = new StringCollection();
            PartQueryResults results = SelectPartsByFamilyGuid(className, partFamilyGuid);
            for (Part part = results.NextPart(); part != null; part = results.NextPart())
            {
                object value = part["Size"];
                string size = value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
                if ((includeNull || size.Length > 0) && !sizes.Contains(size))
                    sizes.Add(size);
            }
            return sizes;
        }
    }
}
