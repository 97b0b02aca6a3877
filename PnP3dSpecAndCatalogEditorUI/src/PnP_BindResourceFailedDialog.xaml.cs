namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// eOk is zero and eFailed is one; values 2 to 5 are partial binds, each naming which of port,
    /// preview or dimension is still unbound.
    /// </summary>
    public enum BindResourceErrorState
    {
        /// <summary>
        /// Resource Bind OK.
        /// </summary>
        eOk = 0,
        /// <summary>
        /// Resource Bind with Failed.
        /// </summary>
        eFailed = 1,
        /// <summary>
        /// Resource Bind State: Geometry rep Model Bind, But port not bind.
        /// </summary>
        eNoPortBind = 2,
        /// <summary>
        /// Resource Bind State: If the geometry representation type is preview image, and not bind, but both port and dimension is ok.
        /// </summary>
        eNoPreviewBind = 3,
        /// <summary>
        /// Resource Bind State: If the geometry representation type is Standard Dimension, but not bind, but both port and preview is ok.
        /// </summary>
        eNoDimensionBind = 4,
        /// <summary>
        /// Resource Bind State: Geometry rep Model Bind, Port Bind, But Preview and Dimension not bind.
        /// </summary>
        eNoPreviewAndDimensionBind = 5
    }
}
