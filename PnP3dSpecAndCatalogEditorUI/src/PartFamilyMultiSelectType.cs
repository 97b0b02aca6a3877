
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Enumerator to tell the type of PartFamilyMultiSelect
    /// </summary>
    public enum PartFamilyMultiSelectType
    {
        /// <summary>
        /// non manual edit
        /// </summary>
        eNone,
        /// <summary>
        /// manual edit same class same script
        /// </summary>
        eSameClassSameScript,
        /// <summary>
        /// manual edit same class different script
        /// </summary>
        eSameClassDifScript,
        /// <summary>
        /// manula edit difference class different script
        /// </summary>
        eDifClassDifScript,
        /// <summary>
        /// a single part family selected
        /// </summary>
        eSingleSelect = eNone,
        /// <summary>
        /// a single part family selected
        /// </summary>
        SingleType = eNone,
        /// <summary>
        /// a single part family selected
        /// </summary>
        eSamePartFamily = eNone
    }
}
