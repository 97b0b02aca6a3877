/*
 * Hosts a mapping dialog with three tabs, class, geometry and utility, each holding an editor
 * built from the map the constructor receives. The import use case chosen at construction sets the
 * title and, together with the selected tab, the help topic opened by the Help button or F1. Apply
 * saves the three editors in turn and closes with a true result only when all succeed; Cancel
 * closes with false.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PnP3dContentMigration;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class SpecMigration_EditMapping
    {
        /// <summary>
        /// Import use case given at construction; InvokeHelp reads it to pick which family of help
        /// topics applies.
        /// </summary>
        private SpecMigration_ConversionDialog_UseCase m_CurrentType;

        public SpecMigration_EditMapping(PnPMap ClassBaseMap, P3dGeometryMap GeomBaseMap, PnPMap UtilityBaseMap, SpecMigration_ConversionDialog_UseCase type)
        {
            InitializeComponent();
            ExtraInitializeComponent(ClassBaseMap, GeomBaseMap, UtilityBaseMap, type);
        }

        /// <summary>
        /// Each tab gets its own editor built on the matching map, and Apply_Click later finds
        /// these editors again through the tab Content. A use case outside the three import kinds
        /// leaves the window title as it was.
        /// </summary>
        private void ExtraInitializeComponent(PnPMap ClassBaseMap, P3dGeometryMap GeomBaseMap, PnPMap UtilityBaseMap, SpecMigration_ConversionDialog_UseCase type)
        {
            Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
            ClassMappings.Content = new SpecMigration_EditClassMapping(ClassBaseMap);
            GeomMappings.Content = new SpecMigration_EditGeomMapping(GeomBaseMap);
            UtilityMappings.Content = new SpecMigration_EditUtilityMapping(UtilityBaseMap);
            if (type == SpecMigration_ConversionDialog_UseCase.eImportFromMDB)
            {
                Title = Properties.Resources.IDS_SPEC_MAPPING_ATP_TITLE;
            }
            else if (type == SpecMigration_ConversionDialog_UseCase.eImportFromTxt)
            {
                Title = Properties.Resources.IDS_SPEC_MAPPING_CW_TITLE;
            }
            else if (type == SpecMigration_ConversionDialog_UseCase.eImportFromCSV)
            {
                Title = Properties.Resources.IDS_SPEC_MAPPING_CSV_TITLE;
            }
            m_CurrentType = type;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.DisableMaxmizeAndMinimizBox(this);
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        /// <summary>
        /// The topic ID depends on both the use case and the selected tab; if the use case matches
        /// none of the three kinds or no listed tab is selected, the empty string is passed to
        /// HelpHookup.
        /// </summary>
        private void InvokeHelp()
        {
            string sHelpTopicID = string.Empty;
            TabItem selectedTabItem = MainTabControl.SelectedItem as TabItem;
            if (m_CurrentType == SpecMigration_ConversionDialog_UseCase.eImportFromMDB)
            {
                if (selectedTabItem == ClassMappings)
                {
                    sHelpTopicID = "AutoPlantToPlant3DClassMappingDialogClassMappingTab";
                }
                else if (selectedTabItem == GeomMappings)
                {
                    sHelpTopicID = "AutoPlantToPlant3DClassMappingDialogGeometryMappingTab";
                }
                else if (selectedTabItem == UtilityMappings)
                {
                    sHelpTopicID = "AutoPlantToPlant3DClassMappingDialogEquivalentConversionTab";
                }
            }
            else if (m_CurrentType == SpecMigration_ConversionDialog_UseCase.eImportFromTxt)
            {
                if (selectedTabItem == ClassMappings)
                {
                    sHelpTopicID = "CADWorxToPlant3DClassMappingDialogClassMappingTab";
                }
                else if (selectedTabItem == GeomMappings)
                {
                    sHelpTopicID = "CADWorxToPlant3DClassMappingDialogGeometryMappingTab";
                }
                else if (selectedTabItem == UtilityMappings)
                {
                    sHelpTopicID = "CADWorxToPlant3DClassMappingDialogPropertyTranslationTab";
                }
            }
            else if (m_CurrentType == SpecMigration_ConversionDialog_UseCase.eImportFromCSV)
            {
                if (selectedTabItem == ClassMappings)
                {
                    sHelpTopicID = "CSVToPlant3DClassMappingDialogClassMappingTab";
                }
                else if (selectedTabItem == GeomMappings)
                {
                    sHelpTopicID = "CSVToPlant3DClassMappingDialogGeometryMappingTab  ";
                }
                else if (selectedTabItem == UtilityMappings)
                {
                    sHelpTopicID = "CSVToPlant3DClassMappingDialogPropertyTranslationTab";
                }
            }
            HelpHookup.InvokeHelp(sHelpTopicID);
        }

        /// <summary>
        /// F1 opens the same tab-dependent help as the Help button.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                InvokeHelp();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false reports cancellation to the code that showed the
            // dialog.
            DialogResult = false;
            Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Saves run in order class, geometry, utility; if one throws, those before it have
            // already run and the ones after it are skipped.
            try
            {
                // The as casts with null checks let a tab whose Content is not the expected editor
                // be skipped rather than fail.
                SpecMigration_EditClassMapping classMapping = ClassMappings.Content as SpecMigration_EditClassMapping;
                if (classMapping != null)
                {
                    classMapping.Save();
                }
                SpecMigration_EditGeomMapping geomMapping = GeomMappings.Content as SpecMigration_EditGeomMapping;
                if (geomMapping != null)
                {
                    geomMapping.Save();
                }
                SpecMigration_EditUtilityMapping utilityMapping = UtilityMappings.Content as SpecMigration_EditUtilityMapping;
                if (utilityMapping != null)
                {
                    utilityMapping.Save();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is shown against this window, and the return keeps the dialog open
                // with DialogResult unset, so the user can correct the mapping and apply again.
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // This point is reached only when every save completes, so the caller then sees true.
            DialogResult = true;
            Close();
        }
    }
}
