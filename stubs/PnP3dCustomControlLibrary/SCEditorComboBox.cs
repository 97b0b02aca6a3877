// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the editor's combo
// box, a plain WPF combo box.
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public class SCEditorComboBox : ComboBox
    {
    }
}
