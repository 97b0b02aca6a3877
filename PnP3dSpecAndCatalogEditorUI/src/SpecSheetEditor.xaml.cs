/*
 * Provides the editing pane for one open specification sheet. It shows that sheet's rows in a
 * SpecListView inside CenterGrid and keeps the open spec in m_CurSpecFile, which only SetSpec
 * assigns to a spec; the combo box selection and other code paths only clear it. It talks to the
 * rest of the editor through the shared SnCManager: button clicks and combo choices are raised as
 * events, and events from other panes come back through SpecSheetEditor_Handler. Most edits follow
 * the same order: save the repository's AutoAccept flag, switch it off, write an undo start mark,
 * change the spec, set SpecModified, restore AutoAccept, then rebuild the rows with
 * RefreshSpecSheetListView. The file also copies and pastes part rows through the clipboard, adds
 * branch-table entries, and splits the sheet into page-sized grids for printing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections;

using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;

using System.Collections.Specialized;
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for SpecSheetEditor.xaml
    /// </summary>
    public partial class SpecSheetEditor : UserControl
    {
        /// <summary>
        /// Shared event hub for the editor. It is used to raise events, to receive them through
        /// SpecSheetEditor_Handler, and as the MainWindow owner for every dialog opened here.
        /// </summary>
        private SnCManager m_SnCManager = null;
        /// <summary>
        /// The spec being edited, or null when none is open. Handlers for ordering, aliases, title
        /// visibility, long-description styles and layout dereference it directly, so those events
        /// expect a spec to be open.
        /// </summary>
        private SpecFileObject m_CurSpecFile = null;
        /// <summary>
        /// Row view hosted in CenterGrid. Its current selection drives button state, copy, remove,
        /// notes and the edit events.
        /// </summary>
        private SpecListView m_SpecListView = null;
        /// <summary>
        /// Last flag received with CatalogPartsSelected. UpdateButtons enables AddToSpec only when
        /// this is true and a spec is open.
        /// </summary>
        private bool m_bCatalogRowSelected = false;

        #region Constructor 

        /// <summary>
        /// The manager is passed by ref, but it is only stored and handed on; this constructor
        /// never replaces the caller's reference.
        /// </summary>
        public SpecSheetEditor(ref SnCManager sncManager)
        {
            InitializeComponent();
            // Runs after InitializeComponent because it uses the XAML-named elements CenterGrid
            // and Chevron, which exist only after loading.
            ExtraInitialization(ref sncManager);
        }

        /// <summary>
        /// Wires the control to the manager and hosts the row view. It must run once: each call
        /// would register the handler again and add another SpecListView to CenterGrid.
        /// </summary>
        private void ExtraInitialization(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;

            // The list view gets the same manager, so its selection, double-click and context
            // events come back to this control through SpecSheetEditor_Handler.
            m_SpecListView = new SpecListView(ref sncManager);

            // From here on, every event raised through the manager, including ones this control
            // raises itself, is delivered to SpecSheetEditor_Handler.
            m_SnCManager.AddHandler(SpecSheetEditor_Handler);

            CenterGrid.Children.Add(m_SpecListView);

            // Chevron.Tag holds the collapsed state as a boxed bool: false means expanded.
            // Chevron_Click casts it to bool, so it has to be set before the first click.
            Chevron.Tag = false;

            // With no spec and no selection yet, this leaves all the buttons it manages disabled.
            UpdateButtons();
        }

        #endregion

        #region Bottom control bar events

        /// <summary>
        /// Exceptions from raising EditSelectedParts are swallowed here, so a failing listener
        /// leaves the click with no visible effect.
        /// </summary>
        private void EditParts_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HandleEditPartsClick();
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Toggles the pane. The first click collapses the center and bottom grids and turns the
        /// chevron 180 degrees; the next click restores both. The new state is then broadcast so
        /// other panes can react.
        /// </summary>
        private void Chevron_Click(object sender, RoutedEventArgs e)
        {
            if (!(bool)Chevron.Tag)
            {
                // ControlVisibility takes a hide flag, so true collapses the grids.
                ControlVisibility(true);
                Chevron.Tag = true;
                RotateChevron(180);
            }
            else
            {
                ControlVisibility(false);
                Chevron.Tag = false;
                RotateChevron(0);
            }
            
            // The payload carries Tag after the toggle: true means this pane is now collapsed.
            ChevronData data = new ChevronData((bool)Chevron.Tag);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.ChevronClick, data));
        }
       
        /// <summary>
        /// Handles two kinds of combo items. A spec item has the spec name as its Content and the
        /// file path as its ToolTip. A command item has a TextBlock as its Content, tagged
        /// "OpenSpec" or "NewSpec". A command raises its event and then puts the selection back on
        /// the item for the open spec. Choosing a spec only broadcasts its path.
        /// </summary>
        private void SpecComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strName = string.Empty;
            string strPath = string.Empty;
            ComboBoxItem item = SpecComboBox.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                TextBlock content = item.Content as TextBlock;
                if (content == null)
                {
                    // This branch assumes a spec item always has a ToolTip; the path read from it
                    // is what gets broadcast below.
                    strName = item.Content.ToString();
                    strPath = item.ToolTip.ToString();
                }
                else
                {
                    // The open and new commands carry an empty payload; the event type alone tells
                    // listeners what to do.
                    RootEventArgsData  data = new RootEventArgsData ();
                    
                    string type = content.Tag as string;
                    if (type == "OpenSpec")
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.OpenSpecFromList, data));
                    else if (type == "NewSpec")
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.NewSpecFromList, data));

                    // The selection is read again after raising because a listener may already
                    // have selected another item, for example by opening a spec through SetSpec.
                    // The selection is put back only if the command item is still selected.
                    if (SpecComboBox.SelectedItem == item)
                    {
                        foreach ( ComboBoxItem cItem in SpecComboBox.Items)
                        {
                            // Name and path must both match. The name is compared with
                            // PipePartSpecification.Name, while SetSpec fills Content with the
                            // spec object's ToString().
                            if ( m_CurSpecFile != null &&
                                 cItem.Content != null &&
                                 cItem.ToolTip != null &&
                                 cItem.Content.ToString () == m_CurSpecFile.PipePartSpecification.Name &&
                                 cItem.ToolTip.ToString () == m_CurSpecFile.FileName)
                            {
                                // Assigning SelectedItem raises SelectionChanged again, this time
                                // for a spec item, which takes the ChangeSpecSheet path below.
                                SpecComboBox.SelectedItem = cItem;
                                return;
                            }
                        }
                        // No item matches the open spec, so the pane is emptied. Setting the index
                        // to -1 re-enters this handler with no item, which clears and refreshes
                        // once more.
                        m_CurSpecFile = null;
                        RefreshSpecSheetListView();
                        SpecComboBox.SelectedIndex = -1;
                    }

                    return;
                }
            }

            // Reached when nothing is selected or the item has a blank name or path; the view is
            // cleared, not left showing the old spec.
            if (string.IsNullOrEmpty(strName) || string.IsNullOrEmpty(strPath))
            {
                m_CurSpecFile = null;
                RefreshSpecSheetListView();
                return;
            }
            
            // The spec is not switched here. The path is only broadcast, and m_CurSpecFile changes
            // only when SetSpec is called.
            StringData sData = new StringData(strPath);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.ChangeSpecSheet, sData));
        }
        #endregion

        #region Bottom of the screen buttons click events

        /// <summary>
        /// Raises AddPartInCatalog with an empty payload; this control takes no other action for
        /// the click.
        /// </summary>
        private void AddToSpec_Click(object sender, RoutedEventArgs e)
        {
            RootEventArgsData data = new RootEventArgsData ();
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.AddPartInCatalog, data));
        }

        /// <summary>
        /// The button and the RemovePartFromSpec event both lead to the same removal routine.
        /// </summary>
        private void RemoveFromSpec_Click(object sender, RoutedEventArgs e)
        {
            RemovePartFromSpec();
        }
      
        private void LayoutAndSettings_Click(object sender, RoutedEventArgs e)
        {
            OpenLayoutAndSettingsDialog();
        }

        private void FindInCatalog_Click(object sender, RoutedEventArgs e)
        {
            FindPartsInCatalog();
        }

        /// <summary>
        /// The button and the AddNotesToGroup event both open the notes dialog for the first
        /// selected row.
        /// </summary>
        private void AddNotesToGroup_Click(object sender, RoutedEventArgs e)
        {
            HandleAddNotesToGroup();
        }

	    #endregion

        #region SnCManager Communication

        /// <summary>
        /// Dispatches manager events by type. Each case casts e.Data to the payload type it
        /// expects, so a payload of the wrong class throws InvalidCastException out of this
        /// handler. Event types not listed here are ignored.
        /// </summary>
        private void SpecSheetEditor_Handler(object sender, Autodesk.ZenlaTro.PnP3dCustomControlLibrary.SpecAndCatalog_EventArgs e)
        {
            RootEventArgsData Data = e.Data;
            SnCEventType evtType = e.EventType;

            switch (evtType)
            {
                case SnCEventType.CatalogChevronClick:  
                    // Minimize is the catalog pane's state, not this pane's own chevron state.
                    bool bMinimize = ((ChevronData)Data).Minimize;
                    HandleChevronClick(bMinimize);
                    break;
                
                case SnCEventType.CatalogPartsSelected:
                    // The flag is kept because UpdateButtons can run later for other reasons and
                    // still needs the catalog state.
                    m_bCatalogRowSelected = ((BooleanData)Data).Flag;
                    UpdateButtons();
                    break;
                
                // Spec selection is read straight from the list view, so the event carries nothing
                // this case needs.
                case SnCEventType.SpecPartsSelected:
                    UpdateButtons();
                    break;
                
                case SnCEventType.SpecGridDoubleClick:
                    HandleSpecListViewDoubleClick();
                    break;
                
                case SnCEventType.ShowPartUsePriorityDialog:
                    // The row comes from the payload, not from the current selection, so the
                    // dialog opens for whichever row the sender named.
                    SpecSheetEditorRow sRow = ((SpecSheetEditorRowData)Data).Row;
                    OpenPartUsePriorityDialog(sRow);
                    break;
                
                case SnCEventType.AddNotesToGroup:
                    HandleAddNotesToGroup();
                    break;
                
                case SnCEventType.RemoveNotesFromGroup:
                    HandleRemoveNotesFromGroup();
                    break;
                
                case SnCEventType.RemovePartFromSpec:
                    RemovePartFromSpec();
                    break;
                
                case SnCEventType.ClassOrder_UpButton_Click:
                    // HandleClassOrderChange reads entries [0] and [1], so the collection must
                    // hold at least two strings.
                    StringCollection strList = ((StringCollectionData)Data).Data;
                    HandleClassOrderChange(strList, true);
                    break;
                
                case SnCEventType.ClassOrder_DownButton_Click:
                    StringCollection strList1 = ((StringCollectionData)Data).Data;
                    HandleClassOrderChange(strList1, false);
                    break;
                
                case SnCEventType.CategoryOrder_UpButton_Click:
                    // For category moves the payload is a single string naming the category.
                    string strCategory = ((StringData)Data).String;
                    HandleCategoryOrderChange(strCategory, true);
                    break;
                
                case SnCEventType.CategoryOrder_DownButton_Click:
                    string strCategory1 = ((StringData)Data).String;
                    HandleCategoryOrderChange(strCategory1, false);
                    break;
                
                case SnCEventType.AliasChange:
                    // Each key/value pair becomes one alias entry.
                    Dictionary<string, string> propDict = ((IncludePropertiesData)Data).PropertiesDict;
                    HandleAliasChange(propDict);
                    break;
                
                case SnCEventType.AliasReset:
                    // AliasReset removes the alias stored under this class name.
                    string strClass = ((StringData)Data).String;
                    HandleAliasReset(strClass);
                    break;
                
                case SnCEventType.ToggleShowClassNames:  
                     // strCategory and strCategory1 were declared in earlier cases and are reused,
                     // since all cases of a switch share one scope. ToggleShowClassNames always
                     // hides (adds to HiddenNames) and ToggleShowClassIdentifier always shows
                     // (removes); neither one flips the current state.
                     strCategory = ((StringData)Data).String;
                    HandleTitleVisibility(true, strCategory);
                    break;
                
                case SnCEventType.ToggleShowClassIdentifier:
                     strCategory1 = ((StringData)Data).String;
                    HandleTitleVisibility(false, strCategory1);
                    break;
                
                case SnCEventType.EditSpecDescription:
                    HandleEditSpecDesc();
                    break;
                
                case SnCEventType.SpecSheetModified:
                    // RefreshSpecSheetListView already updates the title first; RefreshTitle runs
                    // again after the rows are rebuilt.
                    RefreshSpecSheetListView();
                    RefreshTitle();
                    break;
                
                case SnCEventType.ShowDuplicatePartsInSpec:
                     // strClass is reused from the AliasReset case. UtilString is passed on as the
                     // catalog file name.
                     strClass = ((DoubleArrayListData)Data).UtilString;
                    ArrayList arrayList = ((DoubleArrayListData)Data).ArrayList1 ;
                    ArrayList arrayList1 = ((DoubleArrayListData)Data).ArrayList2 ;
                    // Long descriptions are not rebuilt here, and neither is the view.
                    HandleAddToSpecReaction(strClass,arrayList,arrayList1);
                    break;
                
                case SnCEventType.EditTheParts :
                    HandleEditPartsClick();
                    break;
                
                case SnCEventType.EditPartProperties :
                    HandleEditPropertiesClick();
                    break;
                
                case SnCEventType.EditOperatorAssignments :
                    HandleEditOperatorAssignmentsClick();
                    break;
                
                case SnCEventType.EditLayout  :
                    OpenLayoutAndSettingsDialog();
                    break;
                
                case SnCEventType.MigrationCompleted:
                    // Migration can change rows, so the view is rebuilt; the title is left as it
                    // is.
                    RefreshSpecSheetListView();
                    break;

                case SnCEventType.LevelStyle1Check:
                    // Style check for level 1, which is the part-family style. The answer is
                    // written into the payload object the raiser still holds, not returned.
                    IsStyleAvaiable(ref Data, m_CurSpecFile.PipePartSpecification.SpecSettings.LongDescPartFamilyStyle);
                    break;

                case SnCEventType.LevelStyle2Check:
                    // Level 2 is the part-size style. OpenLayoutAndSettingsDialog uses the
                    // opposite naming, with strLevel0 for size and strLevel1 for family.
                    IsStyleAvaiable(ref Data, m_CurSpecFile.PipePartSpecification.SpecSettings.LongDescPartSizeStyle);
                    break;
                case SnCEventType.ShowLayoutAndSettings:
                    OpenLayoutAndSettingsDialog();
                    break;
                
                case SnCEventType.EditLDStyle_LevelStyle1:
                    // Level 1 maps to the family style and the PartFamilyLongDesc property,
                    // matching the style checks above.
                    OpenEditLDStylesDialog(m_CurSpecFile.PipePartSpecification.SpecSettings.LongDescPartFamilyStyle, HelperUtils.PartFamilyLongDesc);
                    break;
               
                case SnCEventType.EditLDStyle_LevelStyle2:
                    OpenEditLDStylesDialog(m_CurSpecFile.PipePartSpecification.SpecSettings.LongDescPartSizeStyle, HelperUtils.PartSizeLongDesc);
                    break;
                
                case SnCEventType.GenerateLongDescription:   
                    // Regenerates size descriptions first, then family descriptions, using the
                    // styles currently stored in the spec settings, and then rebuilds the view
                    // once.
                    Helper.UpdateLongDescriptions(m_CurSpecFile.PartsRepository, m_CurSpecFile.PipePartSpecification.SpecSettings.LongDescPartSizeStyle, HelperUtils.PartSizeLongDesc);

                    Helper.UpdateLongDescriptions(m_CurSpecFile.PartsRepository, m_CurSpecFile.PipePartSpecification.SpecSettings.LongDescPartFamilyStyle, HelperUtils.PartFamilyLongDesc);
                    RefreshSpecSheetListView();
                    break;
                
                case SnCEventType.ViewMigrationErrorLog:
                    // The payload string is the full path of the migration log.
                    string LogFileName = ((StringData)Data).String;
                    ViewMigrationErrorLog(LogFileName);
                    break;
                
                case SnCEventType.ResolveMigrationError:
                    string u_LogFileName = ((StringData)Data).String;
                    // The log is renamed to its resolved name, not deleted.
                    RemoveMigrationErrorLog(u_LogFileName);
                    break;
            }
        }
	    #endregion

        #region Public methods

        /// <summary>
        /// Makes SpecObject the open spec and brings the combo box in line with it. The match uses
        /// the file path in the ToolTip, compared without regard to case. If the item exists but is
        /// not selected, selecting it raises ChangeSpecSheet through SelectionChanged. If it is
        /// already selected, the view is refreshed here. If no item exists, one is inserted at the
        /// top and selected.
        /// </summary>
        public void SetSpec(ref SpecFileObject SpecObject)
        {
            if(SpecObject == null)
            {
                // A null spec clears the view but leaves the combo box selection as it is.
                m_CurSpecFile = null;
                RefreshSpecSheetListView();
                return;
            }
            else
            {
                // Assigned before the combo box is touched, so the SelectionChanged path and any
                // refresh already see the new spec.
                m_CurSpecFile = SpecObject;
            }

            bool bFound = false;
            foreach (ComboBoxItem item in SpecComboBox.Items)
            {
                if (item.ToolTip != null && string.Compare(item.ToolTip.ToString(), SpecObject.FileName, true) == 0)
                {
                    // Only one matching item is considered: the loop leaves at the first match,
                    // either by returning or by breaking.
                    if (SpecComboBox.SelectedItem != item)
                    {
                        SpecComboBox.SelectedItem = item;
                        // Refresh handled in events
                        return;
                    }
                    else
                    {
                        bFound = true;
                    }

                    break;
                }
            }

            if (!bFound)
            {
                ComboBoxItem item = new ComboBoxItem();
                // The new item's Content is the spec's ToString() and its ToolTip is the file
                // name, the same pair the command-item branch compares later.
                item.Content = SpecObject.ToString();
                item.ToolTip = SpecObject.FileName;
                int pos = 0;
                // Position 0 places the newest spec first. Selecting it fires SelectionChanged,
                // which broadcasts ChangeSpecSheet with this path.
                SpecComboBox.Items.Insert(pos, item);
                SpecComboBox.SelectedIndex = pos;
            }
            else
            {
                // The item was already selected, so no selection event will fire; the refresh and
                // button update have to happen here.
                RefreshSpecSheetListView();
                UpdateButtons();
            }
        }

        /// <summary>
        /// Returns an empty string when no spec is open. PerformCopy stores this value as the
        /// clipboard block's owner, and PerformPaste later looks the source spec up by it.
        /// </summary>
        public string CurrentOpenSpec()
        {
            string fileName = string.Empty;
            if (m_CurSpecFile != null)
            {
                fileName = m_CurSpecFile.FileName;
            }
            return fileName;
        }

        /// <summary>
        /// Removes only the first item whose ToolTip equals SpecPath exactly. The comparison here
        /// is case-sensitive, unlike the one in SetSpec. m_CurSpecFile is not changed by this
        /// method.
        /// </summary>
        public void RemoveSpec(string SpecPath)
        {
            ComboBoxItem toBeRemoved = null; 
            foreach (ComboBoxItem item in SpecComboBox.Items)
            {
                if (item != null &&
                    item.ToolTip != null &&
                    item.ToolTip.ToString() == SpecPath)
                {
                    toBeRemoved = item;
                    break;
                }
            }

            if (toBeRemoved != null)
            {
                SpecComboBox.Items.Remove(toBeRemoved);
            }
        }

        /// <summary>
        /// Delegates to the spec's own recorder. Each open spec keeps its own undo history, and the
        /// call does nothing when no spec is open.
        /// </summary>
        public void Undo()
        {
            if(m_CurSpecFile == null)
            {
                return;
            }
            m_CurSpecFile.UndoRecorder.Undo();
        }

        /// <summary>
        /// False with no spec open; otherwise true while the recorder's undo stack holds anything.
        /// </summary>
        public bool CanUndo()
        {
            if (m_CurSpecFile == null)
            {
                return false;
            }
            return !m_CurSpecFile.UndoRecorder.IsUndoStackEmpty;
        }

        /// <summary>
        /// Mirrors Undo: does nothing without an open spec.
        /// </summary>
        public void Redo()
        {
            if (m_CurSpecFile == null)
            {
                return;
            }
            m_CurSpecFile.UndoRecorder.Redo();
        }

        /// <summary>
        /// Mirrors CanUndo for the redo stack.
        /// </summary>
        public bool CanRedo()
        {
            if (m_CurSpecFile == null)
            {
                return false;
            }
            return !m_CurSpecFile.UndoRecorder.IsRedoStackEmpty;
        }

        /// <summary>
        /// Puts every selected row, of any row type, on the clipboard in one ClipboardPartBlock
        /// under its custom format name, with the current spec file name as owner. Part data is not
        /// copied now; PerformPaste reads it from the owner spec when pasting.
        /// </summary>
        public void PerformCopy()
        {
            ArrayList list = m_SpecListView.GetSelectedRows ();
            if (list.Count <= 0)
            {
                return;
            }

            // ArrayList.ToArray(Type) throws InvalidCastException if any element is not a
            // SpecSheetEditorRow; the as-cast only changes the static type.
            SpecSheetEditorRow[] rows = list.ToArray(typeof(SpecSheetEditorRow)) as SpecSheetEditorRow[];
            if (rows == null)
            {
                return;
            }
            DataObject batchCopyParts = new DataObject();
            ClipboardPartBlock block = new ClipboardPartBlock();
            block.BlockType = ClipboardPartBlock.PartBlockType.tSpecSheetEditorRows;
            block.DataContent = rows;
            // An empty owner name is stored when no spec is open.
            block.OwnerName = CurrentOpenSpec();
            batchCopyParts.SetData(ClipboardPartBlock.Format.Name, block);
            // Passing true keeps the data on the system clipboard after the application exits, so
            // the block must be serializable for that to work.
            Clipboard.SetDataObject(batchCopyParts, true);

            return;

        }

        /// <summary>
        /// Copies the parts behind each clipboard part row from the owner spec into the open spec,
        /// along with their valve-actuator mappings. The editor argument resolves the owner name to
        /// a loaded spec; if that spec is no longer open, nothing is pasted. Every family gets a
        /// new family id in the target, so pasted parts never share a family with the source.
        /// </summary>
        public void PerformPaste( Window_SpecAndCatalogEditor editor)
        {
            IDataObject dataObj = Clipboard.GetDataObject();
            if (dataObj == null) return;
                    
            if(!dataObj.GetDataPresent(ClipboardPartBlock.Format.Name))
            {
                return;
            }
            ClipboardPartBlock block = dataObj.GetData(ClipboardPartBlock.Format.Name) as ClipboardPartBlock;
            // A missing block or a block of another type returns here.
            if (block == null || block.BlockType != ClipboardPartBlock.PartBlockType.tSpecSheetEditorRows) 
            {
                return;
            }

            SpecSheetEditorRow[] rows = block.DataContent as SpecSheetEditorRow[];
            if (rows == null)
            {
                return;
            }
            string sourceSpecName = block.OwnerName;
            // A null here, for example when the source spec has been closed since the copy, ends
            // the paste silently.
            SpecFileObject sourceSpecFile = editor.GetSpecFileObject(sourceSpecName);
            if (sourceSpecFile == null)
            {
                return;
            }

            SpecFileObject targetSpecFile = m_CurSpecFile;
            if (targetSpecFile == null)
            {
                return;
            }
            Part sourcePart = null;
            // Maps each source family id to the new id given in the target. The keys ignore case,
            // so two rows for one family receive the same new id. Example: rows with families F1,
            // F1 and F2 give F1→G1 on the first row, reuse G1 on the second, and create G2 on the
            // third.
            Dictionary<string, string> newPartFamilyIds = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            // AutoAccept is switched off for the whole paste and restored in finally. The start
            // mark groups the added parts under one undo label.
            bool isAutoAccept = targetSpecFile.PartsRepository.AutoAccept;
            targetSpecFile.PartsRepository.AutoAccept = false;
            targetSpecFile.UndoRecorder.WriteStartMark("Paste spec parts");
            try
            {
                foreach (SpecSheetEditorRow row in rows)
                {
                    // Separator and note rows carry no part family to copy.
                    if (row.SpecialRow != SpecialRowType.tPart)
                        continue;
                    string className = row.ClassName;
                    string partFamilyIdOrNameKeyString = row.PartFamilyId;
                    string newPartFamilyId = string.Empty;

                    if (!newPartFamilyIds.TryGetValue(partFamilyIdOrNameKeyString, out newPartFamilyId))
                    {
                        newPartFamilyId = Guid.NewGuid().ToString();
                        // The new id is stored before any parts are copied, so it is reused even
                        // if copying this family fails partway.
                        newPartFamilyIds[partFamilyIdOrNameKeyString] = newPartFamilyId;
                    }

                    // Keys are valve body family ids met while copying this row's parts; the bool
                    // values are never read.
                    Dictionary<Guid, bool> VABasedPartFmlyIdSet = new Dictionary<Guid, bool>();

                    // The family id must be a GUID string. Any other value makes new Guid throw,
                    // and the catch below ends the paste for every remaining row.
                    string sql = string.Format("{0} = {1}",
                        "PartFamilyId",
                        DataObjects.PnPDatabase.ToSQLLiteral(new Guid(partFamilyIdOrNameKeyString)));

                    PartQueryResults results = sourceSpecFile.PartsRepository.SelectParts(className, sql);
                    while ((sourcePart = results.NextPart()) != null)
                    {
                        // Each source part is cloned under the new family id and added to the
                        // target spec.
                        Part destPart = targetSpecFile.PipePartSpecification.NewPart(sourcePart, newPartFamilyId, true);
                        targetSpecFile.PipePartSpecification.AddPart(destPart);

                        // The class name is compared through CompareIdentifiers, not with ==, so
                        // its case does not have to match the Valve constant.
                        if (DataObjects.PnPDatabase.CompareIdentifiers(HelperUtils.Valve, className) == 0)
                        {
                            object oValveBody = sourcePart[HelperUtils.ValveBodyFamilyId];
                            // Parts whose body family column is null or DBNull are skipped for
                            // actuator handling.
                            if (oValveBody != null && !Convert.IsDBNull(oValveBody))
                            {
                                Guid valveBodyFmlyId = (Guid)oValveBody;
                                VABasedPartFmlyIdSet[valveBodyFmlyId] = false;
                            }
                        }
                    }
                    // Dispose is reached only when no exception occurred inside the loop above.
                    results.Dispose();

                    // Handle actuators.
                    foreach (System.Guid vaPartSet in VABasedPartFmlyIdSet.Keys)
                    {
                        // Entries for one valve body family: list A comes from the source spec and
                        // list B from the target spec.
                        ValveActuatorMapEntry[] vaEntryListA = sourceSpecFile.PartsRepository.SelectValveActuatorMapEntries(vaPartSet);
                        ValveActuatorMapEntry[] vaEntryListB = targetSpecFile.PartsRepository.SelectValveActuatorMapEntries(vaPartSet);

                        // Groups the target's entries by actuator size record, so each source
                        // entry only has to be checked against entries for the same actuator.
                        Dictionary<System.Guid, System.Collections.ArrayList> vaMapDictB = new Dictionary<Guid, System.Collections.ArrayList>();
                        foreach (ValveActuatorMapEntry vaEntry in vaEntryListB)
                        {
                            ArrayList vaEntryGroup = null;
                            if (!vaMapDictB.TryGetValue(vaEntry.ActuatorSizeRecordId, out vaEntryGroup))
                            {
                                vaEntryGroup = new ArrayList();
                                vaMapDictB[vaEntry.ActuatorSizeRecordId] = vaEntryGroup;
                            }
                            vaEntryGroup.Add(vaEntry);
                        }

                        foreach (ValveActuatorMapEntry vaEntryA in vaEntryListA)
                        {
                            Part actuatorPartA = sourceSpecFile.PartsRepository.FindPart(vaEntryA.ActuatorSizeRecordId);
                            // The actuator is looked up in the target by the source entry's record
                            // id.
                            Part actuatorPartB = targetSpecFile.PartsRepository.FindPart(vaEntryA.ActuatorSizeRecordId);

                            if (actuatorPartA != null && actuatorPartB == null)
                            {
                                // A missing actuator is copied with its own family id (not a new
                                // one) and its source PartGuid, so the map entries below still
                                // point at it.
                                actuatorPartB = targetSpecFile.PipePartSpecification.NewPart(actuatorPartA, actuatorPartA.PartFamilyID, false);
                                actuatorPartB.PartGuid = actuatorPartA.PartGuid;
                                targetSpecFile.PipePartSpecification.AddPart(actuatorPartB);
                            }

                            if (actuatorPartB != null)
                            {
                                ArrayList vaEntryGroupB = null;
                                bool newVaEntryRequired = true;
                                // Dictionary keys are Guids while PartGuid is parsed from a
                                // string. The same identity has to be expressed in both forms for
                                // the lookup to find existing entries.
                                if (vaMapDictB.TryGetValue(new Guid(actuatorPartB.PartGuid), out vaEntryGroupB))
                                {
                                    foreach (ValveActuatorMapEntry vaEntryB in vaEntryGroupB)
                                    {
                                        // A new map row is skipped only when an entry for this
                                        // actuator already covers exactly the same
                                        // nominal-diameter range: NdFrom and NdTo must both
                                        // compare equal.
                                        if (vaEntryB.NdFrom.CompareTo(vaEntryA.NdFrom) == 0)
                                        {
                                            if (vaEntryB.NdTo.CompareTo(vaEntryA.NdTo) == 0)
                                            {
                                                newVaEntryRequired = false;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (newVaEntryRequired)
                                {                                      
                                    // The new map row links the actuator size to the valve body
                                    // family and copies the diameter range and unit from the
                                    // source entry.
                                    Part newal = targetSpecFile.PipePartSpecification.NewPart("ValveActuatorMap");
                                    newal["ActuatorPartSizeId"] = actuatorPartB.PartGuid;
                                    newal["ValvePartFamilyId"] = vaPartSet;
                                    newal["NominalUnit"] = vaEntryA.NdFrom.Units;
                                    newal["ValveNominalDiameterFrom"] = vaEntryA.NdFrom.Value;
                                    newal["ValveNominalDiameterTo"] = vaEntryA.NdTo.Value;
                                    
                                    targetSpecFile.PipePartSpecification.AddPart(newal);
                                }
                            }
                        }
                    }
                 
                    // Set once per pasted row, even when the query found no parts.
                    targetSpecFile.SpecModified = true;
                }                    
            }
            catch (System.Exception ex)
            {
                // A failure prints the exception and stops processing rows. Parts already added
                // stay in the target.
                HelperUtils.PrintException(ex, true);
            }
            finally
            {
                targetSpecFile.PartsRepository.AutoAccept = isAutoAccept;
            }

            // The view is rebuilt even after a failure, so any partial paste is visible.
            RefreshSpecSheetListView();
        }

        /// <summary>
        /// Reports whether the first selected row may become a branch-table entry. It must be a
        /// part row in a spec, its class must be neither in the default branch filter nor a type of
        /// a disabled branch category, and no branch symbol may already use its family. If a part
        /// of the family is found, it must also have exactly two ports, at least one with a
        /// weld-capable end condition. Only the first selected row counts.
        /// </summary>
        public bool CanUseAsBranch()
        {
            bool bCanUseAsBranch = false;

            if (m_CurSpecFile != null)
            {
                ArrayList rowList = GetSelectedList();
                if (rowList.Count > 0)
                {
                    SpecSheetEditorRow row = rowList[0] as SpecSheetEditorRow;
                    if (row != null)
                    {
                        SpecialRowType spType = row.SpecialRow;
                        if (spType == SpecialRowType.tPart && 
                            BranchTableSetupHelper.DefaultBranchPartsFilter.Contains(row.ClassName) == false)
                        {
                            bool bReducerFittings = false;
                            foreach (string classname in SpecSheetEditorHelper.DisabledBranchFittingCategory)
                            {
                                // IsTypeOfPart checks the class against each disabled category, so
                                // subclasses of those categories are excluded as well.
                                if (m_CurSpecFile.PartsRepository.IsTypeOfPart(row.ClassName, classname))
                                {
                                    bReducerFittings = true;
                                    break;
                                }
                            }

                            if (bReducerFittings == false)
                            {
                                // When no part of the family is found, the port checks are skipped
                                // and the decision rests on the symbol check alone.
                                Part part = SpecSheetEditorHelper.GetFirstPartFromReposity(m_CurSpecFile.PartsRepository, row.ClassName, row.PartFamilyId);
                                
                                if (part != null)
                                {
                                    // Example: a fitting with three ports returns false here,
                                    // before the end conditions are looked at.
                                    if (part.Ports.Count != 2)
                                    {
                                        return bCanUseAsBranch;
                                    }

                                    bool bWeldedType = false;
                                    foreach (Port port in part.Ports)
                                    {
                                        if (SpecSheetEditorHelper.WeldCapableEndTypes.Contains(port.EndCondition))
                                        {
                                            bWeldedType = true;
                                            break;
                                        }
                                    }

                                    if (!bWeldedType)
                                    {
                                        return bCanUseAsBranch;
                                    }
                                }
                                
                                bool bSymbolExist = false;
                                // Lists the existing branch symbols; a family id already present
                                // means the row is already a branch entry.
                                foreach (BranchSymbolPartTypeFamilyIDRelation entry in BranchTableHelper.GetCachedSymbolFamilyDict(m_CurSpecFile.PipePartSpecification, false).Values)
                                {
                                    if (row.PartFamilyId == entry.PartFamilyID)
                                    {
                                        bSymbolExist = true;
                                        break;
                                    }
                                }

                                if (!bSymbolExist)
                                {
                                    bCanUseAsBranch = true;
                                }
                            }
                        }
                    }
                }
            }

            return bCanUseAsBranch;
        }

        /// <summary>
        /// Adds the first selected part row as a new branch-table entry by raising
        /// NewBranchTableEntry. Of the checks in CanUseAsBranch, only the part-row and
        /// existing-symbol checks are repeated here; class and port checks are left to the caller
        /// having consulted CanUseAsBranch.
        /// </summary>
        public void UseAsBranch ()
        {
            if (m_CurSpecFile == null)
            {
                return;
            }
            ArrayList rowList = GetSelectedList();
            if (rowList.Count <= 0)
            {
                return;
            }

            SpecSheetEditorRow row = rowList[0] as SpecSheetEditorRow;
            if (row == null)
            {
                return;
            }
            SpecialRowType spType = row.SpecialRow;
            if (spType != SpecialRowType.tPart)
            {
                return;
            }
            bool bSymbolExist = false;
            foreach (BranchSymbolPartTypeFamilyIDRelation entry in BranchTableHelper.GetCachedSymbolFamilyDict(m_CurSpecFile.PipePartSpecification, false).Values)
            {
                if (row.PartFamilyId == entry.PartFamilyID)
                {
                    bSymbolExist = true;
                    break;
                }
            }

            if (bSymbolExist)
            {
                return;
            }

            // A null result from the helper means no branch row could be built, and nothing is
            // raised.
            BranchSymbolRow inputRow = Helper.GetBranchSymbolRowFromSpecSheetEditorRow(row, m_CurSpecFile.PipePartSpecification);
            if (inputRow == null)
            {
                return;
            }

            BranchSymbolRowData data = new BranchSymbolRowData(new ArrayList () { inputRow });

            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.NewBranchTableEntry, data));

            // The selected index is saved before the refresh and applied again after it, so the
            // same position stays selected once the rows have been rebuilt.
            int row_cur = m_SpecListView.GetSelectedIndex();
            RefreshSpecSheetListView();
            
            m_SpecListView.SetSelectedIndex(row_cur);
        }

        /// <summary>
        /// Enables copy when the first selected row is a part row. PerformCopy still copies every
        /// selected row, whatever its type.
        /// </summary>
        public bool CanCopy()
        {
            ArrayList rowList = GetSelectedList();
            if (rowList.Count <= 0)
            {
                return false;
            }

            SpecSheetEditorRow row = rowList[0] as SpecSheetEditorRow;

            if (row == null)
            {
                return false;
            }

            if (row.SpecialRow != SpecialRowType.tPart)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks only that a spec is open and that the clipboard holds a spec-row block. It does
        /// not check that the owner spec is still loaded, so PerformPaste may still return without
        /// pasting.
        /// </summary>
        public bool CanPaste()
        {
            try
            {
                if (m_CurSpecFile == null)
                {
                    return false;
                }
                IDataObject dataObj = Clipboard.GetDataObject();
                if (dataObj == null) return false;

                if (!dataObj.GetDataPresent(ClipboardPartBlock.Format.Name))
                {
                    return false;
                }
                ClipboardPartBlock block = dataObj.GetData(ClipboardPartBlock.Format.Name) as ClipboardPartBlock;
                if (block != null && block.BlockType == ClipboardPartBlock.PartBlockType.tSpecSheetEditorRows)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        #endregion
        #region private methods

        /// <summary>
        /// Replaces any earlier transform, so the angle is absolute: 0 and 180 give the two fixed
        /// orientations. The rotation centre is the point (9, 9) in the chevron's own coordinates.
        /// </summary>
        private void RotateChevron(double Angle)
        {
            RotateTransform rotation = new RotateTransform(Angle, 9, 9);
            Chevron.RenderTransform = rotation;
        }

        /// <summary>
        /// Public, so a caller can collapse or show the grids without changing Chevron.Tag or the
        /// chevron's rotation. Collapsed also frees the layout space, unlike Hidden.
        /// </summary>
        public void ControlVisibility(bool bHide)
        {
            Visibility visibility = Visibility.Visible;
            if (bHide)
            {
                visibility = Visibility.Collapsed;
            }

            CenterGrid.Visibility = visibility;
            BottomGrid.Visibility = visibility;
        }

        /// <summary>
        /// Starts from everything disabled and turns buttons back on by selection. EditParts and
        /// FindInCatalog need exactly one selected part row; separators are not counted. Example:
        /// one part plus one class separator gives a part count of 1, so edit is on; the target
        /// count of 2 turns RemoveFromSpec on and leaves AddNotesToGroup off. AddToSpec and
        /// LayoutAndSettings also need an open spec.
        /// </summary>
        private void UpdateButtons()
        {
            DisableAllButtons();

            ArrayList specRows = new ArrayList();
            specRows.Add(SpecialRowType.tPart);
            bool bHasRows = (getFilteredListViewRowSelections(specRows).Count == 1);
            EditParts.IsEnabled = bHasRows;
            FindInCatalog.IsEnabled = bHasRows;

            // The same filter list is extended in place, so the second query counts part rows
            // together with class and empty separators.
            specRows.Add(SpecialRowType.tClassSeperator);
            specRows.Add(SpecialRowType.tEmptySeperator);
            ArrayList targetRows = getFilteredListViewRowSelections(specRows);

            if (targetRows.Count > 0)
            {
                // An empty-separator row alone also enables removal, although RemovePartFromSpec
                // filters on parts and class separators only.
                RemoveFromSpec.IsEnabled = true;
            }

            if (targetRows.Count == 1)
            {
                AddNotesToGroupButton.IsEnabled = true;
            }
            
            if (m_CurSpecFile != null)
            {
                AddToSpec.IsEnabled = m_bCatalogRowSelected;

                LayoutAndSettings.IsEnabled = true;
            }
        }

        /// <summary>
        /// LayoutAndSettings is included here so that it stays off whenever no spec is open.
        /// </summary>
        private void DisableAllButtons()
        {
            AddNotesToGroupButton.IsEnabled = false;
            LayoutAndSettings.IsEnabled = false;
            FindInCatalog.IsEnabled = false;
            DisableSpecButtons();
            DisableCatalogButtons();
        }

        private void DisableSpecButtons()
        {
            EditParts.IsEnabled = false;
            RemoveFromSpec.IsEnabled = false;
        }

        private void DisableCatalogButtons()
        {
            AddToSpec.IsEnabled = false;
        }

        /// <summary>
        /// Returns the selected rows whose SpecialRow value is in the filter. The filter holds
        /// boxed enum values, and ArrayList.Contains compares them with Equals, so the match is by
        /// value. Every selected item is cast to SpecSheetEditorRow by the foreach, so any other
        /// element type would throw.
        /// </summary>
        private ArrayList getFilteredListViewRowSelections (ArrayList IncludeFilter)
        {
            ArrayList selectedRows = m_SpecListView.GetSelectedRows();
            ArrayList list = new ArrayList();
            foreach (SpecSheetEditorRow row in selectedRows)
            {
                if (row != null &&
                    IncludeFilter.Contains(row.SpecialRow) == true)
                {
                    list.Add(row);
                }
            }
            return list;
        }

        /// <summary>
        /// Adds catalog parts to the open spec. m_CurSpecFile is passed by ref, so the helper can
        /// replace the field. Errors are printed rather than thrown. The view is not refreshed
        /// here.
        /// </summary>
        public void HandleAddToSpecReaction(
            string CatalogFileName,
            ArrayList CatalogParts,
            ArrayList OverridenProps)
        {
            try
            {
                Helper.AddCatalogPartsToSpec(ref m_CurSpecFile, CatalogParts, OverridenProps, CatalogFileName);
            }
            catch (System.Exception x)
            {
                HelperUtils.PrintException(x, true);
            }
        }
       
        /// <summary>
        /// Removes the parts behind the selected part and class-separator rows. A part row removes
        /// every part of its family; a separator row queries its class with no family filter.
        /// Progress is shown per row. Afterwards, if no BoltSet parts remain, all
        /// StandardBoltLength rows are deleted as well.
        /// </summary>
        private void RemovePartFromSpec()
        {
            ArrayList partTypeList = new ArrayList();
            partTypeList.Add(SpecialRowType.tPart);
            partTypeList.Add(SpecialRowType.tClassSeperator);

            ArrayList rows = getFilteredListViewRowSelections(partTypeList);
            if (rows == null || rows.Count <= 0)
            {
                return;
            }

            
            if (m_CurSpecFile == null)
            {
                return;
            }

            ProgressDialog dialog = new ProgressDialog();
            // Each row advances the bar by an equal share. Example: 4 rows give 25 per step,
            // reaching 100 after the last row.
            dialog.ProgressIncrement = (rows.Count > 0) ? (100.0 / rows.Count) : 0;
            dialog.Owner = m_SnCManager.MainWindow;
            dialog.SetMainOperationText(Properties.Resources.IDS_PROGRESS_REMOVINGFROMSPEC);
            dialog.Show();

            // AutoAccept is switched off for the row loop and restored in finally, under one undo
            // label.
            bool bAutoAccept = m_CurSpecFile.PartsRepository.AutoAccept;
            m_CurSpecFile.PartsRepository.AutoAccept = false;
            m_CurSpecFile.UndoRecorder.WriteStartMark("Remove parts from specification");

            try
            {
                foreach (SpecSheetEditorRow row in rows)
                {
                    bool bSeperatorProcessing = false;
                    if (row.SpecialRow == SpecialRowType.tClassSeperator)
                    {
                        bSeperatorProcessing = true;
                    }

                    string className = row.ClassName;
                    string partFamilyIdOrNameKeyString = row.PartFamilyId;
                    string longDesc = row.LongDesc;

                    dialog.SetSubOperationText(longDesc);
                    dialog.ProgressStep();

                    string sql = string.Empty;
                    // Separator rows leave sql empty, so only the class name limits their query.
                    if (bSeperatorProcessing == false)
                    {
                        sql = string.Format("{0} = {1}",
                            "PartFamilyId",
                            DataObjects.PnPDatabase.ToSQLLiteral(new Guid(partFamilyIdOrNameKeyString)));
                    }

                    PartQueryResults results = m_CurSpecFile.PartsRepository.SelectParts(className, sql);

                    // Uses ordinal == here, while PerformPaste compares the valve class with
                    // CompareIdentifiers.
                    bool isValveRemove = HelperUtils.Valve == className;

                    Part p = null;
                    List<Part> partList = new List<Part>();
                    // All matches are read into a list first, so removal starts only after the
                    // query has been fully walked.
                    while ((p = results.NextPart()) != null)
                    {                        
                        partList.Add(p);                        
                    }

                    if (partList.Count > 0)
                    {
                        if (isValveRemove)
                        {
                            DataObjects.PnPTable VAMapTable = m_CurSpecFile.PartsRepository.GetPartTable("ValveActuatorMap");

                            // Map entries for the valves are cleaned before the valve parts
                            // themselves are removed.
                            CleanValveActuatorMapTable(VAMapTable, partList);
                        }

                        Helper.RemovePartsFromSpec(ref m_CurSpecFile, partList);

                        // SpecModified is set only when a row actually matched parts.
                        m_CurSpecFile.SpecModified = true;
                    }

                    results.Dispose();
                }
            }
            catch (System.Exception e)
            {
                HelperUtils.PrintException(e, true);
            }
            finally
            {
                m_CurSpecFile.PartsRepository.AutoAccept = bAutoAccept;
            }

            // This cleanup runs after AutoAccept has been restored, and even when the loop above
            // failed. A single NextPart call is enough to learn whether any BoltSet part exists.
            PartQueryResults allBolts = m_CurSpecFile.PartsRepository.SelectParts("BoltSet", null);
            if (allBolts == null || allBolts.NextPart() == null)
            {
                DataObjects.PnPTable bLTable = m_CurSpecFile.PartsRepository.GetPartTable("StandardBoltLength");
                if (bLTable != null)
                {                    
                    // The cached rows are reloaded first so that Select sees the table's current
                    // contents before every row is deleted.
                    bLTable.RefreshCachedRows();
                    DataObjects.PnPRow[] dRowList = bLTable.Select();
                    foreach (DataObjects.PnPRow dRow in dRowList)
                    {
                        dRow.Delete();
                    }
                }
            }

            dialog.SetMainOperationText(Properties.Resources.IDS_PROGRES_REFRESHSPECVIEW);
            dialog.SetSubOperationText(string.Empty);
            // The bar is pushed to 100 before the slow refresh and closed once the rows are
            // rebuilt.
            dialog.ProgressStepTo(100.0);
            RefreshSpecSheetListView();
            dialog.ProgressStepComplete();
        }

        /// <summary>
        /// For each valve being removed, deletes the map rows that tie its valve body family to its
        /// actuator size. A valve with an empty body family is skipped.
        /// </summary>
        private void CleanValveActuatorMapTable(DataObjects.PnPTable VAMapTable, List <Part> valvePartsToRemove)
        {
            foreach (Part valvePart in valvePartsToRemove)
            {
                if (valvePart[HelperUtils.ValveBodyFamilyId] != null && !string.IsNullOrEmpty(
                    valvePart[HelperUtils.ValveBodyFamilyId].ToString()))
                {
                    Guid valveActuatorGuid = new Guid(valvePart[HelperUtils.ValveBodyFamilyId].ToString());
                    foreach (ValveActuatorMapEntry vaEntry in m_CurSpecFile.PartsRepository.SelectValveActuatorMapEntries(valveActuatorGuid))
                    {
                        // Guid.Equals(object) matches only a boxed Guid of the same value, so the
                        // valve's ActuatorPartSizeId value must be held as a Guid for rows to be
                        // removed.
                        if (vaEntry.ActuatorSizeRecordId.Equals(valvePart[HelperUtils.ActuatorPartSizeId]))
                        {
                            string sql = string.Format("{0}={1} and {2}={3}",
                                DataObjects.PnPDatabase.ToSQLIdentifier("ValvePartFamilyId"),
                                DataObjects.PnPDatabase.ToSQLLiteral(valveActuatorGuid),
                                DataObjects.PnPDatabase.ToSQLIdentifier(HelperUtils.ActuatorPartSizeId),
                                DataObjects.PnPDatabase.ToSQLLiteral(vaEntry.ActuatorSizeRecordId));

                            // Both identifiers and values go through the database's quoting
                            // helpers before the filter is built.
                            DataObjects.PnPRow[] foundRows = VAMapTable.Select(sql);
                            
                            foreach (DataObjects.PnPRow pRow in foundRows)
                            {   
                                VAMapTable.Rows.Remove(pRow);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the layout dialog, prefilled from the spec's grouping, units and two
        /// long-description styles and from the per-user XML settings. On OK, user settings are
        /// written and GridSettingsChanged is raised only if one of the three print or prompt flags
        /// changed. The spec settings are written back only when the grouping, units or a style
        /// name changed; style names are compared without regard to case. The spec must be open, as
        /// it is used without a null check.
        /// </summary>
        private void OpenLayoutAndSettingsDialog()
        {
            SpecSheetSettings settings = m_CurSpecFile.PipePartSpecification.SpecSettings;
            int iSheetOrder = settings.SpecSheetGrouping;
            PartsRepository.Units iUnits = settings.SpecSheetUnits;
            string strLevel0 = settings.LongDescPartSizeStyle;
            string strLevel1 = settings.LongDescPartFamilyStyle;
     
            SpecEditorSettings xUserSettings = null;
            // A missing or unreadable user-settings file leaves null, which is then replaced by
            // defaults.
            XmlIO_Helper.ReadSpecEditorUserSettingsXML(ref xUserSettings);
            if (xUserSettings == null)
            {
                xUserSettings = new SpecEditorSettings();
            }
            bool bPromptSave = xUserSettings.PromptForSave;
            bool bPrintFileDetails = xUserSettings.PrintFileDetails;
            bool bPrintColumnHeaders = xUserSettings.PrintColumnHeaders;

            LayoutAndSettings lDialog = new LayoutAndSettings(m_CurSpecFile);
            lDialog.SheetGrouping = iSheetOrder;
            lDialog.Units = iUnits;
            
            lDialog.PromptForSave = bPromptSave;
            lDialog.PrintFileDetails = bPrintFileDetails;
            lDialog.PrintColumnsHeaders = bPrintColumnHeaders;

            lDialog.LongDescPartSizeStyle = strLevel0;
            lDialog.LongDescPartFamilyStyle = strLevel1;

            lDialog.Owner = m_SnCManager.MainWindow;
            lDialog.ShowInTaskbar = false;
            lDialog.ShowDialog ();

            bool bLayoutChanged = false;
            if (lDialog.DialogResult == true)
            {
                bool bUserChanged = false;
                if (lDialog.PromptForSave != bPromptSave ||
                    lDialog.PrintFileDetails != bPrintFileDetails ||
                    lDialog.PrintColumnsHeaders != bPrintColumnHeaders)
                {
                    bUserChanged = true;
                }

                if (bUserChanged == true)
                {
                    xUserSettings.PromptForSave = lDialog.PromptForSave;
                    xUserSettings.PrintFileDetails = lDialog.PrintFileDetails;
                    xUserSettings.PrintColumnHeaders = lDialog.PrintColumnsHeaders;

                    XmlIO_Helper.WriteSpecEditorUserSettingsXML(xUserSettings);
                    RootEventArgsData data = new RootEventArgsData();
                    m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.GridSettingsChanged, data));
                }

                if (lDialog.SheetGrouping != iSheetOrder ||
                    lDialog.Units != iUnits)
                {
                    bLayoutChanged = true;
                }

                if (string.Compare(lDialog.LongDescPartFamilyStyle, strLevel1, true) != 0)
                {
                    bLayoutChanged = true;
                    // Descriptions are rebuilt right away for a changed style name, before the
                    // spec settings hold the new name.
                    Helper.UpdateLongDescriptions(m_CurSpecFile.PartsRepository, lDialog.LongDescPartFamilyStyle, HelperUtils.PartFamilyLongDesc);
                }

                if (string.Compare(lDialog.LongDescPartSizeStyle, strLevel0, true) != 0)
                {
                    bLayoutChanged = true;
                    Helper.UpdateLongDescriptions(m_CurSpecFile.PartsRepository, lDialog.LongDescPartSizeStyle, HelperUtils.PartSizeLongDesc);
                }

                // An edited style whose name stayed the same still regenerates both description
                // sets, but bLayoutChanged remains false, so no refresh happens and SpecModified
                // is not set for it.
                if (lDialog.LongDescStyleEdited)
                {
                    Helper.UpdateLongDescriptions(m_CurSpecFile.PartsRepository, lDialog.LongDescPartFamilyStyle, HelperUtils.PartFamilyLongDesc);
                    Helper.UpdateLongDescriptions(m_CurSpecFile.PartsRepository, lDialog.LongDescPartSizeStyle, HelperUtils.PartSizeLongDesc);
                }

                if (bLayoutChanged == true)
                {
                    if (settings.SpecSheetGrouping != lDialog.SheetGrouping)
                    {
                        // A grouping change discards the stored class order; keeping the grouping
                        // keeps the order.
                        settings.ClassOrder.Clear();
                    }
                    settings.SpecSheetGrouping = lDialog.SheetGrouping;

                    settings.SpecSheetUnits = lDialog.Units;
                    // Units are copied to both the spec settings and the repository's SizeUnits,
                    // so the two stay the same.
                    m_CurSpecFile.PartsRepository.SizeUnits = lDialog.Units;
                    settings.LongDescPartFamilyStyle = lDialog.LongDescPartFamilyStyle;
                    settings.LongDescPartSizeStyle = lDialog.LongDescPartSizeStyle;

                    m_CurSpecFile.SpecModified = true;

                    RefreshSpecSheetListView();
                }
            }
        }

        /// <summary>
        /// Opens the notes dialog for the first selected row. Notes are always stored under the
        /// row's ClassName. The heading shown comes from the separator text: for a separator row
        /// its own SpecialRowData, for a part or note row the class separator above it as found by
        /// the list view, and ClassName otherwise. The first row must be a SpecSheetEditorRow,
        /// since it is used without a null check.
        /// </summary>
        private void HandleAddNotesToGroup()
        {
            ArrayList rows = m_SpecListView.GetSelectedRows();
            if(rows.Count <= 0)
            {
                return;
            }
           
            SpecSheetEditorRow row = rows[0] as SpecSheetEditorRow;
            SpecialRowType spType = row.SpecialRow;
            string groupName = row.ClassName;
            if (spType == SpecialRowType.tClassSeperator ||
                spType == SpecialRowType.tEmptySeperator)
            {
                groupName = row.SpecialRowData;
            }
            else if (spType == SpecialRowType.tPart ||
                     spType == SpecialRowType.tNote)
            {
                // find out the seperator row which contains this index
                int iPart = m_SpecListView.GetSelectedIndex();
                if (iPart > -1)
                {
                    // The list view searches from the selected index for the separator that heads
                    // this class's group.
                    SpecSheetEditorRow sRow = m_SpecListView.GetClassSeperatorRowForPartRow(iPart, row.ClassName);
                    if (sRow != null)
                    {
                        groupName = sRow.SpecialRowData;
                    }
                }
            }

            OpenAddNotesToGroupDialog(row.ClassName, groupName);
        }

        /// <summary>
        /// GroupName is the class key the notes are stored under; displayGroupName is only shown in
        /// the dialog.
        /// </summary>
        private void OpenAddNotesToGroupDialog(string GroupName, string displayGroupName)
        {
            // An empty key returns before AutoAccept is touched or the dialog is shown.
            if(string.IsNullOrEmpty(GroupName))
            {
                return;
            }
            // WriteNotes saves and restores AutoAccept as well. Because each level restores its
            // own saved value, the flag returns to its state from before this dialog opened.
            bool bAutoAccept = m_CurSpecFile.PartsRepository.AutoAccept;
            m_CurSpecFile.PartsRepository.AutoAccept = false;

            string displayText = string.Format(Properties.Resources.IDS_ANTGD_GROUP_NAME, displayGroupName);
            string notes = GetRelatedNotes(GroupName);

            AddNotesToGroup dlgANTGD = new AddNotesToGroup(AddNotesToGroup.CurrentRole.eAddNotesToGroup);
            dlgANTGD.Owner = m_SnCManager.MainWindow;
            dlgANTGD.GroupNameText = displayText;
            dlgANTGD.Notes = notes;
            dlgANTGD.ShowDialog();

            if (dlgANTGD.DialogResult == true)
            {
                // Notes are written only on OK. Cancel leaves the spec unchanged and unmarked.
                WriteNotes(GroupName, dlgANTGD.Notes);  
            }
            m_CurSpecFile.PartsRepository.AutoAccept = bAutoAccept;
        }

        /// <summary>
        /// Clears the notes of the first selected row's class by writing an empty text. An entry
        /// with empty text stays in Notes; it is not removed.
        /// </summary>
        private void HandleRemoveNotesFromGroup()
        {
            ArrayList rows = m_SpecListView.GetSelectedRows();
            if(rows.Count <= 0)
            {
                return;
            }

            SpecSheetEditorRow row = rows[0] as SpecSheetEditorRow;
            if (row == null)
            {
                return;
            }

            WriteNotes(row.ClassName, string.Empty);
        }

        /// <summary>
        /// Replaces the note for GroupName: the old entry is removed by name and a new GroupNote is
        /// added. Example: writing "A" and then "B" for class X leaves one entry for X with "B", as
        /// long as Remove matches by that name.
        /// </summary>
        private void WriteNotes(string GroupName,  string Notes)
        {
            if(string.IsNullOrEmpty(GroupName))
            {
                return;
            }

            bool bUpdated = false;
            bool bAutoAccept = m_CurSpecFile.PartsRepository.AutoAccept;
            m_CurSpecFile.PartsRepository.AutoAccept = false;
            // Each notes change gets its own undo label.
            m_CurSpecFile.UndoRecorder.WriteStartMark("Updating Notes");
            try
            {
                GroupNote groupNote = new GroupNote(GroupName, Notes);
                PipePartSpecification pipePartSpec = m_CurSpecFile.PipePartSpecification;
                pipePartSpec.Notes.Remove(GroupName);
                pipePartSpec.Notes.Add(groupNote);

                bUpdated = true;
                m_CurSpecFile.SpecModified = true;
            }
            catch (System.Exception e)
            {
                HelperUtils.PrintException(e, true);
            }
            finally
            {
                m_CurSpecFile.PartsRepository.AutoAccept = bAutoAccept;
            }

            if (bUpdated == true)
            {
                // The view is rebuilt only after a successful write, so a failed write keeps the
                // old rows.
                RefreshSpecSheetListView();
            }
        }

        /// <summary>
        /// Opens the use-priority dialog for the given row. The dialog gets m_CurSpecFile by ref,
        /// and the view is rebuilt after it closes whatever its result.
        /// </summary>
        private void OpenPartUsePriorityDialog(SpecSheetEditorRow Row)
        {
            if (m_CurSpecFile == null)
            {
                return;
            }
            if (Row == null)
            {
                return;
            }

            try
            {
                PartUsePriority dlgPartUsePriority = new PartUsePriority(Row, ref m_CurSpecFile);
                dlgPartUsePriority.Owner = m_SnCManager.MainWindow;
                dlgPartUsePriority.ShowDialog();

                RefreshSpecSheetListView();
            }
            catch (System.Exception e)
            {
                HelperUtils.PrintException(e, true);
            }
        }

        /// <summary>
        /// The GetRelatedNotes function returns all user notes inside the specified Section (Class Name)
        /// </summary>
        private string GetRelatedNotes(string GroupName)
        {
            // Returns the note text stored under GroupName for the open spec, read through
            // SpecHelper.
            return SpecHelper.GetRelatedNotes(GroupName, m_CurSpecFile.PipePartSpecification);
        }

        /// <summary>
        /// Acts only on a single selected row. A note row opens the notes dialog, with its heading
        /// found the same way as in HandleAddNotesToGroup. A part row raises the edit-parts event.
        /// Any other row type is ignored.
        /// </summary>
        private void HandleSpecListViewDoubleClick()
        {
            ArrayList rows = m_SpecListView.GetSelectedRows();
            if (rows.Count != 1)
            {
                return;
            }
            SpecSheetEditorRow row = rows[0] as SpecSheetEditorRow;
            if (row == null)
            {
                return;
            }

            if (row.SpecialRow == SpecialRowType.tNote)
            {
                // A note row without a class has no key to store notes under, so nothing opens.
                if (string.IsNullOrEmpty(row.ClassName))
                {
                    return;
                }
                int iPart = m_SpecListView.GetSelectedIndex();
                string strGroupName = row.ClassName;
                if (iPart > -1)
                {
                    SpecSheetEditorRow sRow = m_SpecListView.GetClassSeperatorRowForPartRow(iPart, row.ClassName);
                    if (sRow != null)
                    {
                        strGroupName = sRow.SpecialRowData;
                    }
                }
                OpenAddNotesToGroupDialog(row.ClassName, strGroupName);
                return;
            }
            if (row.SpecialRow == SpecialRowType.tPart)
            {
                HandleEditPartsClick();
            }
        }
        
        /// <summary>
        /// While the catalog pane reports that it is minimized, this pane's chevron is disabled; it
        /// is enabled again when the catalog reports the opposite.
        /// </summary>
        private void HandleChevronClick(bool bMinimize)
        {
            this.Chevron.IsEnabled = !bMinimize;
        }

        /// <summary>
        /// Moves a class within the stored class order, passing the two strings in the order
        /// received, then marks the spec modified and refreshes. No undo start mark is written
        /// here.
        /// </summary>
        private void HandleClassOrderChange(StringCollection CategoryClassName, bool bMoveUp)
        {
            SpecSheetClassOrder classOrder = m_CurSpecFile.PipePartSpecification.SpecSettings.ClassOrder;

            if (bMoveUp)
            {
                classOrder.MoveUp(CategoryClassName[0], CategoryClassName[1]);
            }
            else
            {
                classOrder.MoveDown(CategoryClassName[0], CategoryClassName[1]);
            }

            m_CurSpecFile.SpecModified = true;
            RefreshSpecSheetListView();
        }

        /// <summary>
        /// Moves a whole category one step in the class order, then marks the spec modified and
        /// rebuilds the view.
        /// </summary>
        private void HandleCategoryOrderChange(string CategoryName, bool bMoveUp)
        {
            SpecSheetClassOrder classOrder = m_CurSpecFile.PipePartSpecification.SpecSettings.ClassOrder;

            if (bMoveUp)
            {
                classOrder.MoveUp(CategoryName);
            }
            else
            {
                classOrder.MoveDown(CategoryName);
            }

            m_CurSpecFile.SpecModified = true;
            RefreshSpecSheetListView();
        }

        /// <summary>
        /// Adds one alias per dictionary entry, with the key as the first AliasName argument and
        /// the value as the second. The start mark is written even for an empty dictionary, which
        /// then changes nothing and skips the refresh.
        /// </summary>
        private void HandleAliasChange(Dictionary<string, string> AliasDict)
        {
            bool bModified = false;
            m_CurSpecFile.UndoRecorder.WriteStartMark("AliasChange");

            foreach (KeyValuePair<string, string> kvPair in AliasDict)
            {
                AliasName alias = new AliasName(kvPair.Key,
                                                kvPair.Value);

                m_CurSpecFile.PipePartSpecification.SpecSettings.AliasNames.AddNewAlias(alias);
                bModified = true;
            }

            if (bModified)
            {
                m_CurSpecFile.SpecModified = true;
                RefreshSpecSheetListView();
            }
        }

        /// <summary>
        /// The spec is marked modified only when Remove reports that an alias was removed; the
        /// start mark is written either way.
        /// </summary>
        private void HandleAliasReset(string ClassName)
        {
            m_CurSpecFile.UndoRecorder.WriteStartMark("AliasReset");

            if (m_CurSpecFile.PipePartSpecification.SpecSettings.AliasNames.Remove(ClassName))
            {
                m_CurSpecFile.SpecModified = true;
                RefreshSpecSheetListView();
            }
        }

        /// <summary>
        /// True adds the name to HiddenNames and false removes it. The spec is marked modified and
        /// rebuilt even when the collection did not change.
        /// </summary>
        private void HandleTitleVisibility(bool bHide, string ClassName)
        {
            if (bHide == true)
            {
                m_CurSpecFile.PipePartSpecification.SpecSettings.HiddenNames.Add(ClassName);
            }
            else
            {
                m_CurSpecFile.PipePartSpecification.SpecSettings.HiddenNames.Remove(ClassName);
            }

            m_CurSpecFile.SpecModified = true;
            RefreshSpecSheetListView();
        }

        /// <summary>
        /// Updates the title, then rebinds the list view to freshly built rows. With no spec open
        /// the rows are null. Any exception is swallowed, so a failed build leaves the previous
        /// rows on screen.
        /// </summary>
        public void RefreshSpecSheetListView()
        {
            try
            {
                RefreshTitle();
                m_SpecListView.SetDataContext(GetAllRows());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the default title with no spec. Otherwise it formats the file name into the title
        /// resource and appends "*" while SpecModified is set, so an edited spec shows the
        /// formatted name followed by "*".
        /// </summary>
        private void RefreshTitle()
        {
            string sTitle = Properties.Resources.IDS_TITLE_SPEC_SHEET_EDITOR;
            if(m_CurSpecFile != null)
            {
                sTitle = string.Format(Properties.Resources.IDS_FRMT_SPEC_SHEET, m_CurSpecFile.FileName);
                if (m_CurSpecFile.SpecModified)
                {
                    sTitle += "*";
                }
            }
            SpecSheetName.Text = sTitle;
        }

        /// <summary>
        /// Shared row source for the view, sheet export and printing.
        /// </summary>
        private ArrayList GetAllRows()
        {
            return FillDataGrid();
        }

        /// <summary>
        /// Returns null when no spec is open; callers of GetAllRows must allow for that.
        /// </summary>
        private ArrayList FillDataGrid ()
        {
            if (m_CurSpecFile == null)
            {
                return null;
            }
            string strSpecPath = m_CurSpecFile.FileName;
            PipePartSpecification pipePartSpec = m_CurSpecFile.PipePartSpecification;

            return SpecHelper.FetchSpecRows(strSpecPath, pipePartSpec);
        }

        /// <summary>
        /// The description dialog reuses the notes dialog.
        /// </summary>
        private void HandleEditSpecDesc()
        {
            // The same AddNotesToGroup dialog is used in its description role. AutoAccept is
            // switched off while it is open; no undo start mark is written.
            bool bAutoAccept = m_CurSpecFile.PartsRepository.AutoAccept;
            m_CurSpecFile.PartsRepository.AutoAccept = false;

            string note = m_CurSpecFile.PipePartSpecification.Description;
            AddNotesToGroup dlgANTGD = new AddNotesToGroup(AddNotesToGroup.CurrentRole.eEditDescription);
            dlgANTGD.Owner = m_SnCManager.MainWindow;
            dlgANTGD.Notes = note;
            dlgANTGD.ShowDialog();

            bool bUpdated = false;
            if (dlgANTGD.DialogResult == true)
            {
                m_CurSpecFile.PipePartSpecification.Description = dlgANTGD.Notes;
                bUpdated = true;
                // SpecModified is set only when the dialog returns OK.
                m_CurSpecFile.SpecModified = true;
            }

            m_CurSpecFile.PartsRepository.AutoAccept = bAutoAccept;

            if (bUpdated == true)
            {
                RefreshSpecSheetListView();
            }
        }

        /// <summary>
        /// GetSpecSheetExportElement
        /// </summary>
        public PnP3dSpecSheetExportSource GetSpecSheetExportElement()
        {
            ArrayList list = GetAllRows();
            if (list != null)
            {
                list.Insert(0, new SpecSheetEditorRow(SpecialRowType.tHeader, string.Empty, string.Empty, string.Empty));
            }

            return new PnP3dSpecSheetExportSource(list);
        }

        /// <summary>
        /// GetSpecDataExportElement
        /// </summary>
        public PnP3dSpecDataExportSource GetSpecDataExportElement()
        {
            string fileName = m_CurSpecFile.FileName;
            PipePartSpecification pipePartSpec = m_CurSpecFile.PipePartSpecification;

            return new PnP3dSpecDataExportSource(SpecHelper.FetchSpecDataForExport(pipePartSpec), pipePartSpec);
        }

        /// <summary>
        /// GetPrintElement
        /// </summary>
        public ArrayList GetPrintElement(double Width, double Height)
        {
            ArrayList returnList = new ArrayList();
            ArrayList PrintRows = GetAllRows();
            if (PrintRows == null)
            {
                return returnList;
            }
            if (PrintRows.Count == 0)
            {
                return returnList;
            }

            int row_cur = 0;
            bool bCreateNewTable = true;
            SpecSheetEditorRow fileDetailsRow = null;

            // Only the first file-details row is kept. It is the one printed at the top of each
            // page that prints details.
            foreach (SpecSheetEditorRow sRow in PrintRows)
            {
                if (sRow.SpecialRow == SpecialRowType.tFileDetails)
                {
                    fileDetailsRow = sRow;
                    break;
                }
            }

            PageSetupSettings pageSettings = null;
            // Page margins come from the saved page-setup settings and are applied to each page
            // grid.
            XmlIO_Helper.ReadPageSetupUserSettingsXML(ref pageSettings);

            double Page_Width = Width - (pageSettings.LeftMargin + pageSettings.RightMargin);
            double Page_Height = Height - (pageSettings.TopMargin + pageSettings.BottomMargin);

            SpecEditorSettings settings = null;
            XmlIO_Helper.ReadSpecEditorUserSettingsXML(ref settings);
            if (settings == null)
            {
                settings = new SpecEditorSettings();
            }
            // Read from the per-user settings file, with defaults when it is missing.
            bool bPrintFileDetails = settings.PrintFileDetails;
            bool bPrintColumnHeaders = settings.PrintColumnHeaders;

            double occupiedHeight = 0;
            Grid SpecTableGrid = null;
            
            while (row_cur < PrintRows.Count)
            {
                if (bCreateNewTable)
                {
                    SpecTableGrid = new Grid();
                    SpecTableGrid.Width = Page_Width;
                    SpecTableGrid.Height = Page_Height;
                    SpecTableGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    SpecTableGrid.VerticalAlignment = VerticalAlignment.Stretch;
                    SpecTableGrid.Margin = new Thickness(pageSettings.LeftMargin, pageSettings.TopMargin, pageSettings.RightMargin, pageSettings.BottomMargin);
                    if (SpecTableGrid != null)
                    {
                        returnList.Add(SpecTableGrid);
                    }
                    bCreateNewTable = false;
                    // occupiedHeight is reset to zero here, which is what makes the next row count
                    // as the top of a page.
                    occupiedHeight = 0;
                }
                
                SpecSheetEditorRow sRow = PrintRows[row_cur] as SpecSheetEditorRow;
                if (sRow != null)
                {
                    // Row 0 and the first row on any new page both get the page heading.
                    if (row_cur == 0 || occupiedHeight == 0)
                    {
                        if ((row_cur == 0 || bPrintColumnHeaders) && !AddHeaderPrintRow(sRow, ref SpecTableGrid, ref Page_Width, ref Page_Height, ref occupiedHeight))
                        {
                            bCreateNewTable = true;
                            continue;
                        }

                        // A file-details row met lower on a page matches none of the branches
                        // below and is skipped. The row is still advanced past.
                        if ((sRow.SpecialRow == SpecialRowType.tFileDetails || bPrintFileDetails) &&
                            !AddFileDetailsPrintRow(fileDetailsRow, ref SpecTableGrid, ref Page_Width, ref Page_Height, ref occupiedHeight))
                        {
                            bCreateNewTable = true;
                            continue;
                        }
                    }

                    if (sRow.SpecialRow == SpecialRowType.tClassSeperator) 
                    {
                        if (!AddClassSeperatorPrintRow(sRow, ref SpecTableGrid, ref Page_Width, ref Page_Height, ref occupiedHeight))
                        {
                            bCreateNewTable = true;
                            continue;
                        }
                    }
                    else if (sRow.SpecialRow == SpecialRowType.tEmptySeperator)
                    {
                        if (!AddEmptySeperatorPrintRow(sRow, ref SpecTableGrid, ref Page_Width, ref Page_Height, ref occupiedHeight))
                        {
                            bCreateNewTable = true;
                            continue;
                        }

                    }
                    else if (sRow.SpecialRow == SpecialRowType.tNote)
                    {
                        if (!AddNotesPrintRow(sRow, ref SpecTableGrid, ref Page_Width, ref Page_Height, ref occupiedHeight))
                        {
                            bCreateNewTable = true;
                            continue;
                        }
                    }
                    else if (sRow.SpecialRow == SpecialRowType.tPart &&
                            !AddPartPrintRow(sRow, ref SpecTableGrid, ref Page_Width, ref Page_Height, ref occupiedHeight))
                    {
                        bCreateNewTable = true;
                        continue;
                    }

                    // Row types that none of the branches handle, such as tHeader, add nothing and
                    // are simply advanced past.
                    row_cur++; 
                }
            }

            return returnList;
        }

        public void SaveSettings()
        {
            // Stores the list view's column settings; nothing else is saved here.
            m_SpecListView.SaveColumnSetting();
        }

        public ArrayList GetSelectedList()
        {
            return m_SpecListView.GetSelectedRows();
        }

        #region Print
        /// <summary>
        /// Builds the column heading row from four resource strings in the same order as part rows:
        /// min size, to, max size, long description. The row argument is not used.
        /// </summary>
        private bool AddHeaderPrintRow(SpecSheetEditorRow SSER, 
                                       ref Grid SpecTableGrid, 
                                       ref double dAllowedWidth, 
                                       ref double dAllowedHeight, 
                                       ref double dOccupiedHeight)
        {
            StringCollection PropertyValues = new StringCollection();
            PropertyValues.Add(Properties.Resources.IDS_PRINT_MINSIZE);
            PropertyValues.Add(Properties.Resources.IDS_PRINT_TO);
            PropertyValues.Add(Properties.Resources.IDS_PRINT_MAXSIZE);
            PropertyValues.Add(Properties.Resources.IDS_PRINT_LONGDESC);
            return AddPrintRow(PropertyValues, ref SpecTableGrid, ref dAllowedWidth, ref dAllowedHeight, ref dOccupiedHeight, true);
        }

        /// <summary>
        /// Adds a beige panel with the spec name over the spec details. The panel is measured
        /// within the page width and height, and the row definition is added first so that it can
        /// be removed again if the panel does not fit.
        /// </summary>
        private bool AddFileDetailsPrintRow(SpecSheetEditorRow SSER,
                                            ref Grid SpecTableGrid,
                                            ref double dAllowedWidth,
                                            ref double dAllowedHeight,
                                            ref double dOccupiedHeight)
        {
            RowDefinition rD = new RowDefinition();
            SpecTableGrid.RowDefinitions.Add(rD);
            StackPanel panel = new StackPanel();
            panel.Background = Brushes.Beige;
            panel.Orientation = Orientation.Vertical;
            TextBlock fileNameBlock = new TextBlock();
            fileNameBlock.Text = SSER.SpecName;

            panel.Children.Add(fileNameBlock);
            TextBlock fileDetailsBlock = new TextBlock();
            fileDetailsBlock.Text = SSER.SpecDetails;
            panel.Children.Add(fileDetailsBlock);
            panel.Measure(new Size(dAllowedWidth, dAllowedHeight));
            rD.Height = new GridLength(panel.DesiredSize.Height, GridUnitType.Pixel);
            dOccupiedHeight += panel.DesiredSize.Height;
            // On overflow, dOccupiedHeight stays increased. The caller then starts a new page,
            // which resets it.
            if (dOccupiedHeight > dAllowedHeight)
            {
                SpecTableGrid.RowDefinitions.Remove(rD);
                return false;
            }
            SpecTableGrid.Children.Add(panel);
            Grid.SetRow(panel, SpecTableGrid.RowDefinitions.Count - 1);

            return true;
        }

        /// <summary>
        /// An empty separator draws no text and no dashes, leaving only the two 10-unit spacer rows
        /// and an empty auto row.
        /// </summary>
        private bool AddEmptySeperatorPrintRow(SpecSheetEditorRow SSER,
                                       ref Grid SpecTableGrid,
                                       ref double dAllowedWidth,
                                       ref double dAllowedHeight,
                                       ref double dOccupiedHeight)
        {
            string TextToDraw = string.Empty;
            return AddSeperatorPrintRow(ref SpecTableGrid,
                                       ref dAllowedWidth,
                                       ref dAllowedHeight,
                                       ref dOccupiedHeight,
                                       TextToDraw);
        }

        /// <summary>
        /// A class separator prints its SpecialRowData between two dash runs.
        /// </summary>
        private bool AddClassSeperatorPrintRow(SpecSheetEditorRow SSER,
                                       ref Grid SpecTableGrid,
                                       ref double dAllowedWidth,
                                       ref double dAllowedHeight,
                                       ref double dOccupiedHeight)
        {
            string TextToDraw = SSER.SpecialRowData;
            return AddSeperatorPrintRow(ref SpecTableGrid,
                                       ref dAllowedWidth,
                                       ref dAllowedHeight,
                                       ref dOccupiedHeight,
                                       TextToDraw);
        }


        /// <summary>
        /// Builds a three-by-three grid. The rows are 10, auto and 10 units high; the columns share
        /// the width 3:1:3, with dashes on both sides and the text centred in the middle. Example:
        /// at a width of 700 the columns are 300, 100 and 300.
        /// </summary>
        private bool AddSeperatorPrintRow(ref Grid SpecTableGrid,
                                          ref double dAllowedWidth,
                                          ref double dAllowedHeight,
                                          ref double dOccupiedHeight,
                                          string SeparatorString)
        {
            RowDefinition rD = new RowDefinition();
            SpecTableGrid.RowDefinitions.Add(rD);
            Grid panGridDummy = new Grid();
            panGridDummy.Width = dAllowedWidth;

            RowDefinition rDDummy = new RowDefinition();
            panGridDummy.RowDefinitions.Add(rDDummy);
            rDDummy.Height = new GridLength(10);

            RowDefinition rDDummy1 = new RowDefinition();
            panGridDummy.RowDefinitions.Add(rDDummy1);
            rDDummy1.Height = new GridLength(1, GridUnitType.Auto);

            RowDefinition rDDummy2 = new RowDefinition();
            panGridDummy.RowDefinitions.Add(rDDummy2);
            rDDummy2.Height = new GridLength(10);


            ColumnDefinition cDDummy = new ColumnDefinition();
            panGridDummy.ColumnDefinitions.Add(cDDummy);
            cDDummy.Width = new GridLength(3, GridUnitType.Star);
            
            ColumnDefinition cDDummy1 = new ColumnDefinition();
            panGridDummy.ColumnDefinitions.Add(cDDummy1);
            cDDummy1.Width = new GridLength(1, GridUnitType.Star);
            
            ColumnDefinition cDDummy2 = new ColumnDefinition();
            panGridDummy.ColumnDefinitions.Add(cDDummy2);
            cDDummy2.Width = new GridLength(3, GridUnitType.Star);
          
            TextBlock fileNameBlock = new TextBlock();
            if (!string.IsNullOrEmpty(SeparatorString))
            {
                // Dashes are drawn only when there is separator text; the run is long enough to be
                // clipped by its column.
                fileNameBlock.Text = "--------------------------------------------------------------------------------------------------------------------------";
            }

            TextBlock fileNameBlock1 = new TextBlock();
            fileNameBlock1.Text = SeparatorString;
            fileNameBlock1.HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock fileNameBlock2 = new TextBlock();
            if (!string.IsNullOrEmpty(SeparatorString))
            {
                fileNameBlock2.Text = "--------------------------------------------------------------------------------------------------------------------------";
            }

            panGridDummy.Children.Add(fileNameBlock);
            panGridDummy.Children.Add(fileNameBlock1);
            panGridDummy.Children.Add(fileNameBlock2);

            Grid.SetColumn(fileNameBlock, 0);
            Grid.SetColumn(fileNameBlock1, 1);
            Grid.SetColumn(fileNameBlock2, 2);

            Grid.SetRow(fileNameBlock, 1);
            Grid.SetRow(fileNameBlock1, 1);
            Grid.SetRow(fileNameBlock2, 1);

            // Measuring with unlimited space is enough because the grid's fixed Width already
            // limits the columns.
            panGridDummy.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            rD.Height = new GridLength(panGridDummy.DesiredSize.Height, GridUnitType.Pixel);
            dOccupiedHeight += panGridDummy.DesiredSize.Height;
            if (dOccupiedHeight > dAllowedHeight)
            {
                SpecTableGrid.RowDefinitions.Remove(rD);
                return false;
            }
            SpecTableGrid.Children.Add(panGridDummy);
            Grid.SetRow(panGridDummy, SpecTableGrid.RowDefinitions.Count - 1);
            return true;
        }

        /// <summary>
        /// Prints the part's size range and long description in the same four columns as the
        /// heading.
        /// </summary>
        private bool AddPartPrintRow(SpecSheetEditorRow SSER,
                                     ref Grid SpecTableGrid,
                                     ref double dAllowedWidth,
                                     ref double dAllowedHeight,
                                     ref double dOccupiedHeight)
        {
            StringCollection PropertyValues = new StringCollection();
            PropertyValues.Add(SSER.MinSize);
            PropertyValues.Add(SSER.To);
            PropertyValues.Add(SSER.MaxSize);
            PropertyValues.Add(SSER.LongDesc);
            return AddPrintRow(PropertyValues,
                               ref SpecTableGrid,
                               ref dAllowedWidth,
                               ref dAllowedHeight,
                               ref dOccupiedHeight, false);
        }

        /// <summary>
        /// Lays the values out in columns weighted 2:1:2:5. Example: at a width of 1000 the columns
        /// are 200, 100, 200 and 500, so the long description gets half the row. Header cells get a
        /// 2-unit dark-gray border on wheat and centred text. All text wraps, and the measured
        /// height sets the row's pixel height.
        /// </summary>
        private bool AddPrintRow(StringCollection PropertyValues,
                                 ref Grid SpecTableGrid,
                                 ref double dAllowedWidth,
                                 ref double dAllowedHeight,
                                 ref double dOccupiedHeight,
                                 bool bHeaderRow)
        {
            RowDefinition rD = new RowDefinition();
            SpecTableGrid.RowDefinitions.Add(rD);
            Grid panGridDummy = new Grid();
            panGridDummy.Width = dAllowedWidth;

            for (int i = 0; i < PropertyValues.Count; i++)
            {
                ColumnDefinition cD = new ColumnDefinition();
                panGridDummy.ColumnDefinitions.Add(cD);

                if (i == 1)
                {
                    cD.Width = new GridLength(1, GridUnitType.Star);
                }
                else if (i == 3)
                {
                    cD.Width = new GridLength(5, GridUnitType.Star);
                }
                else
                {
                    cD.Width = new GridLength(2, GridUnitType.Star);
                }
            }

            for (int i = 0; i < PropertyValues.Count; i++)
            {
                Border border = new Border();
                border.HorizontalAlignment = HorizontalAlignment.Stretch;
                border.VerticalAlignment = VerticalAlignment.Stretch;
                if (bHeaderRow)
                {
                    border.CornerRadius = new CornerRadius(0);
                    border.BorderThickness = new Thickness(2);
                    border.Background = Brushes.Wheat;
                    border.BorderBrush = Brushes.DarkGray;
                }
                TextBlock fileNameBlock = new TextBlock();
                fileNameBlock.Text = PropertyValues[i];
                fileNameBlock.TextWrapping = TextWrapping.Wrap;
                if (bHeaderRow)
                {
                    fileNameBlock.HorizontalAlignment = HorizontalAlignment.Center;
                }

                border.Child = fileNameBlock;

                panGridDummy.Children.Add(border);

                Grid.SetColumn(border, i);
            }

            // The fixed Width bounds the star columns, so wrapped text is measured at a finite
            // width and gets a finite height.
            panGridDummy.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            rD.Height = new GridLength(panGridDummy.DesiredSize.Height, GridUnitType.Pixel);
            dOccupiedHeight += panGridDummy.DesiredSize.Height;
            if (dOccupiedHeight > dAllowedHeight)
            {
                SpecTableGrid.RowDefinitions.Remove(rD);
                return false;
            }
            SpecTableGrid.Children.Add(panGridDummy);
            Grid.SetRow(panGridDummy, SpecTableGrid.RowDefinitions.Count - 1);
            return true;
        }

        /// <summary>
        /// Notes are measured at the page width with unlimited height, so long notes wrap and take
        /// as many lines as they need on one page.
        /// </summary>
        private bool AddNotesPrintRow(SpecSheetEditorRow SSER,
                                      ref Grid SpecTableGrid,
                                      ref double dAllowedWidth,
                                      ref double dAllowedHeight,
                                      ref double dOccupiedHeight)
        {
            RowDefinition rD = new RowDefinition();
            SpecTableGrid.RowDefinitions.Add(rD);
            TextBlock notesBlock = new TextBlock();
            notesBlock.Text = SSER.SpecialRowData;
            notesBlock.TextWrapping = TextWrapping.Wrap;

            notesBlock.Measure(new Size(dAllowedWidth, double.PositiveInfinity));
            rD.Height = new GridLength(notesBlock.DesiredSize.Height, GridUnitType.Pixel);
            dOccupiedHeight += notesBlock.DesiredSize.Height;
            if (dOccupiedHeight > dAllowedHeight)
            {
                SpecTableGrid.RowDefinitions.Remove(rD);
                return false;
            }
            SpecTableGrid.Children.Add(notesBlock);
            Grid.SetRow(notesBlock, SpecTableGrid.RowDefinitions.Count - 1);

            return true;
        }
        #endregion Print
        #endregion
        #region Find Parts in Catalog

        /// <summary>
        /// Raises FindCatalogPart for a single selected part row and does nothing for any other
        /// selection. The row must be a SpecSheetEditorRow, since it is used without a null check.
        /// </summary>
        private void FindPartsInCatalog()
        {
            ArrayList rowList = GetSelectedList();
            if (rowList == null)
            {
                return;
            }
            if (rowList.Count == 0 ||
                rowList.Count > 1)
            {
                return;
            }
            SpecSheetEditorRow ser = rowList[0] as SpecSheetEditorRow;
            if (ser.SpecialRow != SpecialRowType.tPart)
            {
                return;
            }
            SpecSheetEditorRowData data = new SpecSheetEditorRowData(ser);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.FindCatalogPart, data));
        }

        #endregion

        #region Edit Parts of Spec Sheet         
        /// <summary>
        /// The three edit actions pass on every selected row unfiltered, separators and notes
        /// included, and differ only in the event type raised.
        /// </summary>
        private void HandleEditPartsClick()
        {
            ArrayListData data = new ArrayListData(m_SpecListView.GetSelectedRows());
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.EditSelectedParts, data));
        }
        private void HandleEditPropertiesClick()
        {
            ArrayListData data = new ArrayListData(m_SpecListView.GetSelectedRows());
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.EditSelectedPartsProperties, data));
        }
        private void HandleEditOperatorAssignmentsClick()
        {
            ArrayListData data = new ArrayListData(m_SpecListView.GetSelectedRows());
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.EditSelectedPartsAssignments, data));
        }
        #endregion Edit Parts of Spec Sheet 

        #region Long Desc Editors
        /// <summary>
        /// Can only set Flag to true, and only when the style name is not empty. Otherwise whatever
        /// value the raiser placed in the BooleanData stays, and a payload of another type is
        /// ignored.
        /// </summary>
        private void IsStyleAvaiable(ref RootEventArgsData READ, string StyleName)
        {
            try
            {
                BooleanData status = READ as BooleanData;
                if (status != null && !string.IsNullOrEmpty(StyleName))
                {
                    status.Flag = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the style editor for one style. On OK, the matching long-description property is
        /// rebuilt with the same style name and the view refreshed. Convert.ToBoolean turns a null
        /// dialog result into false. Exceptions are swallowed.
        /// </summary>
        private void OpenEditLDStylesDialog(string StyleName, string PropertyName)
        {
            try
            {
                LongDescriptionEditorDialog LDSdialog = new LongDescriptionEditorDialog(m_CurSpecFile, StyleName);
                if (Convert.ToBoolean(LDSdialog.ShowDialog()) == true)
                {
                    Helper.UpdateLongDescriptions(m_CurSpecFile.PartsRepository,  StyleName, PropertyName);

                    RefreshSpecSheetListView();
                }
            }
            catch
            {
            }
        }
        #endregion 
        
        #region Migration Support
        
        private void ViewMigrationErrorLog(string LogFileName)
        {
            try
            {
                // The static parent window is set before the report opens, so the report is owned
                // by the editor's main window.
                SpecMigration.ParentWindow = m_SnCManager.MainWindow;
                SpecMigration.InvokeIndividualErrorReport(LogFileName);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Marks a migration log as resolved by renaming it in the same folder: its base name and
        /// the CSV extension are formatted into the resolved-name resource. File.Move throws if the
        /// target exists or the source is missing; the exception is swallowed, and no refresh
        /// happens in that case.
        /// </summary>
        private void RemoveMigrationErrorLog(string LogFileName)
        {
            try
            {
                string folderPath   = Path.GetDirectoryName(LogFileName);
                string filePathName = Path.GetFileNameWithoutExtension(LogFileName);
                string resolvedFileName = string.Format(Properties.Resources.IDS_SM_ERRORLOGRESOLVED, filePathName, SpecMigration_Helper.CSVFileExtention);
                string resolvedFilePath = Path.Combine (folderPath, resolvedFileName);

                File.Move(LogFileName, resolvedFilePath);
                RefreshSpecSheetListView();
            }
            catch
            {
            }
        }

        #endregion
    }
}
