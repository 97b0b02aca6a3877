/*
 * Hosts the branch table view: a grid of branch cells built by a BranchTableControls helper, a
 * connection combo box listing the current spec's branch symbols plus a multi-selection entry, and
 * scroll and zoom sizing. The owning BranchTableEditor supplies the spec file and the symbol
 * lists. It must be set through SetParent before the control loads, because the Loaded handler
 * builds the cells, restores the combo selection from the shared BranchTableControlState
 * singleton, and starts the size-availability and delete-symbol checks. Undo and redo are taken at
 * the preview stage and sent to the spec file's undo recorder. Editing, cut, copy, paste and
 * printing are delegated to the cell helper, which exists only after loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.DataObjects;

using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PartsRepository.Specification;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for BranchTable.xaml
    /// </summary>
    public partial class BranchTable : UserControl
    {
        #region public constructor

        //---------------------------------------------------------------------
        //  Constructor
        public BranchTable(ref SnCManager sncManager)
        {
            // Builds the XAML tree, keeps the manager, and wires loading, resizing and commands.
            // The table cells are not created here but in the Loaded handler.
            InitializeComponent();

            m_SnCManager = sncManager;

            this.Loaded += new RoutedEventHandler(BranchTable_Loaded);

            //Resize window
            this.SizeChanged += new SizeChangedEventHandler(BranchTable_SizeChanged);

            //Undo Redo binding
            BranchTable_CommandBinding();

            // The two checkers are created here but receive their editor only later through
            // SetParent, so SetParent is expected to run before the control loads.
            m_checkBranchCellAvailableThead = new CheckBranchSymbolAvailabilityForCells();
            m_checkNeedToDeleteSymbolThread = new CheckNeedToDeleteSymbol();
        }
        #endregion

        #region CommmandBinding

        /// <summary>
        /// Each binding also gets preview handlers that mark the event handled. Preview events
        /// tunnel from this control down to the focused element, and a handled PreviewExecuted
        /// stops the Executed stage. As a result, a TextBox cell inside the table never runs its
        /// own text undo or redo, and the spec-level undo recorder takes over.
        /// </summary>
        private void BranchTable_CommandBinding()
        {

            CommandBinding undoBinding = new CommandBinding(ApplicationCommands.Undo, UndoCommandHandler, CanUndoHandler);
            undoBinding.PreviewCanExecute += UndoBinding_PreviewCanExecute;
            undoBinding.PreviewExecuted += UndoBinding_PreviewExecuted;

            CommandBinding redoBinding = new CommandBinding(ApplicationCommands.Redo, RedoCommandHandler, CanRedoHandler);
            redoBinding.PreviewCanExecute += RedoBinding_PreviewCanExecute;
            redoBinding.PreviewExecuted += RedoBinding_PreviewExecuted;

            CommandBinding copyBinding = new CommandBinding(ApplicationCommands.Copy);
            copyBinding.PreviewCanExecute += CopyBinding_PreviewCanExecute;


            this.CommandBindings.Add(undoBinding);
            this.CommandBindings.Add(redoBinding);
            this.CommandBindings.Add(copyBinding);
        }

        /// <summary>
        /// No Executed handler is attached for Copy here, so this binding only decides whether Copy
        /// is enabled, from the static AllowCopy check. Handling it at the preview stage keeps a
        /// focused cell TextBox from deciding instead.
        /// </summary>
        private void CopyBinding_PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = BranchTableControls.AllowCopy();
            e.Handled = true;
        }

        /// <summary>
        /// Runs the undo during the tunneling phase. Marking the event handled means the Executed
        /// stage is not raised, so UndoCommandHandler runs once per command instead of twice.
        /// </summary>
        private void UndoBinding_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UndoCommandHandler(sender, e);
            e.Handled = true;
        }

        /// <summary>
        /// Mirrors the undo preview: redo runs here once, and the later Executed stage is
        /// suppressed.
        /// </summary>
        private void RedoBinding_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RedoCommandHandler(sender, e);
            e.Handled = true;
        }

        /// <summary>
        /// Answers CanExecute at the preview stage, so the enabled state comes from the spec's undo
        /// stack rather than from a focused TextBox.
        /// </summary>
        private void UndoBinding_PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CanUndoHandler(sender, e);
            e.Handled = true;
        }

        private void RedoBinding_PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CanRedoHandler(sender, e);
            e.Handled = true;
        }
       
        /// <summary>
        /// Undoes exactly one recorded step of the current spec file, then refreshes the whole
        /// editor window so the cells show the reverted data. With no spec file open the command
        /// does nothing.
        /// </summary>
        private void UndoCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_parent.CurrentSpecFile != null)
            {
                m_parent.CurrentSpecFile.UndoRecorder.Undo(1);
                m_parent.RefreshWindow(true);
            }
        }

        /// <summary>
        /// Undo is enabled only when a spec file is open and its undo stack holds at least one
        /// entry.
        /// </summary>
        private void CanUndoHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_parent.CurrentSpecFile != null)
            {
                e.CanExecute = !m_parent.CurrentSpecFile.UndoRecorder.IsUndoStackEmpty;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Redo takes no step count, unlike Undo(1). The window is refreshed afterwards, as with
        /// undo.
        /// </summary>
        private void RedoCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_parent.CurrentSpecFile != null)
            {
                m_parent.CurrentSpecFile.UndoRecorder.Redo();
                m_parent.RefreshWindow(true);
            }
        }

        private void CanRedoHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_parent.CurrentSpecFile != null)
            {
                e.CanExecute = !m_parent.CurrentSpecFile.UndoRecorder.IsRedoStackEmpty;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion

        #region Load elements
        /// <summary>
        /// when the branch table control is loaded
        /// </summary>
        private void BranchTable_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters. The cells must exist before the scroll state, the combo restore
            // and the two checks run, since all of them read the cell helper or the combo box.
            // RetrieveExistingValue also reads m_parent, so the parent must already be set.
            ExtraInitializeComponent();

            SetScrollBarStatus();

            RetrieveExistingValue();

            CheckBranchSizeAvailable();

            IsNeedDeleteBranchSymbolCheck();
        }

        /// <summary>
        /// create the branch table cells and load the connection combo box
        /// </summary>
        public void ExtraInitializeComponent()
        {
            comboMultiItem.IsEnabled = false;
            controlsOfBranchTable = new BranchTableControls(this, ref m_SnCManager);
            controlsOfBranchTable.InitialSize = BranchTableControls.MINSIZE;
            controlsOfBranchTable.DisplayBrachTable();
            LoadBranchCombox();
            controlsOfBranchTable.CellClicked += new BranchTableClickedEventHandler(controlsOfBranchTable_CellClicked);
        }

        /// <summary>
        /// retrieve the existing display when switching from one spec file to another,
        /// including combo box selected item
        /// </summary>
        private void RetrieveExistingValue()
        {
            // The selected fitting is kept in the shared BranchTableControlState singleton rather
            // than in this instance. Assigning SelectedItem raises
            // BranchComboBox_SelectionChanged, which writes the same item back into that state.
            BranchTableControlState status = BranchTableControlState.getInstance();
            if (status.SelectedFittingComboItem != null)
            {
                Connections.SelectedItem = status.SelectedFittingComboItem;
            }
            m_parent.RetrieveExistingValue();
        }

        /// <summary>
        /// redisplay the cell background color when branch size unavailable
        /// </summary>
        public void CheckBranchSizeAvailable()
        {
            // Skipped silently when there is no editor yet or the cell helper has not been built.
            // The parts cache is refreshed first so the check works from current family parts;
            // then every branch cell is handed to the checker along with the current spec file.
            if (m_parent != null && controlsOfBranchTable != null)
            {
                BranchTableHelper.UpdateCachedPartsByFamilyID();
                m_checkBranchCellAvailableThead.Start(m_parent.CurrentSpecFile, controlsOfBranchTable.AllBranchCellControlsDict.Values);
            }
        }

        private void IsNeedDeleteBranchSymbolCheck()
        {
            if (m_parent != null && controlsOfBranchTable != null)
            {
                // Uses the same guard as the availability check. The third argument is passed to
                // the checker as null.
                m_checkNeedToDeleteSymbolThread.Start(m_parent.CurrentSpecFile, controlsOfBranchTable.AllBranchCellControlsDict.Values, null);
            }
        }

        /// <summary>
        /// if the scrollbar needed
        /// </summary>
        private void SetScrollBarStatus()
        {
            // Shows a scroll bar on an axis only when the grid is larger than the viewer on that
            // axis. For example, a viewer height of 300 and a grid height of 450 show the vertical
            // bar, while a grid height of 300 or less hides it. An unset (NaN) grid size makes the
            // comparison false, so that bar is hidden.
            double tableWidth = BranchTableGrid.Width;
            double tableHeight = BranchTableGrid.Height;

            if (BranchTableScrollBar.Height < tableHeight)
            {
                BranchTableScrollBar.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
            }
            else
            {
                BranchTableScrollBar.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            }

            if (BranchTableScrollBar.Width < tableWidth)
            {
                BranchTableScrollBar.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
            }
            else
            {
                BranchTableScrollBar.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            }
        }

        #endregion Load

        #region BranchSizeAvailable dialog

        /// <summary>
        /// Nothing is shown for a null or empty list. Only the select choice of the first modal
        /// dialog opens the second dialog, which is given this table and the affected cell tags.
        /// Discard and cancel do nothing further here.
        /// </summary>
        public void ShowBranchSizeAvailableDialog(List<ControlTag> sizeUnavailableTagList)
        {
            // show dlg when needed
            if (sizeUnavailableTagList == null || sizeUnavailableTagList.Count == 0)
            {
                return;
            }

            BranchSizeUnavailableDlg dlg = new BranchSizeUnavailableDlg()
            {
                Owner = m_SnCManager.MainWindow,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            dlg.ShowDialog();

            switch (dlg.ReturnStatus)
            {
                case BranchSizeUnavailableDlg.BranchSizeUnavailableReturnStatus.eSelect:
                    SelectBranchConnectionDlg selectDlg = new SelectBranchConnectionDlg(this, sizeUnavailableTagList)
                    {
                        Owner = m_SnCManager.MainWindow,
                        ShowInTaskbar = false,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    selectDlg.ShowDialog();
                    break;
                case BranchSizeUnavailableDlg.BranchSizeUnavailableReturnStatus.eDiscard:
                    break;
                case BranchSizeUnavailableDlg.BranchSizeUnavailableReturnStatus.eCancel:
                    break;
            }
        }

        public void ExcuteResolveUnavailableBranchCommmand(string text, List<TextBox> cellList)
        {
            // Packs the chosen text and the target cells into one payload and raises it through
            // the cell helper as an eResolveUnavailable edit, like the other edit types.
            ResolveUnavailableData data = new ResolveUnavailableData(text, cellList);
            controlsOfBranchTable.RaiseBranchTableEditEvent(BranchTableCellEditedType.eResolveUnavailable, data);
        }

        public void RaiseBranchTableEditEvent(BranchTableCellEditedType type, object data)
        {
            controlsOfBranchTable.RaiseBranchTableEditEvent(type, data);
        }
        #endregion

        #region ResizeWindow
        //---------------------------------------------------------------------

        private void BranchTable_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A negative size is clamped to zero before it is applied to the scroll viewer. The
            // grid is then resized against the new viewer size.
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;

            BranchTableScrollBar.Width = width < 0 ? 0 : width;
            BranchTableScrollBar.Height = height < 0 ? 0 : height;

            ResizeBranchTableGrid();
        }

        #endregion

        #region UpdateBranchTable

        public void UpdateBranchCellsDisplay()
        {
            controlsOfBranchTable.UpdateBranchCellsDisplay();
        }

        /// <summary>
        /// load the whole branch connection combo box
        /// </summary>
        public void LoadBranchCombox()
        {
            // load existing made options
            Connections.SelectionChanged -= new SelectionChangedEventHandler(BranchComboBox_SelectionChanged);
            // The selection handler is detached while the items are cleared and the index is
            // reset, so emptying the list does not run the selection logic. It is reattached
            // before any item is added.
            Connections.Items.Clear();
            Connections.SelectedIndex = -1;
            Connections.SelectionChanged += new SelectionChangedEventHandler(BranchComboBox_SelectionChanged);
            // With no spec file open, the combo stays empty and the multi-selection entry is not
            // added.
            if (m_parent.CurrentSpecFile == null)
            {
                return;
            }

            StringCollection symbolNames = m_parent.GetSymolNames();
            StringCollection symbolDescriptions = m_parent.GetSymolDescriptions();

            // Removing each drop-down handler before adding it keeps a single subscription, even
            // though this method runs on every reload.
            Connections.DropDownOpened -= new EventHandler(Connections_DropDownOpened);
            Connections.DropDownOpened += new EventHandler(Connections_DropDownOpened);
            Connections.DropDownClosed -= new EventHandler(Connections_DropDownClosed);
            Connections.DropDownClosed += new EventHandler(Connections_DropDownClosed);

            // Names and descriptions are paired by index, so the two collections from the editor
            // must line up item for item.
            for (int i = 0; i < symbolNames.Count; ++i)
            {
                BranchFittingComboxItem newItem = new BranchFittingComboxItem(symbolNames[i], symbolDescriptions[i]);
                Connections.Items.Add(newItem);
            }

            // The separator divides the spec's symbols from the multi-selection entry, which is
            // always added last.
            Connections.Items.Add(new Separator());

            //add the 'multi-sizes selection
            BranchFittingComboxItem MultiItem = new BranchFittingComboxItem(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_MULTI_BRANCH_SELECTION);
            // The same comboMultiItem instance is reused on every load. Removing it before adding
            // keeps it in the list once, at the end.
            comboMultiItem.Content = MultiItem;
            Connections.Items.Remove(comboMultiItem);
            Connections.Items.Add(comboMultiItem);

            //disalbe it if no item in combobox
            if (symbolNames.Count <= 0)
            {
                // The entry is only turned off here. It is turned on in
                // controlsOfBranchTable_CellClicked, which also requires at least one selected
                // cell.
                comboMultiItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// the display text of a combo box item
        /// </summary>
        /// <returns></returns>
        private string GetComboBoxItemString(object obj)
        {
            // The multi-selection entry is a ComboBoxItem that wraps its text item, so its Content
            // is used. Symbol entries are plain objects and are converted directly. A null object
            // gives null.
            ComboBoxItem item = obj as ComboBoxItem;
            if (item != null)
            {
                return item.Content.ToString();
            }
            return obj?.ToString();
        }

        private void Connections_DropDownClosed(object sender, EventArgs e)
        {
            // The multi-selection entry works as a one-off action, not a lasting choice. Example:
            // index 2 was selected and the user picks the multi entry. The selection handler runs
            // the command, then closing the list sets the index back to 2. That raises the
            // selection handler again, which stores that fitting once more. If nothing was
            // selected before, the index returns to -1.
            if (GetComboBoxItemString(Connections.SelectedItem) == Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_MULTI_BRANCH_SELECTION)
            {
                Connections.SelectedIndex = this.previousComboBoxSelectIndex;
            }
        }

        private void Connections_DropDownOpened(object sender, EventArgs e)
        {
            this.previousComboBoxSelectIndex = Connections.SelectedIndex;
        }        

        private void BranchComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing happens without an open spec file or without a selection, for example after
            // the index returns to -1.
            if (m_parent.CurrentSpecFile == null || Connections.SelectedItem == null || string.IsNullOrEmpty(Connections.SelectedItem.ToString()))
            {
                return;
            }

            if (GetComboBoxItemString(Connections.SelectedItem) == Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_MULTI_BRANCH_SELECTION)
            {
                // Choosing the multi entry with no cells selected does nothing. Only real fitting
                // items reach the shared state; the multi entry is never stored there.
                if (SelectedBranches.SelectedBranchesDic.Count <= 0)
                {
                    return;
                }
               controlsOfBranchTable.ExcuteMultiBranchSelectionCommand(m_parent.CurrentSpecFile);                
            }
            else
            {
                BranchTableControlState.getInstance().SelectedFittingComboItem = Connections.SelectedItem as BranchFittingComboxItem;
            }
        }
       
        #endregion

        #region ResizeBranchTableGrid

        /// <summary>
        /// Each axis has two modes. When the grid has an explicit size, it is rescaled from the
        /// viewer size by zoomRate / MINSIZE. Example: a viewer width of 600 with a zoom rate twice
        /// MINSIZE gives 1200, which shows the horizontal bar. When the size is unset (NaN), the
        /// grid fills the control minus the margin, clamped at zero. After that first assignment
        /// the size is no longer NaN, so later calls use the zoom formula.
        /// </summary>
        public void ResizeBranchTableGrid()
        {
            // Get Width and Height from Main Window, but minus the grid margin
            double width = ActualWidth - BranchTableControls.GRIDMARGIN;
            double height = ActualHeight - BranchTableControls.GRIDMARGIN;

            double zoomRate = BranchTableControlState.getInstance().ZoomSliderlBarValue;

            // Grid is using the user defined size
            if (!double.IsNaN(BranchTableGrid.Width))
                BranchTableGrid.Width = (BranchTableScrollBar.Width * zoomRate) / BranchTableControls.MINSIZE;
            else
                BranchTableGrid.Width = width < 0 ? 0 : width;

            if (!double.IsNaN(BranchTableGrid.Height))
                BranchTableGrid.Height = (BranchTableScrollBar.Height * zoomRate) / BranchTableControls.MINSIZE;
            else
                BranchTableGrid.Height = height < 0 ? 0 : height;

            // Scroll bar visibility is recomputed only once both grid dimensions are final.
            SetScrollBarStatus();

            // Each grid child is treated as a Border wrapping a TextBox cell. The cell font size
            // follows the editor's zoom slider value directly.
            double zoomValue = m_parent.ZoomSlider.Value;
            foreach (var control in BranchTableGrid.Children)
            {
                ((control as Border).Child as TextBox).FontSize = zoomValue;
            }
        }

        #endregion

        #region HelperMethods

        public Grid ControlContainer
        {
            get
            {
                return BranchTableGrid;
            }
        }

        public TextBox GetControlByControlIndex(int rowIndex, int colIndex)
        {
            return controlsOfBranchTable.GetControlByControlIndex(rowIndex, colIndex);
        }

        public StringCollection GetAvailableSizes()
        {
            // Returns an empty collection when no spec file is open or the repository has no sizes
            // for the "Pipe" part type. The unit string follows the spec sheet's units, and any
            // other unit setting leaves it empty. Each nominal size becomes display text in
            // repository order.
            StringCollection sizeSets = new StringCollection();

            if (m_parent.CurrentSpecFile == null)
            {
                return sizeSets;
            }

            SpecFileObject specObject = m_parent.CurrentSpecFile;
            SpecSheetSettings settings = specObject.PipePartSpecification.SpecSettings;

            String units = String.Empty;
            if (settings.SpecSheetUnits == PartsRepository.Units.Imperial)
            {
                // get format sizes  
                units = PartsRepository.NominalDiameter.Imperial;
            }
            else if (settings.SpecSheetUnits == PartsRepository.Units.Metric)
            {
                units = PartsRepository.NominalDiameter.Metric;
            }

            PartsRepository.NominalDiameter[] partsRepoNominalSizes = specObject.PartsRepository.GetPartTypeNominalSizes("Pipe");

            if (partsRepoNominalSizes != null)
            {
                for (int i = 0; i < partsRepoNominalSizes.Length; i++)
                {
                    sizeSets.Add(HelperUtils.ValueToDisplayString(partsRepoNominalSizes[i], units));
                }
            }

            return sizeSets;
        }

        #endregion

        #region Print Method
        /// <summary>
        /// Get printing element of branch table
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <returns></returns>
        public Grid GetPrintElement(double Width, double Height)
        {
            // Before the control has loaded there is no cell helper, so printing yields an empty
            // Grid.
            if (controlsOfBranchTable == null)
                return new Grid();
            return controlsOfBranchTable.GetPrintElement(Width, Height);
        }

        #endregion

        #region CutCopyPaste


        /// <summary>
        /// Like UpdateBranchCellsDisplay, these calls go straight to the cell helper created in the
        /// Loaded handler, so they are meant for use after loading.
        /// </summary>
        public void PerformCut()
        {
            controlsOfBranchTable.PerformCut();
        }

        public void PerformCopy()
        {
            controlsOfBranchTable.PerformCopy();
        }

        /// <summary>
        /// returns true if can paste
        /// const/table modifiable/got copied value
        /// </summary>
        /// <returns></returns>
        public bool AllowPaste()
        {
            return controlsOfBranchTable.AllowPaste();
        }

        public void PerformPaste()
        {
            controlsOfBranchTable.PerformPaste();
        }

        #endregion

        #region private members
		/// <summary>
		/// Passed by ref to the cell helper when the table is built, which lets that helper assign
		/// to this field.
		/// </summary>
		SnCManager m_SnCManager;
        /// <summary>
        /// Set only through SetParent. Most handlers read it directly; only the two checks started
        /// on load test it for null first.
        /// </summary>
        private BranchTableEditor m_parent = null;
        /// <summary>
        /// A single combo entry reused across combo reloads. It is disabled when the table is built
        /// and enabled only by cell clicks.
        /// </summary>
        private ComboBoxItem comboMultiItem = new ComboBoxItem();
        private CheckBranchSymbolAvailabilityForCells m_checkBranchCellAvailableThead;
        private CheckNeedToDeleteSymbol m_checkNeedToDeleteSymbolThread;

        #region BranchTableControl
        // for show the spec data
        private BranchTableControls controlsOfBranchTable = null;
        /// <summary>
        /// store the selected combo index before the dropdown box opened
        /// </summary>
        private int previousComboBoxSelectIndex = -1;

        #endregion

        #region Fittings combobox
        
        /// <summary>
        /// line connection combo box option collection
        /// </summary>
        public System.Collections.Specialized.StringCollection AvailableBranchNames = new System.Collections.Specialized.StringCollection();

        /// <summary>
        /// Apply to Table
        /// </summary>
        public static RoutedCommand ApplyToTableCmd = new RoutedCommand();
       
        #endregion
        
        #endregion

        public BranchTableEditor GetParent()
        {
            return m_parent;
        }

        public void SetParent(BranchTableEditor parent)
        {
            // Besides storing the editor, passes it to both checkers created in the constructor.
            // This must happen before the control loads, because the Loaded path uses the editor.
            m_parent = parent;
            this.m_checkBranchCellAvailableThead.SetBranchTableEditor(m_parent);
            this.m_checkNeedToDeleteSymbolThread.SetBranchTableEditor(m_parent);
        }

        #region ApplyToTable        
        /// <summary>
        /// Enabled only when the combo has a valid index, at least one cell is selected, the
        /// selected item is a fitting item, and every selected cell that carries a ControlTag
        /// accepts the symbol for its header and branch. The loop stops at the first cell that
        /// fails. Example: cells A and B are selected, A fits and B does not, so the result is
        /// false. If no selected cell has a ControlTag, the result stays false.
        /// </summary>
        private void CanApplyToTableExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;

            if (Connections.ValidIndex >= 0 && SelectedBranches.SelectedBranchesDic.Count > 0)
            {
                BranchFittingComboxItem selectedItem = Connections.SelectedItem as BranchFittingComboxItem;
                if (selectedItem != null)
                {
                    ControlTag tag = null;
                    foreach (TextBox cell in SelectedBranches.SelectedBranchesDic.Values)
                    {
                        if (cell.Tag != null)
                        {
                            tag = cell.Tag as ControlTag;
                            if (tag != null)
                            {
                                bool isInFixedZone;
                                canExecute = BranchTableHelper.IsSymbolFitForBranchCell(m_parent.CurrentSpecFile.PipePartSpecification,
                                    selectedItem.SymbolName, tag.Header, tag.Branch, true, out isInFixedZone);
                                if (!canExecute)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            e.CanExecute = canExecute;
        }
        #endregion
        private void Apply_Invoke(object sender, RoutedEventArgs e)
        {
            // Nothing is applied without an open spec file. If the selected item is not a fitting
            // item, such as the multi entry, the set-branch call is skipped.
            if (m_parent.CurrentSpecFile == null || String.IsNullOrEmpty(Connections.SelectedItem.ToString()))
            {
                return;
            }

            BranchFittingComboxItem selectedItem = Connections.SelectedItem as BranchFittingComboxItem;
            if (selectedItem != null)
                controlsOfBranchTable.ExcuteSetBranchCommmand(selectedItem.SymbolName);
        }

        #region SelectionChange
        private void controlsOfBranchTable_CellClicked(object sender, BranchTableClickedEventArgs e)
        {
            // The multi-selection entry is enabled only when at least one cell is selected and the
            // spec offers at least one symbol. Clearing the cell selection disables it again.
            StringCollection symbolNames = m_parent.GetSymolNames();
            comboMultiItem.IsEnabled =  e.SelectedCellsCount > 0 && symbolNames.Count > 0;
        }
        #endregion
    }

    /// <summary>
    /// Event data for the cell helper's CellClicked event. It carries the number of selected cells,
    /// which decides whether the combo's multi entry is enabled.
    /// </summary>
    class BranchTableClickedEventArgs : RoutedEventArgs
    {
        private int m_count;        

        public int SelectedCellsCount
        {
            get { return this.m_count; }
            set { this.m_count = value; }
        }

        /// <summary>
        /// Passes the routed event to the base so the args travel along that event's route. The
        /// count is set separately through SelectedCellsCount.
        /// </summary>
        public BranchTableClickedEventArgs(RoutedEvent routedEvent):base(routedEvent)
        {
         
        }
    }  
}
