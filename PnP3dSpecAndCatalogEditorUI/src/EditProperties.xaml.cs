/*
 * Provides a WPF control for defining new part properties (field name, display name, type, size
 * and default value) and staging them against engineering item tables. Each staged add or removal
 * is held in a PropertyManager. Nothing reaches the parts repository until Save passes that
 * manager to HelperEditProperties.SaveFileChanges and then clears it. One of the two constructors
 * binds the control to a spec file or a catalog file, and GetPartsRepository and SetModified act
 * on whichever is set, preferring the spec. Callers set SelectedCatalogRows or
 * SelectedSpecSheetRows, and the list of added properties is built from those selections on Loaded
 * or Refresh.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using Autodesk.ZenlaTro.DataObjects;
    using Autodesk.ZenlaTro.PartsRepository;
    using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for EditProperties.xaml
    /// </summary>
    public partial class EditProperties : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Key of the attribute stored on every property this control creates. Its value is the
        /// AppliesTo enum name, "ePartSizes" or "ePartFamily". Items_CurrentChanged reads it back
        /// to restore the AppliesTo combo.
        /// </summary>
        internal static string FamilyOrSizeAttr = "FamilyOrSize";
        /// <summary>
        /// Only one of the two file objects below is set by a constructor. Wherever both are
        /// checked, the spec object is tested first and wins.
        /// </summary>
        private SnCManager m_SnCManager;
        private SpecFileObject m_SFO;
        private CatalogFileObject m_CFO;

        /// <summary>
        /// When this list is non-null, GetCurrentEngineeringItems reads its items as CatalogPartRow
        /// and ignores the spec sheet list entirely, even if this one is empty.
        /// </summary>
        private ArrayList m_SelectedCatalogRows;

        public ArrayList SelectedCatalogRows
        {
            get { return m_SelectedCatalogRows; }
            set { m_SelectedCatalogRows = value; }
        }

        /// <summary>
        /// Used only while SelectedCatalogRows is null. Its items are read as SpecSheetEditorRow,
        /// and each row's ClassName names a table.
        /// </summary>
        private ArrayList m_SelectedSpecSheetRows;

        public ArrayList SelectedSpecSheetRows
        {
            get { return m_SelectedSpecSheetRows; }
            set { m_SelectedSpecSheetRows = value; }
        }

        /// <summary>
        /// Staging store of added and removed properties, looked up by display name or by property
        /// and table. It is created in ExtraInitializeComponent and emptied after every Save that
        /// finds a repository.
        /// </summary>
        private PropertyManager m_PropertyManager;

        /// <summary>
        /// The member order matches FieldType_CB positions 0, 1 and 2. GetCurrentType maps these to
        /// string, double and bool.
        /// </summary>
        private enum FieldType { eText, eNumericValue, eCheckBox }
        private FieldType m_FieldType = FieldType.eText;

        /// <summary>
        /// The member order matches AppliesTo_CB positions 0 and 1. The chosen member's name is
        /// what gets stored under FamilyOrSizeAttr.
        /// </summary>
        private enum AppliesTo { ePartSizes, ePartFamily }
        private AppliesTo m_AppliesTo = AppliesTo.ePartSizes;

        /// <summary>
        /// eCurrentPartGroups stages the property on each selected table. eAllPartGroups stages it
        /// once on the HelperUtils.EngineeringItems table.
        /// </summary>
        private enum AddPropertyTo { eCurrentPartGroups, eAllPartGroups }
        private AddPropertyTo m_AddPropertyTo = AddPropertyTo.eCurrentPartGroups;

        /// <summary>
        /// Text placed in the field size box by ClearFields and whenever the field type is switched
        /// back to text.
        /// </summary>
        private string m_FieldSizeDefaultVal = "255";

        /// <summary>
        /// Static, so every instance of the control shares the same add and remove command objects.
        /// </summary>
        public static RoutedCommand AddNewPropertyCmd = new RoutedCommand();
        public static RoutedCommand RemovePropertyCmd = new RoutedCommand();

        /// <summary>
        /// Sets up only the XAML. The file objects, the property manager and the event hookups stay
        /// unset until ExtraInitializeComponent is called.
        /// </summary>
        public EditProperties()
        {
            this.InitializeComponent();
        }

        public enum eAddRemove { eAddProperty, eRemoveProperty, eDoNothing };

        /// <summary>
        /// The ref parameters are only read. The catalog object is stored, and the shared setup
        /// then runs.
        /// </summary>
        public EditProperties(ref CatalogFileObject CatalogFile, ref SnCManager sncManager)
        {
            this.InitializeComponent();

            m_CFO = CatalogFile;

            ExtraInitializeComponent(ref sncManager);
        }

        /// <summary>
        /// Same as the catalog constructor, but binds the control to a spec file instead.
        /// </summary>
        public EditProperties(ref SpecFileObject SpecFile, ref SnCManager sncManager)
        {
            this.InitializeComponent();

            m_SFO = SpecFile;

            ExtraInitializeComponent(ref sncManager);
        }

        /// <summary>
        /// Wires the list's current-item change, display-name typing and Loaded events. ClearFields
        /// runs before UpdateUIStates so the field type is text and the size box comes out enabled.
        /// Filling the list waits for Loaded, after the selection properties can have been set.
        /// </summary>
        public void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;

            m_PropertyManager = new PropertyManager();

            this.AddedProperties_LB.Items.CurrentChanged += new System.EventHandler(Items_CurrentChanged);
            this.DisplayName_TB.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.DisplayName_TB_TextChanged);

            this.Loaded += new System.Windows.RoutedEventHandler(EditProperties_Loaded);

            //Clear the display fields.
            ClearFields();

            UpdateUIStates();
        }

        /// <summary>
        /// With no bound file, returns and leaves the staged changes in the manager. Otherwise the
        /// file is marked modified only when SaveFileChanges reports true, but the manager is
        /// cleared either way.
        /// </summary>
        public void Save()
        {
            PartsRepository PR = null;

            GetPartsRepository(ref PR);

            if (PR == null)
            {
                return;
            }

            if (HelperEditProperties.SaveFileChanges(ref PR, m_PropertyManager))
            {
                SetModified(true);
            }

            m_PropertyManager.Clear();
        }

        /// <summary>
        /// Builds the added-properties list once the control is loaded.
        /// </summary>
        private void EditProperties_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            PopulatePropertiesList();
        }

        /// <summary>
        /// Rebuilds the list the same way Loaded does, for use after the selections change.
        /// </summary>
        public void Refresh()
        {
            PopulatePropertiesList();
        }

        /// <summary>
        /// Re-enables every input, because Items_CurrentChanged leaves them disabled. Each combo is
        /// moved to its first item and the matching enum field is set directly, rather than waiting
        /// on the combo's change handler. The default value text box is shown in place of the
        /// check-box combo.
        /// </summary>
        public void ClearFields()
        {
            SetFieldsEnablity(true);

            DisplayName_TB.Text = string.Empty;
            DefaultValue_TB.Text = string.Empty;
            FieldName_TB.Text = string.Empty;
            FieldSize_TB.Text = m_FieldSizeDefaultVal;

            AddPropertyTo_CB.Items.MoveCurrentToFirst();
            m_AddPropertyTo = AddPropertyTo.eCurrentPartGroups;

            FieldType_CB.Items.MoveCurrentToFirst();
            m_FieldType = FieldType.eText;

            AppliesTo_CB.Items.MoveCurrentToFirst();
            m_AppliesTo = AppliesTo.ePartSizes;

            DefaultValue_TB.Visibility = System.Windows.Visibility.Visible;
            DefaultValue_CB.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Populates the Added Properties list box with the supported properties in the property manager.
        /// </summary>
        private void PopulatePropertiesList()
        {
            // With no selected rows this returns before the list box is cleared, so entries from
            // an earlier population stay on screen.
            ArrayList items = GetCurrentEngineeringItems();

            if (items.Count == 0)
            {
                return;
            }

            PartsRepository PR = null;

            GetPartsRepository(ref PR);

            if (PR == null)
            {
                return;
            }

            // For each selected table, every property flagged IsAdded is registered in the manager
            // again, under the owner table and the action the manager works out for it.
            foreach (string partFamilyName in items)
            {
                // get the current property
                foreach (string propName in PR.GetPartPropertyNames(partFamilyName, false))
                {
                    PartProperty partProperty = PR.GetPartProperty(partFamilyName, propName, false);

                    //if property was newly added, allow for editing/removal
                    if (partProperty.IsAdded)
                    {
                        string tableName = m_PropertyManager.GetPropertyOwnerTableName(propName, partFamilyName, ref PR);

                        EditProperties.eAddRemove action = m_PropertyManager.GetPropertyAction(partProperty, tableName);
                        m_PropertyManager.AddProperty(partProperty, tableName, partProperty.DisplayName, action, true);
                    }
                }
            }

            // update the item source of the list so that the added item shows up in the data grid            
            AddedProperties_LB.Items.Clear();

            // Lists the display name of each manager entry except those flagged for removal.
            foreach (AddedProperty addedProperty in m_PropertyManager.UpdatedProperties)
            {
                if (addedProperty.AddRemove != eAddRemove.eRemoveProperty)
                {
                    AddedProperties_LB.Items.Add(addedProperty.DisplayName);
                }
            }
        }

        private void AddPropertyCB_Changed(object sender, System.EventArgs e)
        {
            // Position 0 means the selected groups and 1 means all groups. Any other position,
            // such as -1 when nothing is current, leaves the field as it was.
            int nSelected = AddPropertyTo_CB.Items.CurrentPosition;

            if (nSelected == 0) // Current Part Family or Family/Sizes
            {
                m_AddPropertyTo = AddPropertyTo.eCurrentPartGroups;
            }
            else if (nSelected == 1) // All Properties
            {
                m_AddPropertyTo = AddPropertyTo.eAllPartGroups;
            }
        }

        private void AppliesTo_Changed(object sender, System.EventArgs e)
        {
            // Position 0 selects sizes and 1 selects family. Any other position keeps the previous
            // value.
            int nSelected = AppliesTo_CB.Items.CurrentPosition;

            if (nSelected == 0)
            {
                m_AppliesTo = AppliesTo.ePartSizes;
            }
            else if (nSelected == 1)
            {
                m_AppliesTo = AppliesTo.ePartFamily;
            }
        }

        private void FieldTypeCB_Changed(object sender, System.EventArgs e)
        {
            // The default input is first reset to the text box. Only the check-box type (position
            // 2) swaps in the combo.
            int nSelected = FieldType_CB.Items.CurrentPosition;

            DefaultValue_TB.Visibility = System.Windows.Visibility.Visible;
            DefaultValue_CB.Visibility = System.Windows.Visibility.Hidden;
            
            if (nSelected == 0)
            {
                m_FieldType = FieldType.eText;
                // Choosing text restores "255", overwriting any size typed earlier.
                FieldSize_TB.Text = m_FieldSizeDefaultVal;
            }
            else if (nSelected == 1)
            {
                m_FieldType = FieldType.eNumericValue;
            }
            else if (nSelected == 2)
            {
                m_FieldType = FieldType.eCheckBox;
                DefaultValue_TB.Visibility = System.Windows.Visibility.Hidden;
                DefaultValue_CB.Visibility = System.Windows.Visibility.Visible;
            }

            // For numeric and check-box types this disables and empties the size box, so
            // CheckFields does not report it as missing.
            UpdateUIStates();
        }

        /// <summary>
        /// Add is enabled only when both names are non-empty, the manager holds neither name, and
        /// CheckFields finds no problem. Passing false for bPrompt keeps message boxes from
        /// appearing during these repeated checks.
        /// </summary>
        private void CanAddButtonClicked(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            bool bCanEXecute = false;

            if (this.FieldName_TB.Text == string.Empty ||
                this.DisplayName_TB.Text == string.Empty)
            {
                bCanEXecute = false;
            }
            else if (!m_PropertyManager.ContainsFieldorDisplayName(this.FieldName_TB.Text, this.DisplayName_TB.Text))
            {
                bCanEXecute = true;
            }
            else
            {
                bCanEXecute = false;
            }

            //Validate the fields.
            string fieldName = FieldName_TB.Text;
            string defVal = GetDefaultValue();
            string dispName = DisplayName_TB.Text;
            string fieldSize = FieldSize_TB.Text;

            // CheckFields returns true when it finds a problem, so here it can only turn the
            // result off.
            if (CheckFields(dispName, defVal, fieldName, fieldSize, false))
            {
                bCanEXecute = false;
            }

            e.CanExecute = bCanEXecute;
        }

        /// <summary>
        /// Validates with prompts, so the user sees the first problem found. Fields are cleared
        /// after AddProperties even when AddProperties returned early on an error.
        /// </summary>
        private void AddButton_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            string fieldName = FieldName_TB.Text;
            string defVal = GetDefaultValue();
            string dispName = DisplayName_TB.Text;
            string fieldSize = FieldSize_TB.Text;

            // Disallow for duplicate field names
            if (CheckFields(dispName, defVal, fieldName, fieldSize, true))
            {
                return;
            }

            AddProperties(dispName, defVal, fieldName, fieldSize);

            ClearFields();
        }

        /// <summary>
        /// Position 2 is the check-box type, whose default comes from the combo's text ("true" or
        /// "false") rather than from the text box.
        /// </summary>
        private string GetDefaultValue()
        {
            string defVal = DefaultValue_TB.Text;

            if (this.FieldType_CB.Items.CurrentPosition == 2 && this.DefaultValue_CB.Text != null)
            {
                defVal = this.DefaultValue_CB.Text;
            }

            return defVal;
        }

        //CanExecute handler for remove button
        private void CanRemoveButtonClicked(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Removal needs a current item in the added-properties list.
            if (this.AddedProperties_LB.Items.CurrentItem != null)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// The name is taken out of the list, but its manager entry stays, flagged for removal.
        /// Save can then act on it, and adding the same property again revives it through
        /// IsPropertyToRevive.
        /// </summary>
        private void RemoveButton_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            PartProperty prop = GetCurrentProperty();

            string displayName = this.AddedProperties_LB.Items.CurrentItem as string;
            this.AddedProperties_LB.Items.Remove(displayName);

            //Toggle flag in property manager to remove the property.
            m_PropertyManager.SetPropertyAction(displayName, eAddRemove.eRemoveProperty);

            ClearFields();
        }

        /// <summary>
        /// Unselects the items when the background is clicked.
        /// </summary>
        private void LayoutRoot_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clears the list selection when the background is clicked.
            AddedProperties_LB.UnselectAll();
        }

        /// <summary>
        /// Creates and enforces the correct field name.
        /// </summary>
        private void DisplayName_TB_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Returns early if either text box is not yet available.
            if (DisplayName_TB == null || this.FieldName_TB == null)
            {
                return;
            }

            // Only the user's own typing regenerates the field name. Text set by code in
            // ClearFields or Items_CurrentChanged leaves FieldName_TB alone.
            if (!this.DisplayName_TB.IsFocused)
            {
                return;
            }

            // Only spaces are removed. For example, "Design Pressure" becomes "DesignPressure".
            string fieldName = DisplayName_TB.Text;

            if (fieldName.Contains(" "))
            {
                fieldName = fieldName.Replace(" ", "");
            }

            FieldName_TB.Text = fieldName;
        }

        /// <summary>
        /// Displays information about the current property when the user changes the selected index in the Added Properties list.
        /// </summary>
        private void Items_CurrentChanged(object sender, System.EventArgs e)
        {
            // Returns with nothing to show when the list is empty.
            if (AddedProperties_LB.Items.Count == 0)
            {
                return;
            }

            // A selection that maps to no property, or to one without a name, resets the inputs
            // instead of showing stale values.
            PartProperty currentProp = GetCurrentProperty();

            if (currentProp == null || string.IsNullOrEmpty(currentProp.Name))
            {
                ClearFields();

                return;
            }

            FieldName_TB.Text = currentProp.Name;
            DisplayName_TB.Text = AddedProperties_LB.Items.CurrentItem as string;
            // Non-text properties are stored with length -1, which is blanked out a few lines
            // below.
            FieldSize_TB.Text = currentProp.Length.ToString() ?? "";
            
            string defVal = currentProp.DefaultValue.ToString();
            
            // Bool properties show the combo. Index 0 is chosen for "true" in any letter case, and
            // index 1 for any other stored value.
            if (currentProp.Type == typeof(bool))
            {
                DefaultValue_CB.Visibility = System.Windows.Visibility.Visible;
                DefaultValue_TB.Visibility = System.Windows.Visibility.Hidden;

                if (string.Compare("true", defVal, true) == 0)
                {
                    DefaultValue_CB.SelectedIndex = 0;
                }
                else
                {
                    DefaultValue_CB.SelectedIndex = 1;
                }
            }
            else
            {
                DefaultValue_CB.Visibility = System.Windows.Visibility.Hidden;
                DefaultValue_TB.Visibility = System.Windows.Visibility.Visible;
                DefaultValue_TB.Text = defVal;
            }

            if (currentProp.Length == -1)
            {
                FieldSize_TB.Text = "";
            }

            if (GetCurrentProperty() != null)
            {
                // The stored type sets the type combo: string gives position 0, double gives 1,
                // and every other type is treated as the check-box type, position 2.
                Type type = GetCurrentProperty().Type;

                if (type.Equals(typeof (string)))
                {
                    m_FieldType = FieldType.eText;
                    FieldType_CB.Items.MoveCurrentToPosition(0);
                }
                else if (type.Equals(typeof (double)))
                {
                    m_FieldType = FieldType.eNumericValue;
                    FieldType_CB.Items.MoveCurrentToPosition(1);
                }
                else
                {
                    m_FieldType = FieldType.eCheckBox;
                    FieldType_CB.Items.MoveCurrentToPosition(2);
                }

                // Part Size / Part Family
                if (m_PropertyManager.GetAddedProperty(DisplayName_TB.Text).GetAddedPropertyAttr(FamilyOrSizeAttr) == AppliesTo.ePartSizes.ToString())
                {
                    // Only a stored attribute equal to "ePartSizes" selects sizes. Any other value
                    // is shown as family.
                    m_AppliesTo = AppliesTo.ePartSizes;
                    AppliesTo_CB.Items.MoveCurrentToPosition(0);
                }
                else
                {
                    m_AppliesTo = AppliesTo.ePartFamily;
                    AppliesTo_CB.Items.MoveCurrentToPosition(1);
                }

                //Current Part Family / All Part Families.
                if (m_PropertyManager.GetAddedProperty(DisplayName_TB.Text).ContainsTableName(HelperUtils.EngineeringItems))
                {
                    // A manager entry owned by the base EngineeringItems table means the property
                    // was added to all part groups.
                    m_AddPropertyTo = AddPropertyTo.eAllPartGroups;

                    AddPropertyTo_CB.Items.MoveCurrentToPosition(1);
                }
                else
                {
                    m_AddPropertyTo = AddPropertyTo.eCurrentPartGroups;

                    AddPropertyTo_CB.Items.MoveCurrentToPosition(0);
                }
            }

            // UpdateUIStates may re-enable the size box, so SetFieldsEnablity(false) must come
            // after it to leave every input read-only for an existing property.
            UpdateUIStates();

            // In general we should not allow edit for existing properties or meaningful discrepancy between the UI and the database
            // The exception is that we should allow user to change the display properties in case they are decided after
            SetFieldsEnablity(false);
        }

        /// <summary>
        /// Sets IsEnabled on all input controls together. The Remove button is left to
        /// UpdateUIStates.
        /// </summary>
        private void SetFieldsEnablity(bool m_bool)
        {
            DisplayName_TB.IsEnabled = m_bool;
            DefaultValue_TB.IsEnabled = m_bool;
            DefaultValue_CB.IsEnabled = m_bool;
            FieldName_TB.IsEnabled = m_bool;
            FieldSize_TB.IsEnabled = m_bool;
            AddPropertyTo_CB.IsEnabled = m_bool;
            FieldType_CB.IsEnabled = m_bool;
            AppliesTo_CB.IsEnabled = m_bool;
            AppliesTo_CB.IsEnabled = m_bool;
        }

        /// <summary>
        /// The size box is editable only for text. For other types its text is emptied, which
        /// CheckFields relies on. The Remove button follows whether the list has a current item.
        /// </summary>
        private void UpdateUIStates()
        {
            if (m_FieldType == FieldType.eText)
            {
                FieldSize_TB.IsEnabled = true;
            }
            else
            {
                FieldSize_TB.IsEnabled = false;
                FieldSize_TB.Text = "";
            }

            if (this.AddedProperties_LB.Items.CurrentItem != null)
            {
                Remove_Button.IsEnabled = true;
            }
            else
            {
                Remove_Button.IsEnabled = false;
            }
        }

        /// <summary>
        /// Adds the property to the designated engineering item(s).
        /// </summary>
        private void AddProperties(string dispName, string defVal, string fieldName, string fieldSize)
        {
            // For text this parses the size again. CheckFields has already rejected sizes that do
            // not parse, so this parse succeeds. Other types get -1.
            int fldSize = GetFieldSize(fieldSize);

            // A numeric default is stored as a double. If the conversion throws, the raw string is
            // kept as the value.
            object val = defVal;

            if (m_FieldType == FieldType.eNumericValue)
            {
                try
                {
                    val = ConverterHelper.Convert(typeof(double), defVal);
                }
                catch
                {
                }
            }

            System.Collections.Generic.Dictionary<string, string> attribs = new Dictionary<string, string>();

            attribs[FamilyOrSizeAttr] = m_AppliesTo.ToString();

            // One PartProperty instance is built here and handed to the manager for every target
            // table.
            PartProperty pp = new PartProperty(fieldName, GetCurrentType(), fldSize, val, dispName, attribs);

            switch (m_AddPropertyTo)
            {
                case AddPropertyTo.eCurrentPartGroups:
                    {
                        // Adding to the selected groups needs at least one selected row. Otherwise
                        // the user sees an error and nothing is staged.
                        if (!HasSelections())
                        {
                            System.Windows.MessageBox.Show(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDSELECTIONTEXT, PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDSELECTION, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // Every table is validated before any is added, so a duplicate found in
                        // any table returns before the manager is changed.
                        foreach (object checkItem in GetCurrentEngineeringItems())
                        {
                            string checkName = checkItem as string;

                            if (!IsPropertyToRevive(pp, checkName) && IsDuplicateProperty(pp, checkName))
                            {
                                System.Windows.MessageBox.Show(string.Format(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_DUPLICATEPROPERTYTEXT, pp.Name, checkName), PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_DUPLICATEPROPERTY);
                                return;
                            }
                        }

                        // Second pass, which does the staging. An entry flagged for removal has
                        // its action set back to add, and AddProperty is then called for it just
                        // as for a new one.
                        IEnumerator items = GetCurrentEngineeringItems().GetEnumerator();

                        while (items.MoveNext())
                        {
                            string tableName = items.Current as string;

                            if (IsPropertyToRevive(pp, tableName))
                            {
                                m_PropertyManager.SetPropertyAction(pp, tableName, eAddRemove.eAddProperty);
                            }
                            else if (IsDuplicateProperty(pp, tableName))
                            {
                                System.Windows.MessageBox.Show(string.Format(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_DUPLICATEPROPERTYTEXT, pp.Name, tableName), PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_DUPLICATEPROPERTY);
                                return;
                            }

                            m_PropertyManager.AddProperty(pp, tableName, dispName, eAddRemove.eAddProperty, false);
                        }
                    }
                    break;
                case AddPropertyTo.eAllPartGroups:
                    {
                        // Adding to all groups targets only the base engineering items table,
                        // once, and needs no row selection.
                        string tableName = HelperUtils.EngineeringItems;

                        if (IsPropertyToRevive(pp, tableName))
                        {
                            m_PropertyManager.SetPropertyAction(pp, tableName, eAddRemove.eAddProperty);
                        }
                        else if (IsDuplicateProperty(pp, tableName))
                        {
                            System.Windows.MessageBox.Show(string.Format(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_DUPLICATEPROPERTYTEXT, pp.Name, tableName), PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_DUPLICATEPROPERTY);
                            return;
                        }

                        m_PropertyManager.AddProperty(pp, tableName, dispName, eAddRemove.eAddProperty, false);
                    }
                    break;
            }

            // Appends the names of new entries to the list, then resets the inputs.
            RefreshAddedPropertiesList();
            ClearFields();
        }

        /// <summary>
        /// Returns true if the manager holds the property for the table but has flagged it for
        /// removal, so adding it again revives it.
        /// </summary>
        private bool IsPropertyToRevive(PartProperty prop, string tableName)
        {
            // True only when the manager already has this property for this table and its action
            // is anything other than add. For example, an entry removed earlier in the same
            // session qualifies.
            return m_PropertyManager.ManagerContainsProperty(prop, tableName) && m_PropertyManager.GetAddedProperty(prop, tableName).AddRemove != eAddRemove.eAddProperty;
        }

        /// <summary>
        /// Returns true if the manager already holds the property for the table, or the table
        /// already has it.
        /// </summary>
        private bool IsDuplicateProperty(PartProperty prop, string tableName)
        {
            // True when the manager already has the property for the table, or the repository
            // already defines it. Callers test IsPropertyToRevive first, so an entry flagged for
            // removal is revived rather than reported as a duplicate.
            return m_PropertyManager.ManagerContainsProperty(prop, tableName) || !IsUniqueProperty(prop, tableName);
        }

        /// <summary>
        /// Returns true if the property doesn't exist for the given table.
        /// </summary>
        private bool IsUniqueProperty(PartProperty prop, string tableName)
        {
            // A name already used by a base EngineeringItems column is refused for every table,
            // whatever the target.
            if (IsInBaseTable(prop))
            {
                // Don't allow prop to match base engineering item fields
                return false;
            }

            PartsRepository PR = null;

            GetPartsRepository(ref PR);

            if (PR == null)
            {
                // Without a repository, the property counts as not unique, so the add is refused.
                return false;
            }

            foreach (string s in PR.GetPartPropertyNames(tableName, false))
            {
                // The names are compared by CompareTo, which is case-sensitive, so "Size" and
                // "size" count as different.
                if (prop.Name.CompareTo(s) == 0)
                {
                    return false;
                }
            }

            // Last, the table and all tables derived from it are searched for a column of the same
            // name.
            return !PropertyDefinedInDerived(PR.GetPartTable(tableName), prop.Name);
        }

        /// <summary>
        /// Recursively checks to see if the property is defined in a derived table.
        /// </summary>
        private bool PropertyDefinedInDerived(PnPTable table, string prop)
        {
            // Checks the given table's own columns, then recurses into each derived table found by
            // name in the repository database. It stops at the first match.
            if (table.Columns.Contains(prop))
            {
                return true;
            }

            PartsRepository PR = null;

            GetPartsRepository(ref PR);

            if (PR == null)
            {
                return false;
            }

            foreach (string t in table.DerivedTables)
            {
                PnPTable derivedTable = PR.Database.Tables[t];

                if (PropertyDefinedInDerived(derivedTable, prop))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the names of the engineering item tables for the current spec/catalog selections.
        /// </summary>
        private ArrayList GetCurrentEngineeringItems()
        {
            // Returns one name per selected row, so a class shared by several rows appears more
            // than once. With no selection, the list is empty.
            ArrayList classNames = new ArrayList();

            if (!HasSelections())
            {
                return classNames;
            }

            if (m_SelectedCatalogRows != null)
            {
                IEnumerator items = m_SelectedCatalogRows.GetEnumerator();

                while (items.MoveNext())
                {
                    CatalogPartRow partRow = items.Current as CatalogPartRow;

                    // Catalog rows give their class through the PnPClassName property value.
                    classNames.Add(partRow.PropertyValue(HelperUtils.PnPClassName));
                }

                return classNames;
            }
            else if (m_SelectedSpecSheetRows != null)
            {
                IEnumerator items = m_SelectedSpecSheetRows.GetEnumerator();

                while (items.MoveNext())
                {
                    SpecSheetEditorRow partRow = items.Current as SpecSheetEditorRow;

                    classNames.Add(partRow.ClassName);
                }

                return classNames;
            }

            return classNames;
        }

        /// <summary>
        /// True if either selection list is non-null and non-empty.
        /// </summary>
        private bool HasSelections()
        {
            return (m_SelectedCatalogRows != null && m_SelectedCatalogRows.Count > 0) ||
                 (m_SelectedSpecSheetRows != null && m_SelectedSpecSheetRows.Count > 0);
        }

        private bool MultipleSelections()
        {
            return (HasSelections() && (m_SelectedCatalogRows.Count > 1 || m_SelectedSpecSheetRows.Count > 1));
        }

        /// <summary>
        /// Get the .NET-style type of the current property.
        /// </summary>
        private Type GetCurrentType()
        {
            // Maps the chosen field type to its .NET type. Text and any unlisted value fall
            // through to string.
            switch (m_FieldType)
            {
                case FieldType.eNumericValue:
                    return typeof(double);
                case FieldType.eCheckBox:
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Gets the field size, or returns -1 if the field is of numerical type.
        /// </summary>
        private int GetFieldSize(string fieldSize)
        {
            // Only text fields carry a size. Every other type gets -1, which Items_CurrentChanged
            // shows as an empty box.
            if (m_FieldType == FieldType.eText)
            {
                return ParseFieldSize(fieldSize);
            }

            return -1;
        }

        /// <summary>
        /// Checks to ensure that the FieldSize is only applicable for text fields.
        /// </summary>
        private bool CheckFieldSize(string fieldSize)
        {
            // Returns false if a text field's size cannot be parsed. Other types always pass.
            if (m_FieldType == FieldType.eText)
            {
                try
                {
                    ParseFieldSize(fieldSize);
                    return true;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A plain integer parse is tried first. If it fails, the text goes through
        /// CaseConvert.ConvertSBC2DBC and is parsed again. If that also fails, the exception
        /// reaches the caller.
        /// </summary>
        private int ParseFieldSize(string fieldSize)
        {
            try
            {
                return Convert.ToInt32(fieldSize);
            }
            catch (Exception)
            {
                try //// try to convert the full angle numbers should work Chinese use full angle when input in Chinese language mode
                {
                    return Convert.ToInt32(CaseConvert.ConvertSBC2DBC(fieldSize));
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true if the default value is valid for the given type.
        /// </summary>
        private bool CheckDefaultValue(string defVal, int len, bool bPrompt)
        {
            // Numeric defaults may be empty, but otherwise must convert to double. Check-box
            // defaults must be "true" or "false", ignoring case and surrounding spaces. Text
            // defaults must fit the field size: with size 10, an 11-character default is rejected.
            if (m_FieldType == FieldType.eNumericValue)
            {
                try
                {
                    if (string.IsNullOrEmpty(defVal))
                    {
                        return true;
                    }
                    ConverterHelper.Convert(typeof(double), defVal);
                }
                catch (System.Exception)
                {
                    if (bPrompt)
                    {
                        System.Windows.MessageBox.Show(string.Format(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDINPUT_NONNUMERIC, defVal), PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDINPUT, MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    return false;
                }
            }
            else if (m_FieldType == FieldType.eCheckBox)
            {
                if (defVal.Trim().ToLower().CompareTo("true") != 0 && defVal.Trim().ToLower().CompareTo("false") != 0)
                {
                    if (bPrompt)
                    {
                        System.Windows.MessageBox.Show(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDINPUT_DEFAULTVALUE, PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDINPUT, MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    return false;
                }
            }
            else if (m_FieldType == FieldType.eText && defVal != null && defVal.Length > len)
            {
                if (bPrompt)
                {
                    System.Windows.MessageBox.Show(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDINPUT_DEFAULTVALUELENGTH, PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDINPUT, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Performs a sanity check on the user-entered values for each field.
        /// </summary>
        private bool CheckFields(string displayName, string defVal, string fieldName, string fieldSize, bool bPrompt)
        {
            // Returns true at the first problem, after a message when bPrompt is set. The checks
            // run in order: missing names, missing size, name length, size parse, size range, then
            // default value.
            if (string.IsNullOrEmpty(displayName) || string.IsNullOrEmpty(fieldName))
            {
                if (bPrompt)
                {
                    System.Windows.MessageBox.Show(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_MISSINGFIELDSTEXT, PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_MISSINGFIELDS);
                }

                return true;
            }

            // An empty size matters only while the size box is enabled, which is true only for
            // text fields.
            if (fieldSize.CompareTo("") == 0 && this.FieldSize_TB.IsEnabled == true)
            {
                if (bPrompt)
                {
                    System.Windows.MessageBox.Show(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_MISSINGFIELDSTEXT, PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_MISSINGFIELDS);
                }

                return true;
            }

            // Both the display name and the field name are limited to 64 characters.
            if (displayName.Length > 64 || fieldName.Length > 64)
            {
                if (bPrompt)
                {
                    System.Windows.MessageBox.Show(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDFIELDSIZEVALUE64, PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDFIELDSIZE, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                return true;
            }

            if (!CheckFieldSize(fieldSize))
            {
                if (bPrompt)
                {
                    System.Windows.MessageBox.Show(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDFIELDSIZETEXT, PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDFIELDSIZE, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                return true;
            }

            int len = GetFieldSize(fieldSize);

            if (m_FieldType == FieldType.eText)
            {
                // A text field's size must lie between 1 and PnPDatabase.MaxStringValueLength. For
                // example, 0 is rejected, and so is 300 if the maximum is 255.
                if (len <= 0 || len > PnPDatabase.MaxStringValueLength)
                {
                    if (bPrompt)
                    {
                        System.Windows.MessageBox.Show(PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDFIELDSIZEVALUE, PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EDITPARTS_INVALIDFIELDSIZE, MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    return true;
                }
            }

            // For non-text types len is -1 here, which CheckDefaultValue never uses because its
            // length check applies only to text.
            if (!CheckDefaultValue(defVal, len, bPrompt))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the property currently selected at the UI.
        /// </summary>
        private PartProperty GetCurrentProperty()
        {
            // The list shows display names, so the manager entry is looked up by the current
            // item's display name.
            string displayName = this.AddedProperties_LB.Items.CurrentItem as string;

            return m_PropertyManager.GetAddedProperty(displayName).PartProperty;
        }

        /// <summary>
        /// Adds the managed property to the Current Added Properties on the UI.
        /// </summary>
        private void RefreshAddedPropertiesList()
        {
            // Only adds missing names and never removes any. A removed name is taken out of the
            // list directly by RemoveButton_Clicked.
            foreach (AddedProperty addedProperty in m_PropertyManager.UpdatedProperties)
            {
                if (!this.AddedProperties_LB.Items.Contains(addedProperty.DisplayName))
                {
                    if (addedProperty.AddRemove != eAddRemove.eRemoveProperty)
                    {
                        this.AddedProperties_LB.Items.Add(addedProperty.DisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// True when a column of the base EngineeringItems table has exactly this name, compared
        /// case-sensitively. Without a repository, it returns false.
        /// </summary>
        private bool IsInBaseTable(PartProperty prop)
        {
            PartsRepository PR = null;

            GetPartsRepository(ref PR);

            if (PR == null)
            {
                return false;
            }

            foreach (PnPColumn col in PR.GetPartTable(HelperUtils.EngineeringItems).Columns)
            {
                if (col.Name.CompareTo(prop.Name) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the bound file's repository, preferring the spec file, or null if neither file is
        /// set.
        /// </summary>
        public void GetPartsRepository(ref PartsRepository PR)
        {
            if (m_SFO != null)
            {
                PR = m_SFO.PartsRepository;
            }
            else if (m_CFO != null)
            {
                PR = m_CFO.PartsRepository;
            }
            else
            {
                PR = null;
            }
        }
        
        /// <summary>
        /// Sets the flag on whichever file object is bound. If neither is set, nothing happens.
        /// </summary>
        public void SetModified(bool bModified)
        {
            if (m_SFO != null)
            {
                m_SFO.SpecModified = bModified;
            }
            else if (m_CFO != null)
            {
                m_CFO.CatalogModified = bModified;
            }

            return;
        }
    }
}
