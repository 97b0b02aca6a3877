// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the editor's combo
// box with a cue; its valid index is the index of the item chosen, -1 while none is.
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public class SCEditorCueComboBox : SCEditorComboBox
    {
        public int ValidIndex
        {
            get { return SelectedIndex; }
        }
    }
}
