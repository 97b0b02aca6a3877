using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.ProjectManager.Persistence;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// The import/export maps of a project, kept as files in its ImportExportSettingsDirectory:
    /// Add writes the map's file there, Remove deletes it, Refresh reads the folder again. Names
    /// match case-insensitively.
    /// </summary>
    public class PnPImportExportMapCollection : IEnumerable<PnPMap>
    {
        private Project m_project;
        private List<PnPMap> m_maps = new List<PnPMap>();

        public PnPImportExportMapCollection(Project project)
        {
            m_project = project;
        }

        /// <summary>
        /// Reloads the maps from the settings folder; a missing folder gives no maps.
        /// </summary>
        public void Refresh()
        {
            m_maps.Clear();
            string dir = SettingsDirectory;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return;
            }
            List<string> files = new List<string>(Directory.GetFiles(dir));
            files.Sort(StringComparer.InvariantCultureIgnoreCase);
            foreach (string file in files)
            {
                try
                {
                    m_maps.Add(PnPMap.FromFile(file));
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Writes the map into the settings folder under its own file name (overwriting a file of
        /// that name) and adds it; a map of the same name is replaced. Without a settings folder
        /// the map is only kept in memory.
        /// </summary>
        public void Add(PnPMap map)
        {
            if (map == null || string.IsNullOrEmpty(map.Name))
            {
                throw new ArgumentNullException("map");
            }
            string fileName = map.FileName;
            string dir = SettingsDirectory;
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                string leaf = string.IsNullOrEmpty(map.FileName) ? map.Name : Path.GetFileName(map.FileName);
                fileName = Path.Combine(dir, leaf);
                File.WriteAllBytes(fileName, map.Content);
            }
            int index = IndexOf(map.Name);
            PnPMap added = new PnPMap(map.Name, fileName, map.Content);
            if (index >= 0)
            {
                m_maps[index] = added;
            }
            else
            {
                m_maps.Add(added);
            }
        }

        /// <summary>
        /// Removes the map of this name and deletes its file; false when there is none.
        /// </summary>
        public bool Remove(PnPMap map)
        {
            int index = map == null ? -1 : IndexOf(map.Name);
            if (index < 0)
            {
                return false;
            }
            PnPMap own = m_maps[index];
            m_maps.RemoveAt(index);
            if (!string.IsNullOrEmpty(own.FileName) && File.Exists(own.FileName))
            {
                File.Delete(own.FileName);
            }
            return true;
        }

        public IEnumerator<PnPMap> GetEnumerator()
        {
            return m_maps.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private int IndexOf(string name)
        {
            return m_maps.FindIndex(m => string.Compare(m.Name, name, true) == 0);
        }

        /// <summary>
        /// The settings folder, or null when there is none of its own: the project falls back to
        /// its own folder, whose files are no maps.
        /// </summary>
        private string SettingsDirectory
        {
            get
            {
                try
                {
                    string dir = m_project.ImportExportSettingsDirectory;
                    string prjFile = m_project.ProjectXmlFile;
                    if (string.IsNullOrEmpty(dir) || (!string.IsNullOrEmpty(prjFile) &&
                        string.Compare(Path.GetFullPath(dir).TrimEnd('\\', '/'),
                            Path.GetFullPath(Path.GetDirectoryName(prjFile)).TrimEnd('\\', '/'), true) == 0))
                    {
                        return null;
                    }
                    return dir;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
