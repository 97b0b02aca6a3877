// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the legend beside
// the branch table - each branch symbol with its description, then the legend notes, read from the editor that owns it.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    /// <summary>What the legend reads from the branch table editor that owns it.</summary>
    public interface IBranchTableLegendOwner
    {
        StringCollection GetSymolNames();
        StringCollection GetSymolDescriptions();
        string GetLegendNotes();
    }

    public class BranchTableLegend : UserControl
    {
        private readonly SnCManager m_SnCManager;
        private IBranchTableLegendOwner m_parent;
        private readonly StackPanel m_panel = new StackPanel();

        public BranchTableLegend(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;
            Content = new ScrollViewer { Content = m_panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void SetParent(IBranchTableLegendOwner parent)
        {
            m_parent = parent;
        }

        /// <summary>Shows the owner's symbols and descriptions, a line each, and its notes below them.</summary>
        public void RefreshLengendContent()
        {
            m_panel.Children.Clear();
            if (m_parent == null)
                return;
            StringCollection names = m_parent.GetSymolNames();
            StringCollection descriptions = m_parent.GetSymolDescriptions();
            for (int i = 0; i < names.Count; i++)
            {
                string description = i < descriptions.Count ? descriptions[i] : string.Empty;
                m_panel.Children.Add(new TextBlock { Text = names[i] + " - " + description, Margin = new Thickness(4, 1, 4, 1) });
            }
            m_panel.Children.Add(new TextBlock { Text = m_parent.GetLegendNotes(), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4, 8, 4, 1) });
        }
    }
}
