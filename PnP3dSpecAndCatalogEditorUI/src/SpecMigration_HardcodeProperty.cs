namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// A hardcode rule of the migration, ready to apply to a part: when the compared (part or port) property of a part
    /// of PartType has PropertyValue, the hardcode (part or port) property gets HardcodePropertyValue.
    /// </summary>
    public class HardcodeProperty
    {
        public HardcodeProperty()
        {
            PartType = string.Empty;
            PropertyName = string.Empty;
            PortName = string.Empty;
            HardcodePropertyName = string.Empty;
            HardcodePortName = string.Empty;
        }

        public string PartType { get; set; }
        public string PropertyComparer { get; set; }
        public string PropertyValue { get; set; }
        public bool IsStringComparison { get; set; }

        public string PropertyName { get; set; }
        public bool IsPortProperty { get; set; }
        public string PortName { get; set; }

        public string HardcodePropertyName { get; set; }
        public string HardcodePropertyValue { get; set; }
        public bool IsHardcodePortProperty { get; set; }
        public string HardcodePortName { get; set; }
    }
}
