using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class CatalogProperties : UserControl
    {
        /// <summary>
        /// Whether the valve operator mapping button can be used (the current part has an actuator).
        /// </summary>
        public static readonly DependencyProperty ValveMappingButtonEnableProperty =
            DependencyProperty.Register("ValveMappingButtonEnable", typeof(bool), typeof(CatalogProperties), new PropertyMetadata(false));

        /// <summary>
        /// Whether the actuator height and width of the selected sizes are edited (null while the selection is mixed).
        /// </summary>
        public static readonly DependencyProperty ActuatorEnableProperty =
            DependencyProperty.Register("ActuatorEnable", typeof(bool?), typeof(CatalogProperties), new PropertyMetadata(false));

        /// <summary>
        /// Copies the block definition of a size (block blockName of the drawing blockDwgPath) into the family's
        /// drawing, under the size's part guid.
        /// </summary>
        private void CopyBlockDefination(string blockDwgPath, string blockName, Database familyDatabase, string partGuid)
        {
            using (Database blockDatabase = new Database(false, true))
            {
                blockDatabase.ReadDwgFile(blockDwgPath, FileOpenMode.OpenForReadAndAllShare, true, null);
                familyDatabase.Insert(blockName, partGuid, blockDatabase, true);
            }
        }
    }
}
