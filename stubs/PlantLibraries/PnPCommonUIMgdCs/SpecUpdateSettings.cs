// Stand-in for the product's common UI library (Autodesk.ZenlaTro.PnPCommonUIMgdCs): the spec update settings, which
// properties of each part class a spec takes over from its catalog. Each class has a table of its properties (name, flag,
// display name); the technical standard's flags come from the template's column attribute UPDATEAUTOMATICALLY, the
// user's from an XML file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Xml.Linq;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnPCommonUIMgdCs
{
    public enum SettingType
    {
        eTechnicalStandard = 0,
    }

    public class SpecUpdateSettings
    {
        public const string PropertyColumn = "Property";
        public const string UpdateColumn = "Update Automatically";
        public const string PropertyNameColumn = "Property Name";
        public const string UpdateAttribute = "UPDATEAUTOMATICALLY";

        private readonly Dictionary<string, DataTable> m_classes = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);
        private string m_xmlFilePath;

        public SpecUpdateSettings(SettingType type)
        {
            Type = type;
        }

        public SettingType Type { get; private set; }

        /// <summary>Whether properties a user added to a class (not in the settings) are updated too.</summary>
        public bool BeUpdateUserAddedProperty { get; set; }

        private DataTable ClassTable(string className, bool create)
        {
            DataTable table;
            if (className == null || (!m_classes.TryGetValue(className, out table) && !create))
                return null;
            if (table == null)
            {
                table = new DataTable(className);
                table.Columns.Add(PropertyColumn, typeof(string));
                table.Columns.Add(UpdateColumn, typeof(bool));
                table.Columns.Add(PropertyNameColumn, typeof(string));
                m_classes[className] = table;
            }
            return table;
        }

        private void SetFlag(string className, string property, string displayName, bool update)
        {
            DataTable table = ClassTable(className, true);
            foreach (DataRow row in table.Rows)
            {
                if (string.Equals((string)row[PropertyColumn], property, StringComparison.OrdinalIgnoreCase))
                {
                    row[UpdateColumn] = update;
                    return;
                }
            }
            table.Rows.Add(property, update, displayName ?? property);
        }

        /// <summary>The settings of the template's part classes: every property of each class, flagged by its column attribute.</summary>
        public static SpecUpdateSettings GetFromDBSchema(PartsRepository.PartsRepository repository, SettingType type)
        {
            SpecUpdateSettings settings = new SpecUpdateSettings(type);
            foreach (PnPTable table in repository.Database.Tables)
            {
                if (!table.IsKindOf("EngineeringItems"))
                    continue;
                settings.ClassTable(table.Name, true);
                foreach (PnPColumn column in table.AllColumns)
                {
                    if (column.ColumnName == PnPDatabase.PnPID)
                        continue;
                    string flag = table.GetColumnAttribute(column.ColumnName, UpdateAttribute);
                    string display = table.GetColumnAttribute(column.ColumnName, PnPDatabase.DisplayNameAttribute);
                    settings.SetFlag(table.Name, column.ColumnName, string.IsNullOrEmpty(display) ? column.ColumnName : display,
                        flag == "1" || string.Equals(flag, "true", StringComparison.OrdinalIgnoreCase));
                }
            }
            return settings;
        }

        /// <summary>The settings in the XML file; null when there is no such file.</summary>
        public static SpecUpdateSettings LoadFromXml(string fileName, SettingType type)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return null;
            XElement root = XElement.Load(fileName);
            SpecUpdateSettings settings = new SpecUpdateSettings(type);
            settings.BeUpdateUserAddedProperty = (bool?)root.Attribute("UpdateUserAddedProperty") ?? false;
            foreach (XElement cls in root.Elements("Class"))
            {
                string className = (string)cls.Attribute("Name");
                settings.ClassTable(className, true);
                foreach (XElement prop in cls.Elements("Property"))
                    settings.SetFlag(className, (string)prop.Attribute("Name"), (string)prop.Attribute("DisplayName"), (bool?)prop.Attribute("Update") ?? false);
            }
            settings.m_xmlFilePath = fileName;
            return settings;
        }

        /// <summary>Takes the source's flags for the properties the target has, and its user-added choice; a null target becomes the source.</summary>
        public static void MergeCopy(ref SpecUpdateSettings target, SpecUpdateSettings source)
        {
            if (source == null)
                return;
            if (target == null)
            {
                target = source;
                return;
            }
            target.BeUpdateUserAddedProperty = source.BeUpdateUserAddedProperty;
            foreach (KeyValuePair<string, DataTable> cls in source.m_classes)
            {
                DataTable table = target.ClassTable(cls.Key, false);
                if (table == null)
                    continue;
                Dictionary<string, bool> flags = source.getPartClassSettingDictionary(cls.Key);
                foreach (DataRow row in table.Rows)
                {
                    bool update;
                    if (flags.TryGetValue((string)row[PropertyColumn], out update))
                        row[UpdateColumn] = update;
                }
            }
        }

        public void SetXmlFilePath(string fileName)
        {
            m_xmlFilePath = fileName;
        }

        /// <summary>Writes the settings to their XML file.</summary>
        public void SaveToXml()
        {
            XElement root = new XElement("SpecUpdateSettings", new XAttribute("UpdateUserAddedProperty", BeUpdateUserAddedProperty));
            foreach (KeyValuePair<string, DataTable> cls in m_classes)
            {
                XElement element = new XElement("Class", new XAttribute("Name", cls.Key));
                foreach (DataRow row in cls.Value.Rows)
                    element.Add(new XElement("Property", new XAttribute("Name", row[PropertyColumn]),
                        new XAttribute("DisplayName", row[PropertyNameColumn]), new XAttribute("Update", row[UpdateColumn])));
                root.Add(element);
            }
            root.Save(m_xmlFilePath);
        }

        public Dictionary<string, bool> getPartClassSettingDictionary(string className)
        {
            Dictionary<string, bool> flags = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            DataTable table = ClassTable(className, false);
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                    flags[(string)row[PropertyColumn]] = (bool)row[UpdateColumn];
            }
            return flags;
        }

        /// <summary>The class's table (edits to it are the settings' own); null for a class without settings.</summary>
        public DataTable getPartClassSettingDataTable(string className)
        {
            return ClassTable(className, false);
        }

        public DataTable getPartClassSettingDataTableAllChecked(string className)
        {
            return SetAll(className, true);
        }

        public DataTable getPartClassSettingDataTableAllUnchecked(string className)
        {
            return SetAll(className, false);
        }

        private DataTable SetAll(string className, bool update)
        {
            DataTable table = ClassTable(className, false);
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                    row[UpdateColumn] = update;
            }
            return table;
        }

        /// <summary>How many of the class's properties are updated and how many are not.</summary>
        public void getPartClassSettingStatus(string className, out int trueCount, out int falseCount)
        {
            trueCount = 0;
            falseCount = 0;
            foreach (bool update in getPartClassSettingDictionary(className).Values)
            {
                if (update)
                    trueCount++;
                else
                    falseCount++;
            }
        }

        /// <summary>
        /// The properties of the class to update: those flagged, and with bUpdateUser the repository's properties of the
        /// class that the settings do not know (user-added ones).
        /// </summary>
        public StringCollection getPartClassUpdateProps(string className, PartsRepository.PartsRepository repository, bool bUpdateUser)
        {
            StringCollection props = new StringCollection();
            Dictionary<string, bool> flags = getPartClassSettingDictionary(className);
            foreach (KeyValuePair<string, bool> flag in flags)
            {
                if (flag.Value)
                    props.Add(flag.Key);
            }
            PnPTable table = bUpdateUser && repository != null ? repository.GetPartTable(className) : null;
            if (table != null)
            {
                foreach (PnPColumn column in table.AllColumns)
                {
                    if (column.ColumnName != PnPDatabase.PnPID && !flags.ContainsKey(column.ColumnName) && !props.Contains(column.ColumnName))
                        props.Add(column.ColumnName);
                }
            }
            return props;
        }
    }
}
