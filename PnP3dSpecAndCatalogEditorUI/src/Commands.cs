/*
 * Declares one routed UI command for checking catalog updates; the static constructor builds it
 * once with a Ctrl+K key gesture, and a read-only static property exposes it so that windows can
 * bind to it.
 */
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System.Windows.Input;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class Commands
    {
        static RoutedUICommand checkForCatalogUpdateCmd;

        static Commands()
        {
            InputGestureCollection checkForCatalogUpdatesInputs = new InputGestureCollection();
            KeyGesture ctrlkGesture = new KeyGesture(Key.K, ModifierKeys.Control, "Ctrl+K");
            checkForCatalogUpdatesInputs.Add(ctrlkGesture);
            // The display text comes from HelperUtils.UpdateCheckCommandName, and the owner type
            // is Commands.
            checkForCatalogUpdateCmd = new RoutedUICommand(HelperUtils.UpdateCheckCommandName, "checkForCatalogUpdate", typeof(Commands), checkForCatalogUpdatesInputs);
        }
        public static RoutedUICommand CheckForCatalogUpdateCmd
        {
            get { return checkForCatalogUpdateCmd; }
        }
    }
}
