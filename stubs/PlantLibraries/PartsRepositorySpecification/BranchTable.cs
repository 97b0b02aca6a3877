// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Specification): a spec's branch table,
// the branch tokens allowed for each main and branch size and the branch symbols, written to the spec's tables
// BranchTableItems and BranchSymbols when accepted.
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
        /// <summary>The branch tokens for these sizes.</summary>
        public StringCollection Branches { get; private set; }
    }

    public class BranchTableItemCollection
    {
        private readonly List<BranchTableItem> m_items = new List<BranchTableItem>();

        public BranchTableItem this[NominalDiameter mainSize, NominalDiameter branchSize]
        {
            get { return m_items.Find(i => i.MainSize.Value == mainSize.Value && i.BranchSize.Value == branchSize.Value); }
        }

        public bool Contains(NominalDiameter mainSize, NominalDiameter branchSize)
        {
            return this[mainSize, branchSize] != null;
        }

        public bool Contains(BranchTableItem item)
        {
            return m_items.Contains(item);
        }

        public void Add(BranchTableItem item)
        {
            m_items.Add(item);
        }

        internal List<BranchTableItem> Items
        {
            get { return m_items; }
        }
    }

    public class BranchPartReference
    {
        public BranchPartReference(string reference)
        {
            Reference = reference;
        }

        public string Reference { get; private set; }
    }

    public class BranchSymbol
    {
        public BranchSymbol(string token, string description, BranchPartReference partReference)
        {
            Token = token;
            Description = description;
            PartReference = partReference;
        }

        public string Token { get; private set; }
        public string Description { get; private set; }
        public BranchPartReference PartReference { get; private set; }
    }

    public class BranchTable
    {
        private readonly PnPDatabase m_database;

        internal BranchTable(PnPDatabase database)
        {
            m_database = database;
            Branches = new BranchTableItemCollection();
            BranchSymbols = new List<BranchSymbol>();
        }

        public BranchTableItemCollection Branches { get; private set; }
        public List<BranchSymbol> BranchSymbols { get; private set; }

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

        /// <summary>Rewrites the two tables from the items and symbols and accepts them.</summary>
        public void AcceptChanges()
        {
            PnPTable items = Table("BranchTableItems", "MainSize", "BranchSize", "Branches");
            foreach (PnPRow row in items.Select())
                row.Delete();
            foreach (BranchTableItem item in Branches.Items)
            {
                PnPRow row = items.NewRow();
                row["MainSize"] = item.MainSize.Value.ToString(CultureInfo.InvariantCulture);
                row["BranchSize"] = item.BranchSize.Value.ToString(CultureInfo.InvariantCulture);
                string[] tokens = new string[item.Branches.Count];
                item.Branches.CopyTo(tokens, 0);
                row["Branches"] = string.Join(",", tokens);
                items.Rows.Add(row);
            }
            PnPTable symbols = Table("BranchSymbols", "Token", "Description", "PartReference");
            foreach (PnPRow row in symbols.Select())
                row.Delete();
            foreach (BranchSymbol symbol in BranchSymbols)
            {
                PnPRow row = symbols.NewRow();
                row["Token"] = symbol.Token;
                row["Description"] = symbol.Description;
                row["PartReference"] = symbol.PartReference.Reference;
                symbols.Rows.Add(row);
            }
            m_database.AcceptChanges();
        }
    }
}
