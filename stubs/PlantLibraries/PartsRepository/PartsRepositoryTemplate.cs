// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): a repository attached to a database
// opened elsewhere (such as a spec template), its display-name string table, the port property lookups by class and
// all parts of a class.
using System.Collections.Specialized;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartsRepository
    {
        /// <summary>A repository on the open database; with autoAccept, every added or deleted part is saved at once.</summary>
        public static PartsRepository AttachedRepository(PnPDatabase database, bool autoAccept)
        {
            return new PartsRepository(database) { AutoAccept = autoAccept };
        }

        /// <summary>Opens the database file of a repository (such as a spec template).</summary>
        public static PnPDatabase OpenDatabase(string fileName)
        {
            return PnPDatabase.Open(fileName);
        }

        /// <summary>The string table of the display names.</summary>
        public AppStringTableReader StringTable { get; set; }

        public StringCollection GetPartPropertyNames(string className, bool includeHidden)
        {
            return GetPartPropertyNames(className, includeHidden, false);
        }

        /// <summary>The port property names, hidden ones included.</summary>
        public StringCollection GetPortPropertyNames(string className)
        {
            return GetPortPropertyNames(className, true);
        }

        /// <summary>All parts of a class (derived classes included).</summary>
        public PartQueryResults SelectParts(string className)
        {
            return SelectParts(className, null);
        }

        public PartProperty GetPortProperty(string className, string propertyName)
        {
            return GetPartProperty(className, propertyName, true);
        }
    }
}
