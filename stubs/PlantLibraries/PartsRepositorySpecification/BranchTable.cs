// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Specification): a spec's branch table,
// the branch symbols allowed for each main and branch size and the branch symbols with the parts they refer to, read
// from the spec's tables BranchTableItems and BranchSymbols and written back to them as they are changed (the file
// takes them when the spec's changes are accepted); read again after an undo or redo puts the tables back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
    public class BranchTableItem
    {
        public BranchTableItem(NominalDiameter mainSize, NominalDiameter branchSize)
        {
            MainSize = mainSize;
            BranchSize = branchSize;
            Branches = new StringCollection();
        }

        public NominalDiameter MainSize { get; private set; }
        public NominalDiameter BranchSize { get; private set; }
        /// <summary>The branch symbols for these sizes.</summary>
        public StringCollection Branches { get; private set; }
    }

    /// <summary>The items of a branch table, one for each main and branch size.</summary>
    public class BranchTable : IEnumerable<BranchTableItem>
    {
        private readonly List<BranchTableItem> m_items = new List<BranchTableItem>();

        /// <summary>Called after an item is set or added.</summary>
        internal Action Changed = delegate { };

        private int IndexOf(NominalDiameter mainSize, NominalDiameter branchSize)
        {
            return m_items.FindIndex(i => SameSize(i.MainSize, mainSize) && SameSize(i.BranchSize, branchSize));
        }

        // A size without unit (as a migrated row names it) matches the size of that value in any unit.
        private static bool SameSize(NominalDiameter a, NominalDiameter b)
        {
            return Math.Abs(a.Value - b.Value) < 1e-6 && (a.IsNull || b.IsNull || string.Compare(a.Units, b.Units, true) == 0);
        }

        /// <summary>The item of the sizes (null when none); setting it replaces that item, or adds it.</summary>
        public BranchTableItem this[NominalDiameter mainSize, NominalDiameter branchSize]
        {
            get
            {
                int index = IndexOf(mainSize, branchSize);
                return index < 0 ? null : m_items[index];
            }
            set
            {
                int index = IndexOf(mainSize, branchSize);
                if (index < 0)
                    m_items.Add(value);
                else
                    m_items[index] = value;
                Changed();
            }
        }

        public bool Contains(NominalDiameter mainSize, NominalDiameter branchSize)
        {
            return IndexOf(mainSize, branchSize) >= 0;
        }

        public bool Contains(BranchTableItem item)
        {
            return m_items.Contains(item);
        }

        public void Add(BranchTableItem item)
        {
            m_items.Add(item);
            Changed();
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public IEnumerator<BranchTableItem> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BranchPartReference
    {
        public BranchPartReference(SpecPartReference partReference)
        {
            PartReference = partReference;
            Notes = string.Empty;
        }

        /// <summary>A reference to any part of the part type.</summary>
        public BranchPartReference(string partType)
            : this(new SpecPartReference(partType, string.Empty, string.Empty))
        {
        }

        public SpecPartReference PartReference { get; private set; }
        public string Notes { get; set; }
    }

    public class BranchSymbol
    {
        public BranchSymbol(string name, string description, BranchPartReference partReference)
        {
            Name = name;
            Description = description;
            BranchPartReferences = new List<BranchPartReference>();
            if (partReference != null)
                BranchPartReferences.Add(partReference);
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        /// <summary>The parts of the symbol: the branch part, then the part added to it (a reducer), if any.</summary>
        public List<BranchPartReference> BranchPartReferences { get; private set; }
    }

    /// <summary>The branch symbols of a spec, in order, found by name.</summary>
    public class BranchSymbols : IEnumerable<BranchSymbol>
    {
        private readonly List<BranchSymbol> m_symbols = new List<BranchSymbol>();

        /// <summary>Called after a symbol is added or removed.</summary>
        internal Action Changed = delegate { };

        public BranchSymbol this[string name]
        {
            get { return m_symbols.Find(s => s.Name == name); }
        }

        public int Count
        {
            get { return m_symbols.Count; }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public void Add(BranchSymbol symbol)
        {
            m_symbols.Add(symbol);
            Changed();
        }

        public void Remove(string name)
        {
            m_symbols.RemoveAll(s => s.Name == name);
            Changed();
        }

        public void Clear()
        {
            m_symbols.Clear();
            Changed();
        }

        public IEnumerator<BranchSymbol> GetEnumerator()
        {
            return m_symbols.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A spec's branch table: its items and its symbols.</summary>
    public class BranchTableData
    {
        private const string ItemsTable = "BranchTableItems";
        private const string SymbolsTable = "BranchSymbols";
        private readonly PnPDatabase m_database;
        private BranchTable m_branches;
        private BranchSymbols m_symbols;
        private int m_restores;

        internal BranchTableData(PnPDatabase database)
        {
            m_database = database;
            Load();
        }

        public BranchTable Branches
        {
            get { return Current().m_branches; }
        }

        public BranchSymbols BranchSymbols
        {
            get { return Current().m_symbols; }
        }

        // The branch table, read again when an undo or redo has put the spec's tables back since it was read.
        private BranchTableData Current()
        {
            if (m_restores != m_database.Restores)
                Load();
            return this;
        }

        private static NominalDiameter ReadSize(object value)
        {
            return NominalDiameter.FromDisplayString(NominalDiameterMap.DefaultMap, value as string);
        }

        private static string WriteSize(NominalDiameter size)
        {
            return size.IsNull ? size.Value.ToString(CultureInfo.InvariantCulture) : size.ToDisplayString();
        }

        private void Load()
        {
            m_restores = m_database.Restores;
            m_branches = new BranchTable();
            m_symbols = new BranchSymbols();
            if (m_database.Tables.Contains(ItemsTable))
            {
                foreach (PnPRow row in m_database.Tables[ItemsTable].Select())
                {
                    BranchTableItem item = new BranchTableItem(ReadSize(row["MainSize"]), ReadSize(row["BranchSize"]));
                    foreach (string token in (row["Branches"] as string ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        item.Branches.Add(token);
                    m_branches.Add(item);
                }
            }
            if (m_database.Tables.Contains(SymbolsTable))
            {
                foreach (PnPRow row in m_database.Tables[SymbolsTable].Select())
                {
                    string name = row["Name"] as string ?? string.Empty;
                    BranchPartReference reference = new BranchPartReference(new SpecPartReference(row["PartType"] as string,
                        row["PartFamilyName"] as string ?? string.Empty, row["PartFamilyId"] as string ?? string.Empty));
                    reference.Notes = row["Notes"] as string ?? string.Empty;
                    BranchSymbol symbol = m_symbols[name];
                    if (symbol != null && Convert.ToInt32(row["ReferenceIndex"], CultureInfo.InvariantCulture) > 0)
                        symbol.BranchPartReferences.Add(reference);
                    else
                        m_symbols.Add(new BranchSymbol(name, row["Description"] as string ?? string.Empty, reference));
                }
            }
            m_branches.Changed = WriteItems;
            m_symbols.Changed = WriteSymbols;
        }

        private PnPTable Table(string name, params string[] columns)
        {
            if (m_database.Tables.Contains(name))
                return m_database.Tables[name];
            PnPTable table = new PnPTable(name);
            foreach (string column in columns)
                table.Columns.Add(new PnPColumn(column, typeof(string), PnPDatabase.MaxStringValueLength));
            m_database.Tables.Add(table);
            return table;
        }

        /// <summary>Writes the items and symbols into the two tables (as the symbols of an item, changed in place, are only then) and accepts the spec's changes.</summary>
        public void AcceptChanges()
        {
            WriteItems();
            WriteSymbols();
            m_database.AcceptChanges();
        }

        // Rewrites the items table from the items; its changes are pending until accepted.
        private void WriteItems()
        {
            PnPTable items = Table(ItemsTable, "MainSize", "BranchSize", "Branches");
            foreach (PnPRow row in items.Select())
                row.Delete();
            foreach (BranchTableItem item in m_branches)
            {
                PnPRow row = items.NewRow();
                row["MainSize"] = WriteSize(item.MainSize);
                row["BranchSize"] = WriteSize(item.BranchSize);
                string[] tokens = new string[item.Branches.Count];
                item.Branches.CopyTo(tokens, 0);
                row["Branches"] = string.Join(",", tokens);
                items.Rows.Add(row);
            }
        }

        // Rewrites the symbols table from the symbols; its changes are pending until accepted.
        private void WriteSymbols()
        {
            PnPTable symbols = Table(SymbolsTable, "Name", "Description", "ReferenceIndex", "PartType", "PartFamilyName", "PartFamilyId", "Notes");
            foreach (PnPRow row in symbols.Select())
                row.Delete();
            foreach (BranchSymbol symbol in m_symbols)
            {
                for (int i = 0; i < symbol.BranchPartReferences.Count; i++)
                {
                    BranchPartReference reference = symbol.BranchPartReferences[i];
                    PnPRow row = symbols.NewRow();
                    row["Name"] = symbol.Name;
                    row["Description"] = symbol.Description;
                    row["ReferenceIndex"] = i.ToString(CultureInfo.InvariantCulture);
                    row["PartType"] = reference.PartReference.PartType;
                    row["PartFamilyName"] = reference.PartReference.PartFamilyName;
                    row["PartFamilyId"] = reference.PartReference.PartFamilyId;
                    row["Notes"] = reference.Notes;
                    symbols.Rows.Add(row);
                }
            }
        }
    }

    /// <summary>How the branch table editor shows a cell's symbols.</summary>
    public enum DisplayBranchCellsStyle
    {
        /// <summary>Every symbol, one a line.</summary>
        AllParts = 0,
        /// <summary>The first symbol only.</summary>
        FirstPart = 1,
        /// <summary>Every symbol on one line, separated by ", ".</summary>
        SingleLine = 2,
        /// <summary>Every symbol, separated by commas.</summary>
        Comma = 3
    }

    /// <summary>Where the legend notes are shown, in the order of the setup dialog's list.</summary>
    public enum DisplayLegendNotesType
    {
        BelowTable = 0,
        RightOfTable = 1
    }

    /// <summary>The settings of a spec's branch table editor: axis titles, legend notes, cell display.</summary>
    public class BranchTableEditorSettings
    {
        public BranchTableEditorSettings()
        {
            HorizontalAxisTitle = "Header";
            VerticalAxisTitle = "Branch";
            LegendNotes = string.Empty;
            DisplayLegendNotesType = DisplayLegendNotesType.BelowTable;
            DisplayBranchCellsStyle = DisplayBranchCellsStyle.AllParts;
            IsDisplayCellShaded = true;
        }

        public string HorizontalAxisTitle { get; set; }
        public string VerticalAxisTitle { get; set; }
        public string LegendNotes { get; set; }
        public DisplayLegendNotesType DisplayLegendNotesType { get; set; }
        public DisplayBranchCellsStyle DisplayBranchCellsStyle { get; set; }
        public bool IsDisplayCellShaded { get; set; }
    }
}
