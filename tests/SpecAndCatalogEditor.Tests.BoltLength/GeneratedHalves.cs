// Stand-ins for the XAML-generated halves of StandardBoltLengthEditMapping.xaml and StandardBoltLengthAddMapping.xaml:
// the named elements the code-behind and the test use, made with the markup's settings, and the handlers the markup
// wires, wired as WPF's generated code does.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class StandardBoltLengthEditMapping
    {
        internal Label ltCatalogName;
        internal Button btApply, btCancel, btHelp, btAddBoltStandard, btRemBoltStandard;
        internal ListBox lbBoltMappingStd;
        /// <summary>
        /// The grid sends keys to dgBoltLength_PreviewKeyDown before handling them itself, and
        /// finished cell edits to dgBoltLength_CellEditEnding.
        /// </summary>
        internal DataGrid dgBoltLength;

        /// <summary>
        /// Creates each named element and hooks its handlers; until this runs the fields are null,
        /// so it must come before any use of them.
        /// </summary>
        public void InitializeComponent()
        {
            this.Closing += new CancelEventHandler(this.Window_Closing);
            this.Loaded += new RoutedEventHandler(this.Window_Loaded);
            this.KeyUp += new KeyEventHandler(this.StandardBoltLengthEditMappingDialog_KeyUp);
            ltCatalogName = new Label();
            btApply = new Button();
            btApply.Click += new RoutedEventHandler(this.Apply_Click);
            btCancel = new Button();
            btCancel.Click += new RoutedEventHandler(this.Cancel_Click);
            btHelp = new Button();
            btHelp.Click += new RoutedEventHandler(this.Help_Click);
            btAddBoltStandard = new Button();
            btAddBoltStandard.Click += new RoutedEventHandler(this.btAddBoltStandard_Click);
            btRemBoltStandard = new Button();
            btRemBoltStandard.Click += new RoutedEventHandler(this.btRemBoltStandard_Click);
            lbBoltMappingStd = new ListBox();
            lbBoltMappingStd.SelectionChanged += new SelectionChangedEventHandler(this.lbBoltMappingStd_SelectionChanged);
            dgBoltLength = new DataGrid();
            dgBoltLength.PreviewKeyDown += new KeyEventHandler(this.dgBoltLength_PreviewKeyDown);
            dgBoltLength.CellEditEnding += this.dgBoltLength_CellEditEnding;
        }
    }

    public partial class StandardBoltLengthAddMapping
    {
        internal Button btApply, btCancel, btHelp;
        internal TextBox tbBoltCompatibleStd;
        internal ComboBox cbUnit;
        /// <summary>
        /// Users may add and delete rows, and each finished row edit goes to
        /// dgBoltLengthIncl_RowEditEnding.
        /// </summary>
        internal DataGrid dgBoltLengthIncl;

        public void InitializeComponent()
        {
            this.KeyUp += new KeyEventHandler(this.StandardBoltLengthAddMappingDialog_KeyUp);
            btApply = new Button();
            btApply.Click += new RoutedEventHandler(this.Apply_Click);
            btCancel = new Button();
            btCancel.Click += new RoutedEventHandler(this.Cancel_Click);
            btHelp = new Button();
            btHelp.Click += new RoutedEventHandler(this.Help_Click);
            tbBoltCompatibleStd = new TextBox();
            tbBoltCompatibleStd.GotFocus += new RoutedEventHandler(this.tbBoltCompatibleStd_GotFocus);
            tbBoltCompatibleStd.LostFocus += new RoutedEventHandler(this.tbBoltCompatibleStd_LostFocus);
            tbBoltCompatibleStd.TextChanged += new TextChangedEventHandler(this.tbBoltCompatibleStd_TextChanged);
            cbUnit = new ComboBox();
            cbUnit.SelectionChanged += new SelectionChangedEventHandler(this.cbUnit_Changed);
            dgBoltLengthIncl = new DataGrid { CanUserAddRows = true, CanUserDeleteRows = true };
            dgBoltLengthIncl.RowEditEnding += this.dgBoltLengthIncl_RowEditEnding;
        }
    }
}
