/*
 * Builds and runs the branch table grid: a triangle of read-only TextBoxes, each inside a Border.
 * Each body cell pairs one header size with one branch size and shows the branch symbols the
 * current specification stores for that pair. ContructControls fills the grid and three lookups
 * that the selection, printing and refresh code read later. Mouse handlers update the shared
 * static SelectedBranches store, draw a border band from the clicked cell toward its headers and
 * raise CellClicked. Cut, copy, paste, the symbol menu items and the multi-branch dialog use a
 * custom clipboard format and raise SnCManager events, and the edits are applied by whatever
 * handles those events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Windows.Media;
using System.Printing;
using System.Text;

// Necessary for programmatically created toolbar/menubar items
using System.Windows.Markup;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PartsRepository;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Autodesk.ZenlaTro.PnP3dContentMigration;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Derives from UIElement, which supplies AddHandler and RaiseEvent for the CellClicked routed
    /// event; the cells it creates are added to the container Grid, not to this element.
    /// </summary>
    internal class BranchTableControls : UIElement
    {
        #region constants
        public static readonly double MINSIZE = 10d;
        public static readonly double MAXSIZE = 14d;
        public static readonly double SMALLCHANGEADJUST = 0.01;
        /// <summary>
        /// Background for selected body cells; the GetCellBackgroundBrush overloads that take
        /// isSelected return it before checking anything else.
        /// </summary>
        public static readonly Brush SELECTEDBACKGROUNDBRUSH = SystemColors.ActiveCaptionBrush;
        public static readonly Brush UNSELECTEDBRUSH = SystemColors.WindowBrush;
        public static readonly Brush SELECTEDTEXTBRUSH = SystemColors.ActiveCaptionTextBrush;
        public static readonly Brush UNSELECTEDTEXTBRUSH = SystemColors.WindowTextBrush;
        /// <summary>
        /// Background for a cell whose size pair BranchTableHelper reports as unavailable.
        /// </summary>
        public static readonly Brush UNAVAILABLEBRUSH = System.Windows.Media.Brushes.Red;
        /// <summary>
        /// Brush of the selection band drawn by InvokeSelectedControlDecorate; the unselect path
        /// keeps this brush and hides the band by setting the thickness to zero.
        /// </summary>
        public static readonly Brush SELECTEDBORDERBRUSH = System.Windows.Media.Brushes.LightGray;
        /// <summary>
        /// Background for cells holding more than one branch symbol when the editor's shading
        /// setting is on.
        /// </summary>
        public static readonly Brush SHADEDBACKGROUNDBRUSH = System.Windows.Media.Brushes.LightGray;
        /// <summary>
        /// Width of the top and bottom, or left and right, edges drawn on the cells of a selection
        /// band.
        /// </summary>
        public static readonly double BORDERTHICKLESS = 2d;
        /// <summary>
        /// Subtracted from the parent's actual width and height when ContructControls sizes the
        /// container grid.
        /// </summary>
        public static readonly int GRIDMARGIN = 0;
        #endregion constants

        #region private variables
        /// <summary>
        /// Nominal size strings; their count n sets the (n+1) by (n+1) grid, and their indexes are
        /// read back to front, so the last size labels the first row and the first column after the
        /// row headers.
        /// </summary>
        StringCollection m_strAvailalbeSizes = null;
        /// <summary>
        /// Event hub for every edit this class requests and owner of its dialogs; only the
        /// parent-based constructor sets it.
        /// </summary>
        Autodesk.ZenlaTro.PnP3dCustomControlLibrary.SnCManager m_SnCManager;
        // main grid(container) which contains all child controls - rows and columns
        Grid m_container = null;

        /// <summary>
        /// Receives every TextBox that ContructControls creates, header cells and body cells alike,
        /// in creation order.
        /// </summary>
        private ArrayList m_allControls = new ArrayList(); // keep a collection of all branch controls, which are used in printing.   
        
        /// <summary>
        /// keep all branch cell controls (not including header and footer controls) which is also kept in m_allControls list
        /// For cut/copy/paste implementation
        /// </summary>
        public Dictionary<ControlIndex, TextBox> allControlsWithBorder = new Dictionary<ControlIndex, TextBox>();
        /// <summary>
        /// key - ControlIndex (rowIndex, colIndex)
        /// value - the associated text box
        /// </summary>
        private Dictionary<ControlIndex, TextBox> m_AllBranchCellControlsDict = new Dictionary<ControlIndex, TextBox>();
        /// <summary>
        /// Font size given to each cell when ContructControls creates it; nothing in this class
        /// changes it.
        /// </summary>
        double m_initialSize;
        /// <summary>
        /// Owning table view; its GetParent() editor supplies the current spec file, the display
        /// style and the shading setting, so most methods reach the editor through it.
        /// </summary>
        private BranchTable m_parent;
        #endregion private variables

        #region routed event

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent CellClickedEvent = EventManager.RegisterRoutedEvent(
        "CellClicked", RoutingStrategy.Bubble, typeof(BranchTableClickedEventHandler), typeof(BranchTableControls));

        // Provide CLR accessors for the event
        public event BranchTableClickedEventHandler CellClicked
        {
            add { AddHandler(CellClickedEvent, value); }
            remove { RemoveHandler(CellClickedEvent, value); }
        }

        private void RaiseCellClickedEvent()
        {
            // SelectedCellsCount is read after the click has been applied, so listeners see the
            // new count, for example 3 after a Shift range of three cells.
            BranchTableClickedEventArgs newEventArgs = new BranchTableClickedEventArgs(BranchTableControls.CellClickedEvent);
            newEventArgs.SelectedCellsCount = SelectedBranches.SelectedBranchesDic.Count;
            RaiseEvent(newEventArgs);
        }
        #endregion routed event

        #region protected function

        /// <summary>
        /// Called from block_GotClicked once each click has been applied to the selection.
        /// </summary>
        protected void OnCellClicked()
        {
            RaiseCellClickedEvent();
        }
        #endregion protected function

        #region properties

        /// <summary>
        /// Replacing the list affects the grid only on the next call to ConstructGridDefinitions
        /// and ContructControls.
        /// </summary>
        public StringCollection AvailableSizes
        {
            get { return m_strAvailalbeSizes; }
            set { m_strAvailalbeSizes = value; }
        }

        public Grid ContainerGrid
        {
            get { return m_container; }
            set { m_container = value; }
        }

        public double InitialSize
        {
            get { return m_initialSize; }
            set { m_initialSize = value; }
        }

        public ArrayList AllControls
        {
            get { return m_allControls; }
            set { m_allControls = value; }
        }

        /// <summary>
        /// Holds only body cells, keyed by (row, col); range selection and UpdateBranchCellsDisplay
        /// read it, so header cells are never part of either.
        /// </summary>
        public Dictionary<ControlIndex, TextBox> AllBranchCellControlsDict
        {
            get { return m_AllBranchCellControlsDict; }
        }

        public bool IsCtrlKeyDown
        {
            // Reads the live keyboard state at call time rather than the modifiers stored in a
            // mouse event, so block_Clicked sees the keys held when the button is released.
            get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); }
        }

        public bool IsShiftKeyDown
        {
            get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); }
        }
        #endregion properties

        #region public function

        /// <summary>
        /// Keeps the current field values when null is passed. m_parent and m_SnCManager stay unset
        /// here, and the methods that read the editor through m_parent rely on the other
        /// constructor.
        /// </summary>
        public BranchTableControls(StringCollection availableSizes, Grid container)
        {
            if (availableSizes != null)
            {
                this.m_strAvailalbeSizes = availableSizes;
            }
            if (container != null)
            {
                this.m_container = container;
            }
        }

        /// <summary>
        /// Takes the size list and the container grid from the parent once, at construction, and
        /// keeps the manager for events and dialogs.
        /// </summary>
        public BranchTableControls(BranchTable parent, ref Autodesk.ZenlaTro.PnP3dCustomControlLibrary.SnCManager sncManager)
        {
            this.m_parent = parent;
            this.m_strAvailalbeSizes = parent.GetAvailableSizes();
            this.m_container = parent.ControlContainer;
            this.m_SnCManager = sncManager;
        }

        //Create headers, footers, and body, and display them to the container grid
        public void DisplayBrachTable()
        {              
            // clear all selected branches
            ClearSelectedBranches();

            // clear the grid at first
            ContainerGrid.Children.Clear();

            //Construct row and column definitions
            ConstructGridDefinitions();

            // create controls and add them to container grid
            ContructControls();
        }

        /// <summary>
        /// DisplayBrachTable runs this before ContructControls empties allControlsWithBorder,
        /// because removing a selection band looks up the old bordered cells in that dictionary.
        /// Cells without a ControlTag keep their band but are still dropped when the shared store
        /// is cleared.
        /// </summary>
        private void ClearSelectedBranches()
        {
            foreach (TextBox selectedCell in SelectedBranches.SelectedBranchesDic.Values)
            {
                TextBox cell = selectedCell;
                ControlTag tag = cell.Tag as ControlTag;
                if (tag == null)
                {
                    continue;
                }

                // invoke new define border line colors and styles
                InvokeUnSelectedControlDecorate(tag.RowIndex, tag.ColIndex, cell);
            }

            bool bNeedShaded = this.m_parent.GetParent().EditorSettings.IsDisplayCellShaded;
            SelectedBranches.ClearSelectedBranches(this.m_parent.GetParent().CurrentSpecFile, bNeedShaded);
        }

        /// <summary>
        /// add a cell to selected branches collection
        /// invoked by runtime (not initializing)
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="colIndex"></param>
        /// <param name="block"></param>
        private void AddSelectedBranch(int rowIndex, int colIndex, TextBox block)
        {
            // Records the cell in the static SelectedBranches store first, then draws its band;
            // because the store is static, the selection lasts until something clears it.
            SelectedBranches.AddSelectedBranch(rowIndex, colIndex, block);

            // invoke new define border line colors and styles
            InvokeSelectedControlDecorate(rowIndex, colIndex, block);
        }

        private void RemoveSelectedBranch(int rowIndex, int colIndex, TextBox block)
        {
            // Unlike AddSelectedBranch, removal passes the pipe part specification and the shading
            // flag to the store along with the cell.
            bool bNeedShaded = this.m_parent.GetParent().EditorSettings.IsDisplayCellShaded;
            SelectedBranches.RemoveSelectedBranch(this.m_parent.GetParent().CurrentSpecFile.PipePartSpecification, rowIndex, colIndex, block, bNeedShaded);

            // invoke new define border line colors and styles
            InvokeUnSelectedControlDecorate(rowIndex, colIndex, block);
        }

        /// <summary>
        /// Select a particular segment of a cell, invoked when a branch table cell is selected by clicking (not initializing)
        /// </summary>
        /// <param name="rowIndx">the firt row which starts the diagonal sizes</param>
        /// <param name="colIndex">the column which size is always filled true</param>
        /// <param name="control">the currently selected cell</param>
        public void InvokeSelectedControlDecorate(int rowIndx, int colIndex, TextBox control)
        {
            //select all previous cells
            for (int i = 0; i < colIndex; i++)
            {
                // The first loop walks the cells left of the clicked one in the same row, down to
                // the row header in column 0, and gives each a top and bottom edge, which forms a
                // horizontal band. Example with three sizes and a click on row 1, column 2: cells
                // (1,0) and (1,1) get the band. Indexes missing from allControlsWithBorder are
                // skipped.
                ControlIndex col_index = new ControlIndex(rowIndx, i);
                if (allControlsWithBorder.ContainsKey(col_index))
                {
                    System.Windows.Controls.Border prev_collection = allControlsWithBorder[col_index].Parent as Border;
                    prev_collection.BorderThickness = new Thickness(0, BORDERTHICKLESS, 0, BORDERTHICKLESS);
                    prev_collection.BorderBrush = SELECTEDBORDERBRUSH;
                }
            }

            //click each cell's successor until the last cell has been marked
            for (int i = rowIndx; i < m_strAvailalbeSizes.Count; i++)
            {
                // The second loop walks down the clicked cell's column, from its own row to row
                // n-1, and gives each cell left and right edges, so the clicked cell gets side
                // edges too and the column header in row n is left out. In the example, (1,2) and
                // (2,2) are marked and (3,2) is not.
                ControlIndex row_index = new ControlIndex(i, colIndex);
                if (allControlsWithBorder.ContainsKey(row_index))
                {
                    System.Windows.Controls.Border prev_collection = allControlsWithBorder[row_index].Parent as Border;
                    prev_collection.BorderThickness = new Thickness(BORDERTHICKLESS, 0, BORDERTHICKLESS, 0);
                    prev_collection.BorderBrush = SELECTEDBORDERBRUSH;
                }
            }
        }

        /// <summary>
        /// UnSelect a particular segment of a cell
        /// </summary>
        /// <param name="rowIndx">the firt row which starts the diagonal sizes</param>
        /// <param name="colIndex">the column which size is always filled true</param>
        /// <param name="control">the control is controlled by rowIndx, colIndex</param>
        public void InvokeUnSelectedControlDecorate(int rowIndx, int colIndex, TextBox control)
        {
            //unselect all previous cells
            for (int i = 0; i < colIndex; i++)
            {
                // Walks the same two bands as InvokeSelectedControlDecorate and sets every edge to
                // zero. Border state belongs to each cell, not to a selection, so this also clears
                // edges that another selected cell's band had drawn on shared cells.
                ControlIndex col_index = new ControlIndex(rowIndx, i);
                if (allControlsWithBorder.ContainsKey(col_index))
                {
                    System.Windows.Controls.Border prev_collection = allControlsWithBorder[col_index].Parent as Border;
                    prev_collection.BorderThickness = new Thickness(0, 0, 0, 0);
                    prev_collection.BorderBrush = SELECTEDBORDERBRUSH;
                }
            }

            //click each cell's successor until the last cell has been marked
            for (int i = rowIndx; i < m_strAvailalbeSizes.Count; i++)
            {
                ControlIndex row_index = new ControlIndex(i, colIndex);
                if (allControlsWithBorder.ContainsKey(row_index))
                {
                    System.Windows.Controls.Border prev_collection = allControlsWithBorder[row_index].Parent as Border;
                    prev_collection.BorderThickness = new Thickness(0, 0, 0, 0);
                    prev_collection.BorderBrush = SELECTEDBORDERBRUSH;
                }
            }
        }

        /// <summary>
        /// Creates n+1 equal rows and n+1 equal columns for n sizes; column 0 holds the row headers
        /// and the last row holds the column headers, so three sizes give a 4 by 4 grid. With no
        /// sizes it returns before clearing, which leaves any old definitions in place.
        /// </summary>
        public void ConstructGridDefinitions()
        {
            if ((m_strAvailalbeSizes == null) || (m_strAvailalbeSizes.Count == 0))
                return;
            // n+1 rows and n+1 columns, where n rows/columns are for available sizes, and the remaining ones are for column/row header 
            int sizesCount = m_strAvailalbeSizes.Count + 1;
            m_container.RowDefinitions.Clear();
            for (int i = 0; i < sizesCount; i++)
            {
                RowDefinition Rowheader = new RowDefinition();
                m_container.RowDefinitions.Add(Rowheader);
            }

            m_container.ColumnDefinitions.Clear();
            for (int i = 0; i < sizesCount; i++)
            {
                ColumnDefinition colheader = new ColumnDefinition();
                m_container.ColumnDefinitions.Add(colheader);
            }
        }

        /// <summary>
        /// Returns without building anything when there is no current spec file or no sizes.
        /// Otherwise it clears the three lookups and creates only the lower-left triangle: row r
        /// gets columns 0 through min(r+1, n), so each row reaches one column further than the row
        /// above, and the last two rows both span the full width.
        /// </summary>
        public void ContructControls()
        {
            if (this.m_parent.GetParent().CurrentSpecFile == null)
                return;

            if ((m_strAvailalbeSizes == null) || (m_strAvailalbeSizes.Count == 0))
                return;

            // n+1 rows and n+1 columns, where n rows/columns are for available sizes, and the remaining ones are for column/row header 
            int sizesCount = m_strAvailalbeSizes.Count + 1;

            m_allControls.Clear();
            m_AllBranchCellControlsDict.Clear();
            allControlsWithBorder.Clear();
            DisplayBranchCellsStyle currentStyle = this.m_parent.GetParent().DisplayBranchCellsStyle;
            bool bNeedShaded = this.m_parent.GetParent().EditorSettings.IsDisplayCellShaded;

            for (int row = 0; row < sizesCount; row++)
            {
                // Example with n = 3 (sizesCount 4): row 0 gets columns 0-1, row 1 gets columns
                // 0-2, and rows 2 and 3 get columns 0-3.
                int col_end = row + 1 <= sizesCount - 1 ? row + 1 : sizesCount - 1;
                for (int col = 0; col <= col_end; col++)
                {
                    System.Windows.Controls.TextBox displayCtrl = new System.Windows.Controls.TextBox();
                    // Cells are read-only TextBoxes with an arrow cursor, so users can't type into
                    // them; changes arrive through the menu, paste and dialog paths.
                    displayCtrl.Cursor = System.Windows.Input.Cursors.Arrow;
                    displayCtrl.IsReadOnly = true;
                    // The Border, not the TextBox, is placed in the grid, which is why the click,
                    // menu and print code read the row and column from the TextBox's Parent.
                    System.Windows.Controls.Border border = new System.Windows.Controls.Border();
                    border.BorderThickness = new System.Windows.Thickness(0, 0, 0, 0);
                    border.Child = displayCtrl;
                    displayCtrl.FontSize = m_initialSize;
                    m_container.Children.Add(border);
                    Grid.SetColumn(border, col);
                    Grid.SetRow(border, row);
                    // Every cell, headers included, is keyed here by (row, col); the band drawing
                    // and GetControlByControlIndex look cells up in this dictionary.
                    allControlsWithBorder.Add(new Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.ControlIndex(row, col), displayCtrl);

                    // Column 0 and the last row are headers, and the cell where they meet is the
                    // blank corner.
                    if ((col == 0) || (row == sizesCount - 1))
                    {
                        // set header/area
                        displayCtrl.Background = System.Windows.Media.Brushes.Gray;
                        displayCtrl.FontWeight = FontWeights.Bold;
                        displayCtrl.VerticalContentAlignment = VerticalAlignment.Center;
                        displayCtrl.HorizontalContentAlignment = HorizontalAlignment.Center;
                        if ((col == 0) && (row == sizesCount - 1))
                        {
                            displayCtrl.Text = "";
                        }
                        else if (col == 0)
                        {
                            // Row headers read the size list back to front: with sizes [A, B, C]
                            // (n = 3), rows 0, 1 and 2 show index 2, 1 and 0, that is C, B and A.
                            displayCtrl.Text = m_strAvailalbeSizes[sizesCount - 2 - row];
                        }
                        else
                        {
                            // Column c shows index n - c, so with [A, B, C] columns 1, 2 and 3
                            // show C, B and A, in the same order as the rows, and the diagonal
                            // pairs equal sizes.
                            displayCtrl.Text = m_strAvailalbeSizes[sizesCount - 1 - col];
                        }

                        //mouse move events
                        displayCtrl.MouseMove += new MouseEventHandler(displayCtrl_MouseMoveOrEnter);
                        displayCtrl.MouseEnter += new MouseEventHandler(displayCtrl_MouseMoveOrEnter);

                        // Header cells go into m_allControls for printing but not into
                        // m_AllBranchCellControlsDict.
                        m_allControls.Add(displayCtrl);
                    }
                    else
                    {
                        //normal area
                        string strHeader = m_strAvailalbeSizes[sizesCount - 1 - col];
                        // A body cell at row r, column c pairs header index n-c with branch index
                        // n-1-r. With [A, B, C], cell (1,2) is header B with branch B, and cell
                        // (2,1) is header C with branch A.
                        string strBranch = m_strAvailalbeSizes[sizesCount - 2 - row];

                        // Registered with handledEventsToo set to true, so the click handler still
                        // runs after the TextBox has marked the mouse-up event handled.
                        displayCtrl.AddHandler(UIElement.MouseLeftButtonUpEvent, 
                            new MouseButtonEventHandler(displayCtrl_MouseLeftButtonUp), true);
                        displayCtrl.ContextMenuOpening += new ContextMenuEventHandler(displayCtrl_ContextMenuOpening);
                        // Right-click is handled through both ContextMenuOpening and
                        // MouseRightButtonUp, and both rebuild the menu through
                        // BlockContextMenuOpening.
                        displayCtrl.MouseRightButtonUp += new MouseButtonEventHandler(displayCtrl_MouseRightButtonUp);
                        displayCtrl.MouseDoubleClick += new MouseButtonEventHandler(displayCtrl_MouseDoubleClick);
                        //mouse move events
                        displayCtrl.MouseMove += new MouseEventHandler(displayCtrl_MouseMoveOrEnter);
                        displayCtrl.MouseEnter += new MouseEventHandler(displayCtrl_MouseMoveOrEnter);

                        displayCtrl.TextAlignment = TextAlignment.Center;
                        displayCtrl.TextWrapping = TextWrapping.Wrap;
                        m_allControls.Add(displayCtrl);
                        m_AllBranchCellControlsDict.Add(new ControlIndex(row, col), displayCtrl);

                        // The tag keeps the raw comma-joined symbol text, while the shown text is
                        // reformatted in the current style; the copy, tooltip, print and refresh
                        // code all work from the tag text.
                        string text = GetBranchName(strHeader, strBranch);
                        // parse the "text" to detect whether single or multi branches
                        StringCollection textCollection = MultiBranchDlgHelper.TryParseMultiBranches(text);
                        displayCtrl.Text = Helper.FormatBranchCellText(currentStyle, textCollection);
                        ControlTag cellTag = new ControlTag(strBranch, strHeader, row, col, text);
                        displayCtrl.Tag = cellTag;
                        // When cells are first built, the background depends only on selection and
                        // shading, not on BranchTableHelper's unavailability check.
                        displayCtrl.Background = GetAvailableOrSelectedBackground(displayCtrl, cellTag, bNeedShaded);
                    }
                }
            }

            // Fits the grid to the parent's current rendered size, clamped at zero; before the
            // parent has been laid out, ActualWidth and ActualHeight are 0, which gives a
            // zero-size grid.
            double container_width = m_parent.ActualWidth - GRIDMARGIN;
            if (container_width < 0)
                container_width = 0;
            double container_height = m_parent.ActualHeight - GRIDMARGIN;
            if (container_height < 0)
                container_height = 0;
            m_container.Width = container_width;
            m_container.Height = container_height;
        }

        private void displayCtrl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            block_GotClicked(sender);
        }

        /// <summary>
        /// Opens the multi-branch dialog for the current selection; the left-button handler has
        /// already applied the first click of the double click.
        /// </summary>
        private void displayCtrl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ExcuteMultiBranchSelectionCommand(this.m_parent.GetParent().CurrentSpecFile);
        }

        private void displayCtrl_MouseMoveOrEnter(object sender, MouseEventArgs e)
        {
            // Rebuilds the tooltip on every mouse move or enter, so it reflects the current tag
            // text and the symbol descriptions.
            System.Windows.Controls.TextBox displayCtrl = sender as System.Windows.Controls.TextBox;
            if (displayCtrl != null)
            {
                ControlTag strType = displayCtrl.Tag as ControlTag;
                StringBuilder sb = new StringBuilder();
                bool bNeedToSetToolTip = false;
                if (strType != null)
                {
                    // Body cells get one line per symbol, with " - " and the description added
                    // when the spec's branch symbol list contains the name. Example: symbols S1
                    // and S2, where only S1 is listed, give "S1 - " plus its description, then
                    // "S2". An empty tag text leaves no tooltip.
                    if (strType.Text != string.Empty)
                    {
                        BranchSymbols branchSymbols = this.m_parent.GetParent().CurrentSpecFile.PipePartSpecification.BranchTable.BranchSymbols;
                        // parse the "text" to detect if single or multi branches
                        StringCollection textCollection = MultiBranchDlgHelper.TryParseMultiBranches(strType.Text);
                        foreach (string symbolName in textCollection)
                        {
                            sb.Append(symbolName);
                            if (branchSymbols.Contains(symbolName))
                            {
                                sb.Append(" - ");
                                sb.Append(branchSymbols[symbolName].Description);
                            }
                            sb.Append(Environment.NewLine);
                        }
                        // remove the last "Environment.NewLine"
                        if (sb.Length > Environment.NewLine.Length)
                        {
                            sb.Remove(sb.Length - Environment.NewLine.Length, Environment.NewLine.Length);
                        }
                        bNeedToSetToolTip = true;
                    }
                }
                else
                {
                    // Header cells have no tag and use their own text, so the blank corner gets no
                    // tooltip.
                    if (displayCtrl.Text.Trim() != string.Empty)
                    {
                        sb.Append(displayCtrl.Text);
                        bNeedToSetToolTip = true;
                    }
                }
                if (bNeedToSetToolTip)
                {
                    TextBlock toolTip = new TextBlock();
                    toolTip.Text = sb.ToString();
                    // Aligns tooltip's multi-lines text to left
                    toolTip.TextAlignment = TextAlignment.Left;
                    displayCtrl.ToolTip = toolTip;
                }
                else
                {
                    displayCtrl.ToolTip = null;
                }
            }
        }

        /// <summary>
        /// invoked when the context menu is opening, update Cut/Copy/Paste accordingly
        /// </summary>
        /// <param name="sender"></param>
        private void BlockContextMenuOpening(object sender)
        {
            // The row and column come from the parent Border, since the Border is the element
            // placed in the grid.
            TextBox block = sender as TextBox;

            int rowIndx = Grid.GetRow(block.Parent as Border);
            int colIndex = Grid.GetColumn(block.Parent as Border);

            // A right-click on an unselected cell first goes through the normal click logic, Shift
            // and Ctrl included, so the menu acts on that cell; a right-click on a selected cell
            // keeps the whole multi-cell selection. The menu is then rebuilt, so Cut, Copy and
            // Paste are enabled according to the current selection and clipboard.
            if (false == SelectedBranches.IsAlreadySelected(rowIndx, colIndex))
            {
                block_GotClicked(sender);
            }

            // update the context menu accordingly
            block.ContextMenu = GetContextMenu();
        }

        private void displayCtrl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            BlockContextMenuOpening(sender);
        }

        private void displayCtrl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockContextMenuOpening(sender);
        }

        /// <summary>
        /// Applies the click first and then raises CellClicked, so listeners read the updated
        /// selection count.
        /// </summary>
        private void block_GotClicked(object sender)
        {
            block_Clicked(sender);
            OnCellClicked();
        }

        /// <summary>
        /// Chooses the mode by modifier key, checked in this order: Shift extends a range, Ctrl
        /// toggles one cell, and a plain click replaces the selection with the clicked cell.
        /// </summary>
        private void block_Clicked(object sender)
        {
            TextBox block = sender as TextBox;

            int rowIndex = Grid.GetRow(block.Parent as Border);
            int colIndex = Grid.GetColumn(block.Parent as Border);

            if (this.IsShiftKeyDown)
            {
                //check whether m_selectedBranches is been assigned yet
                if (SelectedBranches.SelectedBranchesDic.Count == 0)
                {
                    // With nothing selected yet, a Shift-click just adds the clicked cell.
                    AddSelectedBranch(rowIndex, colIndex, block);
                }
                else
                {
                    // The anchor is the first entry the shared selection dictionary yields when
                    // enumerated.
                    KeyValuePair<ControlIndex, TextBox> firstElementOfSelectedCells = new KeyValuePair<ControlIndex, TextBox>();
                    foreach (KeyValuePair<ControlIndex, TextBox> pairs in SelectedBranches.SelectedBranchesDic)
                    {
                        firstElementOfSelectedCells = pairs;
                        break;
                    }

                    // Keys and values are copied from the same dictionary into parallel arrays, so
                    // index i in both refers to the same body cell; the range is taken by position
                    // in that enumeration order, not by row and column geometry.
                    TextBox[] tbValues = new TextBox[this.m_AllBranchCellControlsDict.Count];
                    ControlIndex[] ciValues = new ControlIndex[this.m_AllBranchCellControlsDict.Count];

                    m_AllBranchCellControlsDict.Keys.CopyTo(ciValues, 0);
                    m_AllBranchCellControlsDict.Values.CopyTo(tbValues, 0);

                    int removedBeginIndex = 0;
                    int removedEndIndex = 0;

                    // find the corresponding index
                    // won't be null, because m_SelectedBranchesIndexsDict is with at least one element
                    bool bFoundBeginIndex = false;
                    bool bFoundEndIndex = false;
                    // Finds the array positions of the anchor and of the clicked cell; a position
                    // that is not found stays 0.
                    for (int i = 0; i < ciValues.Length; i++)
                    {
                        if (bFoundBeginIndex && bFoundEndIndex)
                        {
                            break;
                        }
                        if (ciValues[i].RowIndex == firstElementOfSelectedCells.Key.RowIndex
                            && ciValues[i].ColIndex == firstElementOfSelectedCells.Key.ColIndex)
                        {
                            removedBeginIndex = i;
                            bFoundBeginIndex = true;
                        }
                        if (ciValues[i].RowIndex == rowIndex && ciValues[i].ColIndex == colIndex)
                        {
                            removedEndIndex = i;
                            bFoundEndIndex = true;
                        }
                    }

                    // The old selection, anchor included, is cleared before the range is added, so
                    // the anchor comes back as the range's first cell.
                    ClearSelectedBranches();

                    int index = removedBeginIndex;
                    // Steps one position at a time toward the end position, in either direction,
                    // adding each cell; the loop stops before the end, so the end cell is added
                    // after it. Example: anchor at 5 and click at 2 add 5, 4, 3, then 2. When both
                    // positions are the same, only that cell is added.
                    for (; index != removedEndIndex; index = removedBeginIndex < removedEndIndex ? index + 1 : index - 1)
                    {
                        AddSelectedBranch(
                            ciValues[index].RowIndex,
                            ciValues[index].ColIndex,
                            tbValues[index]);
                    }

                    AddSelectedBranch(
                        ciValues[index].RowIndex,
                        ciValues[index].ColIndex,
                        tbValues[index]);
                }
            }
            else if (this.IsCtrlKeyDown)
            {
                //check whether block is an already selected cell
                if (SelectedBranches.IsAlreadySelected(rowIndex, colIndex) == true)
                {
                    // Ctrl-click removes a cell that is already selected and adds any other cell,
                    // leaving the rest of the selection as it is.
                    RemoveSelectedBranch(rowIndex, colIndex, block);
                }
                else
                {
                    AddSelectedBranch(rowIndex, colIndex, block);
                }
            }
            else
            {
                // A plain click clears the selection and then adds the clicked cell, so exactly
                // one cell stays selected.
                ClearSelectedBranches();
                AddSelectedBranch(rowIndex, colIndex, block);
            }
            // Asks WPF to arrange the clicked cell again after its border thickness changed.
            block.InvalidateArrange();
        }
        #endregion public function

        #region -- Determine the control is EnableControl
        /// <summary>
        /// Specification object which contains the Pipe Part Specification
        /// </summary>
        private SpecFileObject SpecificationObject
        {
            // Returns the editor's current spec file, or null when the parent has no editor;
            // AllowPaste reads it first to decide whether pasting is possible at all.
            get
            {
                BranchTableEditor editor = this.m_parent.GetParent();
                if (null != editor)
                {
                    return editor.CurrentSpecFile;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Enabled only when exactly one cell is selected and its shown text isn't blank after
        /// trimming; zero or several selected cells disable it.
        /// </summary>
        public static bool AllowCut()
        {
            // only support single cell now
            if (SelectedBranches.SelectedBranchesDic.Count != 1)
            {
                return false;
            }

            // an empty cell cannot be cut
            foreach (var item in SelectedBranches.SelectedBranchesDic)
            {
                TextBox oneCell = item.Value;
                if (oneCell.Text.Trim() == "")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule as AllowCut: exactly one selected cell whose shown text isn't blank.
        /// </summary>
        public static bool AllowCopy()
        {
            // only support single cell now
            if (SelectedBranches.SelectedBranchesDic.Count != 1)
            {
                return false;
            }

            // an empty cell cannot be copied
            foreach (var item in SelectedBranches.SelectedBranchesDic)
            {
                TextBox oneCell = item.Value;
                if (oneCell.Text.Trim() == "")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only support: 
        /// 1. copy of item from branch cell to another branch cell
        /// 2. copy of single part row (from catalog/specification) to a branch cell
        /// 3. paste (could be an existing symbol or a part symbol) to multi-selected cells or no-selected cells
        /// </summary>
        /// <returns></returns>
        public bool AllowPaste()
        {
            // Starts false and stays false unless a check below sets it. Pasting needs a spec
            // file, the custom part-block format on the clipboard and at least one selected cell
            // with a tag. Every pasted symbol or part family must fit every selected cell, and the
            // first misfit ends the checks with false.
            bool bAllowPaste = false;
            // no foucs/selection has been made
            if (null == SpecificationObject)
            {
                return bAllowPaste;
            }

            bool bAccepted;
            IDataObject dataObject = System.Windows.Clipboard.GetDataObject();
            if (null != dataObject)
            {
                if (dataObject.GetDataPresent(ClipboardPartBlock.Format.Name))
                {
                    // Collects the header and branch sizes of each selected cell from its tag;
                    // cells without a tag are skipped.
                    List<SelectedBranchesDimension> diamSelected = new List<SelectedBranchesDimension>();

                    // resolve the header and branch diameter based on the selected cell
                    foreach (TextBox oneCell in SelectedBranches.SelectedBranchesDic.Values)
                    {
                        TextBox cell = oneCell;
                        if (cell != null)
                        {
                            ControlTag tag = cell.Tag as ControlTag;
                            if (tag != null)
                            {
                                SelectedBranchesDimension diam = new SelectedBranchesDimension(tag.Header, tag.Branch);
                                diamSelected.Add(diam);
                            }
                        }
                    }

                    if (diamSelected.Count > 0)
                    {
                        ClipboardPartBlock block = dataObject.GetData(ClipboardPartBlock.Format.Name) as ClipboardPartBlock;
                        // A block that is missing or not a ClipboardPartBlock makes the switch
                        // value null, which matches no case and leaves the answer false.
                        switch (block?.BlockType)
                        {
                            case ClipboardPartBlock.PartBlockType.tString:
                                {
                                    // it could be single branch or multi-branches which are split by comma ","
                                    StringCollection fullTextCollection = MultiBranchDlgHelper.TryParseMultiBranches(block.DataContent.ToString());
                                    // Checks each symbol against each selected cell; two symbols
                                    // and three selected cells give up to six checks. If parsing
                                    // yields no symbols, the loop never runs and Paste stays
                                    // disabled. The out flag from the fit check is not read here.
                                    foreach (string text in fullTextCollection)
                                    {
                                        foreach (SelectedBranchesDimension header_branch in diamSelected)
                                        {
                                            // text is symbol name in this case
                                            bAllowPaste = BranchTableHelper.IsSymbolFitForBranchCell(
                                                SpecificationObject.PipePartSpecification,
                                                text,
                                                header_branch.HeaderDiameter,
                                                header_branch.BranchDiameter,
                                                true,
                                                out bAccepted);
                                            if (false == bAllowPaste)
                                            {
                                                break;
                                            }
                                        }
                                        if (false == bAllowPaste)
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;
                            case ClipboardPartBlock.PartBlockType.tSpecSheetEditorRows:
                                {
                                    SpecSheetEditorRow[] rows = block.DataContent as SpecSheetEditorRow[];
                                    // Only a single copied part row can be pasted; no rows or
                                    // several rows disable Paste.
                                    if (rows == null || rows.Length != 1)
                                    {
                                        bAllowPaste = false;
                                        break;
                                    }

                                    SpecSheetEditorRow row = rows[0];
                                    // traverse all row
                                    bool isPartSymbolExisted = false;
                                    Dictionary<string, BranchSymbolPartTypeFamilyIDRelation> symbolRelation =
                                        BranchTableHelper.GetCachedSymbolFamilyDict(this.m_parent.GetParent().CurrentSpecFile.PipePartSpecification, false);
                                    string symbolName = string.Empty;
                                    // Looks for an existing branch symbol tied to the row's part
                                    // family id, and the first match supplies the symbol name.
                                    foreach (BranchSymbolPartTypeFamilyIDRelation ptr in symbolRelation.Values)
                                    {
                                        if (row.PartFamilyId == ptr.PartFamilyID)
                                        {
                                            symbolName = ptr.SymbolName;
                                            isPartSymbolExisted = true;
                                            break;
                                        }
                                    }

                                    foreach (SelectedBranchesDimension header_branch in diamSelected)
                                    {
                                        if (isPartSymbolExisted)
                                        {
                                            // the part family already has a symbol: check the symbol for the cell
                                            bAllowPaste = BranchTableHelper.IsSymbolFitForBranchCell(
                                                SpecificationObject.PipePartSpecification,
                                                symbolName,
                                                header_branch.HeaderDiameter,
                                                header_branch.BranchDiameter,
                                                true,
                                                out bAccepted);
                                        }
                                        else
                                        {
                                            // no symbol yet: check the part family for the cell
                                            BranchSymbolPartTypeFamilyIDRelation ptr = new BranchSymbolPartTypeFamilyIDRelation(null, row.ClassName, row.PartFamilyId);
                                            // The relation built for this check has no symbol
                                            // name, only the row's class name and part family id.
                                            bAllowPaste = BranchTableHelper.IsPartFamilyFitForBranchCell(
                                                SpecificationObject.PipePartSpecification,
                                                ptr,
                                                header_branch.HeaderDiameter,
                                                header_branch.BranchDiameter,
                                                true,
                                                out bAccepted);
                                        }
                                        if (false == bAllowPaste)
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;

                        }

                    }
                }
            }

            return bAllowPaste;
        }
        #endregion Determine the control is EnableControl

        /// <summary>
        /// Builds a new menu on each right-click: Cut, Copy and Paste with their enabled states
        /// computed now, a separator, one item per symbol name the editor reports, another
        /// separator, then the multi-branch item. Each symbol item carries its symbol name as its
        /// header, and sizeItem_Click reads it back from there.
        /// </summary>
        private System.Windows.Controls.ContextMenu GetContextMenu()
        {
            System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();
            // Makes the menu close when the user clicks outside it.
            contextMenu.StaysOpen = false;

            MenuItem cutItem = new MenuItem();
            cutItem.Header = Properties.Resources.IDS_BRANCH_TABLE_CONTEXT_MENU_CUT;
            cutItem.Click += new RoutedEventHandler(cutItem_Click);
            cutItem.IsEnabled = AllowCut();
            contextMenu.Items.Add(cutItem);

            MenuItem copyItem = new MenuItem();
            copyItem.Header = Properties.Resources.IDS_BRANCH_TABLE_CONTEXT_MENU_COPY;
            copyItem.Click += new RoutedEventHandler(copyItem_Click);
            copyItem.IsEnabled = AllowCopy();
            contextMenu.Items.Add(copyItem);

            MenuItem pasteItem = new MenuItem();
            pasteItem.Header = Properties.Resources.IDS_BRANCH_TABLE_CONTEXT_MENU_PASTE;
            pasteItem.Click += new RoutedEventHandler(pasteItem_Click);
            pasteItem.IsEnabled = AllowPaste();
            contextMenu.Items.Add(pasteItem);

            contextMenu.Items.Add(new Separator());

            foreach (string sizeName in this.m_parent.GetParent().GetSymolNames())
            {
                MenuItem sizeItemClick = new MenuItem();
                sizeItemClick.Click += new RoutedEventHandler(sizeItem_Click);
                sizeItemClick.Header = sizeName;
                contextMenu.Items.Add(sizeItemClick);
            }

            contextMenu.Items.Add(new Separator());

            MenuItem multiBranchSelectionItem = new MenuItem();
            multiBranchSelectionItem.Click += new RoutedEventHandler(mutiItem_Click);
            multiBranchSelectionItem.Header = Properties.Resources.IDS_MULTI_BRANCH_SELECTION;
            contextMenu.Items.Add(multiBranchSelectionItem);

            // Left-aligns every MenuItem; the type check skips the Separator entries.
            foreach (object item in contextMenu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    menuItem.HorizontalAlignment = HorizontalAlignment.Left;
                }
            }
            return contextMenu;
        }


        void pasteItem_Click(object sender, RoutedEventArgs e)
        {
            PerformPaste();
        }

        void copyItem_Click(object sender, RoutedEventArgs e)
        {
            PerformCopy();
        }

        void cutItem_Click(object sender, RoutedEventArgs e)
        {
            PerformCut();
        }

        /// <summary>
        /// Works from the clipboard alone and does not repeat AllowPaste's fit checks; the edit
        /// events raised here carry only symbol text, and their handler decides which cells change.
        /// </summary>
        public void PerformPaste()
        {
            IDataObject data = System.Windows.Clipboard.GetDataObject();
            if (null == data)
            {
                return;
            }
            if (data.GetDataPresent(ClipboardPartBlock.Format.Name))
            {
                ClipboardPartBlock block = data.GetData(ClipboardPartBlock.Format.Name) as ClipboardPartBlock;
                switch (block?.BlockType)
                {
                    case ClipboardPartBlock.PartBlockType.tString:
                        {
                            // A symbol string, single or comma-joined, is sent unchanged as a cell
                            // edit.
                            this.RaiseBranchTableEditEvent(block.DataContent.ToString());
                            break;
                        }
                    case ClipboardPartBlock.PartBlockType.tSpecSheetEditorRows:
                        {
                            SpecSheetEditorRow[] rows = block.DataContent as SpecSheetEditorRow[];

                            // Part rows are applied only when exactly one row was copied;
                            // otherwise nothing happens.
                            if (rows != null && rows.Length == 1)
                            {
                                SpecSheetEditorRow row = rows[0];
                                // traverse all rows                               
                                bool isPartSymbolExisted = false;
                                Dictionary<string, BranchSymbolPartTypeFamilyIDRelation> symbolRelation = BranchTableHelper.GetCachedSymbolFamilyDict(this.m_parent.GetParent().CurrentSpecFile.PipePartSpecification, false);
                                string symbolName = string.Empty;

                                foreach (BranchSymbolPartTypeFamilyIDRelation ptr in symbolRelation.Values)
                                {
                                    if (row.PartFamilyId == ptr.PartFamilyID)
                                    {
                                        symbolName = ptr.SymbolName;
                                        isPartSymbolExisted = true;

                                        break;
                                    }
                                }

                                if (!isPartSymbolExisted)
                                {
                                    // Need to add this row as a new part symbol
                                    // add this new part symbol to spec and related catalog
                                    AddPartSymbolToBranchTable(row);
                                }
                                else
                                {
                                    // raise event to fit the update in BranchTableEditor
                                    this.RaiseBranchTableEditEvent(symbolName);
                                }
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Adds a catalog part row as a new branch symbol and applies it, in this order: convert
        /// the row, raise the save-symbol event through the manager, refresh the combo box and
        /// legend, raise the cell edit with the new symbol name, then open the setup dialog modally
        /// with the new row selected. The window is refreshed only when the dialog returns true.
        /// </summary>
        private void AddPartSymbolToBranchTable(SpecSheetEditorRow specSheetEditorRow)
        {
            // check whether the CurerntSpec's branch table has that symbol
            if (this.m_parent == null || this.m_parent.GetParent().CurrentSpecFile == null)
            {
                return;
            }

            // convert the catalog row to a branch symbol row
            BranchSymbolRow branchRow = Helper.GetBranchSymbolRowFromSpecSheetEditorRow(specSheetEditorRow, this.m_parent.GetParent().CurrentSpecFile.PipePartSpecification);

            // Stops here when the row can't be converted to a branch symbol row.
            if (null == branchRow)
                return;

            // prepare the data which to be executed
            System.Collections.ArrayList branchRows = new System.Collections.ArrayList();
            branchRows.Add(branchRow);

            // The save event takes a list of rows, so the single row is wrapped in one.
            Autodesk.ZenlaTro.PnP3dCustomControlLibrary.BranchSymbolRowData rowData = new Autodesk.ZenlaTro.PnP3dCustomControlLibrary.BranchSymbolRowData(branchRows);

            // raise the event UCMaintainUpdated to add this symbol
            this.m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.BranchTableSaveSymbolRowEvent, rowData));

            this.m_parent.GetParent().UpdateComboBoxAndLegendDisplay();

            // fit the change
            this.RaiseBranchTableEditEvent(branchRow.BranchLegendSymbol);

            // bring the Branch Table Setup Dialog to display the newly added symbol
            BranchTableSetupDlg dlg = new BranchTableSetupDlg(ref m_SnCManager);
            dlg.ShowInTaskbar = false;
            // The dialog is owned by the manager's main window and kept out of the taskbar.
            dlg.Owner = this.m_SnCManager.MainWindow;
            dlg.CurrentSpec = this.m_parent.GetParent().CurrentSpecFile;
            dlg.NeedToSelectNewRow = true;

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                // redisplay the branch table content inc branches which are re-ordered after being edited
                this.m_parent.GetParent().RefreshWindow(false);
            }
        }

        /// <summary>
        /// Wraps the payload in a ClipboardPartBlock tagged with its type and stores it under the
        /// block's own format name, the name that AllowPaste and PerformPaste look for. The second
        /// argument to SetDataObject asks for the data to stay on the clipboard after the
        /// application exits.
        /// </summary>
        private void CopyBlockToClipBoard(ClipboardPartBlock.PartBlockType blockType, object obj)
        {
            DataObject data = new DataObject();

            ClipboardPartBlock block = new ClipboardPartBlock();

            block.BlockType = blockType;
            block.DataContent = obj;
            data.SetData(ClipboardPartBlock.Format.Name, block);
            System.Windows.Clipboard.SetDataObject(data, true);

        }
        /// <summary>
        /// Copies the raw symbol text from the selected cell's tag, not its formatted display text;
        /// a cell without a tag puts an empty string on the clipboard.
        /// </summary>
        public void PerformCopy()
        {
            // Only support Copy/Cut/Paste without shift key was down
            if (SelectedBranches.SelectedBranchesDic.Count != 1)
            {
                return;
            }

            // Any exception is caught and dropped, so a failed copy has no visible effect and
            // shows no message.
            try
            {
                string text = "";
                foreach (var item in SelectedBranches.SelectedBranchesDic)
                {
                    TextBox cell = item.Value;
                    ControlTag tag = cell.Tag as ControlTag;
                    if (tag == null)
                    {
                        break;
                    }
                    text = tag.Text;
                    break;
                }

                CopyBlockToClipBoard(ClipboardPartBlock.PartBlockType.tString, text);
            }
            catch (ExternalException)
            {
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Works as a copy followed by clearing: the same tag text goes to the clipboard, and then
        /// an empty edit is raised.
        /// </summary>
        public void PerformCut()
        {
            // Only support Copy/Cut/Paste without shift key was down
            if (SelectedBranches.SelectedBranchesDic.Count != 1)
            {
                return;
            }

            // collect the text which needs to be cut
            try
            {
                string text = "";
                foreach (var item in SelectedBranches.SelectedBranchesDic)
                {
                    TextBox cell = item.Value;
                    ControlTag tag = cell.Tag as ControlTag;
                    if (tag == null)
                    {
                        break;
                    }
                    text = tag.Text;
                    break;
                }

                CopyBlockToClipBoard(ClipboardPartBlock.PartBlockType.tString, text);

                // Runs only if the clipboard write succeeded, because an exception jumps past it
                // to the catch blocks.
                ExcuteSetBranchCommmand(string.Empty);
            }
            catch (ExternalException)
            {
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Looks up any cell, headers included; returns null for a position outside the triangle or
        /// before ContructControls has run.
        /// </summary>
        public TextBox GetControlByControlIndex(int rowIndex, int colIndex)
        {
            ControlIndex index = new ControlIndex(rowIndex, colIndex);
            if (this.allControlsWithBorder.ContainsKey(index))
            {
                return this.allControlsWithBorder[index];
            }
            return null;
        }

        private void mutiItem_Click(object sender, RoutedEventArgs e)
        {
            ExcuteMultiBranchSelectionCommand(this.m_parent.GetParent().CurrentSpecFile);
        }

        /// <summary>
        /// Needs a spec file; the dialog starts from the current selection's text, and its result
        /// is not used here.
        /// </summary>
        public void ExcuteMultiBranchSelectionCommand(SpecFileObject currentSpec)
        {
            if (currentSpec == null)
            {
                return;
            }
            MultiBranchSelDlg multiBranchDlg = new MultiBranchSelDlg(ref m_SnCManager);
            multiBranchDlg.SelectedBranchSymbols = SelectedBranches.GetCurrentSelectedText();
            multiBranchDlg.CurrentSpect = currentSpec;
            multiBranchDlg.ShowInTaskbar = false;
            multiBranchDlg.Owner = this.m_SnCManager.MainWindow;
            // the raised event will be handled in Specification Editor
            multiBranchDlg.ShowDialog().GetValueOrDefault();
        }

        /// <summary>
        /// Shorthand for an EditCell edit that carries one symbol string; PerformCut passes an
        /// empty string through here.
        /// </summary>
        public void RaiseBranchTableEditEvent(string text)
        {
            RaiseBranchTableEditEvent(BranchTableCellEditedType.EditCell, text);
        }

        public void RaiseBranchTableEditEvent(BranchTableCellEditedType type, object data)
        {
            BranchTableCellEditedData args = new BranchTableCellEditedData(type, data);
            // Every cell edit goes through the manager event. The branch table display is updated
            // by whatever handles CellEditedEvent, not here.
            this.m_SnCManager.RaiseEvent(this, new Autodesk.ZenlaTro.PnP3dCustomControlLibrary.SpecAndCatalog_EventArgs(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.SnCEventType.CellEditedEvent, args));
        }

        public void ExcuteSetBranchCommmand(string text)
        {
            // fit the new chang to Specification Eidtor
            RaiseBranchTableEditEvent(text);
        }

        /// <summary>
        /// The clicked item's header is the symbol name that GetContextMenu put there.
        /// </summary>
        private void sizeItem_Click(object sender, RoutedEventArgs e)
        {
            string text = (sender as MenuItem).Header.ToString();

            ExcuteSetBranchCommmand(text);
        }

        /// <summary>
        /// Parses both size strings, looks up the spec's branch table entry for that pair and joins
        /// its symbols with commas. Returns an empty string when there is no spec file or no entry
        /// for the pair. Example: an entry with symbols S1 and S2 gives "S1,S2".
        /// </summary>
        private string GetBranchName(string strHeader, string strBranch)
        {
            NominalDiameter header = Helper.FromString(strHeader);
            NominalDiameter branch = Helper.FromString(strBranch);

            if (null == this.m_parent.GetParent().CurrentSpecFile)
            {
                return string.Empty;
            }
            PartsRepository.Specification.BranchTable branchTable = this.m_parent.GetParent().CurrentSpecFile.PipePartSpecification.BranchTable.Branches;
            if (branchTable.Contains(header, branch) == false)
            {
                return string.Empty;
            }

            Autodesk.ZenlaTro.PartsRepository.Specification.BranchTableItem item = branchTable[header, branch];
            return GetStringFromStringCollection(item.Branches);
        }

        /// <summary>
        ///  get where print window Element 
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <returns></returns>
        public Grid GetPrintElement(double Width, double Height)
        {
            // create a new container
            Grid container = new Grid();

            //set position
            container.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The print grid gets one column for each row of the screen grid, which makes it
            // square because ConstructGridDefinitions makes both counts n+1. With no rows it
            // returns the empty grid.
            container.VerticalAlignment = VerticalAlignment.Stretch;

            //determine row and column counts
            int rowCount = 0;
            rowCount = ContainerGrid.RowDefinitions.Count;
            if (0 == rowCount)
            {
                return container;
            }

            //create and add row
            for (int i = 0; i < rowCount; i++)
            {
                container.RowDefinitions.Add(new RowDefinition());
                container.ColumnDefinitions.Add(new ColumnDefinition());
            }

            //create and add text to cell
            foreach (object item in m_allControls)
            {
                // Copies each cell into a new TextBox at the same row and column, taking the
                // colours and font family of the screen cell. Body cells print their raw
                // comma-joined tag text, headers print their shown text, and headers are centred.
                TextBox dyControl = item as TextBox;
                if (dyControl != null)
                {
                    int column_count = Grid.GetColumn(dyControl.Parent as Border);
                    int row_count = Grid.GetRow(dyControl.Parent as Border);

                    TextBox af = new TextBox();
                    af.Background = dyControl.Background;
                    af.Foreground = dyControl.Foreground;
                    af.FontFamily = dyControl.FontFamily;
                    af.TextWrapping = TextWrapping.Wrap;
                    ControlTag branchName = dyControl.Tag as ControlTag;
                    if (branchName == null)
                    {
                        af.Text = dyControl.Text;
                    }
                    else
                    {
                        af.Text = branchName.Text;
                    }
                    container.Children.Add(af);
                    Grid.SetColumn(af, column_count);
                    Grid.SetRow(af, row_count);

                    if ((column_count == 0) || (row_count == rowCount - 1))
                    {
                        af.HorizontalContentAlignment = HorizontalAlignment.Center;
                        af.VerticalContentAlignment = VerticalAlignment.Center;
                    }
                }
            }
            return container;
        }

        private string GetBranchType(string strBranchSymbol)
        {
            PnP3dCustomControlLibrary.SpecFileObject spec = this.m_parent.GetParent().CurrentSpecFile;
            if (null == spec)
            {
                return string.Empty;
            }

            return string.Empty;
        }
        /// <summary>
        /// Joins the items with commas and no spaces: an empty collection gives an empty string,
        /// and a single item gives itself.
        /// </summary>
        private string GetStringFromStringCollection(StringCollection collection)
        {
            string str = string.Empty;
            for (int i = 0; i < collection.Count; i++)
            {
                if (i == 0)
                {
                    str = collection[i];
                }
                else
                {
                    str = str + "," + collection[i];
                }
            }
            return str;
        }

        /// <summary>
        /// Applies the symbol removals and renames recorded by the branch table setup dialog to
        /// every body cell, reformats the other cells in the current display style, recomputes
        /// every body background and finally clears both shared lists. Returns early, without
        /// clearing the lists, when the parent, the editor or the spec file is missing.
        /// </summary>
        public void UpdateBranchCellsDisplay()
        {
            // needn't to update
            if (null == this.m_parent || null == this.m_parent.GetParent())
            {
                return;
            }

            PnP3dCustomControlLibrary.SpecFileObject spec = this.m_parent.GetParent().CurrentSpecFile;
            if (null == spec)
            {
                return;
            }

            // The lists are static on BranchTableSetupHelper and are filled outside this class;
            // their contents stay until the end of this method.
            bool bNeedToRemove = (BranchTableSetupHelper.BranchTalbeSetupRemovedSymbols.Count > 0);
            StringCollection removedList = null;
            if (bNeedToRemove)
            {
                removedList = BranchTableSetupHelper.BranchTalbeSetupRemovedSymbols;
            }

            bool bNeedToRename = (BranchTableSetupHelper.BranchTalbeSetupRenamedList.Count > 0);
            List<BranchSymbolRenameItem> renamedList = null;
            if (bNeedToRename)
            {
                renamedList = BranchTableSetupHelper.BranchTalbeSetupRenamedList;
            }

            // to hold the changed branch cell data list for "Editable" script
            ArrayList changedCellDatalist = null;
            // The changed-cells list is created only when there is something to remove or rename.
            if (bNeedToRemove || bNeedToRename)
            {
                changedCellDatalist = new ArrayList();
            }
            DisplayBranchCellsStyle displayStyle = this.m_parent.GetParent().DisplayBranchCellsStyle;
            bool bNeedShaded = this.m_parent.GetParent().EditorSettings.IsDisplayCellShaded;
            foreach (TextBox block in m_AllBranchCellControlsDict.Values)
            {
                TextBox cell = block;
                ControlTag tag = cell.Tag as ControlTag;
                if (tag == null)
                {
                    continue;
                }

                // parse the "text" to detect whether signle or multi branches
                StringCollection textCollection = MultiBranchDlgHelper.TryParseMultiBranches(tag.Text);
                bool bNeedUpdate = false;

                // Each removed name is checked in turn; StringCollection.Remove drops only the
                // first match in a cell.
                if (bNeedToRemove)
                {
                    foreach (string name in removedList)
                    {
                        if (textCollection.Contains(name))
                        {
                            bNeedUpdate = true;
                            textCollection.Remove(name);
                        }
                    }
                }
                if (bNeedToRename)
                {
                    foreach (BranchSymbolRenameItem item in renamedList)
                    {
                        // A rename keeps the symbol's position, so "S1,S2,S3" with S2 renamed to
                        // S9 becomes "S1,S9,S3". Only the first occurrence is replaced.
                        if (textCollection.Contains(item.OriginalName))
                        {
                            bNeedUpdate = true;
                            // get the index of item which is to be relaced
                            int index = textCollection.IndexOf(item.OriginalName);
                            // remove the original name item
                            textCollection.RemoveAt(index);
                            // insert the new name at the original position
                            textCollection.Insert(index, item.NewName);
                        }
                    }
                }
                // Changed cells are not rewritten here. They are collected with single-line text
                // and sent together as one UpdateMultiCells edit after the loop, and their tag
                // text stays as it was for the handler.
                if (bNeedUpdate)
                {
                    // The assumption is that when any symbol is updated by SPEC and Catalog dlg,
                    // all of branches which contain it need to be comma-concatenated.
                    // Even user has specified format style for displaying to "Single line" or "Multi lines",
                    // we still force to display data as comma-concatenated text
                    string newDisplayedCellContentBT = Helper.FormatBranchCellText(DisplayBranchCellsStyle.SingleLine, textCollection);
                    // description text in one line
                    SpecifiedBranchCell cell1 = new SpecifiedBranchCell(tag.RowIndex, tag.ColIndex, newDisplayedCellContentBT);
                    // without need to raise an event
                    changedCellDatalist.Add(cell1);
                }
                else
                {
                    // format/reflect the display content
                    string newDisplayedCellContent = Helper.FormatBranchCellText(displayStyle, textCollection);
                    // Unchanged cells only get their shown text reformatted, for example after the
                    // display style was switched.
                    cell.Text = newDisplayedCellContent;
                }

                // need to redraw the background
                cell.Background = GetCellBackgroundBrush(spec.PipePartSpecification, tag, textCollection, bNeedShaded);
            }

            // "Editable" script support
            if ((bNeedToRemove || bNeedToRename) && changedCellDatalist.Count > 0)
            {
                // Raises one event for all changed cells, and none when nothing matched. The
                // backgrounds set in the loop already reflect the edited symbol lists.
                RaiseBranchTableEditEvent(BranchTableCellEditedType.UpdateMultiCells, changedCellDatalist);
            }

            // clear removed/renamed record for next computations
            BranchTableSetupHelper.BranchTalbeSetupRemovedSymbols.Clear();
            // Together with the removed list cleared just above, this empties both shared lists so
            // a later refresh doesn't apply the same removals and renames again.
            BranchTableSetupHelper.BranchTalbeSetupRenamedList.Clear();
        }

        /// <summary>
        /// Selection wins outright; otherwise the tag's raw text is parsed and passed to the
        /// list-based overload. A cell without a tag, or a null spec, keeps its current background.
        /// </summary>
        public static Brush GetCellBackgroundBrush(PipePartSpecification spec, TextBox cell, bool isSelected, bool bNeedShaded)
        {
            if (isSelected)
            {
                return SELECTEDBACKGROUNDBRUSH;
            }

            ControlTag tag = cell.Tag as ControlTag;
            if (null == spec || null == tag)
            {
                return cell.Background;
            }

            StringCollection textCollection = MultiBranchDlgHelper.TryParseMultiBranches(tag.Text);
            return GetCellBackgroundBrush(spec, tag, textCollection, bNeedShaded);
        }

        /// <summary>
        /// Update the cell background
        /// Used in BranchTableSetupDlg Remove/Rename
        /// </summary>
        /// <param name="spec"></param>
        /// <param name="tag"></param>
        /// <param name="textCollection"></param>
        /// <param name="bNeedShaded"></param>
        /// <returns></returns>
        public static Brush GetCellBackgroundBrush(PipePartSpecification spec, ControlTag tag, StringCollection textCollection, bool bNeedShaded)
        {
            // The checks run in a fixed order and the first match wins: an empty list gives the
            // unselected brush, even for a selected cell; then selected, then a size pair reported
            // unavailable (red), then several symbols with shading on (gray); anything else is
            // unselected. Example: a selected cell with S1 and S2 gets the selected brush, and the
            // same cell unselected with shading on gets gray.
            if (tag == null || textCollection == null || textCollection.Count <= 0)
            {
                return UNSELECTEDBRUSH;
            }
            if (SelectedBranches.IsAlreadySelected(tag.RowIndex, tag.ColIndex))
            {
                return SELECTEDBACKGROUNDBRUSH;
            }
            if (BranchTableHelper.IsBranchSizeUnavailableForCell(tag.RowIndex, tag.ColIndex))
            {
                return UNAVAILABLEBRUSH;
            }
            if (bNeedShaded && (textCollection.Count > 1))
            {
                return SHADEDBACKGROUNDBRUSH;
            }
            return UNSELECTEDBRUSH;
        }

        /// <summary>
        /// Selection wins, then an unavailable flag from the caller gives red before the tag is
        /// read; otherwise the list-based overload runs, repeating its own selection and
        /// availability checks.
        /// </summary>
        public static Brush GetCellBackgroundBrush(PipePartSpecification spec, TextBox cell, bool bAvailable, bool isSelected, bool bNeedShaded)
        {
            if (isSelected)
            {
                return SELECTEDBACKGROUNDBRUSH;
            }
            if (false == bAvailable)
            {
                return UNAVAILABLEBRUSH;
            }

            ControlTag tag = cell.Tag as ControlTag;
            if (null == tag)
            {
                return cell.Background;
            }

            StringCollection textCollection = MultiBranchDlgHelper.TryParseMultiBranches(tag.Text);
            return GetCellBackgroundBrush(spec, tag, textCollection, bNeedShaded);
        }

        /// <summary>
        /// Used when constructing the branch cells
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="tag"></param>
        /// <param name="bNeedShaded"></param>
        /// <returns></returns>
        public static Brush GetAvailableOrSelectedBackground(TextBox cell, ControlTag tag, bool bNeedShaded)
        {
            // Used while cells are first built: a cell without a tag keeps its background, a
            // selected cell gets the selected brush, a cell with more than one symbol turns gray
            // when shading is on, and every other cell, empty ones included, gets the unselected
            // brush.
            if (null == tag)
            {
                return cell.Background;
            }
            if (SelectedBranches.IsAlreadySelected(tag.RowIndex, tag.ColIndex))
            {
                return SELECTEDBACKGROUNDBRUSH;
            }

            // parse the "text" to detect whether signle or multi branches
            StringCollection textCollection = MultiBranchDlgHelper.TryParseMultiBranches(tag.Text);
            if (bNeedShaded && (textCollection.Count > 1))
            {
                return SHADEDBACKGROUNDBRUSH;
            }
            return UNSELECTEDBRUSH;
        }
    }
}
