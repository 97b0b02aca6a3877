// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the page setup the
// user chose for printing (margins in device-independent pixels), kept as an XML file like the other dialog settings.
namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public class PageSetupSettings
    {
        public PageSetupSettings()
        {
            LeftMargin = RightMargin = TopMargin = BottomMargin = 48;
        }

        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
    }

    public static partial class XmlIO_Helper
    {
        public static void ReadPageSetupUserSettingsXML(ref PageSetupSettings settings)
        {
            settings = Read<PageSetupSettings>("PageSetup");
        }

        public static void WritePageSetupUserSettingsXML(PageSetupSettings settings)
        {
            Write("PageSetup", settings);
        }
    }
}
