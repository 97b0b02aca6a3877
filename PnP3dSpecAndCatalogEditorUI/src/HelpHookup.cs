/*
 * Central table of help topic ID strings for the spec and catalog editor's windows, migration
 * mapping tabs and utility dialogs, plus one static method that opens help for a given ID. Dialogs
 * pass one of these constants to InvokeHelp. InvokeHelp turns the ID into a help location through
 * RegUtils.GetWBHUrl and hands that location to Windows Forms help. The class holds no state, so
 * any window can call it in any order.
 */
using System;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    internal class HelpHookup
    {
        #region Spec and Catalog Editor UI string constants
        /// <summary>
        /// Topic IDs for the editor windows and their dialogs. For example, LayoutAndSettings
        /// passes P3D_TOPIC_ID_SPEC_CATALOG_UI_SPECEDITORLAYOUTANDSETTINGSDIALOG when F1 or its
        /// Help button is used. Only the string value reaches the help lookup, so renaming a
        /// constant changes nothing for the user, but editing a value changes which topic opens.
        /// </summary>
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_SPECSANDCATALOGSEDITOR = "SpecsAndCatalogsEditor";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_SPECEDITOR = "SpecEditor";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_BRANCHTABLEEDITOR = "BranchTableEditor";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_CATALOGEDITOR = "CatalogEditor";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_CATALOGBROWSER = "CatalogBrowser";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_ADDCOMPONENTADVANCEDEDITINGTABLE = "AddComponentAdvancedEditingTable";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_CATALOGEDITORPARTGEOMETRY = "CatalogEditorPartGeometry";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_CATALOGCONNECTIONPORTS = "CatalogConnectionPorts";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_CATALOGEDITORSIZES = "CatalogEditorSizes";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_CREATESPECDIALOG = "CreateSpecDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_CREATESPECFROMEXISTINGDIALOG = "CreateSpecFromExistingDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_CREATECATALOGFROMEXISTINGDIALOG = "CreateCatalogFromExistingDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_DUPLICATEPARTFAMILYDIALOG = "DuplicatePartFamilyDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_EDITPARTSDIALOGPARTLISTDIALOG = "EditPartsDialogPartListDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_EDITPARTSDIALOGEDITPROPERTIESDIALOG = "EditPartsDialogEditPropertiesDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_EXPORTDATADIALOG = "SpecsAndCatalogsExportDataDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_PARTUSEPRIORITYDIALOG = "PartUsePriorityDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_SPECEDITORLAYOUTANDSETTINGSDIALOG = "SpecEditorLayoutAndSettingsDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_RESOLVEEXCELIMPORTCHANGESDIALOG = "ResolveExcelImportChangesDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_BRANCHTABLESETUPDIALOG = "BranchTableSetupDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_SELECTBRANCHLISTDIALOG = "SelectBranchListDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_ADDPARTSTOSPECDIALOG = "AddPartsToSpecDialog";        
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_MODIFYCATALOGPROPERTIESDIALOG = "ModifyCatalogPropertiesDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_ASSIGNVALVEOPERTATORS = "AssignValveOperatorsDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_ASSIGNWALLMAPPING = "AssignDINWallThicknessMappingDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_EDITWALLMAPPING = "EditDINWallThicknessMappingTableDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_SELECTBRANCHCONNECTIONDIALOG = "SelectBranchConnectionDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_EXPANDGROUPDIALOG = "ExpandGroupDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_EDITSPECDESCRIPTIONDIALOG = "EditSpecDescriptionDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_ADDNOTESTOGROUPDIALOG = "AddNotesToGroupDialog";        
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_SELECTBLOCKDEFINITIONDIALOG = "SelectBlockDefinitionDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_GENERATESIZERANGEDIALOG = "GenerateSizeRangeDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_VALVEOPERATORMAPPINGDIALOG = "ValveOperatorMappingDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_CREATENEWP3DPARAMETRICGRAPHICS = "AddComponentPlant3DParametricGraphics";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_CREATENEWCUSTOMPARAMETRICGRAPHICS = "AddComponentCustomGraphics";
        #endregion

        #region Spec and Catalog AutoPLANT P3D Migration UI string constants
        /// <summary>
        /// One topic per tab of the mapping dialog, so each tab can open its own help page. The
        /// groups for the other source formats below follow the same three-tab pattern.
        /// </summary>
        public const string P3D_TOPIC_ID_SPEC_MIGRATION_AUTOPLANTTOP3DMAPPINGDLGCLASSMAPPINGTAB = "AutoPlantToPlant3DClassMappingDialogClassMappingTab";
        public const string P3D_TOPIC_ID_SPEC_MIGRATION_AUTOPLANTTOP3DMAPPINGDLGGEOMAPPINGTAB = "AutoPlantToPlant3DClassMappingDialogGeometryMappingTab";
        public const string P3D_TOPIC_ID_SPEC_MIGRATION_AUTOPLANTTOP3DMAPPINGDLGEQUIVALENTCONVERSIONTAB = "AutoPlantToPlant3DClassMappingDialogEquivalentConversionTab";
        #endregion
        #region Spec and Catalog CADWorx P3D Migration UI string constants
        /// <summary>
        /// The value, not the constant name, decides the topic. Here the constant named
        /// ...EQUIVALENTCONVERSIONTAB holds a PropertyTranslationTab ID.
        /// </summary>
        public const string P3D_TOPIC_ID_SPEC_MIGRATION_CADWORXTOP3DMAPPINGDLGCLASSMAPPINGTAB = "CADWorxToPlant3DClassMappingDialogClassMappingTab";
        public const string P3D_TOPIC_ID_SPEC_MIGRATION_CADWORXTOP3DMAPPINGDLGGEOMAPPINGTAB = "CADWorxToPlant3DClassMappingDialogGeometryMappingTab";
        public const string P3D_TOPIC_ID_SPEC_MIGRATION_CADWORXTOP3DMAPPINGDLGEQUIVALENTCONVERSIONTAB = "CADWorxToPlant3DClassMappingDialogPropertyTranslationTab";
        #endregion
        #region Spec and Catalog External CSV P3D Migration UI string constants
        public const string P3D_TOPIC_ID_SPEC_MIGRATION_EXTERNALTOP3DMAPPINGDLGCLASSMAPPINGTAB = "CSVToPlant3DClassMappingDialogClassMappingTab";
        public const string P3D_TOPIC_ID_SPEC_MIGRATION_EXTERNALTOP3DMAPPINGDLGGEOMAPPINGTAB = "CSVToPlant3DClassMappingDialogGeometryMappingTab  ";
        public const string P3D_TOPIC_ID_SPEC_MIGRATION_EXTERNALTOP3DMAPPINGDLGEQUIVALENTCONVERSIONTAB = "CSVToPlant3DClassMappingDialogPropertyTranslationTab";
        #endregion

        #region Spec and Catalog Utility constants
        /// <summary>
        /// Several values here differ from their constant names. The AUTOPLANT converter constant
        /// holds an External ID, and the block-based component constant holds PLANTPARTCONVERT.
        /// Find callers by constant name and topics by value.
        /// </summary>
        public const string P3D_TOPIC_ID_SPEC_CATALOG_BATCHASSIGNLONGDESCRIPTIONSTYLES = "BatchAssignLongDescriptionStyles";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_CONVERTAUTOPLANTSPECSANDCATALOGSDIALOG = "ConvertExternalSpecsAndCatalogsDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_CONVERTCADWORXSPECSANDCATALOGSDIALOG = "ConvertCadworxSpecsDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_CONVERTEXTERNALSPECSANDCATALOGSDIALOG = "ConvertExternalSpecsAndCatalogsDialogCSV";


        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_ADDSTANDARDBOLTLENGTHMAPPING = "StandardBoltLengthMappingAddDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_UI_EDITSTANDARDBOLTLENGTHMAPPING = "StandardBoltLengthMappingEditDialog";
        public const string P3D_TOPIC_ID_SPEC_CATALOG_BLOCKBASEDCOMPONENT = "PLANTPARTCONVERT";
        

        #endregion

        #region Static Help calls
        /// <summary>
        /// Opens the help topic for topicID without passing an owner window to ShowHelp. A null ID
        /// returns without showing anything. An empty or unknown string is not filtered and still
        /// goes to RegUtils.GetWBHUrl.
        /// </summary>
        static public void InvokeHelp(String topicID)
        {

            if (topicID == null)
            {
                return;
            }

            // Help.ShowHelp comes from Windows Forms even though callers such as LayoutAndSettings
            // are WPF windows. Passing null as the parent control lets the call work without a
            // Windows Forms control to attach to.
            System.Windows.Forms.Help.ShowHelp(null, RegUtils.GetWBHUrl(topicID));
         }
        #endregion
    }
}
