using System;
using System.Collections.Generic;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    ///<summary>
    /// Summary description for SpecFileCollections.
    ///</summary>
    ///
    internal class SpecFileCollection
    {
        /// <summary>
        /// Static dictionary with no locking; the declared key is a file path, but lookups use
        /// whatever string the caller passes as spec name.
        /// </summary>
        private static Dictionary<string /*file path*/, SpecFileObject> m_SpecFileObjects = new Dictionary<string, SpecFileObject>();

        /// <summary>
        /// Add the spec file object to spec file collection
        /// </summary>
        /// <param name="specName">spec name</param>
        /// <param name="specFile">SpecFileObject</param>
        public static void Add(string specName, SpecFileObject SFO)
        {
            // A name already present keeps its first object; the new one is dropped without error,
            // so a reload must Remove first.
            if (Contains(specName))
                return;

            m_SpecFileObjects.Add(specName, SFO);
        }

        /// <summary>
        /// Remove the spec file object from file spec collection
        /// </summary>
        /// <param name="specName">spec name</param>
        /// <returns></returns>
        public static bool Remove(string specName)
        {
            // Removing an absent name reports true, so callers cannot tell "removed" from "was
            // never there".
            if (!Contains(specName))
                return true;

            return m_SpecFileObjects.Remove(specName);
        }

        /// <summary>
        /// Determin if the spec exists in collection.
        /// </summary>
        /// <param name="specName">spec name</param>
        /// <returns></returns>
        public static bool Contains(string specName)
        {
            return m_SpecFileObjects.ContainsKey(specName);
        }

        /// <summary>
        /// Get Spec File Object by the given spec name
        /// </summary>
        /// <param name="specName">spec name</param>
        /// <returns></returns>
        public static SpecFileObject GetSpecFileObject(string specName)
        {
            // Absent names return null rather than throwing; callers must check for null.
            if (!Contains(specName))
            {
                return null;
            }
            SpecFileObject SFO = null;
            m_SpecFileObjects.TryGetValue(specName, out SFO);
            return SFO;
        }

        /// <summary>
        /// Clear all spec file objects in Spec File collection
        /// </summary>
        public static void Clear()
        {
            m_SpecFileObjects.Clear();
        }

        /// <summary>
        /// Return count of SpecFileObjects in the SpecFileCollection.
        /// </summary>
        public static int Count
        {
            get { return m_SpecFileObjects.Count; }
        }

        /// <summary>
        /// Get values in SpecFileObjects in the collection.
        /// </summary>
        public static Dictionary<string,SpecFileObject>.ValueCollection Values
        {
            // Live view of the dictionary values; adding or removing while enumerating it throws.
            get { return m_SpecFileObjects.Values; }
        }

        /// <summary>
        /// Returns the shared dictionary itself, so changes made through it bypass the duplicate
        /// check in Add.
        /// </summary>
        public static Dictionary<string, SpecFileObject> SpecFileDictionary
        {
            get { return m_SpecFileObjects; }
        }

        /// <summary>
        /// Shallow copy: the dictionary is new, but the SpecFileObject instances are shared with
        /// the registry.
        /// </summary>
        public static Dictionary<string, SpecFileObject> GetSpecFileDictionary()
        {
            Dictionary<string, SpecFileObject> SpecFileDictionary = new Dictionary<string, SpecFileObject>(); 
            foreach (KeyValuePair<string, SpecFileObject> pair in m_SpecFileObjects)
            {
                SpecFileDictionary.Add(pair.Key, pair.Value);
            }
            return SpecFileDictionary;
        }

    }
}
