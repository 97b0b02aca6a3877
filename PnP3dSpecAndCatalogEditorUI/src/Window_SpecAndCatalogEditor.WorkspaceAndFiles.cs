/*
 * Routes the editor window's menu, toolbar, workspace-tab and child-editor events to the spec,
 * branch-table and catalog editors, and opens spec and catalog files through a file dialog or a
 * known path. The Catalog menu's enabled states and the unit check marks are rebuilt each time
 * that menu opens, from the active tab held in m_ControlType and the catalog open in
 * m_CatalogEditor. SetCustomControlForTab changes m_ControlType and swaps the hosted control, and
 * help, undo and redo all branch on that value. Each file-open path wraps its work in
 * StartLoadFiles and EndLoadFiles, so m_openedFiles collects loaded files only while a load is
 * running, and VersionUtilities checks that map before it is cleared.
 */
using ClosedXML.Excel;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for Window_SpecAndCatalogEditor.xaml
    /// </summary>
    public partial class Window_SpecAndCatalogEditor : System.Windows.Window
    {
        /// <summary>
        /// This function is called when the sub menu "Catalog" is opened. This functions enables/disables the menu items based on the 
        /// active tabs - Catalog editor or Spec editor or none.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Catalogs_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // All three items are enabled first so that the checks below only ever turn items off;
            // each item ends up enabled only if no check disables it.
            ModifyCatalogProperties.IsEnabled = true;
            DuplicateComponent.IsEnabled = true;
            EditBoltLengthMapping.IsEnabled = true;
            // Outside the catalog tab, or with no catalog open (null or empty path), none of the
            // three catalog actions apply, so all are disabled.
            if (m_ControlType != SnCTabType.eCatalogEditor || string.IsNullOrEmpty(m_CatalogEditor.CurrentOpenCatalog()))
            {
                ModifyCatalogProperties.IsEnabled = false;
                DuplicateComponent.IsEnabled = false;
                EditBoltLengthMapping.IsEnabled = false;
            }
            // This check runs whatever tab is active, so Duplicate stays off whenever the catalog
            // editor reports duplication as inactive.
            if (!m_CatalogEditor.IsDuplicateSelectedPartFamilyActive())
            {
                DuplicateComponent.IsEnabled = false;
            }            
            if (m_ControlType == SnCTabType.eCatalogEditor)
            {
                // Catalog properties can only be modified while GetPartFamilyType returns the
                // enum's default value; any other value disables the item.
                if (m_CatalogEditor.GetPartFamilyType() != default)
                {
                    ModifyCatalogProperties.IsEnabled = false;
                }
            }
            // The unit check marks are refreshed on every opening, so they follow whichever
            // catalog is open at that moment.
            InitEditUnit();
        }

        private void ToolBar_MouseEnter(object sender, RoutedEventArgs e)
        {
            // Toolbar button states are recomputed whenever the mouse enters the toolbar, so they
            // reflect the current tab before any button is clicked.
            UpdateToolBarButtons();
        }

        private void ModifyCatalogProperties_Click(object sender, RoutedEventArgs e)
        {
            m_CatalogEditor.ModifyCatalogProperties();
        }

        private void SynchronizeSpecsWithCatalogs_Click(object sender, RoutedEventArgs e)
        {
            HandleSynchronizeSpecsWithCatalogs();
        }

        private void EditBoltLengthMapping_Click(object sender, RoutedEventArgs e)
        {
            HandleEditBoltLengthMapping();
        }

        private void DuplicateDuplicateComponent_Click(object sender, RoutedEventArgs e)
        {
            HandleDuplicateDuplicateComponent();
        }

        /// <summary>
        /// Copies the edit unit stored for the open catalog into the two menu check marks; for
        /// example eMetric checks Metric and unchecks Imperial, while eUnknown or any other value
        /// unchecks both.
        /// </summary>
        private void InitEditUnit()
        {
            if (m_CatalogEditor == null)
                return;

            // CurrentOpenCatalog may be empty when no catalog is open; whatever GetEditUnit
            // returns for it is handled by the default branch unless it is eMetric or eImperial.
            Units currentCatalogUnits = Helper.GetEditUnit(m_CatalogEditor.CurrentOpenCatalog());
            switch (currentCatalogUnits)
            {
                case Units.eMetric:
                {
                    MetricUnitsEdit.IsChecked = true;
                    ImperialUnitsEdit.IsChecked = false;
                    break;
                }
                case Units.eImperial:
                {
                    ImperialUnitsEdit.IsChecked = true;
                    MetricUnitsEdit.IsChecked = false;
                    break;
                }
                default:
                {
                    MetricUnitsEdit.IsChecked = false;
                    ImperialUnitsEdit.IsChecked = false;
                    break;
                }
            }
        }
        
        /// <summary>
        /// The two unit items act as a pair with a third, empty state: clicking the checked item
        /// clears it, and clicking the unchecked one checks it and unchecks the other.
        /// </summary>
        private void ImperialUnits_Click(object sender, RoutedEventArgs e)
        {
            //the file where edit units is set is custom catalog file (pspx), since standard catalog files are not intented to be modified.
            if (m_CatalogEditor == null)
                return;
                
            string customCatalogPath = m_CatalogEditor.CurrentOpenCatalog();

            // IsChecked is read before this handler changes it. True means the user is turning
            // Imperial off, so the stored unit is reset to eUnknown instead of being switched to
            // Metric.
            if (ImperialUnitsEdit.IsChecked == true)
            {
                ImperialUnitsEdit.IsChecked = false;                                    //clear temporarily toggle flag
                Helper.SetEditUnit(customCatalogPath, Units.eUnknown); //in case over time the catalog can show weird chars - clear edit unit from file                    
            }
            else
            {
                ImperialUnitsEdit.IsChecked = true;
                MetricUnitsEdit.IsChecked = false;
                // Metric is unchecked here so that the menu never shows both units checked at
                // once.
                Helper.SetEditUnit(customCatalogPath, Units.eImperial);
            }                

            // The property list is rebuilt after the stored unit changes; with no catalog manager
            // the file is still updated but nothing is refreshed.
            if (m_CatalogManager != null)
                m_CatalogManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.UpdatePropertiesListView, new RootEventArgsData()));
        }        

        private void MetricUnits_Click(object sender, RoutedEventArgs e)
        {
            //the file where edit units is set is custom catalog file (pspx), since standard catalog files are not intented to be modified.
            if (m_CatalogEditor == null)
                return;
            
            // The same catalog path read by InitEditUnit is written here, so the next opening of
            // the menu shows the unit chosen now.
            string customCatalogPath = m_CatalogEditor.CurrentOpenCatalog();

            if (MetricUnitsEdit.IsChecked == true)
            {
                MetricUnitsEdit.IsChecked = false;
                Helper.SetEditUnit(customCatalogPath, Units.eUnknown); //in case over time the catalog can show weird chars - clear edit unit from file
            }
            else
            {
                MetricUnitsEdit.IsChecked = true;
                ImperialUnitsEdit.IsChecked = false;
                Helper.SetEditUnit(customCatalogPath, Units.eMetric);
            }
            // As in the Imperial handler, the property list view is asked to update once the unit
            // has been written.
            if (m_CatalogManager != null)
                m_CatalogManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.UpdatePropertiesListView, new RootEventArgsData()));
        }

        #region Private Methods
        private void Tutorials_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        /// <summary>
        /// Picks a help key from the active tab and opens help for it. If m_ControlType matches
        /// none of the cases, the key stays null and no help is shown.
        /// </summary>
        private void InvokeHelp()
        {
            string helkeyid = null;
            switch (m_ControlType)
            {
                case SnCTabType.eNone:
                    helkeyid = "SpecsAndCatalogsEditor";
                    break;
                case SnCTabType.eSpecEditor:
                    helkeyid = "SpecEditor";
                    break;

                case SnCTabType.eBranchTableEditor:
                    {
                        helkeyid = "BranchTableEditor";
                        break;
                    }
                case SnCTabType.eCatalogEditor:
                    {
                        helkeyid = "CatalogEditor";
                        // The key is passed by reference so the catalog editor can replace
                        // "CatalogEditor" with a more specific key; if it leaves it unchanged, the
                        // generic catalog editor key is used.
                        m_CatalogEditor.GetHelpHookupId(ref helkeyid);
                        break;
                    }
            }
            if (helkeyid != null)
            {
                HelpHookup.InvokeHelp(helkeyid);
            }
        }

        /// <summary>
        /// Dispatches events raised by the spec editor. The payload in e.Data is cast to the
        /// concrete type that each event carries, so an event sent with a different payload type
        /// throws InvalidCastException.
        /// </summary>
        public void SpecEditor_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            RootEventArgsData data = e.Data;
            SnCEventType eventType = e.EventType;
            switch (eventType)
            {
                case SnCEventType.eSpecEditorRequestedToSetFile:
                    string specFilePath = ((StringData)data).String;
                    // The false flag marks the request as coming from the spec editor; the branch
                    // table handler passes true for the same call.
                    SetSpec(specFilePath, false);
                    break;
                case SnCEventType.eCatalogEditorStatusItemLoaded:
                    string filePath = ((StringData)data).String;
                    // The catalog is set with the spec editor as the requesting tab, unlike the
                    // catalog editor's own request, which passes eCatalogEditor.
                    SetCatalog(filePath, SnCTabType.eSpecEditor);
                    break;
                case SnCEventType.eExportToExcelRequested:
                    HandleExportToExcel(false);
                    break;
                case SnCEventType.eSpecEditorEditPartRequested:
                    ArrayList arrayList = ((ArrayListData)data).ArrayListOfObjects;
                    // The false flag edits the selected parts in place.
                    HandleEditParts(arrayList, false);
                    break;
                case SnCEventType.eSpecEditorEditPartAsNewRequest:
                    // Handle Edit as NEW: Modify Specs by changing Component, Rating, etc... and duplicating the selected size(s) .
                    ArrayList arrayList_editpartfornew = ((ArrayListData)data).ArrayListOfObjects;
                    // The true flag treats the edit as a new entry, duplicating the selected sizes
                    // instead of changing them.
                    HandleEditParts(arrayList_editpartfornew, true);
                    break;
                case SnCEventType.eSpecEditorOpenOperatorAssignmentsDlg:
                    ArrayList alRows = ((ArrayListData)data).ArrayListOfObjects;
                    OpenOperatorAssignmentsDlg(alRows);
                    break;
                case SnCEventType.eSpecEditorOpenFindPartInCatalogDlg:
                    SpecSheetEditorRow row = ((SpecSheetEditorRowData)data).Row;
                    {
                        FindPartsInCatalog(row);
                    }
                    break;
                case SnCEventType.eSpecEditorRequestedToOpen:
                    // Each open request passes its own resource filter, and OpenFile uses that
                    // filter to choose both the dialog instance and its starting folder.
                    OpenFile(Properties.Resources.IDS_SPEC_FILE_FILTER);
                    break;
                case SnCEventType.eSpecEditorRequestedToCreate:
                    NewFile(false, false);
                    break;
                case SnCEventType.eSpecEditorRequestedToOpenCatalog:
                    OpenFile(Properties.Resources.IDS_SPEC_CATALOG_FILE_FILTER);
                    break;
                case SnCEventType.eSpecEditorPartSizeRenamed:
                    // The rename event is forwarded unchanged, with its original sender, to the
                    // branch table manager.
                    m_BrachTableManager.RaiseEvent(sender, e);
                    break;
                case SnCEventType.NewBranchTableEntry:
                    // Use As Branch: the branch table editor adds the symbol rows as it does a pasted spec row.
                    m_BrachTableManager.RaiseEvent(sender, new SpecAndCatalog_EventArgs(SnCEventType.BranchTableSaveSymbolRowEvent, data));
                    // The combo box and legend are refreshed only after the save-symbol event has
                    // been raised, so they include the newly added rows.
                    m_BranchTableEditor.UpdateComboBoxAndLegendDisplay();
                    break;
                case SnCEventType.eCheckForCatalogUpdates:
                    HandleCheckForCatalogUpdates();
                    break;
                // These events are accepted here and ignored, as are any event types not listed in
                // this switch.
                case SnCEventType.eSpecEditorRequestedToCheckForChangedRegExPatterns:
                case SnCEventType.eBruSpecModifyModified:                                          
                case SnCEventType.eRefreshSpecEditor:
                case SnCEventType.eFixSpecMismatchWithAssemblyCatalog:
                case SnCEventType.eCatalogEditorItemDeleted:
                case SnCEventType.eCatalogEditorShowWarnings:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles branch table editor requests by reusing the same spec-setting and file-opening
        /// paths as the spec editor.
        /// </summary>
        public void BranchTableEditor_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            RootEventArgsData data = e.Data;
            SnCEventType eventType = e.EventType;
            switch (eventType)
            {
                case SnCEventType.BranchTableSetCurrentSpecFileEvent:
                    string specFilePath = ((StringData)data).String;
                    // The true flag marks the spec as set from the branch table editor.
                    SetSpec(specFilePath, true);
                    break;

                case SnCEventType.BranchTableOpenSpecFileEvent:
                    OpenFile(Properties.Resources.IDS_SPEC_FILE_FILTER);
                    break;

                case SnCEventType.BranchTableNewSpecFileEvent:
                    NewFile(false, false);
                    break;

            }
        }

        /// <summary>
        /// Handles catalog editor requests: setting the open catalog, adding to a spec, creating or
        /// opening a catalog, and passing catalog updates on to the spec side.
        /// </summary>
        public void CatalogEditor_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            RootEventArgsData data = e.Data;
            SnCEventType eventType = e.EventType;
            switch (eventType)
            {
                case SnCEventType.eCatalogEditorRequestedToSetFile:
                    string catalogFilePath = ((StringData)data).String;
                    SetCatalog(catalogFilePath, SnCTabType.eCatalogEditor);
                    break;
                case SnCEventType.eCatalogEditorAddToSpec:
                    HandleAddToSpec();
                    break;
                case SnCEventType.eCatalogEditorCreateCatalogRequested:
                    // Creating a catalog from the catalog editor uses the same flags (true, true)
                    // as the welcome screen's create-custom action.
                    NewFile(true, true);
                    break;
                case SnCEventType.eCatalogEditorRequestedToOpen:
                    OpenFile(Properties.Resources.IDS_CATALOG_FILE_FILTER);
                    break;
                case SnCEventType.eCatalogEditorRefreshForSpecUpdates:
                    // The catalog event is turned into a spec manager event with empty data, so
                    // the spec editor refreshes against the updated or invalid catalog.
                    m_SpecManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eSpecEditorRefreshForUpdatedOrInvalidCatalog, new RootEventArgsData()));                    
                    break;
            }
        }

        /// <summary>
        /// Maps welcome screen actions onto the shared open and new-file paths, the help viewer,
        /// and the resources page.
        /// </summary>
        public void WelcomeScreen_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            RootEventArgsData data = e.Data;
            SnCEventType eventType = e.EventType;
            switch (eventType)
            {
                case SnCEventType.eWelcomeScreenRequestedToOpenSpec:
                    OpenFile(Properties.Resources.IDS_SPEC_FILE_FILTER);
                    break;

                case SnCEventType.eWelcomeScreenRequestedToViewResources:
                    {
                        // The resources address is started through the shell, which is what allows
                        // a web address to open in the default browser; EnableRaisingEvents false
                        // means no Exited notification is subscribed.
                        string uri = "http://www.vendor.example/plant-spec-editor";
                        Process process = new Process
                        {
                            EnableRaisingEvents = false,
                            StartInfo = { FileName = uri, UseShellExecute = true }
                        };

                        process.Start();
                    }
                    break;

                case SnCEventType.eWelcomeScreenRequestedToCreateStandardSpec:
                    NewFile(false, false);
                    break;

                case SnCEventType.eWelcomeScreenRequestedToCreateCustomCatalog:
                    // Creating a custom catalog passes (true, false), while the create-custom
                    // action below passes (true, true); only the second flag differs.
                    NewFile(true, false);
                    break;

                case SnCEventType.eWelcomeScreenRequestedToViewHelp:
                    HelpHookup.InvokeHelp("SpecsAndCatalogsEditor");
                    break;

                case SnCEventType.eWelcomeScreen_Open:
                    OpenFile(Properties.Resources.IDS_FILE_FILTER);
                    break;

                case SnCEventType.eWelcomeScreenRequestedToOpenCatalog:
                    OpenFile(Properties.Resources.IDS_CATALOG_FILE_FILTER);
                    break;

                case SnCEventType.eWelcomeScreenRequestedToCreateCustom:
                    NewFile(true, true);
                    break;

                case SnCEventType.eWelcomeScreenRecentFileSelected:
                    {
                        string filePath = ((StringData)data).String;
                        // The recent-file entry carries its path as StringData, and that path is
                        // handed straight to OpenRecentFile.
                        OpenRecentFile(filePath);
                    }
                    break;
            }
        }
        /// <summary>
        /// This function takes the button sender and determines which control tab is active.
        /// </summary>
        /// <param name="sender">Button clicked</param>
        /// <returns></returns>
        private SnCTabType GetControlType(object sender)
        {
            // A sender that is not a Border, or a Border whose name is not one of the three tab
            // buttons, maps to eNone.
            Border buttonBorder = sender as Border;
            if (buttonBorder == null)
                return SnCTabType.eNone;

            switch (buttonBorder.Name)
            {
                case "SpecEditorButtonBorder":
                    return SnCTabType.eSpecEditor;

                case "BranchTableEditorButtonBorder":
                    return SnCTabType.eBranchTableEditor;

                case "CatalogEditorButtonBorder":
                    return SnCTabType.eCatalogEditor;
                default:
                    break;
            }
            return SnCTabType.eNone;
        }

        /// <summary>
        /// This function deactivates all control tabs and activates the one that is required
        /// </summary>
        /// <param name="tabType">The tab required to be activated</param>
        public void SetCustomControlForTab(SnCTabType tabType)
        {

            // Every tab button is reset and the host grid emptied first, so at most one editor
            // control is hosted and at most one button is highlighted; passing eNone leaves the
            // grid empty and every button plain.
            ClearButtonSelection(SpecEditorButtonBorder);
            ClearButtonSelection(BranchTableEditorButtonBorder);
            ClearButtonSelection(CatalogEditorButtonBorder);
            CustomControlGrid.Children.Clear();

            if (m_ControlType != tabType)
            {
                // m_ControlType is updated before the switch, so GlowWorkspaceButton and the menu
                // handlers compare against the new tab from now on.
                m_ControlType = tabType;
            }

            switch (tabType)
            {
                case SnCTabType.eSpecEditor:
                    HighlightWorkspaceButton(SpecEditorButtonBorder);
                    CustomControlGrid.Children.Add(m_SpecEditor);
                    // Only the spec editor is refreshed when it is shown; the other two editors
                    // are added as they are.
                    m_SpecEditor.RefreshView();
                    break;

                case SnCTabType.eBranchTableEditor:
                    HighlightWorkspaceButton(BranchTableEditorButtonBorder);
                    CustomControlGrid.Children.Add(m_BranchTableEditor);
                    break;

                case SnCTabType.eCatalogEditor:
                    HighlightWorkspaceButton(CatalogEditorButtonBorder);
                    CustomControlGrid.Children.Add(m_CatalogEditor);
                    break;
            }
        }

        /// <summary>
        /// This function gives a control tab button its unselected look.
        /// </summary>
        /// <param name="WorkspaceBorder">The border of the tab button</param>
        private void ClearButtonSelection(Border WorkspaceBorder)
        {
            // The unselected look has a 2-unit border on all sides; the highlighted look drops the
            // bottom edge, leaving the active tab open toward the content below.
            WorkspaceBorder.Background = SystemColors.ControlBrush;
            WorkspaceBorder.BorderThickness = new Thickness(2, 2, 2, 2);
        }

        /// <summary>
        /// This function gives a control tab button its selected look.
        /// </summary>
        /// <param name="WorkspaceBorder">The border of the tab button</param>
        private void HighlightWorkspaceButton(Border WorkspaceBorder)
        {
            // A vertical gradient runs from the active caption colour at the top to the control
            // colour at the bottom.
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
            linearGradientBrush.StartPoint = new System.Windows.Point(0.5, 0);
            linearGradientBrush.EndPoint = new System.Windows.Point(0.5, 1);
            linearGradientBrush.GradientStops.Add(new GradientStop(SystemColors.GradientActiveCaptionColor, 0));
            linearGradientBrush.GradientStops.Add(new GradientStop(SystemColors.ControlColor, 1));
            WorkspaceBorder.Background = linearGradientBrush;
            WorkspaceBorder.BorderThickness = new Thickness(2, 2, 2, 0);
        }

        /// <summary>
        /// Gives a tab button a hover glow, or removes it when bglow is false. The active tab is
        /// skipped so that its selected look is never overwritten by the glow or by the reset.
        /// </summary>
        private void GlowWorkspaceButton(object sender, bool bglow)
        {
            Border WorkspaceBorder = sender as Border;
            if (WorkspaceBorder == null)
                return;
            if (GetControlType(sender) == m_ControlType)
                return;
            if (bglow)
            {
                LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
                linearGradientBrush.StartPoint = new System.Windows.Point(0.5, 0);
                // The gradient ends at 0.1, so the orange fades out within the top tenth of the
                // border; the rest of the border uses the last stop colour.
                linearGradientBrush.EndPoint = new System.Windows.Point(0.5, 0.1);
                linearGradientBrush.GradientStops.Add(new GradientStop(Colors.DarkOrange, 0));
                linearGradientBrush.GradientStops.Add(new GradientStop(SystemColors.ControlColor, 1));
                WorkspaceBorder.Background = linearGradientBrush;
            }
            else
            {
                ClearButtonSelection(WorkspaceBorder);
            }
        }

        /// <summary>
        /// Shows an open dialog for the given filter and adds each chosen spec or catalog. The
        /// read-only prompt is repeated until the user continues or cancels, and the file version
        /// check runs on everything loaded.
        /// </summary>
        private void OpenFile(string FileTypeFilter)
        {
            StartLoadFiles();
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = null;
                // Filters are compared case-insensitively. Only the catalog filter gets a fresh
                // dialog that restores the working directory; every other filter reuses the shared
                // m_OpenFile_Dialog, which keeps its state between calls.
                if (String.Compare(FileTypeFilter, Properties.Resources.IDS_CATALOG_FILE_FILTER, true) == 0)
                {
                    openFileDialog = new System.Windows.Forms.OpenFileDialog();
                    openFileDialog.RestoreDirectory = true;
                }
                else
                {
                    openFileDialog = m_OpenFile_Dialog;
                    openFileDialog.RestoreDirectory = false;
                }
                openFileDialog.Filter = FileTypeFilter;
                openFileDialog.FilterIndex = 1;
                openFileDialog.CheckFileExists = true;
                openFileDialog.Multiselect = true;
                if (string.Compare(FileTypeFilter, Properties.Resources.IDS_SPEC_FILE_FILTER, true) == 0)
                {
                    // The folder last used for specs is preferred, and the default spec folder is
                    // used when no folder has been saved.
                    openFileDialog.InitialDirectory = string.IsNullOrEmpty(Settings.Default.SpecFileOpenPath) ? Helper.GetDefaultSpecPath() : Settings.Default.SpecFileOpenPath;
                }
                else if (string.Compare(FileTypeFilter, Properties.Resources.IDS_CATALOG_FILE_FILTER, true) == 0)
                {
                    openFileDialog.InitialDirectory = string.IsNullOrEmpty(Settings.Default.CatalogFileOpenPath) ?
                                                        Helper.GetDefaultCatalogPath() : Settings.Default.CatalogFileOpenPath;
                }
                else
                {
                    //Dialog can be CustomerSpecFile or CustomCatalogFile.
                    openFileDialog.InitialDirectory = Helper.GetDefaultContentPath();//StandardFiles
                }

                bool bIsSpec = false;
                bool bIsCatalog = false;
                OpenReadOnlyFile.OpenReadOnlyFileReturnStatus retVal = OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eContinue;

                // The dialog is shown again only when the read-only prompt returns eOpenDlg; for
                // example, a user who declines to change a read-only file is offered the dialog
                // once more. Cancelling returns at once, but the finally block still runs.
                do
                {
                    //show dialog
                    if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return;

                    // When more than one file is selected, the type check, folder saving and
                    // read-only prompt below are skipped, and every file goes straight to the loop
                    // that follows.
                    if (openFileDialog.FileNames.Length > 1)
                        break;

                    bIsSpec = Helper.IsSpecFile(openFileDialog.FileName);
                    bIsCatalog = Helper.IsCatalogFile(openFileDialog.FileName);

                    // Only the single chosen file is checked here; a file that is neither a spec
                    // nor a catalog ends the whole open with an error message.
                    if (!bIsSpec && !bIsCatalog)
                    {
                        System.Windows.MessageBox.Show(Properties.Resources.IDS_ERR_INVALID_FILE_TYPE, Properties.Resources.IDS_DLG_TITLE_ERROR);
                        return;
                    }

                    // Save file open location
                    if (bIsSpec)
                    {
                        // Both folders can be saved if a file counts as both a spec and a catalog.
                        Settings.Default.SpecFileOpenPath = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
                    }

                    if (bIsCatalog)
                    {
                        Settings.Default.CatalogFileOpenPath = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
                    }

                    // Check whether user wants to open read-only if it's read-only file
                    retVal = PromptToChangeReadOnlyStatus(openFileDialog.FileName);

                    // eBreak abandons the open without loading anything.
                    if (retVal == OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eBreak)
                        return;

                } while ((retVal != OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eContinue)
                        && (retVal == OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eOpenDlg));

                // Filter out custom content that will not be managed by the editor (e.g. Structural) before proceeding.
                foreach (string filePath in openFileDialog.FileNames)
                {

                    // Each selected file is classified again; files that are neither a spec nor a
                    // catalog are skipped without any message.
                    bIsSpec = Helper.IsSpecFile(filePath);
                    bIsCatalog = Helper.IsCatalogFile(filePath);

                    var checkOnly = true;
                    if (!(bIsSpec || bIsCatalog))
                        continue;

                    // A catalog is opened once just to read its ContentType. Structural content
                    // (compared case-insensitively) is skipped, and the catalog is disposed before
                    // the file is added. If OpenCatalogCheckStatus returns null, the file is still
                    // passed to AddCatalog.
                    if (Helper.IsCatalogFile(filePath))
                    {
                        bool filterOut = false;
                        PipePartCatalog catalog = OpenCatalogCheckStatus(filePath);
                        if (catalog != null)
                        {
                            if (String.Compare(catalog.ContentType, "Structural", true) == 0)
                                filterOut = true;
                            catalog.Dispose();
                            if (filterOut)
                                continue;
                        }
                    }

                    try
                    {
                        // The spec test comes first, so a file that matches both types is added as
                        // a spec.
                        if (bIsSpec)
                            AddSpec(filePath);
                        else if (bIsCatalog)
                            AddCatalog(filePath);
                    }
                    catch (System.Exception ex)
                    {
                        // Errors are handled per file, so one bad file does not stop the files
                        // after it from loading.
                        PartRepositoryException prEx = ex as PartRepositoryException;

                        // Invalid data in the file gets a dialog owned by this window that names
                        // the file; every other exception goes to PrintException.
                        if (prEx != null && prEx.ErrorCode == ErrorStatus.eInvalidDataInFile)
                        {
                            TaskDialog dlg = new(Properties.Resources.IDS_INVALIDFILE,
                                                 Properties.Resources.IDS_INVALIDFILE,
                                                 string.Format(Properties.Resources.IDS_INVALIDFILE_MESSAGE, filePath),
                                                 MessageBoxImage.Error)
                            {
                                Owner = this
                            };
                            dlg.ShowDialog();
                        }
                        else
                        {
                            HelperUtils.PrintException(ex, checkOnly);
                        }
                    }
                }

                // The version check runs once, after all files are added, on the map that was
                // filled during this load.
                VersionUtilities.CheckAndNotifyFileVersions(m_openedFiles);
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // The map is cleared here on every exit, including a cancelled dialog or a
                // swallowed exception.
                EndLoadFiles();
            }
        }

        /// <summary>
        /// Opens a spec or catalog file from the given path.
        /// </summary>
        /// <param name="FilePath"></param>
        private void OpenFileFromPath(string FilePath)
        {
            // Opens a known path without showing the dialog unless the read-only prompt asks for
            // it.
            StartLoadFiles();
            try
            {
                bool bIsSpec = false;
                bool bIsCatalog = false;
                OpenReadOnlyFile.OpenReadOnlyFileReturnStatus retVal = OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eContinue;

                do
                {
                    // Existence is checked on the given path, before any PSPC path is converted to
                    // its PSPX form.
                    if (!File.Exists(FilePath))
                        return;

                    //Determine if this is a new spec file.
                    if (Helper.IsSpecFilePSPC(FilePath))
                        FilePath = Helper.ConvertPSPCtoPSPXext(FilePath);

                    bIsSpec = Helper.IsSpecFile(FilePath);
                    bIsCatalog = Helper.IsCatalogFile(FilePath);

                    if (!(bIsSpec || bIsCatalog))
                    {
                        System.Windows.MessageBox.Show(Properties.Resources.IDS_ERR_INVALID_FILE_TYPE, Properties.Resources.IDS_DLG_TITLE_ERROR);
                        return;
                    }
                    // Check whether user wants to open read-only if it's read-only file
                    retVal = PromptToChangeReadOnlyStatus(FilePath);

                    // eBreak cancels, eContinue goes on to add the file, and eOpenDlg hands over
                    // to the open dialog for the file's type.
                    if (retVal == OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eBreak)
                        return;

                    if (retVal == OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eContinue)
                        break;
                    if (retVal == OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eOpenDlg)
                    {
                        // The nested OpenFile call runs its own StartLoadFiles and EndLoadFiles,
                        // replacing and then clearing m_openedFiles before this method's finally
                        // clears it again.
                        if (bIsSpec)
                            OpenFile(Properties.Resources.IDS_SPEC_FILE_FILTER);
                        else if (bIsCatalog)
                            OpenFile(Properties.Resources.IDS_CATALOG_FILE_FILTER);

                        return;
                    }

                } while (retVal == OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eOpenDlg);

                // As in OpenFile, spec is tested before catalog.
                if (bIsSpec)
                    AddSpec(FilePath);
                else if (bIsCatalog)
                    AddCatalog(FilePath);
                
                VersionUtilities.CheckAndNotifyFileVersions(m_openedFiles);
            }
            catch (System.Exception ex)
            {
                // Any exception here is passed to PrintException with true.
                HelperUtils.PrintException(ex, true);
            }
            finally
            {
                EndLoadFiles();
            }
        }

        /// <summary>
        /// Opens a spec or catalog file from the given path again, without asking about read-only status.
        /// </summary>
        /// <param name="FilePath"></param>
        private void ReopenFileFromPath(string FilePath)
        {
            // Same path as OpenFileFromPath but with no read-only prompt, so the file is added
            // directly once it exists and has a known type.
            StartLoadFiles();
            try
            {
                bool bIsSpec = false;
                bool bIsCatalog = false;

                if (!File.Exists(FilePath))
                    return;

                //Determine if this is a new spec file.
                if (Helper.IsSpecFilePSPC(FilePath))
                    FilePath = Helper.ConvertPSPCtoPSPXext(FilePath);

                bIsSpec = Helper.IsSpecFile(FilePath);
                bIsCatalog = Helper.IsCatalogFile(FilePath);

                if (!(bIsSpec || bIsCatalog))
                {
                    System.Windows.MessageBox.Show(Properties.Resources.IDS_ERR_INVALID_FILE_TYPE, Properties.Resources.IDS_DLG_TITLE_ERROR);
                    return;
                }

                if (bIsSpec)
                    AddSpec(FilePath);
                else if (bIsCatalog)
                    AddCatalog(FilePath);
                
                VersionUtilities.CheckAndNotifyFileVersions(m_openedFiles);
            }
            catch (System.Exception ex)
            {
                HelperUtils.PrintException(ex, true);
            }
            finally
            {
                EndLoadFiles();
            }
        }

        /// <summary>
        /// handler for Undo on Edit Menu 
        /// </summary>
        private void UndoMark()
        {
            // Undo runs only when all three editors exist. The branch table editor has no undo, so
            // its case and eNone do nothing.
            if (m_SpecEditor == null || m_CatalogEditor == null || m_BranchTableEditor == null)
                return;
            switch (m_ControlType)
            {
                case SnCTabType.eSpecEditor:
                    {
                        m_SpecEditor.Undo();
                    }
                    break;

                case SnCTabType.eBranchTableEditor:
                    {
                        //EMPTY but leaving this due to all the others
                    }
                    break;

                case SnCTabType.eCatalogEditor:
                    {
                        m_CatalogEditor.Undo();
                    }
                    break;
            }

        }
        /// <summary>
        /// determines if Undo is allowed or not
        /// </summary>
        /// <returns></returns>
        private bool CanUndo()
        {
            // Returns false unless the active tab is the spec or catalog editor and that editor
            // reports an undo as available.
            if (m_SpecEditor == null || m_CatalogEditor == null || m_BranchTableEditor == null)
                return false;

            switch (m_ControlType)
            {
                case SnCTabType.eSpecEditor:
                    {
                        return m_SpecEditor.CanUndo();
                    }

                case SnCTabType.eBranchTableEditor:
                    {
                        //EMPTY but leaving this due to the others
                        return false;
                    }
                case SnCTabType.eCatalogEditor:
                    {
                        return m_CatalogEditor.CanUndo();
                    }

                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// handler for Redo on Edit Menu 
        /// </summary>
        private void RedoMark()
        {
            // Redo mirrors UndoMark: it is sent to the spec or catalog editor, and the branch
            // table tab and eNone do nothing.
            if (m_SpecEditor == null || m_CatalogEditor == null || m_BranchTableEditor == null)
                return;
            switch (m_ControlType)
            {
                case SnCTabType.eSpecEditor:
                    {
                        m_SpecEditor.Redo();
                    }
                    break;                
                case SnCTabType.eBranchTableEditor:
                    break;
                                    
                case SnCTabType.eCatalogEditor:
                    {
                        m_CatalogEditor.Redo();
                    }
                    break;

            }

        }
        /// <summary>
        /// determines if Redo is allowed or not
        /// </summary>
        /// <returns></returns>
        private bool CanRedo()
        {
            // Mirrors CanUndo for redo, returning false for the branch table tab, eNone, or any
            // missing editor.
            if (m_SpecEditor == null || m_CatalogEditor == null || m_BranchTableEditor == null)
                return false;

            switch (m_ControlType)
            {
                case SnCTabType.eSpecEditor:
                    {
                        return m_SpecEditor.CanRedo();
                    }
                case SnCTabType.eBranchTableEditor:
                    {
                        //EMPTY but leaving this due to the others
                        return false;

                    }
                case SnCTabType.eCatalogEditor:
                    {
                        return m_CatalogEditor.CanRedo();
                    }

                default:
                    break;
            }
            return false;
        }
        private void StartLoadFiles()
        {
            // Keys are compared case-insensitively, so the same path in a different case maps to a
            // single entry.
            m_openedFiles = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
        }

        private void EndLoadFiles()
        {
            m_openedFiles = null;
        }

        /// <summary>
        /// Records a loaded file as an array of [type, 1 if current else 0]; for example,
        /// ("a.pspx", 2, true) stores {2, 1}. Calls made outside a load are ignored, and a repeated
        /// name overwrites its earlier entry.
        /// </summary>
        private void FileLoaded(string name, int type, bool isCurrent)
        {
            if (m_openedFiles != null)
            {
                m_openedFiles[name] = new int[] { type, isCurrent ? 1 : 0 };
            }
        }
        #endregion
    }

}
