/*
 * Collects a workbook path and an export scope for an Excel export, and remembers the chosen
 * folder between uses. The constructor trims the scope list to the two entries that fit the
 * caller, spec editor or catalog editor, and fills the path box with the last saved folder. OK
 * validates and normalizes the path, maps the selected index and the mode flag to an ExportType,
 * closes the dialog with a true result and stores the folder back to the user settings. Callers
 * read exportType and ExcelFileName afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using System.Windows.Forms;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for ExcelExportDlg.xaml
    /// </summary>
    public partial class ExcelExportDlg : Window
    {
        /// <summary>
        /// Chooses between the spec meaning and the catalog meaning of the two remaining scope
        /// entries in OkButton_Click.
        /// </summary>
        private bool m_bFromCatalogEditor;
        private ExcelImportAndExportSettings m_ExcelSetting;
        private string m_LastExportLocation;
        private ExportType m_eExportType;
        
        public ExportType exportType
        {
            get { return m_eExportType; }
        }
        public string ExcelFileName
        {
            get
            {
                string file = FilePathTextBox.Text.Trim();
                // Appends the extension unless the text already ends in .xlsx in any letter case:
                // "parts" becomes "parts.xlsx", "parts.XLSX" stays as it is, and "parts.xls"
                // becomes "parts.xls.xlsx".
                if (string.Compare(System.IO.Path.GetExtension(file), ".xlsx", true) != 0)
                {
                    file = file + ".xlsx";
                }
                return file;
            }

        }
       
        public ExcelExportDlg(bool bFromCatalogEditor)
        {
            InitializeComponent();

            ExtraInitializeComponent(bFromCatalogEditor);
        }

        /// <summary>
        /// The higher index is removed first so the lower index still names the intended item. The
        /// catalog editor keeps the entries that were at 2 and 3, and the spec editor keeps those
        /// at 0 and 1. Either way the remaining entries sit at indexes 0 and 1, which
        /// OkButton_Click switches on.
        /// </summary>
        private void ExtraInitializeComponent(bool bFromCatalogEditor)
        {
            this.Icon = Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.loadIcon(Autodesk.ZenlaTro.PnPAcExeBrandRes.Resourses.SEAppIco);

            if (bFromCatalogEditor)
            {
                this.ExportSettingCombo.Items.RemoveAt(1);
                this.ExportSettingCombo.Items.RemoveAt(0);
            }
            else
            {
                this.ExportSettingCombo.Items.RemoveAt(3);
                this.ExportSettingCombo.Items.RemoveAt(2);
            }
            this.ExportSettingCombo.SelectedIndex = 0;
            m_bFromCatalogEditor = bFromCatalogEditor;

            ReadExcelImportAndExportSettings();
        }
  
        #region Event
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string strWorkbookToExport = FilePathTextBox.Text.Trim();
            // An empty or invalid name shows an error and leaves the dialog open so the user can
            // correct it.
            if (strWorkbookToExport == string.Empty || !Autodesk.ZenlaTro.Common.PnPCommonMgdHelper.IsFullNameValid(strWorkbookToExport))
            {
                System.Windows.MessageBox.Show(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_FILENAME_ERROR, Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_NEW_INVALID_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            PnPCommonMgdHelper.CheckFileResult eResult = PnPCommonMgdHelper.CheckFileResult.FILE_CHECK_OKAY;

            try
            {
                // CheckFullFileName may rewrite the path through the ref argument; if it throws,
                // the click is ignored and the dialog stays open.
                eResult = PnPCommonMgdHelper.CheckFullFileName(ref strWorkbookToExport);
            }
            catch (Exception)
            {
                return;
            }

            // Only an invalid name gets a message; any other non-okay result returns quietly with
            // the dialog still open.
            if (eResult != PnPCommonMgdHelper.CheckFileResult.FILE_CHECK_OKAY)
            {
                if (eResult == PnPCommonMgdHelper.CheckFileResult.FILE_INVALID_NAME)
                {
                    System.Windows.MessageBox.Show(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_FILENAME_ERROR, Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_WARNING);
                }
                return;
            }
            // Shows the checked path so the settings write below and ExcelFileName both see it.
            FilePathTextBox.Text = strWorkbookToExport;

            // Index 0 is the narrower scope (spec with branch table, or the current catalog
            // filter) and index 1 is the full spec or full catalog, as set by the item removal in
            // ExtraInitializeComponent.
            switch (ExportSettingCombo.SelectedIndex)
                {
                    case 0: 
                        if (!m_bFromCatalogEditor)
                            m_eExportType = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.ExportType.eSpecAndBranchTable;
                        else
                            m_eExportType = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.ExportType.eCurrentCatalogFilter;
                        break;
                
                    case 1:
                         if (!m_bFromCatalogEditor)
                            m_eExportType = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.ExportType.eFullSpec;
                        else
                            m_eExportType = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.ExportType.eFullCatalog;
                        break;
                }

            // Setting DialogResult on a window shown with ShowDialog closes it with a true result;
            // the settings write below still runs afterwards in this handler.
            DialogResult = true;

            WriteExcelImportAndExportSettings();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }
        private void InvokeHelp() 
        {
            HelpHookup.InvokeHelp("SpecsAndCatalogsExportDataDialog");
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1) InvokeHelp();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();

            saveFileDialog.Title = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EXPORT_TO;
            saveFileDialog.Filter = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_EXPORT_TO_EXCEL_FILTER;
            // FilterIndex counts from 1, so the first filter in the resource string is
            // preselected.
            saveFileDialog.FilterIndex = 1;
            // With OverwritePrompt off, picking an existing workbook raises no overwrite question
            // here.
            saveFileDialog.OverwritePrompt = false;

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                if (saveFileDialog.FileName != null)
                {
                    FilePathTextBox.Text = saveFileDialog.FileName;
                }
            }          
            
        }
        #endregion
        #region
        /// <summary>
        /// Re-reads the stored settings first so that only LastExportedLocation changes when they
        /// are written back.
        /// </summary>
        private void WriteExcelImportAndExportSettings()
        {
            XmlIO_Helper.ReadExcelImportAndExportUserSettingsXML(ref m_ExcelSetting);
            m_LastExportLocation = System.IO.Path.GetDirectoryName(FilePathTextBox.Text);
            // A trailing backslash is added unless the folder is a drive root:
            // "C:\Data\parts.xlsx" gives "C:\Data" plus a backslash, while "C:\parts.xlsx" gives
            // "C:\", which already equals its root.
            if (m_LastExportLocation != System.IO.Path.GetPathRoot(FilePathTextBox.Text))
            { 
                m_LastExportLocation += @"\";
            }

            m_ExcelSetting.LastExportedLocation = m_LastExportLocation;

            XmlIO_Helper.WriteExcelImportAndExportUserSettingsXML(m_ExcelSetting);
        }
        
       private void ReadExcelImportAndExportSettings()
        {
            XmlIO_Helper.ReadExcelImportAndExportUserSettingsXML(ref m_ExcelSetting);

            m_LastExportLocation = m_ExcelSetting.LastExportedLocation; 
            // The stored folder prefills the path box, so the user can type just a file name after
            // it; with nothing stored, the box keeps its XAML content.
            if (!string.IsNullOrEmpty(m_LastExportLocation))
            {
                FilePathTextBox.Text = m_LastExportLocation;
            }
        }
        #endregion
    }
}
