/*
 * A window that shows a part's size image, closes from its button, and removes the minimize and
 * maximize buttons from its native title bar once loaded.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Resources;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for PreviewImageDialog.xaml
    /// </summary>
    public partial class PreviewImageDialog : Window
    {   
        public PreviewImageDialog()
        {
            InitializeComponent();
            ExtraInitializeComponent();
        }

        /// <summary>
        /// The window icon comes from the shared brand resources.
        /// </summary>
        private void ExtraInitializeComponent()
        {
            this.Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
        }

        /// <summary>
        /// Write-only; a null bitmap clears the image instead of being converted.
        /// </summary>
        public Bitmap PreviewSizeImage
        {
            set
            {
                if (value == null)
                {
                    this.CatalogPartSizeImage.Source = null;
                    return;
                }

                this.CatalogPartSizeImage.Source = HelperUtils.loadBitmap(value);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hwnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hMenu, int nIndex, int dwNewLong);

        /// <summary>
        /// Reads the native window style through user32, clears the WS_MAXIMIZEBOX and
        /// WS_MINIMIZEBOX bits and writes the style back, with GWL_STYLE selecting the style word;
        /// this needs a real window handle, which exists once the loaded event fires.
        /// </summary>
        private void PreviewImageDialog_Load(object sender, RoutedEventArgs e)
        {
            int GWL_STYLE = -16;
            long WS_MAXIMIZEBOX = 0x10000;
            long WS_MINIMIZEBOX = 0x20000;

            var hwnd = new WindowInteropHelper(this).Handle;

            long value = GetWindowLong(hwnd, GWL_STYLE);
            //remove max and min buttons
            value = value & ~WS_MAXIMIZEBOX;
            value = value & ~WS_MINIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, (int)value);
        }
    }
}
