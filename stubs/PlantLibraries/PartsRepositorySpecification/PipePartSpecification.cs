// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Specification): a spec file.
using System.IO;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
    /// <summary>A spec: a parts repository kept in a data-layer file, like a catalog.</summary>
    public class PipePartSpecification : PartsRepository
    {
        public PipePartSpecification(PnPDatabase database)
            : base(database)
        {
        }

        /// <summary>Opens the spec file, or makes a new empty spec when the file does not exist yet.</summary>
        public static PipePartSpecification OpenOrCreate(string fileName)
        {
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

        /// <summary>The extension of a spec (package) file, and of its parts data file.</summary>
        public const string PackageFileExtension = "pspc";
        public const string DataFileExtension = "pspx";

        private BranchTable m_branchTable;

        /// <summary>Opens an existing spec file.</summary>
        public static PipePartSpecification OpenSpecification(string fileName)
        {
            return new PipePartSpecification(PnPDatabase.Open(fileName));
        }

        /// <summary>A new spec of the name in the file, its tables copied from the schema file when there is one; it is written when its changes are accepted.</summary>
        public static PipePartSpecification CreateSpecificationPackage(string name, string fileName, string schemaFile)
        {
            PnPDatabase database = File.Exists(schemaFile) ? new PnPDatabaseLink(schemaFile).OpenCopy() : new PnPDatabase();
            database.DataSetName = name;
            database.FileName = fileName;
            return new PipePartSpecification(database);
        }

        /// <summary>The spec's branch table, kept in its tables BranchTableItems and BranchSymbols.</summary>
        public BranchTable BranchTable
        {
            get { return m_branchTable ?? (m_branchTable = new BranchTable(Database)); }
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
}
