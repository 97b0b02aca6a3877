/*
 * Asks the user what to do about a new wall thickness value and reports the choice through
 * DialogResult. The header text is formatted with the given thickness. The first option returns
 * true, while the second option and Cancel both return false, so a caller sees no difference
 * between those two. The option texts act like links, turning orange while the pointer is over
 * them and black when it leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for WallThicknessAddDialog.xaml
    /// </summary>
    public partial class WallThicknessAddDialog : Window
    {
        public WallThicknessAddDialog(string NewWallThickness)
        {
            this.InitializeComponent();
            this.ExtraInitializeComponent(NewWallThickness);
        }

        private void ExtraInitializeComponent(string NewWallThickness)
        {
            this.Icon = HelperUtils.loadIcon(PnPAcExeBrandRes.Resourses.SEAppIco);
            this.Header.Text = string.Format(Properties.Resources.IDS_WTAD_MAINTEXT, NewWallThickness);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }


        private void Option1Text_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Option2Text_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Link_MouseEnter(object sender, RoutedEventArgs e)
        {
            TextBlock t = sender as TextBlock;
            if (t == null)
                return;

            t.Foreground = Brushes.Orange;

        }

        private void Link_MouseLeave(object sender, RoutedEventArgs e)
        {
            TextBlock t = sender as TextBlock;
            if (t == null)
                return;

            t.Foreground = Brushes.Black;
        }
    }
}
