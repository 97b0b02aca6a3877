/*
 * Dialog that lets the user choose what to do with a file: open a different one, open it
 * read-only, show its folder in Windows Explorer, or cancel. It shows the file's name and folder,
 * records the choice in ReturnStatus and closes. The status starts as eBreak, so closing the
 * window any other way reads the same as Cancel.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
//PPDS DLLs
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for OpenReadOnlyFile.xaml
    /// </summary>
    public partial class OpenReadOnlyFile : Window
    {
        /// <summary>
        /// eOpenDlg and eChange are aliases of eRepeat, all with value 0, so callers cannot tell
        /// them apart by value.
        /// </summary>
        public enum OpenReadOnlyFileReturnStatus : int
        {
            eRepeat = 0,
            eContinue = 1,
            eBreak = 2,
            // What the callers read for "open a different file".
            eOpenDlg = eRepeat,
            eChange = eRepeat
        };
        
        
        #region Private fields
        private string m_FilePath = String.Empty;
        private OpenReadOnlyFileReturnStatus m_ReturnStatus = OpenReadOnlyFileReturnStatus.eBreak;
        #endregion

        #region Properties
        public OpenReadOnlyFileReturnStatus ReturnStatus
        {
            get { return m_ReturnStatus; }
        }
        #endregion

        #region Constructors
        public OpenReadOnlyFile(string FilePath)
        {
            InitializeComponent();
            // Runs after InitializeComponent because it sets named elements created there.
            ExtraInitializeComponent(FilePath);
        }
        #endregion

        #region main UI Handlers
        private void ExtraInitializeComponent(string FilePath)
        {
            this.Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
            this.m_FilePath = FilePath;
            ExclamationImage.Source = HelperUtils.loadIcon(Properties.Resources.Exclamation);
            BulletImage1.Source = HelperUtils.loadIcon(Properties.Resources.Bullet);
            BulletImage2.Source = HelperUtils.loadIcon(Properties.Resources.Bullet);
            BulletImage3.Source = HelperUtils.loadIcon(Properties.Resources.Bullet);

            string FileName = Path.GetFileName(FilePath);
            
            this.OpenAsReadOnlyOption.Text = String.Format(Properties.Resources.IDS_FRMT_READONLY, FileName);

            this.OpenInWindowsExplorerOptionContent.Text = Path.GetDirectoryName(m_FilePath);
        }

        private void OpenDifferentFileOption_Click(object sender, RoutedEventArgs e)
        {
            m_ReturnStatus = OpenReadOnlyFileReturnStatus.eRepeat;
            this.Close();
        }

        private void OpenInWindowsExplorerOption_Click(object sender, RoutedEventArgs e)
        {
            string FullDir = Path.GetDirectoryName(m_FilePath);
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("explorer.exe");
            // GetDirectoryName gives null for a root path, and Explorer then starts with no folder
            // argument.
            if (FullDir != null)
                startInfo.Arguments = "\"" + FullDir + "\"";
            System.Diagnostics.Process.Start(startInfo);
            // After Explorer is launched, the caller is told to stop, exactly as on Cancel.
            m_ReturnStatus = OpenReadOnlyFileReturnStatus.eBreak;
            this.Close();
        }

        private void OpenAsReadOnlyOption_Click(object sender, RoutedEventArgs e)
        {
            m_ReturnStatus = OpenReadOnlyFileReturnStatus.eContinue;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_ReturnStatus = OpenReadOnlyFileReturnStatus.eBreak;
            this.Close();
        }
        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Hover highlight for text-block links; senders of any other type are ignored.
        /// </summary>
        private void Link_MouseEnter(object sender, RoutedEventArgs e)
        {
            TextBlock block = sender as TextBlock;
            if (null == block)
                return;

            block.Foreground = System.Windows.Media.Brushes.Orange;
        }

        private void Link_MouseLeave(object sender, RoutedEventArgs e)
        {
            TextBlock block = sender as TextBlock;
            if (null == block)
                return;

            block.Foreground = System.Windows.Media.Brushes.Black;
        }


        #endregion
    }
}
