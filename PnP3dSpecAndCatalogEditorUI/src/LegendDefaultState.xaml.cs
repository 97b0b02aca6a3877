/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent; it has no state, properties or handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for LegendDefaultState.xaml
    /// </summary> 
    public partial class LegendDefaultState : UserControl
    {
        #region Constructor(s)
        public LegendDefaultState()
        {
            InitializeComponent();
        }
        #endregion Constructor(s)
    }
}
