/*
 * A WPF user control that turns catalog combo box choices and view-toggle clicks into events
 * raised through the shared SnCManager, and hosts a CommonFilters panel that it fills from a
 * PnPDatabase. The m_bGroup flag records whether the family view (true) or the part-size view
 * (false) is active, and UpdateButtons keeps the two toggle buttons in step with it. UpdateFilters
 * restarts the filter panel, then reads one column at a time from the database, adding those items
 * to a filter and raising a progress increment after each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Forms;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class CatalogTools : System.Windows.Controls.UserControl
    {
        #region PrivateMemberDeclaration
        SnCManager m_SnCManager;
        /// <summary>
        /// Starts as the family view, but ExtraInitializeComponent leaves both toggle buttons
        /// disabled and dimmed until UpdateButtons is first called.
        /// </summary>
        private bool m_bGroup = true; //true means by family; false means by part size.
        private CommonFilters m_CommonFilters;
        #endregion

        #region Public key members

        /// <summary>
        /// The manager is passed on to CommonFilters as well, so both controls raise and receive
        /// events through the same SnCManager.
        /// </summary>
        public CatalogTools(ref SnCManager sncManager)
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it adds to MainDockPanel and sets
            // buttons that the XAML creates.
            ExtraInitializeComponent(ref sncManager);
        }

        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;
            m_CommonFilters = new CommonFilters(ref sncManager);
            MainDockPanel.Children.Add(m_CommonFilters);

            FamilyButton.IsEnabled = false;
            PartSizeButton.IsEnabled = false;
            FamilyButton.Opacity = 0.25;
            PartSizeButton.Opacity = 0.25;
        }
        #endregion

        #region CatalogComboBox
        /// <summary>
        /// Items whose content is a TextBlock are command entries tagged "OpenCatalog" or
        /// "NewCatalog". Every other item is a catalog entry, with the catalog name as its content
        /// and the file path as its tooltip.
        /// </summary>
        private void CatalogComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string catalogName = string.Empty;
            string catalogPath = string.Empty;
            ComboBoxItem selectedItem = CatalogComboBox.SelectedItem as ComboBoxItem;
            if (null != selectedItem)
            {
                TextBlock ct = selectedItem.Content as TextBlock;
                if (null != ct)
                {
                    RootEventArgsData data = new RootEventArgsData();
                    // If the Tag is not a string, the cast gives null and neither the open event
                    // nor the create event is raised.
                    if (ct.Tag as string == "OpenCatalog")
                    {
                        m_SnCManager.RaiseEvent(this,
                        new SpecAndCatalog_EventArgs(
                        SnCEventType.eCatalogEditorRequestedToOpen, data));
                    }
                    else if (ct.Tag as string == "NewCatalog")
                    {
                        m_SnCManager.RaiseEvent(this,
                        new SpecAndCatalog_EventArgs(
                        SnCEventType.eCatalogEditorCreateCatalogRequested, data));
                    }

                    // The open or new handlers run before this check. The selection-changed event
                    // is raised only if the combo box still has this same item selected
                    // afterwards.
                    if (CatalogComboBox.SelectedItem == selectedItem)
                    {
                        m_SnCManager.RaiseEvent(this,
                            new SpecAndCatalog_EventArgs(
                            SnCEventType.OnCatalogComboBoxSelectionChanged,
                            data));
                    }
                    // Returning here keeps command entries away from the termination and set-file
                    // events below.
                    return;
                }

                catalogName = selectedItem.Content.ToString();
                catalogPath = selectedItem.ToolTip.ToString();
            }

            // This is raised for every selection that is not a TextBlock entry, including a null
            // selection.
            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.OnCatalogComboBoxSelectionChangedTermination));

            // Example: when the selection is cleared, selectedItem is null and both strings stay
            // empty. The handler then raises the termination event followed by
            // InvalidCatalogSelection, and no file is set.
            if (string.IsNullOrEmpty(catalogName) || string.IsNullOrEmpty(catalogPath))
            {
                m_SnCManager.RaiseEvent(this,
                    new SpecAndCatalog_EventArgs(
                    SnCEventType.InvalidCatalogSelection));
                return;
            }

            // The tooltip path becomes the payload of the set-file request.
            StringData catalogFileData = new StringData(catalogPath);
            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.eCatalogEditorRequestedToSetFile,
                catalogFileData));
            return;
        }
        #endregion
        
        #region PartSizeButton & FamilyButton
        /// <summary>
        /// m_bGroup is set before the event is raised, so any handler that calls IsGroup already
        /// sees the part-size view.
        /// </summary>
        private void PartSizeButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            m_bGroup = false;

            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.PartViewSwitched,
                new BooleanData(false)));//Part size view

            UpdateButtons();
        }
        
        private void FamilyButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // This mirrors PartSizeButton_Click: the flag is updated first, then the event is
            // raised with true, then the buttons are refreshed.
            m_bGroup = true;
            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.PartViewSwitched,
                new BooleanData(true)));//Family view

            UpdateButtons();
        }
        #endregion
        
        #region Filter Support

        /// <summary>
        /// Hands the items to the filter panel under the given filter type.
        /// </summary>
        private void AddCommonFilterItem(FilterType filterType, ArrayList FilterItems)
        {
            m_CommonFilters.Filter_AddItems(filterType, FilterItems);
        }

        #endregion

        //
        // Always returns true, so only editable properties are displayed
        // in the properties palette
        //
        public bool DispayOnlyEditableProperties()
        {
            return true;
        }

        //
        // Function to handle the UI state when switching viwes
        //
        public void UpdateButtons()
        {
            // Only the button for the other view is clickable. For example, when m_bGroup is true
            // (family view), FamilyButton is disabled and PartSizeButton is enabled.
            FamilyButton.IsEnabled = !m_bGroup;
            PartSizeButton.IsEnabled = m_bGroup;

            // The enabled button is drawn at full opacity and the disabled one at 0.25, the same
            // dimming used at startup.
            if (m_bGroup == false)
            {
                FamilyButton.Opacity = 1.0;
                PartSizeButton.Opacity = 0.25;
            }
            else
            {
                FamilyButton.Opacity = 0.25;
                PartSizeButton.Opacity = 1.0;
            }
        }

        //
        // Clear all the filter UI
        //
        public void ClearFilters()
        {
            m_CommonFilters.ClearAllFilters();

        }

        //
        // Restart all filter UIs
        //
        public void RestartFilters()
        {
            m_CommonFilters.RestartAllFilters();

        }
        /// <summary>
        /// Exposes the filter panel's FilterDictionary, keyed by FilterType.
        /// </summary>
        public System.Collections.Generic.Dictionary<FilterType, string> FilterDictionary()
        {
            return m_CommonFilters.FilterDictionary;
        }

        public SCEditorComboBox ComboBox()
        {
            return this.CatalogComboBox;
        }

        /// <summary>
        /// Returns true for the family view and false for the part-size view.
        /// </summary>
        public bool IsGroup()
        {
            return m_bGroup;
        }

        //
        // Set all the filters based on current database
        //
        public void UpdateFilters(PnPDatabase db)
        {
            // With a null database nothing runs: filters are not restarted and no progress events
            // are raised.
            if (null == db)
            {
                return;
            }

            // The restart happens before any Filter_AddItems call, so every filter below is filled
            // after the panel has been restarted.
            m_CommonFilters.RestartAllFilters();

            // Only this first increment carries a status string. The eight increments that follow
            // carry an empty RootEventArgsData, one after each filter is filled.
            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.IncrementProgressBar,
                new StringData(Properties.Resources.IDS_PROGRESS_POPULATINGCECF)));

            // set up filters
            ArrayList filterItems = null;
            // This one query on EngineeringItems is reused for the part category, end type,
            // pressure class, class name, facing and nominal unit filters.
            PnPTableQuerySpecification query =
                new PnPTableQuerySpecification(HelperUtils.EngineeringItems, null);

            filterItems = Helper.FetchFilterItems(query, db, HelperUtils.PartCategory);
            AddCommonFilterItem(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.FilterType.PartCategory, filterItems);

            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.IncrementProgressBar,
                new RootEventArgsData()));

            filterItems = Helper.FetchFilterItems(query, db, HelperUtils.EndType);
            AddCommonFilterItem(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.FilterType.EndType, filterItems);

            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.IncrementProgressBar,
                new RootEventArgsData()));

            filterItems = Helper.FetchFilterItems(query, db, HelperUtils.PressureClass);
            AddCommonFilterItem(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.FilterType.PressureClass, filterItems);

            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.IncrementProgressBar,
                new RootEventArgsData()));

            filterItems = Helper.FetchFilterItems(query, db, HelperUtils.PnPClassName);
            AddCommonFilterItem(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.FilterType.PnPClassName, filterItems);

            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.IncrementProgressBar,
                new RootEventArgsData()));

            // The valve body filter reads from its own table rather than from EngineeringItems.
            PnPTableQuerySpecification valveQuery = 
                new PnPTableQuerySpecification(HelperUtils.ValveBody, null);
            filterItems = Helper.FetchFilterItems(valveQuery, db, HelperUtils.ValveBodyType);
            AddCommonFilterItem(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.FilterType.ValveBody, filterItems);

            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.IncrementProgressBar,
                new RootEventArgsData()));

            filterItems = Helper.FetchFilterItems(query, db, HelperUtils.Facing);
            AddCommonFilterItem(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.FilterType.Facing, filterItems);

            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.IncrementProgressBar,
                new RootEventArgsData()));

            // The actuator filter likewise queries the ValveActuator table, using the ActuatorType
            // column.
            PnPTableQuerySpecification valveActuatorQuery =
                new PnPTableQuerySpecification(HelperUtils.ValveActuator, null);

            filterItems = Helper.FetchFilterItems(valveActuatorQuery, db, HelperUtils.ActuatorType);
            AddCommonFilterItem(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.FilterType.Actuator, filterItems);

            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.IncrementProgressBar,
                new RootEventArgsData()));

            filterItems = Helper.FetchFilterItems(query, db, HelperUtils.NominalUnit);
            AddCommonFilterItem(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.FilterType.PnPNominalUnit, filterItems);

            m_SnCManager.RaiseEvent(this,
                new SpecAndCatalog_EventArgs(
                SnCEventType.IncrementProgressBar,
                new RootEventArgsData()));

            PnPTableQuerySpecification portFilterQuery =
                new PnPTableQuerySpecification(HelperUtils.Port, null);
        }
    }
}
