/*
 * Size origin and geometry kind enums; eParametricGeometry equals ePlant3DParametric (0).
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public enum AddedSizeType
    {
        eNewCreated = 0,
        eCopyFromOther = 1
    }

    public enum NewCompGeometryType
    {
        ePlant3DParametric = 0,
        eParametricGeometry = ePlant3DParametric,
        eCustomGeometry = 1
    }
}
