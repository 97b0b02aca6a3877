// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Specification): a spec file and its
// settings (kept as attributes of the spec's EngineeringItems table).
using System;
using System.Collections.Specialized;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
    /// <summary>A spec: a parts repository kept in a data-layer file, like a catalog.</summary>
    public partial class PipePartSpecification : PartsRepository, IDisposable
    {
        /// <summary>The extension of a spec's package file (its package parts); the spec opens by it or by its data file.</summary>
        public const string PackageFileExtension = "pspc";

        public PipePartSpecification(PnPDatabase database)
            : base(database)
        {
        }

        /// <summary>Opens an existing spec by its package file or its data file.</summary>
        public static PipePartSpecification OpenSpecification(string fileName)
        {
            return new PipePartSpecification(PnPDatabase.Open(DataFileName(fileName)));
        }

        // The spec's data file (its parts) of either of its file names.
        private static string DataFileName(string fileName)
        {
            if (string.Compare(Path.GetExtension(fileName), "." + PackageFileExtension, true) == 0)
                return Path.ChangeExtension(fileName, DataFileExtension);
            return fileName;
        }

        public SpecSheetSettings SpecSettings
        {
            get { return new SpecSheetSettings(GetPartTable(EngineeringItemsTableName)); }
        }

        /// <summary>The catalogs the spec's parts were taken from: the distinct CatalogId values of its parts.</summary>
        public StringCollection ReferencedCatalogs
        {
            get
            {
                StringCollection names = new StringCollection();
                foreach (PnPRow row in GetPartTable(EngineeringItemsTableName).Select())
                {
                    if (!row.Table.AllColumns.Contains("CatalogId") || row.IsNull("CatalogId"))
                        continue;
                    string name = Convert.ToString(row["CatalogId"]);
                    if (name.Length > 0 && !names.Contains(name))
                        names.Add(name);
                }
                return names;
            }
        }

        /// <summary>The parts of a class (derived classes included).</summary>
        public PnPDataView CreateDataView(string className)
        {
            PnPTable table = GetPartTable(className);
            return new PnPDataView(table, new StringCollection(), null);
        }

        // The file is read whole when opened, so nothing stays open to be closed or released.
        public void Close()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>Opens the spec (by its package file or its data file), or makes a new empty spec when its data file does not exist yet.</summary>
        public static PipePartSpecification OpenOrCreate(string fileName)
        {
            fileName = DataFileName(fileName);
            PnPDatabase database;
            if (File.Exists(fileName))
            {
                database = PnPDatabase.Open(fileName);
            }
            else
            {
                database = new PnPDatabase();
                database.FileName = fileName;
            }
            return new PipePartSpecification(database);
        }

        /// <summary>The extension of a spec's data file (its parts), beside its package file.</summary>
        public const string DataFileExtension = "pspx";

        private BranchTableData m_branchTable;

        /// <summary>
        /// A new spec of the name in the file (package or data file name), its tables copied from the schema file when
        /// there is one; its empty package file is written at once, its data file when its changes are accepted.
        /// </summary>
        public static PipePartSpecification CreateSpecificationPackage(string name, string fileName, string schemaFile)
        {
            PnPDatabase database = File.Exists(schemaFile) ? new PnPDatabaseLink(schemaFile).OpenCopy() : new PnPDatabase();
            database.DataSetName = name;
            database.FileName = DataFileName(fileName);
            PipePartSpecification spec = new PipePartSpecification(database);
            spec.WritePackage(NewPackage());
            return spec;
        }

        /// <summary>The spec's branch table, kept in its tables BranchTableItems and BranchSymbols.</summary>
        public BranchTableData BranchTable
        {
            get { return m_branchTable ?? (m_branchTable = new BranchTableData(Database)); }
        }

        /// <summary>The long description of a valve with an actuator: the body's description, then the actuator type and its size.</summary>
        public static void UpdateValveLongDesc(Part part, string bodyLongDesc, string actuatorType, string actuatorWidth, string actuatorHeight)
        {
            string desc = bodyLongDesc;
            if (!string.IsNullOrEmpty(actuatorType))
                desc += ", " + actuatorType;
            if (!string.IsNullOrEmpty(actuatorWidth) || !string.IsNullOrEmpty(actuatorHeight))
                desc += string.Format(" ({0} x {1})", actuatorWidth, actuatorHeight);
            part["PartFamilyLongDesc"] = desc;
        }
    }

    /// <summary>The settings of a spec sheet: the long-description style files of part families and part sizes.</summary>
    public partial class SpecSheetSettings
    {
        private const string FamilyStyleAttribute = "LONGDESCPARTFAMILYSTYLE";
        private const string SizeStyleAttribute = "LONGDESCPARTSIZESTYLE";
        private readonly PnPTable m_table;

        internal SpecSheetSettings(PnPTable table)
        {
            m_table = table;
        }

        public string LongDescPartFamilyStyle
        {
            get { return m_table.GetTableAttributeValue(FamilyStyleAttribute); }
            set { m_table.SetTableAttribute(FamilyStyleAttribute, value, "String"); }
        }

        public string LongDescPartSizeStyle
        {
            get { return m_table.GetTableAttributeValue(SizeStyleAttribute); }
            set { m_table.SetTableAttribute(SizeStyleAttribute, value, "String"); }
        }

        /// <summary>The properties a port's wall thickness is matched on (attribute WALLTHICKNESSMATCHPROPERTIES, "|"-separated); changes are kept at once.</summary>
        public System.Collections.ObjectModel.Collection<string> WallThicknessMatchProperties
        {
            get { return new AttributeList(m_table, "WALLTHICKNESSMATCHPROPERTIES"); }
        }

        // A list kept in a table attribute: every change writes the attribute again.
        private class AttributeList : System.Collections.ObjectModel.Collection<string>
        {
            private readonly PnPTable m_table;
            private readonly string m_attribute;

            public AttributeList(PnPTable table, string attribute)
            {
                m_table = table;
                m_attribute = attribute;
                string value = table.GetTableAttributeValue(attribute);
                if (!string.IsNullOrEmpty(value))
                {
                    foreach (string item in value.Split('|'))
                        Items.Add(item);
                }
            }

            private void Store()
            {
                m_table.SetTableAttribute(m_attribute, string.Join("|", new System.Collections.Generic.List<string>(Items).ToArray()), "String");
            }

            protected override void InsertItem(int index, string item)
            {
                base.InsertItem(index, item);
                Store();
            }

            protected override void SetItem(int index, string item)
            {
                base.SetItem(index, item);
                Store();
            }

            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                Store();
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                Store();
            }
        }
    }
}
