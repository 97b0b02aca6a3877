// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): CatalogHelper, the
// rows of a catalog or spec list view read from the parts repository. A part is listed when its own values pass the
// part filter and one of its ports (table "Port", linked by "PartId") passes the port filter; rows that would show the
// same values are listed once, so that a list of family properties shows a row per family.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public static class CatalogHelper
    {
        private const string PortPartIdColumn = "PartId";
        private const string PortIndexColumn = "PortIndex";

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

            HashSet<string> seen = new HashSet<string>();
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
                if (!seen.Add(string.Join("\u0001", key.ToArray())))
                    continue;
                string className = !string.IsNullOrEmpty(classNameProperty) && row.Table.AllColumns.Contains(classNameProperty) && !row.IsNull(classNameProperty)
                    ? Convert.ToString(row[classNameProperty]) : row.Table.TableName;
                data.CatalogPartRows.Add(new CatalogPartRow(row.RowId, className, values));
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
}
