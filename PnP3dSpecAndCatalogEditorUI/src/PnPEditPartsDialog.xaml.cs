/*
 * Identifies the component, port or size-parameter grid; eInvalid (-1) marks none of them.
 */
using System.Windows;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    internal enum GridType
    {
        eInvalid = -1,
        eComponentRegularPropertyGrid = 0,
        eComponentSizePropertyGrid = 1,
        ePortRegularPropertyGrid = 2,
        ePortGraphicPropertyGrid = 3,
        eSizeParameterGrid = 4,
    }
}
