/*
 * Shows a dialog that proposes a name for a duplicated part family and lets the user edit it. The
 * proposed name is the given name plus a suffix taken from resources. The PartFamilyName property
 * reads the text box, so a caller gets the edited name after the dialog closes. Create and Cancel
 * report the choice through DialogResult, and help opens from the button or from F1.
 */
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    ///<summary>
    /// Interaction logic for DuplicatePartFamily.xaml
    ///</summary>
    public partial class DuplicatePartFamily : System.Windows.Window
    {
        #region Public properties

        /// <summary>
        /// Has no backing field, so it always reflects what is in the text box at that moment,
        /// including any edits the user made.
        /// </summary>
        public string PartFamilyName
        {
            get => NewPartFamilyNameTextBox.Text;
            set => NewPartFamilyNameTextBox.Text = value;
        }

        #endregion

        #region Constructors
        public DuplicatePartFamily(string PartFamilyName)
        {
            // Must run before ExtraInitializeComponent, which writes to NewPartFamilyNameTextBox,
            // and that control exists only once the XAML has loaded.
            this.InitializeComponent();

            ExtraInitializeComponent(PartFamilyName);
        }

        #endregion

        #region Misc Methods
        private void ExtraInitializeComponent(string PartFamilyName)
        {
            this.Icon = (ImageSource)HelperUtils.loadIcon(Resourses.SEAppIco);
            this.NewPartFamilyNameTextBox.Text = PartFamilyName + Properties.Resources.IDS_DUPLICATE_PARTFAMILY_COPY;
        }
        #endregion

        #region Event Handlers

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            // True tells the code that called ShowDialog that Create was chosen.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        private void InvokeHelp()
        {
            HelpHookup.InvokeHelp("DuplicatePartFamilyDialog");
        }

        /// <summary>
        /// Handles F1 on key release and opens the same help topic as the Help button.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                InvokeHelp();
        }

        #endregion

    }
}
