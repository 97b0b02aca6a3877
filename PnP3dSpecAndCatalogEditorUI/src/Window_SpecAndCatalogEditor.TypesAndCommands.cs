/*
 * Holds the main editor window's delegate and status types, a shared routed command, and two click
 * handlers that each open a modal dialog. The handlers build the dialog, set its owner, and then
 * show it with ShowDialog. In the content folder handler, a configuration check decides whether
 * the dialog opens at all.
 */
using Autodesk.ZenlaTro.PnP3dContentMigration;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    ///<summary>
    /// This class and its methods are responsible for all the opertaions performed by the Spec and Catalog Editor which is the main window
    ///</summary>
    public partial class Window_SpecAndCatalogEditor : Window
    {
        #region Constants, Statics and Instance Variables
        public delegate void DeleLoadFile(string str);

        private enum FileLoadStatus
        {
            eSuccess = 0,
            eFileAlreadyOpen = 1,
            eFileNotFound = 2,
            eWrongContentType = 3,
            eOlderVersion = 4
        }
        private enum FileSaveStatus
        {
            eSave = 0,
            eNoSave = 1,
            eCancel = 2
        }

        public static RoutedCommand UseAsBranchCmd = new RoutedCommand();
        #endregion
        #region Window_SpecAndCatalogEditor_Members

        #region Button methods
        private void ModifySharedContentFolder_Click(object sender, RoutedEventArgs e)
        {
            // All three constructor arguments are null, and the dialog is owned by this window's
            // owner rather than by the editor itself.
            Autodesk.ZenlaTro.PnP3dCustomControlLibrary.ModifySharedContentFolder modifyPlantPartContentFolderWindow = new Autodesk.ZenlaTro.PnP3dCustomControlLibrary.ModifySharedContentFolder(null, null, null);
            modifyPlantPartContentFolderWindow.Owner = this.Owner;

            // If the check returns true, the dialog opens modally; otherwise, the window shows its
            // no-access message instead.
            if (PnP3dContentMgd.PnP3dContentConfig.isLocalPlantContentFolderKeyRW())
                modifyPlantPartContentFolderWindow.ShowDialog();
            else
                modifyPlantPartContentFolderWindow.ShowNoAccessMessage();
        }
        #endregion

        private void EditValveOperators_Click(object sender, RoutedEventArgs e)
        {
            var specSheet = GetCurrentSpecFileObject();
            // The current spec file object goes to the mapping window, which is owned by this
            // editor and blocks it until closed.
            ModifyValveOperatorMappingWindow editValveOperatorToActuatorMapping = new ModifyValveOperatorMappingWindow(specSheet);
            editValveOperatorToActuatorMapping.Owner = this;
            editValveOperatorToActuatorMapping.ShowDialog();
        }
        #endregion
    }
}
