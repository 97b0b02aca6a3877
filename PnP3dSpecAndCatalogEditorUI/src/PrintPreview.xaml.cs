/*
 * Shows an XPS document for print preview: after the XAML is built, the document's fixed document
 * sequence is named for the print job and handed to the window's viewer.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for PrintPreview.xaml
    /// </summary>
    public partial class PrintPreview : Window
    {
        public PrintPreview(XpsDocument xpsDocument)
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates the viewer it fills.
            ExtraInitializeComponent(xpsDocument);
        }

        private void ExtraInitializeComponent(XpsDocument xpsDocument)
        {
            FixedDocumentSequence fd = xpsDocument.GetFixedDocumentSequence();
            fd.Name = "SpecCatalogEditor_PrintJob";
            IDocumentPaginatorSource idpSource = fd;
            if (idpSource == null)
            {
                return;
            }
            this.Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
            PrintPreviewDocumentViewer.Document = idpSource;
        }
    }
}
