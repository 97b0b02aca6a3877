/*
 * Drives a WPF editor that adds a new component family to the current catalog file, using either
 * script-based parametric graphics or block-based custom geometry. Construction wires a shape
 * browser context and a group tree context, fills the category and end type combo boxes, and
 * defaults both size ranges to imperial units. Selection, text and radio handlers copy the user's
 * choices into two property collections and into valve actuator and bolt set flags, and these
 * flags steer both the visible panels and the validation rules. On create, the collection for the
 * active geometry type is validated and a part family is built from it under a fresh GUID key.
 * That key is then announced through the shared manager; creation does nothing until SetCatalog or
 * the catalog combo has set a catalog file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dShapeBrowser;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for ComponentEditor.xaml
    /// </summary>
    public partial class ComponentEditor : UserControl
    {
        #region Private members

        /// <summary>
        /// Holds the values for the parametric page. The selection, text and size handlers write
        /// into it as the user edits, and CreateNewComponentCreateBtn_Click passes it to
        /// CreatPartSize once CollectAndValidateDataForParametricComponent has filled in the script
        /// and flag values.
        /// </summary>
        private Plant3DParametricPropertiesCollection m_p3dParametricProperties = new Plant3DParametricPropertiesCollection();
        /// <summary>
        /// Counterpart collection for the block-based page. The blk size combo boxes keep its size
        /// range current, but its other fields are written only when
        /// CollectAndValidateDataForCustomGemetryComponent runs at creation time.
        /// </summary>
        private CustomGeometryPropertiesCollection m_customGeometryProperties = new CustomGeometryPropertiesCollection();
        /// <summary>
        /// Exposed read-only through the GraphicsThumbnails property.
        /// </summary>
        private GraphicsThumbnailCollection m_graphicsThumbnailCollection = new GraphicsThumbnailCollection();

        /// <summary>
        /// Catalog that receives the new family. It is null until SetCatalog or
        /// NewCompCatalogsComboBox_SelectionChanged assigns it, and the create button returns at
        /// once while it is null.
        /// </summary>
        private CatalogFileObject m_curCatalogFile = null;        
        /// <summary>
        /// Manager passed in by the constructor. Both the create and the cancel buttons report back
        /// through its RaiseEvent.
        /// </summary>
        private SnCManager m_SnCManager = null;
        /// <summary>
        /// Created lazily by GetDisplayName on its first call and reused for every later lookup.
        /// </summary>
        private AppStringTableReader m_appStringTableReader;
        /// <summary>
        /// Selects which page's collection the create button validates and submits. The two
        /// geometry radio handlers switch it, and it starts as parametric to match the radio
        /// checked in ExternalInitialize.
        /// </summary>
        private NewCompGeometryType m_newCompGeometryType = NewCompGeometryType.ePlant3DParametric;
        /// <summary>
        /// Unit filter for the size lists: Imperial or Metric keeps only matching nominal
        /// diameters, and None keeps all of them. A single field serves both pages, so checking a
        /// unit radio on either page rebuilds the size lists of both.
        /// </summary>
        private Units m_sizeUnit = Units.None;
        /// <summary>
        /// True when the selected component is named ValveActuator, compared case-insensitively.
        /// Validation then requires operator and actuator types instead of sizes or a port count.
        /// </summary>
        private bool m_isValveActuator = false;
        /// <summary>
        /// True when the selected component is named BoltSet. The parametric path then skips the
        /// thumbnail choice, because no script is needed.
        /// </summary>
        private bool m_isBoltSet = false;
        /// <summary>
        /// Raised while InitializeSizeRange clears and refills the size combo boxes, so
        /// SizeRangeComboBox_SelectionChanged ignores the selection events those changes raise.
        /// </summary>
        private bool bSizeRangeInitializing = false;

        // Data context for graphics browser control
        private GroupBrowserDataContext m_gbdc = null;
        /// <summary>
        /// Context of the thumbnail list. Its GroupFilter and TextFilter strings narrow the shapes
        /// shown, and its SelectedShape supplies the script for a parametric part.
        /// </summary>
        private ShapeBrowserDataContext m_sbdc = null;
        /// <summary>
        /// Adapter for the "P3D" content domain. It stays null when there is no content manager or
        /// the found adapter is not a PnP3dACPAdapter, and GetScriptNames then returns an empty
        /// list.
        /// </summary>
        private PnP3dContentMgd.PnP3dACPAdapter m_acpAdapter = null;

        #endregion

        #region Properties

        public GraphicsThumbnailCollection GraphicsThumbnails
        {
            get { return m_graphicsThumbnailCollection; }
        }

        #endregion
        
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sncManager">Spec and catalog manager. </param>
        public ComponentEditor(ref SnCManager sncManager)
        {
            // InitializeComponent must run first so the named controls exist before
            // ExternalInitialize reads and configures them.
            InitializeComponent();

            // The manager is stored before ExternalInitialize so that everything set up afterwards
            // can rely on it.
            m_SnCManager = sncManager;

            ExternalInitialize();
        }
        #endregion

        /// <summary>
        /// Maps a raw group name to localized display text using DisplayNames.xml in the folder of
        /// the current culture. Any exception during setup or lookup returns the raw name, so the
        /// group tree always receives a string to show.
        /// </summary>
        private string GetDisplayName(string name)
        {
            string displayName = name;

            try
            {
                if (m_appStringTableReader == null)
                {
                    m_appStringTableReader = new AppStringTableReader();
                    System.Globalization.CultureInfo curCulture = System.Globalization.CultureInfo.CurrentCulture;
                    string comPath = RegUtils.GetLocalMachineVerticalEnvPath();
                    // For example, with culture en-US the path becomes the vertical environment
                    // path, then en-US, then DisplayNames.xml.
                    comPath = System.IO.Path.Combine(comPath, curCulture.Name, "DisplayNames.xml");
                    m_appStringTableReader.TranslationFile = comPath;
                }

                // Looks the name up among the row header strings. displayName is passed by ref and
                // starts out as the raw name.
                m_appStringTableReader.FindLocalizedString(AppStringTableReader.StringTableType.StringTableType_rowHeaders, name, ref displayName);
            }
            catch (Exception)
            {
                // A failure partway through the lookup could leave displayName altered, so it is
                // reset to the raw name.
                displayName = name;
            }

            return displayName;
        }


        /// <summary>
        /// Initialization 
        /// </summary>
        private void ExternalInitialize()
        {
            //// Initialize content adapter
            InitializeContentAdapter();

            // Create data contexts
            m_sbdc = new ShapeBrowserDataContext();
            // Sets the size of the thumbnails the shape browser list shows.
            m_sbdc.ImageSize = 200;
            P3dGraphicsThumbnailListBox.DataContext = m_sbdc;
            // The group tree is rooted at "PipeRunComponent" and labels each group through
            // GetDisplayName, so a name appears translated when DisplayNames.xml has an entry for
            // it.
            m_gbdc = new RepositoryGroupBrowserDataContext("PipeRunComponent", delegate(string x) {
                return GetDisplayName(x);
            });
            m_groupTree.DataContext = m_gbdc;
            // Picking a group in the tree rewrites the shape browser filters in
            // m_gbdc_PropertyChanged.
            m_gbdc.PropertyChanged += new PropertyChangedEventHandler(m_gbdc_PropertyChanged);

            //// Update tabcontrol tabs
            UpdateTabControlTabs();

            //// Update control tag
            UpdateControlTag();

            // Starts the end type, short description, script and parameter definition as empty
            // strings before any control event fills them.
            m_p3dParametricProperties.Update(HelperUtils.EndType, string.Empty);
            m_p3dParametricProperties.Update(HelperUtils.ShortDescription, string.Empty);
            m_p3dParametricProperties.P3dParametricScript = string.Empty;
            m_p3dParametricProperties.P3dGeometryParamDefinition = string.Empty;

            // The block collection gets only the end type and description defaults; its script
            // fields are not used for custom geometry.
            m_customGeometryProperties.Update(HelperUtils.EndType, string.Empty);
            m_customGeometryProperties.Update(HelperUtils.ShortDescription, string.Empty);

            // Update P3d parmetric catagory controls
            ArrayList catList = PropertiesLists.GetCatagoryList(string.Empty, NewCompGeometryType.ePlant3DParametric);
            // The category list for each page is built with an empty content type here. SetCatalog
            // later reloads it for the catalog's own content type.
            AddParameterItems(HelperUtils.PartCategory, catList);
            catList = PropertiesLists.GetCatagoryList(string.Empty, NewCompGeometryType.eCustomGeometry);
            AddBlockItems(HelperUtils.PartCategory, catList);
            // Both pages are filled from the same end type list, and the first entry of each list
            // is selected.
            AddParameterItems(HelperUtils.EndType, PropertiesLists.EndTypeList);
            AddBlockItems(HelperUtils.EndType, PropertiesLists.EndTypeList);

            SizeRangeImperialRadioBtn.IsChecked = true;
            blkSizeRangeImperialRadioBtn.IsChecked = true;
            // SizeRangeRadioBtn_Checked updates only the parametric range's unit, so both ranges
            // are set to imperial here explicitly.
            m_p3dParametricProperties.SizeRange.Unit = Units.Imperial;
            m_customGeometryProperties.SizeRange.Unit = Units.Imperial; 

            // Parametric is the starting geometry type, which matches the initial value of
            // m_newCompGeometryType.
            GenParametricRadioBtn.IsChecked = true;

            // The range ends are copied only when both selected items are NominalDiameter objects.
            // Otherwise the ranges wait for SizeRangeComboBox_SelectionChanged to fill them.
            if (SizeRangeFromComboBox.SelectedItem is NominalDiameter && SizeRangeToComboBox.SelectedItem is NominalDiameter)
            {
                m_p3dParametricProperties.SizeRange.From = (NominalDiameter)SizeRangeFromComboBox.SelectedItem;
                m_p3dParametricProperties.SizeRange.To = (NominalDiameter)SizeRangeToComboBox.SelectedItem;
            }

            if (blkSizeRangeFromComboBox.SelectedItem is NominalDiameter && blkSizeRangeToComboBox.SelectedItem is NominalDiameter)
            {
                m_customGeometryProperties.SizeRange.From = (NominalDiameter)blkSizeRangeFromComboBox.SelectedItem;
                m_customGeometryProperties.SizeRange.To = (NominalDiameter)blkSizeRangeToComboBox.SelectedItem;
            }


            //// If we use editable comboboxes for the end types we need to track the user typing as well
            PrimaryEndTypeComboBox_Block.Loaded += ComboBox_Loaded;
            // The inner text box of an editable combo exists only after its template is applied,
            // so the hook is attached in Loaded rather than here.
            PrimaryEndTypeComboBox.Loaded += ComboBox_Loaded;

            //// Set a tag in the hamburger
            Chevron.Tag = false;
            // The chevron's Tag holds its expanded state as a bool. It starts as false with the
            // icon turned -90 degrees about the point (9, 9), and Chevron_Click toggles the state
            // and the rotation together.
            var rotate = new System.Windows.Media.RotateTransform(-90, 9, 9);
            Chevron.RenderTransform = rotate;
        }

        /// <summary>
        /// Reacts only to SelectedGroup changes. The group filter becomes a substring match; for
        /// example, the group Valve gives (Group LIKE '*Valve*'). For the Support group or the
        /// Fasteners category, the text filter is first reset to a match-all pattern so port end
        /// types do not hide any shapes.
        /// </summary>
        private void m_gbdc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedGroup")
            {
                string group = m_gbdc.SelectedGroup.ToString();
                // The category is read from the parametric page's combo box whichever page is
                // showing.
                object selectedCategory = GetComboBoxSelectedValue(CompCategoryComboBox);
                string textVal = string.Empty;
                if (selectedCategory != null)
                {
                    textVal = selectedCategory.ToString();
                    //Supports do not have a port # property
                    if(group.Equals("Support") || textVal.Equals("Fasteners")){
                        //dont filter the items
                        m_sbdc.TextFilter = @"(FirstPortEndtypes LIKE '*')";
                    }
                }
                //making sure group contains any part of the search term
                m_sbdc.GroupFilter = string.Format( @"(Group LIKE '*{0}*')", group);
            }
        }

        /// <summary>
        /// Finds the editable text part of a loaded combo box, copies the combo's Tag onto it, and
        /// sends its typing to CompP3dTextBoxField_TextChanged. This lets a typed end type reach
        /// the parametric collection under the same key as a selected one. For a combo without a
        /// Tag, the text handler ignores the input.
        /// </summary>
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // PART_EditableTextBox is the standard template part name for a WPF combo box's text
            // field. The part is absent when the template lacks it, so a null result is skipped.
            TextBox editabletxtbox = cb.Template.FindName("PART_EditableTextBox", cb) as TextBox;
            if (editabletxtbox != null)
            {
                editabletxtbox.Tag = cb.Tag;
                editabletxtbox.TextChanged += CompP3dTextBoxField_TextChanged;
            }
        }

        /// <summary>
        /// Builds the reminder text from the property name, a space and the resource message. With
        /// a null or empty name, the text simply begins with the space.
        /// </summary>
        public void PrintReminderMsg(string propertyName)
        {
            string MessageText = "";
            if (propertyName != null && propertyName != "")
            {
                MessageText += propertyName;
            }
            MessageText += " " + Properties.Resources.IDS_CE_CORRECT_VALUE;
            System.Windows.MessageBox.Show(MessageText, Properties.Resources.IDS_CE_REMINDER);
        }

        /// <summary>
        /// Completes and checks the parametric collection before creation, returning false after
        /// showing a reminder at the first failing check. A non-bolt-set part takes its script
        /// name, parameter definition and port count from the selected thumbnail. A valve actuator
        /// replaces the size check with required operator and actuator types.
        /// </summary>
        private bool CollectAndValidateDataForParametricComponent()
        {
            string pnpClassName = (string)m_p3dParametricProperties[HelperUtils.PnPClassName];
            if (!m_isBoltSet)
            {
                ShapeDataContext scriptItem = m_sbdc.SelectedShape as ShapeDataContext;
                if (scriptItem == null)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.IDS_CE_REMINDER_GRAPHIC, Properties.Resources.IDS_CE_REMINDER);
                    return false;
                }

                m_p3dParametricProperties.P3dParametricScript = scriptItem.ScriptName;
                // The parameter definition string is built by the selected shape's own adapter
                // from that script's Params.
                m_p3dParametricProperties.P3dGeometryParamDefinition = scriptItem.ACPAdapter.getCompoundMetaData(scriptItem.Script.Params);
                m_p3dParametricProperties.PortCount = scriptItem.Script.ConnPortNum;
            }
            
            if (!m_isValveActuator)
            {
                // For non-actuators, an empty size list from the current range blocks creation.
                if (m_p3dParametricProperties.SizeItems().Count < 1)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.IDS_CE_REMINDER_SIZE, Properties.Resources.IDS_CE_REMINDER);
                    return false;
                }
            }
            else
            {
                // Actuators choose no sizes on this page, so both size combos are set to index 1
                // before the type fields are checked.
                if (SizeRangeFromComboBox.SelectedIndex != 1) { SizeRangeFromComboBox.SelectedIndex = 1; }
                if (SizeRangeToComboBox.SelectedIndex != 1) { SizeRangeToComboBox.SelectedIndex = 1; }
                if (ActuatorOperatorTypeTB.Text == "")
                {
                    PrintReminderMsg("OperatorType");
                    return false;
                }

                if (ActuatorTypeTB.Text == "")
                {
                    PrintReminderMsg("ActuatorType");
                    return false;
                }
                // The actuator values are written only after both fields pass the empty-text
                // checks.
                m_p3dParametricProperties.Update("OperatorType", ActuatorOperatorTypeTB.Text);
                m_p3dParametricProperties.Update("ActuatorType", ActuatorTypeTB.Text);
            }

            // The flags are copied last so the submitted collection reflects the component chosen
            // at the moment of creation.
            m_p3dParametricProperties.IsActuator = m_isValveActuator;
            m_p3dParametricProperties.IsBoltSet = m_isBoltSet;
            return true;
        }
        /// <summary>
        /// Unlike the parametric path, reads every block page field at creation time: category,
        /// class name, short description, end type and unit. It then checks the actuator types, or
        /// the port count and sizes. It returns false after a reminder at the first failure, and
        /// fields written before that failure stay in the collection.
        /// </summary>
        private bool CollectAndValidateDataForCustomGemetryComponent()
        {
            // AddItem fills this combo only with PartCategoryComboBoxItem entries, which is why
            // the direct cast is used. A null selection, or a category with an empty name, shows
            // the category reminder.
            PartCategoryComboBoxItem item = (PartCategoryComboBoxItem)categoryComboBox.SelectedItem;
            if (item == null || item.CategoryName == string.Empty)
            {
                PrintReminderMsg(HelperUtils.PartCategory);
                return false;
            }

            // The check uses the combo's displayed text rather than its selected item, and that
            // text is also what gets stored as the class name.
            if (ComponetComboBox.Text == "")
            {
                PrintReminderMsg(HelperUtils.PnPClassName);
                return false;
            }

            m_customGeometryProperties.Update(HelperUtils.PartCategory, item.CategoryName);
            m_customGeometryProperties.Update(HelperUtils.PnPClassName, ComponetComboBox.Text);
            m_customGeometryProperties.Update(HelperUtils.ShortDescription, ShortDescriptionText.Text);
            // The end type may be text the user typed; GetComboBoxSelectedValue prefers the typed
            // text when it differs from the selected item.
            m_customGeometryProperties.Update(HelperUtils.EndType, GetComboBoxSelectedValue(PrimaryEndTypeComboBox_Block));

            // The unit is the editor-wide m_sizeUnit, so it reflects whichever unit radio was last
            // checked on either page.
            m_customGeometryProperties.Update(HelperUtils.NominalUnit, GetCustomPartUnits());
            m_customGeometryProperties.SizeRange.Unit = GetCustomPartUnits();

            if (m_isValveActuator)
            {
                if (ActuatorOperatorTypeTB.Text == "")
                {
                    PrintReminderMsg("OperatorType");
                    return false;
                }

                if (ActuatorTypeTB.Text == "")
                {
                    PrintReminderMsg("ActuatorType");
                    return false;
                }
                m_customGeometryProperties.Update("OperatorType", ActuatorOperatorTypeTB.Text);
                m_customGeometryProperties.Update("ActuatorType", ActuatorTypeTB.Text);
            }
            else
            {
                int portCount = 0;
                // The text passes through CaseConvert.ConvertSBC2DBC before it is parsed. Text
                // that is not a number and counts below 1 show the same port count reminder; for
                // example, "2" passes and sets PortCount to 2, while "0" fails.
                if (!int.TryParse(CaseConvert.ConvertSBC2DBC(PortNumberText.Text), out portCount))
                {
                    PrintReminderMsg(HelperUtils.ConnectionPortCount);
                    return false;
                }

                if (portCount < 1)
                {
                    PrintReminderMsg(HelperUtils.ConnectionPortCount);
                    return false;
                }

                m_customGeometryProperties.PortCount = portCount;

                // The size check runs after PortCount is set and only for non-actuators, since the
                // actuator branch never reaches it.
                if (m_customGeometryProperties.SizeItems().Count < 1)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.IDS_CE_REMINDER_SIZE, Properties.Resources.IDS_CE_REMINDER);
                    return false;
                }
            }

            m_customGeometryProperties.IsActuator= m_isValveActuator;
            m_customGeometryProperties.IsBoltSet = m_isBoltSet;

            return true;
        }

        /// <summary>
        /// Switches the block page between its actuator layout and its regular layout. The shared
        /// ValveActuatorProperitesGrid can have only one parent, so it is taken out of
        /// ParamActuatorPanel before it is added to ValvePanel, then placed in row 0 spanning two
        /// columns.
        /// </summary>
        private void UpdateControlForBlockBasedActuator(bool bActuator)
        {
            if (bActuator)
            {
                // An actuator hides the port count and regular property fields and the size range
                // grid, because its validation does not read them.
                NonActuatorPropertiesGrid.Visibility = Visibility.Hidden;
                LabPortNum.Visibility = Visibility.Hidden;
                PortNumberText.Visibility = Visibility.Hidden;
                if (ParamActuatorPanel.Children.Contains(ValveActuatorProperitesGrid))
                {
                    ParamActuatorPanel.Children.Remove(ValveActuatorProperitesGrid);
                }

                if (!ValvePanel.Children.Contains(ValveActuatorProperitesGrid))
                {
                    ValvePanel.Children.Add(ValveActuatorProperitesGrid);
                }

                Grid.SetRow(ValveActuatorProperitesGrid, 0);
                Grid.SetColumn(ValveActuatorProperitesGrid, 0);
                Grid.SetColumnSpan(ValveActuatorProperitesGrid, 2);
                blkCreateNewCompP3DParamGraphicsSizeRangeGrid.Visibility = Visibility.Hidden;
                PortNumbTextBox.Visibility = Visibility.Hidden;
            }
            else
            {
                // The regular layout shows those fields again and takes the shared grid back out
                // of ValvePanel.
                NonActuatorPropertiesGrid.Visibility = Visibility.Visible;
                LabPortNum.Visibility = Visibility.Visible;
                PortNumberText.Visibility = Visibility.Visible;
                ValvePanel.Children.Remove(ValveActuatorProperitesGrid);
                blkCreateNewCompP3DParamGraphicsSizeRangeGrid.Visibility = Visibility.Visible;
                PortNumbTextBox.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Update tabControl items
        /// </summary>
        private void UpdateTabControlTabs()
        {
            // Empties the three tab items and clears the tab control, then adds the two page grids
            // directly to MainPropertiesGrid, where the geometry radio buttons switch them by
            // visibility. Clearing each tab's Content first releases any element the tab holds,
            // because a WPF element with a parent cannot be added to another panel.
            P3DGeometryTab.Content = null;
            CustomerGeometryTab.Content = null;
            ValveActuatorProperitesTab.Content = null;

            PropertiesTabControl.Items.Clear();
            MainPropertiesGrid.Children.Add(CreateNewComponentP3DParamGraphicsTab);
            MainPropertiesGrid.Children.Add(CreateNewComponentCustomGeometryTab);
        }

        /// <summary>
        /// Update controls tag
        /// </summary>
        private void UpdateControlTag()
        {
            // Each Tag names the property key its control writes. The selection and text handlers
            // pass Tag.ToString() to Update, and ComboBox_Loaded copies the end type Tag onto the
            // inner text box.
            CompCategoryComboBox.Tag = HelperUtils.PartCategory;
            PipingComponentComboBox.Tag = HelperUtils.PnPClassName;
            CompP3dGraphicsShortDescription.Tag = HelperUtils.ShortDescription;
            PrimaryEndTypeComboBox.Tag = HelperUtils.EndType;

        }

        /// <summary>
        /// Initialize content adapter
        /// </summary>
        private void InitializeContentAdapter()
        {
            // Any failure while finding the content manager or the adapter is swallowed, which
            // leaves m_acpAdapter null.
            try
            {
                PnP3dContentAdapter pnp3dAdapter = null;
                PnP3dContentManager pnpContentMgr = PnP3dContentManager.getContentManager();

                if (pnpContentMgr == null)
                {
                    return;
                }

                string contentDomain = "P3D";
                // Adapters are looked up by content domain name, and the as cast yields null when
                // the found adapter is not a PnP3dACPAdapter.
                pnp3dAdapter = pnpContentMgr.findAdapterByContentDomain(contentDomain);
                m_acpAdapter = pnp3dAdapter as PnP3dACPAdapter;

            }
            catch
            {
            }
        }

        /// <summary>
        /// Initialize size range
        /// </summary>
        private void InitializeSizeRange()
        {
            // Rebuilds all four size combo boxes from the default nominal diameter map. It keeps
            // the entries whose unit matches m_sizeUnit (compared case-insensitively), or every
            // entry when m_sizeUnit is None, then sorts them and selects the first entry in each
            // box.
            NominalDiameterMap ndm = NominalDiameterMap.DefaultMap;

            if (ndm == null)
            {
                // When no map is available, the existing items and selections stay as they are.
                return;
            }

            ArrayList masterList = new ArrayList();
            foreach (NominalDiameterMapEntry ndme in ndm)
            {
                if ((m_sizeUnit == Units.Imperial &&
                        String.Compare(ndme.ND.Units, NominalDiameter.Imperial, true) == 0) ||            //Imperial == m_sizeUnit
                    (m_sizeUnit == Units.Metric &&
                        String.Compare(ndme.ND.Units, NominalDiameter.Metric, true) == 0))              //Metric == m_sizeUnit
                {
                    masterList.Add(ndme.ND);
                }
                else if (m_sizeUnit == Units.None)//All sizes for this case
                {
                    masterList.Add(ndme.ND);
                }
            }

            // Sorts with the NominalDiameter comparer and no "all" entry. All four lists share
            // this index order, which the From/To visibility logic depends on.
            new ListItemsSorting(new ComboBoxItemCustomCompare() { HasAllFilter = false, TargetValueType = typeof(NominalDiameter) }).Sort(masterList);

            // The guard is raised before clearing, because clearing and adding change the
            // selections and would otherwise run SizeRangeComboBox_SelectionChanged part way
            // through the rebuild.
            bSizeRangeInitializing = true;
            //Clear old items
            SizeRangeToComboBox.Items.Clear();
            SizeRangeFromComboBox.Items.Clear();
            blkSizeRangeToComboBox.Items.Clear();
            blkSizeRangeFromComboBox.Items.Clear();
            //Add new items
            foreach (NominalDiameter nd in masterList)
            {
                // Each NominalDiameter gets its own ComboBoxItem wrapper in each of the four
                // boxes, because one item element can belong to only one ItemsControl.
                System.Windows.Controls.ComboBoxItem comboBoxItemFrom = new System.Windows.Controls.ComboBoxItem();
                comboBoxItemFrom.Content = nd;
                SizeRangeFromComboBox.Items.Add(comboBoxItemFrom);
                System.Windows.Controls.ComboBoxItem comboBoxItemFrom_Block = new System.Windows.Controls.ComboBoxItem();
                comboBoxItemFrom_Block.Content = nd;
                blkSizeRangeFromComboBox.Items.Add(comboBoxItemFrom_Block);

                System.Windows.Controls.ComboBoxItem comboBoxItemTo = new System.Windows.Controls.ComboBoxItem();
                comboBoxItemTo.Content = nd;
                SizeRangeToComboBox.Items.Add(comboBoxItemTo);
                System.Windows.Controls.ComboBoxItem comboBoxItemTo_Block = new System.Windows.Controls.ComboBoxItem();
                comboBoxItemTo_Block.Content = nd;
                blkSizeRangeToComboBox.Items.Add(comboBoxItemTo_Block);
            }

            // The guard is lowered before index 0 is selected, so these selections do reach
            // SizeRangeComboBox_SelectionChanged. Each From box is selected before its To box.
            bSizeRangeInitializing = false;

            //Select first item if it has any
            if (masterList.Count > 0)
            {
                SizeRangeFromComboBox.SelectedIndex = 0;
                SizeRangeToComboBox.SelectedIndex = 0;
                blkSizeRangeFromComboBox.SelectedIndex = 0;
                blkSizeRangeToComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Add Item
        /// </summary>
        /// <param name="comboBox">ComboBox</param>
        /// <param name="typeName">Type name</param>
        /// <param name="item"> item</param>
        /// <param name="bSelected">bSelected</param>
        private void AddItem(ComboBox comboBox, string typeName, object item, bool bSelected)
        {
            // Wraps an item according to its property kind. Categories become a
            // PartCategoryComboBoxItem, while class names and end types become a ComboBoxItem with
            // the item's text as Content, and each wrapper records the kind in Tag. The kind is
            // matched in lower case, and an unknown kind adds nothing.
            switch (typeName.ToLower())
            {
                case  "partcategory":
                    PartCategoryComboBoxItem catItem = new PartCategoryComboBoxItem(item.ToString());
                    catItem.Tag = typeName;
                    comboBox.Items.Add(catItem);
                    if (bSelected)
                    {
                        comboBox.SelectedItem = catItem;
                    }
                    break;
                case  "pnpclassname":
                    System.Windows.Controls.ComboBoxItem compItem = new System.Windows.Controls.ComboBoxItem();
                    compItem.Tag = typeName;
                    compItem.Content = item.ToString();
                    comboBox.Items.Add(compItem);
                    if (bSelected)
                    {
                        comboBox.SelectedItem = compItem;
                    }

                    break;

                case "endtype":
                    System.Windows.Controls.ComboBoxItem endtypeItem = new System.Windows.Controls.ComboBoxItem();
                    endtypeItem.Content = item.ToString();
                    endtypeItem.Tag = typeName;
                    comboBox.Items.Add(endtypeItem);
                    if (bSelected)
                    {
                        comboBox.SelectedItem = endtypeItem;
                    }
                    break;
            }

        }

        /// <summary>
        /// Adds parameterized items
        /// </summary>
        /// <param name="typeName">Type name</param>
        /// <param name="items">A collection of items</param>
        private void AddParameterItems(string typeName, ArrayList items)
        {
            // Sends each item to the parametric page's combo for that kind and selects only the
            // first one (index 0). An empty list or an unknown kind leaves the combos untouched.
            int index = 0;
            foreach (object obj in items)
            {
                bool bSelect = false;
                if (index == 0)
                {
                    bSelect = true;
                }

                switch (typeName.ToLower())
                {
                    case "partcategory":
                        AddItem(CompCategoryComboBox, typeName, obj, bSelect);
                        break;
                    case "pnpclassname":
                        AddItem(PipingComponentComboBox, typeName, obj, bSelect);
                        break;

                    case "endtype":
                        AddItem(PrimaryEndTypeComboBox, typeName, obj, bSelect);
                        break;
                }

                index++;
            }
        }
        /// <summary>
        /// Works like AddParameterItems but targets the block page's combos: categoryComboBox,
        /// ComponetComboBox and PrimaryEndTypeComboBox_Block.
        /// </summary>
        private void AddBlockItems(string typeName, ArrayList items)
        {
            int index = 0;
            foreach (object obj in items)
            {
                bool bSelect = false;
                if (index == 0)
                {
                    bSelect = true;
                }

                switch (typeName.ToLower())
                {
                    case "partcategory":
                        AddItem(categoryComboBox, typeName, obj, bSelect);
                        break;
                    case "pnpclassname":
                        AddItem(ComponetComboBox, typeName, obj, bSelect);
                        break;

                    case "endtype":
                        AddItem(PrimaryEndTypeComboBox_Block, typeName, obj, bSelect);
                        break;
                }

                index++;
            }
        }
        /// <summary>
        /// Reload items
        /// </summary>
        /// <param name="comboBox">ComboBox control</param>
        /// <param name="typeName">Type name</param>
        /// <param name="items">A collection of ComboBox items</param>
        private void ReloadItems(ComboBox comboBox, string typeName, ArrayList items)
        {
            ////Clear old items
            comboBox.Items.Clear();

            // Each item is added unselected, and index 0 is selected afterwards. With an empty
            // list the box is left empty with no selection.
            foreach (object item in items)
            {
                AddItem(comboBox, typeName, item, false);
            }

            if (items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// This function is called to set the catalog specified by the catalogFileObject.
        /// </summary>
        /// <param name="CFO">The catalogFileObject to set.</param>
        public void SetCatalog(CatalogFileObject CFO)
        {
            // Reloads the category lists of both pages for the catalog's content type, replacing
            // the lists that ExternalInitialize built with an empty type. A null argument leaves
            // the current catalog and lists untouched.
            if (CFO == null)
            {
                return;
            }

            m_curCatalogFile = CFO;

            //Refresh ui controls 
            ReloadItems(CompCategoryComboBox, HelperUtils.PartCategory, PropertiesLists.GetCatagoryList(m_curCatalogFile.PipePartCatalog.ContentType, NewCompGeometryType.ePlant3DParametric));
            ReloadItems(categoryComboBox, HelperUtils.PartCategory, PropertiesLists.GetCatagoryList(m_curCatalogFile.PipePartCatalog.ContentType, NewCompGeometryType.eCustomGeometry));

            RefreshTitle();
        }

        /// <summary>
        /// Returns the adapter's script names for a part type and end type, or an empty list when
        /// no adapter was found.
        /// </summary>
        private List<string> GetScriptNames(string partType, string endType)
        {
            List<string> scriptNames = new List<string>();
            if (m_acpAdapter != null)
            {
                scriptNames = m_acpAdapter.getScripts(partType, endType);
            }

            return scriptNames;
        }

        /// <summary>
        /// get Custom Part Units
        /// </summary>
        /// <returns>The unit of the custom part</returns>
        private PartsRepository.Units GetCustomPartUnits()
        {
            // The unit is editor-wide rather than per page, so the block part takes whatever unit
            // was last chosen on either page.
            return m_sizeUnit;
        }

        /// <summary>
        /// Create new compoment
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argrument</param>
        private void CreateNewComponentCreateBtn_Click(object sender, RoutedEventArgs e)
        {
            // Requires a catalog, refuses a read-only catalog file, and validates the active page.
            // It then maps the category to a family class, creates the family and its sizes, and
            // announces the new key.
            if (m_curCatalogFile == null)
            {
                return;
            }

            // The attribute is read from the file on disk before anything is collected, so a
            // read-only catalog shows an error and nothing is changed.
            if ((File.GetAttributes(m_curCatalogFile.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                string message = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_FILE_READ_ONLY;
                MessageBox.Show(string.Format(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_FILE_READ_ONLY_CANNOT_CREATE, m_curCatalogFile.FileName), message, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string pnpClassName = null;
            string category = null;
            if (NewCompGeometryType.ePlant3DParametric == m_newCompGeometryType)
            {
                if (!CollectAndValidateDataForParametricComponent())
                {
                    return;
                }

                pnpClassName = (string)m_p3dParametricProperties[HelperUtils.PnPClassName];
                category = (string)m_p3dParametricProperties[HelperUtils.PartCategory];
            }
            else if (NewCompGeometryType.eCustomGeometry == m_newCompGeometryType)
            {
                if (!CollectAndValidateDataForCustomGemetryComponent())
                {
                    return;
                }

                pnpClassName = (string)m_customGeometryProperties[HelperUtils.PnPClassName];
                category = (string)m_customGeometryProperties[HelperUtils.PartCategory];
            }


            // A failed validation has already returned. This check also stops a geometry type that
            // neither branch handles, or an empty class name.
            if (string.IsNullOrEmpty(pnpClassName))
            {
                return;
            }

            // Two cases in which category name doesn't match with
            // part family name
            if (category == HelperUtils.Nozzles)
            {
                // For example, the category Nozzles makes the family class HelperUtils.Nozzle
                // whatever component was selected.
                pnpClassName = HelperUtils.Nozzle;
            }
            else if (category == HelperUtils.Supports)
            {
                pnpClassName = HelperUtils.Support;
            }



            // A fresh GUID string keys the new family, and the same key is carried in the
            // CreateEdit event so the manager's listeners can find the family.
            string partKey = Guid.NewGuid().ToString();
            PartFamilyWrapper newPf = new PartFamilyWrapper(new PartFamily(m_curCatalogFile, pnpClassName, partKey) { IsNewCreated = true }, true);

            bool bRet = true;
            if (NewCompGeometryType.ePlant3DParametric == m_newCompGeometryType)
            {
                // CreatPartSize builds the sizes from the collection of the active page. A false
                // result stops before any event is raised.
                bRet = newPf.CreatPartSize(m_p3dParametricProperties);
            }
            else
            {
                bRet = newPf.CreatPartSize(m_customGeometryProperties);
            }

            if (!bRet)
            {
                return;
            }

            ObjectData createEditItem = new ObjectData("CreateEdit", partKey);
            // Hands the new family's key to the manager's listeners as an eShowCreateEdit event
            // named "CreateEdit".
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eShowCreateEdit, createEditItem));
        }

        /// <summary>
        /// Cancel 
        /// </summary>
        /// <param name="sender">Event Source</param>
        /// <param name="e">Event Argument</param>
        private void CreateNewComponnetCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancel uses the same event type and is told apart by the name "CancelEdit" and a
            // null key.
            ObjectData cancelItem = new ObjectData("CancelEdit", null);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eShowCreateEdit, cancelItem));
        }

        /// <summary>
        /// Start catalog builder
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void CreateNewComponentStartCBBtn_Click(object sender, RoutedEventArgs e)
        {
            Helper.StartCatalogBuilder();
        }

        private void Chevron_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between expanded (Tag true, icon turned 90 degrees, tree visible) and
            // collapsed (Tag false, icon at -90 degrees, tree collapsed). The unboxing cast works
            // because ExternalInitialize stores a bool in Tag.
            if (!(bool)(Chevron.Tag))
            {
                //C# needs the bool value explicitly as the Tag can contain either
                // a boolean value or some text
                Chevron.Tag = true;
                var rotate = new System.Windows.Media.RotateTransform(90, 9, 9);
                Chevron.RenderTransform = rotate;
                //show the treeview
                m_groupTree.Visibility = Visibility.Visible;
            }
            else
            {
                Chevron.Tag = false;
                var rotate = new System.Windows.Media.RotateTransform(-90, 9, 9);
                Chevron.RenderTransform = rotate;
                //collapse the treeview
                m_groupTree.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Help
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void CreateNewComponnetHelpBtn_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same help id that GetHelpHookupId returns for the parametric type.
            HelpHookup.InvokeHelp("AddComponentPlant3DParametricGraphics");
        }

        private void BlockBasedClickHere_Click(object sender, RoutedEventArgs e)
        {
            HelpHookup.InvokeHelp("PLANTPARTCONVERT");
        }

        /// <summary>
        /// Get control value
        /// </summary>
        /// <param name="comboBox">ComboBox control</param>
        /// <returns>Comcobox value</returns>
        private object GetComboBoxSelectedValue(ComboBox comboBox)
        {
            // Starts as string.Empty, which is what is returned when no matching item is selected.
            object value = string.Empty;

            // Each known combo is read in its own way: a category yields CategoryName, the class
            // name yields its Content text, and any other box yields its Content unchanged.
            if (comboBox == CompCategoryComboBox)
            {
                PartCategoryComboBoxItem item = comboBox.SelectedItem as PartCategoryComboBoxItem;
                if (item != null)
                {
                    value = item.CategoryName;
                }
            }
            else if (comboBox == PipingComponentComboBox)
            {
                System.Windows.Controls.ComboBoxItem item = comboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (item != null)
                {
                    value = item.Content.ToString();
                }
            }
            else if ( comboBox == PrimaryEndTypeComboBox || comboBox == PrimaryEndTypeComboBox_Block)
            {
                //Let's allow users to type in the endtype value
                System.Windows.Controls.ComboBoxItem item = comboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (item != null)
                {
                    value = item.Content.ToString();
                    // Typed text wins over the selected item. For example, if FL is selected but
                    // the text reads FL2, the result is FL2; with no selection, any non-empty text
                    // is returned.
                    if (String.Compare(value.ToString(), comboBox.Text) != 0)
                    {
                        value = comboBox.Text;
                    }
                }
                else if (item == null && comboBox.Text.ToString() != string.Empty)
                {
                    value = comboBox.Text.ToString();
                }
            }
            else
            {
                System.Windows.Controls.ComboBoxItem item = comboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (item != null)
                {
                    value = item.Content;
                }
            }
            return value;
        }

        private void ShowEndTypeRow(bool bShow)
        {
            // Showing the row gives both end type rows star height and reselects index 0. Hiding
            // it collapses the rows to zero height and clears their selection, so the end type is
            // reset on each category change.
            if (bShow == true)
            {
                EndTypeRow.Height = new GridLength(1, GridUnitType.Star);
                if (PrimaryEndTypeComboBox.Items.Count > 0)
                {
                    PrimaryEndTypeComboBox.SelectedIndex = 0;
                }

                EndTypeRow_Block.Height = new GridLength(1, GridUnitType.Star);
                if (PrimaryEndTypeComboBox_Block.Items.Count > 0)
                {
                    PrimaryEndTypeComboBox_Block.SelectedIndex = 0;
                }
            }
            else
            {
                EndTypeRow.Height = new GridLength(0);
                PrimaryEndTypeComboBox.SelectedItem = null;

                EndTypeRow_Block.Height = new GridLength(0);
                PrimaryEndTypeComboBox_Block.SelectedItem = null;
            }
        }

        /// <summary>
        /// SelectionChanged event handler for P3D properties filter combobox control
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void P3dPropertiesFilterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shared handler for the parametric category, component and end type boxes and for the
            // block end type box. A category change toggles the end type row and reloads the
            // component list. A component or end type change rewrites the shape browser filters
            // and the actuator and bolt set state. Every branch ends by writing the box's value
            // under its Tag key.
            ComboBox cb = sender as ComboBox;
            if (cb != null)
            {
                if (cb == CompCategoryComboBox)
                {
                    object catItem = GetComboBoxSelectedValue(CompCategoryComboBox);
                    string curValueCat = string.Empty;
                    if (catItem != null)
                    {
                        curValueCat = catItem.ToString();
                    }

                    // Actuators and supports take no end type, so the end type row is hidden for
                    // them.
                    if (curValueCat == "Actuators"  || curValueCat == HelperUtils.Supports)
                    {
                        ShowEndTypeRow(false);
                    }
                    else
                    {
                        ShowEndTypeRow(true);
                    }


                    // Component list for the chosen category, loaded into the parametric component
                    // box.
                    ArrayList compList = PropertiesLists.ComponentList(curValueCat, NewCompGeometryType.ePlant3DParametric);
                    ReloadItems(PipingComponentComboBox, HelperUtils.PnPClassName, compList);
                }
                else if (cb == PipingComponentComboBox || cb == PrimaryEndTypeComboBox)
                {
                    System.Windows.Controls.ComboBoxItem selectedItem = cb.SelectedItem as System.Windows.Controls.ComboBoxItem;
                    if (selectedItem != null)
                    {
                        // Copies the selected item into the box text so GetComboBoxSelectedValue,
                        // which prefers differing text, reports the new selection rather than
                        // stale typed text.
                        cb.Text = selectedItem.Content.ToString();
                    }

                    object compItem = GetComboBoxSelectedValue(PipingComponentComboBox);
                    object endtypeItem = GetComboBoxSelectedValue(PrimaryEndTypeComboBox);
                    string curValueEndtype = string.Empty;
                    if (endtypeItem != null)
                    {
                        curValueEndtype = endtypeItem.ToString();
                    }

                    if (cb == PipingComponentComboBox)
                    {
                        // The group filter follows the component name; for example, the component
                        // Elbow gives (Group LIKE '*Elbow*').
                        m_sbdc.GroupFilter = string.Format(@"(Group LIKE '*{0}*')", compItem.ToString());
                    }

                    if (cb == PrimaryEndTypeComboBox)
                    {
                        // The end type filter is dropped when the end type is empty or the box is
                        // not visible. Otherwise a shape must list that end type; for example, FL
                        // gives (FirstPortEndtypes LIKE '*FL*').
                        if( (String.IsNullOrEmpty(curValueEndtype)) || (cb.IsVisible == false)  )
                            //Component might not have similar endtypes since multiple components have first parameter
                        {
                            m_sbdc.TextFilter = null;
                        }
                        else
                        {
                            //Endtype ports start at index 1
                            m_sbdc.TextFilter = string.Format(@"(FirstPortEndtypes LIKE '*{0}*')", curValueEndtype); 
                        }
                    }

                    // Fasteners override any end type filter set just above with a match-all
                    // pattern.
                    object selectedCategory = GetComboBoxSelectedValue(CompCategoryComboBox);
                    string curValueCat = string.Empty;
                    if (selectedCategory != null)
                    {
                        curValueCat = selectedCategory.ToString();
                        if(curValueCat.Equals("Fasteners")){
                            //dont filter the items
                            m_sbdc.TextFilter = @"(FirstPortEndtypes LIKE '*')";
                        }
                    }
                    m_isValveActuator = false;
                    // The name is compared case-insensitively. A valve actuator moves the shared
                    // property grid into the parametric actuator panel and drops the text filter.
                    if (String.Compare(compItem.ToString(), "ValveActuator", true) == 0)
                    {
                        m_isValveActuator = true;
                        UpdateParamActuatorControls();
                        m_sbdc.TextFilter = null;
                    }
                    else
                    {
                        // Any other component brings back the size panel and releases the shared
                        // grid, so the block page can host it.
                        ParamSizePanel.Visibility = Visibility.Visible;
                        ParamActuatorPanel.Visibility = Visibility.Hidden;
                        if (ParamActuatorPanel.Children.Contains(ValveActuatorProperitesGrid))
                        {
                            ParamActuatorPanel.Children.Remove(ValveActuatorProperitesGrid);
                        }

                    }

                    m_isBoltSet = false;
                    // A bolt set needs no thumbnail, so the list is hidden and the geometry group
                    // disabled. CollectAndValidateDataForParametricComponent then skips the shape
                    // check.
                    if (String.Compare(compItem.ToString(), "BoltSet", true) == 0)
                    {
                        //no-preview-needed text
                        //get rid of the listbox that contains the thumbnails
                        //get rid of the groupbox that contains this list
                        TB_NoPreviewNeed.Visibility = Visibility.Visible;
                        P3dGraphicsThumbnailListBox.Visibility = Visibility.Hidden;
                        P3DGeometryGroup.IsEnabled = false;
                        m_isBoltSet = true;
                    }
                    else
                    {
                        TB_NoPreviewNeed.Visibility = Visibility.Hidden;
                        P3dGraphicsThumbnailListBox.Visibility = Visibility.Visible;
                        P3DGeometryGroup.IsEnabled = true;
                    }

                }
                //Store end types for custom geometry
                else if (cb == PrimaryEndTypeComboBox_Block)
                {
                    // The block end type box only syncs its text here. Its value is read at
                    // creation by CollectAndValidateDataForCustomGemetryComponent.
                    System.Windows.Controls.ComboBoxItem selectedItem = cb.SelectedItem as System.Windows.Controls.ComboBoxItem;
                    if (selectedItem != null)
                    {
                        cb.Text = selectedItem.Content.ToString();
                    }
                }

                if (cb.Tag != null)
                {
                    // Runs after every branch above, so the parametric collection follows the
                    // tagged boxes as their selection changes.
                    m_p3dParametricProperties.Update(cb.Tag.ToString(), GetComboBoxSelectedValue(cb));
                }

            }
        }

        /// <summary>
        /// SelectionChanged event handler for P3D properties filter combobox control
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void P3dAdditionPropertiesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb != null && cb.Tag != null)
            {
                // Other tagged parametric combos store their value under their Tag key, with no
                // filter or layout side effects.
                m_p3dParametricProperties.Update(cb.Tag.ToString(), GetComboBoxSelectedValue(cb));
            }
        }

        /// <summary>
        /// Event handler for SizeRange UnitSystem option changed event 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SizeRangeRadioBtn_Checked(object sender, RoutedEventArgs e)
        {
            // The imperial or metric radio on either page sets the shared unit, and then all four
            // size lists are rebuilt for it. Only the parametric range's unit is updated here; the
            // block range takes its unit at creation time.
            System.Windows.Controls.RadioButton rb = sender as System.Windows.Controls.RadioButton;
            if (rb == SizeRangeImperialRadioBtn)
            {
                m_sizeUnit = Units.Imperial;
            }
            else if (rb == SizeRangeMetricRadioBtn)
            {
                m_sizeUnit = Units.Metric;
            }
            else if (rb == blkSizeRangeImperialRadioBtn)
            {
                m_sizeUnit = Units.Imperial;
            }
            else if (rb == blkSizeRangeMetricRadioBtn)
            {
                m_sizeUnit = Units.Metric;
            }

            m_p3dParametricProperties.SizeRange.Unit = m_sizeUnit;

            InitializeSizeRange();
        }

        /// <summary>
        /// Update the items of the SizeRangeTo combobox
        /// </summary>
        /// <param name="fromComboBoxIndex">Index of the SizeRangeFrom combobox</param>
        private void UpdateToComboBoxSizeRange(int fromComboBoxIndex)
        {
            // Hides To entries below the From index so the range cannot run backwards, and raises
            // a To selection that lies below From up to From. For example, From index 3 collapses
            // To items 0 to 2 and moves a To selection of 1 to 3. A From of -1 (nothing selected)
            // shows every item and changes no selection.
            int cbIndex = fromComboBoxIndex > -1 ? fromComboBoxIndex : 0;

            for (int i = 0; i < cbIndex && i < SizeRangeToComboBox.Items.Count; i++)
            {
                System.Windows.Controls.ComboBoxItem item = SizeRangeToComboBox.Items[i] as System.Windows.Controls.ComboBoxItem;
                if (item != null)
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }

            for (int i = cbIndex; i < SizeRangeToComboBox.Items.Count; i++)
            {
                System.Windows.Controls.ComboBoxItem item = SizeRangeToComboBox.Items[i] as System.Windows.Controls.ComboBoxItem;
                if (item != null)
                {
                    item.Visibility = Visibility.Visible;
                }
            }

            // The Items.Count check keeps the new index inside the list.
            if (SizeRangeToComboBox.SelectedIndex < fromComboBoxIndex && fromComboBoxIndex < SizeRangeToComboBox.Items.Count)
            {
                SizeRangeToComboBox.SelectedIndex = fromComboBoxIndex;
            }
        }

        /// <summary>
        /// Applies the same rules as UpdateToComboBoxSizeRange to the block page's To list.
        /// </summary>
        private void UpdateToblkComboBoxSizeRange(int fromComboBoxIndex)
        {
            int cbIndex = fromComboBoxIndex > -1 ? fromComboBoxIndex : 0;

            for (int i = 0; i < cbIndex && i < blkSizeRangeToComboBox.Items.Count; i++)
            {
                System.Windows.Controls.ComboBoxItem item = blkSizeRangeToComboBox.Items[i] as System.Windows.Controls.ComboBoxItem;
                if (item != null)
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }

            for (int i = cbIndex; i < blkSizeRangeToComboBox.Items.Count; i++)
            {
                System.Windows.Controls.ComboBoxItem item = blkSizeRangeToComboBox.Items[i] as System.Windows.Controls.ComboBoxItem;
                if (item != null)
                {
                    item.Visibility = Visibility.Visible;
                }
            }

            if (blkSizeRangeToComboBox.SelectedIndex < fromComboBoxIndex && fromComboBoxIndex < blkSizeRangeToComboBox.Items.Count)
            {
                blkSizeRangeToComboBox.SelectedIndex = fromComboBoxIndex;
            }
        }

        /// <summary>
        /// SelectionChanged event handler for SizeRangeComboBox control
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void SizeRangeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while InitializeSizeRange is rebuilding the lists.
            if (bSizeRangeInitializing)
            {
                return;
            }

            System.Windows.Controls.ComboBoxItem fromItem = null;
            System.Windows.Controls.ComboBoxItem toItem = null;

            // A From change first adjusts the matching To list, which may move its selection, and
            // then reads both selections. The range therefore receives the adjusted To together
            // with the new From.
            if (sender == SizeRangeFromComboBox)
            {
                UpdateToComboBoxSizeRange(SizeRangeFromComboBox.SelectedIndex);
                //Let's update parameteric size range
                fromItem = SizeRangeFromComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;
                toItem = SizeRangeToComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;

                if (fromItem != null && toItem != null && fromItem.Content is NominalDiameter && toItem.Content is NominalDiameter)
                {
                    m_p3dParametricProperties.SizeRange.From = (NominalDiameter)fromItem.Content;
                    m_p3dParametricProperties.SizeRange.To = (NominalDiameter)toItem.Content;
                }
            }
            else if (sender == blkSizeRangeFromComboBox)
            {
                UpdateToblkComboBoxSizeRange(blkSizeRangeFromComboBox.SelectedIndex);
                //Let's update parameteric size range
                fromItem = blkSizeRangeFromComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;
                toItem = blkSizeRangeToComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;

                if (fromItem != null && toItem != null && fromItem.Content is NominalDiameter && toItem.Content is NominalDiameter)
                {
                    m_customGeometryProperties.SizeRange.From = (NominalDiameter)fromItem.Content;
                    m_customGeometryProperties.SizeRange.To = (NominalDiameter)toItem.Content;
                }

            }
            else if (sender == SizeRangeToComboBox)
            {
                //Update size range
                toItem = SizeRangeToComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;
                // A To change updates only the To end of that page's range.
                if (toItem != null)
                {
                    m_p3dParametricProperties.SizeRange.To = (NominalDiameter)toItem.Content;
                }
            }
            else if (sender == blkSizeRangeToComboBox)
            {
                //Update size range
                toItem = blkSizeRangeToComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (toItem != null)
                {
                    m_customGeometryProperties.SizeRange.To = (NominalDiameter)toItem.Content;
                }
            }
        }

        /// <summary>
        /// TextChanged event handler for textfield controls
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void CompP3dTextBoxField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes the text under the box's Tag key into the parametric collection on every
            // change, and ignores untagged boxes. ComboBox_Loaded also hooks this handler to the
            // text parts of the editable end type combos.
            TextBox tb = sender as TextBox;
            if (tb == null || tb.Tag == null)
            {
                return;
            }

            if (tb.Tag != null)
            {
                m_p3dParametricProperties.Update(tb.Tag.ToString(), tb.Text);
            }
        }

        private void NewCompCatalogsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switches the target catalog to the CatalogFileObject stored in the selected item's
            // Tag, and items without one leave it unchanged. Unlike SetCatalog, this does not
            // reload the category lists.
            ComboBox cb = sender as ComboBox;
            if (cb != null || cb.SelectedItem != null)
            {
                System.Windows.Controls.ComboBoxItem item = cb.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (item != null && item.Tag != null)
                {
                    CatalogFileObject catalogFileObject = item.Tag as CatalogFileObject;
                    if (catalogFileObject != null)
                    {
                        m_curCatalogFile = catalogFileObject;
                    }
                }
            }
        }


        /// <summary>
        /// Parametric RadioButtion event handler
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void ParametricRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the parametric page, hides the block page, and recomputes the bolt set and
            // actuator flags from the parametric component box, since the block page may have set
            // them for its own component.
            CreateNewComponentP3DParamGraphicsTab.Visibility = Visibility.Visible;
            CreateNewComponentCustomGeometryTab.Visibility = Visibility.Hidden;

            m_isBoltSet = string.Compare(GetComboBoxSelectedValue(PipingComponentComboBox).ToString(), "BoltSet", true) == 0;
            m_isValveActuator = false;
            if (string.Compare(GetComboBoxSelectedValue(PipingComponentComboBox).ToString(), "ValveActuator", true) == 0)
            {
                m_isValveActuator = true;
                UpdateParamActuatorControls();
            }

            GenCustomRadioBtn.IsChecked = false;
            // The pair of radios is set explicitly so it stays consistent. The geometry type set
            // here decides which collection the create button validates.
            GenParametricRadioBtn.IsChecked = true;
            m_newCompGeometryType = NewCompGeometryType.ePlant3DParametric;
        }


        private void UpdateParamActuatorControls()
        {
            // Swaps the parametric size panel for the actuator panel, and moves the shared
            // actuator grid there from ValvePanel when needed, because the grid can have only one
            // parent.
            ParamSizePanel.Visibility = Visibility.Hidden;
            ParamActuatorPanel.Visibility = Visibility.Visible;
            if (!ParamActuatorPanel.Children.Contains(ValveActuatorProperitesGrid))
            {
                if (ValvePanel.Children.Contains(ValveActuatorProperitesGrid))
                {
                    ValvePanel.Children.Remove(ValveActuatorProperitesGrid);
                }
                ParamActuatorPanel.Children.Add(ValveActuatorProperitesGrid);
            }
        }
        /// <summary>
        /// Custom RadioButtion event handler
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void CustomRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors ParametricRadioButton_Click for the block page, taking the flags from
            // ComponetComboBox. Only an actuator refreshes the block layout here; otherwise the
            // layout stays as ComponetComboBox_SelectionChanged last set it.
            CreateNewComponentP3DParamGraphicsTab.Visibility = Visibility.Hidden;
            CreateNewComponentCustomGeometryTab.Visibility = Visibility.Visible;

            m_isValveActuator = false;
            object curValue = GetComboBoxSelectedValue(ComponetComboBox);
            m_isBoltSet = curValue != null && string.Compare(curValue.ToString(), "BoltSet", true) == 0;
            if (curValue != null && string.Compare(curValue.ToString(), "ValveActuator", true) == 0)
            {
                m_isValveActuator = true;
                UpdateControlForBlockBasedActuator(m_isValveActuator);
            }

            // The block page has its own radio pair, which is set here just as the parametric pair
            // is set in ParametricRadioButton_Click.
            CusCustomRadioBtn.IsChecked = true;
            CusParametricRadioBtn.IsChecked = false;
            m_newCompGeometryType = NewCompGeometryType.eCustomGeometry;
        }

        /// <summary>
        /// Size Text Chaanged
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void SizeText_Changed(object sender, TextChangedEventArgs e)
        {

        }

        private void ComponetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Recomputes both flags from the block component's name, compared case-insensitively,
            // and always refreshes the block layout. Moving away from ValveActuator therefore
            // restores the regular fields.
            m_isValveActuator = false;
            m_isBoltSet = false;
            object curValue = GetComboBoxSelectedValue(ComponetComboBox);
            if (curValue != null)
            {
                if (string.Compare(curValue.ToString(), "ValveActuator", true) == 0)
                {
                    m_isValveActuator = true;
                }
                if (string.Compare(curValue.ToString(), "BoltSet", true) == 0)
                {
                    m_isBoltSet = true;
                }
            }
            UpdateControlForBlockBasedActuator(m_isValveActuator);

        }

        public bool GetHelpHookupId(ref string helpId)
        {
            // Fills helpId for the active geometry type and returns true. Any other type leaves
            // helpId unchanged and returns false.
            bool bret = false;

            if (NewCompGeometryType.ePlant3DParametric == m_newCompGeometryType)
            {
                bret = true;
                helpId = "AddComponentPlant3DParametricGraphics";
            }
            else if (m_newCompGeometryType == NewCompGeometryType.eCustomGeometry)
            {
                bret = true;
                helpId = "AddComponentCustomGraphics";
            }

            return bret;
        }

        private void categoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads the block component list for the chosen category, and ReloadItems selects
            // the first component. A selected item without a CategoryName type loads the list for
            // an empty category.
            ComboBox cb = sender as ComboBox;
            if (cb != null && cb.SelectedItem != null)
            {
                string value = string.Empty;
                PartCategoryComboBoxItem item = cb.SelectedItem as PartCategoryComboBoxItem;
                if (item != null)
                {
                    value = item.CategoryName;
                }

                ArrayList compList = PropertiesLists.ComponentList(value, NewCompGeometryType.eCustomGeometry);
                ReloadItems(ComponetComboBox, HelperUtils.PnPClassName, compList);

            }
        }

        /// <summary>
        /// Refresh title
        /// </summary>
        private void RefreshTitle()
        {
            // Starts from the plain editor title. With a catalog set, the text becomes the catalog
            // format with the file name, plus a trailing asterisk when CatalogModified is true.
            string str = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_TITLE_COMPONENT_EDITOR;

            if (m_curCatalogFile != null)
            {
                str = string.Format(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_FRMT_CATALOG, m_curCatalogFile.FileName);
                if (m_curCatalogFile.CatalogModified)
                {
                    str = str + "*";
                }
            }
        }
    }
}
