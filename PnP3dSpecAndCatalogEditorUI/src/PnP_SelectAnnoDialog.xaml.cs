/*
 * Selection mode: none, by family or by group.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public enum SelectMode
    {
        eNone = 0,
        eFamily = 1,
        eGroup = 2
    }
}
