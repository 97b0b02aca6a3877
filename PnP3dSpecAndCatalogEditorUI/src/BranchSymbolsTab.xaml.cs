/*
 * Pairs an original name with a new name as two settable strings.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI {
    internal class BranchSymbolRenameItem
    {
        public string OriginalName { get; set; }
        public string NewName { get; set; }
    }
}
