/*
 * Handles the size-editing and saving actions of the catalog properties control. The General tab's
 * size list box and the Size tab's block size grid have add, duplicate and remove buttons. Adding
 * and duplicating go through HandleAddCopyToCatalog; removing takes rows out of the control and
 * then detaches their parts from the current part family wrapper, or from each selected wrapper
 * that holds them. Ribbon buttons raise SnC manager events, or open the component editor once
 * pending edits are saved. SaveToCatalog validates the file and the family and, for block
 * families, builds or updates the family DWG and preview image. It then commits the wrapper under
 * an undo mark with auto-accept switched off.
 */
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PartsRepository = Autodesk.ZenlaTro.PartsRepository;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Exception = Autodesk.AutoCAD.Runtime.Exception;
using Autodesk.AutoCAD.Interop;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for CatalogProperties.xaml
    /// </summary>
    public partial class CatalogProperties : UserControl
    {
        #region Tab-General
        /// <summary>
        /// Creates a brand-new size; HandleAddCopyToCatalog receives eNewCreated and is expected to
        /// add the row, which AddComponentSizeToListBox puts at the top.
        /// </summary>
        private void AddSizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleAddCopyToCatalog(AddedSizeType.eNewCreated);
        }
        /// <summary>
        /// Duplicates a size only when something is selected; both branches pass eCopyFromOther, so
        /// the copy lands right after the selected row.
        /// </summary>
        private void DuplicateSizeButton_Click(object sender, RoutedEventArgs e)
        {
            // With several rows selected, SelectedItems is checked; with one or none, SelectedItem
            // must be a SizeListItem, so an empty selection does nothing.
            if (this.SizeListBoxSelectedCount > 1)
            {
                if (ComponentSizeListBox.SelectedItems != null)
                {
                    this.HandleAddCopyToCatalog(AddedSizeType.eCopyFromOther);
                }

            }
            else
            {
                SizeListItem item = ComponentSizeListBox.SelectedItem as SizeListItem;
                if (item != null)
                {
                    this.HandleAddCopyToCatalog(AddedSizeType.eCopyFromOther);
                }
            }
        }

        /// <summary>
        /// Picks the index to select after a multi-row removal. The first argument is the list's
        /// SelectedIndex, the second the number of selected rows, the third the row count before
        /// removal. With 10 rows: 3 and 2 give 5 &lt; 10, returning 3; 8 and 2 give 10 == 10,
        /// returning 7; 9 and 3 give 12 &gt; 10, returning 6.
        /// </summary>
        private int CalcIndex(int selectindex, int selectedcount, int allcount)
        {
            if (selectindex + selectedcount < allcount)
                return selectindex;
            else if (selectindex + selectedcount == allcount)
                return selectindex - 1;
            else
                return selectindex - selectedcount;
        }

        /// <summary>
        /// Removes the selected sizes from the list box and then detaches their parts. The
        /// single-type path detaches from CurrentPartFamilyWrapper; the multi-type path looks in
        /// each wrapper of CurrentPartFamilyWrapperList and detaches only the parts that wrapper
        /// contains.
        /// </summary>
        private void RemoveSizeButton_Click(object sender, RoutedEventArgs e)
        {

            if (this.SizeListBoxSelectedCount > 1)
            {
                IList selectitem = ComponentSizeListBox.SelectedItems;
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.SingleType)
                {
                    if (selectitem != null)
                    {
                        if (m_CurrentPartList == null)
                            return;
                        // Snapshots m_CurrentPartList before the list box changes, so the parts
                        // detached at the end are the ones selected at click time, whatever the
                        // reselection below leads to.
                        PartsRepository.Part[] partarry = new PartsRepository.Part[m_CurrentPartList.Count];
                        m_CurrentPartList.CopyTo(partarry);
                        // The target index is computed before any row is removed, because
                        // CalcIndex needs the original selection and row counts.
                        int index = CalcIndex(ComponentSizeListBox.SelectedIndex, ComponentSizeListBox.SelectedItems.Count, ComponentSizeListBox.Items.Count);
                        // The selection handler is unhooked so the removals below do not run it
                        // once for each intermediate selection change.
                        ComponentSizeListBox.SelectionChanged -= this.ParamSizeListView_SelectChanged;
                        // Walks backwards because SelectedItems is a live collection that shrinks
                        // as each of its items leaves Items.
                        for (int i = selectitem.Count - 1; i >= 0; i--)
                        {
                            ComponentSizeListBox.Items.Remove(selectitem[i] as SizeListItem);
                        }
                        ComponentSizeListBox.SelectionChanged += this.ParamSizeListView_SelectChanged;
                        // If rows remain, selecting the CalcIndex result runs the rehooked handler
                        // once; if none remain, the current parts and port index are cleared and
                        // the size tab is redrawn empty.
                        if (ComponentSizeListBox.Items.Count > 0)
                        {
                            ComponentSizeListBox.SelectedIndex = index;
                        }
                        else
                        {
                            m_CurrentPartList = null;
                            m_showPortIndex = 0;
                            RefreshPartSizeTab();
                        }
                        // Detaching happens only after the UI is updated, using the snapshot taken
                        // earlier.
                        foreach (PartsRepository.Part part in partarry)
                        {
                            this.CurrentPartFamilyWrapper.DetachPart(part);
                        }
                    }

                }
                else
                {
                    if (selectitem != null)
                    {
                        if (m_CurrentPartList == null)
                            return;
                       
                        // Multi-family path: the same snapshot, index calculation and unhooked
                        // removal as above; only the detach step differs.
                        PartsRepository.Part[] partarry = new PartsRepository.Part[m_CurrentPartList.Count];
                        m_CurrentPartList.CopyTo(partarry);
                        int index = CalcIndex(ComponentSizeListBox.SelectedIndex, ComponentSizeListBox.SelectedItems.Count, ComponentSizeListBox.Items.Count);
                        ComponentSizeListBox.SelectionChanged -= this.ParamSizeListView_SelectChanged;
                        for (int i = selectitem.Count - 1; i >= 0; i--)
                        {
                            ComponentSizeListBox.Items.Remove(selectitem[i] as SizeListItem);
                        }
                        ComponentSizeListBox.SelectionChanged += this.ParamSizeListView_SelectChanged;
                        if (ComponentSizeListBox.Items.Count > 0)
                        {
                            ComponentSizeListBox.SelectedIndex = index;
                        }
                        else
                        {
                            m_CurrentPartList = null;
                            m_showPortIndex = 0;
                            RefreshPartSizeTab();
                        }
                        // A part belongs to one of the selected families, so each wrapper is asked
                        // whether it contains the part before it is detached.
                        foreach (PartFamilyWrapper PFWrapper in this.CurrentPartFamilyWrapperList)
                        {
                            foreach (PartsRepository.Part part in partarry)
                            {
                                if (PFWrapper.Parts.Contains(part))
                                {
                                    PFWrapper.DetachPart(part);
                                }
                            }
                        }
                    }
                }  
            }
            else
            {
                // Single-row removal: there is no CalcIndex here; the former position of the
                // removed row is reselected directly.
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.SingleType)
                {
                    SizeListItem item = ComponentSizeListBox.SelectedItem as SizeListItem;
                    if (item != null)
                    {
                        if (m_CurrentPart == null)
                            return;
                        // The part is captured before the row is removed, because setting
                        // SelectedIndex below can change m_CurrentPart through the selection
                        // handler.
                        PartsRepository.Part removePart = m_CurrentPart;
                        // Position of the removed row; after Remove, the same index refers to the
                        // row that followed it.
                        int nindex = ComponentSizeListBox.Items.IndexOf(item);
                        ComponentSizeListBox.Items.Remove(item);
                        if (ComponentSizeListBox.Items.Count > 0)
                        {
                            ComponentSizeListBox.SelectedIndex = nindex;
                        }
                        else
                        {
                            // Last row removed: no part stays current and the size tab is
                            // refreshed to its empty state.
                            m_CurrentPart = null;
                            m_showPortIndex = 0;
                            RefreshPartSizeTab();
                        }

                        this.CurrentPartFamilyWrapper.DetachPart(removePart);
                    }
                }
                else
                {
                    SizeListItem item = ComponentSizeListBox.SelectedItem as SizeListItem;
                    if (item != null)
                    {
                        if (m_CurrentPartList == null)
                            return;
                       
                        // Multi-family single-row removal still snapshots the whole current part
                        // list, since one visible row can stand for parts in several families.
                        PartsRepository.Part[] partarry = new PartsRepository.Part[m_CurrentPartList.Count];
                        m_CurrentPartList.CopyTo(partarry);
                        int nindex = ComponentSizeListBox.Items.IndexOf(item);
                        ComponentSizeListBox.Items.Remove(item);
                        if (ComponentSizeListBox.Items.Count > 0)
                        {
                            ComponentSizeListBox.SelectedIndex = nindex;
                        }
                        else
                        {
                            m_CurrentPartList = null;
                            m_showPortIndex = 0;
                            RefreshPartSizeTab();
                        }
                        // Detaches from each selected wrapper only the snapshot parts it actually
                        // contains.
                        foreach (PartFamilyWrapper PFWrapper in this.CurrentPartFamilyWrapperList)
                        {
                            foreach (PartsRepository.Part part in partarry)
                            {
                                if (PFWrapper.Parts.Contains(part))
                                {
                                    PFWrapper.DetachPart(part);
                                }
                            }
                        }
                    }
                }                  
            }
        }
        /// <summary>
        /// Adds the list-box row for a part that HandleAddCopyToCatalog has just created or copied.
        /// The row shows the undefined-size label until a size is set, and IsNew flags it as
        /// unsaved.
        /// </summary>
        private void AddComponentSizeToListBox(PartsRepository.Part part, AddedSizeType type)
        {
            //New create the item by part
            // Add the item to the top of the list.
            // and Set the current item to the item.
            if (type == AddedSizeType.eNewCreated)
            {
                string size = Properties.Resources.IDS_UNDEFINED;
                string id = part.PartGuid;
                SizeListItem newItem = new SizeListItem(size, id);

                newItem.IsNew = true;
                // New sizes go to the top and become selected, which loads the new part into the
                // editor.
                ComponentSizeListBox.Items.Insert(0, newItem);
                ComponentSizeListBox.SelectedIndex = 0;
            }
            //Duplicate the seleted item's part
            // and Set the current item to the item.
            else if (type == AddedSizeType.eCopyFromOther)
            {
                string size = Properties.Resources.IDS_UNDEFINED;
                string id = part.PartGuid;
                SizeListItem newItem = new SizeListItem(size, id);

                newItem.IsNew = true;
                // A copy is inserted right after the source row and selected; with the source at
                // index 2, the copy goes to 3 and index 3 becomes selected.
                int nIndex = ComponentSizeListBox.SelectedIndex;
                ComponentSizeListBox.Items.Insert(nIndex + 1, newItem);
                ComponentSizeListBox.SelectedIndex = nIndex + 1;
            }
        }
        #endregion
        #region Tab-Size

        /// <summary>
        /// Size-tab counterpart of AddSizeButton_Click; the new row is added to SizeListView.
        /// </summary>
        private void BlockAddSizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleAddCopyToCatalog(AddedSizeType.eNewCreated);
        }

        /// <summary>
        /// Duplicates only when a grid row is selected; with nothing selected the click is ignored.
        /// </summary>
        private void BlockDuplicateSizeButton_Click(object sender, RoutedEventArgs e)
        {
            
            SizeGridViewItem selectedItem = this.SizeListView.SelectedItem as SizeGridViewItem;

            if (selectedItem != null)
            {              
                this.HandleAddCopyToCatalog(AddedSizeType.eCopyFromOther);
            }
            
        }

        /// <summary>
        /// Grid version of the size removal, for a single family only: the selected rows are
        /// removed from SizeListView and their parts are detached from CurrentPartFamilyWrapper.
        /// </summary>
        private void BlockRemoveSizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Block_SizeListViewSelectedCount > 1)
            {
                IList selectitem = this.SizeListView.SelectedItems;
                if (selectitem != null)
                {
                    if (m_CurrentPartList == null)
                        return;
                    // Same snapshot, CalcIndex and unhook-while-removing order as the list-box
                    // removal, so the selection handler fires only once, on the final index.
                    PartsRepository.Part[] partarry = new PartsRepository.Part[m_CurrentPartList.Count];
                    m_CurrentPartList.CopyTo(partarry);
                    int index = CalcIndex(SizeListView.SelectedIndex, SizeListView.SelectedItems.Count, SizeListView.Items.Count);
                    this.SizeListView.SelectionChanged -= this.BlockSizeListView_SelectChanged;
                    // Backwards, because SelectedItems shrinks as rows are removed from Items.
                    for (int i = selectitem.Count - 1; i >= 0; i--)
                    {
                        this.SizeListView.Items.Remove(selectitem[i] as SizeGridViewItem);
                    }
                    this.SizeListView.SelectionChanged += this.BlockSizeListView_SelectChanged;
                    if (this.SizeListView.Items.Count > 0)
                    {
                        this.SizeListView.SelectedIndex = index;
                    }
                    else
                    {
                        m_CurrentPartList = null;
                        m_showPortIndex = 0;
                        RefreshPartSizeTab();
                    }
                    
                    foreach (PartsRepository.Part part in partarry)
                    {
                        this.CurrentPartFamilyWrapper.DetachPart(part);
                    }
                }
            }
            else
            {
                SizeGridViewItem item = this.SizeListView.SelectedItem as SizeGridViewItem;
                if (item != null)
                {
                    if (m_CurrentPart == null)
                        return;
                    // Captured before removal, since reselecting a row may change m_CurrentPart
                    // through BlockSizeListView_SelectChanged.
                    PartsRepository.Part removePart = m_CurrentPart;
                    int nindex = this.SizeListView.Items.IndexOf(item);
                    this.SizeListView.Items.Remove(item);
                    if (this.SizeListView.Items.Count > 0)
                    {
                        this.SizeListView.SelectedIndex = nindex;
                    }
                    else
                    {
                        // On the last row this branch only clears the current part and port index;
                        // the multi-row branch above also calls RefreshPartSizeTab.
                        m_CurrentPart = null;
                        m_showPortIndex = 0;
                    }

                    this.CurrentPartFamilyWrapper.DetachPart(removePart);
                }
            }
        }
        /// <summary>
        /// Adds a grid row for a block-family part. m_model starts false for both new and copied
        /// rows, so ValidateBlockInfo rejects saving until each such row gets a model.
        /// </summary>
        private void AddBlockSizeToSizeListView(PartsRepository.Part part, AddedSizeType type)
        {
            //New create the item by part
            // Add the item to the top of the grid.
            // and Set the current item to the item.
            bool m_model = false;
            if (type == AddedSizeType.eNewCreated)
            {

                string size = Properties.Resources.IDS_UNDEFINED;
                string guid = part.PartGuid;
                // A new row gets a BlockInfo with empty name, DWG path and preview path rather
                // than null.
                BlockInfo PartBlockInfo = new BlockInfo();
                PartBlockInfo.BlockName = string.Empty;
                PartBlockInfo.DWGPath = string.Empty;
                PartBlockInfo.PreviewImagePath = string.Empty;
                SizeGridViewItem newItem = this.CreateSizeGridViewItem(size, m_model, guid, PartBlockInfo);
                newItem.IsNew = true;
                this.SizeListView.Items.Insert(0, newItem);
                this.SizeListView.SelectedIndex = 0;
            }
            //Duplicate the seleted item's part
            // and Set the current item to the item.
            else if (type == AddedSizeType.eCopyFromOther)
            {
                // The copy sits right after the selected row, with a null BlockInfo, and becomes
                // the selection; with nothing selected no row is added.
                SizeGridViewItem selectedItem = this.SizeListView.SelectedItem as SizeGridViewItem;
                if (selectedItem != null)
                {
                    string size = Properties.Resources.IDS_UNDEFINED;
                    string guid = part.PartGuid;
                    SizeGridViewItem newItem = this.CreateSizeGridViewItem(size, m_model, guid, null);

                    newItem.IsNew = true;
                    int nIndex = this.SizeListView.SelectedIndex;
                    this.SizeListView.Items.Insert(nIndex + 1, newItem);
                    this.SizeListView.SelectedIndex = nIndex + 1;
                }
            }
        }
        /// <summary>
        /// Builds a grid row from its display size, model flag, part GUID and block details.
        /// </summary>
        private SizeGridViewItem CreateSizeGridViewItem(string size, bool model, string guid, BlockInfo blockInfo)
        {
            return new SizeGridViewItem
            {
                Model = model,
                Size = size,
                PartGuid = guid,
                BlockInformation = blockInfo
            };
        }
        #endregion
        
        #region SNC Event and Command

        #region Ribbon UI

        /// <summary>
        /// Asks the SnC manager listeners to expand the catalog property editing area.
        /// </summary>
        private void Btn_ModifyPropsClick(object sender, RoutedEventArgs e)
        {
            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(SnCEventType.EditCatalogPropertiesExpanded, new RootEventArgsData()));
        }
        /// <summary>
        /// Saves pending edits to the selected component before opening the component editor, and
        /// stops if that save reports false.
        /// </summary>
        private void Btn_CrtCompClick(object sender, RoutedEventArgs e)
        {
            // A family just created (its GUID matches NewCreatedFamilyID) goes through the save
            // handler for new or duplicated families; any other family goes through the general
            // modified-component handler.
            if (!string.IsNullOrEmpty(this.NewCreatedFamilyID) && this.CurrentPartFamilyWrapper.PartFamily.PartFamilyGUID == this.NewCreatedFamilyID)
            {
                if (!this.HandleSavingPreSelectedPipingCompModifiedForNewCreateOrDuplicate(false))
                    return;
            }
            else
            {
                if (this.HandleSavingPreSelectedPipingCompModified() == false)
                    return;
            }

            // The modal editor gets the manager by ref and the current catalog, and is owned by
            // the manager's main window so it stays on top of it.
            ComponentEditorDlg dlg = new ComponentEditorDlg(ref m_SnCManager);

            dlg.CompEditor.SetCatalog(this.CatalogFile);
            dlg.Owner = m_SnCManager.MainWindow;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Duplication is not done here; the DuplicateComponent event is raised for the manager's
        /// listeners.
        /// </summary>
        private void Btn_DupCompClick(object sender, RoutedEventArgs e)
        {
            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(SnCEventType.DuplicateComponent, new RootEventArgsData()));
        }

        /// <summary>
        /// Deletion is raised as a DeleteComponent event with empty root data; listeners do the
        /// work.
        /// </summary>
        private void Btn_DelCompClick(object sender, RoutedEventArgs e)
        {
            RootEventArgsData rootArgs = new RootEventArgsData(); 
            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(SnCEventType.DeleteComponent, rootArgs));
        }

        /// <summary>
        /// Enables the create-component command only while a catalog file is loaded.
        /// </summary>
        private  void CanCreateNewCompInvoked(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            if (this.CatalogFile != null)
                canExecute = true;
            e.CanExecute = canExecute;
        }

        /// <summary>
        /// Saves from the General tab. One family is saved with a refresh. With several selected,
        /// each wrapper in turn becomes current, with its first part as the current part (so each
        /// must hold at least one part), and is saved without a refresh. One combined refresh
        /// follows.
        /// </summary>
        private void GeneralTabeSaveToCatalogBtn_Click(object sender, RoutedEventArgs e)
        {
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.SingleType)
                this.SaveToCatalog(true);
            else
            {
                foreach(PartFamilyWrapper pFWrapper in this.CurrentPartFamilyWrapperList)
                {
                    this.CurrentPartFamilyWrapper = pFWrapper;
                    this.m_CurrentPart = this.CurrentPartFamilyWrapper.Parts[0];
                    this.SaveToCatalog(false);
                }
                // bNeedRecordRows is false while UpdateOldRecords is raised and set back to true
                // afterwards.
                this.bNeedRecordRows = false;
                m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.UpdateOldRecords, new RootEventArgsData()));
                // Re-finds the previously selected family node in the tree after the batch save.
                if (m_SelectedPartFamilyID != null)
                {
                    ObjectData selectNode = new ObjectData(null, m_SelectedPartFamilyID);
                    m_SnCManager.RaiseEvent(this,
                    new SpecAndCatalog_EventArgs(SnCEventType.FindNode, selectNode));
                }
                this.bNeedRecordRows = true;
                // The current wrapper and part are cleared afterwards, because the loop left the
                // last wrapper in the list as current.
                this.CurrentPartFamilyWrapper = null;
                this.m_CurrentPart = null;
            }
        }
        
        /// <summary>
        /// Size-tab save button; it runs the same steps as the General tab's save, including the
        /// multi-family loop and single combined refresh.
        /// </summary>
        private void SizeTabeSaveToCatalogBtn_Click(object sender, RoutedEventArgs e)
        {
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.SingleType)
                this.SaveToCatalog(true);
            else
            {
                foreach (PartFamilyWrapper pFWrapper in this.CurrentPartFamilyWrapperList)
                {
                    this.CurrentPartFamilyWrapper = pFWrapper;
                    this.m_CurrentPart = this.CurrentPartFamilyWrapper.Parts[0];
                    this.SaveToCatalog(false);
                }
                this.bNeedRecordRows = false;
                m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.UpdateOldRecords, new RootEventArgsData()));
                if (m_SelectedPartFamilyID != null)
                {
                    ObjectData selectNode = new ObjectData(null, m_SelectedPartFamilyID);
                    m_SnCManager.RaiseEvent(this,
                    new SpecAndCatalog_EventArgs(SnCEventType.FindNode, selectNode));
                }
                this.bNeedRecordRows = true;
                this.CurrentPartFamilyWrapper = null;
                this.m_CurrentPart = null;
            }     
        }

        /// <summary>
        /// Validates and commits the current family. It returns false with no catalog, a read-only
        /// catalog or data file, a failed wrapper check, a block family with rows lacking a model,
        /// failed DWG generation, or an exception during Update. bRefresh controls whether the
        /// catalog list view and old records are notified.
        /// </summary>
        private bool SaveToCatalog(bool bRefresh)
        {
            if (this.CatalogFile == null)
            {
                return false;
            }
            if (this.IsFileReadOnly(this.CatalogFile.FileName))
            {
                this.PromptCannotSave(this.CatalogFile.FileName);
                return false;
            }
            //check
            if (!CurrentPartFamilyWrapper.Check())
                return false;
            FamilyType type = CurrentPartFamilyWrapper.PartFamilyType;
            // Block families need every grid row to have Model set before anything else is done.
            if(type == FamilyType.BlockFamily)
            {
                if(!ValidateBlockInfo())
                {
                    MessageBox.Show(Properties.Resources.IDS_SAVETOCATALOG_PART_SIZES_NO_BLOCK);
                    return false;
                }               
            }
            bool bModified = false;
            bool bNew = CurrentPartFamilyWrapper.PartFamily.IsNewCreated;
            // An existing block family needs its DWG regenerated only if at least one grid row is
            // modified; the scan stops at the first one.
            if (!bNew && type == FamilyType.BlockFamily)
            {
                foreach (SizeGridViewItem item in this.SizeListView.Items)
                {
                    if (item.IsModified)
                    {
                        bModified = true;
                        break;
                    }
                }
            }
            if (type == FamilyType.BlockFamily && (bNew || bModified))
            {

                bool r = true;
                // A new family builds its DWG from scratch; a modified one updates only the
                // changed blocks.
                if (bNew)
                {
                    r = this.GenerateFamilyDwgAndImage(this.SizeListView.Items, true);
                }
                else if (bModified)
                {
                    r = this.GenerateFamilyDwgAndImage(this.SizeListView.Items, false);
                }
                if(!r)
                    return false;
            }

            bool ret = true;
            // Auto-accept is switched off for the update and restored in finally, even if Update
            // throws.
            bool autoAccept = CatalogFile.PartsRepository.AutoAccept;
            CatalogFile.PartsRepository.AutoAccept = false;
            // Opens an undo mark so the update can be undone as one step.
            CatalogFile.UndoRecorder.WriteStartMark("Update properties");
            try
            {
                CurrentPartFamilyWrapper.Update();
                // Once saved, a family stops counting as newly created or newly duplicated, so
                // later saves take the normal path in Btn_CrtCompClick.
                if (this.CurrentPartFamilyWrapper.PartFamily.PartFamilyGUID == this.NewCreatedFamilyID)
                    this.NewCreatedFamilyID = string.Empty;
                if (this.CurrentPartFamilyWrapper.PartFamily.PartFamilyGUID == this.NewDuplicatedFamilyID)
                    this.NewDuplicatedFamilyID = string.Empty;
                if (bRefresh)
                {
                    this.UpdateCurrentPartFamilyInCatalogListView();

                    m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.UpdateOldRecords, new RootEventArgsData()));
                }

            }
            catch (System.Exception)
            {
                ret = false;
            }
            finally
            {
                CatalogFile.PartsRepository.AutoAccept = autoAccept;
            }

            return ret;             
        }

        /// <summary>
        /// Shows an error box naming the read-only file; its text is built from the resource format
        /// string and the file name.
        /// </summary>
        private void PromptCannotSave(string FileName)
        {
            string caption = Properties.Resources.IDS_FILE_READ_ONLY;
            MessageBox.Show(string.Format(Properties.Resources.IDS_FILE_READ_ONLY_CANNOT_SAVE, FileName), caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        /// <summary>
        /// Reports read-only if either the catalog file or its companion data file (same path with
        /// the data-file extension) has the ReadOnly attribute; files that do not exist count as
        /// writable.
        /// </summary>
        private bool IsFileReadOnly(string FileName)
        {
            if (System.IO.File.Exists(FileName))
            {
                if ((System.IO.File.GetAttributes(FileName) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                {
                    return true;
                }
            }
            string data = System.IO.Path.ChangeExtension(FileName, PartsRepository.Specification.PipePartSpecification.DataFileExtension);
            if (System.IO.File.Exists(data))
            {
                if ((System.IO.File.GetAttributes(data) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                {
                    return true;
                }
            }            
            return false;
        }
        /// <summary>
        /// Returns false as soon as a grid row has Model false; an empty grid passes.
        /// </summary>
        private bool ValidateBlockInfo()
        {
            bool ret = true;
            foreach (SizeGridViewItem item in this.SizeListView.Items)
            {
                if (!item.Model)
                {
                    return false;
                }
            }
            return ret;
        }
        /// <summary>
        /// Writes the block-family DWG and preview image into the catalog's support folder and
        /// returns false only if the folder or the DWG cannot be obtained. Pipe families skip this
        /// and return true. Rows are read from SizeListView.Items.
        /// </summary>
        private bool GenerateFamilyDwgAndImage(ItemCollection items, bool bNewCreatFamilyDwg)
        {
            if (CurrentPartFamily.IsPipe)
                return true;
            string catalogfile = CurrentPartFamily.CatalogFile.FileName;
            string strSupportDirectory = string.Empty;
            // If the support directory cannot be found, the folder is created and the lookup is
            // repeated; failure at either step stops generation.
            if (!Helper.GetCatalogSupportDirectory(catalogfile, out strSupportDirectory))
            {
                if (!Helper.CreateCatalogSupportFolder(string.Empty, CurrentPartFamily.CatalogFile.FileName))
                {
                    return false;
                }
                if (!Helper.GetCatalogSupportDirectory(catalogfile, out strSupportDirectory))
                {
                    return false;
                }
            }
            string strFolder = strSupportDirectory + "\\"+"DWG";
            string strPreFolder = strSupportDirectory + "\\" + "200";
            if (!System.IO.Directory.Exists(strFolder))
                System.IO.Directory.CreateDirectory(strFolder);
            if (!System.IO.Directory.Exists(strPreFolder))
                System.IO.Directory.CreateDirectory(strPreFolder);
            // For example, the DWG goes to <support>\DWG\<familyGUID>.dwg and the image to
            // <support>\200\<PartType>_<familyGUID>_200.png.
            string dwgPath = strFolder + "\\" + CurrentPartFamily.PartFamilyGUID + ".dwg";
            string imgPath = strPreFolder + "\\" + CurrentPartFamily.PartType + "_" + CurrentPartFamily.PartFamilyGUID + "_200.png";
            // A missing DWG forces a full build even when the caller asked for an update.
            if (!System.IO.File.Exists(dwgPath))
                bNewCreatFamilyDwg = true;

            // Full build: a new database receives each row's block definition, copied from that
            // row's source DWG and linked to the row's part GUID. It is saved in the AC1021
            // format.
            if (bNewCreatFamilyDwg)
            {
                string previewImage = null;
                Database familyDatabase = new Database(true, true);
                foreach (SizeGridViewItem item in this.SizeListView.Items)
                {

                    BlockInfo bkinfo = item.BlockInformation;
                    // The first row with a non-empty preview path supplies the family image.
                    if (string.IsNullOrEmpty(previewImage) && !string.IsNullOrEmpty(bkinfo.PreviewImagePath))
                        previewImage = bkinfo.PreviewImagePath;
                    string strBlockName = bkinfo.BlockName;
                    string strBlockDwgPath = bkinfo.DWGPath;
                    CopyBlockDefination(strBlockDwgPath, strBlockName, familyDatabase, item.PartGuid);
                }
                familyDatabase.SaveAs(dwgPath, Autodesk.AutoCAD.DatabaseServices.DwgVersion.AC1021);
                familyDatabase.Dispose();
                // File.Exists is false for a null path, so with no preview path no image is
                // copied. File.Copy does not overwrite, so an existing image makes it throw; that
                // exception is printed and generation still returns true.
                if (System.IO.File.Exists(previewImage))
                {
                    try
                    {
                        System.IO.File.Copy(previewImage, imgPath);
                    }
                    catch (System.Exception e)
                    {
                        HelperUtils.PrintException(e, true);
                    }
                }
                // The content folder cache is cleared in the full-build branch only.
                Helper.ClearContentFoldersCache();
            }
            else
            {
                // Update path: the existing DWG is opened for exclusive read/write; if it cannot
                // be opened, the error is printed and false returned.
                Database familyDatabase = new Database(false, true);
                try
                {
                    familyDatabase.ReadDwgFile(dwgPath, FileOpenMode.OpenForReadAndWriteNoShare, true, null);
                }
                catch (Exception e)
                {
                    HelperUtils.PrintException(e, true);
                    return false;
                }
                int nNewUpdatedCount = 0;
                string previewImage = null;
                // Only rows flagged IsModified have their block definitions copied into the
                // existing database before it is saved in place.
                foreach (SizeGridViewItem item in this.SizeListView.Items)
                { 
                    if (item.IsModified)
                    {
                        nNewUpdatedCount++;
                        BlockInfo bkinfo = item.BlockInformation;
                        if (string.IsNullOrEmpty(previewImage) && !string.IsNullOrEmpty(bkinfo.PreviewImagePath))
                            previewImage = bkinfo.PreviewImagePath;
                        string strBlockName = bkinfo.BlockName;
                        string strBlockDwgPath = bkinfo.DWGPath;
                        CopyBlockDefination(strBlockDwgPath, strBlockName, familyDatabase, item.PartGuid);
                    }
                }
                familyDatabase.Save();
                familyDatabase.Dispose();
                if (System.IO.File.Exists(previewImage))
                {
                    try
                    {
                        // The preview display is cleared before the old image is deleted, and the
                        // new preview is copied over it; failures are printed and not returned.
                        if (System.IO.File.Exists(imgPath))
                        {
                            CleanPreviewDisplayImage();
                            System.IO.File.Delete(imgPath);
                        }
                        System.IO.File.Copy(previewImage, imgPath);
                    }
                    catch (System.Exception e)
                    {
                        HelperUtils.PrintException(e, true);
                    }
                }

            }

            return true;
        }

        /// <summary>
        /// Tells listeners that the family of m_CurrentPart was created or modified, so
        /// m_CurrentPart must not be null here.
        /// </summary>
        private void UpdateCurrentPartFamilyInCatalogListView()
        {
            ObjectData obj = new ObjectData("PartFamilyId", m_CurrentPart.PartFamilyID);
            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(SnCEventType.PartFamilyCreatedOrModified, obj));
        }

        //Make the item display in ComponentSizesListView change according to the same item.
        //Or remove the old item and insert the new item to the right place by "Modify" Button.
        private void UpdateComponentSizeListCurrentItemForNDEdit()
        {
            // The index is read before the checks; a negative value means nothing is selected.
            int index = ComponentSizeListBox.SelectedIndex;
            if (ComponentSizeListBox == null || index < 0 || this.CurrentPart == null)
                return;
            // Selected items are copied to a list first, because replacing rows below changes
            // SelectedItems while it would be iterated.
            if (this.SizeListBoxSelectedCount > 1)
            {
                List<SizeListItem> oldItems = new List<SizeListItem>();
                List<SizeListItem> newItems = new List<SizeListItem>();
                foreach (var obj in ComponentSizeListBox.SelectedItems)
                {
                    oldItems.Add(obj as SizeListItem);
                }
                foreach (var oldItem in oldItems)
                {
                    string guid = oldItem.PartGuid;
                    // Each row is looked up again, since earlier replacements may have shifted
                    // positions.
                    index = ComponentSizeListBox.Items.IndexOf(oldItem);
                    newItems.Add(this.RefreshComponentSizeListBoxItems(guid, oldItem, index));
                }
                // After all rows carry their new size text, the whole list is re-sorted and the
                // replacement rows are selected again.
                SortSize(ComponentSizeListBox.Items);
                foreach (var newItem in newItems)
                {
                    ComponentSizeListBox.SelectedItems.Add(newItem);
                }
            }
            else
            {
                SizeListItem oldItem = (SizeListItem)ComponentSizeListBox.SelectedItem;
                string guid = oldItem.PartGuid;
                oldItem = this.RefreshComponentSizeListBoxItems(guid, oldItem, index);
                SortSize(ComponentSizeListBox.Items);
                ComponentSizeListBox.SelectedItems.Add(oldItem);
            }
        }

        /// <summary>
        /// Builds a row with the part's current size from the wrapper. If the != test says it
        /// differs from the existing row, the old row is swapped out at the same index and the new
        /// one returned; otherwise the existing row is returned unchanged.
        /// </summary>
        private SizeListItem RefreshComponentSizeListBoxItems(string partGuid, SizeListItem item, int index)
        {
            SizeListItem newItem = new SizeListItem(this.CurrentPartFamilyWrapper.GetPartSize(partGuid), partGuid);
            if (newItem != item)
            {
                ComponentSizeListBox.Items.Remove(item);
                ComponentSizeListBox.Items.Insert(index, newItem);
                return newItem;
            }
            else
            {
                return item;
            }
        }

        /// <summary>
        /// Grid version: the selected row's Size is updated in place instead of being replaced,
        /// then the grid is re-sorted and the same row object reselected.
        /// </summary>
        private void UpdateBlockSizeListViewCurrentItemForNDEdit()
        {
            int index = SizeListView.SelectedIndex;
            if (SizeListView == null || index < 0 || this.CurrentPart == null)
                return;
            SizeGridViewItem oldItem = SizeListView.SelectedItem as SizeGridViewItem;

            string size = this.CurrentPartFamilyWrapper.GetPartSize(oldItem.PartGuid);
            oldItem.Size = size;
            //Sort
            SortSize(SizeListView.Items);
            SizeListView.SelectedItem = oldItem;
        }
        #endregion

        #endregion
    }
}
