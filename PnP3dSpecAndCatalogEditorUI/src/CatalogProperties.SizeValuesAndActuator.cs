/*
 * Helper methods of the catalog properties control that turn repository property definitions into
 * row keys and read edited values back out of the property rows. They also write those values onto
 * a Part, toggle rows, move focus between text boxes and track the actuator checkbox per size
 * item. FetchPropertiesKVPairs builds a list of KeyValuePair<PartPortProperty, object> entries,
 * the shape that UpdatePropertyValue and UpdateGeometryPropertyValue cast each entry back to. The
 * actuator handlers share m_ActuatorCheckedByPartGuid, actuator_table and the m_param_actuator_*
 * fields with the rest of the partial class, and keyboard navigation relies on
 * CatalogPropertiesTextBoxes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using System.Windows.Input;

using PP = Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class CatalogProperties : UserControl
    {
        #region - Private Methods -
        /// <summary>
        /// Builds the descriptor used as a row key. It comes from the repository's part property,
        /// or its port property when bPortProperty is true. If the repository has no definition, it
        /// falls back to a string-typed property that is not added, not hidden and not read-only,
        /// with its display name resolved through Helper.
        /// </summary>
        private PartPortProperty GeneratePartPortProperty(string BaseClassName, string PropertyName, bool bPortProperty)
        {
            PartProperty part_property = null;
            if (!bPortProperty)
            {
                part_property = CatalogFile.PartsRepository.GetPartProperty(BaseClassName, PropertyName, false);
            }
            else
            {
                part_property = CatalogFile.PartsRepository.GetPortProperty(BaseClassName, PropertyName);
            }

            PartPortProperty partProp = null;
            if (null != part_property)
            {
                partProp = new PartPortProperty(
                    part_property.Name, 
                    part_property.Type, 
                    part_property.IsAdded, 
                    part_property.IsHidden, 
                    part_property.IsReadOnly, 
                    part_property.DisplayName
                );
            }
            else
            {
                partProp = new PartPortProperty(
                    PropertyName, 
                    typeof(string), 
                    false, 
                    false, 
                    false, 
                    Helper.GetPropertyDisplayName(CatalogFile.PartsRepository, BaseClassName, PropertyName)
                );
            }

            return partProp;
        }

        /// <summary>
        /// Remembers the clicked port index so later code in the class can read m_showPortIndex,
        /// then raises it through the manager as a kPortIndexClicked event.
        /// </summary>
        private void PortClickedHandler(object sender, PortClickedEventArgs e)
        {
            m_showPortIndex = e.PortClickedIndex;
            IntData intData = new IntData(m_showPortIndex);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.kPortIndexClicked, intData));
        }

        /// <summary>
        /// Checks the five property grids in the order listed and stops at the first grid with an
        /// invalid text box. The result is true only when every grid passes.
        /// </summary>
        bool IsAllInputValueValid()
        {
            List<UIElement> elementList = new List<UIElement>();
            elementList.Add(this.PortRegularPropertyGrid);
            elementList.Add(this.ComponentRegularPropertyGrid);
            elementList.Add(this.ComponentSizePropertyGrid);
            elementList.Add(this.PortGraphicPropertyGrid);
            elementList.Add(this.PartGeometryGrid);

            bool bIsValueValid = true;
            foreach(UIElement element in elementList)
            {
                bIsValueValid = Helper.IsAllTextBoxInputValueValid(element);
                if (!bIsValueValid)
                    break;
            }

            return bIsValueValid;
        }

        /// <summary>
        /// Only the list box's primary SelectedItem is refreshed, and only when it belongs to the
        /// same part, so a size edit on another part leaves the list unchanged.
        /// </summary>
        void UpdateSizeForSelectedSizeList(Part currentPart) 
        {
            SizeListItem item = ComponentSizeListBox.SelectedItem as SizeListItem;
            if (item != null && item.PartGuid == currentPart.PartGuid)
            {
                item.Size = currentPart[HelperUtils.Size].ToString();
            }
        }

        /// <summary>
        /// Each row is a Grid whose second child (index 1) is the editor, either a TextBox for text
        /// values or a ComboBox for booleans. Its Tag holds the PartPortProperty key. Rows without
        /// such a key are skipped.
        /// </summary>
        ArrayList FetchPropertiesKVPairs(StackPanel SP)
        {
            ArrayList PropertiesKVPairs = new ArrayList();
            bool bIsModified = false;

            // Iterate through each child
            foreach (var child in SP.Children)
            {
                // Is it a grid type
                Grid g = child as Grid;
                // Children that are not Grids, such as headers or separators, are ignored.
                if (g != null)
                {
                    // Grab the textbox and/or combobox from it
                    TextBox t = g.Children[1] as TextBox;
                    ComboBox cb = g.Children[1] as ComboBox;

                    object val = null, key = null;
                    // If we have a value lets get the key and use val
                    // otherwise just get the key and use null
                    if (null != t)
                    {
                        key = t.Tag;
                        val = t.Text;
                    }
                    else if (null != cb)
                    {
                        // It's a Boolean in this case and that is how we process it below
                        key = cb.Tag;
                        bool test = false;
                        // A selection that does not parse as a boolean yields false.
                        bool.TryParse(cb.SelectedItem.ToString(), out test);
                        val = test;
                    }

                    // if we got a key
                    if (null != key)
                    {
                        // check to make sure it is a PartPortProperty
                        PartPortProperty p = key as PartPortProperty;
                        if (null != p)
                        {
                            if (p.IsModified)
                            {
                                bIsModified = true;
                            }
                            // is it a child property?  If it is then store the value on it
                            ChildPartPortProperty cp = p as ChildPartPortProperty;
                            if (null != cp)
                            {
                                // Child properties also keep their own copy of the value, so the
                                // parent can be read back later as a whole.
                                cp.PropertyValue = val;
                            }

                            KeyValuePair<PartPortProperty, object> kvp = new KeyValuePair<PartPortProperty, object>(p, val);
                            PropertiesKVPairs.Add(kvp);
                        }
                    }
                }
            }

            // The pairs are collected only to be discarded unless at least one row is marked
            // modified. Example: a panel with three untouched rows returns an empty list, and the
            // update methods then write nothing.
            if (!bIsModified)
            {
                PropertiesKVPairs.Clear();
            }


            return PropertiesKVPairs;
        }

        /// <summary>
        /// Sends the geometry values of the edited rows to the content adapter that owns the part's
        /// geometry domain. It returns silently at the first missing piece: no part, no pairs, no
        /// geometry, an empty domain, no content manager or no adapter.
        /// </summary>
        void UpdateGeometryPropertyValue(ref Part P, ref ArrayList GeometricPropertiesKVPairs)
        {
            #region Pre Check
            if (null == P)
                return;

            if (null == GeometricPropertiesKVPairs || 0 == GeometricPropertiesKVPairs.Count)
                return;

            PartGeometry partGeometry = P.Geometry;
            if (null == partGeometry)
                return;

            string domain = partGeometry.Domain;
            if (string.IsNullOrEmpty(domain))
                return;

            PnP3dContentManager contentManager = PnP3dContentManager.getContentManager();
            if (null == contentManager)
                return;

            PnP3dContentAdapter adapter = contentManager.findAdapterByContentDomain(domain);
            if (null == adapter)
                return;
            #endregion
            // Maps each property name to its value as a string. Dictionary.Add throws if two
            // entries share a name.
            Dictionary<string, string> GeometricPropertiesKVDic = new Dictionary<string, string>();

            foreach (var item in GeometricPropertiesKVPairs)
            {
                //关键字是 PartPortProperty类，如果是geometry的参数就是ChildPartPortProperty类型
                KeyValuePair<PartPortProperty, object> Kp = (KeyValuePair<PartPortProperty, object>)item;
                PartPortProperty Key = Kp.Key;
                object Value = Kp.Value;

                #region Geometry参数值为空/是单个或多个组件的值
                // Rows showing the "varies" text mean the selected parts differ, so that parameter
                // is left out and each part keeps its own value.
                if (Value.Equals(Properties.Resources.IDS_VARIES))
                {
                    continue;
                }
                #endregion
                GeometricPropertiesKVDic.Add(Key.Name, Value.ToString());
            }
            // The adapter receives only the collected entries, so skipped parameters are not sent.
            adapter.setPartGeometryData(P, GeometricPropertiesKVDic);
        }

        /// <summary>
        /// Writes each pair onto the part. An empty PortName means a part-level property; otherwise
        /// it is written to the named port.
        /// </summary>
        void UpdatePropertyValue(ref Part P, ref ArrayList PropertyKVPairs)
        {
            foreach (var item in PropertyKVPairs)
            {
                //关键字是 PartPortProperty类，如果是geometry的参数就是ChildPartPortProperty类型
                KeyValuePair<PartPortProperty, object> Kp = (KeyValuePair<PartPortProperty, object>)item;
                PartPortProperty Key = Kp.Key;
                object Value = Kp.Value;

                ChildPartPortProperty cp = Key as ChildPartPortProperty;
                if (null != cp)
                {
                    // A geometry child row is written as its parent property, using the parent's
                    // PropertyValue instead of the row's own value.
                    Key = cp.Parent;
                    Value = cp.Parent.PropertyValue;
                }

                #region Geometry参数值为空/是单个或多个组件的值
                // Skipped for the same reason as in UpdateGeometryPropertyValue: a "varies" value
                // must not overwrite per-part values.
                if (Value.Equals(Properties.Resources.IDS_VARIES))
                {
                    continue;
                }
                #endregion

                #region 只读和非只读
                // Part-level values are written only for properties that are not read-only.
                // Port-level values below are written without that check.
                if (string.IsNullOrEmpty(Key.PortName))
                {
                    //更新组件的参数
                    if (!Key.IsReadOnly)
                    {
                        try
                        {
                            // A value the part rejects is swallowed so the remaining pairs are
                            // still applied.
                            P[Key.Name] = Value;
                        }
                        catch (System.Exception)
                        {

                        }
                    }                    
                }
                else
                {
                    try
                    {
                        // Port writes also swallow failures, including a port name the part does
                        // not have.
                        P.Ports[Key.PortName][Key.Name] = Value;
                    }
                    catch (System.Exception)
                    {
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Only rows whose key is read-only and whose editor is a TextBox are switched. Editable
        /// rows and ComboBox rows keep their current state. A null or empty panel is a no-op.
        /// </summary>
        void UpdateRowsEnability(StackPanel SP, bool bEnable)
        {
            if (null == SP || null == SP.Children || 0 == SP.Children.Count)
                return;

            // Iterate through each child
            for (int i = 0; i < SP.Children.Count; ++i)
            {
                // Is it a grid type
                Grid g = SP.Children[i] as Grid;
                if (null != g)
                {
                    // Grab the textbox and/or combobox from it
                    TextBox t = g.Children[1] as TextBox;
                    ComboBox cb = g.Children[1] as ComboBox;

                    object key = null;
                    // Get the key from the textbox or the combobox
                    if (null != t)
                    {
                        key = t.Tag;
                    }
                    else if (null != cb)
                    {
                        key = cb.Tag;
                    }

                    // if we got a key
                    if (null != key)
                    {
                        // check to make sure it is a PartPortProperty
                        PartPortProperty p = key as PartPortProperty;
                        if (null != p)
                        {
                            if (p.IsReadOnly && null != t)
                            {
                                g.Children[1].IsEnabled = bEnable;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the PartId of each selected part in the same order. The foreach cast makes any
        /// element that is not a Part throw InvalidCastException.
        /// </summary>
        ArrayList SelectedObjectsRowIds(ArrayList SelectedObjects)
        {
            ArrayList PartIdsList = new ArrayList();
            foreach (PP.Part p in SelectedObjects)
            {
                PartIdsList.Add(p.PartId);
            }

            return PartIdsList;
        }

        /// <summary>
        /// Finds which property grid an editor belongs to by walking to its enclosing
        /// CommonPropertiesGrid. It returns eInvalid when the element, its Tag or a
        /// PartPortProperty key is missing.
        /// </summary>
        GridType GetGridType(FrameworkElement element)
        {
            GridType ret = GridType.eInvalid;
            if (null == element)
                return ret;


            if (null == element.Tag)
                return ret;


            PartPortProperty prop = element.Tag as PartPortProperty;
            if (null == prop)
                return ret;


            CommonPropertiesGrid commonPropGrid = FindParentWindow(element);
            if (null == commonPropGrid)
            {
                // Actuator height and width editors have no enclosing CommonPropertiesGrid, so
                // they are classified by property name as component size rows. Any other
                // unparented editor stays eInvalid.
                if ((string.Compare(prop.Name, HelperUtils.ActuatorHeight) == 0)
                    || (string.Compare(prop.Name, HelperUtils.ActuatorWidth) == 0))
                {
                    return GridType.eComponentSizePropertyGrid;
                }

                return ret;
            }

            return GetPropertiesGridType(commonPropGrid);

        }

        /// <summary>
        /// Pressing Delete in the size list performs the same removal as the remove button. Any
        /// failure is shown to the user in a message box rather than escaping the key handler.
        /// </summary>
        private void ComponentSizeListBox_KeyDown(object sender, KeyEventArgs e)
        { 
            if (e.Key == Key.Delete)
            {
                try
                {
                    RemoveSizeButton_Click(sender, e);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the enabled subset of the catalog text boxes, keyed like the source, or null
        /// when there is no source dictionary.
        /// </summary>
        Dictionary<string, TextBox> GetEnableTextBoxes()
        {
            if (null == CatalogPropertiesTextBoxes)
                return null;

            Dictionary<string, TextBox> dicRet = new Dictionary<string, TextBox>();
            foreach (var item in CatalogPropertiesTextBoxes)
            {
                if (item.Value.IsEnabled)
                    dicRet.Add(item.Key, item.Value);
            }

            return dicRet;
        }

        /// <summary>
        /// Enter moves focus to the enabled text box after the one whose property name matches the
        /// sender's tag, wrapping round. Example: with enabled boxes A, B and C, Enter in B focuses
        /// C and Enter in C focuses A.
        /// </summary>
        private void CatalogProperties_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                try
                {
                    PartPortProperty p = (sender as TextBox).Tag as PartPortProperty;
                    if (null != CatalogPropertiesTextBoxes)
                    {
                        Dictionary<string, TextBox> dicEnableTextBoxes = GetEnableTextBoxes();
                        if (null != dicEnableTextBoxes)
                        {
                            for (int i = 0; i < dicEnableTextBoxes.Count; ++i)
                            {
                                // A sender whose property is not among the enabled boxes matches
                                // nothing, so focus stays where it is.
                                if (dicEnableTextBoxes.ElementAt(i).Key == p.Name)
                                {
                                    if (i == dicEnableTextBoxes.Count - 1)
                                    {
                                        dicEnableTextBoxes.ElementAt(0).Value.Focus();
                                    }
                                    else
                                    {
                                        dicEnableTextBoxes.ElementAt(i + 1).Value.Focus();
                                    }

                                    return;
                                }
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and then rethrown unchanged.
                    HelperUtils.PrintException(ex, true);
                    throw;
                }
            }
        }

        #region - Actuator -
        /// <summary>
        /// Checking the box enables the actuator fields and marks every currently selected size
        /// item as checked. Items are added to the map on first use and overwritten afterwards.
        /// </summary>
        private void Actuator_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ActuatorEnable = true;

            // Sizelist 多选后，选中感叹号时只植入多选值
            foreach (var currentItem in ComponentSizeListBox.SelectedItems)
            {
                string key = ((SizeListItem)currentItem).PartGuid;

                if (m_ActuatorCheckedByPartGuid.ContainsKey(key))
                {
                    m_ActuatorCheckedByPartGuid[key] = true;
                }
                else
                {
                    m_ActuatorCheckedByPartGuid.Add(key, true);
                }
            }
        }

        /// <summary>
        /// Unchecking restores the displayed actuator height and width. With several items selected
        /// they come from actuator_table; with one item they come from the stored
        /// m_param_actuator_* values.
        /// </summary>
        private void Actuator_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ActuatorEnable = false;

            if (SizeListBoxSelectedCount > 1)
            {
                // The table must have one row per selected item. Otherwise the handler leaves
                // right after clearing ActuatorEnable, and neither the map nor the text boxes are
                // changed.
                if (actuator_table.Rows.Count != SizeListBoxSelectedCount)
                {
                    return;
                }

                // Sizelist 多选后，取消选中感叹号时植入各选中项数据
                foreach (var currentItem in ComponentSizeListBox.SelectedItems)
                {
                    string key = ((SizeListItem)currentItem).PartGuid;

                    if (m_ActuatorCheckedByPartGuid.ContainsKey(key))
                    {
                        m_ActuatorCheckedByPartGuid[key] = false;
                    }
                    else
                    {
                        m_ActuatorCheckedByPartGuid.Add(key, false);
                    }
                }


                // Each Grid in the panel is a row whose Border holds a label TextBlock followed by
                // the TextBox. The label must come before the box, because isHeight is set by the
                // Border seen earlier in the same grid.
                foreach (object child in ActuatorHeightAndWidthPanel.Children)
                {
                    if(child is Grid)
                    {
                        Grid grid = child as Grid;
                        bool isHeight = false;
                        foreach (var gridChild in grid.Children)
                        {
                            Border b = gridChild as Border;
                            if(b != null)
                            {
                                TextBlock tb = b.Child as TextBlock;
                                if(tb != null)
                                {
                                    // The row counts as the height row when its label contains the
                                    // height resource text. Any other labelled row is treated as
                                    // width.
                                    isHeight = tb.Text.Contains(Properties.Resources.IDS_ACTUATOR_HEIGHT);
                                }
                            }
                            else
                            {
                                TextBox tbox = gridChild as TextBox;
                                if(tbox != null)
                                {
                                    if (isHeight)
                                    {
                                        // Counts the distinct heights across the table. Example:
                                        // heights 10, 10 and 12 give two distinct values, so
                                        // "varies" is shown; 10, 10 and 10 give one, so column 1
                                        // of the first row is shown.
                                        if(actuator_table.DefaultView.ToTable(true,
                                            "m_param_actuator_height").Rows.Count != 1)
                                        {
                                            tbox.Text = Properties.Resources.IDS_VARIES;
                                        }
                                        else
                                        {
                                            tbox.Text = actuator_table.Rows[0][1].ToString();
                                        }
                                    }
                                    else
                                    {
                                        // Same rule for width, reading column 2 of the first row
                                        // when all rows agree.
                                        if(actuator_table.DefaultView.ToTable(true, 
                                            "m_param_actuator_width").Rows.Count != 1)
                                        {
                                            tbox.Text = Properties.Resources.IDS_VARIES;
                                        }
                                        else
                                        {
                                            tbox.Text = actuator_table.Rows[0][2].ToString();
                                        }
                                    }

                                    // Pushes the new text through the control's normal value
                                    // update, as a typed edit would.
                                    UpdateTextBoxValue(tbox);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // 单选 取消选中感叹号时植入本来数据
                string key = GetCurrentSizeItem().PartGuid;

                if (m_ActuatorCheckedByPartGuid.ContainsKey(key))
                {
                    m_ActuatorCheckedByPartGuid[key] = false;
                }
                else
                {
                    m_ActuatorCheckedByPartGuid.Add(key, false);
                }

                foreach (object child in ActuatorHeightAndWidthPanel.Children)
                {
                    if (child is Grid)
                    {
                        Grid grid = child as Grid;
                        bool isHeight = false;
                        foreach (var gridChild in grid.Children)
                        {
                            Border b = gridChild as Border;
                            if (b != null)
                            {
                                TextBlock tb = b.Child as TextBlock;
                                if (tb != null)
                                {
                                    isHeight = tb.Text.Contains(Properties.Resources.IDS_ACTUATOR_HEIGHT);
                                }
                            }
                            else
                            {
                                TextBox tbox = gridChild as TextBox;
                                if (tbox != null)
                                {
                                    if (isHeight)
                                    {
                                        // Restores the stored height rather than reading
                                        // actuator_table.
                                        tbox.Text = this.m_param_actuator_height;
                                    }
                                    else
                                    {
                                        tbox.Text = this.m_param_actuator_width;
                                    }                                    

                                    UpdateTextBoxValue(tbox);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties each row Grid before removing the rows, so the rows' controls are detached from
        /// their grids as well as the grids from the panel.
        /// </summary>
        private void CleanActuatorHeightAndWidthPanel()
        {
            foreach (var item in this.ActuatorHeightAndWidthPanel.Children)
            {
                Grid g = item as Grid;
                if (null != g && g.Children.Count != 0)
                {
                    g.Children.Clear();
                }
            }
            this.ActuatorHeightAndWidthPanel.Children.Clear();
        }
        #endregion

        #endregion
    }
}
