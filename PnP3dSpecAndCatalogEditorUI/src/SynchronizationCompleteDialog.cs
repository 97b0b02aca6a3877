using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// The summary after specs were synchronized with their catalogs: the specs synchronized, those partly
    /// synchronized and those that failed, each list shown only when it holds a spec.
    /// </summary>
    public class SynchronizationCompleteDialog : Window
    {
        public SynchronizationCompleteDialog(StringCollection specsUpdated, StringCollection specsPartialUpdated, StringCollection specsFailed)
        {
            Title = Properties.Resources.IDS_SYNC_COMPLETE_TITLE;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            AddList(panel, Properties.Resources.IDS_SYNC_UPDATED, specsUpdated);
            AddList(panel, Properties.Resources.IDS_SYNC_PARTIALLYUPDATED, specsPartialUpdated);
            AddList(panel, Properties.Resources.IDS_SYNC_FAILED, specsFailed);

            Button ok = new Button { Content = Properties.Resources.IDS_OK, IsDefault = true, IsCancel = true, MinWidth = 75, Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) => DialogResult = true;
            panel.Children.Add(ok);
            Content = panel;
        }

        private static void AddList(StackPanel panel, string heading, StringCollection specs)
        {
            if (specs == null || specs.Count == 0)
                return;
            panel.Children.Add(new TextBlock { Text = heading, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 6, 0, 2) });
            ListBox list = new ListBox { MaxHeight = 200, MinWidth = 320 };
            foreach (string spec in specs)
                list.Items.Add(spec);
            panel.Children.Add(list);
        }
    }
}
