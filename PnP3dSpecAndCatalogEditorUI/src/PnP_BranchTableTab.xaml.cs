/*
 * Delegate type for handlers of a branch-table click event.
 */
using System;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    internal delegate void BranchTableClickedEventHandler(Object sender, BranchTableClickedEventArgs e);
}
