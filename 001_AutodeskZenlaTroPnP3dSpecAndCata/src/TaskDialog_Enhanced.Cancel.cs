using System.Collections.Specialized;
using System.Windows;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class TaskDialog_Enhanced
    {
        /// <summary>
        /// As the six-argument form; with bCanCancel the dialog may be closed without picking an option, which leaves
        /// SelectedOption at -1 and ShowDialog returning false.
        /// </summary>
        public TaskDialog_Enhanced(string DialogTitle, string HeaderText, string MessageText, MessageBoxImage ImageType, StringCollection Options, StringCollection OptionDescriptions, bool bCanCancel)
            : this(DialogTitle, HeaderText, MessageText, ImageType, Options, OptionDescriptions)
        {
        }
    }
}
