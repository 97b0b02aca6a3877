/*
 * Shows a window where the user picks specification files and long description style files, then
 * rewrites the part family and part size long descriptions of every engineering item part in each
 * chosen spec. The Add and Remove buttons edit m_SelectedSpecFiles, and InitializeListView rebinds
 * the list view to a fresh FileNamesList. Both combo boxes share one dictionary built from
 * StylesList plus two marker entries. OK runs UpdateLongDescriptions, which loads the chosen
 * styles through IsStyleValid and processes each file with a progress dialog. It then closes this
 * window and shows a summary owned by this window's owner.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.Common;
using System.Text;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for LongDescriptionBatchDialog.xaml
    /// </summary>
    public partial class LongDescriptionBatchDialog : Window
    {
        /// <summary>
        /// Marker keys that sit in the combo boxes beside real style file paths.
        /// UpdateLongDescriptions treats a failed load of the NoStyle key as a request to clear the
        /// stored style. A failed load of any other key, NoChange included, leaves that side
        /// untouched.
        /// </summary>
        private static string NoChange = "NoChange";
        private static string NoStyle = "NoStyle";
        private AppStringTableReader m_dnreader = null;

        /// <summary>
        /// Builds a new dictionary on each read, keyed by full style file path, with the name
        /// without extension as the display value. It is empty when the styles folder does not
        /// exist. Because each read is new, InitializeComboBox can add its marker entries without
        /// changing any stored list.
        /// </summary>
        public Dictionary<string, string> StylesList
        {
            get
            {
                var list = new Dictionary<string, string>();
                string strLDfilePath = Helper.GetLDStylesPath();
                if (!Directory.Exists(strLDfilePath))
                    return list;

                foreach (string fileName in Directory.GetFiles(strLDfilePath, string.Format("*.{0}", HelperUtils.LongDescStyleFileExt)))
                    list.Add(fileName, Path.GetFileNameWithoutExtension(fileName));
                return list;
            }
        }

        /// <summary>
        /// Full paths of the chosen spec files. AddButton_Click skips paths already present, and
        /// RemoveButton_Click removes paths by key.
        /// </summary>
        private StringCollection m_SelectedSpecFiles = new StringCollection();

        /// <summary>
        /// Rebuilt on every read, so each use in UpdateLongDescriptions enumerates a new copy. The
        /// ContainsKey check keeps Add from throwing if the collection ever holds a path twice.
        /// </summary>
        public Dictionary<string, string> FileNamesList
        {
            get
            {
                var list = new Dictionary<string, string>();
                foreach (string fileName in m_SelectedSpecFiles)
                    if (!list.ContainsKey(fileName))
                        list.Add(fileName, Path.GetFileNameWithoutExtension(fileName));
                return list;
            }
        }

        public AppStringTableReader DisplayNamesReader
        {
            get
            {
                return m_dnreader;
            }
        }

        public LongDescriptionBatchDialog(AppStringTableReader displayNamesReader)
        {
            InitializeComponent();
            ExtraInitializeComponent(displayNamesReader);
        }

        /// <summary>
        /// The icon is set before the try block. If no spec template path is found, the exception
        /// is printed and neither the combo boxes nor the list view get an ItemsSource, yet the
        /// window still opens.
        /// </summary>
        private void ExtraInitializeComponent(AppStringTableReader displayNamesReader)
        {
            this.Icon = HelperUtils.loadIcon(PnPAcExeBrandRes.Resourses.SEAppIco);
            try
            {
                m_dnreader = displayNamesReader;
                if (string.IsNullOrEmpty(Helper.GetSpecTemplatePath()))
                    throw new Exception("Failed to find Specification Template (*.dcfx) ");

                InitializeComboBox();
                InitializeListView();

            }
            catch (Exception ex)
            {
                HelperUtils.PrintException(ex, true);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.DisableMaxmizeAndMinimizBox(this);
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
                InvokeHelp();
        }

        private void InvokeHelp()
        {
            HelpHookup.InvokeHelp("BatchAssignLongDescriptionStyles");
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            UpdateLongDescriptions();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Passes the spec path typed in LDEditingSpec to the editor, which may be empty when the
        /// checkbox is cleared. Once the editor closes, the combo boxes are rebuilt so new or
        /// renamed style files appear, and any earlier selection is lost.
        /// </summary>
        private void LDStylesButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new LongDescriptionEditorDialog(LDEditingSpec.Text, DisplayNamesReader);
            dlg.Owner = this.Owner;
            dlg.ShowDialog();
            InitializeComboBox();
        }

        /// <summary>
        /// The list view is rebound even when the file dialog is cancelled.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            WinForms.OpenFileDialog dlg = new WinForms.OpenFileDialog();
            dlg.Filter = Properties.Resources.IDS_SPEC_FILE_FILTER;
            dlg.FilterIndex = 1;
            dlg.CheckFileExists = true;
            dlg.Multiselect = true;
            dlg.InitialDirectory = Helper.GetDefaultSpecPath();

            if (dlg.ShowDialog() == WinForms.DialogResult.OK)
                foreach (var item in dlg.FileNames)
                    if (!m_SelectedSpecFiles.Contains(item))
                        m_SelectedSpecFiles.Add(item);

            InitializeListView();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Each selected item is a KeyValuePair because the list view is bound to
            // FileNamesList. Removing from m_SelectedSpecFiles does not change SelectedItems
            // during the loop, since the view is only rebound afterwards.
            foreach (var item in FileNamesListView.SelectedItems)
            {
                m_SelectedSpecFiles.Remove(((KeyValuePair<string, string>)item).Key);
            }
            InitializeListView();
        }

        /// <summary>
        /// Both combo boxes get the same dictionary, and SelectedValue yields the key: a style file
        /// path or a marker string.
        /// </summary>
        private void InitializeComboBox()
        {
            var list = StylesList;
            list.Add(NoChange, Properties.Resources.IDS_LDS_NOCHANGE);
            list.Add(NoStyle, Properties.Resources.IDS_LDS_NONE);

            LDFamilyComboBox.ItemsSource = list;
            LDFamilyComboBox.DisplayMemberPath = "Value";
            LDFamilyComboBox.SelectedValuePath = "Key";

            LDSizeComboBox.ItemsSource = list;
            LDSizeComboBox.DisplayMemberPath = "Value";
            LDSizeComboBox.SelectedValuePath = "Key";
        }

        private void InitializeListView()
        {
            FileNamesListView.ItemsSource = FileNamesList;
        }

        private void UpdateLongDescriptions()
        {
            // With no files chosen, OK does nothing and the window stays open.
            if (FileNamesList.Count == 0)
                return;

            var progressDialog = new ProgressDialog_Enhanced();
            progressDialog.Owner = this.Owner;
            progressDialog.DisableRunningText();
            progressDialog.Show();
            // Each file owns an equal share of the main bar; with 4 files, each is worth 25.
            progressDialog.MainProgressIncrement = 100.0 / FileNamesList.Count;

            LongDescriptionStyle domLDStyle = null;
            LongDescriptionStyle rateLDStyle = null;
            // Three states per side. True means apply the loaded style's formulas and store the
            // style path. Null means NoStyle was chosen, so the stored style is cleared but the
            // part values are left alone. False means no change: nothing selected, NoChange, or a
            // style file that failed to load or held no styles.
            bool? IsDomNeedUpdateLd = false;
            bool? IsRateNeedUpdateLd = false;

            if (LDFamilyComboBox.SelectedValue != null) 
            {
                IsDomNeedUpdateLd = IsStyleValid(ref domLDStyle, LDFamilyComboBox.SelectedValue.ToString());

                if (IsDomNeedUpdateLd == false && LDFamilyComboBox.SelectedValue.Equals(NoStyle))  //长描述设置为 NoStyle 样式。
                    IsDomNeedUpdateLd = null;
            }

            if (LDSizeComboBox.SelectedValue != null)
            {
                IsRateNeedUpdateLd = IsStyleValid(ref rateLDStyle, LDSizeComboBox.SelectedValue.ToString());

                if (IsRateNeedUpdateLd == false && LDSizeComboBox.SelectedValue.Equals(NoStyle))  //长描述设置为 NoStyle 样式。
                    IsRateNeedUpdateLd = null;
            }

            int progressCounter = 0;
            // A failure anywhere in one file jumps to the empty catch, so that file's
            // AcceptChanges and Close are skipped and the loop moves on to the next file.
            foreach (var item in FileNamesList)
            {
                progressDialog.SetMainOperationText(string.Format(Properties.Resources.IDS_PROGRESS_UPDATESTYLEMAIN, item.Value, progressCounter + 1, FileNamesList.Count));
                progressDialog.SetSubOperationText(string.Format(Properties.Resources.IDS_PROGRESS_UPDATESTYLESUB, item.Key));
                progressDialog.SubProgressReset();

                try
                {
                    PipePartSpecification spec = null;
                    spec = PipePartSpecification.OpenSpecification(item.Key);
                    spec.AutoAccept = true;

                    // The part count is taken from a data view only to scale the progress steps.
                    // When the query yields no parts, the loop body never runs, so a zero count is
                    // never used as a divisor.
                    int partsCount = spec.CreateDataView(HelperUtils.EngineeringItems).Count;
                    PartQueryResults resultset = spec.SelectParts(HelperUtils.EngineeringItems);
                    Part part = null;
                    int partsCounter = 0;
                    while ((part = resultset.NextPart()) != null)
                    {
                        if (IsDomNeedUpdateLd == true) //为其全体 dataObj 进行长描述赋值
                        {
                            // The formula is looked up for each part's type. A null result leaves
                            // that part's family description unchanged, and a formula that throws
                            // is skipped for that part only.
                            var formula = domLDStyle.FindFormulaForPartType(spec, part.PartType);
                            if (formula != null)
                            {
                                try
                                {
                                    string longDesp = formula.Execute(part);
                                    part[HelperUtils.PartFamilyLongDesc] = longDesp;
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }

                        if (IsRateNeedUpdateLd == true) //为其全体 dataObj 进行长描述赋值
                        {
                            // Works the same way as the family side, but writes the size long
                            // description field using the size style.
                            var formula = rateLDStyle.FindFormulaForPartType(spec, part.PartType);
                            if (formula != null)
                            {
                                try
                                {
                                    string longDesp = formula.Execute(part);
                                    part[HelperUtils.PartSizeLongDesc] = longDesp;
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }

                        partsCounter++;
                        // The sub bar shows the share of parts done; for example, part 50 of 200
                        // gives 25. The main bar grows by this file's share divided by the part
                        // count, so it reaches the file's full share after the last part.
                        progressDialog.SubProgressStepTo((partsCounter * 100.0) / partsCount);
                        progressDialog.MainProgressStepBy(progressDialog.MainProgressIncrement / partsCount);
                    }
                    resultset.Dispose(); 

                    // The stored setting is the full style file path taken from the combo key, not
                    // the display name.
                    if (IsDomNeedUpdateLd == true) 
                        spec.SpecSettings.LongDescPartFamilyStyle = LDFamilyComboBox.SelectedValue.ToString();
                    else if (IsDomNeedUpdateLd == null)
                        spec.SpecSettings.LongDescPartFamilyStyle = string.Empty;

                    if (IsRateNeedUpdateLd == true)
                        spec.SpecSettings.LongDescPartSizeStyle = LDSizeComboBox.SelectedValue.ToString();
                    else if (IsRateNeedUpdateLd == null)
                        spec.SpecSettings.LongDescPartSizeStyle = string.Empty;
                    
                    // Changes are accepted before the spec is closed and disposed.
                    spec.AcceptChanges();
                    spec.Close();
                    spec.Dispose();
                }
                catch (Exception ex) 
                { 

                }

                progressCounter++;
                // Snaps the main bar to the exact share of files done, whether or not the file
                // succeeded. For example, after 2 of 4 files it shows 50, which corrects any
                // rounding from the per-part steps.
                progressDialog.MainProgressStepTo((100.0 * progressCounter) / FileNamesList.Count);
            }
            progressDialog.MainProgressSetComplete();
            // The window closes before the summary is shown. The combo boxes are still read
            // afterwards, and the summary is owned by this window's owner.
            this.Close();

            // ----------------------------------显示批量任务的结果---------------------------------------
            var sb = new StringBuilder();
            if (LDFamilyComboBox.SelectedValue != null)
            {
                string selectedstylepath = LDFamilyComboBox.SelectedValue.ToString();
                // Reports the file name with an upper-cased extension; for example,
                // C:\Styles\Basic.abc becomes Basic.ABC. A marker key has no extension, so it is
                // shown as it is. A line appears for any selection, even one that was not applied.
                string selectedStylefileName = Path.GetFileNameWithoutExtension(selectedstylepath) + Path.GetExtension(selectedstylepath).ToUpper();
                sb.AppendFormat(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_LDS_COMPLETE_DETAIL1, selectedStylefileName);
            }

            if (LDSizeComboBox.SelectedValue != null)
            {
                string selectedstylepath = LDSizeComboBox.SelectedValue.ToString();
                string selectedStylefileName = Path.GetFileNameWithoutExtension(selectedstylepath) + Path.GetExtension(selectedstylepath).ToUpper();
                sb.Append("\n" + string.Format(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_LDS_COMPLETE_DETAIL2, selectedStylefileName));
            }

            new TaskDialog(
                Properties.Resources.IDS_LDS_COMPLETE_TITLE,
                Properties.Resources.IDS_LDS_COMPLETE_TEXT,
                sb.ToString(),
                MessageBoxImage.None)
                { 
                    Owner = this.Owner,
                }
                .ShowDialog();
        }

        /// <summary>
        /// Clears the style first, so a caller never sees an old value when the load fails. Returns
        /// true only when the file loads with at least one style, and then only the first style is
        /// used. Any exception during loading gives false.
        /// </summary>
        private bool IsStyleValid(ref LongDescriptionStyle LDStyle, string StyleFileName)
        {
            LDStyle = null;

            try
            {
                if (string.IsNullOrEmpty(StyleFileName))
                    return false;

                var styles = LongDescriptionStyles.FromXmlFile(StyleFileName);
                if (styles != null && styles.Count > 0)
                {
                    LDStyle = styles[0];
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Enabling this button lets the user choose the spec that LDStylesButton_Click passes to
        /// the style editor.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            BtnSpecChoose.IsEnabled = true;
        }

        private void BtnSpecChoose_Click(object sender, RoutedEventArgs e)
        {
            WinForms.OpenFileDialog dlg = new WinForms.OpenFileDialog();
            dlg.Filter = Properties.Resources.IDS_SPEC_FILE_FILTER;
            dlg.FilterIndex = 1;
            dlg.CheckFileExists = true;
            // Only one spec can be chosen; its path goes into the LDEditingSpec text box.
            dlg.Multiselect = false;
            dlg.InitialDirectory = Helper.GetDefaultSpecPath();

            if (dlg.ShowDialog() == WinForms.DialogResult.OK)
            {
                LDEditingSpec.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Clearing the checkbox disables the choose button and empties the path, so the style
        /// editor then gets an empty spec path.
        /// </summary>
        private void CBAttachCustomProp_Unchecked(object sender, RoutedEventArgs e)
        {
            BtnSpecChoose.IsEnabled = false;
            LDEditingSpec.Text = string.Empty;
        }
    }
}
