// Plain stand-ins for the WPF window, controls, event arguments and resource keys the bolt-length mapping windows use
// (WPF does not load under Mono). They keep the behaviour those windows rest on: a dialog shown is handed to the test
// acting as the user, closing raises Closing, a selector raises SelectionChanged when its selection changes (also when the
// selected item is removed), a grid's items are its source's plus the new-item row, focus moves raise LostFocus/GotFocus.
// The catalog properties panel's helper library links them too (an element's tag kept, a binding set to nothing).
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
        /// <summary>The element the event started at (the grid itself, or the text box of a cell being edited).</summary>
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum MessageBoxImage
    {
        None = 0,
        Warning = 48,
    }

    public static class FontStyles
    {
        public static readonly object Normal = "Normal", Italic = "Italic";
    }

    public static class SystemColors
    {
        public static readonly object WindowTextBrushKey = "WindowTextBrushKey", InactiveCaptionTextBrushKey = "InactiveCaptionTextBrushKey";
    }

    public class DependencyObject
    {
    }

    public class UIElement : DependencyObject
    {
        private static UIElement s_focused;

        public bool IsEnabled { get; set; } = true;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event KeyEventHandler KeyUp;
        public event KeyEventHandler PreviewKeyDown;

        /// <summary>The user presses a key here, in the element the event starts at (this one when none is given).</summary>
        public void PressKey(Key key, object originalSource = null)
        {
            if (PreviewKeyDown != null)
                PreviewKeyDown(this, new KeyEventArgs { Key = key, OriginalSource = originalSource ?? this });
        }

        /// <summary>Moves the focus here: the element that had it loses it first.</summary>
        public bool Focus()
        {
            if (s_focused != this)
            {
                UIElement was = s_focused;
                s_focused = this;
                if (was != null && was.LostFocus != null)
                    was.LostFocus(was, new RoutedEventArgs());
                if (GotFocus != null)
                    GotFocus(this, new RoutedEventArgs());
            }
            return true;
        }
    }

    public class FrameworkElement : UIElement
    {
        public object ToolTip { get; set; }
        public object Tag { get; set; }

        /// <summary>A value bound to a property: nothing is bound here.</summary>
        public void SetBinding(object property, object binding)
        {
        }

        /// <summary>The look taken from a system resource; nothing is drawn here.</summary>
        public void SetResourceReference(object property, object resourceKey)
        {
        }
    }

    public class Window : ContentControl
    {
        /// <summary>The test acting as the user: each dialog shown modally is handed to it, then ShowDialog returns.</summary>
        public static Action<Window> Showing;

        public Window Owner { get; set; }
        public object Icon { get; set; }
        public bool? DialogResult { get; set; }
        public event CancelEventHandler Closing;
        public event RoutedEventHandler Loaded;

        public void Show()
        {
        }

        public bool? ShowDialog()
        {
            if (Showing != null)
                Showing(this);
            return DialogResult;
        }

        public void Close()
        {
            if (Closing != null)
                Closing(this, new CancelEventArgs());
        }
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        None,
        Delete,
        F1,
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace System.Windows.Data
{
    public static class CollectionView
    {
        public static readonly object NewItemPlaceholder = new object();
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public static readonly object ForegroundProperty = "Foreground", IsEnabledProperty = "IsEnabled";
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Label : ContentControl
    {
    }

    public class ListBoxItem : ContentControl
    {
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>The user's click: a disabled button takes none.</summary>
        public void PerformClick()
        {
            if (IsEnabled && Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string m_text = string.Empty;

        public object FontStyle { get; set; }
        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return m_text; }
            set
            {
                if (m_text == value)
                    return;
                m_text = value;
                if (TextChanged != null)
                    TextChanged(this, new TextChangedEventArgs());
            }
        }

        public void SelectAll()
        {
        }
    }

    /// <summary>The items of a control: its own, or those of its items source (with the new-item row of a grid).</summary>
    public class ItemCollection : IEnumerable
    {
        private readonly ItemsControl m_owner;
        private readonly List<object> m_items = new List<object>();

        internal ItemCollection(ItemsControl owner)
        {
            m_owner = owner;
        }

        private List<object> View
        {
            get
            {
                if (m_owner.ItemsSource == null)
                    return m_items;
                List<object> items = m_owner.ItemsSource.Cast<object>().ToList();
                if (m_owner.HasNewItemRow)
                    items.Add(CollectionView.NewItemPlaceholder);
                return items;
            }
        }

        public int Count
        {
            get { return View.Count; }
        }

        public object this[int index]
        {
            get { return View[index]; }
        }

        public object GetItemAt(int index)
        {
            return View[index];
        }

        public int IndexOf(object item)
        {
            return View.IndexOf(item);
        }

        public int Add(object item)
        {
            m_items.Add(item);
            return m_items.Count - 1;
        }

        public void Remove(object item)
        {
            if (m_items.Remove(item))
                m_owner.OnItemRemoved(item);
        }

        public IEnumerator GetEnumerator()
        {
            return View.GetEnumerator();
        }
    }

    public class ItemsControl : Control
    {
        public ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }
        public IEnumerable ItemsSource { get; set; }

        internal virtual bool HasNewItemRow
        {
            get { return false; }
        }

        internal virtual void OnItemRemoved(object item)
        {
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class Selector : ItemsControl
    {
        private object m_selected;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return m_selected == null ? -1 : Items.IndexOf(m_selected); }
            set { Select(value >= 0 && value < Items.Count ? Items[value] : null); }
        }

        private void Select(object item)
        {
            if (item == m_selected)
                return;
            m_selected = item;
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs());
        }

        internal override void OnItemRemoved(object item)
        {
            if (item == m_selected)
                Select(null);
        }
    }

    public class ListBox : Selector
    {
    }

    public class ComboBox : Selector
    {
    }

    public class DataGridRow
    {
        public object Item { get; set; }
    }

    public class DataGridCellEditEndingEventArgs : EventArgs
    {
        public DataGridRow Row { get; set; }
    }

    public class DataGridRowEditEndingEventArgs : EventArgs
    {
        public DataGridRow Row { get; set; }
    }

    public class DataGrid : Selector
    {
        public bool CanUserAddRows { get; set; } = true;
        public bool CanUserDeleteRows { get; set; } = true;
        public IList SelectedItems { get; } = new ArrayList();
        public event EventHandler<DataGridCellEditEndingEventArgs> CellEditEnding;
        public event EventHandler<DataGridRowEditEndingEventArgs> RowEditEnding;

        internal override bool HasNewItemRow
        {
            get
            {
                IList list = ItemsSource as IList;
                return CanUserAddRows && list != null && !list.IsReadOnly && !list.IsFixedSize;
            }
        }

        /// <summary>The user has typed into a cell of the item's row (the binding set the item) and leaves the cell.</summary>
        public void CommitCellEdit(object item)
        {
            if (CellEditEnding != null)
                CellEditEnding(this, new DataGridCellEditEndingEventArgs { Row = new DataGridRow { Item = item } });
        }

        /// <summary>The user fills the new-item row and presses Enter: the item joins the source, and the row's edit ends.</summary>
        public void CommitNewRow(object item)
        {
            ((IList)ItemsSource).Add(item);
            if (RowEditEnding != null)
                RowEditEnding(this, new DataGridRowEditEndingEventArgs { Row = new DataGridRow { Item = item } });
        }
    }
}
