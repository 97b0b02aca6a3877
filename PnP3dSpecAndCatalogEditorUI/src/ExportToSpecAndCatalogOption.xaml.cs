/*
 * Export scopes: spec and branch table, full spec, filtered or full catalog.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public enum ExportType
    {
        eSpecAndBranchTable = 0,
        eFullSpec,
        eCurrentCatalogFilter,
        eFullCatalog
    }
}
