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
    }
}
