/*
 * Identifies which editor tab is meant; eNone (0) means no tab.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public enum SnCTabType
    {
        eNone = 0,
        eSpecEditor = 1,
        eBranchTableEditor = 2,
        eCatalogEditor = 3
    }
}
