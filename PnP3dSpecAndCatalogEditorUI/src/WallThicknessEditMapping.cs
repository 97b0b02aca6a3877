/*
 * A WPF dialog that hosts a Windows Forms DataGridView for editing the wall-thickness mapping
 * table of the catalog picked in CatalogsComboBox. Row 0 of the grid is always a frozen filter row
 * of combo cells, and column 0 is a checkbox that unlocks a data row for editing. The constructor
 * writes an undo start mark into the undo recorder of every catalog. Adds and deletes change the
 * table at once, while cell edits are written only by SaveChanges when Apply is pressed. Every
 * close runs PreClose, which undoes each recorder back to the mark; Apply first discards the undo
 * data for that same mark.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;

using KeyEventArgs = System.Windows.Input.KeyEventArgs;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
  public partial class WallThicknessEditMapping : Window
  {
    /// <summary>
    /// Ties a grid row to the Id of its WallThicknessMapEntry, so SaveChanges and
    /// RemoveSelectedRows can find the entry with WTMP.Find.
    /// </summary>
    class RowTag
    {
      /// <summary>
      /// Entry Id; SaveChanges and RemoveSelectedRows skip rows whose Id is zero or negative.
      /// </summary>
      public int m_RowId;
      /// <summary>
      /// Set by gridView_CellValueChanged when any non-checkbox cell of the row changes;
      /// SaveChanges writes back only rows with this flag set.
      /// </summary>
      public bool m_bModified;
      public RowTag(int RowId)
      {
        m_RowId = RowId;
      }
    }

    /// <summary>
    /// WriteStartMark, DiscardUndo and Undo all receive this same string, so they act on the same
    /// span of recorded changes.
    /// </summary>
    private static string s_UndoMarker = "EditWallThicknessMappingDialog";

    /// <summary>
    /// Catalog file name to preselect; PopulateCatalogCombo compares it with each
    /// CatalogFileObject.FileName.
    /// </summary>
    private string m_activedCatalogName = string.Empty;


    /// <summary>
    /// Passed by reference to each ProgressDialog created by RunFilter and SaveChanges.
    /// </summary>
    private SnCManager m_SnCManager;

    /// <summary>
    /// Keyed by catalog file name; FetchSelectedCatalogItem looks entries up with the file name
    /// stored in the combo item's tooltip.
    /// </summary>
    private Dictionary<string, CatalogFileObject> m_CatalogFileobjects;

    /// <summary>
    /// Becomes true when an entry is added, deleted or has a field actually changed. Apply uses it
    /// as the DialogResult, and PreClose resets it.
    /// </summary>
    private bool m_bCompleteRefresh;

    /// <summary>
    /// One row object is reused for the filter row; it is taken out before a sort and put back at
    /// index 0 afterwards.
    /// </summary>
    private DataGridViewRow m_FilterRow = new DataGridViewRow();
    /// <summary>
    /// Index of the column whose header glyph was set last; it starts at 0, the edit column.
    /// </summary>
    private int m_iCurrentSortedColumnIndex;
    private SortOrder m_soCurrentSortOrder;
    /// <summary>
    /// Name of the checkbox column; RunFilter and SaveChanges compare column names against it.
    /// </summary>
    private string m_EditColumnName = "EditColumn";

    /// <summary>
    /// The caller's dictionary is stored, not copied, so this dialog edits the same
    /// CatalogFileObject instances the caller holds.
    /// </summary>
    public WallThicknessEditMapping(string activedCatalogName, ref Dictionary<string, CatalogFileObject> CatalogFileobjects)
    {
      InitializeComponent();
      m_activedCatalogName = activedCatalogName;
      // Has to run after InitializeComponent, because it uses gridView and CatalogsComboBox, which
      // that call creates.
      ExtraInitializeComponent(ref CatalogFileobjects);
    }

    /// <summary>
    /// Sets grid options, fills the catalog combo, writes the undo start mark in every catalog,
    /// then attaches the grid handlers. The marks are written before the user can make any edit, so
    /// PreClose can roll back everything done in this dialog.
    /// </summary>
    private void ExtraInitializeComponent(ref Dictionary<string, CatalogFileObject> CatalogFileobjects)
    {
      Icon = HelperUtils.loadIcon(PnPAcExeBrandRes.Resourses.SEAppIco);
      m_CatalogFileobjects = CatalogFileobjects;

      gridView.AllowUserToAddRows = false;
      gridView.AllowUserToDeleteRows = false;
      gridView.AllowUserToOrderColumns = true;
      gridView.AllowUserToResizeRows = true;

      PopulateCatalogCombo();

      foreach (CatalogFileObject fileobject in m_CatalogFileobjects.Values)
      {
        fileobject.UndoRecorder.WriteStartMark(s_UndoMarker);
      }

      // event

      gridView.CellClick += new DataGridViewCellEventHandler(gridView_CellClick);
      gridView.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(gridView_ColumnHeaderMouseClick);
      gridView.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(gridView_EditingControlShowing);
      gridView.CellValueChanged += new DataGridViewCellEventHandler(gridView_CellValueChanged);
      gridView.CurrentCellDirtyStateChanged += new EventHandler(gridView_CurrentCellDirtyStateChanged);
      gridView.SortCompare += new DataGridViewSortCompareEventHandler(gridView_SortCompare);
      gridView.Sorted += new EventHandler(gridView_Sorted);
      gridView.SelectionChanged += new EventHandler(gridView_SelectionChanged);
    }

    private void gridView_CellClick(object sender, DataGridViewCellEventArgs e)
    {
      // A click on the header of a sortable column takes the filter row out before the grid sorts,
      // so it is not sorted in among the data rows; gridView_Sorted puts it back on top.
      if (e.RowIndex == -1 && e.ColumnIndex != -1)
      {
        if (gridView.Columns[e.ColumnIndex].SortMode != DataGridViewColumnSortMode.NotSortable)
        {
          if (gridView.Rows.Contains(m_FilterRow))
          {
            gridView.Rows.Remove(m_FilterRow);
          }
        }
      }
    }

    /// <summary>
    /// Checkbox changes normally commit only when the cell loses focus. Committing here makes
    /// CellValueChanged fire as soon as the box is clicked. Only column 0 of a data row is handled.
    /// </summary>
    private void gridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
      DataGridViewCell cell = gridView.CurrentCell;
      if (cell.ColumnIndex != 0 || cell.RowIndex == 0)
        return;
      if (gridView.IsCurrentCellDirty)
      {
        // This fires the cell value changed event handler below
        gridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
      }

    }

    private void gridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
      // Row 0 is the filter row; changes there are handled by filterCombo_SelectedIndexChanged.
      if (e.RowIndex == 0)
      {
        return;
      }

      // Column 0 is the edit checkbox: checked unlocks the rest of the row, and a null value
      // counts as unchecked.
      if (e.ColumnIndex == 0)
      {
        DataGridViewCheckBoxCell chkCell = gridView[e.ColumnIndex, e.RowIndex] as DataGridViewCheckBoxCell;
        bool bCheck = false;
        if (chkCell.Value != null)
        {
          bCheck = (bool) chkCell.Value;
        }
        EnableEditing(e.RowIndex, bCheck);
      }
      else
      {
        DataGridViewRow row = gridView.Rows[e.RowIndex];
        if (row == null)
        {
          return;
        }

        RowTag RT = row.Tag as RowTag;
        if (RT == null)
        {
          return;
        }

        // Any other column counts as an edited field and flags the row for SaveChanges.
        RT.m_bModified = true;
      }
    }

    #region Filter

    /// <summary>
    /// Only combo editors shown in row 0, the filter row, get the filter handler; data rows use
    /// text cells.
    /// </summary>
    private void gridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
    {
      if (gridView.CurrentRow != null && gridView.CurrentRow.Index == 0 &&
          e.Control is DataGridViewComboBoxEditingControl)
      {
        // Remove an existing event-handler, if present, to avoid 
        // adding multiple handlers when the editing control is reused.
        System.Windows.Forms.ComboBox cb = e.Control as System.Windows.Forms.ComboBox;
        if (cb != null)
        {
          cb.SelectedIndexChanged -= new EventHandler(filterCombo_SelectedIndexChanged);
          cb.SelectedIndexChanged += new EventHandler(filterCombo_SelectedIndexChanged);
        }
      }
    }

    /// <summary>
    /// Copies the chosen filter value into the filter cell and filters the rows again with every
    /// column's current filter.
    /// </summary>
    private void filterCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      DataGridViewComboBoxEditingControl cbtc = sender as DataGridViewComboBoxEditingControl;
      if (cbtc != null)
      {
        string SelectedItem = cbtc.SelectedItem.ToString();
        // if selected index change but the actual value does not change,
        // then do nothing
        if (SelectedItem == gridView.CurrentCell.Value.ToString() && cbtc.EditingControlValueChanged == false)
        {
          return;
        }
        // Set the value of the cell so that the value can be carried over to 
        // combobox selection whose value has changes
        gridView.CurrentCell.Value = SelectedItem;
        HandleColumnFilterChanged();
      }
    }

    #endregion

    private void Help_Click(object sender, RoutedEventArgs e)
    {
      InvokeHelp();
    }

    private void InvokeHelp()
    {
      // Help topic id passed to the help system.
      HelpHookup.InvokeHelp("EditDINWallThicknessMappingTableDialog");
    }

    private void Window_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        InvokeHelp();
      }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    /// <summary>
    /// Cancel, Apply and the title bar close all come through here, so the undo in PreClose runs on
    /// every exit.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      PreClose();
    }

    /// <summary>
    /// If SaveChanges throws, its message is shown and the dialog stays open, with the undo mark
    /// still in place.
    /// </summary>
    private void Apply_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        SaveChanges();
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(this, ex.Message);
        return;
      }
      // Discards the undo data for the marker in every catalog before Close, which runs PreClose's
      // Undo for that same marker.
      foreach (CatalogFileObject fileobject in m_CatalogFileobjects.Values)
      {
        fileobject.UndoRecorder.DiscardUndo(s_UndoMarker);
      }
      FetchSelectedCatalogItem().CatalogModified = true;
      // The result is true only if the table really changed during this session, not merely
      // because Apply was pressed.
      this.DialogResult = m_bCompleteRefresh;
      this.Close();
    }

    private void CatalogsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      RefreshView();
    }

    private void AddRowButton_Click(object sender, RoutedEventArgs e)
    {
      AddNewRow();
    }

    private void RemoveRowButton_Click(object sender, RoutedEventArgs e)
    {
      RemoveSelectedRows();
    }

    private void gridView_SelectionChanged(object sender, EventArgs e)
    {
      this.AddRowButton.IsEnabled = true;
      this.RemoveRowButton.IsEnabled = true;

      // Remove is disabled when nothing is selected or when the selection includes the filter row.
      if (gridView.SelectedRows.Count <= 0 || gridView.SelectedRows.Contains(gridView.Rows[0]))
      {
        this.RemoveRowButton.IsEnabled = false;
      }
    }

    private void Form_Loaded(Object Sender, EventArgs args)
    {
      Helper.DisableMaxmizeAndMinimizBox(this);
    }

    /// <summary>
    /// Each combo item shows the repository name and stores the catalog file name in its tooltip,
    /// which FetchSelectedCatalogItem later uses as the dictionary key. If no file name matches
    /// m_activedCatalogName, the first item is selected.
    /// </summary>
    private void PopulateCatalogCombo()
    {
      if (m_CatalogFileobjects == null)
      {
        return;
      }

      ComboBoxItem ItemToSelect = null;
      foreach (var item in m_CatalogFileobjects.Values)
      {
        ComboBoxItem comboItem = new ComboBoxItem();
        comboItem.Content = item.PartsRepository.Name;
        comboItem.ToolTip = item.FileName;
        this.CatalogsComboBox.Items.Add(comboItem);
        if (item.FileName == m_activedCatalogName)
        {
          ItemToSelect = comboItem;
        }
      }
      if (ItemToSelect != null)
      {
        this.CatalogsComboBox.SelectedItem = ItemToSelect;
      }
      else if (this.CatalogsComboBox.Items.Count > 0)
      {
        this.CatalogsComboBox.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// Maps the selected combo item back to its CatalogFileObject through the tooltip file name,
    /// and returns null if any step along the way is missing.
    /// </summary>
    private CatalogFileObject FetchSelectedCatalogItem()
    {
      var comboItem = this.CatalogsComboBox.SelectedItem as ComboBoxItem;
      if (comboItem == null)
      {
        return null;
      }
      if (comboItem.ToolTip == null)
      {
        return null;
      }
      string strCatalogFileName = comboItem.ToolTip.ToString();
      if (string.IsNullOrEmpty(strCatalogFileName))
      {
        return null;
      }

      if (m_CatalogFileobjects == null)
      {
        return null;
      }
      CatalogFileObject catalogFileObj = null;
      m_CatalogFileobjects.TryGetValue(strCatalogFileName, out catalogFileObj);
      return catalogFileObj;
    }

    /// <summary>
    /// Builds a column-name-to-value map from the filter row and leaves out every column still set
    /// to IDS_ALL; a null filter cell counts as an empty string. For example, with only
    /// PressureClass set to 300, the map holds just {PressureClass: "300"}.
    /// </summary>
    private void HandleColumnFilterChanged()
    {
      if (FetchSelectedCatalogItem() == null)
      {
        return;
      }
      Dictionary<String, Object> filterDict = new Dictionary<string, object>();
      for (int i = 0; i < gridView.Columns.Count; i++)
      {
        Object val = gridView[i, 0].Value;
        if (val == null)
        {
          val = String.Empty;
        }
        String ALL = Properties.Resources.IDS_ALL;
        if (!val.Equals(ALL))
        {
          filterDict.Add(gridView.Columns[i].Name, val);
        }
      }

      RunFilter(filterDict);
    }

    /// <summary>
    /// Rebuilds the whole grid for the selected catalog: one column per table property, headed by
    /// its display name, then one row per entry.
    /// </summary>
    private void RefreshView()
    {
      CatalogFileObject catalogFileObj = FetchSelectedCatalogItem();
      if (catalogFileObj == null)
      {
        return;
      }
      WallThicknessMappingTable WTMP = catalogFileObj.PipePartCatalog.WallThicknessMappingTable;
      if (WTMP == null)
      {
        return;
      }

      var PropertyNames = WTMP.PropertyNames;
      StringCollection PropertyDisplayNames = new StringCollection();

      foreach (String PropertyName in PropertyNames)
      {
        PropertyDisplayNames.Add(Helper.GetPropertyDisplayName(catalogFileObj.PartsRepository, PropertyName));
      }

      CreateTable(PropertyNames, PropertyDisplayNames);

      AddRows(WTMP);
    }

    /// <summary>
    /// Clears the grid, adds the checkbox edit column first and then one auto-sorting text column
    /// per property, and puts the filter row back at index 0. Later code relies on column 0 being
    /// the edit column and row 0 being the filter row.
    /// </summary>
    private void CreateTable(StringCollection PropertyNames, StringCollection PropertyDisplayNames)
    {
      gridView.Columns.Clear();
      gridView.Rows.Clear();

      DataGridViewColumn column = new DataGridViewColumn();
      column.CellTemplate = new DataGridViewCheckBoxCell();
      column.Name = m_EditColumnName;
      column.HeaderText = Properties.Resources.IDS_WTEMD_EDITCOLUMN;
      column.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
      gridView.Columns.Add(column);

      for (int i = 0; i < PropertyNames.Count; i++)
      {
        column = new DataGridViewColumn();
        column.CellTemplate = new DataGridViewTextBoxCell();
        column.HeaderText = PropertyDisplayNames[i];
        column.Name = PropertyNames[i];
        column.SortMode = DataGridViewColumnSortMode.Automatic;
        gridView.Columns.Add(column);
      }

      // Each filter cell starts with IDS_ALL as its only item; AddRows adds the values found in
      // each column.
      m_FilterRow.Frozen = true;
      m_FilterRow.Cells.Clear();
      foreach (DataGridViewColumn col in gridView.Columns)
      {
        DataGridViewComboBoxCell dgvCombo = new DataGridViewComboBoxCell();

        dgvCombo.Items.Clear();
        dgvCombo.Items.Add(Properties.Resources.IDS_ALL);
        dgvCombo.Value = Properties.Resources.IDS_ALL;

        m_FilterRow.Cells.Add(dgvCombo);
      }

      gridView.Rows.Insert(0, m_FilterRow);
    }

    private void gridView_Sorted(object sender, EventArgs e)
    {
      AddFilterRow();
    }

    /// <summary>
    /// Whatever data row a sort left at index 0 is unfrozen, and the filter row is removed if
    /// present and reinserted frozen at the top.
    /// </summary>
    private void AddFilterRow()
    {
      if (gridView.Rows.Count <= 0)
      {
        return;
      }
      gridView.Rows[0].Frozen = false;
      m_FilterRow.Frozen = true;
      if (gridView.Rows.Contains(m_FilterRow))
      {
        gridView.Rows.Remove(m_FilterRow);
      }
      gridView.Rows.Insert(0, m_FilterRow);
    }

    /// <summary>
    /// NominalDiameter values are compared with CompareTo only when both cells hold
    /// NominalDiameter. PressureClass is compared numerically; any cell that is not a double,
    /// including the string that AddRows stores when parsing fails, sorts before numbers. All other
    /// columns are compared as strings. Handled is set so the grid does not apply its default
    /// comparison.
    /// </summary>
    private void gridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
    {
      if (e.Column.Name == HelperUtils.NominalDiameter && e.CellValue1 is NominalDiameter && e.CellValue2 is NominalDiameter)
      {
        var nominalDiameter1 = (NominalDiameter)e.CellValue1;
        var nominalDiameter2 = (NominalDiameter)e.CellValue2;
        e.SortResult = nominalDiameter1.CompareTo(nominalDiameter2);
      }
      else if (e.Column.Name == HelperUtils.PressureClass)
      {
        double? double1 = e.CellValue1 as double?;
        double? double2 = e.CellValue2 as double?;
        if (!double1.HasValue && !double2.HasValue)
        {
          e.SortResult = 0;
        }
        else if (!double1.HasValue)
        {
          e.SortResult = -1;
        }
        else if (!double2.HasValue)
        {
          e.SortResult = 1;
        }
        else
        {
          e.SortResult = ((double)double1).CompareTo(double2);
        }
      }
      else
      {
        if (e.CellValue1 == null && e.CellValue2 == null)
        {
          e.SortResult = 0;
        }
        else if (e.CellValue1 == null)
        {
          e.SortResult = -1;
        }
        else if (e.CellValue2 == null)
        {
          e.SortResult = 1;
        }
        else
        {
          // This is a text comparison, so numeric text such as "10" sorts before "9".
          e.SortResult = string.Compare(e.CellValue1.ToString(), e.CellValue2.ToString());
        }
      }
      e.Handled = true;
    }

    /// <summary>
    /// Hides rows that fail any filter, so a row must match every entry in the map. Rows are hidden
    /// rather than removed, and row 0 is skipped.
    /// </summary>
    private void RunFilter(Dictionary<String, Object> FilterDict)
    {
      if (FilterDict == null)
      {
        return;
      }
      ProgressDialog progressDialog = new ProgressDialog(ref m_SnCManager);
      // The increment is spread over all rows, including the filter row. With 5 rows each step is
      // 20, and the loop takes 4 steps before ProgressStepComplete.
      progressDialog.ProgressIncrement = 100.0 / gridView.Rows.Count;
      progressDialog.SetMainOperationText(Properties.Resources.IDS_WTEMD_PROGRESS_FILTER);
      progressDialog.Show();

      try
      {
        for (int i = 1; i < gridView.Rows.Count; i++)
        {
          progressDialog.ProgressStep();

          DataGridViewRow row = gridView.Rows[i];
          if (row == null)
          {
            continue;
          }

          bool bVisible = true;
          foreach (KeyValuePair<string, object> FilterItem in FilterDict)
          {
            string strColumnName = FilterItem.Key;
            object val = FilterItem.Value;

            if (!gridView.Columns.Contains(strColumnName) || val == null)
            {
              continue;
            }

            if (strColumnName == HelperUtils.NominalDiameter)
            {
              // The filter text is turned back into a NominalDiameter; a null result lets the row
              // through.
              NominalDiameter nd = NominalDiameter.FromDisplayString(NominalDiameterMap.DefaultMap, val.ToString());
              if (nd.IsNull || nd.Equals(row.Cells[strColumnName].Value))
              {
                continue;
              }
              else
              {
                bVisible = false;
                break;
              }
            }
            else if (strColumnName == HelperUtils.PressureClass)
            {
              // The filter is parsed with the display number format and compared with the cell's
              // double. A row with no numeric value stays visible only when the filter is empty.
              double val2 = GlobalizationService.Parse(val, GlobalizationService.NumberDisplayCultrulInfo.NumberFormat);
              var curVal = row.Cells[strColumnName].Value as double?;
              if (curVal != null)
              {
                bVisible = val2.Equals((double)curVal);
                if (bVisible)
                  continue;
                break;
              }
              else if (val.ToString().Equals(string.Empty))
              {
                continue;
              }
              else
              {
                bVisible = false;
                break;
              }
            }
            else if (strColumnName == m_EditColumnName)
            {
              // The edit-column filter holds the strings True or False, which are compared
              // case-insensitively with the checkbox value's text.
              if (string.Compare(val.ToString(), row.Cells[strColumnName].Value.ToString(), true) == 0)
              {
                continue;
              }
              else
              {
                bVisible = false;
                break;
              }
            }

            else if (!val.Equals(row.Cells[strColumnName].Value))
            {
              bVisible = false;
              break;
            }
          }

          row.Visible = bVisible;
        }
      }
      catch
      {
      }

      progressDialog.ProgressStepComplete();
    }

    /// <summary>
    /// Reads entries from the table's cursor until Next returns null and adds one row per entry,
    /// tagged with the entry Id. Property cells start read-only and shaded until the row's checkbox
    /// is ticked. Each distinct non-empty value is added to the filter combo of its column.
    /// </summary>
    private void AddRows(WallThicknessMappingTable WTMP)
    {
      StringCollection PropertyNames = WTMP.PropertyNames;

      WallThicknessMappingResults results = WTMP.Select();
      if (results == null)
      {
        return;
      }

      while (true)
      {
        WallThicknessMapEntry curWTME = results.Next();
        if (curWTME == null)
        {
          break;
        }

        DataGridViewRow row = new DataGridViewRow();
        row.CreateCells(gridView);
        row.Tag = new RowTag(curWTME.Id);

        for (int i = 0; i < gridView.Columns.Count; i++)
        {
          if (!PropertyNames.Contains(gridView.Columns[i].Name))
          {
            // Only the edit column is absent from PropertyNames; its checkbox starts unchecked.
            row.Cells[i].Value = false;
            continue;
          }

          row.Cells[i].ReadOnly = true;
          row.Cells[i].Style.BackColor = System.Drawing.SystemColors.InactiveBorder;

          string strColumnName = gridView.Columns[i].Name;
          object val = curWTME[strColumnName];
          if (val != null)
          {
            if (strColumnName == HelperUtils.NominalDiameter)
            {
              NominalDiameter nd = curWTME.NominalDiameter;
              // A null NominalDiameter leaves the cell empty and adds nothing to the filter list.
              if (nd.IsNull)
                continue;
              row.Cells[i].Value = nd;
            }
            else if (strColumnName == HelperUtils.PressureClass)
            {
              if (!string.IsNullOrEmpty(val.ToString()))
              {
                try
                {
                  // Stored as a number so that SortCompare and RunFilter can compare it as a
                  // double; if parsing throws, the raw text is kept.
                  row.Cells[i].Value = GlobalizationService.Parse(val);
                }
                catch (Exception)
                {
                  row.Cells[i].Value = val.ToString();
                }
              }
            }
            else
            {
              row.Cells[i].Value = val.ToString();
            }
            if (row.Cells[i].Value != null)
            {
              DataGridViewComboBoxCell dbvComboBoxCell = gridView.Rows[0].Cells[i] as DataGridViewComboBoxCell;
              if (dbvComboBoxCell != null)
              {
                if (row.Cells[i].Value.ToString() != string.Empty &&
                    !dbvComboBoxCell.Items.Contains(row.Cells[i].Value.ToString()))
                {
                  dbvComboBoxCell.Items.Add(row.Cells[i].Value.ToString());
                }
              }
            }
          }
        }
        gridView.Rows.Add(row);
      }

      //Sort combobox items for each column
      for (int i = 0; i < gridView.Columns.Count; i++)
      {
        var dbvComboCell = gridView.Rows[0].Cells[i] as DataGridViewComboBoxCell;
        if (dbvComboCell != null)
        {
          var col = gridView.Columns[i];
          if (col.Name == HelperUtils.Size || col.Name == HelperUtils.NominalDiameter)
          {
            var comp = new ComboBoxItemCustomCompare() { HasAllFilter = true, SortBy = col.Name };
            var sorter = new ListItemsSorting(comp);
            sorter.Sort(dbvComboCell.Items);
          }
          else if (col.Name == HelperUtils.PressureClass || col.Name == HelperUtils.WallThickness)
          {
            var comp = new ComboBoxItemCustomCompare { HasAllFilter = true, TargetValueType = typeof(double) };
            var sorter = new ListItemsSorting(comp);
            sorter.Sort(dbvComboCell.Items);
          }
        }
      }

      // The edit-column filter gets True and False, the same text that RunFilter compares the
      // checkbox values against.
      DataGridViewComboBoxCell dbvComboBoxCell2 = gridView.Rows[0].Cells[0] as DataGridViewComboBoxCell;
      if (dbvComboBoxCell2 != null)
      {
        dbvComboBoxCell2.Items.Add(true.ToString());
        dbvComboBoxCell2.Items.Add(false.ToString());
      }
    }

    /// <summary>
    /// Writes the values of flagged rows back to their entries. A field is assigned only if it
    /// differs from the stored value, and only such an assignment sets m_bCompleteRefresh. The
    /// progress dialog is completed even on an early return or an exception.
    /// </summary>
    private void SaveChanges()
    {
      ProgressDialog progressDialog = new ProgressDialog(ref m_SnCManager);
      progressDialog.ProgressIncrement = 100.0 / gridView.Rows.Count;
      progressDialog.SetMainOperationText(Properties.Resources.IDS_WTEMD_PROGRESS_SAVE);
      progressDialog.Show();

      try
      {
        CatalogFileObject catalogFileObj = FetchSelectedCatalogItem();
        if (catalogFileObj == null)
        {
          return;
        }
        WallThicknessMappingTable WTMP = catalogFileObj.PipePartCatalog.WallThicknessMappingTable;
        if (WTMP == null)
        {
          return;
        }

        // A value still in an open editor is copied into the cell. Setting Value raises
        // CellValueChanged, which flags the row before the loop reads it.
        CommitCurrentCellEditing(gridView.CurrentCell);

        foreach (DataGridViewRow row in gridView.Rows)
        {
          progressDialog.ProgressStep();

          // The filter row has no tag and is skipped this way.
          if (row.Tag == null)
          {
            continue;
          }
          RowTag RT = row.Tag as RowTag;
          if (RT == null)
          {
            continue;
          }
          int iId = RT.m_RowId;
          if (iId <= 0)
          {
            continue;
          }

          if (RT.m_bModified == false)
          {
            continue;
          }

          WallThicknessMapEntry curWTME = WTMP.Find(iId);
          if (curWTME == null)
          {
            continue;
          }
          foreach (DataGridViewColumn column in gridView.Columns)
          {
            if (string.Compare(column.Name, m_EditColumnName, true) == 0)
            {
              continue;
            }
            object val = row.Cells[column.Name].Value;
            if (val == null)
              continue;
            string strVal = val.ToString();
            if (column.Name == HelperUtils.NominalDiameter)
            {
              // The grid shows NominalDiameter as display text, so it is parsed back before being
              // compared with the entry's value.
              NominalDiameter ND = NominalDiameter.FromDisplayString(NominalDiameterMap.DefaultMap, strVal);
              if (ND.IsNull)
                continue;

              NominalDiameter ND2 = curWTME.NominalDiameter;
              if (ND2.Equals(ND)) continue;
              m_bCompleteRefresh = true;
              curWTME.NominalDiameter = ND;

            }
            else if (column.Name == HelperUtils.PressureClass)
            {
              // Compared as text against the stored value; when changed, the value is converted
              // from the display number format to the neutral format before storing.
              if (string.Compare(curWTME[column.Name].ToString(), strVal) == 0)
                continue;

              m_bCompleteRefresh = true;
              curWTME[column.Name] = GlobalizationService.Format(strVal, GlobalizationService.NumberDisplayCultrulInfo.NumberFormat, GlobalizationService.NumericNeutralInfo.NumberFormat);

            }
            else if (string.Compare(curWTME[column.Name].ToString(), strVal) == 0)
            {
              continue;
            }
            else
            {
              m_bCompleteRefresh = true;
              curWTME[column.Name] = strVal;
            }
          }
        }
      }
      finally
      {
        progressDialog.ProgressStepComplete();
      }
    }

    /// <summary>
    /// Copies an open editor's pending value into its cell; a cell that is not in edit mode is left
    /// alone.
    /// </summary>
    private void CommitCurrentCellEditing(DataGridViewCell currentCell)
    {
      if (currentCell != null && currentCell.IsInEditMode)
      {
        currentCell.Value = currentCell.EditedFormattedValue;
      }
    }

    /// <summary>
    /// Creates the entry and adds it to the table right away, so the change is recorded under the
    /// undo mark. The new grid row gets no read-only setting, so its fields can be typed into at
    /// once. The grid then scrolls to the new last row and selects it.
    /// </summary>
    private void AddNewRow()
    {
      CatalogFileObject catalogFileObj = FetchSelectedCatalogItem();
      if (catalogFileObj == null)
      {
        return;
      }

      WallThicknessMappingTable WTMP = catalogFileObj.PipePartCatalog.WallThicknessMappingTable;
      if (WTMP == null)
      {
        return;
      }

      WallThicknessMapEntry NewMapEntry = WTMP.NewMapEntry();
      if (NewMapEntry == null)
      {
        return;
      }
      WTMP.Add(NewMapEntry);
      m_bCompleteRefresh = true;

      DataGridViewRow dgvRow = new DataGridViewRow();
      dgvRow.Tag = new RowTag(NewMapEntry.Id);
      dgvRow.CreateCells(gridView);

      if (gridView.Columns[0].Name == m_EditColumnName)
      {
        dgvRow.Cells[0].Value = false;
      }
      gridView.Rows.Add(dgvRow);

      //scroll to the bottom of datagrid
      gridView.FirstDisplayedScrollingRowIndex = gridView.Rows.Count - 1;
      gridView.Rows[gridView.Rows.Count - 1].Selected = true;
    }

    /// <summary>
    /// Deletes each selected entry from the table and removes its row from the grid. The filter row
    /// and untagged rows are skipped. If an Id is not found, the method returns at once and the
    /// remaining selected rows are left as they are.
    /// </summary>
    private void RemoveSelectedRows()
    {
      CatalogFileObject catalogFileObj = FetchSelectedCatalogItem();
      if (catalogFileObj == null)
      {
        return;
      }
      WallThicknessMappingTable WTMP = catalogFileObj.PipePartCatalog.WallThicknessMappingTable;
      if (WTMP == null)
      {
        return;
      }

      int nSelectedRowIndex = -1;
      foreach (DataGridViewRow row in gridView.SelectedRows)
      {
        if (row.Tag == null)
        {
          continue;
        }

        RowTag RT = row.Tag as RowTag;
        if (RT == null)
        {
          continue;
        }

        int iId = RT.m_RowId;
        if (iId <= 0)
        {
          continue;
        }

        WallThicknessMapEntry WTME = WTMP.Find(iId);
        if (WTME == null)
        {
          return;
        }

        WTME.Delete();
        m_bCompleteRefresh = true;

        nSelectedRowIndex = gridView.Rows.IndexOf(row);
        gridView.Rows.Remove(row);
      }

      // Selects whatever row now sits at the index of the last removed row. For example, after
      // removing index 3 of 6 rows, the row that was at 4 moves to 3 and gets selected.
      if (nSelectedRowIndex != -1)
      {
        if (nSelectedRowIndex >= 0 && nSelectedRowIndex < gridView.Rows.Count)
        {
          gridView.Rows[nSelectedRowIndex].Selected = true;
        }
      }
    }

    /// <summary>
    /// Undoes each catalog back to the marker with redo recording turned off, and restores the
    /// previous recording state in finally. An exception for one catalog is swallowed, so the other
    /// catalogs are still undone.
    /// </summary>
    private void PreClose()
    {
      foreach (CatalogFileObject fileobject in m_CatalogFileobjects.Values)
      {
        bool bOldState = fileobject.UndoRecorder.EnableRedoRecording(false);
        try
        {
          fileobject.UndoRecorder.Undo(s_UndoMarker);
        }
        catch (Exception)
        {
        }
        finally
        {
          fileobject.UndoRecorder.EnableRedoRecording(bOldState);
        }
      }

      m_bCompleteRefresh = false;
      return;
    }

    /// <summary>
    /// Keeps the header sort glyphs in step with the sort: clicking the same column flips the
    /// direction, and clicking a new column clears the old glyph and starts at Ascending.
    /// </summary>
    private void gridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {

      // if the sorted column is not the previous one, then the glyph of previous
      // sorted column should be removed
      if (m_iCurrentSortedColumnIndex != e.ColumnIndex)
      {
        DataGridViewColumn PrevSortedCol = gridView.Columns[m_iCurrentSortedColumnIndex];
        if (PrevSortedCol != null)
        {
          PrevSortedCol.HeaderCell.SortGlyphDirection = SortOrder.None;
        }
      }
      DataGridViewColumn col = gridView.Columns[e.ColumnIndex];
      if (col == null)
      {
        return;
      }
      if (col.SortMode == DataGridViewColumnSortMode.NotSortable)
      {
        return;
      }
      if (m_iCurrentSortedColumnIndex == e.ColumnIndex)
      {
        if (m_soCurrentSortOrder == SortOrder.Ascending)
        {
          col.HeaderCell.SortGlyphDirection = SortOrder.Descending;
        }
        else
        {
          col.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
        }
      }
      else
      {
        col.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
      }

      m_iCurrentSortedColumnIndex = e.ColumnIndex;
      m_soCurrentSortOrder = col.HeaderCell.SortGlyphDirection;

    }

    /// <summary>
    /// Toggles every cell except the checkbox in column 0 between editable with the default back
    /// color and read-only with the shaded color that AddRows uses.
    /// </summary>
    private void EnableEditing(int iRow, bool bEnable)
    {
      //Edit the row
      for (int j = 1; j < gridView.Rows[iRow].Cells.Count; j++)
      {
        DataGridViewCell cell = gridView.Rows[iRow].Cells[j];
        if (bEnable)
        {
          cell.ReadOnly = false;
          cell.Style.BackColor = gridView.DefaultCellStyle.BackColor;
        }
        else
        {
          cell.ReadOnly = true;
          cell.Style.BackColor = System.Drawing.SystemColors.InactiveBorder;
        }
      }
    }
  }
}
