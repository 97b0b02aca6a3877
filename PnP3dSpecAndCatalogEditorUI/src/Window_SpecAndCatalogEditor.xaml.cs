using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using PnpAcExeBrand = Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Res = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for Window_SpecAndCatalogEditor.xaml
    /// </summary>
    public partial class Window_SpecAndCatalogEditor : Window
    {      
        private SpecEditor m_SpecEditor;     
        private BranchTableEditor m_BranchTableEditor;       
        private CatalogEditor m_CatalogEditor;       

        // Control and event managers for specEditor, CatalogEditor and welcomeScreen
        SnCManager m_SpecManager;      
        /// <summary>
        /// Each workspace gets its own manager, so an event raised by one editor reaches only the
        /// handler registered for that workspace.
        /// </summary>
        SnCManager m_BrachTableManager;       
        SnCManager m_CatalogManager;      
        SnCManager m_WelcomeScreenManager;    


        /// <summary>
        /// Interval in milliseconds: 30000 ms gives one catalog check every 30 seconds.
        /// </summary>
        System.Timers.Timer m_timer = new System.Timers.Timer(30000);

        /// <summary>
        /// Start-up workspace. Window_Loaded switches it to the catalog editor when the first file
        /// on the command line is a catalog.
        /// </summary>
        SnCTabType m_ControlType = SnCTabType.eSpecEditor;      

        // open spec, catalog file contained in this dictionary
        Dictionary<string, int[]> m_openedFiles;

        // it store the opened catalog file and last modified time.
        Dictionary<string, DateTime> m_openedCatalogsAndModifiedTime;

        /// <summary>
        /// Display-string reader built from the executable path; it is handed to the settings and
        /// batch dialogs through DisplayNamesReader.
        /// </summary>
        AppStringTableReader m_dnreader;
        /// <summary>
        /// Never set here; CheckForCatalogUpdates_CanExecute ORs it with the spec check, so while
        /// it stays false the command is enabled only when a spec is open in the spec editor.
        /// </summary>
        bool m_bCheckForCatalogMenuEnabled = false;
        OpenFileDialog m_OpenFile_Dialog;    

        /// <summary>
        /// InitializeComponent must run first: ExtraInitializeComponent sets the title on
        /// SpecAndCatalogEditorWindow, a named element that InitializeComponent creates.
        /// </summary>
        public Window_SpecAndCatalogEditor()
        {
            InitializeComponent();

            //Extra steps for IconizedWindow
            ExtraInitializeComponent();
        }

        //Extra steps for IconizedWindow
        private void ExtraInitializeComponent()
        {
            // Force the window to use the custom window icon
            this.Icon = HelperUtils.loadIcon(PnpAcExeBrand.Resourses.SEAppIco);

            m_OpenFile_Dialog = new OpenFileDialog();
            
            this.SpecAndCatalogEditorWindow.Title = PnpAcExeBrand.Helper.GetSpecCatalogName();
            string[] strCmdLineArgs = System.Environment.GetCommandLineArgs();

            if (strCmdLineArgs != null)
            {
                m_dnreader = HelperUtils.GetDisplayStringReader(strCmdLineArgs[0], false);
            }

          
            m_SpecManager = new SpecAndCatalogManager(this);
            m_BrachTableManager = new SpecAndCatalogManager(this);
            m_CatalogManager = new SpecAndCatalogManager(this);
            m_WelcomeScreenManager = new SpecAndCatalogManager(this);

            // Initilase Spec Editor ,Catalog Editor & welcome screen Editor control here
                 
            m_SpecEditor = new SpecEditor(ref m_SpecManager); 
            m_BranchTableEditor = new BranchTableEditor(ref m_BrachTableManager); 
            m_CatalogEditor = new CatalogEditor(ref m_CatalogManager); 

            // Set the custom control UI as per the control type and enable respective menus
            SetCustomControlForTab(m_ControlType);

            //Register event handler for each ControlManager 
            m_SpecManager.AddHandler(new SpecAndCatalog_EventHandler(SpecEditor_Handler));
            m_BrachTableManager.AddHandler(new SpecAndCatalog_EventHandler(BranchTableEditor_Handler));
            m_CatalogManager.AddHandler(new SpecAndCatalog_EventHandler(CatalogEditor_Handler));
            m_WelcomeScreenManager.AddHandler(new SpecAndCatalog_EventHandler(WelcomeScreen_Handler));


            m_openedCatalogsAndModifiedTime = new Dictionary<string, DateTime>();

            
        }

        private AppStringTableReader DisplayNamesReader
        {
            get 
            {
                return m_dnreader;
            }
        }       

        /// <summary>
        /// Every failure in start-up is caught and dropped, so a bad path or host error leaves the
        /// window open without telling the user.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string strContentRootFolder = PnP3dContentConfig.getContentRootPath();
                // A missing content root only raises a warning; loading goes on and files from the
                // command line are still opened.
                if (!Directory.Exists(strContentRootFolder))
                {
                    TaskDialog taskDialog = new TaskDialog( 
                        Res.IDS_CONTENTROOT_MISSING_DLGTITLE, //Dialog Title																
                        Res.IDS_CONTENTROOT_MISSING_DLGINSTRUCTION, //Dialog Instruction
                        strContentRootFolder, //Dialog Description
                        MessageBoxImage.Warning); //Dialog box warning icon

                    taskDialog.Owner = this;
                    taskDialog.ShowDialog();
                }

                // "FileNames" holds the file paths passed at start-up. It is null or empty when
                // the editor starts without files.
                StringCollection mruList = System.Windows.Application.Current.Properties["FileNames"] as StringCollection;
                // Only the first file decides the start-up workspace, so a spec followed by
                // catalogs still opens in the spec editor.
                if ((mruList != null) && (mruList.Count > 0))
                {
                    //if the arguments contain catalog file, set the control type accordingly
                    if (PnP3dSpecAndCatalogEditorUI.Helper.IsCatalogFile(mruList[0]))
                    {
                        m_ControlType = SnCTabType.eCatalogEditor;
                        SetCustomControlForTab(m_ControlType);
                    }                   
                }

                // Each file is opened in order. Opening happens before RuntimeSystem.Initialize
                // below, so the opening code must not depend on that host.
                if (mruList != null)
                {
                    foreach (string catFile in mruList)
                    {
                        OpenFileFromPath(catFile);
                    }
                }

                // Initialize the ObjectARX host application services with the current UI culture
                RuntimeSystem.Initialize(new AcDbMgdHost.HostApp(), System.Threading.Thread.CurrentThread.CurrentUICulture.LCID);              
                
                // With no start-up files the welcome screen is shown. With files given it is
                // skipped.
                if (mruList == null || mruList.Count <= 0)
                {
                    //If catalog is empty, open the welcome screen.                
                    DisplayWelcomeScreen(false);
                }
              
                // The handler is attached here, once per load. Hooking it a second time would
                // reload each changed catalog twice.
                m_timer.Elapsed += new System.Timers.ElapsedEventHandler(ReloadCurrentCatalogFile);             
                m_timer.AutoReset = true;
                // The reload timer starts only when every step above has succeeded. If anything in
                // the try block throws, the exception is swallowed and catalogs are never
                // reloaded.
                m_timer.Enabled = true;
                
            }
            catch (System.Exception)
            {
            }
        }

      

        // Timer will delay per every 30 sec for updating the catalog.
        public void ReloadCurrentCatalogFile(Object source, System.Timers.ElapsedEventArgs e)
        {
            // make sure a catalog file is open in the catalog editor
            if (m_CatalogEditor.CatalogFile != null)
            {               
                //get current selected catalog file.
                string sCurrentFile = m_CatalogEditor.CatalogFile.FileName;

                // reload the file only if it is read only
                if (IsFileReadOnly(sCurrentFile) && System.IO.File.GetLastWriteTime(sCurrentFile) != m_openedCatalogsAndModifiedTime[sCurrentFile])
                {
                    m_timer.Stop();
                    // Dispatcher.Invoke runs the reload on the UI thread and blocks this timer
                    // thread until it finishes; the timer is stopped first so no other tick starts
                    // while the catalog is being reopened.
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new DeleLoadFile(ReopenFileFromPath), sCurrentFile);
                    // The stored write time is taken after the reload, so the next tick compares
                    // against the file as it was reopened and does not reload the same change
                    // twice.
                    m_openedCatalogsAndModifiedTime[sCurrentFile] = System.IO.File.GetLastWriteTime(sCurrentFile);
                    // The timer restarts only after a reload. If the dispatcher call throws, the
                    // timer stays stopped and no later tick runs.
                    m_timer.Start();
                }
            }
        }

        #region Events

        // Mouse Enter Event for Workspace Button Element
        void WorkspaceButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            // Hover glow is cosmetic, so any error it raises is ignored.
            try
            {
                GlowWorkspaceButton(sender,true);
            }
            catch
            {            
            }
        }

        // Mouse Leave Event for Workspace Button Element
        void WorkspaceButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            try
            {
                GlowWorkspaceButton(sender, false);                
            }
            catch
            {
            
            }
        }

        //  Mouse Down Event for Workspace Button Element
        void WorkspaceButton_MouseDown(object sender, RoutedEventArgs e)
        {
            // The old workspace is kept so PromptToSaveOnWorkspaceChange can ask about unsaved
            // edits in the workspace being left before the view changes.
            try
            {
                // Store the control type
                SnCTabType oldControlType = m_ControlType;

                // get the control type as per label  
                m_ControlType = GetControlType(sender);

                // Prompt to save if spec or catalog edits are not saved
                PromptToSaveOnWorkspaceChange(oldControlType, m_ControlType);


                // Set the UI for selected tab
                SetCustomControlForTab(m_ControlType);

                // Spec editor settings are saved on every workspace switch, not only on close.
                m_SpecEditor.SaveSettings();
            }
            catch (System.Exception)
            {             
            }
        }        

        // Handler : New Spec/Catalog Event 
        private void NewFileButton_Click(object sender, RoutedEventArgs e)
        {
            // Spec and branch table share spec files, so both create a plain new spec; the catalog
            // workspace only supports new-from-existing.
            if (m_ControlType == SnCTabType.eSpecEditor || m_ControlType == SnCTabType.eBranchTableEditor)
            {
                // Spec New
                NewFile(false, false);
            }
            else if (m_ControlType == SnCTabType.eCatalogEditor)
            {
                // Catalog NewFromExisting
                NewFile(true, true);
            }
        }

        // Handler New Spec Event
        private void NewSpec_Click(object sender, RoutedEventArgs e)
        {
            NewFile(false, false);
        }

        // Handler New Spec From Existing Event
        private void NewSpecFromExisting_Click(object sender, RoutedEventArgs e)
        {
            NewFile(true, false);
        }       

        // Handler New Catalog From Existing Event
        private void NewCatalogFromExisting_Click(object sender, RoutedEventArgs e)
        {
            NewFile(true, true);
        }
         

        // Handler Open Spec Event 
        private void OpenSpec_Click(object sender, RoutedEventArgs e)
        {             
            OpenFile(Res.IDS_SPEC_FILE_FILTER);
        }

        // Handler Open Catalog Event 
        private void OpenCatalog_Click(object sender, RoutedEventArgs e)
        {
            OpenFile(Res.IDS_CATALOG_FILE_FILTER);
        }

        // Handler Open Spec/Catalog Event 
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Every workspace other than spec or branch table, including the welcome screen, opens
            // with the catalog filter first.
            if (m_ControlType == SnCTabType.eSpecEditor || m_ControlType == SnCTabType.eBranchTableEditor)
            {
                OpenFile(Res.IDS_FILE_FILTER_SPECPRIORITY);
            }
            else
            {
                OpenFile(Res.IDS_FILE_FILTER_CATALOGPRIORITY);
            }
        }

        // Handler OpenRecent MouseEnter Event to populate recently used file
        private void OpenRecent_MouseEnter(object sender, RoutedEventArgs e)
        {
            PopulateRecentFilesMenu();
        }

        // Handler OpenRecentFile Event to examine the clicked spec/catalog file and call OpenRecentFile method        
        private void OpenRecentFile_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;

            // The cast above would already throw for a sender that is not a MenuItem, so this only
            // catches a null sender.
            if (menuItem == null)
            {
                return;
            }

            // The recent-file menu item stores the full path in its ToolTip, and that path is used
            // as the file name.
            string fileName = menuItem.ToolTip.ToString();
            OpenRecentFile(fileName);
        }

        // Handler ClearRecentFileList Event to clear the recently used file list.
        private void ClearRecentFileList_Click(object sender, RoutedEventArgs e)
        {
            ClearRecentFileList();
        }
                
       
        // Handler Migrate from APSpec Event to a new spec/catalog file from APDatabase
        private void MigrateSpecsCatalogs_Click(object sender, RoutedEventArgs e)
        {
            // The parent window is set before each migration call, so migration dialogs are owned
            // by this window.
            SpecMigration.ParentWindow = this;
            SpecMigration.MigrateContent(SpecMigration_ConversionDialog_UseCase.eImportFromMDB);
        }

        // Handler Migrate from cwspec Event to a new spec/catalog file from cw spec/catalog file(*.txt)
        private void MigrateSpecsCatalogsFromCW_Click(object sender, RoutedEventArgs e)
        {
            SpecMigration.ParentWindow = this;
            SpecMigration.MigrateContent(SpecMigration_ConversionDialog_UseCase.eImportFromTxt);
        }

         // Handler Migrate Event to a new spec/catalog file from csv
        private void MigrateSpecsCatalogsFromCSV_Click(object sender, RoutedEventArgs e)
        {
            SpecMigration.ParentWindow = this;
            SpecMigration.MigrateContentFromCSV();
        }

        // Modify the ap migration mapping
        private void MigrateAPSettings_Click(object sender, RoutedEventArgs e)
        {
            SpecMigration.ParentWindow = this;
            SpecMigration.EditMigrationMapping(SpecMigration_ConversionDialog_UseCase.eImportFromMDB);
        }

        // Modify the cw migration mapping        
        private void MigrateCWSettings_Click(object sender, RoutedEventArgs e)
        {
            SpecMigration.ParentWindow = this;
            SpecMigration.EditMigrationMapping(SpecMigration_ConversionDialog_UseCase.eImportFromTxt);
        }

        // Modify the csv migration mapping 
        private void MigrateCSVettings_Click(object sender, RoutedEventArgs e)
        {
            SpecMigration.ParentWindow = this;
            SpecMigration.EditMigrationMapping(SpecMigration_ConversionDialog_UseCase.eImportFromCSV);
        }

        // Handler : Save File Event
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_ControlType == SnCTabType.eSpecEditor)
            {
                SaveSpecFile(GetCurrentSpecFileObject(), false);
            }
            else if (m_ControlType == SnCTabType.eBranchTableEditor)
            {
                SaveSpecFile(GetCurrentSpecBranchFileObject(), false);
            }
            else if (m_ControlType == SnCTabType.eCatalogEditor)
            {
                SaveCatalogFile(GetCurrentCatalogFileObject(), false);
            }
        }

        // Handler : SaveAll Event
        private void SaveAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Specs are saved before catalogs.
            SaveAllSpecFiles(false);
            SaveAllCatalogFiles(false);
        }
        
        //Handler : SaveAs Event
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {         
            if (m_ControlType == SnCTabType.eSpecEditor )
            {
                SaveAsSpecFile(GetCurrentSpecFileObject());
            }
            else if (m_ControlType == SnCTabType.eBranchTableEditor)
            {
                SaveAsSpecFile(GetCurrentSpecBranchFileObject());
            }
            else if (m_ControlType == SnCTabType.eCatalogEditor )
            {
                SaveAsCatalogFile();
            }

        }       
                
       
        // Export To Excel sheet from the spec and catalog editor for the CatalogBuilder.      
        private void ExportToCatalogBuilder_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog Dlg = new SaveFileDialog();
            Dlg.Filter = Res.IDS_EXCEL_FILE_FILTER;
            Dlg.FilterIndex = 1;
            Dlg.RestoreDirectory = true;
            Dlg.Title = Res.IDS_G2_EXPORT_TITLE;

            // Spec and branch table export the same current spec file.
            if (m_ControlType == SnCTabType.eSpecEditor || m_ControlType == SnCTabType.eBranchTableEditor)
            {		
				// export spec and branch table. 		
				ExportSpecFileToExcelSheet(Dlg);
            }
            else if (m_ControlType == SnCTabType.eCatalogEditor)
            {
				// export catalog. 
				ExportCatalogFileToExcelSheet(Dlg);
            }
        }

		// Export Branch Table/Specs to Excel.
        private void ExportSpecFileToExcelSheet(SaveFileDialog Dlg)
        {          
            SpecFileObject specFile = GetCurrentSpecFileObject();
            if (specFile == null)
                return;

            PipePartSpecification pipePartSpec = specFile.PipePartSpecification;
            // The save dialog suggests the spec name as the default file name.
            Dlg.FileName = pipePartSpec.Name;
            if (Dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
			      

           // Export errors are swallowed, so a failed export gives no message.
           try
            {
                // True : export to G3 CatalogBuilder
                G2FormatExcelExporter.ExportToXlsFile(pipePartSpec,Dlg.FileName,true, true);
            }
            catch (System.Exception)
            {
            }
        }

		// Export the current opened catalog into Excel..
        private void ExportCatalogFileToExcelSheet(SaveFileDialog Dlg)
        {
            string catalogName = m_CatalogEditor.CurrentOpenCatalog();
            // If no catalog is open, or it is not found in CatalogFileCollection, nothing is
            // exported and no dialog is shown.
            if (string.IsNullOrEmpty(catalogName))
                return;
            CatalogFileObject catalogFileObject = null;
            catalogFileObject = CatalogFileCollection.GetCatalogFileObject(catalogName);

            if (catalogFileObject == null)
                return;          

            PipePartCatalog pipePartCatalog = catalogFileObject.PipePartCatalog;
            Dlg.FileName =pipePartCatalog.Name;
            if (Dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            try
            {
                // The third argument false marks a catalog export, as against true for the spec
                // export above.
                G2FormatExcelExporter.ExportToXlsFile(pipePartCatalog, Dlg.FileName,false, true);
            }
            catch (System.Exception)
            { 
            }
        }

        // Handler : Close Spec/Catalog File Event
        private void Close_Click(object sender, RoutedEventArgs e)
        { 
            if (m_ControlType == SnCTabType.eSpecEditor)
            {
                //Close the spec file and it will  prompt  to save the current spec file.
                CloseSpecFile(GetCurrentSpecFileObject(), true);
            }
            else  if (m_ControlType == SnCTabType.eBranchTableEditor)
            {
                //Close the branch table file and it will  prompt  to save the current branch table file.
                CloseSpecFile(GetCurrentSpecBranchFileObject(), true);
            }
            else if (m_ControlType == SnCTabType.eCatalogEditor)
            {           
               CloseCatalogFile(GetCurrentCatalogFileObject(), true);
            }
            
        }

        //Handler : Close All Files Event
        private void CloseAll_Click(object sender, RoutedEventArgs e)
        {
            // single click close the all files.
            if (CloseAllSpecFiles(true) != FileSaveStatus.eCancel)
            {
                // Catalogs are closed only when the spec prompts were not cancelled, so Cancel
                // leaves every file open.
                CloseAllCatalogFiles(true);
            }
            
        }

        // Handler : Check For Catalog Updates Event 
        private void CheckForCatalogUpdates_Click(object sender, RoutedEventArgs e)
        {
            HandleCheckForCatalogUpdates();
        }

        // Enables the menu item when catalog checking is enabled or a spec is open in the spec editor.
        private void CheckForCatalogUpdates_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool bspeceditorVisible = false;
            if ((m_ControlType == SnCTabType.eSpecEditor) && !string.IsNullOrEmpty(m_SpecEditor.CurrentOpenSpec()))
            {
                bspeceditorVisible = true;
            }
            // Non-short-circuit OR; both sides are already computed bools, so the result equals
            // ||.
            e.CanExecute = m_bCheckForCatalogMenuEnabled | bspeceditorVisible;
        }
        
        // Handler : SpecUpdate Settings
        private void SpecUpdateSettings_Click(object sender, RoutedEventArgs e)
        {
            SpecUpdateSetting dlg = new SpecUpdateSetting(DisplayNamesReader);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        // Handler : AssignWallThickness click event
        private void AssignWallThickness_Click(object sender, RoutedEventArgs e)
        {
            HandleAssignWallThickness();            
        }
        
        // Handler : Print Button Event
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            // Common call for Print button and menu items
            HandlePrint();
        }         
              
        // Handler : Export To Excel Button Event 
        private void ExportToExcel_Click(object sender, RoutedEventArgs e)
        {
            if (m_ControlType == SnCTabType.eSpecEditor || m_ControlType == SnCTabType.eBranchTableEditor)
            {
                HandleExportToExcel(false);
            }
            else
            {
                HandleExportToExcel(true);
            }
        }

        //Handler : Import From Excel Button Event 
        private void ImportFromExcel_Click(object sender, RoutedEventArgs e)
        {
            HandleImportFromExcel();
        }

        // Handler : Print Event
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint();
        }

        // Handler : PrintPreview Event
        private void PrintPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrintPreview();
        }       

        // Handler : PageSetup Event
        private void PageSetup_Click(object sender, RoutedEventArgs e)
        {
            HandlePageSetup();           
        } 
                      
        // Handler : Help Button Event
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // Call the InvokeHelp method for Button and Menu Item
            InvokeHelp();
        }

        // Event Handler for closed event
        private void Window_SpecAndCatalogEditor_Closing(object sender, CancelEventArgs e)
        {           
            // FileSaveStatus.eNoSave : status.

            FileSaveStatus specStatus = FileSaveStatus.eNoSave;
            // Catalog status stays eNoSave when the spec prompt is cancelled, because catalogs are
            // then never asked about.
            FileSaveStatus catalogStatus = FileSaveStatus.eNoSave;        

            // Check if the current spec is dirty, if thats the case then prompt the user to save changes.
            specStatus = CloseAllSpecFiles(true);

            if (specStatus != FileSaveStatus.eCancel)
            {
                // check the catalog file is dirty, if thats the case then prompt the user to save changes.
                catalogStatus = CloseAllCatalogFiles(true);
            }

            // close and cancel all.
            if (specStatus == FileSaveStatus.eCancel || catalogStatus == FileSaveStatus.eCancel)
            {
                // Cancelling any save prompt keeps the window open.
                e.Cancel = true;
            }            

            // save the user preferences
            PnP3dSpecAndCatalogEditorUI.Properties.Settings.Default.Save();           
            // Settings are saved even when closing is cancelled.
            m_SpecEditor.SaveSettings();
        
        }
              

        // Handler : Exit Event
        private void Exit_Click(object sender, RoutedEventArgs e)
        {            
            // FileSaveStatus.eNoSave : status.
            FileSaveStatus specStatus = FileSaveStatus.eNoSave;
            // Unlike the Closing handler, catalogs are prompted even after the spec prompt is
            // cancelled.
            FileSaveStatus catalogStatus = FileSaveStatus.eNoSave;
        
            // Check if the current spec is dirty, if thats the case then prompt the user to save changes.
            specStatus = CloseAllSpecFiles(true);

            // check the catalog file is dirty, if thats the case then prompt the user to save changes.
            catalogStatus = CloseAllCatalogFiles(true);

          
            // close and cancel all.
            if (specStatus != FileSaveStatus.eCancel && catalogStatus != FileSaveStatus.eCancel)
            {
                // Close() raises Closing, which runs CloseAllSpecFiles and CloseAllCatalogFiles
                // again on the files still open.
                this.Close();
            }
                       
        }
        
        // Handler : Undo Event
        private void UndoCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            UndoMark();

            //Refresh the control to show undone and redone status
            m_SpecEditor.RefreshView();
            // Both views are refreshed whatever the workspace, because one undo can change data
            // shown in the spec and the branch table.
            m_BranchTableEditor.RefreshWindow(true);
        }

        // Handler : Undo Event if can
        private void CanUndoHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            //If undo is possible, then enable it in the relevant menus
            e.CanExecute = CanUndo();
        }

        // Handler : Redo Event
        private void RedoCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            RedoMark();

            //Refresh the controls to show the undone and redone status
            m_SpecEditor.RefreshView();
            // Both views are refreshed for the same reason as after undo.
            m_BranchTableEditor.RefreshWindow(true);
        }

        // Handler : Redo Event if can 
        private void CanRedoHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            //If redo is possible, then enable it in the relevant menus
            e.CanExecute = CanRedo();
        }
      
        // Handler : Welcome Screen Event
        private void ShowWelcomeScreen_Click(object sender, RoutedEventArgs e)
        {  
            // Bypass the mru list to display welcome screen.
            DisplayWelcomeScreen(true);        
        }               

     
        // Handler : Layout And Settings Event
        private void LayoutAndSettings_Click(object sender, RoutedEventArgs e)
        {
            // Layout settings go only through the spec manager, so the spec sheet editor handles them
            // whatever workspace is active.
            SpecAndCatalog_EventArgs oArgs = new SpecAndCatalog_EventArgs(SnCEventType.ShowLayoutAndSettings, new RootEventArgsData());

            // Raise an event with custom event args 
            m_SpecManager.RaiseEvent(this, oArgs);
            
        }

        // Handler : LDStyle BatchDialog Event
        private void BatchAssignLDStyles_Click(object sender, RoutedEventArgs e)
        {
            LongDescriptionBatchDialog dlg = new LongDescriptionBatchDialog(DisplayNamesReader);
            dlg.Owner = this;
            dlg.ShowDialog();
        }
               

        // Handler : File Menu opened
        private void FileMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Every item is enabled first and then disabled by the rules below, so nothing stays
            // disabled from the last time the menu opened.
            Save.IsEnabled = true;
            SaveAs.IsEnabled = true;
            SaveAll.IsEnabled = true;
            ExportToCatalogBuilder.IsEnabled = true;
            CloseMenu.IsEnabled = true;
            CloseAll.IsEnabled = true;
            PrintPreview.IsEnabled = true;
            Print.IsEnabled = true;

            // Lets disable few file menus when no spec and catalog open in spec editor
            if (string.IsNullOrEmpty(m_SpecEditor.CurrentOpenSpec()) &&  // no spec is open 
                string.IsNullOrEmpty(m_SpecEditor.CurrentOpenCatalog()) &&// no catalog is open 
                string.IsNullOrEmpty(m_CatalogEditor.CurrentOpenCatalog()))  // no catalog is open 
            {
                // Disable menu items that cannot function w/o spec or catalog
                Save.IsEnabled = false;
                SaveAs.IsEnabled = false;
                SaveAll.IsEnabled = false;
                ExportToCatalogBuilder.IsEnabled = false;
                CloseMenu.IsEnabled = false;
                CloseAll.IsEnabled = false;
                PrintPreview.IsEnabled = false;
                Print.IsEnabled = false;
            }
            // For Spec Editor
            else if (m_ControlType == SnCTabType.eSpecEditor || m_ControlType == SnCTabType.eBranchTableEditor)
            {
                // if no spec is open, but catalog is open 
                if (string.IsNullOrEmpty(m_SpecEditor.CurrentOpenSpec()))
                {
                    // Disable menu items that cannot function w/o spec 
                    Save.IsEnabled = false;
                    SaveAs.IsEnabled = false;
                    ExportToCatalogBuilder.IsEnabled = false;
                    CloseMenu.IsEnabled = false;
                    PrintPreview.IsEnabled = false;
                    Print.IsEnabled = false;
                }
            }
            // For Catalog Editor 
            else if (m_ControlType == SnCTabType.eCatalogEditor)
            {
                // if spec is open, but no catalog is open
                if (string.IsNullOrEmpty(m_CatalogEditor.CurrentOpenCatalog()))
                {
                    // Disable menu items that cannot function w/o catalog 
                    Save.IsEnabled = false;
                    SaveAs.IsEnabled = false;
                    SaveAll.IsEnabled = false;
                    ExportToCatalogBuilder.IsEnabled = false;
                    CloseMenu.IsEnabled = false;
                    CloseAll.IsEnabled = false;
                    PrintPreview.IsEnabled = false;
                    Print.IsEnabled = false;
                }

                // The extension check is case-insensitive. A catalog ending in .acat cannot be
                // exported to the catalog builder, even when the other items are enabled.
                if (m_CatalogEditor.CurrentOpenCatalog() != null &&
                    m_CatalogEditor.CurrentOpenCatalog().ToLower().EndsWith(".acat"))
                {
                    // if this is BSA catalog, disable G3 export
                    ExportToCatalogBuilder.IsEnabled = false;
                }
            }
           
        }

        // Handler : Specs Menu
        private void Specs_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            //Lets populate the menu items and enable everything first
            UpdateAllSpecMenuItems(true);
            //Next disable menus when not in the spec editor
            if (m_ControlType != SnCTabType.eSpecEditor)
            {
                // Outside the spec editor every spec menu item is disabled, after the first call
                // filled in the items.
                UpdateAllSpecMenuItems(false);
            }
            else   // m_ControlType == eSpecEditor
            {
                //Disable menus that cannot function w/o spec 
                if (string.IsNullOrEmpty(m_SpecEditor.CurrentOpenSpec()))
                {   //If no spec is open, disable everything
                    // In the spec editor the items stay enabled only when a spec is open.
                    UpdateAllSpecMenuItems(false);
                }
            }
        }
        #endregion
    }
   
}
