/*
 * Lists the blocks described in the XML file next to a drawing, keeping only those whose port
 * count equals the requested number. It previews the selected block's image and exposes the
 * selection as a BlockInfo after OK. The list is filled once in the constructor. Each list item
 * owns a GDI+ bitmap loaded from disk. On a selection change, that bitmap is turned into a WPF
 * image through a GDI handle, which is then freed. The bitmaps are disposed when the window
 * closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using SELib = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
   /// <summary>
   /// Interaction logic for SelectBlockDefinitionWindow.xaml
   /// </summary>
   public partial class SelectBlockDefinitionWindow : Window
   {
      /// <summary>
      /// Frees the GDI bitmap handle that Bitmap.GetHbitmap creates. Without this, every selection
      /// change would leave one GDI object behind.
      /// </summary>
      [DllImport("gdi32.dll")]
      public static extern bool DeleteObject(IntPtr handle);

      public SelectBlockDefinitionWindow(string dwgFilePath, int portNumber)
      {
         InitializeComponent();

         // Both fields must be set before ExternalInitialize, which reads them to find and filter
         // the blocks.
         this.dwgFilePath = dwgFilePath;
         this.portNubmer  = portNumber;

         this.ExternalInitialize();
      }

      private string dwgFilePath;
      private int portNubmer;

      private void ExternalInitialize()
      {
         this.blockListBox.Items.Clear();
         string dir = System.IO.Path.GetDirectoryName(dwgFilePath);
         // The XML path is the whole drawing path plus ".xml", so C:\lib\valves.dwg pairs with
         // C:\lib\valves.dwg.xml. If that file is absent, the list stays empty, no status text is
         // set, and OK is left untouched.
         string blklibxmlFile = dwgFilePath + ".xml";
         if (File.Exists(blklibxmlFile))
         {
            BlockInfoCollection blockInfoCol = BlockInfoCollection.FromXml(blklibxmlFile);
            // A null collection from FromXml also leaves the dialog empty without any message.
            if (null == blockInfoCol)
               return;

            for (int i = 0; i < blockInfoCol.Count; i++)
            {
               BlockDescription descr = blockInfoCol[i];

               // Exact match only: with portNumber 3, a block with portCnt 3 is kept and one with
               // portCnt 2 is skipped.
               if (descr.portCnt != portNubmer)
                  continue;

               string blockName = descr.name;
               // Image names are resolved against the drawing's folder. The path is stored even
               // when no file exists there, in which case the item's bitmap stays null.
               string imageFile = dir + "\\" + descr.imageName;
               System.Drawing.Bitmap img = null;
               if (File.Exists(imageFile))
               {
                  // This bitmap is owned by the list item and released in OnClosing.
                  img = new System.Drawing.Bitmap(imageFile);
               }
               BlockListItem item = new BlockListItem(blockName, img, imageFile);
               item.PortNumber = descr.portCnt;
               this.blockListBox.Items.Add(item);
            }

            if (this.blockListBox.Items.Count > 0)
            {
               this.BlockInfoInDWG.Text = string.Format(SELib.Properties.Resources.IDS_SBDW_HAVE_BLOCKS, this.portNubmer);
               // Preselecting the first match means BlockInfo returns a value even if the user
               // just presses OK.
               this.blockListBox.SelectedIndex = 0;
               return;
            }

            // No block matched the port count, so the text says so and OK is disabled, since there
            // is nothing to return.
            this.BlockInfoInDWG.Text = string.Format(SELib.Properties.Resources.IDS_SBDW_DONOT_HAVE_BLOCKS, this.portNubmer);
            this.OKButton.IsEnabled = false;
         }
      }

      private void ReadDWG()
      {
      }

      private void OK_Click(object sender, RoutedEventArgs e)
      {
         this.DialogResult = true;
      }

      private void Cancel_Click(object sender, RoutedEventArgs e)
      {
         this.DialogResult = false;
      }

      /// <summary>
      /// Builds a new BlockInfo from the selected item on each read, pairing it with the
      /// constructor's drawing path. It returns null when nothing is selected.
      /// </summary>
      public BlockInfo BlockInfo
      {
         get
         {
            if (this.blockListBox.SelectedItem == null)
               return null;
            return new BlockInfo() { DWGPath = this.dwgFilePath, BlockName = (this.blockListBox.SelectedItem as BlockListItem).Name, PreviewImagePath = (this.blockListBox.SelectedItem as BlockListItem).ImagePath, PortNumber = (this.blockListBox.SelectedItem as BlockListItem).PortNumber };
         }
      }

      /// <summary>
      /// With no selected item, the handler returns early and keeps the previous preview. An item
      /// without a bitmap clears the preview instead.
      /// </summary>
      public void SelectionChangedEventHandlerFunc(object sender, SelectionChangedEventArgs e)
      {
         BlockListItem selectedItem = (sender as System.Windows.Controls.ListBox).SelectedItem as BlockListItem;
         if (selectedItem == null)
            return;

         System.Drawing.Bitmap tempBmp = selectedItem.Image;
         if (null != tempBmp)
         {
            // GetHbitmap allocates a new GDI handle on every call; the finally block deletes it
            // even if the conversion throws.
            IntPtr tempHBitmap = tempBmp.GetHbitmap();
            try
            {
               BitmapSource showBmp = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(tempHBitmap, System.IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
               this.PreviewImg.Source = showBmp;
            }
            finally
            {
               DeleteObject(tempHBitmap);
            }
         }
         else
            this.PreviewImg.Source = null;
      }

      #region Help

      private void InvokeHelp()
      {
         HelpHookup.InvokeHelp("SelectBlockDefinitionDialog");
      }

      private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
      {
         if (e.Key == System.Windows.Input.Key.F1)
            InvokeHelp();
      }

      private void HelpButton_Click(object sender, RoutedEventArgs e)
      {
         InvokeHelp();
      }

      #endregion

      /// <summary>
      /// Disposes each item's bitmap when the window closes; items whose image failed to load hold
      /// null and are skipped.
      /// </summary>
      private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         foreach (SELib.BlockListItem item in this.blockListBox.Items)
         {
            if (null != item.Image)
               item.Image.Dispose();
         }
      }
   }

   /// <summary>
   /// One block entry in the list. The ListBox shows it through ToString, which gives the block
   /// name.
   /// </summary>
   class BlockListItem
   {
      private string m_blockName = null;
      private System.Drawing.Bitmap m_bmpImage = null;
      private string m_imagePath = null;
      /// <summary>
      /// Stays 0 until ExternalInitialize copies the block's portCnt in after construction.
      /// </summary>
      private int m_portNumber = 0;

      public BlockListItem(string name, System.Drawing.Bitmap bmp, string imagePath)
      {
         m_blockName = name;
         m_bmpImage = bmp;
         m_imagePath = imagePath;
      }

      public string Name
      {
         get { return m_blockName; }
         set { m_blockName = value; }
      }

      public System.Drawing.Bitmap Image
      {
         get { return m_bmpImage; }
         set { m_bmpImage = value; }
      }
      public string ImagePath
      {
         get { return m_imagePath; }
         set { m_imagePath = value; }
      }

      public int PortNumber
      {
         get { return m_portNumber; }
         set { m_portNumber = value; }
      }

      public override string ToString()
      {
         if (m_blockName != null)
            return m_blockName;
         return null;
      }
   }
}
