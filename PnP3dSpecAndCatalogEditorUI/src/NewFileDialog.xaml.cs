/*
 * Collects the target path, description and referenced catalog for creating a new spec or catalog,
 * optionally copied from an existing file. The two constructor flags fix the mode, and that mode
 * then drives the title, which panels are shown, the file filters, the default folders and the
 * help topic. Typed names go through GetProperFileName, which roots a bare name in the default
 * folder and enforces the expected extension. The TextChanged handler copies the result into the
 * path text blocks, and the public properties read those blocks. Create runs CheckAllFields and
 * closes with DialogResult true only when it passes, so callers read the properties after
 * ShowDialog returns true.
 */
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;


using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Autodesk.ZenlaTro.PnP3dContentMgd;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class NewFileDialog
    {
        /// <summary>
        /// Tag value that marks the combo item that opens a file picker instead of naming a
        /// catalog; the selection handler compares against it as a string.
        /// </summary>
        static string BROWSE = "Browse";
        /// <summary>
        /// Both flags are set once in ExtraInitializeComponent and only read afterwards.
        /// </summary>
        private bool m_bNewCatalog = false;
        private bool m_bFromExisting = false;

        /// <summary>
        /// Static, so both default folders are computed once for the type; the spec folder is the
        /// default spec path plus the common content-pack subfolder.
        /// </summary>
        static private readonly string DefaultSpecPath   = Path.Combine(Helper.GetDefaultSpecPath(), PnP3dContentConfig.GetInstance().CPackCommon.Path);
        static private readonly string DefaultCatalogPath = Helper.GetDefaultCatalogPath();

        public bool IsCatalog
        {
            get
            {
                return m_bNewCatalog;
            }
        }

        public bool IsFromExisting
        {
            get
            {
                return m_bFromExisting;
            }
        }

        /// <summary>
        /// Reads the path text block rather than the text box, so it sees the normalized or default
        /// path that TextChanged wrote there.
        /// </summary>
        public string NewFile
        {
            get
            {
                return GetProperFileName(NewFilePathText.Text);
            }
        }

        public string ExistingFile
        {
            get
            {
                return GetProperFileName(ExistingFilePathText.Text);
            }
        }

        public string TemplateFile
        {
            get
            {
                // Depends only on the catalog flag, not on what the user entered.
                return GetProperTemplateFileName();
            }
        }

        /// <summary>
        /// Takes the raw name from the path text block; when that block shows the default folder
        /// ending in a backslash, the result is empty and CheckAllFields rejects it.
        /// </summary>
        public string RepositoryName
        {
            get
            {
                return System.IO.Path.GetFileNameWithoutExtension(NewFilePathText.Text);
            }
        }

        public string RepositoryDescription
        {
            get
            {
                return DescTextBox.Text;
            }
        }

        /// <summary>
        /// Holds the Tag of the last catalog item whose selection reached the non-browse branch of
        /// the selection handler.
        /// </summary>
        public string ReferencedCatalog
        {
            get
            {
                return LoadCatalogFilePathText.Text;
            }
        }

        public NewFileDialog(bool bNewCatalog, bool bFromExisting)
        {
            InitializeComponent();
            // Named controls exist only after InitializeComponent, so the extra setup must run
            // second.
            ExtraInitializeComponent(bNewCatalog, bFromExisting);
        }

        /// <summary>
        /// Panel rules by mode: without "from existing" the existing-file panel is hidden and the
        /// title is set for a spec; with it, the load-catalog panel is hidden instead; catalog mode
        /// then overrides the title and labels and hides the description and load-catalog panels.
        /// The combo is filled in every case except a catalog made from an existing file.
        /// </summary>
        private void ExtraInitializeComponent(bool bNewCatalog, bool bFromExisting)
        {
            this.Icon = HelperUtils.loadIcon(PnPAcExeBrandRes.Resourses.SEAppIco);
            m_bNewCatalog = bNewCatalog;
            m_bFromExisting = bFromExisting;

            if (!IsFromExisting)
            {
                this.Title = Properties.Resources.IDS_CREATE_SPEC;
                ExistingFileStackPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                LoadCatalogStackPanel.Visibility = Visibility.Collapsed;
            }
                
            if (IsCatalog)
            {
                this.Title = Properties.Resources.IDS_CREATE_CATALOG;
                NewFileText.Content = Properties.Resources.IDS_NEW_CATALOG_NAME;
                ExistingFileText.Content = Properties.Resources.IDS_NEW_CATALOG_EXISTING;
                DescStackPanel.Visibility = Visibility.Collapsed;
                LoadCatalogStackPanel.Visibility = Visibility.Collapsed;
            }

            if (!IsFromExisting || !IsCatalog)
            {
                PopulateLoadCatalogComboBox();
            }

            if (string.IsNullOrEmpty(ExistingFileTextBox.Text) && IsCatalog)
            {
                ShowDefaultPath(ExistingFilePathText);
            }
            if (string.IsNullOrEmpty(NewFileTextBox.Text))
            {
                ShowDefaultPath(NewFilePathText);
            }
        }

        private void NewFileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = GetFilterString();
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            // The target file is being created, so only its folder has to exist.
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = true;

            // Starts in the folder of what the user already typed, falling back to the default
            // folder.
            dialog.InitialDirectory = GetFileDialogInitialDirectory(NewFileTextBox);

            if (System.Windows.Forms.DialogResult.OK != dialog.ShowDialog())
            {
                return;
            }
            // Assigning Text raises TextChanged, which refreshes NewFilePathText and therefore
            // NewFile.
            NewFileTextBox.Text = GetProperFileName(dialog.FileName);
        }

        /// <summary>
        /// Tries three sources in order: the folder of the normalized path, then the folder of the
        /// raw text if it exists, then the default folder for the mode. Any exception from the path
        /// calls also falls back to the default folder.
        /// </summary>
        private string GetFileDialogInitialDirectory(TextBox tb)
        {
            string fileDlgInitialDir = string.Empty;
            try
            {
                // get initial directory from text box
                string strFilePath = GetProperFileName(tb.Text);
                // if this file path is not valid
                if(string.IsNullOrEmpty(strFilePath))
                {
                    // try to get the directory.
                    if (!string.IsNullOrEmpty(tb.Text))
                    {
                        // Example: "C:\Specs\" normalizes to empty because only a dot and the
                        // extension are appended, leaving no file name; its directory "C:\Specs"
                        // is used if it exists.
                        strFilePath = Path.GetDirectoryName(tb.Text);
                        if (!Directory.Exists(strFilePath))
                        {
                            strFilePath = string.Empty;
                        }
                        else
                        {
                            fileDlgInitialDir = strFilePath;
                        }
                    }
                    if (string.IsNullOrEmpty(strFilePath))
                    {
                        // use the default spec path or catalog path
                        if (IsCatalog)
                        {
                            fileDlgInitialDir = DefaultCatalogPath;
                        }
                        else
                        {
                            fileDlgInitialDir = DefaultSpecPath;
                        }
                    }
                }
                else
                {
                    fileDlgInitialDir = Path.GetDirectoryName(strFilePath);
                }
            }
            catch
            {
                // Path methods throw on characters they reject, so bad input still yields a usable
                // folder.
                if (IsCatalog)
                {
                    fileDlgInitialDir = DefaultCatalogPath;
                }
                else
                {
                    fileDlgInitialDir = DefaultSpecPath;
                }
            }
            return fileDlgInitialDir;
        }

        private void ExistingFileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.InitialDirectory = GetFileDialogInitialDirectory(ExistingFileTextBox);
            dialog.Filter = GetFilterString();
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            // The source of a copy must already exist.
            dialog.CheckFileExists = true;
            dialog.Multiselect = false;

            if (System.Windows.Forms.DialogResult.OK != dialog.ShowDialog())
            {
                return;
            }

            // Also proposes a target name: for "D:\Data\Plant.ext" the base "D:\Data\Plant" and
            // ".ext" are passed to the resource format string, and writing NewFileTextBox
            // refreshes the new path via TextChanged.
            ExistingFileTextBox.Text = GetProperFileName(dialog.FileName);

            if (!string.IsNullOrEmpty(ExistingFileTextBox.Text))
            {
                FileInfo fi = new FileInfo(ExistingFileTextBox.Text);
                string ext = fi.Extension;
                string strNewName = fi.FullName;
                strNewName = strNewName.Substring(0, strNewName.Length - ext.Length);
                NewFileTextBox.Text = string.Format(Properties.Resources.IDS_COPIEDFILENAME, strNewName, ext);
            }
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            // On failure the dialog stays open so the user can correct the fields.
            if (!CheckAllFields())
            {
                return;
            }
            // Setting DialogResult on a modal WPF window already ends it.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                InvokeHelp();
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        /// <summary>
        /// Catalog mode uses a single topic whether or not it copies an existing file; spec mode
        /// picks its topic by the from-existing flag.
        /// </summary>
        private void InvokeHelp()
        {
            if (m_bNewCatalog)
            {
                HelpHookup.InvokeHelp("CreateCatalogFromExistingDialog");
            }
            else
            {
                if (m_bFromExisting)
                {
                    HelpHookup.InvokeHelp("CreateSpecFromExistingDialog");

                }
                else
                {
                    HelpHookup.InvokeHelp("CreateSpecDialog");
                }
            }
        }

        /// <summary>
        /// Shared by both path text boxes, which are told apart by control Name. An empty box shows
        /// the default folder and returns before the visibility logic; otherwise the normalized
        /// path is shown, and a name that normalizes to empty collapses the block.
        /// </summary>
        private void FilePathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if(null == tb)
            {
                return;
            }
            TextBlock textblock = null;
            if (tb.Name == ExistingFileTextBox.Name)
            {
                textblock = ExistingFilePathText;
                if (string.IsNullOrEmpty(ExistingFileTextBox.Text))
                {
                    ShowDefaultPath(textblock);
                    return;
                }
                textblock.Text = GetProperFileName(ExistingFileTextBox.Text);
            }
            else if (tb.Name == NewFileTextBox.Name)
            {
                textblock = NewFilePathText;
                if (string.IsNullOrEmpty(NewFileTextBox.Text))
                {
                    ShowDefaultPath(textblock);
                    return;
                }
                textblock.Text = GetProperFileName(NewFileTextBox.Text);
            }

            if(!string.IsNullOrEmpty(textblock.Text))
            {
                textblock.Visibility = Visibility.Visible;
            }
            else
            {
                textblock.Visibility = Visibility.Collapsed;
            }
        }

        // if the file name is empty, disply the default path into the file name text field
        private bool ShowDefaultPath(TextBlock tb)
        {
            // Always returns true. The trailing backslash makes the text read as a folder, and
            // GetProperFileName turns such a folder into an empty result rather than a file path.
            string strDefaultPath = string.Empty;
            if (IsCatalog)
            {
                strDefaultPath = DefaultCatalogPath;
            }
            else
            {
                strDefaultPath = DefaultSpecPath;
            }
            if(!strDefaultPath.EndsWith("\\"))
            {
                strDefaultPath += "\\";
            }

            tb.Text = strDefaultPath;
            tb.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// Each null guard collapses the path text. The browse item opens a picker: on cancel the
        /// selection is cleared, which re-enters this handler with no item and collapses the text.
        /// On OK a new item is inserted at the top and selected, which re-enters the handler
        /// through the else branch to set the path text before this call finishes with the
        /// visibility check.
        /// </summary>
        private void LoadCatalogComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if(null == cb)
            {
                LoadCatalogFilePathText.Visibility = Visibility.Collapsed;
                return;
            }
            ComboBoxItem cbi = cb.SelectedItem as ComboBoxItem;
            if(null == cbi)
            {
                LoadCatalogFilePathText.Visibility = Visibility.Collapsed;
                return;
            }
            if(null == cbi.Tag)
            {
                LoadCatalogFilePathText.Visibility = Visibility.Collapsed;
                return;
            }
            if (cbi.Tag.ToString() == BROWSE)
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter = Properties.Resources.IDS_CATALOG_FILE_FILTER ;

                if (System.Windows.Forms.DialogResult.OK != dialog.ShowDialog())
                {
                    cb.SelectedIndex = -1;
                    return;
                }
                ComboBoxItem item = new ComboBoxItem();
                item.Content = System.IO.Path.GetFileNameWithoutExtension(dialog.FileName);
                // Passing true forces catalog normalization, so the picked file gets a catalog
                // extension in either dialog mode.
                item.Tag = GetProperFileName(dialog.FileName, true);
                cb.Items.Insert(0, item);
                cb.SelectedItem = item;
            }
            else
            {
                LoadCatalogFilePathText.Text = cbi.Tag.ToString();
            }

            if (cb.SelectedIndex == -1)
            {
                LoadCatalogFilePathText.Visibility = Visibility.Collapsed;
            }
            else
            {
                LoadCatalogFilePathText.Visibility = Visibility.Visible;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Pins the minimum size to the first laid-out size so the window cannot shrink below
            // its initial layout.
            this.MinHeight = this.ActualHeight;
            this.MinWidth  = this.ActualWidth;
            Helper.DisableMaxmizeAndMinimizBox(this);
        }

        private string GetFilterString()
        {
            if (IsCatalog)
            {
                return Properties.Resources.IDS_CATALOG_FILE_FILTER;
            }
            else
            {
                return Properties.Resources.IDS_SPEC_FILE_FILTER;
            }
        }

        private string GetProperTemplateFileName()
        {
            if (m_bNewCatalog)
            {
                return Helper.GetCatalogTemplatePath();
            }
            else
            {
                return Helper.GetSpecTemplatePath();
            }
        }

        private string GetProperFileName(string FileName)
        {
            return GetProperFileName(FileName, m_bNewCatalog);
        }

        /// <summary>
        /// Null or empty input is returned unchanged. A bare name is rooted in the mode's default
        /// folder, the extension is enforced, and the result is made absolute. Example in spec
        /// mode: "Pipe" becomes the full path of DefaultSpecPath\Pipe plus the spec package
        /// extension. Any exception leaves tempFileName empty, so invalid input returns an empty
        /// string.
        /// </summary>
        private string GetProperFileName(string FileName, bool bCatalog)
        {
            if (string.IsNullOrEmpty(FileName))
            {
                return FileName;
            }
            string tempFileName = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(Path.GetDirectoryName(FileName)))
                {
                    if (bCatalog)
                    {
                        FileName = Path.Combine(DefaultCatalogPath, FileName);
                    }
                    else
                    {
                        FileName = Path.Combine(DefaultSpecPath, FileName);
                    }
                }


                string strExt = Path.GetExtension(FileName);
                if (bCatalog)
                {
                    // A catalog accepts either its data-file extension or ".acat", ignoring case;
                    // any other extension is kept and the data extension is appended after it.
                    if (!strExt.Equals(string.Format(".{0}", PartsRepository.Catalog.PipePartCatalog.DataFileExtension), StringComparison.OrdinalIgnoreCase) &&
                        !strExt.Equals(".acat", StringComparison.OrdinalIgnoreCase))
                    {
                        FileName = FileName + "." + PartsRepository.Catalog.PipePartCatalog.DataFileExtension;
                    }
                }
                else
                {
                    // This comparison is case-sensitive, so "My.Spec" or an upper-case spelling of
                    // the package extension gets the extension appended again.
                    if (strExt != string.Format(".{0}", PartsRepository.Specification.PipePartSpecification.PackageFileExtension))
                    {
                        FileName = FileName + "." + PartsRepository.Specification.PipePartSpecification.PackageFileExtension;
                    }
                }
                tempFileName = Path.GetFullPath(FileName);
                // check if the file name is valid
                if (String.IsNullOrEmpty(Path.GetFileNameWithoutExtension(tempFileName)))
                {
                    tempFileName = string.Empty;
                }
            }
            catch (Exception)
            {
                // Eat exceptions.
            }

            return tempFileName;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins. A Yes to overwriting an existing
        /// target accepts at once and skips the name, template and source checks. Both paths are
        /// normalized again; because the properties already normalized them, this only changes
        /// values that were not yet rooted or extended.
        /// </summary>
        private bool CheckAllFields()
        {
            string tempExistingFile = GetProperFileName(ExistingFile);
            string tempNewFile = GetProperFileName(NewFile);
            // Case-insensitive, so two empty paths also compare equal and are reported as an
            // invalid name.
            if (string.Compare(tempNewFile, tempExistingFile, true) == 0)
            {
                MessageBox.Show(Properties.Resources.IDS_NEW_INVALID_NAME_TEXT, Properties.Resources.IDS_NEW_INVALID_NAME,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (File.Exists(tempNewFile))
            {
                if (MessageBox.Show(Properties.Resources.IDS_NEW_FILE_EXISTS, Properties.Resources.IDS_NEW_INVALID_NAME,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    return true;
                }
                return false;
            }
            if (string.IsNullOrEmpty(this.RepositoryName))
            {
                MessageBox.Show(Properties.Resources.IDS_NEW_INVALID_NAME_TEXT, Properties.Resources.IDS_NEW_INVALID_NAME,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (string.IsNullOrEmpty(tempNewFile))
            {
                MessageBox.Show(Properties.Resources.IDS_NEW_INVALID_FILE_TEXT, Properties.Resources.IDS_NEW_INVALID_FILE,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (string.IsNullOrEmpty(this.TemplateFile))
            {
                MessageBox.Show(Properties.Resources.IDS_NEW_INVALID_TEMPLATE_FILE_TEXT, Properties.Resources.IDS_NEW_INVALID_TEMPLATE_FILE,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // In catalog mode an empty source is always an error. In spec mode it is only queried
            // when copying from an existing file, and answering Yes lets the check continue.
            if (string.IsNullOrEmpty(tempExistingFile))
            {
                if (IsCatalog)
                {
                    MessageBox.Show(Properties.Resources.IDS_NEW_INVALID_EXISITNG_FILE_TEXT, Properties.Resources.IDS_NEW_INVALID_EXISITNG_FILE,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                else
                {
                    
                    if (IsFromExisting && MessageBoxResult.No == MessageBox.Show(Properties.Resources.IDS_NEW_MISSING_EXISITNG_FILE_TEXT,
                                             Properties.Resources.IDS_NEW_MISSING_EXISITNG_FILE, MessageBoxButton.YesNo, MessageBoxImage.Warning))
                    { 
                        return false;
                    }
                }
            }
            // The source must exist on disk; the second same-path test gives the copy-specific
            // message, although the earlier test already catches identical paths.
            if (m_bFromExisting)
            {
                if (!File.Exists(tempExistingFile))
                {
                    MessageBox.Show(Properties.Resources.IDS_NEW_INVALID_EXISITNG_FILE_TEXT, Properties.Resources.IDS_NEW_INVALID_EXISITNG_FILE,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                if (string.Compare(tempNewFile, tempExistingFile, true) == 0)
                {
                    MessageBox.Show(Properties.Resources.IDS_NEW_SAMEFILE, Properties.Resources.IDS_NEW_INVALID_NAME,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds one item per default catalog, with the file name as the text and the full path in
        /// Tag, then appends the browse item last. An exception keeps whatever items were already
        /// added and may leave the browse item out.
        /// </summary>
        private void PopulateLoadCatalogComboBox()
        {
            try
            {
                List<string> catalogPaths = Helper.GetDefaultCatalogs(string.Empty);
                foreach (string file in catalogPaths)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = System.IO.Path.GetFileNameWithoutExtension(file);
                    item.Tag = file;
                    LoadCatalogComboBox.Items.Add(item);
                }
                ComboBoxItem empty = new ComboBoxItem();
                empty.Content = Properties.Resources.IDS_NEW_BROWSE;
                empty.Tag = BROWSE;
                LoadCatalogComboBox.Items.Add(empty);
            }
            catch
            {
                // eat exception
            }
        }
    }
}
