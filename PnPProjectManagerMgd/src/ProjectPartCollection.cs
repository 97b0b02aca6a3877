using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// The named parts of a plant project ("PnId", "Piping", "Misc", ...), in the order they were
    /// added. Names match ignoring case.
    /// </summary>
    public class ProjectPartCollection : IEnumerable<Project>
    {
        private List<KeyValuePair<string, Project>> m_parts = new List<KeyValuePair<string, Project>>();

        public int Count
        {
            get { return m_parts.Count; }
        }

        /// <summary>
        /// The part with this name, or null.
        /// </summary>
        public Project this[string name]
        {
            get
            {
                int index = IndexOf(name);
                return index < 0 ? null : m_parts[index].Value;
            }
        }

        public bool Contains(string name)
        {
            return IndexOf(name) >= 0;
        }

        /// <summary>
        /// Throws ArgumentException when a part of that name is already there.
        /// </summary>
        public void Add(string name, Project prj)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A project part name is required.");
            if (prj == null)
                throw new ArgumentNullException("prj");
            if (Contains(name))
                throw new ArgumentException(string.Format("The project part '{0}' already exists.", name));
            m_parts.Add(new KeyValuePair<string, Project>(name, prj));
        }

        /// <summary>
        /// The name the part was added under, or an empty string.
        /// </summary>
        public string ProjectPartName(Project prj)
        {
            foreach (KeyValuePair<string, Project> part in m_parts)
            {
                if (object.ReferenceEquals(part.Value, prj))
                    return part.Key;
            }
            return string.Empty;
        }

        public void Clear()
        {
            m_parts.Clear();
        }

        private int IndexOf(string name)
        {
            for (int i = 0; i < m_parts.Count; i++)
            {
                if (string.Compare(m_parts[i].Key, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            }
            return -1;
        }

        public IEnumerator<Project> GetEnumerator()
        {
            foreach (KeyValuePair<string, Project> part in m_parts)
                yield return part.Value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
