/*
 * Keeps the catalog properties control in step with user actions: size-list selection handlers set
 * m_CurrentPart or m_CurrentPartList and then call RefreshPartSizeTab, which clears and refills
 * the size grids and recomputes the actuator check state. Combo box and text box handlers read the
 * PartPortProperty stored in each editor's Tag, write changed values back through
 * UpdatePartPortProperties, and flag the affected part family wrappers as modified. The preview
 * methods dispose the old bitmaps, fetch new ones for the current part and push them into the
 * inline images and the large preview dialog. The branches throughout depend on
 * m_partFamilyMultiSelectType, m_SizeListMultipleSelect and domain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System.Resources;
using System.ComponentModel;
using System.Data;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.ExtensionMethods;
using System.Linq; //IEnumerable<>extension method
using Properties_Resources = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Catalog properties Control
    /// </summary>
    public partial class CatalogProperties : UserControl
    {
        /// <summary>
        /// Replaces the single ContentIsoSymbolDefinition value with a compound property that has
        /// two child rows, TYPE and SKEY. The children are filled by parsing the stored text as
        /// comma-separated name=value pairs. For example, "TYPE=A,SKEY=B" gives TYPE "A" and SKEY
        /// "B". A pair without exactly one '=' is skipped, and names other than TYPE and SKEY are
        /// ignored.
        /// </summary>
        private void HandleCompoundProperties(System.Collections.ArrayList Properties)
        {
            ArrayList listToRemove = new ArrayList();
            // The children are collected here and appended after the loop, because adding to an
            // ArrayList while it is being enumerated makes the enumerator throw.
            ArrayList listToAdd = new ArrayList();

            foreach (var obj in Properties)
            {
                PartPortProperty partPortProperty = obj as PartPortProperty;
                if (partPortProperty != null)
                {
                    if (partPortProperty.Name == "ContentIsoSymbolDefinition")
                    {
                        CompoundPartPortProperty isoType = new CompoundPartPortProperty(partPortProperty);

                        // Each child is registered with the compound parent before its name and
                        // value are set. Both start empty, so a missing pair leaves an empty value
                        // rather than a stale one.
                        ChildPartPortProperty isoSubType1 = new ChildPartPortProperty(partPortProperty);
                        isoType.addSubProperty(isoSubType1);
                        isoSubType1.Name = "TYPE";
                        isoSubType1.DisplayName = Properties_Resources.IDS_PROPERTY_ISO_TYPE_DISPLAY_NAME;
                        isoSubType1.PropertyValue = string.Empty;
                        listToAdd.Add(isoSubType1);

                        ChildPartPortProperty isoSubType2 = new ChildPartPortProperty(partPortProperty);
                        isoType.addSubProperty(isoSubType2);
                        isoSubType2.Name = "SKEY";
                        isoSubType2.DisplayName = Properties_Resources.IDS_PROPERTY_ISO_SKEY_DISPLAY_NAME;
                        isoSubType2.PropertyValue = string.Empty;
                        listToAdd.Add(isoSubType2);

                        listToRemove.Add(obj);

                        // SafeToString is used so that a missing value splits into one empty piece
                        // instead of failing. An empty piece has no '=' and is skipped.
                        string arrayAsStr = partPortProperty.PropertyValue.SafeToString();
                        string[] strArray = arrayAsStr.Split(new char[] { ',' });
                        for (int i = 0; i < strArray.Length; i++)
                        {
                            string[] pair = strArray[i].Split(new char[] { '=' });
                            if (pair.Length == 2)
                            {
                                if (pair[0] == "TYPE")
                                {
                                    isoSubType1.PropertyValue = pair[1];
                                }
                                else if (pair[0] == "SKEY")
                                {
                                    isoSubType2.PropertyValue = pair[1];
                                }
                            }
                        }
                    }
                }
            }

            foreach (var obj in listToAdd)
            {
                Properties.Add(obj);
            }
        }

        /// <summary>
        /// Rebuilds the general tab. Both grids are cleared first so that
        /// FillPropertiesValueToGrids starts from empty grids and does not append to the rows
        /// already shown.
        /// </summary>
        public void RefreshComponentGeneralPropertyTab()
        {
            ComponentRegularPropertyGrid.CleanCommonProperties();
            PortRegularPropertyGrid.CleanCommonProperties();

            GeneralPropertiesTabPortArrows.IsEnabled = true;
            SizePropertiesTabPortArrows.IsEnabled = true;

            FillPropertiesValueToGrids(false, GridType.eComponentRegularPropertyGrid);
            FillPropertiesValueToGrids(false, GridType.ePortRegularPropertyGrid);
        }
        /// <summary>
        /// Rebuilds the size tab for the current selection. It always clears the grids, the
        /// actuator height and width strings, the actuator panel and CatalogPropertiesTextBoxes,
        /// even when nothing is selected, so an empty selection leaves a blank tab rather than
        /// stale values. The three grids are refilled only after that.
        /// </summary>
        public void RefreshPartSizeTab()
        {
            PortGraphicPropertyGrid.CleanCommonProperties();
            ComponentSizePropertyGrid.CleanCommonProperties();
            PartGeometryGrid.CleanCommonProperties();

            m_current_actuator_height = string.Empty;
            m_current_actuator_width = string.Empty;

            m_param_actuator_height = string.Empty;
            m_param_actuator_width = string.Empty;

            // The Grid children are emptied before the panel itself is cleared, so their inner
            // controls are detached from those grids as well.
            foreach (object obj in ActuatorHeightAndWidthPanel.Children)
            {
                if (obj is Grid)
                {
                    (obj as Grid).Children.Clear();
                }
            }
            ActuatorHeightAndWidthPanel.Children.Clear();

            CatalogPropertiesTextBoxes.Clear();
            SetPortPropertiesVisibility();

            // Stops after clearing when there is no part or part list, or when the size list for
            // the current domain has no items, so nothing is filled from an empty source.
            if ((m_CurrentPart == null && m_CurrentPartList == null) || (domain == FamilyType.eP3dParametric && ComponentSizeListBox.Items.Count == 0) || (domain == FamilyType.eP3dBlock && SizeListView.Items.Count == 0))
            {
                return;
            }

            FillPropertiesValueToGrids(false, GridType.ePortGraphicPropertyGrid);
            FillPropertiesValueToGrids(false, GridType.eComponentSizePropertyGrid);
            FillPropertiesValueToGrids(false, GridType.eSizeParameterGrid);

            // With several sizes of one family selected, the checked flag in column 5 of each
            // actuator_table row is set to true when the values in columns 1 and 3 differ or the
            // values in columns 2 and 4 differ. For example, 10/10 and 5/6 give true, while 10/10
            // and 5/5 give false.
            if (m_SizeListMultipleSelect && m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
            {
                foreach (DataRow row in actuator_table.Rows)
                {
                    row[5] = !(row[1].ToString() == row[3].ToString() && row[2].ToString() == row[4].ToString());
                }
            }
            else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
            {
                // A single selection keeps its checked state in m_ActuatorCheckedByPartGuid, keyed by part guid.
                // ParamSizeListView_SelectChanged reads it back as ActuatorEnable.
                bool is_checked = !(m_param_actuator_height == m_current_actuator_height && m_param_actuator_width == m_current_actuator_width);
                if (m_ActuatorCheckedByPartGuid.ContainsKey(m_CurrentPart.PartGuid))
                {
                    m_ActuatorCheckedByPartGuid[m_CurrentPart.PartGuid] = is_checked;
                }
                else
                {
                    m_ActuatorCheckedByPartGuid.Add(m_CurrentPart.PartGuid, is_checked);
                }
            }

            // The port UI is updated last, after the grids have been filled, using the current
            // state of the all-ports check boxes.
            UpdatePortGenericUI(AllPortGeneralPropertyCheckBox.IsChecked.Value);
            UpdatePortGraphicUI(AllPortSizePropertyCheckBox.IsChecked.Value);

        }

        #region ComboBox
        /// <summary>
        /// An editable ComboBox edits through its PART_EditableTextBox. The ComboBox's Tag is
        /// copied to that inner text box so that PropertyTB_LostFocus and UpdateTextBoxValue can
        /// find the PartPortProperty. The handler is removed before it is added, so repeated focus
        /// attaches it only once.
        /// </summary>
        private void CBx_GotFocus(object sender, RoutedEventArgs e)
        {
            ComboBox CBx = sender as ComboBox;
            TextBox tb = CBx.Template.FindName("PART_EditableTextBox", CBx) as TextBox;
            if (tb != null)
            {
                tb.Tag = CBx.Tag;
                tb.LostFocus -= PropertyTB_LostFocus;
                tb.LostFocus += PropertyTB_LostFocus;
            }
        }

        /// <summary>
        /// Works out the text to store for the selected item and writes it back only when it
        /// differs from the property's current value. An unchanged value returns before any family
        /// is flagged as modified.
        /// </summary>
        private void CBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox CBx = sender as ComboBox;

            if (CBx == null)
            {
                return;
            }

            if (CBx.Tag == null)
            {
                return;
            }

            PartPortProperty PropInfo = CBx.Tag as PartPortProperty;
            if (PropInfo == null)
            {
                return;
            }

            string strValue = string.Empty;
            // For the nominal unit, Units.Millimeter maps to "mm" and Units.Inch maps to "in". Any
            // other unit, or no selection, leaves strValue empty.
            if (PropInfo.Name == HelperUtils.NominalUnit)
            {
                Units? unit = CBx.SelectedItem as Units?;
                if (unit != null)
                {
                    if (unit == Units.Millimeter)
                    {
                        strValue = "mm";
                    }
                    else if (unit == Units.Inch)
                    {
                        strValue = "in";
                    }
                }
            }
            else if (PropInfo.Name == HelperUtils.WeightUnit)
            {
                ComboBox cBx = FindComboBox(HelperUtils.LinearWeightUnit, CBx);
                if (null != cBx)
                {
                    string strTemp = cBx.SelectedItem.SafeToString();
                    if (!strTemp.Contains(CBx.SelectedItem.SafeToString()))
                    {
                        cBx.SelectedIndex = CBx.SelectedIndex;
                    }
                }
                if (null != CBx.SelectedItem)
                {
                    strValue = CBx.SelectedItem.ToString();
                }
            }
            else if (PropInfo.Name == HelperUtils.LinearWeightUnit)
            {
                ComboBox cBx = FindComboBox(HelperUtils.WeightUnit, CBx);
                if (null != cBx)
                {
                    string strTemp = CBx.SelectedItem.SafeToString();
                    if (!strTemp.Contains(cBx.SelectedItem.SafeToString()))
                    {
                        cBx.SelectedIndex = CBx.SelectedIndex;
                    }
                }
                if (null != CBx.SelectedItem)
                {
                    strValue = CBx.SelectedItem.ToString();
                }
            }
            else if (CBx.SelectedItem != null)
            {
                strValue = CBx.SelectedItem.ToString();
            }
            else if (CBx.SelectedIndex == -1 && CBx.Text.ToString() != string.Empty)
            {
                strValue = CBx.Text.ToString();
            }
            if (strValue.CompareTo(PropInfo.PropertyValue.SafeToString()) == 0)
            {
                return;
            }


            GridType curGridType = GetGridType(CBx);
            if (curGridType != GridType.eInvalid)
            {
                UpdatePartPortProperties(curGridType, PropInfo, strValue);
            }

            // For a single family only the current family is flagged. In the multi-select modes
            // every selected family is flagged.
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
            {
                CurrentPartFamilyWrapper.IsModified = true;
            }
            else
            {
                foreach (PartFamilyWrapper MultiPartFamilyWrapper in CurrentPartFamilyWrapperList)
                {
                    MultiPartFamilyWrapper.IsModified = true;
                }
            }
        }
        #endregion

        #region TextBox
        /// <summary>
        /// After the value has been written, the current entry of the size list is refreshed so
        /// that it shows the edited value. The parametric and block domains use different lists.
        /// </summary>
        private void NDPropertyTB_LostFocus(object sender, RoutedEventArgs e)
        {
            PropertyTB_LostFocus(sender, e);
            UpdateSizeListView();
        }

        private void UpdateSizeListView()
        {
            if (domain == FamilyType.eP3dParametric)
                UpdateComponentSizeListCurrentItemForNDEdit();
            else
                UpdateBlockSizeListViewCurrentItemForNDEdit();

        }

        private void TBx_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox TBx = sender as TextBox;
            // Clears the required-field placeholder text on focus, so the user types into an empty
            // box instead of appending to the prompt.
            if (TBx.Text == Properties_Resources.IDS_NEW_PART_REQUIRED)
            {
                TBx.Text = "";
                return;
            }
        }

        private void PropertyTB_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox TBx = sender as TextBox;
            // Text equal to IDS_VARIES means the selected parts hold different values and the user
            // has not changed it. Skipping it keeps the placeholder from being written into every
            // part.
            if (TBx.Text == Properties_Resources.IDS_VARIES)
            {
                return;
            }
            UpdateTextBoxValue(TBx);
        }
        #endregion

        /// <summary>
        /// Converts the text box's text to the property's type and writes it to the part and port
        /// properties. Nothing happens when the box has no PartPortProperty in its Tag or its grid
        /// type is invalid.
        /// </summary>
        private void UpdateTextBoxValue(TextBox TBx)
        {
            if (TBx == null)
            {
                return;
            }

            if (TBx.Tag == null)
            {
                return;
            }

            PartPortProperty PropInfo = TBx.Tag as PartPortProperty;
            if (PropInfo == null)
            {
                return;
            }

            // The early return applies only when a single size is selected. With several sizes
            // selected, matching text is still written, so the value reaches
            // UpdatePartPortProperties for the part list.
            if ((string.Compare(TBx.Text, PropInfo.PropertyValue.SafeToString()) == 0) && (m_SizeListMultipleSelect == false))
            {
                return;
            }

            GridType curGridType = GetGridType(TBx);
            if (curGridType == GridType.eInvalid)
            {
                return;
            }
            object required_value = null;
            // Double properties are parsed with the display culture. If parsing fails, a required
            // field returns without writing anything. An optional field stores DBNull.Value
            // instead, so typing "abc" into an optional numeric field clears it.
            if (PropInfo.Type == typeof(double))
            {
                try
                {
                    required_value = GlobalizationService.Parse(TBx.Text, GlobalizationService.NumberDisplayCultrulInfo.NumberFormat);
                }
                catch (Exception)
                {
                    if (RequiredModifier.GetIsRequired(TBx) == true)
                    {
                        return;
                    }
                    required_value = DBNull.Value;
                }
            }
            else
            {
                required_value = TBx.Text;
            }

            if (curGridType != GridType.eInvalid)
            {
                // Param properties are updated only when a single family is selected. The part and
                // port properties are updated in every mode.
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                    UpdateParamProperties(curGridType, PropInfo, required_value, TBx.Name);
                UpdatePartPortProperties(curGridType, PropInfo, required_value);

                // When several sizes are selected and their actuator flags are mixed (null),
                // editing the actuator height or width turns the flag on for the selection.
                if (SizeListBoxSelectedCount > 1 && !ActuatorEnable.HasValue && (PropInfo.Name == HelperUtils.ActuatorHeight || PropInfo.Name == HelperUtils.ActuatorWidth))
                {
                    ActuatorEnable = true;
                }
            }

            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
            {
                CurrentPartFamilyWrapper.IsModified = true;
            }
            else
            {
                foreach (PartFamilyWrapper MultiPartFamilyWrapper in CurrentPartFamilyWrapperList)
                {
                    MultiPartFamilyWrapper.IsModified = true;
                }
            }
        }

        /// <summary>
        /// Tracks single or multiple selection in the size list box, loads the selected part or
        /// parts and rebuilds the size tab. The actuator flag is also derived for a single family.
        /// bAllVaries is reset and then set again whenever a selected size is undefined in some
        /// family.
        /// </summary>
        public void ParamSizeListView_SelectChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox SizeListBox = sender as ListBox;

            if (SizeListBox.SelectedItems.Count > 1)
            {
                m_SizeListMultipleSelect = true;
            }
            else
            {
                m_SizeListMultipleSelect = false;
            }
            bAllVaries = false;

            if (m_SizeListMultipleSelect)
            {
                if (SizeListBox.SelectedItems.Count == 0)
                {
                    return;
                }

                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                {
                    // PartGuidList is shared scratch space. It is filled from the selection, used
                    // for the lookup and table rebuild, and then cleared at the end so the next
                    // handler starts from empty.
                    PartGuidList.Clear();
                    foreach (SizeListItem szItem in SizeListBox.SelectedItems)
                    {
                        PartGuidList.Add(szItem.PartGuid);
                    }

                    if (m_CurrentPartFamily.Parts.Contains(PartGuidList))
                    {
                        m_CurrentPartList = m_CurrentPartFamily.Parts.GetPartList(PartGuidList);

                        // actuator_table gets one row per selected guid before RefreshPartSizeTab
                        // runs, because the refresh fills each row's checked column.
                        actuator_table.Clear();
                        foreach (string guid in PartGuidList)
                            actuator_table.Rows.Add(guid);

                        // m_showPortIndex is raised to 0 if it is negative, so the port grids
                        // always start from a valid index.
                        if (m_showPortIndex <= 0)
                        {
                            m_showPortIndex = 0;
                        }

                        RefreshPartSizeTab();

                        // The selection's actuator flag has three states. If all rows are checked
                        // it is true, if none are checked it is false, and otherwise it is null.
                        // For example, three rows with two checked give null.
                        if (actuator_table.Select("is_checked='true'").Count() == actuator_table.Rows.Count)
                            ActuatorEnable = true;
                        else if (actuator_table.Select("is_checked='false'").Count() == actuator_table.Rows.Count)
                            ActuatorEnable = false;
                        else
                            ActuatorEnable = null;
                    }
                    PartGuidList.Clear();
                }
                else // multi script and multi class
                {
                    m_CurrentPartList.Clear();
                    foreach (SizeListItem szItem in SizeListBox.SelectedItems)
                    {
                        if (szItem.SizeDic == null)
                        {
                            return;
                        }

                        foreach (PartFamily pf in szItem.SizeDic.Keys)
                        {
                            if (string.Compare(szItem.SizeDic[pf], Properties_Resources.IDS_UNDEFINED) != 0)
                            {
                                m_CurrentPartList.Add(pf.Parts[szItem.SizeDic[pf]]);
                            }
                            else
                            {
                                bAllVaries = true;
                            }
                        }
                    }

                    if (m_showPortIndex <= 0)
                    {
                        m_showPortIndex = 0;
                    }

                    RefreshPartSizeTab();
                }
            }
            else
            {
                SizeListItem szItem = SizeListBox.SelectedItem as SizeListItem;
                if (null == szItem)
                {
                    return;
                }

                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                {
                    string partGuid = szItem.PartGuid;
                    if (m_CurrentPartFamily.Parts.Contains(partGuid))
                    {
                        m_CurrentPart = m_CurrentPartFamily.Parts[partGuid];
                        if (m_showPortIndex <= 0)
                        {
                            m_showPortIndex = 0;
                        }
                        // RefreshPartSizeTab stores the computed check state for this guid unless
                        // it returned early. Because of that, the lookup below normally reads the
                        // fresh value, and the default of false applies only when the refresh
                        // stopped early.
                        RefreshPartSizeTab();

                        if (m_ActuatorCheckedByPartGuid.ContainsKey(partGuid))
                            ActuatorEnable = m_ActuatorCheckedByPartGuid[partGuid];
                        else
                        {
                            m_ActuatorCheckedByPartGuid.Add(partGuid, false);
                            ActuatorEnable = false;
                        }
                    }
                }
                else
                {
                    if (szItem.SizeDic == null)
                    {
                        return;
                    }
                    m_CurrentPartList.Clear();
                    foreach (PartFamily pf in szItem.SizeDic.Keys)
                    {
                        if (string.Compare(szItem.SizeDic[pf], Properties_Resources.IDS_UNDEFINED) != 0)
                        {
                            m_CurrentPartList.Add(pf.Parts[szItem.SizeDic[pf]]);
                        }
                        else
                        {
                            bAllVaries = true;
                        }
                    }
                    if (m_showPortIndex <= 0)
                    {
                        m_showPortIndex = 0;
                    }
                    RefreshPartSizeTab();
                }

            }

        }

        /// <summary>
        /// Handles selection in the block size list. It follows the parametric handler but has no
        /// actuator flag logic.
        /// </summary>
        private void BlockSizeListView_SelectChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Block_SizeListViewSelectedCount > 1)
            {
                // m_SizeListMultipleSelect is held true only while the part list is loaded and the
                // tab is refreshed, so RefreshPartSizeTab takes its multi-size path. It is set
                // back to false afterwards.
                m_SizeListMultipleSelect = true;
                PartGuidList.Clear();
                foreach (SizeGridViewItem szItem in SizeListView.SelectedItems)
                {
                    PartGuidList.Add(szItem.PartGuid);
                }

                if (m_CurrentPartFamily == null)
                {
                    return;
                }

                if (m_CurrentPartFamily.Parts.Contains(PartGuidList))
                {
                    m_CurrentPartList = m_CurrentPartFamily.Parts.GetPartList(PartGuidList);

                    actuator_table.Clear();
                    foreach (string guid in PartGuidList)
                        actuator_table.Rows.Add(guid);

                    if (m_showPortIndex <= 0)
                    {
                        m_showPortIndex = 0;
                    }

                    RefreshPartSizeTab();
                }
                m_SizeListMultipleSelect = false;
                PartGuidList.Clear();
            }
            else
            {
                SizeGridViewItem item = SizeListView.SelectedItem as SizeGridViewItem;
                if (item != null)
                {
                    string strPartGuid = item.PartGuid;

                    if (m_CurrentPartFamily == null)
                    {
                        return;
                    }
                    if (m_CurrentPartFamily.Parts.Contains(strPartGuid))
                    {
                        m_CurrentPart = m_CurrentPartFamily.Parts[strPartGuid];
                        if (m_showPortIndex <= 0)
                        {
                            m_showPortIndex = 0;
                        }
                    }
                    else
                    {
                        m_CurrentPart = null;
                    }

                    RefreshPartSizeTab();
                }
            }
        }

        #region Preview

        /// <summary>
        /// Places the preview borders into the general and size preview grids for the current mode,
        /// then replaces the preview bitmaps. Both modes that mix scripts show only the
        /// multiple-families placeholder and return before any bitmap is loaded.
        /// </summary>
        private void SetPreviewDisplayImage()
        {
            GeneralPreviewPropertiesGrid.CleanCommonProperties();
            SizePreviewPropertiesGrid.CleanCommonProperties();

            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eDifClassDifScript || m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassDifScript)
            {
                // The containers are emptied before their borders are added to the preview grids.
                // A WPF element can have only one parent, and adding one that is still a child
                // elsewhere throws.
                MultiplePartFamilesImageBorderContainer.Children.Clear();
                SizeMultiplePartFamilesImageBorderContainer.Children.Clear();

                GeneralPreviewPropertiesGrid.PropertiesContainer.Children.Add(MultiplePartFamilesImageBorder);
                SizePreviewPropertiesGrid.PropertiesContainer.Children.Add(SizeMultiplePartFamilesImageBorder);
                return;
            }
            else
            {
                GeneralImageBorderContainer.Children.Clear();
                SizeImageBorderContainer.Children.Clear();

                GeneralPreviewPropertiesGrid.PropertiesContainer.Children.Add(ImageBorder);
                if (domain == FamilyType.eP3dParametric)
                {
                    SizePreviewPropertiesGrid.PropertiesContainer.Children.Add(SizesImageBorder);
                    LargeImagePreviewTextBlock.Text = Properties_Resources.IDS_IMAGE_VIEW_LARGE_PREVIEW;
                }
                else
                {
                    SizePreviewPropertiesGrid.PropertiesContainer.Children.Add(SizePreview_Block);
                    LargeImagePreviewTextBlock.Text = Properties_Resources.IDS_IMAGE_VIEW_LARGE_PREVIEW_BLOCK;
                }
            }

            // The old bitmaps are disposed and the fields set to null before GetPartGeomertyImage
            // fills them through ref again.
            CleanPreviewDisplayImage();
            string strTitleName = string.Empty;
            GetPartGeomertyImage(ref m_FamilyPreviewImage, ref m_FamilySizePreviewImage, ref strTitleName);

            if (m_FamilyPreviewImage != null)
            {
                CatalogPartImage.Source = HelperUtils.loadBitmap(m_FamilyPreviewImage); ;
            }
            else
            {
                CatalogPartImage.Source = null;
            }

            SetSizePreview(m_FamilySizePreviewImage);

            // An open large preview dialog is kept in step with the new title and size image.
            if (m_PreviewImageDialog != null && m_PreviewImageDialog.IsLoaded && m_PreviewImageDialog.IsVisible)
            {
                m_PreviewImageDialog.Title = strTitleName;
                m_PreviewImageDialog.PreviewSizeImage = m_FamilySizePreviewImage;
            }
        }

        /// <summary>
        /// The parameter decides only whether an image is shown. Both callers here pass either
        /// m_FamilySizePreviewImage or null, and the source is read from that field. In the
        /// parametric domain a size image widens the size preview column to 3*.
        /// </summary>
        private void SetSizePreview(System.Drawing.Bitmap image)
        {
            if (image != null)
            {
                CatalogPartSizeImage.Source = HelperUtils.loadBitmap(m_FamilySizePreviewImage);
                if (domain == FamilyType.eP3dParametric)
                {
                    SizePreview_Column.Width = new GridLength(3, GridUnitType.Star);
                }
            }
            else
            {
                CatalogPartSizeImage.Source = null;
            }
        }
        

        /// <summary>
        /// Clean the Preview Picture i.e make it null and Dispose the Image 
        /// </summary>
        private void CleanPreviewDisplayImage()
        {
            CatalogPartImage.Source = null;
            SetSizePreview(null);
            if (m_PreviewImageDialog != null)
            {
                m_PreviewImageDialog.PreviewSizeImage = null;
            }

            if (m_FamilyPreviewImage != null)
            {
                m_FamilyPreviewImage.Dispose();
                m_FamilyPreviewImage = null;
            }

            if (m_FamilySizePreviewImage != null)
            {
                m_FamilySizePreviewImage.Dispose();
                m_FamilySizePreviewImage = null;
            }
        }

        /// <summary>
        /// Picks the part to preview: the first part of the list in the same-class-same-script
        /// mode, otherwise m_CurrentPart. It returns its bitmaps and a title through ref.
        /// </summary>
        private void GetPartGeomertyImage(ref System.Drawing.Bitmap PreviewImage, ref System.Drawing.Bitmap SizeImage, ref string TitleName)
        {
            try
            {
                PreviewImage = null;
                TitleName = string.Empty;
                Autodesk.ZenlaTro.PartsRepository.Part tempPart = null;

                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
                {
                    // First throws on an empty list. The catch below absorbs it and leaves no
                    // image.
                    tempPart = m_CurrentPartList.First();
                }
                else
                {
                    tempPart = m_CurrentPart;
                }

                if (tempPart == null)
                {
                    return;
                }

                // A part whose class name differs from m_BaseClassName, compared without regard to
                // case, gets the generic catalog preview resource instead of generated geometry.
                // The ref outputs are set to that resource only while the dialog is open.
                if (string.Compare(m_BaseClassName, tempPart[HelperUtils.PnPClassName].ToString(), true) != 0)
                {
                    CatalogPartImage.Source = HelperUtils.loadBitmap(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.CatalogEditorPreview);
                    if (m_PreviewImageDialog != null && m_PreviewImageDialog.IsLoaded && m_PreviewImageDialog.IsVisible)
                    {
                        PreviewImage = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.CatalogEditorPreview;
                        SizeImage = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.CatalogEditorPreview;
                    }

                    return;
                }
                Helper.GetPartGeomertyImage(tempPart, ref PreviewImage, ref SizeImage);

                // The title is the part type in the same-class-same-script mode and the short
                // description otherwise.
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
                {
                    TitleName = tempPart.PartType.ToString();
                }
                else
                {
                    TitleName = tempPart[HelperUtils.ShortDescription].ToString();
                }
            }
            catch (Exception)
            {

            }
        }

        private void ZoomLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            PopUpLargePreview();
        }

        /// <summary>
        /// This method validates that the preview is for Part and shows the same in a dialog by taking a bitmap and providing it as input to the Dialog
        /// </summary>
        private void PopUpLargePreview()
        {
            if (m_CurrentPart == null && m_CurrentPartList == null)
            {
                return;
            }

            // A new dialog is created only when none is loaded and visible. While one is open this
            // does nothing, and SetPreviewDisplayImage updates the open dialog instead. The
            // dialog's bitmaps are fetched separately from the fields used by the inline preview.
            if ((m_PreviewImageDialog == null || !m_PreviewImageDialog.IsLoaded || !m_PreviewImageDialog.IsVisible))
            {
                m_PreviewImageDialog = new PreviewImageDialog();
                m_PreviewImageDialog.Owner = m_SnCManager.MainWindow;
                m_PreviewImageDialog.Show();
                System.Drawing.Bitmap sourceImage = null;
                System.Drawing.Bitmap sizeImage = null;
                string titleName = string.Empty;
                GetPartGeomertyImage(ref sourceImage, ref sizeImage, ref titleName);
                m_PreviewImageDialog.Title = titleName;
                // Without a size image, a centered label with the no-preview message replaces the
                // dialog's top content.
                if (sizeImage == null)
                {
                    System.Windows.Controls.Label outputLabel = new System.Windows.Controls.Label();
                    outputLabel.Content = Properties_Resources.IDS_CATALOG_NO_LARGE_PREVIEW_IMAGE;
                    //Default alignment to center
                    outputLabel.HorizontalAlignment = HorizontalAlignment.Center;
                    outputLabel.VerticalAlignment = VerticalAlignment.Center;
                    m_PreviewImageDialog.TopBorder.Child = outputLabel;
                }
                m_PreviewImageDialog.PreviewSizeImage = sizeImage;
            }
        }

        #endregion

        /// <summary>
        /// The valve mapping button is enabled only in the same-class-same-script mode, when a
        /// current part exists and HaveActuator reports an actuator for its type and long size
        /// description.
        /// </summary>
        public void SetValveMappingButtonEnable()
        {
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
            {
                ValveMappingButtonEnable = (m_CurrentPart == null) ? false : (HelperUtils.HaveActuator(m_CurrentPart.PartType, m_CurrentPart[HelperUtils.PartSizeLongDesc].ToString()));
            }
            else
            {
                ValveMappingButtonEnable = false;
            }
        }

        /// <summary>
        /// The multi-select alert is hidden only in the same-class-same-script mode and shown in
        /// every other mode.
        /// </summary>
        public void SetMultiSelectAlertVisibility()
        {
            if(m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
            {
                MultiSelectAlert.Visibility = Visibility.Collapsed;
            }
            else
            {
                MultiSelectAlert.Visibility = Visibility.Visible;
            }
        }
    }
}
