// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Specification): the spec sheet's units
// and the branch table editor's settings, kept as attributes of the spec's EngineeringItems table.
using System;
using System.Globalization;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
    public partial class SpecSheetSettings
    {
        private const string UnitsAttribute = "SPECSHEETUNITS";
        private const string BranchTableAttribute = "BRANCHTABLE_";

        /// <summary>The unit system of the spec sheet; imperial until one is set.</summary>
        public Units SpecSheetUnits
        {
            get
            {
                string value = m_table.GetTableAttributeValue(UnitsAttribute);
                return string.IsNullOrEmpty(value) ? Units.Imperial : (Units)Enum.Parse(typeof(Units), value);
            }
            set { m_table.SetTableAttribute(UnitsAttribute, value.ToString(), "String"); }
        }

        private string BranchTableValue(string name)
        {
            return m_table.GetTableAttributeValue(BranchTableAttribute + name);
        }

        /// <summary>A copy of the settings stored in the spec (defaults for those never set); setting it stores them all.</summary>
        public BranchTableEditorSettings BranchTableEditorSettings
        {
            get
            {
                BranchTableEditorSettings settings = new BranchTableEditorSettings();
                if (string.IsNullOrEmpty(BranchTableValue("STYLE")))
                    return settings;
                settings.HorizontalAxisTitle = BranchTableValue("HORIZONTALTITLE");
                settings.VerticalAxisTitle = BranchTableValue("VERTICALTITLE");
                settings.LegendNotes = BranchTableValue("LEGENDNOTES");
                settings.DisplayLegendNotesType = (DisplayLegendNotesType)Enum.Parse(typeof(DisplayLegendNotesType), BranchTableValue("NOTESTYPE"));
                settings.DisplayBranchCellsStyle = (DisplayBranchCellsStyle)Enum.Parse(typeof(DisplayBranchCellsStyle), BranchTableValue("STYLE"));
                settings.IsDisplayCellShaded = bool.Parse(BranchTableValue("SHADED"));
                return settings;
            }
            set
            {
                m_table.SetTableAttribute(BranchTableAttribute + "HORIZONTALTITLE", value.HorizontalAxisTitle ?? string.Empty, "String");
                m_table.SetTableAttribute(BranchTableAttribute + "VERTICALTITLE", value.VerticalAxisTitle ?? string.Empty, "String");
                m_table.SetTableAttribute(BranchTableAttribute + "LEGENDNOTES", value.LegendNotes ?? string.Empty, "String");
                m_table.SetTableAttribute(BranchTableAttribute + "NOTESTYPE", value.DisplayLegendNotesType.ToString(), "String");
                m_table.SetTableAttribute(BranchTableAttribute + "SHADED", value.IsDisplayCellShaded.ToString(CultureInfo.InvariantCulture), "String");
                m_table.SetTableAttribute(BranchTableAttribute + "STYLE", value.DisplayBranchCellsStyle.ToString(), "String");
            }
        }
    }
}
