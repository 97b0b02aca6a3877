using System;
using System.IO;

namespace Autodesk.ZenlaTro.ProjectManager.Persistence
{
    /// <summary>
    /// One import/export map: a settings file of the project's import/export settings folder,
    /// named by its file name without extension. The content is held in memory, so a map can be
    /// written to another project even after its own file is gone.
    /// </summary>
    public class PnPMap
    {
        private string m_name;
        private string m_fileName;
        private byte[] m_content;

        public PnPMap(string name, string fileName, byte[] content)
        {
            m_name = name;
            m_fileName = fileName;
            m_content = content ?? new byte[0];
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Full path of the map's file.
        /// </summary>
        public string FileName
        {
            get { return m_fileName; }
        }

        public byte[] Content
        {
            get { return m_content; }
        }

        public static PnPMap FromFile(string fileName)
        {
            return new PnPMap(Path.GetFileNameWithoutExtension(fileName), fileName, File.ReadAllBytes(fileName));
        }
    }
}
