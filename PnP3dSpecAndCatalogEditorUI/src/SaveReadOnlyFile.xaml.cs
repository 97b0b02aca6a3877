/*
 * Shows a prompt for a read-only file, offering "save as new file" or cancel through two clickable
 * text lines, and records the choice in ReturnStatus before closing. The save-as text is built
 * from the file name alone. Callers read ReturnStatus after the window closes. Since the field
 * starts as eCancel, closing the window any other way also reads as cancel.
 */
using System.Windows;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System.IO;
using System.Windows.Media;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
   public partial class SaveReadOnlyFile : Window
   {
      /// <summary>
      /// Tells the caller which option closed the window.
      /// </summary>
      public enum SaveReadOnlyFileReturnStatus : int
      {
         eSaveAs,
         eCancel
      }

      private string m_FilePath = string.Empty;
      private SaveReadOnlyFileReturnStatus m_ReturnStatus = SaveReadOnlyFileReturnStatus.eCancel;
      public SaveReadOnlyFileReturnStatus ReturnStatus
      {
         get { return m_ReturnStatus; }
      }
      public SaveReadOnlyFile(string FilePath)
      {
         InitializeComponent();
         this.ExtraInitializeComponent(FilePath);
      }

      private void ExtraInitializeComponent(string FilePath)
      {
         this.Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
         m_FilePath = FilePath;
         ExclamationImage.Source = HelperUtils.loadIcon(Properties.Resources.Exclamation);
         BulletImage1.Source = HelperUtils.loadIcon(Properties.Resources.Bullet);
         BulletImage2.Source = HelperUtils.loadIcon(Properties.Resources.Bullet);
         string fileName = Path.GetFileName(FilePath);
         string strSaveAsText = string.Format(Properties.Resources.IDS_FRMT_SAVEREADONLY, fileName);
         SaveAsNewFileOption.Text = strSaveAsText;
      }
      private void SaveAsNewFileOption_Click(object sender, RoutedEventArgs e)
      {
         m_ReturnStatus = SaveReadOnlyFileReturnStatus.eSaveAs;
         this.Close();
      }

      private void CancelOption_Click(object sender, RoutedEventArgs e)
      {
         m_ReturnStatus = SaveReadOnlyFileReturnStatus.eCancel;
         this.Close();
      }

      /// <summary>
      /// Hover highlight for the TextBlocks used as links; the as-cast makes the handler ignore any
      /// other kind of sender.
      /// </summary>
      private void Link_MouseEnter(object sender, RoutedEventArgs e)
      {
         System.Windows.Controls.TextBlock txtBlock = (sender as System.Windows.Controls.TextBlock);
         if (txtBlock == null) return;
         txtBlock.Foreground = Brushes.Orange;
      }

      /// <summary>
      /// Resets to Black on leave rather than to whatever foreground the block had before.
      /// </summary>
      private void Link_MouseLeave(object sender, RoutedEventArgs e)
      {
          System.Windows.Controls.TextBlock txtBlock = (sender as System.Windows.Controls.TextBlock);
         if (txtBlock == null) return;
         txtBlock.Foreground = Brushes.Black;
      }
   }
}
