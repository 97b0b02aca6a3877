using System;
using System.Collections.Generic;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Process-wide registry of open catalog files, keyed by the name passed to Add; every member
    /// is static, so all callers share one set.
    /// </summary>
    internal class CatalogFileCollection
    {
        /// <summary>
        /// Static dictionary with no locking; the declared key is a file path, but lookups use
        /// whatever string the caller passes as catalog name.
        /// </summary>
        private static Dictionary<string /*file path*/, CatalogFileObject> m_CatalogFileObjects = new Dictionary<string, CatalogFileObject>();

        /// <summary>
        /// Add the catalog file object to catalog file collection
        /// </summary>
        /// <param name="catalogName">catalog name</param>
        /// <param name="catalogFile">CatalogFileObject</param>
        public static void Add(string catalogName, CatalogFileObject CFO)
        {
            // A name already present keeps its first object; the new one is dropped without error,
            // so a reload must Remove first.
            if (Contains(catalogName))
                return;

            m_CatalogFileObjects.Add(catalogName, CFO);
        }

        /// <summary>
        /// Remove the catalog file object from file catalog collection
        /// </summary>
        /// <param name="catalogName">catalog name</param>
        /// <returns></returns>
        public static bool Remove(string catalogName)
        {
            // Removing an absent name reports true, so callers cannot tell "removed" from "was
            // never there".
            if (!Contains(catalogName))
                return true;

            return m_CatalogFileObjects.Remove(catalogName);
        }

        /// <summary>
        /// Determin if the catalog exists in collection.
        /// </summary>
        /// <param name="catalogName">catalog name</param>
        /// <returns></returns>
        public static bool Contains(string catalogName)
        {
            return m_CatalogFileObjects.ContainsKey(catalogName);
        }

        /// <summary>
        /// Get Catalog File Object by the given catalog name
        /// </summary>
        /// <param name="catalogName">catalog name</param>
        /// <returns></returns>
        public static CatalogFileObject GetCatalogFileObject(string catalogName)
        {
            // Absent names return null rather than throwing; callers must check for null.
            if (!Contains(catalogName))
            {
                return null;
            }
            CatalogFileObject CFO = null;
            m_CatalogFileObjects.TryGetValue(catalogName, out CFO);
            return CFO;
        }

        /// <summary>
        /// Clear all catalog file objects in Catalog File collection
        /// </summary>
        public static void Clear()
        {
            m_CatalogFileObjects.Clear();
        }

        /// <summary>
        /// Get count of CatalogFileObject in the collection.
        /// </summary>
        public static int Count
        {
            get { return m_CatalogFileObjects.Count; }
        }

        /// <summary>
        /// Get collection of values of CatalogFileObject.
        /// </summary>
        public static Dictionary<string,CatalogFileObject>.ValueCollection Values
        {
            // Live view of the dictionary values; adding or removing while enumerating it throws.
            get { return m_CatalogFileObjects.Values; }
        }

        /// <summary>
        /// Returns the shared dictionary itself, so changes made through it bypass the duplicate
        /// check in Add.
        /// </summary>
        public static Dictionary<string, CatalogFileObject> CatalogFileDictionary
        {
            get { return m_CatalogFileObjects; }
        }

        /// <summary>
        /// Shallow copy: the dictionary is new, but the CatalogFileObject instances are shared with
        /// the registry.
        /// </summary>
        public static Dictionary<string, CatalogFileObject> GetCatalogFileDictionary()
        {
            Dictionary<string, CatalogFileObject> CatalogFileDictionary = new Dictionary<string,CatalogFileObject>();
            foreach(KeyValuePair<string, CatalogFileObject> pair in m_CatalogFileObjects)
            {
                CatalogFileDictionary.Add(pair.Key, pair.Value);
            }
            return CatalogFileDictionary;
        }

    }
}
