/*
 * Shows a modal progress window with a progress bar, a main operation line and a sub-operation
 * line, and lets code on other threads drive it. Each public method passes its work through
 * Dispatcher.Invoke at Render priority to a private method that changes the controls on the
 * window's own thread. The constructors set the application-wide wait cursor, may replace the step
 * size, and register one shared event handler with up to three SnCManager instances. Events from
 * those managers update the sub-text and advance the bar one step. Completion clears the cursor,
 * fills the bar to 100 and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// Amount added to the bar by each step; stays 1.0 unless a constructor taking a step
        /// argument or the ProgressIncrement setter replaces it.
        /// </summary>
        double m_iProgressStep = 1.0d;
        public double ProgressIncrement
        {
            get { return m_iProgressStep; }
            set { m_iProgressStep = value; }
        }
        /// <summary>
        /// These delegate types let Dispatcher.Invoke call the private updaters with a matching
        /// argument list.
        /// </summary>
        public delegate void SetTextInvoker(string Text);
        public delegate void StepUpInvoker();
        public delegate void StepToInvoker(double val);
	public ProgressDialog()
	{
            InitializeComponent();
            ExtraInitializeComponent();   
		
	}
	public ProgressDialog( ref SnCManager sncManager)
	{
            InitializeComponent();
            ExtraInitializeComponent(ref sncManager);   
		
	}
	public ProgressDialog( ref SnCManager sncManager, double iProgressStep)
	{
            InitializeComponent();
            ExtraInitializeComponent(ref sncManager, iProgressStep);   
		
	}
        public ProgressDialog(ref SnCManager sncManager1, ref SnCManager sncManager2, ref SnCManager sncManager3, double iProgressStep)
        {
            InitializeComponent();
            ExtraInitializeComponent(ref sncManager1, ref sncManager2, ref sncManager3, iProgressStep);
        }
        private void ExtraInitializeComponent()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }
        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            if (sncManager != null)
            {
                sncManager.AddHandler(Events_Handler);
            }
        }
        private void ExtraInitializeComponent(ref SnCManager sncManager, double iProgressStep)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            m_iProgressStep = iProgressStep;
            if (sncManager != null)
            {
                sncManager.AddHandler(Events_Handler);
            }

        }
        /// <summary>
        /// Any of the three managers may be null; each non-null one gets the same handler, so
        /// events from all of them advance this one bar.
        /// </summary>
        private void ExtraInitializeComponent(ref SnCManager sncManager1, ref SnCManager sncManager2, ref SnCManager sncManager3, double iProgressStep)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            m_iProgressStep = iProgressStep;
            if (sncManager1 != null)
            {
                sncManager1.AddHandler(Events_Handler);
            }
            if (sncManager2 != null)
            {
                sncManager2.AddHandler(Events_Handler);
            }
            if (sncManager3 != null)
            {
                sncManager3.AddHandler(Events_Handler);
            }
        }
        private void Progress()
        {
            // Adds the step to the current value: with step 2.5 a bar at 10 goes to 12.5; WPF's
            // range coercion keeps the value within the bar's Minimum and Maximum.
            MainProgessBar.Value = MainProgessBar.Value + m_iProgressStep;
        }
        private void ProgressTo(double Progress)
        {
            // Only moves forward: a target of 30 with the bar at 40 leaves 40, while a bar at 20
            // jumps to 30.
            if (MainProgessBar.Value < Progress)
            {
                MainProgessBar.Value = Progress;
            }
        }
        private void ProgressComplete()
        {
            // The cursor is reset before closing so the wait cursor is not left behind after the
            // window is gone.
            Mouse.OverrideCursor = null;
            MainProgessBar.Value = 100;
            Close();
        }
        private void MainOperationText(string Text)
        {
            MainText.Text = Text;
        }
        private void SubOperationText(string Text)
        {
            CurrentOperationText.Text = Text;
        }

        public void ProgressStepTo(double val)
        {
            // Invoke is synchronous, so a worker thread waits here until the UI thread has applied
            // the update.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepToInvoker(this.ProgressTo), val);
        }
        public void ProgressStep()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepUpInvoker(this.Progress));
        }
        public void ProgressStepComplete()
        {
            // Ends the dialog: after this call the window is closed and later calls have nothing
            // to update.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepUpInvoker(this.ProgressComplete));
        }
        public void SetMainOperationText(string Text)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new SetTextInvoker(this.MainOperationText), Text);
        }
        public void SetSubOperationText(string Text)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new SetTextInvoker(this.SubOperationText), Text);
        }
        public void SetSubTitleText(string Text)
        {
            // Sets the window title rather than a text block.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new SetTextInvoker(this.SubTitleText), Text);
        }
        private void SubTitleText(string Text)
        {
            Title = Text;
        }
        /// <summary>
        /// Only the NCIs-to-MDB update and progress-bar step events are handled; every such event advances the bar even
        /// when it carries no text.
        /// </summary>
        private void Events_Handler(object sender, SpecAndCatalog_EventArgs e)
        {
            RootEventArgsData rootEventData = e.Data;
            var rootEventType = e.EventType;
            switch (rootEventType)
            {
                case SnCEventType.SEVENT_UpdateNCIsDataToMdb:
                case SnCEventType.IncrementProgressBar:
                    // Data of any other type casts to null, so the previous sub-text stays on
                    // screen.
                    StringData sampleData = rootEventData as StringData;
                    if (sampleData != null && !string.IsNullOrEmpty(sampleData.String))
                    {
                        SetSubOperationText(sampleData.String);
                    }
                    ProgressStep();
                    break;
            }
        }
    }
}
