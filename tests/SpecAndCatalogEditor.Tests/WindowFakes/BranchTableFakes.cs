// The WPF parts CheckNeedToDeleteSymbol.cs and PnP3dBrachTableExportSource.cs use, faked for the tests: Mono has no WPF, so
// those two files are compiled into the test assembly (see the project file) against these plain classes - the branch
// table editor (visible, its spec, the events it is asked to raise), its dispatcher (runs the call at once) and the grid
// of bordered text boxes a branch table is drawn in.
using System.Collections.Generic;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace System.Windows.Threading
{
    public enum DispatcherPriority
    {
        Normal,
        Render
    }

    public class Dispatcher
    {
        public void Invoke(DispatcherPriority priority, Delegate method)
        {
            method.DynamicInvoke();
        }
    }
}

namespace System.Windows.Controls
{
    public class Control
    {
        public object Tag { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
        public object Background { get; set; }
        public object Foreground { get; set; }
        public System.Windows.Threading.Dispatcher Dispatcher { get; } = new System.Windows.Threading.Dispatcher();
    }

    public class Button
    {
    }

    public class Border
    {
        public TextBox Child { get; set; }
        internal int Row;
        internal int Column;
    }

    public class RowDefinition
    {
    }

    public class ColumnDefinition
    {
    }

    public class Grid
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public List<Border> Children { get; } = new List<Border>();

        public static int GetRow(Border b)
        {
            return b.Row;
        }

        public static int GetColumn(Border b)
        {
            return b.Column;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Popup
    {
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
    }
}

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    // The cell colours the branch table helper paints with: here plain names.
    internal static class BranchTableControls
    {
        public static readonly object SELECTEDBACKGROUNDBRUSH = "selected";
        public static readonly object SELECTEDTEXTBRUSH = "selected text";
        public static readonly object UNSELECTEDTEXTBRUSH = "text";

        public static object GetCellBackgroundBrush(Autodesk.ZenlaTro.PartsRepository.Specification.PipePartSpecification spec, System.Windows.Controls.TextBox cell, bool unavailable, bool shaded)
        {
            return unavailable ? "unavailable" : "available";
        }

        public static object GetAvailableOrSelectedBackground(System.Windows.Controls.TextBox cell, ControlTag tag, bool shaded)
        {
            return "available";
        }
    }

    public class BranchTableEditor
    {
        public System.Windows.Threading.Dispatcher Dispatcher { get; } = new System.Windows.Threading.Dispatcher();
        public bool IsVisible { get; set; } = true;
        public SpecFileObject CurrentSpecFile { get; set; }
        public System.Collections.ArrayList GetPrintElement(double width, double height) { return new System.Collections.ArrayList(); }
        public readonly List<SpecAndCatalog_EventArgs> Events = new List<SpecAndCatalog_EventArgs>();
        public readonly List<BranchTableCellEditedData> Edits = new List<BranchTableCellEditedData>();

        public void RaiseBranchTableEvent(SpecAndCatalog_EventArgs e)
        {
            Events.Add(e);
        }

        public void RaiseBranchTableEditEvent(BranchTableCellEditedType type, object data)
        {
            Edits.Add(new BranchTableCellEditedData(type, data));
        }
    }
}
