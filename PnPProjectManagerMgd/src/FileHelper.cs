using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// Stores paths in project XML nodes in three forms and resolves them back. A file is kept in
    /// the attributes fileName (absolute), relativeFileName (relative to a root directory, usually
    /// the project folder) and uncFileName (network form); a directory in directoryName,
    /// relativeDirectoryName and uncDirectoryName. Resolution prefers the relative form so that a
    /// moved project still finds its files.
    /// </summary>
    public class FileHelper
    {
        private const string ATT_FILE = "fileName";
        private const string ATT_RELFILE = "relativeFileName";
        private const string ATT_UNCFILE = "uncFileName";
        private const string ATT_DIR = "directoryName";
        private const string ATT_RELDIR = "relativeDirectoryName";
        private const string ATT_UNCDIR = "uncDirectoryName";

        private string m_rootDirectory;
        private string m_fileName;

        public FileHelper(string rootDirectory, string fileName)
        {
            m_rootDirectory = rootDirectory;
            m_fileName = fileName;
        }

        /// <summary>
        /// The full path; a relative name is taken against the root directory.
        /// </summary>
        public string FileName
        {
            get
            {
                if (string.IsNullOrEmpty(m_fileName) || Path.IsPathRooted(m_fileName) || string.IsNullOrEmpty(m_rootDirectory))
                    return m_fileName;
                return Path.GetFullPath(Path.Combine(m_rootDirectory, NormalizeSeparators(m_fileName)));
            }
        }

        /// <summary>
        /// Returns the file stored in the node: the first of its relative, absolute and UNC forms
        /// that exists, else the first one given; null when the node holds no path.
        /// </summary>
        public static string ResolveFileName(string rootDirectory, XmlNode node)
        {
            bool bExists = false;
            return Resolve(rootDirectory, node, ATT_RELFILE, ATT_FILE, ATT_UNCFILE, false, ref bExists);
        }

        /// <summary>
        /// Same as ResolveFileName, and tells whether the returned file exists.
        /// </summary>
        public static string ResolveRelativeFileName(string rootDirectory, XmlNode node, ref bool bExists)
        {
            return Resolve(rootDirectory, node, ATT_RELFILE, ATT_FILE, ATT_UNCFILE, false, ref bExists);
        }

        public static string ResolveDirectoryName(string rootDirectory, XmlNode node)
        {
            bool bExists = false;
            return Resolve(rootDirectory, node, ATT_RELDIR, ATT_DIR, ATT_UNCDIR, true, ref bExists);
        }

        public static void SetPathInXmlnode(XmlDocument doc, string rootDirectory, ref XmlNode node, string path)
        {
            SetPath(doc, rootDirectory, node, path, ATT_FILE, ATT_RELFILE, ATT_UNCFILE);
        }

        public static void SetDirectoryInXmlnode(XmlDocument doc, string rootDirectory, ref XmlNode node, string directory)
        {
            SetPath(doc, rootDirectory, node, directory, ATT_DIR, ATT_RELDIR, ATT_UNCDIR);
        }

        /// <summary>
        /// Path of toPath relative to the directory fromDirectory, e.g. "..\Drawings\A.dwg" (with
        /// this system's separator); "." when both are the same. Throws ArgumentException when the
        /// two have different roots, so no relative path exists.
        /// </summary>
        public static string RelativePathTo(string fromDirectory, string toPath)
        {
            if (string.IsNullOrEmpty(fromDirectory) || string.IsNullOrEmpty(toPath))
                throw new ArgumentException("Both paths are required.");

            string from = Path.GetFullPath(NormalizeSeparators(fromDirectory));
            string to = Path.GetFullPath(NormalizeSeparators(toPath));
            if (string.Compare(Path.GetPathRoot(from), Path.GetPathRoot(to), StringComparison.OrdinalIgnoreCase) != 0)
                throw new ArgumentException(string.Format("'{0}' and '{1}' have different roots.", fromDirectory, toPath));

            char[] seps = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string[] fromParts = from.Substring(Path.GetPathRoot(from).Length).Split(seps, StringSplitOptions.RemoveEmptyEntries);
            string[] toParts = to.Substring(Path.GetPathRoot(to).Length).Split(seps, StringSplitOptions.RemoveEmptyEntries);

            int common = 0;
            while (common < fromParts.Length && common < toParts.Length &&
                   string.Compare(fromParts[common], toParts[common], StringComparison.OrdinalIgnoreCase) == 0)
                common++;

            List<string> parts = new List<string>();
            for (int i = common; i < fromParts.Length; i++)
                parts.Add("..");
            for (int i = common; i < toParts.Length; i++)
                parts.Add(toParts[i]);

            if (parts.Count == 0)
                return ".";
            return string.Join(Path.DirectorySeparatorChar.ToString(), parts.ToArray());
        }

        private static string Resolve(string rootDirectory, XmlNode node, string attRelative, string attAbsolute,
                                      string attUnc, bool bDirectory, ref bool bExists)
        {
            bExists = false;
            if (node == null || node.Attributes == null)
                return null;

            List<string> candidates = new List<string>();
            string rel = PnPProjectUtils.GetXmlAttributeValue(node, attRelative);
            if (!string.IsNullOrEmpty(rel) && !string.IsNullOrEmpty(rootDirectory))
            {
                try
                {
                    candidates.Add(Path.GetFullPath(Path.Combine(NormalizeSeparators(rootDirectory), NormalizeSeparators(rel))));
                }
                catch (Exception)
                {
                }
            }
            string abs = PnPProjectUtils.GetXmlAttributeValue(node, attAbsolute);
            if (!string.IsNullOrEmpty(abs))
                candidates.Add(abs);
            string unc = PnPProjectUtils.GetXmlAttributeValue(node, attUnc);
            if (!string.IsNullOrEmpty(unc))
                candidates.Add(unc);

            foreach (string candidate in candidates)
            {
                if (bDirectory ? Directory.Exists(candidate) : File.Exists(candidate))
                {
                    bExists = true;
                    return candidate;
                }
            }
            return candidates.Count > 0 ? candidates[0] : null;
        }

        private static void SetPath(XmlDocument doc, string rootDirectory, XmlNode node, string path,
                                    string attAbsolute, string attRelative, string attUnc)
        {
            if (node == null)
                return;

            string rel = string.Empty;
            string unc = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                if (!string.IsNullOrEmpty(rootDirectory))
                {
                    try
                    {
                        rel = RelativePathTo(rootDirectory, path);
                    }
                    catch (Exception)
                    {
                        // different roots: only the absolute and UNC forms are kept
                    }
                }
                try
                {
                    unc = Autodesk.ZenlaTro.Common.ShareCollection.PathToUnc(path);
                }
                catch (Exception)
                {
                }
            }
            SetAttribute(doc, node, attAbsolute, path ?? string.Empty);
            SetAttribute(doc, node, attRelative, rel);
            SetAttribute(doc, node, attUnc, unc ?? string.Empty);
        }

        private static void SetAttribute(XmlDocument doc, XmlNode node, string name, string value)
        {
            XmlAttribute att = node.Attributes[name];
            if (att == null)
            {
                att = doc.CreateAttribute(name);
                node.Attributes.Append(att);
            }
            att.Value = value;
        }

        // Project files written on Windows carry '\' in relative paths.
        private static string NormalizeSeparators(string path)
        {
            if (Path.DirectorySeparatorChar == '\\')
                return path;
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
