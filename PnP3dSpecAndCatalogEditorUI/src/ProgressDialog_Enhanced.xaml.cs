/*
 * A progress dialog with a main bar, a sub-step bar, two captions and a scrolling log of coloured
 * lines. Each public method hands its work to a private method through the dispatcher, so a worker
 * thread can drive the dialog. The private methods change the controls and then force a layout
 * pass. The constructor shows a wait cursor that only MainProgressComplete clears, just before it
 * closes the dialog.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;
	using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
	using Autodesk.ZenlaTro.PnPAcExeBrandRes;

	/// <summary>
	/// Interaction logic for ProgressDialog_Enhanced.xaml
	/// </summary>
	public partial class ProgressDialog_Enhanced
	{
		#region embedded types
		/// <summary>
		/// Delegate shapes that let the private no-argument, one-double, one-string and
		/// string-plus-brush methods be passed to Dispatcher.Invoke.
		/// </summary>
		public delegate void StepUpInvoker();

		public delegate void StepToInvoker(double val);

		public delegate void SetTextInvoker(string Text);

		public delegate void SetRunningTextInvoker(string Text, Brush Color);
		#endregion

		#region local fields
		/// <summary>
		/// Amount that MainProgressStep adds to the main bar; it defaults to 1 and is changed
		/// through MainProgressIncrement.
		/// </summary>
		private double m_iMainProgressStep = 1;
		/// <summary>
		/// Amount that SubProgressStep adds to the sub bar; it defaults to 1 and is changed through
		/// SubProgressIncrement.
		/// </summary>
		private double m_iSubProgressStep = 1;
		#endregion

		#region public properties
		public double MainProgressIncrement
		{
			get => m_iMainProgressStep;
			set => m_iMainProgressStep = value;
		}

		public double SubProgressIncrement
		{
			get => m_iSubProgressStep;
			set => m_iSubProgressStep = value;
		}
		#endregion

		#region constructors
		public ProgressDialog_Enhanced()
		{
			InitializeComponent();
			// Switches the app-wide cursor to the wait cursor, which stays until
			// MainProgressSetComplete runs.
			ExtraInitializeComponent();
		}

		private void ExtraInitializeComponent()
		{
			Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
			Mouse.OverrideCursor = Cursors.Wait;
		}
		#endregion

		#region local methods
		/// <summary>
		/// Advances the main bar by one step and restarts the sub bar at 0, because a new main step
		/// starts a fresh sub-operation; with a step of 5 and values 40/80 the result is 45/0.
		/// </summary>
		private void MainProgress()
		{
			MainProgessBar.Value += m_iMainProgressStep;
			SubProgessBar.Value = 0;
			// UpdateLayout forces measure and arrange at once, so the new value is laid out before
			// the dispatched call returns.
			UpdateLayout();
		}

		private void SubProgress()
		{
			SubProgessBar.Value += m_iSubProgressStep;
			UpdateLayout();
		}

		private void ResetMainProgress()
		{
			MainProgessBar.Value = 0;
			UpdateLayout();
		}

		private void ResetSubProgress()
		{
			SubProgessBar.Value = 0;
			UpdateLayout();
		}

		/// <summary>
		/// Moves the bar forward only, ignoring a target at or below the current value; with a
		/// value of 60 and a target of 50 the bar stays at 60.
		/// </summary>
		private void MainProgressTo(double MainProgress)
		{
			if (MainProgessBar.Value < MainProgress)
			{
				MainProgessBar.Value = MainProgress;
				UpdateLayout();
			}
		}

		private void SubProgressTo(double SubProgress)
		{
			if (SubProgessBar.Value < SubProgress)
			{
				SubProgessBar.Value = SubProgress;
				UpdateLayout();
			}
		}

		/// <summary>
		/// Unlike MainProgressTo, this adds the amount without a check, so a negative amount moves
		/// the bar back.
		/// </summary>
		private void MainProgressBy(double MainProgress)
		{
			MainProgessBar.Value += MainProgress;
			UpdateLayout();
		}

		private void SubProgressBy(double SubProgress)
		{
			SubProgessBar.Value += SubProgress;
			UpdateLayout();
		}

		/// <summary>
		/// Ends the whole dialog: it restores the normal cursor, fills both bars to 100 and then
		/// closes the dialog.
		/// </summary>
		private void MainProgressComplete()
		{
			Mouse.OverrideCursor = null;
			MainProgessBar.Value = 100;
			SubProgessBar.Value = 100;
			UpdateLayout();
			Close();
		}

		private void SubProgressComplete()
		{
			SubProgessBar.Value = 100;
			UpdateLayout();
		}

		private void SetMainText(string Text)
		{
			this.MainOperationText.Text = Text;
			this.UpdateLayout();
		}

		private void SetSubText(string Text)
		{
			this.SubOperationText.Text = Text;
			this.UpdateLayout();
		}

		/// <summary>
		/// Appends one line in the given colour to the running log; null or empty text is ignored.
		/// </summary>
		private void SetCurrentText(string Text, Brush Color)
		{
			if (string.IsNullOrEmpty(Text)) return;
			// Keeps the log bounded: when more than 12 lines exist, the oldest is dropped before
			// the new one is added, so the count climbs to 13 and then stays there (13 → 12 → 13).
			if (this.CurrentText.Inlines.Count > 12)
				this.CurrentText.Inlines.Remove(this.CurrentText.Inlines.FirstInline);

			var run = new Run();
			run.Text = Text + "\n";
			run.Foreground = Color;
			this.CurrentText.Inlines.Add(run);
			this.UpdateLayout();
		}

		private void ResetCurrentText()
		{
			// Setting Text replaces all the inlines, which clears the coloured log history.
			this.CurrentText.Text = string.Empty;
			this.UpdateLayout();
		}
		#endregion

		#region general methods
		/// <summary>
		/// Hides the log, its border and its title; because it runs directly, it needs the UI
		/// thread unless it is reached through DisableRunningText.
		/// </summary>
		public void DisableCurrentText()
		{
			CurrentTextBorder.Visibility = Visibility.Collapsed;
			CurrentText.Visibility = Visibility.Collapsed;
			CurrentTextTitle.Visibility = Visibility.Collapsed;
			UpdateLayout();
		}

		public void MainProgressStepTo(double val)
		{
			// Dispatcher.Invoke is synchronous, so the calling thread waits until the UI thread
			// has applied the change at Render priority; each public method below follows this
			// pattern.
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepToInvoker(this.MainProgressTo), val);
		}

		public void SubProgressStepTo(double val)
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepToInvoker(this.SubProgressTo), val);
		}

		public void MainProgressStep()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepUpInvoker(this.MainProgress));
		}

		public void SubProgressStep()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepUpInvoker(this.SubProgress));
		}

		public void MainProgressReset()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepUpInvoker(this.ResetMainProgress));
		}

		public void SubProgressReset()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepUpInvoker(this.ResetSubProgress));
		}

		public void MainProgressStepBy(double val)
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepToInvoker(this.MainProgressBy), val);
		}

		public void SubProgressStepBy(double val)
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepToInvoker(this.SubProgressBy), val);
		}

		public void MainProgressSetComplete()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepUpInvoker(this.MainProgressComplete));
		}

		public void SubProgressSetComplete()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepUpInvoker(this.SubProgressComplete));
		}

		public void SetMainOperationText(string Text)
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new SetTextInvoker(this.SetMainText), Text);
		}

		public void SetSubOperationText(string Text)  
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new SetTextInvoker(this.SetSubText), Text);
		}

		public void SetRunningText(string Text, Brush Color)
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new SetRunningTextInvoker(this.SetCurrentText), Text, Color);
		}

		public void ResetRunningText()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepUpInvoker(this.ResetCurrentText));
		}

		public void DisableRunningText()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new StepUpInvoker(this.DisableCurrentText));
		}
		#endregion
	}
}
