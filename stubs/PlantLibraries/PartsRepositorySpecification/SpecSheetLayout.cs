// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Specification): the spec sheet's
// layout (grouping, order of categories and classes, hidden class names, class aliases) and the notes of its groups,
// kept as attributes of the spec's EngineeringItems table (lists as XML); every change is kept at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
    // Named values kept, in order, in a table attribute.
    internal class AttributeItems
    {
        private readonly PnPTable m_table;
        private readonly string m_attribute;

        public AttributeItems(PnPTable table, string attribute)
        {
            m_table = table;
            m_attribute = attribute;
        }

        public List<KeyValuePair<string, string>> Load()
        {
            List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();
            string xml = m_table.GetTableAttributeValue(m_attribute);
            if (string.IsNullOrEmpty(xml))
                return items;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Item")
                        items.Add(new KeyValuePair<string, string>(reader.GetAttribute("Key"), reader.GetAttribute("Value")));
                }
            }
            return items;
        }

        public void Store(List<KeyValuePair<string, string>> items)
        {
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("Items");
                foreach (KeyValuePair<string, string> item in items)
                {
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("Key", item.Key);
                    writer.WriteAttributeString("Value", item.Value ?? string.Empty);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            m_table.SetTableAttribute(m_attribute, xml.ToString(), "String");
        }

        public int IndexOf(List<KeyValuePair<string, string>> items, string key)
        {
            return items.FindIndex(i => string.Compare(i.Key, key, true) == 0);
        }

        /// <summary>The value kept under the key; null when there is none.</summary>
        public string Get(string key)
        {
            List<KeyValuePair<string, string>> items = Load();
            int index = IndexOf(items, key);
            return index < 0 ? null : items[index].Value;
        }

        /// <summary>Keeps the value under the key, replacing the one it had.</summary>
        public void Set(string key, string value)
        {
            List<KeyValuePair<string, string>> items = Load();
            int index = IndexOf(items, key);
            KeyValuePair<string, string> item = new KeyValuePair<string, string>(key, value);
            if (index < 0)
                items.Add(item);
            else
                items[index] = item;
            Store(items);
        }

        /// <summary>Takes the key's item away; false when there was none.</summary>
        public bool Remove(string key)
        {
            List<KeyValuePair<string, string>> items = Load();
            int index = IndexOf(items, key);
            if (index < 0)
                return false;
            items.RemoveAt(index);
            Store(items);
            return true;
        }
    }

    public partial class SpecSheetSettings
    {
        private const string GroupingAttribute = "SPECSHEETGROUPING";

        /// <summary>How the spec sheet groups its rows (by part name, part category or both); 0 until one is set.</summary>
        public int SpecSheetGrouping
        {
            get
            {
                int grouping;
                return int.TryParse(m_table.GetTableAttributeValue(GroupingAttribute), out grouping) ? grouping : 0;
            }
            set { m_table.SetTableAttribute(GroupingAttribute, value.ToString(), "String"); }
        }

        public SpecSheetClassOrder ClassOrder
        {
            get { return new SpecSheetClassOrder(new AttributeItems(m_table, "SPECSHEETCLASSORDER"), m_table); }
        }

        /// <summary>The classes whose names the spec sheet does not show.</summary>
        public SpecSheetHiddenNames HiddenNames
        {
            get { return new SpecSheetHiddenNames(new AttributeItems(m_table, "SPECSHEETHIDDENNAMES")); }
        }

        public AliasNames AliasNames
        {
            get { return new AliasNames(new AttributeItems(m_table, "SPECSHEETALIASNAMES")); }
        }
    }

    /// <summary>
    /// The order of the spec sheet's categories and of the classes in each category. What has never been moved comes
    /// after what has, in the sheet's own order (by name; a class's category is its first part's PartCategory); a move
    /// first puts what has never been moved at the end in that order, so that it moves from where the sheet shows it.
    /// </summary>
    public class SpecSheetClassOrder
    {
        private readonly AttributeItems m_items;
        private readonly PnPTable m_table;

        internal SpecSheetClassOrder(AttributeItems items, PnPTable table)
        {
            m_items = items;
            m_table = table;
        }

        /// <summary>The ordered categories (category, empty class) and classes (category, class).</summary>
        public List<KeyValuePair<string, string>> Entries
        {
            get { return m_items.Load(); }
        }

        private void Move(string category, string className, int step)
        {
            List<KeyValuePair<string, string>> items = m_items.Load();
            foreach (string name in SheetNames(category, className == null))
            {
                KeyValuePair<string, string> item = new KeyValuePair<string, string>(className == null ? name : category, className == null ? string.Empty : name);
                if (!items.Exists(i => string.Compare(i.Key, item.Key, true) == 0 && string.Compare(i.Value, item.Value, true) == 0))
                    items.Add(item);
            }
            List<int> peers = new List<int>();
            int at = -1;
            for (int i = 0; i < items.Count; i++)
            {
                bool peer = className == null ? items[i].Value.Length == 0 : string.Compare(items[i].Key, category, true) == 0 && items[i].Value.Length > 0;
                if (!peer)
                    continue;
                if (string.Compare(className == null ? items[i].Key : items[i].Value, className ?? category, true) == 0)
                    at = peers.Count;
                peers.Add(i);
            }
            if (at < 0)
            {
                items.Add(new KeyValuePair<string, string>(category, className ?? string.Empty));
                peers.Add(items.Count - 1);
                at = peers.Count - 1;
            }
            int other = at + step;
            if (other >= 0 && other < peers.Count)
            {
                KeyValuePair<string, string> moved = items[peers[at]];
                items[peers[at]] = items[peers[other]];
                items[peers[other]] = moved;
            }
            m_items.Store(items);
        }

        /// <summary>The category of each class of the spec: its first part's PartCategory.</summary>
        public Dictionary<string, string> ClassCategories()
        {
            Dictionary<string, string> classCategories = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (PnPRow row in m_table.Select())
            {
                if (!classCategories.ContainsKey(row.Table.Name))
                    classCategories.Add(row.Table.Name, row.Table.AllColumns.Contains("PartCategory") ? Convert.ToString(row["PartCategory"]) : string.Empty);
            }
            return classCategories;
        }

        // The spec's categories, or the classes of the category, by name.
        private SortedSet<string> SheetNames(string category, bool categories)
        {
            SortedSet<string> names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> entry in ClassCategories())
            {
                if (categories)
                    names.Add(entry.Value);
                else if (string.Compare(entry.Value, category, true) == 0)
                    names.Add(entry.Key);
            }
            return names;
        }

        public void MoveUp(string category)
        {
            Move(category, null, -1);
        }

        public void MoveDown(string category)
        {
            Move(category, null, 1);
        }

        public void MoveUp(string category, string className)
        {
            Move(category, className, -1);
        }

        public void MoveDown(string category, string className)
        {
            Move(category, className, 1);
        }

        public void Clear()
        {
            m_items.Store(new List<KeyValuePair<string, string>>());
        }
    }

    public class SpecSheetHiddenNames
    {
        private readonly AttributeItems m_items;

        internal SpecSheetHiddenNames(AttributeItems items)
        {
            m_items = items;
        }

        public bool Contains(string className)
        {
            return m_items.IndexOf(m_items.Load(), className) >= 0;
        }

        public void Add(string className)
        {
            List<KeyValuePair<string, string>> items = m_items.Load();
            if (m_items.IndexOf(items, className) >= 0)
                return;
            items.Add(new KeyValuePair<string, string>(className, string.Empty));
            m_items.Store(items);
        }

        public bool Remove(string className)
        {
            return m_items.Remove(className);
        }
    }

    /// <summary>The name the spec sheet shows for a class.</summary>
    public class AliasName
    {
        public AliasName(string className, string alias)
        {
            ClassName = className;
            Alias = alias;
        }

        public string ClassName { get; private set; }
        public string Alias { get; private set; }
    }

    public class AliasNames
    {
        private readonly AttributeItems m_items;

        internal AliasNames(AttributeItems items)
        {
            m_items = items;
        }

        /// <summary>The alias of the class; null when it has none.</summary>
        public string this[string className]
        {
            get { return m_items.Get(className); }
        }

        /// <summary>Sets the class's alias, replacing the one it had.</summary>
        public void AddNewAlias(AliasName alias)
        {
            m_items.Set(alias.ClassName, alias.Alias);
        }

        /// <summary>Takes the class's alias away; false when it had none.</summary>
        public bool Remove(string className)
        {
            return m_items.Remove(className);
        }
    }

    /// <summary>The notes of a spec sheet group (a class or category).</summary>
    public class GroupNote
    {
        public GroupNote(string groupName, string notes)
        {
            GroupName = groupName;
            Notes = notes;
        }

        public string GroupName { get; private set; }
        public string Notes { get; private set; }
    }

    public class GroupNotes
    {
        private readonly AttributeItems m_items;

        internal GroupNotes(AttributeItems items)
        {
            m_items = items;
        }

        /// <summary>The notes of the group; empty when it has none.</summary>
        public string this[string groupName]
        {
            get { return m_items.Get(groupName) ?? string.Empty; }
        }

        public void Add(GroupNote note)
        {
            List<KeyValuePair<string, string>> items = m_items.Load();
            items.Add(new KeyValuePair<string, string>(note.GroupName, note.Notes));
            m_items.Store(items);
        }

        public bool Remove(string groupName)
        {
            return m_items.Remove(groupName);
        }
    }

    public partial class PipePartSpecification
    {
        /// <summary>The notes of the spec sheet's groups.</summary>
        public GroupNotes Notes
        {
            get { return new GroupNotes(new AttributeItems(EngineeringItemsTable, "SPECSHEETGROUPNOTES")); }
        }
    }
}
