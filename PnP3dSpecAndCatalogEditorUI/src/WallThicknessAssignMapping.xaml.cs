/*
 * Runs a dialog that assigns wall thicknesses to the ports of a pipe spec's parts, using the wall
 * thickness mapping tables of DIN catalogs referenced by that spec. The upper list shows the
 * spec's engineering items, and selecting a single row fills the lower list with that part's
 * ports. The dialog also shows the properties used to match against the selected catalog's table.
 * Edits to the lower list are written to the ports when the selection moves on or Apply is
 * pressed. When the mapping or the match criteria changed, Apply also recomputes every other
 * listed part from the table. Every change is recorded under one undo marker, which Apply discards
 * and closing without Apply undoes back to.
 */
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class WallThicknessAssignMapping : Window
    {
        /// <summary>
        /// Manager for the spec preview list and the progress dialog; it is the only manager given
        /// SpecPreview_Handler, so selection changes in the port list never trigger a save or
        /// refill.
        /// </summary>
        private SnCManager m_SnCManager;
        /// <summary>
        /// Separate manager for the port list, so the port list's events stay apart from the
        /// preview list's handler.
        /// </summary>
        private SnCManager m_SnCManagerPorts;

        private SpecFileObject m_SFO;
        /// <summary>
        /// Undo start mark written at the end of setup; Apply discards it, and PreClose undoes back
        /// to it.
        /// </summary>
        private static string s_UndoMarker = "AssignWallThicknessDialog";
        /// <summary>
        /// PropertyMatchRow items bound to the match criteria list, in a fixed order with nominal
        /// diameter first.
        /// </summary>
        private ArrayList m_RequiredProperties = new ArrayList();
        /// <summary>
        /// Holds only the DIN catalogs the spec references, under the caller's keys; the catalog
        /// combo looks entries up by file name, so a key must equal the catalog's FileName to be
        /// found.
        /// </summary>
        private Dictionary<string, CatalogFileObject> m_CatalogFileobjects;

        private CatalogListView m_SpecPreviewListView = null;
        private CatalogListView m_PortProperiesListView = null;

        private string m_activedCatalogName = string.Empty;
        /// <summary>
        /// Part whose ports are shown in the port list, or null when none is shown; SavePortList
        /// writes only to this part.
        /// </summary>
        private Autodesk.ZenlaTro.PartsRepository.Part m_Part = null;
        /// <summary>
        /// Set when the mapping table or the match criteria change; SaveAllPartPorts recomputes all
        /// parts only while it is set, then clears it.
        /// </summary>
        private bool m_CompleteRefresh = false;

        /// <summary>
        /// Ids of parts whose ports were saved from the port list; the bulk recompute skips them so
        /// hand-picked values are not overwritten. The same id may be added more than once.
        /// </summary>
        private ArrayList m_ModifiedPartIds = new ArrayList();

        //constructor
        public WallThicknessAssignMapping(ref SpecFileObject SFO, string activedCatalogName, ref Dictionary<string, CatalogFileObject> CatalogFileObjects)
        {
            // The generated XAML controls must exist before ExtraInitializeComponent assigns the
            // list views to their borders.
            this.InitializeComponent();
            m_activedCatalogName = activedCatalogName;
            ExtraInitializeComponent(ref SFO, ref CatalogFileObjects);
        }

        /// <summary>
        /// Order matters: the criteria rows and the preview rows must exist before
        /// PopulateCatalogCombo selects a catalog, because that selection fills the port list from
        /// both. The undo mark comes last, so setup itself is not undone on cancel.
        /// </summary>
        private void ExtraInitializeComponent(ref SpecFileObject SFO, ref Dictionary<string, CatalogFileObject> CatalogFileObjects)
        {
            this.Icon = HelperUtils.loadIcon(PnPAcExeBrandRes.Resourses.SEAppIco);
            m_SnCManager = new SpecAndCatalogManager(this);
            m_SnCManagerPorts = new SpecAndCatalogManager(this);
            m_SFO = SFO;
            m_CatalogFileobjects = new Dictionary<string, CatalogFileObject>();
            foreach (KeyValuePair<string, CatalogFileObject> pair in CatalogFileObjects)
            {
                if (Helper.IsValidDINCatalog(pair.Value.PartsRepository) &&
                    m_SFO.PipePartSpecification.ReferencedCatalogs.Contains(pair.Value.PartsRepository.Name))
                {
                    m_CatalogFileobjects.Add(pair.Key, pair.Value);
                }
            }
            m_SpecPreviewListView = new CatalogListView(ref m_SnCManager, CatalogListView.ParentType.AssignDialog);
            this.SpecPreviewBorder.Child = m_SpecPreviewListView;

            //Initializing the Port Properties list
            m_PortProperiesListView = new CatalogListView(ref m_SnCManagerPorts, CatalogListView.ParentType.AssignPortsDialog);
            this.PortPropertiesBorder.Child = m_PortProperiesListView;

            PopulateRequiredPropertiesList();
            m_SnCManager.AddHandler(SpecPreview_Handler);
            RefreshView();
            SpecNameTextBlock.Text = string.Format(Properties.Resources.IDS_AWTM_CURRENTSPECPARTS, m_SFO.PartsRepository.Name);
            PopulateCatalogCombo();

            m_SFO.UndoRecorder.WriteStartMark(s_UndoMarker);
        }

        // This Handler gets triggered by the SpecPreviewListView control
        void SpecPreview_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            // SavePortList runs first because PopulatePortsList resets m_Part and the port rows;
            // in the other order, the edits would be lost or written to the newly selected part.
            if (e.EventType == SnCEventType.SelectionChangedEvent)
            {
                SavePortList();
                PopulatePortsList();
            }
        }

        #region Event Handlers       
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            PreClose();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        private void InvokeHelp()
        {
            HelpHookup.InvokeHelp("AssignDINWallThicknessMappingDialog");
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                InvokeHelp();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            PreClose();
            // Cancel never discards the undo marker, so the undo in PreClose reverts the port,
            // table and settings changes made while the dialog was open.
            this.Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // SavePortList runs before the bulk recompute so the shown part is marked modified and
            // skipped; it can also add a table entry, which sets m_CompleteRefresh for the
            // recompute.
            SavePortList();
            SaveAllPartPorts();
            SaveAllRequiredProperties();
            // Dropping the undo record under the marker keeps the changes, unlike Cancel, which
            // undoes back to it.
            m_SFO.UndoRecorder.DiscardUndo(s_UndoMarker);
            m_SFO.SpecModified = true;
            this.Close();
        }

        private void EditMappingTable_Click(object sender, RoutedEventArgs e)
        {

            WallThicknessEditMapping wtem = new WallThicknessEditMapping(m_activedCatalogName, ref m_CatalogFileobjects)
            {
                Owner = this
            };
            bool? result = wtem.ShowDialog();
            if (result == true)
            {
                // Existing port values are not refreshed here; the recompute happens in
                // SaveAllPartPorts when Apply is pressed.
                m_CompleteRefresh = true;
            }
        }

        private void CatalogsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refills the port rows from the newly selected catalog's table without first saving
            // the current rows.
            PopulatePortsList();
        }
        #endregion

        #region Event Handlers
        private void RequiredMatchCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Refills the port rows with the new criteria, and flags a full recompute so Apply
            // reapplies them to every part.
            PopulatePortsList();
            m_CompleteRefresh = true;
        }

        private void Form_Loaded(Object Sender, EventArgs args)
        {
            Helper.DisableMaxmizeAndMinimizBox(this);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Seven criteria, each with a default required flag; only nominal diameter is compulsory.
        /// The DataContext is set to null first, so the list rebinds to the same ArrayList
        /// instance.
        /// </summary>
        private void PopulateRequiredPropertiesList()
        {
            m_RequiredProperties.Clear();
            PopulateRequiredPropertiesList(true, true, HelperUtils.NominalDiameter, Helper.GetPropertyDisplayName(m_SFO.PartsRepository,
                HelperUtils.NominalDiameter));
            PopulateRequiredPropertiesList(true, false, HelperUtils.IndustryStd, Helper.GetPropertyDisplayName(m_SFO.PartsRepository,
                HelperUtils.IndustryStd));
            PopulateRequiredPropertiesList(true, false, HelperUtils.PressureClass, Helper.GetPropertyDisplayName(m_SFO.PartsRepository,
                HelperUtils.PressureClass));
            PopulateRequiredPropertiesList(true, false, HelperUtils.Material, Helper.GetPropertyDisplayName(m_SFO.PartsRepository,
                HelperUtils.Material));
            PopulateRequiredPropertiesList(false, false, HelperUtils.DesignStd, Helper.GetPropertyDisplayName(m_SFO.PartsRepository,
                HelperUtils.DesignStd));
            PopulateRequiredPropertiesList(true, false, HelperUtils.DesignPressureFactor, Helper.GetPropertyDisplayName(m_SFO.PartsRepository,
                HelperUtils.DesignPressureFactor));
            PopulateRequiredPropertiesList(false, false, HelperUtils.Schedule, Helper.GetPropertyDisplayName(m_SFO.PartsRepository,
                HelperUtils.Schedule));

            this.MappingCritetiaListView.DataContext = null;
            this.MappingCritetiaListView.DataContext = m_RequiredProperties;
        }

        private void PopulateRequiredPropertiesList(bool bPropertyRequired, bool bPropertyCumpolsary, string PropertyName, string PropertyDisplayName)
        {
            // A stored list can only turn defaults off. With stored {NominalDiameter, Material},
            // industry standard, pressure class and design pressure factor become not required.
            // Design standard and schedule stay off even if listed, because their default is
            // false. An empty stored list keeps all defaults.
            if (m_SFO.PipePartSpecification.SpecSettings.WallThicknessMatchProperties.Count > 0)
            {
                if (!m_SFO.PipePartSpecification.SpecSettings.WallThicknessMatchProperties.Contains(PropertyName))
                    bPropertyRequired = false;
            }
            PropertyMatchRow PRow = new PropertyMatchRow(PropertyName, PropertyDisplayName, bPropertyRequired, bPropertyCumpolsary);
            m_RequiredProperties.Add(PRow);
        }

        /// <summary>
        /// Writes the port list's wall thickness choices into m_Part's ports, matching rows to
        /// ports by nominal diameter. Rows whose selection is empty or does not parse as a number
        /// are skipped.
        /// </summary>
        private void SavePortList()
        {
            if (m_Part == null)
            {
                return;
            }
            PortCollection Ports = m_Part.Ports;
            if ((Ports == null) || (Ports.Count == 0))
            {
                return;
            }

            ArrayList aItemRows = this.m_PortProperiesListView.GetAllListItems();
            if (aItemRows == null || (aItemRows.Count == 0))
            {
                return;
            }

            foreach (CatalogPartRow cpr in aItemRows)
            {
                CatalogComboItem cci = cpr.PropertyValue(HelperUtils.WallThickness) as CatalogComboItem;
                if (cci != null)
                {
                    string Selected = cci.SelectedItem as string;
                    if (!string.IsNullOrEmpty(Selected))
                    {
                        double val = -1;
                        if (double.TryParse(Selected, out val))
                        {
                            // The prompt is issued at most once per row, even when several ports
                            // share the row's diameter.
                            bool Prompt = true;
                            foreach (Port P in Ports)
                            {
                                if (P != null)
                                {
                                    // A typed value not among the combo's items offers to add a
                                    // mapping entry, before the value is assigned, so the port's
                                    // old value is compared. Example: a row with diameter 100 and
                                    // a typed "5.6", with ports at 100, 100 and 50: the first port
                                    // prompts, both 100 ports get 5.6, and the 50 port is
                                    // untouched.
                                    if (!cci.ItemsCollection.Contains(cci.SelectedItem) && Prompt &&
                                        P.NominalDiameter.Equals(cpr.PropertyValue(HelperUtils.NominalDiameter)))
                                    {
                                        PromptToSaveWallThickness(cci.SelectedItem, m_Part, P);
                                        Prompt = false;
                                    }
                                    if (P.NominalDiameter.Equals(cpr.PropertyValue(HelperUtils.NominalDiameter)))
                                    {
                                        P[HelperUtils.WallThickness] = val;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Recorded whenever the part has ports and rows, even if no value changed.
            m_ModifiedPartIds.Add(m_Part.PartId);
        }

        /// <summary>
        /// m_Part is cleared first, so any early return below leaves no part for SavePortList to
        /// write to. Ports are shown only when a catalog is selected and exactly one preview row is
        /// selected.
        /// </summary>
        private void PopulatePortsList()
        {
            this.m_PortProperiesListView.DataContext = null;
            m_PortProperiesListView.SetDataContext(null, true);
            m_Part = null;

            CatalogFileObject CatFileObject = FetchSelectedCatalogItem();
            if (CatFileObject == null)
            {
                return;
            }

            ArrayList selectedrows = m_SpecPreviewListView.GetSelectedList();
            if ((selectedrows == null) || (selectedrows.Count == 0) || (selectedrows.Count > 1))
            {
                return;
            }

            CatalogPartRow cpr = selectedrows[0] as CatalogPartRow;
            if (cpr == null)
            {
                return;
            }

            Object oPartID = cpr.PropertyValue(PnPDatabase.PnPID);
            if (oPartID == null)
            {
                return;
            }
            int PartID = -1;
            // A failed parse leaves PartID at 0, which the next check rejects.
            int.TryParse(oPartID.ToString(), out PartID);
            if (PartID <= 0)
            {
                return;
            }

            m_Part = m_SFO.PartsRepository.FindPart(PartID);
            if (m_Part == null)
            {
                return;
            }
            string partSizeLongDesc = m_Part[HelperUtils.PartSizeLongDesc] as string;
            if (!string.IsNullOrEmpty(partSizeLongDesc))
            {
                this.SelectedPartTextBlock.Text = partSizeLongDesc;
            }
            PortCollection PortCol = m_Part.Ports;
            if (PortCol == null)
            {
                return;
            }

            StringCollection columnnames = new StringCollection();
            StringCollection columndisplayNames = new StringCollection();
            Helper.GetWallThicknessPortListProperties(m_SFO, ref columnnames, ref columndisplayNames);

            // Rows are built against the selected catalog's table, using only the currently
            // required match properties.
            CatalogListViewData aRows = CatalogHelper.FetchPortRowsForWallThickness(CatFileObject, m_Part, PortCol, columnnames, columndisplayNames, GetRequiredPropertyNames());

            //Set the data to the catalog list view
            this.m_PortProperiesListView.DataContext = null;
            m_PortProperiesListView.SetDataContext(aRows, true);
        }

        private void RefreshView()
        {
            StringCollection PropertyNames = new StringCollection();
            StringCollection DisplayPropertyNames = new StringCollection();
            Helper.GetWallThicknessPreviewListProperties(m_SFO, ref PropertyNames, ref DisplayPropertyNames);

            // Fills the preview list with the spec's engineering items, using the wall thickness
            // preview columns; the two empty strings apply no extra filter values to the fetch.
            CatalogListViewData aRows = CatalogHelper.FetchRowArray(m_SFO.PartsRepository, m_SFO.FileName, HelperUtils.EngineeringItems,
                string.Empty, string.Empty, PropertyNames, DisplayPropertyNames);

            m_SpecPreviewListView.SetDataContext(aRows, true);
        }

        /// <summary>
        /// Names are returned in list order, for example {NominalDiameter, Material};
        /// PromptToSaveWallThickness appends to this new collection, leaving m_RequiredProperties
        /// unchanged.
        /// </summary>
        private StringCollection GetRequiredPropertyNames()
        {
            StringCollection Properties = new StringCollection();
            foreach (PropertyMatchRow pmr in m_RequiredProperties)
            {
                if (pmr.PropertyRequired)
                {
                    Properties.Add(pmr.PropertyName);
                }
            }
            return Properties;
        }

        private void PopulateCatalogCombo()
        {
            if (m_CatalogFileobjects == null)
            {
                return;
            }
            ComboBoxItem DefaultCbi = null;
            foreach (CatalogFileObject cfo in m_CatalogFileobjects.Values)
            {
                ComboBoxItem cbmItem = new ComboBoxItem();
                // The tooltip holds the file name, which FetchSelectedCatalogItem later uses as
                // the dictionary key.
                cbmItem.Content = cfo.PartsRepository.Name;
                cbmItem.ToolTip = cfo.FileName;
                this.CatalogsComboBox.Items.Add(cbmItem);
                if (cfo.FileName == m_activedCatalogName)
                {
                    DefaultCbi = cbmItem;
                }
            }
            // The catalog whose file name equals the active catalog is preselected, otherwise the
            // first one; setting the selection raises SelectionChanged, which fills the port list.
            if (DefaultCbi != null)
            {
                this.CatalogsComboBox.SelectedItem = DefaultCbi;
            }
            else if (this.CatalogsComboBox.Items.Count > 0)
            {
                this.CatalogsComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns null when no item is selected, when the tooltip is missing or empty, or when no
        /// dictionary key matches the file name.
        /// </summary>
        private CatalogFileObject FetchSelectedCatalogItem()
        {
            ComboBoxItem cbmItem = this.CatalogsComboBox.SelectedItem as ComboBoxItem;
            if (cbmItem == null)
            {
                return null;
            }
            if (cbmItem.ToolTip == null)
            {
                return null;
            }
            string str = cbmItem.ToolTip.ToString();
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            if (m_CatalogFileobjects == null)
            {
                return null;
            }
            CatalogFileObject catalogFileObject = null;
            this.m_CatalogFileobjects.TryGetValue(str, out catalogFileObject);
            return catalogFileObject;
        }
        /// <summary>
        /// Redo recording is switched off around the undo, so the rollback leaves no redo entries,
        /// and is then restored to its earlier state. Errors from the undo are ignored so the
        /// dialog can still close.
        /// </summary>
        private void PreClose()
        {
            bool redoEnabled = m_SFO.UndoRecorder.EnableRedoRecording(false);
            try
            {
                m_SFO.UndoRecorder.Undo(s_UndoMarker);
            }
            catch (Exception)
            { }
            finally
            {
                m_SFO.UndoRecorder.EnableRedoRecording(redoEnabled);
            }
        }

        /// <summary>
        /// Iterates all preview rows and sets each port's wall thickness from the catalog table,
        /// skipping parts already saved from the port list. Ports for which the helper returns an
        /// empty description keep their current value.
        /// </summary>
        private void SaveAllPartPorts()
        {
            if (!m_CompleteRefresh)
            {
                return;
            }

            CatalogFileObject CatFileObject = FetchSelectedCatalogItem();
            if (CatFileObject == null)
            {
                return;
            }

            ArrayList RowList = m_SpecPreviewListView.GetAllListItems();
            if ((RowList == null) || (RowList.Count == 0))
            {
                return;
            }

            StringCollection PropertyNames = GetRequiredPropertyNames();

            ProgressDialog PD = null;
            // A progress dialog is shown only for more than 40 rows, with a step of 100 divided by
            // the row count; for 50 rows, each processed part advances it by 2. Skipped parts do
            // not step.
            if (RowList.Count > 40)
            {
                PD = new ProgressDialog(ref m_SnCManager, (100.0 / RowList.Count));
                PD.SetMainOperationText(Properties.Resources.IDS_PROGRESS_AWTM_UPDATING);
                PD.Owner = this;
                PD.Show();
            }

            // Starts null, and the same reference is passed by ref to every GetWallThicknesses
            // call in the loop.
            Dictionary<ArrayList, KeyValuePair<double, string>> WallThicknessesLookup = null;

            foreach (CatalogPartRow cpr in RowList)
            {
                if (cpr != null)
                {
                    object PartIDValue = cpr.PropertyValue(PnPDatabase.PnPID);
                    if (PartIDValue != null)
                    {
                        int PartID = -1;
                        int.TryParse(PartIDValue.ToString(), out PartID);
                        if (PartID > 0)
                        {
                            Part aPart = m_SFO.PartsRepository.FindPart(PartID);
                            if ((aPart != null) && (!m_ModifiedPartIds.Contains(aPart.PartId)))
                            {
                                PortCollection PortCol = aPart.Ports;
                                if (PortCol == null)
                                {
                                    continue;
                                }

                                if (PD != null)
                                {
                                    PD.SetSubOperationText(Properties.Resources.IDS_PROGRESS_AWTM_UPDATINGPART +
                                        (aPart[HelperUtils.PartSizeLongDesc])?.ToString());
                                    PD.ProgressStep();
                                }

                                foreach (Port aPort in PortCol)
                                {
                                    KeyValuePair<double, string> WallThickness = CatalogHelper.GetWallThicknesses(aPort, aPart, CatFileObject,
                                       PropertyNames, ref WallThicknessesLookup);

                                    if (!string.IsNullOrEmpty(WallThickness.Value))
                                    {
                                        aPort[HelperUtils.WallThickness] = WallThickness.Key;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (PD != null)
            {
                PD.ProgressStepComplete();
            }
            // Cleared so another Apply does nothing more unless criteria or the table change
            // again.
            m_CompleteRefresh = false;

        }

        /// <summary>
        /// Adds a wall thickness mapping entry built from the port's and part's match values, after
        /// the user confirms. Nothing happens when the new value equals the port's current one
        /// (case-insensitive) or when the dialog returns false.
        /// </summary>
        private void PromptToSaveWallThickness(string NewWallThickness, Autodesk.ZenlaTro.PartsRepository.Part part, Autodesk.ZenlaTro.PartsRepository.Port port)
        {
            if (string.Compare(port[HelperUtils.WallThickness].ToString(), NewWallThickness, true) == 0)
            {
                return;
            }
            WallThicknessAddDialog WTAD = new WallThicknessAddDialog(NewWallThickness)
            {
                Owner = this
            };
            var diagResult = WTAD.ShowDialog();
            if (diagResult == false)
            {
                return;
            }

            if (m_Part == null)
            {
                return;
            }

            StringCollection PropertyNames = GetRequiredPropertyNames();
            ArrayList PropertyValues = new ArrayList();
            // The length unit is always appended, so a new entry records the diameter's units as
            // well as the match properties. Example: required {NominalDiameter, Material} gives
            // names {NominalDiameter, Material, LengthUnit}. The values are the port's diameter,
            // Material from the port, else the part, else empty, and the diameter's units.
            PropertyNames.Add(HelperUtils.LengthUnit);
            foreach (string PName in PropertyNames)
            {
                if (PName == HelperUtils.NominalDiameter)
                {
                    PropertyValues.Add(port.NominalDiameter);
                    continue;
                }
                if (PName == HelperUtils.LengthUnit)
                {
                    NominalDiameter ND = port.NominalDiameter;
                    if (!ND.IsNull)
                    {
                        // An empty string is added when the diameter is null so PropertyValues
                        // stays index-aligned with PropertyNames for the copy loop below.
                        PropertyValues.Add(ND.Units);
                    }
                    else
                    {
                        PropertyValues.Add(string.Empty);
                    }
                    continue;
                }
                if (port.PropertyNames.Contains(PName))
                {
                    PropertyValues.Add(port[PName]);
                    continue;
                }
                if (part.PropertyNames.Contains(PName))
                {
                    PropertyValues.Add(part[PName]);
                    continue;
                }
                PropertyValues.Add(string.Empty);
            }

            CatalogFileObject CatFileObj = FetchSelectedCatalogItem();

            WallThicknessMappingTable Table = CatFileObj.PipePartCatalog.WallThicknessMappingTable;
            if (Table == null)
            {
                return;
            }
            WallThicknessMapEntry NewEntry = Table.NewMapEntry();
            if (NewEntry == null)
            {
                return;
            }

            for (int i = 0; i < PropertyNames.Count; i++)
            {
                // The diameter goes to the typed NominalDiameter member, and only when it is
                // non-null; all other values are set through the indexer.
                if (PropertyNames[i] == HelperUtils.NominalDiameter)
                {
                    object oNomDia = PropertyValues[i];
                    if (oNomDia != null)
                    {
                        NominalDiameter ND = (NominalDiameter)oNomDia;
                        if (!ND.IsNull)
                        {
                            NewEntry.NominalDiameter = ND;
                        }
                    }
                    continue;
                };
                NewEntry[PropertyNames[i]] = PropertyValues[i];
            }
            NewEntry[HelperUtils.WallThickness] = NewWallThickness;
            Table.Add(NewEntry);

            CatFileObj.CatalogModified = true;
            // The table changed, so Apply will recompute the other parts against the new entry.
            m_CompleteRefresh = true;
        }

        /// <summary>
        /// Replaces the spec's stored match list with the currently required names, which
        /// PopulateRequiredPropertiesList reads the next time the dialog opens.
        /// </summary>
        private void SaveAllRequiredProperties()
        {
            StringCollection Properties = GetRequiredPropertyNames();
            m_SFO.PipePartSpecification.SpecSettings.WallThicknessMatchProperties.Clear();
            foreach (string PName in Properties)
            {
                m_SFO.PipePartSpecification.SpecSettings.WallThicknessMatchProperties.Add(PName);
            }
        }
        #endregion

        #region Interface to the parent window
        /// <summary>
        /// Lets the owner window select preview rows whose property matches the given values; the
        /// preview list itself does the matching.
        /// </summary>
        public void SetSelectedItem(string PropertyName, ArrayList PropertyValues)
        {
            m_SpecPreviewListView.SetSelectedItem(PropertyName, PropertyValues);
        }
        #endregion
    }

}
