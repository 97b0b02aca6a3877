/*
 * Lets the user tick, from a list of spec names, the specs to include, and reports the ticked
 * names through IncludedSpecs. The constructor adds one SpecNameRow per name passed in. If none
 * are passed, it adds a single "NONE" row and disables Add. Each checkbox's Tag is the key its
 * check and uncheck handlers add to or remove from the included set. Checking any box enables Add,
 * and unchecking the last included one disables it again. Add closes with DialogResult true and
 * Cancel with false.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using System;
    using System.Windows;
    using System.Collections.Specialized;

    #region SpecNameRow
    /// <summary>
    /// Wraps one spec name as an item for SpecNameListView.
    /// </summary>
    public class SpecNameRow
    {
        public string SpecName
        {
            get { return m_SpecName; }
            set { m_SpecName = value; }
        }

        public SpecNameRow(string SpecName)
        {
            m_SpecName = SpecName;
        }

        private string m_SpecName = string.Empty;
    }
    #endregion

    /// <summary>
    /// Interaction logic for AddPartsToSpec.xaml
    /// </summary>
    public partial class AddPartsToSpec : Window
    {
        #region Properties
        /// <summary>
        /// Returns the field itself, so a caller holding it sees every later check or uncheck.
        /// </summary>
        public StringCollection IncludedSpecs
        {
            get { return m_InludedSpecs; }
        }
        #endregion

        #region Constructors

        public AddPartsToSpec(StringCollection OpenSpecs)
        {
            this.InitializeComponent();
            ExtraInitializeComponent(OpenSpecs);
        }

        #endregion

        #region Events

        private void Form_Loaded
            (
                Object Sender,
                EventArgs args
            )
        {
            Helper.DisableMaxmizeAndMinimizBox(this);
        }

        #endregion

        /// <summary>
        /// An empty collection yields the single "NONE" row. OpenSpecs must not be null, because
        /// Count is read without a check.
        /// </summary>
        private void ExtraInitializeComponent(StringCollection OpenSpecs)
        {
            Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
            if (OpenSpecs.Count == 0)
            {
                SpecNameRow None = new SpecNameRow("NONE");
                SpecNameListView.Items.Add(None);
                AddButton.IsEnabled = false;
            }
            else
            {
                foreach (string specName in OpenSpecs)
                {
                    SpecNameRow spec = new SpecNameRow(specName);
                    SpecNameListView.Items.Add(spec);
                }
            }
        }

        private void IncludeCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb == null)
                return;
            // The Tag must be set, because ToString on a null Tag throws. The Contains check keeps
            // a name from entering the StringCollection twice.
            string tag = cb.Tag.ToString();
            if (!m_InludedSpecs.Contains(tag))
                m_InludedSpecs.Add(tag);
            if (false == AddButton.IsEnabled)
                AddButton.IsEnabled = true;
        }

        private void IncludeCheckBox_UnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb == null)
                return;
            string tag = cb.Tag.ToString();
            // Removing a name that was never added is skipped.
            if (m_InludedSpecs.Contains(tag))
                m_InludedSpecs.Remove(tag);
            // Disables Add only once no spec is left included.
            if (m_InludedSpecs.Count < 1 && AddButton.IsEnabled)
                AddButton.IsEnabled = false;
        }

        private void AddButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void HelpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            InvokeHelp();
        }

        private void InvokeHelp()
        {
            HelpHookup.InvokeHelp("AddPartsToSpecDialog");
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                InvokeHelp();
        }
    
        private StringCollection m_AllOpenSpecs = new StringCollection();
        private StringCollection m_InludedSpecs = new StringCollection();
    }
}
