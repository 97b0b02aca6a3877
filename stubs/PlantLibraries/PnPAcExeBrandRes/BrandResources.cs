// Stand-in for the product's branding resources (Autodesk.ZenlaTro.PnPAcExeBrandRes): the application icon and the
// product names shown in dialogs. Plain names: the real product's names and icon are not available.
using System.Drawing;

namespace Autodesk.ZenlaTro.PnPAcExeBrandRes
{
    public static class Resourses
    {
        /// <summary>The welcome screen's pictures: plain colour fields here (the product's artwork is not available).</summary>
        public static Bitmap SEWelcome
        {
            get { return Plain(480, 320, Color.SteelBlue); }
        }

        public static Bitmap SEWelcomeTop
        {
            get { return Plain(480, 60, Color.LightSteelBlue); }
        }

        private static Bitmap Plain(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(color);
            return bitmap;
        }

        /// <summary>The editor's application icon (here the system's application icon).</summary>
        public static Icon SEAppIco
        {
            get { return SystemIcons.Application; }
        }
    }

    public static class Helper
    {
        public const string PlantProductName = "Plant Design";
        public const string SpecCatalogName = "Spec and Catalog Editor";
        public const string ReleaseYear = "2026";

        public static string GetPlantProductName()
        {
            return PlantProductName;
        }

        public static string GetPlantProuctNameWithReleaseYear()
        {
            return PlantProductName + " " + ReleaseYear;
        }

        public static string GetSpecCatalogName()
        {
            return SpecCatalogName;
        }

        public static string GetSpecCatalogNameWithReleaseYear()
        {
            return SpecCatalogName + " " + ReleaseYear;
        }
    }
}
