/*
 * Shows a dialog for editing one block of free text, either as notes for a group or, in the
 * description role, as a spec description with its own title and label. The role is fixed by the
 * constructor. It then picks the placeholder the Notes setter puts into an empty box and the help
 * topic that F1 or the Help button opens. Apply closes the dialog with DialogResult true and
 * Cancel with false. Notes returns whatever the text box holds at that moment.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for AddNotesToGroup.xaml
    /// </summary>
    public partial class AddNotesToGroup : Window
    {
        public enum CurrentRole
        {
            eAddNotesToGroup = 0,
            eEditDescription = 1
        }

        public AddNotesToGroup(CurrentRole Role)
        {
            InitializeComponent();

            ExtraInitializeComponent(Role);
        }

        /// <summary>
        /// Runs after InitializeComponent because it writes to the named GroupName label and
        /// focuses GroupNotes, which exist only once the XAML is loaded. It also sets
        /// m_CurrentRole, which the Notes setter and InvokeHelp read later.
        /// </summary>
        private void ExtraInitializeComponent(CurrentRole Role)
        {
            Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
            m_CurrentRole = Role;
            if (m_CurrentRole == CurrentRole.eEditDescription)
            {
                Title = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_ADDNOTES_EDITSPECDESC_TITLE;
                GroupName.Content = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_ADDNOTES_SPECDESC;
            }
            GroupNotes.Focus();
        }

        /// <summary>
        /// This is write-only and replaces the label outright, including the description label
        /// chosen for the description role.
        /// </summary>
        public string GroupNameText
        {
            set
            {
                GroupName.Content = value;
            }
        }
        public string Notes
        {
            get
            {
                return GroupNotes.Text;
            }

            // An empty or null value is replaced by a role-specific resource string. For example,
            // Notes = "" in eEditDescription leaves IDS_ADDNOTES_DESCRIPTION in the box, and the
            // getter then returns that text rather than an empty string.
            set
            {
                GroupNotes.Text = value;

                if (System.String.IsNullOrEmpty(GroupNotes.Text))
                {
                    if (m_CurrentRole == CurrentRole.eAddNotesToGroup)
                    {
                        GroupNotes.Text = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_ADDNOTES_NOTES;
                    }
                    else if (m_CurrentRole == CurrentRole.eEditDescription)
                    {
                        GroupNotes.Text = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_ADDNOTES_DESCRIPTION;
                    }
                }
                // Puts the caret after the last character so that typing appends to the shown
                // text.
                GroupNotes.CaretIndex = GroupNotes.Text.ToString().Length;
            }
        }

        private void Help_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            InvokeHelp();
        }

        /// <summary>
        /// Every role other than eAddNotesToGroup opens the spec-description help topic.
        /// </summary>
        private void InvokeHelp()
        {
            if (m_CurrentRole == CurrentRole.eAddNotesToGroup)
            {
                HelpHookup.InvokeHelp("AddNotesToGroupDialog");
            }
            else
            {
                HelpHookup.InvokeHelp("EditSpecDescriptionDialog");
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                InvokeHelp();
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void Apply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }
        /// <summary>
        /// The initializer runs before the constructor body, and ExtraInitializeComponent then
        /// overwrites this with the role that was passed in.
        /// </summary>
        private CurrentRole m_CurrentRole = CurrentRole.eAddNotesToGroup;
    }
}
