// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the welcome screen's
// user settings (whether it shows at start, the recently used specs and catalogs), kept like the other dialog settings.
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    /// <summary>A recently used file: its display name and path.</summary>
    public class RecentFile
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class WelcomeScreenSettings
    {
        public WelcomeScreenSettings()
        {
            RecentSpecs = new List<RecentFile>();
            RecentCatalogs = new List<RecentFile>();
        }

        public bool DoNotShow { get; set; }
        /// <summary>The recent files, the most recent first.</summary>
        public List<RecentFile> RecentSpecs { get; set; }
        public List<RecentFile> RecentCatalogs { get; set; }

        public void ClearRecentFiles()
        {
            RecentSpecs.Clear();
            RecentCatalogs.Clear();
        }
    }

    public static partial class XmlIO_Helper
    {
        public static void ReadWelcomeScreenUserSettingsXML(ref WelcomeScreenSettings settings)
        {
            settings = Read<WelcomeScreenSettings>("WelcomeScreen");
        }

        public static void WriteWelcomeScreenUserSettingsXML(WelcomeScreenSettings settings)
        {
            Write("WelcomeScreen", settings);
        }
    }
}
