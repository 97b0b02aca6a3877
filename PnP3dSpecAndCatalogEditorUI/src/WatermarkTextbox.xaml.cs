/*
 * A user control wrapping an input text box, keeping watermark, input and tooltip strings as plain
 * properties on the control.
 */
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for WatermarkTextbox.xaml
    /// </summary>
    public partial class WatermarkTextbox : UserControl
    {
        public WatermarkTextbox()
        {
            InitializeComponent();
            // The control is its own data context, so bindings in its markup resolve to
            // WatermarkText, InputText and Tooltip here.
            this.DataContext = this;
        }


        #region Properties

        public string WatermarkText
        {
            get; 
            set;
        }

        public string InputText
        {
            get; 
            set;
        }

        public string Tooltip
        {
            get;
            set;
        }

        #endregion

        public void ClearInputText()
        {
            this.InputText = string.Empty;
            // The inner text box is cleared as well as the property, so the visible text empties
            // too.
            this.InputTextBox.Clear();
        }
    }
}
