/*
 * Runs a modal editor for a pipe spec's branch-table symbol rows and its display settings. Each
 * grid row is tagged with a PartTypesKind. A branch row (branchOrReducer) whose add-part box is
 * checked is followed by an addReducer row. Editing a part type refills the part-family combo,
 * resets the legend symbol, rebuilds the add-part cell and recomputes the legend name. Saving
 * turns every grid row into a BranchSymbolRow, records renames, updates the cached symbol families
 * and raises an SnCManager event. Closing releases the setup cache and settles the removed-symbol
 * list. CurrentSpec must be set before Loaded fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Forms;   

using PnP3d = Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Part = Autodesk.ZenlaTro.PartsRepository.Part;
using PartSpecification = Autodesk.ZenlaTro.PartsRepository.Specification;
using PnPDataObj = Autodesk.ZenlaTro.DataObjects;
using System.Drawing;
using GridView = System.Windows.Forms.DataGridView;
using System.Windows.Resources;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for BranchTableSetupDlg.xaml
    /// </summary>
    public partial class BranchTableSetupDlg : Window
    {
        /// <summary>
        /// SpecPartIndex, NPSColumnIndex and PartNameIndex are all 0, so they name the same column,
        /// the part-type combo. A check against any of them matches that one cell.
        /// </summary>
        private const int SpecPartIndex = 0;
        private const int NPSColumnIndex = 0;
        private const int PartNameIndex = 0;
        private const int PartFamilyIndex = 1;
        /// <summary>
        /// The add-part column holds a checkbox cell when the part type allows an added part.
        /// Otherwise it holds a text cell, as NotAllowAddPart and RefreshReadonlyStatus expect.
        /// </summary>
        private const int AddPartCellColumnIndex = 2;
        private const int LsColumnIndex = 3;
        private const int LnColumnIndex = 4;
        /// <summary>
        /// MakeDataGridViewColumns casts 0 to NumberOfColumns-1 to BranchGridColumnIndex, so the
        /// indices above must match that enum's column order.
        /// </summary>
        private const int NumberOfColumns = 5;

        /// <summary>
        /// Holds the combo editing control whose handlers are attached.
        /// gridView_EditingControlShowing sets it, and gridView_CellEndEdit detaches the handlers
        /// and resets it to null.
        /// </summary>
        System.Windows.Forms.ComboBox combo = null;
        /// <summary>
        /// Filled from the spec in MakeDataGridViewRows and rebuilt from the grid, in row order, by
        /// SaveBranchSymbolRows.
        /// </summary>
        private ArrayList m_BranchSymbolRows = new ArrayList();
        /// <summary>
        /// One tooltip is shared by every owner-drawn combo. It is active only between DropDown and
        /// DropDownClosed.
        /// </summary>
        System.Windows.Forms.ToolTip tooltip = new System.Windows.Forms.ToolTip();
        public ArrayList BranchSymbolRows
        {
            get { return this.m_BranchSymbolRows; }
            set { m_BranchSymbolRows = value; }
        }
        /// <summary>
        /// Stays null until Apply or OK sets it to true. Window_Closing acts on the symbol lists
        /// and DialogResult only when it is not null.
        /// </summary>
        private Nullable<Boolean> m_DialogResult;
        /// <summary>
        /// Symbols removed since the last save. SaveBranchSymbolRows clears it, and Window_Closing
        /// takes these back off the helper's shared removed list, so only removals followed by a
        /// save are kept.
        /// </summary>
        private List<string> m_UnsavedRemovedSymbols = new List<string>();
        private PnP3d.SnCManager m_SnCManager;
        
        /// <summary>
        /// Read by row building, legend-name lookup and the settings code, so it must be assigned
        /// before the window loads.
        /// </summary>
        private PnP3d.SpecFileObject m_CurSpecFile = null;
        public PnP3d.SpecFileObject CurrentSpec
        {
            get { return this.m_CurSpecFile; }
            set { m_CurSpecFile = value; }
        }

        /// <summary>
        /// When true, Loaded clears any cell selection and selects the last grid row.
        /// </summary>
        public Boolean NeedToSelectNewRow { get; set; }

        /// <summary>
        /// Keeps the manager used later to raise the save event, and wires the move buttons and the
        /// grid events. Column and row setup waits for the Loaded handler.
        /// </summary>
        public BranchTableSetupDlg(ref PnP3d.SnCManager sncManager)
        {
            InitializeComponent();
            m_SnCManager = sncManager;
            this.MoveUpButton.Click += new System.Windows.RoutedEventHandler(MoveUp_Invoked);
            this.MoveDownButton.Click += new System.Windows.RoutedEventHandler(MoveDown_Invoked);
            gridView.CurrentCellChanged += new EventHandler(gridView_CurrentCellChanged);
            gridView.CellMouseUp += new DataGridViewCellMouseEventHandler(gridView_CelLeftlMouseUp);
            gridView.CellValidating += new DataGridViewCellValidatingEventHandler(gridView_CellValidating);
            gridView.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(gridView_EditingControlShowing);
            gridView.CellEndEdit += new DataGridViewCellEventHandler(gridView_CellEndEdit);
            NeedToSelectNewRow = false;
            this.Icon = PnP3d.HelperUtils.loadIcon(Autodesk.ZenlaTro.PnPAcExeBrandRes.Resourses.SEAppIco);
        }

        /// <summary>
        /// Acts only on a left-button release. It passes the grid's current cell, not the event's
        /// row and column, to the worker below.
        /// </summary>
        private void gridView_CelLeftlMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                DataGridViewCell cell = gridView.CurrentCell;
                gridView_CellLeftMouseUp(cell);
            }
        }
        /// <summary>
        /// Acts only on the add-part column. A checked box makes sure an addReducer row follows the
        /// row, and an unchecked box removes that row. The branch row's legend name is then
        /// recomputed, because it includes the added part's description.
        /// </summary>
        private void gridView_CellLeftMouseUp(DataGridViewCell currentCell)
        {
            if (currentCell == null)
                return;

            if (currentCell.RowIndex < 0 || currentCell.RowIndex >= gridView.Rows.Count)
                return;

            //Only for addPart cell.
            if (currentCell.ColumnIndex == AddPartCellColumnIndex)
            {
                object valueObject = null;
                // During a click the checkbox is still in edit mode, so EditedFormattedValue
                // already shows the toggled state that Value has not yet received.
                if (currentCell.IsInEditMode)
                {
                    valueObject = currentCell.EditedFormattedValue;
                }
                else
                {
                    valueObject = currentCell.Value;
                }
                bool isAddPart = false;
                try
                {
                    // A text cell or a null value makes Parse or ToString throw. The exception is
                    // swallowed, so such cells count as unchecked.
                    isAddPart = bool.Parse(valueObject.ToString());
                }
                catch (Exception) {}
                int currentRowIndex = currentCell.RowIndex;
                if (isAddPart)
                {
                    // Inserts a reducer row only if the next row is not already one, so repeated
                    // clicks never stack two reducer rows.
                    if (currentRowIndex + 1 < gridView.Rows.Count)
                    {
                        if (GetGridRowPartTypesKind(gridView.Rows[currentRowIndex + 1]) != PnP3d.PartTypesKind.addReducer)
                        {
                            MakeAddPartNewRow(currentRowIndex + 1, PnP3d.PartTypesKind.addReducer);
                        }
                    }
                    else
                    {
                        // On the last row there is no next row to inspect, so the reducer row is
                        // appended at the end.
                        MakeAddPartNewRow(currentRowIndex + 1, PnP3d.PartTypesKind.addReducer);
                    }
                }
                else
                {
                    // Removes the next row only when it is tagged addReducer, so a following
                    // branch row is never deleted by unchecking.
                    if (currentRowIndex + 1 < gridView.Rows.Count)
                    {
                        if (GetGridRowPartTypesKind(gridView.Rows[currentRowIndex + 1]) == PnP3d.PartTypesKind.addReducer)
                        {
                            RemoveAddPartRow(currentRowIndex + 1);
                        }
                    }
                }

                // The legend name is kept on the branch row. For row 3 as a branch, row 3 is
                // updated. For an addReducer row at 4, its owner at row 3 is updated.
                if (GetGridRowPartTypesKind(gridView.Rows[currentRowIndex]) == PnP3d.PartTypesKind.branchOrReducer)
                {
                    this.InvokeLegendNameChange(currentRowIndex);
                }
                else
                {
                    this.InvokeLegendNameChange(currentRowIndex - 1);
                }
            }
        }

        /// <summary>
        /// Re-evaluates the remove and move buttons whenever the current cell changes, since both
        /// depend on the kind of the current row.
        /// </summary>
        private void gridView_CurrentCellChanged(object sender, EventArgs e)
        {
            RemoveBranchButton.IsEnabled = CanRemoveBranch();
            this.UpdateMoveButtonState();
        }

        /// <summary>
        /// Builds a template row for the kind from the helper and tags it with that kind so
        /// GetGridRowPartTypesKind recognises it. The read-only rules are applied after insertion.
        /// </summary>
        private void MakeAddPartNewRow(int rowIndex, PnP3d.PartTypesKind kind)
        {
            DataGridViewRow newRow = BranchTableSetupHelper.MakeTemplateGridRow(m_CurSpecFile, kind);
            newRow.Tag = kind;
            gridView.Rows.Insert(rowIndex, newRow);
            RefreshReadonlyStatus(newRow, kind);
        }
        private void RemoveAddPartRow(int rowIndex)
        {
            gridView.Rows.RemoveAt(rowIndex);
        }
        #region IsReadOnly
        /// <summary>
        /// For a branch row with a part type, the add-part cell is read-only only if it is a text
        /// cell. Non-branch rows lock the Ls and Ln cells. addReducer rows also lock the add-part
        /// cell. A null row is ignored.
        /// </summary>
        private void RefreshReadonlyStatus(DataGridViewRow newRow, PnP3d.PartTypesKind kind)
        {
            if (newRow == null)
                return;

            object valueObject;
            // Reads the uncommitted text when the part-type cell is being edited, so the check
            // sees the value the user just chose.
            if (newRow.Cells[NPSColumnIndex].IsInEditMode)
            {
                valueObject = newRow.Cells[NPSColumnIndex].EditedFormattedValue;
            }
            else
            {
                valueObject = newRow.Cells[NPSColumnIndex].Value;
            }
            // When the part-type cell has no value, the add-part cell of a branch row keeps
            // whatever ReadOnly state it already had.
            if (valueObject != null)
            {
                if (kind == PnP3d.PartTypesKind.branchOrReducer)
                {
                    if (newRow.Cells[AddPartCellColumnIndex] is DataGridViewTextBoxCell)
                        newRow.Cells[AddPartCellColumnIndex].ReadOnly = true;
                    else
                        newRow.Cells[AddPartCellColumnIndex].ReadOnly = false;
                }
            }

            //Only if branch PartType, can change Ls and LN.
            if (kind != PnP3d.PartTypesKind.branchOrReducer)
            {
                newRow.Cells[LsColumnIndex].ReadOnly = true;
                newRow.Cells[LnColumnIndex].ReadOnly = true;
            }

            if (kind == PnP3d.PartTypesKind.addReducer)
            {
                newRow.Cells[AddPartCellColumnIndex].ReadOnly = true;
            }
        }
        #endregion
        #region EditingControlShowing
        
        /// <summary>
        /// Handles combo editors only. Column 0 gets the part-type handler and column 1 the
        /// part-family handler, and both get the owner-draw and drop-down handlers. OwnerDrawFixed
        /// is what makes combo_DrawItem run for each item.
        /// </summary>
        private void gridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control is DataGridViewComboBoxEditingControl)
            {
                this.combo = e.Control as System.Windows.Forms.ComboBox;
                if (combo != null && this.gridView.CurrentCell != null)
                {
                    combo.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
                    if (this.gridView.CurrentCell.ColumnIndex == SpecPartIndex)//"SpecPart"
                    {
                        // Removing a delegate that is not attached does nothing. Detaching before
                        // attaching therefore leaves exactly one subscription even when the same
                        // editing control is shown again.
                        combo.SelectedIndexChanged -= new System.EventHandler(this.combo_SelectedIndexChanged);
                        combo.SelectedIndexChanged += new System.EventHandler(this.combo_SelectedIndexChanged);
                    }
                    else if (this.gridView.CurrentCell.ColumnIndex == PartFamilyIndex)//"PartFamily"
                    {
                        combo.SelectedIndexChanged -= new System.EventHandler(this.SpecPartCombo_SelectedIndexChanged);
                        combo.SelectedIndexChanged += new System.EventHandler(this.SpecPartCombo_SelectedIndexChanged);
                    }

                    combo.DrawItem -= new System.Windows.Forms.DrawItemEventHandler(this.combo_DrawItem);
                    combo.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.combo_DrawItem);

                    combo.DropDown -= new System.EventHandler(this.combo_DropDown);
                    combo.DropDown += new System.EventHandler(this.combo_DropDown);

                    combo.DropDownClosed -= new System.EventHandler(this.combo_DropDownClosed);
                    combo.DropDownClosed += new System.EventHandler(this.combo_DropDownClosed);
                }
            }
        }
        /// <summary>
        /// Detaches every handler from the editing control when editing ends, so a control reused
        /// in another column does not fire the previous column's handlers.
        /// </summary>
        private void gridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (combo != null)
            {
                combo.SelectedIndexChanged -= new System.EventHandler(this.combo_SelectedIndexChanged);
                combo.SelectedIndexChanged -= new System.EventHandler(this.SpecPartCombo_SelectedIndexChanged);
                combo.DrawItem -= new System.Windows.Forms.DrawItemEventHandler(this.combo_DrawItem);
                combo.DropDown -= new System.EventHandler(this.combo_DropDown);
                combo.DropDownClosed -= new System.EventHandler(this.combo_DropDownClosed);
                combo = null;
            }
        }
        /// <summary>
        /// Turns the item tooltip on while the list is open.
        /// </summary>
        void combo_DropDown(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Forms.ComboBox))
                return;

            tooltip.Active = true;
        }
        /// <summary>
        /// Turns the tooltip off once the list closes, so it stops appearing over the grid.
        /// </summary>
        void combo_DropDownClosed(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Forms.ComboBox))
                return;

            tooltip.Active = false;
        }
        /// <summary>
        /// Draws each item's text in black at the top-left of its bounds. The highlighted item's
        /// full text is also shown in the shared tooltip, which helps with items wider than the
        /// list.
        /// </summary>
        void combo_DrawItem(object sender, DrawItemEventArgs e)
        {
            System.Windows.Forms.ComboBox comboBox = sender as System.Windows.Forms.ComboBox;
            if (comboBox == null)
                return;

            // Index -1 means there is no item to draw, for example on an empty list, so nothing is
            // drawn.
            if (e.Index == -1)
                return;

            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                try
                {
                    // Exceptions from showing the tooltip are swallowed, so the item is still
                    // drawn.
                    tooltip.Show(comboBox.Items[e.Index].ToString(), comboBox);
                }
                catch { }
            }
            e.DrawBackground();

            //Draw Text
            e.Graphics.DrawString(comboBox.Items[e.Index].ToString(), e.Font, System.Drawing.Brushes.Black, new PointF(e.Bounds.X, e.Bounds.Y));
        }
        /// <summary>
        /// Copies the chosen part-family text into the cell's tooltip so the full text can be read
        /// when the column is narrow.
        /// </summary>
        void SpecPartCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.gridView.CurrentCell.ColumnIndex != PartFamilyIndex)
                return;
            DataGridViewCell selectedCell = this.gridView.CurrentCell;
            DataGridViewComboBoxEditingControl combox = sender as DataGridViewComboBoxEditingControl;
            if (combox != null)
            {
                string partFamilyValue = null;
                partFamilyValue = combox.SelectedItem.ToString();
                selectedCell.ToolTipText = partFamilyValue;
            }
        }
        /// <summary>
        /// Handles a part-type change in column 0. It refills the family list, and on branch rows
        /// it also resets the legend symbol, rebuilds the add-part cell and recomputes the legend
        /// name. On reducer rows it recomputes the owning row's legend name, and it finally writes
        /// the new type into the cell.
        /// </summary>
        void combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataGridViewComboBoxEditingControl selected = sender as DataGridViewComboBoxEditingControl;
            if (selected != null)
            {
                DataGridView gridView = selected.EditingControlDataGridView;
                if (gridView.CurrentCell == null)
                    return;
                if (gridView.CurrentCell.ColumnIndex != SpecPartIndex)
                    return;

                string strValue = selected.SelectedItem.ToString();
                // Ignores selection events that leave the committed value unchanged while the
                // control reports no pending edit.
                if (strValue == gridView.CurrentCell.Value.ToString() && !selected.EditingControlValueChanged)
                    return;
                
                // Runs first so the family combo holds its new items and Tag list before the
                // legend name, which reads them, is recomputed.
                this.InvokeSpecPartChange(gridView.CurrentCell.ColumnIndex, gridView.CurrentCell.RowIndex, strValue);
                if (GetGridRowPartTypesKind(gridView.Rows[gridView.CurrentCell.RowIndex]) == PnP3d.PartTypesKind.branchOrReducer)
                {
                    this.InvokeLegendSymbolChange(strValue, gridView.CurrentCell.RowIndex);
                    // Passes the still-committed old value and the new selection, and the type
                    // check compares the two. The add-part cell must be rebuilt before the legend
                    // name is computed, because CompoundLegendName reads its checked state.
                    this.InvokeAddReducerColumnCellTypeChange(gridView.CurrentCell.Value.ToString(), strValue, gridView.CurrentCell.RowIndex); 
                    // these two must be called as above order.
                    this.InvokeLegendNameChange(gridView.CurrentCell.RowIndex);
                }
                else
                {
                    // On an addReducer row the legend text belongs to the branch row directly
                    // above it.
                    this.InvokeLegendNameChange(gridView.CurrentCell.RowIndex - 1);
                }
                //Reset grid cell value
                gridView.CurrentCell.Value = strValue;
            }
        }
        /// <summary>
        /// Keeps legend symbols unique among rows, ignoring case. If "B1" is already in another
        /// row, typing "b1" restores the editor to the committed value and cancels validation, so
        /// focus stays in the cell.
        /// </summary>
        private void gridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (e.ColumnIndex == LsColumnIndex)
            {
                DataGridViewCell cell = ((DataGridView)sender).Rows[e.RowIndex].Cells[e.ColumnIndex];
                if (cell.IsInEditMode)
                {
                    string editedText = cell.EditedFormattedValue.ToString();
                    Boolean isUniqueSymbol = true;
                    for (int i = 0; i < gridView.Rows.Count; i++)
                    {
                        if (i != e.RowIndex)
                        {
                            DataGridViewCell rowCell = gridView.Rows[i].Cells[LsColumnIndex];
                            // Rows whose Ls value is null are skipped in the comparison.
                            if (rowCell.Value != null)
                            {
                                if (string.Equals(editedText, rowCell.Value.ToString(), StringComparison.OrdinalIgnoreCase))
                                    isUniqueSymbol = false;
                            }
                        }
                    }
                    if (!isUniqueSymbol)
                    {
                        System.Windows.Forms.TextBox control = gridView.EditingControl as System.Windows.Forms.TextBox;
                        if (control != null)
                        {
                            // When the cell has no committed value, the typed text is left in the
                            // editor.
                            if (cell.Value!= null)
                                control.Text = cell.Value.ToString();
                        }
                        e.Cancel = true;
                    }
                }
            }
        }
        /// <summary>
        /// Used only for column 0. It clears the family combo, takes the row kind from its Tag
        /// (branchOrReducer by default), asks the helper for the spec parts of the chosen type,
        /// stores that list in the cell Tag and selects the first part.
        /// </summary>
        private void InvokeSpecPartChange(int colIndex, int rowIndex, string strValue)
        {
            if (colIndex != SpecPartIndex)
                return;

            DataGridViewRow row = gridView.Rows[rowIndex];
            DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)row.Cells[PartFamilyIndex];
            cell.Items.Clear();
            PnP3d.PartTypesKind currentKind = PnP3d.PartTypesKind.branchOrReducer;
            if (row.Tag != null)
            {
                try
                {
                    // If the Tag is not a PartTypesKind, the cast throws and the row is treated as
                    // a branch.
                    currentKind = (PnP3d.PartTypesKind)row.Tag;
                }
                catch (Exception) { }
            }
            ArrayList specParts = BranchTableSetupHelper.GetSpectParts(strValue, m_CurSpecFile.PipePartSpecification, currentKind);
            // The stored list lets CompoundLegendName and ConstructBranchRowFromGridRow map the
            // displayed family text back to its SpecPartItem.
            cell.Tag = specParts;
            foreach (Object itemObject in specParts)
            {
                cell.Items.Add(itemObject.ToString());
            }
            cell.Value = specParts[0].ToString();
        }

        /// <summary>
        /// Rebuilds the addPart (reducer in current design) cell when the part type changes.
        /// A "Pipe" part type may not have an addPart.
        /// </summary>
        /// <param name="previousPartType"></param>
        /// <param name="partType"></param>
        /// <param name="rowIndex"></param>
        private void InvokeAddReducerColumnCellTypeChange(string previousPartType, string partType, int rowIndex)
        {
            // Out-of-range rows are ignored.
            if (rowIndex < 0 || rowIndex >= gridView.Rows.Count)
                return;
            DataGridViewRow currentRow = gridView.Rows[rowIndex];
            // Runs only when the type really changed, so reselecting the same type keeps the
            // existing add-part cell and its reducer row.
            if (previousPartType != partType)
            {
                bool bCanAddPart = true;
                // The match is case-insensitive, so "pipe" and "PIPE" also forbid an added part.
                if (string.Compare(partType, "Pipe", true) == 0)
                {
                    bCanAddPart = false;
                }
                this.NotAllowAddPart(rowIndex, partType, bCanAddPart);
            }
        }
        /// <summary> 
        /// When PartType don't allow add a reducer.
        /// 1.If default(GetRowIsAddPart(index_Row)) is not checked '√' .
        ///   Do nothing.
        /// 2.If default(GetRowIsAddPart(index_Row)) is checked '√' .
        ///   1) Remove the new Reducer Row.
        ///   2) Reconstruct the AddReducer Column to Read-Only.
        /// </summary>
        /// <param name="bCanAddPart"></param>
        private void NotAllowAddPart(int rowIndex, string partType, bool bCanAddPart)
        {
            // Reads the current checked state. If the new type forbids an added part and the box
            // was checked, the reducer row just below is removed. The add-part cell is then
            // replaced with one built for the new type and the read-only rules are applied again.
            if (rowIndex < 0 || rowIndex >= gridView.Rows.Count)
                return;
            //Current Row
            DataGridViewRow currentRow = gridView.Rows[rowIndex];
            //1.Row value.
            Boolean defaultIsAddPart = false;
            // The cast gives null for a text cell, so a row whose type had no add-part checkbox
            // counts as unchecked.
            DataGridViewCheckBoxCell currentRowRLColCell = currentRow.Cells[AddPartCellColumnIndex] as DataGridViewCheckBoxCell;
            if (currentRowRLColCell != null && currentRowRLColCell.Value != null)
            {
                // An unparsable value leaves defaultIsAddPart false. On bools, & is a plain
                // logical and.
                bool.TryParse(currentRowRLColCell.Value.ToString(), out defaultIsAddPart);
                //2.Rset column
                if (!bCanAddPart & defaultIsAddPart)
                {
                    // check and remove next new row.
                    RemoveAddPartRow(rowIndex + 1);
                }

            }
            // The helper builds the cell from the new type, the branch kind, the carried checked
            // state and whether an added part is allowed.
            DataGridViewCell newRLCell = BranchTableSetupHelper.MakeAddPartCell(partType, PnP3d.PartTypesKind.branchOrReducer, defaultIsAddPart, bCanAddPart);
            currentRow.Cells[AddPartCellColumnIndex] = newRLCell;
            RefreshReadonlyStatus(currentRow, PnP3d.PartTypesKind.branchOrReducer);
        }
        /// <summary>
        /// Writes the helper's default symbol for the type into the Ls cell. An empty type or a
        /// negative row index is ignored.
        /// </summary>
        private void InvokeLegendSymbolChange(string partType, int rowIndex)
        {
            if (String.IsNullOrEmpty(partType) || rowIndex < 0)
                return;

            string legendSymbol = BranchTableSetupHelper.GetDefaultLegendSymbol(partType);

            //Update row
            gridView.Rows[rowIndex].Cells[LsColumnIndex].Value = legendSymbol;
            // Records the symbol in the helper's shared LegendSymbols collection, which AddBranch
            // and RemoveBranch also maintain.
            BranchTableSetupHelper.LegendSymbols.Add(legendSymbol);
        }

        /// <summary>
        /// Out-of-range rows are ignored. This includes index -1, which callers pass for a reducer
        /// in row 0.
        /// </summary>
        private void InvokeLegendNameChange(int rowIndex)
        {
            if ( rowIndex < 0 || rowIndex >= gridView.Rows.Count)
                return;

            gridView.Rows[rowIndex].Cells[LnColumnIndex].Value = CompoundLegendName(rowIndex);
        }

        /// <summary>
        /// Builds the legend name. It takes the part type and family from the committed cells, or
        /// from the editor if this row's cell in the current column is being edited. It looks up
        /// the part's short description, and when the add-part box is checked it appends the next
        /// row's name after " &amp; ".
        /// </summary>
        private string CompoundLegendName(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= gridView.Rows.Count)
                return string.Empty;
            DataGridViewRow currentRow = gridView.Rows[rowIndex];
            //Step 1: Get Part Name and Part Family
            DataGridViewCell currentCell = currentRow.Cells[gridView.CurrentCell.ColumnIndex];
            string partName = currentRow.Cells[PartNameIndex].Value.ToString();
            string specPartString = currentRow.Cells[PartFamilyIndex].Value.ToString();
            ArrayList specParts = currentRow.Cells[PartFamilyIndex].Tag as ArrayList;
            PnP3d.SpecPartItem specPartItem = BranchTableSetupHelper.FindSpecPartItemBySpecPartString(specPartString, specParts);
            string strTempPart_PartFamily = null;
            if (specPartItem!= null)
                strTempPart_PartFamily = specPartItem.PartFamilyId;

            bool AddPart = false;
            try
            {
                // A text cell or missing value makes parsing fail, so AddPart stays false.
                AddPart = bool.Parse(currentRow.Cells[AddPartCellColumnIndex].Value.ToString());
            }
            catch (Exception) { }
            // Uncommitted edits take precedence, so the name follows what the user is typing or
            // selecting before it is committed.
            if (currentCell.IsInEditMode)
            {
                switch (currentCell.ColumnIndex)
                {
                    case NPSColumnIndex:
                        partName = currentCell.EditedFormattedValue.ToString();
                        break;
                    case PartFamilyIndex:
                        PnP3d.SpecPartItem specPartItem2 = BranchTableSetupHelper.FindSpecPartItemBySpecPartString(currentCell.EditedFormattedValue.ToString(), specParts);
                        if (specPartItem2 != null)
                            strTempPart_PartFamily = specPartItem2.PartFamilyId;
                        break;
                    case AddPartCellColumnIndex:
                        try
                        {
                            AddPart = bool.Parse(currentCell.EditedFormattedValue.ToString());
                        }
                        catch (Exception) { }
                        break;
                }
            }

            //Step 2: Get Part Description by part Name and Part Text.
            string partDescription = String.Empty;
            // With a family id, the part is looked up by name under a PartFamilyId filter. If no
            // part is found, the description stays empty and no fallback is used.
            if (!string.IsNullOrEmpty(strTempPart_PartFamily))
            {
                String partfamilyID = null;
                // Builds a filter of the form "PartFamilyId = <SQL literal of the Guid>" for the
                // repository lookup.
                partfamilyID = String.Format("{0} = {1}", "PartFamilyId", PnPDataObj.PnPDatabase.ToSQLLiteral(new Guid(strTempPart_PartFamily)));
                Part currentPart = Helper.GetSinglePart(CurrentSpec.PartsRepository, partName, partfamilyID);
                if (currentPart != null)
                    partDescription = currentPart[PnP3d.HelperUtils.ShortDescription].ToString();
            }
            else if (String.IsNullOrEmpty(partDescription))
            {
                // Without a family id, the description falls back to the text of column 0, which
                // is the part type.
                DataGridViewCell currentCPLSCell= currentRow.Cells[PartNameIndex];
                if (currentCPLSCell.IsInEditMode)
                    partDescription = currentCPLSCell.EditedFormattedValue.ToString();
                else
                    partDescription = currentCPLSCell.Value.ToString();
            }

            //Step 3: Compound PartLegend String.
            if (!String.IsNullOrEmpty(partDescription)  & AddPart)
            {
                // Recurses into the next row, normally the addReducer row. On the last row that
                // call gets an out-of-range index and returns empty, so nothing is appended.
                string addPartLegendName = this.CompoundLegendName(rowIndex+1);
                if (!String.IsNullOrEmpty(addPartLegendName))
                {
                    partDescription += " & " + addPartLegendName; 
                }
            }
           
            return partDescription;
        }
        #endregion
        
        #region Setup Dialog
        /// <summary>
        /// Runs in a fixed order. It clears the helper's shared removed and renamed lists, builds
        /// columns before the rows that fill them, then loads settings and sets the button states.
        /// </summary>
        private void BranchTableSetupDlg_Loaded(object sender, RoutedEventArgs e)
        {
            BranchTableSetupHelper.BranchTalbeSetupRemovedSymbols.Clear();
            BranchTableSetupHelper.BranchTalbeSetupRenamedList.Clear();
            this.MakeDataGridViewColumns();
            this.MakeDataGridViewRows();
            this.LoadBranchEditorSettings();
            this.UpdateSetupDialogControlState();
            this.UpdateMoveButtonState();

            // Uses the system control colour so the empty grid area matches the dialog.
            gridView.BackgroundColor = System.Drawing.SystemColors.Control;
            if (NeedToSelectNewRow && gridView.Rows.Count>=1)
            {
                foreach (DataGridViewCell cell in gridView.SelectedCells)
                {
                    cell.Selected = false;
                }
                gridView.Rows[gridView.Rows.Count-1].Selected = true;
            }

            // Removes the maximise and minimise boxes from the window.
            Helper.DisableMaxmizeAndMinimizBox(this);
        }

        /// <summary>
        /// Disables Add when the spec offers no branchOrReducer part types, since a new branch row
        /// would have no type to choose.
        /// </summary>
        private void UpdateSetupDialogControlState()
        {
            //Step 1: Disable adding when the spec has no branch part types.
            var partTypes = BranchTableSetupHelper.GetBranchTablePartTypesWithPartTypesKind(PnP3d.PartTypesKind.branchOrReducer, this.m_CurSpecFile);
            if (partTypes.Count == 0)
            {
                AddBranchButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears the grid and builds the five columns from the helper. It does not let the user
        /// add rows, and it makes every column fill-sized and unsortable, since sorting would
        /// separate reducer rows from their branch rows.
        /// </summary>
        private void MakeDataGridViewColumns()
        {
            // Looks up the grid by name and shadows the field of the same name within this method.
            GridView gridView = this.FindName("gridView") as GridView;
            gridView.Rows.Clear();
            gridView.Columns.Clear();

            gridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            gridView.RowHeadersVisible = false;

            gridView.AllowUserToAddRows = false;
            for (Int32 u = 0; u < NumberOfColumns; u++)
            {
                DataGridViewColumn column = BranchTableSetupHelper.MakeDataGridViewColumn((PnP3d.BranchGridColumnIndex)u);
                column.Name = BranchTableSetupHelper.GetColumnName((PnP3d.BranchGridColumnIndex)(u));
                gridView.Columns.Add(column);
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }
        /// <summary>
        /// Adds one grid row for each stored row whose part type is not "Reinforcement", compared
        /// case-insensitively. Each row is tagged with its stored kind, and the read-only rules are
        /// applied after it is added.
        /// </summary>
        private void MakeDataGridViewRows()
        {
            GridView gridView = this.FindName("gridView") as GridView;
            //Load BranchSymbolRows.
            m_BranchSymbolRows = BranchTableSetupHelper.LoadBranchSymbolRows(m_CurSpecFile);
            for (int i = 0; i < m_BranchSymbolRows.Count; i++)
            {
                PnP3d.BranchSymbolRow branchRow = m_BranchSymbolRows[i] as PnP3d.BranchSymbolRow;
                if (string.Compare(branchRow.PartType, "Reinforcement", true) != 0)
                {//Skip stored PartType "Reinforcement".
                    DataGridViewRow newRow = BranchTableSetupHelper.ConstructGridRowFromBranchRow(branchRow, m_CurSpecFile, branchRow.KindPartTypes);
                    newRow.Tag = branchRow.KindPartTypes;
                    gridView.Rows.Add(newRow);
                    RefreshReadonlyStatus(newRow, branchRow.KindPartTypes);
                }
            }
        }
        /// <summary>
        /// Rebuilds m_BranchSymbolRows from the grid in display order and updates the cached symbol
        /// families. It raises BranchTableUpdateSymbolRowEvent with the rows, then releases the
        /// helper's save cache. Clearing m_UnsavedRemovedSymbols keeps the removals made so far
        /// when the window later closes.
        /// </summary>
        private void SaveBranchSymbolRows()
        {
            m_BranchSymbolRows.Clear();
            m_UnsavedRemovedSymbols.Clear();

            // Must run before any cell is read, so a value still in the editor is committed and
            // saved.
            this.SubmitCurrentEditingCell(gridView);

            PnP3d.BranchSymbolRow previousRow = null;

            #region save alter rows
            foreach (DataGridViewRow ogRow in this.gridView.Rows)
            {
                PnP3d.BranchSymbolRow currentRow = ConstructBranchRowFromGridRow(ogRow);
                string newSymbol = currentRow.BranchLegendSymbol;

                // For a renamed row, the cache key is the original symbol from the Tag. With Tag
                // "B1" and value "B2", a rename B1→B2 is recorded and the cached family moves from
                // B1 to B2.
                if (IsLegendSymbolNameChanged(ogRow))
                {
                    newSymbol = ogRow.Cells[LsColumnIndex].Tag.ToString();
                    BranchSymbolRenameItem renameItem = new BranchSymbolRenameItem();
                    renameItem.OriginalName = newSymbol;
                    renameItem.NewName = currentRow.BranchLegendSymbol;
                    BranchTableSetupHelper.BranchTalbeSetupRenamedList.Add(renameItem);
                }

                // IsAddPart is null when the add-part cell text is not a boolean, and that case is
                // passed to the cache as false.
                if (currentRow.IsAddPart != null)
                {
                    BranchTableHelper.UpdateCachedSymbolFamily(newSymbol, currentRow.BranchLegendSymbol, currentRow.PartType, currentRow.SpecPart.PartFamilyId, (Boolean)currentRow.IsAddPart);
                }
                else
                {
                    BranchTableHelper.UpdateCachedSymbolFamily(newSymbol, currentRow.BranchLegendSymbol, currentRow.PartType, currentRow.SpecPart.PartFamilyId, false);
                }

                if (previousRow != null)
                {
                    // A nullable comparison, so null counts as false. The row after a checked row
                    // is merged into the cache entry of the previous row's symbol as its added
                    // part.
                    if (previousRow.IsAddPart == true)
                    {
                        //Merge Cache ==> specpart family id, branch symbol.
                        BranchTableHelper.UpdateCachedSymbolFamilyAddPart(previousRow.BranchLegendSymbol, currentRow.PartType, currentRow.SpecPart.PartFamilyId);
                    }
                }
                this.m_BranchSymbolRows.Add(currentRow);
                previousRow = currentRow;
            }
            #endregion
            // The event carries the rows in grid order, which SaveBranchSymbolRows relies on for
            // its add-part pairing.
            PnP3d.BranchSymbolRowData BranchSymbolRowsData = new PnP3d.BranchSymbolRowData(this.m_BranchSymbolRows);
            m_SnCManager.RaiseEvent(this, new PnP3d.SpecAndCatalog_EventArgs(PnP3d.SnCEventType.BranchTableUpdateSymbolRowEvent, BranchSymbolRowsData));
            BranchTableSetupHelper.ReleaseBranchTableSetupCacheWhenSavingSymbol();
        }

        /// <summary>
        /// Appends a template branch row and adds its legend symbol and name to the helper's lists
        /// if they are missing. It then applies the read-only rules and scrolls the new last row
        /// into view. Any exception is reported through PrintException and no row is added.
        /// </summary>
        public void AddBranch()
        {
            try
            {

                GridView gridView = this.FindName("gridView") as GridView;

                DataGridViewRow newRow = BranchTableSetupHelper.MakeTemplateGridRow(m_CurSpecFile, PnP3d.PartTypesKind.branchOrReducer);
                newRow.Tag = PnP3d.PartTypesKind.branchOrReducer;
                if (!BranchTableSetupHelper.LegendSymbols.Contains(newRow.Cells[LsColumnIndex].Value.ToString()))
                {
                    BranchTableSetupHelper.LegendSymbols.Add(newRow.Cells[LsColumnIndex].Value.ToString());
                }
                if (!BranchTableSetupHelper.LegendNames.Contains(newRow.Cells[LnColumnIndex].Value.ToString()))
                {
                    BranchTableSetupHelper.LegendNames.Add(newRow.Cells[LnColumnIndex].Value.ToString());
                }
                gridView.Rows.Add(newRow);
                RefreshReadonlyStatus(newRow, PnP3d.PartTypesKind.branchOrReducer);
                gridView.FirstDisplayedScrollingRowIndex = gridView.RowCount - 1;
            }
            catch (Exception ex)
            {
                PnP3d.HelperUtils.PrintException(ex, true);
            }
        }

        /// <summary>
        /// Check rename list item
        /// </summary>
        /// <param name="gridRow"></param>
        /// <returns></returns>
        private bool IsLegendSymbolNameChanged(DataGridViewRow gridRow)
        {
            // The Ls cell's Tag holds the symbol as loaded. A row counts as renamed only when that
            // Tag is non-empty and differs, case-sensitively, from the current value. A null or
            // empty Tag never counts as a rename.
            bool isChanged = false;
            if (gridRow != null && gridRow.Cells.Count > LsColumnIndex)
            {
                if (gridRow.Cells[LsColumnIndex].Tag != null)
                {
                    if (gridRow.Cells[LsColumnIndex].Tag.ToString() != string.Empty)
                    {
                        DataGridViewCell cell = gridRow.Cells[LsColumnIndex];
                        if (cell.Tag.ToString().Equals(cell.Value.ToString()) == false)
                        {
                            isChanged = true;
                        }
                    }
                }
            }
            return isChanged;
        }

        /// <summary>
        /// Remove branch if current row is branch. 
        /// Will not remove reducer.
        /// </summary>
        public void RemoveBranch()
        {
            // Removes the current row together with the non-branch row that follows it. The Remove
            // button is enabled only on branch rows through CanRemoveBranch. The original symbol
            // is used for bookkeeping, so a renamed row is recorded under the name the cache
            // knows.
            if (gridView.CurrentCell == null)
                return;
            DataGridViewRow currentRow = gridView.CurrentCell.OwningRow;
            string legendSymbol;
            if (this.IsLegendSymbolNameChanged(currentRow))
            {
                legendSymbol = currentRow.Cells[LsColumnIndex].Tag.ToString();
            }
            else
            {
                legendSymbol = currentRow.Cells[LsColumnIndex].Value.ToString();
            }

            //Remove the legend symbols value.
            if (BranchTableSetupHelper.LegendSymbols.Contains(legendSymbol))
            {
                BranchTableSetupHelper.LegendSymbols.Remove(legendSymbol);
                BranchTableSetupHelper.BranchTalbeSetupRemovedSymbols.Add(legendSymbol);
                m_UnsavedRemovedSymbols.Add(legendSymbol);
            }
            
            int currentRowIndex = currentRow.Index;
            DataGridViewRow addPartRow = null;
            // The following row is captured before removal, because removing the current row
            // shifts every later index down by one.
            if (currentRowIndex < gridView.Rows.Count - 1)
            {
                DataGridViewRow nextRow = gridView.Rows[currentRowIndex + 1];
                if (GetGridRowPartTypesKind(nextRow) != PnP3d.PartTypesKind.branchOrReducer)
                {
                    addPartRow = nextRow;
                }
            }
            gridView.Rows.Remove(currentRow);
            if (addPartRow != null)
            {
                gridView.Rows.Remove(addPartRow);
            }
        }

        /// <summary>
        /// Finds the nearest branch row above and moves it down past the current group. With A(0),
        /// A's reducer(1) and B(2) current, A and its reducer go below B, giving B, A, reducer, and
        /// B stays selected.
        /// </summary>
        private void MoveUp()
        {
            if (gridView.CurrentCell == null)
                return;

            DataGridViewRow currentRow = gridView.CurrentCell.OwningRow;
            //find the previous row
            int currentRowIndex = currentRow.Index;
            int columnIndex = gridView.CurrentCell.ColumnIndex;
            int previousRowIndex = currentRowIndex - 1;
            DataGridViewRow previousRow = null;
            // The scan starts one row above the current row. UpdateMoveButtonState enables Move Up
            // only when a branch row exists there.
            do
            {
                previousRow = gridView.Rows[previousRowIndex];
                if (GetGridRowPartTypesKind(previousRow) == PnP3d.PartTypesKind.branchOrReducer)
                {
                    break;
                }
                previousRowIndex--;
            } while (previousRowIndex >= 0);
            //Move the previous branch row down below the current one.
            GridRowMoveDown(gridView,
                movingRow: previousRow,
                selectedRow: currentRow,
                colIndex:columnIndex);
        }

        /// <summary>
        /// Moves the current branch row and its reducer row below the next branch group, keeping
        /// the same column selected.
        /// </summary>
        private void MoveDown()
        {
            if (gridView.CurrentCell == null)
                return;

            DataGridViewRow currentRow = gridView.CurrentCell.OwningRow;
            int columnIndex = gridView.CurrentCell.ColumnIndex;

            GridRowMoveDown(gridView,
                movingRow: currentRow,
                selectedRow: currentRow,
                colIndex: columnIndex);
        }

        /// <summary>
        /// Silently ignores a null grid or out-of-range indices instead of setting a current cell.
        /// </summary>
        private void UpdateSelectedCell(GridView gridView, int rowIndex, int colIndex)
        {
            if (gridView == null)
                return;
            if (rowIndex < 0 || rowIndex >= gridView.Rows.Count)
                return;
            if (colIndex < 0 || colIndex >= gridView.Columns.Count)
                return;
            gridView.CurrentCell = gridView.Rows[rowIndex].Cells[colIndex];
        }

        /// <summary>
        /// Removes movingRow and its reducer, then reinserts them after the next branch row and
        /// that row's reducer. With A(0), B(1) and B's reducer(2), moving A gives B, reducer, A.
        /// </summary>
        private void GridRowMoveDown(GridView gridView, 
            DataGridViewRow movingRow,
            DataGridViewRow selectedRow,
            int colIndex)
        {
            if (gridView == null || movingRow == null)
                return;
            int movingDownRowIndex = movingRow.Index + 1;
            if (movingDownRowIndex >= gridView.Rows.Count)
                return;

            //Fetch target is addPart.
            DataGridViewRow addPartRow = null;
            DataGridViewRow moveDownRow = gridView.Rows[movingDownRowIndex];
            DataGridViewRow previous3rdPartRow = null;
            // If the row below is movingRow's own reducer, it travels with movingRow and the
            // target becomes the row after it.
            if (GetGridRowPartTypesKind(moveDownRow) != PnP3d.PartTypesKind.branchOrReducer)
            {
                movingDownRowIndex += 1;
                addPartRow = moveDownRow;
                moveDownRow = gridView.Rows[movingDownRowIndex];
            }
            //Get 3rd part row, if "true"  not add 1.
            if (movingDownRowIndex < gridView.Rows.Count - 1)
            {
                // If the target branch has its own reducer, the insertion point moves past it so
                // the target keeps its reducer.
                DataGridViewRow nextRow = gridView.Rows[movingDownRowIndex + 1];
                if (GetGridRowPartTypesKind(nextRow) != PnP3d.PartTypesKind.branchOrReducer)
                {
                    previous3rdPartRow = nextRow;
                }
            }

            //Remove rows.
            gridView.Rows.Remove(movingRow);
            if (addPartRow != null)
                gridView.Rows.Remove(addPartRow);

            //Insert rows.
            int rowIndexToBeSelected = moveDownRow.Index + 1;
            if (previous3rdPartRow != null)
                rowIndexToBeSelected++;
            gridView.Rows.Insert(rowIndexToBeSelected, movingRow);
            if (addPartRow != null)
                gridView.Rows.Insert(rowIndexToBeSelected + 1, addPartRow);

            // Selection follows selectedRow to its new index. For MoveUp that is the current row,
            // not the row that moved.
            UpdateSelectedCell(gridView, selectedRow.Index, colIndex:colIndex);
        }

        /// <summary>
        /// Starts with both buttons disabled, and only branch rows can move. Each direction is
        /// enabled when another branch row exists on that side, with reducer rows skipped.
        /// </summary>
        private void UpdateMoveButtonState()
        {
            //Step 0: Set as false
            MoveUpButton.IsEnabled = false;
            MoveDownButton.IsEnabled = false;
            if (gridView.CurrentCell == null)
                return;
            DataGridViewRow currentRow = gridView.CurrentCell.OwningRow;
            if (GetGridRowPartTypesKind(currentRow) != PnP3d.PartTypesKind.branchOrReducer)
                return;

            //Step 1: Look for branch rows above and below.
            bool canMoveUp = false;
            bool canMoveDown = false;
            for (int upRowIndex = currentRow.Index - 1; upRowIndex >= 0; upRowIndex--)
            {
                DataGridViewRow upRow = gridView.Rows[upRowIndex];
                if (GetGridRowPartTypesKind(upRow) == PnP3d.PartTypesKind.branchOrReducer)
                {
                    canMoveUp = true;
                    break;
                }
            }
            for (int downRowIndex = currentRow.Index + 1; downRowIndex < gridView.Rows.Count; downRowIndex++)
            {
                DataGridViewRow downRow = gridView.Rows[downRowIndex];
                if (GetGridRowPartTypesKind(downRow) == PnP3d.PartTypesKind.branchOrReducer)
                {
                    canMoveDown = true;
                    break;
                }
            }
            //Step 2: SetState
            MoveUpButton.IsEnabled = canMoveUp;
            MoveDownButton.IsEnabled = canMoveDown;
        }

        /// <summary>
        /// A null row, a null Tag or a Tag that is not a PartTypesKind all count as
        /// branchOrReducer, so untagged rows behave as branches.
        /// </summary>
        private PnP3d.PartTypesKind GetGridRowPartTypesKind(DataGridViewRow row)
        {
            PnP3d.PartTypesKind kind = PnP3d.PartTypesKind.branchOrReducer;
            if (row != null)
            {
                if (row.Tag != null)
                {
                    try
                    {
                        kind = (PnP3d.PartTypesKind)row.Tag;
                    }
                    catch (Exception) { }
                }
            }
            return kind;
        }

        /// <summary>
        /// Each button handler re-evaluates the move buttons afterwards, because the rows around
        /// the current cell have changed.
        /// </summary>
        private void AddBranch_Invoked(object sender, RoutedEventArgs e)
        {
            AddBranch();
            UpdateMoveButtonState();
        }

        /// <summary>
        /// Removal is offered only while the current row is a branch row, so reducer rows are
        /// removed only with their branch.
        /// </summary>
        private bool CanRemoveBranch()
        {
            bool canRemove = false;
            if (gridView.CurrentRow != null)
            {
                if (GetGridRowPartTypesKind(gridView.CurrentRow ) == PnP3d.PartTypesKind.branchOrReducer)
                {
                    canRemove = true;
                }
            }
            return canRemove;
        }
        private void RemoveBranch_Invoked(object sender, RoutedEventArgs e)
        {
            RemoveBranch();
            UpdateMoveButtonState();
        }

        private void MoveUp_Invoked(object sender, RoutedEventArgs e)
        {
            MoveUp();
            UpdateMoveButtonState();
        }

        private void MoveDown_Invoked(object sender, RoutedEventArgs e)
        {
            MoveDown();
            UpdateMoveButtonState();
        }

        /// <summary>
        /// To submit unsaved data in the cell being edited.
        /// </summary>
        /// <param name="dateGridView">Datagrid that needs to be prepared.</param>
        private void SubmitCurrentEditingCell(DataGridView dateGridView)
        {
            // Setting CurrentCell to null makes the grid end and commit any edit in progress
            // before the rows are read.
            if (dateGridView != null)
            {
                DataGridViewRow currentRow = dateGridView.CurrentRow;
                // Reset current cell and force the framework to update the UI by applying any changes that might be
                // in edit mode and/or uncommited.
                dateGridView.CurrentCell = null;
            }
        }

        /// <summary>
        /// Saves the rows and settings but keeps the dialog open. Setting the result to true makes
        /// closing delete the removed symbols from the cache.
        /// </summary>
        private void Apply_Invoked(object sender, RoutedEventArgs e)
        {
            this.SaveBranchSymbolRows();
            this.SaveBranchEditorSettings();
            this.m_DialogResult = true;
        }
        /// <summary>
        /// Saves like Apply, then closes, and Window_Closing finishes the cache bookkeeping.
        /// </summary>
        private void OKButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.SaveBranchSymbolRows();
            this.SaveBranchEditorSettings();
            this.m_DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Copies the controls into a new settings object and stores it on the spec. The notes
        /// combo index is cast straight to DisplayLegendNotesType, so the combo items must follow
        /// the enum order. An unchecked "first" radio button means AllParts.
        /// </summary>
        private void SaveBranchEditorSettings()
        {
            PartSpecification.BranchTableEditorSettings branchTableEditorSettings = new PartSpecification.BranchTableEditorSettings();
            branchTableEditorSettings.DisplayLegendNotesType = (PartSpecification.DisplayLegendNotesType)DisplayNotesTypeCombo.SelectedIndex;
            branchTableEditorSettings.HorizontalAxisTitle = HorizontalTitleTextBox.Text;
            branchTableEditorSettings.VerticalAxisTitle = VerticalTitleTextBox.Text;
            branchTableEditorSettings.LegendNotes = LegendNotesTextBox.Text;
            branchTableEditorSettings.IsDisplayCellShaded = (bool)DisplayCellShadedCheckBox.IsChecked;
            if (BranchCellsDisplayFirst.IsChecked == true)
                branchTableEditorSettings.DisplayBranchCellsStyle = PartSpecification.DisplayBranchCellsStyle.FirstPart;
            else
                branchTableEditorSettings.DisplayBranchCellsStyle = PartSpecification.DisplayBranchCellsStyle.AllParts;

            CurrentSpec.PipePartSpecification.SpecSettings.BranchTableEditorSettings = branchTableEditorSettings;
        }

        /// <summary>
        /// Loads the spec's settings, or defaults when there is no spec. The radio buttons change
        /// only for the two known styles and are left as they are otherwise.
        /// </summary>
        private void LoadBranchEditorSettings()
        {
            PartSpecification.BranchTableEditorSettings branchTableEditorSettings = null;
            if (CurrentSpec != null)
            {
                branchTableEditorSettings = CurrentSpec.PipePartSpecification.SpecSettings.BranchTableEditorSettings;
            }
            else
            {
                branchTableEditorSettings = new PartSpecification.BranchTableEditorSettings();
            }
            DisplayNotesTypeCombo.SelectedIndex = (int)branchTableEditorSettings.DisplayLegendNotesType;
            HorizontalTitleTextBox.Text = branchTableEditorSettings.HorizontalAxisTitle;
            VerticalTitleTextBox.Text = branchTableEditorSettings.VerticalAxisTitle;
            LegendNotesTextBox.Text = branchTableEditorSettings.LegendNotes;
            DisplayCellShadedCheckBox.IsChecked = branchTableEditorSettings.IsDisplayCellShaded;
            switch (branchTableEditorSettings.DisplayBranchCellsStyle)
            {
                case PartSpecification.DisplayBranchCellsStyle.AllParts:
                    BranchCellsDisplayAll.IsChecked = true;
                    break;
                case PartSpecification.DisplayBranchCellsStyle.FirstPart:
                    BranchCellsDisplayFirst.IsChecked = true;
                    break;
            }
        }
        /// <summary>
        /// Turns a grid row into a BranchSymbolRow. The family text is mapped back to its
        /// SpecPartItem through the list in the family cell's Tag. Add-part is the parsed boolean,
        /// or null when the cell holds non-boolean text. The spec name is always empty.
        /// </summary>
        public PnP3d.BranchSymbolRow ConstructBranchRowFromGridRow(DataGridViewRow gridRow)
        {
            String partType = gridRow.Cells[SpecPartIndex].Value.ToString();
            String legendSymbol = gridRow.Cells[LsColumnIndex].Value.ToString();
            String legendName = gridRow.Cells[LnColumnIndex].Value.ToString();
            string specPartString = gridRow.Cells[PartFamilyIndex].Value.ToString();
            ArrayList specParts = gridRow.Cells[PartFamilyIndex].Tag as ArrayList;
            PnP3d.SpecPartItem partFamilyItem = BranchTableSetupHelper.FindSpecPartItemBySpecPartString(specPartString, specParts);
            Nullable<Boolean> addPart = new Nullable<Boolean>(false);
            if (!bool.TryParse(gridRow.Cells[AddPartCellColumnIndex].Value.ToString(), out bool parsedVal))
            {
                addPart = null;
            }
            else
            {
                addPart = new Nullable<Boolean>(parsedVal);
            }
            String specName = String.Empty;
            return new PnP3d.BranchSymbolRow(partType, partFamilyItem, addPart, legendSymbol, legendName, specName);
        }
        #endregion

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 is handled on key release anywhere in the window and opens the same help topic as
            // the Help button.
            if (e.Key == Key.F1)
            {
                InvokeHelp();
            }
        }

        private void InvokeHelp()
        {
            // Opens the help topic registered under "BranchTableSetupDialog".
            HelpHookup.InvokeHelp("BranchTableSetupDialog");
        }

        /// <summary>
        /// The setup cache is always released, and removals made after the last save are taken off
        /// the removed list. After Apply or OK, the removed symbols are deleted from the cached
        /// symbols. When no save happened, m_DialogResult stays null and nothing more is done.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs before the symbol lists are touched, whether or not anything was saved.
            BranchTableSetupHelper.ReleaseBranchTableSetupCache();
            // Takes back the removals made after the last save, so they are never deleted from the
            // cache.
            foreach (string symbol in m_UnsavedRemovedSymbols)
                BranchTableSetupHelper.BranchTalbeSetupRemovedSymbols.Remove(symbol);
            if (this.m_DialogResult != null)
            {
                if (m_DialogResult == false)
                {//close with no save, clear removed and renamed symbols.
                    BranchTableSetupHelper.BranchTalbeSetupRemovedSymbols.Clear();
                    BranchTableSetupHelper.BranchTalbeSetupRenamedList.Clear();
                }
                else
                {//ok button, remove cached symbol.
                    BranchTableHelper.DeleteCachedSymbols(BranchTableSetupHelper.BranchTalbeSetupRemovedSymbols);
                }
                // Passes the saved result to the caller through the window's DialogResult.
                this.DialogResult = m_DialogResult;
            }
        }

    }
}
