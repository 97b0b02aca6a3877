/*
 * Drives the catalog properties panel for the parts selected in the catalog grid.
 * PopulatePropertiesList is the entry point. It resets state through ClearPropertiesList, groups
 * the selected rows into one part family or several, chooses the block-based or parametric domain,
 * converts property units for display and then fills the general, size and port grids. The
 * selection mode it stores (none, or one of three multi-select kinds) controls which buttons
 * SetMultiSelectButton and EnableButtons enable. The two save prompts let the user save or discard
 * edits on the current family before the view changes, and they raise manager events on discard.
 * The remaining handlers switch tab content, open the valve mapping dialog and attach a block
 * definition to the selected size.
 */
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for CatalogProperties.xaml
    /// </summary>
    public partial class CatalogProperties : UserControl, System.Windows.Markup.IComponentConnector
    {
        #region Properties
        #region Internal
        public void SetMultiSelectButton()
        {
            // Maps the stored selection mode to button states. A single family enables everything.
            // Same class and same geometry keeps only Remove, the third context menu entry and
            // both save buttons. Every other multi-select mode disables all of them.
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eNone)
            {
                Add_Button.IsEnabled = true;
                Duplicate_Button.IsEnabled = true;
                Remove_Button.IsEnabled = true;
                (SizeBorder.ContextMenu.Items[0] as MenuItem).IsEnabled = true;
                (SizeBorder.ContextMenu.Items[1] as MenuItem).IsEnabled = true;
                (SizeBorder.ContextMenu.Items[2] as MenuItem).IsEnabled = true;
                Btn_ModifyProps.IsEnabled = true;
                Btn_DupComp.IsEnabled = true;
                GeneralTabeSaveToCatalogBtn.IsEnabled = true;
                SizeTabeSaveToCatalogBtn.IsEnabled = true;
            }
            else
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
            {
                Add_Button.IsEnabled = false;
                Duplicate_Button.IsEnabled = false;
                Remove_Button.IsEnabled = true;
                (SizeBorder.ContextMenu.Items[0] as MenuItem).IsEnabled = false;
                (SizeBorder.ContextMenu.Items[1] as MenuItem).IsEnabled = false;
                (SizeBorder.ContextMenu.Items[2] as MenuItem).IsEnabled = true;
                Btn_ModifyProps.IsEnabled = false;
                Btn_DupComp.IsEnabled = false;
                GeneralTabeSaveToCatalogBtn.IsEnabled = true;
                SizeTabeSaveToCatalogBtn.IsEnabled = true;
            }
            else
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassDifScript)
            {
                Add_Button.IsEnabled = false;
                Duplicate_Button.IsEnabled = false;
                Remove_Button.IsEnabled = false;
                (SizeBorder.ContextMenu.Items[0] as MenuItem).IsEnabled = false;
                (SizeBorder.ContextMenu.Items[1] as MenuItem).IsEnabled = false;
                (SizeBorder.ContextMenu.Items[2] as MenuItem).IsEnabled = false;
                Btn_ModifyProps.IsEnabled = false;
                Btn_DupComp.IsEnabled = false;
                GeneralTabeSaveToCatalogBtn.IsEnabled = false;
                SizeTabeSaveToCatalogBtn.IsEnabled = false;
            }
            else
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eDifClassDifScript)
            {
                Add_Button.IsEnabled = false;
                Duplicate_Button.IsEnabled = false;
                Remove_Button.IsEnabled = false;
                (SizeBorder.ContextMenu.Items[0] as MenuItem).IsEnabled = false;
                (SizeBorder.ContextMenu.Items[1] as MenuItem).IsEnabled = false;
                (SizeBorder.ContextMenu.Items[2] as MenuItem).IsEnabled = false;
                Btn_ModifyProps.IsEnabled = false;
                Btn_DupComp.IsEnabled = false;
                GeneralTabeSaveToCatalogBtn.IsEnabled = false;
                SizeTabeSaveToCatalogBtn.IsEnabled = false;
            }
        }

        public bool? HandleSavingPreSelectedPipingCompModified()
        {
            // A null result means nothing was pending, so no dialog was shown; callers can tell
            // this apart from a user choice.
            if (CurrentPartFamilyWrapper == null || !CurrentPartFamilyWrapper.IsModified)
            {
                return null;
            }

            StringCollection stringCollection = new StringCollection();
            stringCollection.Add(Properties.Resources.IDS_PIPING_COMP_MODIFIED_OPT_SAVE);
            stringCollection.Add(Properties.Resources.IDS_PIPING_COMP_MODIFIED_OPT_DISCARD);
            TaskDialog_Enhanced taskDialog = new TaskDialog_Enhanced(Properties.Resources.IDS_PIPING_COMP_MODIFIED_TITLE, Properties.Resources.IDS_PIPING_COMP_MODIFIED_MAINTEXT, "", MessageBoxImage.Exclamation, stringCollection);
            taskDialog.Owner = m_SnCManager.MainWindow;
            bool? nullable;
            // A cancelled dialog (false or null) is returned unchanged. On option 0 the result
            // becomes SaveToCatalog's result. On option 1 (discard) the result stays true.
            if ((nullable = taskDialog.ShowDialog()) == true)
            {
                if (taskDialog.SelectedOption == 0)
                {
                    nullable = SaveToCatalog(true);
                }
                else if (taskDialog.SelectedOption == 1)
                {
                    // Discarding rolls back the repository and clears the catalog's modified flag
                    // so the file is no longer treated as dirty.
                    CurrentPartFamilyWrapper.PartFamily.Repository.RejectChanges();
                    CurrentPartFamilyWrapper.PartFamily.CatalogFile.CatalogModified = false;
                    // A family that was just created and is then discarded has no saved state to
                    // fall back to. The new-family marker and the current wrapper are therefore
                    // cleared, and a different event is raised than for an ordinary discard.
                    if (!string.IsNullOrEmpty(NewCreatedFamilyID) && CurrentPartFamilyWrapper.PartFamily.PartFamilyGUID == NewCreatedFamilyID)
                    {
                        NewCreatedFamilyID = string.Empty;
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.NewFamilyRejected, new RootEventArgsData()));
                        CurrentPartFamilyWrapper = null;
                    }
                    else
                    {
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.ModifyRejected, new RootEventArgsData()));
                    }
                }
            }
            return nullable;
        }

        public bool HandleSavingPreSelectedPipingCompModifiedForNewCreateOrDuplicate(bool bDuplicate)
        {
            // Returns true when the caller may go on with creating or duplicating: false with no
            // current family, true at once when it has no pending edits, otherwise the dialog
            // outcome below.
            if (CurrentPartFamilyWrapper == null)
            {
                return false;
            }

            if(!CurrentPartFamilyWrapper.IsModified)
                return true ;

            StringCollection stringCollection = new StringCollection();
            stringCollection.Add(Properties.Resources.IDS_PIPING_COMP_MODIFIED_OPT_SAVE);
            stringCollection.Add(Properties.Resources.IDS_PIPING_COMP_MODIFIED_OPT_DISCARD);
            TaskDialog_Enhanced taskDialog = new TaskDialog_Enhanced(Properties.Resources.IDS_PIPING_COMP_MODIFIED_TITLE, Properties.Resources.IDS_PIPING_COMP_MODIFIED_MAINTEXT, "", MessageBoxImage.Exclamation, stringCollection);
            taskDialog.Owner = m_SnCManager.MainWindow;
            bool? nullable;
            if ((nullable = taskDialog.ShowDialog()) == true)
            {
                if (taskDialog.SelectedOption == 0)
                {
                    nullable = SaveToCatalog(true);
                }
                else if (taskDialog.SelectedOption == 1)
                {
                    CurrentPartFamilyWrapper.PartFamily.Repository.RejectChanges();
                    CurrentPartFamilyWrapper.PartFamily.CatalogFile.CatalogModified = false;
                    if (!string.IsNullOrEmpty(NewCreatedFamilyID) && CurrentPartFamilyWrapper.PartFamily.PartFamilyGUID == NewCreatedFamilyID)
                    {
                        NewCreatedFamilyID = string.Empty;
                        CurrentPartFamilyWrapper = null;
                    }
                    // This event is raised on every discard, whether the discarded family was new
                    // or existing.
                    m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.NewOrDuplicateFamilyRejected, new RootEventArgsData()));
                    // For a duplicate, the family being duplicated has just lost its edits and may
                    // have been cleared, so the call reports false and the duplicate is not
                    // carried out.
                    if (bDuplicate)
                        nullable = false;
                }
            }
            // Cancel (false or null) collapses to false. So does a failed save when SaveToCatalog
            // returns false or null.
            return nullable == true;
        }

        /// <summary>
        /// Populate the property List in the property grid.
        /// </summary>
        /// <param name="CatalogRows">The selected catalog rows.</param>
        public void PopulatePropertiesList(ArrayList CatalogRows)
        {
            // The panel is cleared before the guard checks, so an empty or null selection leaves a
            // blank panel rather than the previous part's values.
            ClearPropertiesList();
            if (CatalogFile == null || CatalogRows == null || CatalogRows.Count == 0)
            {
                return;
            }

            for (int i = 0; i < CatalogRows.Count; i++)
            {
                CatalogPartRow row = CatalogRows[i] as CatalogPartRow;
                // Drops the repository's cached filter results for each selected row's class, so
                // the part lookup below reads current data.
                CatalogFile.PartsRepository.ClearFilterCache(row.ClassName());
            }

            m_CatalogPartsSelectedRows = CatalogRows;
            List<Part> list = Helper.GetSelectedParts(CatalogRows, CatalogFile.PartsRepository);

            if (list.Count == 0)
            {
                return;
            }

            // With several rows the panel works on the whole list and the domain is always
            // parametric. Only with a single row can a block-based part (geometry domain "BLK")
            // switch the panel to the block size list view.
            if (CatalogRows.Count > 1)
            {
                m_CurrentPartList = list;
                m_partFamilyMultiSelectType = GetPartFamilyMultiSelectType(list);
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
                {
                    // A shared base class name is kept only when all parts have the same class and
                    // geometry. In the other multi-select modes it stays empty from
                    // ClearPropertiesList.
                    m_BaseClassName = m_CurrentPartList[0].PartType;
                }
                domain = FamilyType.eP3dParametric;
            }
            else
            {
                m_partFamilyMultiSelectType = PartFamilyMultiSelectType.eNone;
                m_CurrentPart = list[0];
                m_BaseClassName = m_CurrentPart.PartType;
                if (m_CurrentPart.Geometry.Domain == "BLK")
                {
                    domain = FamilyType.eBlockBased;
                }
                else
                {
                    domain = FamilyType.eP3dParametric;
                }
            }

            // The domain must be set before the button, alert and size list steps below, because
            // the size list choice later branches on it.
            InitialDomain(domain);

            SetValveMappingButtonEnable();
            
            SetMultiSelectAlertVisibility();

            SetMultiSelectButton();

            // An Unknown edit unit means the catalog's values are shown in each part's own linear
            // unit and are not converted.
            Units displayUnit = Helper.GetEditUnit(CatalogFile.FileName);

            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eNone)
            {
                //one to one party family mapping
                m_CurrentPartFamily = new PartFamily(CatalogFile, m_CurrentPart.PartType, m_CurrentPart.PartFamilyID);
                // A family whose GUID matches the most recently created one starts out marked as
                // modified. The save and discard prompts will then fire for it even if the user
                // has changed nothing yet.
                if (CurrentPartFamily.PartFamilyGUID == NewCreatedFamilyID)
                    m_CurrentPartFamily.IsNewCreated = true;
                m_showPortIndex = 0;
                CurrentPartFamilyWrapper = new PartFamilyWrapper(m_CurrentPartFamily);
                if (m_CurrentPartFamily.IsNewCreated)
                {
                    CurrentPartFamilyWrapper.IsModified = true;
                }
                CurrentPartFamilyWrapper.PrepareProperties();
                CurrentPartFamilyWrapper.IsInNonNativeUnit = false;
                CurrentPartFamilyWrapper.NativeUnit = m_CurrentPart.LinearUnit;
                CurrentPartFamilyWrapper.CurrentDisplayUnit = (displayUnit.Equals(Units.Unknown)) ? CurrentPartFamilyWrapper.NativeUnit : displayUnit;
                // Conversion runs only when a display unit is set and differs from the part's
                // unit. For example, a metric part shown in English units is converted from Metric
                // to English and flagged as non-native, so the values can be converted back on
                // save.
                if (displayUnit != Units.Unknown && displayUnit != m_CurrentPart.LinearUnit)
                {
                    CurrentPartFamilyWrapper.ConvertPropsUnits(CurrentPartFamilyWrapper.NativeUnit, CurrentPartFamilyWrapper.CurrentDisplayUnit);
                    CurrentPartFamilyWrapper.IsInNonNativeUnit = true;
                }
            }
            else
            {
                PartFamily tempPartFamily = null;
                PartFamilyWrapper tempPartFamilyWrapper = null;
                // Several selected sizes can belong to the same family, so families are
                // deduplicated by PartFamilyID. Three rows from families X, X and Y produce two
                // families and two wrappers.
                ArrayList IDAlreadyUsed = new ArrayList();
                foreach (Part part in m_CurrentPartList)
                {
                    if (!IDAlreadyUsed.Contains(part.PartFamilyID))
                    {
                        IDAlreadyUsed.Add(part.PartFamilyID);
                        tempPartFamily = new PartFamily(CatalogFile, part.PartType, part.PartFamilyID);
                        tempPartFamilyWrapper = new PartFamilyWrapper(tempPartFamily);
                        tempPartFamilyWrapper.PrepareProperties();
                        m_CurrentPartFamilyList.Add(tempPartFamily);
                        CurrentPartFamilyWrapperList.Add(tempPartFamilyWrapper);
                    }
                }
                // The list of distinct family IDs is kept only while bNeedRecordRows is set.
                if(bNeedRecordRows)
                    m_SelectedPartFamilyID = IDAlreadyUsed;

                foreach (PartFamilyWrapper pfw in CurrentPartFamilyWrapperList)
                {
                    if (pfw.PartFamily.PartFamilyGUID == NewCreatedFamilyID)
                    {
                        pfw.PartFamily.IsNewCreated = true;
                        pfw.IsModified = true;
                    }
                    m_showPortIndex = 0;
                    pfw.PrepareProperties();
                    pfw.IsInNonNativeUnit = false;
                    // In multi-select each family takes its native unit from its first part. It is
                    // then converted the same way as the single-family case.
                    pfw.NativeUnit = pfw.PartFamily.Parts[0].LinearUnit;
                    pfw.CurrentDisplayUnit = (displayUnit.Equals(Units.Unknown)) ? pfw.NativeUnit : displayUnit;
                    if (displayUnit != Units.Unknown && displayUnit != pfw.PartFamily.Parts[0].LinearUnit)
                    {
                        pfw.ConvertPropsUnits(pfw.NativeUnit, pfw.CurrentDisplayUnit);
                        pfw.IsInNonNativeUnit = true;
                    }
                }
            }
            // The unit label is shown only for an explicit English or Metric edit unit, with the
            // unit name underlined. An Unknown unit hides it.
            if (displayUnit == Units.English)
            {
                DisplayingUnitLab.Visibility = Visibility.Visible;
                DisplayingUnitLab.Inlines.Clear();
                DisplayingUnitLab.Inlines.Add(Properties.Resources.IDS_CE_DISPLAYING_UNIT);
                Underline itemError = new Underline(new Run(Properties.Resources.IDS_CE_IMPERIAL_UNIT));
                DisplayingUnitLab.Inlines.Add(itemError);
            }
            else if (displayUnit == Units.Metric)
            {
                DisplayingUnitLab.Visibility = Visibility.Visible;
                DisplayingUnitLab.Inlines.Clear();
                DisplayingUnitLab.Inlines.Add(Properties.Resources.IDS_CE_DISPLAYING_UNIT);
                Underline itemError = new Underline(new Run(Properties.Resources.IDS_CE_METRIC_UNIT));
                DisplayingUnitLab.Inlines.Add(itemError);
            }
            else
            {
                DisplayingUnitLab.Visibility = Visibility.Hidden;
            }

            RefreshComponentGeneralPropertyTab();

            FillSamePortConnectionAndSizeGrid();

            // This overwrites the two save buttons that SetMultiSelectButton set. In every mode
            // the two calls agree: the buttons are off only when geometry differs across the
            // selection.
            EnableButtons(m_partFamilyMultiSelectType != PartFamilyMultiSelectType.eSameClassDifScript && m_partFamilyMultiSelectType != PartFamilyMultiSelectType.eDifClassDifScript);

            // Fill the list on core UI by selected single Part
            SetPreviewDisplayImage();
            // Parametric families fill the component size list box. Block-based ones fill the size
            // list view that holds the block information used by ShowBrowserWindows.
            if (domain == FamilyType.eP3dParametric)
            {
                FillinComponentSizeListBox();
            }
            else
            {
                FillinSizeListView();
            }

            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eNone)
            {
                // For a single family, the "all ports" checkboxes are ticked when its ID is in the
                // shared general or graphic port lists. Multi-select always shows the ports in
                // shared mode.
                if (m_GeneralPortsSharedList.Contains(m_CurrentPart.PartFamilyID))
                {
                    AllPortGeneralPropertyCheckBox.IsChecked = true;
                    UpdatePortGenericUI(true);
                }
                else
                {
                    UpdatePortGenericUI(false);
                }
                if (m_GraphicPortsSharedList.Contains(m_CurrentPart.PartFamilyID))
                {
                    AllPortSizePropertyCheckBox.IsChecked = true;
                    UpdatePortGraphicUI(true);
                }
                else
                {
                    UpdatePortGraphicUI(false);
                }
            }
            else
            {
                UpdatePortGenericUI(true);
                UpdatePortGraphicUI(true);
            }
        }
        /// <summary>
        /// Compares every part with the first one using case-sensitive text comparison. A different
        /// PartType clears both flags, and a different geometry name clears only the script flag.
        /// For example, two parts of type "Valve" with geometry names "A" and "B" give
        /// eSameClassDifScript, while any type mismatch gives eDifClassDifScript whatever the
        /// geometry. The method never returns eNone and needs a non-empty list.
        /// </summary>
        private PartFamilyMultiSelectType GetPartFamilyMultiSelectType(List<Part> selectedParts)
        {
            string s = selectedParts[0].PartType;
            string g = selectedParts[0].Geometry.Name;
            bool sameClass = true;
            bool sameScript = true;
            foreach (Part part in selectedParts)
            {
                if (string.Compare(part.PartType, s, false) != 0)
                {
                    sameClass = false;
                    sameScript = false;
                }
                if (string.Compare(part.Geometry.Name, g, false) != 0)
                {
                    sameScript = false;
                }
            }
            if (sameClass && sameScript)
                return PartFamilyMultiSelectType.eSameClassSameScript;
            else if (sameClass && !sameScript)
                return PartFamilyMultiSelectType.eSameClassDifScript;
            else
                return PartFamilyMultiSelectType.eDifClassDifScript;
        }

        public double GetMinimumHeight()
        {
            // ChevronButton.Tag must hold a bool. When it is true the panel may shrink to 30,
            // otherwise its minimum height is 200.
            if ((bool)ChevronButton.Tag == true)
            {
                return 30.0;
            }
            return 200.0;
        }

        /// <summary>
        /// Clear the property List in the property grid.
        /// </summary>
        public void ClearPropertiesList()
        {

            // Resets every field that PopulatePropertiesList sets, including the per-family lists
            // and dictionaries. Without this, a multi-select run would add onto the previous
            // selection's families.
            m_CurrentPart = null;
            m_BaseClassName = string.Empty;
            domain = FamilyType.eNone;
            m_CurrentPartFamily = null;
            m_showPortIndex = 0;

            m_SizeListMultipleSelect = false;

            m_partFamilyMultiSelectType = PartFamilyMultiSelectType.eNone;
            m_CurrentPartFamilyList.Clear();
            CurrentPartFamilyWrapperList.Clear();
            m_PartFamilyDict.Clear();

            ComponentRegularPropertyGrid.CleanCommonProperties();
            PortRegularPropertyGrid.CleanCommonProperties();

            ComponentSizeListBox.Items.Clear();
            PortGraphicPropertyGrid.CleanCommonProperties();

            ComponentSizePropertyGrid.CleanCommonProperties();
            PartGeometryGrid.CleanCommonProperties();

            SizeListView.Items.Clear();
            CleanActuatorHeightAndWidthPanel();
            CleanPortConnectionFootContainer();

            EnableButtons(false);
            m_ActuatorCheckedByPartGuid.Clear();
            actuator_table.Clear();
            CatalogPartImage.Source = null;

            // An open preview dialog is blanked so that it does not keep showing the previous
            // selection's image and title.
            if (m_PreviewImageDialog != null && m_PreviewImageDialog.IsLoaded && m_PreviewImageDialog.IsVisible)
            {
                m_PreviewImageDialog.PreviewSizeImage = null;
                m_PreviewImageDialog.Title = string.Empty;
            }

            // Unticking both "all ports" boxes is needed because a later single selection ticks
            // them only when its family is in the shared lists.
            AllPortGeneralPropertyCheckBox.IsChecked = false;
            AllPortSizePropertyCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Sets only the two save-to-catalog buttons, and both always get the same state.
        /// </summary>
        public void EnableButtons(bool bEnable)
        {
            GeneralTabeSaveToCatalogBtn.IsEnabled = bEnable;
            SizeTabeSaveToCatalogBtn.IsEnabled = bEnable;
        }

        public void PopulatePortPropertiesToGrid()
        {
            // Returns without changes when the port index is negative or past the port count of
            // the single part, or of the first part in a multi-selection. The grids then keep
            // their current contents.
            if (m_showPortIndex < 0 || ((m_CurrentPart != null && m_showPortIndex >= m_CurrentPart.Ports.Count) || (m_CurrentPartList != null && m_showPortIndex >= m_CurrentPartList[0].Ports.Count)))
            {
                return;
            }

            // More than one size selected in either the parametric list box or the block list view
            // marks the port grids as multi-size.
            if(SizeListBoxSelectedCount > 1 || Block_SizeListViewSelectedCount > 1)
            {
                m_SizeListMultipleSelect = true;
            }
            else
            {
                m_SizeListMultipleSelect = false;
            }

            CleanPortConnectionFootContainer();
            PortRegularPropertyGrid.CleanCommonProperties();
            PortGraphicPropertyGrid.CleanCommonProperties();

            // Both port grids are cleared first and then refilled. The checkbox states are applied
            // afterwards so the shared or per-port layout matches the new values.
            FillPropertiesValueToGrids(false, GridType.ePortRegularPropertyGrid);
            FillPropertiesValueToGrids(false, GridType.ePortGraphicPropertyGrid);
            UpdatePortGenericUI(AllPortGeneralPropertyCheckBox.IsChecked.Value);
            UpdatePortGraphicUI(AllPortSizePropertyCheckBox.IsChecked.Value);
            FillSamePortConnectionAndSizeGrid();
        }

        /// <summary>
        /// Returns false and leaves helpId unchanged when focus is in none of the mapped areas.
        /// </summary>
        public bool GetHelpHookupId(ref string helpId)
        {
            bool result = false;
            TabItem tabItem = PropertiesTabControl.SelectedItem as TabItem;
            if (tabItem == CESizePropTab)
            {
                // The geometry grid and the port graphic grid are tested before the tab-wide
                // check, so they take priority over the general size help topic.
                if (PnPVisualTreeHelper.FindFocusedElement(PartGeometryGrid) != null)
                {
                    result = true;
                    helpId = "CatalogEditorPartGeometry";
                }
                else if (PnPVisualTreeHelper.FindFocusedElement(PortGraphicPropertyGrid) != null)
                {
                    result = true;
                    helpId = "CatalogConnectionPorts";
                }
                else if (PnPVisualTreeHelper.FindFocusedElement(CESizePropTab) != null)
                {
                    result = true;
                    helpId = "CatalogEditorSizes";
                }
            }
            else if (tabItem == CEGeneralPropTab && PnPVisualTreeHelper.FindFocusedElement(PortRegularPropertyGrid) != null)
            {
                result = true;
                helpId = "CatalogConnectionPorts";
            }
            return result;
        }
        #endregion

        #region Public
        /// <summary>
        /// <para>Check if the PartFamily is valid.</para>
        /// Validation include:
        /// <list type="numbers">
        /// <item>No two parts in one family have the same property value</item>
        /// <item>All the parts has the same ports</item>
        /// </list>
        /// </summary>
        /// <param name="part">The part to be validated.</param>
        /// <returns>true if the PartFamily is valid, false otherwise.</returns>
        public bool IsValidPart(Part part)
        {
            string value = part[HelperUtils.Size].ToString();
            foreach (Part tmpPart in CurrentPartFamily.Parts)
            {
                if (tmpPart != part)
                {
                    if (tmpPart[HelperUtils.Size].ToString() == value)
                    {
                        return false;
                    }

                    foreach (Port port in part.Ports)
                    {
                        if (!Helper.IsValidPort(port))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public void SetDupCompBtnVisibility(bool bVisible)
        {
            this.Btn_DupComp.Visibility = bVisible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #endregion

        #region Event Handler
        private void PropertiesTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem tabItem = PropertiesTabControl.SelectedItem as TabItem;
            // The container is rebuilt on every tab change: the multi-select alert first, then the
            // active tab's save button. Only one save button is ever shown.
            SaveButtonContainer.Children.Clear();
            SaveButtonContainer.Children.Add(MultiSelectAlert);

            if (tabItem == CEGeneralPropTab)
            {
                TabDescriptionMsg.Content = Properties.Resources.IDS_GENERALPROPTAB_DESCRIPTION;
                // The valve mapping button is shown on the general tab and hidden, keeping its
                // layout space, on the size tab.
                ValveMappingButton.Visibility = Visibility.Visible;
                SaveButtonContainer.Children.Add(GeneralTabeSaveToCatalogBtn);
            }
            else if(tabItem == CESizePropTab)
            {
                TabDescriptionMsg.Content = Properties.Resources.IDS_SIZEPROPTAB_DESCRIPTION;
                ValveMappingButton.Visibility = Visibility.Hidden;
                SaveButtonContainer.Children.Add(SizeTabeSaveToCatalogBtn);
            }
        }

        private void ValveMappingButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a single-part selection sets m_CurrentPart, so the mapping dialog does nothing
            // during multi-select.
            if (m_CurrentPart == null)
            {
                return;
            }
            // The mapping window is keyed by the part's family long description.
            string key = m_CurrentPart[HelperUtils.PartFamilyLongDesc].ToString();
            try
            {
                ValveOperatorMappingWindow valveOperatorMappingWindow = new ValveOperatorMappingWindow(CatalogFile, key, m_CurrentPart);
                valveOperatorMappingWindow.Owner = m_SnCManager.MainWindow;
                valveOperatorMappingWindow.SnCManager = m_SnCManager;
                valveOperatorMappingWindow.ShowDialog();
            }
            catch(Exception ex)
            {
                // Any failure while building or showing the mapping window is shown to the user as
                // a message box instead of propagating.
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowBrowserWindows(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = Properties.Resources.IDS_CATALOG_PROPERTIES_BROWSER_FILTER;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog().Value)
            {
                // The chosen file is accepted only when a companion file with ".xml" appended to
                // its full name exists. Otherwise a conversion message is shown and nothing
                // changes.
                if (!File.Exists(openFileDialog.FileName + ".xml"))
                {
                    MessageBox.Show(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_CE_PLANT_CONVERT);
                    return;
                }
                string blockTableRecordFileFullPath = openFileDialog.FileName;
                int pordCount = m_CurrentPart.Ports.Count;
                // Valve actuators are matched case-insensitively and pass a port count of zero to
                // the block selection window. Other parts pass their real port count.
                if (String.Compare(m_CurrentPart.PartType, "ValveActuator", true) == 0)
                {
                    pordCount = 0;
                }
                SelectBlockDefinitionWindow selectBlockDefWindow = new SelectBlockDefinitionWindow(blockTableRecordFileFullPath, pordCount);
                
                selectBlockDefWindow.ShowInTaskbar = false;

                selectBlockDefWindow.Owner = m_SnCManager.MainWindow;
                selectBlockDefWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                if (selectBlockDefWindow.ShowDialog().Value)
                {
                    SizeGridViewItem item = SizeListView.SelectedItem as SizeGridViewItem;
                    if (item != null)
                    {
                        // The selected size counts as modified when it had no preview image
                        // before, or when the new preview path differs ignoring case. For example,
                        // "x.png" and "X.PNG" count as unchanged.
                        if (item.BlockInformation == null || string.IsNullOrEmpty(item.BlockInformation.PreviewImagePath))
                        {
                            item.IsModified = true;
                        }
                        else
                        {
                            item.IsModified = String.Compare(selectBlockDefWindow.BlockInfo.PreviewImagePath, item.BlockInformation.PreviewImagePath, true) != 0;
                        }

                        // A changed size also marks the whole family as modified, so the save and
                        // discard prompts will catch it.
                        if (item.IsModified && !CurrentPartFamilyWrapper.IsModified)
                        {
                            CurrentPartFamilyWrapper.IsModified = true;
                        }

                        // The new block information replaces the old one even when the preview
                        // path did not change.
                        item.Model = true;
                        item.BlockInformation = selectBlockDefWindow.BlockInfo;

                        // When the preview changed, the new preview path is copied to every size
                        // in the list that has block information, including the one just edited.
                        if (item.IsModified)
                        {
                            foreach (SizeGridViewItem eachitem in SizeListView.Items)
                            {
                                if (eachitem.BlockInformation != null)
                                {
                                    eachitem.BlockInformation.PreviewImagePath = selectBlockDefWindow.BlockInfo.PreviewImagePath;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
