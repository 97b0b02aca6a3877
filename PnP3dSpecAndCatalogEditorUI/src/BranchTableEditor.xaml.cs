/*
 * A WPF user control that shows a branch table grid and its legend for the current spec file,
 * keeps a combo box of open specs, and reacts to spec-and-catalog events sent through a shared
 * manager. The constructor builds the grid and legend, links them back to this editor and
 * registers the event handler; the Loaded event places them into their borders and resets zoom.
 * Cell-edit events write text into grid text boxes and into the spec's branch table model, then
 * start an availability check on those cells. Choosing a combo item either raises an open or new
 * spec command or asks the manager to make that spec current. The title gets a trailing "*" while
 * the spec is modified.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
  using Autodesk.ZenlaTro.PartsRepository;
  using Autodesk.ZenlaTro.PartsRepository.Specification;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Controls;
  using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
  using System.Collections.Specialized;
  using Autodesk.ZenlaTro.DataObjects;

  /// <summary>
  /// Interaction logic for BranchTableEditor.xaml
  /// </summary>
  public partial class BranchTableEditor : UserControl {

    #region initialization
    /// <summary>
    /// The grid, the legend and this editor all hold the same manager, so an event raised by any of
    /// them reaches the handler registered below.
    /// </summary>
    public BranchTableEditor(ref SnCManager sncManager) {
      this.InitializeComponent();
      // No spec is current yet, so this loads default settings and the default axis titles.
      this.LoadBranchTableEditorSetting();
      m_SnCManager = sncManager;                     

      m_BranchTable = new BranchTable(ref sncManager);
      m_BranchTableLegend = new BranchTableLegend(ref sncManager);

      // Filling the borders and setting up the slider wait until Loaded, when the named XAML parts
      // are in the visual tree.
      Loaded += new RoutedEventHandler(BranchTableEditor_Loaded);
      m_BranchTableLegend.SetParent(this);
      m_BranchTable.SetParent(this);
      m_SnCManager.AddHandler(new SpecAndCatalog_EventHandler(BranchTableEditor_Handler));
    }

    void BranchTableEditor_Loaded(object sender, RoutedEventArgs e) {
      this.ExtraInitializeComponent();
      // Settings are loaded again here, so a spec assigned between construction and loading
      // supplies its own settings and axis titles.
      this.LoadBranchTableEditorSetting();
      this.RefreshTitle();
    }

    /// <summary>
    /// Restores zoom from the singleton control state. If the slider handler is attached, setting
    /// Value stores the value back and resizes the grid.
    /// </summary>
    internal void RetrieveExistingValue() {
      BranchTableControlState stateCollection = BranchTableControlState.getInstance();

    
      // only if there is a value
      if( !stateCollection.ZoomSliderlBarValue.Equals(0)) {
        this.ZoomSlider.Value = stateCollection.ZoomSliderlBarValue;
      }
    }

    /// <summary>
    /// The slider handler is detached while zoom is reset to MINSIZE, so the reset neither resizes
    /// the grid nor passes through the change handler. It is attached again at the end. Removing a
    /// delegate that was never added does nothing, so the first call is harmless.
    /// </summary>
    private void ExtraInitializeComponent() {
      this.BranchTableBorder.Child = m_BranchTable;
      this.LegendBorder.Child = m_BranchTableLegend;
      this.DetachSliderEvent();
      ZoomSlider.Minimum = BranchTableControls.MINSIZE;
      ZoomSlider.Maximum = BranchTableControls.MAXSIZE;
      ZoomSlider.Value = BranchTableControls.MINSIZE;
      BranchTableControlState.SetZoomSliderValue(ZoomSlider.Value);

      InitContainerDimension();
      this.AttachSliderEvent();
    }

    /// <summary>
    /// reset the container dimension.
    /// </summary>
    public void InitContainerDimension() {
      // NaN is WPF's auto size, so the container sizes itself to its content again.
      this.m_BranchTable.ControlContainer.Width = Double.NaN;
      this.m_BranchTable.ControlContainer.Height = Double.NaN;
    }
    #endregion

    #region event handle

    #region slider event
    /// <summary>
    /// Each call adds one more subscription, so two calls without a detach in between run the
    /// handler twice per change. DetachSliderEvent removes one matching subscription.
    /// </summary>
    public void AttachSliderEvent() {
      this.ZoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.BranchTableSlider_ValueChanged);
    }

    public void DetachSliderEvent() {
      this.ZoomSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(this.BranchTableSlider_ValueChanged);
    }
    #endregion

    #region Branch table events
    /// <summary>
    /// Forwards with this editor as the sender, so the handler below receives the event too.
    /// </summary>
    public void RaiseBranchTableEvent(SpecAndCatalog_EventArgs e) {
      m_SnCManager.RaiseEvent(this, e);
    }

    /// <summary>
    /// Handles events by type. The cell-edit branches go through methods that return early when no
    /// spec is current.
    /// </summary>
    private void BranchTableEditor_Handler(object sender, SpecAndCatalog_EventArgs e) {
      RootEventArgsData data = e.Data;

      switch (e.EventType) {
        case SnCEventType.CellEditedEvent:
          BranchTableCellEditedData btData = data as BranchTableCellEditedData;
          switch (btData.Type) {
            case BranchTableCellEditedType.EditCell:
            case BranchTableCellEditedType.MultiBranches:
            case BranchTableCellEditedType.SelectCell:
              // All three edit kinds carry one string, which is written into every selected cell.
              this.SetSelectedControlText(btData.Data as string);
              break;

            case BranchTableCellEditedType.eResolveUnavailable:
            case BranchTableCellEditedType.Unavailable:
              // Both unavailable kinds carry the cells to fix and the replacement text.
              this.ResoveUnavailableCellText(btData.Data as ResolveUnavailableData);
              break;

            case BranchTableCellEditedType.CheckSymbol:
            case BranchTableCellEditedType.UpdateMultiCells:
            case BranchTableCellEditedType.RemovedSymbol:
              // These kinds carry an ArrayList of SpecifiedBranchCell entries, each with its own
              // row, column and text.
              ArrayList list = btData.Data as ArrayList;
              this.UpdateRemovedSymbolCells(list);
              break;

          }

          // Every cell-edit event marks the spec modified, including edit types not handled above.
          // Without a current spec there is nothing to mark.
          if (this.CurrentSpecFile != null) this.CurrentSpecFile.SpecModified = true;
          break;
        case SnCEventType.BranchTableSaveSpecFileEvent:
          if (this.CurrentSpecFile != null) {
            // Accepting changes on the branch table data and clearing the flag makes the title
            // lose its "*" on the next refresh.
            this.CurrentSpecFile.PipePartSpecification.BranchTable.AcceptChanges();
            CurrentSpecFile.SpecModified = false;
          }

          break;
        case SnCEventType.BranchTableUpdateSymbolRowEvent:
          ArrayList symbolRows = (data as BranchSymbolRowData).BranchSymbolRows;
          // The updated rows are saved into the current spec, and the spec is marked modified.
          BranchTableSetupHelper.SaveBranchSymbolRows(CurrentSpecFile, symbolRows);
          CurrentSpecFile.SpecModified = true;
          break;
        case SnCEventType.BranchTableSaveSymbolRowEvent:
          ArrayList newSymbolRows = (data as BranchSymbolRowData).BranchSymbolRows;
          // An empty list, or no current spec, saves nothing and leaves the modified flag untouched.
          if (newSymbolRows.Count <= 0 || CurrentSpecFile == null)
            break;
          
          // After the rows are saved, each row's legend symbol, part type and part family id are
          // written into the helper's symbol family cache.
          BranchTableSetupHelper.SaveNewBranchSymbolRows(CurrentSpecFile, newSymbolRows);
          for (int i = 0; i < newSymbolRows.Count; i++) {
            BranchSymbolRow r = newSymbolRows[i] as BranchSymbolRow;
            BranchTableHelper.UpdateCachedSymbolFamily(r.BranchLegendSymbol, r.PartType, r.SpecPart.PartFamilyId, false);
          }

          CurrentSpecFile.SpecModified = true;
          break;

        case SnCEventType.BranchTableRemoveSymbolRowEvent: {
            StringCollection removeRows = (data as StringCollectionData).Data;
            if (removeRows.Count > 0) {
              // Cached symbols are deleted before the spec is changed. The combo box, the legend
              // and the modified flag are updated only when RemoveBranchSymbols reports true.
              BranchTableHelper.DeleteCachedSymbols(removeRows);
              if (BranchTableSetupHelper.RemoveBranchSymbols(CurrentSpecFile, removeRows)) {
                this.UpdateComboBoxAndLegendDisplay();
                this.CurrentSpecFile.SpecModified = true;
              }
            }
          }
          break;
        case SnCEventType.BranchTableTitleNameChangedEvent: {
            this.RefreshTitle();
          }
          break;
      }
    }
    #endregion

    #endregion

    #region Properties
    /// <summary>
    /// Setting this property refreshes nothing. RefreshWindow or RefreshTitle must follow for the
    /// change to show.
    /// </summary>
    SpecFileObject m_CurSpecFile = null;
    public SpecFileObject CurrentSpecFile {
      get { return m_CurSpecFile; }
      set { m_CurSpecFile = value; }
    }

    BranchTableEditorSettings m_settings = null;
    /// <summary>
    /// LoadBranchTableEditorSetting replaces this object on every load, so changes made to an
    /// earlier instance are not carried over.
    /// </summary>
    public BranchTableEditorSettings EditorSettings
    {
      get
      {
        return m_settings;
      }
      set
      {
        m_settings = value;
      }
    }

    /// <summary>
    /// LoadBranchTableEditorSetting always assigns m_settings, and the constructor calls it, so
    /// this is non-null after construction.
    /// </summary>
    public DisplayBranchCellsStyle DisplayBranchCellsStyle
    {
      get
      {
        return this.m_settings.DisplayBranchCellsStyle;
      }
    }

    #endregion

    #region private property
    SnCManager m_SnCManager = null;
    BranchTable m_BranchTable;

    BranchTableLegend m_BranchTableLegend;

    #endregion

    #region private util method
    /// <summary>
    /// When a spec is current, its own settings object is used, so edits go straight to the spec.
    /// Without a spec a fresh default object is created. The header shows the horizontal axis
    /// title, and the branch label shows the vertical one.
    /// </summary>
    private void LoadBranchTableEditorSetting() {
      if (CurrentSpecFile != null) {
        m_settings = CurrentSpecFile.PipePartSpecification.SpecSettings.BranchTableEditorSettings;
      } else {
        m_settings = new BranchTableEditorSettings();
      }

      // set header
      this.Header.Text = m_settings.HorizontalAxisTitle;
      // set branch title
      this.Branch.Text = m_settings.VerticalAxisTitle;
    }

    /// <summary>
    /// UpdateRemovedSymbolCells uses this to map a row and column index to a grid cell. A null
    /// result means no cell is at that position.
    /// </summary>
    public TextBox GetControlByControlIndex(int rowIndex, int colIndex) {
      return m_BranchTable.GetControlByControlIndex(rowIndex, colIndex);
    }
    #endregion

    #region UI control event handler
    private void SliderMinusImage_MouseDown(object sender, RoutedEventArgs e) {
      // One click moves zoom by ten small steps. WPF clamps Value to the slider's Minimum and
      // Maximum, which ExtraInitializeComponent sets to MINSIZE and MAXSIZE.
      ZoomSlider.Value -= BranchTableControls.SMALLCHANGEADJUST * 10;
    }

    private void SliderPlusImage_MouseDown(object sender, RoutedEventArgs e) {
      ZoomSlider.Value += BranchTableControls.SMALLCHANGEADJUST * 10;
    }

    private void BranchTableSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
      // A change whose old value is 0 is skipped: it is neither stored nor applied to the grid.
      if (e.OldValue.Equals(0)) {
        return;
      }

      // The value is stored in the singleton state, where RetrieveExistingValue can read it,
      // before the grid is resized.
      BranchTableControlState.getInstance().ZoomSliderlBarValue = e.NewValue;
      this.m_BranchTable.ResizeBranchTableGrid();

    }
    #endregion

    #region Current underlying interface
    #region public interface
    /// <summary>
    /// minimize legend
    /// </summary>
    public void minimizeLegend()
    {
      this.HelpText.Visibility = Visibility.Collapsed;
      // Only the legend column is resized. The branch table column keeps its current width.
      this.LegendRow.Width = new GridLength(1, GridUnitType.Auto);
    }
    /// <summary>
    /// display legend
    /// </summary>
    public void maximizeLegend()
    {
      this.HelpText.Visibility = Visibility.Visible;
      // The grid and legend share the width 3:1. For example, 800 px of free width gives 600 and
      // 200.
      this.BranchTableRow.Width = new GridLength(3, GridUnitType.Star);
      this.LegendRow.Width = new GridLength(1, GridUnitType.Star);
    }
    #endregion
    #region interface with old branch table edit
    /// <summary>
    /// Add Spec into Spec Combox Box.
    /// </summary>
    /// <param name="SpecObject"></param>
    public void SetSpec(ref SpecFileObject SpecObject) {
      // A null spec is ignored. Otherwise the cached part families and the control state are
      // cleared before anything else. An existing item is matched by its tooltip path, ignoring
      // case.
      if (SpecObject == null) return;
      // release current referenced familyParts
      BranchTableHelper.ReleaseCachedSymbolFamily();
      BranchTableControlState.getInstance().Clear();
      bool isTheSameFile = false;
      foreach (ComboBoxItem item in this.SpecListBox.Items) {
        if (item.ToolTip != null && string.Compare(item.ToolTip.ToString(), SpecObject.FileName, true) == 0) {

          if (!object.ReferenceEquals(this.SpecListBox.SelectedItem, item)) {
            // Selecting a different item raises SelectionChanged, which asks the manager to make
            // that spec current. Nothing more is done here.
            this.SpecListBox.SelectedItem = item;
            return;
          } else {
            isTheSameFile = true;
            break;
          }
        }
      }

      if (!isTheSameFile) {
        // New specs go in at the top, with the display name as content and the file path as
        // tooltip. Selecting index 0 raises SelectionChanged.
        ComboBoxItem it = new ComboBoxItem();
        it.Content = SpecObject.ToString();
        it.ToolTip = SpecObject.FileName;
        int selectedIndex = 0;
        this.SpecListBox.Items.Insert(0, it);
        this.SpecListBox.SelectedIndex = selectedIndex;
      } else {
        // Else the spec file has been already selected.
        this.RefreshTitle();
        // isSameFile ends up true when no spec is current or the file name differs. In that case
        // the spec object is replaced and the window rebuilt. When the file name matches, only the
        // object is replaced.
        bool isSameFile = true;
        if (this.m_CurSpecFile != null && this.m_CurSpecFile.FileName == SpecObject.FileName) {
          isSameFile = false;
        }
        this.m_CurSpecFile = SpecObject;
        if (isSameFile) {
          this.RefreshWindow(true);
        }
      }
    }
    /// <summary>
    /// Remove Spec file from Combox Box.
    /// </summary>
    /// <param name="SpecPath"></param>
    public void RemoveSpec(string SpecPath) {
      // Unlike SetSpec, the path match here is exact and case-sensitive. After removal, the first
      // remaining item is selected only if it has both content and a tooltip. Otherwise the
      // selection is cleared.
      ComboBoxItem itemFound = null;
      foreach (ComboBoxItem item in this.SpecListBox.Items) {
        if (item != null && item.ToolTip != null && item.ToolTip.ToString() == SpecPath) {
          itemFound = item;
          break;
        }
      }
      if (itemFound != null) {
        this.SpecListBox.Items.Remove(itemFound);
        if (this.SpecListBox.Items.Count > 0) {
          ComboBoxItem selectItem;
          selectItem = this.SpecListBox.Items[0] as ComboBoxItem;
          if (selectItem != null && selectItem.Content != null && selectItem.ToolTip != null) {
            this.SpecListBox.SelectedIndex = 0;
          } else {
            this.SpecListBox.SelectedIndex = -1; // indicate no spec file
          }
        } else {
          this.SpecListBox.SelectedIndex = -1; // indicate no spec file
        }
      }
    }

    /// <summary>
    /// event handler for the combo box changed of Spec , before the selection .
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void SpecComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      string specName = string.Empty;
      string specPath = string.Empty;
      // Command entries have a TextBlock as content, with its Tag naming the command. Spec entries
      // carry the spec name as content and the path as tooltip.
      ComboBoxItem item = this.SpecListBox.SelectedItem as ComboBoxItem;

      if (item != null) {
        TextBlock text = item.Content as TextBlock;
        if (text != null) {

          //it's text block
          RootEventArgsData eventArg = new RootEventArgsData();
          string name = text.Tag as string;
          if (name == "OpenSpec") {
            // The command event carries an empty RootEventArgsData.
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.BranchTableOpenSpecFileEvent, eventArg));
          } else if (name == "NewSpec") {
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.BranchTableNewSpecFileEvent, eventArg));
          }

          // If the command left the selection unchanged, the item matching the current spec by
          // both name and file is reselected. Without a match the editor is emptied and the
          // selection cleared. Without a current spec nothing matches.
          if (object.ReferenceEquals(this.SpecListBox.SelectedItem, item)) {
            foreach (ComboBoxItem item2 in this.SpecListBox.Items) {
              if (m_CurSpecFile != null && item2.Content != null && item2.ToolTip != null && item2.Content.ToString() == m_CurSpecFile.PipePartSpecification.Name && item2.ToolTip.ToString() == m_CurSpecFile.FileName) {
                this.SpecListBox.SelectedItem = item2;
                return;
              }
            }
            this.m_CurSpecFile = null; // clean
            this.m_BranchTable.ExtraInitializeComponent();
            this.m_BranchTableLegend.RefreshLengendContent();
            this.SpecListBox.SelectedIndex = -1;
          }
          return;
        } else if (item.Content != null && item.ToolTip != null) {
          specName = item.Content.ToString();
          specPath = item.ToolTip.ToString();

        }
      }

      // A cleared selection or an item without name or path empties the editor. For example, after
      // RemoveSpec sets SelectedIndex to -1, item is null and both strings stay empty.
      if (String.IsNullOrEmpty(specName) || String.IsNullOrEmpty(specPath)) {
        this.m_CurSpecFile = null;
        this.m_BranchTable.ExtraInitializeComponent();
        this.m_BranchTableLegend.RefreshLengendContent();

      } else {
        StringData sData = new StringData(specPath);

        // Only the path is sent. The current spec is not assigned here but by whatever handles
        // this event.
        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.BranchTableSetCurrentSpecFileEvent, sData));
      }
      this.RefreshTitle();

    }

    /// <summary>
    /// With a current spec the title is the formatted resource with the file name, plus "*" while
    /// modified. Without one it is the generic editor title.
    /// </summary>
    void RefreshTitle() {
      string title = "" ;
      if(  this.m_CurSpecFile != null) {
        title = string.Format(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_FRMT_BRANCH_TABLE, this.m_CurSpecFile.FileName);
        
        if( this.CurrentSpecFile.SpecModified ) {
          title += "*";
        }
      } else {
        title = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_TITLE_BRANCH_TABLE_EDITOR;
      }
      SpecSheetName.Text  = title;
    
    }


    /// <summary>
    /// isRecreate rebuilds the grid and resets zoom to MINSIZE. False only reloads the grid's
    /// branch combo box. In both cases settings are reloaded from the current spec before the cells
    /// and legend are redrawn, and the title is refreshed last.
    /// </summary>
    public void RefreshWindow(bool isRecreate) {

      if (isRecreate == true) {
        m_BranchTable.ExtraInitializeComponent();

        // The slider handler stays attached here, so a value change passes through
        // BranchTableSlider_ValueChanged.
        this.ZoomSlider.Value = BranchTableControls.MINSIZE;
        BranchTableControlState.SetZoomSliderValue(ZoomSlider.Value);
      } else {
        m_BranchTable.LoadBranchCombox();
      }

      this.LoadBranchTableEditorSetting();
      m_BranchTable.UpdateBranchCellsDisplay();

      this.m_BranchTableLegend.RefreshLengendContent();

      m_BranchTable.CheckBranchSizeAvailable();

      RefreshTitle();
    }

    /// <summary>
    /// after set font or remove a branch size, need to update
    /// </summary>
    public void UpdateComboBoxAndLegendDisplay() {
      // Called after a branch symbol removal succeeds, so the combo box and legend stop showing
      // the removed entries.
      m_BranchTable.LoadBranchCombox();
      this.m_BranchTableLegend.RefreshLengendContent();
    }
    #endregion

    #region interface with menu action
    /// <summary>
    /// raise edit event other than user input from text box. Setting menu need it.!!!
    /// 
    /// </summary>
    /// <param name="type"></param>
    /// <param name="data"></param>
    public void RaiseBranchTableEditEvent( BranchTableCellEditedType type, object data) {
      // Lets callers such as menu commands raise the same edit event that typing into a cell
      // raises.
      m_BranchTable.RaiseBranchTableEditEvent(type, data);
    }

    public string GetLegendNotes() {
      // The notes resource prefix is joined with the notes from the settings loaded last.
      return Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_LEGEND_NOTES + EditorSettings.LegendNotes;
    }
    
    public Autodesk.ZenlaTro.PartsRepository.Specification.DisplayLegendNotesType GetDisplayLegendNotesType()
    {
      return this.EditorSettings.DisplayLegendNotesType;
    }

    /// <summary>
    /// Returns a new empty collection when no spec is current. Otherwise it reloads the rows into
    /// the helper and returns the helper's own LegendSymbols collection, not a copy.
    /// </summary>
    public StringCollection GetSymolNames() {
      StringCollection names = new StringCollection();
      if (CurrentSpecFile == null) return names;

      BranchTableSetupHelper.LoadBranchSymbolRows(CurrentSpecFile);
      return BranchTableSetupHelper.LegendSymbols;
    }

    /// <summary>
    /// Same pattern as GetSymolNames, returning the helper's LegendNames collection.
    /// </summary>
    public StringCollection GetSymolDescriptions() {
      StringCollection names = new StringCollection();
      if (CurrentSpecFile == null) return names;

      BranchTableSetupHelper.LoadBranchSymbolRows(CurrentSpecFile);
      return BranchTableSetupHelper.LegendNames;
    }

    #endregion

    #region private call back from awt object

    /// <summary>
    /// Writes the text into every cell in the shared SelectedBranchesDic. An undo start mark is
    /// written only when at least one cell is selected. The availability check then runs over the
    /// same cells.
    /// </summary>
    void SetSelectedControlText(string text) {
      if (CurrentSpecFile == null) return;

      //get current branch table
      Autodesk.ZenlaTro.PartsRepository.Specification.BranchTable thebranchtable = CurrentSpecFile.PipePartSpecification.BranchTable.Branches;
      if (thebranchtable == null) return;

      ICollection controls = SelectedBranches.SelectedBranchesDic.Values;
      if (controls.Count > 0) {
        this.m_CurSpecFile.UndoRecorder.WriteStartMark("Adding Branches");
      }

      foreach (object obj in controls) {
        TextBox tbox = obj as TextBox;
        SetSpecifiedCellText(thebranchtable, tbox, text);
      }

      CheckBranchSymbolAvailabilityForCells task = new CheckBranchSymbolAvailabilityForCells();
      task.SetBranchTableEditor(this);
      task.Start(this.CurrentSpecFile, controls);
    }

    /// <summary>
    /// handle unavaliable cell text.
    /// </summary>
    /// <param name="rudData"></param>
    private void ResoveUnavailableCellText(ResolveUnavailableData rudData) {
      // Each listed text box with a ControlTag gets the new text and a background recomputed for
      // the shading setting. The availability check runs over the whole list, including any
      // entries skipped here.
      if (this.CurrentSpecFile == null || rudData == null)  return;


      //get current branch table
      Autodesk.ZenlaTro.PartsRepository.Specification.BranchTable thebranchtable = CurrentSpecFile.PipePartSpecification.BranchTable.Branches;
      if (thebranchtable == null) return;
      List<TextBox> controls = rudData.UnavailableCells;
       if (controls.Count > 0) {
        this.m_CurSpecFile.UndoRecorder.WriteStartMark("Adding Branches");
      }

      foreach (TextBox tbox in controls) {
        if (tbox != null) {
          ControlTag ctag = tbox.Tag as ControlTag;
          if (ctag != null) { // we are need to update state and reset background
            SetSpecifiedCellText(thebranchtable, tbox, rudData.NewText);
            tbox.Background = BranchTableControls.GetAvailableOrSelectedBackground(tbox, ctag, this.EditorSettings.IsDisplayCellShaded);
          }
        }
      }

      // call to update command availability
      CheckBranchSymbolAvailabilityForCells task = new CheckBranchSymbolAvailabilityForCells();
      task.SetBranchTableEditor(this);
      task.Start(this.CurrentSpecFile, rudData.UnavailableCells);
    }


    /// <summary>
    /// Update branchCells when delete symbol
    /// </summary>
    /// <param name="specifiedBranchCellList"></param>
    private void UpdateRemovedSymbolCells(ArrayList specifiedBranchCellList) {
      // Each entry is mapped to its grid cell by row and column. Entries with no cell at that
      // position are skipped and left out of the availability check.
      if (this.CurrentSpecFile == null) return;

      //get current branch table
      Autodesk.ZenlaTro.PartsRepository.Specification.BranchTable thebranchtable = CurrentSpecFile.PipePartSpecification.BranchTable.Branches;
      if (thebranchtable == null) return;

      if (specifiedBranchCellList.Count > 0) {
        this.m_CurSpecFile.UndoRecorder.WriteStartMark("Adding Branches");
      }

      ArrayList controls = new ArrayList();

      foreach (object item in specifiedBranchCellList) {
        SpecifiedBranchCell specifiedBranchCell = item as SpecifiedBranchCell;
        TextBox control = this.GetControlByControlIndex(specifiedBranchCell.RowIndex, specifiedBranchCell.ColIndex);
        if (control != null) {
          SetSpecifiedCellText(thebranchtable, control, specifiedBranchCell.Text);
          controls.Add(control);
        }
      }

      // call to update command availability
      CheckBranchSymbolAvailabilityForCells task = new CheckBranchSymbolAvailabilityForCells();
      task.SetBranchTableEditor(this);
      task.Start(this.CurrentSpecFile, controls);
    }



    /// <summary>
    /// The tag must be a ControlTag. The text box shows the text formatted for the display style,
    /// while the tag keeps the raw text. The tag's header and branch strings are parsed back into
    /// nominal diameters. A new item built from the raw text replaces the table entry at that pair,
    /// so branches from the old entry are not kept.
    /// </summary>
    void SetSpecifiedCellText(Autodesk.ZenlaTro.PartsRepository.Specification.BranchTable table, TextBox tBox, string text) {
      if (table == null) return;

      //set display text, remember the original text
      tBox.Text = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Helper.FormatBranchCellText(this.DisplayBranchCellsStyle, text);
      ControlTag tag = tBox.Tag as ControlTag;
      tag.Text = text; // set the orignal text.

      //The header and branch stored in the controltag is text.
      NominalDiameter header = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Helper.FromString(tag.Header);
      NominalDiameter branch = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Helper.FromString(tag.Branch);
      //update the table
      Autodesk.ZenlaTro.PartsRepository.Specification.BranchTableItem branchTableItem = new Autodesk.ZenlaTro.PartsRepository.Specification.BranchTableItem(header, branch);      
      var ways = MultiBranchDlgHelper.TryParseMultiBranches(text);
      foreach (string way in ways)
      {
        branchTableItem.Branches.Add(way);
      }
      table[header, branch] = branchTableItem;
    }

    /// <summary>
    /// Builds a print page from the page setup settings. Margins are taken off the page size: for
    /// example, a width of 800 with left and right margins of 50 gives a panel 700 wide. Any
    /// exception yields an empty list.
    /// </summary>
    public ArrayList GetPrintElement(double Width, double Height)
    {
      ArrayList items = new ArrayList();
      try
      {
        PageSetupSettings settings = null;
        XmlIO_Helper.ReadPageSetupUserSettingsXML(ref settings);
        
        double MarginedWidth = Width - (settings.LeftMargin + settings.RightMargin);
        double MarginedHeight = Height - (settings.TopMargin + settings.BottomMargin);
        
        DockPanel bp = new DockPanel();
        bp.Width = MarginedWidth;
        bp.Height = MarginedHeight;
        bp.Margin = new Thickness(settings.LeftMargin, settings.TopMargin, settings.RightMargin, settings.BottomMargin);
        bp.LastChildFill = true;

        TextBlock tHeader = new TextBlock();
        tHeader.Text = this.Header.Text;
        tHeader.VerticalAlignment = VerticalAlignment.Center;
        tHeader.HorizontalAlignment = HorizontalAlignment.Center;
        tHeader.FontSize = 14;
        bp.Children.Add(tHeader);        
        // The header docks at the top, the rotated branch label docks on the left, and with
        // LastChildFill the grid added last fills the remaining space.
        DockPanel.SetDock(tHeader, Dock.Top);

        TextBlock tBranch = new TextBlock();
        tBranch.Text = this.Branch.Text;
        tBranch.VerticalAlignment = VerticalAlignment.Center;
        tBranch.HorizontalAlignment = HorizontalAlignment.Center;
        tBranch.FontSize = 14;

        RotateTransform rotateTransform = new RotateTransform(-90);
        // A LayoutTransform makes layout reserve the rotated size, so the label takes up a narrow
        // column and reads from bottom to top.
        tBranch.LayoutTransform = rotateTransform;
        bp.Children.Add(tBranch);
        DockPanel.SetDock(tBranch, Dock.Left);

        // The grid is given the full page Width and Height, not the margined size.
        Grid grid = this.m_BranchTable.GetPrintElement(Width, Height);
        bp.Children.Add(grid);
        items.Add(bp);
      }
      catch
      {
      }
      return items;
    }

    public PnP3dBrachTableExportSource GetBranchTableExportElement() {
      // The export name is the spec's file name without its extension. The grid passed on is the
      // live container, not a copy, and null is returned when it is missing.
      Grid exportedGrid = m_BranchTable.ControlContainer;
      
      if (null != exportedGrid) {
        return new PnP3dBrachTableExportSource(System.IO.Path.GetFileNameWithoutExtension(this.m_CurSpecFile.FileName), exportedGrid, this.GetSymolNames(), this.GetSymolDescriptions(),
              this.GetLegendNotes(), Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_BRANCH_TABLE_LEGEND_LEGEND);
      }
      return null;
    }
    #endregion

    #region Copy/cut/paste
    public void PerformCut() {
      // Cut, copy and paste are all handled by the grid, which holds the cell selection.
      this.m_BranchTable.PerformCut();
    }
    /// <summary>
    /// perform copy action
    /// </summary>
    public void PerformCopy() {
      this.m_BranchTable.PerformCopy();
    }

    /// <summary>
    /// return true if paste is allowed
    /// </summary>
    /// <returns></returns>
    public bool AllowPaste() {
      return this.m_BranchTable.AllowPaste();
    }

    /// <summary>
    /// perform paste
    /// </summary>
    public void PerformPaste() {
      this.m_BranchTable.PerformPaste();
    }
    #endregion

    public void ShowBranchSizeAvailableDialog(List<ControlTag> sizeUnavailableTagList) {
      // Forwards the size-unavailable tags to the grid, which shows the dialog.
      this.m_BranchTable.ShowBranchSizeAvailableDialog(sizeUnavailableTagList);
    }
  }
  #endregion
}
