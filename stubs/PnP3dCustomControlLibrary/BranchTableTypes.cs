// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the rows and grid
// columns of the branch table setup and multi-branch dialogs, the spec part a branch symbol uses, and the data the
// branch table editor's events carry.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls;
using Autodesk.ZenlaTro.PartsRepository.Specification;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    /// <summary>The port of a branch symbol a setup row stands for: the branch part, or the reducer added to it.</summary>
    public enum PartTypesKind
    {
        FirstPort,
        SecondPort,
        // the setup dialog's names of the same two kinds
        branchOrReducer = FirstPort,
        addReducer = SecondPort
    }

    /// <summary>The columns of the branch table setup grid, in grid order.</summary>
    public enum BranchGridColumnIndex
    {
        ColumnPartTypes,
        ColumnSpecPart,
        ColumnAddPart,
        ColumnLegendSymbol,
        ColumnLegendName
    }

    /// <summary>The columns of the multi-branch selection grid, in grid order.</summary>
    public enum MultiBranchGridColumnIndex
    {
        UseBranch,
        BranchSymbol,
        LegendName,
        PartUsePriority
    }

    /// <summary>What a branch table cell edit does.</summary>
    public enum BranchTableCellEditedType
    {
        EditCell,
        SelectCell,
        Unavailable,
        eResolveUnavailable,
        RemovedSymbol,
        CheckSymbol,
        UpdateMultiCells,
        MultiBranches
    }

    /// <summary>A part family of the spec a branch symbol can use, or the preferred part (no family named).</summary>
    public class SpecPartItem
    {
        private static readonly SpecPartItem s_preferred = new SpecPartItem(new SpecPartReference(string.Empty, string.Empty, string.Empty));

        public SpecPartItem(SpecPartReference reference)
        {
            PartType = reference.PartType;
            PartFamilyName = reference.PartFamilyName;
            PartFamilyId = reference.PartFamilyId;
        }

        /// <summary>The one item that stands for the preferred part of a part type.</summary>
        public static SpecPartItem GetPreferredItem()
        {
            return s_preferred;
        }

        public string PartType { get; private set; }
        public string PartFamilyName { get; set; }
        public string PartFamilyId { get; set; }

        /// <summary>The text the setup grid shows: the family name (its id when unnamed), "Preferred" for the preferred item.</summary>
        public string SpecPartData
        {
            get
            {
                if (ReferenceEquals(this, s_preferred))
                    return "Preferred";
                return string.IsNullOrEmpty(PartFamilyName) ? PartFamilyId : PartFamilyName;
            }
        }

        public override string ToString()
        {
            return SpecPartData;
        }
    }

    /// <summary>A row of the branch table setup grid: one part of a branch symbol.</summary>
    public class BranchSymbolRow
    {
        public BranchSymbolRow(string partType, SpecPartItem specPart, bool? isAddPart, string legendSymbol, string legendName, string notes)
        {
            PartType = partType;
            SpecPart = specPart;
            IsAddPart = isAddPart;
            BranchLegendSymbol = legendSymbol;
            BranchLegendName = legendName;
            Notes = notes;
            KindPartTypes = PartTypesKind.FirstPort;
        }

        public string PartType { get; set; }
        public SpecPartItem SpecPart { get; set; }
        public bool? IsAddPart { get; set; }
        public string BranchLegendSymbol { get; set; }
        public string BranchLegendName { get; set; }
        public string Notes { get; set; }
        public PartTypesKind KindPartTypes { get; set; }
    }

    /// <summary>A row of the multi-branch selection grid.</summary>
    public class MultiBranchRow
    {
        public bool IsUsedBranch { get; set; }
        public string LegendSymbol { get; set; }
        public string LegendName { get; set; }
        public string Priority { get; set; }
    }

    /// <summary>A cell edit of the branch table: what it does and its data.</summary>
    public class BranchTableCellEditedData : RootEventArgsData
    {
        public BranchTableCellEditedData(BranchTableCellEditedType type, object data)
        {
            Type = type;
            Data = data;
        }

        public BranchTableCellEditedType Type { get; private set; }
        public object Data { get; private set; }
    }

    /// <summary>The symbols chosen for cells whose branch size was unavailable, and those cells.</summary>
    public class ResolveUnavailableData
    {
        public ResolveUnavailableData(string newText, List<TextBox> unavailableCells)
        {
            NewText = newText;
            UnavailableCells = unavailableCells;
        }

        public string NewText { get; private set; }
        public List<TextBox> UnavailableCells { get; private set; }
    }

    public class StringCollectionData : RootEventArgsData
    {
        public StringCollectionData(StringCollection data)
        {
            Data = data;
        }

        public StringCollection Data { get; private set; }
    }

    /// <summary>Branch symbol rows (BranchSymbolRow) an event hands on.</summary>
    public class BranchSymbolRowData : RootEventArgsData
    {
        public BranchSymbolRowData(ArrayList branchSymbolRows)
        {
            BranchSymbolRows = branchSymbolRows;
        }

        public ArrayList BranchSymbolRows { get; private set; }
    }
}
