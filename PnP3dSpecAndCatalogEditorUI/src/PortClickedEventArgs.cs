/*
 * Carries the index of the clicked port hot spot in PnPPreviewImage's bubbling PortClicked routed
 * event.
 */
using System.Windows;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class PortClickedEventArgs : RoutedEventArgs
    {
        private int _index;
        /// <summary>
        /// Set by the raiser before routing starts; zero when not set.
        /// </summary>
        public int PortClickedIndex
        {
            get
            {
                return _index;
            }

            set
            {
                _index = value;
            }
        }

        public PortClickedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }
    }
}
