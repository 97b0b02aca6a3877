/*
 * Lets the user pick which branch symbols of a pipe spec to use and in what priority order, in a
 * WPF window that hosts a WinForms DataGridView. The caller sets CurrentSpect and the saved
 * comma-separated symbols in SelectedBranchSymbols; on Loaded the grid is built from the spec's
 * legend symbols, the saved symbols are checked and moved to the top in their saved order, and
 * priorities are numbered. Checking rows or moving them up and down renumbers the checked rows
 * 1..n in grid order and rewrites the text box. OK and Apply raise a CellEditedEvent through the
 * SnCManager carrying that text. MultiBranchDlgHelper builds the columns, cells and row data, and
 * parses the symbol string.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
  using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
  using Autodesk.ZenlaTro.PnPAcExeBrandRes;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;

  using DataGridViewCellEventHandler = System.Windows.Forms.DataGridViewCellEventHandler;
  using DataGridView = System.Windows.Forms.DataGridView;

  public partial class MultiBranchSelDlg : Window
  {
    /// <summary>
    /// Receives the CellEditedEvent raised by OK and Apply.
    /// </summary>
    private SnCManager m_SnCManager;
    /// <summary>
    /// Read in MakeDataGridViewRows, so it must be set through CurrentSpect before the window
    /// loads.
    /// </summary>
    private SpecFileObject m_CurSpecFile;

    /// <summary>
    /// Holds MultiBranchRow objects; replaced on load, and the grid rows are first added in this
    /// list's order before being reordered.
    /// </summary>
    private ArrayList m_multiBranchSymbolRows = new ArrayList();

    public SpecFileObject CurrentSpect
    {
      get { return this.m_CurSpecFile; }
      set { this.m_CurSpecFile = value; }
    }

    /// <summary>
    /// Backed by the text box: the caller sets it before showing the dialog to say which symbols
    /// are already chosen, and RefreshPriority rewrites it with the checked symbols in priority
    /// order.
    /// </summary>
    public string SelectedBranchSymbols
    {
      get { return this.MultiBranchNameTextBox.Text; }
      set { this.MultiBranchNameTextBox.Text = value; }
    }

    public ArrayList MultiBranchSymbolRows
    {
      get
      {
        return this.m_multiBranchSymbolRows;
      }
      set
      {
        this.m_multiBranchSymbolRows = value;
      }
    }

    /// <summary>
    /// InitializeComponent must run first because ExtraInitializeComponent hooks events on the
    /// gridView it creates.
    /// </summary>
    public MultiBranchSelDlg(ref SnCManager sncManager)
    {
      this.InitializeComponent();
      this.ExtraInitializeComponent(ref sncManager);
    }

    /// <summary>
    /// The ref argument is only read and stored; the caller's variable is not reassigned.
    /// </summary>
    private void ExtraInitializeComponent(ref SnCManager sncManager)
    {
      this.Icon = (ImageSource)HelperUtils.loadIcon(PnPAcExeBrandRes.Resourses.SEAppIco);
      this.m_SnCManager = sncManager;

      this.gridView.CellContentClick += new DataGridViewCellEventHandler(gridView_CellContentClick);
      AddSelectionChangedHandler();
    }

    private void AddSelectionChangedHandler()
    {
      this.gridView.SelectionChanged += new System.EventHandler(this.gridView_SelectionChanged);
    }

    private void RemoveSelectionChangedHandler()
    {
      this.gridView.SelectionChanged -= new System.EventHandler(this.gridView_SelectionChanged);
    }

    /// <summary>
    /// Columns must exist before rows are added, because every row is built with one cell per
    /// column in the same order.
    /// </summary>
    private void MultiBranchSelDlg_Loaded(object sender, RoutedEventArgs e)
    {
      this.MakeDataGridViewColumns();
      this.MakeDataGridViewRows();
      this.gridView.BackgroundColor = System.Drawing.SystemColors.Control;
      this.SetPriorityButtonStatus(false);
      Helper.DisableMaxmizeAndMinimizBox(this);
    }

    /// <summary>
    /// Clearing the selection and selecting a row both raise SelectionChanged again, so the handler
    /// is detached around them to avoid re-entering itself.
    /// </summary>
    private void gridView_SelectionChanged(Object sender, EventArgs e)
    {
      // When initially displaying this dialog, the first row will be highlighted instead of current cell.
      // This is unwied disply effect.
      // So check if current cell is certain cell, and then override the behavior.
      if (this.gridView.CurrentCell != null)
      {
        // At first remove selection changed event handler, or the following operation will raise this event handler function also.
        RemoveSelectionChangedHandler();
        {
          System.Windows.Forms.DataGridViewCell currentCell = this.gridView.CurrentCell;

          this.gridView.ClearSelection();
          // Selects the whole row of the current cell, so a click anywhere in a row highlights
          // that row.
          this.gridView.Rows[currentCell.RowIndex].Selected = true;
        }
        AddSelectionChangedHandler();
      }

      //update the button status
      SetPriorityButtonStatus(false);
    }

    /// <summary>
    /// Prefers the first selected row and falls back to the row of the current cell; may return
    /// null when the grid has neither.
    /// </summary>
    private System.Windows.Forms.DataGridViewRow GetCurrentRow()
    {
      if (this.gridView.SelectedRows.Count <= 0)
      {
        return this.gridView.CurrentRow;
      }
      return this.gridView.SelectedRows[0];
    }

    /// <summary>
    /// Enables Move Up only when the current row is checked and some checked row lies above it, and
    /// Move Down only when some checked row lies below. Pass true from the click handler: during
    /// CellContentClick the checkbox's new state is only in EditedFormattedValue, while Value still
    /// holds the old one.
    /// </summary>
    private void SetPriorityButtonStatus(bool bEditedFormatted)
    {
      this.MoveUpButton.IsEnabled = false;
      this.MoveDownButton.IsEnabled = false;

      System.Windows.Forms.DataGridViewRow curRow = GetCurrentRow();
      if (curRow == null)
      {
        return;
      }

      object checkValue;
      if (bEditedFormatted)
      {
        checkValue = curRow.Cells[(int)MultiBranchGridColumnIndex.UseBranch].EditedFormattedValue;
      }
      else
      {
        checkValue = curRow.Cells[(int)MultiBranchGridColumnIndex.UseBranch].Value;
      }

      // An unchecked, empty or null UseBranch cell leaves both buttons disabled.
      if (!((checkValue != null) && (checkValue.ToString() != string.Empty) && ((bool)checkValue)))
      {
        return;
      }

      int rowIndex = curRow.Index;

      bool isFirst = true;
      for (int i = 0; i < rowIndex; i++)
      {
        object bGlue = this.gridView.Rows[i].Cells[(int)MultiBranchGridColumnIndex.UseBranch].Value;
        if ((bGlue != null) && (bGlue.ToString() != string.Empty) && ((bool)bGlue))
        {
          isFirst = false;
          break;
        }
      }

      bool isLast = true;
      for (int i = rowIndex + 1; i < this.gridView.Rows.Count; i++)
      {
        object bGlue = this.gridView.Rows[i].Cells[(int)MultiBranchGridColumnIndex.UseBranch].Value;
        if ((bGlue != null) && (bGlue.ToString() != string.Empty) && ((bool)bGlue))
        {
          isLast = false;
          break;
        }
      }

      if (!isFirst)
      {
        this.MoveUpButton.IsEnabled = true;
      }

      if (!isLast)
      {
        this.MoveDownButton.IsEnabled = true;
      }
    }

    /// <summary>
    /// Swaps the current row with the row whose priority is one lower, then renumbers. For example,
    /// with A=1 at index 0 and C=2 at index 2, moving C up removes C and inserts it at A's index 0,
    /// giving C, A, B and priorities C=1, A=2.
    /// </summary>
    private void MoveUpButton_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.DataGridViewRow curRow = GetCurrentRow();

      object oCurrentOrdinal = curRow.Cells[(int)MultiBranchGridColumnIndex.PartUsePriority].Value;

      if (oCurrentOrdinal == null)
      {
        return;
      }

      int oCurrentOrdinalIndex = int.Parse(oCurrentOrdinal.ToString());

      // Priority 1 is already first, so nothing moves.
      if (oCurrentOrdinalIndex <= 1)
      {
        return;
      }

      int ncurrentColumnIndex = this.gridView.CurrentCell.ColumnIndex;
      // Writes any pending cell edit into Value before the row is removed and reinserted.
      this.CommitCurrentCellEditing(this.gridView.CurrentCell);

      for (int i = 0; i < curRow.Index; i++)
      {
        System.Windows.Forms.DataGridViewRow tmpRow = this.gridView.Rows[i];

        //Find the row whose index is modified
        object orderVal = tmpRow.Cells[(int)MultiBranchGridColumnIndex.PartUsePriority].Value;
        if (orderVal == null)
        {
          continue;
        }
        if (orderVal.ToString() == (oCurrentOrdinalIndex - 1).ToString())
        {
          this.gridView.Rows.Remove(curRow);
          // tmpRow lies above curRow, so removing curRow leaves tmpRow.Index unchanged and the
          // insert lands just before it.
          this.gridView.Rows.Insert(tmpRow.Index, curRow);

          // RefreshPriority renumbers cells but does not move rows, so this index is still valid
          // afterwards.
          int rowIndex = curRow.Index;
          RefreshPriority();

          //the cell changed indirectly, we need to refresh the current cell and de-higlight current row.
          this.gridView.CurrentCell = this.gridView.Rows[rowIndex].Cells[ncurrentColumnIndex];
          this.gridView.Rows[rowIndex].Selected = true;

          SetPriorityButtonStatus(false);
          break;
        }
      }
    }

    /// <summary>
    /// Copies the edited value into Value only while the cell is in edit mode; a null cell or a
    /// cell not being edited is left alone.
    /// </summary>
    private void CommitCurrentCellEditing(System.Windows.Forms.DataGridViewCell currentCell)
    {
      if (currentCell != null)
      {
        if (currentCell.IsInEditMode)
        {
          currentCell.Value = currentCell.EditedFormattedValue;
        }
      }
    }

    /// <summary>
    /// Mirror of MoveUpButton_Click: looks below the current row for priority + 1. There is no
    /// upper bound check; if no row below holds that number the loop ends and nothing moves.
    /// </summary>
    private void MoveDownButton_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.DataGridViewRow curRow = GetCurrentRow();

      object oCurrentOrdinal = curRow.Cells[(int)MultiBranchGridColumnIndex.PartUsePriority].Value;

      if (oCurrentOrdinal == null)
      {
        return;
      }

      int oCurrentOrdinalIndex = int.Parse(oCurrentOrdinal.ToString());

      int ncurrentColumnIndex = this.gridView.CurrentCell.ColumnIndex;
      this.CommitCurrentCellEditing(this.gridView.CurrentCell);

      for (int i = curRow.Index + 1; i < this.gridView.Rows.Count; i++)
      {
        System.Windows.Forms.DataGridViewRow tmpRow = this.gridView.Rows[i];

        //Find the row whose index is modified
        object orderVal = tmpRow.Cells[(int)MultiBranchGridColumnIndex.PartUsePriority].Value;
        if (orderVal == null)
        {
          continue;
        }
        if (orderVal.ToString() == (oCurrentOrdinalIndex + 1).ToString())
        {
          this.gridView.Rows.Remove(curRow);
          // curRow lies above tmpRow, so removing it shifts tmpRow.Index down by one; inserting at
          // tmpRow.Index + 1 places curRow just after it. Example: [A(1), B(2)], moving A down
          // removes A, B becomes index 0, and A is inserted at 1, giving [B, A].
          this.gridView.Rows.Insert(tmpRow.Index + 1, curRow);

          int rowIndex = curRow.Index;
          RefreshPriority();

          //the cell changed indirectly, we need to refresh the current cell and de-higlight current row.
          this.gridView.CurrentCell = this.gridView.Rows[rowIndex].Cells[ncurrentColumnIndex];
          this.gridView.Rows[rowIndex].Selected = true;

          SetPriorityButtonStatus(false);
          break;
        }
      }
    }

    private void gridView_CellContentClick(Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
    {
      // Header clicks arrive with RowIndex -1 and are ignored.
      if ((e.RowIndex < 0) || (e.RowIndex >= this.gridView.Rows.Count))
        return;

      if (e.ColumnIndex == (int)MultiBranchGridColumnIndex.UseBranch)
      {
        // The checkbox value is not committed yet, so the new state is read from
        // EditedFormattedValue.
        object oGlue = this.gridView.Rows[e.RowIndex].Cells[e.ColumnIndex].EditedFormattedValue;
        bool bGlue = (oGlue != null) && (oGlue.ToString() != string.Empty) && ((bool)oGlue);
        UseBranch(bGlue, e.RowIndex);

        // Repaints so the changed back colors and priority cells show at once.
        this.gridView.Invalidate();
        SetPriorityButtonStatus(true);
      }
    }

    /// <summary>
    /// Set back color for whole multibranch grid view row
    /// </summary>
    /// <param name="bChecked">check flag</param>
    /// <param name="rowIndex">row index</param>
    private void SetGridViewRowBackColor(bool bChecked, int rowIndex)
    {
      // An index outside the grid is ignored.
      if ((rowIndex >= 0) && (rowIndex < this.gridView.Rows.Count))
      {
        System.Windows.Forms.DataGridViewRow theRow = this.gridView.Rows[rowIndex];

        //set status to un-checked
        if (!bChecked)
        {
          foreach (System.Windows.Forms.DataGridViewCell cell in theRow.Cells)
          {
            // Unchecked rows get the inactive color so they stand out from the chosen branches.
            cell.Style.BackColor = System.Drawing.SystemColors.InactiveBorder;
          }
        }
        //set status to checked
        else
        {
          foreach (System.Windows.Forms.DataGridViewCell cell in theRow.Cells)
          {
            cell.Style.BackColor = this.gridView.DefaultCellStyle.BackColor;
          }
        }
      }
    }

    /// <summary>
    /// Set back color for whole multibranch grid view
    /// </summary>
    private void SetGridViewRowBackColor()
    {
      // Column 0 is UseBranch. A DBNull value counts as checked as well as the text "True";
      // anything else paints the row as unchecked.
      for (int i = 0; i < this.gridView.Rows.Count; i++)
      {
        System.Windows.Forms.DataGridViewRow theRow = this.gridView.Rows[i];
        if ((theRow.Cells[0].EditedFormattedValue is System.DBNull) ||
              (theRow.Cells[0].EditedFormattedValue.ToString() == Boolean.TrueString))
        {
          SetGridViewRowBackColor(true, i);
        }
        else
        {
          SetGridViewRowBackColor(false, i);
        }
      }
    }

    /// <summary>
    /// Clears the priority of an unchecked branch, updates the row color and refreshes
    /// the priorities and the list of selected branches
    /// </summary>
    private void UseBranch(bool bChecked, int rowIndex)
    {
      // Only unchecked rows have their priority cleared here; checked rows get their number from
      // RefreshPriority.
      if (!bChecked)
      {
        //clear the priority
        this.gridView.Rows[rowIndex].Cells[(int)MultiBranchGridColumnIndex.PartUsePriority].Value = string.Empty;
      }

      SetGridViewRowBackColor(bChecked, rowIndex);

      RefreshPriority();
    }

    /// <summary>
    /// Numbers checked rows 1, 2, 3 in grid order and joins their symbols with commas into the text
    /// box. Example: rows C (checked), A (checked), B (unchecked) give C=1, A=2 and the text "C,A".
    /// Unchecked rows' priority cells are not touched, so they keep whatever was set before, which
    /// is empty from loading or from UseBranch.
    /// </summary>
    private void RefreshPriority()
    {
      int priority = 0;

      string multibranch = string.Empty;
      for (int i = 0; i < this.gridView.Rows.Count; i++)
      {
        System.Windows.Forms.DataGridViewRow tmpRow = this.gridView.Rows[i];
        // Uses EditedFormattedValue so a checkbox clicked but not yet committed is already
        // counted.
        object oGlue = tmpRow.Cells[(int)MultiBranchGridColumnIndex.UseBranch].EditedFormattedValue;
        bool bGlue = (oGlue != null) && (oGlue.ToString() != string.Empty) && ((bool)oGlue);
        if (bGlue)
        {
          priority++;
          tmpRow.Cells[(int)MultiBranchGridColumnIndex.PartUsePriority].Value = priority.ToString();
          if (priority == 1)
          {
            multibranch = tmpRow.Cells[(int)MultiBranchGridColumnIndex.BranchSymbol].Value.ToString();
          }
          else
          {
            multibranch = multibranch + "," + tmpRow.Cells[(int)MultiBranchGridColumnIndex.BranchSymbol].Value.ToString();
          }
        }
      }
      this.SelectedBranchSymbols = multibranch;
    }

    /// <summary>
    /// Builds the same comma-joined list as RefreshPriority but from committed Value, without
    /// writing priorities or the text box.
    /// </summary>
    private string GetBranchSymbolString()
    {
      string value = string.Empty;
      for (int i = 0; i < this.gridView.Rows.Count; i++)
      {
        System.Windows.Forms.DataGridViewRow tmpRow = this.gridView.Rows[i];
        object bGlue = tmpRow.Cells[(int)MultiBranchGridColumnIndex.UseBranch].Value;
        if ((bGlue != null) && (bGlue.ToString() != string.Empty) && ((bool)bGlue))
        {
          if (value == string.Empty)
          {
            value = tmpRow.Cells[(int)MultiBranchGridColumnIndex.BranchSymbol].Value.ToString();
          }
          else
          {
            value = value + "," + tmpRow.Cells[(int)MultiBranchGridColumnIndex.BranchSymbol].Value.ToString();
          }
        }
      }
      return value;
    }

    /// <summary>
    /// Make data grid view columns for this dialog
    /// </summary>
    private void MakeDataGridViewColumns()
    {
      // Clearing rows and columns lets the grid be rebuilt from scratch each time the window
      // loads.
      DataGridView theGrid = this.FindName("gridView") as System.Windows.Forms.DataGridView;

      theGrid.Rows.Clear();
      theGrid.Columns.Clear();

      // Set column height size inside common dialog
      theGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;

      // Decide whether the row header (the leftmost column) is visible.
      theGrid.RowHeadersVisible = false;

      // Determines whether the DataGridView displays an empty row for adding new rows.
      theGrid.AllowUserToAddRows = false;

      // Add columns for multibranch-data grid
      for (int i = 0; i < 4; i++)
      {
        System.Windows.Forms.DataGridViewColumn theColumn = MultiBranchDlgHelper.MakeDataGridViewColumn((MultiBranchGridColumnIndex)i);
        theColumn.Name = MultiBranchDlgHelper.GetColumnName((MultiBranchGridColumnIndex)i);
        theGrid.Columns.Add(theColumn);
        theColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      }
    }

    /// <summary>
    /// Fill Multi Branch Boolean Symbol data table
    /// </summary>
    private void MakeDataGridViewRows()
    {
      DataGridView theGrid = this.FindName("gridView") as System.Windows.Forms.DataGridView;
      // Dereferences the current spec directly, so CurrentSpect must be non-null by now.
      PartsRepository.Specification.PipePartSpecification spec = m_CurSpecFile.PipePartSpecification;
      var repository = spec.Database;

      // The saved symbols decide both which rows start checked and the order they are moved into.
      StringCollection ownSymbols = MultiBranchDlgHelper.TryParseMultiBranches(this.SelectedBranchSymbols);

      // Load the multi branch single objects of the corresponding class
      this.m_multiBranchSymbolRows = MultiBranchDlgHelper.LoadMultiBranchRows(m_CurSpecFile,ownSymbols);

      List<SelectedBranchesDimension> selectedBranchesBlocks = new List<SelectedBranchesDimension>();
      // The values are text boxes already. Null entries and boxes without a ControlTag are skipped.
      foreach (TextBox item in SelectedBranches.SelectedBranchesDic.Values)
      {
        TextBox txtBox = item;
        if (txtBox == null)
        {
          continue;
        }
        ControlTag tagObj = txtBox.Tag as ControlTag;
        if (tagObj == null)
        {
          continue;
        }

        SelectedBranchesDimension blockDim = new SelectedBranchesDimension(tagObj.Header, tagObj.Branch);
        selectedBranchesBlocks.Add(blockDim);
      }

      for (int i = 0; i < m_multiBranchSymbolRows.Count; i++)
      {
        Autodesk.ZenlaTro.PnP3dCustomControlLibrary.MultiBranchRow newRow = this.m_multiBranchSymbolRows[i] as MultiBranchRow;
        System.Windows.Forms.DataGridViewRow newGridRow = MultiBranchDlgHelper.ConstructGridRowFromMultiBranchRow();
        // The grid was cleared just before, so the row added here is at index i and can be reached
        // as theGrid.Rows[i].
        theGrid.Rows.Add(newGridRow);
        MultiBranchDlgHelper.AssignValueForGridRow(newRow, theGrid.Rows[i], m_CurSpecFile.PipePartSpecification, selectedBranchesBlocks);

        // Leaves only the UseBranch checkbox editable.
        this.RefreshReadonlyStatus(theGrid.Rows[i]);
      }

      //Adjust the order of Multi Branches definition
      AdjustMultiBranchesOrder(ownSymbols);

      //Set Back Color
      this.SetGridViewRowBackColor();
    }

    /// <summary>
    /// Moves each saved symbol to the next unplaced position, in the order given, so the checked rows
    /// lead in their saved priority order. For example, saved "C,A" over rows A, B, C gives C, A, B.
    /// Column 1 is BranchSymbol. The search starts at placed because rows before it are already
    /// placed. Symbols missing from the grid are skipped and do not advance placed.
    /// </summary>
    private void AdjustMultiBranchesOrder(StringCollection multiBranches)
    {
      int placed = 0;
      for (int i = 0; i < multiBranches.Count; i++)
      {
        string symbol = multiBranches[i];
        for (int j = placed; j < this.gridView.Rows.Count; j++)
        {
          object orderVal = this.gridView.Rows[j].Cells[1].Value;
          if (orderVal != null)
          {
            string curr = orderVal.ToString();
            if (string.Equals(symbol, curr))
            {
              // A row already at the next free position is not moved, only counted as placed.
              if (placed != j)
              {
                System.Windows.Forms.DataGridViewRow tmpRow = this.gridView.Rows[j];

                this.gridView.Rows.Remove(tmpRow);
                this.gridView.Rows.Insert(placed, tmpRow);
              }
              placed++;
              break;
            }
          }
        }
      }

      // Renumbers after the reorder and rewrites the text box from the grid, so the saved text
      // comes out trimmed and without symbols the grid does not contain. A repeated symbol in the
      // saved list is not found the second time, because the search starts after the rows already
      // placed.
      RefreshPriority();
    }

    /// <summary>
    /// A null row is ignored.
    /// </summary>
    private void RefreshReadonlyStatus(System.Windows.Forms.DataGridViewRow newRow)
    {
      if (newRow == null)
      {
        return;
      }

      newRow.Cells[(int)MultiBranchGridColumnIndex.BranchSymbol].ReadOnly = true;
      newRow.Cells[(int)MultiBranchGridColumnIndex.LegendName].ReadOnly = true;
      newRow.Cells[(int)MultiBranchGridColumnIndex.PartUsePriority].ReadOnly = true;
    }

    /// <summary>
    /// The text is read before the window closes, and the event is raised after Close.
    /// </summary>
    private void OKButton_Clicked(object sender, RoutedEventArgs e)
    {
      // set the flag to indicate changes occurred in this branch menu
      Autodesk.ZenlaTro.PnP3dCustomControlLibrary.BranchTableCellEditedData editData = new Autodesk.ZenlaTro.PnP3dCustomControlLibrary.BranchTableCellEditedData(
        Autodesk.ZenlaTro.PnP3dCustomControlLibrary.BranchTableCellEditedType.MultiBranches,
        this.SelectedBranchSymbols);

      this.Close();
      this.m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.CellEditedEvent, editData));
    }

    /// <summary>
    /// The Help button and F1 open the same help topic.
    /// </summary>
    private void HelpButton_Click(object sender, RoutedEventArgs e)
    {
      this.InvokeHelp();
    }

    private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (e.Key == System.Windows.Input.Key.F1)
      {
        this.InvokeHelp();
      }
    }

    private void InvokeHelp()
    {
      Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.HelpHookup.InvokeHelp("SelectBranchListDialog");
    }

    /// <summary>
    /// Raises the same event as OK but keeps the dialog open, so it can be applied more than once.
    /// </summary>
    private void ApplyButton_Click(object sender, RoutedEventArgs e)
    {
      Autodesk.ZenlaTro.PnP3dCustomControlLibrary.BranchTableCellEditedData editData = new Autodesk.ZenlaTro.PnP3dCustomControlLibrary.BranchTableCellEditedData(
        Autodesk.ZenlaTro.PnP3dCustomControlLibrary.BranchTableCellEditedType.MultiBranches,
        this.SelectedBranchSymbols);
      this.m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.CellEditedEvent, editData));
    }
  }

  public static class MultiBranchDlgHelper
  {
    /// <summary>
    /// Returns the localized name for each of the four columns and an empty string for any other
    /// value.
    /// </summary>
    public static string GetColumnName(MultiBranchGridColumnIndex index)
    {
      switch (index)
      {
        case MultiBranchGridColumnIndex.UseBranch:
          return Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_MULTI_BRANCH_DLG_COL_USE_BRANCH;
        case MultiBranchGridColumnIndex.BranchSymbol:
          return Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_MULTI_BRANCH_DLG_COL_BRANCH_SYMBOL;
        case MultiBranchGridColumnIndex.LegendName:
          return Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_MULTI_BRANCH_DLG_COL_LEGEND_NAME;
        case MultiBranchGridColumnIndex.PartUsePriority:
          return Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_MULTI_BRANCH_DLG_COL_PART_USE_PRIORITY;
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// Data grid view column for multibranches
    /// </summary>
    public static System.Windows.Forms.DataGridViewColumn MakeDataGridViewColumn(MultiBranchGridColumnIndex colIndex)
    {
      switch (colIndex)
      {
        case MultiBranchGridColumnIndex.UseBranch:
          return new System.Windows.Forms.DataGridViewCheckBoxColumn();
        case MultiBranchGridColumnIndex.BranchSymbol:
          return new System.Windows.Forms.DataGridViewTextBoxColumn();
        case MultiBranchGridColumnIndex.LegendName:
          return new System.Windows.Forms.DataGridViewTextBoxColumn();
        case MultiBranchGridColumnIndex.PartUsePriority:
          return new System.Windows.Forms.DataGridViewTextBoxColumn();
        default:
          return null;
      }
    }

    /// <summary>
    /// Cell types must match MakeDataGridViewColumn for the same index, or the row could not be
    /// added to those columns.
    /// </summary>
    public static System.Windows.Forms.DataGridViewCell MakeDataGridViewCell(MultiBranchGridColumnIndex colIndex)
    {
      switch (colIndex)
      {
        case MultiBranchGridColumnIndex.UseBranch:
          return new System.Windows.Forms.DataGridViewCheckBoxCell();
        case MultiBranchGridColumnIndex.BranchSymbol:
          return new System.Windows.Forms.DataGridViewTextBoxCell();
        case MultiBranchGridColumnIndex.LegendName:
          return new System.Windows.Forms.DataGridViewTextBoxCell();
        case MultiBranchGridColumnIndex.PartUsePriority:
          return new System.Windows.Forms.DataGridViewTextBoxCell();
        default:
          return null;
      }
    }

    /// <summary>
    /// Builds an empty row with four cells in column order; values are filled in later by
    /// AssignValueForGridRow.
    /// </summary>
    public static System.Windows.Forms.DataGridViewRow ConstructGridRowFromMultiBranchRow()
    {
      System.Windows.Forms.DataGridViewRow newGridRow = new System.Windows.Forms.DataGridViewRow();
      for (int k = 0; k < 4; k++)
      {
        newGridRow.Cells.Add(MakeDataGridViewCell((MultiBranchGridColumnIndex)k));
      }

      return newGridRow;
    }

    /// <summary>
    /// Copies the branch row into the grid row by column: IsUsedBranch to the checkbox,
    /// LegendSymbol to BranchSymbol, then LegendName and Priority. Does nothing if either row is
    /// null.
    /// </summary>
    public static void AssignValueForGridRow(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.MultiBranchRow multiBranchRow, System.Windows.Forms.DataGridViewRow gridRow,
      PartsRepository.Specification.PipePartSpecification spec, List<SelectedBranchesDimension> matchedCellDimension)
    {
      if ((multiBranchRow == null) || (gridRow == null))
      {
        return;
      }

      gridRow.Cells[(int)MultiBranchGridColumnIndex.UseBranch].Value = multiBranchRow.IsUsedBranch;
      gridRow.Cells[(int)MultiBranchGridColumnIndex.BranchSymbol].Value = multiBranchRow.LegendSymbol;
      gridRow.Cells[(int)MultiBranchGridColumnIndex.LegendName].Value = multiBranchRow.LegendName;
      gridRow.Cells[(int)MultiBranchGridColumnIndex.PartUsePriority].Value = multiBranchRow.Priority;
    }

    /// <summary>
    /// Load MultiBranch bool symbol, called when the dialog is opened
    /// </summary>
    public static System.Collections.ArrayList LoadMultiBranchRows(SpecFileObject currentSpec, StringCollection ownSymbols)
    {
      System.Collections.ArrayList multiBranchRows = new System.Collections.ArrayList();

      // A null spec gives an empty list, so the grid shows no rows.
      if (currentSpec == null)
      {
        return multiBranchRows;
      }

      // Fills BranchTableSetupHelper's LegendSymbols and LegendNames for this spec, so it must run
      // before those collections are read.
      BranchTableSetupHelper.LoadBranchSymbolRows(currentSpec);
      StringCollection branchSymbols = BranchTableSetupHelper.LegendSymbols;
      StringCollection branchNames = BranchTableSetupHelper.LegendNames;

      // load MultiBranch condition bool symbols
      for (int nSymbolIndex = 0; nSymbolIndex < branchSymbols.Count; nSymbolIndex++)
      {
        MultiBranchRow newRow = new MultiBranchRow();
        string symbol = branchSymbols[nSymbolIndex];
        // StringCollection.Contains compares strings case-sensitively, so a saved "a" does not
        // check a row with symbol "A".
        newRow.IsUsedBranch = ownSymbols.Contains(symbol);

        //update priority when reload 
        newRow.Priority = string.Empty;

        newRow.LegendSymbol = branchSymbols[nSymbolIndex];
        // Symbols and names are paired by the same index.
        newRow.LegendName = branchNames[nSymbolIndex];
        multiBranchRows.Add(newRow);
      }
      return multiBranchRows;
    }

    /// <summary>
    /// This method will parse a set of branch symbol names in a string collection
    /// </summary>
    public static StringCollection TryParseMultiBranches(string strBranches)
    {
      // Null or empty input gives an empty collection rather than null.
      StringCollection branches = new StringCollection();

      if (string.IsNullOrEmpty(strBranches))
      {
        return branches;
      }

      //get MultiBranch string list from a comma separated string { Branch1, Branch2, Branch3 };
      string[] strSplit = strBranches.Split(',');

      for (int i = 0; i < strSplit.Length; ++i)
      {
        // Entries are trimmed and blanks dropped: " A, ,B " gives "A" and "B". Duplicates are
        // kept.
        string strBranch = strSplit[i].Trim();
        if (strBranch != string.Empty)
        {
          branches.Add(strBranch);
        }
      }
      return branches;
    }
  }
}
