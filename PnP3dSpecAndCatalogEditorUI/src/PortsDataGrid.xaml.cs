/*
 * Reaction to a port property change: none, cancel, modify or revert.
 */
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    internal enum PortPropertyReaction
    {
        eNone = 0,
        eCancel = 1,
        eModify = 2,
        eRevertModify = 3,
    }
}
