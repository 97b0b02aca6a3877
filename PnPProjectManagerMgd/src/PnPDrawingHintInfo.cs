/*
 * Reads and writes string hint values kept as records under the named-object dictionary path
 * Autodesk_PNP, then PNP_PROJECTMGR. It works through the transaction and database given at
 * construction, and the caller owns that transaction and must commit it for writes to last. Reads
 * return an empty string when any level of the path or the key is missing, while writes create
 * missing dictionaries and records. Every property access walks the path anew, so nothing is
 * cached between calls.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// The project hint a drawing carries: records in the PNP_PROJECTMGR dictionary of the
    /// drawing's Autodesk_PNP named-object dictionary, read and written through the caller's
    /// transaction.
    /// </summary>
    public class PnPDrawingHintInfo
    {
        private const string PNPDICT = "Autodesk_PNP";
        private const string PROJECTMGRDICT = "PNP_PROJECTMGR";

        private Transaction m_trans;
        private Database m_db;

        public PnPDrawingHintInfo(Transaction trans, Database db)
        {
            m_trans = trans;
            m_db = db;
        }

        public string FileGuid { get { return Get("FileGuid"); } set { Set("FileGuid", value); } }
        public string FilePath { get { return Get("FilePath"); } set { Set("FilePath", value); } }
        public string ProjectXML { get { return Get("ProjectXML"); } set { Set("ProjectXML", value); } }
        public string PlantProjectXML { get { return Get("PlantProjectXML"); } set { Set("PlantProjectXML", value); } }
        public string FileType { get { return Get("FileType"); } set { Set("FileType", value); } }
        public string Version { get { return Get("Version"); } set { Set("Version", value); } }

        public bool LastWriteNonProject
        {
            // Only the exact text of bool.TrueString counts as true, so a missing record reads as
            // empty and therefore false.
            get { return Get("LastWriteNonProject") == bool.TrueString; }
            // Writes "True" or "False", which matches the getter's comparison.
            set { Set("LastWriteNonProject", value.ToString()); }
        }

        /// <summary>
        /// Clears the project paths of a drawing that left its project and marks it as written
        /// outside a project; false when it carried no project hint.
        /// </summary>
        public bool UpdateHint_OnDrawingRemovedFromProject()
        {
            // A hint with either project path set counts as a project hint.
            if (string.IsNullOrEmpty(ProjectXML) && string.IsNullOrEmpty(PlantProjectXML))
                return false;
            // Each assignment goes through Set and opens the dictionaries for write in the
            // caller's transaction.
            ProjectXML = string.Empty;
            PlantProjectXML = string.Empty;
            LastWriteNonProject = true;
            return true;
        }

        private DBDictionary Dictionary(bool bCreate)
        {
            // The same mode is used for every level, so a create walk opens the named-object
            // dictionary for write, which SetAt needs in order to add a child.
            OpenMode mode = bCreate ? OpenMode.ForWrite : OpenMode.ForRead;
            DBDictionary dict = (DBDictionary)m_trans.GetObject(m_db.NamedObjectsDictionaryId, mode);
            foreach (string name in new string[] { PNPDICT, PROJECTMGRDICT })
            {
                if (dict.Contains(name))
                {
                    dict = (DBDictionary)m_trans.GetObject(dict.GetAt(name), mode);
                }
                else if (bCreate)
                {
                    DBDictionary sub = new DBDictionary();
                    dict.SetAt(name, sub);
                    // The new object is given its owner through SetAt first, then registered with
                    // the transaction.
                    m_trans.AddNewlyCreatedDBObject(sub, true);
                    dict = sub;
                }
                else
                {
                    // A read walk stops at the first missing level, and Get turns this null into
                    // an empty string.
                    return null;
                }
            }
            return dict;
        }

        private string Get(string key)
        {
            DBDictionary dict = Dictionary(false);
            if (dict == null || !dict.Contains(key))
                return string.Empty;
            return ((Xrecord)m_trans.GetObject(dict.GetAt(key), OpenMode.ForRead)).Data;
        }

        private void Set(string key, string value)
        {
            DBDictionary dict = Dictionary(true);
            // An existing record is overwritten in place, so repeated sets keep one record per
            // key.
            if (dict.Contains(key))
            {
                ((Xrecord)m_trans.GetObject(dict.GetAt(key), OpenMode.ForWrite)).Data = value;
                return;
            }
            Xrecord rec = new Xrecord();
            rec.Data = value;
            dict.SetAt(key, rec);
            m_trans.AddNewlyCreatedDBObject(rec, true);
        }
    }
}
