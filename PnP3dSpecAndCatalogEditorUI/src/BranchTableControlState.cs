/*
 * Holds branch table UI state (the selected branch fitting combo item and the zoom slider value)
 * in one shared instance, created with the class and reached through getInstance or the static
 * SetZoomSliderValue.
 */
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    class BranchTableControlState //singleton
    {
        static BranchTableControlState m_self = new BranchTableControlState();
        BranchTableControlState()
        {
        }

        public BranchFittingComboxItem SelectedFittingComboItem
        {
            get;
            set;
        }

        public double ZoomSliderlBarValue
        {
            get;
            set;
        }

        /// <summary>
        /// Resets both values to their defaults: no selected item and a zoom of zero.
        /// </summary>
        public void Clear()
        {
            SelectedFittingComboItem = null;
            ZoomSliderlBarValue = 0;
        }

        public static void SetZoomSliderValue(double val)
        {
            m_self.ZoomSliderlBarValue = val;
        }

        //get instance
        public static BranchTableControlState getInstance()
        {
            return m_self;
        }
    }
}
