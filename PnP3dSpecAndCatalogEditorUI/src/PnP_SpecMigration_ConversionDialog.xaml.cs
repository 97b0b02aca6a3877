/*
 * Source format for spec migration import: MDB, CSV or text.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public enum SpecMigration_ConversionDialog_UseCase
    {
        eImportFromMDB = 0,
        eImportFromCSV = 1,
        eImportFromTxt = 2
    }
}
