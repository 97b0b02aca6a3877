/*
 * Runs the editor window's menu and toolbar actions: Excel export and import, part lookup, mapping
 * dialogs, migration and clipboard commands. Each action is sent to the spec, branch table or
 * catalog editor that m_ControlType names. Most handlers first check that a spec or catalog is
 * open. They then open a modal dialog owned by this window, passing it the open file's object or
 * entries from the shared SpecFileCollection and CatalogFileCollection lookups. The CanExecute
 * handlers, UpdateToolBarButtons and UpdateAllSpecMenuItems use the same tab and open-file state
 * to set enabled flags. Export, import and migration report failures in message boxes, while
 * several dialog launchers end without a message on an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using Microsoft.Win32;
using ClosedXML.Excel;

using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PartsRepository.Catalog;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class Window_SpecAndCatalogEditor : Window
    {
        #region Helper functions

        /// <summary>
        /// Opens the standard bolt length mapping dialog for the catalog path open in the catalog
        /// editor, and passes it the full catalog dictionary by reference. Any exception is caught,
        /// and the method ends without a message.
        /// </summary>
        private void HandleEditBoltLengthMapping()
        {
            try
            {
                //Get the open catalog file
                string strOpenCatalogFile = m_CatalogEditor.CurrentOpenCatalog();

                //Get all the available catalogs.
                Dictionary<string, CatalogFileObject> availableCatalogs = CatalogFileCollection.GetCatalogFileDictionary();

                //Launch the UI.
                StandardBoltLengthEditMapping dlgStdBolt = new StandardBoltLengthEditMapping(strOpenCatalogFile, ref availableCatalogs);
                // Owner is set before ShowDialog so the modal dialog stays in front of this window
                // and closes with it.
                dlgStdBolt.Owner = this;
                dlgStdBolt.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Asks for an export type and file name, checks that the matching spec or catalog is open,
        /// then gathers sheet sources and writes the workbook. bFromCatalogEditor is only forwarded
        /// to the dialog. Failures show either the generic export error or, in the
        /// spec-and-branch-table case, the exception text.
        /// </summary>
        private void HandleExportToExcel(bool bFromCatalogEditor)
        {
            try
            {
                // Stays false unless a case below reports success; it decides whether the error
                // message after the switch appears.
                bool bExported = false;
                //Launch the UI.
                ExcelExportDlg excelExportDlg = new ExcelExportDlg(bFromCatalogEditor);
                excelExportDlg.Owner = this;
                bool? bDLGResult = excelExportDlg.ShowDialog();
                // A cancelled or closed dialog gives false or null, so nothing is exported and no
                // message appears.
                if (bDLGResult.HasValue && bDLGResult.Value == true)
                {
                    //Next begin the export.
                    StringCollection strSheetNames = new StringCollection();
                    // strSheetNames and arrExportSources are filled in step, so the nth sheet name
                    // belongs to the nth source. A source that fails IsValidExportSource adds to
                    // neither.
                    ArrayList arrExportSources = new ArrayList();
                    //Next get the information according to the type of export that needs to take place.
                    if (excelExportDlg.exportType == ExportType.eFullSpec || excelExportDlg.exportType == ExportType.eSpecAndBranchTable)
                    {
                        // Both spec-based export types need an open spec; every other type goes to
                        // the catalog check below.
                        if (string.IsNullOrEmpty(m_SpecEditor.CurrentOpenSpec()))
                        {
                            MessageBox.Show(Properties.Resources.IDS_EXPORT_FILENOTOPEN, Properties.Resources.IDS_EXPORT_FILENOTOPEN_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                    else if (string.IsNullOrEmpty(m_CatalogEditor.CurrentOpenCatalog()))
                    {
                        MessageBox.Show(Properties.Resources.IDS_EXPORT_FILENOTOPEN, Properties.Resources.IDS_EXPORT_FILENOTOPEN_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // Each spec case collects its own sources after validation, while the two
                    // catalog cases hand the whole write to the catalog editor.
                    switch (excelExportDlg.exportType)
                    {
                        case ExportType.eSpecAndBranchTable:
                            {
                                //Branch table sheet.
                                PnP3dBrachTableExportSource arrBranchTableElement = m_BranchTableEditor.GetBranchTableExportElement();
                                // If only the branch table source is valid, for example, the
                                // workbook gets a single sheet with that source's name.
                                if (arrBranchTableElement.IsValidExportSource())
                                {
                                    arrExportSources.Add(arrBranchTableElement);
                                    strSheetNames.Add(arrBranchTableElement.SheetName);
                                }
                                //The specsheet sheet.
                                PnP3dSpecSheetExportSource arrSpecSheetElement = m_SpecEditor.GetSpecSheetExportElement();
                                if (arrSpecSheetElement.IsValidExportSource())
                                {
                                    arrExportSources.Add(arrSpecSheetElement);
                                    strSheetNames.Add(arrSpecSheetElement.SheetName);
                                }
                                // With neither source valid there is nothing to write, so the
                                // method returns with no file and no message.
                                if (strSheetNames == null || strSheetNames.Count == 0)
                                    return;

                                //Prepare the file for export.
                                PnPExcelMultiSheetExportTarget excelTarget = new PnPExcelMultiSheetExportTarget(excelExportDlg.ExcelFileName, strSheetNames);

                                //Prepare the export manager
                                PnPExportManager manager = new PnPExportManager(null, excelTarget, arrExportSources);

                                //Make the export and then save the file here.
                                try
                                {
                                    // An exception here shows its full text and returns, so the
                                    // generic error after the switch is not shown for this case.
                                    manager.Export(true, null);
                                    bExported = true;
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.ToString()); 
                                    return;
                                }
                                if (!bExported)
                                {
                                    MessageBox.Show(Properties.Resources.IDS_EXPORT_ERRORTEXT, Properties.Resources.IDS_EXPORT_ERROR);
                                }
                            }
                            break;
                        // Adds up to three sheets in the order spec data, branch table, spec
                        // sheet, and writes them through G2FormatExcelExporter rather than the
                        // export manager used above.
                        case ExportType.eFullSpec:
                            {

                                //The equipment and the nozzle sheet.
                                PnP3dSpecDataExportSource arrSpecDataElement = m_SpecEditor.GetSpecDataExportElement();
                                if (arrSpecDataElement.IsValidExportSource())
                                {
                                    arrExportSources.Add(arrSpecDataElement);
                                    strSheetNames.Add(arrSpecDataElement.SheetName);
                                }

                                //Branch table sheet.
                                PnP3dBrachTableExportSource arrBranchTableElement = m_BranchTableEditor.GetBranchTableExportElement();
                                if (arrBranchTableElement.IsValidExportSource())
                                {
                                    arrExportSources.Add(arrBranchTableElement);
                                    strSheetNames.Add(arrBranchTableElement.SheetName);
                                }
                                //The specsheet sheet.
                                PnP3dSpecSheetExportSource arrSpecSheetElement = m_SpecEditor.GetSpecSheetExportElement();
                                if (arrSpecSheetElement.IsValidExportSource())
                                {
                                    arrExportSources.Add(arrSpecSheetElement);
                                    strSheetNames.Add(arrSpecSheetElement.SheetName);
                                }

                                //Prepare the file for export.
                                SpecFileObject specFileObject = GetCurrentSpecFileObject();
                                // Without a spec file object the method returns before writing,
                                // with no message.
                                if (specFileObject == null)
                                    return;

                                // An exception from the write is caught and leaves bExported
                                // false. The generic error message below then appears instead of
                                // the exception text.
                                try
                                {
            
                                    G2FormatExcelExporter.ExportToXlsFile(specFileObject.PipePartSpecification,
                                                                          excelExportDlg.ExcelFileName,
                                                                          true,
                                                                          false,
                                                                          null,
                                                                          null,
                                                                          strSheetNames,
                                                                          arrExportSources);
                                    bExported = true;
                                }
                                catch (Exception ex)
                                {
                                    bExported = false;

                                }
                            }
                            break;
                        case ExportType.eCurrentCatalogFilter:
                            {
                                // true asks the catalog editor for the current filtered view only,
                                // and its return value becomes the success flag.
                                bExported = m_CatalogEditor.GetCatalogDataExportElement(true, excelExportDlg.ExcelFileName);
                            }
                            break;
                        case ExportType.eFullCatalog:
                            {
                                // false exports the whole catalog rather than the filtered view.
                                bExported = m_CatalogEditor.GetCatalogDataExportElement(false, excelExportDlg.ExcelFileName);
                            }
                            break;
                    }
                    // Reached by the full spec and catalog cases, and by the spec-and-branch-table
                    // case only after its export succeeded.
                    if (!bExported)
                    {
                        MessageBox.Show(Properties.Resources.IDS_EXPORT_ERRORTEXT, Properties.Resources.IDS_EXPORT_ERROR);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the inner export try, such as one from building the
                // dialog, ends here with the generic error.
                MessageBox.Show(Properties.Resources.IDS_EXPORT_ERRORTEXT, Properties.Resources.IDS_EXPORT_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the edit-parts dialog for the selected spec sheet rows of the open spec, with
        /// bEditProperties choosing the starting tab. Nothing happens when no rows are selected, no
        /// spec is open, or the open path has no loaded spec object. Exceptions end the method
        /// without a message.
        /// </summary>
        private void HandleEditParts(ArrayList SelectedSpecRows, bool bEditProperties)
        {
            try
            {
                if (SelectedSpecRows == null || SelectedSpecRows.Count == 0)
                    return;
                string strOpenSpec = m_SpecEditor.CurrentOpenSpec();
                if (string.IsNullOrEmpty(strOpenSpec))
                    return;

                SpecFileObject specObject = null;
                specObject = SpecFileCollection.GetSpecFileObject(strOpenSpec);
                if (specObject == null)
                    return;
                // The spec object and m_SpecManager are passed by reference, and the catalog
                // dictionary gives the dialog every loaded catalog.
                EditPartsDlg dlgEditParts = new EditPartsDlg(ref specObject, ref m_SpecManager, SelectedSpecRows, CatalogFileCollection.CatalogFileDictionary);
                dlgEditParts.Owner = this;
                dlgEditParts.SwitchToTab(bEditProperties);

                // The dialog result is not checked, so the save and refresh below also run after a
                // cancel.
                dlgEditParts.ShowDialog();
                //Once the dialog is closed. Refresh the view so that the changes appear on screen.
                m_SpecEditor.SaveSettings();
                m_SpecEditor.RefreshView();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns the spec editor's open spec path when bSpec is true, and the catalog editor's
        /// open catalog path otherwise. Callers elsewhere in this window treat an empty result as
        /// nothing open.
        /// </summary>
        public string GetCurrentOpenFile(bool bSpec)
        {
            if (bSpec)
                return m_SpecEditor.CurrentOpenSpec();
            else
                return m_CatalogEditor.CurrentOpenCatalog();
        }

        /// <summary>
        /// Returns the opened catalog, or null when the file does not exist or
        /// PipePartCatalog.OpenCatalog returns null.
        /// </summary>
        public PipePartCatalog OpenCatalogCheckStatus(string catfile)
        {
            if (!File.Exists(catfile))
                return null;

            var catalog = PipePartCatalog.OpenCatalog(catfile);
            if (catalog == null)
                return null;

            // DisplayNamesReader is attached as the catalog's string table before the caller gets
            // the catalog.
            catalog.StringTable = DisplayNamesReader;
            return catalog;
        }

        /// <summary>
        /// Finds the parts of one spec sheet row's family in the open spec and writes their
        /// smallest and largest nominal sizes back to the row. It then points the spec editor at
        /// the catalog those parts came from and raises FindPartInCatalog. Rows without a class
        /// name or family id, and parts with no catalog id, stop before the event. Exceptions are
        /// caught without a message.
        /// </summary>
        private void FindPartsInCatalog(SpecSheetEditorRow SSER)
        {
            if (SSER == null)
                return;
            SpecFileObject specFile = GetCurrentSpecFileObject();
            if (specFile == null)
                return;
            try
            {
                {
                    // get the min size and max size
                    string className = SSER.ClassName;
                    string GUIDStr = SSER.PartFamilyId;
                    if (string.IsNullOrEmpty(className) || string.IsNullOrEmpty(GUIDStr))
                        return;
                    // Builds a filter of the form PartFamilyId = literal. new Guid throws on a
                    // malformed id string, and the outer catch takes that exception.
                    string PartFamilyQueryStr = string.Format("{0} = {1}", "PartFamilyId", PnPDatabase.ToSQLLiteral(new Guid(GUIDStr)));
                    Part curPart = null;
                    string strFoundCatalogID = string.Empty;
                    string strFoundPartFamilyId = string.Empty;
                    // The using block disposes the query results once sizes and ids have been
                    // gathered.
                    using (PartQueryResults queryResult = specFile.PartsRepository.SelectParts(className, PartFamilyQueryStr))
                    {
                        // Both bounds start beyond any expected size, so the first part replaces
                        // both. For parts sized 2, 4 and 1 the loop ends with min 1 and max 4.
                        NominalDiameter minDiam = new NominalDiameter(10000);
                        NominalDiameter maxDiam = new NominalDiameter(-10000);
                        // A null query result skips the loop, so both bounds keep their starting
                        // values.
                        while (queryResult != null && (curPart = queryResult.NextPart()) != null)
                        {
                            if (minDiam.CompareTo(curPart.NominalDiameter) > 0)
                                minDiam = curPart.NominalDiameter;
                            if (maxDiam.CompareTo(curPart.NominalDiameter) < 0)
                                maxDiam = curPart.NominalDiameter;
                            // Each part that carries a catalog id or family id overwrites the
                            // earlier value, so the last such part wins.
                            object catId = curPart[HelperUtils.CatalogId];
                            if (catId != null)
                                strFoundCatalogID = catId.ToString();
                            object obFoundPartFamilyId = curPart[HelperUtils.CatalogPartFamilyId];
                            if (obFoundPartFamilyId != null)
                                strFoundPartFamilyId = obFoundPartFamilyId.ToString();
                            // The spec's own PartFamilyId is used only while no catalog family id
                            // has been found in this part or an earlier one.
                            if(string.IsNullOrEmpty(strFoundPartFamilyId))
                            {
                                object specFoundPartFamilyId = curPart[HelperUtils.PartFamilyId];
                                if (specFoundPartFamilyId != null)
                                    strFoundPartFamilyId = specFoundPartFamilyId.ToString();
                            }
                        }
                        // Sizes are written as display strings in inches through the default
                        // nominal diameter map.
                        SSER.MinSize = minDiam.ToDisplayString(NominalDiameterMap.DefaultMap, Units.Inch, false);
                        SSER.MaxSize = maxDiam.ToDisplayString(NominalDiameterMap.DefaultMap, Units.Inch, false);
                    }
                    // Without a catalog id there is no catalog to switch to, but the sizes written
                    // above stay on the row.
                    if (string.IsNullOrEmpty(strFoundCatalogID))
                        return;
                    // OpenReferencedCatalog is called before the lookup below, which maps the
                    // catalog id to a file path through the spec's catalog references.
                    OpenReferencedCatalog(specFile, strFoundCatalogID);
                    string catalogFilePath = string.Empty;
                    if (specFile.CatalogFileReferences.Contains(strFoundCatalogID))
                    {
                        catalogFilePath = specFile.CatalogFileReferences.GetCatalogFileReference(strFoundCatalogID);
                    }

                    if (string.IsNullOrEmpty(catalogFilePath))
                        return;

                    // The path must also be loaded in CatalogFileCollection, because the catalog
                    // object is fetched from there.
                    if (!CatalogFileCollection.Contains(catalogFilePath))
                        return;
                    //if the easerch current opened file is not the same as the spec sheet editor current opened file
                    if (string.Compare(m_SpecEditor.CurrentOpenCatalog(), catalogFilePath) != 0)
                    {
                        // string.Compare is case-sensitive here, so a path that differs only in
                        // letter case also sets the catalog again.
                        CatalogFileObject catalogFileObject = null;
                        catalogFileObject = CatalogFileCollection.GetCatalogFileObject(catalogFilePath);
                        m_SpecEditor.SetCatalog(catalogFileObject);
                    }
                    // An empty family id leaves the row's existing CatalogPartFamilyId unchanged.
                    if (!string.IsNullOrEmpty(strFoundPartFamilyId))
                        SSER.CatalogPartFamilyId = strFoundPartFamilyId;
                    //notify the search window that "OK", mapping to a new catalog.
                    SpecSheetEditorRowData newEditorRowData = new SpecSheetEditorRowData(SSER);
                    // The event carries a new SpecSheetEditorRowData built from the updated row,
                    // with this window as sender.
                    m_SpecManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.FindPartInCatalog, newEditorRowData));
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        #region Menu Options
        
        //Handles the keyboard cut command
        private void CutCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the branch table editor supports cut; on other tabs the command does nothing.
            if (m_ControlType == SnCTabType.eBranchTableEditor)
                m_BranchTableEditor.PerformCut();
        }

        //Handles whether or not a cut is allowed
        private void CanCutHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            // The catalog editor has no case, so CanExecute keeps its default false there and cut
            // stays disabled.
            switch (m_ControlType)
            {
                case SnCTabType.eSpecEditor:
                    {
                        //allowing cut is not allowed in the SPecEditor.
                        e.CanExecute = false;
                    }
                    break;
                case SnCTabType.eBranchTableEditor:
                    {
                        e.CanExecute = BranchTableControls.AllowCut();
                    }
                    break;
            }
        }

        /// <summary>
        /// Menu item Duplicate Duplicate Component is selected
        /// </summary>
        private void HandleDuplicateDuplicateComponent()
        {
            // Does nothing unless the catalog editor tab is active.
            if (m_ControlType != SnCTabType.eCatalogEditor)
                return;
            m_CatalogEditor.DuplicateDuplicateComponent();
        }

        /// <summary>
        /// Sets the spec-related menu items to bEnable, then narrows two of them. Valve operators
        /// need at least one ValveActuator part in the open spec. Wall thickness needs a referenced
        /// catalog that is loaded and passes Helper.IsValidDINCatalog.
        /// </summary>
        private void UpdateAllSpecMenuItems(bool bEnable)
        {
            LayoutAndSettings.IsEnabled = bEnable;
            m_bCheckForCatalogMenuEnabled = bEnable;
            UseAsBranch.IsEnabled = bEnable;
            AssignWallThickness.IsEnabled = bEnable;
            EditValveOperators.IsEnabled = bEnable;
            SpecFileObject specFileObject = GetCurrentSpecFileObject();
            if (EditValveOperators.IsEnabled)
            {

                if (specFileObject != null)
                {
                    //Check to and see if there are any valves.
                    PartQueryResults results = specFileObject.PartsRepository.SelectParts("ValveActuator", null);
                    // Reading one part is enough to show that an actuator exists; a null or empty
                    // result disables the item.
                    if (results == null || results.NextPart() == null)
                    {
                        EditValveOperators.IsEnabled = false;
                    }
                }
                else
                    EditValveOperators.IsEnabled = false;
            }
            if (AssignWallThickness.IsEnabled)
            {
                // With no spec object the method returns here, so the wall thickness item keeps
                // the value bEnable gave it.
                if (specFileObject == null)
                    return;

                // Referenced catalog names are compared case-insensitively with each loaded
                // catalog's repository name. The first match that is a valid DIN catalog returns
                // at once and keeps the item enabled.
                foreach (string strRef in specFileObject.PipePartSpecification.ReferencedCatalogs)
                {
                    foreach(KeyValuePair<string, CatalogFileObject> entry in CatalogFileCollection.CatalogFileDictionary)
                    {
                        if ((string.Compare(entry.Value.PartsRepository.Name, strRef, true) == 0)  && Helper.IsValidDINCatalog(entry.Value.PartsRepository))
                        {
                            return;
                        }
                    }
                }
                // Reached only when no referenced catalog qualified.
                AssignWallThickness.IsEnabled = false;
            }            
        }
        // COPY
        private void CopyCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy goes to the active editor; any other tab type does nothing.
            switch (m_ControlType)
            {
                case SnCTabType.eSpecEditor:
                    m_SpecEditor.PerformCopy();
                    break;
                case SnCTabType.eBranchTableEditor:
                    m_BranchTableEditor.PerformCopy();
                    break;
                case SnCTabType.eCatalogEditor:
                    m_CatalogEditor.PerformCopy();
                    break;
            }
        }

        private void CanCopyHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            // The branch table case asks BranchTableControls, while the paste check below asks the
            // m_BranchTableEditor instance.
            switch (m_ControlType)
            {
                case SnCTabType.eSpecEditor:
                    {
                        e.CanExecute = m_SpecEditor.CanCopy();
                    }
                    break;
                case SnCTabType.eBranchTableEditor:
                    {
                        e.CanExecute = BranchTableControls.AllowCopy();
                    }
                    break;
                case SnCTabType.eCatalogEditor:
                    e.CanExecute = m_CatalogEditor.CanCopy();
                    break;
            }
        }

        //PASTE
        private void PasteCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            switch (m_ControlType)
            {
                case SnCTabType.eSpecEditor:
                    {
                        // Only the spec editor's paste receives this window as an argument.
                        m_SpecEditor.PerformPaste(this);
                    }
                    break;
                case SnCTabType.eBranchTableEditor:
                    {
                        m_BranchTableEditor.PerformPaste();
                    }
                    break;
                case SnCTabType.eCatalogEditor:
                    m_CatalogEditor.PerformPaste();
                    break;
            }
        }

        private void CanPasteHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            switch (m_ControlType)
            {
                case SnCTabType.eSpecEditor:
                    {
                        e.CanExecute = m_SpecEditor.CanPaste();
                    }
                    break;
                case SnCTabType.eBranchTableEditor:
                    {
                        e.CanExecute = m_BranchTableEditor.AllowPaste();
                    }
                    break;
                case SnCTabType.eCatalogEditor:
                    {
                        e.CanExecute = m_CatalogEditor.CanPaste();
                    }
                    break;
            }
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Help opens when F1 is released, not when it is pressed.
            if (Key.F1 == e.Key)
            {
                InvokeHelp();
            }
        }
        private void CanUseAsBranchClick(object sender, CanExecuteRoutedEventArgs e)
        {
            // Use-as-branch depends only on the spec editor, whatever tab is active.
            e.CanExecute = m_SpecEditor.CanUseAsBranch();
        }
        private void UseAsBranch_Click(object sender, RoutedEventArgs e)
        {
            m_SpecEditor.UseAsBranch();
        }

        /// <summary>
        /// Imports an Excel workbook into the open spec (spec or branch table tab) or the open
        /// catalog (catalog tab). The workbook is opened once and handed to
        /// ResolveExcelImportChanges, which prepares the changes and then shows them. The finally
        /// block disposes the workbook on every path once it has been opened.
        /// </summary>
        private void HandleImportFromExcel()
        {
            XLWorkbook objWorkBook = null;
            ProgressDialog ProgressDlg = null;
            try
            {
                // Get the switch for SnC only.
                if (m_ControlType == SnCTabType.eSpecEditor || m_ControlType == SnCTabType.eBranchTableEditor)
                {
                    SpecFileObject specFileObject = GetCurrentSpecFileObject();
                    if (specFileObject == null)
                        return;

                    // Show the open file dialog.
                    System.Windows.Forms.OpenFileDialog dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
                    dlgOpenFile.Title = Properties.Resources.IDS_IMPORT_FROM;
                    // Only .xlsx files are offered, the workbook format ClosedXML reads.
                    dlgOpenFile.Filter = "*.xlsx|*.xlsx";

                    // If the user selects OK, then do import from
                    if (dlgOpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        StringCollection strSpecClasses = specFileObject.PipePartSpecification.GetAvailablePartTypes();
                        ProgressDlg = new ProgressDialog();
                        // The progress bar gets one step per part type plus four; for 16 part
                        // types each step is 100 / 20 = 5 percent.
                        ProgressDlg.ProgressIncrement = 100.0 / (strSpecClasses.Count + 4);
                        ProgressDlg.SetMainOperationText(Properties.Resources.IDS_IMPORT_FROM_EXCEL_CHECK_EXCEL);
                        ProgressDlg.Show();
                        // Get the work book first in order to save some space.
                        objWorkBook = ExcelUtils.GetWorkbook(dlgOpenFile.FileName, false);

                        // Get the worksheet information from the given workbook.
                        List<string> strSheets = ExcelUtils.GetSheets(objWorkBook);

                        // Check if sheet data exists.
                        bool bImportSheetExists = ExcelUtils.HasSheet(strSheets, PnP3dExportManager.SpecDataFlag) || ExcelUtils.HasSheet(strSheets, PnP3dExportManager.SpecData);
                        ProgressDlg.ProgressStep();
                        if (bImportSheetExists)
                        {
                            // The progress dialog goes to the resolver by reference, then is
                            // completed and closed here before Prepare runs.
                            ResolveExcelImportChanges dlgResolveChanges = new ResolveExcelImportChanges(ref specFileObject, ref ProgressDlg, dlgOpenFile.FileName, strSheets, objWorkBook);
                            ProgressDlg.ProgressStepComplete();
                            ProgressDlg.Close();
                            // Prepare the parts.
                            if (dlgResolveChanges.Prepare() == false)
                                return;
                            // Reached only when Prepare returned true; the results dialog is kept
                            // out of the taskbar.
                            dlgResolveChanges.ShowInTaskbar = false;

                            // Display the results.
                            dlgResolveChanges.ShowDialog();
                        }
                        else if (ExcelUtils.HasSheet(strSheets, Properties.Resources.IDS_EXPORT_SPECSHEET))
                        {
                            // A workbook that holds only an exported spec sheet is recognised but
                            // cannot be imported, so it gets a different message from an unrelated
                            // workbook.
                            ProgressDlg.ProgressStepComplete();
                            ProgressDlg.Close();
                            MessageBox.Show(Properties.Resources.IDS_IMPORT_ERROR_NOTIMPORTABLESPECDATA, Properties.Resources.IDS_IMPORT_FAILD, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            ProgressDlg.ProgressStepComplete();
                            ProgressDlg.Close();
                            MessageBox.Show(Properties.Resources.IDS_IMPORT_ERROR_NOTSPECDATA, Properties.Resources.IDS_IMPORT_FAILD, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }

                }
                else if (m_ControlType == SnCTabType.eCatalogEditor)
                {
                    // Get the catalog file object.
                    CatalogFileObject objCatalog = GetCurrentCatalogFileObject();
                    if (objCatalog == null)
                        return;

                    // Show the openfile dialog.
                    System.Windows.Forms.OpenFileDialog dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
                    dlgOpenFile.Filter = "*.xlsx|*.xlsx";

                    // If user clicks ok, then do import.
                    if (dlgOpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Same flow as the spec path, with part types from the catalog repository
                        // and the catalog data sheets as markers.
                        StringCollection strSpecClasses = objCatalog.PartsRepository.GetAvailablePartTypes();
                        ProgressDlg = new ProgressDialog();
                        ProgressDlg.ProgressIncrement = 100.0 / (strSpecClasses.Count + 4);
                        ProgressDlg.SetMainOperationText(Properties.Resources.IDS_IMPORT_FROM_EXCEL_CHECK_EXCEL);
                        ProgressDlg.Show();
                        // Get the work book first in order to save some space.
                        objWorkBook = ExcelUtils.GetWorkbook(dlgOpenFile.FileName, false);

                        // Get the worksheet information from the given workbook.
                        List<string> strSheets = ExcelUtils.GetSheets(objWorkBook);

                        // Check if sheet data exists.
                        bool bImportSheetExists = ExcelUtils.HasSheet(strSheets, PnP3dExportManager.CatalogDataFlag) || ExcelUtils.HasSheet(strSheets, PnP3dExportManager.CatalogData);
                        ProgressDlg.ProgressStep();

                        if (bImportSheetExists)
                        {
                            ResolveExcelImportChanges dlgResolveChanges = new ResolveExcelImportChanges(ref objCatalog, ref ProgressDlg, dlgOpenFile.FileName, strSheets, objWorkBook);
                            ProgressDlg.ProgressStepComplete();
                            ProgressDlg.Close();
                            // Prepare the parts.
                            if (dlgResolveChanges.Prepare() == false)
                                return;
                            dlgResolveChanges.ShowInTaskbar = false;

                            // Display the results.
                            dlgResolveChanges.ShowDialog();
                        }
                        else
                        {
                            ProgressDlg.ProgressStepComplete();
                            ProgressDlg.Close();
                            MessageBox.Show(Properties.Resources.IDS_IMPORT_FAILD_MESSAGE, Properties.Resources.IDS_IMPORT_FAILD, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The progress dialog is marked complete before the exception message is shown.
                if (ProgressDlg != null)
                    ProgressDlg.ProgressStepComplete();
                MessageBox.Show(ex.Message, Properties.Resources.IDS_IMPORT_FAILD, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Add these lines to resolve the memory leak issue when opening an Excel file.
                if (objWorkBook != null)
                {
                    // Runs on success, early return and exception alike, but only if a workbook
                    // was actually opened.
                    objWorkBook.Dispose();
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Opens the wall thickness mapping dialog with the spec editor's current catalog path and
        /// the open spec object. The spec object may be null and is passed by reference, as is the
        /// catalog dictionary. Exceptions end the method without a message.
        /// </summary>
        private void HandleAssignWallThickness()
        {
            try
            {

                string strOpenCatalog = m_SpecEditor.CurrentOpenCatalog();
                SpecFileObject currentlyOpenedSpecFile = GetCurrentSpecFileObject();
                //Get all the available catalogs.
                Dictionary<string, CatalogFileObject> availableCatalogs = CatalogFileCollection.GetCatalogFileDictionary();
                
                //Launch the UI.
                WallThicknessAssignMapping dlgWallThickness = new WallThicknessAssignMapping(ref currentlyOpenedSpecFile, strOpenCatalog, ref availableCatalogs);
                dlgWallThickness.Owner = this;
                dlgWallThickness.ShowDialog();
            }
            catch (Exception e)
            {
            }
        }

        private void UpdateToolBarButtons()
        {
            // A single flag drives all five file buttons. It is true when the active tab has an
            // open spec, a branch table spec file, or an open catalog.
            bool bFileOpen = false;
            switch (m_ControlType)
            {
                case SnCTabType.eSpecEditor:
                    if (!string.IsNullOrEmpty(m_SpecEditor.CurrentOpenSpec()))
                        bFileOpen = true;
                    break;
                case SnCTabType.eBranchTableEditor:
                    // The branch table tab checks its spec file object rather than a path string.
                    if (m_BranchTableEditor.CurrentSpecFile != null)
                        bFileOpen = true;
                    break;
                case SnCTabType.eCatalogEditor:
                    if (!string.IsNullOrEmpty(m_CatalogEditor.CurrentOpenCatalog()))
                        bFileOpen = true;
                    break;
            }
            this.SaveButton.IsEnabled = bFileOpen;
            this.SaveAllButton.IsEnabled = bFileOpen;
            this.PrintButton.IsEnabled = bFileOpen;
            this.ExportToExcel.IsEnabled = bFileOpen;
            this.ImportFromExcel.IsEnabled = bFileOpen;
        }

        private void OpenOperatorAssignmentsDlg(ArrayList SelectedSpecRows)
        {
            // The dialog opens only when at least one row is selected. The rows themselves are not
            // passed on, and GetCurrentSpecFileObject's result goes to the dialog as it is.
            if (SelectedSpecRows.Count > 0)
            {
                SpecSheetEditorRow SSER = (SpecSheetEditorRow)SelectedSpecRows[0];
                try
                {
                    ModifyValveOperatorMappingWindow dialog = new ModifyValveOperatorMappingWindow(GetCurrentSpecFileObject());
                    dialog.Owner = this;
                    dialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    // Errors from building or showing the dialog are reported by their message
                    // only.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void Tools_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            ;
        }

        private void LaunchCatalogBuilder_Click(object sender, RoutedEventArgs e)
        {
            // Starts the catalog builder through Helper, with no checks in this window.
            Helper.StartCatalogBuilder();
        }

        /// <summary>
        /// Migrates chosen spec and catalog files into the default content folder. A first task
        /// dialog asks to go ahead, a multi-select file dialog picks the sources, and
        /// VersionUtilities.MigrateFiles does the work. On success a second dialog can open the
        /// folder in Explorer. Errors show their message under the migrate title.
        /// </summary>
        private void MigrateSpecsAndCatalogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string defaultSpecsAndCatalogsPath = Helper.GetDefaultContentPath();
                string strDestinationFolder = defaultSpecsAndCatalogsPath;
                string[] strSourceFiles = null;
                //Perform a dummy operation.  We abort, we do nothing. If the user gives us the OK, we begin.

                // creating new options for the dialog
                StringCollection collOptions = new StringCollection();
                collOptions.Add(Properties.Resources.IDS_MIGRATE_OPT1);
                collOptions.Add(Properties.Resources.IDS_MIGRATE_OPT2);
                StringCollection collDesc = new StringCollection();
                // The first option's description is formatted with a Migrated Content folder path
                // under the default content path.
                collDesc.Add(String.Format(Properties.Resources.IDS_MIGRATE_DESC1, System.IO.Path.Combine(defaultSpecsAndCatalogsPath, "Migrated Content")));
                collDesc.Add(Properties.Resources.IDS_MIGRATE_DESC2);
                TaskDialog_Enhanced migrateEnhancedDialog = new TaskDialog_Enhanced(Properties.Resources.IDS_MIGRATE_TITLE,
                                                                                    Properties.Resources.IDS_MIGRATE_TEXT,
                                                                                    string.Empty,
                                                                                    MessageBoxImage.Information,
                                                                                    collOptions,
                                                                                    collDesc);
                // This dialog is owned by this window's own owner, while the completion dialog
                // below is owned by this window.
                migrateEnhancedDialog.Owner = this.Owner;
                bool? bDLGResults = migrateEnhancedDialog.ShowDialog();
                // A false result cancels, while a null result continues to the option check.
                if (bDLGResults.HasValue && bDLGResults == false)
                    return;

                // something was wrong with the OK option, it returned 1
                if (migrateEnhancedDialog.SelectedOption == 1)
                    return;

                System.Windows.Forms.OpenFileDialog dlgFileMigrationSource = new System.Windows.Forms.OpenFileDialog();
                // RestoreDirectory returns the process's current directory to where it was once
                // the file dialog closes.
                dlgFileMigrationSource.RestoreDirectory = true;
                dlgFileMigrationSource.Title = Properties.Resources.IDS_MIGRATE_SELECT_TITLE;
                dlgFileMigrationSource.Filter = Properties.Resources.IDS_MIGRATE_SELECT_FILTER;
                dlgFileMigrationSource.FilterIndex = 1; // default it to spec files.
                dlgFileMigrationSource.CheckFileExists = true;
                dlgFileMigrationSource.Multiselect = true;
                dlgFileMigrationSource.InitialDirectory = Helper.GetDefaultContentPath();
                if (dlgFileMigrationSource.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                //get the selected files from the FileNames
                strSourceFiles = dlgFileMigrationSource.FileNames;

                // The destination is the default content path itself, and MigrateFiles gets this
                // window and all selected files in one call.
                bool bResult = VersionUtilities.MigrateFiles(this, strDestinationFolder, strSourceFiles);
                if (bResult == true)
                {
                    // creating new options for the dialog
                    StringCollection collOptionsFinal = new StringCollection();
                    collOptionsFinal.Add(Properties.Resources.IDS_MIGRATE_COMPLETE_OPT1);
                    collOptionsFinal.Add(Properties.Resources.IDS_MIGRATE_COMPLETE_OPT2);
                    StringCollection collDescFinal = new StringCollection();
                    // Only the first option carries a description, the destination folder; the
                    // second gets an empty one.
                    collDescFinal.Add(strDestinationFolder);
                    collDescFinal.Add(string.Empty);
                    TaskDialog_Enhanced completeMigrateEnhancedDialog = new TaskDialog_Enhanced(Properties.Resources.IDS_MIGRATE_COMPLETE_TITLE,
                                                                                                Properties.Resources.IDS_MIGRATE_COMPLETE_TEXT,
                                                                                                string.Empty,
                                                                                                MessageBoxImage.None,
                                                                                                collOptionsFinal,
                                                                                                collDescFinal);
                    completeMigrateEnhancedDialog.Owner = this;
                    bDLGResults = completeMigrateEnhancedDialog.ShowDialog();
                    if (bDLGResults.HasValue && bDLGResults == false)
                        return;

                    // something was wrong with the OK option, it returned 1
                    if (completeMigrateEnhancedDialog.SelectedOption == 1)
                        return;
                    // The folder path is wrapped in quotes so Explorer receives it as one argument
                    // even when it contains spaces.
                    Process.Start("explorer.exe", "\"" + strDestinationFolder + "\"");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.IDS_MIGRATE_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
