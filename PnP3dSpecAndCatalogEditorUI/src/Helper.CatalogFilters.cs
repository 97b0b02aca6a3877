using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.P3dSpecAndCatalogEditorMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Helpers of the component editor, the catalog browser and the filter panels.
    /// </summary>
    public static partial class Helper
    {
        /// <summary>The catalog builder program, beside the editor.</summary>
        internal const string CatalogBuilderExe = "CatalogBuilder.exe";

        // The part properties the filter panels filter on, and the port properties.
        private static readonly KeyValuePair<FilterType, string>[] s_partFilters =
        {
            new KeyValuePair<FilterType, string>(FilterType.PartCategoryFilter, HelperUtils.PartCategory),
            new KeyValuePair<FilterType, string>(FilterType.CompTypeFilter, HelperUtils.PnPClassName),
            new KeyValuePair<FilterType, string>(FilterType.ValveTypeFilter, HelperUtils.ValveBodyType),
            new KeyValuePair<FilterType, string>(FilterType.ActuatorTypeFilter, HelperUtils.ActuatorType),
            new KeyValuePair<FilterType, string>(FilterType.FlangeTypeFilter, HelperUtils.Facing),
            new KeyValuePair<FilterType, string>(FilterType.PartFamilyId, HelperUtils.PartFamilyId),
        };

        private static readonly KeyValuePair<FilterType, string>[] s_portFilters =
        {
            new KeyValuePair<FilterType, string>(FilterType.EndConnectionFilter, HelperUtils.EndType),
            new KeyValuePair<FilterType, string>(FilterType.UnitsFilter, HelperUtils.NominalUnit),
            new KeyValuePair<FilterType, string>(FilterType.PressureClzFilter, HelperUtils.PressureClass),
        };

        private static string BuildFilter(Dictionary<FilterType, string> filterDict, KeyValuePair<FilterType, string>[] filters)
        {
            List<string> terms = new List<string>();
            if (filterDict != null)
            {
                foreach (KeyValuePair<FilterType, string> filter in filters)
                {
                    string value;
                    if (!filterDict.TryGetValue(filter.Key, out value) || string.IsNullOrEmpty(value)
                        || string.Compare(value, Properties.Resources.IDS_ALL, true) == 0)
                        continue;
                    terms.Add(string.Format("{0} = {1}", PnPDatabase.ToSQLIdentifier(filter.Value), PnPDatabase.ToSQLLiteral(value)));
                }
            }
            return string.Join(" AND ", terms.ToArray());
        }

        /// <summary>
        /// The filter of the parts for the values picked in a filter panel: category, class, valve body type,
        /// actuator type, facing and family; a filter left at "All" filters nothing. Empty when none is picked.
        /// </summary>
        public static string GetFilterString(Dictionary<FilterType, string> filterDict)
        {
            return BuildFilter(filterDict, s_partFilters);
        }

        /// <summary>
        /// The filter of the parts' ports for the values picked in a filter panel: end type, unit and pressure class,
        /// and the smallest and largest size. Empty when none is picked.
        /// </summary>
        public static string GetFilterStringForPort(Dictionary<FilterType, string> filterDict)
        {
            List<string> terms = new List<string>();
            string filter = BuildFilter(filterDict, s_portFilters);
            if (filter.Length > 0)
                terms.Add(filter);
            foreach (KeyValuePair<FilterType, string> bound in new[] { new KeyValuePair<FilterType, string>(FilterType.FilterMinValue, ">="), new KeyValuePair<FilterType, string>(FilterType.FilterMaxValue, "<=") })
            {
                string value;
                double size;
                if (filterDict != null && filterDict.TryGetValue(bound.Key, out value) && double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out size))
                    terms.Add(string.Format("{0} {1} {2}", PnPDatabase.ToSQLIdentifier(HelperUtils.NominalDiameter), bound.Value, PnPDatabase.ToSQLLiteral(size)));
            }
            return string.Join(" AND ", terms.ToArray());
        }

        /// <summary>
        /// The distinct values (as text, sorted) that the rows of the query hold in the property; for a part whose
        /// class does not have the property, its ports' values. The choices of a filter panel.
        /// </summary>
        public static ArrayList FetchFilterItems(PnPTableQuerySpecification query, PnPDatabase db, string propertyName)
        {
            ArrayList items = new ArrayList();
            if (db == null || query == null || !db.Tables.Contains(query.TableName))
                return items;

            StringCollection columns = new StringCollection();
            columns.Add(PnPDatabase.PnPID);
            PnPQueryResults results = new PnPQuery(db, new PnPQueryDefinition(columns, query, null, null)).Execute();
            List<int> rowIds = new List<int>();
            while (results.Next())
                rowIds.Add(Convert.ToInt32(results.CurrentRow[PnPDatabase.PnPID]));
            results.Close();

            SortedSet<string> values = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<int> partsWithoutProperty = new HashSet<int>();
            foreach (int rowId in rowIds)
            {
                PnPRow row = db.GetRow(rowId);
                if (row != null && row.Table.AllColumns.Contains(propertyName))
                    AddFilterValue(values, row, propertyName);
                else
                    partsWithoutProperty.Add(rowId);
            }
            if (partsWithoutProperty.Count > 0 && db.Tables.Contains(HelperUtils.Port) && db.Tables[HelperUtils.Port].AllColumns.Contains(propertyName))
            {
                foreach (PnPRow port in db.Tables[HelperUtils.Port].Select())
                {
                    if (partsWithoutProperty.Contains(Convert.ToInt32(port[PortPartIdColumn])))
                        AddFilterValue(values, port, propertyName);
                }
            }
            items.AddRange(new List<string>(values));
            return items;
        }

        /// <summary>The column of a port row that holds its part's row id.</summary>
        internal const string PortPartIdColumn = "PartId";

        private static void AddFilterValue(SortedSet<string> values, PnPRow row, string propertyName)
        {
            if (row == null)
                return;
            object value = row[propertyName];
            if (value == null || value is DBNull)
                return;
            string text = Convert.ToString(value, CultureInfo.CurrentCulture);
            if (text.Length > 0)
                values.Add(text);
        }

        private static void AddListProperty(PartsRepository.PartsRepository repository, string propertyName, bool port, StringCollection names, StringCollection displayNames)
        {
            PartProperty property = repository == null ? null : repository.GetPartProperty(HelperUtils.EngineeringItems, propertyName, port);
            names.Add(propertyName);
            displayNames.Add(property == null || string.IsNullOrEmpty(property.DisplayName) ? propertyName : property.DisplayName);
        }

        // The class's own property of the picked part category: valve body type, actuator type or facing.
        private static void AddCategoryProperty(Dictionary<FilterType, string> filterDict, PartsRepository.PartsRepository repository, StringCollection names, StringCollection displayNames)
        {
            string category;
            if (filterDict == null || !filterDict.TryGetValue(FilterType.PartCategoryFilter, out category))
                return;
            string property = category == "Valves" ? HelperUtils.ValveBodyType : category == "Actuators" ? HelperUtils.ActuatorType : category == "Flanges" ? HelperUtils.Facing : null;
            if (property != null)
            {
                PartProperty description = repository.GetPartProperty(category == "Valves" ? HelperUtils.ValveBody : category == "Actuators" ? HelperUtils.ValveActuator : HelperUtils.EngineeringItems, property, false);
                names.Add(property);
                displayNames.Add(description == null || string.IsNullOrEmpty(description.DisplayName) ? property : description.DisplayName);
            }
        }

        /// <summary>
        /// The columns of the catalog parts list grouped by part family: the family's properties (and the picked
        /// category's own one) and the end type of the ports; the family rows then show once each, with their number of sizes
        /// as Quantity.
        /// </summary>
        public static void GetGroupCatalogPartsListProperties(Dictionary<FilterType, string> filterDict, ref StringCollection propNames, ref StringCollection displayNames,
            ref StringCollection portDisplayNames, ref StringCollection portPropNames, CatalogFileObject cfo)
        {
            PartsRepository.PartsRepository repository = cfo == null ? null : cfo.PartsRepository;
            foreach (string name in new[] { HelperUtils.PartFamilyLongDesc, HelperUtils.PartCategory, HelperUtils.PnPClassName, HelperUtils.ShortDescription, HelperUtils.PartFamilyId, HelperUtils.Quantity })
                AddListProperty(repository, name, false, propNames, displayNames);
            if (repository != null)
                AddCategoryProperty(filterDict, repository, propNames, displayNames);
            AddListProperty(repository, HelperUtils.EndType, true, portPropNames, portDisplayNames);
        }

        /// <summary>
        /// The columns of the catalog parts list with a row per part size: the group columns, the size's
        /// description, and the size, unit, end type and pressure class of the ports.
        /// </summary>
        public static void GetExpandCatalogPartsListProperties(Dictionary<FilterType, string> filterDict, ref StringCollection propNames, ref StringCollection displayNames,
            ref StringCollection portDisplayNames, ref StringCollection portPropNames, CatalogFileObject cfo)
        {
            PartsRepository.PartsRepository repository = cfo == null ? null : cfo.PartsRepository;
            foreach (string name in new[] { HelperUtils.PartSizeLongDesc, HelperUtils.PartFamilyLongDesc, HelperUtils.PartCategory, HelperUtils.PnPClassName, HelperUtils.ShortDescription, HelperUtils.PartFamilyId })
                AddListProperty(repository, name, false, propNames, displayNames);
            if (repository != null)
                AddCategoryProperty(filterDict, repository, propNames, displayNames);
            foreach (string name in new[] { HelperUtils.NominalDiameter, HelperUtils.NominalUnit, HelperUtils.EndType, HelperUtils.PressureClass })
                AddListProperty(repository, name, true, portPropNames, portDisplayNames);
        }

        /// <summary>The display name of a property of engineering items (a part property, else a port property); the name itself when it has none.</summary>
        public static string GetPropertyDisplayName(PartsRepository.PartsRepository repository, string propertyName)
        {
            return GetPropertyDisplayName(repository, HelperUtils.EngineeringItems, propertyName);
        }

        /// <summary>The display name of a property of the class (a part property, else a port property); the name itself when it has none.</summary>
        public static string GetPropertyDisplayName(PartsRepository.PartsRepository repository, string className, string propertyName)
        {
            PartProperty property = repository == null ? null : repository.GetPartProperty(className, propertyName, false) ?? repository.GetPartProperty(className, propertyName, true);
            return property == null || string.IsNullOrEmpty(property.DisplayName) ? propertyName : property.DisplayName;
        }

        /// <summary>The hidden (system) properties of engineering items and of their ports.</summary>
        public static void GetSystemProperties(PartsRepository.PartsRepository repository, ref StringCollection propertyNames, ref StringCollection portPropertyNames)
        {
            foreach (bool port in new[] { false, true })
            {
                StringCollection names = port ? portPropertyNames : propertyNames;
                StringCollection all = port ? repository.GetPortPropertyNames(HelperUtils.EngineeringItems, true) : repository.GetPartPropertyNames(HelperUtils.EngineeringItems, true);
                foreach (string name in all)
                {
                    PartProperty property = repository.GetPartProperty(HelperUtils.EngineeringItems, name, port);
                    if (property != null && property.IsHidden)
                        names.Add(name);
                }
            }
        }

        /// <summary>
        /// The parts of the class that pass the part filter and have a port passing the port filter, each as a
        /// PartTransferData with its actuator: what the part group selection adds to a spec.
        /// </summary>
        public static ArrayList GetTransferPartsByQuery(string className, string filter, string portFilter, PartsRepository.PartsRepository repository)
        {
            ArrayList parts = new ArrayList();
            HashSet<int> withPort = null;
            if (!string.IsNullOrEmpty(portFilter) && repository.Database.Tables.Contains(HelperUtils.Port))
            {
                withPort = new HashSet<int>();
                foreach (PnPRow port in repository.Database.Tables[HelperUtils.Port].Select(portFilter))
                    withPort.Add(Convert.ToInt32(port[PortPartIdColumn]));
            }
            PartQueryResults results = repository.SelectParts(className, filter);
            for (Part part = results.NextPart(); part != null; part = results.NextPart())
            {
                if (withPort == null || withPort.Contains(part.PartId))
                    parts.Add(new PartTransferData(part, GetValveActuatorPartFromBody(part), true));
            }
            return parts;
        }

        /// <summary>The columns of the part group selection list: the family properties, under their display names.</summary>
        public static void GetCatalogPartGroupSelectionProperties(PartsRepository.PartsRepository repository, Dictionary<FilterType, string> filterDict,
            ref StringCollection propertyNames, ref StringCollection displayNames)
        {
            foreach (string name in new[] { HelperUtils.PartFamilyLongDesc, HelperUtils.PartCategory, HelperUtils.PnPClassName, HelperUtils.ShortDescription, HelperUtils.PartFamilyId })
            {
                propertyNames.Add(name);
                displayNames.Add(GetPropertyDisplayName(repository, name));
            }
        }

        /// <summary>The columns of an expanded group: the class's size properties, and the ports' size, unit and end type.</summary>
        public static void GetExpandCatalogGroupProperties(PartsRepository.PartsRepository repository, string className, ref StringCollection propertyNames,
            ref StringCollection displayNames, ref StringCollection portPropertyNames, ref StringCollection portDisplayNames)
        {
            foreach (string name in new[] { HelperUtils.PartSizeLongDesc, HelperUtils.ItemCode, HelperUtils.Material, HelperUtils.Schedule, HelperUtils.PartFamilyId })
            {
                propertyNames.Add(name);
                displayNames.Add(GetPropertyDisplayName(repository, className, name));
            }
            foreach (string name in new[] { HelperUtils.NominalDiameter, HelperUtils.NominalUnit, HelperUtils.EndType })
            {
                portPropertyNames.Add(name);
                PartProperty property = repository.GetPartProperty(className, name, true);
                portDisplayNames.Add(property == null || string.IsNullOrEmpty(property.DisplayName) ? name : property.DisplayName);
            }
        }

        /// <summary>The row ids of the selected list rows; a family row (one with a Quantity) stands for all sizes of its family.</summary>
        public static PnPRowIdArray GetSelectedPartIds(ArrayList selectedRows, PartsRepository.PartsRepository repository)
        {
            PnPRowIdArray ids = new PnPRowIdArray();
            foreach (object item in selectedRows)
            {
                CatalogPartRow row = item as CatalogPartRow;
                if (row != null && row.Contains(HelperUtils.Quantity))
                {
                    using (PartQueryResults results = repository.SelectPartsByFamilyGuid(row.ClassName(), row.PropertyValueAsString(HelperUtils.PartFamilyId)))
                        for (Part part = results.NextPart(); part != null; part = results.NextPart())
                            ids.AddLast(part.PartId);
                }
                else if (row != null)
                    ids.AddLast(row.RowId());
            }
            return ids;
        }

        /// <summary>Whether the catalog maps wall thicknesses (DIN): its wall-thickness mapping has an entry.</summary>
        public static bool IsValidDINCatalog(PartsRepository.PartsRepository repository)
        {
            PartsRepository.Catalog.PipePartCatalog catalog = repository as PartsRepository.Catalog.PipePartCatalog;
            return catalog != null && catalog.WallThicknessMappingTable.Select().Next() != null;
        }

        /// <summary>The columns of the spec parts list of the wall-thickness assignment: the part's id, description and class.</summary>
        public static void GetWallThicknessPreviewListProperties(SpecFileObject specFileObject, ref StringCollection propertyNames, ref StringCollection displayNames)
        {
            foreach (string name in new[] { PnPDatabase.PnPID, HelperUtils.PartSizeLongDesc, HelperUtils.PnPClassName, HelperUtils.PartFamilyLongDesc })
            {
                propertyNames.Add(name);
                displayNames.Add(GetPropertyDisplayName(specFileObject.PartsRepository, name));
            }
        }

        /// <summary>The columns of the ports list of the wall-thickness assignment: the port, its size, the matching properties and the wall thickness.</summary>
        public static void GetWallThicknessPortListProperties(SpecFileObject specFileObject, ref StringCollection propertyNames, ref StringCollection displayNames)
        {
            foreach (string name in new[] { HelperUtils.PortName, HelperUtils.NominalDiameter, HelperUtils.PressureClass, HelperUtils.Schedule, HelperUtils.Material, HelperUtils.WallThickness })
            {
                propertyNames.Add(name);
                displayNames.Add(GetPropertyDisplayName(specFileObject.PartsRepository, name));
            }
        }

        /// <summary>The file of the catalogs' edit units: a line "unit|catalog file" per catalog.</summary>
        internal static string EditUnitsFile
        {
            get { return Path.Combine(Path.Combine(P3dSpecAndCatalogEditorUtils.GetRoamingRootFolderPath(), "Support"), "CatalogEditUnits.txt"); }
        }

        /// <summary>The unit the catalog's sizes are edited in; Units.None when none was set for it.</summary>
        public static Units GetEditUnit(string catalogFileName)
        {
            if (string.IsNullOrEmpty(catalogFileName) || !File.Exists(EditUnitsFile))
                return Units.None;
            foreach (string line in File.ReadAllLines(EditUnitsFile))
            {
                int bar = line.IndexOf('|');
                Units unit;
                if (bar > 0 && string.Compare(line.Substring(bar + 1), catalogFileName, true) == 0 && Enum.TryParse(line.Substring(0, bar), out unit))
                    return unit;
            }
            return Units.None;
        }

        /// <summary>Sets the unit the catalog's sizes are edited in; Units.None forgets it.</summary>
        public static void SetEditUnit(string catalogFileName, Units unit)
        {
            List<string> lines = new List<string>();
            if (File.Exists(EditUnitsFile))
            {
                foreach (string line in File.ReadAllLines(EditUnitsFile))
                {
                    int bar = line.IndexOf('|');
                    if (bar > 0 && string.Compare(line.Substring(bar + 1), catalogFileName, true) != 0)
                        lines.Add(line);
                }
            }
            if (unit != Units.None)
                lines.Add(unit + "|" + catalogFileName);
            Directory.CreateDirectory(Path.GetDirectoryName(EditUnitsFile));
            File.WriteAllLines(EditUnitsFile, lines.ToArray());
        }

        /// <summary>Whether the spec holds the part (a part of the same guid, which a part copied from a catalog keeps).</summary>
        public static bool DoesPartExistInSpec(PartsRepository.Specification.PipePartSpecification spec, string partFamilyId, Part part)
        {
            if (spec == null || part == null)
                return false;
            Part specPart = spec.FindPart(part.PartGuid);
            return specPart != null && (string.IsNullOrEmpty(partFamilyId) || string.Compare(specPart.PartFamilyID, partFamilyId, true) == 0);
        }

        /// <summary>The actuator size assigned to a valve (its ActuatorPartSizeId), from the valve's repository; null when it has none.</summary>
        public static Part GetValveActuatorPartFromBody(Part valve)
        {
            if (valve == null || !valve.PropertyNames.Contains(HelperUtils.ActuatorPartSizeId))
                return null;
            object id = valve[HelperUtils.ActuatorPartSizeId];
            if (id == null || id is DBNull || id.ToString().Length == 0)
                return null;
            return valve.Repository.FindPart(id.ToString());
        }

        /// <summary>
        /// Copies catalog parts (PartTransferData or Part; disabled ones are left out) into the spec with their
        /// ports, each keeping its guid and its catalog family (CatalogPartFamilyId), into the given family when one
        /// is named, and the catalog's name (CatalogId); a part's actuator comes along. The overridden values (material, material code, schedule, in that
        /// order, as the part group selection sends them) replace the parts' own where given.
        /// </summary>
        public static void AddCatalogPartsToSpec(ref SpecFileObject specFileObject, ArrayList parts, ArrayList overriddenProps, string catalogFileName, string partFamilyId = null)
        {
            PartsRepository.PartsRepository spec = specFileObject.PartsRepository;
            foreach (object item in parts)
            {
                PartTransferData data = item as PartTransferData ?? new PartTransferData(item as Part, null, true);
                if (data.Part == null || !data.IsEnabled)
                    continue;
                Part actuator = data.ActuatorPart == null ? null : spec.FindPart(data.ActuatorPart.PartGuid) ?? CopyPartToSpec(spec, data.ActuatorPart, catalogFileName, null);
                if (spec.FindPart(data.Part.PartGuid) != null)
                    continue;
                CopyPartToSpec(spec, data.Part, catalogFileName, partFamilyId, overriddenProps, actuator);
            }
        }

        private static Part CopyPartToSpec(PartsRepository.PartsRepository spec, Part part, string catalogFileName, string partFamilyId, ArrayList overriddenProps = null, Part actuator = null)
        {
            Part copy = spec.NewPart(part, partFamilyId, true);
            copy.PartGuid = part.PartGuid;
            if (!string.IsNullOrEmpty(catalogFileName))
                copy[HelperUtils.CatalogId] = Path.GetFileNameWithoutExtension(catalogFileName);
            if (copy.PropertyNames.Contains(HelperUtils.CatalogPartFamilyId))
                copy[HelperUtils.CatalogPartFamilyId] = part.PartFamilyID;
            if (actuator != null && copy.PropertyNames.Contains(HelperUtils.ActuatorPartSizeId))
                copy[HelperUtils.ActuatorPartSizeId] = actuator.PartGuid;
            if (overriddenProps != null)
            {
                string[] names = { HelperUtils.Material, HelperUtils.MaterialCode, HelperUtils.Schedule };
                for (int i = 0; i < names.Length && i < overriddenProps.Count; i++)
                {
                    if (overriddenProps[i] != null && overriddenProps[i].ToString().Length > 0)
                        copy[names[i]] = overriddenProps[i];
                }
            }
            spec.AddPart(copy);
            return copy;
        }

        /// <summary>Deletes the parts from the spec.</summary>
        public static void RemovePartsFromSpec(ref SpecFileObject specFileObject, List<Part> parts)
        {
            foreach (Part part in parts)
            {
                Part specPart = specFileObject.PartsRepository.FindPart(part.PartGuid);
                if (specPart != null)
                    specPart.Delete();
            }
        }

        /// <summary>
        /// Starts the catalog builder; a failure to start is reported, not thrown.
        /// </summary>
        public static void StartCatalogBuilder()
        {
            try
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CatalogBuilderExe);
                Process.Start(new ProcessStartInfo(File.Exists(exe) ? exe : CatalogBuilderExe) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ex.PrintException(false);
            }
        }
    }

    /// <summary>A catalog part to copy into a spec, with its actuator, and whether it is to be copied.</summary>
    public class PartTransferData
    {
        public PartTransferData(Part part, Part actuatorPart, bool isEnabled)
        {
            Part = part;
            ActuatorPart = actuatorPart;
            IsEnabled = isEnabled;
        }

        public Part Part { get; private set; }
        public Part ActuatorPart { get; private set; }
        public bool IsEnabled { get; set; }
    }
}
