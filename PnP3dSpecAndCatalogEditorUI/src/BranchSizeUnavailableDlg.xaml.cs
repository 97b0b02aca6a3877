/*
 * Modal WPF warning shown when a branch size is unavailable, offering to select a branch fitting,
 * leave things unchanged, or cancel. Each button stores its choice in ReturnStatus and closes the
 * window, and the caller reads that status afterwards. F1 opens the branch table editor help
 * topic, and hovering over a link TextBlock changes its colour.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Input = System.Windows.Input;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class BranchSizeUnavailableDlg : Window
    {
        public enum BranchSizeUnavailableReturnStatus
        {
            eSelect,
            eDiscard,
            eCancel,
        }
        /// <summary>
        /// Defaults to eCancel, so closing the window without a button still reports cancel.
        /// </summary>
        BranchSizeUnavailableReturnStatus m_ReturnStatus = BranchSizeUnavailableReturnStatus.eCancel;
        public BranchSizeUnavailableReturnStatus ReturnStatus
        {
            get
            {
                return m_ReturnStatus;
            }
        }

        public BranchSizeUnavailableDlg()
        {
            InitializeComponent();
            // This must run after InitializeComponent, because it fills named elements created
            // from the XAML.
            ExtraInitializeComponent();
        }

        /// <summary>
        /// Sets the window icon, the message text with the product name inserted, and the
        /// exclamation and bullet images.
        /// </summary>
        private void ExtraInitializeComponent()
        {
            this.Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
            string plantProductName = Autodesk.ZenlaTro.PnPAcExeBrandRes.Helper.GetPlantProuctNameWithReleaseYear();
            this.BranchSizeUnavaiableContent.Text = string.Format(Properties.Resources.IDS_BRANCH_SIZE_UNAVALIABLE, plantProductName);
            ExclamationImage.Source = HelperUtils.loadIcon(Properties.Resources.Exclamation);
            BulletImage1.Source = HelperUtils.loadIcon(Properties.Resources.Bullet);
            BulletImage2.Source = HelperUtils.loadIcon(Properties.Resources.Bullet);
        }

        private void DoNotChange_Click(object sender, RoutedEventArgs e)
        {
            m_ReturnStatus = BranchSizeUnavailableReturnStatus.eDiscard;
            this.Close();
        }

        private void SelectBranchFitting_Click(object sender, RoutedEventArgs e)
        {
            m_ReturnStatus = BranchSizeUnavailableReturnStatus.eSelect;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_ReturnStatus = BranchSizeUnavailableReturnStatus.eCancel;
            this.Close();
        }

        /// <summary>
        /// Only TextBlock senders are recoloured; any other sender is ignored.
        /// </summary>
        private void Link_MouseEnter(object sender, RoutedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock == null)
                return;

            textBlock.Foreground = System.Windows.Media.Brushes.Orange;
        }

        /// <summary>
        /// Restores black, so enter followed by leave returns a link to its plain look.
        /// </summary>
        private void Link_MouseLeave(object sender, RoutedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock == null)
                return;

            textBlock.Foreground = System.Windows.Media.Brushes.Black;
        }

        /// <summary>
        /// Keys other than F1 are ignored, and the event is left unhandled.
        /// </summary>
        private void Window_KeyUp(object sender, Input.KeyEventArgs e)
        {
            if (e.Key == Input.Key.F1)
            {
                HelpHookup.InvokeHelp("BranchTableEditor");
            }
        }
    }
}
