// The property editor window, faked for the tests: PropertyManager.cs and HelperEditProperties.cs name its nested
// enum, and the real window needs WPF, which Mono lacks. Those two files are compiled into the test assembly (see the
// project file) against this plain class.
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class EditProperties
    {
        public enum eAddRemove { eAddProperty, eRemoveProperty, eDoNothing };
    }
}
