namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// The legend reads the symbol names, descriptions and notes through these existing methods.
    /// </summary>
    public partial class BranchTableEditor : Autodesk.ZenlaTro.PnP3dCustomControlLibrary.IBranchTableLegendOwner
    {
    }
}
