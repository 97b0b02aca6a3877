/*
 * Prompts for a short name and accepts it only when it could serve as a file name of at most 32
 * characters. While the user types, valid text is shown in red-free colour and echoed through
 * EchoFormat into a preview line; invalid text turns red and leaves the preview unchanged. Save
 * closes with a true result only when the text passes the same check, Cancel closes with false,
 * and F1 opens the help topic if one is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for TextInputDialog.xaml
    /// </summary>
    public partial class TextInputDialog : Window
    {
        /// <summary>
        /// Composite format whose {0} receives the typed text, e.g. "Name: {0}" with "Pipe" shows
        /// "Name: Pipe"; String.Format needs it non-null once valid text is typed.
        /// </summary>
        public string EchoFormat { get; set; }
        public bool bShowButton { get; set; }
        public string TextInput
        {
            get { return TextInputTextBox.Text; }
        }

        public string TextInputEcho
        {
            get { return TextInputEchoText.Text; }
        }

        public string HelpTopicId { get; set; }
        public TextInputDialog()
        {
            InitializeComponent();
            ExtraInitializeComponent();
        }

        private void ExtraInitializeComponent()
        {
        }

        private void TextInputBrowseButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Text longer than 32 characters or holding any character invalid in a file name is not a
        /// valid name.
        /// </summary>
        private bool IsInvalidText()
        {
            // For example "A/B" fails on the slash and a 33-character name fails on length, while
            // empty text passes.
            return (TextInputTextBox.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1) || (TextInputTextBox.Text.Length > 32);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Invalid text keeps the dialog open with no message; the red foreground set while
            // typing is the only cue.
            if (IsInvalidText())
            {
                return;
            }
            DialogResult = true;
            Close();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void TextInputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsInvalidText())
            {
                // The echo line is not touched here, so it still shows the last valid preview.
                TextInputTextBox.Foreground = System.Windows.Media.Brushes.Red;
            }
            else
            {
                TextInputTextBox.Foreground = SystemColors.WindowTextBrush;
                if (!string.IsNullOrEmpty(TextInputTextBox.Text))
                {
                    TextInputEchoText.Text = GetFormattedString(TextInputTextBox.Text);
                }
                else
                {
                    // Empty text is valid, so the preview is cleared instead of formatting an
                    // empty name.
                    TextInputEchoText.Text = string.Empty;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The size after the first layout becomes the minimum, so the window can grow but not
            // shrink below its content.
            this.MinHeight = this.ActualHeight;
            this.MinWidth = this.ActualWidth;
            Helper.DisableMaxmizeAndMinimizBox(this);
        }

        private string GetFormattedString(string TextToFormat)
        {
            return String.Format(EchoFormat, TextToFormat);
        }

        private void InvokeHelp()
        {
            // Without a topic id, F1 does nothing.
            if (!string.IsNullOrEmpty(HelpTopicId))
            {
                HelpHookup.InvokeHelp(HelpTopicId);
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                InvokeHelp();
            }
        }
    }
}
