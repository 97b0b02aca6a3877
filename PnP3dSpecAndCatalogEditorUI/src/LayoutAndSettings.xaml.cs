/*
 * WPF dialog for spec editor layout and print settings, and for choosing long description styles
 * for part sizes and part families. The caller builds it with a SpecFileObject and sets the public
 * properties to load current values into the controls. The caller then shows the dialog and reads
 * the same properties back. Each property reads and writes a control directly, so there is no
 * separate copy of the settings. Construction fills both style combos from style files on disk and
 * selects the no-style entry. OK and Apply record a true result that Window_Closing copies into
 * DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System.IO;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnPAcExeBrandRes; 

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for LayoutAndSettings.xaml
    /// </summary>
    public partial class LayoutAndSettings : Window
    {
        #region constructor(s)
        /// <summary>
        /// InitializeComponent must run first. ExtraInitializeComponent and the property setters
        /// touch the named XAML controls, which stay null until InitializeComponent loads them.
        /// </summary>
        public LayoutAndSettings(SpecFileObject CurSpecFile) 
        {
            InitializeComponent();
            ExtraInitializeComponent(CurSpecFile);
           
        }

        /// <summary>
        /// Order matters here. The spec file is stored before any style work, and
        /// PopulateStylesCombo must fill both combos before DefaultStylesCombo selects their first
        /// entry.
        /// </summary>
        private void ExtraInitializeComponent(SpecFileObject CurSpecFile)
        {
            // Set the Icon
            Icon = HelperUtils.loadIcon(Resourses.SEAppIco);

            // Init params
            m_CurSpecFile = CurSpecFile;

            // Init our state
            this.LongDescStyleEdited = false;   // flag gets set to indicate user visited the long desc styles editor

            // Fill up the combos
            PopulateStylesCombo();

            // Set default values to the Spec Layout and Settings UI controls
            DefaultStylesCombo();
        }
        #endregion constructor(s)

        #region Presentation Members

        #region Sheet Grouping
        /// <summary>
        /// The combo index is the SpecSheetGrouping value: 0 is part name, 1 is part category and 2
        /// is both. Setting a new index raises SelectionChanged, which shows or hides the matching
        /// label texts.
        /// </summary>
        public int SheetGrouping
        {
            set
            {
                SpecSheetGroupingCombo.SelectedIndex = value;
            }
            get
            {
                return SpecSheetGroupingCombo.SelectedIndex;  
            }
        }
        #endregion Sheet Grouping

        #region Units
        /// <summary>
        /// Maps through the combo index: 0 is Metric, 1 is Imperial, and anything else is
        /// OriginatingValue. So setting OriginatingValue selects index 2, and reading with nothing
        /// selected (index -1) also returns OriginatingValue.
        /// </summary>
        public Units Units
        {
            get
            {
                return ConvertIndexToUnits(UnitsCombo.SelectedIndex);
            }
            set
            {
                UnitsCombo.SelectedIndex = ConvertUnitsToIndex(value);
            }
        }
        #endregion Units

        #region General
        /// <summary>
        /// The explicit cast from bool? throws InvalidOperationException if IsChecked is null, so
        /// the checkbox must never be left indeterminate. The same rule holds for the two print
        /// properties.
        /// </summary>
        public Boolean PromptForSave
        {
            get
            {
                return (Boolean)PromptForSaveCheck.IsChecked;
            }
            set
            {
                PromptForSaveCheck.IsChecked = value;
            }
        }
        #endregion General

        #region Print
        public Boolean PrintFileDetails
        {
            get
            {
                return (Boolean)PrintFileDetailsCheck.IsChecked;
            }
            set
            {
                PrintFileDetailsCheck.IsChecked = value;
            }
        }
        public Boolean PrintColumnsHeaders
        {
            get
            {
                return (Boolean)PrintColumnHeadersCheck.IsChecked;
            }
            set
            {
                PrintColumnHeadersCheck.IsChecked = value;
            }
        }

        #endregion Print

        #region Long Description Styles
        /// <summary>
        /// Holds the full path of a style file, not a display name. Setting a path selects the item
        /// whose stored path matches it, ignoring case, or the no-style entry if none matches.
        /// Reading returns an empty string for the no-style entry or for a file that no longer
        /// exists.
        /// </summary>
        public String LongDescPartSizeStyle
        {
            get
            {
                return GetStyleFromCombo(LDPartSizeStylesComboBox);
            }
            set
            {
                SetStyleOnCombo(value, LDPartSizeStylesComboBox);
            }
        }
        public String LongDescPartFamilyStyle
        {
            get
            {
                return GetStyleFromCombo(LDPartFamilyStylesComboBox);
            }
            set
            {
                SetStyleOnCombo(value, LDPartFamilyStylesComboBox);
            }
        }

        // Add a variable indicate Long Description Style is edited. save it when click OK
        public Boolean LongDescStyleEdited { get; set; }
        #endregion Long Description Styles

        #endregion Presentation Members

        #region Private Members
        /// <summary>
        /// Values must follow the item order of SpecSheetGroupingCombo, because the selection
        /// handler casts the selected index straight to this enum.
        /// </summary>
        private enum SpecSheetGrouping
        {
            ePartName = 0,
            ePartCategory = 1,
            eBoth = 2
        }
      
        private SpecFileObject m_CurSpecFile = null;
        /// <summary>
        /// Null until OK or Apply sets it to true. Nothing here ever sets it to false, so closing
        /// without either button leaves DialogResult untouched.
        /// </summary>
        private bool? m_DialogResult = null;
       
        #endregion Private Members

        #region Event Handlers
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        /// <summary>
        /// KeyUp bubbles up from the focused control, so releasing F1 anywhere in the window opens
        /// the same topic as the Help button.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                InvokeHelp();
            }        
        }

        private void InvokeHelp()
        {
            HelpHookup.InvokeHelp(HelpHookup.P3D_TOPIC_ID_SPEC_CATALOG_UI_SPECEDITORLAYOUTANDSETTINGSDIALOG);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Apply only records the result and keeps the window open; the settings stay in the
        /// controls until the caller reads the properties. Pressing Apply and then Cancel still
        /// closes the dialog with a true result.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            m_DialogResult = true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            m_DialogResult = true;
            Close();
        }

        private void SpecSheetGroupingCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SpecSheetGrouping SpecSheetGroup = (SpecSheetGrouping)SpecSheetGroupingCombo.SelectedIndex;
            SpecSheetGroupChanged(SpecSheetGroup);
        }

        /// <summary>
        /// WPF allows DialogResult to be set only on a window opened with ShowDialog, so this
        /// handler relies on the caller showing the dialog modally.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_DialogResult.HasValue)
            {
                DialogResult = m_DialogResult.Value;
            }
        }

        private void LDStylesButton_Click(object sender, RoutedEventArgs e)
        {
            // Editor modal .Net window
            LongDescriptionEditorDialog LDEditorDialog = new LongDescriptionEditorDialog(m_CurSpecFile, String.Empty);
            
            LDEditorDialog.Owner = this.Owner;
            LDEditorDialog.ShowDialog();
            // This flag accumulates across visits. An edit on any visit keeps the flag true.
            this.LongDescStyleEdited = this.LongDescStyleEdited || LDEditorDialog.StyleUpdated;

            // save current item in combo box
            String PartFamilyStyle = GetStyleFromCombo(LDPartFamilyStylesComboBox);
            // Both selections must be read before PopulateStylesCombo clears the items.
            // GetStyleFromCombo checks that the file still exists, so a style file removed in the
            // editor reads back as empty and the combo falls back to no style.
            String PartSizeStyle = GetStyleFromCombo(LDPartSizeStylesComboBox);

            // Reloads both combos so that styles added, renamed or removed in the editor appear.
            PopulateStylesCombo();

            // reset current item in combo box
            SetStyleOnCombo(PartFamilyStyle, LDPartFamilyStylesComboBox);
            SetStyleOnCombo(PartSizeStyle, LDPartSizeStylesComboBox);
        } 
        #endregion Event Handlers

        #region Private Functions
        /// <summary>
        /// Both labels are collapsed first so each case only turns on what it needs. An index
        /// outside the enum, such as -1 when nothing is selected, hits default and leaves both
        /// labels hidden.
        /// </summary>
        private void SpecSheetGroupChanged(SpecSheetGrouping SSG)
        {
            PartNameText.Visibility = Visibility.Collapsed;
            PartCategoryText.Visibility = Visibility.Collapsed;

            switch (SSG)
            {
                default:
                    break;
                    
                case SpecSheetGrouping.ePartName:
                PartNameText.Visibility = Visibility.Visible;
                    break;
                    
                case SpecSheetGrouping.ePartCategory:
                PartCategoryText.Visibility = Visibility.Visible;
                    break;
                    
                case SpecSheetGrouping.eBoth:
                PartNameText.Visibility = Visibility.Visible;
                PartCategoryText.Visibility = Visibility.Visible;
                    break;
            }
        }

        private int ConvertUnitsToIndex(Units Units)
        {
            if (Units == PartsRepository.Units.Metric)
            {
                return 0;
            }
            else if (Units == PartsRepository.Units.Imperial)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }

        private Units ConvertIndexToUnits(int Index)
        {
            if (Index == 0)
            {
                return PartsRepository.Units.Metric;
                
            }
            else if (Index == 1)
            {
                return PartsRepository.Units.Imperial;
            }
            else
            {
                return PartsRepository.Units.OriginatingValue;
            }
        }
        private void PopulateStylesCombo()
        {
            // First clear out the existing relevant drop downdowns
            // Both Part size and Part family Styles
            this.LDPartSizeStylesComboBox.Items.Clear();
            this.LDPartFamilyStylesComboBox.Items.Clear();

            // Add an initial NO STYLE entry
            ComboBoxItem CBItem = new ComboBoxItem();
            CBItem.Content = PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_LDS_NOSTYLE;
            // The null Tag marks the no-style entry at index 0 of each combo. SetStyleOnCombo
            // skips this entry when matching, GetStyleFromCombo returns empty for it, and the
            // fallback in SetStyleOnCombo selects it.
            CBItem.Tag = null;
            LDPartSizeStylesComboBox.Items.Add(CBItem);

            // Each combo gets its own ComboBoxItem because a WPF element can have only one parent,
            // so one item cannot sit in both lists.
            ComboBoxItem CBItem2 = new ComboBoxItem();
            CBItem2.Content = PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_LDS_NOSTYLE;
            CBItem2.Tag = null;
            LDPartFamilyStylesComboBox.Items.Add(CBItem2);


            // set the valid Long Desrip Styles path
            string LongDescPath = Helper.GetLDStylesPath();

            // If no defaults dir, nothing to do
            if (!Directory.Exists(LongDescPath))
            {
                // In this case both combos hold only the no-style entry.
                return;
            }

            // Standard level depth path so no need to recurse
            string[] StyleFilePath = Directory.GetFiles(LongDescPath, String.Format("*.{0}", HelperUtils.LongDescStyleFileExt));

            foreach (String pLDStyle in StyleFilePath)
            {
                // Get possible styles contained in this file
                LongDescriptionStyles PossibleLongDescStyles = LongDescriptionStyles.FromXmlFile(pLDStyle);

                // Nothing to do if no styles available
                if (PossibleLongDescStyles == null || PossibleLongDescStyles.Count == 0)
                {
                    continue;
                }

                // Put the Style data and Style into xml file into the combo
                CBItem = new ComboBoxItem();
                // Only the first style in the file is shown, and the Tag keeps the full file path,
                // which is the value the style properties exchange. Two files whose first styles
                // share a name both appear and differ only by path.
                CBItem.Content = PossibleLongDescStyles[0].Name;
                CBItem.Tag = pLDStyle;
                LDPartSizeStylesComboBox.Items.Add(CBItem);

                CBItem2 = new ComboBoxItem();
                CBItem2.Content = PossibleLongDescStyles[0].Name;
                CBItem2.Tag = pLDStyle;
                LDPartFamilyStylesComboBox.Items.Add(CBItem2);
            }
        }
        private void DefaultStylesCombo()
        {
            // After PopulateStylesCombo, each combo holds at least the no-style entry, so this
            // selects no style in both.
            if (LDPartSizeStylesComboBox.Items.Count > 0 && LDPartFamilyStylesComboBox.Items.Count > 0)
            {
                LDPartSizeStylesComboBox.SelectedIndex = 0;
                LDPartFamilyStylesComboBox.SelectedIndex = 0;
            }
        }

        private void SetStyleOnCombo(String Style, ComboBox CB)
        {
            foreach (ComboBoxItem CBItem in CB.Items)
            {
                if (CBItem.Tag != null)
                {
                    // The path comparison ignores case. A null or empty Style matches no item and
                    // falls through to index 0.
                    if (String.Compare(CBItem.Tag.ToString(), Style, true) == 0)
                    {
                        CB.SelectedItem = CBItem;
                        return;
                    }
                }
            }
            CB.SelectedIndex = 0;
        }

        private String GetStyleFromCombo(ComboBox CB)
        {
            ComboBoxItem CBItem = CB.SelectedItem as ComboBoxItem;
            if (CBItem == null)
            {
                return String.Empty;
            }
            if (CBItem.Tag == null)
            {
                return String.Empty;
            }

            // The file is checked again at read time, so a file removed after the combo was filled
            // reads as no style.
            if (!File.Exists(CBItem.Tag.ToString()))
            {
                return String.Empty;
            }

            return CBItem.Tag.ToString();
        }
        #endregion Private Functions

    }
}
