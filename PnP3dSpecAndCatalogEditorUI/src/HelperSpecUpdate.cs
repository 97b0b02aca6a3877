using System.IO;
using Autodesk.ZenlaTro.P3dSpecAndCatalogEditorMgd;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public static partial class Helper
    {
        /// <summary>The folder of the user's spec update settings: the Support folder of the roaming folder.</summary>
        public static string GetSpecUpdateSettingsPath()
        {
            return Path.Combine(P3dSpecAndCatalogEditorUtils.GetRoamingRootFolderPath(), "Support");
        }
    }
}
