// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the spec editor's
// user settings (whether closing asks to save, what a printed spec sheet shows), kept as an XML file like the other
// dialog settings.
namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public class SpecEditorSettings
    {
        public SpecEditorSettings()
        {
            PromptForSave = true;
            PrintFileDetails = true;
            PrintColumnHeaders = true;
        }

        public bool PromptForSave { get; set; }
        public bool PrintFileDetails { get; set; }
        public bool PrintColumnHeaders { get; set; }
    }

    public static partial class XmlIO_Helper
    {
        public static void ReadSpecEditorUserSettingsXML(ref SpecEditorSettings settings)
        {
            settings = Read<SpecEditorSettings>("SpecEditor");
        }

        public static void WriteSpecEditorUserSettingsXML(SpecEditorSettings settings)
        {
            Write("SpecEditor", settings);
        }
    }
}
