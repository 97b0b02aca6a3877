/*
 * Hosts a spec sheet editor and a catalog part group selection in two grid rows, and hands both
 * the same SnCManager by reference. Catalog loading, removal and the current catalog name go to
 * the catalog selection; every other public method forwards to the spec sheet editor. The
 * constructor runs InitializeComponent before ExtraInitializeComponent because the latter fills
 * SpecSheetBorder and CatalogPartBorder, which exist only after the XAML loads. A handler
 * registered on the manager collapses or restores either row when a chevron event arrives.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;


using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class SpecEditor : UserControl
    {
        /// <summary>
        /// Shared with both child editors. The handler added to it in ExtraInitializeComponent is
        /// how chevron events reach this control.
        /// </summary>
        SnCManager m_SnCManager = null;
        SpecSheetEditor m_SpecSheetEditor = null;
        CatalogPartGroupSelection m_CatalogPartSelection = null;

        public SpecEditor(ref SnCManager sncManager)
        {
            InitializeComponent();
            ExtraInitializeComponent(ref sncManager);
        }

        /// <summary>
        /// Each child gets the same manager by reference, so all three work against one instance.
        /// </summary>
        public void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;

            m_SpecSheetEditor = new SpecSheetEditor(ref sncManager);
            m_CatalogPartSelection = new CatalogPartGroupSelection(ref sncManager);

            SpecSheetBorder.Child = m_SpecSheetEditor;

            CatalogPartBorder.Child = m_CatalogPartSelection;

            m_SnCManager.AddHandler(SpecEditor_Handler);
        }

        public void SetSpec(ref SpecFileObject SpecObject)
        {
            m_SpecSheetEditor.SetSpec(ref SpecObject);
        }

        public void SetCatalog(CatalogFileObject CatalogObject)
        {
            m_CatalogPartSelection.SetCatalog(CatalogObject);
        }

        public string CurrentOpenSpec()
        {
            return m_SpecSheetEditor.CurrentOpenSpec();
        }

        public string CurrentOpenCatalog()
        {
            return m_CatalogPartSelection.CurrentOpenCatalog();
        }

        public void RemoveSpec(string SpecPath)
        {
            m_SpecSheetEditor.RemoveSpec(SpecPath);
        }

        public void RemoveCatalog(string CatalogPath)
        {
            m_CatalogPartSelection.RemoveCatalog(CatalogPath);
        }

        public void Undo()
        {
            m_SpecSheetEditor.Undo();
        }

        public bool CanUndo()
        {
            return m_SpecSheetEditor.CanUndo();
        }

        public void Redo()
        {
            m_SpecSheetEditor.Redo();
        }

        public bool CanRedo()
        {
            return m_SpecSheetEditor.CanRedo();
        }

        public bool CanUseAsBranch()
        {
            return m_SpecSheetEditor.CanUseAsBranch();
        }

        public void UseAsBranch()
        {
            m_SpecSheetEditor.UseAsBranch();
        }

        public bool CanCopy()
        {
            return m_SpecSheetEditor.CanCopy();
        }

        public bool CanPaste()
        {
            return m_SpecSheetEditor.CanPaste();
        }

        public void PerformCopy()
        {
            m_SpecSheetEditor.PerformCopy();
        }

        public void PerformPaste(Window_SpecAndCatalogEditor editor)
        {
            m_SpecSheetEditor.PerformPaste(editor);
        }

        public void RefreshView()
        {
            m_SpecSheetEditor.RefreshSpecSheetListView();
        }

        public void SaveSettings()
        {
            m_SpecSheetEditor.SaveSettings();
        }

        public ArrayList GetPrintElement(double Width, double Height)
        {
            return m_SpecSheetEditor.GetPrintElement(Width, Height);
        }

        public PnP3dSpecSheetExportSource GetSpecSheetExportElement()
        {
            return m_SpecSheetEditor.GetSpecSheetExportElement();
        }

        public PnP3dSpecDataExportSource GetSpecDataExportElement()
        {
            return m_SpecSheetEditor.GetSpecDataExportElement();
        }

        /// <summary>
        /// Data is dynamic, so Data.Minimize is bound at run time; a payload without a Minimize
        /// member throws a RuntimeBinderException here. Event types other than the two chevrons are
        /// ignored.
        /// </summary>
        void SpecEditor_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            dynamic Data = e.Data;
            SnCEventType EventType = e.EventType;

            switch (EventType)
            {
                // The catalog's bottom chevron passes bTop true, so it acts on the spec sheet row
                // above it.
                case SnCEventType.CatalogBottomChevron:
                    {
                        bool bMinimize = Data.Minimize;

                        bool bTopMinimize = true;
                        HandleChevronClick(bTopMinimize, bMinimize);
                    }
                    break;
                // The spec's top chevron passes bTop false, so it acts on the catalog row below
                // it.
                case SnCEventType.SpecTopChevron:
                    {
                        bool bMinimize = Data.Minimize;

                        bool bTopMinimize = false;
                        HandleChevronClick(bTopMinimize, bMinimize);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The four branches cover every combination of the two flags. Minimizing sets MinHeight to
        /// 0 before switching the row to Auto, because a row with MinHeight 150 cannot shrink below
        /// 150 even when its content is smaller. Restoring sets both rows to 1*, so the space is
        /// split evenly again even after the splitter had moved. For example, bTop false with
        /// bMinimize true collapses the catalog row to its content height and disables the
        /// splitter.
        /// </summary>
        void HandleChevronClick(bool bTop, bool bMinimize)
        {
            if (bTop && bMinimize)
            {
                SpecEditorGridSplitter.IsEnabled = false;
                SpecSheetRow.MinHeight = 0;
                SpecSheetRow.Height = new GridLength(1, GridUnitType.Auto);
            }
            else if (bTop && !bMinimize)
            {
                SpecEditorGridSplitter.IsEnabled = true;
                SpecSheetRow.MinHeight = 150;
                SpecSheetRow.Height = new GridLength(1, GridUnitType.Star);
                CatalogPartRow.Height = new GridLength(1, GridUnitType.Star);
            }
            else if (!bTop && bMinimize)
            {
                SpecEditorGridSplitter.IsEnabled = false;
                CatalogPartRow.MinHeight = 0;
                CatalogPartRow.Height = new GridLength(1, GridUnitType.Auto);
            }
            else if (!bTop && !bMinimize)
            {
                SpecEditorGridSplitter.IsEnabled = true;
                CatalogPartRow.MinHeight = 200;
                SpecSheetRow.Height = new GridLength(1, GridUnitType.Star);
                CatalogPartRow.Height = new GridLength(1, GridUnitType.Star);
            }
        }
    }
}
