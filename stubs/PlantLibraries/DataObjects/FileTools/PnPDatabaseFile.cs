// Stand-in for the product's data layer file tools (Autodesk.ZenlaTro.DataObjects.FileTools): reading, writing and backing up database files.
using System.Data;
using System.Globalization;
using System.IO;

namespace Autodesk.ZenlaTro.DataObjects.FileTools
{
    /// <summary>
    /// A database file is a DataSet's XML with its schema.
    /// </summary>
    public static class PnPDatabaseFile
    {
        public static DataSet Read(Stream stream)
        {
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            ds.ReadXml(stream, XmlReadMode.ReadSchema);
            return ds;
        }

        /// <summary>
        /// Writes to a temporary file beside the target and then replaces the target, so a failed
        /// write never leaves a half-written database.
        /// </summary>
        public static void Write(DataSet ds, string fileName)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            string tmp = fileName + ".tmp";
            ds.WriteXml(tmp, XmlWriteMode.WriteSchema);
            if (File.Exists(fileName))
                File.Delete(fileName);
            File.Move(tmp, fileName);
        }

        /// <summary>
        /// Copies the file to fileName + ".bak" and returns the backup's name.
        /// </summary>
        public static string Backup(string fileName)
        {
            string bak = fileName + ".bak";
            File.Copy(fileName, bak, true);
            return bak;
        }
    }
}
