// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): a row of the spec
// sheet editor - a size range with its long description (a part row, which the files name Normal, tPart or Empty), or one
// of the special rows around a part class. Rows are serializable: the spec sheet editor copies them to the clipboard.
using System;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public enum SpecialRowType
    {
        Normal,
        StartSeparator,
        GroupHeadings,
        ColumnNames,
        SpecialCase,
        EndSeparator,
        ComplimentSize,
        tHeader,
        tFileDetails,
        Operator,
        // the names the spec sheet editor and the parts list give the rows that the sheet's export reads under the
        // names above
        tPart = Normal,
        Empty = Normal,
        tClassSeperator = StartSeparator,
        tEmptySeperator = EndSeparator,
        tNote = SpecialCase
    }

    [Serializable]
    public class SpecSheetEditorRow
    {
        public SpecSheetEditorRow()
        {
        }

        /// <summary>A row of the kind for the class, with the text of a special row (as the spec sheet's export header is made).</summary>
        public SpecSheetEditorRow(SpecialRowType specialRow, string className, string partFamilyId, string specialRowData)
        {
            SpecialRow = specialRow;
            ClassName = className;
            PartFamilyId = partFamilyId;
            SpecialRowData = specialRowData;
        }

        public SpecialRowType SpecialRow { get; set; }
        public string ClassName { get; set; }
        public string PartFamilyId { get; set; }
        public string CatalogPartFamilyId { get; set; }
        public string SpecName { get; set; }
        public string SpecDetails { get; set; }
        public string MinSize { get; set; }
        public string To { get; set; }
        public string MaxSize { get; set; }
        public string LongDesc { get; set; }
        public string SpecialRowData { get; set; }
        /// <summary>The part category of the row's class, which the sheet orders its classes by.</summary>
        public string Category { get; set; }
    }
}
