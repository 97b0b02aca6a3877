namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Editable item of etables
    /// </summary>
    public interface ISizeItem
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is new.
        /// </summary>
        /// <value><c>true</c> if this instance is new; otherwise, <c>false</c>.</value>
        bool IsNew { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>the size.</value>
        string Size { get; set; }

        /// <summary>
        /// Gets or sets the part GUID.
        /// </summary>
        /// <value>the part GUID.</value>
        string PartGuid { get; set; }
    }
}
