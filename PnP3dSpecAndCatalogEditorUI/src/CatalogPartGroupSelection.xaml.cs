/*
 * Hosts the catalog side of the spec editor: a combo box of opened catalog files, a common-filter
 * panel, a property-override panel and a catalog part list, all sharing one SnCManager. User
 * actions and panel changes travel as SnCManager events: this control raises requests such as
 * opening a catalog, loading a selected file or adding parts to the spec, and its registered
 * handler reacts to filter changes, list selection, group expansion and find-part requests. The
 * catalog in use is held in m_CurCatalogFileObject, which SetCatalog sets and the queries read the
 * parts repository from; when it is null the list is emptied and row fetching and adding return
 * early. Refreshing the list picks the part class to query from the filter values, fetches the
 * rows, and on a full refresh refills each common filter's value list from the catalog database.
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
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for CatalogPartGroupSelection.xaml
    /// </summary>
    public partial class CatalogPartGroupSelection : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Property name/value pairs from the last IncludePropertiesChanged event;
        /// AddIncludedProperties copies each onto a catalog part that already has a property of
        /// that name, and only while m_bIncludeProperties is true.
        /// </summary>
        private Dictionary<string, string> m_IncludeProperties = new Dictionary<string, string>();
        private SnCManager m_SnCManager;
        private SpecCommonFilters m_CommonFilters;
        private PropertyOverrides m_PropertyOverrides;
        private CatalogListView m_CatalogView;

        /// <summary>
        /// Catalog whose rows fill the list; null means no catalog is selected, in which case row
        /// fetching and adding to the spec return early and the caption falls back to the generic
        /// title.
        /// </summary>
        private CatalogFileObject m_CurCatalogFileObject;
        private bool m_bIncludeProperties = false;

        /// <summary>
        /// The manager is passed by ref and then shared by the three child panels created in
        /// ExtraInitializeComponent.
        /// </summary>
        public CatalogPartGroupSelection(ref SnCManager sncManager)
        {
            InitializeComponent();
            // Runs after InitializeComponent because it adds children to the grids declared in
            // XAML, which do not exist before then.
            ExtraInitializeComponent(ref sncManager);
        }

        /// <summary>
        /// Builds the three child panels on the same manager, registers this control's event
        /// handler with it, places the panels into their placeholder grids and starts in the
        /// expanded state: chevron at 180 degrees with Tag false.
        /// </summary>
        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;
            m_CommonFilters = new SpecCommonFilters(ref sncManager);
            m_PropertyOverrides = new PropertyOverrides(ref sncManager);
            m_CatalogView = new CatalogListView(ref sncManager, CatalogListView.ParentType.CatalogPartGroupSelection);
            m_SnCManager.AddHandler(CatalogPartGroupSelection_Handler);

            //Add the controls in all the placeholders
            CommonFiltersGrid.Children.Add(m_CommonFilters);
            CommonPropertiesGrid.Children.Add(m_PropertyOverrides);
            CatalogPartListViewGrid.Children.Add(m_CatalogView);

            RotateChevron(180);
            Chevron.Tag = false;
        }

        #region UI functions
        /// <summary>
        /// Toggles between collapsed and expanded. Chevron.Tag holds the state as a bool: true
        /// means the panels below the combo box are collapsed and the chevron is drawn at 0
        /// degrees, false means expanded at 180 degrees.
        /// </summary>
        private void Chevron_Click(object sender, RoutedEventArgs e)
        {
            // Tag is set to false in ExtraInitializeComponent, so the first click collapses.
            if (Chevron.Tag is false)
            {
                // minimize
                ControlVisibility(true);
                Chevron.Tag = true;
                RotateChevron(0);
            }
            else
            {
                // maximize
                ControlVisibility(false);
                Chevron.Tag = false;
                RotateChevron(180);
            }

            // Raise an event to broadcast the selection changed
            var chevronData = new ChevronData((bool)Chevron.Tag);
            // The broadcast carries the new Tag value, so listeners receive true after a collapse
            // and false after an expand.
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.CatalogChevronClick, chevronData));
        }

        /// <summary>
        /// Combo entries come in two kinds: catalog entries, whose Content is the catalog text and
        /// ToolTip the file name, and command entries whose Content is a TextBlock, recognised here
        /// by a Tag of "OpenCatalog". A catalog entry is not loaded here; its file name is
        /// broadcast as eCatalogEditorStatusItemLoaded for a listener to act on.
        /// </summary>
        private void CatalogPartComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strComboBoxItemName = string.Empty;
            string strfileName = string.Empty;

            // With nothing selected, for instance after SelectedIndex is set to -1, both strings
            // stay empty and control falls through to the clearing branch below.
            if (CatalogPartComboBox.SelectedItem is ComboBoxItem temp)
            {
                if (temp.Content is TextBlock tbIndex)
                {
                    // The open request is raised synchronously, so by the time RaiseEvent returns
                    // a new catalog may already be selected in the combo box; the check below
                    // tells the two outcomes apart.
                    if (tbIndex.Tag as string == "OpenCatalog")
                    {
                        //load new catalog plugin
                        RootEventArgsData oOpenCatalogData = new RootEventArgsData();
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eSpecEditorRequestedToOpenCatalog, oOpenCatalogData));
                    }

                    //The user may have chosen to create catalog from LoadCatalog dialog, "OpenCatalog
                    //That should be completed in above code
                    //The user may have changed his mind, so we may need to get back the
                    //catalogfile in ComboBox
                    if (CatalogPartComboBox.SelectedItem == temp)
                    {
                        // Looks for the entry of the catalog that was current before the command
                        // entry was picked, matching both its display name and its file name.
                        foreach ( ComboBoxItem catalogObjectItem in CatalogPartComboBox.Items)
                        {
                            if (m_CurCatalogFileObject is not null &&
                                catalogObjectItem.Content is not null && 
                                catalogObjectItem.ToolTip is not null &&
                                catalogObjectItem.Content.ToString() == m_CurCatalogFileObject.PipePartCatalog.Name &&
                                catalogObjectItem.ToolTip.ToString() == m_CurCatalogFileObject.FileName)
                            {
                                // Putting the old catalog item back raises SelectionChanged again.
                                // That second pass takes the else branch and broadcasts
                                // eCatalogEditorStatusItemLoaded for the same file.
                                CatalogPartComboBox.SelectedItem = catalogObjectItem;
                                return;
                            }
                        }
                        // No previous catalog to return to: the list is emptied and the filters
                        // cleared. Setting SelectedIndex to -1 then raises SelectionChanged once
                        // more with no selected item, which takes the empty-string branch and
                        // refreshes again.
                        m_CurCatalogFileObject = null;
                        RefreshCatalogPartListView(true);
                        CatalogPartComboBox.SelectedIndex = -1;
                    }
                    // Command entries never fall through to the load broadcast.
                    return;
                }
                else
                {
                    // Catalog entries created by SetCatalog carry the file name in ToolTip, which
                    // becomes the payload of the load event.
                    strComboBoxItemName = temp.Content.ToString();
                    strfileName = temp.ToolTip.ToString();
                }

            }
            
            if (string.IsNullOrEmpty(strComboBoxItemName)
                || string.IsNullOrEmpty(strfileName))
            {
                m_CurCatalogFileObject = null;
                RefreshCatalogPartListView(true);
                return;
            }

            // Example: picking an entry whose ToolTip is a catalog file path sends that path as
            // StringData; this method does not set m_CurCatalogFileObject itself.
            StringData fileNameData = new StringData(strfileName);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eCatalogEditorStatusItemLoaded, fileNameData));

        }

        #endregion

        #region CatalogPartGroupSelection event handler
        /// <summary>
        /// Receives the events raised through the shared manager and dispatches on their type. Each
        /// case casts e.Data to the payload class that goes with that event type and reads it
        /// without a null check.
        /// </summary>
        private void CatalogPartGroupSelection_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            RootEventArgsData oData = e.Data;
            SnCEventType eType = e.EventType;

            switch (eType)
            {
                // The CatalogChevronClick raised by this control is a different event type; here a
                // ChevronClick only enables or disables this chevron.
                case SnCEventType.ChevronClick:
                    {
                        bool bMinimize = (oData as ChevronData).Minimize;
                        HandleChevronClick(bMinimize);
                        break;
                    }

                // A filter change re-queries the list with the new values but keeps the filter
                // value lists as they are (bUpdateFilters false).
                case SnCEventType.eSpecCommonFilterValueChanged:
                    {
                        Dictionary<FilterType, string> filterDict = (oData as FilterData).FilterDict;
                        FilterChanged(filterDict);
                        break;
                    }

                // Only stored here; the values take effect when AddIncludedProperties is called.
                case SnCEventType.IncludePropertiesChanged:
                    {
                        m_bIncludeProperties = (oData as IncludePropertiesData).IncludeProperties;
                        m_IncludeProperties = (oData as IncludePropertiesData).PropertiesDict;
                        break;
                    }

                case SnCEventType.CatalogListSelectionChanged:
                    {
                        HandleCatalogListSelectionChanged();
                        break;
                    }

                case SnCEventType.ExpandCatalogGroup:
                    {
                        // The payload is unwrapped with direct casts, so a payload of another type
                        // throws InvalidCastException here.
                        CatalogPartRow CPR = (CatalogPartRow)((ObjectData)oData).O;
                        OpenExpandGroupDialog(CPR);
                        break;
                    }

                case SnCEventType.FindPartInCatalog:
                    {
                        SpecSheetEditorRow SSER = (oData as SpecSheetEditorRowData).Row;
                        HandleFindPartsInCatalog(SSER);
                        break;
                    }

                case SnCEventType.AddToSpecClick:
                    {
                        HandleAddToSpecClicked();
                        break;
                    }

                case SnCEventType.CatalogOpenedEvent:
                    {
                        // Re-queries with the filter values currently chosen rather than resetting
                        // them.
                        Dictionary<FilterType, string> filterDict = m_CommonFilters.FilterDictionary;
                        RefreshCatalogPartListView(filterDict, false);
                        break;
                    }

                // These events are accepted and cause no action.
                case SnCEventType.ResolutionChanged:
                case SnCEventType.EngineeringItemsAdded:
                    {
                        break;
                    }

            }
        }
        #endregion
        /// <summary>
        /// Makes CatalogObject the current catalog and puts it in the combo box. Null input is
        /// ignored and leaves the current catalog unchanged. Entries are matched by the file name
        /// in ToolTip, so a new entry is inserted only when no entry for that file exists.
        /// </summary>
        public void SetCatalog(CatalogFileObject CatalogObject)
        {
            if (CatalogObject == null)
                return;

            // Set before any selection change so that the SelectionChanged round trip and later
            // refreshes already see the new catalog.
            m_CurCatalogFileObject = CatalogObject;
            bool bAlreadyStored = false;
            foreach (ComboBoxItem catalogObjectItem in CatalogPartComboBox.Items)
            {
                if (catalogObjectItem is not null &&
                    catalogObjectItem.ToolTip is not null &&
                    catalogObjectItem.ToolTip.ToString() == CatalogObject.FileName)
                {
                    // When the catalog already has an entry but another entry is selected,
                    // changing the selection starts the eCatalogEditorStatusItemLoaded round trip.
                    // SetCatalog returns without refreshing, and the refresh happens when the
                    // catalog comes back through SetCatalog with its entry already selected.
                    if (CatalogPartComboBox.SelectedItem != catalogObjectItem)
                    {
                        CatalogPartComboBox.SelectedItem = catalogObjectItem;
                        return;
                    }
                    else
                    {
                        // The entry exists and is already selected, so no SelectionChanged will
                        // fire; the refresh has to be done directly below.
                        bAlreadyStored = true;
                        break;
                    }
                }
            }

            //Not already selected
            if (!bAlreadyStored)
            {
                //Add new item
                ComboBoxItem newCatalogObjectItem = new ComboBoxItem();
                newCatalogObjectItem.Content = CatalogObject.ToString();
                newCatalogObjectItem.ToolTip = CatalogObject.FileName;
                int iIndex = 0;
                // New catalogs go to the top of the list. Selecting index 0 raises
                // SelectionChanged, which broadcasts eCatalogEditorStatusItemLoaded for this file,
                // so no refresh is done here.
                CatalogPartComboBox.Items.Insert(0, newCatalogObjectItem);
                CatalogPartComboBox.SelectedIndex = iIndex;
            }
            else
            {
                // Resets the filter panel before the full refresh, which clears the filters and
                // then refills their value lists from this catalog.
                m_CommonFilters.RestartAllFilters();
                RefreshCatalogPartListView(true);
            }
        }
        /// <summary>
        /// Returns the current catalog's file name, or an empty string when no catalog is set.
        /// </summary>
        public string CurrentOpenCatalog()
        {
            string fileName = string.Empty;
            if(m_CurCatalogFileObject != null)
                fileName = m_CurCatalogFileObject.FileName;

            return fileName;
        }
        /// <summary>
        /// Removes the first combo entry whose ToolTip equals CatalogPath; nothing happens when no
        /// entry matches. m_CurCatalogFileObject is not touched, even when the removed entry
        /// belonged to the current catalog.
        /// </summary>
        public void RemoveCatalog(string CatalogPath)
        {
            ComboBoxItem RemovedCatalogObjectItem = null;
            // The match is found first and removed after the loop, since removing inside foreach
            // would modify the collection being enumerated.
            foreach (ComboBoxItem catalogObjectItem in CatalogPartComboBox.Items)
            {
                if (catalogObjectItem is not null &&
                    catalogObjectItem.ToolTip is not null &&
                    catalogObjectItem.ToolTip.ToString() == CatalogPath)
                {
                    RemovedCatalogObjectItem = catalogObjectItem;
                    break;
                }
            }

            if (RemovedCatalogObjectItem is not null)
            {
                CatalogPartComboBox.Items.Remove(RemovedCatalogObjectItem);
            }
        }

        #region Helper Functions
        /// <summary>
        /// bHide true collapses the filter row and the part list, leaving the combo box visible;
        /// false shows them again.
        /// </summary>
        private void ControlVisibility(bool bHide)
        {
            Visibility eVisibility = Visibility.Visible;
            if (bHide)
                eVisibility = Visibility.Collapsed;

            //Hide everything except the combo box
            SecondTopGrid.Visibility = eVisibility;
            CatalogPartListViewGrid.Visibility = eVisibility;
        }

        /// <summary>
        /// Tells listeners whether the add button should be enabled: true when at least one list
        /// row is selected, false for none.
        /// </summary>
        private void HandleCatalogListSelectionChanged()
        {
            bool bAddEnabled = false;
            if (m_CatalogView.GetSelectedList().Count > 0)
            {
                bAddEnabled = true;
            }
            BooleanData oBool = new BooleanData(bAddEnabled);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.CatalogPartAddButtonEnablement, oBool));
        }

        /// <summary>
        /// Adds each selected part family to the spec. For every selected row it queries the parts
        /// of that family that match the current common filters and raises AddPartButtonClick with
        /// those parts, the override values and the catalog file name; a final SpecSheetModified
        /// asks the spec view to refresh.
        /// </summary>
        private void HandleAddToSpecClicked()
        {
            if(m_CurCatalogFileObject == null)
                return;

            // Shown modeless so the loop below can update it while it is open.
            ProgressDialog progressDialog = new ProgressDialog();
            progressDialog.Owner = m_SnCManager.MainWindow;
            progressDialog.Show();

            if (m_CatalogView.GetSelectedList() is not null && m_CatalogView.GetSelectedList().Count > 0)
            {
                // Each ProgressStep advances by 100 divided by the selection count; with 4 rows
                // selected each step is 25. With no selection the increment keeps the dialog's own
                // value.
                progressDialog.ProgressIncrement = 100.0 / m_CatalogView.GetSelectedList().Count;
            }

            try
            {
                StringCollection PropertyNames = new StringCollection();
                StringCollection PortPropertyNames = new StringCollection();
                Helper.GetSystemProperties(m_CurCatalogFileObject.PartsRepository, ref PropertyNames, ref PortPropertyNames);
                ArrayList PropertyValues = new ArrayList();

                // A copy, so adding the PartFamilyId key does not change the filter panel's own
                // dictionary. The key is added once with an empty value and overwritten for each
                // row.
                Dictionary<FilterType, string> newFilterDict = new Dictionary<FilterType, string>(m_CommonFilters.FilterDictionary);
                newFilterDict.Add(FilterType.PartFamilyId, string.Empty);

                foreach (CatalogPartRow CPR in m_CatalogView.GetSelectedList())
                {
                    progressDialog.ProgressStep();
                    progressDialog.SetMainOperationText(Properties.Resources.IDS_PROGRESS_ADDINGTOSPEC);
                    progressDialog.SetSubOperationText(CPR.PropertyValueAsString(HelperUtils.PartFamilyLongDesc));

                    string strPartFamilyId = CPR.PropertyValueAsString("PartFamilyId");
                    string strClassName = CPR.ClassName();
                    newFilterDict[FilterType.PartFamilyId] = strPartFamilyId;
                    string strFilter = Helper.GetFilterString(newFilterDict);
                    string strFilterPort = Helper.GetFilterStringForPort(newFilterDict);
                    // Example: for a row whose PartFamilyId is F, the query covers that row's
                    // class restricted to family F and the chosen filter values, with a separate
                    // filter string for port properties.
                    ArrayList RetParts = Helper.GetTransferPartsByQuery(strClassName, strFilter, strFilterPort, m_CurCatalogFileObject.PartsRepository);

                    // A null or empty result ends the loop, so rows after it are not added.
                    if (RetParts is null || RetParts.Count == 0)
                        break;

                    // Read inside the loop, so each event gets its own list holding the same
                    // override values.
                    ArrayList PropertyOverrides = FetchOverrideProperties();

                    DoubleArrayListData dalData = new DoubleArrayListData(RetParts, PropertyOverrides, m_CurCatalogFileObject.FileName);

                    m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.AddPartButtonClick, dalData));
                }
            }
            catch
            {

            }

            // Whether the loop finished or was left by an exception, which the catch discards,
            // this closing sequence runs, completing the dialog and raising SpecSheetModified.
            progressDialog.SetSubOperationText(string.Empty);
            progressDialog.SetMainOperationText(Properties.Resources.IDS_PROGRES_REFRESHSPECVIEW);
            progressDialog.ProgressStepTo(100);

            //Refresh the view
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SpecSheetModified, new RootEventArgsData()));
            progressDialog.ProgressStepComplete();
        }

        /// <summary>
        /// Returns an empty list when overriding is off; otherwise exactly three values, so
        /// positions 0, 1 and 2 hold Material, MaterialCode and Schedule in that order.
        /// </summary>
        private ArrayList FetchOverrideProperties()
        {
            ArrayList PropertyValues = new ArrayList();
            if (!m_PropertyOverrides.OverrideProperties)
            {
                return PropertyValues;
            }

            PropertyValues.Add(m_PropertyOverrides.Material);
            PropertyValues.Add(m_PropertyOverrides.MaterialCode);
            PropertyValues.Add(m_PropertyOverrides.Schedule);

            return PropertyValues;
        }


        /// <summary>
        /// Writes each stored include-property value onto CPart, but only for names CPart already
        /// lists in PropertyNames; it does nothing when the dictionary is null or empty, when
        /// including is switched off, or when CPart is null.
        /// </summary>
        private void AddIncludedProperties(ref CatalogPart CPart)
        {
            if (m_IncludeProperties == null)
                return;

            if (m_IncludeProperties.Count <= 0)
                return;

            if (!m_bIncludeProperties)
                return;

            if (CPart is not null)
            {
                StringCollection strCol = new StringCollection();
                strCol = CPart.PropertyNames;
                foreach (var kvp in m_IncludeProperties)
                {
                    if (strCol.Contains(kvp.Key))
                        CPart[kvp.Key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Refresh without explicit filters: the class to query then falls back to the
        /// engineering-items class. With bUpdateFilters true the filter panel is also cleared and
        /// refilled from the catalog.
        /// </summary>
        private void RefreshCatalogPartListView(bool bUpdateFilters)
        {
            RefreshCatalogPartListView(null, bUpdateFilters);
        }

        /// <summary>
        /// Updates the caption, optionally clears the filters, clears the status message, then
        /// hands the fetched rows to the list view; with no catalog the rows are null.
        /// </summary>
        private void RefreshCatalogPartListView(Dictionary<FilterType, string> FilterDict, bool bUpdateFilters)
        {

            string strCatalogName = Properties.Resources.IDS_TITLE_CATALOG_PGS;
            // The caption shows the generic title when no catalog is set, otherwise it is
            // formatted with the catalog file name.
            if(m_CurCatalogFileObject is not null)
                strCatalogName = string.Format(Properties.Resources.IDS_FRMT_CATALOG, m_CurCatalogFileObject.FileName);

            CatalogPartName.Text = strCatalogName;
            // Clearing happens before rows are fetched; GetAllRows later restarts the filters and
            // refills their value lists.
            if (bUpdateFilters)
            {
                //IT does not fetch everything on the Server
                m_CommonFilters.ClearAllFilters();
            }

            //Progress bar
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            // GetAllRows runs first and, when bUpdateFilters is true, rebuilds the filter lists
            // before the view receives the rows.
            m_CatalogView.SetDataContext(GetAllRows(FilterDict, bUpdateFilters), bUpdateFilters);
        }

        /// <summary>
        /// Asks the repository which columns to show for the given filters, then continues with no
        /// port columns and a port count of 0.
        /// </summary>
        private CatalogListViewData GetAllRows(Dictionary<FilterType, string> FilterDict, bool bUpdateFilters)
        {
            if (m_CurCatalogFileObject == null)
                return null;

            StringCollection PropertyNames = new StringCollection();
            StringCollection PropertyDisplayNames = new StringCollection();
            Helper.GetCatalogPartGroupSelectionProperties(m_CurCatalogFileObject.PartsRepository, FilterDict, ref PropertyNames, ref PropertyDisplayNames);

            return GetAllRows(FilterDict, PropertyNames, PropertyDisplayNames, null, null, 0, bUpdateFilters);
        }

        /// <summary>
        /// Chooses the part class to query. A valve-body filter set to anything other than the
        /// "all" value switches to the valve body class and adds its type column; failing that, a
        /// valve-driver filter does the same for valve actuators. Both need a Category key in the
        /// dictionary, and the body check wins when both are set; otherwise the engineering-items
        /// class is used.
        /// </summary>
        private CatalogListViewData GetAllRows(Dictionary<FilterType, string> FilterDict, StringCollection PropertyNames, StringCollection PropertyDisplayNames, StringCollection PortPropertyNames, StringCollection PortPropertyDisplayNames, int PortCount, bool bUpdateFilters)
        {
            if (m_CurCatalogFileObject == null)
                return null;

            string className = HelperUtils.EngineeringItems;

            if (FilterDict is not null &&
                FilterDict.ContainsKey(FilterType.Category) &&
                FilterDict.ContainsKey(FilterType.ValveBody) &&
                FilterDict[FilterType.ValveBody] != Properties.Resources.IDS_ALL)
            {
                //We now have valve bodies in PnP, so select valve bodies
                className = HelperUtils.ValveBody;

                //We need to change the type heading as well
                PropertyNames.Add(HelperUtils.ValveBodyType);
                // The type column is appended to the collections passed in, which the overload
                // above creates fresh for each call.
                PropertyDisplayNames.Add(HelperUtils.ValveBodyType);
            }
            else if (FilterDict is not null &&
                FilterDict.ContainsKey(FilterType.Category) &&
                FilterDict.ContainsKey(FilterType.ValveDriver) &&
                FilterDict[FilterType.ValveDriver] != Properties.Resources.IDS_ALL)
            {
                //We now have valve actuators in PnP, so select valve actuators
                className = HelperUtils.ValveActuator;

                //We need to change the type heading as well
                PropertyNames.Add(HelperUtils.ActuatorType);
                PropertyDisplayNames.Add(HelperUtils.ActuatorType);
            }

            return GetAllRows(FilterDict, className, PropertyNames, PropertyDisplayNames, null, null, 0, bUpdateFilters);
        }

        /// <summary>
        /// Fetches the rows for ClassName with the filter strings built from FilterDict and stamps
        /// the port count on the result. With bUpdateFilters false it stops there; otherwise it
        /// restarts the filter panel and refills each filter's value list from the catalog
        /// database, posting a status message first and clearing it after each filter.
        /// </summary>
        private CatalogListViewData GetAllRows(Dictionary<FilterType, string> FilterDict, string ClassName, StringCollection PropertyNames, StringCollection PropertyDisplayNames, StringCollection PortPropertyNames, StringCollection PortPropertyDisplayNames, int PortCount, bool bUpdateFilters)
        {
            if(m_CurCatalogFileObject == null)
                return null;

            CatalogListViewData catalogListViewData = null;
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new StringData(Properties.Resources.IDS_PROGRESS_POPULATINGCPGSLV)));

            PnPDatabase pnpDatabase = m_CurCatalogFileObject.PartsRepository.Database;

            string strFilter = Helper.GetFilterString(FilterDict);
            string strFilterPort = Helper.GetFilterStringForPort(FilterDict);

            string PnPClass = HelperUtils.PnPClassName;


            // The result may be null; PortCount is only set when rows were returned.
            catalogListViewData = CatalogHelper.FetchRowArray(m_CurCatalogFileObject.PartsRepository, m_CurCatalogFileObject.FileName, ClassName, PnPClass, strFilter, strFilterPort, PropertyNames, PropertyDisplayNames, PortPropertyNames, PortPropertyDisplayNames);

            if (catalogListViewData != null)
                catalogListViewData.PortCount = PortCount;


            if(!bUpdateFilters)
                return catalogListViewData;

            // Runs after the rows are fetched, so the refilled filter lists do not affect this
            // fetch.
            m_CommonFilters.RestartAllFilters();


            //Update filters
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new StringData(Properties.Resources.IDS_PROGRESS_POPULATINGCPGSCF)));

            //Getting all the Engineering items
            PnPTableQuerySpecification pnpTableQuerySpec = new PnPTableQuerySpecification(ClassName, null);

            //Catagory
            ArrayList FilterItems = null;
            // Most filters read their values from the table of the class being listed; the valve
            // body and valve driver filters below query their own tables instead, so their lists
            // are filled even when the engineering-items class is listed.
            FilterItems = Helper.FetchFilterItems(pnpTableQuerySpec, pnpDatabase, HelperUtils.PartCategory);
            AddCommonFilterItem(FilterType.Category, FilterItems);
            // An empty payload clears the status message posted before the filters were filled.
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //End Type
            FilterItems = Helper.FetchFilterItems(pnpTableQuerySpec, pnpDatabase, HelperUtils.EndType);
            AddCommonFilterItem(FilterType.EndType, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //Pressure class
            FilterItems = Helper.FetchFilterItems(pnpTableQuerySpec, pnpDatabase, HelperUtils.PressureClass);
            AddCommonFilterItem(FilterType.PressureClass, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //Sub category
            FilterItems = Helper.FetchFilterItems(pnpTableQuerySpec, pnpDatabase, HelperUtils.PnPClassName);
            AddCommonFilterItem(FilterType.SubCategory, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //Valve Body
            PnPTableQuerySpecification valveBodyTableQSpec = new PnPTableQuerySpecification(HelperUtils.ValveBody, null);
            FilterItems = Helper.FetchFilterItems(valveBodyTableQSpec, pnpDatabase, HelperUtils.ValveBodyType);
            AddCommonFilterItem(FilterType.ValveBody, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //Facing
            FilterItems = Helper.FetchFilterItems(pnpTableQuerySpec, pnpDatabase, HelperUtils.Facing);
            AddCommonFilterItem(FilterType.Facing, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //Valve Driver
            PnPTableQuerySpecification actuatorTableQSpec = new PnPTableQuerySpecification(HelperUtils.ValveActuator, null);
            FilterItems = Helper.FetchFilterItems(actuatorTableQSpec, pnpDatabase, HelperUtils.ActuatorType);
            AddCommonFilterItem(FilterType.ValveDriver, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //Nominal Units
            FilterItems = Helper.FetchFilterItems(pnpTableQuerySpec, pnpDatabase, HelperUtils.NominalUnit);
            AddCommonFilterItem(FilterType.NominalUnits, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //Min size
            FilterItems = Helper.FetchFilterItems(pnpTableQuerySpec, pnpDatabase, HelperUtils.NominalDiameter);
            // Min size, max size, nominal diameter and size are all filled from the same nominal
            // diameter column, so all four offer the same values.
            AddCommonFilterItem(FilterType.MinSize, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //Max size
            FilterItems = Helper.FetchFilterItems(pnpTableQuerySpec, pnpDatabase, HelperUtils.NominalDiameter);
            AddCommonFilterItem(FilterType.MaxSize, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //Nominal Diameter
            FilterItems = Helper.FetchFilterItems(pnpTableQuerySpec, pnpDatabase, HelperUtils.NominalDiameter);
            AddCommonFilterItem(FilterType.NominalDiameter, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //Size
            FilterItems = Helper.FetchFilterItems(pnpTableQuerySpec, pnpDatabase, HelperUtils.NominalDiameter);
            AddCommonFilterItem(FilterType.Size, FilterItems);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SetStatusMessage, new RootEventArgsData()));

            //End conn type side 1
            ClassName = HelperUtils.Port;
            PnPTableQuerySpecification portQSpec = new PnPTableQuerySpecification(ClassName, null);

            return catalogListViewData;
        }

        /// <summary>
        /// Hands one filter's value list to the filter panel.
        /// </summary>
        private void AddCommonFilterItem(FilterType filterType, ArrayList FilterItems)
        {
            m_CommonFilters.Filter_AddItems(filterType, FilterItems);
        }

        /// <summary>
        /// Used by the filter-change event; the filter value lists themselves are left as they are.
        /// </summary>
        private void FilterChanged(Dictionary<FilterType, string> FilterDict)
        {
            RefreshCatalogPartListView(FilterDict, false);
        }

        /// <summary>
        /// Rotates the chevron about the point (9, 9) in its own coordinates; 0 is used for the
        /// collapsed state and 180 for the expanded one.
        /// </summary>
        private void RotateChevron(double Angle)
        {
            System.Windows.Media.RotateTransform rt = new System.Windows.Media.RotateTransform(Angle, 9, 9);
            Chevron.RenderTransform = rt;
        }

        /// <summary>
        /// Minimize true disables the chevron so the panel cannot be toggled; false enables it
        /// again.
        /// </summary>
        private void HandleChevronClick(bool bMinimize)
        {
            Chevron.IsEnabled = !bMinimize;
        }


        /// <summary>
        /// Returns null when no catalog is set; otherwise converts the list selection into part row
        /// ids through the repository.
        /// </summary>
        private PnPRowIdArray GetSelectedPartRowIds()
        {
            ArrayList SelectedObject = m_CatalogView.GetSelectedList();

            if (m_CurCatalogFileObject == null)
                return null;

            return Helper.GetSelectedPartIds(SelectedObject, m_CurCatalogFileObject.PartsRepository);
        }

        /// <summary>
        /// Opens the modal expand-group dialog for one part family: it copies the current common
        /// filters, adds the row's family id, asks the repository for the part and port columns of
        /// the row's class, and fills the dialog without touching the filter panel (bUpdateFilters
        /// false).
        /// </summary>
        private void OpenExpandGroupDialog(CatalogPartRow CPR)
        {
            string strPartFamilyId = CPR.PropertyValueAsString("PartFamilyId");
            string strClassName = CPR.ClassName();

            Dictionary<FilterType, string> FilterDict = new Dictionary<FilterType, string>(m_CommonFilters.FilterDictionary);
            FilterDict.Add(FilterType.PartFamilyId, strPartFamilyId);
            StringCollection PropertyNames = new StringCollection();
            StringCollection PropertyDisplayNames = new StringCollection();
            StringCollection PortPropertyNames = new StringCollection();
            StringCollection PortPropertyDisplayNames = new StringCollection();
            Helper.GetExpandCatalogGroupProperties(m_CurCatalogFileObject.PartsRepository, strClassName, ref PropertyNames, ref PropertyDisplayNames, ref PortPropertyNames, ref PortPropertyDisplayNames);
            int iPortCount = 0;

            // The port count comes from the first part the family query returns and stays 0 when
            // there is no result or no part.
            PartQueryResults partQueryResult = m_CurCatalogFileObject.PartsRepository.SelectPartsByFamilyGuid(strClassName, strPartFamilyId);
            if (partQueryResult is not null)
            {
                //We need to count the ports to get the PortCount
                Part part = partQueryResult.NextPart();
                if (part is not null)
                {
                    iPortCount = part.Ports.Count;
                }
            }
            ExpandGroup expandGroup = new ExpandGroup(ref m_SnCManager, m_CurCatalogFileObject.PartsRepository);
            expandGroup.Owner = m_SnCManager.MainWindow;
            // This overload is called directly, so the class comes from the row and the valve
            // class switching of the middle overload does not apply.
            expandGroup.SetDataContext(GetAllRows(FilterDict, strClassName, PropertyNames, PropertyDisplayNames, PortPropertyNames, PortPropertyDisplayNames, iPortCount, false));
            expandGroup.ShowDialog();
        }

        /// <summary>
        /// Points the catalog at a spec sheet row: sets the filter panel to the row's size range,
        /// clears the list's column filters, filters the family column to the row's catalog family
        /// and selects that family. A null row is ignored.
        /// </summary>
        private void HandleFindPartsInCatalog(SpecSheetEditorRow SSER)
        {
            if(SSER == null)
                return;

            //Set filters WRT to selected SSER
            Dictionary<FilterType, string> FilterDict = new Dictionary<FilterType, string>();
            // The row's sizes are display strings; they are converted through the default nominal
            // diameter map and their Value is stored as text in the filter dictionary.
            var MinSize = NominalDiameter.FromDisplayString(NominalDiameterMap.DefaultMap, SSER.MinSize);
            var MaxSize = NominalDiameter.FromDisplayString(NominalDiameterMap.DefaultMap, SSER.MaxSize);
            FilterDict.Add(FilterType.MinSize, MinSize.Value.ToString());
            FilterDict.Add(FilterType.MaxSize, MaxSize.Value.ToString());

            FilterData fData = new FilterData(FilterDict);
            m_CommonFilters.SetFilters(fData);

            //Clear all filters from catalog - if any
            m_CatalogView.ResetAllFilters();

            //Set Column fileters for selected SSER
            Dictionary<string, string> ColumnFilterDict = new Dictionary<string, string>();
            // Column filters are keyed by column name, so the family column is filtered to the
            // single id of this row.
            ColumnFilterDict.Add(HelperUtils.PartFamilyId, SSER.CatalogPartFamilyId);

            m_CatalogView.SetColumnFilters(ColumnFilterDict);

            // Selection takes a list of values for the named column; here it holds one family id.
            ArrayList catArray = new ArrayList() { SSER.CatalogPartFamilyId};
            m_CatalogView.SetSelectedItem("PartFamilyId", catArray);
        }
        #endregion
    }
}
