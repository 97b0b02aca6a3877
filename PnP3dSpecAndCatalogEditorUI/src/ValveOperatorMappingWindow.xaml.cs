/*
 * Lets the user map valve body size ranges of one valve family to actuator parts, reading from
 * either a spec's or a catalog's parts repository, and writes the mappings back. The constructor
 * fills the family list, then InitializeGridView clears the WinForms grid and shared state,
 * PrepairValues groups the family's valve bodies by actuator into ValveFamilyItem rows with
 * Min/Max sizes, and CreateCell turns each row into three combo cells. Combo edits update the
 * row's item, narrow the opposite size list, refetch matching bodies, refresh the preview image
 * and recompute the missing-size warning. Save turns every row into a ValveOperatorMapping and
 * hands the set to ValveOperatorMappingMgd for the spec, the catalog, or both. The size lists,
 * actId, actRes, allActuators, domain and valveItems are shared by these steps and rebuilt each
 * time the grid is rebuilt.
 */
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataGridViewCell = System.Windows.Forms.DataGridViewCell;
using DataGridViewColumn = System.Windows.Forms.DataGridViewColumn;
using DataGridViewComboBoxCell = System.Windows.Forms.DataGridViewComboBoxCell;
using DataGridViewRow = System.Windows.Forms.DataGridViewRow;
using ToolTip = System.Windows.Forms.ToolTip;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for ValveOperatorMappingWindow.xaml
    /// </summary>
    public partial class ValveOperatorMappingWindow
    {
        /// <summary>
        /// Spec mode: the parts come from the spec's repository and no part is preselected.
        /// </summary>
        public ValveOperatorMappingWindow(SpecFileObject specFileObject, CatalogFileObject catalogFileObject, string longDesc)
            : this(specFileObject, catalogFileObject, longDesc, SourceType.eSpec, null)
        {
        }

        /// <summary>
        /// Catalog mode: specFileObject is null, so every repository lookup must go through the
        /// catalog (see GetPartsRepository).
        /// </summary>
        public ValveOperatorMappingWindow(CatalogFileObject catalogFileObject, string longDesc, Part selectedPart)
            : this(null, catalogFileObject, longDesc, SourceType.eCatalog, selectedPart)
        {

        }

        /// <summary>
        /// Values follow the grid's column order, Min at index 0, Max at 1 and the actuator at 2.
        /// The edit handlers and UpdateComboboxList index cells by those numbers.
        /// </summary>
        public enum ColumnType
        { eMin, eMax, eSize }

        /// <summary>
        /// Chooses which repository is read, which table holds the valve bodies (Valve or
        /// ValveBody) and where Save writes.
        /// </summary>
        public enum SourceType
        { eSpec, eCatalog }

        /// <summary>
        /// Only read in Save, where it is passed on to each ValveOperatorMappingMgd.
        /// </summary>
        public SnCManager SnCManager
        {
            get; set;
        }

        private SpecFileObject specFileObject;
        private CatalogFileObject catalogFileObject;
        private SourceType sourceType;
        private Part selectedPart;
        private List<ValveFamilyItem> valveItems;
        /// <summary>
        /// Bitmap currently shown in the preview. SetPreviewImage keeps a reference so it can be
        /// disposed before the next image is loaded.
        /// </summary>
        private Bitmap m_PreviewImage;

        // Full scope minimum and maximum sizes for the currently selected family
        List<double> minSizeRange = new List<double>();
        /// <summary>
        /// Gets the same values as minSizeRange (both are filled together in PrepairValues) and is
        /// sorted the same way, so one index names one size in both lists.
        /// </summary>
        List<double> maxSizeRange = new List<double>();

        /// <summary>
        /// Holds "actuatorSizeRecordId_nd" keys already returned by GetActuator, so each
        /// actuator/size pair is handed out at most once per grid build. It is reset in
        /// ClearDataGridView.
        /// </summary>
        List<string> actId = new List<string>();


        /// <summary>
        /// Shows the full text of the highlighted combo item while a drop-down is open. It is
        /// switched on by CachCombobox_DropDown and off by CachCombobox_DropDownClosed.
        /// </summary>
        ToolTip tooltip = new ToolTip();

        /// <summary>
        /// Family type of the selected family's first valve body, set in PrepairValues. When it is
        /// eNone, CreateCell lists only actuators whose own domain is also eNone.
        /// </summary>
        FamilyType domain = FamilyType.eNone;

        /// <summary>
        /// InitializeComponent must run first so the named controls exist. InitializeComponentEx
        /// then selects a family, which InitializeGridView reads through
        /// PartFamilyList.SelectedItem.
        /// </summary>
        public ValveOperatorMappingWindow(SpecFileObject specFileObject, CatalogFileObject catalogFileObject, string longDesc, SourceType sourceType, Part selectedPart)
        {
            InitializeComponent();
            this.InitializeComponentEx(specFileObject, catalogFileObject, longDesc, sourceType, selectedPart);
            this.InitializeGridView();
        }

        /// <summary>
        /// Configures the controls, fills the family list, preselects the family whose description
        /// matches longDesc, and sets the spec name label and save-to-catalog checkbox.
        /// </summary>
        private void InitializeComponentEx(SpecFileObject specFileObject, CatalogFileObject catalogFileObject, string longDesc, SourceType sourceType, Part selectedPart)
        {
            this.Icon = HelperUtils.loadIcon(Autodesk.ZenlaTro.PnPAcExeBrandRes.Resourses.SEAppIco);
            this.selectedPart = selectedPart;
            this.sourceType = sourceType;
            if (sourceType == SourceType.eCatalog)
            {
                this.SaveToCatalog.Visibility = System.Windows.Visibility.Collapsed;
            }

            this.specFileObject = specFileObject;
            this.catalogFileObject = catalogFileObject;
            // These settings give a single-cell-select grid with no row headers, no user-added or
            // user-deleted rows, and only the explicitly created columns.
            this.OperatorGridView.Name = "OperatorGridView";
            this.OperatorGridView.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.OperatorGridView.GridColor = Color.FromArgb(180, 180, 180);
            this.OperatorGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.OperatorGridView.MultiSelect = false;
            this.OperatorGridView.RowHeadersVisible = false;
            this.OperatorGridView.AutoGenerateColumns = false;
            this.OperatorGridView.AllowUserToAddRows = false;
            this.OperatorGridView.AllowUserToDeleteRows = false;
            this.OperatorGridView.AllowUserToResizeRows = false;
            this.OperatorGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.OperatorGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;

            // These events drive the combo-box wiring, its unhooking, suppression of formatting
            // errors and the preview refresh.
            this.OperatorGridView.EditingControlShowing += OperatorGridView_EditingControlShowing;
            this.OperatorGridView.CellEndEdit += OperatorGridView_CellEndEdit;
            this.OperatorGridView.DataError += OperatorGridView_DataError;
            this.OperatorGridView.SelectionChanged += OperatorGridView_SelectionChanged;

            // allValves maps family id to description. The case-insensitive comparison with
            // longDesc preselects the family the dialog was opened for.
            this.allValves = this.GetPartFamilies();
            foreach (var valvePair in this.allValves)
            {
                var item = new FamilyItem() { FamilyId = valvePair.Key, FamilyDesc = valvePair.Value };
                this.PartFamilyList.Items.Add(item);
                if (string.Compare(valvePair.Value, longDesc, true) == 0)
                {
                    this.PartFamilyList.SelectedItem = item;
                }

            }
            // The handler is attached after the list is filled, so preselecting an item above does
            // not rebuild the grid.
            this.PartFamilyList.SelectionChanged += new SelectionChangedEventHandler(this.PartFamilyList_SelectionChanged);

            this.PartFamilyList.DisplayMemberPath = "FamilyDesc";
            // Items are shown by FamilyDesc and sorted by it in the view. The order of insertion
            // does not matter.
            this.PartFamilyList.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("FamilyDesc", System.ComponentModel.ListSortDirection.Ascending));


            if (specFileObject != null)
            {
                // Splits on backslash and dot and takes the second-to-last piece. For example,
                // "C:\Data\CS150.abc" gives ["C:","Data","CS150","abc"], so the label shows
                // "CS150".
                var values = specFileObject.FileName.Split('\\', '.');
                this.SpecName.Text = string.Format(Properties.Resources.IDS_VM_SPEC_NAME, values[values.Length - 2]);
            }
            else if (catalogFileObject != null)
            {
                var values = catalogFileObject.FileName.Split('\\', '.');
                this.SpecName.Text = string.Format(Properties.Resources.IDS_VM_SPEC_NAME, values[values.Length - 2]);
            }
            if (this.sourceType == SourceType.eCatalog)
            {
                this.SaveToCatalog.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.SaveToCatalog.Visibility = System.Windows.Visibility.Visible;
                // When the spec is not linked to a catalog, the checkbox is disabled.
                // SetShowOnDisabled lets its tooltip still explain why.
                if (!Helper.CheckSpecLinedToCatalog(this.GetPartsRepository()))
                {
                    this.SaveToCatalog.ToolTip = Properties.Resources.IDS_VM_NO_CATALOG;
                    this.SaveToCatalog.IsEnabled = false;
                    ToolTipService.SetShowOnDisabled(this.SaveToCatalog, true);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole grid from the repository for the selected family. Any unsaved row
        /// edits are discarded.
        /// </summary>
        private void InitializeGridView()
        {
            // Clears the rows and columns, the size lists and actId, so PrepairValues and
            // GetActuator start from nothing.
            ClearDataGridView();

            // One template serves all three columns. The real cells come from CreateCell.
            var cellTemplate = new DataGridViewComboBoxCell();
            CreateColumn(Properties.Resources.IDS_VM_COL_MIN, cellTemplate, System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells);
            CreateColumn(Properties.Resources.IDS_VM_COL_MAX, cellTemplate, System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells);
            CreateColumn(Properties.Resources.IDS_VM_COL_SIZE, cellTemplate, System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill);

            // A false result means no valve body was found for the family, and the grid keeps only
            // its headers.
            if (!PrepairValues())
                return;

            foreach (ValveFamilyItem item in valveItems)
            {
                var row = new DataGridViewRow();
                // CreateCell throws for the actuator column when no actuator fits. The message is
                // shown and row building stops, keeping the rows added so far.
                try
                {
                    row.Cells.Add(this.CreateCell(ColumnType.eMin, item));
                    row.Cells.Add(this.CreateCell(ColumnType.eMax, item));
                    row.Cells.Add(this.CreateCell(ColumnType.eSize, item));
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message);
                    return;
                }
                // The Tag links the row to its ValveFamilyItem. The selection handler, the edit
                // handler and RemoveButton read it from there.
                row.Tag = item;
                this.OperatorGridView.Rows.Add(row);
                // Runs after the row is added. The Max list is narrowed to sizes at or above Min,
                // then the Min list to sizes at or below Max.
                this.UpdateComboboxList(row, ColumnType.eMax, item);
                this.UpdateComboboxList(row, ColumnType.eMin, item);
            }
        }

        /// <summary>
        /// A file counts as read-only if it or its companion file with the specification data
        /// extension is marked read-only. A missing file is not read-only.
        /// </summary>
        private bool IsFileReadOnly(string FileName)
        {
            if (File.Exists(FileName) &&
                (File.GetAttributes(FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                return true;
            }
            var fCachFile = System.IO.Path.ChangeExtension(FileName,
                Autodesk.ZenlaTro.PartsRepository.Specification.PipePartSpecification.DataFileExtension);
            if (File.Exists(fCachFile) &&
                (File.GetAttributes(fCachFile) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Populate the valueItems collection
        /// </summary>
        private bool PrepairValues()
        {
            // Clears valveItems and, for the selected family, loads all actuators and the map
            // entries of the family's package. It then walks every valve body, grouping
            // consecutive sizes served by one actuator into a row, and fills the sorted size
            // lists. It returns false only when the family has no body part.
            Part valveBody = null;
            ValveFamilyItem vItem = null;
            List<string> actuators = new List<string>();
            valveItems = new List<ValveFamilyItem>();
            FamilyItem currentFamily = this.PartFamilyList.SelectedItem as FamilyItem;
            if (currentFamily != null)
            {
                allActuators = this.GetAllActuatorDesc();

                PartQueryResults pqr;
                string packageId;
                Part valveBodyPart;
                string partFamilyId = currentFamily.FamilyId;
                // In spec mode the bodies are read from the Valve table, and the package id comes
                // from the first part's ValveBodyFamilyId. In catalog mode the bodies come from
                // ValveBody, and the part's own PartFamilyId is used.
                if (this.sourceType == SourceType.eSpec)
                {
                    pqr = this.GetPartQueryResults(HelperUtils.Valve, partFamilyId);
                    valveBodyPart = this.GetPartsRepository().SelectPartsByFamilyGuid(HelperUtils.Valve, partFamilyId).NextPart();
                    if (valveBodyPart == null)
                        return false;
                    packageId = valveBodyPart[HelperUtils.ValveBodyFamilyId].ToString();
                }
                else
                {
                    pqr = this.GetPartQueryResults(HelperUtils.ValveBody, currentFamily.FamilyId);
                    valveBodyPart = this.GetPartsRepository().SelectPartsByFamilyGuid(HelperUtils.ValveBody, partFamilyId).NextPart();
                    if (valveBodyPart == null)
                        return false;
                    packageId = valveBodyPart[HelperUtils.PartFamilyId].ToString();
                }
                // An empty id would make new Guid fail. The exception is not caught here and
                // propagates to the caller.
                if (string.IsNullOrEmpty(packageId))
                {
                    throw new Exception("ValveBodyFamilyId is empty.");
                }
                // Taken from the first body part only, and used later to filter the actuator list
                // in CreateCell.
                domain = Helper.GetPartFamilyType(valveBodyPart.Geometry.Domain);
                // Each map entry gives an actuator size record and the inclusive nominal-diameter
                // range it serves. GetActuator reads them through actRes.
                var packageQr = this.GetPartsRepository().SelectValveActuatorMapEntries(new Guid(packageId));
                actRes = packageQr.ToList();
                // Bodies are read in the repository's order. vItem always points at the most
                // recently created row, and that row is the one extended below.
                while ((valveBody = pqr.NextPart()) != null)
                {
                    double nominalDiameter = valveBody.NominalDiameter.Value;
                    // Returns the actuators whose range covers this body's size and whose
                    // actuator/size key has not been handed out yet.
                    var actuatorTmps = this.GetActuator(
                        valveBody[HelperUtils.SizeRecordId].ToString(),
                        valveBody[HelperUtils.NominalDiameter].ToString(),
                        actRes);


                    foreach (Part actTmp in actuatorTmps)
                    {
                        string actuatorId = actTmp[HelperUtils.SizeRecordId].ToString();
                        // The first body seen for an actuator starts a new row, with Min and Max
                        // set to that body's size.
                        if (!actuators.Contains(actuatorId))
                        {
                            AddNewItem(valveBody, ref vItem, actuators, valveBody.NominalDiameter.Value, actTmp, actuatorId);
                            continue;
                        }
                        // For an actuator already seen, the body joins the latest row when that
                        // row is the only one, or when its description matches the previous row's
                        // or this actuator's. Otherwise a new row is started. For example, sizes
                        // 2, 3 and 4 all served by actuator A give a single row A with a range of
                        // 2–4.
                        if (vItem != null)
                        {
                            int index = this.valveItems.IndexOf(vItem);

                            ValveFamilyItem preItem = null;
                            ValveFamilyItem nextItem = null;
                            // An out-of-range neighbour index throws, and the catch turns it into
                            // null. This covers the first row (index -1) and the last row.
                            try
                            {
                                preItem = this.valveItems[index - 1];
                            }
                            catch
                            {
                                preItem = null;
                            }
                            try
                            {
                                nextItem = this.valveItems[index + 1];
                            }
                            catch
                            {
                                nextItem = null;
                            }
                            if (preItem == null && nextItem == null)
                            {
                                this.SetValue(valveBody, vItem, nominalDiameter);
                            }
                            else
                            {
                                bool newRow = false;
                                if (preItem != null &&
                                    preItem.ActuatorDesc == vItem.ActuatorDesc)
                                {
                                    newRow = true;
                                    this.SetValue(valveBody, vItem, nominalDiameter);
                                }
                                if (nextItem != null &&
                                    preItem.ActuatorDesc == vItem.ActuatorDesc)
                                {
                                    newRow = true;
                                    this.SetValue(valveBody, vItem, nominalDiameter);
                                }

                                if (actTmp[HelperUtils.PartSizeLongDesc].ToString() == vItem.ActuatorDesc)
                                {
                                    newRow = true;
                                    this.SetValue(valveBody, vItem, nominalDiameter);
                                }

                                if (!newRow)
                                {
                                    this.AddNewItem(valveBody, ref vItem, actuators, nominalDiameter, actTmp, actuatorId);
                                }
                            }


                        }


                    }
                    // Each distinct nominal diameter is added once to both lists, so the two lists
                    // stay the same length.
                    if (!this.minSizeRange.Contains(nominalDiameter))
                    {
                        this.minSizeRange.Add(nominalDiameter);
                        this.maxSizeRange.Add(nominalDiameter);
                    }
                }
                // Ascending order makes index order match size order. MissedActuatorSizes and the
                // default choices in CreateCell and AddButton depend on this.
                this.minSizeRange.Sort();
                this.maxSizeRange.Sort();
                actuators.Sort();
            }
            return true;
        }

        /// <summary>
        /// Widens the row's range to include size and records the body. A negative Min is treated
        /// as unset and replaced.
        /// </summary>
        private void SetValue(Part part, ValveFamilyItem vItem, double size)
        {
            if (vItem.Max < size)
            {
                vItem.Max = size;
            }
            if (vItem.Min > size || vItem.Min < 0)
            {
                vItem.Min = size;
            }
            vItem.ValveBodies.Add(part);
        }

        /// <summary>
        /// Starts a row whose range is just size, records actuatorId as seen, and resolves the
        /// actuator Part through allActuators, which gives null if it is unknown. Because vItem is
        /// passed by ref, the caller's vItem then points at the new row.
        /// </summary>
        private void AddNewItem(Part part, ref ValveFamilyItem vItem, List<string> actuators, double size, Part actTmp, string actuatorId)
        {
            var actuatorDesc = actTmp[HelperUtils.PartSizeLongDesc].ToString();
            if (!actuators.Contains(actuatorId))
            {
                actuators.Add(actuatorId);
            }
            vItem = new ValveFamilyItem();
            vItem.ValveFamilyLongDesc = part[HelperUtils.PartFamilyLongDesc].ToString();
            vItem.ValveFamilyId = part[HelperUtils.PartFamilyId].ToString();
            vItem.ActuatorDesc = actuatorDesc;
            vItem.Max = size;
            vItem.Min = size;
            vItem.ValveBodies = new List<Part>();
            vItem.ValveBodies.Add(part);
            vItem.Actuator = this.GetActuatorTmp(actuatorId);
            this.valveItems.Add(vItem);
        }

        /// <summary>
        /// Map entries for the current family's package. PrepairValues reloads them on every grid
        /// build.
        /// </summary>
        List<ValveActuatorMapEntry> actRes = null;
        
        /// <summary>
        /// Scans every map entry. An actuator is kept when nd lies inclusively within NdFrom..NdTo,
        /// the actuator is in allActuators, and its key is new.
        /// </summary>
        private Part[] GetActuator(string valveBodyId, string nd, List<ValveActuatorMapEntry> actRes)
        {


            List<Part> parts = new List<Part>();

            foreach (ValveActuatorMapEntry firstStar in actRes)
            {
                double ndFrom = firstStar.NdFrom.Value;
                double ndTo = firstStar.NdTo.Value;
                double nominalDiameter = double.Parse(nd);
                string actuatorsizerecordid = firstStar.ActuatorSizeRecordId.ToString();
                // Example: an entry for actuator "X" spanning 2 to 6 and nd "4" gives the key
                // "X_4". A later body with the same nd "4" gets no X back from this method.
                string key = string.Format("{0}_{1}", actuatorsizerecordid, nd);
                if (!this.actId.Contains(key)
                    && nominalDiameter >= ndFrom
                    && nominalDiameter <= ndTo
                    && this.allActuators.Keys.Contains(actuatorsizerecordid))
                {
                    // this part conforms
                    this.actId.Add(key);
                    parts.Add(this.allActuators[actuatorsizerecordid]);
                }
            }
            return parts.ToArray();
        }

        /// <summary>
        /// Returns the repository's query for all parts of the family in the given table.
        /// </summary>
        private PartQueryResults GetPartQueryResults(string tableName, string guid)
        {
            return this.GetPartsRepository().SelectPartsByFamilyGuid(tableName, guid);
        }


        /// <summary>
        /// Maps family id to description. The table depends on the source type, ValveBody for
        /// catalogs and Valve for specs.
        /// </summary>
        private Dictionary<string, string> GetPartFamilies()
        {
            Dictionary<string, string> result;
            if (this.sourceType == SourceType.eCatalog)
            {
                result = Helper.FetchAllValveFamilyNames(this.GetPartsRepository(), HelperUtils.ValveBody);
            }
            else
            {
                result = Helper.FetchAllValveFamilyNames(this.GetPartsRepository(), HelperUtils.Valve);
            }
            return result;
        }

        /// <summary>
        /// Maps actuator size record id to its Part. Membership in this dictionary decides which
        /// map entries GetActuator accepts.
        /// </summary>
        private Dictionary<string, Part> GetAllActuatorDesc()
        {
            return Helper.FetchAllActuatorDesc(this.GetPartsRepository().Database, this.GetPartsRepository());
        }

        /// <summary>
        /// Returns null when the id is unknown, so a row can end up with a null Actuator.
        /// </summary>
        private Part GetActuatorTmp(string actuatorId)
        {
            if (this.allActuators.ContainsKey(actuatorId))
            {
                return this.allActuators[actuatorId];
            }
            return null;
        }

        /// <summary>
        /// Catalog mode reads the catalog's repository. Otherwise the spec's is used, so spec mode
        /// needs a non-null specFileObject.
        /// </summary>
        private PartsRepository.PartsRepository GetPartsRepository()
        {
            if (this.sourceType == SourceType.eCatalog)
            {
                return this.catalogFileObject.PartsRepository;
            }
            return this.specFileObject.PartsRepository;
        }


        /// <summary>
        /// Must run before PrepairValues, because the size lists would otherwise keep sizes from
        /// the previous family, and leftover actId keys would stop GetActuator from returning
        /// actuators again.
        /// </summary>
        private void ClearDataGridView()
        {
            this.OperatorGridView.Rows.Clear();
            this.OperatorGridView.Columns.Clear();

            maxSizeRange.Clear();
            minSizeRange.Clear();
            actId.Clear();
        }

        /// <summary>
        /// Columns are appended, so the call order in InitializeGridView fixes the indices 0, 1 and
        /// 2 that the handlers use.
        /// </summary>
        private void CreateColumn(string columnName, DataGridViewCell cellTemplate, System.Windows.Forms.DataGridViewAutoSizeColumnMode autoSizeMode)
        {
            var col = new DataGridViewColumn();
            col.Name = columnName;
            col.CellTemplate = cellTemplate;
            col.AutoSizeMode = autoSizeMode;
            this.OperatorGridView.Columns.Add(col);
        }

        /// <summary>
        /// The combo editing control currently shown by the grid. It is kept so CellEndEdit can
        /// detach its SelectedIndexChanged handler.
        /// </summary>
        System.Windows.Forms.ComboBox cachCombobox;
        private Dictionary<string, Part> allActuators;
        private Dictionary<string, string> allValves;

        /// <summary>
        /// Builds one combo cell of the given kind. When vi is null (the Add button), the size
        /// cells default to the smallest size, so minSizeRange and maxSizeRange must not be empty.
        /// </summary>
        private System.Windows.Forms.DataGridViewCell CreateCell(ColumnType type, ValveFamilyItem vi)
        {
            DataGridViewComboBoxCell cell = null;
            switch (type)
            {
                case ColumnType.eMin:
                    cell = new DataGridViewComboBoxCell();
                    // Sizes are bound as strings, so the cell values and the handlers that parse
                    // them go through double.ToString and double.Parse.
                    cell.DataSource = minSizeRange.ConvertAll<string>(d => d.ToString());
                    cell.Value = vi != null ? vi.Min.ToString() : minSizeRange[0].ToString();
                    break;
                case ColumnType.eMax:
                    cell = new DataGridViewComboBoxCell();
                    cell.DataSource = maxSizeRange.ConvertAll<string>(d => d.ToString());
                    cell.Value = vi != null ? vi.Max.ToString() : maxSizeRange[0].ToString();
                    break;
                case ColumnType.eSize:
                    // Lists each distinct actuator description once. The cell's Tag keeps the
                    // first actuator Part added, which AddButton uses as the new row's actuator.
                    cell = new DataGridViewComboBoxCell();
                    cell.MaxDropDownItems = 20;

                    foreach (var actuatorPair in this.allActuators)
                    {
                        string actuatorDesc = this.GetActuatorFullDesc(actuatorPair.Value);
                        // When the family's domain is eNone, only actuators whose domain is also
                        // eNone are listed. Any other domain allows every actuator.
                        if (!cell.Items.Contains(actuatorDesc) &&
                            (domain != FamilyType.eNone ||
                            Helper.GetPartFamilyType(actuatorPair.Value.Geometry.Domain) == FamilyType.eNone))
                        {
                            cell.Items.Add(actuatorDesc);
                            if (cell.Tag == null)
                            {
                                cell.Tag = actuatorPair.Value;
                            }
                        }
                    }
                    // Throwing here is what stops row building in InitializeGridView and AddButton
                    // with this message.
                    if (cell.Items.Count == 0 || cell.Tag == null)

                    {
                        throw new Exception(Properties.Resources.IDS_VOMH_NO_ACTUATORS);
                    }

                    // The default is the dictionary's first actuator. With domain eNone that
                    // actuator may have been filtered out, so the first listed item is used
                    // instead.
                    string toolTip = GetActuatorFullDesc(allActuators.First().Value);
                    if (domain == FamilyType.eNone)
                    {
                        toolTip = cell.Items[0].ToString();
                    }
                    cell.Value = vi != null ? vi.ActuatorDesc : toolTip;
                    cell.ToolTipText = cell.Value.ToString();
                    break;
            }
            return cell;
        }

        /// <summary>
        /// Full description used both as combo text and as the key for finding the actuator again
        /// in CachCombobox_SelectChanged.
        /// </summary>
        private string GetActuatorFullDesc(Part part)
        {
            return part[HelperUtils.PartSizeLongDesc].ToString();
        }

        /// <summary>
        /// Keeps each row's range consistent. Max offers only sizes at or above Min, and Min only
        /// sizes at or below Max. For example, with sizes 2, 3, 4 and 6 and Min 3, Max offers 3, 4
        /// and 6, and a Max of 2 is raised to 3.
        /// </summary>
        private void UpdateComboboxList(DataGridViewRow row, ColumnType ctype, ValveFamilyItem item)
        {
            if (ctype == ColumnType.eMax)
            {
                var cell = row.Cells[1] as DataGridViewComboBoxCell;
                if (cell != null)
                {
                    // Resetting to null first makes the cell drop its old bound list before the
                    // new one is assigned.
                    cell.DataSource = null;
                    cell.DataSource =
                        this.maxSizeRange.Where(s => s >= item.Min).ToList<double>().ConvertAll<string>(d => d.ToString());
                    if (item.Max < item.Min)
                    {
                        item.Max = item.Min;
                    }
                }
            }
            else
            {
                var cell2 = row.Cells[0] as DataGridViewComboBoxCell;
                if (cell2 != null)
                {
                    cell2.DataSource = null;
                    cell2.DataSource =
                        this.minSizeRange.Where(s => s <= item.Max).ToList<double>().ConvertAll<string>(d => d.ToString());
                    if (item.Min > item.Max)
                    {
                        item.Min = item.Max;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the warning icon, with the missing size ranges as its tooltip, when some family
        /// sizes are not covered by any row, and hides it otherwise.
        /// </summary>
        private void UpdateErrorMsgTooltip()
        {
            if (MissedActuatorSizes(out string msg))
            {
                string errorMsg = string.Format(Properties.Resources.IDS_VM_MISS_OPERATOR, msg);
                this.ErrorMsgContainer.Visibility = System.Windows.Visibility.Visible;
                this.ErrorMsgContainer.ToolTip = errorMsg;
            }
            else
            {
                this.ErrorMsgContainer.Visibility = System.Windows.Visibility.Collapsed;
                this.ErrorMsgContainer.ToolTip = null;
            }
        }

        /// <summary>
        /// Resolves the preview image path for a body/actuator template pair and displays it. In
        /// spec mode the body template name is first rewritten.
        /// </summary>
        private void UpdatePreviewImage(string bodyTmp, string actuatorTmp)
        {
            string valveImage;
            if (this.sourceType == SourceType.eSpec)
            {
                string bodySize = string.Empty;
                // Splits the template on '_'. The last piece is the size suffix when there is more
                // than one piece.
                var bodyPart = bodyTmp.Split('_');
                if (bodyPart.Length > 1)
                {
                    bodySize = bodyPart[bodyPart.Length - 1];
                }
                string name = bodyPart[0];
                try
                {
                    // Replaces the last three characters of the first piece with "000". For
                    // example, "ABC123_4" becomes "ABC000_4". A name shorter than three characters
                    // throws, the catch swallows it, and the template stays unchanged.
                    var bodyGeometry = name.Remove(name.Length - 3);

                    if (!String.IsNullOrEmpty(bodySize))
                    {
                        bodyTmp = string.Format("{0}000_{1}", bodyGeometry, bodySize);
                    }
                    else
                    {
                        bodyTmp = string.Format("{0}000", bodyGeometry);
                    }
                }
                catch { }

            }
            // The returned path may be empty or missing. SetPreviewImage then clears the preview.
            valveImage = PnP3dACPAdapter.getValveImage(bodyTmp, actuatorTmp);

            this.SetPreviewImage(valveImage);
        }


        /// <summary>
        /// Finds sizes of the family not covered by any row's Min..Max and formats them as runs,
        /// joined by ",\n". For example, with sizes 1, 2, 3, 4 and 6 and rows covering 1–2 and 6,
        /// indices 2 and 3 remain, giving "3 - 4". It returns true when at least one run exists.
        /// </summary>
        private bool MissedActuatorSizes(out string output)
        {
            output = string.Empty;
            List<List<string>> ranges = new List<List<string>>();
            List<string> range = null;
            ArrayList actuators = new ArrayList();
            for (int i = 0; i < this.minSizeRange.Count; i++)
            {
                actuators.Add(i);
            }
            foreach (DataGridViewRow row in this.OperatorGridView.Rows)
            {
                // EditedFormattedValue is used so a value being edited counts, not just the
                // committed one.
                double min = double.Parse(row.Cells[0].EditedFormattedValue.ToString());
                double max = double.Parse(row.Cells[1].EditedFormattedValue.ToString());
                // Both bounds are looked up in minSizeRange. This gives the same indices as
                // maxSizeRange because the two lists hold the same sorted values.
                int minIndex = this.minSizeRange.IndexOf(min);
                int maxIndex = this.minSizeRange.IndexOf(max);
                for (int i = minIndex; i <= maxIndex; i++)
                {
                    if (actuators.Contains(i))
                    {
                        actuators.Remove(i);
                    }
                }
            }
            // Walks the indices in size order, collecting consecutive uncovered indices into one
            // run and closing the run at the first covered index.
            for (int i = 0; i < this.maxSizeRange.Count; i++)
            {
                if (actuators.Contains(i))
                {
                    if (range == null)
                    {
                        range = new List<string>();
                    }
                    range.Add(this.minSizeRange[i].ToString());
                }
                else if (range != null)
                {
                    ranges.Add(range);
                    range = null;
                }
            }
            // Closes a run that reaches the largest size.
            if (range != null)
                ranges.Add(range);
            foreach (var item in ranges)
            {
                string min = item.First();
                string max = item.Last();
                if (!string.IsNullOrEmpty(output))
                {
                    output += ",\n";
                }
                // A single-size run prints one number. A longer run prints "first - last".
                if (min != max)
                {
                    output += string.Format("{0} - {1}", min, max);
                }
                else
                {
                    output += string.Format("{0}", min);
                }
            }
            return ranges.Count > 0;
        }

        /// <summary>
        /// Returns one body per distinct nominal diameter within the inclusive range min..max,
        /// keeping the first body the repository returns for each size.
        /// </summary>
        private List<Part> GetAllValveBodies(string partFamilyId, double min, Double max)
        {

            PartQueryResults pqr;
            if (this.sourceType == SourceType.eSpec)
            {
                pqr = this.GetPartsRepository().SelectPartsByFamilyGuid(HelperUtils.Valve, partFamilyId);
            }
            else
            {
                pqr = this.GetPartsRepository().SelectPartsByFamilyGuid(HelperUtils.ValveBody, partFamilyId);
            }
            Part part;
            List<Part> parts = new List<Part>();
            while ((part = pqr.NextPart()) != null)
            {
                if (part.NominalDiameter.Value >= min && part.NominalDiameter.Value <= max)
                {
                    if (parts.Where(s => s.NominalDiameter.CompareTo(part.NominalDiameter) == 0).Count() == 0)
                    {
                        parts.Add(part);
                    }
                }
            }
            return parts;
        }


        /// <summary>
        /// Writes every row's mapping and returns false if the family is missing or any target file
        /// is read-only or fails to save, which keeps the dialog open. Mappings are deduplicated by
        /// ValveOperatorMapping equality before saving.
        /// </summary>
        private bool Save()
        {
            // Fails at once when no family is selected or its id is empty. Otherwise every row in
            // valveItems becomes one mapping.
            bool result = true;
            string currentPartFamilyId = string.Empty;
            ArrayList mappings = new ArrayList();

            FamilyItem currentFamily = this.PartFamilyList.SelectedItem as FamilyItem;
            if (currentFamily != null && !string.IsNullOrEmpty(currentFamily.FamilyId))
            {
                currentPartFamilyId = currentFamily.FamilyId;
            }
            else
            {
                return false;
            }
            foreach (ValveFamilyItem vi in this.valveItems)
            {
                ValveOperatorMapping vOpMipping = new ValveOperatorMapping();
                vOpMipping.From = new NominalDiameter(vi.Min);
                vOpMipping.To = new NominalDiameter(vi.Max);
                vOpMipping.ValveBodies = vi.ValveBodies.ToArray();
                vOpMipping.Actuator = vi.Actuator;
                if (!mappings.Contains(vOpMipping))
                {
                    mappings.Add(vOpMipping);
                }
            }

            if (this.sourceType == SourceType.eSpec)
            {
                // When the checkbox is checked, the catalog is written first, using the catalog
                // family id taken from CatalogPartFamilyId of the first spec valve in the family.
                // A catalog failure sets result to false but does not stop the spec save below.
                if (SaveToCatalog.IsChecked.Value)
                {
                    if (!IsFileReadOnly(catalogFileObject.FileName))
                    {
                        string catalogFamilyId = string.Empty;
                        using (var pqr = this.specFileObject.PartsRepository.SelectPartsByFamilyGuid(HelperUtils.Valve, currentPartFamilyId))
                        {
                            Part valve;
                            while ((valve = pqr.NextPart()) != null)
                            {
                                catalogFamilyId = valve["CatalogPartFamilyId"].ToString();
                                break;
                            }
                        }

                        ValveOperatorMappingMgd map = new ValveOperatorMappingMgd(this.catalogFileObject.PartsRepository,
                            mappings, minSizeRange, catalogFamilyId, SourceType.eSpec, this.SnCManager);
                        if (!map.SaveToCatalog())
                        {
                            result = false;
                            MessageBox.Show(string.Format(Properties.Resources.IDS_VM_SAVE_FAILED, catalogFileObject.FileName));
                        }
                    }
                    else
                    {
                        result = false;
                        MessageBox.Show(string.Format(Properties.Resources.IDS_FILE_READ_ONLY_CANNOT_SAVE, catalogFileObject.FileName));
                    }
                }
                // The spec is always written in spec mode, unless its file or companion data file
                // is read-only.
                if (!IsFileReadOnly(specFileObject.FileName))
                {
                    ValveOperatorMappingMgd map = new ValveOperatorMappingMgd(this.GetPartsRepository(), mappings,
                           minSizeRange, currentPartFamilyId, SourceType.eSpec, this.SnCManager);
                    if (!map.SaveToSpec())
                    {
                        result = false;
                        MessageBox.Show(string.Format(Properties.Resources.IDS_VM_SAVE_FAILED, specFileObject.FileName));
                    }
                }
                else
                {
                    result = false;
                    MessageBox.Show(string.Format(Properties.Resources.IDS_FILE_READ_ONLY_CANNOT_SAVE, specFileObject.FileName));
                }
            }
            else
            {
                // Catalog mode writes only to the catalog, using the selected family id directly.
                if (!IsFileReadOnly(catalogFileObject.FileName))
                {
                    ValveOperatorMappingMgd map = new ValveOperatorMappingMgd(this.GetPartsRepository(), mappings,
                           minSizeRange, currentPartFamilyId, SourceType.eCatalog, this.SnCManager);
                    if (!map.SaveToCatalog())
                    {
                        result = false;
                        MessageBox.Show(string.Format(Properties.Resources.IDS_VM_SAVE_FAILED, catalogFileObject.FileName));
                    }
                }
                else
                {
                    result = false;
                    MessageBox.Show(string.Format(Properties.Resources.IDS_FILE_READ_ONLY_CANNOT_SAVE, catalogFileObject.FileName));
                }
            }

            return result;
        }

        /// <summary>
        /// Opens the help topic for this dialog by its key.
        /// </summary>
        private void InvokeHelp()
        {
            HelpHookup.InvokeHelp("ValveOperatorMappingDialog");
        }


        /// <summary>
        /// Disposes the previous bitmap before loading a new one, so only one image is held. A
        /// null, empty or missing path leaves the preview blank.
        /// </summary>
        private void SetPreviewImage(string filePath)
        {
            this.PreviewImg.Source = null;
            if (this.m_PreviewImage != null)
            {
                this.m_PreviewImage.Dispose();
                this.m_PreviewImage = null;
            }
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                this.m_PreviewImage = new Bitmap(filePath);
                this.PreviewImg.Source = HelperUtils.loadBitmap(this.m_PreviewImage);
            }
            else
            {
                this.PreviewImg.Source = null;
            }
        }

        #region EVENT HANDLER
        /// <summary>
        /// The grid may reuse the same editing control across cells. Removing each handler before
        /// adding it keeps it attached only once.
        /// </summary>
        private void OperatorGridView_EditingControlShowing(object sender, System.Windows.Forms.DataGridViewEditingControlShowingEventArgs e)
        {
            cachCombobox = e.Control as System.Windows.Forms.ComboBox;
            if (cachCombobox == null)
            {
                return;
            }
            // Owner drawing is required for DrawItem to fire, and that handler paints the items
            // and shows the tooltip.
            cachCombobox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;

            cachCombobox.SelectedIndexChanged -= CachCombobox_SelectChanged;
            cachCombobox.SelectedIndexChanged += CachCombobox_SelectChanged;

            cachCombobox.DrawItem -= CachCombobox_DrawItem;
            cachCombobox.DrawItem += CachCombobox_DrawItem;

            cachCombobox.DropDown -= CachCombobox_DropDown;
            cachCombobox.DropDown += CachCombobox_DropDown;

            cachCombobox.DropDownClosed -= CachCombobox_DropDownClosed;
            cachCombobox.DropDownClosed += CachCombobox_DropDownClosed;
        }

        /// <summary>
        /// Paints each item's text in black at the top-left of its bounds. While an item is
        /// highlighted, its full text is also shown in the tooltip next to the combo. Index -1
        /// means there is no item to draw.
        /// </summary>
        private void CachCombobox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            var comboBox = sender as System.Windows.Forms.ComboBox;
            if (comboBox == null)
                return;
            if (e.Index == -1)
            {
                return;
            }
            if ((e.State & System.Windows.Forms.DrawItemState.Selected) == System.Windows.Forms.DrawItemState.Selected)
            {
                try
                {
                    tooltip.Show(comboBox.Items[e.Index].ToString(), comboBox);
                }
                catch { }
            }
            e.DrawBackground();
            e.Graphics.DrawString(
               comboBox.Items[e.Index].ToString(),
               e.Font,
               System.Drawing.Brushes.Black,
               new System.Drawing.PointF(e.Bounds.X, e.Bounds.Y));
        }

        private void CachCombobox_DropDown(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Forms.ComboBox))
            {
                return;
            }
            tooltip.Active = true;
        }

        private void CachCombobox_DropDownClosed(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Forms.ComboBox))
            {
                return;
            }
            tooltip.Active = false;
        }

        /// <summary>
        /// Detaching SelectedIndexChanged once editing ends stops later index changes on the reused
        /// control from updating whichever row is current.
        /// </summary>
        private void OperatorGridView_CellEndEdit(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            if (cachCombobox != null)
            {
                cachCombobox.SelectedIndexChanged -= CachCombobox_SelectChanged;
                cachCombobox = null;
            }
        }

        /// <summary>
        /// Suppresses only errors whose context is exactly Formatting combined with PreferredSize.
        /// Other data errors keep the grid's default handling.
        /// </summary>
        private void OperatorGridView_DataError(object sender, System.Windows.Forms.DataGridViewDataErrorEventArgs e)
        {
            if (e.Context == (System.Windows.Forms.DataGridViewDataErrorContexts.Formatting | System.Windows.Forms.DataGridViewDataErrorContexts.PreferredSize))
            {
                e.ThrowException = false;
                return;
            }
        }

        /// <summary>
        /// Shows the preview for the current row's first valve body with its actuator. PreviewSizes
        /// lists the family sizes inside the row's Min..Max range, with the smallest selected.
        /// </summary>
        private void OperatorGridView_SelectionChanged(object sender, EventArgs e)
        {
            if (this.OperatorGridView.CurrentRow == null)
            {
                return;
            }
            DataGridViewRow row = this.OperatorGridView.CurrentRow;
            ValveFamilyItem item = row.Tag as ValveFamilyItem;
            if (item != null && item.ValveBodies.Count > 0)
            {
                string bodyTmp = item.ValveBodies[0][HelperUtils.ContentGeometryTemplate].ToString();
                string actuatorTmp = item.Actuator[HelperUtils.ContentGeometryTemplate].ToString();
                UpdatePreviewImage(bodyTmp, actuatorTmp);
            }
            PreviewSizes.ItemsSource = this.minSizeRange.Where(p => p >= item.Min && p <= item.Max);
            PreviewSizes.SelectedIndex = 0;
        }

        /// <summary>
        /// Applies a combo change to the current row's item, dispatching on column index, and then
        /// recomputes the missing-size warning.
        /// </summary>
        private void CachCombobox_SelectChanged(object sender, EventArgs e)
        {
            if (this.OperatorGridView.CurrentRow == null || this.OperatorGridView.CurrentCell == null)
            {
                return;
            }
            DataGridViewRow row = this.OperatorGridView.CurrentRow;
            DataGridViewCell cell = this.OperatorGridView.CurrentCell;

            ValveFamilyItem item = row.Tag as ValveFamilyItem;
            if (item != null)
            {
                int columnIndex = cell.ColumnIndex;
                // A new Min narrows the Max list and refetches the bodies for the new range. A
                // change in column 1 does the same in reverse.
                if (columnIndex == 0)
                {
                    item.Min = double.Parse(cell.EditedFormattedValue.ToString());
                    this.UpdateComboboxList(this.OperatorGridView.CurrentRow, ColumnType.eMax, item);
                    item.ValveBodies = GetAllValveBodies(item.ValveFamilyId, item.Min, item.Max);
                }
                else if (columnIndex == 1)
                {
                    item.Max = double.Parse(cell.EditedFormattedValue.ToString());
                    this.UpdateComboboxList(this.OperatorGridView.CurrentRow, ColumnType.eMin, item);
                    item.ValveBodies = GetAllValveBodies(item.ValveFamilyId, item.Min, item.Max);
                }
                else if (columnIndex == 2)
                {
                    try
                    {
                        // Finds the first actuator whose full description equals the chosen text.
                        // If nothing matches, First throws, the catch swallows it, and the row
                        // keeps its previous actuator.
                        var actTmp = allActuators.First(p => this.GetActuatorFullDesc(p.Value) == cell.EditedFormattedValue.ToString());
                        item.Actuator = actTmp.Value;
                        if (item.ValveBodies.Count > 0)
                        {
                            string bodyTmp = item.ValveBodies[0][HelperUtils.ContentGeometryTemplate].ToString();
                            string actuatorTmp = item.Actuator[HelperUtils.ContentGeometryTemplate].ToString();
                            UpdatePreviewImage(bodyTmp, actuatorTmp);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

            }

            UpdateErrorMsgTooltip();
        }

        /// <summary>
        /// Choosing another family rebuilds the grid from the repository, so unsaved edits to the
        /// current family are lost.
        /// </summary>
        private void PartFamilyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // to void wrong execution when header was created
            if (this.IsActive)
            {
                this.InitializeGridView();
            }
        }

        /// <summary>
        /// Closes only after a fully successful save, so a read-only file or failed save leaves the
        /// dialog open.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Save())
            {
                this.Close();
            }
        }

        /// <summary>
        /// After a successful save the grid is rebuilt from the repository, so it shows the
        /// mappings as PrepairValues reads them back.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Save())
            {
                this.InitializeGridView();
            }
        }

        /// <summary>
        /// Exit the dialog
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving, so pending edits are discarded.
            this.Close();
        }

        /// <summary>
        /// F1 opens the same help topic as the Help button.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                this.InvokeHelp();
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            this.InvokeHelp();
        }

        /// <summary>
        /// Adds a row whose Min and Max default to the smallest family size and whose actuator is
        /// the first one listed in the new actuator cell.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty actuator dictionary is caught here before CreateCell runs.
            if (allActuators.Count == 0)
            {
                MessageBox.Show(Properties.Resources.IDS_VOMH_NO_ACTUATORS);
                return;
            }
            var row = new DataGridViewRow();
            try
            {
                row.Cells.Add(this.CreateCell(ColumnType.eMin, null));
                row.Cells.Add(this.CreateCell(ColumnType.eMax, null));
                row.Cells.Add(this.CreateCell(ColumnType.eSize, null));
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return;
            }

            FamilyItem familyItem = this.PartFamilyList.SelectedItem as FamilyItem;
            // The row is added to valveItems, and so saved, only when a family is selected. The
            // grid row is added either way.
            if (familyItem != null)
            {
                ValveFamilyItem vItem = new ValveFamilyItem();
                vItem.Max = this.maxSizeRange[0];
                vItem.Min = this.minSizeRange[0];
                vItem.ValveFamilyLongDesc = familyItem.FamilyDesc;
                vItem.ValveFamilyId = familyItem.FamilyId;
                // The actuator cell's Tag holds the first actuator Part that CreateCell listed.
                vItem.Actuator = (Part)row.Cells[2].Tag;
                vItem.ValveBodies = GetAllValveBodies(vItem.ValveFamilyId, vItem.Max, vItem.Min);
                row.Tag = vItem;
                this.valveItems.Add(vItem);
            }
            this.OperatorGridView.Rows.Add(row);
            this.UpdateErrorMsgTooltip();
        }


        /// <summary>
        /// Removing the item from valveItems keeps Save from writing it. The warning is then
        /// recomputed without this row's range.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var row = this.OperatorGridView.CurrentRow;
            if (row != null)
            {
                this.valveItems.Remove((ValveFamilyItem)row.Tag);
                this.OperatorGridView.Rows.Remove(row);
                UpdateErrorMsgTooltip();
            }
        }
        #endregion

        /// <summary>
        /// Entry in the family list. PartFamilyList displays and sorts entries by FamilyDesc, and
        /// PrepairValues and Save read FamilyId.
        /// </summary>
        public class FamilyItem
        {
            string familyId;
            string familyDesc;

            public string FamilyId { get => familyId; set => familyId = value; }
            public string FamilyDesc { get => familyDesc; set => familyDesc = value; }
        }
    }
}
