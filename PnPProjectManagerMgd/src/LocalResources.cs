/*
 * Exposes localized message strings through one ResourceManager that is created on first use. Each
 * property passes its own key to Get, which looks the string up in Culture on every access, so a
 * change to Culture takes effect on the next read. When Culture is null, the current UI culture is
 * used.
 */
using System.Globalization;
using System.Resources;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// Strongly typed access to the strings of LocalResources.resx (embedded as
    /// Autodesk.ZenlaTro.ProjectManager.LocalResources.resources).
    /// </summary>
    internal class LocalResources
    {
        private static ResourceManager s_resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is built once and then reused by every later lookup.
                if (s_resourceManager == null)
                    s_resourceManager = new ResourceManager("Autodesk.ZenlaTro.ProjectManager.LocalResources", typeof(LocalResources).Assembly);
                return s_resourceManager;
            }
        }

        /// <summary>
        /// Culture to look strings up in; null means the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            // GetString returns null when the key is found neither in the culture nor in its
            // fallbacks, so any property below can yield null.
            return ResourceManager.GetString(name, Culture);
        }

        /// <summary>
        /// The lookup key is the string literal, not the property name; it must match the .resx
        /// entry exactly.
        /// </summary>
        internal static string IDS_DrawingNo { get { return Get("IDS_DrawingNo"); } }
        internal static string IDS_ERR_CASE_EXISTS { get { return Get("IDS_ERR_CASE_EXISTS"); } }
        internal static string IDS_ERR_COLUMN_NOT_EXISTS { get { return Get("IDS_ERR_COLUMN_NOT_EXISTS"); } }
        internal static string IDS_ERR_DWG_CANNOT_REMOVE { get { return Get("IDS_ERR_DWG_CANNOT_REMOVE"); } }
        internal static string IDS_ERR_DWG_NEEDS_RECOVERY { get { return Get("IDS_ERR_DWG_NEEDS_RECOVERY"); } }
        internal static string IDS_ERR_FILE_NOT_FOUND { get { return Get("IDS_ERR_FILE_NOT_FOUND"); } }
        internal static string IDS_ERR_INCOMPATIBLE_PROJECT_FORMAT { get { return Get("IDS_ERR_INCOMPATIBLE_PROJECT_FORMAT"); } }
        internal static string IDS_ERR_INCOMPLETE_RULE { get { return Get("IDS_ERR_INCOMPLETE_RULE"); } }
        internal static string IDS_ERR_PROJECT_NOT_EXISTS { get { return Get("IDS_ERR_PROJECT_NOT_EXISTS"); } }
        internal static string IDS_ERR_PROJECT_NOT_INITALIZED { get { return Get("IDS_ERR_PROJECT_NOT_INITALIZED"); } }
        internal static string IDS_ERR_TABLE_NOT_EXISTS { get { return Get("IDS_ERR_TABLE_NOT_EXISTS"); } }
        internal static string IDS_ERR_UNSUPPORTED_PROJECT_VERSION { get { return Get("IDS_ERR_UNSUPPORTED_PROJECT_VERSION"); } }
    }
}
