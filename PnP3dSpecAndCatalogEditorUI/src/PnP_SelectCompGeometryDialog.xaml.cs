/*
 * Family kinds; BlockFamily and eP3dBlock are aliases sharing eBlockBased's value 0.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public enum FamilyType
    {
        eNone = -1,
        eBlockBased = 0,
        eP3dParametric = 1,
        BlockFamily = eBlockBased,
        eP3dBlock = eBlockBased
    }
}
