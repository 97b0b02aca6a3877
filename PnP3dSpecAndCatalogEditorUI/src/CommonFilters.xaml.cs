/*
 * Hosts a set of WPF combo-box filters (part category, end connection, units, pressure class and
 * three category-specific component type lists) and turns their current selections into a
 * FilterType-to-string dictionary that is published through the SnCManager. Callers fill the
 * combos through RestartAllFilters and Filter_AddItems. After that, each user selection change
 * rebuilds the dictionary from all combos and raises one CommonFilter event. ResetAllFilters and
 * SetFilters select items in code while m_bSuppressEvents is set, so the SelectionChanged handlers
 * they trigger stay silent and at most one event follows. Building the dictionary also switches
 * which component type combo and label are visible, based on the selected part category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for CommonFilters.xaml
    /// </summary>
    public partial class CommonFilters : UserControl
    {
        /// <summary>
        /// Receives every CommonFilter event raised by RaiseEvent; it is set once from the
        /// constructor argument.
        /// </summary>
        private SnCManager m_SnCManager;
        /// <summary>
        /// True while code selects items itself. The SelectionChanged handlers still rebuild the
        /// dictionary then, but RaiseEvent drops the event.
        /// </summary>
        private bool m_bSuppressEvents;

        /// <summary>
        /// The ref parameter is only read: the manager reference is copied into m_SnCManager, so
        /// later reassigning the caller's variable does not change the manager used here.
        /// </summary>
        public CommonFilters(ref SnCManager sncManager)
        {
            InitializeComponent();
            ExtraInitializeComponent(ref sncManager);
        }

        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            // Doing this because tha SnC does not yet have a manager and hence we cant get an SnCManager from there at this moment
            m_SnCManager = sncManager;
        }

        /// <summary>
        /// Built fresh on every read from the current selections, so reading it also updates combo
        /// and label visibility. It is empty while any of the eight combos has no selection.
        /// </summary>
        public Dictionary<FilterType, string> FilterDictionary
        {
            get
            {
                return FetchFilterData();
            }
        }


        // Clicking on a part category should raise events to reset the filters to allow user to choose all components 
        // and to take him to the immediate enclosing page (of that part class)
        private void PartCategory_SelectionChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Like every handler here, this only triggers a full rebuild:
            // UpdateDictionaryRaiseEvent ignores its filter type and combo arguments and reads all
            // combos.
            UpdateDictionaryRaiseEvent(FilterType.PartCategoryFilter, this.Combo_PartCategory); 
        }
        
        private void EndConnection_SelectionChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateDictionaryRaiseEvent(FilterType.EndConnectionFilter, this.Combo_EndType); 
        }

        private void Units_SelectionChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateDictionaryRaiseEvent(FilterType.UnitsFilter, this.Combo_Units); 
        }




        private void CompType_SelectionChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateDictionaryRaiseEvent(FilterType.CompTypeFilter, this.Combo_CompType); 
        }

        private void CompTypeValve_SelectionChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateDictionaryRaiseEvent(FilterType.ValveTypeFilter, this.Combo_CompTypeValve); 
        }

        private void CompTypeValveActuator_SelectionChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateDictionaryRaiseEvent(FilterType.ActuatorTypeFilter, this.Combo_CompTypeValve); 
        }

        private void CompTypeFlange_SelectionChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateDictionaryRaiseEvent(FilterType.FlangeTypeFilter, this.Combo_CompTypeFlange); 
        }




        private void PressureClz_SelectionChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateDictionaryRaiseEvent(FilterType.PressureClzFilter, this.Combo_PressureClz); 
        }


        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Passing false means one event with the all-default dictionary is published after the
            // reset.
            ResetAllFilters(false);
        }

        // AddItems is invoked externally
        public void Filter_AddItems(FilterType filterType, ArrayList Items)
        {
            // Pressure classes are numeric, so they are sorted by value before being added; other
            // filter lists keep the caller's order.
            if (filterType == FilterType.PressureClzFilter)
            {
                SortFilterArray(Items);
            }

            foreach (Object o in Items)
            {
                // Items are appended to whatever the combo already holds, in list order after any
                // sort; RestartAllFilters first leaves only the IDS_ALL entry.
                Filter_AddItem(filterType, o.ToString());
            }
        }

        /// <summary>
        /// Sorts in place by repeated adjacent swaps until a full pass makes none. Example:
        /// 300,150,600 becomes 150,300,600 after the first pass; the second pass finds no smaller
        /// neighbour and ends the loop.
        /// </summary>
        void SortFilterArray(ArrayList Items)
        {
            // A value that does not parse as a double ends the sort at that point. The list is
            // left partly sorted and is still added, and no error reaches the caller.
            try
            {
                bool bIterate = false;
                do
                {
                    bIterate = false;

                    for (int iterator = 0; iterator < Items.Count - 1; iterator++)
                    {
                        // Each pass reparses both neighbours using the current culture. Swapped
                        // entries are stored back as doubles, and their ToString later gives the
                        // text added to the combo.
                        double val = double.Parse(Items[iterator].ToString());
                        double valNext = double.Parse(Items[iterator + 1].ToString());

                        if (valNext.CompareTo(val) < 0) //if the next value is smaller
                        {
                            double temp = val;
                            Items[iterator] = valNext;
                            Items[iterator + 1] = temp;
                            bIterate = true; //pass atleast once more
                        }
                    }
                } while (bIterate);
            }
            catch (Exception)
            {
                //Catch Exception If Any
            }
        }

        /// <summary>
        /// A filter type without a case here falls through the switch, and the item is dropped.
        /// </summary>
        private void Filter_AddItem(FilterType filterType, string Item)
        {
            switch (filterType)
            {
                case FilterType.PartCategoryFilter:
                    PartCategory_AddItem(Item);
                    break;

                case FilterType.EndConnectionFilter:
                    Combo_AddItem(this.Combo_EndType, Item);
                    break;

                case FilterType.CompTypeFilter:
                    Combo_AddItem(this.Combo_CompType, Item);
                    break;

                case FilterType.FlangeTypeFilter:
                    Combo_AddItem(this.Combo_CompTypeFlange, Item);
                    break;

                case FilterType.ValveTypeFilter:
                    Combo_AddItem(this.Combo_CompTypeValve, Item);
                    break;

                case FilterType.ActuatorTypeFilter:
                    Combo_AddItem(this.Combo_CompTypeValveActuator, Item);
                    break;

                case FilterType.PressureClzFilter:
                    Combo_AddItem(this.Combo_PressureClz, Item);
                    break;

                case FilterType.UnitsFilter:
                    Combo_AddItem(this.Combo_Units, Item);
                    break;
            }
        }

        private void PartCategory_AddItem(string CategoryName)
        {
            // Part categories use PartCategoryComboBoxItem instead of a plain ComboBoxItem;
            // SetFilter and FetchFilterData read these items through their Tag.
            this.Combo_PartCategory.Items.Add(new PartCategoryComboBoxItem(CategoryName));
        }

        private void Combo_AddItem(ComboBox ComboControl, string Content)
        {
            ComboBoxItem oComboBoxItem = new ComboBoxItem();
            oComboBoxItem.Content = Content;
            // Tag carries the same text as Content. SetFilter matches on it and
            // AddFilterDataToDictionary publishes it, so it must be set.
            oComboBoxItem.Tag = Content;

            ComboControl.Items.Add(oComboBoxItem);
        }


        // Clear all filters
        public void ClearAllFilters()
        {
            // Clearing a combo that had a selection raises SelectionChanged. The handler then
            // finds a null selection, FetchFilterData returns an empty dictionary and RaiseEvent
            // skips it, so clearing publishes nothing.
            Combo_PartCategory.Items.Clear();
            Combo_EndType.Items.Clear();
            Combo_CompType.Items.Clear();
            Combo_CompTypeFlange.Items.Clear();
            Combo_CompTypeValve.Items.Clear();
            Combo_CompTypeValveActuator.Items.Clear();
            Combo_PressureClz.Items.Clear();
            Combo_Units.Items.Clear();
        }

        // when a new spec or catalog is loaded or created, we can choose to restart the filters
        // This means we clear all filters and add defaults. 
        // When we load a spec we will choose to do a reset filters instead of restart
        public void RestartAllFilters()
        {
            ClearAllFilters();

            // Each combo receives an IDS_ALL entry first, so ResetAllFilters below has an item to
            // select in every list.
            PartCategory_AddItem(Properties.Resources.IDS_ALL);
            Combo_AddItem(this.Combo_EndType, Properties.Resources.IDS_ALL);
            Combo_AddItem(this.Combo_CompType, Properties.Resources.IDS_ALL);
            Combo_AddItem(this.Combo_CompTypeFlange, Properties.Resources.IDS_ALL);
            Combo_AddItem(this.Combo_CompTypeValve, Properties.Resources.IDS_ALL);
            Combo_AddItem(this.Combo_CompTypeValveActuator, Properties.Resources.IDS_ALL);
            Combo_AddItem(this.Combo_PressureClz, Properties.Resources.IDS_ALL);
            Combo_AddItem(this.Combo_Units, Properties.Resources.IDS_ALL);

            // True keeps the restart silent: selections are set but no event is raised.
            ResetAllFilters(true);
        }

        // Reset the view filters so that the FilterDictionary can be reset to defaults
        public void ResetAllFilters(bool bSuppressRaiseEvent)
        {
            // Each SetFilter below may raise SelectionChanged; the flag keeps those handlers from
            // publishing up to eight partial updates.
            m_bSuppressEvents = true;

            SetFilter(Combo_PartCategory, Properties.Resources.IDS_ALL);
            SetFilter(Combo_EndType, Properties.Resources.IDS_ALL);
            SetFilter(Combo_CompType, Properties.Resources.IDS_ALL);
            SetFilter(Combo_CompTypeFlange, Properties.Resources.IDS_ALL);
            SetFilter(Combo_CompTypeValve, Properties.Resources.IDS_ALL);
            SetFilter(Combo_CompTypeValveActuator, Properties.Resources.IDS_ALL);
            SetFilter(Combo_PressureClz, Properties.Resources.IDS_ALL);
            SetFilter(Combo_Units, Properties.Resources.IDS_ALL);

            m_bSuppressEvents = false;

            // Events are re-enabled before this check so RaiseEvent can publish the single
            // combined result.
            if (!bSuppressRaiseEvent)
            {
                // Raise the events for resetting filters
                FilterData FD = new FilterData(FetchFilterData());
                RaiseEvent(FD);
            }
        }

        // Set the filter value to a default content
        private void SetFilter(ComboBox ComboControl, string Content)
        {
            // Only the first item whose Tag matches case-insensitively is selected, and items with
            // a null Tag are skipped. With no match the previous selection stays.
            foreach (ComboBoxItem oComboBoxItem in ComboControl.Items)
            {
                // using the tag for setting the filters
                if (oComboBoxItem.Tag != null && string.Compare(oComboBoxItem.Tag.ToString(), Content, true) == 0)
                {
                    ComboControl.SelectedItem = oComboBoxItem;

                    break;
                }
            }
        }

        private Dictionary<FilterType, string> FetchFilterData()
        {
            Dictionary<FilterType, string> FilterDict = new Dictionary<FilterType, string>();

            // A selection is required in all eight combos. Any null means an empty dictionary,
            // which RaiseEvent never publishes.
            if (Combo_CompType.SelectedItem == null || Combo_EndType.SelectedItem == null
                 || Combo_PartCategory.SelectedItem == null || Combo_PressureClz.SelectedItem == null
                 || Combo_Units.SelectedItem == null || Combo_CompTypeFlange.SelectedItem == null
                 || Combo_CompTypeValve.SelectedItem == null || Combo_CompTypeValveActuator.SelectedItem == null)
            {
                return FilterDict;
            }

            AddFilterDataToDictionary(ref FilterDict, Combo_PartCategory, FilterType.PartCategoryFilter);
            AddFilterDataToDictionary(ref FilterDict, Combo_EndType, FilterType.EndConnectionFilter);
            AddFilterDataToDictionary(ref FilterDict, Combo_Units, FilterType.UnitsFilter);
            AddFilterDataToDictionary(ref FilterDict, Combo_PressureClz, FilterType.PressureClzFilter);

            // For this part category get appropriate component name filter and turn other components off
            ComboBoxItem oComboItemBoxSelected = (ComboBoxItem)Combo_PartCategory.SelectedItem;

            // Category tags are compared case-sensitively against fixed names. Example: tag Valves
            // adds ValveTypeFilter from Combo_CompTypeValve and makes it the only visible combo in
            // R0C1. Any tag other than the three names falls back to CompTypeFilter, giving five
            // entries in all when every Tag is set.
            if (oComboItemBoxSelected.Tag.ToString() == "Flanges")
            {
                AddFilterDataToDictionary(ref FilterDict, Combo_CompTypeFlange, FilterType.FlangeTypeFilter);
                ShowComponentComboBox(Combo_CompTypeFlange);
            }
            else if (oComboItemBoxSelected.Tag.ToString() == "Valves")
            {
                AddFilterDataToDictionary(ref FilterDict, Combo_CompTypeValve, FilterType.ValveTypeFilter);
                ShowComponentComboBox(Combo_CompTypeValve);
            }
            else if (oComboItemBoxSelected.Tag.ToString() == "Actuators")
            {
                AddFilterDataToDictionary(ref FilterDict, Combo_CompTypeValveActuator, FilterType.ActuatorTypeFilter);
                ShowComponentComboBox(Combo_CompTypeValveActuator);
            }
            else
            {
                AddFilterDataToDictionary(ref FilterDict, Combo_CompType, FilterType.CompTypeFilter);
                ShowComponentComboBox(Combo_CompType);
            }

            // The flange-like end type is collapsed only when Flanges is selected, and shown again
            // for any other category.
            if (oComboItemBoxSelected.Tag.ToString() == "Flanges")
            {
                HideOrShowFlangeEndType(false);
            }
            else
            {
                HideOrShowFlangeEndType(true);
            }

            // Swaps the label above the component combo: the facing type label for Flanges, the
            // component type label otherwise.
            ShowText(oComboItemBoxSelected.Tag.ToString());

            RemoveReducingFilters(ref FilterDict);

            return FilterDict;
        }

        //To remove unnecessary filters which will come to play when you have tees activated with reducer cases in them
        //Need to remove reducers only for the filter from the generic part category
		//Leave the user to select reducer by choosing part category reducers himself
        private void RemoveReducingFilters(ref Dictionary<FilterType, string> FilterDict)
        {
            // Without a part category entry there is nothing to check.
            if (!FilterDict.ContainsKey(FilterType.PartCategoryFilter))
            {
                return;
            }

            String sPartCatFilter = String.Empty;
            FilterDict.TryGetValue(FilterType.PartCategoryFilter, out sPartCatFilter);

            bool retVal = IsReducingFilterNeeded(sPartCatFilter);
        }

        /// <summary>
        /// Returns true for null or empty input. Only fastners or pipe, matched case-insensitively
        /// through ToLower, give false.
        /// </summary>
        private bool IsReducingFilterNeeded(String PartCategoryFilter)
        {
            bool bNeedReducing = true;
            if (String.IsNullOrEmpty(PartCategoryFilter))
            {
                return bNeedReducing;
            }

            switch (PartCategoryFilter.ToLower())
            {
                case "fastners": bNeedReducing = false; break;
                case "pipe": bNeedReducing = false; break;
            }
            return bNeedReducing;
        }

        void ShowComponentComboBox(ComboBox cb)
        {
            // Every ComboBox child of R0C1 other than cb is set to Hidden, which keeps its layout
            // space; non-combo children are left untouched.
            foreach (var c in R0C1.Children)
            {
                ComboBox combo = c as ComboBox;
                if (combo != null)
                {
                    if (cb == combo)
                        combo.Visibility = Visibility.Visible;
                    else
                        combo.Visibility = Visibility.Hidden;
                }
            }
        }

        void ShowText(string str)
        {
            if (str == "Flanges")
            {
                tb_CompType.Visibility = Visibility.Hidden;
                tb_FacingType.Visibility = Visibility.Visible;
            }
            else
            {
                tb_FacingType.Visibility = Visibility.Hidden;
                tb_CompType.Visibility = Visibility.Visible;
            }
        }

        void HideOrShowFlangeEndType(bool trueforshow)
        {
            // Because of the break, only the first flange-like end type is toggled. Collapsed
            // removes it from the drop-down list rather than leaving a gap.
            foreach (ComboBoxItem oComboBoxItem in Combo_EndType.Items)
            {
                if (Autodesk.ZenlaTro.PartsRepository.P3dEndConditionsUtils.IsFlangeLike(oComboBoxItem.Tag.ToString()))
                {
                    if (trueforshow)
						oComboBoxItem.Visibility = System.Windows.Visibility.Visible;
                    else
                        oComboBoxItem.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                }
            }
        }

        // Add the selected filter value of the combo box to the dictionary
        private void AddFilterDataToDictionary(ref Dictionary<FilterType, string> FilterDict, ComboBox CB, FilterType FT)
        {
            // Removing first lets the Add below replace an existing value instead of throwing on a
            // duplicate key. When the combo is null or its selection has no Tag, the key stays
            // absent.
            if (FilterDict.ContainsKey(FT))
            {
                FilterDict.Remove(FT);
            }

            if (CB == null)
            {
                return;
            }

            // A selection must exist here; FetchFilterData checks all eight combos before calling
            // this.
            ComboBoxItem oComboBoxItem = CB.SelectedItem as ComboBoxItem;
           
            if (oComboBoxItem.Tag == null)
            {
                return;
            }

            // add filter to dictionary here
            FilterDict.Add(FT, oComboBoxItem.Tag.ToString());
        }

        // This is a common wrapper function for updating the FilterDictionary and raising the CommonFilterChanged event
        // once the filter dictionary is updated.
        // This is invoked when the user changes a filter using this very same control.
        private void UpdateDictionaryRaiseEvent(FilterType eFilterType, ComboBox FilterComboBox)
        {
            // Raise Event
            FilterData FD = new FilterData(FetchFilterData());
            // FetchFilterData runs even while events are suppressed, so visibility updates still
            // follow selections made in code.
            RaiseEvent(FD);
        }

        // Raise event CommonFilterChanged
        private void RaiseEvent(FilterData FD)
        {
            // Events are dropped while suppression is on, or when the dictionary is empty, as
            // happens when a combo has no selection.
            if (!m_bSuppressEvents)
            {
                if (FD.FilterDict.Count != 0)
                {
                    m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.FilterType_CommonFilter, FD));
                }
            }
        }

        public void SetFilters(FilterData FD)
        {
            // A null argument or dictionary leaves the selections unchanged and raises nothing.
            if (FD == null)
            {
                return;
            }

            if (FD.FilterDict == null)
            {
                return;
            }

            // Suppress events here
            m_bSuppressEvents = true;

            // Loop thru each filter and set it
            foreach (KeyValuePair<FilterType, string> oKeyValuePair in FD.FilterDict)
            {
                string sFilterValue = Properties.Resources.IDS_ALL;
                FilterType eFilterType = oKeyValuePair.Key;
                sFilterValue = oKeyValuePair.Value;

                // Any filter type not listed here is skipped, and a value matching no item leaves
                // that combo unchanged.
                switch (eFilterType)
                {
                    case FilterType.PartCategoryFilter:
                        SetFilter(this.Combo_PartCategory, sFilterValue);
                        break;
                    case FilterType.EndConnectionFilter:
                        SetFilter(this.Combo_EndType, sFilterValue);
                        break;
                    case FilterType.UnitsFilter:
                        SetFilter(this.Combo_Units, sFilterValue);
                        break;
                    case FilterType.CompTypeFilter:
                        SetFilter(this.Combo_CompType, sFilterValue);
                        break;
                    case FilterType.FlangeTypeFilter:
                        SetFilter(this.Combo_CompTypeFlange, sFilterValue);
                        break;
                    case FilterType.ActuatorTypeFilter:
                        SetFilter(this.Combo_CompTypeValveActuator, sFilterValue);
                        break;
                    case FilterType.ValveTypeFilter:
                        SetFilter(this.Combo_CompTypeValve, sFilterValue);
                        break;
                    case FilterType.PressureClzFilter:
                        SetFilter(this.Combo_PressureClz, sFilterValue);
                        break;
                }
            }

            // Stop suppressing events
            m_bSuppressEvents = false;
            // The caller's FilterData is published as given rather than rebuilt from the combos,
            // so listeners see the requested values even where SetFilter found no match.
            RaiseEvent(FD);
        }
    }
}
