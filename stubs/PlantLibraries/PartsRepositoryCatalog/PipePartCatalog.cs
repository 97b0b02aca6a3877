// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Catalog): a catalog file.
using System.IO;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Catalog
{
    /// <summary>A catalog: a parts repository kept in a data-layer file.</summary>
    public partial class PipePartCatalog : PartsRepository
    {
        /// <summary>The extension of catalog files.</summary>
        public const string DataFileExtension = "pcat";

        public PipePartCatalog(PnPDatabase database)
            : base(database)
        {
        }

        /// <summary>Opens the catalog file, or makes a new empty catalog when the file does not exist yet.</summary>
        public static PipePartCatalog OpenOrCreate(string fileName)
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
            return new PipePartCatalog(database);
        }

        /// <summary>Opens an existing catalog file.</summary>
        public static PipePartCatalog OpenCatalog(string fileName)
        {
            return new PipePartCatalog(PnPDatabase.Open(fileName));
        }

        /// <summary>
        /// A new catalog in the file the link names ("Data Source"), its tables copied from the schema file when there is
        /// one; it is written when its changes are accepted.
        /// </summary>
        public static PipePartCatalog CreateCatalog(string name, PnPDatabaseLink link, string schemaFile)
        {
            PnPDatabase database = File.Exists(schemaFile) ? new PnPDatabaseLink(schemaFile).OpenCopy() : new PnPDatabase();
            database.FileName = link.FileName;
            return new PipePartCatalog(database);
        }

        internal override Part NewPartObject(PnPRow row)
        {
            return new CatalogPart(this, row);
        }

        /// <summary>The kind of content the catalog holds (e.g. "Standard"), kept as an attribute of its port table.</summary>
        public string ContentType
        {
            get { return PortTable.GetTableAttributeValue("CONTENTTYPE"); }
            set { PortTable.SetTableAttribute("CONTENTTYPE", value, "String"); }
        }
    }

    /// <summary>A part of a catalog.</summary>
    public class CatalogPart : Part
    {
        internal CatalogPart(PipePartCatalog catalog, PnPRow row)
            : base(catalog, row)
        {
        }
    }
}

namespace Autodesk.ZenlaTro.PartsRepository.Catalog
{
    public partial class PipePartCatalog
    {
        /// <summary>A copy of the catalog, its parts and attributes included, as a new catalog of the name in the file the link names.</summary>
        public static PipePartCatalog CreateCopy(string name, PnPDatabaseLink link, PipePartCatalog from)
        {
            PnPDatabase database = new PnPDatabaseLink(from.Database).OpenCopy();
            database.DataSetName = name;
            database.FileName = link.FileName;
            return new PipePartCatalog(database);
        }
    }
}
