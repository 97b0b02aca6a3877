using System;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataLinks;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// The data links managers opened by the parts of a plant project, one per cache file (paths
    /// match ignoring case), shared between parts. Each Add takes a reference and each Remove
    /// drops one; the manager is closed and disposed when its last reference is removed.
    /// </summary>
    public class DataLinksManagerCollection
    {
        private class Entry
        {
            public DataLinksManager Manager;
            public int References;
        }

        private Dictionary<string, Entry> m_entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The manager of this cache file, or null.
        /// </summary>
        public DataLinksManager this[string cacheFile]
        {
            get
            {
                Entry entry;
                if (string.IsNullOrEmpty(cacheFile) || !m_entries.TryGetValue(cacheFile, out entry))
                    return null;
                return entry.Manager;
            }
        }

        public void Add(string cacheFile, DataLinksManager manager)
        {
            if (string.IsNullOrEmpty(cacheFile))
                throw new ArgumentException("A cache file name is required.");
            if (manager == null)
                throw new ArgumentNullException("manager");
            Entry entry;
            if (m_entries.TryGetValue(cacheFile, out entry))
            {
                if (!object.ReferenceEquals(entry.Manager, manager))
                    throw new ArgumentException(string.Format("Another data links manager is already open for '{0}'.", cacheFile));
                entry.References++;
                return;
            }
            entry = new Entry();
            entry.Manager = manager;
            entry.References = 1;
            m_entries.Add(cacheFile, entry);
        }

        /// <summary>
        /// Drops one reference; false when the cache file has no manager here.
        /// </summary>
        public bool Remove(string cacheFile)
        {
            Entry entry;
            if (string.IsNullOrEmpty(cacheFile) || !m_entries.TryGetValue(cacheFile, out entry))
                return false;
            entry.References--;
            if (entry.References <= 0)
            {
                m_entries.Remove(cacheFile);
                entry.Manager.Close();
                entry.Manager.Dispose();
            }
            return true;
        }
    }
}
