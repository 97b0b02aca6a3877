/*
 * Covers print preview and page setup for the active editor tab, and synchronizing pipe specs with
 * the catalogs they reference. Page setup converts the margins in the user settings XML between
 * pixels and inches. Syncing has two entry points. HandleCheckForCatalogUpdates syncs the spec
 * open in the spec editor and prompts the user. HandleSynchronizeSpecsWithCatalogs loads several
 * spec files from disk and syncs each one without prompts. Both call SynchorizeSpecWithCatalogs,
 * which compares each part class with each referenced catalog, merges the differences into the
 * spec, rebuilds the valve actuator mapping and closes any catalog it opened just for the
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Xps.Packaging;
using System.IO;
using System.IO.Packaging;
using System.Collections;
using System.Data;


using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PartsRepository.Catalog;

using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;


using System.Collections.Specialized;

using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Microsoft.Win32;


using System.Windows.Media.Animation;
using ClosedXML.Excel;
using System.Runtime.InteropServices;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Window_SpecAndCatalogEditor.xaml 的交互逻辑
    /// </summary>
    public partial class Window_SpecAndCatalogEditor : Window
    {
        #region Message Handler
        /// <summary>
        /// Asks the active editor for page elements at letter size and puts each one on its own
        /// FixedPage. It writes the FixedDocument into an in-memory XPS package registered in
        /// PackageStore, shows PrintPreview as a modal dialog, then unregisters the package.
        /// </summary>
        private void HandlePrintPreview()
        {
            try
            {
                // Get Page Setting from User
                PageSetupSettings pageSettings = null;
                XmlIO_Helper.ReadPageSetupUserSettingsXML(ref pageSettings);

                // default to Letter  others: A4 1123 794; ISO_A3 1587 1123
                double width = 816, height = 1056; //use letter

                // load element collection for printing
                ArrayList pages = null;

                // Any tab type other than the spec editor or branch table editor falls through to
                // the catalog editor.
                if (m_ControlType == SnCTabType.eSpecEditor)
                    pages = m_SpecEditor.GetPrintElement(width, height);
                else
                    if (m_ControlType == SnCTabType.eBranchTableEditor)
                    pages = m_BranchTableEditor.GetPrintElement(width, height);
                else
                    pages = m_CatalogEditor.GetPrintElement(width, height);


                // With nothing to print, no preview dialog is shown.
                if (pages.Count == 0)
                    return;

                #region Use XPS Fix Document
                FixedDocument fd = new FixedDocument();
                // Page order in the document follows the order of the ArrayList returned by
                // GetPrintElement.
                foreach (UIElement ele in pages)
                {
                    PageContent pageContent = new PageContent();
                    fd.Pages.Add(pageContent);

                    FixedPage fixedPage = new FixedPage();
                    (pageContent as System.Windows.Markup.IAddChild).AddChild(fixedPage);

                    // A WPF element can have only one parent, so each element from GetPrintElement
                    // becomes owned by this page.
                    fixedPage.Children.Add(ele);
                }

                // Write to xps file.
                Package package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
                // The pack URI is the key PackageStore uses to resolve the package for the
                // XpsDocument built below.
                Uri documentUri = new Uri("pack://document.xps");
                // AddPackage throws if the URI is already registered. Removing first clears a
                // package left behind by an earlier preview that ended in the catch block.
                PackageStore.RemovePackage(documentUri);
                PackageStore.AddPackage(documentUri, package);
                // The URI passed here must match the one registered in PackageStore, or the
                // document parts cannot be resolved.
                XpsDocument dd = new XpsDocument(package, CompressionOption.NotCompressed, documentUri.AbsoluteUri);
                XpsDocument.CreateXpsDocumentWriter(dd).Write(fd);

                // ShowDialog blocks, so the package is unregistered only after the preview window
                // closes.
                PrintPreview printPreview = new PrintPreview(dd);
                printPreview.Owner = this;
                printPreview.ShowDialog();

                PackageStore.RemovePackage(documentUri);

                #endregion

            }
            catch (Exception ex)
            {
                // Any error ends the preview without a message. The package may stay registered
                // until the next call removes it at the start.
                return;
            }
        }

        /// <summary>
        /// Loads the saved margins, shows them in inches, and on OK stores them back in pixels. For
        /// example, a stored left margin of 72 shows as 0.75, and entering 1 stores 96.
        /// </summary>
        private void HandlePageSetup()
        {
            PageSetupSettings pageSettings = null;
            XmlIO_Helper.ReadPageSetupUserSettingsXML(ref pageSettings);

            PageSetup pageSetup = new PageSetup();

            pageSetup.Owner = this;
            // This assumes ReadPageSetupUserSettingsXML always fills pageSettings; if it leaves it
            // null, these lines throw. The margins are stored in device-independent pixels, as the
            // print code takes them, and the dialog shows inches (96 pixels an inch).
            pageSetup.LeftMargin = pageSettings.LeftMargin / 96;
            pageSetup.TopMargin = pageSettings.TopMargin / 96;
            pageSetup.RightMargin = pageSettings.RightMargin / 96;
            pageSetup.BottomMargin = pageSettings.BottomMargin / 96;

            // ShowDialog returns a nullable bool, and only an explicit true saves. Cancel or
            // closing the window leaves the settings file unchanged.
            if (pageSetup.ShowDialog() == true)
            {
                pageSettings.LeftMargin = pageSetup.LeftMargin * 96;
                pageSettings.TopMargin = pageSetup.TopMargin * 96;
                pageSettings.RightMargin = pageSetup.RightMargin * 96;
                pageSettings.BottomMargin = pageSetup.BottomMargin * 96;

                // The written file is what ReadPageSetupUserSettingsXML returns on the next page
                // setup or print preview.
                XmlIO_Helper.WritePageSetupUserSettingsXML(pageSettings);
            }


        }

        /// <summary>
        /// Returns the spec object for the file open in the spec editor. It returns null when no
        /// spec is open or when the lookup throws.
        /// </summary>
        SpecFileObject GetCurrentSpecFileObject()
        {
            SpecFileObject SFO = null;
            try
            {
                string strFileName = m_SpecEditor.CurrentOpenSpec();

                // An empty name means the spec editor has no spec open.
                if (String.IsNullOrEmpty(strFileName))
                    return SFO;

                SFO = SpecFileCollection.GetSpecFileObject(strFileName);


            }
            catch
            {

            }
            return SFO;
        }

        /// <summary>Returns the specified spec file object.</summary>
        /// <param name="specname">The name of the spec</param>
        public SpecFileObject GetSpecFileObject(string specname)
        {
            // Unlike GetCurrentSpecFileObject, this does not catch exceptions from the lookup.
            return SpecFileCollection.GetSpecFileObject(specname);
        }

        SpecFileObject GetCurrentSpecBranchFileObject()
        {
            // The branch table editor holds its own spec object, so this lookup does not go
            // through SpecFileCollection.
            return this.m_BranchTableEditor.CurrentSpecFile;
        }

        CatalogFileObject GetCurrentCatalogFileObject()
        {
            CatalogFileObject CFO = null;

            try
            {
                // An exception from either the editor or the collection lookup gives a null
                // result.
                CFO = CatalogFileCollection.GetCatalogFileObject(m_CatalogEditor.CurrentOpenCatalog());
            }
            catch
            {

            }
            return CFO;
        }

        /// <summary>
        /// Syncs the spec open in the spec editor with prompts turned on, and refreshes the editor
        /// view only when differences were merged. A progress dialog stays up for the whole
        /// operation.
        /// </summary>
        private void HandleCheckForCatalogUpdates()
        {
            ProgressDialog pd = new ProgressDialog(ref m_CatalogManager);
            pd.Owner = this;
            pd.SetMainOperationText(Properties.Resources.IDS_SYNC_PROGRESS);
            pd.Show();

            try
            {
                SpecFileObject SFO = GetCurrentSpecFileObject();
                // With no spec open, this returns early, and the finally block still completes the
                // progress dialog.
                if (SFO == null)
                    return;

                // The spec's AutoAccept is switched off for the sync, as it is for catalogs opened
                // for comparison.
                bool bAutoAccept = SFO.PipePartSpecification.AutoAccept;
                SFO.PipePartSpecification.AutoAccept = false;

                bool? retCatalog = SynchorizeSpecWithCatalogs(SFO, true, pd);

                // Only true (changes merged) refreshes the view. Null (nothing differed) and false
                // (missing references, a missing catalog, or the user declined) leave it as is.
                if (retCatalog == true)
                    m_SpecEditor.RefreshView();

            }
            catch(Exception ex)
            {

            }
            finally
            {
                // The dialog is completed even on early return or error, because this line sits
                // in the finally block.
                pd.ProgressStepComplete();
            }
        }

        /// <summary>
        /// Compares every part class in the spec with each referenced catalog and collects the
        /// differing spec row ids. It then lets the user confirm when bPromptMessages is set,
        /// merges the catalog values into the spec and rebuilds the valve actuator mapping. It
        /// returns true after merging, null when nothing differed, and false when there are no
        /// references, a catalog file is missing, or the update is not confirmed.
        /// </summary>
        private bool? SynchorizeSpecWithCatalogs(SpecFileObject SFO, bool bPromptMessages, ProgressDialog PD)
        {
            // error retval
            bool? retval = false;

            // A null spec gives the false result.
            if (SFO == null)
                return retval;

            StringCollection ReferencedCatalogs = SFO.PipePartSpecification.ReferencedCatalogs;

            // With no referenced catalogs, nothing can be compared. A warning is shown only when
            // prompting.
            if (ReferencedCatalogs == null || ReferencedCatalogs.Count == 0)
            {
                if (bPromptMessages)
                MessageBox.Show(Properties.Resources.IDS_SYNC_NOREFERENCESTEXT, Properties.Resources.IDS_SYNC_NOREFERENCES, MessageBoxButton.OK, MessageBoxImage.Warning);

                return retval;
            }

            // Declared outside the catalog loop, so mergers and their differences build up across
            // all referenced catalogs and are merged together after the loop.
            Dictionary<PartsMerger, ColumnValueDifference[]> differentParts = new Dictionary<PartsMerger, ColumnValueDifference[]>();
            // Holds spec row ids that differ from a catalog. A leading -1 marks a pending valve
            // actuator mapping update.
            ArrayList updatedPartIds = new ArrayList();
            List<CatalogFileObject> CFOs = new List<CatalogFileObject>(); // source catalogs for the valve actuator mapping update.
            List<CatalogFileObject> openedCFOs = new List<CatalogFileObject>(); // catalogs opened here, closed when the sync ends.

            // iterate over each catalog
            foreach (String catalogName in ReferencedCatalogs)
            {
                if(PD != null)
                    PD.SetSubOperationText(string.Format(Properties.Resources.IDS_SYNC_SYNCING, SFO.PipePartSpecification.Name, catalogName));


                // Attempt to find the catalog relative to the spec
                String catalogFile = string.Empty;
                
                // The spec's stored reference for this catalog name is tried first.
                catalogFile = SFO.CatalogFileReferences.GetCatalogFileReference(catalogName);
                if(String.IsNullOrEmpty(catalogFile))
                {
                    // If there is no stored reference, a default path is derived from the catalog
                    // name and the repository's OriginalVersion.
                    FindDefaultCatalogPath(ref catalogFile, catalogName, SFO.PartsRepository.OriginalVersion);
                    if(File.Exists(catalogFile))
                    {
                        // The found path is recorded in the spec only when the spec file is
                        // writable. AcceptChanges then commits it.
                        if (!IsFileReadOnly(SFO.FileName))
                        {
                            // Add this information to the stored file
                            SFO.CatalogFileReferences.Add(new EditorCatalogFileReference(catalogName, catalogFile));
                            SFO.PipePartSpecification.AcceptChanges();

                        }
                    }
                    else
                    {
                        // A missing catalog file aborts the whole sync with false, after closing
                        // catalogs already opened for earlier names.
                        if(bPromptMessages)
                        MessageBox.Show(string.Format(Properties.Resources.IDS_SYNC_CANNOTOPENREFERENCE, catalogName), Properties.Resources.IDS_SYNC_MISSINGREFERENCE, MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Early Abort.
                        CloseOpenedCatalogs(openedCFOs);
                        return retval;
                    }
                    
                }

                CatalogFileObject CFO = null;
                // A catalog already open in the editor is reused. Otherwise it is opened here and
                // later added to openedCFOs.
                CFO = CatalogFileCollection.GetCatalogFileObject(catalogFile);
                if (CFO == null)
                {
                    // we need to open and add the catalog
                    PipePartCatalog catalog = OpenCatalogCheckStatus(catalogFile);
                    // A catalog that cannot be opened is skipped, and the remaining catalogs are
                    // still processed.
                    if (catalog == null)
                        continue;
                    // AutoAccept is turned off on the freshly opened catalog.
                    catalog.AutoAccept = false;
                    
                    CFO = new CatalogFileObject(catalog, catalogFile);              
                    if (CFO == null) 
                        continue;
                }

                // next, we read all the engineering items so we can merge
                StringCollection columns = new StringCollection();
                // The distinct select below uses only the class-name column.
                columns.Add(HelperUtils.PnPClassName);

                // The spec's engineering items table lists the part rows with their class name, so
                // a distinct select over it gives each class in the spec once.
                PnPTable table = SFO.PartsRepository.Database.Tables[HelperUtils.EngineeringItems];

                // collect all the pnpclasses in this engineering items table (unique)
                DataTable resultTable = table.SelectDistinct(columns, String.Empty, null);

                // One pass per distinct part class, and inside it one or two comparisons.
                foreach (DataRow dr in resultTable.Rows)
                {

                    if (PD != null & bPromptMessages)
                    {
                        // Spreads 100 percent over all catalog and class pairs. For example, 2
                        // catalogs with 5 classes each step by 10.
                        PD.ProgressIncrement = 100.0/(ReferencedCatalogs.Count * resultTable.Rows.Count);
                        PD.ProgressStep();
                    }

                    // Rows without a class name are skipped.
                    if (dr.IsNull(HelperUtils.PnPClassName)) continue;
                    if (String.IsNullOrEmpty(dr[HelperUtils.PnPClassName].ToString())) continue;

                    // Get some details about the part type:
                    try
                    {
                        // The comparisons below ignore case, so a class written in any letter case
                        // is treated the same.
                        string partFamily = dr[HelperUtils.PnPClassName].ToString();

                        // handle equipement and nozzles later...
                        if (String.Compare( HelperUtils.Equipment, partFamily, true) == 0 ||
                            String.Compare( HelperUtils.Nozzle, partFamily , true) == 0)
                            continue;

                        bool isValveClass = false;

                        // Valve classes get an extra comparison against the catalog's valve body
                        // table before the normal class comparison.
                        if (String.Compare(HelperUtils.Valve, partFamily, true) == 0)
                            isValveClass = true;

                        // Grab the part type from the catalog
                        PnPTable lookupTable = CFO.PipePartCatalog.GetPartTable(partFamily);
                        // Classes the catalog does not define are skipped.
                        if(lookupTable == null)
                            continue;


                        // next, we recover just the columns that are available in our file
                        StringCollection availableColumns = new StringCollection();
                        // Collects the catalog's column names for this class.
                        foreach (PnPColumn c in lookupTable.AllColumns)                      
                        {
                            availableColumns.Add(c.Name);
                        }
                    
                        // Match to the spec file
                        PnPTable specTable = SFO.PipePartSpecification.GetPartTable(partFamily);
                        // Classes the spec does not define are skipped.
                        if (specTable == null)
                            continue;
 
                        StringCollection specColumns = new StringCollection();
                        foreach (PnPColumn c in specTable.AllColumns)
                        {
                            specColumns.Add(c.Name);
                        }
                        
                        
                        // check for user output updates
                        Autodesk.ZenlaTro.PnPCommonUIMgdCs.SpecUpdateSettings AutoSpecUpdateSetting = Helper.GetSpecEditorUpdateSetting();

                        // When set, properties the user added are included in the columns that can
                        // be updated.
                        bool bUpdateUser = AutoSpecUpdateSetting.BeUpdateUserAddedProperty;

                        // Returns the properties configured for update for this class. Only these
                        // can be compared.
                        StringCollection sortColumns = AutoSpecUpdateSetting.getPartClassUpdateProps(partFamily, CFO.PartsRepository, bUpdateUser);
                        
                        // With user properties on, the catalog's valve body columns are added
                        // without duplicates. If the catalog has no valve body table, the whole
                        // class is skipped.
                        if (isValveClass && bUpdateUser)
                        {

                            //check catalog seperately
                            lookupTable = CFO.PipePartCatalog.GetPartTable(HelperUtils.ValveBody);
                            if ( lookupTable == null)
                                continue;
                            foreach(PnPColumn c in lookupTable.AllColumns)
                            {
                                   if(!availableColumns.Contains(c.Name))
                                       availableColumns.Add(c.Name);
                            }
                        }

                        // Compares only the columns found in all three places: the catalog, the
                        // update settings and the spec. For example, catalog {A,B,C}, settings
                        // {B,C,D} and spec {C,D} give {C}.
                        StringCollection lowerColumns = new StringCollection();
                        foreach (string c in availableColumns)
                        {
                            if (sortColumns.Contains(c) && specColumns.Contains(c))
                            {
                                lowerColumns.Add(c);
                            }
                        }

                        // Filled through ref by the selection calls below, then used as the
                        // catalog-side parts filter.
                        string sSourceOPCName = string.Empty;

                        PnPRowIdArray Ids = new PnPRowIdArray();

                        // For valves, the spec's body size ids are compared with the catalog's
                        // valve body table. The class itself is then compared again below.
                        if (isValveClass)
                        {
                            string strFilter = String.Empty;
                            // get the entire range of parts 
                            PnPRowIdArray rowIds = SFO.PipePartSpecification.SelectValveIdsByCatalogName(catalogName, ref strFilter, Ids, ref sSourceOPCName);

                            // The spec side is keyed by ValveBodyPartSizeId and the catalog side
                            // by SizeRecordId. In every source built here, the fourth argument is
                            // true for catalogs and false for the spec.
                            RepositoryPartsSource srcSpecValve = new RepositoryPartsSource(SFO.PipePartSpecification, partFamily, HelperUtils.ValveBodyPartSizeId, false, lowerColumns);

                            srcSpecValve.PartIds = rowIds;

                            RepositoryPartsSource srcCatValve = new RepositoryPartsSource(CFO.PipePartCatalog, HelperUtils.ValveBody, HelperUtils.SizeRecordId, true, lowerColumns);

                            srcCatValve.PartsFilter = strFilter;

                            PartsMerger pm = new PartsMerger(srcSpecValve, srcCatValve);
                            // The differences are kept with their merger, so the merge can happen
                            // after the user confirms.
                            ColumnValueDifference[] diffValve = pm.ComparePartsDeep();

                            differentParts.Add(pm, diffValve);


                            // Collect the catalog for the valve actuator mapping update.
                            if (sortColumns.Contains("DefaultOperator"))
                                CFOs.Add(CFO);
                        }
                        else
                        {
                            // For other classes, only spec parts of this class that came from this
                            // catalog are compared.
                            Ids = SFO.PipePartSpecification.SelectPartIdsByCatalogName(partFamily, catalogName, ref sSourceOPCName);
                        }

                        // Both sides are keyed by SizeRecordId for the class comparison, which
                        // runs for valves too.
                        RepositoryPartsSource specSource = new RepositoryPartsSource(SFO.PipePartSpecification, partFamily, HelperUtils.SizeRecordId, false, lowerColumns);
                        specSource.PartIds = Ids;

                        RepositoryPartsSource catSource = new RepositoryPartsSource(CFO.PipePartCatalog, partFamily, HelperUtils.SizeRecordId, true, lowerColumns);
                        catSource.PartsFilter = sSourceOPCName;

                        // The spec is source 1 and the catalog is source 2. Each difference's
                        // PartId1 is therefore a spec row id.
                        PartsMerger pmPart = new PartsMerger(specSource, catSource);
                        ColumnValueDifference[] diff = pmPart.ComparePartsDeep();

                        differentParts.Add(pmPart, diff);
                    }
                    catch { }

                }

                #region Determine acceptable updates
                // walk through Merger object to determine if we have updates we can accept
                foreach (KeyValuePair<PartsMerger, ColumnValueDifference[]> kvpMerger in differentParts)
                {
                    // Runs after every catalog over all differences so far. The Contains check
                    // keeps each spec row id once.
                    foreach (ColumnValueDifference cvd in kvpMerger.Value)
                    {
                        if (!updatedPartIds.Contains(cvd.PartId1))
                            updatedPartIds.Add(cvd.PartId1);
                    }
                }

                #endregion

                // a valve actuator mapping update is pending
                if (CFOs.Count > 0)
                    updatedPartIds.Insert(0, -1);

                // CFO is the catalog of the current loop pass; a catalog opened here just for
                // comparison is closed when the sync ends, while one already open in the editor stays open.
                if (!CatalogFileCollection.Contains(CFO.FileName))
                    openedCFOs.Add(CFO);
            } // end catalogs loop



            // Completes the progress only when prompting, because the batch caller drives its own
            // progress.
            if (bPromptMessages && PD != null)
                PD.ProgressStepComplete();

            // No differences means null. The notification created with null rows is the user's
            // only feedback.
            if (updatedPartIds.Count == 0)
            {
                retval = null;

                // Show the "no results" dialog.
                if(bPromptMessages)
                {
                    SpecUpdateNotification snd = new SpecUpdateNotification(null);
                    snd.Owner = this;
                    snd.ShowDialog();
                }

                // Catalogs opened here are closed on every return path after the loop.
                CloseOpenedCatalogs(openedCFOs);
                return retval;
            }

            #region Build filter for updated parts
            // Builds an OR filter on the PnPDatabase.PnPID column. For example, ids -1, 12 and 40
            // give "col = -1 OR col = 12 OR col = 40".
            bool first = true;
            String filter = string.Empty;

            // Generate our filter options
            foreach (int i in updatedPartIds)
            {
                
                if (!first)
                    filter += " OR ";
                first = false;

                filter += PnPDatabase.PnPID + " = " + i.ToString();
            }

            #endregion

            bool bUpdate = false;
            // When prompting, the user sees the matching spec rows plus operator rows and must
            // press OK. Batch runs always update.
            if (bPromptMessages)
            {
                ArrayList specialTypes = new ArrayList();
                // only care about operators
                specialTypes.Add(SpecialRowType.Operator);
                // show notification
                SpecUpdateNotification notification = new SpecUpdateNotification(SpecHelper.FetchSpecRows(SFO.FileName, SFO.PipePartSpecification, filter, specialTypes));
                notification.Owner = this;
                bool? result = notification.ShowDialog();
                if (result == true)
                {
                    bUpdate = true;
                }
            }
            else
            {
                bUpdate = true;
            }


            if (bUpdate)
            {
                #region Batch Update Families in Spec
                // for each of our differences items
                foreach (KeyValuePair<PartsMerger, ColumnValueDifference[]> kvpMerger in differentParts)
                {

                    // Each merger is merged with its own difference array.
                    PartsMerger pm = kvpMerger.Key;
                    ColumnValueDifference[] cvds = kvpMerger.Value;

                    try
                    {
                        // Targets PartSource1, the spec side, so catalog values are written into
                        // the spec rows.
                        pm.MergeDifferences(cvds, CompareTarget.PartSource1);
                    }
                    catch
                    {
                    }

                    // Any entry in differentParts makes the result true.
                    retval = true;


                }

                #endregion

                #region Batch Update Valve Actuator Mapping
                try
                {
                    // Returns at once unless some valve class collected a catalog for the
                    // DefaultOperator update.
                    UpdateValveActuatorAndMapping(SFO, CFOs);
                }
                catch
                {
                }
                #endregion
            }

            // Closes only catalogs that were not already open in the editor.
            CloseOpenedCatalogs(openedCFOs);
            return retval;
        }

        /// <summary>
        /// Closes the repository of each catalog in the list. The sync passes only catalogs it
        /// opened itself.
        /// </summary>
        private void CloseOpenedCatalogs(List<CatalogFileObject> cfos)
        {
            foreach (CatalogFileObject cfo in cfos)
                cfo.PartsRepository.Close();
        }

        /// <summary>
        /// For each valve body family in the spec's actuator map, deletes the spec's map rows and
        /// re-adds them from every given catalog. Actuator size parts the spec lacks are copied in,
        /// and each valve of the family then gets a valid actuator size.
        /// </summary>
        private void UpdateValveActuatorAndMapping(SpecFileObject SFO, List<CatalogFileObject> cfos)
        {
            if (SFO == null || cfos == null || cfos.Count <= 0)
                return;
            #region Update Valve Actuator Mapping table
            List<Guid> lstFamilyIds = new List<Guid>();

            // Always true after the guard above. The family ids come only from the spec's own map,
            // so catalog families the spec never mapped are not added.
            if (cfos.Count > 0)
            {
                ValveActuatorMapEntry[] valveActMap = SFO.PartsRepository.SelectValveActuatorMapEntries();
                foreach (ValveActuatorMapEntry entry in valveActMap)
                {
                    if (!lstFamilyIds.Contains(entry.ValveBodyFamilyId))
                        lstFamilyIds.Add(entry.ValveBodyFamilyId);
                }
            }

            // Keep the actuator mapping file to be consistant with the catalog update in valve actuator mapping level.
            foreach (Guid valveFamilyId in lstFamilyIds)
            {
                ValveActuatorMapEntry[] valveActMapSpec = SFO.PartsRepository.SelectValveActuatorMapEntries(valveFamilyId);
                
                // Clear the tables for the updated valve type.
                Part partActuatorMap = null;
                // ToSQLIdentifier and ToSQLLiteral quote the column and the Guid for the where
                // clause.
                string strApply = string.Format("{0}={1}", PnPDatabase.ToSQLIdentifier("ValvePartFamilyId"), PnPDatabase.ToSQLLiteral(valveFamilyId) );
                PartQueryResults queryAMap = SFO.PartsRepository.SelectParts("ValveActuatorMap", strApply);
                // Every existing map row for the family is deleted first, so the catalog rows
                // replace rather than add to the old mapping.
                while ((partActuatorMap = queryAMap.NextPart()) != null)
                    partActuatorMap.Delete();

                // Add the entries from where we found any
                foreach (CatalogFileObject cfo in cfos)
                {
                    // Rows come from every catalog that maps this family, so two catalogs can both
                    // add rows.
                    ValveActuatorMapEntry[] valveActMapCatalog = cfo.PartsRepository.SelectValveActuatorMapEntries(valveFamilyId);

                    if (valveActMapCatalog != null && valveActMapCatalog.Length > 0)
                    {
                        
                        foreach (ValveActuatorMapEntry entryCat in valveActMapCatalog)
                        {
                            
                            // The same size record id is looked up in the spec and in the catalog.
                            Part partActuatorSize = SFO.PartsRepository.FindPart(entryCat.ActuatorSizeRecordId);
                            Part partActuatorSizeCat = cfo.PartsRepository.FindPart(entryCat.ActuatorSizeRecordId);

                            // Copies a catalog actuator size the spec lacks, keeping its PartGuid
                            // so the map row's ActuatorPartSizeId points to it. CatalogId records
                            // which catalog it came from.
                            if (partActuatorSize == null && partActuatorSizeCat != null)
                            {
                                partActuatorSize = SFO.PipePartSpecification.NewPart(partActuatorSizeCat, partActuatorSizeCat.PartFamilyID, false);
                                partActuatorSize.PartGuid = partActuatorSizeCat.PartGuid;
                                // Spec-Catalog seperate multi-user support feature.
                                partActuatorSize["CatalogId"] = cfo.PartsRepository.Name;
                                SFO.PipePartSpecification.AddPart(partActuatorSize);
                            }

                            // A map row is added only when the catalog really holds the actuator
                            // part.
                            if (partActuatorSizeCat != null)
                            {
                                Part actuatorMapCat = SFO.PipePartSpecification.NewPart("ValveActuatorMap");
                                actuatorMapCat["ActuatorPartSizeId"] = partActuatorSizeCat.PartGuid;
                                actuatorMapCat["ValvePartFamilyId"] = valveFamilyId;
                                // The unit from NdFrom is stored for both ends of the diameter
                                // range.
                                actuatorMapCat["NominalUnit"] = entryCat.NdFrom.Units;
                                actuatorMapCat["ValveNominalDiameterFrom"] = entryCat.NdFrom.Value;
                                actuatorMapCat["ValveNominalDiameterTo"] = entryCat.NdTo.Value;
                                SFO.PipePartSpecification.AddPart(actuatorMapCat);
                            }
                        }
                    }
                }
#endregion

                #region Update valve actuator size recordID base on OD
                string strValveWhere = String.Format("{0}={1}", PnPDatabase.ToSQLIdentifier(HelperUtils.ValveBodyFamilyId), PnPDatabase.ToSQLLiteral(valveFamilyId));
                // Selects the spec's valves of this family so each can be checked against the
                // rebuilt map.
                PartQueryResults queryValves = SFO.PartsRepository.SelectParts(HelperUtils.Valve, strValveWhere);
                if (queryValves != null)
                {
                    // for each valve, we recover and update actuator size id information
                    Part valvePart = null;
                    while ((valvePart = queryValves.NextPart()) != null)
                    {
                        SetDefaultValveActuatorPartSizeId(valvePart, SFO);
                    }
                    // The query is disposed after every valve has been handled.
                    queryValves.Dispose();
                }
                #endregion
            }
        }

        /// <summary>
        /// Keeps the valve's actuator size if the map still allows it for the valve's nominal
        /// diameter. Otherwise it picks the first allowed size and copies that actuator's type,
        /// height and width onto the valve.
        /// </summary>
        private void SetDefaultValveActuatorPartSizeId(Part valvePart, SpecFileObject sfo)
        {
            if (valvePart == null || sfo == null)
                return;

            // new Guid throws FormatException if the stored value is not Guid text.
            Guid valveBodyFamilyId = new Guid(valvePart["ValveBodyFamilyId"].ToString());
            Guid defActuatorSizeId = new Guid(valvePart["ActuatorPartSizeId"].ToString());
            List<Guid> actuatorSizeIds = new List<Guid>();

            // a list of acceptable actuators for the selected od
            ValveActuatorMapEntry[] entries = sfo.PartsRepository.SelectValveActuatorMapEntries(valveBodyFamilyId );
            foreach (ValveActuatorMapEntry map in entries)
            {
                // Both bounds are inclusive. For example, a range 3 to 6 accepts diameters 3, 4
                // and 6.
                if (valvePart.NominalDiameter.CompareTo(map.NdFrom) >= 0)
                    if (valvePart.NominalDiameter.CompareTo(map.NdTo) <= 0)
                        actuatorSizeIds.Add(map.ActuatorSizeRecordId);
            }

            // With no matching map entry, the valve is left unchanged.
            if (actuatorSizeIds.Count > 0)
            {
                if (!actuatorSizeIds.Contains(defActuatorSizeId))
                {
                    // The first match in map order becomes the new default.
                    valvePart["ActuatorPartSizeId"] = actuatorSizeIds[0];

                    // Refresh most of the literal values in this context
                    string where;
                    where = String.Format("{0}={1}", PnPDatabase.ToSQLIdentifier(HelperUtils.SizeRecordId), PnPDatabase.ToSQLLiteral(actuatorSizeIds[0]));
                    PartQueryResults queryA = sfo.PartsRepository.SelectParts(HelperUtils.ValveActuator, where);
                    if (queryA != null)
                    {
                        // only one actuator with this part size record id
                        Part act = null;
                        // If several actuators share the size id, the last one read sets the
                        // values.
                        while ((act = queryA.NextPart()) != null)
                        {
                            valvePart["ActuatorType"] = act["ActuatorType"];
                            valvePart["ActuatorHeight"] = act["ActuatorHeight"];
                            valvePart["ActuatorWidth"] = act["ActuatorWidth"];
                        }

                        queryA.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Batch sync over spec files chosen by the user. Each spec is loaded, synced without
        /// prompts and sorted into updated or failed lists. A summary dialog is shown and every
        /// loaded spec is closed.
        /// </summary>
        private void HandleSynchronizeSpecsWithCatalogs()
        {
            try
            {
                // Open a file dialog to select a number of files
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = Properties.Resources.IDS_SPEC_FILE_FILTER;
                openFileDialog.FilterIndex = 1;
                openFileDialog.RestoreDirectory = true;
                openFileDialog.CheckFileExists = true;
                openFileDialog.Multiselect = true;

                // Cancelling the file dialog ends the operation before any spec is loaded.
                if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                // Obtain files to update, and sync with catalogs.
                string[] selectedFiles = openFileDialog.FileNames;
                Dictionary<String, SpecFileObject> specsToUpdate = new Dictionary<String, SpecFileObject>();

                // collect the spec files into a mini collection
                ProgressDialog pd = new ProgressDialog(ref m_CatalogManager);
                pd.Owner = this;
                pd.SetMainOperationText(Properties.Resources.IDS_SYNC_INITIALIZING);
                pd.Show();

                // Track specs that have been updated.
                StringCollection specsUpdated = new StringCollection();
                StringCollection specsPartialUpdated = new StringCollection();

                // Track specs that are not updated.
                StringCollection specsFailed = new StringCollection();

                foreach (string specFile in selectedFiles)
                {
                    try
                    {
                        // Non-spec files are skipped without being listed as failed.
                        if (!Helper.IsSpecFile(specFile))
                        {
                            continue;
                        }

                        // if the spec is already open in this dialog, we won't continue
                        if (SpecFileCollection.Contains(specFile))
                        {
                            // A spec already open in the editor is not loaded a second time and is
                            // listed as failed.
                            specsFailed.Add(specFile);
                            continue;
                        }

                        // if the file is read only, skip it...too complicated
                        if (IsFileReadOnly(specFile))
                        {
                            // Read-only files are listed as failed, since the sync writes to the
                            // spec.
                            specsFailed.Add(specFile);
                            continue;
                        }

                        // Opened fresh with AutoAccept on, unlike the single-spec path, which
                        // turns it off.
                        PipePartSpecification specLib = PipePartSpecification.OpenSpecification(specFile);
                        specLib.StringTable = DisplayNamesReader;
                        specLib.AutoAccept = true;
                        EditorCatalogFileReferences refs = new EditorCatalogFileReferences();  // Hold the references in this spec
                        // Loads the catalog references stored in the spec package, which the sync
                        // uses to find catalog files.
                        specLib.LoadXPackagePart(HelperUtils.CatReferences, HelperUtils.CatReferenceType, HelperUtils.CatReferenceUri, refs);

                        SpecFileObject SFO = new SpecFileObject(specLib, specFile);
                        SFO.CatalogFileReferences = refs;

                        // Keyed by file path. Any load error lands in the catch and lists the file
                        // as failed.
                        specsToUpdate.Add(specFile, SFO);
                    }
                    catch (Exception ex)
                    {
                        specsFailed.Add(specFile);
                        continue;
                    }
                } // end spec load


                // loop through our load specs looking for catalog files
                pd.SetMainOperationText(Properties.Resources.IDS_SYNC_PROGRESS);

                // Counts finished specs to drive the progress bar. For example, 4 specs step to
                // 25, 50, 75 and 100.
                double ipd = 0;

                foreach (KeyValuePair<string, SpecFileObject> kvp in specsToUpdate)
                {
                    
                    try
                    {
                        // call the routine for each object
                        bool? synchronized = SynchorizeSpecWithCatalogs(kvp.Value, false, pd);
                        // True is saved and counted as updated, null is counted as updated, and
                        // false is counted as failed.
                        if (synchronized == true)
                        {
                            // we need not only to update, but to SAVE the spec
                            specsUpdated.Add(kvp.Key);
                            kvp.Value.PipePartSpecification.AcceptChanges();
                        }
                        else if (synchronized == false)
                        {
                            specsFailed.Add(kvp.Key);
                        }
                        else
                        {
                            specsUpdated.Add(kvp.Key);   // no updates needed
                        }
                    }
                    catch { specsFailed.Add(kvp.Key); }

                    ipd++;
                    pd.ProgressStepTo(ipd * 100.0 / specsToUpdate.Count * 1.0);

                }

                pd.ProgressStepComplete();

                // The summary dialog receives all three lists.
                SynchronizationCompleteDialog scd = new SynchronizationCompleteDialog(specsUpdated, specsPartialUpdated, specsFailed);
                scd.Owner = this;
                scd.ShowDialog();

                // cleanup
                foreach (KeyValuePair<string, SpecFileObject> kvp in specsToUpdate)
                {
                    // Every spec loaded above is closed, whether or not it was synchronized.
                    kvp.Value.PartsRepository.Close();
                }
            }
            catch (Exception ex)
            {

            }

        }
        #endregion
    }
}
