/*
 * Hosts a grid handed over by the catalog browser in a window of its own and gives it back on
 * closing. The grid is removed from the window, and a CatalogPartsPopUpClose event tells the
 * browser to re-add it. The maximize and minimize boxes are turned off once the window has loaded.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Properties;

    /// <summary>
    /// Specs and catalogs UI
    /// </summary>
    public partial class CatalogPartsListDialog : Window
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sncManager"></param>
        public CatalogPartsListDialog(ref SnCManager sncManager, Grid UIE)
        {
            this.InitializeComponent();
            this.ExtraInitializeComponent(ref sncManager, UIE);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sncManager"></param>
        private void ExtraInitializeComponent(ref SnCManager sncManager, Grid UIE)
        {

            this.Icon = HelperUtils.loadIcon(Autodesk.ZenlaTro.PnPAcExeBrandRes.Resourses.SEAppIco);
            m_SnCManager = sncManager;
            this.MainGrid.Children.Add(UIE);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Dialog_Closing(object sender, CancelEventArgs e)
        {    
            // Clear Main Grid
            this.MainGrid.Children.Clear();
            
            // Raise event to recover user controls grid
            RootEventArgsData EvdData = new RootEventArgsData();
            // The grid was removed just before this, so the browser's handler can add it to its
            // main grid again.
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.CatalogPartsPopUpClose, EvdData));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.DisableMaxmizeAndMinimizBox(this);
        }

        private SnCManager m_SnCManager;
    }
}
