/*
 * Hosts a ComponentEditor in a window and connects two event managers. The constructor keeps the
 * passed SnCManager as the catalog manager and creates a second manager owned by this window. It
 * registers Component_Handler on that second manager before building the editor around it. Create
 * or cancel requests from the editor come back through the handler, which closes the window and,
 * on create, forwards the result to the catalog manager. Closing unregisters the handler and drops
 * the editor reference, and F1 and Escape are handled on key release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    // Derived class
    class ComponentEditorDlg : System.Windows.Window
    {
        public ComponentEditorDlg(ref SnCManager sncManager)
        {
            ShowInTaskbar = false;
            this.SnapsToDevicePixels = true;

            this.Icon = (ImageSource)HelperUtils.loadIcon(Autodesk.ZenlaTro.PnPAcExeBrandRes.Resourses.SEAppIco);

            this.Height = 620;
            this.Width = 850;
            // The minimum height equals the starting height of 620, so the window can only grow
            // vertically, while its width can shrink by 150, from 850 to 700.
            this.MinWidth = 700;
            this.MinHeight= 620;

            this.Title = Properties.Resources.IDS_CREATE_NEW_COMP_DLG_TITLE;

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;


            this.KeyUp += ComponentEditorDlg_KeyUp;
            this.Closed += ComponentEditorDlg_Closed;

            m_CatalogManager = sncManager;
            m_ComponentManager = new SpecAndCatalogManager(this)   ;
            // The handler is registered before the editor is constructed with this manager, so
            // every event the editor raises through it from the start reaches Component_Handler.
            m_ComponentManager.AddHandler(Component_Handler);
            m_compEditor = new ComponentEditor( ref m_ComponentManager );
            // AddChild makes the editor the window's single Content, so a second child cannot be
            // added.
            this.AddChild(m_compEditor);
        }

        void ComponentEditorDlg_Closed(object sender, EventArgs e)
        {
            // Unregistering stops the per-window manager from calling back into a closed window;
            // after this CompEditor returns null.
            m_ComponentManager.RemoveHandler(Component_Handler);
            m_compEditor = null;
        }

        /// <summary>
        /// Reacts only to eShowCreateEdit events whose data is an ObjectData; "CreateEdit" closes the
        /// dialog and hands the object on to the catalog manager as a PartFamilyCreatedOrModified event,
        /// "CancelEdit" just closes.
        /// </summary>
        public void Component_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            RootEventArgsData data = e.Data;
            if (e.EventType == SnCEventType.eShowCreateEdit)
            {
                ObjectData objData = data as ObjectData;
                if (objData != null)
                {
                    if (objData.US == "CreateEdit")
                    {
                        // Close runs before the outward event, so whatever handles PartFamilyCreatedOrModified no
                        // longer sees this dialog open.
                        Close();
                        // The object is repackaged under the key "PartFamilyIdCreateEdit" with the
                        // same O value before it is sent outward.
                        ObjectData newObjData = new ObjectData("PartFamilyIdCreateEdit", objData.O);
                        m_CatalogManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.PartFamilyCreatedOrModified, newObjData));
                    }
                    else if (objData.US == "CancelEdit")
                    {
                        Close();
                    }
                }
            }
        }

        void ComponentEditorDlg_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                InvokeHelp();
            }
            else if (e.Key == Key.Escape)
            {
                // The dialog is marked as cancelled before closing, so a caller waiting on the
                // dialog result sees false.
                this.DialogResult = false;
                Close();
            }
        }

        private void InvokeHelp()
        {
            string HelphookupId = string.Empty;
            // The ref string is replaced only when the editor reports a help id; otherwise the
            // fixed fallback id below is used.
            bool isHookupIdFound = m_compEditor.GetHelpHookupId(ref HelphookupId);
            if (!isHookupIdFound)
            {
                HelphookupId = "AddComponentPlant3DParametricGraphics";
            }
            HelpHookup.InvokeHelp(HelphookupId);
        }


        public ComponentEditor CompEditor
        {
            get { return m_compEditor; }
        }

        #region Member Data
        private ComponentEditor m_compEditor;
        /// <summary>
        /// m_CatalogManager is the caller's manager and is only raised on, whereas
        /// m_ComponentManager belongs to this window and is shared with the editor by reference.
        /// </summary>
        private SnCManager m_CatalogManager;
        private SnCManager m_ComponentManager;
        #endregion
    }
}
