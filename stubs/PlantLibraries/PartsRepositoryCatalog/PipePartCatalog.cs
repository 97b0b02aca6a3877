// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Catalog): a catalog file.
using System.IO;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Catalog
{
    /// <summary>A catalog: a parts repository kept in a data-layer file.</summary>
    public class PipePartCatalog : PartsRepository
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
    }
}
