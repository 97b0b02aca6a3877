using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Data;
using System.Drawing;
using System.IO;
using Microsoft.Win32;

using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for CatalogProperties.xaml
    /// </summary>
    public partial class CatalogProperties : UserControl
    {
        #region Constants
        // strings for setting up columns in the catalog properties table
        private const string PROP_COL_PART_GUID = "part_guid";
        private const string PROP_COL_HEIGHT = "m_param_actuator_height";
        private const string PROP_COL_HEIGHT_CURRENT = "m_current_actuator_height";
        private const string PROP_COL_WIDTH = "m_param_actuator_width";
        private const string PROP_COL_WIDTH_CURRENT = "m_current_actuator_width";
        private const string PROP_COL_IS_CHECKED = "is_checked";
        #endregion
        #region Private Members 
        private string m_BaseClassName = string.Empty;
        private SnCManager m_SnCManager;   //to communicate with ItemEditingInterface
        private Bitmap m_FamilyPreviewImage;
        private Bitmap m_FamilySizePreviewImage;
        private PreviewImageDialog m_PreviewImageDialog;
        private int m_showPortIndex;
        private bool? bOverwrite = null;
        #endregion 


        #region Public Members and Properties

        /// <summary>
        /// Brief - this list stores all the selected part family (if multiple part families are selected, this list stores all of them)
        /// Don't index this list when only one part family is selected -->use the CurrentPartFamily property instead. Prob will return null if only one part family selected.
        /// </summary>
        public List<PartFamilyWrapper> CurrentPartFamilyWrapperList = new List<PartFamilyWrapper>();
        private Dictionary<string, PartFamily> m_PartFamilyDict = new Dictionary<string, PartFamily>();

        private string m_current_actuator_height = null;
        private string m_current_actuator_width = null;
        private string m_param_actuator_height = null;
        private string m_param_actuator_width = null;

        private FamilyType domain = FamilyType.eNone;
        private DataTable actuator_table = new DataTable("actuator_table");
        private Binding actuatorEnableBinding = new Binding()
        {
            Path = new PropertyPath("ActuatorEnable")
        };
        private Dictionary<string, bool> m_ActuatorCheckedByPartGuid = new Dictionary<string, bool>();

        /// <summary>
        /// Catalog file the properties are read from
        /// </summary>
        public CatalogFileObject CatalogFile { get; set; }

        /// <summary>
        /// Wrapper of the currently selected part family
        /// </summary>
        public PartFamilyWrapper CurrentPartFamilyWrapper { get; set; }

        /// <summary>
        /// Number of selected sizes in the parametric size list
        /// </summary>
        public int SizeListBoxSelectedCount
        {
            get
            {
                return ComponentSizeListBox.SelectedItems.Count;
            }
        }

        /// <summary>
        /// Number of selected sizes in the custom graphics size list
        /// </summary>
        public int Block_SizeListViewSelectedCount
        {
            get
            {
                return SizeListView.SelectedItems.Count;
            }
        }

        /// <summary>
        /// Brief - this property stores the core data of object PartFamily which contains the PartFamilyID
        /// This property only stores one object of PartFamily even the user selects multiple part families
        /// PartFamliy.PartFamilyID - user can use this ID to find the corresponding part family in catalog file by using the id list (PartFamilyIdList)
        /// </summary>
        private PartFamily m_CurrentPartFamily = null;
        /// <summary>
        /// CurrentPartFamily  used to get the part family's id
        /// </summary>
        public PartFamily CurrentPartFamily
        {
            get
            {
                return m_CurrentPartFamily;
            }
        }

        /// <summary>
        /// Brief - this list store the PartFamily objects depanding on the selection
        /// PartFamliy.PartFamilyID - user can use this ID to find the corresponding part family in catalog file by using the id list (PartFamilyIdList)
        /// </summary>
        private List<PartFamily> m_CurrentPartFamilyList = new List<PartFamily>();
        /// <summary>
        /// CurrentPartFamilyList used to get the part family's id
        /// </summary>
        public List<PartFamily> CurrentPartFamilyList
        {
            get
            {
                return m_CurrentPartFamilyList;
            }
        }
        /// <summary>
        /// Brief - this property stores the core data of object Part which is a component of PartFamily
        /// This property only stores one object of Part even if user selects multiple parts
        /// Part.ComponentName - user can use this ID to find the corresponding part family in catalog file by using the id list (PartFamilyIdList)
        /// </summary>
        private PartsRepository.Part m_CurrentPart = null;
        /// <summary>
        /// CurrentPart used to get the component name 
        /// </summary>
        public PartsRepository.Part CurrentPart
        {
            get
            {
                return m_CurrentPart;
            }
        }
        private bool m_SizeListMultipleSelect;
        /// <summary>
        /// Brief - this list stores all the selected parts of part families
        /// </summary>
        private List<Autodesk.ZenlaTro.PartsRepository.Part> m_CurrentPartList = new List<PartsRepository.Part>();
        /// <summary>
        /// List of Parts to be used to get single property value for MultiplePartFamilies mode
        /// </summary>
        public List<PartsRepository.Part> CurrentPartList
        {
            get
            {
                return this.m_CurrentPartList;
            }
        }

        private ArrayList m_CatalogPartsSelectedRows = null;

        /// <summary>
        /// This id list stores all the part family ids of user selection, even if user selects multiple part families
        /// </summary>
        private ArrayList m_SelectedPartFamilyID;

        public List<String> PartGuidList = new List<String>();


        private bool bAllVaries = false;
        /// <summary>
        /// NewCreatedFamilyID used to get the new created part id
        /// </summary>
        public string NewCreatedFamilyID
        {
            get { return m_newCreatedPartFamilyID; }
            set { m_newCreatedPartFamilyID = value; }
        }

        private string m_newCreatedPartFamilyID = string.Empty;

        /// <summary>
        /// NewDuplicatedFamilyID used to get the new duplicated part id
        /// </summary>
        public string NewDuplicatedFamilyID
        {
            get { return m_newDuplicatedPartFamilyID; }
            set { m_newDuplicatedPartFamilyID = value; }
        }

        private string m_newDuplicatedPartFamilyID = string.Empty;

        #endregion Public Members and Properties

        #region Private Members
        private PartFamilyMultiSelectType m_partFamilyMultiSelectType = PartFamilyMultiSelectType.eNone;
        private Dictionary<string, TextBox> CatalogPropertiesTextBoxes = new Dictionary<string, TextBox>();
        private bool bNeedRecordRows = true;
        Dictionary<string, object> AddedPropertiesDefaultValue = new Dictionary<string, object>();
        private List<string> m_GeneralPortsSharedList = new List<string>();
        private List<string> m_GraphicPortsSharedList = new List<string>();
        #endregion

        #region Public functions
        public CatalogProperties(ref SnCManager sncManager)
        {
            InitializeComponent();

            ExtraInitializeComponent(ref sncManager);
            ExtraInitPreviewPropertiesGrid();
            ExtraInitCommonPropertiesGrid();
            InitDisplayingUnitTextBlock();
        }

        /// <summary>
        /// Brief - Get the multi select type of the selected part families
        /// </summary>
        public PartFamilyMultiSelectType GetSelectedPartFamilyType()
        {
            return m_partFamilyMultiSelectType;
        }

        #region Private Methods
        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;
            this.m_SnCManager.AddHandler(new SpecAndCatalog_EventHandler(CatalogProperties_Handler));
            this.ChevronButton.Tag = false;
            /* Doing this so the title bar status is disabled in the beginning */
            this.EnableButtons(false);
            this.actuator_table.Reset();
            this.actuator_table.Columns.Add(PROP_COL_PART_GUID, typeof(string));
            this.actuator_table.Columns.Add(PROP_COL_HEIGHT, typeof(string));
            this.actuator_table.Columns.Add(PROP_COL_WIDTH, typeof(string));
            this.actuator_table.Columns.Add(PROP_COL_HEIGHT_CURRENT, typeof(string));
            this.actuator_table.Columns.Add(PROP_COL_WIDTH_CURRENT, typeof(string));
            this.actuator_table.Columns.Add(PROP_COL_IS_CHECKED, typeof(bool));
        }
        private void ExtraInitPreviewPropertiesGrid()
        {
            GeneralImageBorderContainer.Children.Clear();
            SizeImageBorderContainer.Children.Clear();

            // Moves the preview image borders out of their XAML containers into the preview grids.
            // Their old containers are cleared first because a WPF element can have only one
            // parent.
            GeneralPreviewPropertiesGrid.PropertiesContainer.Children.Add(ImageBorder);
            SizePreviewPropertiesGrid.PropertiesContainer.Children.Add(SizesImageBorder);
        }
        /* The propose of this is to set the general port properties and port graphic panel invisiable, and make size list bigger */
        private void SetPortPropertiesVisibility()
        {
            // Actuator families in single-selection mode have no port editing. The port panels and
            // splitter are collapsed and the size column widens from 11.5 to 5 of the star share
            // to use the freed space.
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eNone && CurrentPartFamilyWrapper.IsActuator)
            {
                PortRegularPropertyGrid.Visibility = Visibility.Collapsed;
                PortGraphicPropertyGrid.Visibility = Visibility.Collapsed;
                PortColumn.Width = new GridLength(1, GridUnitType.Auto);
                PortGraphicColumn.Width = new GridLength(1, GridUnitType.Auto);
                PortGraphicColumn.MinWidth = 0d;
                PartSizeGridSplitter.IsEnabled = false;
                PartSizeGridSplitter.Width = 0d;
                SizeGridColumn2.Width = new GridLength(5.0, GridUnitType.Star);
            }
            else
            {
                PortRegularPropertyGrid.Visibility = Visibility.Visible;
                PortGraphicPropertyGrid.Visibility = Visibility.Visible;
                PortColumn.Width = new GridLength(4.5, GridUnitType.Star);
                PortGraphicColumn.Width = new GridLength(2.5, GridUnitType.Star);
                // Restores the minimum width that the actuator branch set to 0, so the port
                // graphic panel can't be squeezed away again.
                PortGraphicColumn.MinWidth = 300d;
                PartSizeGridSplitter.IsEnabled = true;
                PartSizeGridSplitter.Width = 3;
                SizeGridColumn2.Width = new GridLength(11.5, GridUnitType.Star);
            }
        }
        private void ExtraInitCommonPropertiesGrid()
        {
            this.CommonGridExtraContainer.Children.Clear();
            this.GeneralTabConnectPortFoot.Children.Clear();
            this.SizeTabConnectPortFoot.Children.Clear();
        }
        private void InitDisplayingUnitTextBlock()
        {
            this.DisplayingUnitLab.ToolTip = Properties.Resources.IDS_CE_DISPLAYING_UNIT_TOOLTIP;
        }
        #endregion
        /// <summary>
        /// Brief - Show the size list that fits the domain of the part family
        /// </summary>
        private void InitialDomain(FamilyType domain)
        {
            SizePanel.Children.Clear();
            // Parametric families list sizes in ComponentSizeListBox with a parameter column.
            // Every other family type uses the block size view with a zero-width parameter column
            // and its own context menu.
            switch (domain)
            {
                case FamilyType.eP3dParametric:
                    SizeBorder.Child = ParametricSizeGrid;
                    SizeGridColumn1.Width = new GridLength(1.5d, GridUnitType.Star);
                    SizeParameter_Column.Width = new GridLength(2d, GridUnitType.Star);
                    SizeBorder.ContextMenu = (ContextMenu)this.Resources["SizeListContextMeun"];
                    break;
                default:
                    SizeBorder.Child = BlockSize;
                    SizeGridColumn1.Width = new GridLength(2d, GridUnitType.Star);
                    SizeParameter_Column.Width = new GridLength(0d, GridUnitType.Star);
                    SizeBorder.ContextMenu = (ContextMenu)this.Resources["SizeListContextMeun_Block"];
                    break;
            }
        }
        /// <summary>
        /// Brief - For people who need handle ports attributes
        /// </summary>
        /// <returns>The user's reaction to the port modification</returns>
        /// <remarks></remarks>
        private PortPropertyReaction HandleModifyPortPropertyFirstPerFamily()
        {
            StringCollection sc = new StringCollection();
            sc.Add(Properties.Resources.IDS_PORT_MODIFIED_YES);
            sc.Add(Properties.Resources.IDS_PORT_MODIFIED_NO);
            TaskDialog_Enhanced dialog = new TaskDialog_Enhanced(Properties.Resources.IDS_PORT_MODIFIED_TITLE, Properties.Resources.IDS_PORT_MODIFIED_MAININSTRUCTION, Properties.Resources.IDS_PORT_MODIFIED_MAINCONTENT,
                                                    MessageBoxImage.Warning, sc, null, false, true
                                                    );
            // Owning the dialog by the main window keeps it on top of that window and modal to it.
            dialog.Owner = this.m_SnCManager.MainWindow;
            bool? result = dialog.ShowDialog();
            // The dialog result is true only when an option was chosen. A closed dialog or any
            // option index other than 0 or 1 is treated as cancel.
            if (result == true)
            {
                if (dialog.SelectedOption == 0)
                {
                    return PortPropertyReaction.eModify;
                }
                else if (dialog.SelectedOption == 1)
                {
                    return PortPropertyReaction.eRevertModify;
                }
            }
            return PortPropertyReaction.eCancel;
        }
        private void CleanPortConnectionFootContainer()
        {
            this.GeneralTabConnectPortFoot.Children.Clear();
            this.SizeTabConnectPortFoot.Children.Clear();
        }

        private bool HasSelections()
        {
            // A null row list and an empty one both count as no selection.
            return !(m_CatalogPartsSelectedRows == null || m_CatalogPartsSelectedRows.Count == 0);
        }
        /// <summary>
        /// Brief - Get PartsRepository
        /// </summary>
        /// <param name="PR">output the PartsRepository</param>
        /// <remarks></remarks>
        public void GetPartsRepository(ref PartsRepository.PartsRepository PR)
        {
            // The caller's reference is always overwritten, and set to null when no catalog file
            // is loaded.
            if (this.CatalogFile != null)
            {
                PR = this.CatalogFile.PartsRepository;
            }
            else
            {
                PR = null;
            }

        }
        /// <summary>
        /// Brief - Get the current selected parts engineering items
        /// </summary>
        /// <returns>ArrayList</returns>
        /// <remarks></remarks>
        private ArrayList GetCurrentEngineeringItems()
        {
            ArrayList ret = new ArrayList();
            if (!HasSelections()) { return ret; }

            if (m_CatalogPartsSelectedRows != null)
            {
                IEnumerator mycatalogpartselectedenum = m_CatalogPartsSelectedRows.GetEnumerator();
                while (mycatalogpartselectedenum.MoveNext())
                {
                    // Each selected row is cast with 'as' and then dereferenced, so it must be a
                    // CatalogPartRow. Anything else fails here with a null reference.
                    CatalogPartRow row = mycatalogpartselectedenum.Current as CatalogPartRow;
                    ret.Add(row.PropertyValue(HelperUtils.PnPClassName));
                }
                return ret;
            }

            return ret;
        }
        /// <summary>
        /// Brief - Get part families added property default values
        /// </summary>
        /// <remarks></remarks>
        private void GetAddedPropertiesDefaultValue()
        {
            AddedPropertiesDefaultValue.Clear();
            ArrayList UEitems = this.GetCurrentEngineeringItems();
            // With no selected catalog rows the defaults stay empty and new parts are attached
            // without added-property values.
            if (UEitems.Count == 0) { return; }
            PartsRepository.PartsRepository PR = null;
            this.GetPartsRepository(ref PR);
            if (PR == null) { return; }
            foreach (string ue_name in UEitems)
            {
                foreach (string copyOfValueAsString in PR.GetPartPropertyNames(ue_name, false))
                {
                    PartsRepository.PartProperty tempVariableProperty = PR.GetPartProperty(ue_name, copyOfValueAsString, false);
                    if (tempVariableProperty.IsAdded)
                        AddedPropertiesDefaultValue[tempVariableProperty.DisplayName] = tempVariableProperty.DefaultValue;
                }
            }
            return;
        }
        /// <summary>
        /// Brief - Handle family add button
        /// </summary>
        /// <remarks></remarks>
        private void HandleAddCopyToCatalog(AddedSizeType type)
        {
            bool bCopy = false;
            bool bMoreSelect = false;
            if (AddedSizeType.eCopyFromOther == type)
                bCopy = true;
            PartsRepository.Part sparePart = null;
            // Copying needs a different source when more than one size is selected in either list.
            // Then every part in m_CurrentPartList is copied, and otherwise only m_CurrentPart is.
            if (this.SizeListBoxSelectedCount > 1 || this.Block_SizeListViewSelectedCount > 1)
            {
                bMoreSelect = true;
            }
            if (bCopy)
            {
                if (bMoreSelect)
                {
                    if (this.m_CurrentPartList == null)
                        return;
                    // Each selected part is copied independently, so N selected sizes produce N
                    // new entries, added in list order.
                    foreach (PartsRepository.Part templetPart in this.m_CurrentPartList)
                    {
                        sparePart = templetPart;
                        this.AddCopyToCatalog(sparePart, bCopy, type);
                    }
                }
                else
                {
                    if (this.m_CurrentPart == null)
                        return;
                    sparePart = this.m_CurrentPart;
                    this.AddCopyToCatalog(sparePart, bCopy, type);
                    return;
                }
            }
            else
            {
                // A new, non-copied size is always built from the family's SiblingPart. If the
                // family has none, nothing is added.
                if (this.CurrentPartFamilyWrapper.PartFamily.SiblingPart == null)
                    return;
                sparePart = this.CurrentPartFamilyWrapper.PartFamily.SiblingPart;
                AddCopyToCatalog(sparePart, bCopy, type);
            }
        }
        private void AddCopyToCatalog(PartsRepository.Part templetPart, bool bCopy, AddedSizeType type)
        {
            PartsRepository.Part newPart = null;
            // The added-property defaults are rebuilt before every attach, so each new part picks
            // up defaults matching the current selection.
            this.GetAddedPropertiesDefaultValue();
            this.CurrentPartFamilyWrapper.AttachNewPart(templetPart, bCopy, this.AddedPropertiesDefaultValue, type, out newPart);
            // The domain decides which list receives the new size. It must match the layout chosen
            // in InitialDomain, or the new size lands in a list that is not shown.
            if (this.domain == FamilyType.eP3dParametric)
                this.AddComponentSizeToListBox(newPart, type);
            else
                this.AddBlockSizeToSizeListView(newPart, type);
        }
        private ISizeItem GetCurrentSizeItem()
        {
            ISizeItem item = null;
            // Only the primary selected item is returned. With multiple selection the other items
            // are ignored, and with nothing selected the result is null.
            if (this.domain == FamilyType.eP3dParametric)
                item = this.ComponentSizeListBox.SelectedItem as ISizeItem;
            else
                item = this.SizeListView.SelectedItem as ISizeItem;
            return item;
        }
        private string RemovePrefixOfColumnName(string columnName)
        {
            // Only the segment between the first and second underscore is returned.
            // "m_param_actuator_height" gives "param", and a name that ends in '_' gives an empty
            // string.
            if (columnName.Contains("_"))
                return columnName.Split('_')[1];
            else
                return columnName;
        }
        private void UpdateSubPortSizeRecordId(int portIndex, bool isModified)
        {
            // Index 0 is the main port and is never given a new record id here. Only sub ports
            // that were changed get a fresh Guid. The non-short-circuit '&' still evaluates both
            // operands, which changes nothing because neither has side effects.
            if (portIndex > 0 & isModified)
                this.CurrentPart.Ports[portIndex][HelperUtils.SizeRecordId] = Guid.NewGuid();
        }
        private void UpdateSubPortSizeRecordId(PartsRepository.Part part, int portIndex, bool isModified)
        {
            if (portIndex > 0 & isModified)
                part.Ports[portIndex][HelperUtils.SizeRecordId] = Guid.NewGuid();
        }
        private void UpdateAllSubPortSizeRecordId()
        {
            if (this.m_CurrentPartFamily == null)
                return;
            // With the main port shown there are no sub port ids to refresh, so the whole pass is
            // skipped.
            if (this.m_showPortIndex == 0)
                return;
            foreach (PartsRepository.Part part in this.m_CurrentPartFamily.Parts)
            {
                if (part != null)
                {
                    // modify all added sub ports of all parts of the current part family
                    if (this.AllPortGeneralPropertyCheckBox.IsChecked.Value)
                    {
                        // Starts at 1 so the main port keeps its size record id while every sub
                        // port of every part gets a new one.
                        for (int i = 1; i < part.Ports.Count; i++)
                            part.Ports[i][HelperUtils.SizeRecordId] = Guid.NewGuid();
                    }
                    // modify current selected port of all parts of the current part family
                    else
                    {
                        // Assumes each part has at least m_showPortIndex + 1 ports. A part with
                        // fewer ports throws here.
                        part.Ports[this.m_showPortIndex][HelperUtils.SizeRecordId] = Guid.NewGuid();
                    }
                }
            }
        }
        private int GetPortIndex(string PortName)
        {
            try
            {
                // Takes the text after the first 'S' as a 1-based port number and returns it
                // 0-based, so "S2" gives 1. A name with no 'S', or one whose text after the first
                // 'S' is not an integer, throws here and falls back to the port currently shown.
                return (int.Parse(PortName.Split('S')[1]) - 1);
            }
            catch
            {
                return this.m_showPortIndex;
            }
        }
        #region handlers
        private void CatalogProperties_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            RootEventArgsData data = e.Data;

            switch (e.EventType)
            {
                case SnCEventType.eShowOrHideSnCOverView:
                    // When the overview is minimized, the chevron and pop-up buttons are disabled
                    // so this pane can't be toggled while the overview is hidden.
                    bool Minimize = ((ChevronData)data).Minimize;
                    UpdateChevronStatus(!Minimize);
                    break;
                case SnCEventType.ePopDownActuatorProperties:
                    HandleCatalogPropertiesPopUpClose();
                    break;
                default:
                    break;
            }
        }

        private void UpdateChevronStatus(bool IsEnabled)
        {
            this.ChevronButton.IsEnabled = IsEnabled;
            this.PopUpButton.IsEnabled = IsEnabled;
        }

        private void HandleCatalogPropertiesPopUpClose()
        {
            // These two grids must have been removed from their previous parent before this point,
            // or Children.Add throws. The re-add order also sets their z-order inside MainGrid.
            this.MainGrid.Children.Add(this.MainPropertiesGrid);
            this.MainGrid.Children.Add(this.MainComponentButtonsGrid);

            UpdateTitleBarButtons(true, Visibility.Visible);
        }
        public void UpdateTitleBarButtons(bool bEnable, Visibility visibility)
        {
            this.ChevronButton.IsEnabled = bEnable;
            this.PopUpButton.IsEnabled = bEnable;

            this.ChevronButton.Visibility = visibility;
            this.PopUpButton.Visibility = visibility;

        }
        #endregion


        private void ChevronButton_Click(object sender, RoutedEventArgs e)
        {
            this.ManageChevronBehavior((bool)this.ChevronButton.Tag);
        }

        private void PopUpButton_Click(object sender, RoutedEventArgs e)
        {
            HandleCatalogPropertiesPopUpOpen();
        }

        private void HandleCatalogPropertiesPopUpOpen()
        {
            // The grids are detached from MainGrid here because a WPF element can have only one
            // logical parent. The dialog then takes MainPropertiesGrid as its content, and
            // HandleCatalogPropertiesPopUpClose adds the grids back when the dialog closes.
            MainGrid.Children.Clear();

            MinimizeSection();
            // Hidden rather than Collapsed keeps the title bar layout stable while the dialog is
            // open, and the buttons stay disabled until the grids return.
            UpdateTitleBarButtons(false, Visibility.Hidden);
            CatalogPropertiesDialog CPD = new CatalogPropertiesDialog(ref m_SnCManager, MainPropertiesGrid);
            CPD.Owner = m_SnCManager.MainWindow;

            CPD.Show();
        }

        private void MinimizeSection()
        {
            // A false tag means the section is currently expanded. Collapsing it before the
            // properties grid moves to the floating dialog leaves only the title bar docked in
            // this pane.
            if (!(bool)this.ChevronButton.Tag)
            {
                this.ManageChevronBehavior((bool)this.ChevronButton.Tag);
            }
        }

        private void ManageChevronBehavior(bool bMaximize)
        {
            // The tag stores the state that the next click should request. After this line, true
            // means the section is now collapsed and the next click should expand it.
            this.ChevronButton.Tag = !bMaximize;

            if (!bMaximize)
            {
                this.CatalogPropertiesText.LayoutTransform = new RotateTransform(0);
                this.CatalogPropertiesText.HorizontalAlignment = HorizontalAlignment.Center;
                this.CatalogPropertiesText.VerticalAlignment = VerticalAlignment.Center;
                this.CatalogPropertiesText.Margin = new Thickness(0, 0, 0, 0);

                this.CatalogPropertiesTitleBarBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                this.CatalogPropertiesTitleBarBorder.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                DockPanel.SetDock(this.CatalogPropertiesTitleBarBorder, Dock.Top);

                this.PopUpButton.Margin = new Thickness(20, 0, 0, 0);
                this.MainGrid.Visibility = Visibility.Collapsed;
                this.RotateChevron(180);
            }
            else
            {
                this.CatalogPropertiesTitleBarBorder.HorizontalAlignment = HorizontalAlignment.Left;
                this.CatalogPropertiesTitleBarBorder.VerticalAlignment = VerticalAlignment.Stretch;

                this.CatalogPropertiesText.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.CatalogPropertiesText.VerticalAlignment = VerticalAlignment.Stretch;
                this.CatalogPropertiesText.Margin = new Thickness(0, 0, 0, 10);
                this.CatalogPropertiesText.LayoutTransform = new RotateTransform(270);


                DockPanel.SetDock(this.CatalogPropertiesTitleBarBorder, Dock.Left);

                this.PopUpButton.Margin = new Thickness(0, 20, 0, 0);
                this.MainGrid.Visibility = Visibility.Visible;
                this.RotateChevron(0);
            }

            // Post SnC Minimize/Maximize events to the Interface to act accordingly
            ChevronData data = new ChevronData((bool)this.ChevronButton.Tag);
            // Other views are told the new collapsed state through the manager. The data carries
            // the updated tag, so true means collapsed.
            SnCEventType eventType = SnCEventType.TopCatalogEditorChevronClick;
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(eventType, data));
        }

        private void RotateChevron(double Angle)
        {
            RotateTransform rt = new RotateTransform(Angle, 9, 9);
            this.ChevronButton.RenderTransform = rt;
        }

        #endregion Private Methods
    }
}
