/*
 * Property kinds for size components; nNone (0) means none.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public enum eSizeComponentPropType
    {
        nNone = 0,
        nPortType = 1,
        nParameterType = 2,
        nSizeComponent = 3,
        nOther = 4
    }
}
