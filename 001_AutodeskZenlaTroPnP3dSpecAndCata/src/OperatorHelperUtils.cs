using System;
using System.Xml.Serialization;
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Column and field names shared by the actuator tables. They are mutable static fields, not
    /// constants, so any code can reassign them.
    /// </summary>
    public class OperatorHelperUtils
    {
        public static string ValvePartGuidColName = "GUID";

        public static string SizeColName = "Size";

        public static string ActuatorGeometryDefinition = "ContentGeometryParamDefinition";

        public static string ActuatorTypeColName = "Operator";

        public static string RepositoryColName = "From";

        public static string ActuatorFamilyGuidColName = "AFGUID";

        public static string GROUP = "Group";

        public static string TYPE = "Type";

        public static string VARIES = "*VARIES*";


        public OperatorHelperUtils()
        {
        }
    }
}
