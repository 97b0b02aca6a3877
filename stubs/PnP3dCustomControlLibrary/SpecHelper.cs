// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the rows of a spec
// sheet (the file's details first: the spec's name, its description and the error log its migration left; then per part
// class, by the sheet's order of categories and of classes in each: a separator with the class's shown name unless it is
// hidden, a row per part family with its size range and long description, the class's notes, an end separator; each row
// names its class's category), the notes of a group and the spec's parts for export.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public static class SpecHelper
    {
        public static ArrayList FetchSpecRows(string specFile, PipePartSpecification spec)
        {
            return FetchSpecRows(specFile, spec, null, null);
        }

        /// <summary>
        /// The sheet's rows for the spec's parts that pass the filter (all when empty). The special rows kept are those
        /// of the kinds given (all when none are given).
        /// </summary>
        public static ArrayList FetchSpecRows(string specFile, PipePartSpecification spec, string filter, ArrayList specialTypes)
        {
            SortedDictionary<string, List<Part>> classes = new SortedDictionary<string, List<Part>>(StringComparer.OrdinalIgnoreCase);
            PartQueryResults results = spec.SelectParts(HelperUtils.EngineeringItems, filter);
            Part part;
            while ((part = results.NextPart()) != null)
            {
                if (!classes.ContainsKey(part.PartType))
                    classes.Add(part.PartType, new List<Part>());
                classes[part.PartType].Add(part);
            }
            results.Dispose();

            // Categories, and the classes of each, go in the order they were moved to, then what has never been moved,
            // alphabetically.
            SpecSheetClassOrder classOrder = spec.SpecSettings.ClassOrder;
            Dictionary<string, string> categories = classOrder.ClassCategories();
            List<KeyValuePair<string, string>> moved = classOrder.Entries;
            List<string> order = new List<string>(classes.Keys);
            order.Sort((a, b) =>
            {
                int byCategory = CompareOrder(moved, categories[a], string.Empty, categories[b], string.Empty);
                return byCategory != 0 ? byCategory : CompareOrder(moved, categories[a], a, categories[b], b);
            });

            ArrayList rows = new ArrayList();
            // The migration of the spec leaves its error log beside it (see the editor's migration).
            string log = Path.Combine(Path.GetDirectoryName(specFile), spec.Name + "-log.txt");
            if (specialTypes == null || specialTypes.Count == 0 || specialTypes.Contains(SpecialRowType.tFileDetails))
                rows.Add(new SpecSheetEditorRow { SpecialRow = SpecialRowType.tFileDetails, SpecName = spec.Name, SpecDetails = spec.Description, SpecialRowData = File.Exists(log) ? log : string.Empty });
            foreach (string className in order)
            {
                int first = rows.Count;
                if (!spec.SpecSettings.HiddenNames.Contains(className))
                    AddSpecial(rows, specialTypes, SpecialRowType.StartSeparator, className, spec.SpecSettings.AliasNames[className] ?? spec.GetPartTypeDisplayName(className));
                foreach (SpecSheetEditorRow familyRow in FamilyRows(className, classes[className]))
                    rows.Add(familyRow);
                string notes = spec.Notes[className];
                if (notes.Length > 0)
                    AddSpecial(rows, specialTypes, SpecialRowType.SpecialCase, className, notes);
                AddSpecial(rows, specialTypes, SpecialRowType.EndSeparator, className, string.Empty);
                for (int i = first; i < rows.Count; i++)
                    ((SpecSheetEditorRow)rows[i]).Category = categories[className];
            }
            return rows;
        }

        // Orders two categories (empty class names) or two classes of a category: moved first, in the order kept, then by name.
        private static int CompareOrder(List<KeyValuePair<string, string>> moved, string category1, string class1, string category2, string class2)
        {
            int rank1 = moved.FindIndex(e => string.Compare(e.Key, category1, true) == 0 && string.Compare(e.Value, class1, true) == 0);
            int rank2 = moved.FindIndex(e => string.Compare(e.Key, category2, true) == 0 && string.Compare(e.Value, class2, true) == 0);
            if (rank1 != rank2)
                return (rank1 < 0 ? int.MaxValue : rank1).CompareTo(rank2 < 0 ? int.MaxValue : rank2);
            return class1.Length == 0 ? string.Compare(category1, category2, StringComparison.OrdinalIgnoreCase) : string.Compare(class1, class2, StringComparison.OrdinalIgnoreCase);
        }

        private static void AddSpecial(ArrayList rows, ArrayList specialTypes, SpecialRowType type, string className, string text)
        {
            if (specialTypes != null && specialTypes.Count > 0 && !specialTypes.Contains(type))
                return;
            rows.Add(new SpecSheetEditorRow { SpecialRow = type, ClassName = className, SpecName = type == SpecialRowType.StartSeparator ? text : string.Empty, SpecialRowData = text });
        }

        // A row per part family, in the order the families first appear: its smallest and largest size and its long description.
        private static List<SpecSheetEditorRow> FamilyRows(string className, List<Part> parts)
        {
            List<SpecSheetEditorRow> rows = new List<SpecSheetEditorRow>();
            Dictionary<string, NominalDiameter[]> ranges = new Dictionary<string, NominalDiameter[]>(StringComparer.OrdinalIgnoreCase);
            foreach (Part part in parts)
            {
                string family = part.PartFamilyID ?? string.Empty;
                NominalDiameter size = part.NominalDiameter;
                NominalDiameter[] range;
                if (!ranges.TryGetValue(family, out range))
                {
                    range = new NominalDiameter[] { size, size };
                    ranges.Add(family, range);
                    rows.Add(new SpecSheetEditorRow
                    {
                        SpecialRow = SpecialRowType.Normal,
                        ClassName = className,
                        PartFamilyId = family,
                        LongDesc = Convert.ToString(part[HelperUtils.PartFamilyLongDesc]),
                    });
                    continue;
                }
                if (!size.IsNull && (range[0].IsNull || size.CompareTo(range[0]) < 0))
                    range[0] = size;
                if (!size.IsNull && (range[1].IsNull || size.CompareTo(range[1]) > 0))
                    range[1] = size;
            }
            foreach (SpecSheetEditorRow row in rows)
            {
                NominalDiameter[] range = ranges[row.PartFamilyId];
                row.MinSize = range[0].ToDisplayString();
                row.MaxSize = range[1].ToDisplayString();
                row.To = range[0].CompareTo(range[1]) == 0 ? string.Empty : "-";
            }
            return rows;
        }

        /// <summary>The notes of the group (a class or category); empty when it has none.</summary>
        public static string GetRelatedNotes(string groupName, PipePartSpecification spec)
        {
            return spec.Notes[groupName];
        }

        /// <summary>The spec's parts, as the data export reads them.</summary>
        public static PnPDataView FetchSpecDataForExport(PipePartSpecification spec)
        {
            return spec.CreateDataView(HelperUtils.EngineeringItems);
        }
    }
}
