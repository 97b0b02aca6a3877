// Stands in for the editor's valve operator mapping window (ValveOperatorMappingWindow.xaml.cs) where TimeBomb.cs names it:
// only its nested SourceType, in a plain class, so that ValveOperatorMappingMgd loads without WPF.
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class ValveOperatorMappingWindow
    {
        public enum SourceType
        { eSpec, eCatalog }
    }
}
