// Stand-in for the product's shape browser (Autodesk.ZenlaTro.PnP3dShapeBrowser): the group tree and the shape list,
// WPF controls shown by the component editor.
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dShapeBrowser
{
    public class GroupTreeView : TreeView
    {
    }

    public class ShapeList : ListBox
    {
    }
}
