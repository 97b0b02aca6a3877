// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): reads and writes the localized string-table XML files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// Localized display strings, looked up by table type and one or two keys.
    ///
    /// A string-table file looks like this (names and keys compare ignoring case):
    /// <code>
    /// &lt;StringTables&gt;
    ///   &lt;StringTable Type="PicklistValue"&gt;
    ///     &lt;String Key="Fluids" SubKey="W" Value="Water" /&gt;
    ///     &lt;String Key="Fluids" SubKey="W" Standard="DIN" Value="Wasser" /&gt;
    ///   &lt;/StringTable&gt;
    /// &lt;/StringTables&gt;
    /// </code>
    /// Type is a StringTableType name; SubKey is left out for one-key lookups; an entry with a
    /// Standard applies only while Override names that standard and then wins over the entry
    /// without one.
    /// Two files are read: TranslationFile (the application's strings) and CustomizationFile
    /// (the project's strings for the current culture), which wins over the first.
    /// SetLocalizedString changes the customization strings and writes them to CustomizationFile.
    /// </summary>
    public class AppStringTableReader
    {
        public enum StringTableType
        {
            // Table of projects that do not name their own (Project.GetStringTableType's default).
            Generic = 0,
            NONDIALOG_TEXT,
            ProjectProperties,
            ProjectPropertyName,
            DrawingProperties,
            DrawingHistoryStatus,
            PicklistName,
            PicklistValue,
            PicklistValueDescription,
            eDocProjectAutoGenDisplayName,
            eDocProjectAutoGenDescription,
            eDocDrawingAutoGenDisplayName,
            eDocDrawingAutoGenDescription,
            StringTableType_rowHeaders
        }

        private const string RootElement = "StringTables";
        private const string TableElement = "StringTable";
        private const string StringElement = "String";

        // One entry per file line; the dictionary key is built by MakeKey.
        private class Entry
        {
            public string Type;
            public string Key;
            public string SubKey;
            public string Standard;
            public string Value;
        }

        private Dictionary<string, Entry> m_translation = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, Entry> m_customization = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        private string m_translationFile;
        private string m_customizationFile;
        private string m_override;

        public AppStringTableReader()
        {
        }

        /// <summary>
        /// The standard (e.g. DIN, ISA) whose entries take precedence; empty for none.
        /// </summary>
        public string Override
        {
            get { return m_override; }
            set { m_override = value; }
        }

        /// <summary>
        /// Setting it reads the file; a missing or unreadable file gives no strings.
        /// </summary>
        public string TranslationFile
        {
            get { return m_translationFile; }
            set
            {
                m_translationFile = value;
                m_translation = Load(value);
            }
        }

        /// <summary>
        /// Setting it reads the file; a missing or unreadable file gives no strings.
        /// </summary>
        public string CustomizationFile
        {
            get { return m_customizationFile; }
            set
            {
                m_customizationFile = value;
                m_customization = Load(value);
            }
        }

        public bool FindLocalizedString(StringTableType type, string key, ref string localized)
        {
            return FindLocalizedString(type, key, null, ref localized);
        }

        /// <summary>
        /// True when a string is found; localized is left unchanged otherwise.
        /// </summary>
        public bool FindLocalizedString(StringTableType type, string key, string subKey, ref string localized)
        {
            if (key == null)
            {
                return false;
            }
            string typeName = type.ToString();
            foreach (Dictionary<string, Entry> layer in new[] { m_customization, m_translation })
            {
                Entry entry = null;
                if (!string.IsNullOrEmpty(m_override))
                {
                    layer.TryGetValue(MakeKey(typeName, key, subKey, m_override), out entry);
                }
                if (entry == null)
                {
                    layer.TryGetValue(MakeKey(typeName, key, subKey, null), out entry);
                }
                if (entry != null)
                {
                    localized = entry.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets (or, for a null value, removes) a project string and saves CustomizationFile.
        /// The string applies whatever the Override, so an entry for the current standard with
        /// the same keys is dropped.
        /// </summary>
        public void SetLocalizedString(StringTableType type, string key, string subKey, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            string typeName = type.ToString();
            if (!string.IsNullOrEmpty(m_override))
            {
                m_customization.Remove(MakeKey(typeName, key, subKey, m_override));
            }
            string dictKey = MakeKey(typeName, key, subKey, null);
            if (value == null)
            {
                m_customization.Remove(dictKey);
            }
            else
            {
                m_customization[dictKey] = new Entry { Type = typeName, Key = key, SubKey = subKey, Value = value };
            }
            Save();
        }

        private static string MakeKey(string type, string key, string subKey, string standard)
        {
            return string.Join("\u0001", type, key, subKey ?? string.Empty, standard ?? string.Empty);
        }

        private static Dictionary<string, Entry> Load(string fileName)
        {
            Dictionary<string, Entry> entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return entries;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(fileName);
            }
            catch (Exception)
            {
                // A damaged string table must not stop a project from opening: its strings are
                // simply not there.
                return entries;
            }
            foreach (XmlElement table in doc.SelectNodes("/" + RootElement + "/" + TableElement))
            {
                string type = table.GetAttribute("Type");
                foreach (XmlElement line in table.SelectNodes(StringElement))
                {
                    Entry entry = new Entry
                    {
                        Type = type,
                        Key = line.GetAttribute("Key"),
                        SubKey = line.HasAttribute("SubKey") ? line.GetAttribute("SubKey") : null,
                        Standard = line.HasAttribute("Standard") ? line.GetAttribute("Standard") : null,
                        Value = line.GetAttribute("Value")
                    };
                    // A later line with the same keys replaces an earlier one.
                    entries[MakeKey(type, entry.Key, entry.SubKey, entry.Standard)] = entry;
                }
            }
            return entries;
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(m_customizationFile))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement(RootElement);
            doc.AppendChild(root);
            Dictionary<string, XmlElement> tables = new Dictionary<string, XmlElement>(StringComparer.OrdinalIgnoreCase);
            foreach (Entry entry in m_customization.Values)
            {
                XmlElement table;
                if (!tables.TryGetValue(entry.Type, out table))
                {
                    table = doc.CreateElement(TableElement);
                    table.SetAttribute("Type", entry.Type);
                    root.AppendChild(table);
                    tables.Add(entry.Type, table);
                }
                XmlElement line = doc.CreateElement(StringElement);
                line.SetAttribute("Key", entry.Key);
                if (entry.SubKey != null)
                {
                    line.SetAttribute("SubKey", entry.SubKey);
                }
                if (entry.Standard != null)
                {
                    line.SetAttribute("Standard", entry.Standard);
                }
                line.SetAttribute("Value", entry.Value);
                table.AppendChild(line);
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(m_customizationFile));
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            doc.Save(m_customizationFile);
        }
    }
}
