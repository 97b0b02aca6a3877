// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the spec list view,
// a WPF list of spec sheet rows (file details, class separators, parts, notes); a change of selection, a double click
// and the requests of a row's context menu are raised on the spec and catalog manager, and the column widths are kept
// in the user's settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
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
            m_listView.ContextMenu = new ContextMenu();
            m_listView.ContextMenuOpening += (sender, e) =>
            {
                ListViewItem item = ItemsControl.ContainerFromElement(m_listView, e.OriginalSource as DependencyObject) as ListViewItem;
                m_listView.ContextMenu.Items.Clear();
                if (item != null && item.Content is SpecSheetEditorRow)
                    AddRowItems(m_listView.ContextMenu, (SpecSheetEditorRow)item.Content);
                e.Handled = m_listView.ContextMenu.Items.Count == 0;
            };
            Content = m_listView;
        }

        /// <summary>The requests a row of its kind offers, each raised with the data the spec sheet editor takes for it.</summary>
        private void AddRowItems(ContextMenu menu, SpecSheetEditorRow row)
        {
            if (row.SpecialRow == SpecialRowType.tPart)
            {
                AddItem(menu, "Part Use Priority...", row, SnCEventType.ShowPartUsePriorityDialog, () => new SpecSheetEditorRowData(row));
                AddItem(menu, "Edit as New...", row, SnCEventType.EditPartProperties, () => new RootEventArgsData());
                if (string.Compare(row.ClassName, HelperUtils.Valve, true) == 0)
                    AddItem(menu, "Operator Assignments...", row, SnCEventType.EditOperatorAssignments, () => new RootEventArgsData());
            }
            if (row.SpecialRow == SpecialRowType.tNote)
                AddItem(menu, "Remove Notes", row, SnCEventType.RemoveNotesFromGroup, () => new RootEventArgsData());
            if (row.SpecialRow == SpecialRowType.tClassSeperator || row.SpecialRow == SpecialRowType.tEmptySeperator)
            {
                AddItem(menu, "Move Class Up", row, SnCEventType.ClassOrder_UpButton_Click, () => new StringCollectionData(new StringCollection { row.Category, row.ClassName }));
                AddItem(menu, "Move Class Down", row, SnCEventType.ClassOrder_DownButton_Click, () => new StringCollectionData(new StringCollection { row.Category, row.ClassName }));
                AddItem(menu, "Move Category Up", row, SnCEventType.CategoryOrder_UpButton_Click, () => new StringData(row.Category));
                AddItem(menu, "Move Category Down", row, SnCEventType.CategoryOrder_DownButton_Click, () => new StringData(row.Category));
                AddItem(menu, "Change Alias...", row, SnCEventType.AliasChange, () =>
                {
                    string alias = AskText("Alias of " + row.ClassName, string.IsNullOrEmpty(row.SpecialRowData) ? row.ClassName : row.SpecialRowData);
                    return alias == null ? null : new IncludePropertiesData(true, new Dictionary<string, string> { { row.ClassName, alias } });
                });
                AddItem(menu, "Reset Alias", row, SnCEventType.AliasReset, () => new StringData(row.ClassName));
                // a class whose name is hidden has no separator above its rows
                if (row.SpecialRow == SpecialRowType.tClassSeperator)
                    AddItem(menu, "Hide Class Name", row, SnCEventType.ToggleShowClassNames, () => new StringData(row.ClassName));
                else if (GetClassSeperatorRowForPartRow(m_listView.Items.IndexOf(row), row.ClassName) == null)
                    AddItem(menu, "Show Class Name", row, SnCEventType.ToggleShowClassIdentifier, () => new StringData(row.ClassName));
            }
            if (row.SpecialRow == SpecialRowType.tFileDetails && !string.IsNullOrEmpty(row.SpecialRowData))
            {
                AddItem(menu, "View Migration Error Log...", row, SnCEventType.ViewMigrationErrorLog, () => new StringData(row.SpecialRowData));
                AddItem(menu, "Resolve Migration Error", row, SnCEventType.ResolveMigrationError, () => new StringData(row.SpecialRowData));
            }
            if (menu.Items.Count > 0)
                menu.Items.Add(new Separator());
            AddItem(menu, "Edit Description...", row, SnCEventType.EditSpecDescription, () => new RootEventArgsData());
            AddItem(menu, "Layout and Settings...", row, SnCEventType.EditLayout, () => new RootEventArgsData());
            BooleanData familyStyle = new BooleanData(false);
            BooleanData sizeStyle = new BooleanData(false);
            m_sncManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.LevelStyle1Check, familyStyle));
            m_sncManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.LevelStyle2Check, sizeStyle));
            AddItem(menu, "Edit Family Long Description Style...", row, SnCEventType.EditLDStyle_LevelStyle1, () => new RootEventArgsData()).IsEnabled = familyStyle.Flag;
            AddItem(menu, "Edit Size Long Description Style...", row, SnCEventType.EditLDStyle_LevelStyle2, () => new RootEventArgsData()).IsEnabled = sizeStyle.Flag;
            AddItem(menu, "Generate Long Descriptions", row, SnCEventType.GenerateLongDescription, () => new RootEventArgsData()).IsEnabled = familyStyle.Flag || sizeStyle.Flag;
        }

        /// <summary>An item that selects the row (the editor reads some requests' row from the selection) and raises the request; no data is no request.</summary>
        private MenuItem AddItem(ContextMenu menu, string header, SpecSheetEditorRow row, SnCEventType eventType, Func<RootEventArgsData> data)
        {
            MenuItem item = new MenuItem { Header = header };
            item.Click += (sender, e) =>
            {
                RootEventArgsData eventData = data();
                if (eventData == null)
                    return;
                m_listView.SelectedItem = row;
                m_sncManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(eventType, eventData));
            };
            menu.Items.Add(item);
            return item;
        }

        /// <summary>A plain window asking for a line of text; null when it is cancelled.</summary>
        private string AskText(string title, string text)
        {
            TextBox box = new TextBox { Text = text, Margin = new Thickness(8) };
            Button ok = new Button { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(8) };
            Button cancel = new Button { Content = "Cancel", IsCancel = true, Width = 75, Margin = new Thickness(8) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel();
            panel.Children.Add(box);
            panel.Children.Add(buttons);
            Window window = new Window { Title = title, Content = panel, Width = 320, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize, Owner = m_sncManager.MainWindow };
            ok.Click += (sender, e) => window.DialogResult = true;
            return window.ShowDialog() == true ? box.Text : null;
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
