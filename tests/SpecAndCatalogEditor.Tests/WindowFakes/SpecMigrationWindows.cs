// The windows SpecMigration, VersionUtilities and the Excel export open, faked for the tests: Mono has no WPF, so
// SpecMigration.cs, VersionUtilities.cs and G2FormatExcelExporter.cs are compiled into the test assembly (see the project
// file) against these plain classes. Each dialog answers as the test set it up.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows
{
    /// <summary>
    /// Base of every fake dialog here, and Show does nothing, so a code path that opens a modeless
    /// window runs on without a display.
    /// </summary>
    public class Window
    {
        public Window Owner { get; set; }

        public void Show()
        {
        }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Static and shared by every test that uses these fakes; each Show overload appends only
        /// the text, in call order, and drops owner, caption, button and image, so tests clear it
        /// and then compare whole texts.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();

        public static void Show(string text)
        {
            Shown.Add(text);
        }

        public static void Show(Window owner, string text, string caption)
        {
            Shown.Add(text);
        }

        public static void Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            Shown.Add(text);
        }
    }

    public enum MessageBoxImage
    {
        None = 0,
        Error = 16,
        Warning = 48,
        Information = 64,
    }
}

namespace System.Windows.Media
{
    /// <summary>
    /// Plain strings in place of brushes, so a colour handed to SetRunningText can be recorded by
    /// name.
    /// </summary>
    public static class Brushes
    {
        public const string Green = "Green";
        public const string LightGray = "LightGray";
        public const string Orange = "Orange";
        public const string Blue = "Blue";
    }
}

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using System.Windows;

    public class ProgressDialog_Enhanced : Window
    {
        /// <summary>
        /// Static record of every running-text call as "brush:text", for example "Green:done" for
        /// text "done" shown in Green; never cleared here.
        /// </summary>
        public static readonly List<string> RunningTexts = new List<string>();

        /// <summary>
        /// The progress members only accept their calls, and nothing else is recorded.
        /// </summary>
        public double MainProgressIncrement { get; set; }
        public double SubProgressIncrement { get; set; }
        public void SetMainOperationText(string text) { }
        public void SetSubTitleText(string text) { }
        public void SetSubOperationText(string text) { }
        public void MainProgressSetComplete() { }
        public void MainProgressStepBy(double step) { }
        public void SubProgressReset() { }
        public void SubProgressStep() { }
        public void ResetRunningText() { }

        public void SetRunningText(string text, string brush)
        {
            RunningTexts.Add(brush + ":" + text);
        }
    }

    public class SpecMigration_ConversionDialog : Window
    {
        /// <summary>
        /// Static set-up read by every instance: Folders feeds FileNamesList, Output is
        /// MigratedFilesLocation and Spec is IsSpec.
        /// </summary>
        public static readonly List<string> Folders = new List<string>();
        public static string Output;
        public static bool Spec = true;

        public SpecMigration_ConversionDialog() { }
        public SpecMigration_ConversionDialog(SpecMigration_ConversionDialog_UseCase useCase) { }

        public bool? ShowDialog()
        {
            // The conversion dialog is always confirmed.
            return true;
        }

        public Dictionary<string, string> FileNamesList
        {
            get
            {
                Dictionary<string, string> names = new Dictionary<string, string>();
                // Maps each folder path to its last path component, for example "/tmp/x/Specs" to
                // "Specs". A path listed twice ends up as one key.
                foreach (string folder in Folders)
                    names[folder] = System.IO.Path.GetFileName(folder);
                return names;
            }
        }

        public bool IsSpec { get { return Spec; } }
        public string MigratedFilesLocation { get { return Output; } }
        /// <summary>
        /// Both locations are empty strings for every instance.
        /// </summary>
        public string LibRefLocation { get { return string.Empty; } }
        public string CADWorxDATAFileLocation { get { return string.Empty; } }
    }

    public class TaskDialog_Enhanced : Window
    {
        /// <summary>The option the user picks; -1 closes the dialog without a choice. Each dialog shown is counted.</summary>
        public static int Pick = -1;
        /// <summary>
        /// Static and never reset here; tests set it to 0 before a run and read how many task
        /// dialogs were shown.
        /// </summary>
        public static int Count;

        public TaskDialog_Enhanced(string title, string header, string text, MessageBoxImage image, StringCollection options) { }
        public TaskDialog_Enhanced(string title, string header, string text, MessageBoxImage image, StringCollection options, StringCollection descriptions) { }
        public TaskDialog_Enhanced(string title, string header, string text, MessageBoxImage image, StringCollection options, StringCollection descriptions, bool canCancel) { }

        /// <summary>
        /// Returns Pick even when the dialog was closed, so a caller reading it after a false
        /// ShowDialog gets -1.
        /// </summary>
        public int SelectedOption { get { return Pick; } }

        public bool? ShowDialog()
        {
            Count++;
            return Pick >= 0;
        }
    }

    /// <summary>
    /// Every progress call is accepted and ignored.
    /// </summary>
    public class ProgressDialog : Window
    {
        public ProgressDialog() { }
        public ProgressDialog(ref Autodesk.ZenlaTro.PnP3dCustomControlLibrary.SnCManager sncManager) { }
        public void ProgressStepTo(double val) { }
        public double ProgressIncrement { get; set; }
        public void SetMainOperationText(string text) { }
        public void SetSubTitleText(string text) { }
        public void SetSubOperationText(string text) { }
        public void ProgressStep() { }
        public void ProgressStepComplete() { }
        public void UpdateLayout() { }
        public void Close() { }
    }

    public class UpgradeMigrationRequiredDialog : Window
    {
        /// <summary>
        /// Static: holds the collection handed to the most recently built dialog, the same object
        /// the caller built, so a test can read the lines that were listed.
        /// </summary>
        public static StringCollection Text;

        public UpgradeMigrationRequiredDialog(StringCollection text)
        {
            Text = text;
        }

        /// <summary>
        /// The upgrade notice is always confirmed.
        /// </summary>
        public bool? ShowDialog() { return true; }
    }

    public class SpecMigration_EditMapping : Window
    {
        public SpecMigration_EditMapping(Common.PnPMap classMap, PnP3dContentMigration.P3dGeometryMap geomMap, Common.PnPMap utilityMap, SpecMigration_ConversionDialog_UseCase type) { }
        /// <summary>
        /// The mapping editor is always closed without confirming.
        /// </summary>
        public bool? ShowDialog() { return false; }
    }

    public class SpecMigration_ErrorReport : Window
    {
        public enum CurrentRole { eOverallReport, eIndividualReport }
        public SpecMigration_ErrorReport(CurrentRole role, string individualLog, string overallLog) { }
        /// <summary>
        /// The error report is always closed without confirming.
        /// </summary>
        public bool? ShowDialog() { return false; }
    }
}
