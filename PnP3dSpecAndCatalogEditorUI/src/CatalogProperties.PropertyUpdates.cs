/*
 * Applies edits from the catalog editor's property grids to the selected parts, and builds the
 * rows of those grids. UpdatePartPortProperties is the entry point for an edited value. It picks
 * its targets by grid type, by whether more than one size is selected (SizeListBoxSelectedCount)
 * and by m_partFamilyMultiSelectType, then calls small helpers that write into a
 * PartFamilyWrapper's PartsNonGeneralProperties entry keyed by part GUID. Several helpers read
 * CurrentPartFamilyWrapper and CurrentPart instead of taking them as arguments, so the
 * multi-family loops set those members on each pass and null them afterwards. The two
 * PopulateGridOnPropertiesList overloads turn property lists into two-column rows and route
 * actuator height and width rows into ActuatorHeightAndWidthPanel. They also record those rows'
 * values into fields and into actuator_table, whose height and width columns the component-size
 * update reads back.
 */
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for CatalogProperties.xaml
    /// </summary>
    public partial class CatalogProperties : UserControl
    {
        /// <summary>
        /// Applies a value edited in one of the property grids to every part the current selection
        /// covers. Size-parameter and component-size edits go per part, component general edits go
        /// per family wrapper, and port edits go to the port at m_showPortIndex. Port edits then
        /// end with a sub-port size record refresh.
        /// </summary>
        private void UpdatePartPortProperties(GridType propertiesGridType, PartPortProperty PPP, object propNewValue)
        {
            // Any exception raised by the updates below is caught and discarded here, and updates
            // already made before it stay applied.
            try
            {
                string propName = string.Empty;

                // Operator precedence makes this (CurrentPart == null && CurrentPartList == null)
                // || PPP == null, so either selection being set is enough to continue.
                if (CurrentPart == null && CurrentPartList == null || PPP == null)
                    return;

                propName = PPP.Name;
               
                // A child property first stores its own new value. The write is then redirected to
                // its parent: the parent's name and current PropertyValue replace propName and
                // propNewValue for everything below. A child with no parent keeps its own name and
                // the new value.
                if (PPP is ChildPartPortProperty childPartPortProperty)
                {
                    PPP.PropertyValue = propNewValue;
                    if (childPartPortProperty.Parent != null)
                    {
                        propName = childPartPortProperty.Parent.Name;
                        propNewValue = childPartPortProperty.Parent.PropertyValue;
                    }
                }

                if (propertiesGridType == GridType.eSizeParameterGrid)
                {
                    if (SizeListBoxSelectedCount > 1)
                    {
                        // Single-family mode writes each part of CurrentPartList through
                        // CurrentPartFamilyWrapper. Otherwise each wrapper in
                        // CurrentPartFamilyWrapperList gets only the parts of m_CurrentPartList
                        // found in its own Parts. For example, with families F1 {a, b} and F2 {c}
                        // and selection {a, c}, a is written through F1 and c through F2.
                        if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                        {
                            foreach (Autodesk.ZenlaTro.PartsRepository.Part multiCurrentPart in CurrentPartList)
                            {
                                UpdateSizeParameterProperty(multiCurrentPart.PartGuid, propName, propNewValue);
                            }
                        }
                        else
                        {
                            foreach (var currentPartFamilyWrapper in CurrentPartFamilyWrapperList)
                            {
                                foreach (var currentPart in m_CurrentPartList)
                                {
                                    if (currentPartFamilyWrapper.Parts.Contains(currentPart))
                                        UpdateSizeParameterProperty(currentPartFamilyWrapper, currentPart.PartGuid, propName, propNewValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With one size selected, single-family mode writes CurrentPart alone,
                        // which must be non-null here; other modes still walk every
                        // wrapper-and-part pair as above.
                        if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                        {
                            UpdateSizeParameterProperty(CurrentPart.PartGuid, propName, propNewValue);
                        }
                        else
                        {
                            foreach (var currentPartFamilyWrapper in CurrentPartFamilyWrapperList)
                            {
                                foreach (var currentPart in m_CurrentPartList)
                                {
                                    if (currentPartFamilyWrapper.Parts.Contains(currentPart))
                                        UpdateSizeParameterProperty(currentPartFamilyWrapper, currentPart.PartGuid, propName, propNewValue);
                                }
                            }
                        }
                    }
                }
                else if (propertiesGridType == GridType.eComponentRegularPropertyGrid)
                {
                    // General component properties are stored on the family wrapper, not per part.
                    // The edit therefore goes to CurrentPartFamilyWrapper alone, or to each
                    // wrapper of the multi-family list, whatever the number of selected sizes.
                    if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                    {
                        CurrentPartFamilyWrapper.PartGeneralProperties.UpdateGeneralProperty(propName, propNewValue);
                    }
                    else
                    {
                        foreach (var currentPartFamilyWrapper in CurrentPartFamilyWrapperList)
                        {
                            currentPartFamilyWrapper.PartGeneralProperties.UpdateGeneralProperty(propName, propNewValue);
                        }
                    }
                }
                else if (propertiesGridType == GridType.ePortRegularPropertyGrid)
                {
                    if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                    {
                        // An index outside the wrapper's PortsGeneralProperties range, such as -1
                        // when no port is shown, skips the edit entirely.
                        if (m_showPortIndex >= 0 && m_showPortIndex < CurrentPartFamilyWrapper.PortsGeneralProperties.Count)
                        {
                            CurrentPartFamilyWrapper.PortsGeneralProperties.UpdatePortGeneralProperty(m_showPortIndex, propName, propNewValue);
                            // With the apply-to-all-ports box checked, the generic port data is
                            // copied across CurrentPart's ports. A false result returns at once,
                            // skipping both the sub-port record refresh and the final sub-port
                            // step.
                            if (AllPortGeneralPropertyCheckBox.IsChecked.Value)
                            {
                                if (!UpdatePortProperties(CurrentPart, PortPart.eGeneric))
                                    return;
                            }
                            UpdateAllSubPortSizeRecordId();
                        }
                    }
                    else//No update all property, because the port properties of different parts maybe different
                    {
                        // Only the same-class-same-script mode edits ports across several
                        // families, and the port index is checked against the first wrapper's
                        // count only.
                        if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
                        {
                            if (m_showPortIndex >= 0 && m_showPortIndex < CurrentPartFamilyWrapperList[0].PortsGeneralProperties.Count)
                            {
                                foreach (var currentPartFamilyWrapper in CurrentPartFamilyWrapperList)
                                {
                                    // UpdatePortGeneralProperty is called through
                                    // CurrentPartFamilyWrapper, so each wrapper and its family are
                                    // made current for their pass; both are cleared after the
                                    // loop.
                                    CurrentPartFamilyWrapper = currentPartFamilyWrapper;
                                    m_CurrentPartFamily = currentPartFamilyWrapper.PartFamily;
                                    CurrentPartFamilyWrapper.PortsGeneralProperties.UpdatePortGeneralProperty(m_showPortIndex, propName, propNewValue);
                                    UpdateAllSubPortSizeRecordId();
                                }
                                CurrentPartFamilyWrapper = null;
                                m_CurrentPartFamily = null;
                            }
                        }
                    }
                }
                else if (propertiesGridType == GridType.eComponentSizePropertyGrid)
                {
                    if (SizeListBoxSelectedCount > 1)
                    {
                        if (PPP.Name == HelperUtils.ActuatorHeight || PPP.Name == HelperUtils.ActuatorWidth)//Actuator Height or Actuator Width
                        {
                            // With more than one size selected, clearing actuator height or width
                            // to DBNull while ActuatorEnable is false restores each part's stored
                            // value from actuator_table instead of writing the empty value.
                            if (ActuatorEnable == false && propNewValue == DBNull.Value)
                            {
                                foreach (Autodesk.ZenlaTro.PartsRepository.Part multiCurrentPart in CurrentPartList)
                                {
                                    // Single quotes in the GUID are doubled so the DataTable
                                    // filter expression stays a valid string literal; a part is
                                    // restored only when exactly one row matches.
                                    var dr = actuator_table.Select(string.Format("part_guid = '{0}'", multiCurrentPart.PartGuid.ToString().Replace("'", "''")));

                                    if (dr.Count() == 1)
                                    {
                                        // Columns 1 and 2 hold the height and width that the
                                        // multi-list PopulateGridOnPropertiesList copied from the
                                        // size-parameter grid. For example, a recorded height of
                                        // 200 becomes the part's actuator height again.
                                        if (PPP.Name == HelperUtils.ActuatorHeight)
                                            UpdateComponentSizeProperty(multiCurrentPart.PartGuid, propName, dr[0][1]);
                                        else
                                            UpdateComponentSizeProperty(multiCurrentPart.PartGuid, propName, dr[0][2]);
                                    }
                                }
                                // Returns after the restore, so the DBNull value itself is never
                                // written to these parts.
                                return;
                            }
                        }

                        // Any other component-size edit uses the same part and family pairing as
                        // the size-parameter grid.
                        if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                        {
                            foreach (Autodesk.ZenlaTro.PartsRepository.Part multiCurrentPart in CurrentPartList)
                            {
                                UpdateComponentSizeProperty(multiCurrentPart.PartGuid, propName, propNewValue);
                            }
                        }
                        else
                        {
                            foreach (var currentPartFamilyWrapper in CurrentPartFamilyWrapperList)
                            {
                                foreach (var currentPart in m_CurrentPartList)
                                { 
                                    if(currentPartFamilyWrapper.Parts.Contains(currentPart))
                                        UpdateComponentSizeProperty(currentPartFamilyWrapper, currentPart.PartGuid, propName, propNewValue);
                                }
                                
                            }
                        }
                    }
                    else
                    {
                        if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                        {
                            UpdateComponentSizeProperty(CurrentPart.PartGuid, propName, propNewValue);
                        }
                        else
                        {
                            foreach (var currentPartFamilyWrapper in CurrentPartFamilyWrapperList)
                            {
                                foreach (var currentPart in m_CurrentPartList)
                                { 
                                    if(currentPartFamilyWrapper.Parts.Contains(currentPart))
                                        UpdateComponentSizeProperty(currentPartFamilyWrapper, currentPart.PartGuid, propName, propNewValue);
                                }
                            }
                        }
                    }
                }
                else if (propertiesGridType == GridType.ePortGraphicPropertyGrid)
                {
                    // Port graphic edits target the port at m_showPortIndex of each affected part.
                    if (SizeListBoxSelectedCount > 1)
                    {
                        if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                        {
                            foreach (Autodesk.ZenlaTro.PartsRepository.Part multiCurrentPart in CurrentPartList)
                            {
                                UpdatePortGraphicProperty(multiCurrentPart.PartGuid, m_showPortIndex, propName, propNewValue);
                            }
                        }
                        else
                        {
                            foreach (var currentPartFamilyWrapper in CurrentPartFamilyWrapperList)
                            {
                                foreach (var currentPart in m_CurrentPartList)
                                {
                                    if (currentPartFamilyWrapper.Parts.Contains(currentPart))
                                    {
                                        // UpdatePortGraphicProperty reads CurrentPartFamilyWrapper
                                        // and CurrentPart, so each matching wrapper, family and
                                        // part are made current before the call and reset to null
                                        // once the loops finish.
                                        CurrentPartFamilyWrapper = currentPartFamilyWrapper;
                                        m_CurrentPartFamily = currentPartFamilyWrapper.PartFamily;
                                        m_CurrentPart = currentPart;
                                        UpdatePortGraphicProperty(CurrentPart.PartGuid, m_showPortIndex, propName, propNewValue);
                                    }
                                }
                            }
                            CurrentPartFamilyWrapper = null;
                            m_CurrentPartFamily = null;
                            m_CurrentPart = null;
                        }
                    }
                    else
                    {
                        if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                        {
                            // CurrentPart must be set here; the entry guard only ensures that one
                            // of CurrentPart and CurrentPartList is.
                            UpdatePortGraphicProperty(CurrentPart.PartGuid, m_showPortIndex, propName, propNewValue);
                        }
                        else
                        {
                            foreach (var currentPartFamilyWrapper in CurrentPartFamilyWrapperList)
                            {
                                foreach (var currentPart in m_CurrentPartList)
                                {
                                    if (currentPartFamilyWrapper.Parts.Contains(currentPart))
                                    {
                                        CurrentPartFamilyWrapper = currentPartFamilyWrapper;
                                        m_CurrentPartFamily = currentPartFamilyWrapper.PartFamily;
                                        m_CurrentPart = currentPart;
                                        UpdatePortGraphicProperty(CurrentPart.PartGuid, m_showPortIndex, propName, propNewValue);
                                    }
                                }
                            }
                            CurrentPartFamilyWrapper = null;
                            m_CurrentPartFamily = null;
                            m_CurrentPart = null;
                        }
                    }
                }
                // After any port edit, the sub-port size record id of the shown port is refreshed.
                // Single-family mode refreshes it for the current part; otherwise it is refreshed
                // for each part of m_CurrentPartList, and a null list ends the method instead.
                if (propertiesGridType == GridType.ePortGraphicPropertyGrid || propertiesGridType == GridType.ePortRegularPropertyGrid)
                {
                    if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSingleSelect)
                    {
                        UpdateSubPortSizeRecordId(m_showPortIndex, true);
                    }
                    else
                    {
                        if (m_CurrentPartList == null)
                            return;
                        foreach (var currentPart in m_CurrentPartList)
                        {
                            UpdateSubPortSizeRecordId(currentPart, m_showPortIndex, true);
                        }
                    }

                }
            }
            catch
            { }
        }

        /// <summary>
        /// Writes a port size value into one part's non-general properties at the shown port,
        /// through CurrentPartFamilyWrapper. With the all-port-size box checked, the graphic port
        /// data is copied across CurrentPart's ports, and a failed copy unchecks the box so later
        /// edits no longer propagate. Otherwise only a nominal diameter change is also written
        /// straight onto CurrentPart's port row.
        /// </summary>
        private void UpdatePortGraphicProperty(string Partguid, int showPortIndex, string propName, object propNewValue)
        {
            CurrentPartFamilyWrapper.PartsNonGeneralProperties[Partguid].UpdatePortParameter(m_showPortIndex, propName, propNewValue);
            if (AllPortSizePropertyCheckBox.IsChecked.Value)
            {
                if (!UpdatePortProperties(CurrentPart, PortPart.eGraphic))
                {
                    AllPortSizePropertyCheckBox.IsChecked = false;
                    return;
                }
            }
            else
            {
                if (HelperUtils.NominalDiameter == propName)
                {
                    CurrentPart.Ports[m_showPortIndex][HelperUtils.NominalDiameter] = propNewValue;
                }
            }
        }

        /// <summary>
        /// Writes a geometry parameter for one part through CurrentPartFamilyWrapper; the overload
        /// below takes the wrapper explicitly for multi-family edits.
        /// </summary>
        private void UpdateSizeParameterProperty(string Partguid, string propName, object propNewValue)
        {
            CurrentPartFamilyWrapper.PartsNonGeneralProperties[Partguid].UpdateGeometryParam(propName, propNewValue);
        }

        private void UpdateSizeParameterProperty(PartFamilyWrapper pfw, string Partguid, string propName, object propNewValue)
        {
            pfw.PartsNonGeneralProperties[Partguid].UpdateGeometryParam(propName, propNewValue);
        }

        /// <summary>
        /// Writes a component size property for one part through CurrentPartFamilyWrapper.
        /// </summary>
        private void UpdateComponentSizeProperty(string Partguid, string propName, object propNewValue)
        {
            CurrentPartFamilyWrapper.PartsNonGeneralProperties[Partguid].UpdateComponentSizeProperty(propName, propNewValue);
        }
        /// <summary>
        /// Explicit-wrapper form, used when the selected parts span several families.
        /// </summary>
        private void UpdateComponentSizeProperty(PartFamilyWrapper pfw, string Partguid, string propName, object propNewValue)
        {
            pfw.PartsNonGeneralProperties[Partguid].UpdateComponentSizeProperty(propName, propNewValue);
        }
        /// <summary>
        /// Mirrors an edited size-parameter value onto the actuator height or width rows of the
        /// component size grid. It acts only for the size-parameter grid, only for a non-null
        /// value, and only while ActuatorEnable is not true. The value is passed on as a string for
        /// every part of CurrentPartList, or for CurrentPart alone when at most one size is
        /// selected.
        /// </summary>
        private void UpdateParamProperties(GridType propertiesGridType, PartPortProperty PPP, object newValue, string propName)
        {
            if (propertiesGridType != GridType.eSizeParameterGrid)
                return;

            if (newValue == null)
            {
                return;
            }

            if (ActuatorEnable == true)
            {
                return;
            }

            string value = newValue.ToString();

            if (SizeListBoxSelectedCount > 1)
            {
                foreach (Autodesk.ZenlaTro.PartsRepository.Part multiCurrentPart in CurrentPartList)
                {
                    UpdateActuatorProperties(PPP, value, propName, multiCurrentPart.PartGuid);
                }
            }
            else
            {
                UpdateActuatorProperties(PPP, value, propName, CurrentPart.PartGuid);
            }
        }

        /// <summary>
        /// Finds the actuator height or width text box in ActuatorHeightAndWidthPanel and sets it,
        /// PPP and the part's component size property to value, also recording it in
        /// m_current_actuator_height or m_current_actuator_width. Each child Grid is one row, and
        /// its label Border's TextBlock text tells height from width.
        /// </summary>
        private void UpdateActuatorProperties(PartPortProperty PPP, string value, string propName, string guid)
        {
            var partGuid = CurrentPartFamilyWrapper.PartsNonGeneralProperties[guid];

            foreach (object ctrl in ActuatorHeightAndWidthPanel.Children)
            {
                if (ctrl is Grid MasterGrid)
                {
                    // Flags are reset for every row grid. PopulateGridOnPropertiesList adds the
                    // name control before the value control, so a Border label is seen before the
                    // TextBox of the same row.
                    bool bActuatorHeight = false;
                    bool bActuatorWidth = false;
                    foreach (object singleControl in MasterGrid.Children)
                    {
                        if (singleControl is Border border)
                        {
                            if (border.Child is TextBlock active_block)
                            {
                                if (active_block.Text.Contains(Properties.Resources.IDS_ACTUATOR_HEIGHT))
                                {
                                    bActuatorHeight = true;
                                    continue;
                                }
                                else if (active_block.Text.Contains(Properties.Resources.IDS_ACTUATOR_WIDTH))
                                {
                                    bActuatorWidth = true;
                                    continue;
                                }
                            }
                        }

                        if (singleControl is TextBox tb)//Check Actuator height and width
                        {
                            if (tb.Tag is PartPortProperty)
                            {
                                // propName must contain the property name and the row's label must
                                // match, so a height edit changes only the height row. For
                                // example, a height of "300" sets that row's text, PPP and the
                                // part's ActuatorHeight, while the width row is untouched.
                                if (propName.Contains(HelperUtils.ActuatorHeight) & bActuatorHeight)
                                {
                                    m_current_actuator_height = value;
                                    tb.Text = value;
                                    PPP.PropertyValue = value;
                                    partGuid.UpdateComponentSizeProperty(HelperUtils.ActuatorHeight, value);
                                }
                                else if (propName.Contains(HelperUtils.ActuatorWidth) & bActuatorWidth)
                                {
                                    m_current_actuator_width = value;
                                    tb.Text = value;
                                    PPP.PropertyValue = value;
                                    partGuid.UpdateComponentSizeProperty(HelperUtils.ActuatorWidth, value);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree, starting at child's parent (child itself is not tested), until
        /// a CommonPropertiesGrid is found; returns null on reaching the root.
        /// </summary>
        private CommonPropertiesGrid FindParentWindow(DependencyObject child)
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
                return null;

            if (parentObject is CommonPropertiesGrid parent)
            {
                return parent;
            }

            return FindParentWindow(parentObject);
        }

        /// <summary>
        /// Returns the first ComboBox, among the elements the tag matcher yields from the enclosing
        /// CommonPropertiesGrid, whose Tag is a PartPortProperty whose Name equals prop exactly.
        /// Returns null when child has no such grid above it or nothing matches.
        /// </summary>
        private ComboBox FindComboBox(string prop, DependencyObject child)
        {
            CommonPropertiesGrid currentWindow = FindParentWindow(child);
            if (currentWindow == null)
                return null;

            PnPVisualTreeHelper.FinderMatchTag tagMatcher = new PnPVisualTreeHelper.FinderMatchTag();

            List<System.Windows.FrameworkElement> matches = PnPVisualTreeHelper.FindInTree(currentWindow, tagMatcher);

            if (matches != null)
            {
                foreach (var match in matches)
                {
                    if (match is ComboBox cb)
                    {
                        if (cb.Tag is PartPortProperty PPP && PPP.Name.Equals(prop))
                            return cb;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Registers a size-side text box in CatalogPropertiesTextBoxes by property name; the
        /// regular (general) grids are not recorded. The actuator width and height properties are
        /// keyed as "L" and "H", and the port name is never recorded.
        /// </summary>
        private void RecordCatalogPropertiesText(TextBox tb, PartPortProperty PPP, GridType enumGridType)
        {
            if (enumGridType == GridType.ePortRegularPropertyGrid || enumGridType == GridType.eComponentRegularPropertyGrid)
                return;

            if (!CatalogPropertiesTextBoxes.ContainsKey(PPP.Name))
            {
                if (PPP.Name == Properties.Resources.IDS_L_ACTUATOR_WIDTH)
                {
                    CatalogPropertiesTextBoxes.Add("L", tb);
                }
                else if (PPP.Name == Properties.Resources.IDS_H_ACTUATOR_HEIGHT)
                {
                    CatalogPropertiesTextBoxes.Add("H", tb);
                }
                else if (PPP.Name == HelperUtils.PortName)
                { }
                else
                {
                    CatalogPropertiesTextBoxes.Add(PPP.Name, tb);
                }
            }
            else
            {
                // An existing key is overwritten, so the most recently built text box for a
                // property is the one kept.
                if (PPP.Name == Properties.Resources.IDS_L_ACTUATOR_WIDTH)
                {
                    CatalogPropertiesTextBoxes["L"] = tb;
                }
                else if (PPP.Name == Properties.Resources.IDS_H_ACTUATOR_HEIGHT)
                {
                    CatalogPropertiesTextBoxes["H"] = tb;
                }
                else if (PPP.Name == HelperUtils.PortName)
                { }
                else
                {
                    CatalogPropertiesTextBoxes[PPP.Name] = tb;
                }
            }
        }

        /// <summary>
        /// Builds one two-column row per displayable property and appends it to the container
        /// chosen by enumGridType. Skipped items are non-PartPortProperty entries, compound
        /// properties, the ISO symbol definition, and unnamed or hidden properties, plus read-only
        /// ones when bOnlyEditableProperties is set. HandleCompoundProperties runs over the whole
        /// list first.
        /// </summary>
        private void PopulateGridOnPropertiesList(ArrayList PartPortProperties, bool bOnlyEditableProperties, GridType enumGridType)
        {
            if (PartPortProperties == null || PartPortProperties.Count == 0) return;

            HandleCompoundProperties(PartPortProperties);

            for (int iLoop = 0; iLoop < PartPortProperties.Count; iLoop++)
            {
                if (PartPortProperties[iLoop] is not PartPortProperty ppp)
                {
                    continue;
                }

                if (ppp is CompoundPartPortProperty)
                    continue;//Compound Property are not displayed

                if (HelperUtils.ContentIsoSymbolDefinition == ppp.Name)
                    continue;

                if (string.IsNullOrEmpty(ppp.Name))
                    continue;

                if (ppp.IsHidden)
                {
                    continue;
                }

                if (bOnlyEditableProperties)
                {
                    if (ppp.IsReadOnly)
                        continue;
                }

                // Column 0 holds the name control and column 1 the value control; both are equal
                // star columns unless the component size grid resizes column 0 below.
                Grid sectionGrid = new Grid();
                for (int j = 0; j < 2; j++)
                {
                    ColumnDefinition debugColDef = new ColumnDefinition();
                    sectionGrid.ColumnDefinitions.Add(debugColDef);
                }

                var PPPNameBorder = GetPropertyNameControlByPPP(ppp, enumGridType);
                sectionGrid.Children.Add(PPPNameBorder);
                Grid.SetColumn(PPPNameBorder, 0);

                var PPPValueControl = GetPropertyValueControlByPPP(sectionGrid, ppp, enumGridType);
                sectionGrid.Children.Add(PPPValueControl);
                Grid.SetColumn(PPPValueControl, 1);

                if (enumGridType == GridType.eComponentRegularPropertyGrid)
                {
                    this.ComponentRegularPropertyGrid.PropertiesContainer.Children.Add(sectionGrid);
                }
                else if (enumGridType == GridType.ePortRegularPropertyGrid)
                {
                    // The connect-port footer element is added only when the container lacks it,
                    // ahead of the row being added, so repeated rows never duplicate it.
                    if (!this.PortRegularPropertyGrid.PropertiesContainer.Children.Contains(GeneralTabConnectPortFoot))
                    {
                        this.PortRegularPropertyGrid.PropertiesContainer.Children.Add(GeneralTabConnectPortFoot);
                    }

                    this.PortRegularPropertyGrid.PropertiesContainer.Children.Add(sectionGrid);
                }
                else if (enumGridType == GridType.ePortGraphicPropertyGrid)
                {
                    if (!this.PortGraphicPropertyGrid.PropertiesContainer.Children.Contains(SizeTabConnectPortFoot))
                    {
                        this.PortGraphicPropertyGrid.PropertiesContainer.Children.Add(SizeTabConnectPortFoot);
                    }

                    this.PortGraphicPropertyGrid.PropertiesContainer.Children.Add(sectionGrid);
                }
                else if (enumGridType == GridType.eComponentSizePropertyGrid)
                {
                    // In the component size grid, column 0 sizes to its label with a floor of 145
                    // device-independent units.
                    sectionGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                    sectionGrid.ColumnDefinitions[0].MinWidth = 145;
                    // Actuator height and width rows go to ActuatorHeightAndWidthPanel instead of
                    // the size grid. Their text is captured as the current actuator value, and
                    // their IsEnabled follows actuatorEnableBinding.
                    if (HelperUtils.ActuatorHeight == ppp.Name)
                    {
                        if(PPPValueControl is TextBox txTag)
                        {
                            m_current_actuator_height = txTag.Text;
                        }
                        
                        ActuatorHeightAndWidthPanel.Children.Add(sectionGrid);
                        PPPValueControl.SetBinding(Control.IsEnabledProperty, actuatorEnableBinding);
                    }
                    else if (HelperUtils.ActuatorWidth == ppp.Name)
                    {
                        if (PPPValueControl is TextBox txTag)
                        {
                            m_current_actuator_width = txTag.Text;
                        }
                        ActuatorHeightAndWidthPanel.Children.Add(sectionGrid);
                        PPPValueControl.SetBinding(Control.IsEnabledProperty, actuatorEnableBinding);
                    }
                    else
                        this.ComponentSizePropertyGrid.PropertiesContainer.Children.Add(sectionGrid);
                    // The panel is shown only while it holds more than one child; Hidden, unlike
                    // Collapsed, keeps its layout space.
                    ActuatorHeightAndWidthPanel.Visibility = (ActuatorHeightAndWidthPanel.Children.Count > 1? Visibility.Visible : Visibility.Hidden);
                }
                else if (enumGridType == GridType.eSizeParameterGrid)
                {
                    // In the size-parameter grid, actuator rows are matched by the name containing
                    // the resource text rather than by equality, and their text is stored as the
                    // parameter-side actuator values.
                    if (ppp.Name.Contains(Properties.Resources.IDS_ACTUATOR_HEIGHT))
                    {
                        if (PPPValueControl is TextBox pmTag)
                        {
                            m_param_actuator_height = pmTag.Text;
                        }
                    }
                    else if (ppp.Name.Contains(Properties.Resources.IDS_ACTUATOR_WIDTH))
                    {
                        if (PPPValueControl is TextBox pmTag)
                        {
                            m_param_actuator_width= pmTag.Text;
                        }
                    }
                    this.PartGeometryGrid.PropertiesContainer.Children.Add(sectionGrid);
                }
            }
        }

        /// <summary>
        /// Multi-selection form. The first list is the template deciding which rows appear and in
        /// what order, and each row's value control is built from the matching properties at the
        /// same index in every list. bSkipReadOnlyParam is handed to the value control builder, and
        /// bCompare false disables that control.
        /// </summary>
        private void PopulateGridOnPropertiesList(List<ArrayList> PartPortPropertiesList, bool bOnlyEditableProperties, GridType enumGridType, bool bSkipReadOnlyParam = false, bool bCompare = true)
        {
            if (PartPortPropertiesList == null || PartPortPropertiesList.Count == 0) return;

            foreach (var PartPortProperties in PartPortPropertiesList)
            {
                HandleCompoundProperties(PartPortProperties);
            }

            // Only the first list's count bounds the loop, so every other list must have an item
            // at each index the first one has.
            for (int iLoop = 0; iLoop < PartPortPropertiesList[0].Count; iLoop++)
            {
                if (PartPortPropertiesList[0][iLoop] is not PartPortProperty ppp)
                {
                    continue;
                }

                if (ppp is CompoundPartPortProperty)
                    continue;//Compound Property are not displayed

                if (HelperUtils.ContentIsoSymbolDefinition == ppp.Name)
                    continue;

                if (string.IsNullOrEmpty(ppp.Name))
                    continue;

                if (ppp.IsHidden)
                {
                    continue;
                }

                if (bOnlyEditableProperties)
                {
                    if (ppp.IsReadOnly)
                        continue;
                }

                Grid sectionGrid = new Grid();
                for (int j = 0; j < 2; j++)
                {
                    ColumnDefinition debugColDef = new ColumnDefinition();
                    sectionGrid.ColumnDefinitions.Add(debugColDef);
                }

                var PPPNameBorder = GetPropertyNameControlByPPP(ppp, enumGridType);
                sectionGrid.Children.Add(PPPNameBorder);
                Grid.SetColumn(PPPNameBorder, 0);
               
                List<PartPortProperty> PPPList = new List<PartPortProperty>();

                try
                {
                    // An item counts when its Name or DisplayName equals the template's. A shorter
                    // list or a non-PartPortProperty item throws here, and the catch then drops
                    // the whole row, including the name control already built.
                    foreach (var PartPortProperties in PartPortPropertiesList)
                    {
                        var temp = PartPortProperties[iLoop] as PartPortProperty;

                        if (temp.Name == ppp.Name || temp.DisplayName == ppp.DisplayName)
                        {
                            PPPList.Add(temp);
                        }
                    }
                }
                catch (Exception)
                { 
                    continue;
                }
                {

                    // One value control is built for all matched properties together.
                    var PPPValueControl = GetPropertyValueListControlByPPP(sectionGrid, PPPList, enumGridType, bSkipReadOnlyParam);

                    if (!bCompare)
                    {
                        PPPValueControl.IsEnabled = false;
                    }

                    sectionGrid.Children.Add(PPPValueControl);
                    Grid.SetColumn(PPPValueControl, 1);

                    if (enumGridType == GridType.eComponentRegularPropertyGrid)
                    {
                        this.ComponentRegularPropertyGrid.PropertiesContainer.Children.Add(sectionGrid);
                    }
                    else if (enumGridType == GridType.ePortRegularPropertyGrid)
                    {
                        if (!this.PortRegularPropertyGrid.PropertiesContainer.Children.Contains(GeneralTabConnectPortFoot))
                        {
                            this.PortRegularPropertyGrid.PropertiesContainer.Children.Add(GeneralTabConnectPortFoot);
                        }
                        this.PortRegularPropertyGrid.PropertiesContainer.Children.Add(sectionGrid);
                    }
                    else if (enumGridType == GridType.ePortGraphicPropertyGrid)
                    {
                        if (!this.PortGraphicPropertyGrid.PropertiesContainer.Children.Contains(SizeTabConnectPortFoot))
                        {
                            this.PortGraphicPropertyGrid.PropertiesContainer.Children.Add(SizeTabConnectPortFoot);
                        }
                        this.PortGraphicPropertyGrid.PropertiesContainer.Children.Add(sectionGrid);
                    }
                    else if (enumGridType == GridType.eComponentSizePropertyGrid)
                    {
                        if (HelperUtils.ActuatorHeight == ppp.Name)
                        {
                            if (PPPValueControl is TextBox)
                            {
                                // Row i of actuator_table takes the value of the i-th matched
                                // property, with null stored as an empty string. Columns 3 and 4
                                // get the component-size height and width, and columns 1 and 2 the
                                // size-parameter ones. actuator_table must hold at least
                                // PPPList.Count rows.
                                for(int row = 0;row < PPPList.Count;++row)
                                {
                                  actuator_table.Rows[row][3]=(PPPList[row].PropertyValue??string.Empty).ToString();
                                }
                            }

                            ActuatorHeightAndWidthPanel.Children.Add(sectionGrid);
                            PPPValueControl.SetBinding(Control.IsEnabledProperty, actuatorEnableBinding);
                        }
                        else if (HelperUtils.ActuatorWidth == ppp.Name)
                        {
                            if (PPPValueControl is TextBox)
                            {
                                for (int row = 0; row < PPPList.Count; ++row)
                                {
                                  actuator_table.Rows[row][4]=(PPPList[row].PropertyValue??string.Empty).ToString();
                                }
                            }

                            ActuatorHeightAndWidthPanel.Children.Add(sectionGrid);
                            PPPValueControl.SetBinding(Control.IsEnabledProperty, actuatorEnableBinding);
                        }
                        else
                            this.ComponentSizePropertyGrid.PropertiesContainer.Children.Add(sectionGrid);
                        ActuatorHeightAndWidthPanel.Visibility = (ActuatorHeightAndWidthPanel.Children.Count > 1 ? Visibility.Visible : Visibility.Hidden);
                    }
                    else if (enumGridType == GridType.eSizeParameterGrid)
                    {
                        if (ppp.Name.Contains(Properties.Resources.IDS_ACTUATOR_HEIGHT))
                        {
                            if (PPPValueControl is TextBox)
                            {
                                // These parameter-side values in columns 1 and 2 are what a
                                // cleared component-size actuator height or width is restored
                                // from.
                                for (int row = 0; row < PPPList.Count; ++row)
                                {
                                  actuator_table.Rows[row][1]=(PPPList[row].PropertyValue??string.Empty).ToString();
                                }
                            }
                        }
                        else if (ppp.Name.Contains(Properties.Resources.IDS_ACTUATOR_WIDTH))
                        {
                            if (PPPValueControl is TextBox)
                            {
                                for (int row = 0; row < PPPList.Count; ++row)
                                {
                                  actuator_table.Rows[row][2]=(PPPList[row].PropertyValue??string.Empty).ToString();
                                }
                            }
                        }
                        this.PartGeometryGrid.PropertiesContainer.Children.Add(sectionGrid);
                    }
                }
            }
        }
    }
}
