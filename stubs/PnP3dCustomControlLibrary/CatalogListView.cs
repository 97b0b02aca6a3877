// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the catalog list
// view, a WPF list of catalog part rows with a column per property; a change of selection is raised on the spec and
// catalog manager (as the event the list's parent listens for), and the column widths are kept in the user's settings.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    /// <summary>A catalog part shown in the list: its row id, class and property values.</summary>
    public class CatalogPartRow
    {
        private readonly int m_rowId;
        private readonly string m_className;

        public CatalogPartRow(int rowId, string className, Dictionary<string, object> values)
        {
            m_rowId = rowId;
            m_className = className;
            Values = values;
        }

        public Dictionary<string, object> Values { get; private set; }

        public int RowId()
        {
            return m_rowId;
        }

        public string ClassName()
        {
            return m_className;
        }

        /// <summary>The row's value of a property; null when the row has none.</summary>
        public object PropertyValue(string propertyName)
        {
            object value;
            return Values != null && Values.TryGetValue(propertyName, out value) ? value : null;
        }

        /// <summary>Whether the row has a value of the property.</summary>
        public bool Contains(string propertyName)
        {
            return Values != null && Values.ContainsKey(propertyName);
        }

        /// <summary>The row's value of a property as text; empty when the row has none.</summary>
        public string PropertyValueAsString(string propertyName)
        {
            object value = PropertyValue(propertyName);
            return value == null || value is System.DBNull ? string.Empty : System.Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
        }
    }

    /// <summary>The rows of a list and the properties shown for them.</summary>
    public class CatalogListViewData
    {
        public CatalogListViewData(StringCollection propertyNames, StringCollection displayNames)
        {
            PropertyNames = propertyNames;
            DisplayNames = displayNames;
            CatalogPartRows = new List<CatalogPartRow>();
        }

        public StringCollection PropertyNames { get; private set; }

        public StringCollection DisplayNames { get; private set; }

        public List<CatalogPartRow> CatalogPartRows { get; private set; }

        public int PortCount { get; set; }
    }

    /// <summary>The column widths of a list, by property name.</summary>
    public class CatalogListViewSettings
    {
        public List<string> Columns { get; set; }

        public List<double> Widths { get; set; }
    }

    public class CatalogListView : UserControl
    {
        public enum ParentType
        {
            CatalogParts,
            CatalogPartGroupSelection,
            eCatalogEditor_ExpandGroupDialogType,
            AssignDialog,
            AssignPortsDialog
        }

        private readonly SnCManager m_sncManager;
        private readonly ParentType m_parentType;
        private readonly ListView m_listView = new ListView();

        public CatalogListView(ref SnCManager sncManager, ParentType parentType)
        {
            m_sncManager = sncManager;
            m_parentType = parentType;
            m_listView.SelectionMode = SelectionMode.Extended;
            m_listView.SelectionChanged += (sender, e) =>
                m_sncManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SelectionEvent(parentType), new RootEventArgsData()));
            // A group row opened (double-clicked) in the part group selection asks for its parts.
            m_listView.MouseDoubleClick += (sender, e) =>
            {
                CatalogPartRow row = m_listView.SelectedItem as CatalogPartRow;
                if (row != null && m_parentType == ParentType.CatalogPartGroupSelection)
                    m_sncManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.ExpandCatalogGroup, new ObjectData(string.Empty, (object)row)));
            };
            Content = m_listView;
        }

        /// <summary>The event a change of selection raises: the one the list's parent listens for.</summary>
        private static SnCEventType SelectionEvent(ParentType parentType)
        {
            switch (parentType)
            {
                case ParentType.CatalogParts:
                    return SnCEventType.ChangeCatalogListSelection;
                case ParentType.CatalogPartGroupSelection:
                    return SnCEventType.CatalogListSelectionChanged;
                case ParentType.AssignDialog:
                case ParentType.AssignPortsDialog:
                    return SnCEventType.SelectionChangedEvent;
                default:
                    return SnCEventType.moduleSelectionChanged;
            }
        }

        /// <summary>Shows the rows, a column per property, with the widths the user last left.</summary>
        public void SetDataContext(CatalogListViewData data, bool bUpdateFilters)
        {
            CatalogListViewSettings settings = XmlIO_Helper.Read<CatalogListViewSettings>(SettingsName);
            GridView view = new GridView();
            for (int i = 0; i < data.PropertyNames.Count; i++)
            {
                GridViewColumn column = new GridViewColumn();
                column.Header = i < data.DisplayNames.Count ? data.DisplayNames[i] : data.PropertyNames[i];
                column.DisplayMemberBinding = new Binding("Values[" + data.PropertyNames[i] + "]");
                int saved = settings.Columns == null ? -1 : settings.Columns.IndexOf(data.PropertyNames[i]);
                if (saved >= 0)
                    column.Width = settings.Widths[saved];
                view.Columns.Add(column);
            }
            m_listView.View = view;
            m_listView.Tag = data;
            m_listView.ItemsSource = data.CatalogPartRows;
            ApplyColumnFilters();
        }

        public ArrayList GetSelectedList()
        {
            return new ArrayList(m_listView.SelectedItems);
        }

        /// <summary>The rows in the order shown.</summary>
        public ArrayList GetAllListItems()
        {
            return new ArrayList(m_listView.Items);
        }

        /// <summary>Sorts the rows again by the column last sorted on (the first column when none was).</summary>
        public void ReSort()
        {
            CatalogListViewData data = m_listView.Tag as CatalogListViewData;
            if (data == null || data.PropertyNames.Count == 0)
                return;
            string property = m_sortProperty ?? data.PropertyNames[0];
            ICollectionView view = CollectionViewSource.GetDefaultView(m_listView.ItemsSource);
            if (view is ListCollectionView)
                ((ListCollectionView)view).CustomSort = new RowComparer(property, m_sortDirection);
        }

        private Dictionary<string, string> m_columnFilters = new Dictionary<string, string>();

        /// <summary>Shows only the rows whose columns hold the given values (column name to value, compared as text).</summary>
        public void SetColumnFilters(Dictionary<string, string> columnFilters)
        {
            m_columnFilters = new Dictionary<string, string>(columnFilters);
            ApplyColumnFilters();
        }

        /// <summary>Shows every row again.</summary>
        public void ResetAllFilters()
        {
            m_columnFilters.Clear();
            ApplyColumnFilters();
        }

        private void ApplyColumnFilters()
        {
            if (m_listView.ItemsSource == null)
                return;
            ICollectionView view = CollectionViewSource.GetDefaultView(m_listView.ItemsSource);
            Dictionary<string, string> filters = m_columnFilters;
            view.Filter = filters.Count == 0 ? (System.Predicate<object>)null : item =>
            {
                CatalogPartRow row = item as CatalogPartRow;
                foreach (KeyValuePair<string, string> filter in filters)
                {
                    if (row == null || string.Compare(row.PropertyValueAsString(filter.Key), filter.Value, System.StringComparison.OrdinalIgnoreCase) != 0)
                        return false;
                }
                return true;
            };
        }

        /// <summary>Selects the row at the index, unselecting the others.</summary>
        public void SetSelectedItemIndex(int index)
        {
            if (index >= 0 && index < m_listView.Items.Count)
                m_listView.SelectedIndex = index;
        }

        /// <summary>Selects the rows whose property holds one of the values.</summary>
        public void SetSelectedItem(string propertyName, ArrayList propertyValues)
        {
            m_listView.SelectedItems.Clear();
            foreach (object item in m_listView.Items)
            {
                CatalogPartRow row = item as CatalogPartRow;
                if (row != null && propertyValues != null && propertyValues.Contains(row.PropertyValueAsString(propertyName)))
                    m_listView.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// The list laid out for printing on pages of the size: a page of as many rows as fit, each page a grid of the
        /// columns' headings and the rows' values.
        /// </summary>
        public ArrayList GetPrintElement(double width, double height)
        {
            ArrayList pages = new ArrayList();
            CatalogListViewData data = m_listView.Tag as CatalogListViewData;
            if (data == null)
                return pages;
            const double rowHeight = 20;
            int rowsPerPage = System.Math.Max(1, (int)(height / rowHeight) - 1);
            List<CatalogPartRow> rows = new List<CatalogPartRow>();
            foreach (object item in m_listView.Items)
            {
                if (item is CatalogPartRow)
                    rows.Add((CatalogPartRow)item);
            }
            for (int first = 0; first == 0 || first < rows.Count; first += rowsPerPage)
            {
                Grid page = new Grid { Width = width, Height = height };
                for (int c = 0; c < data.PropertyNames.Count; c++)
                    page.ColumnDefinitions.Add(new ColumnDefinition());
                int count = System.Math.Min(rowsPerPage, rows.Count - first);
                for (int r = 0; r <= count; r++)
                    page.RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(rowHeight) });
                for (int c = 0; c < data.PropertyNames.Count; c++)
                {
                    AddCell(page, 0, c, c < data.DisplayNames.Count ? data.DisplayNames[c] : data.PropertyNames[c]);
                    for (int r = 0; r < count; r++)
                        AddCell(page, r + 1, c, rows[first + r].PropertyValueAsString(data.PropertyNames[c]));
                }
                pages.Add(page);
            }
            return pages;
        }

        private static void AddCell(Grid page, int row, int column, string text)
        {
            TextBlock cell = new TextBlock { Text = text, TextTrimming = System.Windows.TextTrimming.CharacterEllipsis };
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, column);
            page.Children.Add(cell);
        }

        private string m_sortProperty;
        private System.ComponentModel.ListSortDirection m_sortDirection = System.ComponentModel.ListSortDirection.Ascending;

        // Orders rows by a property's value: numbers by value, other values as text.
        private class RowComparer : IComparer
        {
            private readonly string m_property;
            private readonly int m_sign;

            public RowComparer(string property, System.ComponentModel.ListSortDirection direction)
            {
                m_property = property;
                m_sign = direction == System.ComponentModel.ListSortDirection.Descending ? -1 : 1;
            }

            public int Compare(object x, object y)
            {
                CatalogPartRow a = x as CatalogPartRow;
                CatalogPartRow b = y as CatalogPartRow;
                if (a == null || b == null)
                    return 0;
                double na, nb;
                string sa = a.PropertyValueAsString(m_property);
                string sb = b.PropertyValueAsString(m_property);
                if (double.TryParse(sa, out na) && double.TryParse(sb, out nb))
                    return m_sign * na.CompareTo(nb);
                return m_sign * string.Compare(sa, sb, System.StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public void SaveUserSettings()
        {
            CatalogListViewData data = m_listView.Tag as CatalogListViewData;
            GridView view = m_listView.View as GridView;
            if (data == null || view == null)
                return;
            CatalogListViewSettings settings = new CatalogListViewSettings { Columns = new List<string>(), Widths = new List<double>() };
            for (int i = 0; i < view.Columns.Count; i++)
            {
                settings.Columns.Add(data.PropertyNames[i]);
                settings.Widths.Add(view.Columns[i].ActualWidth);
            }
            XmlIO_Helper.Write(SettingsName, settings);
        }

        private string SettingsName
        {
            get { return "CatalogListView_" + m_parentType; }
        }
    }
}
