using System.Xml;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public static class XmlNodeExtensions
    {
        /// <summary>
        /// The attribute's value, or an empty string when the node or attribute is missing.
        /// </summary>
        public static string GetXmlAttributeValue(this XmlNode node, string name)
        {
            return PnPProjectUtils.GetXmlAttributeValue(node, name);
        }
    }
}
