/*
 * A modal window that gathers the inputs for converting external specs or catalogs: a list of
 * source files or folders, an output folder and, for text imports, a data file and a library
 * reference folder. The use case passed to the constructor sets the title, the collapsed panels,
 * the kind of picker the Add button opens and the help topic. Chosen paths are held in
 * m_externalFiles. After each add or remove, the list view is rebound to FileNamesList, which is
 * rebuilt from that collection on every read. Convert_Click closes with DialogResult true only
 * when the output folder exists, and the entered values are exposed through the public properties.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Printing;

using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class SpecMigration_ConversionDialog : Window
    {
        /// <summary>
        /// Static, so the last output folder picked in EllipsisButton1_Click seeds the folder
        /// browser in later instances of this dialog for the life of the process.
        /// </summary>
        static string InitFolderForConvertion = string.Empty;
        public static RoutedCommand convertCmd = new RoutedCommand();

        /// <summary>
        /// With the parameterless constructor this keeps the enum's default value, and layout, Add
        /// behavior and help follow that value.
        /// </summary>
        SpecMigration_ConversionDialog_UseCase m_CurrentUseCase;

        /// <summary>
        /// A new dictionary is built on every read, keyed by full path with the name without
        /// extension as value. For example, C:\src\pipe.mdb gives "pipe" and a CSV folder
        /// C:\csv\set1 gives "set1". CSV folders are stored without a duplicate check, so the
        /// ContainsKey test keeps Add from throwing on a repeated path.
        /// </summary>
        public Dictionary<string, string> FileNamesList
        {
            get
            {
                Dictionary<string, string> pairsValue = new Dictionary<string, string>();
                foreach (string filePath in m_externalFiles)
                {
                    if (!pairsValue.ContainsKey(filePath))
                    {
                        pairsValue.Add(filePath, Path.GetFileNameWithoutExtension(filePath));
                    }
                }
                return pairsValue;
            }
        }

        public bool IsSpec
        {
            get
            {
                // IsChecked is a nullable bool, and Value throws if the radio button is ever left
                // indeterminate.
                return SpecRadioButton.IsChecked.Value;
            }
        }

        /// <summary>
        /// These read the text boxes live. Only the output folder's existence is checked, in
        /// Convert_Click.
        /// </summary>
        public string MigratedFilesLocation { get { return MigratedFolderTextBox.Text; } }
        public string LibRefLocation { get { return LibRefTextBox.Text; } }
        public string CADWorxDATAFileLocation { get { return DataFileTextBox.Text; } }

        private StringCollection m_externalFiles = new StringCollection();

        public SpecMigration_ConversionDialog()
        {
            InitializeComponent();
            ExtraInitializeComponent();
        }

        /// <summary>
        /// The use case must be stored before ExtraInitializeComponent, which picks the layout and
        /// title from it.
        /// </summary>
        public SpecMigration_ConversionDialog(SpecMigration_ConversionDialog_UseCase UseCase)
        {
            this.m_CurrentUseCase = UseCase;

            InitializeComponent();
            ExtraInitializeComponent();
        }

        /// <summary>
        /// Any exception is reported through PrintException instead of failing construction, but
        /// the remaining steps are then skipped. The MDB and text cases collapse SpecOrCatalogDP,
        /// so IsSpec reflects a visible choice only in the CSV case. A use case matching none of
        /// the three branches leaves every panel visible.
        /// </summary>
        private void ExtraInitializeComponent()
        {
            try
            {
                this.Icon = HelperUtils.loadIcon(Autodesk.ZenlaTro.PnPAcExeBrandRes.Resourses.SEAppIco);
                m_externalFiles.Clear();
                InitializeListView();
                string plantProductName = Autodesk.ZenlaTro.PnPAcExeBrandRes.Helper.GetPlantProductName();
                CatalogRadioButton.Content = plantProductName + " " + Properties.Resources.IDS_CATALOGS;
                SpecRadioButton.Content = plantProductName + " " + Properties.Resources.IDS_SPECS;

                if (m_CurrentUseCase == SpecMigration_ConversionDialog_UseCase.eImportFromCSV)
                {
                    SelectTextBoxMDB.Visibility = System.Windows.Visibility.Collapsed;
                    SelectTextBoxTxt.Visibility = System.Windows.Visibility.Collapsed;
                    SelectlLibFilesDP.Visibility = System.Windows.Visibility.Collapsed;
                    SelectFolderCW.Visibility = System.Windows.Visibility.Collapsed;
                    SelectFolderCWCADWorx.Visibility = System.Windows.Visibility.Collapsed;
                    SelectFolderDPCADWorx.Visibility= System.Windows.Visibility.Collapsed;
                    this.Title = Properties.Resources.IDS_CONVERSION_DLG_CSV_TITLE;
                }
                else if (m_CurrentUseCase == SpecMigration_ConversionDialog_UseCase.eImportFromMDB)
                {
                    SpecOrCatalogDP.Visibility = System.Windows.Visibility.Collapsed;
                    SelectTextBoxCSV.Visibility = System.Windows.Visibility.Collapsed;
                    BetweenBorder2.Visibility = System.Windows.Visibility.Collapsed;
                    SelectlLibFilesDP.Visibility = System.Windows.Visibility.Collapsed;
                    SelectTextBoxTxt.Visibility = System.Windows.Visibility.Collapsed;
                    SelectFolderCW.Visibility = System.Windows.Visibility.Collapsed;
                    SelectFolderCWCADWorx.Visibility = System.Windows.Visibility.Collapsed;
                    SelectFolderDPCADWorx.Visibility = System.Windows.Visibility.Collapsed;
                    this.Title = Properties.Resources.IDS_CONVERSION_DLG_ATP_TITLE;
                }
                else if (m_CurrentUseCase == SpecMigration_ConversionDialog_UseCase.eImportFromTxt)
                {
                    SpecOrCatalogDP.Visibility = System.Windows.Visibility.Collapsed;
                    SelectTextBoxMDB.Visibility = System.Windows.Visibility.Collapsed;
                    SelectTextBoxCSV.Visibility = System.Windows.Visibility.Collapsed;
                    SelectFolderTB.Visibility = System.Windows.Visibility.Collapsed;
                    this.Title = Properties.Resources.IDS_CONVERSION_DLG_CW_TITLE;
                }
            }
            catch (Exception exc)
            {
                HelperUtils.PrintException(exc, true);
            }
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.DisableMaxmizeAndMinimizBox(this);
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        /// <summary>
        /// F1 is handled on key up and opens the same topic as the Help button.
        /// </summary>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                InvokeHelp();
        }

        /// <summary>
        /// The CSV case and any other use case both fall through to the CSV help topic.
        /// </summary>
        private void InvokeHelp()
        {
            if (m_CurrentUseCase == SpecMigration_ConversionDialog_UseCase.eImportFromMDB)
            {
                HelpHookup.InvokeHelp("ConvertExternalSpecsAndCatalogsDialog");
            }
            else if (m_CurrentUseCase == SpecMigration_ConversionDialog_UseCase.eImportFromTxt)
            {
                HelpHookup.InvokeHelp("ConvertCadworxSpecsDialog");
            }
            else
            {
                HelpHookup.InvokeHelp("ConvertExternalSpecsAndCatalogsDialogCSV");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// The error dialog is shown modelessly and owned by this window's owner, and the
        /// conversion dialog stays open so the path can be corrected.
        /// </summary>
        private void Convert_Click(object sender, RoutedEventArgs e)
        {
            string FilesLocation = MigratedFilesLocation;

            if (!Directory.Exists(FilesLocation))
            {
                new TaskDialog(
                        Properties.Resources.IDS_SMC_INVALIDPATH,
                        Properties.Resources.IDS_SMC_INVALIDPATH,
                        string.Format(Properties.Resources.IDS_SMC_INVALIDPATHCORRECTION, MigratedFilesLocation),
                        MessageBoxImage.Error)
                {
                    Owner = this.Owner
                }.Show();
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// The MDB and text cases allow several files per pick and skip paths already listed. The
        /// CSV case adds one folder per pick.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_CurrentUseCase == SpecMigration_ConversionDialog_UseCase.eImportFromMDB)
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                openFileDialog1.Filter = Properties.Resources.IDS_SMC_AUTOPLANTSC;
                openFileDialog1.FilterIndex = 1;
                openFileDialog1.CheckFileExists = true;
                openFileDialog1.Multiselect = true;
                openFileDialog1.Title = Properties.Resources.IDS_SMC_SELECTSC;
                if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    foreach (string fileName in openFileDialog1.FileNames)
                    {
                        if (!m_externalFiles.Contains(fileName))
                        {
                            m_externalFiles.Add(fileName);
                        }
                    }
                }
            }
            else if (m_CurrentUseCase == SpecMigration_ConversionDialog_UseCase.eImportFromCSV)
            {
                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
                folderBrowserDialog1.Description = Properties.Resources.IDS_SMC_SELECTCSVFOLDERS;
                if (folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    m_externalFiles.Add(folderBrowserDialog1.SelectedPath);
            }
            else if (m_CurrentUseCase == SpecMigration_ConversionDialog_UseCase.eImportFromTxt)
            {
                System.Windows.Forms.OpenFileDialog oFileDialog1 = new System.Windows.Forms.OpenFileDialog();
                oFileDialog1.Filter = Properties.Resources.IDS_SPEC_FILE_FILTER_CW;
                oFileDialog1.FilterIndex = 1;
                oFileDialog1.CheckFileExists = true;
                oFileDialog1.Multiselect = true;
                oFileDialog1.Title = Properties.Resources.IDS_SMC_SELECTSC;
                if (oFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    foreach (string fileName in oFileDialog1.FileNames)
                    {
                        if (!m_externalFiles.Contains(fileName))
                        {
                            m_externalFiles.Add(fileName);
                        }
                    }
                }
            }

            // The dictionary raises no change notifications, so the view is rebound to a fresh one
            // after every change.
            InitializeListView();
        }

        /// <summary>
        /// Each selected item is a KeyValuePair because the view is bound to the dictionary. Its
        /// key is the full path stored in m_externalFiles. Only the backing collection is changed
        /// while SelectedItems is being enumerated, and the view is rebound afterwards.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (KeyValuePair<string, string> selectedItem in FileNamesListView.SelectedItems)
            {
                m_externalFiles.Remove(selectedItem.Key);
            }

            InitializeListView();
        }

        /// <summary>
        /// Starts at the last folder chosen in any instance and records the new choice for the next
        /// one.
        /// </summary>
        void EllipsisButton1_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();

            folderDlg.Description = Properties.Resources.IDS_SMC_SELECTFODLER;
            if (!string.IsNullOrEmpty(InitFolderForConvertion))
                folderDlg.SelectedPath = InitFolderForConvertion;
            DialogResult result = folderDlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                MigratedFolderTextBox.Text = folderDlg.SelectedPath;
                InitFolderForConvertion = folderDlg.SelectedPath;
            }
        }

        /// <summary>
        /// Accepts a single existing file, which is used as the text-import data file location.
        /// </summary>
        private void EllipsisButtonCADWorx_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = Properties.Resources.IDS_SMC_CADWORXSL;
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.Multiselect = false;
            openFileDialog1.Title = Properties.Resources.IDS_SMC_CADWORXSL;
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DataFileTextBox.Text = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Unlike the output folder picker, this one remembers no previous folder.
        /// </summary>
        void EllipsisButton2_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();

            folderDlg.Description = Properties.Resources.IDS_SMC_SELECTFODLER;
            DialogResult result = folderDlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                LibRefTextBox.Text = folderDlg.SelectedPath;
            }
        }

        void HelpTextBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void InitializeListView()
        {
            FileNamesListView.ItemsSource = FileNamesList;
        }

        /// <summary>
        /// The null checks cover queries made while the named elements are not yet assigned. The
        /// command needs at least one listed source and non-empty output text. The text-import case
        /// also needs the data file and library reference boxes filled. For example, two files and
        /// an output folder with an empty data file give false for a text import but true for an
        /// MDB import.
        /// </summary>
        private void CanConvertCmdInvoked(object sender, CanExecuteRoutedEventArgs e)
        {
            bool bCanExecute = false;
          
            if(FileNamesListView != null && MigratedFolderTextBox != null)
                if (FileNamesListView.Items.Count > 0 && !string.IsNullOrEmpty(MigratedFolderTextBox.Text))
                {
                    if (m_CurrentUseCase == SpecMigration_ConversionDialog_UseCase.eImportFromTxt)
                    {
                        if (!string.IsNullOrEmpty(DataFileTextBox.Text) && !string.IsNullOrEmpty(LibRefTextBox.Text))
                            bCanExecute = true;
                    }
                    else
                        bCanExecute = true;
                }

            e.CanExecute = bCanExecute;
        }
    }
}
