// Stand-in for the product's content-migration mapping library (Autodesk.ZenlaTro.PnP3dContentMigration): the mapping
// files of a migration from another format. Each mapping reads its XML file from the mapping folder when it is made and
// writes it back with WriteToXmlFile.
//  - class mapping: ClassMap elements; one per external class (its NativeClassName and property pairs), one named by the
//    content base (properties every class has) and one per port (S1, S2, ...; port property pairs);
//  - geometry mapping: Class elements (external class, Match = the properties whose values pick a script) holding Script
//    elements (Values = the matched values, Name = the geometry script) with Param elements (Name, Value = expression);
//  - utility (property translation) mapping: ClassMap elements named by a property, pairs from an external value (Name)
//    to the value used here (External);
//  - misc mapping: MiscMap attributes and lists (Item elements) of the migration's settings and hardcode rules.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.PnP3dContentMigration
{
    public static class PnP3dEXTToP3dHelperMapping
    {
        private static string s_folder;

        /// <summary>Where the mapping files are: PNP_MIGRATION_MAPPINGS when set, else the program's Migration folder.</summary>
        public static string MappingFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(s_folder))
                    return s_folder;
                string dir = Environment.GetEnvironmentVariable("PNP_MIGRATION_MAPPINGS");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Migration") : dir;
            }
            set { s_folder = value; }
        }

        /// <summary>The tab-separated actuator table: a row per actuator with its size range and units.</summary>
        public static string ActuatorConfigFileName
        {
            get { return Path.Combine(MappingFolder, "ActuatorConfig.txt"); }
        }

        internal static string FullPath(string fileName)
        {
            return Path.IsPathRooted(fileName) ? fileName : Path.Combine(MappingFolder, fileName);
        }

        internal static XmlDocument Load(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            return doc;
        }

        internal static StringCollection ReadList(XmlElement root, string name)
        {
            StringCollection list = new StringCollection();
            XmlNode node = root.SelectSingleNode(name);
            if (node != null)
            {
                foreach (XmlNode item in node.SelectNodes("Item"))
                    list.Add(item.InnerText);
            }
            return list;
        }
    }

    public abstract class PnP3dEXTToP3dMappingFile
    {
        protected PnP3dEXTToP3dMappingFile(string fileName)
        {
            FileName = PnP3dEXTToP3dHelperMapping.FullPath(fileName);
        }

        public string FileName { get; private set; }

        protected abstract void Write(XmlElement root);

        public void WriteToXmlFile()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Mapping");
            doc.AppendChild(root);
            Write(root);
            doc.Save(FileName);
        }
    }

    public class PnP3dEXTToP3dClassMapping : PnP3dEXTToP3dMappingFile
    {
        /// <summary>Port class maps and port properties are named by this and the port number: S1, S2, ...</summary>
        public const string PORTSUFFIX = "S";

        private readonly string m_contentBase;

        public PnP3dEXTToP3dClassMapping(string contentBase, string fileName)
            : base(fileName)
        {
            m_contentBase = contentBase;
            BaseMap = PnPMap.FromXml(PnP3dEXTToP3dHelperMapping.Load(FileName).DocumentElement);
        }

        public PnPMap BaseMap { get; private set; }

        protected override void Write(XmlElement root)
        {
            BaseMap.ToXml(root);
        }

        /// <summary>The class the external class maps to; empty when it is not mapped.</summary>
        public string FindNativeClassName(string externalClassName)
        {
            PnPClassMap map = string.IsNullOrEmpty(externalClassName) ? null : BaseMap[externalClassName];
            return map == null ? string.Empty : map.NativeClassName;
        }

        /// <summary>The pairs of properties every class has (the content base's class map).</summary>
        public PnPPropertyPairCollection FindBasePropertiesMapping()
        {
            PnPClassMap map = BaseMap[m_contentBase];
            return map == null ? new PnPPropertyPairCollection() : map.PropertyPairCollection;
        }

        /// <summary>The base pairs and those of the external class, a class pair replacing the base pair of its name; null for an unmapped class.</summary>
        public PnPPropertyPairCollection FindPropertiesMappingByExternalClassName(string externalClassName)
        {
            PnPClassMap map = string.IsNullOrEmpty(externalClassName) ? null : BaseMap[externalClassName];
            if (map == null)
                return null;
            PnPPropertyPairCollection pairs = new PnPPropertyPairCollection();
            foreach (PnPPropertyPair pair in FindBasePropertiesMapping())
            {
                if (!map.PropertyPairCollection.Contains(pair.Name))
                    pairs.Add(pair);
            }
            foreach (PnPPropertyPair pair in map.PropertyPairCollection)
                pairs.Add(pair);
            return pairs;
        }

        /// <summary>The pairs of a port's properties (its class map: S1, S2, ...); empty when the port has none.</summary>
        public PnPPropertyPairCollection FindPortProperiesMapping(string portName)
        {
            PnPClassMap map = BaseMap[portName];
            return map == null ? new PnPPropertyPairCollection() : map.PropertyPairCollection;
        }
    }

    public class P3dGeomPropertyPair
    {
        /// <summary>The script parameter.</summary>
        public string Name { get; set; }
        /// <summary>The expression that computes it from the external row.</summary>
        public string ExternalValue { get; set; }
    }

    public class P3dGeometryScript
    {
        public P3dGeometryScript()
        {
            MatchValues = new StringCollection();
            Parameters = new List<P3dGeomPropertyPair>();
        }

        public StringCollection MatchValues { get; private set; }
        public string ScriptName { get; set; }
        public List<P3dGeomPropertyPair> Parameters { get; private set; }
    }

    public class P3dGeometryClass
    {
        public P3dGeometryClass()
        {
            PropertiesToMatch = new StringCollection();
            Scripts = new List<P3dGeometryScript>();
        }

        public string Name { get; set; }
        public StringCollection PropertiesToMatch { get; private set; }
        public List<P3dGeometryScript> Scripts { get; private set; }
    }

    public class P3dGeometryMap
    {
        public P3dGeometryMap()
        {
            Classes = new List<P3dGeometryClass>();
        }

        public List<P3dGeometryClass> Classes { get; private set; }

        public P3dGeometryClass this[string name]
        {
            get { return Classes.Find(c => string.Compare(c.Name, name, true) == 0); }
        }
    }

    public class PnP3dEXTToP3dGeometryMapping : PnP3dEXTToP3dMappingFile
    {
        public PnP3dEXTToP3dGeometryMapping(string fileName)
            : base(fileName)
        {
            BaseMap = new P3dGeometryMap();
            foreach (XmlElement c in PnP3dEXTToP3dHelperMapping.Load(FileName).DocumentElement.SelectNodes("Class"))
            {
                P3dGeometryClass gc = new P3dGeometryClass();
                gc.Name = c.GetAttribute("Name");
                gc.PropertiesToMatch.AddRange(Split(c.GetAttribute("Match")));
                foreach (XmlElement s in c.SelectNodes("Script"))
                {
                    P3dGeometryScript script = new P3dGeometryScript();
                    script.ScriptName = s.GetAttribute("Name");
                    script.MatchValues.AddRange(Split(s.GetAttribute("Values")));
                    foreach (XmlElement p in s.SelectNodes("Param"))
                        script.Parameters.Add(new P3dGeomPropertyPair { Name = p.GetAttribute("Name"), ExternalValue = p.GetAttribute("Value") });
                    gc.Scripts.Add(script);
                }
                BaseMap.Classes.Add(gc);
            }
        }

        public P3dGeometryMap BaseMap { get; private set; }

        private static string[] Split(string list)
        {
            return string.IsNullOrEmpty(list) ? new string[0] : list.Split(',');
        }

        protected override void Write(XmlElement root)
        {
            XmlDocument doc = root.OwnerDocument;
            foreach (P3dGeometryClass gc in BaseMap.Classes)
            {
                XmlElement c = doc.CreateElement("Class");
                c.SetAttribute("Name", gc.Name);
                string[] match = new string[gc.PropertiesToMatch.Count];
                gc.PropertiesToMatch.CopyTo(match, 0);
                c.SetAttribute("Match", string.Join(",", match));
                foreach (P3dGeometryScript script in gc.Scripts)
                {
                    XmlElement s = doc.CreateElement("Script");
                    string[] values = new string[script.MatchValues.Count];
                    script.MatchValues.CopyTo(values, 0);
                    s.SetAttribute("Values", string.Join(",", values));
                    s.SetAttribute("Name", script.ScriptName);
                    foreach (P3dGeomPropertyPair pair in script.Parameters)
                    {
                        XmlElement p = doc.CreateElement("Param");
                        p.SetAttribute("Name", pair.Name);
                        p.SetAttribute("Value", pair.ExternalValue);
                        s.AppendChild(p);
                    }
                    c.AppendChild(s);
                }
                root.AppendChild(c);
            }
        }

        public bool DoesGeomMappingExist(string externalClassName)
        {
            return BaseMap[externalClassName] != null;
        }

        public StringCollection FindPropertyNamesToMatch(string externalClassName)
        {
            P3dGeometryClass gc = BaseMap[externalClassName];
            return gc == null ? null : gc.PropertiesToMatch;
        }

        /// <summary>
        /// The script whose match values equal the given values (case-insensitive, in order) and its parameters; empty
        /// when no script matches.
        /// </summary>
        public string FindScriptNameAndParameters(string externalClassName, StringCollection values, ref List<P3dGeomPropertyPair> parameters)
        {
            P3dGeometryClass gc = BaseMap[externalClassName];
            if (gc == null)
                return string.Empty;
            foreach (P3dGeometryScript script in gc.Scripts)
            {
                if (script.MatchValues.Count != values.Count)
                    continue;
                bool match = true;
                for (int i = 0; i < values.Count && match; i++)
                    match = string.Compare((values[i] ?? string.Empty).Trim(), script.MatchValues[i].Trim(), true) == 0;
                if (match)
                {
                    parameters = new List<P3dGeomPropertyPair>(script.Parameters);
                    return script.ScriptName;
                }
            }
            return string.Empty;
        }
    }

    public class PnP3dEXTToP3dUtilityMapping : PnP3dEXTToP3dMappingFile
    {
        public PnP3dEXTToP3dUtilityMapping(string fileName)
            : base(fileName)
        {
            BaseMap = PnPMap.FromXml(PnP3dEXTToP3dHelperMapping.Load(FileName).DocumentElement);
        }

        public PnPMap BaseMap { get; private set; }

        protected override void Write(XmlElement root)
        {
            BaseMap.ToXml(root);
        }

        /// <summary>Whether the property's values are translated.</summary>
        public bool RequiresRepresentationChange(string propertyName)
        {
            return BaseMap[propertyName] != null;
        }

        /// <summary>The value used here for the external value (case-insensitive); the value itself when it has no translation.</summary>
        public string ConvertRepresentation(string propertyName, string value)
        {
            PnPClassMap map = BaseMap[propertyName];
            PnPPropertyPair pair = map == null ? null : map.PropertyPairCollection[value];
            return pair == null ? value : pair.ExternalPropertyName;
        }
    }

    public class P3dHardcodeItem
    {
        /// <summary>The property compared (a port property as NAME[#]N).</summary>
        public string Name { get; set; }
        /// <summary>The part class the rule applies to; empty for all.</summary>
        public string PartType { get; set; }
        /// <summary>STRINGEQUALS or NUMBEREQUALS.</summary>
        public string PropertyComparer { get; set; }
        public string PropertyValue { get; set; }
        /// <summary>The property set when the value matches, and the value it gets.</summary>
        public string HardcodePropertyName { get; set; }
        public string HardcodePropertyValue { get; set; }
    }

    public class P3dMiscMap
    {
        public P3dMiscMap()
        {
            HardcodeItemCollection = new List<P3dHardcodeItem>();
        }

        public bool AutoCreateActuators { get; set; }
        public bool EnableHardcodeRules { get; set; }
        public bool FillEmptyPropertiesToMatch { get; set; }
        /// <summary>The column whose translated value replaces the [**] mark of an ISO symbol definition.</summary>
        public string ISOsubstituter { get; set; }
        /// <summary>The column shown for each row while it is migrated.</summary>
        public string RunningTextProperty { get; set; }
        public StringCollection CascadingOrConditions { get; set; }
        public StringCollection CascadingPortProperties { get; set; }
        public StringCollection ClassNamesIgnoreList { get; set; }
        public StringCollection ErrorLogPropertyNames { get; set; }
        public StringCollection PartFamilyIdList { get; set; }
        public StringCollection PartSizeIdList { get; set; }
        public List<P3dHardcodeItem> HardcodeItemCollection { get; private set; }
    }

    public class PnP3dEXTToP3dMiscMapping : PnP3dEXTToP3dMappingFile
    {
        private static readonly string[] s_lists = { "CascadingOrConditions", "CascadingPortProperties", "ClassNamesIgnoreList", "ErrorLogPropertyNames", "PartFamilyIdList", "PartSizeIdList" };

        public PnP3dEXTToP3dMiscMapping(string fileName)
            : base(fileName)
        {
            XmlElement root = PnP3dEXTToP3dHelperMapping.Load(FileName).DocumentElement;
            P3dMiscMap map = new P3dMiscMap();
            map.AutoCreateActuators = string.Compare(root.GetAttribute("AutoCreateActuators"), "true", true) == 0;
            map.EnableHardcodeRules = string.Compare(root.GetAttribute("EnableHardcodeRules"), "true", true) == 0;
            map.FillEmptyPropertiesToMatch = string.Compare(root.GetAttribute("FillEmptyPropertiesToMatch"), "true", true) == 0;
            map.ISOsubstituter = root.GetAttribute("ISOsubstituter");
            map.RunningTextProperty = root.GetAttribute("RunningTextProperty");
            foreach (string list in s_lists)
                typeof(P3dMiscMap).GetProperty(list).SetValue(map, PnP3dEXTToP3dHelperMapping.ReadList(root, list), null);
            foreach (XmlElement h in root.SelectNodes("Hardcode"))
            {
                map.HardcodeItemCollection.Add(new P3dHardcodeItem
                {
                    Name = h.GetAttribute("Name"),
                    PartType = h.GetAttribute("PartType"),
                    PropertyComparer = h.GetAttribute("Comparer"),
                    PropertyValue = h.GetAttribute("Value"),
                    HardcodePropertyName = h.GetAttribute("SetProperty"),
                    HardcodePropertyValue = h.GetAttribute("SetValue"),
                });
            }
            BaseMap = map;
        }

        public P3dMiscMap BaseMap { get; private set; }

        protected override void Write(XmlElement root)
        {
            XmlDocument doc = root.OwnerDocument;
            root.SetAttribute("AutoCreateActuators", BaseMap.AutoCreateActuators.ToString());
            root.SetAttribute("EnableHardcodeRules", BaseMap.EnableHardcodeRules.ToString());
            root.SetAttribute("FillEmptyPropertiesToMatch", BaseMap.FillEmptyPropertiesToMatch.ToString());
            root.SetAttribute("ISOsubstituter", BaseMap.ISOsubstituter);
            root.SetAttribute("RunningTextProperty", BaseMap.RunningTextProperty);
            foreach (string list in s_lists)
            {
                XmlElement e = doc.CreateElement(list);
                foreach (string item in (StringCollection)typeof(P3dMiscMap).GetProperty(list).GetValue(BaseMap, null))
                    e.AppendChild(doc.CreateElement("Item")).InnerText = item;
                root.AppendChild(e);
            }
            foreach (P3dHardcodeItem item in BaseMap.HardcodeItemCollection)
            {
                XmlElement h = doc.CreateElement("Hardcode");
                h.SetAttribute("Name", item.Name);
                h.SetAttribute("PartType", item.PartType);
                h.SetAttribute("Comparer", item.PropertyComparer);
                h.SetAttribute("Value", item.PropertyValue);
                h.SetAttribute("SetProperty", item.HardcodePropertyName);
                h.SetAttribute("SetValue", item.HardcodePropertyValue);
                root.AppendChild(h);
            }
        }
    }
}
