using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for WarningDialog.xaml
    /// </summary>
    public partial class WarningDialog : Window
    {
        /// <summary>
        /// The flag to represent the dialog is truly going to be closed.
        /// </summary>
        private bool m_bCloseForGood;

        /// <summary>
        /// The constructor of the warning dialog.
        /// </summary>
        /// <param name="WarningMessage"> The warning message to show in the dialog.</param>
        public WarningDialog(string WarningMessage)
        {
            this.InitializeComponent();
            this.ExtraInitializeComponent(WarningMessage);
        }

        /// <summary>
        /// Extra initialize.
        /// </summary>
        private void ExtraInitializeComponent(string WarningMessage)
        {
            this.WarningText.Text = WarningMessage;
            // Top the warning dialog on the screen.
            this.Topmost = true;
        }

        /// <summary>
        /// Handle the <see cref="Window_Closing"/> event raised when the
        /// cross button is clicked.
        /// When the cross button clicked, instead of closing the dialog directly, run
        /// a storyboard animation on the opacity and close the dialog when it completes.
        /// </summary>
        /// <param name="sender">The sender who raise the event.</param>
        /// <param name="e">The event arguments.</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Close() raises Closing again synchronously, and this flag is true only inside
            // FinishAnimation, so that inner call is let through.
            if (m_bCloseForGood)
            {
                // The dialog is closing for good, so let it close.
                e.Cancel = false;
                return;
            }

            // Any other close request is cancelled so the window stays open until the storyboard
            // completes.
            e.Cancel = true;

            // Create a new animation.
            var animation = new DoubleAnimation();
            // From and To are both 1, so opacity never changes; the storyboard only acts as a
            // four-second delay before closing.
            animation.From = 1;
            animation.To = 1;
            animation.Duration = new Duration(TimeSpan.FromSeconds(4));

            // Create a storyboard to apply it.
            var animationStory = new Storyboard();
            // Completion closes the window for good through FinishAnimation.
            animationStory.Completed += FadingStoryboard_Completed;
            animationStory.Children.Add(animation);

            // Set the name of the animation controller.
            Storyboard.SetTargetName(animation, this.Name);

            // Set the targeted property in the animation.
            Storyboard.SetTargetProperty(animation, new PropertyPath(Window.OpacityProperty));

            // Begin the animation.
            animationStory.Begin(this);
        }

        /// <summary>
        /// Cancel the animation.
        /// </summary>
        public void CancelAnimation()
        {
            // Closes immediately without waiting for the remaining delay.
            this.FinishAnimation();
        }

        /// <summary>
        /// Handle the completed event raised by the storyboard animation.
        /// </summary>
        /// <param name="sender"> The sender of the storyboard </param>
        /// <param name="e"> The event arguments. </param>
        private void FadingStoryboard_Completed(object sender, EventArgs e)
        {
            this.FinishAnimation();
        }

        /// <summary>
        /// Finish the animation.
        /// </summary>
        private void FinishAnimation()
        {
            // Actually close the window
            m_bCloseForGood = true;
            // The flag must be set before Close so the Closing handler does not cancel and restart
            // the delay.
            Close();
            // The flag is reset so a later close request again goes through the delay.
            m_bCloseForGood = false;
        }
    }
}
