// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): a map's class maps, each a named list of property
// pairs (a property and the external property or value it comes from), read from and written to XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Autodesk.ZenlaTro.Common
{
    [Serializable]
    public class PnPPropertyPair
    {
        public PnPPropertyPair()
        {
            Name = string.Empty;
            ExternalPropertyName = string.Empty;
        }

        public string Name { get; set; }
        public string ExternalPropertyName { get; set; }
        /// <summary>Set when the external name is itself the value rather than the name of a column.</summary>
        public bool SyncExtProperty { get; set; }
    }

    /// <summary>Property pairs in order, found by name (case-insensitive).</summary>
    public class PnPPropertyPairCollection : IEnumerable<PnPPropertyPair>
    {
        private readonly List<PnPPropertyPair> m_pairs = new List<PnPPropertyPair>();

        public int Count
        {
            get { return m_pairs.Count; }
        }

        /// <summary>The pair of the property; null when there is none.</summary>
        public PnPPropertyPair this[string name]
        {
            get { return m_pairs.Find(p => string.Compare(p.Name, name, true) == 0); }
        }

        public PnPPropertyPair this[int index]
        {
            get { return m_pairs[index]; }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public void Add(PnPPropertyPair pair)
        {
            m_pairs.Add(pair);
        }

        public void Remove(PnPPropertyPair pair)
        {
            m_pairs.Remove(pair);
        }

        public void Clear()
        {
            m_pairs.Clear();
        }

        public IEnumerator<PnPPropertyPair> GetEnumerator()
        {
            return m_pairs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A named class map: the native class it maps to (where it maps a class) and its property pairs.</summary>
    public class PnPClassMap
    {
        public PnPClassMap()
        {
            Name = string.Empty;
            NativeClassName = string.Empty;
            PropertyPairCollection = new PnPPropertyPairCollection();
        }

        public string Name { get; set; }
        public string NativeClassName { get; set; }
        public PnPPropertyPairCollection PropertyPairCollection { get; private set; }
    }

    public partial class PnPMap
    {
        private readonly List<PnPClassMap> m_classMaps = new List<PnPClassMap>();

        /// <summary>The class maps in order.</summary>
        public List<PnPClassMap> ClassMaps
        {
            get { return m_classMaps; }
        }

        /// <summary>The class map of the name (case-insensitive); null when there is none.</summary>
        public PnPClassMap this[string name]
        {
            get { return m_classMaps.Find(m => string.Compare(m.Name, name, true) == 0); }
        }

        /// <summary>Reads the class maps of an element: ClassMap elements holding Property elements.</summary>
        public static PnPMap FromXml(XmlElement root)
        {
            PnPMap map = new PnPMap();
            foreach (XmlElement cm in root.SelectNodes("ClassMap"))
            {
                PnPClassMap classMap = new PnPClassMap();
                classMap.Name = cm.GetAttribute("Name");
                classMap.NativeClassName = cm.GetAttribute("NativeClassName");
                foreach (XmlElement p in cm.SelectNodes("Property"))
                {
                    PnPPropertyPair pair = new PnPPropertyPair();
                    pair.Name = p.GetAttribute("Name");
                    pair.ExternalPropertyName = p.GetAttribute("External");
                    pair.SyncExtProperty = string.Compare(p.GetAttribute("Sync"), "true", true) == 0;
                    classMap.PropertyPairCollection.Add(pair);
                }
                map.ClassMaps.Add(classMap);
            }
            return map;
        }

        public void ToXml(XmlElement root)
        {
            foreach (PnPClassMap classMap in m_classMaps)
            {
                XmlElement cm = root.OwnerDocument.CreateElement("ClassMap");
                cm.SetAttribute("Name", classMap.Name);
                if (!string.IsNullOrEmpty(classMap.NativeClassName))
                    cm.SetAttribute("NativeClassName", classMap.NativeClassName);
                foreach (PnPPropertyPair pair in classMap.PropertyPairCollection)
                {
                    XmlElement p = root.OwnerDocument.CreateElement("Property");
                    p.SetAttribute("Name", pair.Name);
                    p.SetAttribute("External", pair.ExternalPropertyName);
                    if (pair.SyncExtProperty)
                        p.SetAttribute("Sync", "true");
                    cm.AppendChild(p);
                }
                root.AppendChild(cm);
            }
        }
    }
}
