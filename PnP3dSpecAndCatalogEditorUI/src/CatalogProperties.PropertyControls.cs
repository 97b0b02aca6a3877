/*
 * Builds the label and value controls for one property row of the catalog properties grids, where
 * the row may stand for one part or for several selected parts at once.
 * GetPropertyValueListControlByPPP picks a ComboBox or TextBox by the property's name or type,
 * compares every entry of the list against the first, and shows the localized Varies text when
 * they differ or when the caller forces that state. It wires the focus, key, lost-focus and
 * selection handlers, and records each TextBox with its property and grid type.
 * GetPropertiesGridType turns a grid's string Tag into a GridType, which then decides validation,
 * label text and which port-arrow panel the port-name row receives through CreatePortFirstItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Autodesk.ZenlaTro.ExtensionMethods;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using static Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Class used to display and modify a catalog piping component properties.
    /// </summary>
    public partial class CatalogProperties : UserControl
    {
        #region Private Methods
        /// <summary>
        /// Set the first value of PortRecord and make it editable
        /// </summary>
        /// GeneralPropertiesTabPortArrows from Port Name in General tab page,
        /// SizePropertiesTabPortArrows from Port Name in General Size Information section.
        private FrameworkElement CreatePortFirstItem(Grid containerGrid, PartPortProperty PPP, FrameworkElement control, StackPanel sp)
        {
            // A WPF element can have only one parent, so when the arrow panel already sits in a
            // grid, that grid is reused and cleared to detach the old header and the panel before
            // they are added again; otherwise a fresh two-column grid is built.
            Grid grid;
            if (sp.Parent != null)
            {
                grid = (Grid)sp.Parent;
                grid.Children.Clear();
            }
            else
            {
                grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            TextBlock tb = sp.Tag as TextBlock;
            tb = new TextBlock();
            // A new header TextBlock is built on every call and stored in sp.Tag below, so the
            // arrow panel always refers to the header currently shown.
            tb.Margin = new Thickness(5);
            // m_showPortIndex is zero-based, so index 0 is shown as port 1.
            tb.Inlines.Add(new Bold(new Run(string.Format(Properties.Resources.IDS_CP_CURRENT_PORT, m_showPortIndex + 1, m_showPortIndex + 1))));
            tb.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetColumn(tb, 0);
            grid.Children.Add(tb);

            sp.Tag = tb;
            sp.HorizontalAlignment = HorizontalAlignment.Right;
            // The header goes in the left column and the arrow panel in the right column, aligned
            // to the right.
            Grid.SetColumn(sp, 1);
            grid.Children.Add(sp);
            grid.Tag = PPP;
            grid.IsEnabled = true;
            // The TextBox passed in is not placed in the grid; the returned grid replaces it as
            // the row's value control and carries the port-name property in its Tag.
            control = grid;
            return control;
        }

        /// <summary>
        /// Create new PropertyValue FrameworkElement by the PortPropertyProperty's type. 
        /// according to the PortPropertyProperty's name. some portProperty need ComboBox to select, others need TextBox to input.
        /// </summary>
        private FrameworkElement GetPropertyValueListControlByPPP(Grid containerGrid, List<PartPortProperty> PPPList, GridType enumGridType, bool bAllVaries = false)
        {
            // PPPList[0] is the reference value and must exist; every entry, including the first,
            // is compared with it, and flag records a difference for the TextBox branches.
            FrameworkElement control = null;
            PartPortProperty PPP = PPPList[0];
            bool flag = false;

            // Metric and English take indexes 0 and 1; a collapsed Varies item is appended as
            // index 2 only when needed, so it can show as the selection without appearing in the
            // drop-down.
            if (PPP.Name == NominalUnit)
            {
                ComboBox cb = NewFrameworkElement(ControlType.ComboBox, PPP, verticalMargin: 5, defaultValue: false) as ComboBox;
                cb.Items.Add(Units.Metric);
                cb.Items.Add(Units.English);
                if (bAllVaries)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = Properties.Resources.IDS_VARIES;
                    cbi.Visibility = Visibility.Collapsed;
                    cb.Items.Add(cbi);
                    cb.SelectedIndex = 2;
                }
                else
                {
                    string strPPPValue = PPP.PropertyValue.SafeToString();
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        // The comparison is case-sensitive, so "mm" and "MM" count as different
                        // values and the row shows Varies.
                        if (string.Compare(strPPPValue, tmpPPP.PropertyValue.SafeToString()) != 0)
                        {
                            // The literal "Varies" is a marker matched below, independent of the
                            // localized resource text shown to the user.
                            strPPPValue = "Varies";
                            ComboBoxItem cbi = new ComboBoxItem();
                            cbi.Content = Properties.Resources.IDS_VARIES;
                            cbi.Visibility = Visibility.Collapsed;
                            cb.Items.Add(cbi);
                            break;
                        }
                    }
                    // Mapping ignores case: "mm" selects index 0 and "in" selects index 1; any
                    // other single value, such as "cm", leaves SelectedIndex at -1 with nothing
                    // selected.
                    if (string.Compare(strPPPValue, "mm", true) == 0)
                    {
                        cb.SelectedIndex = 0;
                    }
                    else if (string.Compare(strPPPValue, "in", true) == 0)
                    {
                        cb.SelectedIndex = 1;
                    }
                    else if (string.Compare(strPPPValue, "Varies", true) == 0)
                    {
                        cb.SelectedIndex = 2;
                    }
                }

                // The handler is attached after the initial selection, so setting SelectedIndex
                // during setup does not raise CBx_SelectionChanged.
                cb.SelectionChanged += CBx_SelectionChanged;
                if (PPP.IsReadOnly)
                    cb.IsEnabled = false;
                control = cb;
            }
            else if (PPP.Name == HelperUtils.NominalDiameter || PPP.Name == OuterDiameter)
            {
                // Diameters get the required-field style with a double field type; they are marked
                // required unless the first current part is a BoltSet and this is OuterDiameter,
                // which needs m_CurrentPartList to hold at least one part.
                TextBox tb = NewFrameworkElement(ControlType.TextBox, PPP, 5, false) as TextBox;
                if (Application.Current.Resources.Contains("TextBoxRequiredField"))
                {
                    tb.Style = (Style)Application.Current.Resources["TextBoxRequiredField"];
                    RequiredModifier.SetFieldType(tb, typeof(double));
                    if(string.Compare(m_CurrentPartList[0].PartType, "BoltSet", true) != 0 || PPP.Name != OuterDiameter)
                    {
                        RequiredModifier.SetIsRequired(tb, true);
                    }
                    RequiredModifier.SetRequiredFieldMessage(tb, Properties.Resources.IDS_VALUE_CANNOT_BE_CONVERTED_TO_TARGET_TYPE);
                    // The property's Type is switched to double only when the style resource
                    // exists, matching the validation set on the box.
                    PPP.Type = typeof(double);
                }

                // Values are compared as formatted text, so two values count as equal only if
                // GlobalizationService.Format renders them to the same string.
                string strPPPValue = GlobalizationService.Format(PPP.PropertyValue);
                foreach (PartPortProperty tmpPPP in PPPList)
                {
                    if (string.Compare(strPPPValue, GlobalizationService.Format(tmpPPP.PropertyValue)) != 0)
                    {
                        flag = true;
                        break;
                    }
                }
                // Forced Varies also disables the box, while a detected difference leaves it
                // enabled and only shows the Varies text.
                if (bAllVaries)
                {
                    tb.Text = Properties.Resources.IDS_VARIES;
                    tb.IsEnabled = false;
                }
                else if (flag)
                {
                    tb.Text = Properties.Resources.IDS_VARIES;
                }
                else
                {
                    tb.Text = strPPPValue;
                }

                tb.GotFocus += TBx_GotFocus;
                // Diameters use NDPropertyTB_LostFocus, while the general TextBox branch uses
                // PropertyTB_LostFocus.
                tb.LostFocus += NDPropertyTB_LostFocus;
                tb.KeyDown += CatalogProperties_KeyDown;
                RecordCatalogPropertiesText(tb, PPP, enumGridType);
                control = tb;
            }
            else if (PPP.Name == EndType)
            {
                // End types come from PropertiesLists.EndTypeList, and Varies is shown by setting
                // Text rather than by adding a hidden item.
                ComboBox cb = NewFrameworkElement(ControlType.ComboBox, PPP, verticalMargin: 5, defaultValue: true) as ComboBox;
                cb.GotFocus += CBx_GotFocus;
                cb.ItemsSource = PropertiesLists.EndTypeList;
                if (bAllVaries)
                {
                    cb.Text = Properties.Resources.IDS_VARIES;
                }
                else if (PPP.PropertyValue != null)
                {
                    string strPPPValue = PPP.PropertyValue.SafeToString();
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        if (string.Compare(strPPPValue, tmpPPP.PropertyValue.SafeToString()) != 0)
                        {
                            strPPPValue = Properties.Resources.IDS_VARIES;
                            break;
                        }
                    }
                    // Membership is tested on the upper-case form of the value; the next test
                    // compares the unchanged value with the list's first entry.
                    if (PropertiesLists.EndTypeList.Contains(strPPPValue.ToUpper()))
                    {
                        cb.SelectedItem = strPPPValue;
                    }
                    else if (strPPPValue == PropertiesLists.EndTypeList[0].ToString())
                    {
                        cb.SelectedItem = strPPPValue;
                    }
                    else if (strPPPValue == Properties.Resources.IDS_VARIES)
                    {
                        cb.Text = Properties.Resources.IDS_VARIES;
                    }
                }
                else
                {
                    // The first entry is PPP itself and is non-null, so this loop sets Varies on
                    // its first pass whenever PPP's value is null.
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        if (tmpPPP != null)
                        {
                            cb.Text = Properties.Resources.IDS_VARIES;
                            break;
                        }
                    }
                }

                cb.SelectionChanged += CBx_SelectionChanged;
                if (PPP.IsReadOnly)
                    cb.IsEnabled = false;
                control = cb;
            }
            else if (PPP.Name == Facing)
            {
                // Facing follows the EndType pattern with PropertiesLists.FacingList, including
                // Varies through Text.
                ComboBox cb = NewFrameworkElement(ControlType.ComboBox, PPP, verticalMargin: 5, defaultValue: true) as ComboBox;
                cb.GotFocus += CBx_GotFocus;
                cb.ItemsSource = PropertiesLists.FacingList;
                if (bAllVaries)
                {
                    cb.Text = Properties.Resources.IDS_VARIES;
                }
                else if (PPP.PropertyValue != null)
                {
                    string strPPPValue = PPP.PropertyValue.SafeToString();
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        if (string.Compare(strPPPValue, tmpPPP.PropertyValue.SafeToString()) != 0)
                        {
                            strPPPValue = Properties.Resources.IDS_VARIES;
                            break;
                        }
                    }
                    if (PropertiesLists.FacingList.Contains(strPPPValue.ToUpper()))
                    {
                        cb.SelectedItem = strPPPValue;
                    }
                    else if (strPPPValue == Properties.Resources.IDS_VARIES)
                    {
                        cb.Text = Properties.Resources.IDS_VARIES;
                    }
                }
                else
                {
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        if (tmpPPP != null)
                        {
                            cb.Text = Properties.Resources.IDS_VARIES;
                            break;
                        }
                    }
                }

                cb.SelectionChanged += CBx_SelectionChanged;
                control = cb;
            }
            else if (PPP.Name == WeightUnit)
            {
                // Weight unit follows the same pattern with PropertiesLists.WeightUnitList.
                ComboBox cb = NewFrameworkElement(ControlType.ComboBox, PPP, verticalMargin: 5, defaultValue: true) as ComboBox;
                cb.ItemsSource = PropertiesLists.WeightUnitList;

                if (bAllVaries)
                {
                    cb.Text = Properties.Resources.IDS_VARIES;
                }
                else if (PPP.PropertyValue != null)
                {
                    string strPPPValue = PPP.PropertyValue.SafeToString();
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        if (string.Compare(strPPPValue, tmpPPP.PropertyValue.SafeToString()) != 0)
                        {
                            strPPPValue = Properties.Resources.IDS_VARIES;
                            break;
                        }
                    }
                    if (PropertiesLists.WeightUnitList.Contains(strPPPValue.ToUpper()))
                    {
                        cb.SelectedItem = strPPPValue;
                    }
                    else if (strPPPValue == Properties.Resources.IDS_VARIES)
                    {
                        cb.Text = Properties.Resources.IDS_VARIES;
                    }
                }
                else
                {
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        if (tmpPPP != null)
                        {
                            cb.Text = Properties.Resources.IDS_VARIES;
                            break;
                        }
                    }
                }

                cb.SelectionChanged += CBx_SelectionChanged;
                control = cb;
            }
            else if (PPP.Name == LinearWeightUnit)
            {
                // "LB/FT" is index 0 and "KG/M" index 1, so a hidden Varies item appended here
                // becomes index 2, which the selections below rely on.
                ComboBox cb = NewFrameworkElement(ControlType.ComboBox, PPP, verticalMargin: 5, defaultValue: false) as ComboBox;
                cb.Items.Add("LB/FT");
                cb.Items.Add("KG/M");
                if (bAllVaries)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = Properties.Resources.IDS_VARIES;
                    cbi.Visibility = Visibility.Collapsed;
                    cb.Items.Add(cbi);
                    cb.SelectedIndex = 2;
                }
                else if (PPP.PropertyValue != null)
                {
                    string strPPPValue = PPP.PropertyValue.SafeToString();
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        if (string.Compare(strPPPValue, tmpPPP.PropertyValue.SafeToString()) != 0)
                        {
                            strPPPValue = Properties.Resources.IDS_VARIES;
                            ComboBoxItem cbi = new ComboBoxItem();
                            cbi.Content = Properties.Resources.IDS_VARIES;
                            cbi.Visibility = Visibility.Collapsed;
                            cb.Items.Add(cbi);
                            break;
                        }
                    }
                    // Membership is tested against PropertiesLists.LinearWeightUnitList, but
                    // SelectedItem matches only if the value equals one of the two strings added
                    // above.
                    if (PropertiesLists.LinearWeightUnitList.Contains(strPPPValue.ToUpper()))
                    {
                        cb.SelectedItem = strPPPValue;
                    }
                    else if (strPPPValue == Properties.Resources.IDS_VARIES)
                    {
                        cb.SelectedIndex = 2;
                    }
                }
                else
                {
                    // With a null first value, Varies is shown only if some entry holds a non-null
                    // value; if all are null nothing is selected.
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        if (tmpPPP.PropertyValue != null)
                        {
                            ComboBoxItem cbi = new ComboBoxItem();
                            cbi.Content = Properties.Resources.IDS_VARIES;
                            cbi.Visibility = Visibility.Collapsed;
                            cb.Items.Add(cbi);
                            cb.SelectedIndex = 2;
                            break;
                        }
                    }
                }

                cb.SelectionChanged += CBx_SelectionChanged;
                control = cb;
            }
            else if (PPP.Type == typeof(bool))
            {
                // The item "True" is index 0 and "False" is index 1; a null or empty value counts
                // as false, and any other value must be a boxed bool for the cast.
                ComboBox cbValue = NewFrameworkElement(ControlType.ComboBox, PPP, verticalMargin: 5, defaultValue: false) as ComboBox;
                cbValue.Items.Add(true.ToString());
                cbValue.Items.Add(false.ToString());
                if (bAllVaries)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = Properties.Resources.IDS_VARIES;
                    cbi.Visibility = Visibility.Collapsed;
                    cbValue.Items.Add(cbi);
                    cbValue.SelectedIndex = 2;
                }
                else
                {
                    // Example: values [true, null] give true for the first and false for the
                    // second, so the hidden Varies item is added and index 2 selected.
                    bool strPPPValue = (PPP.PropertyValue != null && !string.IsNullOrEmpty(PPP.PropertyValue.SafeToString()) && (bool)(PPP.PropertyValue)) ? true : false;
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        bool tmpValue = (tmpPPP.PropertyValue != null && !string.IsNullOrEmpty(tmpPPP.PropertyValue.SafeToString()) && (bool)(tmpPPP.PropertyValue)) ? true : false;
                        if (tmpValue != strPPPValue)
                        {
                            ComboBoxItem cbi = new ComboBoxItem();
                            cbi.Content = Properties.Resources.IDS_VARIES;
                            cbi.Visibility = Visibility.Collapsed;
                            cbValue.Items.Add(cbi);
                            cbValue.SelectedIndex = 2;
                            break;
                        }
                    }
                    // SelectedIndex is still -1 only when no difference was found, so the shared
                    // value chooses True or False.
                    if (cbValue.SelectedIndex == -1)
                    {
                        if (strPPPValue)
                            cbValue.SelectedIndex = 0;
                        else
                            cbValue.SelectedIndex = 1;
                    }
                }

                cbValue.SelectionChanged += CBx_SelectionChanged;
                if (PPP.IsReadOnly)
                    cbValue.IsEnabled = false;
                control = cbValue;
            }
            else
            {
                TextBox tb = NewFrameworkElement(ControlType.TextBox, PPP, 5, false) as TextBox;
                if (Application.Current.Resources.Contains("TextBoxRequiredField"))
                {
                    tb.Style = (Style)Application.Current.Resources["TextBoxRequiredField"];
                    // In the size parameter grid every value must be a required double and the
                    // property's Type is switched to match; other grids validate against the
                    // property's own Type.
                    if (enumGridType == GridType.eSizeParameterGrid)
                    {
                        RequiredModifier.SetFieldType(tb, typeof(double));
                        RequiredModifier.SetIsRequired(tb, true);
                        PPP.Type = typeof(double);
                    }
                    else
                    {
                        RequiredModifier.SetFieldType(tb, PPP.Type);
                    }
                    RequiredModifier.SetRequiredFieldMessage(tb, Properties.Resources.IDS_VALUE_CANNOT_BE_CONVERTED_TO_TARGET_TYPE);
                }

                if (bAllVaries)
                {
                    tb.Text = Properties.Resources.IDS_VARIES;
                    tb.IsEnabled = false;
                }
                else if (PPP.Type == typeof(double))
                {
                    string strPPPValue = GlobalizationService.Format(PPP.PropertyValue);
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        if (string.Compare(strPPPValue, GlobalizationService.Format(tmpPPP.PropertyValue)) != 0)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        tb.Text = Properties.Resources.IDS_VARIES;
                    }
                    else
                    {
                        tb.Text = strPPPValue;
                    }
                }
                else
                {
                    string strPPPValue = (PPP.PropertyValue ?? string.Empty).ToString();
                    foreach (PartPortProperty tmpPPP in PPPList)
                    {
                        if (string.Compare(strPPPValue, (tmpPPP.PropertyValue ?? string.Empty).ToString()) != 0)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        tb.Text = Properties.Resources.IDS_VARIES;
                    }
                    else
                    {
                        tb.Text = strPPPValue;
                    }
                }

                // The name test uses Contains with the localized label, so any property whose name
                // includes that text gets the ActuatorHeight or ActuatorWidth name.
                if (PPP.Name.Contains(Properties.Resources.IDS_ACTUATOR_HEIGHT))
                {
                    tb.Name = ActuatorHeight;
                }
                else if (PPP.Name.Contains(Properties.Resources.IDS_ACTUATOR_WIDTH))
                {
                    tb.Name = ActuatorWidth;
                }
                tb.GotFocus += TBx_GotFocus;
                tb.LostFocus += PropertyTB_LostFocus;
                tb.KeyDown += CatalogProperties_KeyDown;
                // The box is recorded with its property and grid type before a port-name row may
                // replace it with the header grid below.
                RecordCatalogPropertiesText(tb, PPP, enumGridType);
                if (PPP.IsReadOnly)
                    tb.IsEnabled = false;

                control = tb;
                // Only the port-name row in the two port grids is replaced: the general tab uses
                // GeneralPropertiesTabPortArrows and the size tab uses
                // SizePropertiesTabPortArrows.
                if (enumGridType == GridType.ePortRegularPropertyGrid)
                {
                    if (PPP.Name == PortName)
                    {
                        control = CreatePortFirstItem(containerGrid, PPP, control, GeneralPropertiesTabPortArrows);
                    }
                }
                else if (enumGridType == GridType.ePortGraphicPropertyGrid)
                {
                    if (PPP.Name == PortName)
                    {
                        control = CreatePortFirstItem(containerGrid, PPP, control, SizePropertiesTabPortArrows);
                    }
                }
            }
            return control;
        }

        /// <summary>
        /// Set PropertyName TextBlock for TextBlock.
        /// </summary>
        private Border GetPropertyNameControlByPPP(PartPortProperty PPP, GridType enumGridType)
        {
            // The label sits in a stretched Border with a margin of 5, and the Border is returned
            // as the row's name cell.
            Border containerBorder = new Border() { Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
            TextBlock tb = new TextBlock();
            // The size parameter grid labels rows with the raw Name; the other grids use
            // DisplayName, and the tooltip always shows DisplayName.
            if (enumGridType == GridType.eSizeParameterGrid)
            {
                tb.Text = PPP.Name + ":";
                tb.ToolTip = PPP.DisplayName;
            }
            else
            {
                tb.Text = PPP.DisplayName + ":";
                tb.ToolTip = PPP.DisplayName;
            }
            // The port-name row's label is replaced by a fixed resource text that goes with the
            // port header built in CreatePortFirstItem.
            if (PPP.Name == PortName)
            {
                tb.Text = Properties.Resources.IDS_CP_CURRENT_PORT_S;
            }
            // The label stays on one line and is cut with an ellipsis, so long names are read in
            // full through the tooltip.
            tb.TextWrapping = TextWrapping.NoWrap;
            tb.TextTrimming = TextTrimming.CharacterEllipsis;
            tb.VerticalAlignment = VerticalAlignment.Center;
            containerBorder.Child = tb;
            return containerBorder;
        }

        /// <summary>
        /// Get GridType by the grid's tag
        /// </summary>
        private GridType GetPropertiesGridType(CommonPropertiesGrid parentGrid)
        {
            // eInvalid is returned when the Tag is not a string, is empty, or matches none of the
            // five exact, case-sensitive values.
            GridType enumGridType = GridType.eInvalid;
            string grid_Tag = parentGrid.Tag as string;
            if (!string.IsNullOrEmpty(grid_Tag))
            {
                if (grid_Tag == "GeneralTabConnectionPortProperties")
                {
                    enumGridType = GridType.ePortRegularPropertyGrid;
                }
                else if (grid_Tag == "GeneralTabPipingComponentProperties")
                {
                    enumGridType = GridType.eComponentRegularPropertyGrid;
                }
                else if (grid_Tag == "SizeTabConnectionPortProperties")
                {
                    // Example: "SizeTabConnectionPortProperties" gives ePortGraphicPropertyGrid,
                    // so that grid's port-name row gets SizePropertiesTabPortArrows.
                    enumGridType = GridType.ePortGraphicPropertyGrid;
                }
                else if (grid_Tag == "SizeTabPipingComponentProperties")
                {
                    enumGridType = GridType.eComponentSizePropertyGrid;
                }
                else if (grid_Tag == "SizeTabSizeParametersProperties")
                {
                    // eSizeParameterGrid makes the value controls required doubles and the labels
                    // use raw property names.
                    enumGridType = GridType.eSizeParameterGrid;
                }
            }
            return enumGridType;
        }
        #endregion
    }
}
