/*
 * Modal prompt saying a catalog was not found; its DialogResult tells the caller whether the user
 * chose to browse (true) or cancel (false).
 */
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using System.Windows;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for CatalogNotFound.xaml
    /// </summary>
    public partial class CatalogNotFound : Window
    {
        public CatalogNotFound(string CatalogName, string CatalogPath)
        {
            InitializeComponent();
            // Must follow InitializeComponent, since it fills CatalogBrowseContent, which exists
            // only after the XAML loads.
            ExtraInitializeComponent(CatalogName, CatalogPath);
        }

        void ExtraInitializeComponent(string CatalogName, string CatalogPath)
        {
            string productName = PnPAcExeBrandRes.Helper.GetPlantProuctNameWithReleaseYear();
            this.CatalogBrowseContent.Text = string.Format(Properties.Resources.IDS_CATALOGNOTFOUND, CatalogName, productName);
            this.Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult needs the window opened with ShowDialog.
            DialogResult = false;
            this.Close();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
