// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): the cache of a catalog's default formats,
// filled ahead when a catalog is opened (what reads it is not part of the editor). Here a catalog's formats are the
// attributes of its tables, read once per catalog file and kept by file name.
using System;
using System.Collections.Generic;
using System.Data;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.Common
{
    public static class PmsConfigCache
    {
        private static readonly Dictionary<string, Dictionary<string, string>> s_formats = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Reads the catalog's default formats into the cache, unless they are there already.</summary>
        public static void PrefetchDefaultConfigurations(string catalogFile)
        {
            lock (s_formats)
            {
                if (s_formats.ContainsKey(catalogFile))
                    return;
            }
            Dictionary<string, string> formats = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            PnPDatabase database = PnPDatabase.Open(catalogFile);
            try
            {
                foreach (DataTable table in database.Tables)
                {
                    foreach (object key in table.ExtendedProperties.Keys)
                        formats[table.TableName + "." + key] = Convert.ToString(table.ExtendedProperties[key]);
                }
            }
            finally
            {
                database.Close();
            }
            lock (s_formats)
                s_formats[catalogFile] = formats;
        }
    }
}
