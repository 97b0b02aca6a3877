// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): CatalogHelper, the
// rows of a catalog or spec list view read from the parts repository. A part is listed when its own values pass the
// part filter and one of its ports (table "Port", linked by "PartId") passes the port filter; rows that would show the
// same values are listed once, so that a list of family properties shows a row per family (a listed Quantity that the
// parts do not have holds the number of parts the row stands for). A port takes the wall
// thickness of the first entry of the catalog's wall-thickness mapping whose matching properties (the size, else the
// port's or its part's value, compared as text) are the port's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.Specialized;
using System.Data;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public static class CatalogHelper
    {
        private const string PortPartIdColumn = "PartId";
        private const string PortIndexColumn = "PortIndex";

        /// <summary>Whether the selected list rows can be duplicated as a family: there are some, and all are of one part family.</summary>
        public static bool CanDuplicateSelectedPartFamily(ArrayList selectedRows)
        {
            string familyId = null;
            foreach (object item in selectedRows ?? new ArrayList())
            {
                CatalogPartRow row = item as CatalogPartRow;
                if (row == null)
                    continue;
                string id = row.PropertyValueAsString(HelperUtils.PartFamilyId);
                if (string.IsNullOrEmpty(id) || (familyId != null && familyId != id))
                    return false;
                familyId = id;
            }
            return familyId != null;
        }

        /// <summary>The rows of the parts of a class (and the classes below it) that pass both filters, with the given columns.</summary>
        public static CatalogListViewData FetchRowArray(PartsRepository.PartsRepository repository, string fileName, string containerClass,
            string filter, string portFilter, StringCollection propNames, StringCollection displayNames)
        {
            return FetchRowArray(repository, fileName, containerClass, null, filter, portFilter, propNames, displayNames, null, null);
        }

        /// <summary>
        /// The rows of the parts of a class (and the classes below it) that pass both filters: the part properties,
        /// then the port properties (of the part's first port), under their display names. The row's class is the value
        /// of classNameProperty, else its table.
        /// </summary>
        public static CatalogListViewData FetchRowArray(PartsRepository.PartsRepository repository, string fileName, string containerClass, string classNameProperty,
            string filter, string portFilter, StringCollection propNames, StringCollection displayNames, StringCollection portPropNames, StringCollection portDisplayNames)
        {
            StringCollection names = new StringCollection();
            StringCollection shown = new StringCollection();
            foreach (StringCollection[] pair in new[] { new[] { propNames, displayNames }, new[] { portPropNames, portDisplayNames } })
            {
                if (pair[0] == null)
                    continue;
                for (int i = 0; i < pair[0].Count; i++)
                {
                    names.Add(pair[0][i]);
                    shown.Add(pair[1] != null && i < pair[1].Count ? pair[1][i] : pair[0][i]);
                }
            }
            CatalogListViewData data = new CatalogListViewData(names, shown);
            if (repository == null)
                return data;

            PnPDatabase db = repository.Database;
            PnPTable portTable = db.Tables.Contains("Port") ? db.Tables["Port"] : null;
            Dictionary<int, List<PnPRow>> portsOfPart = new Dictionary<int, List<PnPRow>>();
            HashSet<int> partsWithMatchingPort = string.IsNullOrEmpty(portFilter) ? null : new HashSet<int>();
            if (portTable != null)
            {
                foreach (PnPRow port in portTable.Select())
                {
                    int partId = Convert.ToInt32(port[PortPartIdColumn]);
                    List<PnPRow> ports;
                    if (!portsOfPart.TryGetValue(partId, out ports))
                        portsOfPart[partId] = ports = new List<PnPRow>();
                    ports.Add(port);
                }
                foreach (List<PnPRow> ports in portsOfPart.Values)
                    ports.Sort((a, b) => Convert.ToInt32(a[PortIndexColumn]).CompareTo(Convert.ToInt32(b[PortIndexColumn])));
                if (partsWithMatchingPort != null)
                {
                    foreach (PnPRow port in SelectOrNone(portTable, portFilter))
                        partsWithMatchingPort.Add(Convert.ToInt32(port[PortPartIdColumn]));
                }
            }

            Dictionary<string, CatalogPartRow> listed = new Dictionary<string, CatalogPartRow>();
            List<PnPRow> rows = new List<PnPRow>();
            foreach (DataTable t in db.Tables)
            {
                PnPTable table = t as PnPTable;
                if (table == null || table.IsAbstract || !table.IsKindOf(containerClass))
                    continue;
                foreach (PnPRow row in SelectOrNone(table, filter))
                {
                    if (row.Table == table)
                        rows.Add(row);
                }
            }
            rows.Sort((a, b) => a.RowId.CompareTo(b.RowId));

            foreach (PnPRow row in rows)
            {
                if (partsWithMatchingPort != null && !partsWithMatchingPort.Contains(row.RowId))
                    continue;
                List<PnPRow> ports;
                portsOfPart.TryGetValue(row.RowId, out ports);
                Dictionary<string, object> values = new Dictionary<string, object>();
                List<string> key = new List<string>();
                foreach (string name in names)
                {
                    object value = row.Table.AllColumns.Contains(name) ? row[name]
                        : ports != null && ports.Count > 0 && ports[0].Table.AllColumns.Contains(name) ? ports[0][name] : null;
                    values[name] = value;
                    key.Add(Convert.ToString(value));
                }
                string rowKey = string.Join("\u0001", key.ToArray());
                CatalogPartRow listedRow;
                if (listed.TryGetValue(rowKey, out listedRow))
                {
                    if (listedRow.PropertyValue(HelperUtils.Quantity) is int)
                        listedRow.Values[HelperUtils.Quantity] = (int)listedRow.Values[HelperUtils.Quantity] + 1;
                    continue;
                }
                if (values.ContainsKey(HelperUtils.Quantity) && values[HelperUtils.Quantity] == null)
                    values[HelperUtils.Quantity] = 1;
                string className = !string.IsNullOrEmpty(classNameProperty) && row.Table.AllColumns.Contains(classNameProperty) && !row.IsNull(classNameProperty)
                    ? Convert.ToString(row[classNameProperty]) : row.Table.TableName;
                listed.Add(rowKey, listedRow = new CatalogPartRow(row.RowId, className, values));
                data.CatalogPartRows.Add(listedRow);
            }
            return data;
        }

        private const string WallThicknessProperty = "WallThickness";
        private const string NominalDiameterProperty = "NominalDiameter";

        // The port's (else its part's) values of the matching properties: the size as a NominalDiameter.
        private static ArrayList MatchValues(Port port, Part part, StringCollection propertyNames)
        {
            ArrayList values = new ArrayList();
            foreach (string name in propertyNames)
            {
                if (name == NominalDiameterProperty)
                    values.Add(port.NominalDiameter);
                else if (port.PropertyNames.Contains(name))
                    values.Add(Convert.ToString(port[name], CultureInfo.InvariantCulture));
                else if (part.PropertyNames.Contains(name))
                    values.Add(Convert.ToString(part[name], CultureInfo.InvariantCulture));
                else
                    values.Add(string.Empty);
            }
            return values;
        }

        // The mapping entries whose matching properties hold the values.
        private static List<WallThicknessMapEntry> MatchingEntries(CatalogFileObject catalog, StringCollection propertyNames, ArrayList values)
        {
            List<WallThicknessMapEntry> entries = new List<WallThicknessMapEntry>();
            WallThicknessMappingResults results = catalog.PipePartCatalog.WallThicknessMappingTable.Select();
            for (WallThicknessMapEntry entry = results.Next(); entry != null; entry = results.Next())
            {
                bool match = true;
                for (int i = 0; i < propertyNames.Count && match; i++)
                {
                    if (propertyNames[i] == NominalDiameterProperty)
                        match = entry.NominalDiameter.Equals(values[i]);
                    else
                    {
                        object value = entry[propertyNames[i]];
                        match = string.Compare(value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture), (string)values[i], true) == 0;
                    }
                }
                if (match && !(entry[WallThicknessProperty] is DBNull))
                    entries.Add(entry);
            }
            return entries;
        }

        // Compares lists of matching values item by item.
        private class ValuesComparer : IEqualityComparer<ArrayList>
        {
            public bool Equals(ArrayList x, ArrayList y)
            {
                if (x.Count != y.Count)
                    return false;
                for (int i = 0; i < x.Count; i++)
                {
                    if (!object.Equals(x[i], y[i]))
                        return false;
                }
                return true;
            }

            public int GetHashCode(ArrayList values)
            {
                int hash = 17;
                foreach (object value in values)
                    hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
                return hash;
            }
        }

        /// <summary>
        /// The wall thickness the catalog's mapping gives the port (value and text); an empty text when no entry matches.
        /// The lookup keeps what was found for each set of values, for the next ports.
        /// </summary>
        public static KeyValuePair<double, string> GetWallThicknesses(Port port, Part part, CatalogFileObject catalog, StringCollection propertyNames,
            ref Dictionary<ArrayList, KeyValuePair<double, string>> lookup)
        {
            if (lookup == null)
                lookup = new Dictionary<ArrayList, KeyValuePair<double, string>>(new ValuesComparer());
            ArrayList values = MatchValues(port, part, propertyNames);
            KeyValuePair<double, string> found;
            if (lookup.TryGetValue(values, out found))
                return found;
            found = new KeyValuePair<double, string>(0, string.Empty);
            foreach (WallThicknessMapEntry entry in MatchingEntries(catalog, propertyNames, values))
            {
                string text = Convert.ToString(entry[WallThicknessProperty], CultureInfo.InvariantCulture);
                double thickness;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out thickness))
                {
                    found = new KeyValuePair<double, string>(thickness, text);
                    break;
                }
            }
            lookup[values] = found;
            return found;
        }

        /// <summary>
        /// A row per port of the part with the given columns (the port's, else the part's values; the size as a
        /// NominalDiameter) and, under WallThickness, the port's thickness to pick among those the catalog's mapping
        /// offers for the port's matching properties.
        /// </summary>
        public static CatalogListViewData FetchPortRowsForWallThickness(CatalogFileObject catalog, Part part, PortCollection ports,
            StringCollection propNames, StringCollection displayNames, StringCollection matchProperties)
        {
            CatalogListViewData data = new CatalogListViewData(propNames, displayNames);
            foreach (Port port in ports)
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                foreach (string name in propNames)
                {
                    if (name == WallThicknessProperty)
                    {
                        CatalogComboItem item = new CatalogComboItem();
                        foreach (WallThicknessMapEntry entry in MatchingEntries(catalog, matchProperties, MatchValues(port, part, matchProperties)))
                        {
                            string text = Convert.ToString(entry[WallThicknessProperty], CultureInfo.InvariantCulture);
                            if (!item.ItemsCollection.Contains(text))
                                item.ItemsCollection.Add(text);
                        }
                        object current = port.PropertyNames.Contains(name) ? port[name] : null;
                        item.SelectedItem = current == null || current is DBNull ? null : Convert.ToString(current, CultureInfo.InvariantCulture);
                        values[name] = item;
                    }
                    else if (name == NominalDiameterProperty)
                        values[name] = port.NominalDiameter;
                    else
                        values[name] = port.PropertyNames.Contains(name) ? port[name] : part.PropertyNames.Contains(name) ? part[name] : null;
                }
                data.CatalogPartRows.Add(new CatalogPartRow(part.PartId, HelperUtils.Port, values));
            }
            return data;
        }

        // The rows passing the filter; none where the filter names a property the table does not have.
        private static PnPRow[] SelectOrNone(PnPTable table, string filter)
        {
            try
            {
                return table.Select(filter);
            }
            catch (EvaluateException)
            {
                return new PnPRow[0];
            }
        }
    }

    /// <summary>A list cell to pick a value in: the values offered and the one picked (or typed).</summary>
    public class CatalogComboItem
    {
        private readonly List<string> m_items = new List<string>();

        public List<string> ItemsCollection
        {
            get { return m_items; }
        }

        public string SelectedItem { get; set; }

        public override string ToString()
        {
            return SelectedItem ?? string.Empty;
        }
    }
}
