/*
 * Shows a WPF dialog where the user chooses, for each part class, which properties spec update
 * refreshes automatically. Construction opens the spec template repository, reads settings from
 * its schema, merges in the XML file chosen by GetXMLSettingFile and remembers that path for
 * saving. m_Settings must be set before the tree is built, because SetTreeNodeDisplay reads it for
 * every node. Selecting a tree node binds that class's settings table to a hosted WinForms grid,
 * whose second column paints a checkbox with a label. OK commits the pending grid edit, stores the
 * user-added-property choice and writes the XML.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Forms;
	using System.Data;
	using System.IO;

	using Autodesk.ZenlaTro.Common;
	using Autodesk.ZenlaTro.DataObjects;
	using Autodesk.ZenlaTro.PartsRepository;
	using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
	using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
	using Autodesk.ZenlaTro.PnPCommonUIMgdCs;

	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Interaction logic for SpecUpdateSetting.xaml
	/// </summary>
	public partial class SpecUpdateSetting : Window
	{
		#region Fields
        /// <summary>
        /// Spec template repository whose schema supplies the class hierarchy and display names;
        /// when it is null, PopulateTreeView adds nothing.
        /// </summary>
        PartsRepository m_prTemplate;
        /// <summary>
        /// Merged settings that every handler shares; the tree, the grid's data tables and the XML
        /// save all work on this one object.
        /// </summary>
        SpecUpdateSettings m_Settings;

		#endregion

		#region Constants
		/// <summary>
		/// Column names in the settings tables: the checkbox column binds to UPDATE_AUTOMATICALLY,
		/// and PROPERTY_NAME supplies each row's label.
		/// </summary>
		private const string UPDATE_AUTOMATICALLY = "Update Automatically";
		private const string PROPERTY_NAME = "Property Name";
		private const string PROPERTY = "Property";
		#endregion

        /// <summary>
        /// SpecUpdateSetting Constructor
        /// </summary>
        public SpecUpdateSetting(AppStringTableReader DisplayNamesReader)
        {
            InitializeComponent();
            ExtraInitializeComponent(DisplayNamesReader);
        }

        /// <summary>
        /// Uses the directory from Helper.GetSpecUpdateSettingsPath, creating it if it is missing.
        /// If that path is empty, or still doesn't exist after the attempt, the file goes in the
        /// application base directory instead.
        /// </summary>
        private string GetXMLSettingFile()
        {
            string xmlFilePath = "SpecEditorSpecUpdateSettings.xml";
            // get specupdate setting xml file path
            string profilePath = Helper.GetSpecUpdateSettingsPath();

            //create the directory if not exist
            if (!string.IsNullOrEmpty(profilePath) && !Directory.Exists(profilePath))
            {
                // Creation failures are swallowed; the Directory.Exists check below then sends the
                // file to the base directory.
                try
                {
                    Directory.CreateDirectory(profilePath);
                }
                catch (ExternalException)
                {

                }
                catch (IOException)
                {

                }
                catch (UnauthorizedAccessException)
                {

                }
            }

            string xmlSettingFileName = null;
            if (string.IsNullOrEmpty(profilePath) || !Directory.Exists(profilePath))
            {
               // For example, an empty profile path gives the base directory joined with
               // SpecEditorSpecUpdateSettings.xml.
               xmlSettingFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, xmlFilePath);
            }
            else
            {
                xmlSettingFileName = Path.Combine(profilePath, xmlFilePath);
            }
            return xmlSettingFileName;
        }
        /// <summary>
        /// ExtraInitializeComponent
        /// </summary>
        private void ExtraInitializeComponent(AppStringTableReader DisplayNamesReader)
        {   
            // Set the Icon of the dialog box from resource
            Icon = HelperUtils.loadIcon(Autodesk.ZenlaTro.PnPAcExeBrandRes.Resourses.SEAppIco);
            // get the parts repository
            m_prTemplate = new PartsRepository(Autodesk.ZenlaTro.PartsRepository.PartsRepository.OpenDatabase(Helper.GetSpecTemplatePath()));
            m_prTemplate.StringTable = DisplayNamesReader;

            // 1. read from technical standard setting
            SpecUpdateSettings settingsTS = SpecUpdateSettings.GetFromDBSchema(m_prTemplate, SettingType.eTechnicalStandard);
            // 2. read from standard xml file
            string xmlpath = GetXMLSettingFile(); 
            SpecUpdateSettings settingsFromStandardFile = SpecUpdateSettings.LoadFromXml(xmlpath, SettingType.eTechnicalStandard);
            // 3. merger two settings
            SpecUpdateSettings.MergeCopy(ref settingsTS, settingsFromStandardFile);

            // 4. add one more info: xml save file path
            settingsTS.SetXmlFilePath(xmlpath);
            m_Settings = settingsTS; ;

            if (null == m_Settings)
            {
                return;
            }
            ExtraInitializeComponent();
        }

        /// <summary>
        /// ExtraInitializeComponent
        /// </summary>
        private void ExtraInitializeComponent()
        {
            // 5. populate tree view
            PopulateTreeView();

            // 6. initialize class datagridview
            InitializeClassDataGridView();

            // Set the checkbox state based on the update setting
            updateUserAddedPropertyCB.IsChecked = m_Settings.BeUpdateUserAddedProperty;
        }

		/// <summary>
		/// Copies checkbox values by property name: column 0 of each destination row holds the
		/// name, and column 1 takes the source class's value for it. Names the source lacks keep
		/// their value. Example: source {Size: true} turns rows Size=false, Rating=false into
		/// Size=true, Rating=false.
		/// </summary>
		private void CopyDataTable(DataTable source, DataTable destination)
		{
			Dictionary<string, bool> tempDictionary = m_Settings.getPartClassSettingDictionary(source.TableName);
			foreach (DataRow dataRow in destination.Rows)
			{
				string propertyName = dataRow[0] as string;
				if (tempDictionary.ContainsKey(propertyName))
				{
					dataRow[1] = tempDictionary[propertyName];
				}
			}
		}

        /// <summary>
        /// Recursively apply the settings to all derived class
        /// </summary>
        private void ApplyChangeToDerivedClass(TreeViewItem TVI)
        {
            // Depth-first: each node's table is copied into every direct child before recursing
            // from that child, so values flow down level by level. A node with no settings table
            // or no children ends that branch.
            if (null != TVI)
            {
                // Get the current update setting
                DataTable sourceDataTable = m_Settings.getPartClassSettingDataTable(TVI.Name);
                if (null == sourceDataTable || TVI.Items.Count < 1)
                {
                    return;
                }

                // Apply the current setting table to all derived table setting
                foreach (TreeViewItem subTVI in TVI.Items)
                {
                    DataTable destDataTable = m_Settings.getPartClassSettingDataTable(subTVI.Name);
                    CopyDataTable(sourceDataTable, destDataTable);
                    ApplyChangeToDerivedClass(subTVI);
                }
            }
        }
        /// <summary>
        /// OkBtn_Click
        /// </summary>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Moving the current cell ends any checkbox edit still open in the grid, so the bound
            // table holds it before saving.
            if (0 != ClassDataGridView.RowCount)
                ClassDataGridView.CurrentCell = ClassDataGridView[0, 0];

            AcceptEditChange();
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Takes the user-added-property choice into the settings and writes them to their XML file.
        /// </summary>
        private void AcceptEditChange()
        {
            // IsChecked is a nullable bool, so the indeterminate state is stored as false.
            m_Settings.BeUpdateUserAddedProperty = updateUserAddedPropertyCB.IsChecked == true;
            m_Settings.SaveToXml();
        }

        /// <summary>
        /// CancelBtn_Click
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// HelpBtn_Click
        /// </summary>
        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Window_KeyUp
        /// </summary>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Key keyPressed = e.Key;
        }

        /// <summary>
        /// SelectAllBtn_Click
        /// </summary>
        private void SelectAllBtn_Click(object sender, RoutedEventArgs e)
        {
            // An empty grid is left alone; otherwise the selected class's table is fetched with
            // every box checked and rebound to the grid.
            if (null == ClassDataGridView || ClassDataGridView.RowCount < 1)
            {
                return;
            }

            TreeViewItem SelectedTreeViewItem = ClassTreeView.SelectedItem as TreeViewItem;
            // get table 
            DataTable dtsettings = m_Settings.getPartClassSettingDataTableAllChecked(SelectedTreeViewItem.Name);
            ReloadDataSourceIntoDataGridView(ref dtsettings);
        }

        /// <summary>
        /// DeselectAllBtn_Click
        /// </summary>
        private void DeselectAllBtn_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors SelectAllBtn_Click, but fetches the table with every box unchecked.
            if (null == ClassDataGridView || ClassDataGridView.RowCount < 1)
            {
                return;
            }

            TreeViewItem SelectedTreeViewItem = ClassTreeView.SelectedItem as TreeViewItem;
            // get table 
            DataTable dtsettings = m_Settings.getPartClassSettingDataTableAllUnchecked(SelectedTreeViewItem.Name);
            ReloadDataSourceIntoDataGridView(ref dtsettings);

        }

        /// <summary>
        /// populate tree view control
        /// </summary>
        public bool PopulateTreeView()
        {
            // Check if the database is present.
            if (null == m_prTemplate)
            {
                // Without a template database there is no class hierarchy to show.
                return false;
            }
            
            // The root node stands for the engineering-items table; AddTreeViewItems gives it its
            // name, header and all descendants.
            TreeViewItem ROOTTreeViewItem = new TreeViewItem();
            AddTreeViewItems(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.EngineeringItems, ref ROOTTreeViewItem);

            ROOTTreeViewItem.IsSelected = true;

            ClassTreeView.Items.Add(ROOTTreeViewItem);
            return true;
        }

		/// <summary>
		/// The root class shows a fixed resource string; every other class uses the repository's
		/// part-type display name.
		/// </summary>
		private string getDisplayName(string className)
		{
			string displayname = className;
			if (className.Equals(HelperUtils.EngineeringItems))
			{
				
				displayname = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SPECUPDATE_SPECCOMPONENTS;
			}
			else
			{
				displayname = m_prTemplate.GetPartTypeDisplayName(className);
			}

			return displayname;
		}

        /// <summary>
        /// recursively add tree views
        /// </summary>
        private void AddTreeViewItems(string TableName, ref TreeViewItem BaseTVI)
        {
            // Names the node after its table, sets its color and header from the current settings,
            // then adds one child per derived table, recursing so the whole hierarchy appears
            // expanded.
            PnPTable pnppt = m_prTemplate.Database.Tables[TableName];
            BaseTVI.Name = pnppt.Name;

            SetTreeNodeDisplay(BaseTVI);

            BaseTVI.IsExpanded = true;

            // Wraps the derived-table names in an ArrayList so Sort can put the children in
            // ascending order.
            ArrayList arrDerivedTables = ArrayList.Adapter(pnppt.DerivedTables);
            arrDerivedTables.Sort();

            foreach (string name in arrDerivedTables)
            {
                // Equipment and Nozzle, matched ignoring case, are left out together with
                // everything beneath them.
                if (0 != string.Compare(name, HelperUtils.Equipment, true) && 0 != string.Compare(name, HelperUtils.Nozzle, true))
                {
                    TreeViewItem subTVI = new TreeViewItem();
                    AddTreeViewItems(name, ref subTVI);
                    BaseTVI.Items.Add(subTVI);
                }
            }
        }

		private void InitializeClassDataGridView()
		{
			// Shapes the grid as a fixed list with no headers and no added rows: a narrow
			// read-only text column, then the labelled checkbox column.
			ClassDataGridView.AllowUserToAddRows = false;
			ClassDataGridView.AllowUserToResizeColumns = false;
			ClassDataGridView.AllowUserToResizeRows = false;
			ClassDataGridView.MultiSelect = false;
			ClassDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			ClassDataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			ClassDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			ClassDataGridView.RowHeadersVisible = false;
			ClassDataGridView.ColumnHeadersVisible = false;
			ClassDataGridView.AutoGenerateColumns = false;
			ClassDataGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;

			// With DataPropertyName null, this column is bound to no field of the table.
			DataGridViewTextBoxColumn textBoxColumn = new DataGridViewTextBoxColumn();
			DataGridViewCellStyle cs = new DataGridViewCellStyle();
			cs.SelectionBackColor = Color.White;
			cs.SelectionForeColor = Color.White;
			cs.BackColor = Color.White;
			cs.ForeColor = Color.White;
			textBoxColumn.ReadOnly = true;
			textBoxColumn.DefaultCellStyle = cs;
			textBoxColumn.DataPropertyName = null;
			textBoxColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

			DataGridViewCbAndLabelColumn checkBoxColumn = new DataGridViewCbAndLabelColumn();

			// Binds by column name to whatever table ReloadDataSourceIntoDataGridView later
			// assigns.
			checkBoxColumn.DataPropertyName = UPDATE_AUTOMATICALLY;
			checkBoxColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			checkBoxColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

			ClassDataGridView.Columns.Add(textBoxColumn);
			ClassDataGridView.Columns.Add(checkBoxColumn);

			ClassDataGridView.Columns[0].Width = 20;


			// Labels can only be set once binding has created the rows, so they are filled in this
			// handler.
			ClassDataGridView.DataBindingComplete += ClassDataGridView_DataBindingComplete;
		}

		/// <summary>
		/// Runs after every DataSource change and copies each bound row's property name into its
		/// checkbox cell, which paints it beside the box.
		/// </summary>
		void ClassDataGridView_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
		{
			foreach (DataGridViewRow row in ClassDataGridView.Rows)
			{
				DataGridViewCbAndLabelCell cbcell = row.Cells[1] as DataGridViewCbAndLabelCell;
				DataRow dataRow = (row.DataBoundItem as DataRowView).Row;
				cbcell.Label = dataRow[PROPERTY_NAME].ToString();
			}
		}

        /// <summary>
        /// Only a table with exactly three columns is bound; a null or differently shaped table
        /// leaves the grid showing its previous data.
        /// </summary>
        private void ReloadDataSourceIntoDataGridView(ref DataTable dt)
        {
            if (null == dt || 3 != dt.Columns.Count)
            {
                return;
            }

            ClassDataGridView.DataSource = dt;
            // Clearing CurrentCell leaves no cell highlighted after the rebind.
            ClassDataGridView.CurrentCell = null;
            ClassDataGridView.Refresh();
        }

        /// <summary>
        /// Set the TreeViewItem's checkbox to reflect the user's stored settings
        /// </summary>
        private void SetTreeNodeDisplay(TreeViewItem tvi)
        {
            // The counts of checked and unchecked properties pick one of three looks. With none
            // checked, including a class with no properties (0 and 0), the node is grey with a
            // tooltip. With none unchecked it is black. A mix is blue with a header suffix; for
            // example, 3 of 5 checked formats the suffix with 3 and 5.
            int trueCount = 0;
            int falseCount = 0;
            m_Settings.getPartClassSettingStatus(tvi.Name, out trueCount, out falseCount);

            string displayname = getDisplayName(tvi.Name);


            if (0 == trueCount)
            {
                tvi.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(153, 153, 144));
                tvi.Header = displayname;
                tvi.ToolTip = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SPECUPDATE_NOPROP_TOOLTIP;
    
            }
            else if (0 == falseCount)
            {
                tvi.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                tvi.Header = displayname;
            }
            else
            {
                tvi.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 102, 204));
                // number of properties installing during standard check in will be added to class display name.
                string strTagNumber = string.Format(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SPECUPDATE_TREENODE_HEADERSUFFIX, trueCount, trueCount + falseCount);

                tvi.Header = displayname + strTagNumber;
            }
        }

        /// <summary>
        /// ClassTreeView_SelectedItemChanged
        /// </summary>
        private void ClassTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {


            // Ends any open checkbox edit so it lands in the old class's table before the
            // selection switches.
            if (0 != ClassDataGridView.RowCount)
                ClassDataGridView.CurrentCell = ClassDataGridView[0, 0];

            // The node being left is redrawn so its color and counts show the edits just made in
            // the grid.
            TreeViewItem lastTVI = e.OldValue as TreeViewItem;
            // refresh last treenode's text and color
            if (null != lastTVI)
            {
                SetTreeNodeDisplay(lastTVI);
            }

            TreeViewItem newTVI = e.NewValue as TreeViewItem;
            DataTable dtsettings = null;

            // get both the setting table and the exception proeprty table
            if (null != newTVI)
            {
                // When no node is selected, dtsettings stays null and
                // ReloadDataSourceIntoDataGridView ignores it.
                dtsettings = m_Settings.getPartClassSettingDataTable(newTVI.Name);
            }

            ReloadDataSourceIntoDataGridView(ref dtsettings);
        }
    }

    // Custom class for inherit DataGridViewCheckboxColumn
    public class DataGridViewCbAndLabelColumn : DataGridViewCheckBoxColumn
    {
        /// <summary>
        /// Label used by any cell in this column that has no label of its own.
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// Every cell this column creates is the labelled checkbox cell.
        /// </summary>
        public override DataGridViewCell CellTemplate
        {
            get
            {
                return new DataGridViewCbAndLabelCell();
            }
        }

        public DataGridViewCbAndLabelColumn()
        {

        }
    }

    // Custom class for inherit DataGridViewCheckboxCell
    public class DataGridViewCbAndLabelCell : DataGridViewCheckBoxCell
    {
        // Member variable for storing the label string
        public string Label { get; set; }

        /// <summary>
        /// Paints the normal checkbox, then draws the label in black with the grid's default font.
        /// The label sits 2 pixels right of the checkbox content bounds and 2 pixels below the
        /// cell's top edge.
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            Rectangle rect = this.GetContentBounds(rowIndex);
            System.Drawing.Point p = new System.Drawing.Point();
            p.Y = cellBounds.Y + 2;
            p.X = cellBounds.X + rect.Right + 2;

			// A cell without a label takes the column's; the value is stored on the cell, so later
			// paints reuse it.
			if (null == Label)
			{
				DataGridViewCbAndLabelColumn column = (DataGridViewCbAndLabelColumn)OwningColumn;
				Label = column.Label;
			}

			graphics.DrawString(Label, DataGridView.DefaultFont, Brushes.Black, p);
        }
    }
}
