/*
 * Hosts two child views, EditProperties and EditPartsList, for either a spec file or a catalog
 * file, depending on which constructor runs. The window title is set to a mode resource, and
 * IsSpecPropertyEditor compares against it later to pick the help topics and to decide whether a
 * catalog-modified event is raised. Switching tabs puts one child view into Content_Grid. The
 * parts list's property label and combo are moved into the top PropertyComboBox, which is visible
 * only on the parts-list tab. OK and Apply save both views, and the window size round-trips
 * through application settings.
 */
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for EditPartsDlg.xaml
    /// </summary>
    public partial class EditPartsDlg
    {
        #region Properties

        private SnCManager m_SnCManager;
        /// <summary>
        /// Set only in spec mode, while m_CatalogFile stays null in spec mode and is set only in
        /// catalog mode.
        /// </summary>
        private SpecFileObject m_SpecFileObject;
        private CatalogFileObject m_CatalogFile = null;
        private ArrayList m_SelectedList;
        private EditProperties m_EditProperties;
        private EditPartsList m_EditPartsList;


        public ArrayList SelectedList
        {
            get => m_SelectedList;
            set => m_SelectedList = value;
        }

        /// <summary>
        /// Mode is inferred from the title text, so the constructors must assign Title before
        /// anything reads this property.
        /// </summary>
        bool IsSpecPropertyEditor => (this.PropertyEditor.Title == Properties.Resources.IDS_PROPERTY_EDITOR_SPEC) ? true : false;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates no child views, so the event handlers that use m_EditProperties or
        /// m_EditPartsList depend on one of the other constructors having run.
        /// </summary>
        public EditPartsDlg()
        {
            InitializeComponent();
        }

        public EditPartsDlg(ref SpecFileObject FileObject, ref SnCManager SnCManager, ArrayList SelectedList, Dictionary<string, CatalogFileObject> CatalogFileObjects)
        {
            this.InitializeComponent();

            this.PropertyEditor.Title = Properties.Resources.IDS_PROPERTY_EDITOR_SPEC;

            ExtraInitializeComponent(ref FileObject, ref SnCManager, SelectedList, CatalogFileObjects);
        }

        public EditPartsDlg(ref CatalogFileObject FileObject, ref SnCManager sncManager, ArrayList SelectedRows)
        {
            this.InitializeComponent();

            this.PropertyEditor.Title = Properties.Resources.IDS_PROPERTY_EDITOR_CATALOG;

            ExtraInitializeComponent(ref FileObject, ref sncManager, SelectedRows);
        }

        #endregion


        #region Event Handlers

        private void Window_Loaded(object Sender, EventArgs args)
        {
            Helper.DisableMaxmizeAndMinimizBox(this);

            // Restores the size that Window_Closing stored.
            this.Height = Properties.Settings.Default.EditPartsDialog_Size_Height;
            this.Width = Properties.Settings.Default.EditPartsDialog_Size_Width;
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //Persist window placement details to application settings
            if (this.WindowState == WindowState.Normal)
            {
                Properties.Settings.Default.EditPartsDialog_Size_Height = this.Height;
                Properties.Settings.Default.EditPartsDialog_Size_Width = this.Width;

            }
            else
            {
                // When the window is maximized or minimized, RestoreBounds gives its normal-state
                // size, so that is what gets saved instead of the maximized size.
                Properties.Settings.Default.EditPartsDialog_Size_Height = this.RestoreBounds.Height;
                Properties.Settings.Default.EditPartsDialog_Size_Width = this.RestoreBounds.Width;
            }

        }
        #endregion 

        #region Misc Methods
        /// <summary>
        /// In spec mode both child views share the same spec object and manager, and the parts list
        /// also gets the catalog objects.
        /// </summary>
        private void ExtraInitializeComponent(ref SpecFileObject SpecFileObject, ref SnCManager SncManager, ArrayList SelectedList, Dictionary<string, CatalogFileObject> CatalogFileObjects)
        {
            this.Icon = (ImageSource)HelperUtils.loadIcon(Resourses.SEAppIco);
            m_SpecFileObject = SpecFileObject;
            m_SnCManager = SncManager;
            m_EditProperties = new EditProperties(ref m_SpecFileObject, ref SncManager);
            m_EditPartsList = new EditPartsList(ref m_SpecFileObject, ref SncManager, SelectedList, CatalogFileObjects);


            //Clear bottom Button Grid
            m_EditPartsList.BottomGrid.Children.Clear();

            //Place Property Type Label and Combo Box at Window top level
            PropertyComboBox.Children.Add(m_EditPartsList.PropertyTypeLabel);
            PropertyComboBox.Children.Add(m_EditPartsList.PropertyTypeCombo);

            SetPropertyComboBoxVisible();

            m_EditProperties.SelectedSpecSheetRows = SelectedList;

        }


        //This function do some customization for catalog editor
        public void ExtraInitializeComponent(ref CatalogFileObject FileObject, ref SnCManager sncManager, ArrayList SelectedRows)
        {
            this.Icon = (ImageSource)HelperUtils.loadIcon(Resourses.SEAppIco);
            m_SnCManager = sncManager;
            m_CatalogFile = FileObject;
            m_EditProperties = new EditProperties(ref m_CatalogFile, ref sncManager);
            m_EditPartsList = new EditPartsList(m_CatalogFile, sncManager, SelectedRows);

            //Clear bottom Button Grid
            m_EditPartsList.BottomGrid.Children.Clear();

            //Place Property Type Label and Combo Box at Window top level
            PropertyComboBox.Children.Add(m_EditPartsList.PropertyTypeLabel);
            PropertyComboBox.Children.Add(m_EditPartsList.PropertyTypeCombo);

            SetPropertyComboBoxVisible();

            m_EditProperties.SelectedCatalogRows = SelectedRows;

        }

        /// <summary>
        /// Properties are saved before the parts list, and in catalog mode the completion event is
        /// raised only after both saves.
        /// </summary>
        private void OKButton_Clicked(object sender, RoutedEventArgs e)
        {
            m_EditProperties.Save();
            m_EditPartsList.Save();

            if (!IsSpecPropertyEditor)
            {
                // Modify Catalog Properties Dialog Save
                RaisePropertiesModifiedEvent();
            }

            this.Close();
        }

        private void CancelButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Saves the same way OK does but keeps the window open, then refreshes both views so they
        /// show the saved state.
        /// </summary>
        private void ApplyButton_Clicked(object sender, RoutedEventArgs e)
        {
            m_EditProperties.Save();
            m_EditPartsList.Save();

            if (!IsSpecPropertyEditor)
            {
                // Modify Catalog Properties Dialog Save
                RaisePropertiesModifiedEvent();
            }
            m_EditPartsList.RefreshView();
            m_EditProperties.Refresh();
        }

        private void HelpButton_Clicked(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        private void InvokeHelp()
        {
            // In spec mode, tab index 0 means the parts list and any other index means properties;
            // catalog mode has a single topic.
            if (IsSpecPropertyEditor)
            {
                if (MainTabControl.SelectedIndex == 0)
                    HelpHookup.InvokeHelp("EditPartsDialogPartListDialog");
                else
                    HelpHookup.InvokeHelp("EditPartsDialogEditPropertiesDialog");
            }
            else
            {
                HelpHookup.InvokeHelp("ModifyCatalogPropertiesDialog");
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                InvokeHelp();
        }

        /// <summary>
        /// Index 1 is the properties tab and index 0 the parts list, the same numbering InvokeHelp
        /// relies on.
        /// </summary>
        public void SwitchToTab(bool bPropertiesTab)
        {
            if (bPropertiesTab)
                this.MainTabControl.SelectedIndex = 1;
            else
                this.MainTabControl.SelectedIndex = 0;
        }
        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (sender as TabControl).SelectedItem as TabItem;

            // Content_Grid holds only one child view at a time, so the previous view is removed
            // first.
            Content_Grid.Children.Clear();

            if (item == ManagePropsTab)
            {
                Content_Grid.Children.Add(m_EditProperties);
                // ClearFields runs every time the properties tab is shown, not just the first
                // time.
                m_EditProperties.ClearFields();
            }
            else if (item == PartListTab)
            {
                Content_Grid.Children.Add(m_EditPartsList);
                m_EditPartsList.RefreshView();
            }

            SetPropertyComboBoxVisible();
        }

        private void SetPropertyComboBoxVisible()
        {
            // If neither known tab is selected, the visibility is left as it is.
            var item = MainTabControl.SelectedItem as TabItem;
            if (item == ManagePropsTab)
            {
                this.PropertyComboBox.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (item == PartListTab)
            {
                this.PropertyComboBox.Visibility = System.Windows.Visibility.Visible;
            }

        }

        #region RaiseEvent

        private void RaisePropertiesModifiedEvent()
        {
            // The event carries an empty data object, with this window as the sender.
            RootEventArgsData eventData = new();
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.shModifyingCatalogPropertiesComplete, eventData));
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Keeps state in each converter instance. last_visibility starts from the static
    /// EditPartsList.m_bHidePartsChecked at the moment the converter is constructed. Every Convert
    /// call whose item is named "Hide_Part" flips that state. For example, starting from Hidden,
    /// the first such call returns Visible and the next returns Hidden. Any other item, or null,
    /// returns the current state unchanged, so the result depends on how many conversions have run
    /// and not only on the value passed in.
    /// </summary>
    public class HidePartsVisibility : System.Windows.Data.IValueConverter
    {
        //HidePartVisibility class to show/hide PartsList based on Property selected from ComoboBox
        System.Windows.Visibility last_visibility = EditPartsList.m_bHidePartsChecked ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as ComboBoxItem;

            if (value != null)
            {
                if (item.Name == "Hide_Part")
                {
                    return last_visibility = (last_visibility == System.Windows.Visibility.Hidden) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                }
                else
                {
                    return last_visibility;
                }
            }
            else
            {
                return last_visibility;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way only; converting back is not supported.
            throw new System.NotSupportedException();
        }
    }
}
