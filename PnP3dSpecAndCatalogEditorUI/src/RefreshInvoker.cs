/*
 * Names what triggered a refresh: nothing, or the size-tab grid.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    internal enum RefreshInvoker
    {
        eNone = 0,
        eSizeTabGrid = 1
    }
}
