// Stands in for the half of the upgrade dialog that the build makes from UpgradeMigrationRequiredDialog.xaml: the named
// elements TimeBomb.cs uses and InitializeComponent. The dialog is never shown from this library.
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class UpgradeMigrationRequiredDialog
    {
        internal TextBlock textBlock3;
        internal Grid gridText;
        internal ScrollViewer scrollViewer1;
        internal Expander expanderFiles;

        public void InitializeComponent()
        {
        }
    }
}
