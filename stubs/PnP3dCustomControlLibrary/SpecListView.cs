// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the spec list view,
// a WPF list of spec sheet rows (class separators, parts, notes); a change of selection and a double click are raised
// on the spec and catalog manager, and the column widths are kept in the user's settings.
using System.Collections;
using System.Windows.Controls;
using System.Windows.Data;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public class SpecListView : UserControl
    {
        private readonly SnCManager m_sncManager;
        private readonly ListView m_listView = new ListView();
        private static readonly string[] Columns = { "SpecName", "SpecDetails", "MinSize", "To", "MaxSize", "LongDesc" };

        public SpecListView(ref SnCManager sncManager)
        {
            m_sncManager = sncManager;
            m_listView.SelectionMode = SelectionMode.Extended;
            m_listView.SelectionChanged += (sender, e) =>
                m_sncManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SpecPartsSelected, new RootEventArgsData()));
            m_listView.MouseDoubleClick += (sender, e) =>
                m_sncManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SpecGridDoubleClick, new RootEventArgsData()));
            Content = m_listView;
        }

        /// <summary>Shows the rows (SpecSheetEditorRow), a column per row field, with the widths the user last left.</summary>
        public void SetDataContext(ArrayList rows)
        {
            CatalogListViewSettings settings = XmlIO_Helper.Read<CatalogListViewSettings>(SettingsName);
            GridView view = new GridView();
            foreach (string name in Columns)
            {
                GridViewColumn column = new GridViewColumn { Header = name, DisplayMemberBinding = new Binding(name) };
                int saved = settings.Columns == null ? -1 : settings.Columns.IndexOf(name);
                if (saved >= 0)
                    column.Width = settings.Widths[saved];
                view.Columns.Add(column);
            }
            m_listView.View = view;
            m_listView.ItemsSource = rows;
        }

        public ArrayList GetSelectedRows()
        {
            return new ArrayList(m_listView.SelectedItems);
        }

        public int GetSelectedIndex()
        {
            return m_listView.SelectedIndex;
        }

        public void SetSelectedIndex(int index)
        {
            if (index >= 0 && index < m_listView.Items.Count)
                m_listView.SelectedIndex = index;
        }

        /// <summary>The class separator row nearest above the part row at the index for the class; null when there is none.</summary>
        public SpecSheetEditorRow GetClassSeperatorRowForPartRow(int index, string className)
        {
            for (int i = System.Math.Min(index, m_listView.Items.Count - 1); i >= 0; i--)
            {
                SpecSheetEditorRow row = m_listView.Items[i] as SpecSheetEditorRow;
                if (row != null && row.SpecialRow == SpecialRowType.tClassSeperator && row.ClassName == className)
                    return row;
            }
            return null;
        }

        /// <summary>Keeps the column widths in the user's settings.</summary>
        public void SaveColumnSetting()
        {
            GridView view = m_listView.View as GridView;
            if (view == null)
                return;
            CatalogListViewSettings settings = new CatalogListViewSettings { Columns = new System.Collections.Generic.List<string>(), Widths = new System.Collections.Generic.List<double>() };
            for (int i = 0; i < view.Columns.Count; i++)
            {
                settings.Columns.Add(Columns[i]);
                settings.Widths.Add(view.Columns[i].ActualWidth);
            }
            XmlIO_Helper.Write(SettingsName, settings);
        }

        private const string SettingsName = "SpecListView";
    }
}
