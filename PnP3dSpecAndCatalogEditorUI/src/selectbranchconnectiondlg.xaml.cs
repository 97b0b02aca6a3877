/*
 * Offers the branch-connection symbols that fit every header/branch size pair found among the
 * cells flagged as size-unavailable. When OK is pressed with a symbol selected, it asks the branch
 * table to apply that symbol to those cells. The candidate list is built on Loaded from the
 * parent's symbol names and descriptions, which are matched by index. OK starts disabled and is
 * enabled by the first selection.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
   /// <summary>
   /// Interaction logic for SelectBranchConnectionDlg.xaml
   /// </summary>
   public partial class SelectBranchConnectionDlg : Window
   {
      private BranchTable bt;
      private List<ControlTag> m_sizeUnavailableTagList;

      public SelectBranchConnectionDlg(BranchTable bt, List<ControlTag> sizeUnavailableTagList)
      {
         InitializeComponent();
         this.bt = bt;
         this.m_sizeUnavailableTagList = sizeUnavailableTagList;
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         this.Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
         // Kept off until branchConnectionsList_SelectionChanged sees a selection.
         okBtn.IsEnabled = false;
         initBranchConnectionsList();
      }

      private void initBranchConnectionsList()
      {
         SpecFileObject sfo = (bt.GetParent().CurrentSpecFile);
         // Without a current spec file, no fit can be checked, so the list stays empty and OK
         // stays disabled.
         if (sfo == null)
            return;
         StringCollection symNames = bt.GetParent().GetSymolNames();
         StringCollection symDescriptions = bt.GetParent().GetSymolDescriptions();
         List<SelectedBranchesDimension> selectedBranchesList = new List<SelectedBranchesDimension>();
         foreach (object value in this.m_sizeUnavailableTagList)
         {
            ControlTag tag = value as ControlTag;
            // Entries that are not ControlTag are skipped, so they add no size pair to the test.
            if (tag != null)
            {
               SelectedBranchesDimension selectDimension = new SelectedBranchesDimension(tag.Header, tag.Branch);
               selectedBranchesList.Add(selectDimension);
            }
         }
         // A symbol is listed only if every pair gives isSymbolFit true and isSymbolFit2 false.
         // For pairs (6,4) and (8,4), a symbol that fits 6x4 but not 8x4 breaks out at 8x4 and is
         // dropped. With no pairs, isSymbolFit stays false and no symbol is listed.
         for (int i = 0; i < symNames.Count; i++)
         {
            bool isSymbolFit = false;
            bool isSymbolFit2 = false;
            foreach (SelectedBranchesDimension selectDimension in selectedBranchesList)
            {
               isSymbolFit = BranchTableHelper.IsSymbolFitForBranchCell(sfo.PipePartSpecification, symNames[i], selectDimension.HeaderDiameter, selectDimension.BranchDiameter, false, out isSymbolFit2);
               if (!isSymbolFit || isSymbolFit2)
                  break;
            }
            if (isSymbolFit && !isSymbolFit2)
            {
               // The description is read at the same index as the name, so both collections must
               // share order and length.
               BranchFittingComboxItem item = new BranchFittingComboxItem(symNames[i], symDescriptions[i]);
               this.branchConnectionsList.Items.Add(item);
            }
         }
      }

      private void okBtn_Click(object sender, RoutedEventArgs e)
      {
         BranchFittingComboxItem selectedItem = branchConnectionsList.SelectedItem as BranchFittingComboxItem;
         List<TextBox> sizeUnavailableTextBoxList = new List<TextBox>();
         foreach (object value in this.m_sizeUnavailableTagList)
         {
            ControlTag tag = value as ControlTag;
            // Each tag's row and column index is mapped back to its cell TextBox; tags whose cell
            // has no control are left out.
            TextBox textBox = this.bt.GetControlByControlIndex(tag.RowIndex, tag.ColIndex);
            if (textBox != null)
               sizeUnavailableTextBoxList.Add(textBox);
         }
         // Without a selection, the window closes and nothing is applied.
         if (selectedItem != null)
            this.bt.ExcuteResolveUnavailableBranchCommmand(selectedItem.SymbolName, sizeUnavailableTextBoxList);
         this.Close();
      }

      private void cancelBtn_Click(object sender, RoutedEventArgs e)
      {
         this.Close();
      }

      private void helpBtn_Click(object sender, RoutedEventArgs e)
      {
         InvokeHelp();
      }

      private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
      {
         if (e.Key == System.Windows.Input.Key.F1)
            InvokeHelp();
      }
      private void InvokeHelp()
      {
         HelpHookup.InvokeHelp("SelectBranchConnectionDialog");
      }

      private void branchConnectionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // This handler enables OK but never disables it.
         if (branchConnectionsList.SelectedItems.Count >= 1)
            okBtn.IsEnabled = true;
      }
   }
}
