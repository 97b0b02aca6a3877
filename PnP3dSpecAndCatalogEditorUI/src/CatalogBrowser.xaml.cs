/*
 * Hosts the catalog tools panel and the catalog parts list as one collapsible browser, and keeps
 * their layout in step with the spec and catalog manager's events. The chevron button's Tag holds
 * the collapsed state, where true means the main grid is collapsed. ManageChevronBehavior flips
 * that state, rearranges the title bar and broadcasts the new state as a ChevronClickBottom event.
 * CatalogParts_Handler receives that event and the other chevron events and resizes the grid rows.
 * The pop-up button moves the parts grid into a separate dialog, and the dialog's close event puts
 * both grids back. The remaining public methods forward filter, refresh, selection and print
 * requests to the two hosted controls.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

    /// <summary>
    /// Specs and Catalog Display area to filter catalog parts
    /// </summary>
    public partial class CatalogBrowser : UserControl
    {

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sncManager"></param>
        public CatalogBrowser(ref SnCManager sncManager)
        {
            this.InitializeComponent();
            // Must run after InitializeComponent, because it adds the child controls to grids and
            // sets images on buttons that the XAML creates.
            this.ExtraInitializeComponent(ref sncManager);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sncManager"></param>
        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;
            m_CatalogTools = new CatalogTools(ref sncManager);
            m_CatalogPartsList = new CatalogPartsList(ref sncManager);            
            m_SnCManager.AddHandler(CatalogParts_Handler);

            this.CatalogToolsUserControlGrid.Children.Add(m_CatalogTools);
            this.CatalogPartsUserControlGrid.Children.Add(m_CatalogPartsList);

            this.ChevronButton.Tag = false;

            Autodesk.Windows.Themes.ThemedImageSource tis = new Autodesk.Windows.Themes.ThemedImageSource();
            this.ChevronButtonImage.Source = tis["PnP3dCustomControlLibrary;Component/Resources/light_opmUp.tif", "PnP3dCustomControlLibrary;Component/Resources/light_opmUp.tif"];
            this.PopUpButtonImage.Source = tis["PnP3dCustomControlLibrary;Component/Resources/PopUp_light.tif", "PnP3dCustomControlLibrary;Component/Resources/PopUp_light.tif"];

            // Default chevron state is closed
            RotateChevron(180);
        }

        /// <summary>
        /// Handles Click chevron button event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChevronButton_Click(object sender, RoutedEventArgs e)
        {
            // Manage chevron behavior
            ManageChevronBehavior((bool)this.ChevronButton.Tag);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CatalogParts_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            RootEventArgsData EvArgsData = e.Data;
            SnCEventType EventType = e.EventType;

            // Each chevron event carries a ChevronData whose Minimize flag decides the row size. A
            // top click resizes ToolsRow and a bottom click resizes PartsListRow; any other event
            // type is ignored here.
            switch (EventType)
            {
                case SnCEventType.ChevronClickTop:
                    bool bTopTrueT = true;
                    bool bMinimizeT = ((ChevronData)EvArgsData).Minimize;
                    HandleChevronClick(bTopTrueT, bMinimizeT);
                    break;
                case SnCEventType.ChevronClickBottom:
                    bool bTopT = false;
                    bool bMinimizeB = ((ChevronData)EvArgsData).Minimize;
                    HandleChevronClick(bTopT, bMinimizeB);
                    break;
                // When the top section reports its group state as minimized, both title bar
                // buttons are disabled; otherwise they are enabled again.
                case SnCEventType.ChevronClickTopIsGroup:
                    bool minimizeTopIsGroup = ((ChevronData)EvArgsData).Minimize;                    
                    UpdateChevronStatus(!minimizeTopIsGroup);
                    break;
                case SnCEventType.CatalogPartsPopUpClose:
                    HandleCatalogPartsPopUpClose();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Get chevron status
        /// </summary>
        /// <returns></returns>
        public bool IsMinimized()
        {
            // The cast relies on Tag holding a bool, which ExtraInitializeComponent and
            // ManageChevronBehavior set; true means the panel is collapsed.
            return (bool)this.ChevronButton.Tag;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="IsEnabled"></param>
        private void UpdateChevronStatus(bool IsEnabled)
        {
            this.ChevronButton.IsEnabled = IsEnabled;
            this.PopUpButton.IsEnabled = IsEnabled;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="Angle"></param>
        private void RotateChevron(double Angle)
        {
            // Rotates around the point (9, 9) of the button rather than its top-left corner; 0
            // degrees marks the collapsed state and 180 the expanded one.
            RotateTransform rotateTransform = new RotateTransform(Angle, 9, 9);

            // Rotate Chevron
            this.ChevronButton.RenderTransform = rotateTransform;
        }

        /// <summary>
        /// Manage chevron behavior
        /// </summary>
        /// <param name="bMaximize"></param>
        private void ManageChevronBehavior(bool bMaximize)
        {
            // Set property in button to remember rotation status
            this.ChevronButton.Tag = !bMaximize;
            // The argument is the current Tag, so false means the panel is expanded and this
            // branch collapses it: the title text lies flat and the title bar docks across the
            // top. Example: from the initial Tag of false, a click passes false, Tag becomes true
            // and the main grid collapses.
            if (false == bMaximize)
            {
                this.CatalogPartsTableText.LayoutTransform = new RotateTransform(0);
                this.CatalogPartsTableText.HorizontalAlignment = HorizontalAlignment.Center;
                this.CatalogPartsTableText.VerticalAlignment = VerticalAlignment.Center;
                this.CatalogPartsTableText.Margin = new Thickness(0);
                this.CatalogPartsTableTitleBarBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.CatalogPartsTableTitleBarBorder.VerticalAlignment = VerticalAlignment.Top;                
                DockPanel.SetDock(this.CatalogPartsTableTitleBarBorder, Dock.Top);
                this.PopUpButton.Margin = new Thickness(20, 0, 0, 0);

                // Collapse Main grid 
                this.MainGrid.Visibility = Visibility.Collapsed;
                RotateChevron(0);
            }
            else
            {
                // Expanding docks the title bar on the left and turns the title text 270 degrees
                // so it reads vertically beside the visible grid.
                this.CatalogPartsTableTitleBarBorder.HorizontalAlignment = HorizontalAlignment.Left;
                this.CatalogPartsTableTitleBarBorder.VerticalAlignment = VerticalAlignment.Stretch;
                this.CatalogPartsTableText.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.CatalogPartsTableText.VerticalAlignment = VerticalAlignment.Stretch;
                this.CatalogPartsTableText.Margin = new Thickness(0, 0, 0, 10);
                this.CatalogPartsTableText.LayoutTransform = new RotateTransform(270);
                DockPanel.SetDock(this.CatalogPartsTableTitleBarBorder, Dock.Left);
                this.PopUpButton.Margin = new Thickness(0, 20, 0, 0);

                // Expand Main grid 
                this.MainGrid.Visibility = Visibility.Visible;                
                RotateChevron(180);
            }

            // The event carries the new Tag, so Minimize is true after a collapse. This control's
            // own CatalogParts_Handler is registered with the same manager and answers
            // ChevronClickBottom by resizing PartsListRow.
            ChevronData EvdData = new ChevronData((bool)this.ChevronButton.Tag);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.ChevronClickBottom, EvdData));            
        }

        /// <summary>
        /// Handles event when chevron is clicked
        /// </summary>
        /// <param name="bTop"></param>
        /// <param name="bMinimize"></param>
        private void HandleChevronClick(bool bTop, bool bMinimize)
        {
            // A minimized row shrinks to a minimum of 20 with auto height. A restored row gets a
            // minimum of 110; the parts list row then takes the remaining space as a star row,
            // while the tools row stays auto-sized.
            if (bTop == true)
            {
                if (bMinimize)
                {
                    ToolsRow.MinHeight = 20;
                    ToolsRow.Height = new GridLength(1, GridUnitType.Auto);
                }
                else if (!bMinimize)
                {
                    ToolsRow.MinHeight = 110;
                    ToolsRow.Height = new GridLength(1, GridUnitType.Auto);
                }
            }
            else
            {
                if (bMinimize)
                {
                    PartsListRow.MinHeight = 20;
                    PartsListRow.Height = new GridLength(1, GridUnitType.Auto);
                }
                else if (!bMinimize)
                {
                    PartsListRow.MinHeight = 110;
                    PartsListRow.Height = new GridLength(1, GridUnitType.Star);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bEnable"></param>
        public void UpdateTitleBarButtons(bool bEnable, Visibility visibility)
        {
            // Used when the pop-up opens (disabled and hidden) and when it closes (enabled and
            // visible); Hidden keeps the buttons' layout space, unlike Collapsed.
            this.ChevronButton.IsEnabled = bEnable;
            this.PopUpButton.IsEnabled = bEnable;
            this.ChevronButton.Visibility = visibility;
            this.PopUpButton.Visibility = visibility;
        }

        /// <summary>
        /// 
        /// </summary>
        private void HandleCatalogPartsPopUpOpen()
        {
            // Clear User Control Grids
            this.MainGrid.Children.Clear();

            // Deactivate chevron button
            UpdateTitleBarButtons(false, Visibility.Hidden);

            // Minimize Catalog Tools section
            MinimizeSection();

            // Open different window with just Catalo Parts
            CatalogPartsListDialog CPLD = new CatalogPartsListDialog(ref m_SnCManager, this.CatalogPartsUserControlGrid);
            // MainGrid has just been emptied, which detaches the parts grid so the dialog can add
            // it to its own grid, since a WPF element can have only one parent. The buttons stay
            // hidden until the dialog raises CatalogPartsPopUpClose.
            CPLD.Owner = m_SnCManager.MainWindow;
            // Show rather than ShowDialog leaves the main window usable while the parts list sits
            // in its own window, and setting the owner keeps the dialog above the main window.
            CPLD.Show();
        }

        /// <summary>
        /// 
        /// </summary>
        private void HandleCatalogPartsPopUpClose()
        {
            // The dialog has already removed the parts grid from its own grid, so both grids can
            // be re-added here, tools first. The collapsed state set when the pop-up opened is
            // left as it is; only the title bar buttons come back.
            this.MainGrid.Children.Add(this.CatalogToolsUserControlGrid);
            this.MainGrid.Children.Add(this.CatalogPartsUserControlGrid);

            // Reactivate chevron button
            UpdateTitleBarButtons(true, Visibility.Visible);
        }

        /// <summary>
        /// 
        /// </summary>
        private void MinimizeSection()
        {
            // Collapses only when Tag is false, that is when the panel is expanded; passing that
            // false Tag to ManageChevronBehavior takes its collapse branch and raises the chevron
            // event.
            if (false == (bool)this.ChevronButton.Tag)
            {
                ManageChevronBehavior((bool)this.ChevronButton.Tag);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void MaximizeSection()
        {
            // The mirror case: a true Tag takes the expand branch of ManageChevronBehavior.
            if (true == (bool)this.ChevronButton.Tag)
            {
                ManageChevronBehavior((bool)this.ChevronButton.Tag);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PopUpButton_Click(object sender, RoutedEventArgs e)
        {
            HandleCatalogPartsPopUpOpen();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public Double GetMinimumHeight()
        {
            // The result is the two rows' minimums plus a border allowance of 12, or 4 when the
            // tools row is at its expanded 110. Example: both rows minimized gives 20 + 20 + 12 =
            // 52, and both expanded gives 110 + 110 + 4 = 224.
            int BorderuHeight = 12;
            if (this.ToolsRow.MinHeight == 110)
                BorderuHeight = 4;

            return this.PartsListRow.MinHeight + this.ToolsRow.MinHeight + BorderuHeight;
        }

        /// <summary>
        /// 
        /// </summary>
        public void ClearFilters()
        {
            m_CatalogTools.ClearFilters();
        }

        /// <summary>
        /// 
        /// </summary>
        public void RestartFilters()
        {
            m_CatalogTools.RestartFilters();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public Dictionary<FilterType, String> FilterDictionary()
        {
            return m_CatalogTools.FilterDictionary();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="CFO"></param>
        /// <param name="FilterDict"></param>
        /// <param name="bUpdateFilters"></param>
        public void RefreshCatalogListView(CatalogFileObject CFO, Dictionary<FilterType, String> FilterDict, bool bUpdateFilters)
        {
            // Grouping follows the tools panel. The list is refreshed before the null check, so a
            // null catalog still reaches it and is given a null row set.
            bool bGroup = this.CatalogToolPanel().IsGroup();

            m_CatalogPartsList.RefreshCatalogListView(CFO, FilterDict, bUpdateFilters, bGroup);
           
            if (CFO == null)
                return;

            Autodesk.ZenlaTro.DataObjects.PnPDatabase pnp_database = CFO.PartsRepository.Database;
            // Filters are rebuilt from the catalog's database only when the caller asks for it.
            if (bUpdateFilters)
                m_CatalogTools.UpdateFilters(pnp_database);
        }

        public void RefreshPartFamilyInCatalogListView(CatalogFileObject CFO, Dictionary<FilterType, String> FilterDict, String familyId)
        {
            // The single family id is wrapped in a one-element list, so both refresh paths share
            // the list's multi-id selection call.
            if (null != m_CatalogPartsList)
            {
                bool bGroup = this.CatalogToolPanel().IsGroup();
                System.Collections.ArrayList _list = new System.Collections.ArrayList();
                _list.Add(familyId);

                m_CatalogPartsList.RefreshPartFamilyInCatalogListView(CFO, FilterDict, bGroup, _list);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="familyIds"></param>
        public void RefreshPartFamiliesInCatalogListView(CatalogFileObject CFO, Dictionary<FilterType, String> FilterDict, StringCollection familyIds)
        {
            if (null != m_CatalogPartsList)
            {
                bool bGroup = this.CatalogToolPanel().IsGroup();                
                System.Collections.ArrayList _list = new System.Collections.ArrayList();
                // Copies the StringCollection into the ArrayList type that the list's selection
                // call takes; an empty collection gives an empty list.
                foreach (String id in familyIds)
                    _list.Add(id);

                m_CatalogPartsList.RefreshPartFamilyInCatalogListView(CFO, FilterDict, bGroup, _list);                
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public ArrayList GetAllListItems()
        {
            return m_CatalogPartsList.GetAllListItems();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public ArrayList GetSelectedList()
        {
            return m_CatalogPartsList.GetSelectedList();
        }

        public void SetSelectedItem(string PropertyName, ArrayList PropertyValues)
        {
            m_CatalogPartsList.SetSelectedItem(PropertyName, PropertyValues);
        }

        /// <summary>
        /// 
        /// </summary>
        public void UpdateButtons()
        {
            m_CatalogTools.UpdateButtons();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool DispayOnlyEditableProperties()
        {
            return m_CatalogTools.DispayOnlyEditableProperties();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <returns></returns>
        public ArrayList GetPrintElement(Double Width, Double Height)
        {
            return m_CatalogPartsList.GetPrintElement(Width, Height);
        }

        public CatalogTools CatalogToolPanel()
        {
            return m_CatalogTools;
        }

        public CatalogPartsList PartsList
        {
            get { return m_CatalogPartsList; }
        }

        /// <summary>
        /// This method expands or collapses the CatalogBrowser panel if not done so already
        /// </summary>
        /// <param name="flag"></param>
        public void CollapseCatalogBrowserPanel(bool flag)
        {
            // Whatever the current Tag is, both branches pass the argument that gives the
            // requested state: with flag true the argument is always false, which collapses the
            // panel, and with flag false it is always true, which expands it. The layout is
            // therefore applied again, and the event raised, even when the panel is already in
            // that state.
            bool minimizePanel = (bool)this.ChevronButton.Tag;

            if (flag)
            {
                if (minimizePanel)
                    ManageChevronBehavior(!minimizePanel);
                else
                    ManageChevronBehavior(minimizePanel);
            }
            else
            {
                if (minimizePanel)
                    ManageChevronBehavior(minimizePanel);
                else
                    ManageChevronBehavior(!minimizePanel);
            }
        }

        /// <summary>
        /// The three fields are set once in ExtraInitializeComponent and are not replaced
        /// afterwards.
        /// </summary>
        private CatalogPartsList m_CatalogPartsList = null;
        private CatalogTools m_CatalogTools = null;
        private SnCManager m_SnCManager = null;
    }
}
