// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects): a link to the database a new data cache starts from.
using System;
using System.IO;

namespace Autodesk.ZenlaTro.DataObjects
{
    /// <summary>
    /// Names the database a data cache is created from: a database in memory or a database file
    /// (for example a template's cache).
    /// </summary>
    public class PnPDatabaseLink
    {
        private readonly PnPDatabase m_db;
        private string m_file;

        /// <summary>The database engine class of the cache (the product's SQLite engine name); a data-layer file here.</summary>
        public string DatabaseEngine { get; set; }

        /// <summary>An empty link: its connection values ("Data Source" = the file) are added with Add.</summary>
        public PnPDatabaseLink()
        {
        }

        public void Add(string key, string value)
        {
            if (string.Compare(key, "Data Source", true) == 0)
                m_file = value;
        }

        public PnPDatabaseLink(PnPDatabase database)
        {
            if (database == null)
                throw new ArgumentNullException("database");
            m_db = database;
        }

        public PnPDatabaseLink(string databaseFile)
        {
            if (string.IsNullOrEmpty(databaseFile))
                throw new ArgumentNullException("databaseFile");
            m_file = databaseFile;
        }

        public string FileName
        {
            get { return m_file; }
        }

        /// <summary>
        /// A fresh copy of the linked database, not bound to any file.
        /// </summary>
        public PnPDatabase OpenCopy()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                if (m_db != null)
                    m_db.WriteCurrentXml(ms);
                else
                {
                    using (FileStream fs = new FileStream(m_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        fs.CopyTo(ms);
                }
                ms.Position = 0;
                return PnPDatabase.Open(null, ms);
            }
        }

        /// <summary>
        /// Writes the linked database as a database file.
        /// </summary>
        public void ToXmlFile(string fileName)
        {
            PnPDatabase copy = OpenCopy();
            copy.SaveAs(fileName);
            copy.Close();
        }
    }
}
