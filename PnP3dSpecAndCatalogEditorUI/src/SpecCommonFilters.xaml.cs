using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for SpecCommonFilters.xaml
    /// 
    /// This control represents the Common filters {filtername, minsize, maxsize, options}. 
    /// This displays a combo (or a text) to choose the value from the application data.
    /// 
    /// 1. It creates the filters as per data.
    /// 2. On “Filter changed”, raises the corresponding change event.
    /// 3. Reset() call resets to the default setting.
    ///
    /// 
    /// </summary>
    public partial class SpecCommonFilters : UserControl
    {

        /// <summary>
        /// The manager passed in is kept in a field and used for every event this control raises.
        /// It must be valid before any selection can change.
        /// </summary>
        public SpecCommonFilters(ref SnCManager sncManager)
        {
            InitializeComponent();

            ExtraInitializeComponent(ref sncManager);
        }

        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;
        }

        #region User interface events
        /// <summary>
        /// This event is triggered whenever the PartCategory selection is changed and updates the related filter values being stored 
        /// in the filter dictionary.
        /// </summary>
        private void PartCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Update Dictionary. Raise Events.
            UpdateDictionaryRaiseEvent(FilterType.FilterPartCategory, PartCategory);
        }
        /// <summary>
        /// This event is triggered whenever the EndConnection selection is changed and updates the related filter values being stored 
        /// in the filter dictionary.
        /// </summary>
        private void EndConnection_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // Update Dictionary. Raise Events.
            UpdateDictionaryRaiseEvent(FilterType.FilterEndConnection, EndConnection);
        }
        /// <summary>
        /// This event is triggered whenever the MinValue selection is changed and updates the related filter values being stored 
        /// in the filter dictionary.
        /// </summary>
        private void MinSize_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // Update Dictionary. Raise Events.
            UpdateDictionaryRaiseEvent(FilterType.FilterMinValue, MinSize);
        }
        /// <summary>
        /// This event is triggered whenever the MaxValue selection is changed and updates the related filter values being stored 
        /// in the filter dictionary.
        /// </summary>
        private void MaxSize_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // Update Dictionary. Raise Events.
            UpdateDictionaryRaiseEvent(FilterType.FilterMaxValue, MaxSize);
        }
        /// <summary>
        /// This event is triggered whenever the SecondaryMinValue selection is changed and updates the related filter values being stored 
        /// in the filter dictionary.
        /// </summary>
        private void SecondaryMinSize_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // The Filter for Secondary Min Size.
            UpdateDictionaryRaiseEvent(
                FilterType.FilterSecondaryMinValue,
                SecondaryMinSize
            );

        }
        /// <summary>
        /// This event is triggered whenever the SecondaryMaxValue selection is changed and updates the related filter values being stored 
        /// in the filter dictionary.
        /// </summary>
        private void SecondaryMaxSize_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // Update Dictionary. Raise Events.
            UpdateDictionaryRaiseEvent(FilterType.FilterSecondaryMaxValue, SecondaryMaxSize);
        }

        private void Units_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // Update Dictionary. Raise Events.
            UpdateDictionaryRaiseEvent(FilterType.FilterUnit, Units);
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Update Dictionary. Raise Events.
            ResetAllFilters(false);
        }
        #endregion

        private SnCManager m_SnCManager;
        private bool m_bSuppressEvents;

        /// <summary>
        /// The User Interface to Add Filters.
        /// </summary>
        public void Filter_AddItems(FilterType filterType, ArrayList Items)
        {
            // Size lists are sorted as numbers before they become strings, so the combo shows 0.5,
            // 2, 10 rather than the text order "0.5", "10", "2". The other filter types keep the
            // order the caller supplied.
            if (filterType == FilterType.FilterMinValue ||
                filterType == FilterType.FilterMaxValue ||
                filterType == FilterType.FilterSecondaryMinValue ||
                filterType == FilterType.FilterSecondaryMaxValue)
            {
                this.SortFilterArray(Items);
            }
            foreach (object Item in Items)
            {
                // The item's ToString() text becomes both the display text and the Tag. A stored
                // filter value must match this exact text for SetFilter to find the item again.
                Filter_AddItem(filterType, Item.ToString());
            }
            
        }

        /// <summary>
        /// Sorts the values in the ArrayList. Using BubbleSort
        /// </summary>
        /// <param name="Items">Array which needs sorting.</param>
        private void SortFilterArray(ArrayList Items)
        {
            try
            {
                bool bSwitched = false;
                // Sort the array using BubbleSort
                do
                {
                    // Each pass swaps neighbours that are out of order. The loop ends only after a
                    // full pass makes no swap, so n items take at most n passes.
                    bSwitched = false;
                    for (int i = 0; i < (Items.Count - 1); i++)
                    {
                        // Each size item must be a boxed double for this cast. Items of any other
                        // type throw, and the exception ends the sort.
                        double v1 = (double)Items[i];
                        double v2 = (double)Items[i + 1];  // Get the next item.
                        // If value1 is greater than value2 that means they needs interchanging. Hence swap them.
                        if (v2.CompareTo(v1) < 0)// v1 is bigger so
                        {
                            double Temp = v1;
                            Items[i] = v2;
                            Items[i + 1] = Temp;
                            bSwitched = true;
                        }
                    }
                } while (bSwitched);
            }
            catch (Exception)
            {
            }
        }

        // This function add the filter based on the type to the user interface. 
        private void Filter_AddItem(FilterType filterType, string Item)
        {
            switch (filterType)
            {
                case FilterType.FilterPartCategory:
                    PartCategory_AddItem(Item);
                    break;

                case FilterType.FilterEndConnection:
                    // Add Contents End Connection.
                    Combo_AddItem(EndConnection, Item);
                    break;

                case FilterType.FilterMinValue:
                    // Add the Content.
                    Combo_AddItem(MinSize, Item);
                    break;

                case FilterType.FilterMaxValue:
                    Combo_AddItem(MaxSize, Item);
                    break;

                case FilterType.FilterSecondaryMinValue:
                    Combo_AddItem(SecondaryMinSize, Item);
                    break;

                case FilterType.FilterSecondaryMaxValue:
                    Combo_AddItem(SecondaryMaxSize, Item);
                    break;

                case FilterType.FilterUnit:
                    Combo_AddItem(Units, Item);
                    break;

                case FilterType.FilterAvailability:
                case FilterType.FilterSectionType:
                case FilterType.FilterSchedule:
                case FilterType.FilterStandard:
                case FilterType.FilterReference:
                    // This type of filters will never come here.
                    break;
            }
        }

        private void PartCategory_AddItem(string CategoryName)
        {
            DockPanel kDockPanel = new DockPanel();
            kDockPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            kDockPanel.VerticalAlignment = VerticalAlignment.Center;
            kDockPanel.LastChildFill = true;

            bool removeSS = false;

            Image kImage = new Image();
            // The "All" entry gets a zero-size image, so its text sits at the left edge. For the
            // same reason it gets no text margin below.
            if (string.Compare(Properties.Resources.IDS_ALL, CategoryName, true) == 0)
            {
                kImage.Width = 0;
                kImage.Height = 0;
            }
            else
            {
                switch (CategoryName.ToLower())
                {
                    case "miscellaneous":
                        // Image
                        kImage.Source = HelperUtils.loadIcon(Properties.Resources.Miscellaneous);
                        break;

                    case "fittings":
                        // Image
                        kImage.Source = HelperUtils.loadIcon(Properties.Resources.Fittings);
                        break;

                    case "olet":
                        // Image
                        kImage.Source = HelperUtils.loadIcon(Properties.Resources.Olets);
                        break;

                    case "fasteners":
                        // Image
                        kImage.Source = HelperUtils.loadIcon(Properties.Resources.Fasteners);
                        break;

                    case "flanges":
                        // Image
                        kImage.Source = HelperUtils.loadIcon(Properties.Resources.Flanges);
                        break;

                    case "pipe":
                    case "pipes":
                        removeSS = true;
                        // Image
                        kImage.Source = HelperUtils.loadIcon(Properties.Resources.Pipe);
                        break;

                    case "valves":
                        // Image
                        kImage.Source = HelperUtils.loadIcon(Properties.Resources.Valves);
                        break;

                    case "actuators":
                        // Image
                        kImage.Source = HelperUtils.loadIcon(Properties.Resources.Actuators);
                        break;

                    case "instruments":
                        // Image
                        kImage.Source = HelperUtils.loadIcon(Properties.Resources.Instruments);
                        break;

                    // Categories not named above fall back to the fittings icon, so every
                    // non-"All" entry still shows an image.
                    default:
                        kImage.Source = HelperUtils.loadIcon(Properties.Resources.Fittings);
                        break;
                }
            }
            DockPanel.SetDock(kImage, Dock.Left);
            kDockPanel.Children.Add(kImage);

            TextBlock kTextBlock = new TextBlock();

            // Both "pipe" and "pipes" display the shared pipe caption, but the Tag still holds
            // whichever spelling was passed in.
            if (removeSS == true)
                kTextBlock.Text = ComponentEditorHelperRes.CEH_COMP_PIPE;
            else
                kTextBlock.Text = CategoryName;

            // The 5-pixel gap separates the text from the icon, so it is skipped for "All", which
            // has no visible icon.
            if (string.Compare(Properties.Resources.IDS_ALL, CategoryName, true) != 0)
            {
                kTextBlock.Margin = new Thickness(5, 0, 0, 0);
            }
            DockPanel.SetDock(kTextBlock, Dock.Left);
            kDockPanel.Children.Add(kTextBlock);

            // We have the content.
            ComboBoxItem kComboBoxItem = new ComboBoxItem();
            kComboBoxItem.Content = kDockPanel;
            // The Tag always holds the raw category name, even when the display text is replaced,
            // as it is for pipe. SetFilter and FetchFilterData work only with the Tag, never with
            // the displayed text.
            kComboBoxItem.Tag = CategoryName;
            kComboBoxItem.Margin = new Thickness(0, 2, 0, 2);
            PartCategory.Items.Add(kComboBoxItem);
        }

        /// <summary>
        /// This function adds the <param name="Content"></param> as the text for the <Param name="ComboControl).
        /// </summary>
        private void Combo_AddItem(ComboBox ComboControl, string Content)
        {
            ComboBoxItem kComboBoxItem = new ComboBoxItem();
            kComboBoxItem.Content = Content;
            // For plain combos the Tag and the Content are the same string, so matching on the Tag
            // is the same as matching on the displayed text.
            kComboBoxItem.Tag = Content;
            ComboControl.Items.Add(kComboBoxItem);
        }

        /// <summary>
        /// Clears all the fields in this control.
        /// </summary>
        public void ClearAllFilters()
        {
            // Removing the items leaves every combo with no selection. FetchFilterData then
            // returns an empty dictionary, so any SelectionChanged raised here is dropped by
            // RaiseEvent.
            PartCategory.Items.Clear();
            EndConnection.Items.Clear();
            MinSize.Items.Clear();
            MaxSize.Items.Clear();
            SecondaryMinSize.Items.Clear();
            SecondaryMaxSize.Items.Clear();
            Units.Items.Clear();
        }

        /// <summary>
        /// Clears the fields and resets all the dependent values.
        /// It also sets the value to All for all filters.
        /// </summary>
        public void RestartAllFilters()
        {
            // Clear all fields.
            ClearAllFilters();

            PartCategory_AddItem(Properties.Resources.IDS_ALL);
            Combo_AddItem(EndConnection, Properties.Resources.IDS_ALL);
            Combo_AddItem(MinSize, Properties.Resources.IDS_ALL);
            Combo_AddItem(MaxSize, Properties.Resources.IDS_ALL);
            Combo_AddItem(SecondaryMinSize, Properties.Resources.IDS_ALL);
            Combo_AddItem(SecondaryMaxSize, Properties.Resources.IDS_ALL);
            Combo_AddItem(Units, Properties.Resources.IDS_ALL);

            // Passing true means a restart never notifies the editor. Only the Reset button, which
            // passes false, raises an event.
            ResetAllFilters(true);
        }

        // This function has the logic to reset each of the control to "All" one after the other and
        // then start raising events and updating the filter dictionary. 
        public void ResetAllFilters(bool bSuppressRaiseEvent)
        {
            // Every SetFilter below fires a SelectionChanged event. The flag stops each of those
            // from raising its own event with a half-reset set of filters. It must be cleared
            // again before the single combined event is raised.
            m_bSuppressEvents = true;

            // Set Filter part category to "All".
            SetFilter(PartCategory, Properties.Resources.IDS_ALL);
            SetFilter(EndConnection, Properties.Resources.IDS_ALL);
            SetFilter(MinSize, Properties.Resources.IDS_ALL);
            SetFilter(MaxSize, Properties.Resources.IDS_ALL);
            SetFilter(SecondaryMinSize, Properties.Resources.IDS_ALL);
            SetFilter(SecondaryMaxSize, Properties.Resources.IDS_ALL);
            SetFilter(Units, Properties.Resources.IDS_ALL);

            m_bSuppressEvents = false;

            // Update the dictionary. Raise event.
            if (!bSuppressRaiseEvent)
            {
                FilterData kFD = new FilterData(FetchFilterData());
                RaiseEvent(kFD);
            }
        }

        /// <summary>
        /// This function loops through the Combocontrol for the particular Content and selects that item.
        /// </summary>
        private void SetFilter(ComboBox ComboControl, string Content)
        {
            // The Tag is matched ignoring case. If no item matches, the combo keeps its current
            // selection, which may be null.
            foreach (ComboBoxItem kComboBoxItem in ComboControl.Items)
            {
                if (kComboBoxItem.Tag != null && string.Compare(kComboBoxItem.Tag.ToString(), Content, true) == 0)
                {
                    ComboControl.SelectedItem = kComboBoxItem;
                    break;
                }
            }
        }

        #region SpecCommonFiltersPublic Methods
        /// <summary>
        /// Returns the filter dictionary with values selected by user.
        /// </summary>
        public Dictionary<FilterType, string> FilterDictionary
        {
            get
            {
                return FetchFilterData();
            }
        }

        /// <summary>
        /// This function fetches of the filter values and returns the dictionary.
        /// </summary>
        private Dictionary<FilterType, string> FetchFilterData()
        {
            // Add the values to the dictionary and return it.
            var FilterDict = new Dictionary<FilterType, string>();

            // Default All
            if (PartCategory.SelectedItem == null ||
                this.PartCategory.SelectedItem == null ||
                this.EndConnection.SelectedItem == null ||
                this.MinSize.SelectedItem == null ||
                this.MaxSize.SelectedItem == null ||
                this.SecondaryMinSize.SelectedItem == null ||
                this.SecondaryMaxSize.SelectedItem == null ||
                this.Units.SelectedItem == null)
            {
                // If any of the seven combos has no selection, the result is empty, not partial.
                // RaiseEvent ignores an empty dictionary, so nothing is sent while the combos are
                // still being filled.
                return FilterDict;
            }

            AddFilterDataToDictionary(ref FilterDict, PartCategory, FilterType.FilterPartCategory);
            AddFilterDataToDictionary(ref FilterDict, EndConnection, FilterType.FilterEndConnection);
            AddFilterDataToDictionary(ref FilterDict, MinSize, FilterType.FilterMinValue);
            AddFilterDataToDictionary(ref FilterDict, MaxSize, FilterType.FilterMaxValue);
            AddFilterDataToDictionary(ref FilterDict, SecondaryMinSize, FilterType.FilterSecondaryMinValue);
            AddFilterDataToDictionary(ref FilterDict, SecondaryMaxSize, FilterType.FilterSecondaryMaxValue);
            AddFilterDataToDictionary(ref FilterDict, Units, FilterType.FilterUnit);
            // This must run after the part category has been added, because it reads the category
            // from the dictionary to decide whether to drop the secondary sizes.
            RemoveReducingFilters(ref FilterDict);

            return FilterDict;
        }

        /// <summary>
        /// This function removes the previously existing key and adds the existing selection.
        /// </summary>
        private void AddFilterDataToDictionary(ref Dictionary<FilterType, string> FilterDict, ComboBox CB, FilterType FT)
        {
            // Remove old key.
            if (FilterDict.ContainsKey(FT))
            {
                FilterDict.Remove(FT);
            }

            // Add New Key.
            if (null == CB)
            {// This can happen while in Part manager where SN filters does not exists.
                return;
            }

            var kCBI = CB.SelectedItem as ComboBoxItem;
            if (null == kCBI)
            {
                return;
            }
            if (null == kCBI.Tag)
            {
                return;
            }
            FilterDict.Add(FT, kCBI.Tag.ToString());
        }

        /// <summary>
        /// This function updates the current dictionary with the values from the UI and then raises the event.
        /// </summary>
        private void UpdateDictionaryRaiseEvent(FilterType eFilterType, ComboBox FilterComboBox)
        {
            // The whole dictionary is rebuilt from all seven combos, not just the one that
            // changed. The event therefore always carries the complete current state.
            FilterData kFD = new FilterData(FetchFilterData());
            RaiseEvent(kFD);
        }

        /// <summary>
        /// This function raises the event with the Filter Data FD.
        /// </summary>
        private void RaiseEvent(FilterData FD)
        {
            // An empty dictionary is never sent. That happens when some combo has no selection.
            if (!m_bSuppressEvents && (FD.FilterDict.Count != 0))
            {
                m_SnCManager.RaiseEvent(
                 this,
                 new SpecAndCatalog_EventArgs(
                SnCEventType.eSpecCommonFilterValueChanged, FD));
            }
        }

        /// <summary>
        /// This function based ont eh FilterData fills the filters. 
        /// </summary>
        public void SetFilters(FilterData FD)
        {
            if (FD == null)
            {
                return;
            }
            if (FD.FilterDict == null)
            {
                return;
            }
            // Events are held back while the stored values are applied one by one. Afterwards a
            // single event is raised.
            m_bSuppressEvents = true;
            foreach (KeyValuePair<FilterType, string> KVP in FD.FilterDict)
            {
                string value = Properties.Resources.IDS_ALL;
                FilterType ft = KVP.Key;
                value = KVP.Value;
                switch (ft)
                {
                    case FilterType.FilterPartCategory:
                        SetFilter(PartCategory, value);
                        break;

                    case FilterType.FilterEndConnection:
                        // Add Contents End Connection.
                        SetFilter(EndConnection, value);
                        break;

                    case FilterType.FilterMinValue:
                        // Add the Content.
                        SetFilter(MinSize, value);
                        break;

                    case FilterType.FilterMaxValue:
                        SetFilter(MaxSize, value);
                        break;

                    case FilterType.FilterSecondaryMinValue:
                        SetFilter(SecondaryMinSize, value);
                        break;

                    case FilterType.FilterSecondaryMaxValue:
                        SetFilter(SecondaryMaxSize, value);
                        break;

                    case FilterType.FilterUnit:
                        SetFilter(Units, value);
                        break;
                }
            }
            m_bSuppressEvents = false;
            // This raises the FilterData that was passed in, not one rebuilt from the combos. A
            // stored value that matched no item is still sent as given.
            RaiseEvent(FD);
        }

        /// <summary>
        /// This function removes the filters which are not going to be used for the selected category. Like the Pipe or Fasteners 
        /// do not have secondary size filters.
        /// </summary>
        /// <param name="FilterDict">Reference to the Dictionary from which the values has to be removed.</param>
        private void RemoveReducingFilters(ref Dictionary<FilterType, string> FilterDict)
        {
            // If there is no part category, both secondary size filters are kept.
            if (!FilterDict.ContainsKey(FilterType.FilterPartCategory))
                return; // value should exist

            string value = string.Empty;
            FilterDict.TryGetValue(FilterType.FilterPartCategory, out value);
            // For example, category "Pipe" removes the secondary min and max entries, while
            // "Valves" keeps them.
            if (!IsReducingFilterNeeded(value))
            {
                FilterDict.Remove(FilterType.FilterSecondaryMinValue);
                FilterDict.Remove(FilterType.FilterSecondaryMaxValue);
            }
        }

        /// <summary>
        /// This function decides if unwanted filters have to be removed or not.
        /// </summary>
        /// <param name="PartCategoryFilter">The value of the selected part category.</param>
        private bool IsReducingFilterNeeded(string PartCategoryFilter)
        {
            bool bResult = true;
            // A null or empty category keeps the secondary filters (result true).
            if (string.IsNullOrEmpty(PartCategoryFilter))
            {
                return bResult;
            }

            // The comparison is case-insensitive through ToLower. Only "fasteners" and "pipe"
            // return false, which means the secondary size range does not apply.
            switch (PartCategoryFilter.ToLower())
            {
                case "fasteners":
                case "pipe":
                    bResult = false;
                    break;
            }
            return bResult;
        }
        #endregion
    }
}
