// The rest of the main window, for the tests: Window_SpecAndCatalogEditor.CatalogSync.cs (synchronize specs with catalogs)
// is compiled into the test assembly (see the project file) and needs the window's members that live in its other
// partial files (which need WPF) and the dialogs it opens. Here they are plain: the editors are empty, the dialogs are closed
// without a choice, the catalog look-ups the tests keep off the path (the spec's stored catalog reference is used)
// throw, and a catalog not open in the editor is opened from its file.
using System.Collections;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
    }
}

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using System;
    using System.Windows;

    public partial class Window_SpecAndCatalogEditor
    {
        private EditorFake m_SpecEditor = new EditorFake();
        private BranchTableEditor m_BranchTableEditor = new BranchTableEditor();
        private EditorFake m_CatalogEditor = new EditorFake();
        private SnCManager m_CatalogManager = new SnCManager();
        private SnCTabType m_ControlType = SnCTabType.eSpecEditor;

        private AppStringTableReader DisplayNamesReader
        {
            get { return null; }
        }

        /// <summary>The batch job's call for one spec.</summary>
        internal bool? SynchronizeWithoutPrompts(SpecFileObject SFO)
        {
            return SynchorizeSpecWithCatalogs(SFO, false, null);
        }

        private void FindDefaultCatalogPath(ref string DefaultCatalogPath, string CatalogName, string origversion)
        {
            throw new NotSupportedException("FindDefaultCatalogPath");
        }

        private bool IsFileReadOnly(string FileName)
        {
            throw new NotSupportedException("IsFileReadOnly");
        }

        public PipePartCatalog OpenCatalogCheckStatus(string catfile)
        {
            return PipePartCatalog.OpenCatalog(catfile);
        }
    }

    /// <summary>The spec and catalog editors: nothing open, nothing to print.</summary>
    internal class EditorFake
    {
        public ArrayList GetPrintElement(double Width, double Height) { return new ArrayList(); }
        public string CurrentOpenSpec() { return null; }
        public string CurrentOpenCatalog() { return null; }
        public void RefreshView() { }
    }

    public class SpecUpdateNotification : Window
    {
        public SpecUpdateNotification(ArrayList specRows) { }
        public bool? ShowDialog() { return false; }
    }

    public class SynchronizationCompleteDialog : Window
    {
        public SynchronizationCompleteDialog(StringCollection updated, StringCollection partiallyUpdated, StringCollection failed) { }
        public bool? ShowDialog() { return true; }
    }

    public class PrintPreview : Window
    {
        public PrintPreview(object document) { }
        public bool? ShowDialog() { return true; }
    }

    public class PageSetup : Window
    {
        public double LeftMargin { get; set; }
        public double TopMargin { get; set; }
        public double RightMargin { get; set; }
        public double BottomMargin { get; set; }
        public bool? ShowDialog() { return false; }
    }
}
