/*
 * Builds and runs a modal choice dialog with a title, a header, a message, one icon picked from
 * the MessageBoxImage value and a list of options. Every constructor calls InitializeComponent
 * before setting up controls, because the named elements only exist after that call.
 * ExtraInitializeComponent adds one clickable bordered entry per option, tagged with its index.
 * The button constructor passes it an empty list and builds its own buttons instead. A click
 * stores the tagged index, sets DialogResult to true and closes the window, so callers read
 * SelectedOption after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for TaskDialog_Enhanced.xaml
    /// </summary>
    public partial class TaskDialog_Enhanced : Window
    {
        /// <summary>
        /// Stays -1 when the dialog is closed without picking an option.
        /// </summary>
        private int m_iSelectedOption = -1;
        public int SelectedOption
        {
            get  {  return m_iSelectedOption; }
        }
        public TaskDialog_Enhanced(string DialogTitle, string HeaderText, string MessageText, MessageBoxImage ImageType, StringCollection Options, StringCollection OptionDescriptions)
        {
            InitializeComponent();
            ExtraInitializeComponent(DialogTitle, HeaderText, MessageText, ImageType, Options, OptionDescriptions);
        }

        public TaskDialog_Enhanced(string DialogTitle, string HeaderText, string MessageText, MessageBoxImage ImageType, StringCollection Options)
        {
            InitializeComponent();
            // Null descriptions mean each option shows only its title text.
            ExtraInitializeComponent(DialogTitle, HeaderText, MessageText, ImageType, Options, null);
        }

        /// <summary>
        /// Without ShowCloseButton the options are the only way to answer, besides the window's close box.
        /// </summary>
        public TaskDialog_Enhanced(string DialogTitle, string HeaderText, string MessageText, MessageBoxImage ImageType, StringCollection Options, StringCollection OptionDescriptions, bool ShowCloseButton)
        {
            InitializeComponent();
            ExtraInitializeComponent(DialogTitle, HeaderText, MessageText, ImageType, Options, OptionDescriptions);
            // Collapsed also removes the button from the layout, so it takes up no space.
            CloseButton.Visibility = ShowCloseButton ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// With OptionsAsButtons the options are push buttons in the bottom row, left to right in their order,
        /// instead of links with bullets; SelectedOption is the index of the button clicked.
        /// </summary>
        public TaskDialog_Enhanced(string DialogTitle, string HeaderText, string MessageText, MessageBoxImage ImageType, StringCollection Options, StringCollection OptionDescriptions, bool ShowCloseButton, bool OptionsAsButtons)
            : this(DialogTitle, HeaderText, MessageText, ImageType, OptionsAsButtons ? new StringCollection() : Options, OptionDescriptions, ShowCloseButton)
        {
            // When false, the chained constructor has already built the link entries from Options,
            // so nothing is left to do.
            if (!OptionsAsButtons)
            {
                return;
            }
            StackPanel buttonsPanel = new StackPanel();
            buttonsPanel.Orientation = Orientation.Horizontal;
            buttonsPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            // This loop reads the original Options, because the chained call only received an
            // empty collection; e.g. Options {"Yes","No"} gives buttons tagged 0 and 1 and no
            // links.
            for (int i = 0; i < Options.Count; i++)
            {
                Button button = new Button();
                button.Content = Options[i];
                button.MinWidth = 75;
                button.Margin = new Thickness(6, 0, 0, 0);
                button.Tag = i;
                button.Click += new RoutedEventHandler(OptionButton_Click);
                buttonsPanel.Children.Add(button);
            }
            // The panel gets no row or column setting, so it sits in the grid's default cell,
            // aligned to the right.
            this.BottomGrid.Children.Add(buttonsPanel);
        }

        /// <summary>
        /// Options must not be null, and a non-empty OptionDescriptions needs at least as many
        /// entries as Options, because it is indexed by the option position.
        /// </summary>
        private void ExtraInitializeComponent(string DialogTitle, string HeaderText, string MessageText, MessageBoxImage ImageType, StringCollection Options, StringCollection OptionDescriptions)
        {
            this.Title = DialogTitle;
            this.HeaderTextBlock.Text = HeaderText;
            this.MessageTextBlock.Text = MessageText;
            WarningImage.Visibility = System.Windows.Visibility.Collapsed;
            ErrorImage.Visibility = System.Windows.Visibility.Collapsed;
            if (ImageType == MessageBoxImage.Warning || ImageType == MessageBoxImage.Exclamation)
            {
                WarningImage.Visibility = System.Windows.Visibility.Visible;
            }
            else if (ImageType == MessageBoxImage.Error || ImageType == MessageBoxImage.Stop || ImageType == MessageBoxImage.Hand)
            {
                ErrorImage.Visibility = System.Windows.Visibility.Visible;
            }
            else if (ImageType == MessageBoxImage.Information || ImageType == MessageBoxImage.Asterisk)
            {
                InformationImage.Visibility = System.Windows.Visibility.Visible;
            }
            for (int i = 0; i < Options.Count; i++)
            {
                Border border = new Border();
                border.Margin = new Thickness(10, 0, 0, 5);
                border.CornerRadius = new CornerRadius(5);
                border.BorderThickness = new Thickness(1);
                border.Cursor = System.Windows.Input.Cursors.Hand;
                border.Tag = i;
                border.MouseDown += new System.Windows.Input.MouseButtonEventHandler(Border_MouseDown);
                border.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.White);
                border.Style = (Style)FindResource("NewFocusGlow");

                Image image = new Image();
                image.Source = HelperUtils.loadIcon(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.Bullet);
                image.Margin = new Thickness(0, 0, 0, 0);
                image.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                image.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                image.Width = 24;
                image.Height = 24;
                DockPanel.SetDock(image, System.Windows.Controls.Dock.Left);

                TextBlock textBlock = new TextBlock();
                textBlock.Text = Options[i];
                textBlock.Margin = new Thickness(5, 0, 0, 0);
                textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                textBlock.FontSize = 14;
                textBlock.TextWrapping = TextWrapping.Wrap;
                DockPanel.SetDock(textBlock, System.Windows.Controls.Dock.Top);
                
                TextBlock descriptionTextBlock = new TextBlock();
                descriptionTextBlock.Margin = new Thickness(5, 5, 0, 0);
                descriptionTextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                descriptionTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                descriptionTextBlock.FontSize = 12;
                descriptionTextBlock.TextWrapping = TextWrapping.Wrap;
                descriptionTextBlock.Visibility = System.Windows.Visibility.Collapsed;
                if (OptionDescriptions != null)
                    if (OptionDescriptions.Count > 0)
                    {
                        descriptionTextBlock.Text = OptionDescriptions[i];
                        descriptionTextBlock.Visibility = System.Windows.Visibility.Visible;
                    }

                DockPanel dockPanel = new DockPanel();
                dockPanel.Margin = new Thickness(5);
                dockPanel.LastChildFill = true;
                dockPanel.Children.Add(image);
                dockPanel.Children.Add(textBlock);
                dockPanel.Children.Add(descriptionTextBlock);

                border.Child = dockPanel;
                this.OptionsStackPanel.Children.Add(border);
            }
        }
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                // Clicking an option sets DialogResult to true, while the Close button leaves it
                // unset.
                if(border.Tag != null)
                    m_iSelectedOption = (int)border.Tag;
                // Setting DialogResult throws unless the window was opened with ShowDialog, so
                // this dialog has to be shown modally.
                DialogResult = true;
                Close();
            }
        }
        private void OptionButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast relies on the int Tag set when the button was built; only those buttons are
            // wired to this handler.
            m_iSelectedOption = (int)((Button)sender).Tag;
            DialogResult = true;
            Close();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // No index or DialogResult is set here, so a caller can tell this from a choice by
            // SelectedOption still being -1.
            Close();
        }
    }
}
