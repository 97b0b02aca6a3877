// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the catalog list
// view, a WPF list of catalog part rows with a column per property; a change of selection is raised on the spec and
// catalog manager, and the column widths are kept in the user's settings.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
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
            eCatalogEditor_ExpandGroupDialogType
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
                m_sncManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.moduleSelectionChanged, new RootEventArgsData()));
            Content = m_listView;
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
        }

        public ArrayList GetSelectedList()
        {
            return new ArrayList(m_listView.SelectedItems);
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
