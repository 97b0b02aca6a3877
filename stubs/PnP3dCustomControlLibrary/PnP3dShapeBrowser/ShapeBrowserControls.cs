// Stand-in for the product's shape browser (Autodesk.ZenlaTro.PnP3dShapeBrowser): the group tree and the shape list,
// WPF controls shown by the component editor. Each shows its data context's items and hands the user's pick back to it.
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dShapeBrowser
{
    public class GroupTreeView : TreeView
    {
        public GroupTreeView()
        {
            DataContextChanged += (sender, e) =>
            {
                GroupBrowserDataContext context = DataContext as GroupBrowserDataContext;
                ItemsSource = context == null ? null : context.Groups;
            };
            SelectedItemChanged += (sender, e) =>
            {
                GroupBrowserDataContext context = DataContext as GroupBrowserDataContext;
                if (context != null && e.NewValue != null)
                    context.SelectedGroup = e.NewValue;
            };
        }
    }

    public class ShapeList : ListBox
    {
        public ShapeList()
        {
            DataContextChanged += (sender, e) =>
            {
                ShapeBrowserDataContext context = DataContext as ShapeBrowserDataContext;
                ItemsSource = context == null ? null : context.Shapes;
            };
            SelectionChanged += (sender, e) =>
            {
                ShapeBrowserDataContext context = DataContext as ShapeBrowserDataContext;
                if (context != null)
                    context.SelectedShape = SelectedItem;
            };
        }
    }
}
