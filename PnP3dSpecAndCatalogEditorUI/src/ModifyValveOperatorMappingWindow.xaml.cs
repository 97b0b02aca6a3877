/*
 * Lets the user choose, for each valve size of the current spec, which actuator type and geometry
 * it uses, and writes those choices back into the spec's parts repository. The tree lists valve
 * types filtered out of the Valve table, each with its families. Picking a type shows combined
 * rows for the sizes common to all its families, and picking a family shows that family's own
 * rows. Edits land in m_ValveActuatorRecordTable, which is bound to a WinForms grid; CollectData
 * moves them into the per-family cache m_FamilyMappingdic, and SaveToSpecDB turns every changed
 * cached row into a new actuator part, valve field updates and ValveActuatorMap range entries
 * inside one edit batch. CollectData has to run before the grid table is cleared or the spec is
 * switched, and the saves depend on AcceptChanges having marked freshly loaded rows Unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Forms;

using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;

using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class ModifyValveOperatorMappingWindow : Window
    {
        /// <summary>
        /// Data source of the size grid, with six string columns in a fixed order: valve part guid
        /// (or GROUP for a combined row), size display text, geometry definition string, actuator
        /// type, repository name and actuator family guid. Every Rows.Add array in this class
        /// follows that order. Grid row indexes are used directly as row indexes into this table.
        /// </summary>
        private DataTable m_ValveActuatorRecordTable = null;
        /// <summary>
        /// Written into the repository column of rows whose actuator was picked from the actuator
        /// catalog. UpdatePreview and SaveToSpecDB test for this value, and SaveToSpecDB also
        /// stores it as the CatalogId of block actuators.
        /// </summary>
        private const string ActuaotrCatalogName = "Actuator Catalog";
        /// <summary>
        /// The actuator catalog, opened by EditBtn_Click on first use and reused by later edits.
        /// OnClosing closes it when the window closes.
        /// </summary>
        private PipePartCatalog cat = null;
        /// <summary>
        /// Matches the six columns that InitializeSizeRecordTable adds to the grid, counting the
        /// hidden ones; IsOnlyRowSelection divides the selected cell count by it.
        /// </summary>
        private const int CellNum_SingleRow = 6;

        #region Private variables
        private SpecFileObject m_CurrentSpecDB = null;
        private PnP3dContentAdapter m_p3d_adapter = null;
        private PnP3dContentAdapter m_blk_adapter = null;
        private OperatorSetting m_operatorSetting;
        /// <summary>
        /// Height and width text per valve part guid, filled by UpdateParameterSizes and
        /// TBx_MouseLeave and read by UpdateValveForActuatorChange during a save. For combined type
        /// rows the key is the GROUP marker, so every combined row shares one entry.
        /// </summary>
        private Dictionary<string, ActuatorHeightWidth> m_actuators = new Dictionary<string, ActuatorHeightWidth>();
        /// <summary>
        /// Family guid of the selected family node. It is only meaningful while CurrentSelectMode
        /// is eFamily, and CollectData uses it as the cache key.
        /// </summary>
        private string m_CurrentPartFamilyGuid;
        /// <summary>
        /// Guids of the families under the selected type node; CollectData merges the combined rows
        /// into each of them.
        /// </summary>
        private List<string> m_CurrentFamilyList;
        private SelectMode m_CurrentSelectMode = SelectMode.eNone;
        /// <summary>
        /// Snapshot of the grid table taken by the tree's Copy menu. While it is null the tree's
        /// Paste menu stays disabled.
        /// </summary>
        private DataTable m_copySource = null;
        /// <summary>
        /// Text of a single grid cell, taken by the row menu's Copy item and written back by its
        /// Paste item.
        /// </summary>
        private string m_width_height_copy = null;
        /// <summary>
        /// Actuator values that SizeRecordGridView_RowPaste writes into each fully selected row;
        /// the row Paste menu item is enabled only while this is not null.
        /// </summary>
        private SizeRowMappingInfo m_row_copy = null;

        /// <summary>
        /// The single context menu shared by every tree node, created by GetContextMenu.
        /// </summary>
        private ContextMenu m_treeContextMenu = null;
        /// <summary>
        /// Cache of size tables keyed by valve family guid. SaveToSpecDB writes only the rows whose
        /// RowState is not Unchanged, and it empties the cache afterwards; a spec switch empties it
        /// as well.
        /// </summary>
        private Dictionary<string, VavleFamilyMappingInfo> m_FamilyMappingdic = new Dictionary<string, VavleFamilyMappingInfo>();
        /// <summary>
        /// Copy and paste strip for whole grid rows, shown by SizeRecordGridView_MouseDown.
        /// </summary>
        private ContextMenuStrip m_RowContextMenu = null;

        #endregion

        /// <summary>
        /// Compares parts by nominal value only. SaveToSpecDB passes it to Except to drop every
        /// valve that has the edited valve's size.
        /// </summary>
        internal class PartNominalDiameterComparer : IEqualityComparer<Part>
        {
            public bool Equals(Part x, Part y)
            {
                // Parts are equal when their nominal values match, but the hash comes from the
                // part guid, so a hashed lookup can treat equal sizes as different.
                return x.NominalDiameter.Value == y.NominalDiameter.Value;
            }

            public int GetHashCode(Part obj)
            {
                return obj.PartGuid.GetHashCode();
            }
        }

        #region Parametric Grid

        /// <summary>
        /// One row's actuator values, in the form that SizeRecordGridView_RowPaste reads them.
        /// </summary>
        private class SizeRowMappingInfo
        {
            public string Height { get; set; }
            public string Width { get; set; }
            public string Operator { get; set; }
            public string FromRepository { get; set; }
            public string ActuatorFamilyGuid { get; set; }
            public string Definition { get; set; }
        }
        #endregion

        /// <summary>
        /// Height and width text for one valve; either one may be null when only the other was set.
        /// </summary>
        private class ActuatorHeightWidth
        {
            public string Height
            {
                get;
                set;
            }
            public string Width
            {
                get;
                set;
            }
        }

        #region Construction
        public ModifyValveOperatorMappingWindow(SpecFileObject specFileObject)
        {
            // CurrentSpec is set before InitializeComponent, because the combo box and tree are
            // filled from it during start-up.
            CurrentSpec = specFileObject;

            // InitializeComponent has to come before ExternalInitialize, because that method
            // touches the named controls SizeRecordGridView, ValveTypeTreeView and SpecComboBox.
            InitializeComponent();
            ExternalInitialize();
        }
        /// <summary>
        /// Runs in this order so the grid table exists before the tree is filled, since a tree
        /// selection writes rows into m_ValveActuatorRecordTable. The combo box comes last, and the
        /// SelectedIndex it sets there is ignored by the handler's IsLoaded check.
        /// </summary>
        private void ExternalInitialize()
        {
            Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
            GetOperatorSetting();
            InitializeSizeRecordTable();
            InitializeValveTypeTreeView();
            InitSpecComboBox();

        }
        #endregion

        #region Public properties

        /// <summary>
        /// Assigning the object that is already current does nothing, so BeCurrentSpecSaved keeps
        /// its value.
        /// </summary>
        public SpecFileObject CurrentSpec
        {
            get { return m_CurrentSpecDB; }
            set
            {
                if (value != m_CurrentSpecDB)
                {
                    m_CurrentSpecDB = value;
                    // Setting a new spec marks it as saved, so switching specs does not write the
                    // new one at once.
                    BeCurrentSpecSaved = true;
                }
            }
        }

        /// <summary>
        /// Set to false by grid cell changes and by EditBtn_Click, and set to true by SaveToSpecDB
        /// and by assigning a new spec. SpecComboBox_SelectionChanged saves first when it is false.
        /// </summary>
        public bool BeCurrentSpecSaved{get; set;}
        /// <summary>
        /// Bound to OperatorPreviewImage.Source. The property raises no change notification, so
        /// UpdatePreviewImage and UpdatePreviewImageNull push the binding by hand after each
        /// assignment.
        /// </summary>
        public BitmapSource OperatorPreview { get; set; }
        public BitmapSource ValvePreview { get; set; }

        /// <summary>
        /// Called by UpdatePreviewImage with a part's geometry domain. When
        /// findAdapterByContentDomain gives null, the field stays null and the lookup runs again on
        /// the next call.
        /// </summary>
        private PnP3dContentAdapter GetContentAdapter(string domain)
        {
            if (string.IsNullOrEmpty(domain))
            {
                return null;
            }
            PnP3dContentManager pm = PnP3dContentManager.getContentManager();
            // One adapter per domain is cached; an empty or unknown domain gives null.
            if (domain == "P3D")
            {
                if (m_p3d_adapter == null)
                {
                    m_p3d_adapter = pm.findAdapterByContentDomain(domain);
                }
                return m_p3d_adapter;
            }
            else if (domain == "BLK")
            {
                if (m_blk_adapter == null)
                {
                    m_blk_adapter = pm.findAdapterByContentDomain(domain);
                }
                return m_blk_adapter;
            }

            return null;
        }


        #endregion


        #region Private Methods

        private void GetOperatorSetting()
        {
            // Loaded once at start-up from OperatorSetting.LoadFromXml with a null argument.
            this.m_operatorSetting = OperatorSetting.LoadFromXml(null);
        }

        public string CurrentPartFamilyGuid
        {
            get { return m_CurrentPartFamilyGuid; }
            set { m_CurrentPartFamilyGuid = value; }
        }

        public List<string> CurrentFamilyList
        {
            get { return m_CurrentFamilyList; }
            set { m_CurrentFamilyList = value; }
        }

        /// <summary>
        /// eNone between selections, eGroup while a type node is shown and eFamily while a family
        /// node is shown; CollectData decides where the grid rows belong from this value.
        /// </summary>
        public SelectMode CurrentSelectMode
        {
            get { return m_CurrentSelectMode; }
            set { m_CurrentSelectMode = value; }
        }

        /// <summary>
        /// Adds one item for each spec in SpecFileCollection.SpecFileDictionary, showing the spec's
        /// display text. The file name goes into the tooltip, because SpecComboBox_SelectionChanged
        /// later reads it back as the key for GetSpecFileObject.
        /// </summary>
        private void InitSpecComboBox()
        {
            foreach (var item in SpecFileCollection.SpecFileDictionary)
            {
                SpecFileObject specDBInfo = item.Value;

                System.Windows.Controls.ComboBoxItem cbItem = new System.Windows.Controls.ComboBoxItem();
                cbItem.Content = specDBInfo.ToString();
                cbItem.ToolTip = specDBInfo.FileName;
                int index = SpecComboBox.Items.Add(cbItem);

                // The match is by object reference, so only the instance that was passed to the
                // constructor gets selected.
                if (specDBInfo == CurrentSpec)
                {
                    SpecComboBox.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Switching specs runs in a fixed order: pending edits are collected, then saved to the
        /// old spec if needed, then the cache and grid are reset and the tree is rebuilt from the
        /// new spec.
        /// </summary>
        private void SpecComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox comboBox = sender as System.Windows.Controls.ComboBox;

            // Selection changes that happen before the combo box is loaded, such as setting
            // SelectedIndex during InitSpecComboBox, are ignored.
            if (!comboBox.IsLoaded)
            {
                return;
            }

            System.Windows.Controls.ComboBoxItem selectedItem = comboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;
            if (selectedItem == null)
            {
                return;
            }

            // Pending edits are collected and written to the spec that is still current before the
            // new spec is loaded.
            CollectData();

            if (!BeCurrentSpecSaved)
            {
                SaveToSpecDB();
            }

           
            // The tooltip always holds the spec's file name, as set in InitSpecComboBox.
            string toolTip = selectedItem.ToolTip.ToString();
            // Specs are compared by file name from the item tooltip; reselecting the current spec
            // keeps the tree and the cache.
            if (string.Compare(toolTip, CurrentSpec.FileName) != 0)
            {
                // The preview, the cache and the grid rows all belong to the old spec, so they are
                // emptied before CurrentSpec changes.
                UpdatePreviewImage(null);
                m_FamilyMappingdic.Clear();
                m_ValveActuatorRecordTable.Rows.Clear();

                SpecFileObject newSpecDBInfo = SpecFileCollection.GetSpecFileObject(toolTip);
                CurrentSpec = newSpecDBInfo;
                // Rebuilding the tree empties it, so no node stays selected from the old spec.
                InitializeValveTypeTreeView();
            }

        }

        private void TreeViewItem_RequestBringIntoView(object sender, System.Windows.RequestBringIntoViewEventArgs e)
        {
            // Handling this stops the tree from scrolling sideways whenever an item is selected.
            e.Handled = true;
        }

        /// <summary>
        /// Type nodes carry the OperatorHelperUtils.TYPE tag and family nodes carry their family
        /// guid, and ValveTypeTreeView_SelectedItemChanged tells them apart by this tag. A type is
        /// added even when none of its families pass FetchValveFamilies, in which case its node has
        /// no children.
        /// </summary>
        private void InitializeValveTypeTreeView()
        {
            ValveTypeTreeView.Items.Clear();

            // Only valve types that FetchValveTypes keeps are listed.
            StringCollection types = FetchValveTypes(CurrentSpec.PartsRepository);
            foreach (string valveType in types)
            {
                TreeViewItem treeViewItem = new TreeViewItem();
                treeViewItem.Header = valveType;
                treeViewItem.Tag = OperatorHelperUtils.TYPE;
                treeViewItem.ContextMenu = GetContextMenu();
                ValveTypeTreeView.Items.Add(treeViewItem);

                // The dictionary key, the family guid, becomes the child node's tag, and its
                // value, the family description, becomes the header.
                Dictionary<string, string> families = FetchValveFamilies(CurrentSpec.PartsRepository, valveType);
                foreach (KeyValuePair<string, string> family in families)
                {
                    TreeViewItem childItem = new TreeViewItem();
                    childItem.Header = family.Value;
                    childItem.Tag = family.Key;
                    childItem.ContextMenu = GetContextMenu();
                    treeViewItem.Items.Add(childItem);
                }

                // Type nodes start expanded, so every family is visible once the tree is built.
                treeViewItem.IsExpanded = true;
            }
        }

        /// <summary>
        /// A right-click selects the node under the pointer before the shared menu opens, so Copy
        /// and Paste act on that node. Selecting it also reloads the grid through
        /// SelectedItemChanged.
        /// </summary>
        private void ValveTypeTreeView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = e.Source as TreeViewItem;
            if (treeViewItem != null && e.RightButton == MouseButtonState.Pressed)
            {
                treeViewItem.IsSelected = true;

                // PasteMenu can be found by name only after GetContextMenu has registered it,
                // which happens when the tree is first built.
                MenuItem pasteMenu = FindName("PasteMenu") as MenuItem;
                if (pasteMenu != null)
                {
                    // Paste is enabled only after a Copy has filled m_copySource.
                    pasteMenu.IsEnabled = m_copySource != null;
                }
            }
        }

        private ContextMenu GetContextMenu()
        {
            // One context menu is shared by every tree item; RegisterName would throw if these
            // names were registered a second time.
            if (m_treeContextMenu == null)
            {
                m_treeContextMenu = new ContextMenu();

                MenuItem copyMenu = new MenuItem();
                // The copy item copies the whole grid table, as copyMenu_Click shows.
                copyMenu.Header = Properties.Resources.IDS_MVOW_GROUP_COPY_MENU;
                copyMenu.Click += copyMenu_Click;

                RegisterName("CopyMenu", copyMenu);
                m_treeContextMenu.Items.Add(copyMenu);

                MenuItem pasteMenu = new MenuItem();
                pasteMenu.Header = Properties.Resources.IDS_MVOW_GROUP_PASTE_MENU;
                pasteMenu.Click += pasteMenu_Click;
                // Paste starts disabled; ValveTypeTreeView_MouseDown enables it once a copy
                // exists.
                pasteMenu.IsEnabled = false;

                RegisterName("PasteMenu", pasteMenu);
                m_treeContextMenu.Items.Add(pasteMenu);
            }

            return m_treeContextMenu;
        }

        /// <summary>
        /// Copies the mapping shown for the selected type or family, so that it can be pasted on another one by size.
        /// </summary>
        private void copyMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!(ValveTypeTreeView.SelectedItem is TreeViewItem))
                return;

            // DataTable.Copy copies both structure and rows, so later grid edits leave the
            // snapshot as it was. For a type node the snapshot holds GROUP rows that may contain
            // VARIES.
            m_copySource = m_ValveActuatorRecordTable.Copy();
        }

        /// <summary>
        /// Takes the grid's edits into the family cache: the edited rows of a type into each of its families, the
        /// table of a family as it stands (with its row states, so that SaveToSpecDB writes only the edited rows).
        /// </summary>
        private void CollectData()
        {
            // EndEdit commits any cell still in edit mode into the bound table before the rows are
            // read.
            SizeRecordGridView.EndEdit();
            if (CurrentSelectMode == SelectMode.eGroup && CurrentFamilyList != null)
            {
                foreach (string familyGuid in CurrentFamilyList)
                {
                    // Each family receives the same combined rows, matched by size text inside
                    // TranslateGroupTableToFamilyTableInfo.
                    TranslateGroupTableToFamilyTableInfo(familyGuid, m_ValveActuatorRecordTable);
                }
            }
            else if (CurrentSelectMode == SelectMode.eFamily && !string.IsNullOrEmpty(CurrentPartFamilyGuid))
            {
                VavleFamilyMappingInfo info;
                if (!m_FamilyMappingdic.TryGetValue(CurrentPartFamilyGuid, out info))
                {
                    info = new VavleFamilyMappingInfo(CurrentPartFamilyGuid);
                    m_FamilyMappingdic.Add(CurrentPartFamilyGuid, info);
                }
                // Replacing the cached table is enough here, because the grid was filled from that
                // same cached table or from the repository when the family was selected.
                info.SizeMappingTable = m_ValveActuatorRecordTable.Copy();
            }
        }

        /// <summary>
        /// Opens the actuator shapes of the actuator catalog; the one picked becomes the operator of the selected sizes.
        /// </summary>
        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected there is no row to change, so the catalog is not opened.
            if (SizeRecordGridView.SelectedCells.Count < 1)
            {
                return;
            }

            if (cat == null)
            {
                // The catalog is opened once and kept in cat for later edits.
                cat = HelperUtils.GetActuatorCatalog();
            }

            CustomizeValveOperatorWindow dlg = new CustomizeValveOperatorWindow(cat);
            dlg.Owner = this;
            // Cancelling the dialog leaves every row unchanged.
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            Part actuator = dlg.GetSelectedActuator();
            if (actuator == null)
            {
                return;
            }

            // The set turns many selected cells of one row into a single index; for example, cells
            // in columns 1 and 3 of row 4 give the set {4}.
            HashSet<int> rows = new HashSet<int>();
            foreach (System.Windows.Forms.DataGridViewCell cell in SizeRecordGridView.SelectedCells)
            {
                rows.Add(cell.RowIndex);
            }

            foreach (int index in rows)
            {
                DataRow row = m_ValveActuatorRecordTable.Rows[index];
                row[OperatorHelperUtils.ActuatorTypeColName] = actuator[HelperUtils.ActuatorType].ToString();
                row[OperatorHelperUtils.ActuatorGeometryDefinition] = actuator[HelperUtils.ContentGeometryParamDefinition].ToString();
                // The catalog name in the repository column makes UpdatePreview read this actuator
                // from the catalog by family guid, and makes SaveToSpecDB mark block actuators
                // with the catalog id.
                row[OperatorHelperUtils.RepositoryColName] = ActuaotrCatalogName;
                row[OperatorHelperUtils.ActuatorFamilyGuidColName] = actuator.PartFamilyID;
            }

            // The rows were written through the table, so the unsaved flag is set here. The
            // preview and the parametric editor are then rebuilt for the actuator that is now
            // shown.
            BeCurrentSpecSaved = false;
            Part part = UpdatePreview(SizeRecordGridView);
            UpdateParameterSizes(part);
        }

        private void pasteMenu_Click(object sender, RoutedEventArgs e)
        {
            if(!(ValveTypeTreeView.SelectedItem is TreeViewItem))
                return;

            // The grid shows whichever node the right-click selected, so the paste goes into that
            // node's rows. The Boolean result is not used.
            ModifyDataTable(m_ValveActuatorRecordTable);
            UpdatePreview(SizeRecordGridView);
        }

        /// <summary>
        /// Returns false only when nothing has been copied. Each copied row overwrites the four
        /// actuator columns of every target row with the same size. For example, a copied row of
        /// size 100 with type Gear and repository VARIES gives the target row of size 100 the type
        /// Gear and keeps its own repository.
        /// </summary>
        private bool ModifyDataTable(DataTable dt)
        {
            if (m_copySource == null)
            {
                return false;
            }

            foreach (DataRow item in m_copySource.Rows)
            {
                // Rows are matched by their size text in a DataTable filter expression; a size
                // containing a quote would break the filter.
                string filter = string.Format("size='{0}'", item[HelperUtils.Size]);
                DataRow[] rows = dt.Select(filter);
                foreach (DataRow row in rows)
                {
                    // VARIES in the copied source means the source families disagreed, so that
                    // column is left as it is in the target.
                    if ((string)item[OperatorHelperUtils.ActuatorGeometryDefinition] != OperatorHelperUtils.VARIES)
                    {
                        // Writing to the target rows marks them Modified, so CollectData and
                        // SaveToSpecDB treat the pasted rows as edits.
                        row[OperatorHelperUtils.ActuatorGeometryDefinition] = item[OperatorHelperUtils.ActuatorGeometryDefinition];
                    }
                    if ((string)item[OperatorHelperUtils.ActuatorTypeColName] != OperatorHelperUtils.VARIES)
                    {
                        row[OperatorHelperUtils.ActuatorTypeColName] = item[OperatorHelperUtils.ActuatorTypeColName];
                    }
                    if ((string)item[OperatorHelperUtils.RepositoryColName] != OperatorHelperUtils.VARIES)
                    {
                        row[OperatorHelperUtils.RepositoryColName] = item[OperatorHelperUtils.RepositoryColName];
                    }
                    if ((string)item[OperatorHelperUtils.ActuatorFamilyGuidColName] != OperatorHelperUtils.VARIES)
                    {
                        row[OperatorHelperUtils.ActuatorFamilyGuidColName] = item[OperatorHelperUtils.ActuatorFamilyGuidColName];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// On first use the family's table is built from the repository, added to the cache and
        /// accepted. The combined rows are then merged into it. Only the actuator type, repository
        /// and actuator family guid are merged; the definition column is not copied from the
        /// combined row.
        /// </summary>
        private void TranslateGroupTableToFamilyTableInfo(string familyGuid, DataTable groupTable)
        {
            DataTable infoTable = null;
            if (m_FamilyMappingdic.ContainsKey(familyGuid))
            {
                infoTable = m_FamilyMappingdic[familyGuid].SizeMappingTable;
            }
            else
            {
                // Clone copies columns only, so the family table has the same layout as the grid
                // table without its rows.
                infoTable = groupTable.Clone();//use this method to copy table struct
                VavleFamilyMappingInfo info = new VavleFamilyMappingInfo(familyGuid);

                Part part = null;
                // Every valve size of the family is read, but only valves with an
                // ActuatorPartSizeId get a row, so other sizes never receive a merged change.
                PartQueryResults results = CurrentSpec.PartsRepository.SelectPartsByFamilyGuid(HelperUtils.Valve, familyGuid);

                while ((part = results.NextPart()) != null)
                {
                    string valveBodySizeGuid = part.PartGuid;
                    NominalDiameter nd = part.NominalDiameter;
                    string size = nd.ToDisplayString(null);
                    string actuatorSizeGuid = part[HelperUtils.ActuatorPartSizeId].ToString();
                    if (!string.IsNullOrEmpty(actuatorSizeGuid))
                    {
                        Part actuatorSize = CurrentSpec.PartsRepository.FindPart(actuatorSizeGuid);
                        if (actuatorSize != null)
                        {
                            string actuatorType = actuatorSize[HelperUtils.ActuatorType].ToString();
                            string definition = actuatorSize[HelperUtils.ContentGeometryParamDefinition].ToString();
                            // The column order must follow m_ValveActuatorRecordTable: valve guid,
                            // size, definition, actuator type, repository, actuator family guid.
                            infoTable.Rows.Add(new object[] { valveBodySizeGuid, size, definition, actuatorType, CurrentSpec.PartsRepository.Name, actuatorSize.PartFamilyID });
                        }
                        else
                        {
                            // This row is used when a valve points to an actuator size that cannot
                            // be found.
                            infoTable.Rows.Add(new object[] { valveBodySizeGuid, size, "", "", "None", "" });   
                        }

                    }
                }

                info.SizeMappingTable = infoTable;
                m_FamilyMappingdic.Add(familyGuid, info);

                // This runs after the row is cached but before the merge, so the loaded rows count
                // as Unchanged and only the merged values below appear as Modified to
                // SaveToSpecDB.
                infoTable.AcceptChanges();
            }

            // Only group rows the user changed are merged into the family table, matched by size
            // text; a VARIES value leaves the family value as it was.
            foreach (DataRow groupRow in groupTable.Rows)
            {
                if (groupRow.RowState != DataRowState.Unchanged)
                {
                    string modifiedSize = groupRow[OperatorHelperUtils.SizeColName].ToString();
                    foreach (DataRow familyRow in infoTable.Rows)
                    {
                        string compareSize = familyRow[OperatorHelperUtils.SizeColName].ToString();
                        // Sizes are matched as exact text, and both sides come from
                        // ToDisplayString(null).
                        if (modifiedSize.Equals(compareSize))
                        {
                            string modifiedType = groupRow[OperatorHelperUtils.ActuatorTypeColName].ToString();
                            if (!modifiedType.Equals(OperatorHelperUtils.VARIES))
                            {
                                familyRow[OperatorHelperUtils.ActuatorTypeColName] = modifiedType;
                            }
                            string modifiedRepo = groupRow[OperatorHelperUtils.RepositoryColName].ToString();
                            if (!modifiedRepo.Equals(OperatorHelperUtils.VARIES))
                            {
                                familyRow[OperatorHelperUtils.RepositoryColName] = modifiedRepo;
                            }
                            string modifiedFamilyGuid = groupRow[OperatorHelperUtils.ActuatorFamilyGuidColName].ToString();
                            if (!modifiedFamilyGuid.Equals(OperatorHelperUtils.VARIES))
                            {
                                familyRow[OperatorHelperUtils.ActuatorFamilyGuidColName] = modifiedFamilyGuid;
                            }
                        }
                    }
                }

            }

            // For a family that was already cached this assigns the very table object that is
            // stored already.
            m_FamilyMappingdic[familyGuid].SizeMappingTable = infoTable;
        }

        /// <summary>
        /// Returns true as soon as a node's tag equals searchTag and selects it. A family guid
        /// matches only its own node, while the TYPE tag would match the first type node.
        /// </summary>
        private bool FindItemToSelect(ItemCollection items, string searchTag)
        {
            if (items == null || items.Count <= 0)
            {
                return false;
            }

            foreach (TreeViewItem item in items)
            {
                // The type nodes and family nodes are searched depth first by tag, and the first
                // match is selected.
                if (string.Compare(item.Tag.ToString(), searchTag) == 0)
                {
                    item.IsSelected = true;
                    return true;
                }

                ItemCollection cItems = item.Items;
                if (cItems != null && cItems.Count > 0)
                {
                    if (FindItemToSelect(cItems, searchTag))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Selects the given family in the tree and then makes the given size the current grid
        /// cell. It does nothing when the guid is empty, when no node has that tag, or when no
        /// shown row has that size. The row scan expects the selection to have reloaded the grid
        /// before it runs.
        /// </summary>
        public void SetSelectedPart(string familyGuid, string size)
        {
            ItemCollection rootItems = ValveTypeTreeView.Items;

            if (!string.IsNullOrEmpty(familyGuid))
            {
                if (FindItemToSelect(rootItems, familyGuid))
                {
                    foreach (System.Windows.Forms.DataGridViewRow row in SizeRecordGridView.Rows)
                    {
                        // Column 1 holds the display size, and it is matched as exact text.
                        if (string.Compare(row.Cells[1].Value.ToString(), size) == 0)
                        {//size
                            // The current cell's row is the one that UpdatePreview previews.
                            SizeRecordGridView.CurrentCell = row.Cells[1];
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid for the newly selected node. A type node gives one combined row per
        /// size that all its families share, and a family node gives its cached rows or fresh rows
        /// from the repository. Every loaded row is then accepted, so only later edits appear as
        /// changes.
        /// </summary>
        private void ValveTypeTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem selectedTreeViewItem = ValveTypeTreeView.SelectedItem as TreeViewItem;
            if (selectedTreeViewItem == null)
            {
                return;
            }

            //save all modified data   
            CollectData();

            // CollectData runs before the table is cleared, so edits from the previous selection
            // are saved into the family cache first.
            CurrentPartFamilyGuid = null;
            CurrentSelectMode = SelectMode.eNone;
            m_ValveActuatorRecordTable.Rows.Clear();
            selectedTreeViewItem.Focus();

            string selectContent = selectedTreeViewItem.Tag.ToString();
            // A type node's tag is the TYPE marker; any other tag is a family guid.
            if (string.Compare(selectContent, OperatorHelperUtils.TYPE) == 0)
            {//type   
                CurrentSelectMode = SelectMode.eGroup;

                // Holds the sizes found in every family of the type so far. For example, a family
                // with sizes 2, 3 and 4 followed by one with sizes 3, 4 and 6 leaves 3 and 4.
                List<NominalDiameter> comParts = null;
                List<string> selectedFamilyList = new List<string>();
                foreach (TreeViewItem familyItem in selectedTreeViewItem.Items)
                {
                    List<NominalDiameter> sizecontents = new List<NominalDiameter>();

                    // Family nodes without a guid take no part in the size intersection or in
                    // CurrentFamilyList.
                    if (string.IsNullOrEmpty(familyItem.Tag.ToString()))
                    {
                        continue; ;
                    }
                    string partFamilyGuid = familyItem.Tag.ToString();
                    selectedFamilyList.Add(partFamilyGuid);

                    Part part = null;
                    PartQueryResults results = CurrentSpec.PartsRepository.SelectPartsByFamilyGuid(HelperUtils.Valve, partFamilyGuid);
                    while ((part = results.NextPart()) != null)
                    {
                        string valveBodySizeGuid = part.PartGuid;
                        NominalDiameter nDiameter = part.NominalDiameter;

                        // Duplicates within one family are dropped by the equality of
                        // NominalDiameter itself.
                        if (!sizecontents.Contains(nDiameter))
                        {
                            sizecontents.Add(nDiameter);
                        }
                    }

                    // The first family seeds the size list; each later family removes sizes it
                    // does not have, so only sizes common to every family are shown for a type.
                    if (comParts == null)
                    {
                        comParts = new List<NominalDiameter>();
                        comParts.AddRange(sizecontents);
                    }
                    else
                    {
                        // The loop walks a copy because removing items from comParts while
                        // enumerating it would throw.
                        List<NominalDiameter> com = new List<NominalDiameter>();
                        com.AddRange(comParts);
                        foreach (NominalDiameter part1 in com)
                        {
                            if (!sizecontents.Contains(part1))
                            {
                                if (comParts.Contains(part1))
                                {
                                    comParts.Remove(part1);
                                }
                            }
                        }
                    }
                }

                // CollectData later merges the combined rows into every family in this list.
                CurrentFamilyList = selectedFamilyList;
                if (comParts != null)
                {
                    if (comParts != null)
                    {
                        foreach (NominalDiameter item in comParts)
                        {
                            // Each common size becomes one combined row, with its text taken from
                            // ToDisplayString(null) just like the family rows.
                            string size = item.ToDisplayString(null);
                            string operatorType = string.Empty;

                            string operatorRepo = null;
                            string fromFamily = null;
                            string definition = string.Empty;

                            // Each family adds its values for this size, taken from its cached
                            // table when the family has one and from the repository otherwise.
                            foreach (string partFamilyGuid in selectedFamilyList)
                            {
                                if (m_FamilyMappingdic.ContainsKey(partFamilyGuid))
                                {
                                    foreach (DataRow row in m_FamilyMappingdic[partFamilyGuid].SizeMappingTable.Rows)
                                    {
                                        string sizeToCompare = row[OperatorHelperUtils.SizeColName].ToString();
                                        if (size.Equals(sizeToCompare))
                                        {
                                            string operatorTypeToCompare = row[OperatorHelperUtils.ActuatorTypeColName].ToString();
                                            string definitionToCompare = row[OperatorHelperUtils.ActuatorGeometryDefinition].ToString();
                                            string feromTableToCompare = row[OperatorHelperUtils.RepositoryColName].ToString();
                                            string fromFamilyCompare = row[OperatorHelperUtils.ActuatorFamilyGuidColName].ToString();

                                            // If families disagree for a size, operator type,
                                            // repository and actuator family become VARIES, and
                                            // once set to VARIES they stay that way.
                                            if (string.IsNullOrEmpty(operatorType))
                                            {
                                                operatorType = operatorTypeToCompare;
                                            }
                                            else if (!operatorType.Equals(operatorTypeToCompare) && !operatorType.Equals(OperatorHelperUtils.VARIES))
                                            {
                                                if (!operatorType.Equals(operatorTypeToCompare))
                                                {
                                                    operatorType = OperatorHelperUtils.VARIES;
                                                }
                                            }

                                            // The definition is taken from the first family with a
                                            // value and is never marked VARIES.
                                            if (string.IsNullOrEmpty(definition))
                                            {
                                                definition = definitionToCompare;
                                            }

                                            if (operatorRepo == null)
                                            {
                                                operatorRepo = feromTableToCompare;
                                            }
                                            else if (!operatorRepo.Equals(feromTableToCompare) && !operatorRepo.Equals(OperatorHelperUtils.VARIES))
                                            {
                                                if (!operatorRepo.Equals(feromTableToCompare))
                                                {
                                                    operatorRepo = OperatorHelperUtils.VARIES;
                                                }
                                            }

                                            if (fromFamily == null)
                                            {
                                                fromFamily = fromFamilyCompare;
                                            }
                                            else if (!fromFamily.Equals(fromFamilyCompare) && !fromFamily.Equals(OperatorHelperUtils.VARIES))
                                            {
                                                if (!fromFamily.Equals(fromFamilyCompare))
                                                {
                                                    fromFamily = OperatorHelperUtils.VARIES;
                                                }
                                            }
                                        }
                                    }
                                    // Families already cached come from their edited table; the
                                    // rest are read straight from the repository, which gives type
                                    // and definition only.
                                    continue;
                                }

                                {
                                    // Here the type and definition are read from the valve parts
                                    // of this family and size themselves, and the repository and
                                    // actuator family columns are not filled from this path.
                                    PartQueryResults partSizes = CurrentSpec.PartsRepository.SelectPartByFamilyGuidNominalDiameter(HelperUtils.Valve, partFamilyGuid, item);

                                    Part partSize = null;
                                    while ((partSize = partSizes.NextPart()) != null)
                                    {
                                        string typeToCompare = partSize[HelperUtils.ActuatorType].ToString();
                                        string definitionToCompare = partSize[HelperUtils.ContentGeometryParamDefinition].ToString();

                                        if (string.IsNullOrEmpty(operatorType))
                                        {
                                            operatorType = typeToCompare;
                                        }
                                        else if (!operatorType.Equals(typeToCompare) && !operatorType.Equals(OperatorHelperUtils.VARIES))
                                        {
                                            if (!operatorType.Equals(typeToCompare))
                                            {
                                                operatorType = OperatorHelperUtils.VARIES;
                                            }
                                        }

                                        if (string.IsNullOrEmpty(definition))
                                        {
                                            definition = definitionToCompare;
                                        }
                                    }
                                }
                            }

                            // A null here means no cached family had a row for this size, so the
                            // cell is shown empty.
                            operatorRepo = (operatorRepo == null) ? string.Empty : operatorRepo;
                            fromFamily = (fromFamily == null) ? string.Empty : fromFamily;

                            // GROUP in the guid column marks a combined row; UpdatePreview uses it
                            // to pick an actuator by type and not by part.
                            m_ValveActuatorRecordTable.Rows.Add(new object[] { OperatorHelperUtils.GROUP, size, definition, operatorType, operatorRepo, fromFamily });   
                        }
                    }
                }
            }
            else
            {//family   
                // A family node was selected; its tag is the family guid.
                string  selectedFamily =selectContent;
                if (string.IsNullOrEmpty(selectedFamily))
                {
                    return;
                }

                CurrentPartFamilyGuid = selectedFamily;
                CurrentSelectMode = SelectMode.eFamily;

                if (m_FamilyMappingdic.ContainsKey(selectedFamily))
                {
                    foreach (DataRow row in m_FamilyMappingdic[selectedFamily].SizeMappingTable.Rows)
                    {
                        // ImportRow copies each cached row into the grid table, leaving the cached
                        // table itself untouched.
                        m_ValveActuatorRecordTable.ImportRow(row);
                    }
                }
                else
                {
                    // A family seen for the first time is read from the repository, and it enters
                    // the cache only when CollectData runs. Valves without an ActuatorPartSizeId
                    // get no row.
                    Part part = null;
                    PartQueryResults results = CurrentSpec.PartsRepository.SelectPartsByFamilyGuid(HelperUtils.Valve, selectedFamily);
                    while ((part = results.NextPart()) != null)
                    {
                        string valveBodySizeGuid = part.PartGuid;

                        #region Display Size
                        NominalDiameter nDiameter = part.NominalDiameter;
                        string Size = nDiameter.ToDisplayString(null);
                        #endregion

                        string operatorGuid = part[HelperUtils.ActuatorPartSizeId].ToString();
                        if (!string.IsNullOrEmpty(operatorGuid))
                        {
                            Part operatorPart = CurrentSpec.PartsRepository.FindPart(operatorGuid);

                            if (operatorPart != null)
                            {
                                string operatorType = operatorPart[HelperUtils.ActuatorType].ToString();
                                string actuatorGeometryDefinition = operatorPart[HelperUtils.ContentGeometryParamDefinition].ToString();
                                m_ValveActuatorRecordTable.Rows.Add(new object[] { valveBodySizeGuid, Size, actuatorGeometryDefinition, operatorType, CurrentSpec.PartsRepository.Name, operatorPart.PartFamilyID });
                            }
                            else
                            {
                                // In this row "None" goes into the actuator type column, while the
                                // row built for a group puts "None" under repository.
                                m_ValveActuatorRecordTable.Rows.Add(new object[] { valveBodySizeGuid, Size, "", "None", "", "" });
                            }
                        }
                    }
                }

            }

            // AcceptChanges marks the loaded rows Unchanged, so only later user edits look
            // modified to TranslateGroupTableToFamilyTableInfo and SaveToSpecDB.
            m_ValveActuatorRecordTable.AcceptChanges();

            // A type node with families shows the multiple-valves label, so its binding is
            // refreshed after each selection.
            UpdateMultiTextShow();
        }


        public static Part[] GetActuator(string valveBodyId, string nd, List<ValveActuatorMapEntry> actRes)
        {
            List<Part> actuators = new List<Part>();
            foreach (ValveActuatorMapEntry entry in actRes)
            {
                var min = entry.NdFrom.Value;
                var max = entry.NdTo.Value;
                // double.Parse uses the current culture and throws if nd is not a number.
                double sizeNd = double.Parse(nd);
                string operatorId = entry.ActuatorSizeRecordId.ToString();

                string id = string.Format("{0}_{1}", operatorId, nd);
            }

            return actuators.ToArray();
        }

        /// <summary>
        /// Returns the distinct ShortDescription values of the Valve table, leaving out any type
        /// whose lower-case name contains an entry of HelperUtils.ValveWithoutActuators. Entries
        /// are compared as they are, so an entry with capital letters never matches.
        /// </summary>
        public static StringCollection FetchValveTypes(Autodesk.ZenlaTro.PartsRepository.PartsRepository repository)
        {
            StringCollection valveTypes = new StringCollection();

            PnPTable table = repository.Database.Tables[HelperUtils.Valve];

            StringCollection columns = new StringCollection();
            columns.Add(HelperUtils.ShortDescription);
            DataTable notificationsDataTable = table.SelectDistinct(columns, string.Empty, null);

            foreach (DataRow row in notificationsDataTable.Rows)
            {
                // The query selects a single column, so the value is at index 0.
                string valveType = row[0].ToString();
                bool bFiler = false;
                foreach (string filter in HelperUtils.ValveWithoutActuators)
                {
                    // Types whose lower-case name contains any ValveWithoutActuators entry are
                    // left out of the tree.
                    if (valveType.ToLower().Contains(filter))
                    {
                        bFiler = true;
                        break;
                    }
                }
                if (!bFiler)
                {
                    valveTypes.Add(valveType);
                }
            }

            return valveTypes;
        }

        /// <summary>
        /// Returns a map from family guid to family long description for the valves of one type.
        /// The type is quoted with PnPDatabase.ToSQLLiteral before it goes into the filter.
        /// </summary>
        public static Dictionary<string, string> FetchValveFamilies(Autodesk.ZenlaTro.PartsRepository.PartsRepository repository, string valveType)
        {
            Dictionary<string, string> valveFamilies = new Dictionary<string, string>();

            PnPTable table = repository.Database.Tables[HelperUtils.Valve];

            StringCollection columns = new StringCollection();
            columns.Add(HelperUtils.PartFamilyId);
            columns.Add(HelperUtils.PartFamilyLongDesc);
            string filter = string.Format("{0}={1}", HelperUtils.ShortDescription, PnPDatabase.ToSQLLiteral(valveType));
            DataTable ValveFamilyDataTable = table.SelectDistinct(columns, filter, null);

            if (ValveFamilyDataTable != null)
            {
                foreach (DataRow row in ValveFamilyDataTable.Rows)
                {
                    // Each family guid is listed once, and only if HaveActuator is true for its
                    // description.
                    if (!valveFamilies.ContainsKey(row[0].ToString()))
                    {
                        // HaveActuator decides from the family description whether the family is
                        // shown at all.
                        if (HelperUtils.HaveActuator(HelperUtils.Valve, row[1].ToString()))
                        {
                            valveFamilies.Add(row[0].ToString(), row[1].ToString());
                        }
                    }

                }
            }

            return valveFamilies;
        }

        /// <summary>
        /// Returns the sizes from sizeFrom through sizeTo in ascending order. For example, sizes 6,
        /// 2, 4, 8 with a range of 3 to 6 sort to 2, 4, 6, 8 and give 4 and 6. When sizeFrom is
        /// greater than sizeTo the result is empty.
        /// </summary>
        public static List<NominalDiameter> GetSizeRangeItems(List<NominalDiameter> sizeList, NominalDiameter sizeFrom, NominalDiameter sizeTo)
        {
            List<NominalDiameter> itemList = new List<NominalDiameter>();

            // The caller's list is sorted in place.
            sizeList.Sort();
            foreach (NominalDiameter temp in sizeList)
            {
                if (temp.CompareTo(sizeFrom) >= 0)
                {
                    // Both ends are inclusive: sizes from sizeFrom through sizeTo are returned.
                    if (temp.CompareTo(sizeTo) <= 0)
                    {
                        itemList.Add(temp);
                    }
                }
            }

            return itemList;
        }

        /// <summary>
        /// Initialize SizeRecordGridView, setting the parameters of grid display.   
        /// </summary>
        private void InitializeSizeRecordTable()
        {
            SizeRecordGridView.AllowUserToAddRows = false;
            SizeRecordGridView.AllowUserToResizeColumns = true;
            SizeRecordGridView.AllowUserToResizeRows = false;
            SizeRecordGridView.MultiSelect = true;
            SizeRecordGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            SizeRecordGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            SizeRecordGridView.RowHeadersVisible = true;
            SizeRecordGridView.RowHeadersWidth = 15;
            SizeRecordGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            SizeRecordGridView.AutoGenerateColumns = false;
            // The row strip has Copy and Paste items; Paste starts disabled and
            // SizeRecordGridView_MouseDown sets both states each time the strip opens.
            System.Windows.Forms.ToolStripMenuItem[] menuItems = new System.Windows.Forms.ToolStripMenuItem[2];
            menuItems[0] = new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.IDS_MVOW_COPY_MENU, null, SizeRecordGridView_CellCopy);
            menuItems[1] = new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.IDS_MVOW_PASTE_MENU, null, SizeRecordGridView_CellPaste);
            menuItems[1].Enabled = false;
            m_RowContextMenu = new ContextMenuStrip();
            m_RowContextMenu.Items.Add(menuItems[0]);
            m_RowContextMenu.Items.Add(menuItems[1]);

            // The Name equals the table column name, so UpdatePreview and the height and width
            // handlers can read the guid by column name through Cells[...].
            DataGridViewTextBoxColumn dgColumn1 = new DataGridViewTextBoxColumn();
            dgColumn1.Name = OperatorHelperUtils.ValvePartGuidColName;
            dgColumn1.DataPropertyName = OperatorHelperUtils.ValvePartGuidColName;
            dgColumn1.ReadOnly = true;
            dgColumn1.Visible = false;
            this.SizeRecordGridView.Columns.Add(dgColumn1);

            #region Size

            DataGridViewTextBoxColumn dgColumn2 = new DataGridViewTextBoxColumn();
            // The visible size column is named by its header resource but bound to SizeColName in
            // the table; SetSelectedPart reads it as column 1.
            dgColumn2.Name = Properties.Resources.IDS_MVOW_SIZECOLUMN_HEADER;
            dgColumn2.ToolTipText = Properties.Resources.IDS_MVOW_SIZECOLUMN_TOOLTIP;
            dgColumn2.DataPropertyName = OperatorHelperUtils.SizeColName;
            dgColumn2.MinimumWidth = 50;  
            dgColumn2.FillWeight = 65;
            dgColumn2.ReadOnly = true;
            dgColumn2.DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;
            dgColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.SizeRecordGridView.Columns.Add(dgColumn2);

            // This hidden column is bound by the size header text and not by a table column name.
            DataGridViewTextBoxColumn dgColumn2_2 = new DataGridViewTextBoxColumn();
            dgColumn2_2.DataPropertyName = Properties.Resources.IDS_MVOW_SIZECOLUMN_HEADER;
            dgColumn2_2.Visible = false;
            this.SizeRecordGridView.Columns.Add(dgColumn2_2);

            #endregion

            #region Operator Type
            DataGridViewTextBoxColumn dgColumn3 = new DataGridViewTextBoxColumn();
            dgColumn3.Name = Properties.Resources.IDS_MVOW_OPERATORCOLUMN_HEADER;
            dgColumn3.ToolTipText = Properties.Resources.IDS_MVOW_OPERATORCOLUMN_TOOLTIP;
            dgColumn3.DataPropertyName = OperatorHelperUtils.ActuatorTypeColName;
            dgColumn3.ReadOnly = true;
            dgColumn3.DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;
            this.SizeRecordGridView.Columns.Add(dgColumn3);
            #endregion

            #region Operator Repository
            DataGridViewTextBoxColumn dgColumn4 = new DataGridViewTextBoxColumn();
            // This column and the next have a Name but no DataPropertyName, so their cells are not
            // bound; the code reads repository and actuator family from the table rows instead.
            dgColumn4.Name = OperatorHelperUtils.RepositoryColName;
            dgColumn4.Visible = false;
            this.SizeRecordGridView.Columns.Add(dgColumn4);
            #endregion

            DataGridViewTextBoxColumn dgColumn5 = new DataGridViewTextBoxColumn();
            dgColumn5.Name = OperatorHelperUtils.ActuatorFamilyGuidColName;
            dgColumn5.Visible = false;
            this.SizeRecordGridView.Columns.Add(dgColumn5);

            #region Initialize m_ValveActuatorRecordTable
            // Columns.Add with only a name creates string columns, and the order set here must
            // match every object array passed to Rows.Add in this class.
            this.m_ValveActuatorRecordTable = new DataTable();
            this.m_ValveActuatorRecordTable.Columns.Add(OperatorHelperUtils.ValvePartGuidColName);
            this.m_ValveActuatorRecordTable.Columns.Add(OperatorHelperUtils.SizeColName);
            this.m_ValveActuatorRecordTable.Columns.Add(OperatorHelperUtils.ActuatorGeometryDefinition);
            this.m_ValveActuatorRecordTable.Columns.Add(OperatorHelperUtils.ActuatorTypeColName);
            this.m_ValveActuatorRecordTable.Columns.Add(OperatorHelperUtils.RepositoryColName);
            this.m_ValveActuatorRecordTable.Columns.Add(OperatorHelperUtils.ActuatorFamilyGuidColName);
            // AutoGenerateColumns is false, so only the columns added above are shown; the
            // definition column is never displayed.
            this.SizeRecordGridView.DataSource = this.m_ValveActuatorRecordTable;
            // Only edits that pass through the grid raise this event; code that writes straight
            // into the table sets BeCurrentSpecSaved itself where it needs to.
            this.SizeRecordGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(SizeRecordGridView_CellValueChanged);

            #endregion

            // Sorting is turned off so grid rows stay in the same order as the DataTable rows.
            foreach (System.Windows.Forms.DataGridViewColumn column in this.SizeRecordGridView.Columns)
                column.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;

        }

        private void SizeRecordGridView_CellValueChanged(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // Any change to a grid cell marks the spec as needing a save before the spec is
            // switched.
            BeCurrentSpecSaved = false;
        }

        private void SizeRecordGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            // Marking the comparison as handled without a result leaves row order in step with
            // table row indexes.
            e.Handled = true;
        }

        /// <summary>
        /// Shows a preview for the current row when all selected cells share one actuator type, and
        /// returns the part shown so callers can pass it on to UpdateParameterSizes. It returns
        /// null when nothing is shown.
        /// </summary>
        private Part UpdatePreview(System.Windows.Forms.DataGridView gridView)
        {
            System.Windows.Forms.DataGridViewSelectedCellCollection selectedCells = gridView.SelectedCells;
            if (selectedCells == null || selectedCells.Count <= 0)
            {
                UpdatePreviewImageNull();
                return null;
            }

            Part partToShow = null;

            // An empty type in an early cell does not fix selectedType, so rows typed "", Gear and
            // Gear still count as one type, while Gear, Gear and Lever do not.
            bool bShow = true;
            string selectedType = null;
            foreach (DataGridViewCell cell in selectedCells)
            {
                // Grid row indexes are used directly as table row indexes; this holds only while
                // the grid is not sorted, and sorting is turned off.
                string type = m_ValveActuatorRecordTable.Rows[cell.RowIndex][OperatorHelperUtils.ActuatorTypeColName].ToString();

                if (string.IsNullOrEmpty(selectedType))
                {
                    selectedType = type;
                }
                else
                {
                    if (string.Compare(type, selectedType) != 0)
                    {
                        bShow = false;
                        break;
                    }
                }
            }

            // The preview is shown only when every selected cell has the same actuator type and it
            // is neither empty nor VARIES.
            if (bShow
                && !string.IsNullOrEmpty(selectedType)
                && string.Compare(selectedType, OperatorHelperUtils.VARIES) != 0
                )
            {
                if (SizeRecordGridView.CurrentCell == null)
                {
                    return null;
                }
                // The part previewed comes from the current cell's row only, even when several
                // rows are selected.
                int curRow = SizeRecordGridView.CurrentCell.RowIndex;

                // An actuator taken from the actuator catalog is previewed from that catalog by
                // family guid and not from the spec.
                if (m_ValveActuatorRecordTable.Rows[curRow][OperatorHelperUtils.RepositoryColName].ToString() == ActuaotrCatalogName)
                {
                    PipePartCatalog actuatorCat = HelperUtils.GetActuatorCatalog();
                    string actuatorFamilyGuid = m_ValveActuatorRecordTable.Rows[curRow][OperatorHelperUtils.ActuatorFamilyGuidColName].ToString();
                    // The first actuator part of that catalog family is previewed.
                    PartQueryResults partresult = actuatorCat.SelectPartsByFamilyGuid(HelperUtils.ValveActuator, actuatorFamilyGuid);

                    if (partresult != null)
                    {
                        partToShow = partresult.NextPart();
                    }
                }
                else
                {
                    // The valve guid is read from the hidden guid column of the grid's current
                    // row.
                    string partGuid = SizeRecordGridView.CurrentRow.Cells[OperatorHelperUtils.ValvePartGuidColName].Value.ToString();

                    if (string.Compare(partGuid, OperatorHelperUtils.GROUP) != 0)
                    {
                        Part part = CurrentSpec.PartsRepository.FindPart(partGuid);
                        if (part != null)
                        {
                            // The stored actuator is shown only when the valve's saved actuator
                            // type equals the type in the grid. After an unsaved type change they
                            // differ, and the fallback lookup below is used.
                            if (string.Compare(selectedType, part[HelperUtils.ActuatorType].ToString()) == 0)
                            {
                                string actPartGuid = part[HelperUtils.ActuatorPartSizeId].ToString();
                                partToShow = CurrentSpec.PartsRepository.FindPart(actPartGuid);
                            }
                        }
                    }
                    else
                    {
                        // Combined rows have no single valve, so the first spec actuator of that
                        // type is previewed.
                        string filter = string.Format("{0}={1}", PnPDatabase.ToSQLIdentifier("ActuatorType"), PnPDatabase.ToSQLLiteral(selectedType));
                        partToShow = CurrentSpec.PartsRepository.SelectParts(HelperUtils.ValveActuator, filter).NextPart();
                    }

                    // If the spec has no actuator of this type, the first catalog actuator of the
                    // same type is previewed.
                    if (partToShow == null)
                    {
                        string filter = string.Format("{0}={1}", PnPDatabase.ToSQLIdentifier("ActuatorType"), PnPDatabase.ToSQLLiteral(selectedType));
                        partToShow = HelperUtils.GetActuatorCatalog().SelectParts(HelperUtils.ValveActuator, filter).NextPart();
                    }
                }

                UpdatePreviewImage(partToShow);
            }
            else//none or varies
            {
                UpdatePreviewImageNull();
            }

            return partToShow;
        }

        /// <summary>
        /// Every selection change rebuilds the preview and the parametric editor and refreshes the
        /// multiple-valves label.
        /// </summary>
        private void SizeRecordGridView_SelectionChanged(object sender, EventArgs e)
        {
            DataGridView gridView=sender as DataGridView ;
            if (gridView != null)
            {
                Part part = UpdatePreview(gridView);
                UpdateParameterSizes(part);
            }

            UpdateMultiTextShow();
        }

        /// <summary>
        /// Builds one name and text-box row per geometry parameter of the selected rows, from
        /// definitions in the form name=value,name=value. Entries without exactly one '=' are
        /// skipped. For example, rows "H=10,W=5" and "H=12,W=5" show H as VARIES and W as 5.
        /// </summary>
        private void UpdateParameterSizes(Part part)
        {
            ActuatorSizeParametricGrid.PropertiesContainer.Children.Clear();
            if (part == null)
            {
                return;
            }

            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (SizeRecordGridView.SelectedCells != null)
            {
                foreach (System.Windows.Forms.DataGridViewCell cell in SizeRecordGridView.SelectedCells)
                {
                    string definition = m_ValveActuatorRecordTable.Rows[cell.RowIndex][OperatorHelperUtils.ActuatorGeometryDefinition].ToString();

                    string[] parts = definition.Split(new char[] { ',' });
                    foreach (string temp in parts)
                    {
                        string[] builds = new string[2];
                        builds = temp.Split(new char[] { '=' });
                        if (builds.Count() == 2)
                        {
                            string name = builds[0];
                            string value = builds[1];
                            if (dic.ContainsKey(name))
                            {
                                // Parameter values are compared without case across the selected
                                // rows; any difference shows VARIES.
                                if (string.Compare(dic[name], value, true) != 0)
                                {
                                    dic[name] = OperatorHelperUtils.VARIES;
                                }
                            }
                            else
                            {
                                dic[name] = value;
                            }
                        }
                    }
                }
            }

            List<string> list = new List<string>();
            // The list begins with the parameter names in the dictionary's own order, so a list
            // index below dic.Count pairs with the dictionary entry at that index.
            list.AddRange(dic.Keys);

            // For geometry names that contain CPVX, the rest of the name picks which height and
            // width parameters are added to the list.
            if (part.Geometry.Name.Contains("CPVX"))
            {
                string subtitle = part.Geometry.Name.Replace("CPVX", string.Empty);
                ParameterMerger.GetInstance().RetrieveActuatorParamsForSCEditor(list, subtitle, Properties.Resources.IDS_ACTUATOR_HEIGHT, Properties.Resources.IDS_ACTUATOR_WIDTH);
            }

            // Names that do not come from the dictionary, at list indexes from dic.Count onward,
            // get an empty value.
            for (int index = 0; index < list.Count; index++)
            {
                string parameterName = list[index];

                string parameterValue = index < dic.Count ? Enumerable.ElementAt(dic.Keys, index) : string.Empty;
                string sectionValue = index < dic.Count ? Enumerable.ElementAt(dic.Values, index) : string.Empty;

                Grid grid = new Grid();
                for (int i = 0; i < 2; i++)
                {
                    System.Windows.Controls.ColumnDefinition cd = new System.Windows.Controls.ColumnDefinition();
                    grid.ColumnDefinitions.Add(cd);
                }

                Border border = new Border();
                border.Margin = new Thickness(5);
                border.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                border.VerticalAlignment = VerticalAlignment.Stretch;

                TextBlock tblk = new TextBlock();
                tblk.Text = parameterName + ":";
                tblk.ToolTip = parameterName;
                tblk.TextWrapping = TextWrapping.NoWrap;
                tblk.TextTrimming = TextTrimming.CharacterEllipsis;
                tblk.VerticalAlignment = VerticalAlignment.Center;
                border.Child = tblk;

                grid.Children.Add(border);
                Grid.SetColumn(border, 0);

                System.Windows.Controls.TextBox tbx = new System.Windows.Controls.TextBox();

                // The required-number style and its checks are applied only when the application
                // resources define TextBoxRequiredField.
                if (Application.Current.Resources.Contains("TextBoxRequiredField"))
                {
                    tbx.Style = (System.Windows.Style)Application.Current.Resources[("TextBoxRequiredField")];

                    RequiredModifier.SetFieldType(tbx, typeof(double));
                    RequiredModifier.SetIsRequired(tbx, true);
                    RequiredModifier.SetRequiredFieldMessage(tbx, Properties.Resources.IDS_VALUE_CANNOT_BE_CONVERTED_TO_TARGET_TYPE);
                }

                // dVal is used only for the TryParse test; numeric text is reformatted for display
                // culture.
                double dVal = double.NegativeInfinity;

                if (double.TryParse(sectionValue, out dVal))
                {
                    tbx.Text = GlobalizationService.Format(sectionValue);
                }
                else
                {
                    tbx.Text = sectionValue;
                }

                tbx.Margin = new Thickness(5);
                tbx.TextWrapping = TextWrapping.NoWrap;
                // Changes are taken over when the pointer leaves the box, and not while the user
                // types.
                tbx.MouseLeave += TBx_MouseLeave;

                // The tag carries the parameter name that TBx_MouseLeave matches against the
                // definition keys.
                tbx.Tag = parameterName;

                if (SizeRecordGridView.SelectedCells != null && SizeRecordGridView.SelectedCells.Count > 0 && string.Compare(tbx.Text, OperatorHelperUtils.VARIES, true) != 0)
                {
                    foreach (System.Windows.Forms.DataGridViewCell cell in SizeRecordGridView.SelectedCells)
                    {
                        // For combined rows this guid is the GROUP marker.
                        string partGuid = SizeRecordGridView.Rows[cell.RowIndex].Cells[OperatorHelperUtils.ValvePartGuidColName].Value.ToString();
                        // Building the editor also copies the shown height or width, unless it is
                        // VARIES, into m_actuators for every selected valve, before the user edits
                        // anything.
                        if (parameterName.Contains(Properties.Resources.IDS_ACTUATOR_HEIGHT))
                        {
                            if (m_actuators.ContainsKey(partGuid))
                            {
                                m_actuators[partGuid].Height = tbx.Text;
                            }
                            else
                            {
                                m_actuators.Add(partGuid, new ActuatorHeightWidth { Height = tbx.Text, Width = null });
                            }
                        }
                        else if (parameterName.Contains(Properties.Resources.IDS_ACTUATOR_WIDTH))
                        {
                            if (m_actuators.ContainsKey(partGuid))
                            {
                                m_actuators[partGuid].Width = tbx.Text;
                            }
                            else
                            {
                                m_actuators.Add(partGuid, new ActuatorHeightWidth { Height = null, Width = tbx.Text });
                            }
                        }
                    }
                }

                grid.Children.Add(tbx);
                Grid.SetColumn(tbx, 1);

                ActuatorSizeParametricGrid.PropertiesContainer.Children.Add(grid);
            }

        }

        /// <summary>
        /// Runs every time the pointer leaves a parameter box, even when nothing was typed. The
        /// text is parsed with the display culture, then written into m_actuators and into the
        /// definition of every selected row, but only when all of those rows share one actuator
        /// type.
        /// </summary>
        private void TBx_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Controls.TextBox TBx = sender as System.Windows.Controls.TextBox;
            if (TBx == null) return;

            if (TBx.Tag == null) return;
            string parameterName = TBx.Tag.ToString();

            // VARIES is left as is, so cells whose values differ are not overwritten with a shared
            // value.
            if (string.Compare(TBx.Text, OperatorHelperUtils.VARIES, true) == 0)
            {
                return;
            }

            double parameterValue = 0.0;
            try
            {
                // GlobalizationService.Parse reads the text using the display culture's number
                // format, so the separators the user sees are accepted.
                parameterValue = GlobalizationService.Parse(TBx.Text, GlobalizationService.NumberDisplayCultrulInfo.NumberFormat);
            }
            catch
            {
                System.Windows.MessageBox.Show(Application.Current.FindResource("InvalidInputMessage").ToString());
                // Focus is set back after the message box closes, via the dispatcher, so the user
                // stays in the bad field.
                Dispatcher.BeginInvoke(
                       (ThreadStart)delegate
                       {
                           TBx.Focus();
                       });
                return;
            }

            #region Selected Cells   
            System.Windows.Forms.DataGridViewSelectedCellCollection selectedCells = SizeRecordGridView.SelectedCells;
            if (selectedCells == null || selectedCells.Count <= 0)
            {
                return;
            }

            bool bUpdateSize = true;
            string selectedType = null;
            foreach (System.Windows.Forms.DataGridViewCell cell in selectedCells)
            {
                string type = m_ValveActuatorRecordTable.Rows[cell.RowIndex][OperatorHelperUtils.ActuatorTypeColName].ToString();
                if (string.IsNullOrEmpty(selectedType))
                {
                    selectedType = type;
                }
                else
                {
                    if (string.Compare(type, selectedType) != 0)
                    {
                        bUpdateSize = false;
                        break;
                    }
                }
            }

            // Edits are applied only when all selected rows share one actuator type, as the
            // definitions may not share parameters otherwise.
            if (bUpdateSize)
            {
                // Height and width are recognised by whether the parameter name contains the
                // height or width resource text; any other parameter changes only the definition.
                bool isHeight = parameterName.Contains(Properties.Resources.IDS_ACTUATOR_HEIGHT);
                bool isWidth = parameterName.Contains(Properties.Resources.IDS_ACTUATOR_WIDTH);

                foreach (System.Windows.Forms.DataGridViewCell cell in selectedCells)
                {

                    string partGuid = SizeRecordGridView.Rows[cell.RowIndex].Cells[OperatorHelperUtils.ValvePartGuidColName].Value.ToString();
                    if (isHeight)
                    {
                        if (m_actuators.ContainsKey(partGuid))
                        {
                            m_actuators[partGuid].Height = parameterValue.ToString();
                        }
                        else
                        {
                            m_actuators.Add(partGuid, new ActuatorHeightWidth { Height = parameterValue.ToString(), Width = null });
                        }
                    }

                    if (isWidth)
                    {
                        if (m_actuators.ContainsKey(partGuid))
                        {
                            m_actuators[partGuid].Width = parameterValue.ToString();
                        }
                        else
                        {
                            // A new entry created here stores the raw text for width, while the
                            // other branches store the parsed number as text.
                            m_actuators.Add(partGuid, new ActuatorHeightWidth { Height = null, Width = TBx.Text });
                        }
                    }

                    // The definition of every selected row is updated, and writing the new value
                    // marks that row Modified for CollectData.
                    string definitions = m_ValveActuatorRecordTable.Rows[cell.RowIndex][OperatorHelperUtils.ActuatorGeometryDefinition].ToString();
                    if (definitions == null)
                    {
                        return;
                    }
                    string[] parts = definitions.Split(new char[] { ',' });
                    for (int index = 0; index < parts.Length; index++)
                    {
                        string[] builds = new string[2];
                        builds = parts[index].Split(new char[] { '=' });
                        if (builds.Count() == 2)
                        {
                            string currentSizeKey = builds[0];
                            string currentSizeValue = builds[1];

                            // A parameter shown as "Name (unit)" is cut at the first space so it
                            // matches the key in the definition string.
                            if (parameterName.Contains(" ("))
                            {
                                // The cut changes parameterName for the rest of this call, so it
                                // happens once and the later selected rows reuse the short name.
                                parameterName = parameterName.Substring(0, parameterName.IndexOf(' '));
                            }
                            if (string.Compare(currentSizeKey, parameterName, true) == 0)
                            {
                                // The value is written with the invariant culture, because a comma
                                // decimal separator would split the comma-separated definition;
                                // for example, 12.5 is written as "H=12.5".
                                parts[index] = currentSizeKey + "=" + parameterValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            }
                        }
                    }

                    // The definition is rebuilt in its original order; only the matching key=value
                    // pair is replaced.
                    m_ValveActuatorRecordTable.Rows[cell.RowIndex][OperatorHelperUtils.ActuatorGeometryDefinition] = parts.Aggregate((a, b) =>
                    {
                        return a + "," + b;
                    });
                }
            }
            #endregion

        }

        /// <summary>
        /// Clears the preview when the part is null or its domain has no adapter; otherwise it
        /// loads the image and shows the part's actuator type in the label.
        /// </summary>
        private void UpdatePreviewImage(Part part)
        {
            if (part == null)
            {
                UpdatePreviewImageNull();
                return;
            }

            PnP3dContentAdapter adapter = GetContentAdapter(part.Geometry.Domain);
            if (adapter == null)
            {
                UpdatePreviewImageNull();
                return;
            }

            // Block content is shown with its preview image; other domains use the sizing image.
            if (part.Geometry.Domain == "BLK")
            {
                OperatorPreview = HelperUtils.loadBitmap(adapter.getPreviewImage(part));
            }
            else
            {
                OperatorPreview = HelperUtils.loadBitmap(adapter.getSizingImage(part));
            }

            // OperatorPreview does not raise change notification, so the binding is pushed to the
            // image by hand.
            BindingExpression expression = OperatorPreviewImage.GetBindingExpression(System.Windows.Controls.Image.SourceProperty);
            expression.UpdateTarget();

            PreivewLabel.Content = part[HelperUtils.ActuatorType];
        }

        /// <summary>
        /// Clears both the image and the label, pushing the image binding by hand just as
        /// UpdatePreviewImage does.
        /// </summary>
        private void UpdatePreviewImageNull()
        {
            OperatorPreview = null;

            BindingExpression expression = OperatorPreviewImage.GetBindingExpression(System.Windows.Controls.Image.SourceProperty);
            expression.UpdateTarget();

            PreivewLabel.Content = null;
        }

        private void SizeRecordGridView_CellCopy(object sender, EventArgs e)
        {
            if (SizeRecordGridView.SelectedCells.Count < 1)
            {
                return;
            }

            // Only the first selected cell is copied, as text.
            m_width_height_copy = SizeRecordGridView.SelectedCells[0].Value.ToString();
        }

        private void SizeRecordGridView_CellPaste(object sender, EventArgs e)
        {
            if (SizeRecordGridView.SelectedCells.Count < 1)
            {
                return;
            }

            System.Windows.Forms.DataGridViewCell selectedCell = SizeRecordGridView.SelectedCells[0];
            m_ValveActuatorRecordTable.Rows[selectedCell.RowIndex][selectedCell.ColumnIndex] = m_width_height_copy;
        }

        /// <summary>
        /// Writes the copied row's four actuator values into every fully selected row, leaving the
        /// guid and size columns as they were.
        /// </summary>
        private void SizeRecordGridView_RowPaste(object sender, EventArgs e)
        {
            if(!IsOnlyRowSelection())    
            {
                return;
            }

            foreach(System.Windows.Forms.DataGridViewRow row in 
                SizeRecordGridView.SelectedRows)
            {
                int index = row.Index;
                m_ValveActuatorRecordTable.Rows[index][OperatorHelperUtils.ActuatorGeometryDefinition] = m_row_copy.Definition;
                m_ValveActuatorRecordTable.Rows[index][OperatorHelperUtils.ActuatorTypeColName] = m_row_copy.Operator;
                m_ValveActuatorRecordTable.Rows[index][OperatorHelperUtils.RepositoryColName] = m_row_copy.FromRepository;
                m_ValveActuatorRecordTable.Rows[index][OperatorHelperUtils.ActuatorFamilyGuidColName] = m_row_copy.ActuatorFamilyGuid;
            }

            UpdatePreview(SizeRecordGridView);
        }

        /// <summary>
        /// True when whole rows and nothing else are selected, checked through the count of cells
        /// per row.
        /// </summary>
        private bool IsOnlyRowSelection()
        {
            bool bOnlyRow = false;
            int columns = SizeRecordGridView.SelectedColumns.Count;
            int rows = SizeRecordGridView.SelectedRows.Count;
            int cells = SizeRecordGridView.SelectedCells.Count;
            // A row counts as fully selected only when selected cells are an exact multiple of
            // CellNum_SingleRow (6); for example 2 selected rows must give 12 selected cells.
            if (columns == 0 && rows != 0 && rows == cells / CellNum_SingleRow && cells % CellNum_SingleRow == 0)
            {
                bOnlyRow = true;
            }
            return bOnlyRow;
        }

        /// <summary>
        /// On a right-click with only whole rows selected, the row strip opens at the pointer. Copy
        /// is enabled only for a single row, and Paste only after a row copy.
        /// </summary>
        private void SizeRecordGridView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                int selCellCount = SizeRecordGridView.SelectedCells.Count;
                
                bool bColCopy = (SizeRecordGridView.SelectedCells.Count > 0)
                                && (SizeRecordGridView.SelectedRows.Count == 0);

                bool bRowCopyRowSelect = IsOnlyRowSelection()&&(1==SizeRecordGridView.SelectedRows.Count);
                if (!bColCopy && !IsOnlyRowSelection())
                {
                    return;
                }

                // Only Row Selection   
                if (IsOnlyRowSelection())
                {
                    SizeRecordGridView.ContextMenuStrip = m_RowContextMenu;
                    SizeRecordGridView.ContextMenuStrip.Items[0].Enabled = bRowCopyRowSelect;
                    SizeRecordGridView.ContextMenuStrip.Items[1].Enabled = (m_row_copy != null) ? true : false;
                    SizeRecordGridView.ContextMenuStrip.Show(SizeRecordGridView, e.Location);
                }
            }
        }
        #endregion

        #region Save Information

        /// <summary>
        /// Clears the type, height and width of the given actuator part and commits the repository
        /// right away.
        /// </summary>
        private void InsertActuatorPart(string ActuatorSizeId)
        {
            Autodesk.ZenlaTro.PartsRepository.PartsRepository repository = CurrentSpec.PartsRepository;
            // AutoAccept is turned off here and never restored.
            bool bAuto = CurrentSpec.PartsRepository.AutoAccept;
            CurrentSpec.PartsRepository.AutoAccept = false;

            Part operatorSize = repository.FindPart(ActuatorSizeId);
            if (operatorSize != null)
            {
                operatorSize[HelperUtils.ActuatorType] = "";
                operatorSize[HelperUtils.ActuatorHeight] = "";
                operatorSize[HelperUtils.ActuatorWidth] = "";
            }

            repository.AcceptChanges();
        }

        private void UpdateValve(Part valve, OperatorBasicInfo operatorInfo)
        {
            if (valve[HelperUtils.ActuatorType] == null)
            {
                return;
            }

            string currentActuatorType = valve[HelperUtils.ActuatorType].ToString();
            string newActuatorType = operatorInfo.ActuatorType;
            bool isChanged = string.Compare(currentActuatorType, newActuatorType) == 0 ? false : true;
        }

        /// <summary>
        /// Adds a new actuator part to the repository, copied from the first actuator of that type
        /// in the spec, or from the catalog when the spec has none, and returns it through
        /// actuator. It leaves actuator unchanged when neither source has that type. Each saved row
        /// that finds a source adds one new actuator part.
        /// </summary>
        private void GetActuatorRecord(Autodesk.ZenlaTro.PartsRepository.PartsRepository repository,
            string actuatorType, string fromAcat, ref Part actuator)
        {
            Part srcActuator = null;
            string filter = string.Format("{0}={1}", PnPDatabase.ToSQLIdentifier("ActuatorType"), PnPDatabase.ToSQLLiteral(actuatorType));

            srcActuator = CurrentSpec.PipePartSpecification.SelectParts(HelperUtils.ValveActuator, filter).NextPart();
            if (srcActuator == null)
            {
                srcActuator = HelperUtils.GetActuatorCatalog().SelectParts(HelperUtils.ValveActuator, filter).NextPart();
            }
            if (srcActuator == null)
            {
                return;
            }

            // For block content the new actuator keeps the source part guid, which links it back
            // to the catalog part.
            actuator = repository.NewPart(srcActuator, string.Empty, true);
            repository.AddPart(actuator);
            if (srcActuator.Geometry.Domain == "BLK")
            {
                actuator.PartGuid = srcActuator.PartGuid;
            }
        }

        /// <summary>
        /// Rebuilds the valve's geometry definition from its template with the given height and
        /// width through ParameterMerger.
        /// </summary>
        private void UpdateValveGeomety(Part valve, string height, string width)
        {
            string definition = ParameterMerger.GetInstance().ChangeHeightWidth(valve[HelperUtils.ContentGeometryTemplate].ToString(), valve[HelperUtils.ContentGeometryParamDefinition].ToString(), height, width);
            valve[HelperUtils.ContentGeometryParamDefinition] = definition;
        }

        /// <summary>
        /// The description has the form type, H= and W=; for example, Gear with height 10 and width
        /// 5 gives "Gear, H=10, W=5".
        /// </summary>
        private void UpdateActuatorSizeDescription(Part actuator, OperatorBasicInfo operatorInfo)
        {
            actuator[HelperUtils.PartSizeLongDesc] = operatorInfo.ActuatorType + ", " + "H=" + operatorInfo.ActuatorHeight + ", " + "W=" + operatorInfo.ActuatorWidth;
        }

        /// <summary>
        /// Points the valve at the new actuator and rebuilds its description. With a null actuator
        /// it clears every actuator link and keeps only the body description. When the body
        /// description comes out empty nothing is changed.
        /// </summary>
        private void UpdateValveForActuatorChange(Part valve, Part actuator)
        {
            if (valve == null)
            { return; }

            // Update Valve actuator info
            string sizelongDsc = getValveBodySizeLongDesc(valve);
            if (string.IsNullOrEmpty(sizelongDsc))
            {
                return;
            }

            if (actuator != null)
            {
                // The valve description is rebuilt as body description, then type, H= and W= of
                // the actuator.
                valve[HelperUtils.PartSizeLongDesc] = sizelongDsc + ", " + actuator[HelperUtils.ActuatorType]?.ToString() + ", " + "H=" + actuator[HelperUtils.ActuatorHeight]?.ToString() + ", " + "W=" + actuator[HelperUtils.ActuatorWidth]?.ToString();
                valve[HelperUtils.ActuatorFamilyName] = actuator[HelperUtils.PartFamilyLongDesc];
                valve[HelperUtils.ActuatorFamilyId] = actuator[HelperUtils.PartFamilyId];
                // ActuatorPartSizeId links the valve to the new actuator part, and the tree and
                // grid later follow this link to find the valve's actuator.
                valve[HelperUtils.ActuatorPartSizeId] = (actuator.PartGuid).ToString();
                valve[HelperUtils.OperatorType] = actuator[HelperUtils.OperatorType];
                valve[HelperUtils.ActuatorType] = actuator[HelperUtils.ActuatorType];

                try
                {
                    // Height and width are copied only for valves whose size fields were touched
                    // in the editor.
                    if (m_actuators.ContainsKey(valve.PartGuid))
                    {
                        valve[HelperUtils.ActuatorHeight] = m_actuators[valve.PartGuid].Height;
                        valve[HelperUtils.ActuatorWidth] = m_actuators[valve.PartGuid].Width;
                    }
                }
                catch
                {
                }
            }
            else
            {
                valve[HelperUtils.PartSizeLongDesc] = sizelongDsc;
                valve[HelperUtils.ActuatorFamilyName] = "";
                valve[HelperUtils.ActuatorFamilyId] = "";
                valve[HelperUtils.ActuatorPartSizeId] = "";
                valve[HelperUtils.OperatorType] = "";
                valve[HelperUtils.ActuatorType] = "";
            }

        }

        /// <summary>
        /// Returns the valve description without its actuator suffix, or null for a null valve.
        /// Without an OperatorType the whole description is returned.
        /// </summary>
        private string getValveBodySizeLongDesc(Part valve)
        {
            if (valve == null)
            {
                return null;
            }

            string sizelongDsc = null;

            string currentSizeDesc = valve[HelperUtils.PartSizeLongDesc].ToString();
            string OperatorDesc = valve[HelperUtils.OperatorType].ToString();

            if (!string.IsNullOrEmpty(OperatorDesc))
            {
                // The operator part of the description starts at the entry equal to OperatorType,
                // ignoring spaces and case; with no match the last three entries are cut, and at
                // least one entry is always kept.
                string[] operators = valve[HelperUtils.PartSizeLongDesc].ToString().Split(new char[] { ',' });

                int index = -1;
                for (int i = 0; i < operators.Length; i++)
                {
                    if (operators[i].Replace(" ", string.Empty).ToLower() == OperatorDesc.ToLower())
                    {
                        index = i;
                        break;
                    }
                }

                if (index < 0)
                {
                    // For example "A, B, Gear, H=1, W=2" with no match gives index 2, keeping "A,
                    // B".
                    index = operators.Length - 3;
                }

                // For example, "A, B" with no match gives 2 - 3 = -1, which becomes 1, so the
                // result is "A".
                if (index <= 0)
                {
                    index = 1;
                }

                // Joining with a bare comma restores the original text, because each entry after
                // the first keeps its leading space; " B" joined after "A" gives "A, B".
                sizelongDsc = String.Join(",", operators, 0, index);
            }
            else
            {
                sizelongDsc = currentSizeDesc;
            }

            return sizelongDsc;
        }

        private void SaveToSpecDB()
        {
            Autodesk.ZenlaTro.PartsRepository.PartsRepository repository = CurrentSpec.PartsRepository;
            bool bAuto = repository.AutoAccept;
            // AutoAccept is turned off so every change is committed together by one AcceptChanges,
            // and the finally block restores it.
            repository.AutoAccept = false;
            // A failed save takes back its own changes only; edits made before it stay pending.
            repository.Database.BeginEdits();

            try
            {
                // Every cached family is visited, but only rows changed since their table was
                // accepted are written.
                foreach (KeyValuePair<string, VavleFamilyMappingInfo> info in m_FamilyMappingdic)
                {
                    DataTable changeInfoTable = info.Value.SizeMappingTable;

                    // Only rows that are not Unchanged are written; the cache tables call
                    // AcceptChanges once they are built, so only edits made afterwards count.
                    foreach (DataRow row in changeInfoTable.Rows)
                    {
                        // A row is skipped when the valve cannot be found or no actuator record of
                        // this type is in the spec or the actuator catalog.
                        if (row.RowState != DataRowState.Unchanged)
                        {
                            string body_partGuid = row[OperatorHelperUtils.ValvePartGuidColName].ToString();
                            string operatorType = row[OperatorHelperUtils.ActuatorTypeColName].ToString();
                            string fromTable = row[OperatorHelperUtils.RepositoryColName].ToString();

                            Autodesk.ZenlaTro.PartsRepository.Part valve = repository.FindPart(body_partGuid);

                            Part actuator = null;
                            GetActuatorRecord(repository, operatorType, fromTable, ref actuator);

                            if (valve == null || actuator == null)
                            {
                                continue;
                            }

                            // Block actuators record the actuator catalog family and the catalog
                            // name, so the part can be traced back to the catalog.
                            if (actuator.Geometry.Domain == "BLK")
                            {
                                actuator[HelperUtils.CatalogPartFamilyId] = row[OperatorHelperUtils.ActuatorFamilyGuidColName].ToString();
                                actuator[HelperUtils.CatalogId] = ActuaotrCatalogName;
                            }
                            actuator[HelperUtils.ActuatorType] = operatorType;
                            // The definition edited in the grid becomes the geometry of the new
                            // actuator.
                            actuator[HelperUtils.ContentGeometryParamDefinition] = row[OperatorHelperUtils.ActuatorGeometryDefinition].ToString();

                            #region Update Valve Description
                            UpdateValveForActuatorChange(valve, actuator);
                            #endregion

                            #region ValveActuatorMap   
                            // The valve's CatalogPartFamilyId is the family key of the map
                            // entries, both in this lookup and in AddValveActuatorMap.
                            string valveBodyFamilyGuid = valve["CatalogPartFamilyId"].ToString();
                            // The lookup matches a map whose From equals this size when To is
                            // null, or whose From..To range contains this size, for the same valve
                            // family and unit.
                            string strfilter = string.Format("ValvePartFamilyId=GUID'{0}' and NominalUnit='{1}' ", valveBodyFamilyGuid, valve.NominalDiameter.Units);
                            // The invariant culture keeps a '.' decimal separator in the filter
                            // numbers, whatever the user's culture.
                            strfilter += string.Format(System.Globalization.CultureInfo.InvariantCulture, "and (ValveNominalDiameterTo is null and " + "ValveNominalDiameterFrom={0} ", valve.NominalDiameter.Value);
                            strfilter += string.Format(System.Globalization.CultureInfo.InvariantCulture, "or {0} between ValveNominalDiameterFrom and ValveNominalDiameterTo)", valve.NominalDiameter.Value);
                            Autodesk.ZenlaTro.PartsRepository.Part existMap = CurrentSpec.PartsRepository.SelectParts("ValveActuatorMap", strfilter).NextPart();

                            if (existMap != null)
                            {
                                // If From or To cannot be parsed it stays at 0, so a null To makes
                                // the range 0..0 and the later range filters pick up only zero
                                // sizes.
                                double fromVal = 0;
                                try
                                {
                                    fromVal = double.Parse(existMap["ValveNominalDiameterFrom"].ToString());
                                }
                                catch
                                { }

                                double toVal = 0;
                                try
                                {
                                    toVal = double.Parse(existMap["ValveNominalDiameterTo"].ToString());
                                }
                                catch
                                { }

                                #region Query Valve Bodies
                                string valveBodyfilter = string.Format("ValveBodyFamilyId=GUID'{0}' and NominalUnit='{1}'", valveBodyFamilyGuid, valve.NominalDiameter.Units);
                                Autodesk.ZenlaTro.PartsRepository.PartQueryResults valveBodySizeQueryResult =
                                    CurrentSpec.PartsRepository.SelectParts("Valve", valveBodyfilter);

                                List<Autodesk.ZenlaTro.PartsRepository.Part> result = new List<Autodesk.ZenlaTro.PartsRepository.Part>();
                                Autodesk.ZenlaTro.PartsRepository.Part partVB = null;
                                while ((partVB = valveBodySizeQueryResult.NextPart()) != null)
                                {
                                    if (partVB.NominalDiameter.Value >= fromVal)
                                    {
                                        if (partVB.NominalDiameter.Value <= toVal)
                                        {
                                            result.Add(partVB);
                                        }
                                    }
                                }

                                // Except uses PartNominalDiameterComparer, so every part with the
                                // same nominal diameter value as the edited valve is dropped, not
                                // only the valve itself.
                                IEnumerable<Autodesk.ZenlaTro.PartsRepository.Part> com = result.Except(
                                    new List<Autodesk.ZenlaTro.PartsRepository.Part> { valve }, new PartNominalDiameterComparer());

                                // Sizes in the old map range below the edited valve size get their
                                // own map entry, so the range is split into below, the edited size
                                // alone, and above.
                                Part oldActuator = repository.FindPart(existMap["ActuatorPartSizeId"].ToString()) ?? actuator;
                                // For example, an old map from 2 to 8 covering sizes 2, 3, 4, 6
                                // and 8, with the valve of size 4 edited, gives a map from 2 to 3
                                // and one from 6 to 8 with the old actuator, a map from 4 to 4
                                // with the new actuator, and removes the old map.
                                IEnumerable<Part> before = com.Where(c => (c.NominalDiameter.Value >= fromVal) && (c.NominalDiameter.Value < valve.NominalDiameter.Value));
                                if (before.Count() > 0)
                                {
                                    AddValveActuatorMap(repository, oldActuator, valve, before);
                                }

                                IEnumerable<Part> after = com.Where(c => (c.NominalDiameter.Value <= toVal) && (c.NominalDiameter.Value > valve.NominalDiameter.Value));
                                if (after.Count() > 0)
                                {
                                    AddValveActuatorMap(repository, oldActuator, valve, after);
                                }

                                // The edited size always gets its own single-size entry, with the
                                // same value for From and To.
                                AddValveActuatorMap(repository, actuator, valve, new List<Part> { valve });

                                #endregion

                                // The old range entry is deleted only after the replacement
                                // entries have been added; nothing is written back to the
                                // repository until AcceptChanges runs.
                                existMap.Delete();
                            }

                            #endregion
                        }
                    }
                }

                // EndEdits closes the batch and AcceptChanges then commits every change of this
                // save together.
                repository.Database.EndEdits();
                repository.AcceptChanges();
            }
            catch (Exception ex)
            {
                // Any exception, including a bad guid string in AddValveActuatorMap, cancels the
                // whole batch and is only printed, so the caller carries on.
                repository.Database.CancelEdits();
                HelperUtils.PrintException(ex, true);
            }
            finally
            {
                repository.AutoAccept = bAuto;
            }

            // The cache is cleared even when the save failed and the exception was only printed,
            // so unsaved edits are dropped.
            m_FamilyMappingdic.Clear();
            // The flag is set even after a failed save, so switching specs does not try the save
            // again.
            BeCurrentSpecSaved = true;
        }

        /// <summary>
        /// Adds one ValveActuatorMap entry linking the actuator to the valve family and unit over
        /// the range of the given parts. new Guid throws when either id is not in guid format.
        /// </summary>
        private void AddValveActuatorMap(Autodesk.ZenlaTro.PartsRepository.PartsRepository repository, Part actuator, Part valve, IEnumerable<Part> parts)
        {
            Part valveMap = repository.NewPart("ValveActuatorMap");

            // The map stores the lowest and highest nominal value of the given parts as its range,
            // with the valve family and unit.
            valveMap["ActuatorPartSizeId"] = new Guid(actuator.PartGuid);
            valveMap["ValvePartFamilyId"] = new Guid(valve["CatalogPartFamilyId"].ToString());
            valveMap["NominalUnit"] = valve.NominalDiameter.Units;
            valveMap["ValveNominalDiameterFrom"] = parts.Min(c => c.NominalDiameter.Value);
            valveMap["ValveNominalDiameterTo"] = parts.Max(c => c.NominalDiameter.Value);
            repository.AddPart(valveMap);
        }
        #endregion

        /// <summary>
        /// Visible when the selected node has children, which is a type node with families, or when
        /// more than one whole grid row is selected.
        /// </summary>
        public System.Windows.Visibility IsMultiTextShow {
            get
            {
                TreeViewItem selectedTreeViewItem = ValveTypeTreeView.SelectedItem as TreeViewItem;
                if (selectedTreeViewItem != null
                    && selectedTreeViewItem.HasItems
                    )
                {
                    return Visibility.Visible;
                }
                else if (SizeRecordGridView.SelectedRows.Count > 1
                        )
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        private void UpdateMultiTextShow()
        {
            // IsMultiTextShow has no change notification, so its binding must be refreshed every
            // time the selection changes.
            BindingExpression expression =MultipleValveText.GetBindingExpression(System.Windows.Controls.Label.VisibilityProperty);
            expression.UpdateTarget();
        }

        #region Button Click
        /// <summary>
        /// Pending grid edits are collected and saved before the dialog closes. SaveToSpecDB
        /// catches its own exceptions, so the window closes even when the save fails.
        /// </summary>
        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CollectData();
            SaveToSpecDB();

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Collects and saves without closing. The cache is emptied afterwards, so the next
        /// selection reads its rows from the repository again.
        /// </summary>
        private void ApplyButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CollectData();
            SaveToSpecDB();
        }

        private void HelpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            InvokeHelp();
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 opens the same help topic as the Help button.
            if (e.Key == Key.F1)
                InvokeHelp();
        }

        private void InvokeHelp()
        {
            // Every help request opens the same EditValveOperatorsDialog topic.
            HelpHookup.InvokeHelp("EditValveOperatorsDialog");
        }

        #endregion

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // cat is closed and disposed only when it is not null.
            if (cat != null)
            {
                cat.Close();
                cat.Dispose();
            }
            base.OnClosing(e);
        }
    }
}
