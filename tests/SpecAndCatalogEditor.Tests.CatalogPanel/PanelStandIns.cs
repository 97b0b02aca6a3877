// Plain stand-ins, beside the bolt-length library's WpfStandIns.cs, for the WPF panels and elements and the editor's WPF
// controls (the properties grid, the visual-tree finder) that the catalog properties panel's update code names: a panel
// keeps its children, a check box its state; nothing is laid out or drawn, and no element has a parent in a visual tree.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed,
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star,
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type)
        {
        }
    }
}

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject child)
        {
            return null;
        }
    }
}

namespace System.Windows.Controls
{
    public class UserControl : ContentControl
    {
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        public Visibility Visibility { get; set; }
    }

    public class StackPanel : Panel
    {
    }

    public class Grid : Panel
    {
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        public static void SetColumn(UIElement element, int column)
        {
        }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
        public double MinWidth { get; set; }
    }

    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class CheckBox : ContentControl
    {
        public bool? IsChecked { get; set; } = false;
    }
}

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class CommonPropertiesGrid : UserControl
    {
        public StackPanel PropertiesContainer { get; } = new StackPanel();
    }

    public class PnPVisualTreeHelper
    {
        public class FinderMatchTag
        {
        }

        public static List<FrameworkElement> FindInTree(DependencyObject parent, FinderMatchTag helper)
        {
            return null;
        }
    }
}
