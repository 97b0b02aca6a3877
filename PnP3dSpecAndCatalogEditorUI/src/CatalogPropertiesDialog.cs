using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// The catalog properties popped out of the editor into a window of their own. When the window closes it gives
    /// the properties grid back and tells the panel (ePopDownActuatorProperties), which docks the grid again.
    /// </summary>
    public class CatalogPropertiesDialog : Window
    {
        private SnCManager m_SnCManager;

        public CatalogPropertiesDialog(ref SnCManager sncManager, Grid propertiesGrid)
        {
            m_SnCManager = sncManager;
            Title = Properties.Resources.IDS_CATALOG_PROPERTIES_TITLE;
            Width = 1000;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = propertiesGrid;
        }

        protected override void OnClosed(EventArgs e)
        {
            Content = null;
            base.OnClosed(e);
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.ePopDownActuatorProperties, new RootEventArgsData()));
        }
    }
}
