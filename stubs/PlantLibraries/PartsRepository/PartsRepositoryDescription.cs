// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): a spec's or catalog's description,
// the version its file was made in, the unit of its part sizes (attributes of its port table), and whether one part
// class is a kind of another.
using System;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartsRepository
    {
        private const string DescriptionAttribute = "DESCRIPTION";
        private const string SizeUnitsAttribute = "SIZEUNITS";

        public string Description
        {
            get { return PortTable.GetTableAttributeValue(DescriptionAttribute); }
            set { PortTable.SetTableAttribute(DescriptionAttribute, value, "String"); }
        }

        /// <summary>The version the file was made in.</summary>
        public string OriginalVersion
        {
            get { return Version; }
        }

        /// <summary>The unit of the part sizes; imperial until one is set.</summary>
        public Units SizeUnits
        {
            get
            {
                string value = PortTable.GetTableAttributeValue(SizeUnitsAttribute);
                return string.IsNullOrEmpty(value) ? Units.Imperial : (Units)Enum.Parse(typeof(Units), value);
            }
            set { PortTable.SetTableAttribute(SizeUnitsAttribute, value.ToString(), "String"); }
        }

        /// <summary>Whether the class is the other class or derives from it.</summary>
        public bool IsTypeOfPart(string className, string baseClassName)
        {
            for (DataObjects.PnPTable table = GetPartTable(className); table != null; table = table.BaseTable)
            {
                if (string.Compare(table.Name, baseClassName, true) == 0)
                    return true;
            }
            return false;
        }
    }
}
