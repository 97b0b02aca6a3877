// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the task dialog, a
// WPF message window with a title, a main instruction, a description, the icon of the message kind and a Close button.
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public class TaskDialog : Window
    {
        public TaskDialog(string title, string instruction, string description, MessageBoxImage image)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            DockPanel panel = new DockPanel { Margin = new Thickness(12), MaxWidth = 480 };
            Button close = new Button { Content = "Close", MinWidth = 75, IsCancel = true, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            DockPanel.SetDock(close, Dock.Bottom);
            panel.Children.Add(close);

            Icon icon = image == MessageBoxImage.Error ? SystemIcons.Error
                : image == MessageBoxImage.Warning ? SystemIcons.Warning
                : image == MessageBoxImage.Information ? SystemIcons.Information
                : image == MessageBoxImage.Question ? SystemIcons.Question : null;
            if (icon != null)
            {
                System.Windows.Controls.Image picture = new System.Windows.Controls.Image { Source = HelperUtils.loadIcon(icon), Width = 32, Height = 32, Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top };
                DockPanel.SetDock(picture, Dock.Left);
                panel.Children.Add(picture);
            }

            StackPanel texts = new StackPanel();
            texts.Children.Add(new TextBlock { Text = instruction, FontSize = 14, TextWrapping = TextWrapping.Wrap });
            texts.Children.Add(new TextBlock { Text = description, Margin = new Thickness(0, 8, 0, 0), TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(texts);
            Content = panel;
        }
    }
}
