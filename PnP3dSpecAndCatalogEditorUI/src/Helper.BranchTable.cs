using System;
using System.Collections;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Helpers of the branch table editor: sizes read from cell headers, cell texts, spec part families and filter values.
    /// </summary>
    public static partial class Helper
    {
        /// <summary>A size as the branch table shows it ("2in", "50mm").</summary>
        public static NominalDiameter FromString(string size)
        {
            return NominalDiameter.FromDisplayString(NominalDiameterMap.DefaultMap, size);
        }

        /// <summary>The text a cell shows for its symbols in the style.</summary>
        public static string FormatBranchCellText(DisplayBranchCellsStyle style, StringCollection symbols)
        {
            string[] names = new string[symbols.Count];
            symbols.CopyTo(names, 0);
            switch (style)
            {
                case DisplayBranchCellsStyle.FirstPart:
                    return names.Length > 0 ? names[0] : string.Empty;
                case DisplayBranchCellsStyle.SingleLine:
                    return string.Join(", ", names);
                case DisplayBranchCellsStyle.Comma:
                    return string.Join(",", names);
                default:
                    return string.Join(Environment.NewLine, names);
            }
        }

        /// <summary>The text a cell shows for its comma-separated symbols in the style.</summary>
        public static string FormatBranchCellText(DisplayBranchCellsStyle style, string symbols)
        {
            return FormatBranchCellText(style, MultiBranchDlgHelper.TryParseMultiBranches(symbols));
        }

        /// <summary>The distinct values of the property over the rows the query gives, sorted.</summary>
        public static ArrayList FetchFilterItems(PnPQuerySpecification query, PnPDatabase database, string propertyName)
        {
            ArrayList items = new ArrayList();
            StringCollection columns = new StringCollection();
            columns.Add(propertyName);
            PnPQueryResults results = new PnPQuery(database, new PnPQueryDefinition(columns, query, null, null)).Execute();
            while (results.Next())
            {
                object value = results.CurrentRow[propertyName];
                if (value == null || value is DBNull || value.ToString().Length == 0 || items.Contains(value.ToString()))
                    continue;
                items.Add(value.ToString());
            }
            results.Close();
            items.Sort(StringComparer.CurrentCultureIgnoreCase);
            return items;
        }

        /// <summary>The part families of the class in the spec (SpecPartItem), in row order.</summary>
        public static ArrayList FetchSpectSheetRowStrings(PipePartSpecification spec, string className)
        {
            ArrayList families = new ArrayList();
            StringCollection ids = new StringCollection();
            PartQueryResults parts = spec.SelectParts(className, null);
            for (Part part = parts.NextPart(); part != null; part = parts.NextPart())
            {
                string familyId = part.PartFamilyID;
                if (string.IsNullOrEmpty(familyId) || ids.Contains(familyId))
                    continue;
                ids.Add(familyId);
                object name = part[HelperUtils.PartFamilyLongDesc];
                families.Add(new SpecPartItem(new SpecPartReference(className, name == null ? string.Empty : name.ToString(), familyId)));
            }
            return families;
        }

        /// <summary>The first part of the class that the filter selects; null when none.</summary>
        public static Part GetSinglePart(PartsRepository.PartsRepository repository, string className, string filter)
        {
            using (PartQueryResults parts = repository.SelectParts(className, filter))
                return parts.NextPart();
        }

        /// <summary>A branch symbol row for the part family of a spec sheet row, with a symbol no branch symbol of the spec uses yet.</summary>
        public static BranchSymbolRow GetBranchSymbolRowFromSpecSheetEditorRow(SpecSheetEditorRow row, PipePartSpecification spec)
        {
            if (row == null || spec == null || string.IsNullOrEmpty(row.ClassName))
                return null;
            string symbol = row.ClassName.Substring(0, 1);
            for (int i = 1; spec.BranchTable.BranchSymbols.Contains(symbol); i++)
                symbol = row.ClassName.Substring(0, 1) + i;
            SpecPartItem family = new SpecPartItem(new SpecPartReference(row.ClassName, row.LongDesc, row.PartFamilyId));
            return new BranchSymbolRow(row.ClassName, family, false, symbol, row.ClassName, string.Empty);
        }
    }
}
