/*
 * Handles the port side of the catalog properties control: switching a part family between "all
 * ports" and single-port editing, copying the shown port's values onto every other port, stepping
 * through ports, and filling the property grids for the current kind of multi-selection. The two
 * all-port checkbox handlers run UpdatePortProperties, which calls
 * OverwritePortPropertiesWithCurrentPort for each port index; that in turn calls
 * UpdateGeneralProperty or UpdateSizeProperty. Before a family's first real change, these ask the
 * user once through HandleModifyPortPropertyFirstPerFamily and record the answer in
 * IsPortChangeHandled. Port navigation changes m_showPortIndex and raises eMainPortIndexChanged
 * through m_SnCManager. The Fill methods read m_showPortIndex, m_partFamilyMultiSelectType, the
 * current part or part list and the family wrappers to choose which property lists reach
 * PopulateGridOnPropertiesList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections;

using Autodesk.ZenlaTro.DataObjects;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using System.Diagnostics.CodeAnalysis;
using Autodesk.ZenlaTro.PartsRepository;


using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

using Autodesk.ZenlaTro.PnP3dContentMgd;
using System.Xml.Linq;
using Autodesk.ZenlaTro.PnP3dContentMigration;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.ExtensionMethods;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class CatalogProperties : UserControl
    {
        /// <summary>
        /// CLR wrapper over ValveMappingButtonEnableProperty. WPF bindings and styles read and
        /// write the dependency property directly, so any logic added to this getter or setter
        /// would not run for them.
        /// </summary>
        public bool ValveMappingButtonEnable
        {
            set { SetValue(ValveMappingButtonEnableProperty, value); }
            get { return (bool)GetValue(ValveMappingButtonEnableProperty); }
        }

        /// <summary>
        /// Nullable wrapper over ActuatorEnableProperty, so it can hold true, false or null. As
        /// with any dependency property wrapper, bindings bypass this setter.
        /// </summary>
        public bool? ActuatorEnable
        {
            set
            {
                SetValue(ActuatorEnableProperty, value);
            }
            get { return (bool?)GetValue(ActuatorEnableProperty); }
        }


        /// <summary>
        /// Click All Port CheckBox in Main Properties Tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllGeneralPortCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking skips the overwrite entirely; the UI refresh below still runs with the
            // unchecked state.
            if (AllPortGeneralPropertyCheckBox.IsChecked.Value)
            {
                // bOverwrite is tri-state: true or null copies the shown port's general values
                // onto every port of every part, and false leaves the data alone. Any cancel from
                // the prompt stops the loop and returns early, so the UI refresh and size list
                // update are skipped.
                if (bOverwrite == true || bOverwrite == null)
                {
                    foreach (Part part in m_CurrentPartFamily.Parts)
                    {
                        if (!UpdatePortProperties(part, PortPart.eGeneric))
                        {
                            AllPortGeneralPropertyCheckBox.IsChecked = false; //update UI,cancel checkbox selection
                            return;
                        }
                    }
                }
                // With bOverwrite false the "all ports" mode is refused, so the box is cleared
                // before UpdatePortGenericUI reads it.
                if (bOverwrite != null && bOverwrite == false)
                {
                    AllPortGeneralPropertyCheckBox.IsChecked = false; //update UI,cancel the check of AllPortGeneralPropertyCheckBox
                }
            }
            UpdatePortGenericUI(AllPortGeneralPropertyCheckBox.IsChecked.Value); // Update UI whatever bOverwrite is true or false, in case that bOverwrite == false.
            UpdateSizeListView();
        }

        private void AllSizePortCheckBox_Click(object sender, RoutedEventArgs e)
        {

            // All-ports mode for size values is only applied when one part family is selected. For
            // any other selection kind the box keeps its checked state, and UpdatePortGraphicUI
            // only disables the footer.
            if (AllPortSizePropertyCheckBox.IsChecked.Value && m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSamePartFamily)
            {
                // Same tri-state rule as the general checkbox, but port size values are kept per
                // part, so every part of the family is overwritten separately.
                if (bOverwrite == true || bOverwrite == null)
                {
                    foreach (Part part in m_CurrentPartFamily.Parts)
                    {
                        if (!UpdatePortProperties(part, PortPart.eGraphic))
                        {
                            AllPortSizePropertyCheckBox.IsChecked = false; //update UI,cancel checkboxing
                            return;
                        }
                    }
                }
                if (bOverwrite != null && bOverwrite == false)
                {
                    AllPortSizePropertyCheckBox.IsChecked = false;//update UI
                }
            }
            UpdatePortGraphicUI(AllPortSizePropertyCheckBox.IsChecked.Value); // Update UI whatever bOverwrite is true or false, in case that bOverwrite == false.
            UpdateSizeListView();
        }

        /// <summary>
        /// Update the text content of textblock according to str.
        /// </summary>
        /// <param name="tb">The textblock ready to be updated</param>
        /// <param name="str">The new content of the textblock</param>
        private void SetBoldText(TextBlock tb, string str)
        {
            // Clearing first replaces the earlier text instead of appending another bold run to
            // it.
            tb.Inlines.Clear();
            tb.Inlines.Add(new Bold(new Run(str)));
        }

        /// <summary>
        /// Update the properties of the port in the part family when the all port property check box is checked.
        /// </summary>
        /// <param name="part">The part which shows the current part which is under process.</param>
        /// <param name="portPart">Which part of port will be overwrited.</param>
        /// <returns>Return false if cancel during the operation</returns>
        private bool UpdatePortProperties(Part part, PortPart portPart)
        {
            // Index 0 up to Ports.Count - 1, including the shown port itself. Comparing that port
            // with itself finds no differing values, so it is left unchanged. For example, with 3
            // ports and the shown index at 0, only ports 1 and 2 can receive values. The first
            // false return stops the loop, so later ports keep their old values.
            for (int i = 0; i < part.Ports.Count; ++i)
            {
                if (!OverwritePortPropertiesWithCurrentPort(part, i, portPart))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Updating the part general tab UI of its content checked or unchecked
        /// </summary>
        /// <param name="status">Indicates whether the portGeneral check box is checked or not.</param>
        private void UpdatePortGenericUI(bool status)
        {
            // The arrow control's Tag holds the indicator TextBlock. Without it the method returns
            // before touching the shared list or the enabled state.
            TextBlock tbPortIndicator = GeneralPropertiesTabPortArrows.Tag as TextBlock;
            if (tbPortIndicator == null) { return; }
            // For a mixed selection, all-ports sharing is not tracked; the connect-port footer is
            // just disabled.
            if (m_partFamilyMultiSelectType != PartFamilyMultiSelectType.eSamePartFamily)
            {
                GeneralTabConnectPortFoot.IsEnabled = false;
            }
            else
            {
                if (status == true)
                {
                    // m_GeneralPortsSharedList records which family IDs are in "all ports" mode.
                    // The Contains checks keep each ID listed at most once and make removal a
                    // no-op when the ID is absent.
                    if (!m_GeneralPortsSharedList.Contains(m_CurrentPart.PartFamilyID))
                    {
                        m_GeneralPortsSharedList.Add(m_CurrentPart.PartFamilyID);
                    }
                    // While every port is edited together, stepping between ports is turned off
                    // and the label reads "all ports".
                    GeneralPropertiesTabPortArrows.IsEnabled = false;
                    SetBoldText(tbPortIndicator, Properties.Resources.IDS_CP_ALL_PORTS);
                }
                else
                {
                    if (m_GeneralPortsSharedList.Contains(m_CurrentPart.PartFamilyID))
                    {
                        m_GeneralPortsSharedList.Remove(m_CurrentPart.PartFamilyID);
                    }
                    GeneralPropertiesTabPortArrows.IsEnabled = true;
                    // Shown index is zero-based and the label is one-based; index 0 fills both
                    // placeholders with 1.
                    SetBoldText(tbPortIndicator, string.Format(Properties.Resources.IDS_CP_CURRENT_PORT, m_showPortIndex + 1, m_showPortIndex + 1));
                }
            }
        }

        /// <summary>
        /// Mirrors UpdatePortGenericUI for the size tab. It uses SizePropertiesTabPortArrows,
        /// SizeTabConnectPortFoot and m_GraphicPortsSharedList, so general and size sharing are
        /// tracked separately for each family.
        /// </summary>
        private void UpdatePortGraphicUI(bool status)
        {
            TextBlock tbPortIndicator = SizePropertiesTabPortArrows.Tag as TextBlock;
            if (tbPortIndicator == null) { return; }
            if (m_partFamilyMultiSelectType != PartFamilyMultiSelectType.eSamePartFamily)
            {
                SizeTabConnectPortFoot.IsEnabled = false;
            }
            else
            {
                if (status == true)
                {
                    if (!m_GraphicPortsSharedList.Contains(m_CurrentPart.PartFamilyID))
                    {
                        m_GraphicPortsSharedList.Add(m_CurrentPart.PartFamilyID);
                    }
                    SizePropertiesTabPortArrows.IsEnabled = false;
                    SetBoldText(tbPortIndicator, Properties.Resources.IDS_CP_ALL_PORTS);
                }
                else
                {
                    if (m_GraphicPortsSharedList.Contains(m_CurrentPart.PartFamilyID))
                    {
                        m_GraphicPortsSharedList.Remove(m_CurrentPart.PartFamilyID);
                    }
                    SizePropertiesTabPortArrows.IsEnabled = true;
                    SetBoldText(tbPortIndicator, string.Format(Properties.Resources.IDS_CP_CURRENT_PORT, m_showPortIndex + 1, m_showPortIndex + 1));
                }
            }
        }
        /// <summary>
        /// Update the port properties with the indicated port.
        /// </summary>
        /// <param name="part">The part being evaluated for update.</param>
        /// <param name="portIndex">The current port index.</param>
        /// <param name="portPart">Which part of port will be overwrited.</param>
        /// <returns>Return false if cancelled during the operation</returns>
        private bool OverwritePortPropertiesWithCurrentPort(Part part, int portIndex, PortPart portPart)
        {
            // A null part or an out-of-range index returns false. Callers treat false as a cancel,
            // so this also stops their loops.
            if (part == null)
            {
                return false;
            }
            if (portIndex < 0 || portIndex >= part.Ports.Count)
            {
                return false;
            }
            bool retStatus = true;
            switch (portPart)
            {
                // General port values are stored per family, so the part argument is not needed on
                // this path.
                case PortPart.eGeneric:
                    if (!UpdateGeneralProperty(portIndex))
                    {
                        retStatus = false;
                    }
                    break;
                case PortPart.eGraphic:
                    if (!UpdateSizeProperty(part, portIndex))
                    {
                        retStatus = false;
                    }
                    break;
                // The compound &= still evaluates UpdateGeneralProperty when the size update
                // returned false. The result is true only if both updates returned true.
                case PortPart.eAll:
                    retStatus = UpdateSizeProperty(part, portIndex);
                    retStatus &= UpdateGeneralProperty(portIndex);
                    break;
            }
            return retStatus;
        }

        /// <summary>
        /// Update general properties
        /// </summary>
        /// <param name="portIndex"></param>
        /// <returns></returns>
        private bool UpdateGeneralProperty(int portIndex)
        {
            // Source is the port currently shown (m_showPortIndex) and target is portIndex, both
            // taken from the family-wide general port collections. Because these are shared by the
            // family, when the all-ports handler repeats this for each part, later parts find
            // equal values and change nothing.
            PortPropertiesKeyValueCollection currPortProperties = CurrentPartFamilyWrapper.PortsGeneralProperties[m_showPortIndex];
            PortPropertiesKeyValueCollection targetPortProperties = CurrentPartFamilyWrapper.PortsGeneralProperties[portIndex];
            for (int i = 0; i < currPortProperties.Count; ++i)
            {
                PartPortProperty currPartPP = currPortProperties[i];

                // A value is copied only when its name is not the port name, the target has a
                // property of the same name, and the string forms differ. Port names stay unique,
                // and unchanged values cause no prompt.
                if (string.Compare(currPartPP.Name, HelperUtils.PortName, true) != 0 &&  //exclude courrent port name
                    targetPortProperties.Contains(currPartPP.Name)
                    && currPartPP.PropertyValue.SafeToString() != targetPortProperties[currPartPP.Name].PropertyValue.SafeToString())
                {
                    // Only the first real change in a family asks the user. Any answer other than
                    // eModify returns false, which cancels the whole all-ports operation in the
                    // caller.
                    if (!CurrentPartFamilyWrapper.IsPortChangeHandled)
                    {
                        if (HandleModifyPortPropertyFirstPerFamily() != PortPropertyReaction.eModify)
                        {
                            return false;
                        }
                    }
                    // HandleModifyPortPropertyFirstPerFamily method has promised that user will not click Cancel button
                    CurrentPartFamilyWrapper.PortsGeneralProperties.UpdatePortGeneralProperty(portIndex, currPartPP.Name, currPartPP.PropertyValue);
                    // Refreshes the sub-port size record IDs after every general value written.
                    UpdateAllSubPortSizeRecordId();
                    // Once set, later differing values in this family are written without asking
                    // again.
                    CurrentPartFamilyWrapper.IsPortChangeHandled = true;
                }
            }
            return true;
        }

        private bool UpdateSizeProperty(Part part, int portIndex)
        {
            // Size values live in each part's non-general collection, keyed by PartGuid, so the
            // shown port and the target port are both read from this part.
            PartNonGeneralPropertiesKeyValueCollection nonGeneralPPPCollection = CurrentPartFamilyWrapper.PartsNonGeneralProperties[part.PartGuid];
            PortNonGeneralProperties currNonGeneralPPP = nonGeneralPPPCollection.Ports[m_showPortIndex];
            PortNonGeneralProperties targetNonGeneralPPP = nonGeneralPPPCollection.Ports[portIndex];
            for (int i = 0; i < currNonGeneralPPP.Count; ++i)
            {
                PartPortProperty currPartPP = currNonGeneralPPP[i];

                // Uses the same filter as UpdateGeneralProperty: skip the port name, require a
                // matching target name, and act only on a differing string value.
                if (string.Compare(currPartPP.Name, HelperUtils.PortName, true) != 0 //exclude indicated port name
                    && targetNonGeneralPPP.Contains(currPartPP.Name)
                    && currPartPP.PropertyValue.SafeToString() != targetNonGeneralPPP[currPartPP.Name].PropertyValue.SafeToString())
                {
                    // Shares the once-per-family prompt flag with the general path, so one eModify
                    // answer covers both general and size changes.
                    if (!CurrentPartFamilyWrapper.IsPortChangeHandled)
                    {
                        if (HandleModifyPortPropertyFirstPerFamily() != PortPropertyReaction.eModify)
                        {
                            return false;
                        }
                    }
                    // HandleModifyPortPropertyFirstPerFamily method has promised that user will not click Cancel button

                    nonGeneralPPPCollection.UpdatePortParameter(portIndex, currPartPP.Name, currPartPP.PropertyValue);
                    // Nominal diameter is also written into the Part's own port data so the part
                    // stays consistent with the wrapper's collection; other size values are
                    // written to the collection only.
                    if (HelperUtils.NominalDiameter == currPartPP.Name)
                    {
                        //for the parameter of Nominal Diameter, we should keep the parts value also up-to-date here.
                        part.Ports[portIndex][HelperUtils.NominalDiameter] = currPartPP.PropertyValue;
                    }
                    // Set after the write so the next differing value skips the prompt.
                    CurrentPartFamilyWrapper.IsPortChangeHandled = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Called when ShowPreviousPortCmd command checking if it can be executed.
        /// </summary>
        private void ShowPreviousPortCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            bool canEx = false;
            // Enabled only above index 0. At index 0, and at -1 when no ports exist, "previous" is
            // unavailable.
            if (m_showPortIndex > 0)
            {
                canEx = true;
            }
            e.CanExecute = canEx;
        }

        /// <summary>
        /// Called when executing ShowPreviousPortCmd command. 
        /// </summary>
        private void ShowPreviousPortCmd_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // CanExecute keeps the index above 0, so decrementing stays at 0 or above. Listeners
            // receive the new index through the eMainPortIndexChanged event.
            --m_showPortIndex;
            IntData m_ShowPortIndex = new IntData(this.m_showPortIndex);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eMainPortIndexChanged, m_ShowPortIndex));
        }

        /// <summary>
        /// Called when ShowNextPortCmd command checking if it can be executed.
        /// </summary>
        private void ShowNextPortCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            bool canEx = false;
            // Besides computing CanExecute, this also enables or disables the connect-port footers
            // each time WPF queries the command.
            if (m_showPortIndex != -1)//-1:empty part
            {
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSamePartFamily && (m_CurrentPart != null))
                {
                    // Footers are enabled only for a single family whose current part has at least
                    // two ports to connect.
                    GeneralTabConnectPortFoot.IsEnabled = m_CurrentPart.Ports.Count > 1;
                    SizeTabConnectPortFoot.IsEnabled = m_CurrentPart.Ports.Count > 1;
                    // Next is allowed while the index is below the last port. With 3 ports, index
                    // 1 gives 1 < 2 (true) and index 2 gives 2 < 2 (false).
                    canEx = m_showPortIndex < m_CurrentPart.Ports.Count - 1;
                }
                else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript && (m_CurrentPartList != null))
                {
                    GeneralTabConnectPortFoot.IsEnabled = false;
                    SizeTabConnectPortFoot.IsEnabled = false;
                    // For parts of the same class and script, the first part in the list sets the
                    // port count. Other selection kinds leave CanExecute false.
                    canEx = m_showPortIndex < m_CurrentPartList[0].Ports.Count - 1;
                }
            }
            e.CanExecute = canEx;
        }

        /// <summary>
        /// Called when executing ShowNextPortCmd command. 
        /// </summary>
        private void ShowNextPortCmd_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Counterpart of ShowPreviousPortCmd_Executed; CanExecute keeps the new index below
            // the current part's port count.
            ++m_showPortIndex;
            IntData m_ShowPortIndex = new IntData(this.m_showPortIndex);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eMainPortIndexChanged, m_ShowPortIndex));
        }

        /// <summary>
        /// A method to set the portindex as the indicated port index, and raise the event.
        /// </summary>
        /// <param name="portIndex">The indicated port index</param>
        private void ShowIndicatedPort(int portIndex)
        {
            // Re-selecting the port already shown raises no event and does not move focus.
            if (portIndex != m_showPortIndex)
            {
                m_showPortIndex = portIndex;
                IntData indicatedPortIndex = new IntData(portIndex);
                m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.eMainPortIndexChanged, indicatedPortIndex));
                // Focus returns to the properties tabs after the index changes.
                PropertiesTabControl.Focus();
            }
        }

        /// <summary>
        /// Fill the current part's properties into the indicated grid.
        /// </summary>
        /// <param name="bOnlyEditableProperties">Indicates whether only fill the editable properties</param>
        /// <param name="gridType">The indices show which gird will be populated.</param>
        private void FillPropertiesValueToGrids(bool bOnlyEditableProperties, GridType gridType)
        {
            // Dispatches on the grid type. The size parameter grid ignores
            // bOnlyEditableProperties, and a grid type not listed here fills nothing.
            switch (gridType)
            {
                case GridType.eComponentRegularPropertyGrid:
                    {
                        FillComponentRegularPropertyGrid(bOnlyEditableProperties);
                        break;
                    }
                case GridType.eComponentSizePropertyGrid:
                    {
                        FillComponentSizePropertyGrid(bOnlyEditableProperties);
                        break;
                    }
                case GridType.ePortRegularPropertyGrid:
                    {
                        FillPortRegularPropertyGrid(bOnlyEditableProperties);
                        break;
                    }
                case GridType.ePortGraphicPropertyGrid:
                    {
                        FillPortGraphicPropertyGrid(bOnlyEditableProperties);
                        break;
                    }
                case GridType.eSizeParameterGrid:
                    {
                        FillSizeParameterGrid();
                        break;
                    }
            }
        }

        /// <summary>
        /// Fill the properties of current part(s) into the component regular property grid.
        /// </summary>
        /// <param name="bOnlyEditableProperties">Indicates whether only fill the editable properties</param>
        private void FillComponentRegularPropertyGrid(bool bOnlyEditableProperties)
        {
            // Chooses the source lists by selection kind: one list for a single family, a list per
            // family wrapper (compared) for same-class selections, and only the first wrapper
            // (read-only entries skipped) for different classes.
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSamePartFamily)
            {
                var item = CurrentPartFamilyWrapper.PartGeneralProperties.Values;
                PopulateGridOnPropertiesList(item, bOnlyEditableProperties, GridType.eComponentRegularPropertyGrid);
            }
            else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassDifScript)
            {
                // One general property list per selected family. bCompare lets
                // PopulateGridOnPropertiesList weigh the families' values against each other.
                List<ArrayList> ps = new List<ArrayList>();
                foreach (PartFamilyWrapper pfw in CurrentPartFamilyWrapperList)
                {
                    var pfwItem = pfw.PartGeneralProperties.Values;
                    ps.Add(pfwItem);
                }

                PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.eComponentRegularPropertyGrid, bSkipReadOnlyParam: false, bCompare: true);
            }
            else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
            {
                List<ArrayList> ps = new List<ArrayList>();
                foreach (PartFamilyWrapper pfw in CurrentPartFamilyWrapperList)
                {
                    var pfwItem = pfw.PartGeneralProperties.Values;
                    ps.Add(pfwItem);
                }

                PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.eComponentRegularPropertyGrid, bSkipReadOnlyParam: false, bCompare: true);
            }
            else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eDifClassDifScript)
            {
                List<ArrayList> ps = new List<ArrayList>();
                // Only the first wrapper is used; read-only parameters are skipped and nothing is
                // compared.
                ps.Add(CurrentPartFamilyWrapperList[0].PartGeneralProperties.Values);

                //In this case, multiselection parts have no effect.
                PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.eComponentRegularPropertyGrid, bSkipReadOnlyParam: true, bCompare: false);
            }
        }

        /// <summary>
        /// Some users may prefer to use shorter name to identify actuator's width and height parameters in Step#3
        /// </summary>
        /// <param name="SizeComponentRegularPPP"></param>
        private void UpdatePropertyDisplayName(ArrayList SizeComponentRegularPPP)
        {
            // Changes DisplayName on the PartPortProperty objects themselves, so every holder of
            // the same objects sees the new names. Elements that are not PartPortProperty are
            // skipped.
            foreach (object element in SizeComponentRegularPPP)
            {
                PartPortProperty PPP = element as PartPortProperty;
                if (PPP == null)
                {
                    continue;
                }
                // Exact match against the HelperUtils names; any other display name is left as it
                // is.
                if (HelperUtils.ActuatorHeight == PPP.DisplayName)
                {
                    PPP.DisplayName = Properties.Resources.IDS_ACTUATOR_HEIGHT;
                }
                else if (HelperUtils.ActuatorWidth == PPP.DisplayName)
                {
                    PPP.DisplayName = Properties.Resources.IDS_ACTUATOR_WIDTH;
                }
            }
        }

        private void FillComponentSizePropertyGrid(bool bOnlyEditableProperties)
        {
            // m_SizeListMultipleSelect means several size rows are selected, so one list per
            // selected part is gathered and compared.
            if (m_SizeListMultipleSelect)
            {
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSamePartFamily)
                {
                    List<ArrayList> ps = new List<ArrayList>();
                    // In a single family, every selected part's values come from
                    // CurrentPartFamilyWrapper, keyed by PartGuid.
                    foreach (Part currPart in m_CurrentPartList)
                    {
                        var item = CurrentPartFamilyWrapper.PartsNonGeneralProperties[currPart.PartGuid].Values;
                        UpdatePropertyDisplayName(item);
                        ps.Add(item);
                    }
                    PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.eComponentSizePropertyGrid, bSkipReadOnlyParam: false, bCompare: true);
                }
                else
                {
                    List<ArrayList> ps = new List<ArrayList>();
                    // In a multi-family selection, each part's owning wrapper is found with
                    // Parts.Contains. The first match wins, and a part that no wrapper contains
                    // adds nothing.
                    foreach (Part currPart in m_CurrentPartList)
                    {
                        foreach (var currPFW in CurrentPartFamilyWrapperList)
                        {
                            if (currPFW.PartFamily.Parts.Contains(currPart))
                            {
                                var item = currPFW.PartsNonGeneralProperties[currPart.PartGuid].Values;
                                UpdatePropertyDisplayName(item);
                                ps.Add(item);
                                break;
                            }
                        }
                    }
                    // bAllVaries decides whether read-only parameters are skipped in this compared
                    // view.
                    PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.eComponentSizePropertyGrid, bSkipReadOnlyParam: bAllVaries, bCompare: true);
                }
            }
            else // Select only one part, or none part.
            {
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSamePartFamily)
                {
                    // With one part or none selected in a single family, the current part's list
                    // is passed alone, with no comparison.
                    var item = CurrentPartFamilyWrapper.PartsNonGeneralProperties[m_CurrentPart.PartGuid].Values;
                    UpdatePropertyDisplayName(item);
                    PopulateGridOnPropertiesList(item, bOnlyEditableProperties, GridType.eComponentSizePropertyGrid);
                }
                else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
                {
                    List<ArrayList> ps = new List<ArrayList>();
                    foreach (Part currPart in m_CurrentPartList)
                    {
                        foreach (var currPFW in CurrentPartFamilyWrapperList)
                        {
                            if (currPFW.PartFamily.Parts.Contains(currPart))
                            {
                                var item = currPFW.PartsNonGeneralProperties[currPart.PartGuid].Values;
                                UpdatePropertyDisplayName(item);
                                ps.Add(item);
                                break;
                            }
                        }
                    }
                    PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.eComponentSizePropertyGrid, bSkipReadOnlyParam: bAllVaries, bCompare: true);
                }
                else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassDifScript)
                {
                    List<ArrayList> ps = new List<ArrayList>();
                    foreach (Part currPart in m_CurrentPartList)
                    {
                        foreach (var currPFW in CurrentPartFamilyWrapperList)
                        {
                            if (currPFW.PartFamily.Parts.Contains(currPart))
                            {
                                var item = currPFW.PartsNonGeneralProperties[currPart.PartGuid].Values;
                                UpdatePropertyDisplayName(item);
                                ps.Add(item);
                                break;
                            }
                        }
                    }
                    PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.eComponentSizePropertyGrid, bSkipReadOnlyParam: bAllVaries, bCompare: false);
                }
                else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eDifClassDifScript)
                {
                    // For different classes only the first part that yields a list is shown. The
                    // break after the inner search stops once one list is collected, and parts
                    // with no owning wrapper are passed over until one is found.
                    List<ArrayList> ps = new List<ArrayList>();
                    foreach (Part currPart in m_CurrentPartList)
                    {
                        foreach (var currPFW in CurrentPartFamilyWrapperList)
                        {
                            if (currPFW.PartFamily.Parts.Contains(currPart))
                            {
                                var item = currPFW.PartsNonGeneralProperties[currPart.PartGuid].Values;
                                UpdatePropertyDisplayName(item);
                                ps.Add(item);
                                break;
                            }
                        }
                        if (ps.Count == 1)
                        {
                            break;
                        }
                    }
                    // Read-only parameters are skipped and values are not compared, as in the
                    // other different-class grids.
                    PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.eComponentSizePropertyGrid, bSkipReadOnlyParam: true, bCompare: false);
                }
            }

        }

        /// <summary>
        /// Fill the general properties of the shown port into the port regular property grid.
        /// </summary>
        private void FillPortRegularPropertyGrid(bool bOnlyEditableProperties)
        {
            // Port general values come from the family-wide collection at the shown port index, so
            // the part selection does not matter here.
            if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSamePartFamily)
            {
                if (CurrentPartFamilyWrapper.IsActuator)
                {
                    return;// actuator part will not to use current method, content util will call the other content component method to fill the data. 
                }
                var item = CurrentPartFamilyWrapper.PortsGeneralProperties[m_showPortIndex].Values;
                PopulateGridOnPropertiesList(item, bOnlyEditableProperties, GridType.ePortRegularPropertyGrid);
            }
            else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassDifScript)
            {
                // A single actuator family anywhere in the list stops the whole fill, even after
                // other families' lists have been gathered, and leaves the grid as it was.
                List<ArrayList> ps = new List<ArrayList>();
                foreach (PartFamilyWrapper pfw in CurrentPartFamilyWrapperList)
                {
                    if (pfw.IsActuator)
                    {
                        return;// actuator part will not to use current method, content util will call the other content component method to fill the data. 
                    }
                    var item = pfw.PortsGeneralProperties[m_showPortIndex].Values;
                    ps.Add(item);
                }

                // Same-class families with different scripts are listed here without comparison
                // (bCompare false). The component grid, by contrast, compares them.
                PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.ePortRegularPropertyGrid, bSkipReadOnlyParam: false, bCompare: false);
            }
            else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
            {
                List<ArrayList> ps = new List<ArrayList>();
                foreach (PartFamilyWrapper pfw in CurrentPartFamilyWrapperList)
                {
                    if (pfw.IsActuator)
                    {
                        return;// actuator part will not to use current method, content util will call the other content component method to fill the data. 
                    }
                    var item = pfw.PortsGeneralProperties[m_showPortIndex].Values;
                    ps.Add(item);
                }

                PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.ePortRegularPropertyGrid, bSkipReadOnlyParam: false, bCompare: true);
            }
            else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eDifClassDifScript)
            {
                List<ArrayList> ps = new List<ArrayList>();
                // Only the first wrapper's shown port is used; read-only parameters are skipped.
                ps.Add(CurrentPartFamilyWrapperList[0].PortsGeneralProperties[m_showPortIndex].Values);

                //In this case, multiselection parts have no effect.
                PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.ePortRegularPropertyGrid, bSkipReadOnlyParam: true, bCompare: false);
            }
        }

        /// <summary>
        /// This overload looks only in CurrentPartFamilyWrapper.
        /// </summary>
        private ArrayList FillPortGraphicPPP(string guid, int portIndex)
        {
            // Reads the port's non-general values for a part in the current family. The guid must
            // be a key of PartsNonGeneralProperties and portIndex must be inside that part's port
            // list.
            var port_item = CurrentPartFamilyWrapper.PartsNonGeneralProperties[guid].Ports[portIndex].Values;
            return port_item;

        }

        /// <summary>
        /// Searches every selected family for the one whose Parts contains this part and returns
        /// that port's values. Returns null when no wrapper holds the part; callers skip null
        /// results.
        /// </summary>
        private ArrayList FillPortGraphicPPP(Part part, int portIndex)
        {
            foreach (var currPFW in CurrentPartFamilyWrapperList)
            {
                if (currPFW.PartFamily.Parts.Contains(part))
                {
                    var port_item = currPFW.PartsNonGeneralProperties[part.PartGuid].Ports[portIndex].Values;
                    return port_item;
                }
            }
            return null;
        }
        private void FillPortGraphicPropertyGrid(bool bOnlyEditableProperties)
        {
            // Same layout as FillComponentSizePropertyGrid, but each list holds one port's size
            // values at m_showPortIndex instead of the component's.
            if (m_SizeListMultipleSelect)
            {
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSamePartFamily)
                {
                    // Only the single-family branches check for actuators; actuator families in
                    // the multi-family branches are still gathered.
                    if (CurrentPartFamilyWrapper.IsActuator)
                    {
                        return; // actuator part will not to use current method, content util will call the other content component method to fill the data. 
                    }
                    List<ArrayList> ps = new List<ArrayList>();
                    // Each selected part adds its own list for the shown port, so the grid can
                    // compare the values across parts.
                    foreach (Part currPart in m_CurrentPartList)
                    {
                        var port_item = FillPortGraphicPPP(currPart.PartGuid, m_showPortIndex);
                        ps.Add(port_item);

                    }
                    PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.ePortGraphicPropertyGrid, bSkipReadOnlyParam: false, bCompare: true);
                }
                else
                {
                    List<ArrayList> ps = new List<ArrayList>();
                    foreach (Part currPart in m_CurrentPartList)
                    {
                        ArrayList item = FillPortGraphicPPP(currPart, m_showPortIndex);
                        if (item != null)
                        {
                            ps.Add(item);
                        }
                    }
                    PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.ePortGraphicPropertyGrid, bSkipReadOnlyParam: bAllVaries, bCompare: true);
                }
            }
            else // Select only one part, or none part.
            {
                if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSamePartFamily)
                {
                    if (CurrentPartFamilyWrapper.IsActuator)
                    {
                        return; // actuator part will not to use current method, content util will call the other content component method to fill the data. 
                    }
                    // Single part of one family: its shown port's values go in alone, without
                    // comparison.
                    var port_item = FillPortGraphicPPP(m_CurrentPart.PartGuid, m_showPortIndex);
                    PopulateGridOnPropertiesList(port_item, bOnlyEditableProperties, GridType.ePortGraphicPropertyGrid);
                }
                else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassSameScript)
                {
                    List<ArrayList> ps = new List<ArrayList>();
                    foreach (Part currPart in m_CurrentPartList)
                    {
                        ArrayList port_item = FillPortGraphicPPP(currPart, m_showPortIndex);
                        if (port_item != null)
                        {
                            ps.Add(port_item);
                        }
                    }
                    PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.ePortGraphicPropertyGrid, bSkipReadOnlyParam: bAllVaries, bCompare: true);
                }
                else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eSameClassDifScript)
                {
                    List<ArrayList> ps = new List<ArrayList>();
                    foreach (Part currPart in m_CurrentPartList)
                    {
                        ArrayList port_item = FillPortGraphicPPP(currPart, m_showPortIndex);
                        if (port_item != null)
                        {
                            ps.Add(port_item);
                        }
                    }
                    PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.ePortGraphicPropertyGrid, bSkipReadOnlyParam: bAllVaries, bCompare: false);
                }
                else if (m_partFamilyMultiSelectType == PartFamilyMultiSelectType.eDifClassDifScript)
                {
                    List<ArrayList> ps = new List<ArrayList>();
                    foreach (Part currPart in m_CurrentPartList)
                    {
                        ArrayList port_item = FillPortGraphicPPP(currPart, m_showPortIndex);
                        if (port_item != null)
                        {
                            ps.Add(port_item);
                        }
                        // The count check runs after every part, so the loop stops at the first
                        // part whose port list was found. Parts with no owning wrapper are passed
                        // over.
                        if (ps.Count == 1)
                        {
                            break;
                        }
                    }
                    PopulateGridOnPropertiesList(ps, bOnlyEditableProperties, GridType.ePortGraphicPropertyGrid, bSkipReadOnlyParam: true, bCompare: false);
                }
            }
        }

        /// <summary>
        /// Returns the geometry parameters of the part with this guid. When the family's script
        /// name marks it as an actuator, their Name values are first replaced by names taken from
        /// ParameterMerger.
        /// </summary>
        private ArrayList FillSizeParameterPPP(string guid)
        {
            ArrayList item = CurrentPartFamilyWrapper.PartsNonGeneralProperties[guid].Geometries.Values;
            // An empty family skips the renaming and returns the list as stored.
            if (CurrentPartFamilyWrapper.Parts.Count > 0)
            {
                // The script name is read from the family's first part, so the renaming applies to
                // every part of the family alike.
                string originalScriptName = CurrentPartFamilyWrapper.Parts[0].Geometry.Name;
                if (originalScriptName.Contains("CPVX"))
                {
                    List<string> actuatorParameters = new List<string>();
                    // Replace removes every occurrence of "CPVX" from the script name; what is
                    // left is passed as the actuator file name.
                    string actuatorFileName = originalScriptName.Replace("CPVX", string.Empty);

                    // Collects the names in list order, skipping elements that are not
                    // PartPortProperty.
                    foreach (var element in item)
                    {
                        PartPortProperty pp = element as PartPortProperty;
                        if (pp != null)
                        {
                            actuatorParameters.Add(pp.Name);
                        }
                    }

                    // The merger receives the name list and the two localized actuator captions.
                    // The names it leaves in that list are read back below.
                    ParameterMerger.GetInstance().RetrieveActuatorParamsForSCEditor(actuatorParameters,
                        actuatorFileName,
                        Properties.Resources.IDS_ACTUATOR_HEIGHT,
                        Properties.Resources.IDS_ACTUATOR_WIDTH);

                    // The write-back goes by position and casts each element. It expects item to
                    // hold PartPortProperty entries in the same order as the names collected
                    // above, and it renames the shared objects in place.
                    for (int i = 0; i < actuatorParameters.Count; i++)
                    {
                        ((PartPortProperty)item[i]).Name = actuatorParameters[i];
                    }
                }
            }
            return item;
        }
    }
}
