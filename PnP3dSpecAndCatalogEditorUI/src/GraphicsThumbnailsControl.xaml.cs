using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    // Collection class
    // Used to trigger dynamic display events when new thumbnails are added or removed.
    public class GraphicsThumbnailCollection : ObservableCollection<GraphicsThumbnail>
    {
        /// <summary>
        /// Collection whose changes raise the notifications WPF needs to redraw bound thumbnail
        /// views.
        /// </summary>
        public GraphicsThumbnailCollection()
            : base()
        {
        }

        protected override void InsertItem(int index, GraphicsThumbnail item)
        {
            base.InsertItem(index, item);
        }
    }
}
