/*
 * Builds the WPF content of the catalog properties control: it gathers size-parameter property
 * lists per part, fills the component size list box and the size list view, orders size entries,
 * and creates the editor control for each property. FillSizeParameterGrid picks parts according to
 * m_SizeListMultipleSelect and m_partFamilyMultiSelectType, collects their property lists through
 * FillSizeParameterPPP, hands them to PopulateGridOnPropertiesList, then trims unit suffixes from
 * the names. Both list-filling methods add all items first and call SortSize afterwards, so the
 * selection is set only after sorting. GetPropertyValueControlByPPP chooses a control by property
 * name, then by type, builds it through NewFrameworkElement, and attaches its event handlers after
 * the initial value is set.
 */
using Autodesk.ZenlaTro.ExtensionMethods;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnPCommonUIMgdCs;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Contract for the catalog properties user control for the spec's and catalogs editor
    /// </summary>
    public partial class CatalogProperties : UserControl
    {
        #region <Methods>

        /// <summary>
        /// Fill the part size non graphic PPP from deep schema proxy part
        /// </summary>
        private ArrayList FillSizeParameterPPP(Part part)
        {
            // Scans CurrentPartFamilyWrapperList for the first wrapper whose family owns the part
            // and returns that wrapper's geometry property list for the part; when no wrapper
            // contains it the method returns null, which the multi-family callers skip.
            foreach (PartFamilyWrapper partfamilyWrapper in CurrentPartFamilyWrapperList)
            {
                if (partfamilyWrapper.PartFamily.Parts.Contains(part))
                {
                    // The list is looked up by the part's guid, and this same list, possibly with
                    // renamed items, is what the method returns.
                    ArrayList partPortPropertyList = partfamilyWrapper.PartsNonGeneralProperties[part.PartGuid].Geometries.Values;
                    // The block name is read from the family's first part, so the actuator check
                    // applies to the whole family rather than to this part alone; a family with no
                    // parts skips the check.
                    if (partfamilyWrapper.Parts.Count > 0)
                    {
                        string blockName = partfamilyWrapper.Parts[0].Geometry.Name;
                        // Only block names containing CPVX get actuator parameter names; every
                        // occurrence of CPVX is removed to form the description passed to the
                        // merger.
                        if (blockName.Contains("CPVX")) 
                        {
                            string actuatorSceneDescription = blockName.Replace("CPVX", string.Empty);
                            List<string> propertyNames = new List<string>();
                            // Only PartPortProperty items contribute names, and they are collected
                            // in list order.
                            foreach (object obj in partPortPropertyList)
                            {
                                if (obj is PartPortProperty ppp)
                                {
                                    propertyNames.Add(ppp.Name);
                                }
                            }
                            // The merger receives the name list together with the actuator height
                            // and width resource strings and may change entries in that list; the
                            // changed names are copied back below.
                            ParameterMerger.GetInstance().RetrieveActuatorParamsForSCEditor(propertyNames, actuatorSceneDescription, Properties.Resources.IDS_ACTUATOR_HEIGHT, Properties.Resources.IDS_ACTUATOR_WIDTH);
                            // Names are written back by position, so the i-th name goes to the
                            // i-th item of partPortPropertyList; the positions line up when every
                            // item is a PartPortProperty.
                            for (int i = 0; i < propertyNames.Count; i++)
                            {
                                (partPortPropertyList[i] as PartPortProperty).Name = propertyNames[i]; // Update name inside PartPortPropertyList
                            }
                        }
                    }
                    // Returned whether or not the actuator renaming ran.
                    return partPortPropertyList;
                }
            }
            return null;
        }

        /// <summary>
        /// Populates the size parameter grid.
        /// </summary>
        private void FillSizeParameterGrid()
        {
            // If multiselect size entries is enabled, fill the size parameter grid based upon the current selection in the size list view.
            if (m_SizeListMultipleSelect)
            {
                // One property list per selected size entry; the whole collection is handed to
                // PopulateGridOnPropertiesList in one call.
                List<ArrayList> nonGeneralPropertiesList = new List<ArrayList>();

                // Populate the size parameter grid with PPPs retrieved from the non general properties for the current part family and the current part's guid
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                {
                    // In single-family mode each part in m_CurrentPartList is looked up by its
                    // guid, and each result is added without the null check used in the
                    // multi-family branch.
                    foreach (Part part in m_CurrentPartList)
                    {
                        nonGeneralPropertiesList.Add(FillSizeParameterPPP(part.PartGuid));
                    }
                    // This branch passes false where the multi-family branches pass bAllVaries.
                    PopulateGridOnPropertiesList(nonGeneralPropertiesList, false, GridType.eSizeParameterGrid, false,true);
                }
                else   // If multiple types of part families are selected
                {
                    // From all families, get the size parameters by matching with them with selected component size
                    // since we only need parameters from one family per component size
                    foreach (Part part in m_CurrentPartList)
                    {
                        // A null result means no wrapper owns the part; such parts are skipped so
                        // the grid only receives lists that were found.
                        ArrayList nonGeneralPropList = FillSizeParameterPPP(part);
                        if (nonGeneralPropList != null)
                        {
                            nonGeneralPropertiesList.Add(nonGeneralPropList);
                        }
                    }

                    PopulateGridOnPropertiesList(nonGeneralPropertiesList, false, GridType.eSizeParameterGrid, bAllVaries, true);
                }

                // Remove the unit from the size parameter name.
                foreach (ArrayList nonGeneralPropList in nonGeneralPropertiesList)
                {
                    // The renaming runs after PopulateGridOnPropertiesList has been called, over
                    // the same property objects that were given to it.
                    for (int i = 0; i < nonGeneralPropList.Count; i++)
                    {
                        PartPortProperty ppp = nonGeneralPropList[i] as PartPortProperty;
                        // Drops a trailing unit in parentheses together with the one character
                        // before it: in 'Length (mm)' the '(' is at 7, and Substring(0, 6) gives
                        // 'Length'. A name without '(' or starting with it is left unchanged.
                        int index = ppp.Name.IndexOf('(');
                        if (index > 0)
                        {
                            ppp.Name = ppp.Name.Substring(0, index - 1);
                        }
                    }
                }
            }
            else   // Multiselect of part size entries is disabled, so just populate the size parameter list using the current part displayed in the part grid.
            {
                // Populate the size parameter grid with PPPs retrieved from the non general properties for the current part family and the current part's guid
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                {
                    // Only the part shown in the part grid contributes, and its single list is
                    // passed directly instead of a list of lists.
                    ArrayList nonGeneralPropList = FillSizeParameterPPP(m_CurrentPart.PartGuid);
                    PopulateGridOnPropertiesList(nonGeneralPropList, false, GridType.eSizeParameterGrid);

                    // Remove the unit from the size parameter name.
                    for (int i = 0; i < nonGeneralPropList.Count; i++)
                    {
                        PartPortProperty ppp = nonGeneralPropList[i] as PartPortProperty;
                        // Same unit trimming as the multi-select path: the '(' and the character
                        // before it are removed when '(' is not the first character.
                        int index = ppp.Name.IndexOf('(');
                        if (index > 0)
                        {
                            ppp.Name = ppp.Name.Substring(0, index - 1);
                        }
                    }
                }
                // From all families, get the size parameters by matching with them with selected component size
                // since we only need parameters from one family per component size
                else if(m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
                {
                    List<ArrayList> nonGeneralPropertiesList = new List<ArrayList>();

                    // Same-class, same-script families: one list per part that some wrapper owns,
                    // passed with bAllVaries and a final true.
                    foreach (Part part in m_CurrentPartList)
                    {
                        ArrayList nonGeneralPropList = FillSizeParameterPPP(part);
                        if (nonGeneralPropList != null)
                        {
                            nonGeneralPropertiesList.Add(nonGeneralPropList);
                        }
                    }

                    // The grid is populated before the unit suffixes are trimmed from these names.
                    PopulateGridOnPropertiesList(nonGeneralPropertiesList, false, GridType.eSizeParameterGrid, bAllVaries, true);


                    foreach (ArrayList nonGeneralPropList in nonGeneralPropertiesList)
                    {
                        // Remove the unit from the size parameter name.
                        for (int i = 0; i < nonGeneralPropList.Count; i++)
                        {
                            PartPortProperty ppp = nonGeneralPropList[i] as PartPortProperty;
                            int index = ppp.Name.IndexOf('(');
                            if (index > 0)
                            {
                                ppp.Name = ppp.Name.Substring(0, index - 1);
                            }
                        }
                    }
                }
                else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassDifScript)
                {
                    List<ArrayList> nonGeneralPropertiesList = new List<ArrayList>();

                    foreach (Part part in m_CurrentPartList)
                    {
                        // Same collection as the same-script branch; only the last argument to
                        // PopulateGridOnPropertiesList differs.
                        ArrayList nonGeneralPropList = FillSizeParameterPPP(part);
                        if (nonGeneralPropList != null)
                        {
                            nonGeneralPropertiesList.Add(nonGeneralPropList);
                        }
                    }

                    // Passes false as the last argument where the same-script branch passes true.
                    PopulateGridOnPropertiesList(nonGeneralPropertiesList, false, GridType.eSizeParameterGrid, bAllVaries, false);


                    foreach (ArrayList nonGeneralPropList in nonGeneralPropertiesList)
                    {
                        // Remove the unit from the size parameter name.
                        for (int i = 0; i < nonGeneralPropList.Count; i++)
                        {
                            PartPortProperty ppp = nonGeneralPropList[i] as PartPortProperty;
                            int index = ppp.Name.IndexOf('(');
                            if (index > 0)
                            {
                                ppp.Name = ppp.Name.Substring(0, index - 1);
                            }
                        }
                    }
                }
                else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eDifClassDifScript)
                {
                    List<ArrayList> nonGeneralPropertiesList = new List<ArrayList>();

                    foreach (Part part in m_CurrentPartList)
                    {
                        ArrayList nonGeneralPropList = FillSizeParameterPPP(part);
                        if (nonGeneralPropList != null)
                        {
                            nonGeneralPropertiesList.Add(nonGeneralPropList);
                        }
                        // The loop stops as soon as one list has been collected, so only the first
                        // part that a wrapper owns supplies parameters; earlier parts that no
                        // wrapper owns are skipped.
                        if (nonGeneralPropertiesList.Count == 1)
                        {
                            break;
                        }
                    }

                    // All-varies is forced to true here, and no unit trimming follows, so these
                    // names keep any parenthesised unit.
                    PopulateGridOnPropertiesList(nonGeneralPropertiesList, false, GridType.eSizeParameterGrid, true, false);
                }
            }
        }

        /// <summary>
        /// Fill the component size item in the list view
        /// </summary>
        private void FillinComponentSizeListBox()
        {
            // The table only stages rows before they are copied into the list box; the final order
            // comes from SortSize, not from the table.
            DataTable SortedTable = new DataTable();


            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
            {
                // In single-family mode the 'part_guid' column holds each part's nominal diameter
                // as a double; only the second column is read later.
                SortedTable.Columns.Add("part_guid", typeof(double));
                SortedTable.Columns.Add("Sizelistitems", typeof(SizeListItem));

                foreach (Part p in m_CurrentPartFamily.Parts)
                {
                    // The explicit cast requires the nominal diameter value to unbox as a double.
                    double size = (double)p.NominalDiameter.Value;

                    // Each item carries the wrapper's size text for display and the part's guid.
                    SizeListItem sizelistitem = new SizeListItem(CurrentPartFamilyWrapper.GetPartSize(p.PartGuid).ToString(), p.PartGuid);
                    SortedTable.Rows.Add(new object[] { size, sizelistitem });
                }
            }
            else
            {
                // With several families the first column holds the size string, one row per
                // distinct size.
                SortedTable.Columns.Add("part_guid", typeof(string));
                SortedTable.Columns.Add("Sizelistitems", typeof(SizeListItem));

                // Maps each distinct size string to one list item whose SizeDic records, per
                // family, the guid of the part with that size.
                Dictionary<string, SizeListItem> combineSize = new Dictionary<string, SizeListItem>();

                Dictionary<PartFamily, string> KeyValue = new Dictionary<PartFamily, string>();
                
                foreach(PartFamilyWrapper familyWrapper in CurrentPartFamilyWrapperList)
                {
                    // Every family starts as IDS_UNDEFINED, so a size missing from some family
                    // still has an entry for it; Dictionary.Add throws if two wrappers share one
                    // PartFamily.
                    KeyValue.Add(familyWrapper.PartFamily, Properties.Resources.IDS_UNDEFINED);
                }

                foreach (PartFamilyWrapper familyWrapper in CurrentPartFamilyWrapperList)
                {
                    foreach (Part p in familyWrapper.Parts)
                    {
                        string size = familyWrapper.GetPartSize(p.PartGuid).ToString();

                        if (!combineSize.Keys.Contains(size))
                        {
                            // Each new size gets its own copy of the template, so filling it in
                            // does not change the template or other sizes. Example: families A and
                            // B with size '2' only in A give {A: that part's guid, B:
                            // IDS_UNDEFINED}.
                            Dictionary<PartFamily, string> dicValueTemp = new Dictionary<PartFamily, string>(KeyValue);

                            dicValueTemp[familyWrapper.PartFamily] = p.PartGuid;

                            SizeListItem sizeListItem = new SizeListItem(size, dicValueTemp);
                            combineSize.Add(size, sizeListItem);
                        }
                        else
                        {
                            // A size already seen fills in this family's guid; if one family has
                            // two parts with the same size text, the later part's guid replaces
                            // the earlier one.
                            combineSize[size].SizeDic[familyWrapper.PartFamily] = p.PartGuid;
                        }
                    }
                }

                foreach(string s in combineSize.Keys)
                {
                    SortedTable.Rows.Add(new object[] { s,combineSize[s]});
                }
            }
            
            if (SortedTable != null)
            {
                foreach (DataRow row in SortedTable.Rows)
                {
                    // Only the SizeListItem column is shown in the list box.
                    this.ComponentSizeListBox.Items.Add(row[1] as SizeListItem);

                }
            }

            //Sort list of size according to its double value
            SortSize(this.ComponentSizeListBox.Items);

            // The first item after sorting becomes the selection; an empty list leaves nothing
            // selected.
            if (this.ComponentSizeListBox.Items.Count > 0)
            {
                this.ComponentSizeListBox.SelectedIndex = 0;
            }

            // When the selected families differ in script, the size list is still filled but the
            // user cannot change its selection.
            if(m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassDifScript || m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eDifClassDifScript)
            {
                ComponentSizeListBox.IsEnabled = false;
            }
            else
            {
                ComponentSizeListBox.IsEnabled = true;
            }

        }

        /// <summary>
        /// Fill the component size item in the sizelistview
        /// </summary>
        private void FillinSizeListView()
        {
            PartCollection partcollection = m_CurrentPartFamily.Parts;
            // defaultIndex stays -1, and nothing is selected, when no part in the family matches
            // m_CurrentPart.
            int defaultIndex = -1;
            object defaultItem = null;
            
                    foreach (Part part in partcollection)
                    {
                        // Null entries in the collection are skipped.
                        if (part == null)
                            continue;

                        string size = CurrentPartFamilyWrapper.GetPartSize(part.PartGuid);

                        string partguid = Convert.ToString(part.PartGuid);

                        BlockInfo blkInfo = null;
                        bool bshow = false;

                        // Block info, and with it the preview flag, is only given to parts of a
                        // family that was not newly created; new families get null block info and
                        // bshow false.
                        if (!m_CurrentPartFamily.IsNewCreated)
                        {
                            blkInfo = new BlockInfo()
                            {
                                BlockName = partguid,
                                PreviewImagePath = m_CurrentPartFamily.BlockFamilyPreviewImagePath,
                                DWGPath = m_CurrentPartFamily.BlockFamilyDWGPath
                            };
                            bshow = true;
                        }
                        // Pipe families never show the preview, even when block info was built.
                        if (CurrentPartFamilyWrapper.IsPipe)
                        {
                            bshow = false;
                        }

                        var item = CreateSizeGridViewItem(size, bshow, partguid, blkInfo);

                        this.SizeListView.Items.Add(item);


                        // The item is kept so its index can be found after SortSize runs.
                        if (partguid == m_CurrentPart.PartGuid)
                        {
                            defaultItem = item;
                        }
                    }


            // SortSize moves items, so the index of the default item is looked up only after
            // sorting.
            if (this.SizeListView.Items.Count != 0)
            {
                SortSize(this.SizeListView.Items);
                if (defaultItem != null)
                {
                    defaultIndex = this.SizeListView.Items.IndexOf(defaultItem);
                }
            }


            if (defaultIndex > -1)
            {
                this.SizeListView.SelectedIndex = defaultIndex;
            }
        }

        /// <summary>
        /// Sort size item 
        /// </summary>
        /// <param name="itemCollection"></param>
        private void SortSize(ItemCollection itemCollection)
        {
            // Sort List of size. If value cant convert to double, put the value ath the last index.
            for (int i = 0; i < itemCollection.Count - 1; i++)
            {
                // Bubble sort in place: after pass i the last i+1 positions are settled, and a
                // neighbouring pair is swapped only when SizeExpressionCompare on their text
                // returns exactly 1; any other result leaves the pair as it is.
                for (int j = 0; j < (itemCollection.Count - 1 - i); j++)
                {
                    try
                    {
                        if (HelperUtils.SizeExpressionCompare(itemCollection[j].ToString(), itemCollection[j + 1].ToString()) == 1)
                        {
                            object temp = itemCollection[j + 1];
                            itemCollection[j + 1] = itemCollection[j];
                            itemCollection[j] = temp;
                        }
                    }
                    catch (Exception)
                    {
                        //Put undefined to last
                        if (string.Compare(itemCollection[j].ToString(), "undefined", true) == 0)
                        {
                            // If the comparison throws, the pair is swapped only when the left
                            // item's text is 'undefined' in any case, so it moves one step right;
                            // e.g. ['undefined', '2'] becomes ['2', 'undefined'] when that
                            // comparison throws. A throw with other text leaves the pair
                            // unchanged.
                            object temp = itemCollection[j + 1];
                            itemCollection[j + 1] = itemCollection[j];
                            itemCollection[j] = temp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If Same Port Length and same size, then we combine Port Arrow GroupBox and Property combobox
        /// </summary>
        private void FillSamePortConnectionAndSizeGrid()
        {
            // Adds the shared connection grids to the general and size tab foot panels; a WPF
            // element can have only one parent, so calling this again without removing them first
            // throws.
            this.GeneralTabConnectPortFoot.Children.Add(GeneralTabConnectionPortConnectionSameGrid);
            this.SizeTabConnectPortFoot.Children.Add(SizeTabConnectionPortSizeSameGrid);
        }

        /// <summary>
        /// select element type to create
        /// </summary>
        /// <param name="partPortProperty"></param>
        private FrameworkElement GetPropertyValueControlByPPP(Grid containerGrid, PartPortProperty PPP, GridType enumGridType)
        {
            // Name checks come before the type check, so a bool property with one of the special
            // names still gets its name-specific control; anything unmatched falls through to the
            // general text box branch.
            FrameworkElement fElement = null;

            if (PPP.Name == HelperUtils.NominalUnit)
            {
                // Non-editable combo with only mm and in; a stored value other than those leaves
                // nothing selected.
                ComboBox CBx = this.NewFrameworkElement(ControlType.ComboBox, PPP, 5) as ComboBox;
                CBx.Items.Add(Units.mm);
                CBx.Items.Add(Units.@in);

                string propertyValue = PPP.PropertyValue.SafeToString();
                // Matching ignores case, so 'MM' selects mm.
                if (string.Compare(propertyValue, "mm", true) == 0)
                {
                    CBx.SelectedIndex = 0;
                }
                else if (string.Compare(propertyValue, "in", true) == 0)
                {
                    CBx.SelectedIndex = 1;
                }
                // The handler is attached after the initial selection, so setting SelectedIndex
                // above does not run CBx_SelectionChanged; the other combos follow the same order.
                CBx.SelectionChanged += new SelectionChangedEventHandler(CBx_SelectionChanged);

                if (PPP.IsReadOnly)
                {
                    CBx.IsEnabled = false;
                }

                fElement = CBx;
            }
            else if (PPP.Name == HelperUtils.NominalDiameter || PPP.Name == HelperUtils.OuterDiameter)
            {
                TextBox TBx = this.NewFrameworkElement(ControlType.TextBox, PPP, 5) as TextBox;
                // Validation styling is applied only when the application defines the
                // TextBoxRequiredField resource; without it PPP.Type is left unchanged too.
                if (Application.Current.Resources.Contains("TextBoxRequiredField"))
                {
                    TBx.Style = (Style)Application.Current.Resources["TextBoxRequiredField"];
                    RequiredModifier.SetFieldType(TBx, typeof(double));
                    // Required in every case except the outer diameter of a BoltSet part; a
                    // BoltSet's nominal diameter is still required.
                    if (string.Compare(m_CurrentPart.PartType, "BoltSet", true) != 0 || PPP.Name != HelperUtils.OuterDiameter)
                    {
                        RequiredModifier.SetIsRequired(TBx, true);
                    }
                    RequiredModifier.SetRequiredFieldMessage(TBx, Properties.Resources.IDS_VALUE_CANNOT_BE_CONVERTED_TO_TARGET_TYPE);
                    // This writes to the PartPortProperty itself, not only to the control.
                    PPP.Type = typeof(double);
                }

                // Diameters are shown through GlobalizationService formatting rather than plain
                // ToString.
                TBx.Text = GlobalizationService.Format(PPP.PropertyValue);

                TBx.GotFocus += TBx_GotFocus;
                // Diameter boxes use NDPropertyTB_LostFocus instead of the PropertyTB_LostFocus
                // handler used by the general text box branch.
                TBx.LostFocus += new RoutedEventHandler(NDPropertyTB_LostFocus);
                TBx.KeyDown += new KeyEventHandler(CatalogProperties_KeyDown);
                RecordCatalogPropertiesText(TBx, PPP, enumGridType);

                fElement = TBx;
            }
            else if (PPP.Name == HelperUtils.EndType)
            {
                // Passing true makes the combo editable, so end types outside EndTypeList can
                // still be typed.
                ComboBox CBx = this.NewFrameworkElement(ControlType.ComboBox, PPP, 5, true) as ComboBox;
                CBx.GotFocus += new RoutedEventHandler(CBx_GotFocus);
                CBx.ItemsSource = PropertiesLists.EndTypeList;

                if (PPP.PropertyValue != null)
                {
                    String propertyValue = PPP.PropertyValue.SafeToString();
                    // The uppercase form is looked up in the list, but the original text is what
                    // gets selected.
                    if (PropertiesLists.EndTypeList.Contains(propertyValue.ToUpper()))
                    {
                        CBx.SelectedItem = propertyValue;
                    }
                    else //Though EndTypeList is a list of intellisense,the types of endType may be defined by users less than the EndTypeList,if so,endtype shoud be set direclty.
                    {
                        CBx.Text = propertyValue;
                    }
                }

                CBx.SelectionChanged += new SelectionChangedEventHandler(CBx_SelectionChanged);

                if (PPP.IsReadOnly)
                {
                    CBx.IsEnabled = false;
                }

                fElement = CBx;
            }
            else if (PPP.Name == HelperUtils.Facing)
            {

                // Facing follows the end type pattern, with an editable combo and a Text fallback,
                // but it is not disabled for read-only properties.
                ComboBox CBx = this.NewFrameworkElement(ControlType.ComboBox, PPP, 5, true) as ComboBox;
                CBx.GotFocus += new RoutedEventHandler(CBx_GotFocus);
                CBx.ItemsSource = PropertiesLists.FacingList;

                if (PPP.PropertyValue != null)
                {
                    String propertyValue = PPP.PropertyValue.SafeToString();
                    if (PropertiesLists.FacingList.Contains(propertyValue.ToUpper()))
                    {
                        CBx.SelectedItem = propertyValue;
                    }
                    else
                    {
                        CBx.Text = propertyValue;
                    }
                }

                CBx.SelectionChanged += new SelectionChangedEventHandler(CBx_SelectionChanged);

                fElement = CBx;
            }
            else if (PPP.Name == HelperUtils.WeightUnit)
            {
                // Editable weight unit combo; a stored value not in WeightUnitList is not shown,
                // since no Text fallback is set here.
                ComboBox CBx = this.NewFrameworkElement(ControlType.ComboBox, PPP, 5, true) as ComboBox;
                CBx.ItemsSource = PropertiesLists.WeightUnitList;

                if (PPP.PropertyValue != null)
                {
                    String propertyValue = PPP.PropertyValue.SafeToString();
                    if (PropertiesLists.WeightUnitList.Contains(propertyValue.ToUpper()))
                    {
                        CBx.SelectedItem = propertyValue;
                    }
                }

                CBx.SelectionChanged += new SelectionChangedEventHandler(CBx_SelectionChanged);

                fElement = CBx;
            }
            else if (PPP.Name == HelperUtils.LinearWeightUnit)
            {
                // Linear weight unit uses a non-editable combo, so only values from
                // LinearWeightUnitList can be picked.
                ComboBox CBx = this.NewFrameworkElement(ControlType.ComboBox, PPP, 5) as ComboBox;
                CBx.ItemsSource = PropertiesLists.LinearWeightUnitList;

                if (PPP.PropertyValue != null)
                {
                    String propertyValue = PPP.PropertyValue.SafeToString();
                    if (PropertiesLists.LinearWeightUnitList.Contains(propertyValue.ToUpper()))
                    {
                        CBx.SelectedItem = propertyValue;
                    }
                }

                CBx.SelectionChanged += new SelectionChangedEventHandler(CBx_SelectionChanged);

                fElement = CBx;
            }
            else if (PPP.Type == typeof(bool))
            {
                // True is index 0 and False index 1, matching the order the items are added.
                ComboBox CBx = this.NewFrameworkElement(ControlType.ComboBox, PPP, 5) as ComboBox;
                CBx.Items.Add(bool.TrueString);
                CBx.Items.Add(bool.FalseString);

                if (PPP.PropertyValue != null && !string.IsNullOrEmpty(PPP.PropertyValue.SafeToString()))
                {
                    // bool.Parse accepts only 'true' or 'false' text in any case; other text
                    // throws FormatException.
                    if (bool.Parse(PPP.PropertyValue.SafeToString()))
                    {
                        CBx.SelectedIndex = 0;
                    }
                    else
                    {
                        CBx.SelectedIndex = 1;
                    }
                }
                else
                {
                    // A null or empty value is shown as False.
                    CBx.SelectedIndex = 1;
                }

                CBx.SelectionChanged += new SelectionChangedEventHandler(CBx_SelectionChanged);

                if (PPP.IsReadOnly)
                {
                    CBx.IsEnabled = false;
                }

                fElement = CBx;
            }
            else
            {
                TextBox TBx = this.NewFrameworkElement(ControlType.TextBox, PPP, 5) as TextBox;
                if (Application.Current.Resources.Contains("TextBoxRequiredField"))
                {
                    TBx.Style = (Style)Application.Current.Resources["TextBoxRequiredField"];
                    // In the size parameter grid every value is treated as a required double and
                    // PPP.Type is overwritten; other grids validate against the property's
                    // existing Type without making it required.
                    if (enumGridType == GridType.eSizeParameterGrid)
                    {
                        RequiredModifier.SetFieldType(TBx, typeof(double));
                        RequiredModifier.SetIsRequired(TBx, true);
                        PPP.Type = typeof(double);
                    }
                    else
                    {
                        RequiredModifier.SetFieldType(TBx, PPP.Type);
                    }
                    RequiredModifier.SetRequiredFieldMessage(TBx, Properties.Resources.IDS_VALUE_CANNOT_BE_CONVERTED_TO_TARGET_TYPE);
                }

                // Checked after the possible override above, so size parameters are formatted as
                // doubles whenever the style resource exists; other types use ToString, with null
                // shown as empty.
                if (PPP.Type == typeof(System.Double))
                {
                    TBx.Text = GlobalizationService.Format(PPP.PropertyValue);
                }
                else
                {
                    TBx.Text = (PPP.PropertyValue == null) ? string.Empty : PPP.PropertyValue.ToString();
                }

                // Actuator height or width properties get fixed control names from HelperUtils;
                // the match is by substring, and height is checked first.
                if (PPP.Name.Contains(Properties.Resources.IDS_ACTUATOR_HEIGHT))
                {
                    TBx.Name = HelperUtils.ActuatorHeight;
                }
                else if (PPP.Name.Contains(Properties.Resources.IDS_ACTUATOR_WIDTH))
                {
                    TBx.Name = HelperUtils.ActuatorWidth;
                }

                TBx.GotFocus += TBx_GotFocus;
                TBx.LostFocus += new RoutedEventHandler(PropertyTB_LostFocus);
                TBx.KeyDown += new KeyEventHandler(CatalogProperties_KeyDown);
                RecordCatalogPropertiesText(TBx, PPP, enumGridType);

                // Read-only properties get a disabled box that still shows the value.
                if (PPP.IsReadOnly)
                {
                    TBx.IsEnabled = false;
                }

                fElement = TBx;

                // In the two port grids the port name box is passed to CreatePortFirstItem with
                // that tab's arrow group, and its result replaces the text box as the returned
                // element.
                if (enumGridType == GridType.ePortRegularPropertyGrid)
                {
                    if (PPP.Name == HelperUtils.PortName)
                    {
                        fElement = CreatePortFirstItem(containerGrid, PPP, fElement, GeneralPropertiesTabPortArrows);
                    }
                }
                else if (enumGridType == GridType.ePortGraphicPropertyGrid)
                {
                    if (PPP.Name == HelperUtils.PortName)
                    {
                        fElement = CreatePortFirstItem(containerGrid, PPP, fElement, SizePropertiesTabPortArrows);
                    }
                }               
            }

            return fElement;
        }

        /// <summary>
        /// help methods to construct ui item in grid
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="margin"></param>
        /// <returns></returns>
        private FrameworkElement NewFrameworkElement(ControlType controltype, PartPortProperty PPP, int verticalMargin, bool defaultValue = false)
        {
            // defaultValue is used only for combo boxes, as their IsEditable flag; any other
            // control type returns null.
            switch (controltype)
            {
                case ControlType.ComboBox:
                    return this.NewComboBoxElement(PPP, verticalMargin, defaultValue);
                case ControlType.TextBox:
                    return this.NewTextBoxElement(PPP, verticalMargin);                
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates the textbox element for the catalog properties grids
        /// </summary>
        private FrameworkElement NewTextBoxElement(PartPortProperty PPP, int margin)
        {
            // TextBox element
            
            TextBox tb = new TextBox();
            // The same margin is applied to all four sides; every call in this code passes 5.
            tb.Margin = new Thickness(margin);            
            tb.TextWrapping = TextWrapping.Wrap;
            // Tag holds the PartPortProperty, linking the control to the property it edits.
            tb.Tag = PPP;

            return tb;
        }

        /// <summary>
        /// Creates the combobox element for the catalog properties grids
        /// </summary>
        private FrameworkElement NewComboBoxElement(PartPortProperty PPP, int margin, bool IsEditable = false)
        {
            // ComboBox element       
            ComboBox cb = new ComboBox();
            cb.Margin = new Thickness(margin);
            // Same Tag link as the text box; IsEditable defaults to false, giving a pick-only
            // list.
            cb.Tag = PPP;
            cb.IsEditable = IsEditable;

            return cb;
        }
        #endregion 
    }
}
