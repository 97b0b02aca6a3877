/*
 * Hosts a catalog properties panel and a catalog browser inside one control, keeps them in step
 * with the currently open catalog file, and carries out catalog commands such as duplicate,
 * remove, copy, paste, undo, redo and export. Both child controls are built with the same shared
 * manager, and this control registers CatalogEditor_Handler with that manager, so most work
 * arrives as manager events that are switched on by type. Those events refresh the browser list,
 * the properties panel, the title or the row layout. Two static flags let the handler swallow a
 * selection change that it caused itself. The CatalogFile setter forwards to the properties panel,
 * so it only works after construction has created that panel.
 */
using System;
using System.Windows ;
using System.Windows.Controls ;
using System.Windows.Input;
using System.Collections ;
using System.Collections.Generic;
using System.Collections.Specialized ;
using System.Runtime.InteropServices;
using System.Windows.Documents;

using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// Interaction logic for CatalogEditor.xaml
    public partial class CatalogEditor : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shared manager passed in by reference. It is the source of every event handled here and
        /// supplies the owner window for each dialog this control opens.
        /// </summary>
        private SnCManager m_SnCManager = null ;
        private CatalogProperties m_CatalogProperties = null ;
        private CatalogBrowser m_CatalogParts = null;
        /// <summary>
        /// When set, the next ChangeCatalogListSelection event is ignored and the flag is cleared.
        /// Being static, it is shared by every CatalogEditor instance.
        /// </summary>
        private static bool m_rejectCatalogListSelectionChange = false;
        /// <summary>
        /// Works with the reject flag after a quantity edit. It asks a later selection-change event
        /// to select the previously selected part family again instead of repopulating the
        /// properties.
        /// </summary>
        private static bool m_resetCatalogListSelection = false;
        private CatalogFileObject m_CurCatalogFile = null ;
        /// <summary>
        /// The setter also hands the file to the properties panel. Code that writes
        /// m_CurCatalogFile directly, as the CatalogSelectionChange case does, leaves the panel
        /// holding its previous file.
        /// </summary>
        public CatalogFileObject CatalogFile
        {
            get { return m_CurCatalogFile; }
            set 
            { 
                m_CurCatalogFile = value; 
                // m_CatalogProperties is only created in ExtraInitializeComponent. Setting this
                // property earlier would throw a NullReferenceException.
                m_CatalogProperties.CatalogFile = m_CurCatalogFile ; 
            }
        }

        public CatalogEditor(ref SnCManager sncManager)
        {
            // Must run first because ExtraInitializeComponent places the child controls into the
            // XAML borders that InitializeComponent creates.
            InitializeComponent() ;
            ExtraInitializeComponent(ref sncManager);
        }

        /// <summary>
        /// Creates both child panels with the same manager, subscribes the event handler, and
        /// places the panels into their borders. Minimum row heights are set last because they are
        /// read from the children once those exist.
        /// </summary>
        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;
            m_CatalogProperties = new CatalogProperties(ref sncManager);
            m_CatalogParts = new CatalogBrowser(ref sncManager);

            m_SnCManager.AddHandler(new SpecAndCatalog_EventHandler(CatalogEditor_Handler));

            CatalogPropertiesBorder.Child = m_CatalogProperties;
            CatalogPartsBorder.Child = m_CatalogParts;

            SetMinimumHeight();
        }
        
        /// Delegate Methods
        public bool GetHelpHookupId(ref string helpId)
        {
            // A focused element anywhere under the browser border gives the fixed id
            // "CatalogBrowser". Otherwise the properties panel decides, and it may leave helpId
            // unchanged and return false.
            bool bFound = false;
            object o = PnPVisualTreeHelper.FindFocusedElement(CatalogPartsBorder) ;
            if (o != null)
            {
                bFound = true;
                helpId = "CatalogBrowser"  ;
            }
            else
            {
                bFound = m_CatalogProperties.GetHelpHookupId(ref helpId);
            }
            return bFound;
        }

        /// <summary>
        /// Central dispatcher for manager events. Any exception thrown inside a case is caught and
        /// discarded by the empty catch, so that event simply ends with no message shown.
        /// </summary>
        public void CatalogEditor_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            try
            {
                // Each case casts this payload to the type its event carries, such as ChevronData,
                // BooleanData or ObjectData. A payload of another type throws here and is silently
                // swallowed.
                RootEventArgsData rData = e.Data;
                SnCEventType eType = e.EventType;
                
                switch (eType)
                {
                    // handling event chevron click
                    // SnCEventType.TopCatalogEditorChevronClick
                    case SnCEventType.TopCatalogEditorChevronClick:
                        bool bTop = true;
                        bool bMinimize = ((ChevronData)rData).Minimize;
                        HandleChevronClick(bTop, bMinimize);
                        break;

                    // Refreshes the list without clearing filters, which also repopulates the
                    // properties, and then shows or hides the duplicate-component button according
                    // to the event's flag.
                    case SnCEventType.DuplicateComponents:
                        RefreshCatalogListView(false);
                        bool bEnable = ((BooleanData)rData).Flag ;
                        m_CatalogProperties.SetDupCompBtnVisibility(bEnable) ;
                        break;

                    case SnCEventType.BottomCatalogEditorChevronClick:
                        /// UNUSED , not sure what needs to be done here even with the view,
                        //  because it is controlled by the collapsed state
                        bool bMinimizeSize = ((ChevronData)rData).Minimize;
                        // Only the minimum row heights are recomputed here. The row heights
                        // themselves are left unchanged.
                        SetMinimumHeight();
                        break;

                    case SnCEventType.DialogSizeChanged:
                        // Treated as a bottom chevron with the payload's Minimize value. For
                        // example, Minimize true sets the parts row to Auto and disables the
                        // splitter.
                        bool bDialogTop = false;
                        bool bDialogMinimize = ((ChevronData)rData).Minimize;
                        HandleChevronClick(bDialogTop, bDialogMinimize);
                        SetMinimumHeight();
                        break;

                    case SnCEventType.ChangeCatalogListSelection:
                        // Consumes one pending rejection. The event that follows a forced
                        // reselection, or a quantity change, is dropped without any other work.
                        if (m_rejectCatalogListSelectionChange == true)
                        {
                            m_rejectCatalogListSelectionChange = false;
                            break;
                        }

                        string oldFamilyId = string.Empty;
                        // When the current family was newly created, the first non-null selected
                        // row's PartFamilyId is remembered as oldFamilyId. If nothing is selected,
                        // the whole event is dropped.
                        if (m_CatalogProperties.CurrentPartFamily != null && m_CatalogProperties.CurrentPartFamily.IsNewCreated == true)
                        {
                            ArrayList list = m_CatalogParts.GetSelectedList();
                            if (list == null || list.Count == 0)
                            {
                                break;
                            }
                            foreach (CatalogPartRow row in list)
                            {
                                if( null != row) 
                                {
                                    // Stops at the second non-null row, so only the first row's
                                    // family id is kept.
                                    if (!string.IsNullOrEmpty(oldFamilyId))
                                    {
                                        break;
                                    }
                                    oldFamilyId = row.PropertyValue("PartFamilyId").ToString();
                                }
                            }
                        }
                        // A result of false puts the list back on the current family's GUID and
                        // sets the reject flag, so the next selection-change event is ignored. A
                        // result of null or true falls through to the other branches.
                        bool? result = m_CatalogProperties.HandleSavingPreSelectedPipingCompModified();
                        if (result == false)
                        {
                            m_rejectCatalogListSelectionChange = true;
                            ArrayList arrayList = new ArrayList();
                            arrayList.Add(m_CatalogProperties.CurrentPartFamily.PartFamilyGUID);
                            m_CatalogParts.PartsList.SetSelectedItem("PartFamilyId", arrayList);
                        }
                        else if(m_resetCatalogListSelection == true && !string.IsNullOrEmpty(oldFamilyId) )
                        {
                            m_resetCatalogListSelection = false;
                            ArrayList arrayList = new ArrayList();
                            arrayList.Add(oldFamilyId);
                            m_CatalogParts.PartsList.SetSelectedItem("PartFamilyId", arrayList);
                        }
                        else
                        {
                            // update the Catalog Properties display
                            PopulatePropertiesList();
                        }
                        break;

                    case SnCEventType.CatalogListSelectionsRejected:
                        // The payload's O must be an ArrayList of string family ids. Only those
                        // families are refreshed in the list, and the properties panel is not
                        // repopulated.
                        ObjectData objectData = e.Data as ObjectData;
                        if (objectData != null)
                        {
                            ArrayList partIdsArray = objectData.O as ArrayList;
                            StringCollection stringCollection = new StringCollection();
                            foreach (string partId in partIdsArray)
                            {
                                stringCollection.Add(partId);
                            }
                            RefreshPartFamilies(stringCollection);
                        }
                        break;

                    case SnCEventType.RemovePartsFromCatalog:
			            // DeleteComponent below runs the same removal routine.
			            RemovePartsFromCatalog();
                        break;
			
                    // handling event CloseCatalog
                    case SnCEventType.CloseCatalog:
                        // Goes through the property so the properties panel is cleared as well,
                        // then refreshes the list with its filters cleared.
                        CatalogFile = null;
                        RefreshCatalogListView(true);
                        break;

                    case SnCEventType.MeasurementUnitsChanged:
                        // A null id makes RefreshPartFamily use the family of the properties
                        // panel's current part.
                        RefreshTitle();
                        RefreshPartFamily(null);
                        break;

                    // catalog editor commands come from the Main Menu
                    case SnCEventType.PrintCatalogParts:
                        // Printing is passed on by raising a PrintPartPreview event with the same
                        // payload.
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.PrintPartPreview, rData));
                        break;

                    // event remove parts
                    case SnCEventType.DeleteComponent:
				        RemovePartsFromCatalog();
                        break;

                    case SnCEventType.DuplicateComponent:
                        DuplicateDuplicateComponent();
                        break;

                    case SnCEventType.UnitChanged:
                        PopulatePropertiesList();
                        break;

                    case SnCEventType.UnitChangedText:
                        PopulatePortPropertiesToGrid();
                        break;

                    case SnCEventType.EditExpanderExpandCollapse:
                        // The flag is passed straight to the browser's collapse method.
                        BooleanData boolData_EditCatalogExp = (BooleanData)rData;
                        CollapseCatalogBrowserPanel(boolData_EditCatalogExp.Flag);					        
                        break;

                    case SnCEventType.EditCatalogPropertiesExpanded:
                        ModifyCatalogProperties();
                        break;

                    case SnCEventType.RefreshPropertiesPanel:
                        RefreshPopertiesList();
                        break;

                    case SnCEventType.PartFamilyCreatedOrModified:
                        // The payload's US tag tells the cases apart. "PartFamilyId" means an
                        // existing family was modified. "PartFamilyIdCreateEdit" means a new
                        // family was created, whose id is also recorded in NewCreatedFamilyID,
                        // which DuplicateDuplicateComponent later compares against. Any other tag,
                        // or an empty id, refreshes nothing.
                        ObjectData objData = e.Data as ObjectData;
                        if (objData != null)
                        {
                            {
                                string sPartFamilyIdNewlyCreated = null;
                                if (objData.US == "PartFamilyId")
                                {
                                    //Existing family modified
                                    sPartFamilyIdNewlyCreated = (string)objData.O;
                                }
                                else if(objData.US == "PartFamilyIdCreateEdit")
                                {
                                    //New family created
                                    sPartFamilyIdNewlyCreated = (string)objData.O;
                                    m_CatalogProperties.NewCreatedFamilyID = sPartFamilyIdNewlyCreated;
                                }

                                if (!string.IsNullOrEmpty(sPartFamilyIdNewlyCreated))
                                {
                                    RefreshPartFamily(sPartFamilyIdNewlyCreated);
                                }
                            }

                        }
                        break;

                    //Refresh the Catalog List when ApplyToSelected or ApplyToAll and CreateEdit is created
                    case SnCEventType.ApplyPropertiesOverSelection:
                        RefreshCatalogListView(false);
                        break;

                    case SnCEventType.UpdatePropertiesListView:
                        // The delete-component button receives focus before the save check runs.
                        m_CatalogProperties.Btn_DelComp.Focus();
                        bool? bValue = m_CatalogProperties.HandleSavingPreSelectedPipingCompModified();
                        // A result of false switches the file's stored edit unit the other way. If
                        // it is Metric it becomes Imperial, and otherwise it becomes Metric. The
                        // properties list is not repopulated in that case.
                        if (bValue == false)
                        {
                            Units units = Helper.GetEditUnit(CatalogFile.FileName);
                            Units units1 = units.Equals(Units.Metric) ? Units.Imperial : Units.Metric;
                            Helper.SetEditUnit(CatalogFile.FileName, units1);
                        }
					    else
						    PopulatePropertiesList();
                        break;

                    case SnCEventType.CatalogSelectionChange:
                        // Looks for the combo item whose Content equals the catalog name and whose
                        // ToolTip equals the file path, and selects it.
                        SCEditorComboBox cb = m_CatalogParts.CatalogToolPanel().ComboBox();
                        bool bFound = false;
                        foreach (ComboBoxItem item in cb.Items)
                        {
                            if (item.Content != null &&
                                item.ToolTip != null &&
                                item.Content.ToString() == m_CurCatalogFile.PipePartCatalog.Name &&
                                item.ToolTip.ToString() == m_CurCatalogFile.FileName)
                            {
                                cb.SelectedItem = item;
                                bFound = true;
                                break;
                            }
                        }
                        // With no matching item, the current file field is cleared without going
                        // through the property, the list is refreshed with filters cleared, and
                        // the combo is left with no selection.
                        if (!bFound)
                        {
                            m_CurCatalogFile = null;
                            RefreshCatalogListView(true);
                            cb.SelectedIndex = -1;
                        }
                        break;

                    // Both events refresh only the browser list, keeping its filters. The title
                    // and properties panel are not touched.
                    case SnCEventType.FilterType_CommonFilter:
                    case SnCEventType.CatalogChanged:
                        // removing the rows from repository during every dataview change is causing problems with calumn order.
                        // we do it here to workaround the problem.
                        m_CatalogParts.RefreshCatalogListView(m_CurCatalogFile, m_CatalogParts.FilterDictionary() ,false);
                        break;
                    case SnCEventType.QuantityColumnValueChanged:
                        // Sets both flags so that the selection changes which follow the refresh
                        // are handled by the reject and reset branches of
                        // ChangeCatalogListSelection.
                        m_rejectCatalogListSelectionChange = true;
                        m_resetCatalogListSelection = true;
                        RefreshCatalogListView(false);
                        break;
                    /// we need to prune the unsaved changes while rejecting the changes made to
                    /// the repository while closing the catalog in order to workaround problems
                    /// with rejecting changes to undoable operations on repository.
                    case SnCEventType.RejectRepositoryUnsavedChanges:
                        // Only a wrapper marked modified has its changes discarded. Afterwards the
                        // repository changes are rejected, and both the catalog file's modified
                        // flag and the wrapper's modified flag are cleared.
                        if ((m_CatalogProperties.CurrentPartFamilyWrapper != null) && (m_CatalogProperties.CurrentPartFamilyWrapper.IsModified == true))
                        {
                            m_CatalogProperties.CurrentPartFamilyWrapper.PartFamily.Repository.RejectChanges();
                            m_CatalogProperties.CurrentPartFamilyWrapper.PartFamily.CatalogFile.CatalogModified = false;
                            m_CatalogProperties.CurrentPartFamilyWrapper.IsModified = false;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Always discards pending edits to the current family first, even when CatalogObject is
        /// null. The combo item is located by ToolTip, which holds the file path. An item that
        /// exists but is not selected gets selected and the method returns without refreshing. An
        /// item that is already selected leads to a refresh with filters cleared. A missing item is
        /// inserted at the top and selected. Exceptions are swallowed.
        /// </summary>
        public void SetCatalog(ref CatalogFileObject CatalogObject)
        {
            // Here the RejectChanges() call may not be needed as they are rolledback automatically and the condition (IsModified) will be false.
            if ((m_CatalogProperties.CurrentPartFamilyWrapper != null) && (m_CatalogProperties.CurrentPartFamilyWrapper.IsModified == true))
            {
                m_CatalogProperties.CurrentPartFamilyWrapper.PartFamily.Repository.RejectChanges();
                m_CatalogProperties.CurrentPartFamilyWrapper.PartFamily.CatalogFile.CatalogModified = false;
                m_CatalogProperties.CurrentPartFamilyWrapper.IsModified = false;
            }

            try
            {
                if (CatalogObject == null)
                {
                    return;
                }
                // The new file reaches the properties panel before any of the early returns below.
                CatalogFile = CatalogObject;
                /// Find entry in dropdown
                bool bFound = false ;
                SCEditorComboBox cb = m_CatalogParts.CatalogToolPanel().ComboBox();
                foreach (ComboBoxItem item in cb.Items)
                {
                    if (item != null && item.ToolTip != null && item.ToolTip.ToString() == CatalogObject.FileName)
                    {
                        if (cb.SelectedItem != item)
                        {
                            cb.SelectedItem = item;
                            return;
                        }
                        else
                        {
                            bFound = true;
                            break;
                        }
                    }
                }

                if (bFound == false)
                {
                    // The ToolTip carries the file path. SetCatalog, RemoveCatalog and the
                    // CatalogSelectionChange case all match items by it.
                    ComboBoxItem newItem = new ComboBoxItem();
                    newItem.Content = CatalogObject.ToString();
                    newItem.ToolTip = CatalogObject.FileName;
                    int index = 0;
                    cb.Items.Insert(index, newItem);
                    cb.SelectedIndex = index;
                    return;
                }

                RefreshCatalogListView(true);
            }	
            catch
            {
            }
        }

        /// <summary>
        /// Removes the first combo item whose ToolTip equals the path. If items remain, index 0 is
        /// selected when that item has both content and a tooltip, and otherwise nothing is
        /// selected. CatalogFile itself is not changed here.
        /// </summary>
        public void RemoveCatalog(string CatalogPath)
        {
            try
            {
                ComboBoxItem itemToRemove = null;
                SCEditorComboBox cb = m_CatalogParts.CatalogToolPanel().ComboBox();

                // Find entry in dropdown box
                foreach (ComboBoxItem item in cb.Items)
                {
                    if (item != null && item.ToolTip != null && item.ToolTip.ToString() == CatalogPath)
                    {
                        itemToRemove = item ;
                        break ;
                    }
                }

                if (itemToRemove != null)
                {
                    cb.Items.Remove(itemToRemove);
                    if (cb.Items.Count > 0)
                    {
                        // Select first item if more items
                        ComboBoxItem first = cb.Items[0] as ComboBoxItem ;
                        if (first != null && first.Content != null && first.ToolTip != null)
                        {
                            cb.SelectedIndex = 0;
                        }
                        else
                        {
                            cb.SelectedIndex = -1;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public void Undo()
        {
            if (CatalogFile == null) return;

            // Undoes one recorded step and refreshes the list without clearing filters, which also
            // repopulates the properties.
            m_CurCatalogFile.UndoRecorder.Undo(1);
            RefreshCatalogListView();
        }

        public bool CanUndo()
        {
            if (CatalogFile == null) return false;
            // Returns false when no catalog is open, and otherwise reports whether the recorder's
            // undo stack has entries.
            return !m_CurCatalogFile.UndoRecorder.IsUndoStackEmpty;
        }

        public void Redo()
        {
            if (CatalogFile == null) return;

            // Redo is called without a count, then the list is refreshed the same way Undo does.
            m_CurCatalogFile.UndoRecorder.Redo();
            RefreshCatalogListView();
        }

        public bool CanRedo()
        {
            if (CatalogFile == null) return false;
            return !m_CurCatalogFile.UndoRecorder.IsRedoStackEmpty;
        }

        public string CurrentOpenCatalog()
        {
            // Returns the open file's path, or an empty string when none is open. CopyCatalogParts
            // stores this value as the clipboard owner.
            string strCatalog = string.Empty;
            if (m_CurCatalogFile != null)
            {
                strCatalog = m_CurCatalogFile.FileName ;
            }

            return strCatalog ;
        }       

        public ArrayList GetSelectedPartsToAddToSpec()
        {
            ArrayList PartsToAddToSpec = new ArrayList();
            // An empty list is returned when no catalog is open. Otherwise the selected row ids
            // are turned into transfer parts against the open catalog's repository.
            if (CatalogFile == null) return PartsToAddToSpec;
            PnPRowIdArray SelectedRowIds = GetSelectedPartRowIds();
            return Helper.GetTransferPartsFromPnPIds(SelectedRowIds, m_CurCatalogFile.PartsRepository);
        }
        /// <summary>
        /// Resolves each selected row id to a Part in the open catalog. Ids with no part are
        /// skipped. Any exception ends the loop and returns whatever was collected up to that
        /// point.
        /// </summary>
        public System.Collections.Generic.List<Part> GetSelectedParts()
        {            
            System.Collections.Generic.List<Part> selRowIdParts = new System.Collections.Generic.List<Part>();
            
            try
            {
                PnPRowIdArray SelectedRows = GetSelectedPartRowIds();
                if (SelectedRows == null)
                    return selRowIdParts;
                if (SelectedRows.Count == 0)
                    return selRowIdParts;

                           
                foreach (int rowId in SelectedRows)
                {
                    PnPDatabase dbase = m_CurCatalogFile.PartsRepository.Database;
                    Part part = m_CurCatalogFile.PartsRepository.FindPart(rowId);
                    if (part != null)
                    {
                        selRowIdParts.Add(part);
                    }
                }
                    
            }
            catch
            {
            }
            return selRowIdParts;        

        }

        /// <summary>
        /// Duplicating requires every selected row to share one PartFamilyId. A second distinct id
        /// ends the method silently. The long description and class name kept are those of the last
        /// non-null row. Pending edits must be saved first, then a name dialog is shown, and on OK
        /// the family is copied within the same file.
        /// </summary>
        public void DuplicateDuplicateComponent()
        {
            try
            {
            if (CatalogFile == null) return;

                ArrayList list = m_CatalogParts.GetSelectedList();
                if (list == null || list.Count == 0)
                {
                    return;
                }
                
                /// Check if one part family(PartFamilyId) is selected in all selected parts
                string partFamilyId = string.Empty;
                string partFamilyLongDesc = string.Empty;
                string partClassName = string.Empty;
                bool bMultiSelect = false;
                foreach (CatalogPartRow row in list)
                {
                    if(null != row) 
                    {
                        // The first non-null row fixes the family id. A row whose id is an empty
                        // string leaves it unset, so the next row's id is adopted instead.
                        if(string.IsNullOrEmpty(partFamilyId))
                        {
                            partFamilyId = row.PropertyValue("PartFamilyId").ToString();
                        }
                        else if (partFamilyId!=row.PropertyValue("PartFamilyId").ToString())
                        {
                            bMultiSelect = true;
                            break;
                        }
                        partFamilyLongDesc = row.PropertyValue(HelperUtils.PartFamilyLongDesc).ToString();
                        partClassName = row.ClassName();
                    }
                }
                if (bMultiSelect == true)   //Multiple family selection
                {
                    return;
                }                
                
                /// Without this, duplicating a piping component fails after a new empty productline is saved.
                /// When we create new part family, we need to handle the scenario where we don't call ApplyToAllFamiles/ApplyToSelectedItems 
                /// but select an existing family for duplication. In this  scenario, currently we are calling FeclarePropertyValues only during 
                /// ApplyToSelectedItems/ApplyToAllFamiles, so the newly created part family doesn't have proper properties set. Also when we call 
                /// duplicate function, we would have made some modifications to the newly created family. So when we try to fetch the selected part 
                /// family for duplication in CopyPartFamilyTo function, we fetch the modified family and issues occur.
                /// To handle this scenario, we would need to ensure that FeclarePropertyValues is called when we have a newly created part family.
                if (string.IsNullOrEmpty(m_CatalogProperties.NewCreatedFamilyID) == false && m_CatalogProperties.CurrentPartFamilyWrapper.PartFamily.PartFamilyGUID == m_CatalogProperties.NewCreatedFamilyID)
                {
                    // Returning false from this save handling aborts the duplication before the
                    // dialog appears.
                    if (m_CatalogProperties.HandleSavingPreSelectedPipingCompModifiedForNewCreateOrDuplicate(true) == false)
                    {
                        return;
                    }
                }
                else
                {
                    // A result of false from the save prompt aborts the duplication. A result of
                    // null or true continues.
                    bool? result = m_CatalogProperties.HandleSavingPreSelectedPipingCompModified();
                    if (result == false)
                    {
                        return;
                    }
                }
                //Only one part is selected, DuplicatePartFamily enabled
                DuplicatePartFamily dupform = new DuplicatePartFamily(partFamilyLongDesc);
                //Set the owner
                dupform.Owner = m_SnCManager.MainWindow;
                // The copy happens only when the dialog returns true. The name entered becomes the
                // new family's long description.
                bool? bValue = dupform.ShowDialog();
                if (bValue.Value)
                {
                    string NewPartFamilyId = CopyPartFamilyTo(m_CurCatalogFile, m_CurCatalogFile, partFamilyId, dupform.PartFamilyName);
                    if (string.IsNullOrEmpty(NewPartFamilyId) == false)
                    {
                        // Marking the file modified makes the next title refresh show "*". Only
                        // the new family's rows are refreshed in the list.
                        m_CurCatalogFile.CatalogModified = true;
                        RefreshPartFamily(NewPartFamilyId);
                        /// When duplicate a part family, if the newly duplicated family has some params with null values, as the dataview changes, the 
                        /// Ids will be re-reverted and hence the partFamily isn't ensured. So we need to store the newly duplicated PartFamilyID and 
                        /// handle the null params in the datagrid when the dataview comes back.
                        m_CatalogProperties.NewDuplicatedFamilyID = NewPartFamilyId;
                    }
                }
                
            }
            catch (Exception ex)
            {
                HelperUtils.PrintException(ex, true);
            }
        }

        /// <summary>
        /// Copys a given part family from one file to another
        /// </summary>
        /// <param name="srccat">Source File</param>
        /// <param name="dstcat">Target File</param>
        /// <param name="PartFamilyGUID">GUID for the Part Family to be duplicated</param>
        /// <param name="newLongDesc">(Optional) Updated long description for part family</param>
        /// <returns>New copy of part family's guid</returns>
        private string CopyPartFamilyTo(CatalogFileObject srccat, CatalogFileObject dstcat, string PartFamilyGUID, string newLongDesc)
        {
            // Filled by ClonePartsFamilyTo so that each cloned part's GUID maps to its source
            // part's GUID, as the block copy below relies on. Keys compare without regard to case.
            Dictionary<string, string> partIdMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Part [] clonedparts = srccat.PartsRepository.ClonePartsFamilyTo(PartFamilyGUID, dstcat.PartsRepository, partIdMap) ;

            bool hasBlocks = false;
            string PartType = string.Empty;
            string newPartFamilyId = string.Empty;

            // Each clone gets the new long description when one is given and is added to the
            // destination repository. Any part whose geometry domain is "BLK" marks the family as
            // block based.
            foreach (Part p in clonedparts)
            {
                if (!string.IsNullOrEmpty(newLongDesc))
                {                
                    p["PartFamilyLongDesc"] = newLongDesc;
                }
                
                if (p.Geometry.Domain == "BLK")
                {
                    hasBlocks = true;
                }
                dstcat.PartsRepository.AddPart(p);
            }

            // The new family id and part type are read from the first cloned part, so the clone
            // must return at least one part.
            newPartFamilyId = clonedparts[0].PartFamilyID;
            PartType = clonedparts[0].PartType;

            // Valve bodies also carry ValveActuatorMap rows. Each source row is re-created against
            // the new family id, keeping its actuator size record, its nominal diameter range, and
            // the unit taken from the lower bound.
            if (clonedparts[0].PartType == HelperUtils.ValveBody)
            {
                ValveActuatorMapEntry[] sourceActEntries;
                sourceActEntries = srccat.PartsRepository.SelectValveActuatorMapEntries(new Guid(PartFamilyGUID));
                foreach (ValveActuatorMapEntry e in sourceActEntries)
                {
                    Part actuatorMapPart = dstcat.PartsRepository.NewPart("ValveActuatorMap");
                    actuatorMapPart["ActuatorPartSizeId"] = e.ActuatorSizeRecordId;
                    actuatorMapPart["ValvePartFamilyId"] = new Guid(newPartFamilyId);
                    actuatorMapPart["NominalUnit"] = e.NdFrom.Units;
                    actuatorMapPart["ValveNominalDiameterFrom"] = e.NdFrom.Value;
                    actuatorMapPart["ValveNominalDiameterTo"] = e.NdTo.Value;
                    dstcat.PartsRepository.AddPart(actuatorMapPart);
                }
            }

            // For every block part, the block is copied from the source family under the mapped
            // source GUID to the destination family under the new GUID, then the destination is
            // accepted. Any failure here is ignored, and the cloned parts stay added.
            if (hasBlocks)
            {
                try
                {
                    using (var sourceFam = new BlockbasedPartFamily(srccat.PartsRepository, PartFamilyGUID, false))
                    {
                        using (var destFam = new BlockbasedPartFamily(dstcat.PartsRepository, newPartFamilyId, true))
                        {
                            foreach (Part p in clonedparts)
                            {
                                if (p.Geometry.Domain == "BLK")
                                {
                                    string pid = p.PartGuid;
                                    destFam[pid] = sourceFam[partIdMap[pid]];
                                }
                            }
                            destFam.Accept();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // The family image is copied through the content adapter registered for the first
                // part's geometry domain. A missing manager or adapter, or any exception, skips
                // the image copy.
                string dom = clonedparts[0].Geometry.Domain;
                if (!string.IsNullOrEmpty(dom))
                {
                    PnP3dContentMgd.PnP3dContentManager cm = PnP3dContentMgd.PnP3dContentManager.getContentManager();
                    if (cm != null)
                    {
                        PnP3dContentMgd.PnP3dContentAdapter adp = cm.findAdapterByContentDomain(dom);
                        if (adp != null)
                        {
                            adp.MakePartFamilyImageCopy(PartType, PartFamilyGUID, srccat.FileName, PartType, newPartFamilyId, dstcat.FileName);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            
            return newPartFamilyId;
        }

        /// <summary>
        /// Refreshes one family's rows in the list without repopulating properties. A null id falls
        /// back to the properties panel's current part, which must then be non-null.
        /// </summary>
        private void RefreshPartFamily(string familyId)
        {
            // refresh the list but don't repopulate the property list
            string id = familyId;
            if (id == null) 
            {
                id = m_CatalogProperties.CurrentPart.PartFamilyID;
            }
            m_CatalogParts.RefreshPartFamilyInCatalogListView(m_CurCatalogFile, m_CatalogParts.FilterDictionary(), id);
        }

        private void RefreshPartFamilies(StringCollection familyIds)
        {
            // Null or empty input does nothing, and no refresh call is made.
            if (familyIds == null || familyIds.Count == 0)
            {
                return;
            }

            // refresh the list but don't repopulate the property list
            m_CatalogParts.RefreshPartFamiliesInCatalogListView(m_CurCatalogFile, m_CatalogParts.FilterDictionary(), familyIds);
        }

        public ArrayList GetPrintElement(double Width, double Height)
        {
            return m_CatalogParts.GetPrintElement(Width, Height);
        }
        
        /// <summary>
        /// When bFilteredList is false no class list is passed, so the exporter writes every part
        /// class of the catalog. When it is true, classes, families and row ids are gathered from the
        /// rows shown in the list. Row ids are gathered only for rows that have no quantity column.
        /// Export errors are shown in a message box, and the method then returns false.
        /// </summary>
        public bool GetCatalogDataExportElement(bool bFilteredList, string ExcelFileName)
        {
            if (CatalogFile == null)
            {
                return false;
            }

            // The export reads from the catalog's part catalog object, not from PartsRepository.
            PartsRepository.PartsRepository Catalog = m_CurCatalogFile.PipePartCatalog;
            // Build Classnames of the parts which will be exported
            System.Collections.Generic.Dictionary<string, StringCollection> classCollection = new System.Collections.Generic.Dictionary<string, StringCollection>();
            
            // get quantities too
            System.Collections.Generic.Dictionary<string, PnPRowIdArray> partCount = new System.Collections.Generic.Dictionary<string, PnPRowIdArray>();
            
            if (bFilteredList)
            {
                // Build the collections
                foreach (CatalogPartRow row in m_CatalogParts.GetAllListItems())
                {
                    // Rows without a family id or class name are left out. With two rows of family
                    // F1 and class C, carrying no Quantity column and row ids 5 and 7, the result
                    // is classCollection {C: [F1, F1]}, where the family is added once per row,
                    // and partCount {F1: [5, 7]}.
                    string pf = row.PropertyValueAsString(HelperUtils.PartFamilyId);
                    if (!string.IsNullOrEmpty(pf))
                    {
                        string cl = row.ClassName();
                        if (!string.IsNullOrEmpty(cl))
                        {
                            if (!classCollection.ContainsKey(cl))
                            {
                                classCollection.Add(cl, new StringCollection());
                            }
                            classCollection[cl].Add(pf);

                            // also save quantities
                            if (!row.Contains(HelperUtils.Quantity))
                            {
                                // Only positive row ids are recorded as counted parts.
                                int rid = row.RowId();
                                if (rid > 0)
                                {
                                    if (!partCount.ContainsKey(pf))
                                    {
                                        partCount.Add(pf, new PnPRowIdArray());
                                    }
                                    partCount[pf].AddLast(rid);
                                }
                            }
                        }
                    }
                }
            }

            try
            {
                // partCount is passed even for an unfiltered export, in which case it is empty.
                G2FormatExcelExporter.ExportToXlsFile(Catalog, ExcelFileName, false, false, bFilteredList ? classCollection : null, partCount);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
                return false;
            }
            return true;
        }

        public void ModifyCatalogProperties()
        {
            if (CatalogFile == null) return;

            // The dialog gets the open file and the manager by reference, along with the current
            // selection. After it closes only the title is refreshed, so a modified catalog shows
            // "*".
            EditPartsDlg dlg = new EditPartsDlg(ref m_CurCatalogFile, ref m_SnCManager, m_CatalogParts.GetSelectedList());
            //Set the owner
            dlg.Owner = m_SnCManager.MainWindow;
            dlg.ShowDialog();
            RefreshTitle();
        }
        
        public bool IsDuplicateSelectedPartFamilyActive()
        {
            // The decision is left to CatalogHelper, based on the browser's current selection.
            return CatalogHelper.CanDuplicateSelectedPartFamily(m_CatalogParts.GetSelectedList());
        }

        public PartFamilyMultiSelectType GetPartFamilyType()
        {
            return m_CatalogProperties.GetSelectedPartFamilyType();
        }

        public bool CanCopy()
        {
            return CanCopyCatalogParts();
        }
         /// <summary>
         /// Copy is possible only while the browser is visible and has at least one selected row.
         /// </summary>
         private bool CanCopyCatalogParts()
        {
            FocusManager.GetFocusedElement(m_CatalogParts);
            if (m_CatalogParts.Visibility == Visibility.Visible)
            {
                ArrayList selectedList = m_CatalogParts.GetSelectedList();
                if (selectedList == null)
                {
                    return false;
                }
                else
                {
                    if (selectedList.Count > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public void PerformCopy()
        {
            if (m_CatalogParts.Visibility == Visibility.Visible)
            {
                CopyCatalogParts();
            }
        }
        /// <summary>
        /// Puts the selected family ids and descriptions on the clipboard as a catalog-rows block
        /// that names the open file as its owner. Passing true asks the clipboard to keep the data
        /// after the application exits.
        /// </summary>
        private void CopyCatalogParts()
        {
            List<PartFamilyIdDesc> selectedPartFamilyIds = this.GetSelectedPartFamilyIds();
            
            if (selectedPartFamilyIds == null || selectedPartFamilyIds.Count == 0)
            {
                    return;
            }

            DataObject dataObject = new DataObject();
            ClipboardPartBlock partBlock = new ClipboardPartBlock();
            partBlock.BlockType = ClipboardPartBlock.PartBlockType.tCatalogRows;
            partBlock.DataContent = selectedPartFamilyIds;
            partBlock.OwnerName = CurrentOpenCatalog();
            dataObject.SetData(ClipboardPartBlock.Format.Name, partBlock);

            Clipboard.SetDataObject(dataObject, true);

        }
        public bool CanPaste()
        {
            return CanPasteCatalogRows();
        }

        /// <summary>
        /// Runs the same checks as PasteCatalogParts. There must be a visible browser, an open
        /// catalog, and a clipboard block of catalog rows whose content is a family list. The owner
        /// name must also resolve through CatalogFileCollection.
        /// </summary>
        bool CanPasteCatalogRows()
        {
            if (m_CatalogParts.Visibility != Visibility.Visible)
                return false;

            if (m_CurCatalogFile == null)
            {
                return false;
            }
            IDataObject pClipObj = Clipboard.GetDataObject();
            if (pClipObj == null)
            {
                return false;
            }
            if (!pClipObj.GetDataPresent(ClipboardPartBlock.Format.Name))
            {
                return false;
            }

            ClipboardPartBlock partBlock = pClipObj.GetData(ClipboardPartBlock.Format.Name) as ClipboardPartBlock;
            // Only a block of catalog rows, as paste takes, with its families and an open owner
            // catalog can be pasted.
            if (partBlock == null || partBlock.BlockType != ClipboardPartBlock.PartBlockType.tCatalogRows)
            {
                return false;
            }
            else
            {
                if (!(partBlock.DataContent is List<PartFamilyIdDesc>))
                {
                    return false;
                }
                CatalogFileObject ownerCatalog = CatalogFileCollection.GetCatalogFileObject(partBlock.OwnerName);
                if (ownerCatalog == null)
                {
                    return false;
                }
            }
            return true;
        }

        public void PerformPaste()
        {
            if (m_CatalogParts.Visibility == Visibility.Visible)
            {
                PasteCatalogParts();
            }
        }
        /// <summary>
        /// Copies every family on the clipboard from the owner catalog into the open catalog, which
        /// may be the same file. A family whose type and long description already exist in the
        /// target gets the resource copy suffix appended. All new families are refreshed together,
        /// and the last new id is stored as NewDuplicatedFamilyID. Exceptions are swallowed.
        /// </summary>
        private void PasteCatalogParts()
        {
            try
            {
                if (m_CurCatalogFile == null)
                {
                    return;
                }

                IDataObject pClipObj = Clipboard.GetDataObject();
                if (pClipObj == null)
                {
                    return;
                }
                if (!pClipObj.GetDataPresent(ClipboardPartBlock.Format.Name))
                {
                    return;
                }

                ClipboardPartBlock partBlock = pClipObj.GetData(ClipboardPartBlock.Format.Name) as ClipboardPartBlock;
                if (partBlock == null || partBlock.BlockType != ClipboardPartBlock.PartBlockType.tCatalogRows)
                {
                    return;
                }

                string ownerProductLine = partBlock.OwnerName;

                List<PartFamilyIdDesc> partFamilyList = partBlock.DataContent as List<PartFamilyIdDesc>;
                if (partFamilyList == null)
                {
                    return;
                }

                CatalogFileObject ownerCatalog = CatalogFileCollection.GetCatalogFileObject(ownerProductLine);
                if (ownerCatalog == null)
                {
                    return;
                }

                StringCollection newPartFamilyCollection = new StringCollection();
                foreach (PartFamilyIdDesc partData in partFamilyList)
                {
                    bool bExisting = false;
                    using (PartQueryResults existParts = m_CurCatalogFile.PartsRepository.SelectPartsByFamilyName(partData.PartType, partData.LongDescription))
                    {
                        // Any first result means a family with this type and long description
                        // already exists in the target.
                        bExisting = (existParts.NextPart() != null);
                    }
                    string longDesc = partData.LongDescription;
                    if (bExisting)
                    {
                        longDesc = String.Format("{0}{1}", partData.LongDescription, Properties.Resources.IDS_DUPLICATE_PARTFAMILY_COPY);
                    }
                    string newPartFamilyId = CopyPartFamilyTo(ownerCatalog, m_CurCatalogFile, partData.FamilyId, longDesc);
                    newPartFamilyCollection.Add(newPartFamilyId);
                }
                // An empty family list leaves the modified flag and the list untouched.
                if (newPartFamilyCollection.Count > 0)
                {
                    m_CurCatalogFile.CatalogModified = true;
                    string lastName = newPartFamilyCollection[newPartFamilyCollection.Count - 1];
                    RefreshPartFamilies(newPartFamilyCollection);
                    /// When duplicate a part family, if the newly duplicated family has some params with null values, as the dataview changes, the 
                    /// Ids will be re-reverted and hence the partFamily isn't ensured. So we need to store the newly duplicated PartFamilyID and 
                    /// handle the null params in the datagrid when the dataview comes back.
                    m_CatalogProperties.NewDuplicatedFamilyID = lastName;
                }
            }
            catch (Exception)
            {
            }
            return;
        }        
        /// <summary>
        /// Sets the two grid rows for the four chevron states. Collapsed panels use Auto height
        /// with the splitter disabled. Expanded panels use star sizes 4 and 5 with the splitter
        /// enabled. For example, 900 px of free height gives about 400 px to properties and 500 px
        /// to parts. A minimized bottom panel leaves the properties row height as it was.
        /// </summary>
        private void HandleChevronClick(bool bTop, bool bMinimized)
        {
            if (!bTop && bMinimized)     /// Bottom minimized
            {
                CatalogPartsRow.Height = new GridLength(1, GridUnitType.Auto);
                this.CatalogEditorGridSplitter.IsEnabled = false;
            }
            else if (!bTop && !bMinimized)  /// Bottom maximized
            {
                this.CatalogPropertiesRow.Height = new System.Windows.GridLength(4, GridUnitType.Star);
                this.CatalogPartsRow.Height = new System.Windows.GridLength(5, GridUnitType.Star);
                this.CatalogEditorGridSplitter.IsEnabled = true;
            }
            else if (bTop && bMinimized) /// Top minimized
            {
                SetMinimumHeight();
                this.CatalogPropertiesRow.Height = new GridLength(1, GridUnitType.Auto);
                this.CatalogEditorGridSplitter.IsEnabled = false;
            }
            else if (bTop && !bMinimized)   /// Top maximized
            {
                SetMinimumHeight();
                this.CatalogPropertiesRow.Height = new System.Windows.GridLength(4, GridUnitType.Star);
                this.CatalogPartsRow.Height = new System.Windows.GridLength(5, GridUnitType.Star);
                this.CatalogEditorGridSplitter.IsEnabled = true;
            }
        }

        /// <summary>
        /// Minimum row heights come from the child controls, so the rows never shrink below what
        /// each panel reports.
        /// </summary>
        private void SetMinimumHeight()
        {
            this.CatalogPartsRow.MinHeight = m_CatalogParts.GetMinimumHeight();
            this.CatalogPropertiesRow.MinHeight = m_CatalogProperties.GetMinimumHeight();
        }

        /// <summary>
        /// Default refresh: filters are kept and properties are repopulated.
        /// </summary>
        private void RefreshCatalogListView()
        {
            RefreshCatalogListView(false);
        }

        private void RefreshCatalogListView(bool bUpdateFilters)
        {
            RefreshCatalogListView(bUpdateFilters, true);
        }
        
        /// <summary>
        /// The steps run in this order: title, then properties, then optional filter clearing, then
        /// the list. FilterDictionary is read after ClearFilters, so a filter reset takes effect in
        /// this same refresh.
        /// </summary>
        private void RefreshCatalogListView(bool bUpdateFilters, bool bPopulateProperties)
        {
            // update title too
            RefreshTitle();

            if (bPopulateProperties == true)
            {
                // empty the properties list and fill it with common fields - only if selection has changed
                PopulatePropertiesList();
            }

            if (bUpdateFilters == true)            
            {
                m_CatalogParts.ClearFilters();
            }

            // starts a wait cursor: remember it is stopped in the dataview_viewselectionchange
            // suffice to say: it is stopped everywhere.
            m_CatalogParts.RefreshCatalogListView(m_CurCatalogFile, m_CatalogParts.FilterDictionary(), bUpdateFilters);
        }

        /// <summary>
        /// Without a catalog the plain editor title is shown. With one, the title is formatted with
        /// the file path, and "*" is appended while the catalog is marked modified.
        /// </summary>
        private void RefreshTitle()
        {
            string fmt = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_TITLE_CATALOG_EDITOR;
            if (m_CurCatalogFile != null)
            {
                fmt = String.Format(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_FRMT_CATALOG, m_CurCatalogFile.FileName);
                if (m_CurCatalogFile.CatalogModified)
                {
                    fmt += "*";
                }

            }

            CatalogName.Text = fmt;
        }

        /// <summary>
        /// Clears the properties panel, fills it from the browser's current selection, then updates
        /// the browser's buttons to match.
        /// </summary>
        private void PopulatePropertiesList()
        {
            // clear the list
            m_CatalogProperties.ClearPropertiesList();

            // get all selected parts
            ArrayList selList = m_CatalogParts.GetSelectedList();
            
            // and populate the list with it
            m_CatalogProperties.PopulatePropertiesList(selList);

            // lastly, update buttons
            m_CatalogParts.UpdateButtons();
        }

        private void RefreshPopertiesList()
        {
            // Requires a current family wrapper. Properties are regenerated, then the general and
            // part-size tabs are refreshed.
            m_CatalogProperties.CurrentPartFamilyWrapper.ReGenerateProperties();
            m_CatalogProperties.RefreshComponentGeneralPropertyTab();
            m_CatalogProperties.RefreshPartSizeTab();
        }

        private void PopulatePortPropertiesToGrid()
        {
            m_CatalogProperties.PopulatePortPropertiesToGrid();             
        }
        
        /// <summary>
        /// Walks up the BaseTable chain until it finds a table that covers every class name, either
        /// as itself or as a descendant, and returns that table's name. An empty ClassNames returns
        /// the starting table's name. Some ancestor must cover all of the names, or the walk runs
        /// past the top of the chain.
        /// </summary>
        private void FetchLowestCommonBaseClass(PnPTable Table, StringCollection ClassNames, ref string HCFClassName)
        {
            bool bAnyClassNotInTable = false;
            foreach (string ClassName in ClassNames)
            {
                if (!IsPartOfTable(Table, ClassName))
                {
                    bAnyClassNotInTable = true;
                    break;
                }
            }

            if (bAnyClassNotInTable)
            {
                Table = Table.BaseTable;
                FetchLowestCommonBaseClass(Table, ClassNames, ref HCFClassName);
            }
            else
            {
                HCFClassName = Table.Name;
            }
        }

        /// <summary>
        /// A class belongs to a table if it is the table itself, a direct derived table, or found
        /// recursively under a derived table. Derived tables are looked up in the open catalog's
        /// database.
        /// </summary>
        private bool IsPartOfTable(PnPTable Table, string ClassName)
        {
            if (Table.Name == ClassName)
                return true;
            if (Array.IndexOf(Table.DerivedTables, ClassName) >= 0)
                return true;
            foreach (string derivedTable in Table.DerivedTables)
            {
                if (IsPartOfTable(m_CurCatalogFile.PartsRepository.Database.Tables[derivedTable], ClassName))
                    return true;
            }

            return false;
        }

        private StringCollection GetSelectedClassNames()
        {
            ArrayList list = m_CatalogParts.GetSelectedList();
            // Returns null, not an empty collection, when no catalog is open.
            if (CatalogFile == null)
                return null;
            
            return Helper.GetSelectedClassNames(list);
        }

        private PnPRowIdArray GetSelectedPartRowIds()
        {
            ArrayList list = m_CatalogParts.GetSelectedList();
            // Returns null when no catalog is open, and GetSelectedParts treats that the same as
            // an empty selection.
            if (CatalogFile == null) return null;

            return Helper.GetSelectedPartIds(list, m_CurCatalogFile.PartsRepository);
        }

        private List<PartFamilyIdDesc> GetSelectedPartFamilyIds()
        {            
            ArrayList list = m_CatalogParts.GetSelectedList();
            // There is no catalog check here. The family ids come from the selected rows alone.
            return Helper.GetSelectedPartFamilyIds(list);
        }

        /// <summary>
        /// Deletes the selected parts as one undo group, with AutoAccept off during the loop and
        /// restored in finally. Each part is queried again by class and id before it is deleted.
        /// Valve bodies also have the ValveActuatorMap rows of their family deleted. Every selected
        /// part must be a CatalogPart, or the cast throws and is reported by the catch.
        /// </summary>
        void RemovePartsFromCatalog()
        {
            System.Collections.Generic.List<Part> selparts = GetSelectedParts();
            if (selparts == null)
                return;
            
            if (selparts.Count == 0)
                return;
            
            ProgressDialog dlg = null;
            if (selparts.Count > 10)
            {
            // The progress dialog appears only for more than 10 parts. Each part advances it by
            // 100 divided by the count, so 20 parts means steps of 5.
            dlg = new ProgressDialog(ref m_SnCManager, (100.0 / selparts.Count));
            dlg.SetMainOperationText(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_PROGRESS_DELETINGSELECTEDOBJECTS) ;
            dlg.Owner = m_SnCManager.MainWindow;
            dlg.Show(); 
            }

            bool bOrigAutoAccept = m_CurCatalogFile.PartsRepository.AutoAccept;
            m_CurCatalogFile.PartsRepository.AutoAccept = false;
            m_CurCatalogFile.UndoRecorder.WriteStartMark("Remove parts from catalog");
            Part curPart = null;
            try
            {
                foreach(CatalogPart part in selparts)
                {                  
                    if (dlg != null)
                    {
                        dlg.SetSubOperationText(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_PROGRESS_NOWDELETING + part[HelperUtils.PartSizeLongDesc]);
                        dlg.ProgressStep();
                    }

                    string sClassName = part[HelperUtils.PnPClassName].ToString();
                    string sPartId = part[PnPDatabase.PnPID].ToString();
                    
                    // Builds a filter that compares the id column named by PnPDatabase.PnPID with
                    // this part's id. For id 42, that is the column name followed by " = 42".
                    string sWhereClause = string.Format("{0} = {1}", PnPDatabase.PnPID, sPartId);

                    using (PartQueryResults qResults = m_CurCatalogFile.PartsRepository.SelectParts(sClassName, sWhereClause))
                    {
                        while ((curPart = qResults.NextPart()) != null)
                        {
                            if (curPart.PartType == HelperUtils.ValveBody)
                            {
                                Part actuatorMapPart = null;
                                // Matches actuator map rows by the valve's family GUID, so every
                                // map row of that family is deleted even when only one of its
                                // sizes is removed.
                                string sWhere = string.Format("{0}={1}", 
                                                PnPDatabase.ToSQLIdentifier("ValvePartFamilyId"), 
                                                PnPDatabase.ToSQLLiteral(new Guid(curPart.PartFamilyID)));
                                using (PartQueryResults actuatorResults = m_CurCatalogFile.PartsRepository.SelectParts("ValveActuatorMap", sWhere))
                                {
                                    while ((actuatorMapPart = actuatorResults.NextPart()) != null)
                                    {
                                        actuatorMapPart.Delete();
                                    }
                                }
                            }
                            curPart.Delete();
                            m_CurCatalogFile.CatalogModified = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperUtils.PrintException(ex, true);
            }
            finally
            {
                m_CurCatalogFile.PartsRepository.AutoAccept = bOrigAutoAccept;
            }

            if (dlg != null)
            {
                dlg.ProgressStepComplete();
            }
            // The properties panel drops its family wrapper, which may refer to deleted parts.
            // Only the browser list is refreshed afterwards, not the title.
            m_CatalogProperties.CurrentPartFamilyWrapper = null;
            //now diaply the list
            m_CatalogParts.RefreshCatalogListView(m_CurCatalogFile, m_CatalogParts.FilterDictionary(), false);
        }
        
        /// <summary>
        /// The border's child is the same CatalogBrowser instance that ExtraInitializeComponent
        /// stored in m_CatalogParts.
        /// </summary>
        private void CollapseCatalogBrowserPanel(bool flag)
        {
            ((CatalogBrowser)this.CatalogPartsBorder.Child).CollapseCatalogBrowserPanel(flag);            
        }
    }
}
