/*
 * Loads, switches, saves and closes the spec and catalog documents that the editor window keeps
 * open. Opening a spec first checks its content version. A current spec is then registered in
 * SpecFileCollection and handed to the spec editor and the branch table editor. Each catalog it
 * references is then resolved, either through a stored reference, a default catalog for the spec's
 * original version, or a file the user picks, and goes through AddCatalog into
 * CatalogFileCollection and the editors. Older-version files are only reported through FileLoaded
 * and then released. Closing runs the matching save first, so a cancelled save prompt stops the
 * close, and saves notify the managers through raised events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Collections.Specialized;
using System.Windows.Controls;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.ContentUpgrade;
using System.Windows.Shapes;
using System.ComponentModel;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.Common;
using System.Windows.Media.Animation;
using System.Linq;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using Autodesk.ZenlaTro.PartsRepository.Catalog;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for Window_SpecAndCatalogEditor.xaml
    /// </summary>
    public partial class Window_SpecAndCatalogEditor : Window
    {
        #region Constructor
        #endregion

        #region Spec Member Functions
        /// <summary>
        /// Add spec document in Spec editor's SpecDocCollection list.
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        private FileLoadStatus AddSpec(string FileName)
        {
            //Class PipePartSpecification is derived from PartsRepository
            //PartsRepository is a base class as it can be a CatalogPartsRepository or a SpecRepository
            try
            {
                // A missing file is reported before any parsing, so the caller can tell it apart
                // from a file that exists but cannot be read, which lands in the outer catch as
                // eWrongContentType.
                if (File.Exists(FileName) == false)
                    return FileLoadStatus.eFileNotFound;
                PipePartSpecification PPS = null;

                PPS = PipePartSpecification.OpenSpecification(FileName);

                // The version stored in the repository decides the path: only a current-version
                // spec is kept open and edited, and anything else takes the older-version branch
                // below.
                string version = ContentVersion.RepositoryVersion(PPS);
                bool IsCurrentVersion = ContentVersion.IsCurrentVersion(version);

                bool IsKnownVersion = false;

                if (IsCurrentVersion == false)
                    IsKnownVersion = ContentVersion.IsKnownVersion(version);

                // FileLoaded hears about every spec that opened, current or not, with the document
                // type passed as its integer value together with the current-version flag.
                FileLoaded(FileName, Convert.ToInt32(DocumentType.eSpec), IsCurrentVersion);

                if (IsCurrentVersion == true)
                {
                    // Auto-accept is turned off, so changes are committed by explicit
                    // AcceptChanges calls such as those in the rename step below and in
                    // SaveSpecFile.
                    PPS.StringTable = DisplayNamesReader;
                    PPS.AutoAccept = false;

                    // The catalog references stored in the spec package are read into a fresh
                    // collection; OpenReferencedCatalog consults it first and adds to it when a
                    // default or user-picked catalog fills a reference.
                    EditorCatalogFileReferences ECFR = new EditorCatalogFileReferences();
                    PPS.LoadXPackagePart(HelperUtils.CatReferences, HelperUtils.CatReferenceType, HelperUtils.CatReferenceUri, ECFR);
                    SpecFileObject SFO = new SpecFileObject(PPS, FileName);
                    SFO.CatalogFileReferences = ECFR;

                    // A spec whose repository name contains "PlaceHolder" is refused with a
                    // warning before it is registered or shown in any editor.
                    if (SFO.PartsRepository.Name.Contains("PlaceHolder"))
                    {
                        TaskDialog td = new TaskDialog(Properties.Resources.IDS_WRNG_PLACEHOLDER_TITLE, Properties.Resources.IDS_WRNG_PLACEHOLDER_HEADER, Properties.Resources.IDS_WRNG_PLACEHOLDER_TEXT, MessageBoxImage.Warning)
                        {
                            Owner = this
                        };
                        td.ShowDialog();
                        return FileLoadStatus.eWrongContentType;
                    }

                    // The collection is keyed by file path; a second open of the same path is
                    // refused here, so the same path is not added twice.
                    if (SpecFileCollection.Contains(SFO.FileName))
                    {
                        MessageBox.Show(Properties.Resources.IDS_SPEC_ALREADY_OPEN_TEXT, Properties.Resources.IDS_SPEC_ALREADY_OPEN, MessageBoxButton.OK, MessageBoxImage.Error);
                        return FileLoadStatus.eFileAlreadyOpen;
                    }

                    // The spec is registered before the rename step, so a failure in that step,
                    // which is swallowed, does not undo the registration.
                    SpecFileCollection.Add(SFO.FileName, SFO);

                    try
                    {
                        // Undo recording is switched off for the automatic rename so it is not
                        // recorded as an undoable user edit; the previous state returned here is
                        // restored in the finally block even if the rename throws.
                        bool status = SFO.UndoRecorder.EnableRecording(false);
                        try
                        {
                            //if file is read only, then do not change the name
                            if (IsFileReadOnly(FileName) == false)
                            {
                                // The spec's internal name is made to match the file name without
                                // extension, e.g. a spec named "Old" in a file whose name without
                                // extension is "New" becomes "New"; the compare ignores case, so
                                // "new" against "New" is left alone.
                                string FsName = System.IO.Path.GetFileNameWithoutExtension(FileName);
                                if (string.Compare(SFO.PipePartSpecification.Name, FsName, StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    SFO.PipePartSpecification.Name = FsName;
                                    // AcceptChanges commits the rename at once instead of leaving
                                    // it pending alongside the user's own edits.
                                    SFO.PipePartSpecification.AcceptChanges();
                                }
                            }
                        }
                        finally
                        {
                            SFO.UndoRecorder.EnableRecording(status);
                        }
                    }
                    catch (System.Exception /*e*/)
                    {
                    }

                    // Both editors receive the same SpecFileObject before catalogs are opened, so
                    // a spec whose catalogs cannot be resolved is still shown.
                    m_SpecEditor.SetSpec(ref SFO);
                    m_BranchTableEditor.SetSpec(ref SFO);
                    OpenReferencedCatalogs(SFO);

                    // The recent-files list gets the spec's display string and path; this call
                    // passes true, where AddCatalog passes false.
                    Helper.AddRecentFile(true, SFO.ToString(), FileName);
                    return FileLoadStatus.eSuccess;
                }
                else
                {
                    //older version spec file
                    StringCollection refCatalogs = PPS.ReferencedCatalogs;
                    // For an older spec, each referenced catalog name is matched against the
                    // default catalogs for the spec's original version. Any match whose file
                    // version is not current or cannot be read is reported through FileLoaded, and
                    // so is a name with no match, whose path then stays empty. FileLoaded receives
                    // the spec's own current-version flag, which is false here.
                    foreach (string Path in refCatalogs)
                    {
                        string DefaultCatalogPath = string.Empty;
                        FindDefaultCatalogPath(ref DefaultCatalogPath, Path, PPS.OriginalVersion);
                        string CatVersion = ContentVersion.FileVersion(DefaultCatalogPath);
                        bool bIsCurrentVersion = false;
                        if (string.IsNullOrEmpty(CatVersion) == false)
                        {
                            bIsCurrentVersion = ContentVersion.IsCurrentVersion(CatVersion);
                            if (bIsCurrentVersion == false)
                                ContentVersion.IsKnownVersion(CatVersion);
                        }
                        if (bIsCurrentVersion == false)
                        {
                            FileLoaded(DefaultCatalogPath, Convert.ToInt32(DocumentType.eCatalog), IsCurrentVersion);
                        }
                        
                    }
                    // The older spec is never registered, so it is closed and disposed here; the
                    // only result the caller sees is eOlderVersion.
                    if (PPS != null)
                    {
                        PPS.Close();
                        (PPS as IDisposable).Dispose();
                        PPS = null;
                    }
                    return FileLoadStatus.eOlderVersion;
                }
            }
            catch (System.Exception /*e*/)
            {
            }
            // Only an exception above ends here: a spec that cannot be read is a failed load.
            return FileLoadStatus.eWrongContentType;
        }
        /// <summary>
        /// Open all referenced catalogs for a particular spec.
        /// </summary>
        /// <param name="SFO"></param>
        private void OpenReferencedCatalogs(SpecFileObject SFO)
        {
            // Catalog names listed in the spec itself are resolved first.
            StringCollection refCatalogPaths = SFO.PipePartSpecification.ReferencedCatalogs;       // Get list of catalogs from spec to be opened
            foreach (string refCatalog in refCatalogPaths)
            {
                OpenReferencedCatalog(SFO, refCatalog);
            }
            // Only when the spec lists no catalog names are the stored package references used
            // instead, each opened by its reference name.
            if (refCatalogPaths == null || refCatalogPaths.Count == 0)
            {
                foreach (EditorCatalogFileReference ECFR in SFO.CatalogFileReferences)
                {
                    OpenReferencedCatalog(SFO, ECFR.Name);
                }
            }
        }
        /// <summary>
        /// Open single referenced catalog for the spec.
        /// </summary>
        /// <param name="SFO"></param>
        /// <param name="ReferencedCatalog"></param>
        private void OpenReferencedCatalog(SpecFileObject SFO, string ReferencedCatalog)
        {
            try
            {
                // Resolution order: a path stored in the spec's references, then a default catalog
                // of the same name for the spec's original version, then a file chosen by the
                // user.
                string CatalogFilePath = string.Empty;

                if (SFO.CatalogFileReferences.Contains(ReferencedCatalog))
                {
                    CatalogFilePath = SFO.CatalogFileReferences.GetCatalogFileReference(ReferencedCatalog);
                }

                // A catalog already open at the resolved path needs no further work.
                CatalogFileObject CFO = CatalogFileCollection.GetCatalogFileObject(CatalogFilePath);
                if (CFO != null)    //if already opened
                    return;

                string specVersion = SFO.PartsRepository.OriginalVersion;
                if (string.IsNullOrEmpty(CatalogFilePath))
                {
                    // A default catalog that was found is recorded as a new reference, unless the
                    // spec file is read-only, in which case it is used for this session without
                    // being recorded.
                    FindDefaultCatalogPath(ref CatalogFilePath, ReferencedCatalog, specVersion);

                    if (CatalogFilePath != string.Empty && IsFileReadOnly(SFO.FileName) == false)
                        SFO.CatalogFileReferences.Add(new EditorCatalogFileReference(ReferencedCatalog, CatalogFilePath));
                }

                // When no usable file exists, the user is asked in a loop: declining the
                // CatalogNotFound dialog gives up on this catalog, while a browse that yields no
                // path shows the dialog again.
                if (string.IsNullOrEmpty(CatalogFilePath) || File.Exists(CatalogFilePath) == false)
                {
                    string path = string.Empty;
                    do
                    {
                        CatalogNotFound CNF = new CatalogNotFound(ReferencedCatalog, CatalogFilePath)
                        {
                            Owner = this
                        };

                        bool? dialogres = CNF.ShowDialog();
                        if (dialogres == true)
                        {
                            // The name-only overload runs the file picker and itself adds the
                            // chosen catalog when its name matches, so this branch does not call
                            // AddCatalog.
                            path = OpenReferencedCatalog(ReferencedCatalog);
                        }
                        else
                            return;
                    } while (string.IsNullOrEmpty(path));

                    if (string.IsNullOrEmpty(path) == false)
                    {
                        // The chosen file becomes the spec's reference for this catalog name, and
                        // the spec is flagged modified so that the new reference is offered for
                        // saving; the view is refreshed to show it.
                        SFO.CatalogFileReferences.Add(new EditorCatalogFileReference(ReferencedCatalog, path));
                        SFO.SpecModified = true;
                        m_SpecEditor.RefreshView();
                    }
                }
                else   //if not already opened, open catalog file
                {
                    // With bSwitchToCatalog false, a catalog that is found already open in the
                    // collection is left alone rather than brought into the editors again.
                    AddCatalog(CatalogFilePath, false);
                }
            }
            catch (System.Exception /*e*/)
            {
            }
        }
        /// <summary>
        /// UI for confirming to staisfy reference catalog with user defined catalog.
        /// </summary>
        /// <param name="ReferencedCatalog"></param>
        /// <returns></returns>
        private string OpenReferencedCatalog(string ReferencedCatalog)
        {
            // Shows a WinForms file picker preset to the referenced name in the default catalog
            // folder. It returns the chosen path, or an empty string when the user cancels, picks
            // a non-catalog file, or picks a catalog that cannot be opened or whose name differs
            // from the reference.
            System.Windows.Forms.OpenFileDialog FileDialog = new System.Windows.Forms.OpenFileDialog();
            FileDialog.Filter = Properties.Resources.IDS_CATALOG_FILE_FILTER;
            FileDialog.FilterIndex = 1;
            FileDialog.RestoreDirectory = true;
            FileDialog.CheckFileExists = true;
            FileDialog.Multiselect = false;
            FileDialog.FileName = ReferencedCatalog;
            FileDialog.InitialDirectory = Helper.GetDefaultCatalogPath();

            bool bIsCatalog = false;

            OpenReadOnlyFile.OpenReadOnlyFileReturnStatus eStatus = OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eContinue;
            // The picker opens again while the read-only prompt returns anything other than
            // eContinue or eBreak; eBreak abandons the pick.
            do
            {
                if (FileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return string.Empty;
                // A wrong file type ends the pick at once rather than opening the picker again.
                bIsCatalog = Helper.IsCatalogFile(FileDialog.FileName);
                if (bIsCatalog == false)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.IDS_ERR_INVALID_FILE_TYPE, Properties.Resources.IDS_DLG_TITLE_ERROR);
                    return string.Empty;
                }
                else
                {
                    eStatus = PromptToChangeReadOnlyStatus(FileDialog.FileName);
                    if (eStatus == OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eBreak)
                        return string.Empty;
                }
            } while (eStatus != OpenReadOnlyFile.OpenReadOnlyFileReturnStatus.eContinue);

            try
            {
                if (bIsCatalog == true)
                {
                    //CheckStatus  takes care of PCAT version initialization and checks for null too
                    //so if there's issues, let that method handle it
                    PipePartCatalog PCAT = OpenCatalogCheckStatus(FileDialog.FileName);
                    if (PCAT == null)
                        return string.Empty;

                    // The chosen catalog must carry the reference's name, compared without case: a
                    // reference "PipeA" is met by a catalog named "pipea" but not by "PipeB". A
                    // mismatch returns an empty path, so the caller's loop shows the not-found
                    // dialog again.
                    if (string.Compare(PCAT.Name, ReferencedCatalog, true) != 0)
                        return string.Empty;

                    // This overload stamps the file's last write time and then loads the catalog
                    // with bSwitchToCatalog set to true.
                    AddCatalog(FileDialog.FileName);
                }
            }
            catch (System.Exception exp)
            {
                HelperUtils.PrintException(exp, true);
            }

            return FileDialog.FileName;
        }
        /// <summary>
        /// The first default catalog whose file name without extension equals CatalogName, ignoring
        /// case, wins; with no match, DefaultCatalogPath keeps the value the caller passed in.
        /// </summary>
        private void FindDefaultCatalogPath(ref string DefaultCatalogPath, string CatalogName, string origversion)
        {
            List<string> catalogs = Helper.GetDefaultCatalogs(origversion);
            foreach (var cat in catalogs)
            {
                if (string.Compare(System.IO.Path.GetFileNameWithoutExtension(cat), CatalogName, true) == 0)
                {
                    DefaultCatalogPath = cat;
                    return;
                }
            }
        }
        /// <summary>
        /// Remove specified spec from the Editor
        /// </summary>
        /// <param name="SpecPath"></param>
        private void RemoveSpec(string SpecPath)
        {
            try
            {
                // An empty path is ignored. The spec is dropped from the collection and from both
                // editors, but its repository is not closed here; CloseSpecFile and
                // CloseAllSpecFiles close it after calling this.
                if (string.IsNullOrEmpty(SpecPath))
                    return;
                SpecFileCollection.Remove(SpecPath);
                m_SpecEditor.RemoveSpec(SpecPath);
                m_BranchTableEditor.RemoveSpec(SpecPath);
            }
            catch (System.Exception /*e*/)
            {
            }
        }
        /// <summary>
        /// Set particular spec in the Editor
        /// </summary>
        /// <param name="SpecPath"></param>
        /// <param name="bForBrachTableEditor"></param>
        private void SetSpec(string SpecPath, bool bForBrachTableEditor)
        {
            try
            {
                if (string.IsNullOrEmpty(SpecPath))
                    return;
                // Both editors receive the spec looked up by path, the branch table editor first.
                SpecFileObject SFO = null;
                SFO = SpecFileCollection.GetSpecFileObject(SpecPath);
                m_BranchTableEditor.SetSpec(ref SFO);
                m_SpecEditor.SetSpec(ref SFO);
            }
            catch (System.Exception /*e*/)
            {

            }
        }
        /// <summary>
        /// Close particular spec document
        /// </summary>
        /// <param name="SFO"></param>
        /// <param name="bPrompt"></param>
        private void CloseSpecFile(SpecFileObject SFO, bool bPrompt)
        {
            try
            {
                // Saving runs before removal because it needs the spec still registered and open;
                // a cancel (or a failed save) keeps the spec open.
                if (SaveSpecFile(SFO, bPrompt) == FileSaveStatus.eCancel) // Before closing the spec, check if its modified, and prompt to save, before removing it.
                    return;
                // Only eCancel stops the close; eNoSave, which a read-only spec returns even after
                // Save As, still removes and closes the spec.
                RemoveSpec(SFO.FileName);
                SFO.PartsRepository.Close();
            }
            catch (System.Exception /*e*/)
            {

            }
        }
        /// <summary>
        /// Close all opened spec files
        /// </summary>
        /// <param name="bPrompt"></param>
        private FileSaveStatus CloseAllSpecFiles(bool bPrompt)
        {
            // Prompts go through the open specs in dictionary order. The first cancel stops
            // prompting, and only the specs handled before it are closed, while the rest stay
            // open.
            FileSaveStatus ESaveStatus = FileSaveStatus.eSave;
            try
            {
                // Specs to close are gathered into a list first, so removal from
                // SpecFileCollection happens after its dictionary has been enumerated rather than
                // during the enumeration.
                List<KeyValuePair<string, SpecFileObject>> specList = new List<KeyValuePair<string, SpecFileObject>>();
                foreach (KeyValuePair<string, SpecFileObject> KVPair in SpecFileCollection.SpecFileDictionary)
                {
                    //foreach spec opened ask to save
                    if (SaveSpecFile(KVPair.Value, bPrompt) == FileSaveStatus.eCancel)
                    {
                        ESaveStatus = FileSaveStatus.eCancel;
                        break;
                    }
                    specList.Add(KVPair);
                }
                foreach (KeyValuePair<string, SpecFileObject> KVPair in specList)
                {
                    //after each spec is saved or nosave is detected, close the file and remove the spec
                    RemoveSpec(KVPair.Key);
                    KVPair.Value.PartsRepository.Close();
                }
            }
            catch (System.Exception /*e*/)
            {

            }
            // eCancel tells the caller that at least one spec was left open.
            return ESaveStatus;
        }
        /// <summary>
        /// Save all open spec files
        /// </summary>
        /// <param name="bPrompt"></param>
        private void SaveAllSpecFiles(bool bPrompt)
        {
            // Each spec is offered on its own; a cancel for one does not stop the prompts for the
            // others.
            foreach (KeyValuePair<string, SpecFileObject> KVPair in SpecFileCollection.SpecFileDictionary)
            {
                SaveSpecFile(KVPair.Value, bPrompt);
            }
        }
        /// <summary>
        /// Save current spec file.
        /// </summary>
        /// <param name="SFO"></param>
        /// <param name="bPrompt"></param>
        private void SaveCurrentSpecFile(SpecFileObject SFO, bool bPrompt)
        {
            // With no current spec there is nothing to save.
            if (SFO == null)
                return;
            SaveSpecFile(SFO, bPrompt);
        }
        /// <summary>
        /// Save specified spec file
        /// </summary>
        /// <param name="SFO"></param>
        /// <param name="bPrompt"></param>
        /// <returns></returns>
        private FileSaveStatus SaveSpecFile(SpecFileObject SFO, bool bPrompt)
        {
            // A null or unmodified spec returns eSave, so callers treat nothing-to-save as
            // success; when bPrompt is set, the user's answer replaces that status.
            FileSaveStatus ESaveStatus = FileSaveStatus.eSave;
            try
            {
                if (SFO == null)
                    return ESaveStatus;
                if (SFO.SpecModified == false)
                    return ESaveStatus;
                if (bPrompt)
                    ESaveStatus = PromptToSave(SFO.FileName);

                if (ESaveStatus == FileSaveStatus.eSave)
                {
                    // A read-only spec is never written in place: the user may choose Save As, yet
                    // eNoSave is returned either way.
                    if (IsFileReadOnly(SFO.FileName))
                    {
                        SaveReadOnlyFile SROF = new SaveReadOnlyFile(SFO.FileName)
                        {
                            Owner = this
                        };
                        SROF.ShowDialog();
                        if (SROF.ReturnStatus == SaveReadOnlyFile.SaveReadOnlyFileReturnStatus.eSaveAs)
                            SaveAsSpecFile(SFO);
                        return FileSaveStatus.eNoSave;
                    }
                    try
                    {
                        // AcceptChanges commits pending edits, and then the catalog references are
                        // written back to the same package part that AddSpec read them from.
                        SFO.PipePartSpecification.AcceptChanges();
                        // The modified flag is cleared only after the catalog references are
                        // written, so a failure writing them leaves the spec marked modified.
                        SFO.PipePartSpecification.SaveXPackagePart(HelperUtils.CatReferences,
                            HelperUtils.CatReferenceType, HelperUtils.CatReferenceUri, SFO.CatalogFileReferences);
                        SFO.SpecModified = false;
                    }
                    catch (System.Exception /*e*/)
                    {
                        return FileSaveStatus.eCancel;
                    }

                    // The spec manager and the branch table manager are both told of the save and
                    // share one RootEventArgsData.
                    RootEventArgsData RED = new RootEventArgsData();
                    m_SpecManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eSpecEvent_SavedSpec, RED));
                    m_BrachTableManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.BranchTableSaveSpecFileEvent, RED));
                }
            }
            catch (System.Exception /*e*/)
            {
            }
            return ESaveStatus;
        }
        #endregion

        #region Catalog Memeber Functions
        /// <summary>
        /// Add catalog document into Catalog Editor's CatalogDocCollection list
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        private FileLoadStatus AddCatalog(string FileName)
        {
            // The file's last write time is recorded, replacing any earlier entry for the same
            // path, before the catalog itself is loaded.
            if (m_openedCatalogsAndModifiedTime.ContainsKey(FileName))
            {
                m_openedCatalogsAndModifiedTime[FileName] = File.GetLastWriteTime(FileName);
            }
            else
            {
                m_openedCatalogsAndModifiedTime.Add(FileName, File.GetLastWriteTime(FileName));
            }
            
            return AddCatalog(FileName, true);
        }

        //special function to load a catalog document
        //so that it can be accessed in code. provide an interface for things like CM.
        public CatalogFileObject GetCatalogFileObject(string FileName)
        {
            // Loads a catalog that is not open yet without switching the editors to an
            // already-open copy, and returns null if that load does not report eSuccess.
            if (!CatalogFileCollection.Contains(FileName))
            {
                if (AddCatalog(FileName, false) != FileLoadStatus.eSuccess) return null;
            }

            return CatalogFileCollection.GetCatalogFileObject(FileName);
        }

        /// <summary>
        /// Returns eFileNotFound, eWrongContentType, eFileAlreadyOpen or eSuccess. bSwitchToCatalog
        /// only matters when the catalog is already open, where it decides whether the registered
        /// copy is brought into the editors again.
        /// </summary>
        private FileLoadStatus AddCatalog(string FileName, bool bSwitchToCatalog)
        {
            try
            {
                if (File.Exists(FileName) == false)
                    return FileLoadStatus.eFileNotFound;
                //CheckStatus  takes care of PCAT version initialization and checks for null too
                //so if there's issues, let that method handle it
                PipePartCatalog PCAT = OpenCatalogCheckStatus(FileName);
                if (PCAT == null)
                    return FileLoadStatus.eWrongContentType;

                bool isEquipmentCatalog = false;
                // Equipment catalogs are recognised by content type, ignoring case, and are given
                // only to the catalog editor, never to the spec editor.
                if (string.Compare(PCAT.ContentType, HelperUtils.Equipment,true) == 0)
                {
                    isEquipmentCatalog = true;
                }
                string version = ContentVersion.RepositoryVersion(PCAT);
                bool IsCurrentVersion = ContentVersion.IsCurrentVersion(version);
                bool isKnownVersion = false;

                if (IsCurrentVersion == false)
                    isKnownVersion = ContentVersion.IsKnownVersion(version);

                // As in AddSpec, each catalog that opens is reported with its current-version flag
                // before any decision on keeping it.
                FileLoaded(FileName, Convert.ToInt32(DocumentType.eCatalog), IsCurrentVersion);

                if (IsCurrentVersion == true)
                {
                    PCAT.AutoAccept = false;

                    CatalogFileObject CFO = new CatalogFileObject(PCAT, FileName);
                    // When the path is already registered, the freshly opened copy is disposed and
                    // the registered object is fetched in its place, so the collection keeps one
                    // object per path.
                    if (CatalogFileCollection.Contains(CFO.FileName))
                    {
                        (PCAT as IDisposable).Dispose();
                        if (bSwitchToCatalog)
                        {
                            // A one-step progress dialog wraps handing the registered catalog to
                            // the editors; it takes the same step value as the first-load path
                            // below.
                            ProgressDialog LoadProgress = new ProgressDialog(ref m_SpecManager, ref m_BrachTableManager, ref m_CatalogManager, 100.0 / 18.0)
                            {
                                Owner = this
                            };
                            LoadProgress.Show();

                            LoadProgress.SetMainOperationText(string.Format(Properties.Resources.IDS_PROGRESS_LOADING, CFO.FileName));
                            LoadProgress.SetSubOperationText(Properties.Resources.IDS_PROGRESS_OPENINGFILE);

                            CFO = CatalogFileCollection.GetCatalogFileObject(CFO.FileName);
                            if (!isEquipmentCatalog)
                                m_SpecEditor.SetCatalog(CFO);
                            m_CatalogEditor.SetCatalog(ref CFO);

                            LoadProgress.ProgressStepComplete();
                        }

                        return FileLoadStatus.eFileAlreadyOpen;
                    }
                    // Prefetching the default formats is best effort: a failure is swallowed and
                    // the load continues.
                    try
                    {
                        //pms default formats caching
                        PmsConfigCache.PrefetchDefaultConfigurations(CFO.FileName);
                    }
                    catch (System.Exception /*e*/)
                    {
                    }
                    
                    // The progress dialog is shown before registration, so it is visible while the
                    // editors build their views of the catalog.
                    ProgressDialog BuildTreeProgress  = new ProgressDialog(ref m_SpecManager, ref m_BrachTableManager, ref m_CatalogManager, 100.0 / 18.0)
                    {
                        Owner = this
                    };
                    BuildTreeProgress.Show();

                    BuildTreeProgress.SetMainOperationText(string.Format(Properties.Resources.IDS_PROGRESS_LOADING, CFO.FileName));
                    BuildTreeProgress.SetSubOperationText(Properties.Resources.IDS_PROGRESS_OPENINGFILE);

                    try
                    {
                        // Registration, the editor hand-off and the recent-files entry share one
                        // try. If any of them throws, the error is printed, the steps that already
                        // ran are kept, and the load still reports eSuccess.
                        CatalogFileCollection.Add(CFO.FileName, CFO);
                        if (!isEquipmentCatalog)
                            m_SpecEditor.SetCatalog(CFO);
                        m_CatalogEditor.SetCatalog(ref CFO);
                        Helper.AddRecentFile(false, CFO.ToString(), FileName);
                    }
                    catch (Exception exp)
                    {
                        HelperUtils.PrintException(exp, true);
                    }

                    // The progress step is completed outside the try, so the dialog finishes even
                    // after a failure above.
                    BuildTreeProgress.ProgressStepComplete();
                    return FileLoadStatus.eSuccess;
                }
                else
                {
                    (PCAT as IDisposable).Dispose();
                }

            }
            catch (System.Exception /*e*/)
            {
                // A catalog that cannot be read is reported as a failed load.
                return FileLoadStatus.eWrongContentType;
            }
            // Older versions also fall through to eSuccess.
            return FileLoadStatus.eSuccess;
        }
        /// <summary>
        /// Remove catalog from Catalog Editor's CatalogDocCollection list
        /// </summary>
        /// <param name="CatalogPath"></param>
        private void RemoveCatalog(string CatalogPath)
        {
            // The catalog is removed from the collection and from both editors that can show it;
            // closing the repository is left to the caller.
            if (string.IsNullOrEmpty(CatalogPath))
                return;

            CatalogFileCollection.Remove(CatalogPath);
            m_SpecEditor.RemoveCatalog(CatalogPath);
            m_CatalogEditor.RemoveCatalog(CatalogPath);
        }
        /// <summary>
        /// Set particular catalog in the Editor
        /// </summary>
        /// <param name="CatalogPath"></param>
        public void SetCatalog(string CatalogPath, SnCTabType tabType)
        {
            if (string.IsNullOrEmpty(CatalogPath))
                return;
            // The file is opened briefly just to read its content type, which decides whether the
            // Spec Editor button is usable: it is disabled for equipment catalogs and enabled
            // otherwise. The button state is set even when the catalog turns out not to be open,
            // in which case nothing else happens.
            PipePartCatalog contentCatalog = PipePartCatalog.OpenCatalog(CatalogPath);
            string contentType = contentCatalog.ContentType;
            contentCatalog.Close();
            if (string.Compare(contentType, HelperUtils.Equipment,true) == 0)
            {
                SpecEditorButtonBorder.IsEnabled = false;
            }
            else
            {
                SpecEditorButtonBorder.IsEnabled = true;
            }

            CatalogFileObject CFO = null;
            CFO = CatalogFileCollection.GetCatalogFileObject(CatalogPath);
            if (CFO == null) return;

            // Only the editor for the given tab is switched; other tab types change nothing beyond
            // the button state.
            if (tabType == SnCTabType.eCatalogEditor)
            {
                m_CatalogEditor.SetCatalog(ref CFO);
            }
            else if (tabType == SnCTabType.eSpecEditor)
            {
                m_SpecEditor.SetCatalog(CFO);
            }
        }
        /// <summary>
        /// Close particular catalog document
        /// </summary>
        /// <param name="CFO"></param>
        /// <param name="bPrompt"></param>
        private void CloseCatalogFile(CatalogFileObject CFO, bool bPrompt)
        {
            // Same order as CloseSpecFile: save or prompt first, then remove and close. The Spec
            // Editor button is re-enabled afterwards, since SetCatalog disables it for equipment
            // catalogs.
            if (SaveCatalogFile(CFO, bPrompt) == FileSaveStatus.eCancel)  // Before closing the catalog, check if its modified, and prompt to save, before removing it.
                return;
            RemoveCatalog(CFO.FileName);
            CFO.PartsRepository.Close();

            SpecEditorButtonBorder.IsEnabled = true;
        }
        /// <summary>
        /// Close all opened catalog files
        /// </summary>
        /// <param name="bPrompt"></param>
        private FileSaveStatus CloseAllCatalogFiles(bool bPrompt)
        {
            // Mirrors CloseAllSpecFiles: the first cancel stops prompting, and only the catalogs
            // handled before it are closed, with removal kept outside the enumeration.
            FileSaveStatus ESaveStatus = FileSaveStatus.eSave;
            List<KeyValuePair<string, CatalogFileObject>> catalogList = new List<KeyValuePair<string, CatalogFileObject>>();
            foreach (KeyValuePair<string, CatalogFileObject> KVPair in CatalogFileCollection.CatalogFileDictionary)
            {
                //for each catalog opened, ask to save
                if (SaveCatalogFile(KVPair.Value, bPrompt) == FileSaveStatus.eCancel)
                {
                    ESaveStatus = FileSaveStatus.eCancel;
                    break;
                }
                catalogList.Add(KVPair);
            }
            foreach (KeyValuePair<string, CatalogFileObject> KVPair in catalogList)
            {
                //after each catalog is saved or nosave is detected, close the file and remove the catalog
                RemoveCatalog(KVPair.Key);
                KVPair.Value.PartsRepository.Close();
            }
            // The Spec Editor button is re-enabled even when a cancel left some catalogs open.
            SpecEditorButtonBorder.IsEnabled = true;
            return ESaveStatus;
        }
        /// <summary>
        /// Save all open catalog files
        /// </summary>
        /// <param name="bPrompt"></param>
        private void SaveAllCatalogFiles(bool bPrompt)
        {
            foreach (KeyValuePair<string, CatalogFileObject> KVPair in CatalogFileCollection.CatalogFileDictionary)
            {
                SaveCatalogFile(KVPair.Value, bPrompt);
            }
        }
        /// <summary>
        /// Save particular catalog document
        /// </summary>
        /// <param name="CFO"></param>
        /// <param name="bPrompt"></param>
        /// <returns></returns>
        private FileSaveStatus SaveCatalogFile(CatalogFileObject CFO, bool bPrompt)
        {
            // A null catalog gives eNoSave, and an unmodified one gives eSave; when bPrompt is
            // set, the user's answer replaces that status.
            if (CFO == null)
                return FileSaveStatus.eNoSave;
            FileSaveStatus ESaveStatus = FileSaveStatus.eSave;

            if (CFO == null)
                return ESaveStatus;
            if (CFO.CatalogModified == false)
                return ESaveStatus;
            if (bPrompt)
                ESaveStatus = PromptToSave(CFO.FileName);

            if (ESaveStatus == FileSaveStatus.eSave)
            {
                // A read-only catalog is not written in place; the user is told it cannot be
                // saved, and eNoSave is returned.
                if (IsFileReadOnly(CFO.FileName))
                {
                    PromptCannotSave(CFO.FileName);
                    return FileSaveStatus.eNoSave;
                }
                try
                {
                    // CatalogModified is cleared only after AcceptChanges succeeds, so a failure
                    // returns eCancel and the catalog still counts as unsaved.
                    CFO.PipePartCatalog.AcceptChanges();
                    CFO.CatalogModified = false;

                    StringData SD = new StringData(CFO.ToString());
                    // The catalog manager and the spec manager both hear of the save, with the
                    // catalog's display string as data.
                    m_CatalogManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eCatalogEvent_SavedCatalog, SD));
                    m_SpecManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eCatalogEvent_SavedCatalog, SD));
                }
                catch (System.Exception /*e*/)
                {
                    return FileSaveStatus.eCancel;
                }
            }
            return ESaveStatus;
        }

        private void PromptToSaveOnWorkspaceChange(SnCTabType OldControlType, SnCTabType NewControlType)
        {
            // User settings are read again on each tab change; when no settings object comes back,
            // no prompt is shown.
            SpecEditorSettings SS = null;
            XmlIO_Helper.ReadSpecEditorUserSettingsXML(ref SS);
            if (SS == null)
                return;
            if (SS.PromptForSave)
            {
                // Leaving the catalog editor for the spec or branch table editor offers to save
                // the current catalog, and the reverse move offers to save the current spec.
                // Moving between the spec and branch table editors prompts for nothing.
                if (OldControlType == SnCTabType.eCatalogEditor && (NewControlType == SnCTabType.eSpecEditor || NewControlType == SnCTabType.eBranchTableEditor))
                {
                    SaveCatalogFile(GetCurrentCatalogFileObject(), true);
                }
                else if (
                    (OldControlType == SnCTabType.eSpecEditor || OldControlType == SnCTabType.eBranchTableEditor) && NewControlType == SnCTabType.eCatalogEditor
                    )
                {
                    SaveSpecFile(GetCurrentSpecFileObject(), true);
                }
            }
        }
        #endregion


    }
}
