// Plain stand-ins for what the bolt-length mapping windows call beside WPF: the shared library's icon helper (the real
// one makes a WPF image), the editor's progress dialog and its task dialog (WPF windows). The task dialog is shown as
// any dialog is (Window.ShowDialog hands it to the test), and the test picks an option as the user does.
using System.Collections.Specialized;
using System.Drawing;
using System.Windows;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public static class HelperUtils
    {
        /// <summary>The icon stands for its own image.</summary>
        public static object loadIcon(Icon icon)
        {
            return icon;
        }
    }
}

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class ProgressDialog : Window
    {
        public ProgressDialog(ref PnP3dCustomControlLibrary.SnCManager sncManager) { }
        public double ProgressIncrement { get; set; }
        public void SetMainOperationText(string text) { }
        public void SetSubOperationText(string text) { }
        public void ProgressStep() { }
        public void ProgressStepComplete() { }
    }

    public class TaskDialog_Enhanced : Window
    {
        public TaskDialog_Enhanced(string title, string header, string text, MessageBoxImage image, StringCollection options, StringCollection descriptions, bool canCancel) { }

        /// <summary>Stays -1 when the dialog is closed without picking an option.</summary>
        public int SelectedOption { get; private set; } = -1;

        /// <summary>The user picks the option; the dialog closes with it.</summary>
        public void Pick(int option)
        {
            SelectedOption = option;
            DialogResult = true;
        }
    }
}
