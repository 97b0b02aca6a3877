/*
 * Keeps a table of actuator types, each with a script name, an operator type and a control-valve
 * flag, and saves it to or loads it from an XML file. Entries live in a private dictionary keyed
 * by actuator type, which the XmlSerializer ignores. ToXml first copies the dictionary values into
 * ActuatorList, the only collection written to the file. LoadFromXml rebuilds the dictionary from
 * that list after reading. Changes made through Add, Remove or Clear therefore reach the list only
 * at the next ToXml. OperatorBasicInfo is a separate plain holder of one actuator's type, operator
 * type, control-valve flag and size strings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// One actuator type's row. The parameterless constructor and public settable properties are
    /// what XmlSerializer needs to rebuild it from an ActuatorEntry element.
    /// </summary>
    [Serializable]
    public class ActuatorTypeEntry
    {
        public ActuatorTypeEntry()
        {
        }

        public ActuatorTypeEntry(string actuatorType, string scriptName,string operatorType, bool bControlValve)
        {
            this.ActuatorType = actuatorType;
            this.ScriptName = scriptName;
            this.OperatorType = operatorType;
            BeControlValve = bControlValve;
        }

        public string ActuatorType { get; set; }

        public string ScriptName { get; set; }

        public string OperatorType { get; set; }

        public bool BeControlValve { get; set; }
    }

    [Serializable]
    [XmlType("ActuatorTypeSetting")]
    public class OperatorSetting
    {
        /// <summary>
        /// Lookup keyed by ActuatorType with the default case-sensitive comparer. XmlIgnore keeps
        /// it out of the file, so InitDictionary must refill it after deserializing.
        /// </summary>
        [XmlIgnore]
        Dictionary<string, ActuatorTypeEntry> ActuatorTypeEntryDictionary { get; set; }

        /// <summary>
        /// The serialized form, written as a Collection element with one ActuatorEntry child per
        /// entry. Only CopyToList fills it, before saving, and only InitDictionary reads it, after
        /// loading.
        /// </summary>
        [XmlArray("Collection")]
        [XmlArrayItem("ActuatorEntry", typeof(ActuatorTypeEntry))]
        public List<ActuatorTypeEntry> ActuatorList { get; set; }

        public OperatorSetting()
        {
            ActuatorTypeEntryDictionary = new Dictionary<string, ActuatorTypeEntry>();
            ActuatorList = new List<ActuatorTypeEntry>();
        }

        /// <summary>
        /// Empties only the dictionary; ActuatorList keeps its items until the next CopyToList.
        /// </summary>
        public void Clear()
        {
            ActuatorTypeEntryDictionary.Clear();

        }
        public void Add(string actuatorType, string scriptName, string operatorType, bool bControlValve)
        {
            ActuatorTypeEntry entry = new ActuatorTypeEntry(actuatorType, scriptName, operatorType, bControlValve);
            this.Add(entry);
        }


        /// <summary>
        /// Adding a type that is already present replaces its entry instead of throwing, so the
        /// last call for a type wins.
        /// </summary>
        public void Add(ActuatorTypeEntry entry)
        {
            if (this.Contains(entry.ActuatorType))
            {
                ActuatorTypeEntryDictionary[entry.ActuatorType] = entry;
                return;
            }

            ActuatorTypeEntryDictionary.Add(entry.ActuatorType, entry);
        }


        /// <summary>
        /// Returns true both when the type was removed and when it was never present, so the result
        /// does not show whether anything was removed.
        /// </summary>
        public bool Remove(string actuatorType)
        {
            if (this.Contains(actuatorType))
            {
                return this.ActuatorTypeEntryDictionary.Remove(actuatorType);
            }

            return true;
        }

        public bool Contains(string actuatorType)
        {
            return ActuatorTypeEntryDictionary.ContainsKey(actuatorType);
        }

        /// <summary>
        /// Gives null for an unknown type rather than throwing.
        /// </summary>
        public ActuatorTypeEntry GetActuatorTypeEntry(string actuatorType)
        {
            if (!this.Contains(actuatorType))
            {
                return null;
            }
            ActuatorTypeEntry temp = null;
            ActuatorTypeEntryDictionary.TryGetValue(actuatorType, out temp);
            return temp;
        }

        /// <summary>
        /// Linear scan comparing script names case-insensitively. When several types share a
        /// script, the one returned follows the dictionary's enumeration order.
        /// </summary>
        public ActuatorTypeEntry GetFirstMatchEntry(string scriptName)
        {
            foreach (KeyValuePair<string, ActuatorTypeEntry> kvp in ActuatorTypeEntryDictionary)
            {
                ActuatorTypeEntry entry = kvp.Value;
                if (string.Compare(entry.ScriptName, scriptName, true) == 0)
                {
                    return entry;
                }
            }

            return null;
        }

        [XmlIgnore]
        public int Count
        {
            get
            {
                return ActuatorTypeEntryDictionary.Count;
            }

        }

        /// <summary>
        /// Returns a new dictionary holding the same entry objects. Adding or removing keys in it
        /// leaves this setting unchanged, but edits to an entry's properties are shared.
        /// </summary>
        public Dictionary<string, ActuatorTypeEntry> GetActuatorTypeEntryDictionary()
        {
            Dictionary<string, ActuatorTypeEntry> dictionary = new Dictionary<string, ActuatorTypeEntry>();
            foreach (KeyValuePair<string, ActuatorTypeEntry> kvp in this.ActuatorTypeEntryDictionary)
            {
                dictionary.Add(kvp.Key, kvp.Value);
            }
            return dictionary;
        }
        private void CopyToList()
        {
            ActuatorList.Clear();
            foreach (KeyValuePair<string, ActuatorTypeEntry> kvp in ActuatorTypeEntryDictionary)
            {
                ActuatorList.Add(kvp.Value);
            }

        }

        /// <summary>
        /// A null or empty path falls back to GetSettingFilePath, just as in LoadFromXml.
        /// </summary>
        public void ToXml(string XMLFilePath)
        {
            // copy the items in dictionary to list
            this.CopyToList();
            string temppath = XMLFilePath;
            if (string.IsNullOrEmpty(temppath))
            {
                temppath = OperatorSetting.GetSettingFilePath();
            }

            // write the list out using the XmlSerializer
            XmlSerializer serializer = new XmlSerializer(typeof(OperatorSetting));
            // Encoding.Unicode writes the file as UTF-16.
            XmlWriter writer = new XmlTextWriter(temppath, System.Text.Encoding.Unicode);
            serializer.Serialize(writer, this);
            writer.Flush();
            writer.Close();
        }

        private void InitDictionary()
        {

            ActuatorTypeEntryDictionary.Clear();
            foreach (ActuatorTypeEntry entry in this.ActuatorList)
            {
                // Add throws if the file holds two entries with the same ActuatorType (compared
                // case-sensitively), or one whose type is missing and so null.
                ActuatorTypeEntryDictionary.Add(entry.ActuatorType, entry);
            }
        }

        /// <summary>
        /// Returns null when the file does not exist or its root element is not one the serializer
        /// accepts. Otherwise it returns the loaded setting with its dictionary rebuilt.
        /// </summary>
        public static OperatorSetting LoadFromXml(string XMLFilePath)
        {

            string temppath = XMLFilePath;
            if (string.IsNullOrEmpty(temppath))
            {
                temppath = OperatorSetting.GetSettingFilePath();
            }

            OperatorSetting proxyObj = null;
            if (File.Exists(temppath))
            {
                XmlTextReader reader = new XmlTextReader(temppath);
                // With DTD processing prohibited, a file containing a DTD makes the reader throw.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                XmlSerializer serializer = new XmlSerializer(typeof(OperatorSetting));
                // Checks that the root element matches the ActuatorTypeSetting name given by
                // XmlType before reading.
                if (serializer.CanDeserialize(reader))
                {
                    proxyObj = (OperatorSetting)serializer.Deserialize(reader);
                }
                reader.Close();
                if (proxyObj != null)
                    proxyObj.InitDictionary();
            }

            return proxyObj;

        }

        /// <summary>
        /// The default location used when a caller passes no path: a fixed file at the root of
        /// drive C.
        /// </summary>
        public static string GetSettingFilePath()
        {
            string filePath = @"C:\OperatorSetting.xml";

            return filePath;
        }

    }

    public class OperatorBasicInfo
    {
        /// <summary>
        /// actuator type name
        /// </summary>
        public string ActuatorType { get; set; }

        public string OperatorType { get; set; }

        /// <summary>
        /// indicate weather this valve is control vavle.
        /// </summary>
        public bool BeControlValve { get; set; }

        /// <summary>
        /// the height of selected actuator part
        /// </summary>
        public string ActuatorHeight { get; set; }

        /// <summary>
        /// the width of the selected actuator part
        /// </summary>
        public string ActuatorWidth { get; set; }

        public OperatorBasicInfo()
        {
        }
    }
}
