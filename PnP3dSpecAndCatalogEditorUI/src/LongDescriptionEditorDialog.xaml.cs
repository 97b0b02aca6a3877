using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Specialized;

using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

using MessageBox = System.Windows.MessageBox;
using Clipboard = System.Windows.Clipboard;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	/// <summary>
	/// Interaction logic for LongDescriptionEditorDialog.xaml
	/// </summary>
	public partial class LongDescriptionEditorDialog : Window
	{
        SpecFileObject m_CurSpecFile = null;
        LongDescriptionStyles m_LDStyles = new LongDescriptionStyles();
        PartsRepository.PartsRepository m_prTemplate = null;

        private bool m_bSavePreviousStyle = true;
        private bool m_bSavePreviousFormula = true;


        public bool StyleUpdated
        {
            get;
            set;
        }


        #region Constructor

        public LongDescriptionEditorDialog(SpecFileObject CurSpecFile,
                                           string StyleFile)
        {
            InitializeComponent();
            ExtraInitializeComponent(CurSpecFile, StyleFile);
        }

		public LongDescriptionEditorDialog(AppStringTableReader DisplayNamesReader)
		{
			InitializeComponent();
			ExtraInitializeComponent(DisplayNamesReader);
		}

		// Opens the spec file, when one is named, for its display names and sample parts.
		public LongDescriptionEditorDialog(string SpecFile, AppStringTableReader DisplayNamesReader)
		{
			InitializeComponent();
			ExtraInitializeComponent(String.IsNullOrEmpty(SpecFile) ? null : new SpecFileObject(SpecFile), String.Empty, ref DisplayNamesReader);
		}

        private void ExtraInitializeComponent(SpecFileObject CurSpecFile,
                                              string StyleFile)
        {
            m_prTemplate = PartsRepository.PartsRepository.AttachedRepository(Helper.OpenDatabase(Helper.GetSpecTemplatePath()), false);
            m_CurSpecFile = CurSpecFile;
			if (CurSpecFile != null)
			{
				m_prTemplate.StringTable = CurSpecFile.PartsRepository.StringTable;
			}

            ExtraInitializeComponent();
            SetCurrentStyle(StyleFile);
        }

		private void ExtraInitializeComponent(AppStringTableReader DisplayNamesReader)
		{
			m_prTemplate = PartsRepository.PartsRepository.AttachedRepository(Helper.OpenDatabase(Helper.GetSpecTemplatePath()), false);
			m_prTemplate.StringTable = DisplayNamesReader;

			ExtraInitializeComponent();
		}

        private void ExtraInitializeComponent()
        {
            StyleUpdated = false;
            // Populate the TreeView with all the items you can have
            PopulateTreeView();
            // Set up the the columns for the DataGridView
            InitializeForumlaDataGrid();
            // Initialize the styles combo box based on all the LongDescStyle files
            // in the application location
            InitializeStyles();
            // Create the application LDStyles location if needed
            string StyLocDir = Helper.GetLDStylesPath();
            if (!Directory.Exists(StyLocDir))
            {
                Directory.CreateDirectory(StyLocDir);
            }
            // Add the selection changed handler for grid view.
            ForumlaGridView.SelectionChanged += new EventHandler(this.ForumlaGridView_SelectionChanged);
            ForumlaGridView.CellValueChanged += new DataGridViewCellEventHandler(ForumlaGridView_CellValueChanged);
        }

		private void ExtraInitializeComponent(SpecFileObject CurSpecFile, string StyleFile, ref AppStringTableReader DisplayNamesReader)
		{
			StyleUpdated = false;
			m_CurSpecFile = CurSpecFile;
			m_prTemplate = PartsRepository.PartsRepository.AttachedRepository(Helper.OpenDatabase(Helper.GetSpecTemplatePath()), false);

			if (CurSpecFile != null)
			{
				m_prTemplate.StringTable = CurSpecFile.PartsRepository.StringTable;
			}
			else
			{
				m_prTemplate.StringTable = DisplayNamesReader;
			}

			// Populate the TreeView with all the items you can have
			PopulateTreeView();
			// Set up the the columns for the DataGridView
			InitializeForumlaDataGrid();
			// Initialize the styles combo box based on all the LongDescStyle files
			// in the application location
			InitializeStyles();
			// Create the application LDStyles location if needed
			string StyLocDir = Helper.GetLDStylesPath();
			if (!Directory.Exists(StyLocDir))
			{
				Directory.CreateDirectory(StyLocDir);
			}
			// Add the selection changed handler for grid view.
			ForumlaGridView.SelectionChanged += new EventHandler(this.ForumlaGridView_SelectionChanged);
			ForumlaGridView.CellValueChanged += new DataGridViewCellEventHandler(ForumlaGridView_CellValueChanged);
			SetCurrentStyle(StyleFile);
		}

		#endregion


        #region Event Procedures

        // Called when the main window has loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.DisableMaxmizeAndMinimizBox(this);
            ForumlaGridView.ColumnHeadersHeight = 50;

            ForumlaGridView.Height = (int)ListViewGrid.ActualHeight;
            ForumlaGridView.Width = (int)ListViewGrid.ActualWidth;
            
            // Prefix and suffix each take a third of the width beside the row headers; the
            // property column gets what is left after room for a vertical scroll bar.
            ForumlaGridView.Columns[0].Width = (ForumlaGridView.Width - ForumlaGridView.RowHeadersWidth) / 3;
            ForumlaGridView.Columns[2].Width = (ForumlaGridView.Width - ForumlaGridView.RowHeadersWidth) / 3;
            ForumlaGridView.Columns[1].Width = ForumlaGridView.Width - ForumlaGridView.Columns[0].Width - ForumlaGridView.Columns[2].Width - ForumlaGridView.RowHeadersWidth - (int)SystemParameters.VerticalScrollBarWidth - 2;
        }

        // Called when the size of the grid holding the data grid view has changed
        // The WinForm DataGridView will not resize itself, so it needs to be done manually.
        private void ListViewGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first layout pass is skipped here, since Window_Loaded sets the first column
            // widths.
            if (e.PreviousSize.Width == 0 && e.PreviousSize.Height == 0)
            {
                return;
            }
            ForumlaGridView.Height = (int)ListViewGrid.ActualHeight;
            ForumlaGridView.Width = (int)ListViewGrid.ActualWidth;

            double Diff = e.NewSize.Width - e.PreviousSize.Width;

            // Only the width change is shared, a third each to the prefix and suffix columns; the
            // property column takes the rest, less row headers, scroll bar width and 2.
            ForumlaGridView.Columns[0].Width += ((int)Diff / 3);
            ForumlaGridView.Columns[2].Width += ((int)Diff / 3);
            ForumlaGridView.Columns[1].Width = ForumlaGridView.Width - ForumlaGridView.Columns[0].Width - ForumlaGridView.Columns[2].Width - ForumlaGridView.RowHeadersWidth - (int)SystemParameters.VerticalScrollBarWidth - 2;
        }

        // Method fires when help button is clicked.
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        // This method connects this dialog to the help infrastructure.
        private void InvokeHelp()
        {
            HelpHookup.InvokeHelp("EditLongDescriptionStylesDialog");
        }

        // Called when a key is pressed in the Window.
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Checks to see if the user has pressed the F1 key.  If so, it invokes a help link.
            if (e.Key == Key.F1)
            {
                InvokeHelp();
            }
        }

        // Called when the cancel button is clicked
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // Called when the apply button is clicked
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            StyleUpdated = true;
            SaveStylesToFiles();
        }

        // Called when the ok button is clicked
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            StyleUpdated = true;
            SaveStylesToFiles();
            DialogResult = true;
            Close();
        }

        private void AddRowButton_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem TVI = ClassTreeView.SelectedItem as TreeViewItem;
            if (TVI == null)
            {
                return;
            }

            AddRow(TVI.Name);
            PopulateLDForumlaField();
            PopulateLDSampleField(0);
        }

        private void RemoveRowButton_Click(object sender, RoutedEventArgs e)
        {
            // Affect the row FIRST before removing, because after it is removed, no longer know what the value was
            // when testing to see if need to repaint        
            int iIndexOfSelectedRow = -1;
            foreach (DataGridViewRow dgvr in ForumlaGridView.SelectedRows)
            {
                iIndexOfSelectedRow = ForumlaGridView.Rows.IndexOf(dgvr);
                ForumlaGridView.Rows.Remove(dgvr);
            }
            // If it removed a row, and there are rows left afterwards, select the next row down, if it exists.
            if (iIndexOfSelectedRow != -1 && (iIndexOfSelectedRow >= 0) && (iIndexOfSelectedRow < ForumlaGridView.Rows.Count))
            {
                ForumlaGridView.Rows[iIndexOfSelectedRow].Selected = true;
            }

            PopulateLDForumlaField();
            PopulateLDSampleField(0);
        }

        private void ForumlaGridView_SelectionChanged(object sender, EventArgs e)
        {
            AddRowButton.IsEnabled = true;
            RemoveRowButton.IsEnabled = true;
            if (0 >= ForumlaGridView.SelectedRows.Count)
            {
                RemoveRowButton.IsEnabled = false;
            }
        }

        private void ForumlaGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            PopulateLDForumlaField();
            PopulateLDSampleField(0);
        }

        // Called when the delete button is clicked
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (StylesComboBox.SelectedItem == null)
                {
                    return;
                }
                ComboBoxItem CBI = StylesComboBox.SelectedItem as ComboBoxItem;
                if (CBI == null)
                {
                    return;
                }
                StringCollection szOptions = new StringCollection();
                szOptions.Add(String.Format(Properties.Resources.IDS_LDS_DEL_OPTION_DEL, CBI.Content.ToString()));
                szOptions.Add(String.Format(Properties.Resources.IDS_LDS_DEL_OPTION_NODEL, CBI.Content.ToString()));

                TaskDialog_Enhanced TD = new TaskDialog_Enhanced(Properties.Resources.IDS_LDS_DEL_TITLE,
                                                                 String.Format(Properties.Resources.IDS_LDS_DEL_MAINTEXT, CBI.Content.ToString()),
                                                                 String.Empty,
                                                                 MessageBoxImage.Exclamation,
                                                                 szOptions);
                TD.Owner = Owner;
                if (false == TD.ShowDialog())
                {
                    return;
                }
                // Option 1 is the "do not delete" choice, the second string added to szOptions.
                if (TD.SelectedOption == 1)
                {
                    // do nothing but close - don't delete
                    return;
                }
                // Saving is turned off so picking the first remaining style does not write the
                // tree into the style being deleted.
                m_bSavePreviousStyle = false;
                StylesComboBox.Items.Remove(CBI);
                if (StylesComboBox.Items.Count > 0)
                {
                    StylesComboBox.SelectedIndex = 0;
                }
                m_bSavePreviousStyle = true;
                if (null != CBI.Tag)            // Should not be null
                {
                    string szFileName = CBI.Tag.ToString();
                    // The file is deleted after the item is removed; if deletion fails, the catch
                    // swallows it and the item is already gone from the list.
                    File.Delete(szFileName);
                }
            }
            catch
            {
                // Meant to catch Unauthorized Access Exception Error - if user doesn't have rights to delete the file
                // (That is a hidden message)
            }
        }

        // Called when the save as button is clicked
        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prompt user with input dialog to ask for what should be name of file.
                TextInputDialog TSD = new TextInputDialog();
                TSD.EchoFormat = Helper.GetLDStylesPath() + "\\{0}." + HelperUtils.LongDescStyleFileExt;
				TSD.Owner = this;
                TSD.Title = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_LDS_SAVEASTITLE;
                TSD.HelpTopicId = "SaveAsNewStyleDialog";
                if (false == TSD.ShowDialog())
                {
                    return;
                }
                string EchoString = TSD.TextInputEcho;
                string DisplayString = TSD.TextInput;
                ComboBoxItem CBI = null;

                // Check first to see if a file already exists with the same name.
                foreach (ComboBoxItem TestCBI in StylesComboBox.Items)
                {
                    // The file path is compared ignoring case, so a name differing only in case
                    // counts as the same file.
                    if (0 == String.Compare(TestCBI.Tag.ToString(), EchoString, true))                       // Case insensitive
                    {
                        if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.IDS_NEW_FILE_EXISTS, Properties.Resources.IDS_NEW_INVALID_NAME, MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
                        {
                            CBI = TestCBI;
                            break;
                        }
                        else
                        {
                            // Declining the overwrite leaves the dialog without saving anything.
                            return;     // Do not save file.
                        }
                    }
                }
                if (CBI == null)
                {
                    CBI = new ComboBoxItem();
                    CBI.Content = DisplayString;
                    CBI.Tag = EchoString;
                    StylesComboBox.Items.Add(CBI);
                }

                // Sets current style to savable (so in case close dialog out, it will be saved)
                SaveStyle(CBI);

                // Switch the selection in comboBox to be this applied as the selection to the combobox.
                m_bSavePreviousStyle = false;
                StylesComboBox.SelectedItem = CBI;
                m_bSavePreviousStyle = true;
            }
            catch
            {
            }
        }

        // Called when the selected item on the Styles Combo Box is changed
        private void StylesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The removed items come as a list, yet only one item can be removed at a time
            // with this combo box.
            IList RemovedItems = e.RemovedItems;
            // Only the first removed item is saved; the handler then loads the formulas of the
            // newly selected style into the tree.
            foreach (ComboBoxItem CBI in RemovedItems)
            {
                SaveStyle(CBI);
                break;
            }

            OpenStyle();
        }

        // Called when the selected tree view item changed - need to save previous formula associated
        private void ClassTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The old item's grid is stored in its tag before the grid is reloaded for the new
            // item, or those edits would be lost.
            SaveForumlaForTreeViewItem(e.OldValue as TreeViewItem);
            HandleTreeViewSelectedItemChanged();
        }

        // Called when the context menu for the tree view is opened
        // This is used to set up copy - paste contextual menu to data tree view
        private void ClassTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CM_PasteLD.IsEnabled = true;
            if (false == Clipboard.ContainsData("LongDescFormula"))
            {
                CM_PasteLD.IsEnabled = false;
            }
        }

        // Called when Copy long description clicked - for contextual menu
        private void CM_CopyLD_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.Clear();
            // The selected item's grid is committed first so the copy holds the rows now shown,
            // not the last saved formula.
            CommitTreeViewItem();               // Make sure everything is updated before copying
            TreeViewItem TVI = ClassTreeView.SelectedItem as TreeViewItem;
            if (TVI == null)
            {
                return;
            }
            LongDescriptionFormula LDF = TVI.Tag as LongDescriptionFormula;
            if (LDF == null)
            {
                return;
            }
            Clipboard.SetData("LongDescFormula", LDF.FormulaText);
        }
        
        // Called when user selects paste - for contextual menu
        private void CM_PasteLD_Click(object sender, RoutedEventArgs e)
        {
            if (false == Clipboard.ContainsData("LongDescFormula"))
            {
                return;
            }
            string szFormulaText = Clipboard.GetData("LongDescFormula") as string;
            if (szFormulaText == null)
            {
                return;
            }
            TreeViewItem TVI = ClassTreeView.SelectedItem as TreeViewItem;
            if (TVI == null)
            {
                return;
            }
            // An item without a formula gets a new one named after the item; an item whose tag is
            // not a formula is left unchanged.
            if (TVI.Tag == null)
            {
                LongDescriptionFormula LDF = new LongDescriptionFormula(TVI.Name, szFormulaText);
                TVI.Tag = LDF;
            }
            else
            {
                LongDescriptionFormula LDF = TVI.Tag as LongDescriptionFormula;
                if (LDF == null)
                {
                    return;
                }
                LDF.FormulaText = szFormulaText;
            }
            // Reloads the grid, formula text and sample so the pasted formula is shown at once.
            HandleTreeViewSelectedItemChanged();
        }

        // Called to go back on sample part for longdesc
        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            PopulateLDSampleField(-1);
        }

        // Called to go forward on sample part for longdesc
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            PopulateLDSampleField(1);
        }
        #endregion


        #region Tree View

        /// <summary>
        /// Populates the tree view based on the table structure of the part-catalog database
        /// </summary>
        private void PopulateTreeView()
        {
            if (m_prTemplate == null)
            {
                return;
            }

            TreeViewItem BaseTVI = new TreeViewItem();
            PnPTable BaseTable = m_prTemplate.Database.Tables[HelperUtils.EngineeringItems];
            AddTreeViewItems(BaseTable, ref BaseTVI);
            BaseTVI.IsSelected = true;
            ClassTreeView.Items.Add(BaseTVI);
        }
        /// <summary>
        /// Helper function to recursive add tree view items based on derived tables
        /// </summary>
        private void AddTreeViewItems(PnPTable BaseTable, ref TreeViewItem BaseTVI)
        {
            BaseTVI.Name = BaseTable.Name;
            BaseTVI.Header = m_prTemplate.GetPartTypeDisplayName(BaseTable.Name);
            BaseTVI.IsExpanded = true;

            foreach (String DerivedTableName in BaseTable.DerivedTables)
            {
                // The equipment branch and everything below it is left out of the tree.
                if (String.Compare(DerivedTableName, HelperUtils.Equipment, true) != 0)
                {
                    PnPTable DerivedTable = m_prTemplate.Database.Tables[DerivedTableName];
                    TreeViewItem DerivedItem = new TreeViewItem();
                    AddTreeViewItems(DerivedTable, ref DerivedItem);
                    BaseTVI.Items.Add(DerivedItem);
                }
            }
        }
        #endregion


        #region DataGridView / Forumla Field Generation

        /// <summary>
        /// Sets up the columns for the datagridview for the formula/LD Style opening / saveing
        /// </summary>
        private void InitializeForumlaDataGrid()
        {
            try
            {
                ForumlaGridView.AllowUserToAddRows = false;
                ForumlaGridView.AllowUserToDeleteRows = false;

                DataGridViewColumn dgvc1 = new DataGridViewColumn();
                dgvc1.HeaderText = Properties.Resources.IDS_LDS_PREFIX;
                dgvc1.Name = "Prefix";
                dgvc1.CellTemplate = new DataGridViewTextBoxCell();

                DataGridViewColumn dgvc2 = new DataGridViewColumn();
                dgvc2.HeaderText = Properties.Resources.IDS_LDS_PROPNAME;
                dgvc2.Name = "Property";
                dgvc2.CellTemplate = new DataGridViewComboBoxCell();

                DataGridViewColumn dgvc3 = new DataGridViewColumn();
                dgvc3.HeaderText = Properties.Resources.IDS_LDS_SUFFIX;
                dgvc3.Name = "Suffix";
                dgvc3.CellTemplate = new DataGridViewTextBoxCell();
                
                // Add the columns
                ForumlaGridView.Columns.Add(dgvc1);
                ForumlaGridView.Columns.Add(dgvc2);
                ForumlaGridView.Columns.Add(dgvc3);
            }
            catch
            {
                // Do nothing
            }
        }

        #endregion


        #region Style Combo Box Box / Formula Generation Helper Functions

        /// <summary>
        /// Initializes the styles combo box based on the LongDescStyle files in the applied
        /// location.
        /// </summary>
        private void InitializeStyles()
        {
            try
            {
                try
                {
                    string StyLocDir = Helper.GetLDStylesPath();
                    // Each file gives at most one style, its first one, renamed to the file name;
                    // files that fail to load or hold no style are skipped.
                    string[] AllStyleFiles = Directory.GetFiles(StyLocDir, String.Format("*.{0}",HelperUtils.LongDescStyleFileExt));
                    foreach (string n in AllStyleFiles)
                    {
                        LongDescriptionStyles TmpLDS;
                        TmpLDS = LongDescriptionStyles.FromXmlFile(n);
                        if ((TmpLDS != null) && (TmpLDS.Count != 0))
                        {
                            TmpLDS[0].Name = Path.GetFileNameWithoutExtension(n);
                            ComboBoxItem NewItem = new ComboBoxItem();
                            NewItem.Content = TmpLDS[0].Name;
                            NewItem.Tag = n;
                            StylesComboBox.Items.Add(NewItem);
                            m_LDStyles.Add(TmpLDS[0]);
                        }
                    }
                    if (StylesComboBox.Items.Count > 0)
                    {
                        StylesComboBox.SelectedIndex = 0;
                    }
                }
                catch (Exception)
                { 
                }
            }
            finally
            {
                // m_LDStyles is created when the field is declared and not set to null in the code
                // shown, so this branch does not run on the path shown.
                if (m_LDStyles == null)
                {
                    DeleteButton.IsEnabled = false;
                    m_LDStyles = new LongDescriptionStyles();
                }
            }
        }
        
        /// <summary>
        /// Based on the currently selected style, update all the 
        /// treeview items that have formula associated with it.
        /// </summary>
        private void OpenStyle()
        {
            LongDescriptionStyle LDS = null;
            ComboBoxItem CBI = StylesComboBox.SelectedItem as ComboBoxItem;
            if ((CBI != null) && (null != CBI.Content) && (m_LDStyles.Contains(CBI.Content.ToString())))
            {
                LDS = m_LDStyles[CBI.Content.ToString()];
            }
            // Set the TV Items
            UpdateTreeViewItemsFromStyle(ClassTreeView.Items, LDS);
            // Update the formulas and the DataGridView
            HandleTreeViewSelectedItemChanged();
        }

        /// <summary>
        /// Recursively go through all the lower level items and update the tag for
        /// the TreeViewItem to the corresponding longdescriptionformula.
        /// </summary>
        private void UpdateTreeViewItemsFromStyle(ItemCollection TreeViewItems, LongDescriptionStyle LDS)
        {
            foreach (TreeViewItem TVI in TreeViewItems)
            {
                // Children are handled before the parent; every item's formula is cleared first,
                // so items with no match in the style, or all items when no style is selected, end
                // with no formula.
                UpdateTreeViewItemsFromStyle(TVI.Items, LDS);
                TVI.Tag = null;
                if ((LDS != null) && (m_prTemplate != null))
                {
                    LongDescriptionFormula LDF = LDS.FindFormulaForPartType(m_prTemplate, TVI.Name);
                    TVI.Tag = LDF;
                    TVI.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Based on the combobox item passed in, save the style for that selected.
        /// </summary>
        private void SaveStyle(ComboBoxItem CBI)
        {
            try
            {
                // Callers clear this flag while they change the combo box selection in code, so
                // the selection-changed handler does not save the tree into the old style.
                if (m_bSavePreviousStyle == false)
                {
                    return;
                }
                if ((CBI == null) || (CBI.Content == null))
                {
                    return;
                }
                // The style is rebuilt from scratch from the tree, so a formula removed in the
                // tree does not stay in the saved style.
                if (m_LDStyles.Contains(CBI.Content.ToString()))
                {
                    m_LDStyles.Remove(CBI.Content.ToString());
                }

                LongDescriptionStyle LongDescStyle = new LongDescriptionStyle(CBI.Content.ToString());

                // The selected class's grid is copied into its tree item first, or its unsaved
                // rows would be missed by the walk below.
                CommitTreeViewItem();       // Save the one that's highlighted.

                UpdateStyleFromTreeViewItems(ClassTreeView.Items, ref LongDescStyle);
                m_LDStyles.Add(LongDescStyle);
            }
            catch (Exception)
            { 
            }
        }


        /// <summary>
        /// Recursively go through all the tag items of the tree view items
        /// and add all the formulas into the LongDescStyle object
        /// </summary>
        private void UpdateStyleFromTreeViewItems(ItemCollection TreeViewItems, ref LongDescriptionStyle LDS)
        {
            foreach (TreeViewItem TVI in TreeViewItems)
            {
                // Items with no formula remove any entry of the same name, so clearing a class's
                // rows takes its formula out of the style.
                UpdateStyleFromTreeViewItems(TVI.Items, ref LDS);
                LongDescriptionFormula LDF = TVI.Tag as LongDescriptionFormula;
                if (LDF == null)
                {
                    if (LDS.Formulas.Contains(TVI.Name))
                    {
                        LDS.Formulas.Remove(TVI.Name);
                    }
                }
                else
                {
                    // Any existing formula of the same name is replaced, so a name never appears
                    // twice in the style.
                    if (LDS.Formulas.Contains(LDF.Name))
                    {
                        LDS.Formulas.Remove(LDF.Name);
                    }
                    LDS.Formulas.Add(LDF);
                }
            }
        }

        /// <summary>
        /// Called when the treeview selection is changed. Changed the Forumlas
        /// and the DataGridView so that it is accurate
        /// </summary>
        private void HandleTreeViewSelectedItemChanged()
        {
            PopulateForumlaDataGrid();
            PopulateLDForumlaField();
            SetUpLDSampleField();
            PopulateLDSampleField(0);
        }


        /// <summary>
        /// Helper function that forces the old tree view item to save its tag based on what is in
        /// the datagridview before selecting a new item
        /// </summary>
        private void SaveForumlaForTreeViewItem(TreeViewItem TVI)
        {
            if (m_bSavePreviousFormula == false)
            {
                return;
            }
            if (TVI == null)
            {
                return;
            }
            
            ForumlaGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            // Populate Formula from Datatable
            string TVIName = TVI.Name;
            StringBuilder Formula = new StringBuilder();
            FetchFormula(ref Formula);
            if (String.IsNullOrEmpty(Formula.ToString()))
            {
                TVI.Tag = null;     // Delete previous formula since it's no longer valid.
                return;
            }
            TVI.Tag = new LongDescriptionFormula(TVIName, Formula.ToString());
        }
        /// <summary>
        /// Populates the formula data grid based on the tag / forumla of the
        /// item selected in the treeview
        /// </summary>
        private void PopulateForumlaDataGrid()
        {
            try
            {
                ForumlaGridView.Rows.Clear();

                TreeViewItem TVI = ClassTreeView.SelectedItem as TreeViewItem;
                if (TVI == null)
                {
                    return;
                }
                if (null == TVI.Tag)
                {
                    return;
                }
                LongDescriptionFormula LDF = TVI.Tag as LongDescriptionFormula;
                if (LDF == null)
                {
                    return;
                }

                StringCollection Tokens = new StringCollection();
                // Parse the qry into tokens
                PnPQryNode QNode = LDF.ParseFormula();
                // Tokens come from a depth-first walk, left side of each concatenation before the
                // right, so their order matches the row order written by FetchFormula.
                ParseFormula(QNode, ref Tokens);
                int iLen = Tokens.Count;
                // Each grid row takes three tokens in order: prefix, property, suffix. A count not
                // divisible by three drops the trailing tokens; 7 tokens fill 2 rows.
                for (int i = 0; i < (iLen / 3); i++)
                {
                    // Fill in a row based on the outgoing tokens right now
                    DataGridViewRow Row = AddRow(TVI.Name);
                    Row.Cells[0].Value = Tokens[i * 3];
                    Row.Cells[1].Value = Tokens[i * 3 + 1]; ;
                    Row.Cells[2].Value = Tokens[i * 3 + 2];
                }
            }
            catch
            {
                // do nothing.
            }
        }

        /// <summary>
        /// Recursively parses the qry into tokens that are then used to display
        /// the datagrid view
        /// </summary>
        private void ParseFormula(PnPQryNode QNode, ref StringCollection Tokens)
        {
            if (QNode == null)
            {
                return;
            }
            if (QNode.Type() == EQryNodeType.enQryConcat)
            {
                PnPQryConcat QConcat = (PnPQryConcat)QNode;
                PnPQryNode Left = QConcat.Left;
                PnPQryNode Right = QConcat.Right;
                ParseFormula(Left, ref Tokens);
                ParseFormula(Right, ref Tokens);
            }
            else if (QNode.Type() == EQryNodeType.enQryFunction)
            {
                PnPQryFunction QFunc = (PnPQryFunction)QNode;
                ArrayList Args = QFunc.ArgumentList;
                foreach (PnPQryNode N in Args)
                {
                    ParseFormula(N, ref Tokens);
                }
            }
            else if (QNode.Type() == EQryNodeType.enQryLiteral)
            {
                PnPQryLiteral QNodeLiteral = QNode as PnPQryLiteral;
                Tokens.Add(Convert.ToString(QNodeLiteral.Data));
            }
            else if (QNode.Type() == EQryNodeType.enQryObjectRef)
            {
                PnPQryObjectRef QNodeRef = QNode as PnPQryObjectRef;
                Tokens.Add(QNodeRef.Name.Name.Body);
            }
        }

        /// <summary>
        /// Adds a row to the datagridview for the forumlas part
        /// </summary>
        private DataGridViewRow AddRow(String PartType)
        {
            try
            {
                DataGridViewRow Row = new DataGridViewRow();
                Row.CreateCells(ForumlaGridView);

                DataGridViewComboBoxCell pCB = Row.Cells[1] as DataGridViewComboBoxCell;
                if (pCB != null)
                {
                    StringCollection PartPropertyNames = m_prTemplate.GetPartPropertyNames(PartType, false);
                    StringCollection PortPropertyNames = m_prTemplate.GetPortPropertyNames(PartType);

                    // A class with no part properties gets no row at all, even if it has port
                    // properties.
                    if ((PartPropertyNames == null) || (PartPropertyNames.Count == 0))
                    {
                        return null;
                    }

                    ArrayList PropertyNamesAndValues = new ArrayList();
                    foreach (String sPartPropName in PartPropertyNames)
                    {
                        PartProperty TempProp = null;
                        if (m_prTemplate != null)
                        {
                            TempProp = m_prTemplate.GetPartProperty(PartType, sPartPropName, false);
							// Check to see if LongDescription is the part prop, because 
							// LongDescription may be in the partproperty list but is already being used as a key for comparison
							// to select it, so shouldn't need to be in the combo box for users to select.
                            if (TempProp.IsHidden || (0 == String.Compare(HelperUtils.PartSizeLongDesc, sPartPropName, true)) ||
								(0 == String.Compare(HelperUtils.PartFamilyLongDesc, sPartPropName, true)))
                            {
                                continue;
                            }
                        }
                        if (TempProp != null)
                        {
                            PropertyNamesAndValues.Add(TempProp);
                        }
                    }
                    foreach (String s in PortPropertyNames)
                    {
                        PartProperty TempProp = null;
                        if (m_prTemplate != null)
                        {
                            TempProp = m_prTemplate.GetPortProperty(PartType, s);
                            if (TempProp.IsHidden)
                            {
                                continue;
                            }
                        }
                        if (TempProp != null)
                        {
                            PropertyNamesAndValues.Add(TempProp);
                        }
                    }
                    if ((PropertyNamesAndValues == null) || (PropertyNamesAndValues.Count == 0))
                    {
                        return null;
                    }

                    // The cell keeps property names as values and shows display names, so formulas
                    // and parsed tokens use names, not display text.
                    pCB.DataSource = PropertyNamesAndValues;
                    pCB.DisplayMember = "DisplayName";
                    pCB.ValueMember = "Name";
                    // A new row starts on the first listed property, so the formula is never built
                    // from an empty property cell for a fresh row.
                    pCB.Value = (PropertyNamesAndValues[0] as PartProperty).Name;
                }

                ForumlaGridView.Rows.Add(Row);
                return Row;
            }
            catch
            {
                // do nothing.
            }
            return null;
        }



        #endregion


        #region Sample Text Field / Formula Differences

        // Called to populate the Formula textbox with the current formula
        private void PopulateLDForumlaField()
        {
            StringBuilder Formula = new StringBuilder();
            FetchFormula(ref Formula);
            LDFormula.Text = Formula.ToString();
        }
        // Called to set up the Sample results textbox with the right formula based on the selected item
        // in the tree view.

        private void SetUpLDSampleField()
        {
            // With no spec file there are no sample parts, so stepping through samples is turned
            // off.
            if (m_CurSpecFile == null)
            {
                NextButton.IsEnabled = false;
                PreviousButton.IsEnabled = false;
                return;
            }

            TreeViewItem TVI = ClassTreeView.SelectedItem as TreeViewItem;
            if (TVI == null)
            {
                return;
            }

            ArrayList TheParts = new ArrayList();
            PartQueryResults PQR = m_CurSpecFile.PipePartSpecification.SelectParts(TVI.Name, String.Empty);
            Part TheCurPart = PQR.NextPart();
            while (TheCurPart != null)
            {
                TheParts.Add(TheCurPart);
                TheCurPart = PQR.NextPart();
            }
            // All matching parts are read into memory before the result is disposed, so stepping
            // through them later does not touch the query.
            PQR.Dispose();
            SampleResult SR = new SampleResult();
            SR.m_alParts = TheParts;
            // The counter starts at 0, and the first refresh steps by 0, so the first part is
            // shown first.
            SR.m_iCurrentNumber = 0;
            LDSampleResult.Tag = SR;
        }
        private void PopulateLDSampleField(int iMove)
        {
            if (LDSampleResult.Tag == null)
            {
                LDSampleResult.Text = String.Empty;
                return;
            }

            SampleResult SR = LDSampleResult.Tag as SampleResult;
            if (SR == null)
            {
                LDSampleResult.Text = String.Empty;
                return;
            }
            
            if ((SR.m_alParts == null) || (SR.m_alParts.Count <= 0))
            {
                LDSampleResult.Text = String.Empty;
                return;
            }

            String OldName = LDSampleResult.Text;

            int iRemember = 0;
            // Repeats the step until the sample text differs from the one shown, so Next and
            // Previous skip parts that give the same description; iMove of 0 rebuilds the current
            // part's text once, since the comparison first sees the old text. The compare ignores
            // case, so texts differing only in case count as the same.
            while (0 == String.Compare(LDSampleResult.Text, OldName, true))
            {
                // Move the current number up or down by move (1 or -1');
                SR.m_iCurrentNumber = SR.m_iCurrentNumber + iMove;
                // Make sure the current number is mod the number of parts in the found item
                int iMod = SR.m_iCurrentNumber % SR.m_alParts.Count;
                // C# % keeps the sign of the dividend, so a negative counter gives a negative
                // remainder; adding Count maps it into 0..Count-1. With 4 parts and a counter of
                // -1, -1 % 4 is -1 and becomes 3.
                if (iMod < 0)
                {
                    iMod += SR.m_alParts.Count;
                }
                Part Part = SR.m_alParts[iMod] as Part;
                if (Part == null)
                {
                    return;
                }

                // Get the current formula based on the parts
                StringBuilder Formula = new StringBuilder();
                FetchFormula(ref Formula);
                if (String.IsNullOrEmpty(Formula.ToString()))
                {
                    // if there is no formula, out!
                    LDSampleResult.Text = String.Empty;
                    return;
                }

                // The formula is rebuilt from the grid rows on every step, so the sample always
                // shows unsaved edits to the selected class.
                LongDescriptionFormula LDF = new LongDescriptionFormula(Part.PartType, Formula.ToString());
                OldName = LDF.Execute(Part);

                // Caps the loop at one pass over the list, so a formula that gives the same text
                // for every part still ends; OldName then holds the last text computed.
                iRemember++;
                if (iRemember >= SR.m_alParts.Count)
                {
                    // If it has cycled back through the list - we're done/
                    break;
                }
            }


            LDSampleResult.Text = OldName;
        }

        // Helper function that generates the formula string from the datagridview/
        private void FetchFormula(ref StringBuilder Formula)
        {
            // Get Formula from Datagridview
            int iCurrRow = 0;
            foreach (DataGridViewRow Row in ForumlaGridView.Rows)
            {
                // Rows are joined with " || ", so two rows give LDItem ('a',"P1",'b') || LDItem
                // ('c',"P2",'d'); an empty grid gives an empty string, which callers treat as no
                // formula.
                if (iCurrRow != 0)
                {
                    Formula.Append(" || ");
                }
                Formula.Append("LDItem (");
                String CurValue = "";
                if (Row.Cells[0].Value != null)
                {
                    CurValue = Row.Cells[0].Value.ToString();
                }
                Formula.Append("'");
                // Every quote in the cell is doubled, so a lone quote becomes '''' in the formula.
                if (CurValue.Contains("'"))
                {
                    CurValue = CurValue.Replace("'", "''");
                }
                Formula.Append(CurValue);
                Formula.Append("'");
                Formula.Append(",");
                String CurPropID = null;
                if (Row.Cells[1].Value != null)
                {
                    CurPropID = Row.Cells[1].Value.ToString();
                }
                // The property value goes in double quotes, while prefix and suffix go in single
                // quotes; a row with no property value gives "".
                Formula.Append("\"");
                Formula.Append(CurPropID);
                Formula.Append("\"");
                Formula.Append(",");
                String CurSuffix = "";
                if (Row.Cells[2].Value != null)
                {
                    CurSuffix = Row.Cells[2].Value.ToString();
                }
                Formula.Append("'");
                // Same single-quote doubling as the prefix.
                if (CurSuffix.Contains("'"))
                {
                    CurSuffix = CurSuffix.Replace("'", "''");
                }
                Formula.Append(CurSuffix);
                Formula.Append("'");
                Formula.Append(")");
                iCurrRow++;
            }
        }
        #endregion


        #region Helper Functs

        private void CommitTreeViewItem()
        {
            SaveForumlaForTreeViewItem(ClassTreeView.SelectedItem as TreeViewItem);
        }
        private void CommitComboBoxItem()
        {
            SaveStyle(StylesComboBox.SelectedItem as ComboBoxItem);
        }

        private void SaveStylesToFiles()
        {
            // The selected style is brought up to date with the tree first; the others were saved
            // when they were switched away from.
            CommitComboBoxItem();
            foreach (ComboBoxItem CBI in StylesComboBox.Items)
            {
                // Only items with a file path and a stored style are written, one style per file.
                if ((null != CBI.Tag) && (!String.IsNullOrEmpty(CBI.Tag.ToString())) && m_LDStyles.Contains(CBI.Content.ToString()))
                {
                    LongDescriptionStyles TempLDS = new LongDescriptionStyles();
                    TempLDS.Add(m_LDStyles[CBI.Content.ToString()]);
                    string szNewFile = CBI.Tag.ToString();
                    TempLDS.ToXmlFile(szNewFile);
                }
            }
        }
        #endregion

        #region Interface Added Functions

        /// <summary>
        /// Sets the current style and locks the style selection.
        /// </summary>
        private void SetCurrentStyle(string StyleFile)
        {
            // If no style file sent in (i.e. string is empty) then just leave.
            if (String.IsNullOrEmpty(StyleFile))
            {
                return;
            }
            // First determine if there's a match for this current file already
            bool FileMatch = false;
            // Saving is off while matching so picking the file's item does not write the tree into
            // the first style selected at startup.
            m_bSavePreviousStyle = false;
            foreach (ComboBoxItem CBI in StylesComboBox.Items)
            {
				if ((CBI.Tag != null) && (0 == String.Compare(CBI.Tag.ToString(), StyleFile, true)))
                {
					FileMatch = true;
					StylesComboBox.SelectedItem = CBI;
					break;
                }
            }
            m_bSavePreviousStyle = true;
            if (!FileMatch)
            {
                // If no file match, match this current one, lock this one down
                ComboBoxItem CBI = new ComboBoxItem();
                CBI.Content = Path.GetFileNameWithoutExtension(StyleFile);
                CBI.Tag = StyleFile;

                // Sets this item to be saveable - will be saved on close
                SaveStyle(CBI);
                m_bSavePreviousStyle = false;
                StylesComboBox.Items.Add(CBI);
                StylesComboBox.SelectedItem = CBI;
                m_bSavePreviousStyle = true;
            }

            // Then no matter what, can't change styles, can't save style as, can't delete style.
            SaveAsButton.Visibility = Visibility.Collapsed;
            DeleteButton.Visibility = Visibility.Collapsed;
            StylesComboBox.IsEnabled = false;
        }

        #endregion
    }




}
