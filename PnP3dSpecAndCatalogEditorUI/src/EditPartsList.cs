/*
 * Lists the parts of one part family in a Windows Forms grid hosted in a WPF control so their
 * properties can be edited, either for a spec file or for a catalog file. Construction sets the
 * mode from the file object passed in, loads the family's parts from that file's repository, finds
 * in spec mode the catalog holding the family, and wraps the family. RefreshView then rebuilds the
 * columns from the first part for the chosen filter and fills the rows. Each column's Tag holds
 * its PartPortProperty and each row's Tag holds its Part, and sorting, editing and Save all read
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Interop;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.ExtensionMethods;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for EditPartsList.xaml
    /// </summary>
    public partial class EditPartsList : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Supplies the main window that owns the progress dialog during Save.
        /// </summary>
        SnCManager m_SnCManager = null;
        /// <summary>
        /// Set only by the spec constructor; when it is non-null the control runs in spec mode and
        /// its parts repository answers every query.
        /// </summary>
        SpecFileObject m_SpecFileObject = null;
        /// <summary>
        /// Catalog holding the spec row's family, found by FetchReferencedCatalog; in spec mode its
        /// parts become read-only extra rows and it feeds the family wrapper.
        /// </summary>
        CatalogFileObject m_ReferencedCFO = null;
        /// <summary>
        /// Set only by the catalog constructor; the catalog being edited in catalog mode, which is
        /// also the source of the wrapper.
        /// </summary>
        CatalogFileObject m_CataFileObject = null;

        /// <summary>
        /// Built from the current catalog (referenced or edited); stays null when no catalog holds
        /// the family, so catalog rows depend on that catalog existing.
        /// </summary>
        PartFamilyWrapper CurrentPartFamilyWrapper;
        /// <summary>
        /// Parts of the selected family read from the file's repository; cleared and refilled on
        /// every RefreshView, and its first entry decides which columns exist.
        /// </summary>
        System.Collections.ArrayList m_SelectedObjects = new System.Collections.ArrayList();
        /// <summary>
        /// Read from the first selected row during setup; while it stays empty, every refresh
        /// leaves the grid empty.
        /// </summary>
        string m_PartFamilyId = string.Empty;
        string m_ClassName = string.Empty;

        PartsRepository.PartsRepository m_PartsRepository = null;
        /// <summary>
        /// Set by any cell value change and cleared after Save, so Save does nothing when no cell
        /// changed.
        /// </summary>
        private bool m_bModified = false;

        /// <summary>
        /// Set by SetSpecOrCatalogFlag from whichever file object was stored; the two flags pick
        /// the columns, the row sources and the save behavior.
        /// </summary>
        private bool m_bIsSpecCase = false;
        private bool m_bIsCatalogCase = false;
        /// <summary>
        /// True while the filter combo is on family properties (index 1); then the do-not-include
        /// column and the Size column are left out and only the first row is shown.
        /// </summary>
        private bool m_FamilySelected = false;
        /// <summary>
        /// Filter index restored after the hide-parts entry (index 5) is picked, also used to
        /// detect reselecting the current filter.
        /// </summary>
        private int last_SelectIndex = 0;

        /// <summary>
        /// Stays true until a non-empty family id is read, so filter changes are ignored until the
        /// grid can be built, special spec rows included.
        /// </summary>
        private bool m_bInitializing = true;
        /// <summary>
        /// Warning dialog whose animation is cancelled when a cell outside column 0 is clicked.
        /// </summary>
        private WarningDialog m_WD = null;
        /// <summary>
        /// Static, so every instance shares the hide-parts choice; the catalog constructor resets
        /// it to false, and while it is true no catalog rows are listed.
        /// </summary>
        public static bool m_bHidePartsChecked = false;

        #region Constructor

        /// <summary>
        /// Spec mode: the selected rows are spec sheet rows, and the catalog dictionary is searched
        /// for the catalog holding the first row's family.
        /// </summary>
        public EditPartsList(ref SpecFileObject specFileObject, ref SnCManager sncManager, System.Collections.ArrayList SelectedSpecSheetRows, System.Collections.Generic.Dictionary<string, CatalogFileObject> CatalogFileObjects)
        {
            // Must come first, because the setup below reads and sets the controls declared in
            // XAML.
            InitializeComponent();

            ExtraInitializeComponent(ref specFileObject, ref sncManager, SelectedSpecSheetRows, CatalogFileObjects);

        }

        public EditPartsList(CatalogFileObject catalogFileObject, SnCManager sncManager, System.Collections.ArrayList SelectedCatalogRows)
        {
            InitializeComponent();

            ExtraInitializeComponent(catalogFileObject, sncManager, SelectedCatalogRows);
        }

        /// <summary>
        /// Order matters: the spec file object must be stored before the common setup derives the
        /// mode from it, the parts must be fetched before the referenced catalog is searched, and
        /// that catalog must be known before the wrapper is built from it.
        /// </summary>
        private void ExtraInitializeComponent(ref SpecFileObject specFileObject, ref SnCManager sncManager, System.Collections.ArrayList SelectedSpecSheetRows,
            System.Collections.Generic.Dictionary<string, CatalogFileObject> CatalogFileObjects)
        {
            m_SpecFileObject = specFileObject;
            ExtraInitializeCommonComponent(ref sncManager, SelectedSpecSheetRows);
            FetchReferencedCatalog(m_SelectedObjects, CatalogFileObjects);
            ExtraInitializePartFamilyWrapper();
            RefreshView();
        }

        /// <summary>
        /// Catalog mode resets the shared hide-parts flag so every catalog row is listed, and
        /// builds the wrapper straight from the edited catalog with no catalog search.
        /// </summary>
        private void ExtraInitializeComponent(CatalogFileObject catalogFileObject, SnCManager sncManager, System.Collections.ArrayList SelectedCatalogRows)
        {
            m_CataFileObject = catalogFileObject;
            m_bHidePartsChecked = false;
            ExtraInitializeCommonComponent(ref sncManager, SelectedCatalogRows);
            ExtraInitializePartFamilyWrapper();
            RefreshView();
        }

        /// <summary>
        /// Labels the filter entries. Only spec mode shows the separator and the hide-parts toggle
        /// and applies the filter item style; catalog mode narrows the combo to 235 instead.
        /// </summary>
        private void SetComboBoxItem()
        {
            All_Properties.Content = Properties.Resources.IDS_PART_LIST_DISPLAY_ALL;
            Only_Part_Family.Content = Properties.Resources.IDS_PART_LIST_DISPLAY_ONLY_PARTFAMILY;
            Only_Part_Size.Content = Properties.Resources.IDS_PART_LIST_DISPLAY_ONLY_PARTSIZE;
            Only_Custom.Content = Properties.Resources.IDS_PART_LIST_DISPLAY_ONLY_CUSTOM;

            if (m_bIsSpecCase)
            {
                PropertyTypeCombo_Separator.Visibility = Visibility.Visible;
                Hide_Part.Visibility = Visibility.Visible;

                Hide_Part_Text.Text = Properties.Resources.IDS_PART_LIST_DISPLAY_HIDE_PARTS;

                Style MyStyle = this.FindResource("FiltersComboboxItemStyle") as Style;
                All_Properties.Style = MyStyle;
                Only_Part_Family.Style = MyStyle;
                Only_Part_Size.Style = MyStyle;
                Only_Custom.Style = MyStyle;
            }
            else
            {
                PropertyTypeCombo.Width = 235;
            }
        }

        /// <summary>
        /// In spec mode the family id and class come from the first fetched part through
        /// GetCatalogFamilyId, so a valve with a body family is looked up under the ValveBody
        /// class. With no part, as for a special row, it returns before any wrapper is built.
        /// </summary>
        private void ExtraInitializePartFamilyWrapper()
        {
            var classname = m_ClassName;
            var familyId = m_PartFamilyId;

            if (m_bIsSpecCase)
            {
                //if selected spec sheet row is special row, just return
                var selectedPart = m_SelectedObjects.Count > 0 ? m_SelectedObjects[0] as Part : null;

                //check if selectedpart is null which is possible when spec sheet row is special row
                if (selectedPart is null)
                    return;

                familyId = GetCatalogFamilyId(selectedPart, out classname);
            }

            var familyCfo = GetCurrentCFO();
            // No catalog holds the family, so this flag keeps RefreshView from adding catalog
            // rows, which need the wrapper.
            if (familyCfo == null)
            {
                m_bHasReferencedCFO = false;
                return;
            }

            var partFamily = new PartFamily(familyCfo, classname, familyId); 
            CurrentPartFamilyWrapper = new PartFamilyWrapper(partFamily);

            if (m_bIsCatalogCase)
            {
                //in EditPartsList, all properties is read from DB, they are native unit.
                //from Catalog, dispUnit is read from property file config file, m_dispUnit may be in nonative unit
                Units dispUnit = Helper.GetEditUnit(m_CataFileObject.FileName);
                CurrentPartFamilyWrapper.IsInNonNativeUnit = false;

                CurrentPartFamilyWrapper.NativeUnit = (m_SelectedObjects[0] as Part).LinearUnit;
                // If the first part's linear unit differs from the catalog's edit unit, the
                // wrapper's properties are converted into the edit unit and flagged as non-native.
                // An edit unit of None shows the native unit with nothing converted.
                CurrentPartFamilyWrapper.CurrentDisplayUnit = dispUnit.Equals(Units.None) ? CurrentPartFamilyWrapper.NativeUnit : dispUnit;

                if(dispUnit != Units.None && dispUnit != (m_SelectedObjects[0] as Part).LinearUnit)
                {
                    CurrentPartFamilyWrapper.ConvertPropsUnits(CurrentPartFamilyWrapper.NativeUnit, CurrentPartFamilyWrapper.CurrentDisplayUnit);
                    CurrentPartFamilyWrapper.IsInNonNativeUnit = true;
                }
            }
        }

        /// <summary>
        /// Shared setup: sets the mode, labels the filter, hooks grid events, reads the family id
        /// and class from the first selected row, then loads the parts. A special spec row or an
        /// empty family id returns early, leaving m_bInitializing true and no repository chosen.
        /// </summary>
        private void ExtraInitializeCommonComponent(ref SnCManager sncManager, System.Collections.ArrayList SelectedRows)
        {
            // SetComboBoxItem below reads the mode flags set here, so this call must come first.
            SetSpecOrCatalogFlag();
            SetComboBoxItem();

            m_SnCManager = sncManager;

            // Allow user to edit cells as normal but disable adding, deleting, and reordering rows.
            gridView.AllowUserToAddRows = false;
            gridView.AllowUserToDeleteRows = false;
            gridView.AllowUserToOrderColumns = true;
            gridView.AllowUserToResizeRows = true;

            // Handlers for header sort glyphs, warning cancel, custom sort order, column-reorder
            // locking, spreading family values and the operator combo.
            gridView.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(gridView_ColumnHeaderMouseClick);
            gridView.CellMouseClick += new DataGridViewCellMouseEventHandler(gridView_CellMouseClick);
            gridView.SortCompare += new DataGridViewSortCompareEventHandler(gridView_SortCompare);
            gridView.MouseDown += new MouseEventHandler(gridView_MouseDown);
            gridView.CellValueChanged += new DataGridViewCellEventHandler(gridView_CellValueChanged);
            gridView.CurrentCellDirtyStateChanged += new EventHandler(gridView_CurrentCellDirtyStateChanged);
            gridView.EditingControlShowing += gridView_EditingControlShowing;
            gridView.CellEndEdit += gridView_CellEndEdit;

            if (m_bIsSpecCase)
            {
                // Only the first selected row is read; a spec row of any special type carries no
                // family to edit.
                var row = SelectedRows[0] as SpecSheetEditorRow;
                if (row.SpecialRow != SpecialRowType.Empty)
                    return;

                m_PartFamilyId = row.PartFamilyId;
                m_ClassName = row.ClassName;
            }
            else            
            {
                var row = SelectedRows[0] as CatalogPartRow;
                // Catalog rows expose the family id and the class name as ordinary property
                // values.
                m_PartFamilyId = row.PropertyValueAsString(HelperUtils.PartFamilyId);
                m_ClassName = row.PropertyValueAsString(HelperUtils.PnPClassName);
            }

            if (string.IsNullOrEmpty(m_PartFamilyId))
                return;

            m_bInitializing = false;
            // The repository must be chosen before its filter cache is cleared and the parts are
            // queried from it.
            GetPartsRepository();
            m_PartsRepository.ClearFilterCache(m_ClassName);

            //now fetch the selected parts.
            FetchSelectedParts(m_ClassName, m_PartFamilyId); 
        }

        /// <summary>
        /// Detaches the handler added when the editing combo appeared. The grid reuses one editing
        /// control across cells, so without this the handler would be attached again on every combo
        /// edit.
        /// </summary>
        private void gridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if(cachCombobox != null)
            {
                cachCombobox.SelectedIndexChanged -= new EventHandler(cachCombobox_SelectedIndexChanged);
            }
        }

        /// <summary>
        /// Only combo editors get the handler; text and check-box editors leave cachCombobox null.
        /// </summary>
        private void gridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            cachCombobox = e.Control as System.Windows.Forms.ComboBox;
            if(cachCombobox != null)
            {
                cachCombobox.SelectedIndexChanged += new EventHandler(cachCombobox_SelectedIndexChanged);
            }
        }

        private System.Windows.Forms.ComboBox cachCombobox = null;//hold the comboxt control to unregister the selectionchanged event
        /// <summary>
        /// Acts only on the Edit assignment entry. It uses the first row's body type and family
        /// description to check that the valve family can take an actuator. It then opens the
        /// mapping window for the family and the current row's second-column value, and refreshes
        /// the grid if the dialog is accepted; errors are shown in a message box.
        /// </summary>
        private void cachCombobox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cachCombobox.SelectedItem.ToString() == Properties.Resources.IDS_EP_EDIT_ASSIGNMENT)
            {
                var colBodyType = gridView.Columns[HelperUtils.ValveBodyType].Index;
                var colPartFamily = gridView.Columns[HelperUtils.PartFamilyLongDesc].Index;
                var bodyType = gridView.Rows[0].Cells[colBodyType].Value.ToString();
                var partFamily = gridView.Rows[0].Cells[colPartFamily].Value.ToString();
                if (!HelperUtils.HaveActuator(bodyType, partFamily))
                {
                    System.Windows.MessageBox.Show(string.Format(Properties.Resources.IDS_NO_ACTUATOR, partFamily));
                    return;
                }
                try
                {
                    ModifyValveOperatorMappingWindow dlg = new ModifyValveOperatorMappingWindow(m_SpecFileObject);
                    var localid = gridView.CurrentRow.Cells[1].Value.ToString();
                    dlg.SetSelectedPart(m_PartFamilyId, localid);
                    if (dlg.ShowDialog() == true)
                    {
                        //if changes have been made in the dialog, refresh the grid
                        RefreshView();
                    }
                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// For family columns a pending edit is committed at once, so CellValueChanged fires before
        /// the user leaves the cell and the value spreads to the other rows. Untagged columns, such
        /// as the do-not-include box, are skipped.
        /// </summary>
        private void gridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            DataGridViewCell cell = gridView.CurrentCell;

            if ((gridView.Columns[cell.ColumnIndex].Tag as PartPortProperty) == null)
                return;

            if (String.Compare(gridView.Columns[cell.ColumnIndex].DataPropertyName, "Family", true) != 0)
                return;

            if (gridView.IsCurrentCellDirty)
            {
                gridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Any change marks the grid modified. For a family column the current cell's value is
        /// copied into the same column of every other editable row, since a family value is shared
        /// by every size; read-only rows such as catalog rows in spec mode keep their own value.
        /// </summary>
        private void gridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            m_bModified = true;

            DataGridViewCell cell = gridView.CurrentCell;

            if ((gridView.Columns[cell.ColumnIndex].Tag as PartPortProperty) == null)
                return;

            if(String.Compare(gridView.Columns[cell.ColumnIndex].DataPropertyName, "Family", true) != 0)
                return;

            for (var i = 0; i < gridView.Rows.Count; i++)
            {
                if(i != cell.RowIndex)
                {
                    if (gridView[cell.ColumnIndex, i].ReadOnly == false)
                    {
                        gridView[cell.ColumnIndex, i].Value = cell.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Turns off column reordering while the pointer is pressed over the do-not-include column
        /// or the Size column, so those stay in place; pressing over any other column turns it back
        /// on.
        /// </summary>
        private void gridView_MouseDown(object sender, MouseEventArgs e)
        {
            DataGridView.HitTestInfo hit = gridView.HitTest(e.X, e.Y);
            if (hit.ColumnIndex >= 0 && hit.ColumnIndex < gridView.Columns.Count)
            {
                DataGridViewColumn column = gridView.Columns[hit.ColumnIndex];
                bool bOrderable = true;
                if (column.Name == HelperUtils.DoNotInclude)
                    bOrderable = false;
                else
                {
                    PartPortProperty ppp = column.Tag as PartPortProperty;
                    if (ppp != null && String.Compare(ppp.Name, HelperUtils.Size, true) == 0)
                        bOrderable = false;
                }

                gridView.AllowUserToOrderColumns = bOrderable;
            }
        }

        /// <summary>
        /// Size cells are compared as size expressions, and EngagementLength and FlangeThickness as
        /// doubles using the first cell's value type. Other columns are left unhandled, so the
        /// grid's default comparison applies.
        /// </summary>
        private void gridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            PartPortProperty ppp = e.Column.Tag as PartPortProperty;
            bool bHandled = false;

            if (ppp != null)
            {
                if (String.Compare(ppp.Name, HelperUtils.Size, true) == 0)
                {
                    e.SortResult = HelperUtils.SizeExpressionCompare(e.CellValue1.ToString(), e.CellValue2.ToString());
                    bHandled = true;
                }
                else if (String.Compare(ppp.Name, "EngagementLength", true) == 0 || String.Compare(ppp.Name, "FlangeThickness", true) == 0)
                {
                    Type valueType = e.CellValue1.GetType();
                    e.SortResult = HelperUtils.SortCompare(e.CellValue1, e.CellValue2, valueType, typeof(double));
                    bHandled = true;
                }
            }

            e.Handled = bHandled;
        }

        /// <summary>
        /// Ignored until setup ends. The hide-parts entry (index 5) works as a toggle: it stores
        /// the icon's visibility in the shared flag and restores the previous selection. That
        /// re-enters this handler with the same index and stops there, so the grid refreshes once.
        /// Picking a new filter remembers it and rebuilds the grid.
        /// </summary>
        private void PropertyTypeCombo_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (PropertyTypeCombo.SelectedValue == null)
                return;

            if (!m_bInitializing)
            {
                if (PropertyTypeCombo.SelectedIndex == 5) // hide parts
                {
                    m_bHidePartsChecked = (Hide_Part_Icon.Visibility == Visibility.Visible);
                    PropertyTypeCombo.SelectedIndex = last_SelectIndex;
                    RefreshView();
                    return;
                }
                else if(PropertyTypeCombo.SelectedIndex == last_SelectIndex)
                {
                    e.Handled = true;
                    return;
                }
                
                last_SelectIndex = PropertyTypeCombo.SelectedIndex;
                RefreshView();
            }
        }

        //When a user hits ctrl-v in the grid, pastes the clipboard text into the selected editable cells
        private void gridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.V && e.Control == true)
            {
                System.Windows.IDataObject iData = System.Windows.Clipboard.GetDataObject();
                if (iData == null) return;

                if (iData.GetDataPresent(System.Windows.DataFormats.StringFormat))
                {
                    // The whole clipboard text is written as one value into each selected cell,
                    // tabs and line breaks included.
                    var str = (string)iData.GetData(System.Windows.DataFormats.StringFormat);
                        foreach (DataGridViewCell cell in gridView.SelectedCells)
                        {
                            // Allow pasting only for editable and the same kind of cells
                            DataGridViewCell TemplateCell = new DataGridViewCheckBoxCell();
                            if (!cell.ValueType.Equals(TemplateCell.ValueType) && !cell.ReadOnly)
                            {
                                cell.Value = str;
                            }
                        }
                }
            }
        }
        #endregion

        /// <summary>
        /// Clicks on column headers (row index -1) are ignored here; a click on any cell outside
        /// the do-not-include column stops the warning dialog's animation while it is showing or
        /// loaded.
        /// </summary>
        private void gridView_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0) //do not sort columns
                return;

            if(e.ColumnIndex != 0) //cancel the warning animation if not checkbox field
            {
                if (m_WD != null)
                {
                    if (m_WD.IsVisible || m_WD.IsLoaded)
                    {
                        m_WD.CancelAnimation();
                    }
                }
            } 
        }

        #region From datagridview sample in SDK

        /// <summary>
        /// Column and order last shown by the header glyphs; they start at column 0 with no order.
        /// </summary>
        private int m_iCurrentSortedColumnIndex = 0;
        private SortOrder m_soCurrentSortOrder = SortOrder.None;

        /// <summary>
        /// Keeps the header glyphs in step with clicks. The previous column loses its glyph; the
        /// same column clicked again turns Ascending into Descending and anything else into
        /// Ascending; a new column starts Ascending. Example: clicking column 3 twice shows
        /// Ascending, then Descending.
        /// </summary>
        private void gridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            //make sure glyph set properly
            if (m_iCurrentSortedColumnIndex != e.ColumnIndex
                && m_iCurrentSortedColumnIndex >= 0 && m_iCurrentSortedColumnIndex < gridView.Columns.Count)
            {
                DataGridViewColumn dgvc = gridView.Columns[m_iCurrentSortedColumnIndex];
                if (dgvc != null)
                    dgvc.HeaderCell.SortGlyphDirection = SortOrder.None;
            }

            DataGridViewColumn column = gridView.Columns[e.ColumnIndex];
            if (column == null)
                return;

            if (m_iCurrentSortedColumnIndex == e.ColumnIndex)
            {
                if (m_soCurrentSortOrder == SortOrder.Ascending)
                    column.HeaderCell.SortGlyphDirection = SortOrder.Descending;
                else
                    column.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
            }
            else
            {
                column.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
            }

            m_iCurrentSortedColumnIndex = e.ColumnIndex;
            m_soCurrentSortOrder = column.HeaderCell.SortGlyphDirection;
        }

        #endregion

        #region Refresh the datagridview

        /// <summary>
        /// Rebuilds the whole grid: clears columns and rows, re-reads the family's parts, builds
        /// columns from the first part for the current filter, then fills rows. In spec mode the
        /// spec's own parts are added and sorted by Size, and the catalog's parts not yet in the
        /// spec are added after that sort. In catalog mode the catalog family's parts are added and
        /// then sorted.
        /// </summary>
        public void RefreshView()
        {
            gridView.Columns.Clear();
            gridView.Rows.Clear();

            if (string.IsNullOrEmpty(m_PartFamilyId))
                return;

            //now fetch the selected parts. This repopulates m_SelectedObjects
            FetchSelectedParts(m_ClassName, m_PartFamilyId);

            //if we have no selected object, just return
            if (m_SelectedObjects.Count == 0)
                return;

            m_FamilySelected = false;
            // Family view must be known before the columns are built, since it drops the Size and
            // do-not-include columns and hides all rows but one.
            if(PropertyTypeCombo.SelectedIndex == 1) // family properties
            {
                m_FamilySelected = true;
            }

            var ppplist = GeneratePropertyList(m_SelectedObjects);
            CreateColumns(ppplist);

            if (m_bIsSpecCase)
            {
                PopulateWithSpecRows(m_SelectedObjects);
                RetrieveColumnSort();

                //check if there exists referenced CFO
                if(m_bHasReferencedCFO)
                    PopulateWithCatalogRows(m_SelectedObjects, m_ReferencedCFO);
            }
            if (m_bIsCatalogCase)
            {
                PopulateWithCatalogRows(m_SelectedObjects, m_CataFileObject);
                RetrieveColumnSort();
            }
            
            CustomizeColumns(DataGridViewAutoSizeColumnMode.DisplayedCells);
        }
        /// <summary>
        /// Refreshes the wrapper's properties first when a wrapper exists. Size leads every view
        /// except the family view (index 1). Index 2 gives size properties, index 3 gives custom
        /// family then custom size properties, and any other index gives all properties.
        /// </summary>
        private List<PropertyTableColumn> GeneratePropertyList(System.Collections.ArrayList SelectedObjects)
        {
            if (CurrentPartFamilyWrapper != null)
                CurrentPartFamilyWrapper.ReGenerateProperties();

            List<PropertyTableColumn> columns = new List<PropertyTableColumn>();
            //use the first selected object as the starting point since family properties shouldn't change from part to part
            var Part_First = SelectedObjects[0] as Part;

            //add 'size' column.
            if(m_FamilySelected == false)
            {
                PartPortProperty size = new PartPortProperty(Part_First.GetPropertyDesc(HelperUtils.Size));
                columns.Add(new PropertyTableColumn(HelperUtils.Size, size));
            }

            if (m_FamilySelected)
            {
                GenerateFamilyPropertyList(Part_First, ref columns);
            }
            else if (PropertyTypeCombo.SelectedIndex == 2) // part size properties
            {
                GenerateSizePropertyList(Part_First, ref columns);
            }
            else if (PropertyTypeCombo.SelectedIndex == 3) // custom properties
            {
                var propCollection = PartHelper.getPartFamilyCustomProperties(Part_First);
                ConvertProps2Column(columns, propCollection, true);

                var propSizeCollection = PartHelper.getPartSizeCustomProperties(Part_First);
                ConvertProps2Column(columns, propSizeCollection, false);
            }
            else
            {
                GenerateAllProperties(Part_First, ref columns);
            }

            return columns;
        }

        /// <summary>
        /// Starts from every part and port property and ends with the size parameter columns. For a
        /// valve in spec mode that has a body family, the ActuatorFamilyName and ActuatorType
        /// columns are replaced by one DefaultOperator column.
        /// </summary>
        private void GenerateAllProperties(Part Part_First, ref List<PropertyTableColumn> columns)
        {
            AddAllPartProperties(Part_First, ref columns);
            //if the spec sheet row has a valve actuator mapping established, we should not display the valve actuator related properies
            //instead, ValveOperator will be shown
            //Note: if actuatorFamilyName is not empty, ActuatorType must has value 
            //: it means, if default family is valveactuator mapping, actuatorFamilyName must has value 
            if (Part_First.PartType == HelperUtils.Valve && m_bIsSpecCase
                && !String.IsNullOrEmpty(Part_First[HelperUtils.ValveBodyFamilyId].ToString()))
            {
                int index = 0;
                // Placeholders; List.Remove of a placeholder that was never matched finds nothing
                // and leaves the list unchanged.
                var col1 = new PropertyTableColumn();
                var col2 = new PropertyTableColumn();

                // index can only stay 0 when no ActuatorFamilyName column exists, since Size
                // always holds column 0 in this view.
                for (int i = 0; i < columns.Count; i++)
                {
                    if (String.Compare(columns[i].ColumnName, HelperUtils.ActuatorFamilyName, true) == 0)//actuatorFamilyName
                    {
                        index = i;
                        col1 = columns[i];
                    }
                    else if (String.Compare(columns[i].ColumnName, HelperUtils.ActuatorType, true) == 0)
                    {
                        col2 = columns[i];
                    }
                }

                //remove 'ActuatorFamily' property.
                columns.Remove(col1);
                columns.Remove(col2);

                //add 'ValveOperator' property.
                if (index == 0)
                    index = columns.Count - 2; //place it to just before the last column (hide parts)
                // Example: Size, A, ActuatorFamilyName, ActuatorType, B becomes Size, A,
                // DefaultOperator, B. The operator is a string property named with the
                // repository's display name for the class, and it later gets a combo cell.
                PartPortProperty defaultOperator = new PartPortProperty(HelperUtils.DefaultOperator, typeof(string), false, false, false,
                    Helper.GetPropertyDisplayName(m_PartsRepository, m_ClassName, HelperUtils.DefaultOperator), String.Empty);
                columns.Insert(index, new PropertyTableColumn(HelperUtils.DefaultOperator, defaultOperator));
            }

            GenerateSizeParameterPropertyList(Part_First, ref columns);
        }

        /// <summary>
        /// Adds one column per part property except Size and NominalUnit, then one per property of
        /// each port, keyed by property name plus port name, so the same property on two ports
        /// yields two columns. Properties found in the family piping or custom sets, or in the
        /// port's family set, are marked as family columns.
        /// </summary>
        private void AddAllPartProperties(Part Part_First, ref List<PropertyTableColumn> columns)
        {

            //add all nongeneral properties
            var cacheFamilyProps = PartHelper.getPartFamilyPipingProperties(Part_First);
            cacheFamilyProps.Append(PartHelper.getPartFamilyCustomProperties(Part_First));

            foreach (string prop in Part_First.PropertyNames)
            {
                if ((String.Compare(prop, HelperUtils.Size, true) != 0) && (String.Compare(prop, HelperUtils.NominalUnit, true) != 0))
                {
                    PartPortProperty ppp = new PartPortProperty(Part_First.GetPropertyDesc(prop));

                    //This code here is to identify the property is part family or part size
                    #region check if property is familyparameter or size parameter
                    if(cacheFamilyProps.Keys.Contains(ppp.Name))
                    {
                        columns.Add(new PropertyTableColumn(ppp.Name, ppp, true));
                    }
                    else
                    {
                        columns.Add(new PropertyTableColumn(ppp.Name, ppp));
                    }
                    #endregion

                }
            }

            //add all port properties from all ports
            foreach (Port port in Part_First.Ports)
            {
                var cachePortProps = PartHelper.getPortFamilyProperties(port, Part_First.PartType);
                foreach (string prop in port.PropertyNames)
                {
                    // Port property descriptions come from the repository by class, not from the
                    // port itself. The port name is stored so rows and Save read and write the
                    // value on that port.
                    PartPortProperty ppp = new PartPortProperty(m_PartsRepository.GetPortProperty(m_ClassName, prop));
                    ppp.PortName = port.Name;

                    #region check if property is familyparameter or size parameter
                    if (cachePortProps.Keys.Contains(ppp.Name))
                    {
                        columns.Add(new PropertyTableColumn(ppp.Name + port.Name, ppp, true));
                    }
                    else
                    {
                        columns.Add(new PropertyTableColumn(ppp.Name + port.Name, ppp));
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Family view: the part family's piping and custom properties plus each port's family
        /// properties, all marked as family columns so an edit spreads to every row.
        /// </summary>
        private void GenerateFamilyPropertyList(Part Part_First, ref List<PropertyTableColumn> columns)
        {
            //add family properties
            var cacheFamilyProps = PartHelper.getPartFamilyPipingProperties(Part_First);
            cacheFamilyProps.Append(PartHelper.getPartFamilyCustomProperties(Part_First));
            //family properties are key/value pairs from shared properties.dat file, not from database
            ConvertProps2Column(columns, cacheFamilyProps, true);

            //child port properties
            foreach (Port port in Part_First.Ports)
            {
                var cachePortProps = PartHelper.getPortFamilyProperties(port, Part_First.PartType);
                ConvertPortProps2Column(columns, cachePortProps, true);
            }
        }

        /// <summary>
        /// Size view: the part size piping and custom properties, the port size properties (skipped
        /// for ValveActuator parts) and the size parameters. With no size properties at all, the
        /// view holds only the Size column.
        /// </summary>
        private void GenerateSizePropertyList(Part Part_First, ref List<PropertyTableColumn> columns)
        {
            var cacheSizeProps = PartHelper.getPartSizePipingProperties(Part_First);
            cacheSizeProps.Append(PartHelper.getPartSizeCustomProperties(Part_First));

            if (cacheSizeProps.Count <= 0)
                return;

            ConvertProps2Column(columns, cacheSizeProps, false);
            if (Part_First.PartType != "ValveActuator")
            {
                foreach (Port port in Part_First.Ports)
                {
                    var cachePortProps = PartHelper.getPortSizeProperties(port, Part_First.PartType);
                    ConvertPortProps2Column(columns, cachePortProps);
                }
            }

            GenerateSizeParameterPropertyList(Part_First, ref columns);
        }

        /// <summary>
        /// Adds size parameter columns in collection order. Their headers show the raw property
        /// name, because DisplayName is overwritten with Name on the property object itself.
        /// </summary>
        private void GenerateSizeParameterPropertyList(Part Part_First, ref List<PropertyTableColumn> columns)
        {
            var cacheSizeParamProps = PartHelper.getPartSizeParamProperties(Part_First);
            if (cacheSizeParamProps == null || cacheSizeParamProps.Count == 0)
                return;

            var key = string.Empty;
            for (int i = 0; i < cacheSizeParamProps.Count; i++)
            {
                key = cacheSizeParamProps.Keys[i];
                var ppp = cacheSizeParamProps[key];
                ppp.DisplayName = ppp.Name;

                columns.Add(new PropertyTableColumn(ppp.Name, ppp));
            }   
        }

        /// <summary>
        /// Appends one column per property in collection order, keyed by property name and carrying
        /// the given family flag; a null or empty collection adds nothing.
        /// </summary>
        private void ConvertProps2Column(List<PropertyTableColumn> columns, OrderedKeyValueCollection<string, 
            PartPortProperty> m_props, bool isFamilyProp = false)
        {
            if (m_props == null || m_props.Count == 0)
                return;

            for (int i = 0; i < m_props.Count; i++)
            {
                PartPortProperty ppp = m_props[i];
                columns.Add(new PropertyTableColumn(ppp.Name, ppp, isFamilyProp));
            }
        }

        /// <summary>
        /// Like ConvertProps2Column, but each column is keyed by property name plus port name, and
        /// the PortName entry is made read-only.
        /// </summary>
        private void ConvertPortProps2Column(List<PropertyTableColumn> columns, OrderedKeyValueCollection<string, 
            PartPortProperty> m_props, bool isFamilyProp = false)
        {
            if (m_props == null || m_props.Count == 0)
                return;

            for (int i = 0; i < m_props.Count; i++)
            {
                PartPortProperty ppp = m_props[i];
                if (m_props.Keys[i] == "PortName")
                    ppp.IsReadOnly = true;
                columns.Add(new PropertyTableColumn(ppp.Name + ppp.PortName, ppp, isFamilyProp));
            }
        }

        #endregion

        #region Column creation and customization

        /// <summary>
        /// In spec mode outside the family view, column 0 is the do-not-include check box. It has
        /// no Tag, so code that reads column tags passes over it, and the row and save loops start
        /// at column 1. Hidden properties get no column.
        /// </summary>
        private void CreateColumns(List<PropertyTableColumn> ppplist)
        {
            // Create the 'do not include' columns only if it is a Spec Sheet and family properties are not selected.
            if (m_bIsSpecCase && !m_FamilySelected)
            {
                DataGridViewColumn column = new DataGridViewColumn();
                column.SortMode = DataGridViewColumnSortMode.Automatic;
                // Set localized strings for the 'do not include' column header and its tool tip.
                column.HeaderText = Properties.Resources.IDS_REMOVE_FROM_SPEC;
                column.Name = HelperUtils.DoNotInclude;
                column.CellTemplate = new DataGridViewCheckBoxCell();
                column.ToolTipText = Properties.Resources.IDS_EDITPARTS_WARNING;

                gridView.Columns.Add(column);
            }

            foreach (PropertyTableColumn col in ppplist)
            {
                //don't create unvisible columns
                if (col.PPP.IsHidden)
                    continue;
                
                CreateColumn(col);
            }
        }
        private CatalogFileObject GetCurrentCFO()
        {
            //in spec case, return the referenced catalog; otherwise return the edited catalog
            if (m_bIsSpecCase)
                return m_ReferencedCFO;
            else
                return m_CataFileObject;
        }

        /// <summary>
        /// Sorts ascending on the first column whose property is Size. With fewer than two columns,
        /// or with no Size column as in the family view, nothing is sorted.
        /// </summary>
        private void RetrieveColumnSort()
        {
            // nothing to sort
            if (gridView.Columns.Count < 2)
                return;

            DataGridViewColumn sortColumn = null;
            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                DataGridViewColumn column = gridView.Columns[i];
                if (column == null)
                    continue;

                PartPortProperty ppp = column.Tag as PartPortProperty;
                if (ppp == null)
                    continue;

                if (String.Compare(ppp.Name, HelperUtils.Size, true) == 0)
                {
                    sortColumn = column;
                    break;
                }
            }

            if (sortColumn != null)
                gridView.Sort(sortColumn, ListSortDirection.Ascending);
        }
        /// <summary>
        /// Each column carries its PartPortProperty in Tag. The ref call may make the property
        /// editable for combo properties before ReadOnly is read from it, and Size and PortName
        /// columns are forced read-only afterwards.
        /// </summary>
        private void CreateColumn(PropertyTableColumn column)
        {
            DataGridViewColumn col = new DataGridViewColumn();
            // Set sorting mode to automatic since SortCompare event is handled
            col.SortMode = DataGridViewColumnSortMode.Automatic;

            PartPortProperty ppp = column.PPP;
            col.Tag = ppp;

            col.CellTemplate = GetCellTemplateFromPPP(ref ppp);
            col.ReadOnly = ppp.IsReadOnly;
            if(String.Compare(column.PPP.Name, HelperUtils.Size, true) == 0 || String.Compare(column.PPP.Name, HelperUtils.PortName, true) == 0)
            {
                col.ReadOnly = true;
            }
            
            col.Name = ppp.Name;        // This is for the Key Name
            col.HeaderText = ppp.DisplayName; // this is the readable localized display name that the end user sees

            // distinguish family type properties from other properties
            col.DataPropertyName = column.isFamilyProp ? "Family" : String.Empty;

            gridView.Columns.Add(col);
        }

        /// <summary>
        /// Return the DataGridViewCell class to use given the ppp sent 
        /// </summary>
        /// <param name="ppp"></param>
        /// <returns></returns>
        private DataGridViewCell GetCellTemplateFromPPP(ref PartPortProperty ppp)
        {
            // These six properties always get combo cells and are made editable through the ref
            // parameter, whatever the repository says. Bool properties get check boxes; strings
            // and every other type get text boxes.
            if (String.Compare(ppp.Name, HelperUtils.DefaultOperator, true) == 0
                      || String.Compare(ppp.Name, HelperUtils.NominalUnit, true) == 0
                      || String.Compare(ppp.Name, HelperUtils.EndType, true) == 0
                      || String.Compare(ppp.Name, HelperUtils.Facing, true) == 0
                      || String.Compare(ppp.Name, HelperUtils.WeightUnit, true) == 0
                      || String.Compare(ppp.Name, HelperUtils.LinearWeightUnit, true) == 0)
            {
                ppp.IsReadOnly = false;
                return new DataGridViewComboBoxCell();
            }
            else if (ppp.Type.Equals(typeof(string)))
            {
                return new DataGridViewTextBoxCell();
            }
            else if (ppp.Type.Equals(typeof(bool)))
            {
                return new DataGridViewCheckBoxCell();
            }
            else
            {
                return new DataGridViewTextBoxCell();
            }
        }

        /// <summary>
        /// Fits each column to its displayed cells, header included, and sets the minimum width to
        /// half of that but at least 5. Example: a preferred width of 80 gives a minimum of 40; a
        /// preferred width of 8 gives 5.
        /// </summary>
        private void CustomizeColumns(DataGridViewAutoSizeColumnMode autoSizeMode)
        {
            foreach (DataGridViewColumn col in gridView.Columns)
            {
                col.Width = col.GetPreferredWidth(autoSizeMode, true);
                col.MinimumWidth = col.Width / 2 > 5 ? col.Width / 2 : 5;
            }
        }
        #endregion

        #region Populate datagridview with rows

        private void PopulateWithSpecRows(System.Collections.ArrayList SelectedObjects)
        {
            // Rows for the spec's own parts start with the do-not-include box clear and stay
            // editable where their columns allow.
            PopulateWithRows(SelectedObjects, true);
        }

        /// <summary>
        /// Adds the catalog family's parts as extra rows. It is skipped while hide parts is on,
        /// when there is no catalog, or when the first selected object is not a part. Spec mode
        /// lists only parts not already in the spec; catalog mode lists every family part.
        /// </summary>
        private void PopulateWithCatalogRows(System.Collections.ArrayList SelectedObjects, CatalogFileObject CFO)
        {
            if (m_bHidePartsChecked) return;

            //if no CFO is passed in, just return
            if (CFO == null)
                return;

            Part part = SelectedObjects[0] as Part;
            if (part == null)
                return;

            //partfamilyId must be loaded from part object. Please do not use m_PartFamilyId from spec sheet editor as it may be even the valve size id,
            //in which case, query by m_PartFamilyId will return nothing
            //if catalog case, just use the passed in familyId as m_partFamilyId is catalog partfamily id
            //ONLY spec case has m_PartFamilyId as DefaultPartFamilyId from spec config file 
            var className = m_ClassName;
            var familyId = GetCatalogFamilyId(part, out className);

            //If any of the selected parts from the catalog exists in the spec, remove it as a duplicate.
            var cacheCatalogFamilyParts  = CurrentPartFamilyWrapper.PartFamily.Parts;
            var filteredSelectedObjects = new System.Collections.ArrayList();
            foreach (Part catalogPart in cacheCatalogFamilyParts)
            { 
                if (m_bIsSpecCase && !Helper.DoesPartExistInSpec(m_SpecFileObject.PipePartSpecification, m_PartFamilyId, catalogPart))
                {
                    filteredSelectedObjects.Add(catalogPart);
                }                       
            
                if (m_bIsCatalogCase)
                {
                    filteredSelectedObjects.Add(catalogPart);
                }
            }

            PopulateWithRows(filteredSelectedObjects, false);
        }

        /// <summary>
        /// Adds one row per part and skips entries that are not parts; the row Tag links each row
        /// to its part for Save. Each column's value is read through the column's PartPortProperty.
        /// DefaultOperator builds its own combo, Size comes from the wrapper in catalog mode, and
        /// everything else comes from part, geometry or port properties. In the family view only
        /// the first row stays visible.
        /// </summary>
        private void PopulateWithRows(System.Collections.ArrayList SelectedObjects, bool bSpecRows)
        {            
            int index = 0;
            while (index < SelectedObjects.Count)
            {
                var part = SelectedObjects[index] as Part;
                if (part == null)
                {
                    ++index;
                    continue;
                }

                DataGridViewRow row = new DataGridViewRow();
                // create as many cells as there are columns

                row.CreateCells(gridView);

                row.Tag = part;

                var propCollection = new PartNonGeneralPropertiesKeyValueCollection(part);

                int i = 0;

                if (m_bIsSpecCase && !m_FamilySelected)
                {
                    //init as false if the row comes from the spec
                    //init as true if the row comes from the catalog

                    row.Cells[0].ToolTipText = Properties.Resources.IDS_EDITPARTS_WARNING;
                    // A checked box means do not include. Catalog rows start checked, so Save adds
                    // such a part to the spec only after the user clears the box.
                    if (bSpecRows == true)
                    {
                        row.Cells[0].Value = false;
                    }
                    else
                    {
                        row.Cells[0].Value = true;
                    }

                    i = 1;
                }

                for (; i < gridView.Columns.Count; i++)
                {
                    if (gridView.Columns[i].Tag == null)
                        return;

                    //to get the actual property name for this column, need to query the ppp
                    PartPortProperty ppp = gridView.Columns[i].Tag as PartPortProperty;
                    if (ppp == null)
                        continue;

                    //gray out any properties that are actually part of a catalog file to enforce read-only behavior
                    if (!bSpecRows && m_bIsSpecCase || gridView.Columns[i].ReadOnly)
                    {
                        row.Cells[i].ReadOnly = true;
                        row.Cells[i].Style.BackColor = System.Drawing.SystemColors.InactiveBorder;
                    }

                    object propVal = null;

                    //distinguish combo box cells from textbox cells
                    if (ppp.Name == HelperUtils.DefaultOperator)
                    {
                        // The combo lists the part's current actuator first. Next come the mapped
                        // actuators whose inclusive NdFrom to NdTo range holds the part's nominal
                        // diameter, with trimmed duplicates skipped, and last the Edit assignment
                        // entry. Example: a diameter of 4 matches an entry from 2 to 6 but not one
                        // from 8 to 12.
                        var DGVCC = (row.Cells[i] as DataGridViewComboBoxCell);
                        DGVCC.Items.Clear(); 
                        if (part.PropertyNames.Contains(HelperUtils.ActuatorPartSizeId))
                        {
                            var actuatorSizeId = part[HelperUtils.ActuatorPartSizeId].ToString();
                            if (!string.IsNullOrEmpty(actuatorSizeId))
                            {
                                Part actuator = m_PartsRepository.FindPart(actuatorSizeId);
                                if (actuator != null)
                                {
                                    var operatorName = actuator[HelperUtils.PartSizeLongDesc].ToString();
                                    DGVCC.Items.Add(operatorName.Trim());
                                }
                            }
                        }
                        var valveActuatorMapEntries = GetValveActuatorMapEntries(part);
                        // Without a map the cell keeps only the current actuator, with no Edit
                        // assignment entry and no value set.
                        if (valveActuatorMapEntries == null)
                            continue;
                        //if mapping exists, but the mapping actuator is not in the item list of the combobox, add it.
                        foreach (ValveActuatorMapEntry entry in valveActuatorMapEntries)
                        {
                            if (part.NominalDiameter.CompareTo(entry.NdFrom) >= 0 && part.NominalDiameter.CompareTo(entry.NdTo) <= 0)
                            {
                                var actuator = m_PartsRepository.FindPart(entry.ActuatorSizeRecordId);
                                if (actuator == null) continue;
                                if (actuator[HelperUtils.PartSizeLongDesc] == null) continue;
                                propVal = actuator[HelperUtils.PartSizeLongDesc];
                                if (!DGVCC.Items.Contains(propVal.ToString().Trim()))
                                {
                                    DGVCC.Items.Add(propVal.ToString().Trim());
                                }
                            }
                        }
                        //add "Edit assignment ..." item, if necessary
                        if (!DGVCC.Items.Contains(Properties.Resources.IDS_EP_EDIT_ASSIGNMENT))
                        {
                            DGVCC.Items.Add(Properties.Resources.IDS_EP_EDIT_ASSIGNMENT);
                        }

                        //get the default actuator's part number and set the cell text
                        //if there is value for the ActuatorPartSizeId column, set the value to the cell
                        if (part[HelperUtils.ActuatorPartSizeId] != null && part[HelperUtils.ActuatorPartSizeId].ToString() != string.Empty)
                        {
                            var actuator = m_PartsRepository.FindPart(part[HelperUtils.ActuatorPartSizeId].ToString());
                            if (actuator != null && DGVCC.Items.Contains(actuator[HelperUtils.PartSizeLongDesc]))
                            {
                                DGVCC.Value = actuator[HelperUtils.PartSizeLongDesc];
                            }
                        }
                        continue;
                    }
                    else if (m_bIsCatalogCase && ppp.Name == HelperUtils.Size)
                    {
                        // Catalog mode takes the size text from the family wrapper by part GUID;
                        // spec mode reads the part's stored Size.
                        propVal = CurrentPartFamilyWrapper.GetPartSize(part.PartGuid);
                    }
                    else if (m_bIsSpecCase && ppp.Name == HelperUtils.Size)
                    {
                        propVal = part[ppp.Name];
                    }
                    else
                    {
                        #region TryGetValue stuff
                        try
                        {
                            // A geometry parameter with the same name overrides the plain property
                            // value. Port properties are read from the port named in the property;
                            // a missing property or port leaves the value null.
                            if (String.IsNullOrEmpty(ppp.PortName)) // Not a port property
                            {
                                if (part.PropertyNames.Contains(ppp.Name))
                                    propVal = part[ppp.Name];

                                if (propCollection.Geometries.Keys.Contains(ppp.Name))
                                    propVal = propCollection.Geometries[ppp.Name].PropertyValue;
                            }
                            else // Port property
                            {
                                if (part.Ports[ppp.PortName] != null && part.Ports[ppp.PortName].PropertyNames.Contains(ppp.Name))
                                    propVal = part.Ports[ppp.PortName][ppp.Name];
                            }
                        }
                        catch (System.Exception e)
                        {
                            /* some parts may be missing some properties... */
                        }
                        #endregion
                    }
                    // The column template decides the cell form. Other combo columns are filled
                    // from fixed lists; check boxes take false for a null or empty value; text
                    // cells take the value's string, or empty for null.
                    DataGridViewCell cell = gridView.Columns[i].CellTemplate;
                    if(String.Compare(cell.GetType().Name, "DataGridViewComboBoxCell", true) == 0 && ppp.Name != HelperUtils.DefaultOperator)
                    {
                        var color = (row.Cells[i] as DataGridViewComboBoxCell);
                        FillComboBoxCellbyPPP(ref color, ppp.Name, propVal);
                    }
                    else if (new DataGridViewCheckBoxCell().ValueType.Equals(cell.ValueType))
                    {
                        if (propVal == null || (propVal.ToString() == "")) propVal = false;
                        row.Cells[i].Value = propVal;
                    }
                    else
                    {
                        if (propVal == null) propVal = string.Empty;
                        row.Cells[i].Value = propVal.ToString();
                    }
                }

                gridView.Rows.Add(row);
                ++index;
            }

            // The family view shows one row, since family values match on every row; edits still
            // reach the hidden rows through CellValueChanged, and Save writes them all.
            if (m_FamilySelected)
            {
                gridView.Rows[0].Visible = true;
                for (var i = 1; i < index; i++)
                {
                    gridView.Rows[i].Visible = false;
                }
            }
        }

        private void FillComboBoxCellbyPPP(ref DataGridViewComboBoxCell DGVCC, string PropName, object PropValue)
        {
            // Items must be filled before the value is chosen, since EndType and Facing test and
            // extend that list.
            AddComboBoxItems(ref DGVCC, PropName);
            SetComboBoxValue(ref DGVCC, PropName, PropValue);
        }

        /// <summary>
        /// Maps a stored value onto the combo. An empty value gives no selection. NominalUnit turns
        /// mm or in into the unit name. EndType and Facing are upper-cased and added as an item if
        /// missing, so unlisted values still show. WeightUnit and LinearWeightUnit outside their
        /// lists give no selection, as does any other property.
        /// </summary>
        private void SetComboBoxValue(ref DataGridViewComboBoxCell DGVCC, string PropName, object PropValue)
        {
            if (String.IsNullOrEmpty(PropValue.SafeToString()))
            {
                DGVCC.Value = null;
                return;
            }

            if (PropName == HelperUtils.NominalUnit)
            {
                string unit = PropValue.SafeToString();
                DGVCC.Value = SwitchNominalUnitValue(unit);
                return;
            }
            if(PropName == HelperUtils.EndType)
            {
                string value = PropValue.SafeToString().ToUpper();
                if(!PropertiesLists.EndTypeList.Contains(value))
                {
                    DGVCC.Items.Add(value);
                }
                DGVCC.Value = value;
                return;
            }

            if (PropName == HelperUtils.Facing)
            {
                string value = PropValue.SafeToString().ToUpper();
                if (!PropertiesLists.FacingList.Contains(value))
                {
                    DGVCC.Items.Add(value);
                }
                DGVCC.Value = value;
                return;
            }

            if (PropName == HelperUtils.WeightUnit)
            {
                string value = PropValue.SafeToString().ToUpper();
                if (!PropertiesLists.WeightUnitList.Contains(value))
                {
                    DGVCC.Value = null;
                }
                else
                {
                    DGVCC.Value = value;
                }
                return;
            }

            if (PropName == HelperUtils.LinearWeightUnit)
            {
                string value = PropValue.SafeToString().ToUpper();
                if (!PropertiesLists.LinearWeightUnitList.Contains(value))
                {
                    DGVCC.Value = null;
                }
                else
                {
                    DGVCC.Value = value;
                }
                return;
            }

            DGVCC.Value = null;
        }

        /// <summary>
        /// Clears and refills the items for one property: NominalUnit offers the Metric and English
        /// unit names, the other four copy their fixed lists, and any other name leaves the list
        /// empty.
        /// </summary>
        private void AddComboBoxItems(ref DataGridViewComboBoxCell DGVCC, string PropName)
        {
            DGVCC.Items.Clear();
            if (PropName == HelperUtils.NominalUnit)
            {
                DGVCC.Items.Add(PartsRepository.Units.Metric.ToString());
                DGVCC.Items.Add(PartsRepository.Units.English.ToString());
                return;
            }
            if (PropName == HelperUtils.EndType)
            {
                foreach (string unit in PropertiesLists.EndTypeList)
                {
                    DGVCC.Items.Add(unit);
                }
                return;
            }

            if (PropName == HelperUtils.Facing)
            {
                foreach (string unit in PropertiesLists.FacingList)
                {
                    DGVCC.Items.Add(unit);
                }
                return;
            }

            if (PropName == HelperUtils.WeightUnit)
            {
                foreach (string unit in PropertiesLists.WeightUnitList)
                {
                    DGVCC.Items.Add(unit);
                }
                return;
            }

            if (PropName == HelperUtils.LinearWeightUnit)
            {
                foreach (string unit in PropertiesLists.LinearWeightUnitList)
                {
                    DGVCC.Items.Add(unit);
                }
                return;
            }
        }

        #endregion

        #region private functions

        /// <summary>
        /// Uses the spec's repository in spec mode, otherwise the catalog's; null when neither file
        /// is set.
        /// </summary>
        public void GetPartsRepository()
        {
            if (m_SpecFileObject != null)
                m_PartsRepository = m_SpecFileObject.PartsRepository;
            else if (m_CataFileObject != null)
                m_PartsRepository = m_CataFileObject.PartsRepository;
            else
                m_PartsRepository = null;
        }

        /// <summary>
        /// The spec wins when both are set; with neither set, the flags keep their earlier values.
        /// </summary>
        public void SetSpecOrCatalogFlag()
        {
            if (m_SpecFileObject != null)
            {
                m_bIsSpecCase = true;
                m_bIsCatalogCase = false;
            }
            else if (m_CataFileObject != null)
            {
                m_bIsSpecCase = false;
                m_bIsCatalogCase = true;
            }
        }

        /// <summary>
        /// Marks the owning spec or catalog file as modified so the change is seen outside this
        /// control.
        /// </summary>
        public void SetModified(bool bModified)
        {
            if (m_SpecFileObject != null)
                m_SpecFileObject.SpecModified = bModified;
            else if (m_CataFileObject != null)
                m_CataFileObject.CatalogModified = bModified;
        }

        /// <summary>
        /// Returns the catalog FamilyId.  If the part sent is valve and it has a ValveBodyType family id assignment, return it
        /// else return the regular PartFamilyId
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        private string GetCatalogFamilyId(Part part, out string catalogClassName)
        {
            // For a null part, null is returned and the class stays m_ClassName.
            catalogClassName = m_ClassName;
            if (part == null)
                return null;
            var catalogFamilyId = String.Empty;
            // CatalogPartFamilyId is preferred; if it is empty, or reading it throws, PartFamilyId
            // is used. A valve with a non-empty ValveBodyFamilyId then switches to that id and to
            // the ValveBody class, so callers query the body family in the catalog.
            try
            {
                //first, try to fetch the catalog part family id.
                catalogFamilyId = part[HelperUtils.CatalogPartFamilyId].ToString();
                if (string.IsNullOrEmpty(catalogFamilyId))
                    catalogFamilyId = part[HelperUtils.PartFamilyId].ToString();
            }
            catch
            {
                //if not exist, just use the family id to fetch the catalog family id.
                catalogFamilyId = part[HelperUtils.PartFamilyId].ToString();
            }

            if (part.PartType == HelperUtils.Valve)
            {
                string type = part[HelperUtils.ValveBodyFamilyId].ToString();
                if (!string.IsNullOrEmpty(type))
                {
                    catalogFamilyId = type;
                    catalogClassName = HelperUtils.ValveBody;
                }
            }
            return catalogFamilyId;
        }

        /// <summary>
        /// Replaces m_SelectedObjects with every part of the class and family in the current
        /// repository, reading results until NextPart returns null; the repository must already be
        /// chosen.
        /// </summary>
        private void FetchSelectedParts(string ClassName, string PartFamilyId)
        {
            m_SelectedObjects.Clear();
            var df = m_PartsRepository.SelectPartsByFamilyGuid(ClassName, PartFamilyId);
            Part part = null;
            while ((part = df.NextPart()) != null)
            {
                m_SelectedObjects.Add(part);
            }
        }

        /// <summary>
        /// Starts true and is cleared only when no catalog can back the wrapper, which stops
        /// RefreshView from adding catalog rows in spec mode.
        /// </summary>
        bool m_bHasReferencedCFO = true;
        /// <summary>
        /// Search through to find the catalog file that contains the unique PartFamilyId in SelectedObjects
        /// </summary>
        /// <param name="SelectedObjects"></param>
        /// <returns></returns>
        private void FetchReferencedCatalog(System.Collections.ArrayList SelectedObjects, System.Collections.Generic.Dictionary<string, CatalogFileObject> CatalogFileObjects)
        {
            // A special spec row fetches no parts, so no catalog is searched and m_ReferencedCFO
            // stays null.
            Part part = SelectedObjects.Count > 0 ? SelectedObjects[0] as Part : null;
            if (part == null)
                return;

            var className = m_ClassName;
            var partFamilyId = GetCatalogFamilyId(part, out className);
            m_ReferencedCFO = null;
            foreach (var CFOKVPair in CatalogFileObjects)
            {
                CatalogFileObject CFO = CFOKVPair.Value;
                if (CFO == null)
                    continue;

                PartQueryResults df = CFO.PartsRepository.SelectPartsByFamilyGuid(className, partFamilyId);
                var part_found = df.NextPart();
                if (part_found != null)
                {
                    m_ReferencedCFO = CFO;
                    break;
                }
            }
        }

        // In the case of a valve, more information is needed to generate the valve operator.
        private ValveActuatorMapEntry[] GetValveActuatorMapEntries(Part part)
        {
            // Map entries are returned only when the part has a ValveBodyFamilyId holding a
            // non-empty Guid. A missing or null value, a value that fails the Guid cast, or a
            // query error each give null.
            if (!part.PropertyNames.Contains(HelperUtils.ValveBodyFamilyId))
                return null;

            try
            {
                Guid valveBodyFamilyId = Guid.Empty;
                if (part[HelperUtils.ValveBodyFamilyId] == null) return null;//this part does NOT have ValveActuatorMapping

                valveBodyFamilyId = (Guid)part[HelperUtils.ValveBodyFamilyId];
                if (valveBodyFamilyId.Equals(Guid.Empty))
                    return null;

                return m_PartsRepository.SelectValveActuatorMapEntries(valveBodyFamilyId);
            }
            catch {}

            return null;
        }

        // Sometimes the cell editor submits its edited text such that the cell contents does not
        // represent wheat the user typed. This is a workaround per MS KB 946053
        private void SubmitCurrentEditingCell(DataGridView dataGridView)
        {
            if (dataGridView == null)
                return;

            DataGridViewCell dataGridViewCell = dataGridView.CurrentCell;
            if (dataGridViewCell == null)
                return;

            bool b = dataGridViewCell.IsInEditMode;
            if (b == true)
                dataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
        #endregion

        #region Save
        /// <summary>
        /// Writes edited cells back to the row parts, then in spec mode adds or removes each part
        /// according to its do-not-include box. Nothing happens with no rows, or when no change
        /// remains after any open edit is committed. AutoAccept is off for the whole save and is
        /// restored on both the success and the failure path.
        /// </summary>
        public void Save()
        {
            if (gridView.Rows.Count <= 0)
                return;

            SubmitCurrentEditingCell(gridView);

            if (m_bModified == false)
                return;

            bool bBak_AutoAccept = m_PartsRepository.AutoAccept;
            m_PartsRepository.AutoAccept = false;

            // The step size is 100 divided by the row count in integer math; example: 4 rows give
            // steps of 25, and 3 rows give steps of 33.
            var progressdialog = new ProgressDialog(ref m_SnCManager, 100 / gridView.Rows.Count);
            progressdialog.Owner = m_SnCManager.MainWindow;
            progressdialog.SetMainOperationText(Properties.Resources.IDS_PROGRESS_SAVINGPARTPROPERTIES);
            progressdialog.Show();

            try
            {
                #region save properties changed
                for (var i = 0; i < gridView.Rows.Count; i++)
                {
                    progressdialog.ProgressStep();
                    Part part = gridView.Rows[i].Tag as Part;
                    if (part == null)
                        continue;

                    if (part.PropertyNames.Contains(HelperUtils.PartSizeLongDesc))
                        progressdialog.SetSubOperationText(Properties.Resources.IDS_PROGRESS_NOWSAVING + part[HelperUtils.PartSizeLongDesc]?.ToString());

                    PartNonGeneralPropertiesKeyValueCollection propCollection = new PartNonGeneralPropertiesKeyValueCollection(part);

                    bool bOperatorUpdated = false;//this field indicates ifthe ActuatorAssignment is assigned by the Editpartslist, This field is used to determine
                    //to assign a specific size or only updating the longdesp for the specsheetrow

                    int index = 0;
                    // In this view column 0 is the do-not-include box and holds no property.
                    if (m_bIsSpecCase && !m_FamilySelected)
                    {
                        index = 1;
                    }

                    for (int j = index; j < gridView.Columns.Count; j++)
                    {
                        try
                        {
                            if (gridView.Columns[j].Tag == null)
                                continue;

                            DataGridViewCell cell = gridView[j, i];
                            // Read-only cells are never written, so catalog rows in spec mode and
                            // the Size and PortName columns keep their values.
                            if (cell.ReadOnly == true)
                                continue;

                            PartPortProperty ppp = gridView.Columns[j].Tag as PartPortProperty;
                            if (ppp == null)
                                continue;

                            // Once the operator changes in a row, the height and width columns
                            // after it in that row are skipped, because bOperatorUpdated is shared
                            // across the row.
                            if ((ppp.Name == HelperUtils.DefaultOperator || ppp.Name == "ActuatorHeight" || ppp.Name == "ActuatorWidth")//spec sheet editor contains mulitiple columns for Operater assignment
                                && m_bIsSpecCase)
                            {
                                SaveActuatorProperties(ref bOperatorUpdated, part, ppp, cell);
                                continue;
                            }

                            object obj = gridView[j, i].Value;
                            if (obj == null)
                                obj = "";

                            // The cell holds the Metric or English unit name, which is mapped back
                            // to mm or in before writing.
                            if (ppp.Name == HelperUtils.NominalUnit)
                                obj = SwitchNominalUnitValue(obj);

                            if (String.IsNullOrEmpty(ppp.PortName)) //not a port property
                            {
                                if (part.PropertyNames.Contains(ppp.Name))
                                    part[ppp.Name] = obj;

                                // Geometry parameters are staged in the collection and written
                                // together by Update once the row is done.
                                if (propCollection.Geometries.Keys.Contains(ppp.Name))
                                    propCollection.UpdateGeometryParam(ppp.Name, obj);
                            }
                            else //port property.
                            {
                                // Port values are compared as strings and left alone when
                                // unchanged. A changed value on a non-principal port also gets a
                                // new SizeRecordId Guid; untouched ports keep theirs.
                                Port port = part.Ports[ppp.PortName];
                                object original = port[ppp.Name];
                                if (original == System.DBNull.Value && obj == System.DBNull.Value)
                                    continue;

                                IComparable orig = original.ToString();                               
                                IComparable comp = obj.ToString();

                                if (orig != null && comp != null && orig.CompareTo(comp) == 0)
                                    continue;

                                port[ppp.Name] = obj;
                                if (port.IsPrincipalPort == false) //if this is not a principal port, we want to re-assign a new OverrideDefaultSizeId                                       
                                {
                                    port["SizeRecordId"] = Guid.NewGuid();
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            /* some parts may be missing some properties... */
                        }
                    }

                    // Writes this part's staged geometry parameter changes.
                    propCollection.Update();  

                    //now we need to check if the part being edited is supposed to be added to/removed from the spec
                    if (m_bIsSpecCase && !m_FamilySelected)
                    {
                        // Unchecked and missing from the spec: the part is added with the actuator
                        // found from its body, under the family id and the referenced catalog's
                        // file name (empty when there is none). Checked and present: it is
                        // removed. Any other case leaves the spec as it was.
                        if ((bool)gridView[0, i].Value == false)
                        {
                            if (Helper.DoesPartExistInSpec(m_SpecFileObject.PipePartSpecification, m_PartFamilyId, part) == false)
                            {
                                Part actuatorPart = Helper.GetValveActuatorPartFromBody(part);

                                PartTransferData ptd = new PartTransferData(part, actuatorPart, true);

                                System.Collections.ArrayList transferDataCollection = new System.Collections.ArrayList();
                                transferDataCollection.Add(ptd);

                                string catalogname = string.Empty;
                                if (m_ReferencedCFO != null)
                                    catalogname = m_ReferencedCFO.FileName;

                                Helper.AddCatalogPartsToSpec(ref m_SpecFileObject, transferDataCollection, null, catalogname, m_PartFamilyId);
                            }
                        }
                        else
                        {
                            if (Helper.DoesPartExistInSpec(m_SpecFileObject.PipePartSpecification, m_PartFamilyId, part))
                            {
                                var partsToRemove = new System.Collections.Generic.List<Part>();
                                partsToRemove.Add(part);
                                Helper.RemovePartsFromSpec(ref m_SpecFileObject, partsToRemove);
                            }
                        }
                    }
                }
                #endregion
            }
            catch (System.Exception e)
            {
                progressdialog.ProgressStepComplete();
                m_PartsRepository.AutoAccept = bBak_AutoAccept;
                // The rows saved before the failure stay in the file, which is marked modified,
                // and the user is told that the save stopped.
                SetModified(true);
                System.Windows.MessageBox.Show(e.Message);

                m_bModified = false;
                return;
            }

            // Success path: restore AutoAccept, mark the file modified and clear the local flag,
            // so a second Save without new edits does nothing.
            m_PartsRepository.AutoAccept = bBak_AutoAccept;
            SetModified(true);
            progressdialog.ProgressStepComplete();
            m_bModified = false;
        }

        /// <summary>
        /// Converts both ways between stored unit text and unit names. mm (exact case) and in (any
        /// case) become the Metric and English names, those names become mm and in, and anything
        /// else comes back unchanged. Example: IN gives the English name, while MM comes back as
        /// MM.
        /// </summary>
        private string SwitchNominalUnitValue(object value)
        {
            string ss = value.SafeToString();
            if (String.Compare(ss, "mm", false) == 0)
                return PartsRepository.Units.Metric.ToString();
            if (String.Compare(ss, "in", true) == 0)
                return PartsRepository.Units.English.ToString();
            if (String.Compare(ss, PartsRepository.Units.Metric.ToString(), false) == 0)
                return "mm";
            if (String.Compare(ss, PartsRepository.Units.English.ToString(), true) == 0)
                return "in";
            return ss;
        }

        #region valve operator

        /// <summary>
        /// Handles one row's spec-mode actuator columns. For height or width, a value that differs
        /// ignoring case, with no operator applied yet, is stored and the valve's long description
        /// is rebuilt. For DefaultOperator, a description that differs from the current actuator's
        /// is matched against the map entries covering the part's diameter. The matching actuator
        /// is applied with the body size and bOperatorUpdated is set.
        /// </summary>
        private void SaveActuatorProperties(ref bool bOperatorUpdated, Part part, PartPortProperty PPP, DataGridViewCell Cell)
        {
            //query for actuator part
            var actuatorpart = m_PartsRepository.FindPart(part[HelperUtils.ActuatorPartSizeId].ToString());

            if (PPP.Name == "ActuatorHeight" || PPP.Name == "ActuatorWidth")//using the height and width to set part's height/width and lognDesc
            {
                if (String.Compare(part[PPP.Name].ToString(), Cell.Value.ToString(), true) == 0)
                    return;

                if (bOperatorUpdated)
                    return;

                // Only non-port actuator values are written to the part; the description below is
                // still rebuilt from the part's stored type, width and height.
                if (String.IsNullOrEmpty(PPP.PortName))
                    part[PPP.Name] = Cell.Value;

                Part valveBodySize = null;
                if (m_ReferencedCFO != null)
                {
                    var result = m_ReferencedCFO.PartsRepository.SelectPartByFamilyGuidNominalDiameter(HelperUtils.ValveBody,
                        part[HelperUtils.ValveBodyFamilyId].ToString(), part.NominalDiameter);
                    if (result != null)
                        valveBodySize = result.NextPart();
                }
                // The valve body size must exist in the referenced catalog for the body family and
                // nominal diameter; otherwise the description is left as it was.
                if (valveBodySize != null)
                    PipePartSpecification.UpdateValveLongDesc(part, System.Convert.ToString(valveBodySize["PartSizeLongDesc"]),
                        System.Convert.ToString(part["ActuatorType"]), System.Convert.ToString(part["ActuatorWidth"]), System.Convert.ToString(part["ActuatorHeight"]));
                return;
            }

            DataGridViewComboBoxCell DGVCC = Cell as DataGridViewComboBoxCell;
            if (DGVCC == null)
                return;

            if (DGVCC.Value == null) 
                return; //if gridview cell value is null. do not save

            // Picking the actuator that is already assigned changes nothing.
            if (actuatorpart[HelperUtils.PartSizeLongDesc].ToString() == DGVCC.Value.ToString())
                return;

            var valveActuatorMapEntries = GetValveActuatorMapEntries(part);
            if (valveActuatorMapEntries == null)
                return;

            foreach (ValveActuatorMapEntry entry in valveActuatorMapEntries)
            {
                if (part.NominalDiameter.CompareTo(entry.NdFrom) >= 0 && part.NominalDiameter.CompareTo(entry.NdTo) <= 0)
                {
                    // Only the entry whose actuator's long description equals the chosen text is
                    // applied, and the loop stops at the first such match.
                    Part actuatorNew = m_PartsRepository.FindPart(entry.ActuatorSizeRecordId);
                    if (actuatorNew[HelperUtils.PartSizeLongDesc].ToString() == DGVCC.Value.ToString())
                    {
                        Part valveBodySize = null;
                        if (m_ReferencedCFO != null)
                        {
                            valveBodySize = m_ReferencedCFO.PartsRepository.SelectPartByFamilyGuidNominalDiameter(HelperUtils.ValveBody,
                                part[HelperUtils.ValveBodyFamilyId].ToString(), part.NominalDiameter)
                                .NextPart();
                        }
                        Autodesk.ZenlaTro.PartsRepository.Specification.PipePartSpecification.SetActuatorProperties(part, actuatorNew, valveBodySize);
                        bOperatorUpdated = true;
                        return;
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
