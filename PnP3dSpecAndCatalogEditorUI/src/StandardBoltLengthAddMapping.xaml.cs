/*
 * Collects a new bolt standard name, a length unit and one or more bolt-size length ranges, then
 * hands them back to the owning StandardBoltLengthEditMapping dialog through public fields. The
 * name text box, unit combo box and grid each call SwitchEnableState as they change. That call
 * enables the grid once a name and unit are set, and enables Apply once a grid row is complete.
 * Apply compares the name and unit with the owner's m_stdBoltDef and may ask through a task dialog
 * whether to rename or add anyway. When it goes ahead, it copies the complete rows into
 * m_addedSizes, totals m_addCount and closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// This dialog support add a range (below/greater than existing size) of bolt length into the standard
    public partial class StandardBoltLengthAddMapping : Window
    {
        /// <summary>
        /// Filled by Apply with the grid rows that have a bolt size and non-zero from, to and
        /// increment; stays null until Apply gets past the duplicate check.
        /// </summary>
        public List<StandardBoltLengthEditMapping.ClBoltStandardAdd> m_addedSizes;       // Added bolt length and length range
        /// <summary>
        /// Set true by Apply once a complete row is collected and set false by Cancel, so the
        /// caller can tell whether anything was added.
        /// </summary>
        public bool m_rangeAdded;
        /// <summary>
        /// Running total of length steps over the collected rows; Apply adds to it and this class
        /// does not reset it.
        /// </summary>
        public int m_addCount;

        /// <summary>
        /// Selected index into m_unitDef; -1 means no unit is chosen, which keeps Apply disabled.
        /// </summary>
        private int m_cbUnitIdx = -1;                 // Combo Box - Bolt Length Unit
        /// <summary>
        /// Display texts in combo box order, so the selected combo index can be used directly as an
        /// index into this array.
        /// </summary>
        private string[] m_unitDef = { Properties.Resources.IDS_UNIT_IMPERIAL, Properties.Resources.IDS_UNIT_METRIC };

        /// <summary>
        /// Owning dialog, read by Apply for the existing definitions and the unit's long
        /// description.
        /// </summary>
        StandardBoltLengthEditMapping m_Owner;

        /// <summary>
        /// Holds "mm" or "in" once a unit is chosen; compared against LengthUnit of existing
        /// definitions.
        /// </summary>
        public string m_boltStdUnit = string.Empty;
        /// <summary>
        /// Name typed in the text box, or empty while the box is blank or shows the placeholder
        /// prompt.
        /// </summary>
        public string m_boltStdName = string.Empty;
        //-----------------------------------------------------------
        // Main - Constructor
        public StandardBoltLengthAddMapping(StandardBoltLengthEditMapping caller)
        {
            InitializeComponent();
            m_Owner = caller;           // Caller
            // Runs after InitializeComponent because it sets up controls created there.
            ExtraInitializeComponent();
        }
        private void ExtraInitializeComponent()
        {
            Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
            cbUnit_Initialize();        // Combo Box - Bolt Length Unit
            dgBoltLengthIncl_Initialize();
            btApply.IsEnabled = false;  // Initially disabled
            dgBoltLengthIncl.IsEnabled = false;
            tbBoltCompatibleStd_CheckEditState(true);
        }
        /// Initialize control - Combo Box - Bolt Length Unit
        private void cbUnit_Initialize()
        {
            // Each unit text gets its own ListBoxItem in array order, keeping combo index and
            // array index the same.
            foreach (string sUnit in m_unitDef)
            {
                ListBoxItem lbItem = new ListBoxItem();
                lbItem.Content = sUnit;
                cbUnit.Items.Add(lbItem);
            }
        }
        /// Initialize control - Data Grid - Bolt Length Included
        private void dgBoltLengthIncl_Initialize()
        {
            // The grid starts bound to an empty list; rows the user adds are read back later
            // through Items.
            dgBoltLengthIncl.ItemsSource = LoadCollectionData();
        }
        /// Load data for the datagrid
        private List<StandardBoltLengthEditMapping.ClBoltStandardAdd> LoadCollectionData()
        {
            List<StandardBoltLengthEditMapping.ClBoltStandardAdd> clBoltAllSizeDef;
            clBoltAllSizeDef = new List<StandardBoltLengthEditMapping.ClBoltStandardAdd>();
            return clBoltAllSizeDef;
        }
        #region Control Event Handling
        /// Button Apply
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // With these defaults, a name/unit pair with no duplicate has its rows collected and
            // the dialog closes.
            bool bContinueProcess = true;
            bool bShowDlgAgain = true;
            bool bDupStdDefFound = false;
            // If duplicated found, ask for modify or display addition
            foreach (var stdDef in m_Owner.m_stdBoltDef)
            {
                // A duplicate needs both name and unit to match; the same name in the other unit
                // does not count.
                if (m_boltStdName.Equals(stdDef.BoltCompatibleStd) &&
                    m_boltStdUnit.Equals(stdDef.LengthUnit))
                {
                    bDupStdDefFound = true;
                    break;
                }
            }
            if (bDupStdDefFound)
            {
                string sUnit = m_Owner.lbBoltMappingStd_getUnitLongDesc(m_boltStdName, m_boltStdUnit);
                StringCollection sColOption = new StringCollection();
                // Option order matters: index 0 is the rename choice and index 1 the add-anyway
                // choice, matching the SelectedOption checks below.
                sColOption.Add("*" + Properties.Resources.IDS_SBLAM_TASKDIALOG_OPT1);
                sColOption.Add(string.Format(Properties.Resources.IDS_SBLAM_TASKDIALOG_OPT2, sUnit));
                StringCollection sColOptionHelp = new StringCollection();
                // Null keeps the help list aligned with the options, leaving the first option
                // without help text.
                sColOptionHelp.Add(null);
                sColOptionHelp.Add(Properties.Resources.IDS_SBLAM_TASKDIALOG_OPT2_HLP);
                TaskDialog_Enhanced taskDlg = new TaskDialog_Enhanced(
                                                    Properties.Resources.IDS_SBLAM_TASKDIALOG_TITLE,
                                                    Properties.Resources.IDS_SBLAM_TASKDIALOG_HEADER,
                                                    string.Empty,
                                                    MessageBoxImage.Warning, sColOption, sColOptionHelp, true);
                taskDlg.Owner = this;
                bool? retVal = taskDlg.ShowDialog();
                // Cancelling the task dialog leaves this dialog open with nothing collected, since
                // neither closing nor refocusing runs at the end.
                if (retVal == false)       // Cancelled
                {
                    bContinueProcess = false;
                    bShowDlgAgain = true;
                }
                else if (taskDlg.SelectedOption == 0)  // Modify*
                {
                    // For the rename choice, nothing is collected and focus returns to the name
                    // box with its text selected.
                    bContinueProcess = false;
                    bShowDlgAgain = false;
                }
                else if (taskDlg.SelectedOption == 1)  // Add (As different Standard Name/Unit)
                {
                    bContinueProcess = true;
                    bShowDlgAgain = true;
                }
            }
            if (bContinueProcess)
            {
                m_addedSizes = new List<StandardBoltLengthEditMapping.ClBoltStandardAdd>();
                // Rows are read from Items rather than the bound list, so the placeholder row for
                // new entries must be skipped.
                for (int i = 0; i < dgBoltLengthIncl.Items.Count; i++)
                {
                    var item = dgBoltLengthIncl.Items.GetItemAt(i);
                    if (!item.Equals(CollectionView.NewItemPlaceholder))      // Skip if it's "NewItemPlaceholder"
                    {
                        StandardBoltLengthEditMapping.ClBoltStandardAdd stdBoltAddItem = (StandardBoltLengthEditMapping.ClBoltStandardAdd)item;
                        // Incomplete rows are passed over without any message.
                        if (!String.IsNullOrEmpty(stdBoltAddItem.BoltSize) &&
                            (stdBoltAddItem.LengthFrom != 0.0 && stdBoltAddItem.LengthTo != 0.0 && stdBoltAddItem.Increment != 0.0))
                        {
                            m_addedSizes.Add(stdBoltAddItem);
                            // Counts whole increments between the bounds, dropping any remainder;
                            // for example, from 10 to 45 by 5 gives (45 - 10) / 5 = 7.
                            m_addCount += (int)((stdBoltAddItem.LengthTo - stdBoltAddItem.LengthFrom) / stdBoltAddItem.Increment);
                            m_rangeAdded = true;
                        }
                    }
                }
            }
            // Closes only when processing went ahead; the rename choice refocuses the name box
            // instead.
            if (bShowDlgAgain && bContinueProcess)
            {
                this.Close();
            }
            else if (!bShowDlgAgain && !bContinueProcess)
            {
                tbBoltCompatibleStd.Focus();
                tbBoltCompatibleStd.SelectAll();
            }
        }
        /// Button Cancel
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Clears the flag so the caller sees nothing as added.
            m_rangeAdded = false;
        }
        /// Button Help
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }
        /// Help Short-cut Handling
        private void StandardBoltLengthAddMappingDialog_KeyUp(object sender, KeyEventArgs e)
        {
            // F1 opens the same help topic as the Help button.
            if (e.Key == Key.F1)
                InvokeHelp();
        }
        /// Call Help Hookup
        private void InvokeHelp()
        {
            HelpHookup.InvokeHelp("StandardBoltLengthMappingAddDialog");
        }
        /// Combo Box - Bolt Length Unit Change Handling
        private void cbUnit_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Get unit
            m_cbUnitIdx = cbUnit.SelectedIndex;
            // Runs before the unit text is stored because SwitchEnableState looks only at the
            // index.
            SwitchEnableState();
            if (m_cbUnitIdx > -1)
            {
                // Any entry other than the metric text maps to "in".
                m_boltStdUnit = (m_unitDef[m_cbUnitIdx].Equals(Properties.Resources.IDS_UNIT_METRIC)) ? "mm" : "in";
            }
        }
        /// TextBox - GotFocus/LostFocus Handling
        private void tbBoltCompatibleStd_CheckEditState(bool isLostFocus)
        {
            var tbText = tbBoltCompatibleStd.Text;
            // On focus, the prompt is cleared and normal styling restored so the user types into
            // an empty box.
            if (!isLostFocus && tbText.StartsWith(Properties.Resources.IDS_SBLAM_STDNAMEMSG))        // In edit mode
            {
                tbBoltCompatibleStd.FontStyle = System.Windows.FontStyles.Normal;
                tbBoltCompatibleStd.SetResourceReference(Control.ForegroundProperty,
                                                                 System.Windows.SystemColors.WindowTextBrushKey);
                tbBoltCompatibleStd.Text = "";
            }
            else if (isLostFocus && String.IsNullOrEmpty(tbText))                    // In leave mode
            {
                // On leaving an empty box, the italic, greyed prompt is shown again; setting Text
                // raises TextChanged, which treats the prompt as no name.
                tbBoltCompatibleStd.FontStyle = System.Windows.FontStyles.Italic;
                tbBoltCompatibleStd.SetResourceReference(Control.ForegroundProperty,
                                                                 System.Windows.SystemColors.InactiveCaptionTextBrushKey);
                tbBoltCompatibleStd.Text = Properties.Resources.IDS_SBLAM_STDNAMEMSG;
            }
        }
        private void tbBoltCompatibleStd_GotFocus(object sender, RoutedEventArgs e)
        {
            tbBoltCompatibleStd_CheckEditState(false);
        }
        private void tbBoltCompatibleStd_LostFocus(object sender, RoutedEventArgs e)
        {
            var tbText = tbBoltCompatibleStd.Text;
            // Text starting with the prompt counts as no name, so the placeholder is never stored
            // as the standard name.
            if (!String.IsNullOrEmpty(tbText) && !tbText.StartsWith(Properties.Resources.IDS_SBLAM_STDNAMEMSG))
            {
                m_boltStdName = tbText;
            }
            else
            {
                m_boltStdName = string.Empty;
            }
            // Updates the enable state from the stored name before the prompt may be restored.
            SwitchEnableState();
            tbBoltCompatibleStd_CheckEditState(true);
        }
        /// Handle control enable/disable state change
        private void SwitchEnableState()
        {
            // Without both a unit and a standard name, Apply is disabled and the grid keeps its
            // current enabled state.
            if (m_cbUnitIdx > -1 && !String.IsNullOrEmpty(m_boltStdName))
            {
                dgBoltLengthIncl.IsEnabled = true;
                bool bOneIsValid = false;
                // Rows are checked in order and the scan stops at the first incomplete one. Apply
                // is therefore enabled only when a complete row comes before any incomplete row:
                // rows complete, incomplete enable it, but incomplete, complete do not.
                for (int i = 0; i < dgBoltLengthIncl.Items.Count; i++)
                {
                    var item = dgBoltLengthIncl.Items.GetItemAt(i);
                    if (!item.Equals(CollectionView.NewItemPlaceholder))      // Skip if it's "NewItemPlaceholder"
                    {
                        StandardBoltLengthEditMapping.ClBoltStandardAdd stdBoltAddItem = (StandardBoltLengthEditMapping.ClBoltStandardAdd)item;
                        if (String.IsNullOrEmpty(stdBoltAddItem.BoltSize) ||
                            (stdBoltAddItem.LengthFrom == 0.0 || stdBoltAddItem.LengthTo == 0.0 || stdBoltAddItem.Increment == 0.0))
                        {
                            break;      // !!!
                        }
                        else
                        {
                            bOneIsValid = true;
                        }
                    }
                }
                if (bOneIsValid)
                {
                    btApply.IsEnabled = true;
                }
                else
                {
                    btApply.IsEnabled = false;
                }
            }
            else
            {
                btApply.IsEnabled = false;
            }
        }
        /// Data Grid - Edit Ended Handling, triggered by keyboard 'Enter'
        private void dgBoltLengthIncl_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // Rechecks after each committed row edit so the Apply state follows the grid contents.
            SwitchEnableState();
        }
        /// TextBox - Standard Text Change Handling
        private void tbBoltCompatibleStd_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tbText = tbBoltCompatibleStd.Text;
            // Mirrors the LostFocus logic so the name and Apply state follow every keystroke.
            if (!String.IsNullOrEmpty(tbText) && !tbText.StartsWith(Properties.Resources.IDS_SBLAM_STDNAMEMSG))
            {
                m_boltStdName = tbText;
            }
            else
            {
                m_boltStdName = string.Empty;
            }
            SwitchEnableState();
        }
        #endregion
    }
}
