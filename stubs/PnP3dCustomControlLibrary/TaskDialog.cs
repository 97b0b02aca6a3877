// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the plain task dialog,
// a window with a title, a main instruction, a text, the icon of the message kind and an OK button.
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public class TaskDialog : Window
    {
        public TaskDialog(string title, string mainInstruction, string content, MessageBoxImage image)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel panel = new StackPanel { Margin = new Thickness(12), MaxWidth = 480 };
            if (image != MessageBoxImage.None)
                panel.Children.Add(new TextBlock { Text = image.ToString(), FontStyle = FontStyles.Italic });
            panel.Children.Add(new TextBlock { Text = mainInstruction, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 8) });
            panel.Children.Add(new TextBlock { Text = content, TextWrapping = TextWrapping.Wrap });
            Button ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            ok.Click += (s, e) => Close();
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
