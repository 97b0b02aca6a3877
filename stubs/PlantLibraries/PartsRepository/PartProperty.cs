// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): the description of a part or port
// property, read from its data-layer column and the column's attributes.
using System;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public class PartProperty
    {
        public const string HiddenAttribute = "HIDDEN";
        public const string AddedAttribute = "ADDED";

        private readonly Dictionary<string, string> m_attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public PartProperty()
        {
        }

        /// <summary>A new property: its name, value type, length (of a string) and default value.</summary>
        public PartProperty(string name, Type type, int length, object defaultValue)
        {
            Name = name;
            Type = type;
            Length = length;
            DefaultValue = defaultValue;
            DisplayName = name;
        }

        /// <summary>A new property with its display name and column attributes.</summary>
        public PartProperty(string name, Type type, int length, object defaultValue, string displayName, Dictionary<string, string> attributes)
            : this(name, type, length, defaultValue)
        {
            DisplayName = displayName;
            if (attributes != null)
                foreach (KeyValuePair<string, string> attribute in attributes)
                    m_attributes[attribute.Key] = attribute.Value;
        }

        /// <summary>The column attributes set on the property.</summary>
        public IEnumerable<KeyValuePair<string, string>> Attributes
        {
            get { return m_attributes; }
        }

        public int Length { get; set; }

        internal PartProperty(PnPTable table, PnPColumn column)
        {
            Name = column.Name;
            Type = column.DataType;
            IsReadOnly = column.ReadOnly;
            DefaultValue = column.DefaultValue;
            foreach (string key in new[] { PnPDatabase.DisplayNameAttribute, HiddenAttribute, AddedAttribute, "UNITTYPE" })
            {
                string value = table.GetColumnAttribute(column.Name, key);
                if (value != null)
                    m_attributes[key] = value;
            }
            string display = GetAttributeValue(PnPDatabase.DisplayNameAttribute);
            DisplayName = string.IsNullOrEmpty(display) ? Name : display;
            IsHidden = string.Compare(GetAttributeValue(HiddenAttribute), "true", true) == 0;
            IsAdded = string.Compare(GetAttributeValue(AddedAttribute), "true", true) == 0;
        }

        public string Name { get; set; }
        public Type Type { get; set; }
        public bool IsAdded { get; set; }
        public bool IsHidden { get; set; }
        public bool IsReadOnly { get; set; }
        public string DisplayName { get; set; }
        public object DefaultValue { get; set; }

        /// <summary>The value of a column attribute (DISPLAYNAME, UNITTYPE, ...); null when it is not set.</summary>
        public string GetAttributeValue(string name)
        {
            string value;
            return m_attributes.TryGetValue(name, out value) ? value : null;
        }
    }
}
