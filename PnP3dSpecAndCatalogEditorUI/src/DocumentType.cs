namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>The kind of an opened file, as the version check reads it (1 spec, 2 catalog).</summary>
    public enum DocumentType
    {
        eSpec = 1,
        eCatalog = 2
    }
}
