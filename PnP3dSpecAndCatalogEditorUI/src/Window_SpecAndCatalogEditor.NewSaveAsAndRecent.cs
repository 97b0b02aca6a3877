/*
 * Implements the editor window's file commands: prompting before unsaved or read-only files are
 * saved, the welcome screen, the Open Recent menu, creating new spec and catalog files, Save As
 * copies, adding catalog parts to open specs, and printing. Opening a recent file checks read-only
 * status first, then loads the file through AddSpec or AddCatalog, or offers a browse dialog when
 * the file is gone. New and Save As copies are built from an existing specification or catalog,
 * written and closed, then reopened through AddSpec or AddCatalog so they appear in the editor.
 * SpecFileCollection and CatalogFileCollection are the shared record of open files, and the
 * current spec and catalog come from the spec and catalog editor controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using System.IO;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Interop;
using System.Drawing.Printing;
using System.Collections;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.DataObjects;
using System.Windows.Markup;

using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System.Windows.Forms;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.Common;
using System.IO.Packaging;

using System.Xml; //used for XmlException
using ClosedXML.Excel;
using System.Linq;
using System.Windows.Forms.Integration;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    #region Window Event Handlers

    public partial class Window_SpecAndCatalogEditor : Window
    {
        #endregion

        #region Handle Save Files
        /// <summary>
        /// Shows a Yes/No/Cancel warning naming the file and maps the answer to a FileSaveStatus,
        /// so callers can choose to save, discard or abort.
        /// </summary>
        private FileSaveStatus PromptToSave(string FileName)
        {
            String caption = Properties.Resources.IDS_SPECS_AND_CATALOGS_EDITOR;
            MessageBoxButton button = MessageBoxButton.YesNoCancel;
            MessageBoxImage image = MessageBoxImage.Warning;

            // The file name fills the placeholder in the localized prompt text, so the resource
            // string must contain a single format slot.
            MessageBoxResult result = System.Windows.MessageBox.Show(string.Format(Properties.Resources.IDS_UNSAVED_PROMPT_TEXT, FileName), caption, button, image);

            if (result == MessageBoxResult.Yes)
            {
                return FileSaveStatus.eSave;
            }
            else if (result == MessageBoxResult.No)
            {
                return FileSaveStatus.eNoSave;
            }
            else
            {
                // Any result other than Yes or No, such as Cancel, is treated as cancel, so the
                // caller stops its operation.
                return FileSaveStatus.eCancel;
            }
        }

        /// <summary>
        /// Decides read-only status from several sources in order: the file's own attribute, the
        /// attribute of its companion spec data file, and then a per-type check (write access for
        /// catalogs, the loaded specification's flag for specs). The first one that says read-only
        /// wins.
        /// </summary>
        private bool IsFileReadOnly(string FileName)
        {
            // A file that no longer exists is reported as writable, so callers move on to their
            // own not-found handling instead of the read-only prompt.
            if (File.Exists(FileName))
            {
                if ((File.GetAttributes(FileName) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                {
                    return true;
                }
            }
            else
            {
                //the file has been removed or renamed
                return false;
            }

            // if a spec file opens a pspx file is it really read only
            string pspxFileName = Path.ChangeExtension(FileName, Autodesk.ZenlaTro.PartsRepository.Specification.PipePartSpecification.DataFileExtension);
            // A spec file whose companion data file is marked read-only counts as read-only even
            // when the spec file itself is writable, because a save has to write to that data file
            // as well.
            if (File.Exists(pspxFileName) && (File.GetAttributes(pspxFileName) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
            {
                return true;
            }
            if (Helper.IsCatalogFile(FileName))
            {
                // A catalog counts as read-only only when it can be opened neither for read-write
                // nor for write-only access.
                if (!Helper.IsFileInAccessMode(FileName, FileAccess.ReadWrite) && !Helper.IsFileInAccessMode(FileName, FileAccess.Write))
                {
                    return true;
                }
            }
            else if (Helper.IsSpecFile(FileName))
            {
                SpecFileObject SFO = null;
                // Specs are only checked this way when already open; if no SpecFileObject is
                // found, the method falls through and returns false.
                SFO = SpecFileCollection.GetSpecFileObject(FileName);
                if (SFO != null)
                {
                    if (SFO.PipePartSpecification.IsReadOnly)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Shows the read-only dialog only when IsFileReadOnly reports true; otherwise it returns
        /// eContinue so the caller carries on without any prompt.
        /// </summary>
        private OpenReadOnlyFile.OpenReadOnlyFileReturnStatus PromptToChangeReadOnlyStatus(string FileName)
        {
            if (IsFileReadOnly(FileName))
            {

                OpenReadOnlyFile SaveDialog = new OpenReadOnlyFile(FileName);
                SaveDialog.Owner = this;
                SaveDialog.ShowDialog();

                // The dialog's ReturnStatus tells the caller whether to stop, browse for a
                // different file, or continue with the read-only file.
                return SaveDialog.ReturnStatus;
            }
            return OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eContinue;
        }

        /// <summary>
        /// Error box telling the user the named file is read-only and cannot be saved; it offers
        /// only OK, so it informs and does not return a choice.
        /// </summary>
        private void PromptCannotSave(string FileName)
        {
            String caption = Properties.Resources.IDS_FILE_READ_ONLY;
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage image = MessageBoxImage.Error;
            System.Windows.MessageBox.Show(string.Format(Properties.Resources.IDS_FILE_READ_ONLY_CANNOT_SAVE, FileName), caption,
                button, image);
        }
        /// <summary>
        /// When bOverride is false, the screen appears only if the user's settings allow it. When
        /// true, it always appears and the "do not show" choice is cleared and saved first, so an
        /// explicit request also turns the automatic welcome screen back on.
        /// </summary>
        private void DisplayWelcomeScreen(bool bOverride)
        {
            if (!bOverride && !Helper.ShowWelcomeScreen())
            {
                return;
            }
            if (bOverride)
            {
                WelcomeScreenSettings mSettings = null;
                XmlIO_Helper.ReadWelcomeScreenUserSettingsXML(ref mSettings);
                mSettings.DoNotShow = false;
                XmlIO_Helper.WriteWelcomeScreenUserSettingsXML(mSettings);
            }
            // The window gets the shared welcome screen manager by reference and is shown modally,
            // so this method returns only after the user closes it.
            WelcomeScreen singleWelcomeScreen = new WelcomeScreen(ref m_WelcomeScreenManager);

            singleWelcomeScreen.Owner = this; ;
            singleWelcomeScreen.ShowDialog();
        }

        /// <summary>
        /// Opens a file picked from the Open Recent menu. StartLoadFiles and EndLoadFiles bracket
        /// the work, and the finally block makes EndLoadFiles run on every early return and on
        /// exceptions too.
        /// </summary>
        private void OpenRecentFile(String FileName)
        {
            StartLoadFiles();
            try {
                bool bSpec = Helper.IsSpecFile(FileName);
                bool bCatalog = Helper.IsCatalogFile(FileName);
                // Read-only handling comes first, so a read-only file is never loaded before the
                // user has made a choice.
                OpenReadOnlyFile.OpenReadOnlyFileReturnStatus ReadOnlyProgress = this.PromptToChangeReadOnlyStatus(FileName);
                if (ReadOnlyProgress == OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eBreak)
                {
                    return;
                }
                else if (ReadOnlyProgress == OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eChange)
                {
                    // eChange means the user wants a different file, so a browse dialog opens with
                    // the filter for the same file type and the recent entry itself is not loaded.
                    if (bSpec)
                    {
                        OpenFile(Properties.Resources.IDS_SPEC_FILE_FILTER);
                    }
                    else if (bCatalog)
                    {
                        OpenFile(Properties.Resources.IDS_CATALOG_FILE_FILTER);
                    }
                    return;
                }

                // Starts as success, so a path that is neither a spec nor a catalog loads nothing
                // and skips the not-found branch.
                FileLoadStatus status = FileLoadStatus.eSuccess;
                if (bSpec)
                {
                    status = AddSpec(FileName);
                }
                else if (bCatalog)
                {
                    status = AddCatalog(FileName);
                }
                if (status == FileLoadStatus.eFileNotFound)
                {
                    if (!bSpec && !bCatalog)
                    {
                        Helper.RemoveRecentFile(bSpec, FileName);
                        return;
                    }

                    // Option order matters: Cancel is index 0 and Browse is index 1, which is the
                    // index tested after the dialog closes.
                    StringCollection Options = new StringCollection();
                    Options.Add(Properties.Resources.IDS_CANCEL);
                    Options.Add(Properties.Resources.IDS_NEW_BROWSE);

                    string FileFilter = string.Empty, MainInstruction = string.Empty, Content = string.Empty;
                    if (bSpec)
                    {
                        FileFilter = Properties.Resources.IDS_SPEC_FILE_FILTER;
                        MainInstruction = string.Format(Properties.Resources.IDS_SPEC_NOT_FOUND_MAIN_INSTRUCTION, FileName);
                        Content = Properties.Resources.IDS_SPEC_NOT_FOUND_MAIN_CONTENT;
                    }
                    else if (bCatalog)
                    {
                        FileFilter = Properties.Resources.IDS_CATALOG_FILE_FILTER;
                        MainInstruction = string.Format(Properties.Resources.IDS_CATALOG_NOT_FOUND_MAIN_INSTRUCTION, FileName);
                        Content = Properties.Resources.IDS_CATALOG_NOT_FOUND_MAIN_CONTENT;
                    }

                    TaskDialog_Enhanced CheckVersionDialog = new TaskDialog_Enhanced(Properties.Resources.IDS_ALERT,
                                MainInstruction,
                                Content,
                                MessageBoxImage.Warning,
                                Options,
                                null,
                                false,
                                true);

                    CheckVersionDialog.Owner = this;

                    // Only a confirmed dialog with Browse chosen removes the stale entry from the
                    // recent list and opens the browse dialog; Cancel or closing the dialog leaves
                    // the recent list unchanged.
                    if (CheckVersionDialog.ShowDialog() == true && CheckVersionDialog.SelectedOption == 1)
                    {
                        Helper.RemoveRecentFile(bSpec, FileName);
                        OpenFile(FileFilter);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // After a successful load, the versions of all opened files are checked and
                    // the user is notified as needed.
                    VersionUtilities.CheckAndNotifyFileVersions(m_openedFiles);
                }
            }
            finally
            {
                EndLoadFiles();
            }
        }
        /// <summary>
        /// Rebuilds the Open Recent menu from scratch: a disabled bold, underlined "Specs" header
        /// and its entries, the same for catalogs, a separator, then "Clear list".
        /// </summary>
        private void PopulateRecentFilesMenu()
        {
            OpenRecent.Items.Clear();
            TextBlock HeaderSpecs = new TextBlock();
            HeaderSpecs.Text = Properties.Resources.IDS_SPECS;
            TextDecorationCollection collection = new TextDecorationCollection();
            collection.Add(TextDecorations.Underline);
            HeaderSpecs.TextDecorations = collection;
            HeaderSpecs.FontWeight = FontWeights.Bold;

            // Header items are disabled so they act as section labels and cannot be clicked.
            HeaderSpecs.IsEnabled = false;
            MenuItem SpecHeaderItem = new MenuItem();

            SpecHeaderItem.Header = HeaderSpecs;
            SpecHeaderItem.IsEnabled = false;
            OpenRecent.Items.Add(SpecHeaderItem);

            System.Collections.Specialized.StringCollection SpecNames = null;
            System.Collections.Specialized.StringCollection SpecPaths = null;
            // true requests spec entries; names and paths come back as parallel collections, so
            // entry i of one matches entry i of the other.
            Helper.GetRecentFiles(true, ref SpecNames, ref SpecPaths);

            for (int i = 0; i < SpecNames.Count; i++)
            {
                AddRecentMenuItem(SpecNames[i], SpecPaths[i]);
            }

            TextBlock HeaderCatalogs = new TextBlock();
            HeaderCatalogs.Text = Properties.Resources.IDS_CATALOGS;
            TextDecorationCollection collection2 = new TextDecorationCollection();
            collection2.Add(TextDecorations.Underline);
            HeaderCatalogs.TextDecorations = collection2;
            HeaderCatalogs.FontWeight = FontWeights.Bold;

            MenuItem CatalogHeaderItem = new MenuItem();
            CatalogHeaderItem.Header = HeaderCatalogs;
            CatalogHeaderItem.IsEnabled = false;
            OpenRecent.Items.Add(CatalogHeaderItem);

            System.Collections.Specialized.StringCollection CatalogNames = null;
            System.Collections.Specialized.StringCollection CatalogPaths = null;
            // false requests catalog entries, filled the same way as the spec lists above.
            Helper.GetRecentFiles(false, ref CatalogNames, ref CatalogPaths);

            for (int i = 0; i < CatalogNames.Count; i++)
            {
                AddRecentMenuItem(CatalogNames[i], CatalogPaths[i]);
            }

            OpenRecent.Items.Add(new Separator());

            MenuItem ClearRecentFileList = new MenuItem();

            ClearRecentFileList.Header = Properties.Resources.IDS_MI_CLEARLIST;
            ClearRecentFileList.Click += new System.Windows.RoutedEventHandler(this.ClearRecentFileList_Click);

            // With no recent files the menu holds only the two headers and the separator, 3 items,
            // so "Clear list" is disabled; one recent spec makes it 4 and enables it. Entries
            // skipped by AddRecentMenuItem are not counted.
            if (OpenRecent.Items.Count < 4)
                ClearRecentFileList.IsEnabled = false;


            OpenRecent.Items.Add(ClearRecentFileList);
        }
        /// <summary>
        /// Adds one clickable entry that shows the file name and keeps the full path as its
        /// tooltip; entries with an empty name or path are skipped.
        /// </summary>
        private void AddRecentMenuItem(string Name, string Path)
        {
            if (String.IsNullOrEmpty(Name) || String.IsNullOrEmpty(Path))
            {
                return;
            }
            MenuItem MI = new MenuItem();
            MI.Header = Name;
            MI.ToolTip = Path;
            // Every entry shares one click handler, so that handler has to work out which item was
            // clicked.
            MI.Click += new System.Windows.RoutedEventHandler(this.OpenRecentFile_Click);

            OpenRecent.Items.Add(MI);
        }


        /// <summary>
        /// Clears the recent files stored in the welcome screen settings by reading, changing and
        /// writing back the user settings XML. Any exception ends the method without a message,
        /// leaving the stored list as it was.
        /// </summary>
        private void ClearRecentFileList()
        {
            try
            {
                WelcomeScreenSettings mSettings = null;
                XmlIO_Helper.ReadWelcomeScreenUserSettingsXML(ref mSettings);

                mSettings.ClearRecentFiles();

                XmlIO_Helper.WriteWelcomeScreenUserSettingsXML(mSettings);
            }
            catch (System.Exception)
            {

            }
        }
        #endregion

        #region Creating
        /// <summary>
        /// Creates a new spec or catalog through NewFileDialog, either from a template or as a copy
        /// of an existing file (bFromExisting), writes it to disk, then opens it with AddSpec or
        /// AddCatalog. Repository errors become a message chosen by file type, and other exceptions
        /// go to HelperUtils.PrintException.
        /// </summary>
        private void NewFile(bool bFromExisting, bool bCatalog)
        {
            try
            {
                NewFileDialog createFileDlg = new NewFileDialog(bCatalog, bFromExisting);
                createFileDlg.Owner = this;
                bool? bResult = createFileDlg.ShowDialog();
                // Only an explicit false result stops the method here.
                if (bResult == false)
                {
                    return;
                }
                string FileName = createFileDlg.NewFile;
                string TemplateFile = createFileDlg.TemplateFile;
                string ExistingFile = createFileDlg.ExistingFile;
                string Name = createFileDlg.RepositoryName;
                string Description = createFileDlg.RepositoryDescription;
                string ReferencedCatalog = createFileDlg.ReferencedCatalog;

                // Refuses a target path that is already open as a spec or catalog, so the new file
                // never overwrites an open one.
                if (SpecFileCollection.Contains(FileName) || CatalogFileCollection.Contains(FileName))
                {
                    System.Windows.MessageBox.Show(Properties.Resources.IDS_NEW_FILEALREADYOPEN, Properties.Resources.IDS_NEW_INVALID_FILE, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The target folder is created when missing, because creating the specification or
                // catalog writes straight to that path.
                if (!Directory.Exists(Path.GetDirectoryName(FileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                }
                if (!bCatalog)
                {
                    PipePartSpecification NewPipePartSpecification = null;

                    //spec case
                    EditorCatalogFileReferences NewReferences = new EditorCatalogFileReferences();
                    if (bFromExisting)
                    {
                        // The source specification is disposed by the using block when the copy is
                        // done, so all reads from it must happen inside the block.
                        using (PipePartSpecification FromPipePartSpecification = PipePartSpecification.OpenSpecification(ExistingFile))
                        {
                            // The source gets the editor's display-name table before it is copied.
                            FromPipePartSpecification.StringTable = DisplayNamesReader;

                            //create the copy of the original files
                            string NewPspxFilename = Path.ChangeExtension(FileName, "pspx");

                            // The copy is written to the data file beside the chosen spec path,
                            // which has the same base name and a "pspx" extension.
                            NewPipePartSpecification = PipePartSpecification.CreateCopy(Name, NewPspxFilename, FromPipePartSpecification);
                            // Catalog references are stored in a separate package part that the
                            // copy does not bring along, so they are read from the source into
                            // NewReferences and written to the new package.
                            FromPipePartSpecification.LoadXPackagePart(HelperUtils.CatReferences, HelperUtils.CatReferenceType, HelperUtils.CatReferenceUri, NewReferences);
                            NewPipePartSpecification.SaveXPackagePart(HelperUtils.CatReferences, HelperUtils.CatReferenceType, HelperUtils.CatReferenceUri, NewReferences);
                        }
                    }
                    else
                    {
                        // A template-based spec starts with no catalog references; one reference
                        // is added below only when the dialog named a catalog.
                        NewPipePartSpecification = PipePartSpecification.CreateSpecificationPackage(Name, FileName, TemplateFile);

                        //if they created one with a referenced catalog update the catalog references package part
                        if (!string.IsNullOrEmpty(ReferencedCatalog))
                        {
                            // The reference's display name is the catalog's file name without
                            // extension; for example, a catalog at C:\Cat\Steel.acat would be
                            // listed as "Steel".
                            EditorCatalogFileReference NewReference = new Autodesk.ZenlaTro.PnP3dCustomControlLibrary.EditorCatalogFileReference(Path.GetFileNameWithoutExtension(ReferencedCatalog), ReferencedCatalog);
                            NewReferences.Add(NewReference);
                            NewPipePartSpecification.SaveXPackagePart(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.CatReferences, Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.CatReferenceType, Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.CatReferenceUri, NewReferences);
                        }
                    }

                    // The description is set, committed with AcceptChanges, and the specification
                    // closed and disposed before AddSpec reopens the file from disk.
                    NewPipePartSpecification.Description = Description;
                    NewPipePartSpecification.AcceptChanges();
                    NewPipePartSpecification.Close();

                    NewPipePartSpecification.Dispose();

                    AddSpec(FileName);
                }
                else
                {
                    //new catalog

                    //if we don't select an existing catalog file, just return then
                    if (string.IsNullOrEmpty(ExistingFile))
                    {
                        // A new catalog is always made as a copy, so without an existing source
                        // file nothing is created.
                        return;
                    }

                    ProgressDialog m_ProgressDialog = null;

                    // OpenCatalogCheckStatus returns null when the source cannot be used; the
                    // method then stops before showing any progress.
                    PipePartCatalog fromCatalog = OpenCatalogCheckStatus(ExistingFile);
                    if (fromCatalog == null)
                        return;
                    try
                    {
                        // The progress dialog is modeless (Show, not ShowDialog), so the copy
                        // below runs while it stays visible.
                        m_ProgressDialog = new ProgressDialog(ref m_SpecManager);
                        m_ProgressDialog.Owner = this;
                        m_ProgressDialog.Show();
                        m_ProgressDialog.SetMainOperationText(Properties.Resources.IDS_PROGRESS_CREATINGCOPYOF + ExistingFile);
                        m_ProgressDialog.SetSubOperationText(FileName);
                        m_ProgressDialog.ProgressStepTo(20);

                        m_ProgressDialog.ProgressStepTo(30);

                        PnPDatabaseLink dbLink = new PnPDatabaseLink();

                        // Since we know what database engine to use, set the client to SQLite
                        dbLink.DatabaseEngine = PnPDatabase.SQLiteEngineClass;
                        // The new catalog is a SQLite database whose "Data Source" is the chosen
                        // file path.
                        dbLink.Add("Data Source", FileName);

                        // The copy is committed and closed before AddCatalog reopens it from disk.
                        PipePartCatalog newCatalog = PipePartCatalog.CreateCopy(Name, dbLink, fromCatalog);
                        newCatalog.Description = Description;

                        newCatalog.AcceptChanges();
                        newCatalog.Close();
                        m_ProgressDialog.Close();

                        //copy the catalog support files if exist
                        if (Helper.CreateCatalogSupportFolder(ExistingFile, FileName))
                        {
                            // When a support folder was set up for the new catalog, the old
                            // catalog's support folder is copied into it, but only if both folders
                            // can be found.
                            string oldCatalogSupportDir = string.Empty;
                            bool hasOldFolder = Helper.GetCatalogSupportDirectory(ExistingFile, out oldCatalogSupportDir);
                            string newCatalogSupportDir = string.Empty;
                            bool hasNewFolder = Helper.GetCatalogSupportDirectory(FileName, out newCatalogSupportDir);
                            if (hasOldFolder && hasNewFolder)
                            {
                                Helper.copyDirectory(oldCatalogSupportDir, newCatalogSupportDir);
                            }
                        }

                        AddCatalog(FileName);
                    }
                    finally
                    {
                       
                        // The finally block closes the progress dialog and the source catalog even
                        // when the copy throws.
                        if (m_ProgressDialog != null)
                        {
                            m_ProgressDialog.Close();
                        }
                        if (fromCatalog != null)
                        {
                            fromCatalog.Close();
                        }
                    }
                }

            }
            catch (PartRepositoryException ex)
            {
                string errorMsg = string.Empty;
                // ErrException is taken to mean the chosen template was wrong; any other
                // repository error code gives the generic "failed to create" message for the file
                // type.
                if (ex.ErrorCode == Autodesk.ZenlaTro.PartsRepository.ErrorStatus.ErrException)
                {
                    if (bCatalog)
                    {
                        errorMsg = Properties.Resources.IDS_WRONG_CAT_TEMPLATE;
                    }
                    else
                    {
                        errorMsg = Properties.Resources.IDS_WRONG_SPEC_TEMPLATE;
                    }
                }
                else if (bCatalog)
                {
                    errorMsg = Properties.Resources.IDS_FAILED_TO_CREATE_CAT;
                }
                else
                {
                    errorMsg = Properties.Resources.IDS_FAILED_TO_CREATE_SPEC;
                }

                System.Windows.MessageBox.Show(errorMsg, Properties.Resources.IDS_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (System.Exception e)
            {
                // Any other exception is passed to HelperUtils.PrintException rather than shown as
                // one of the messages above.
                HelperUtils.PrintException(e, true);
            }
        }

        #endregion
        #region Save As
        /// <summary>
        /// Saves a copy of an open spec under a new name, then opens that copy through AddSpec. The
        /// original stays open and unchanged.
        /// </summary>
        private void SaveAsSpecFile(SpecFileObject SFO)
        {
            try
            {
                if (SFO == null)
                {
                    return;
                }

                //shortcut to the pspec
                PipePartSpecification FromPipePartSpecification = null;

                FromPipePartSpecification = SFO.PipePartSpecification;

                SaveFileDialog saveFileDialog = new SaveFileDialog();

                saveFileDialog.Filter = Properties.Resources.IDS_SPEC_FILE_FILTER;
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;
                // The dialog starts with the current spec's file name filled in.
                saveFileDialog.FileName = SFO.FileName;


                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                string NewFilename = saveFileDialog.FileName;
                // The new specification's name is taken from the chosen file name; for example,
                // "C:\Specs\CS300.pspc" gives the name "CS300" and the data file
                // "C:\Specs\CS300.pspx".
                string Name = Path.GetFileNameWithoutExtension(NewFilename);
                string NewPspxFilename = Path.ChangeExtension(NewFilename, "pspx");


                try
                {
                    //create the copy of the original files
                    PipePartSpecification NewPipePartSpecification = PipePartSpecification.CreateCopy(Name, NewPspxFilename, FromPipePartSpecification);
                    // Only the description is copied here by hand; everything else comes from
                    // CreateCopy.
                    NewPipePartSpecification.Description = FromPipePartSpecification.Description;
                    NewPipePartSpecification.AcceptChanges();
                    NewPipePartSpecification.Close();

                    NewPipePartSpecification.Dispose();

                    // The copy is opened under the spec path the user chose, not under the data
                    // file path it was written to.
                    AddSpec(NewFilename);
                }
                catch (System.Exception)
                {
                    // The failure message names the data file path, since that is the file the
                    // copy writes.
                    System.Windows.MessageBox.Show(string.Format(Properties.Resources.IDS_SPECSAVEASFAILED, NewPspxFilename),
                    Properties.Resources.IDS_SAVEASERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
            catch (System.Exception )
            {
                
            }
        }
        /// <summary>
        /// Saves a copy of the catalog that is open in the catalog editor to a new SQLite file,
        /// with progress shown, and then opens the copy through AddCatalog.
        /// </summary>
        private void SaveAsCatalogFile()
        {
            try
            {
                // The current catalog path is used as the key into CatalogFileCollection; if no
                // catalog is open, or it is not found there, nothing happens.
                string absoluteUriPath = m_CatalogEditor.CurrentOpenCatalog();
                if (string.IsNullOrEmpty(absoluteUriPath))
                {
                    return;
                }
                CatalogFileObject CFO = null;

                CFO = CatalogFileCollection.GetCatalogFileObject(absoluteUriPath);
                if (CFO == null)
                {
                    return;
                }

                PipePartCatalog FromCatalog = null;

                FromCatalog = CFO.PipePartCatalog;


                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = Properties.Resources.IDS_CATALOG_FILE_FILTER;
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;
                // The save dialog has no default file name, unlike the spec Save As.
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                // The progress dialog is shown only after the user has confirmed a target path.
                ProgressDialog m_ProgressDialog = new ProgressDialog(ref m_SpecManager);
                m_ProgressDialog.Owner = this;
                m_ProgressDialog.Show();

                string newFilePath = saveFileDialog.FileName;
                string Name = Path.GetFileNameWithoutExtension(newFilePath);

                m_ProgressDialog.SetMainOperationText(Properties.Resources.IDS_PROGRESS_SAVINGCATALOGFILE);
                m_ProgressDialog.SetSubOperationText(newFilePath);
                m_ProgressDialog.ProgressStepTo(20);

                PnPDatabaseLink dbLink = new PnPDatabaseLink();

                // Since we know what database engine to use, set the client to SQLite
                dbLink.DatabaseEngine = PnPDatabase.SQLiteEngineClass;
                // As in NewFile, the target is a SQLite database at the chosen path.
                dbLink.Add("Data Source", newFilePath);


                try
                {
                    // The steps 20, 40 and 60, and then completion, follow the stages of the copy.
                    m_ProgressDialog.ProgressStepTo(40);


                    //create the copy of the original files
                    PipePartCatalog NewCatalog = PipePartCatalog.CreateCopy(Name, dbLink, FromCatalog);

                    m_ProgressDialog.ProgressStepTo(60);
                    NewCatalog.Description = FromCatalog.Description;
                    NewCatalog.AcceptChanges();
                    NewCatalog.Close();

                    NewCatalog.Dispose();
                }
                catch (System.Exception)
                {

                    System.Windows.MessageBox.Show(string.Format(Properties.Resources.IDS_CATALOGSAVEASFAILED, Name),
                    Properties.Resources.IDS_SAVEASERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Progress is completed and AddCatalog is called after the inner try, whether or
                // not the copy threw.
                m_ProgressDialog.ProgressStepComplete();

                AddCatalog(newFilePath);


            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// Adds the parts selected in the catalog editor to the open specs the user chooses in
        /// AddPartsToSpec. Only open specs can be picked, because the list comes from
        /// SpecFileCollection.
        /// </summary>
        private void HandleAddToSpec()
        {
            try { 
                StringCollection Specs = new StringCollection();
                // The dictionary keys are the spec file paths, and each one is later looked up
                // again with GetSpecFileObject.
                foreach (KeyValuePair<string, SpecFileObject> scFilePair in SpecFileCollection.SpecFileDictionary)
                {
                    Specs.Add(scFilePair.Key);
                }


                AddPartsToSpec addPartsDialog = new AddPartsToSpec(Specs);
                addPartsDialog.Owner = this;
                addPartsDialog.ShowDialog();

                if (addPartsDialog.DialogResult != true)
                {
                    return;
                }
                // Selected parts are read only after the dialog is confirmed; a null or empty
                // selection ends the method without changing any spec.
                ArrayList enabledParts = m_CatalogEditor.GetSelectedPartsToAddToSpec();
                if (enabledParts == null)
                {
                    return;
                }
                if(enabledParts.Count <= 0)
                {
                    return;
                }


                foreach (string file in addPartsDialog.IncludedSpecs)
                {
                    SpecFileObject scFO = null;

                    scFO = SpecFileCollection.GetSpecFileObject(file);
                    if (scFO == null)
                    {
                        return;
                    }

                    // Parts are added to each chosen spec together with the path of the catalog
                    // they come from.
                    Helper.AddCatalogPartsToSpec(ref scFO, enabledParts, m_CatalogEditor.CurrentOpenCatalog());
                }

                // Only the spec shown in the spec editor needs its view refreshed; other specs are
                // changed in memory.
                if (addPartsDialog.IncludedSpecs.Contains(m_SpecEditor.CurrentOpenSpec()))
                {
                    m_SpecEditor.RefreshView(); 
                }             
            }
            catch (System.Exception)
            {
                
            }
       }
        /// <summary>
        /// Prints the active editor by asking it for one element per page, putting those elements
        /// into a FixedDocument, writing that to an in-memory XPS package and sending its paginator
        /// to the chosen printer.
        /// </summary>
        private void HandlePrint()
        {
            try
            {

                //Retrive PrintDialog Setup Default Values
                PageSetupSettings mSettings = null;
                // The page setup settings are read and then written straight back, without changes
                // in between.
                XmlIO_Helper.ReadPageSetupUserSettingsXML(ref mSettings);
                XmlIO_Helper.WritePageSetupUserSettingsXML(mSettings);

                System.Windows.Controls.PrintDialog pd = new System.Windows.Controls.PrintDialog();

                pd.PageRangeSelection = PageRangeSelection.AllPages;
                pd.UserPageRangeEnabled = true;

                Nullable<Boolean> printed = pd.ShowDialog();

                // These fallback sizes are kept if reading the printable area from the dialog
                // throws.
                double contentWidth = 816.0, printHeight = 1056.0;
                try
                {
                    contentWidth = pd.PrintableAreaWidth;
                    printHeight = pd.PrintableAreaHeight;
                }
                catch (System.Exception )
                {
                }

                // Pages are built only when the user confirms the print dialog; canceling prints
                // nothing.
                if (printed == true)
                {
                    FixedDocument fd = new FixedDocument();


                    ArrayList printWidgets = null;

                    // The active tab decides which editor supplies the pages; any tab type other
                    // than spec or branch table uses the catalog editor.
                    if (m_ControlType == SnCTabType.eSpecEditor)
                    {
                        printWidgets = m_SpecEditor.GetPrintElement(contentWidth, printHeight);
                    }
                    else if (m_ControlType == SnCTabType.eBranchTableEditor)
                    {
                        printWidgets = m_BranchTableEditor.GetPrintElement(contentWidth, printHeight);
                    }
                    else
                    {
                        printWidgets = m_CatalogEditor.GetPrintElement(contentWidth, printHeight);
                    }

                    // Each element becomes its own FixedPage, so the page count equals the number
                    // of elements returned.
                    foreach (UIElement element in printWidgets)
                    {

                        PageContent pc = new PageContent();
                        fd.Pages.Add(pc);

                        FixedPage fp = new FixedPage();
                        pc.Child = fp;

                        fp.Children.Add(element);
                    }

                    // The XPS package lives only in memory, so nothing is written to disk for a
                    // print job.
                    Package package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
                    Uri packageUri = new Uri("pack://document.xps");
                    // The package is registered under the pack URI so the XpsDocument can resolve
                    // its parts. It is removed after the job, whether or not printing succeeds, so
                    // the next print can register the same URI again; one a failed preview left behind
                    // is cleared first.
                    PackageStore.RemovePackage(packageUri);
                    PackageStore.AddPackage(packageUri, package);
                    try
                    {
                        XpsDocument doc = new XpsDocument(package, CompressionOption.NotCompressed, packageUri.AbsoluteUri);
                        // The FixedDocument is written into the XPS package first, and the printer
                        // gets the paginator of the sequence read back from it.
                        XpsDocument.CreateXpsDocumentWriter(doc).Write(fd);


                        FixedDocumentSequence fds = doc.GetFixedDocumentSequence();
                        pd.PrintDocument(fds.DocumentPaginator, Properties.Resources.IDS_PRINT_PRINTJOBDESC);
                    }
                    finally
                    {
                        PackageStore.RemovePackage(packageUri);
                        package.Close();
                    }
                }



            }
            catch (System.Exception)
            {
            }
        }

        #endregion


       
    }
}
