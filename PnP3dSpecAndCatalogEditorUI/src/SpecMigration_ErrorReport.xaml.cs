/*
 * Builds a read-only text report of a spec conversion run from CSV log files and shows it in a
 * dialog. The constructor's role decides which path runs. The overall role reads one log and
 * groups its rows by status. The individual role first finds this file's row in the overall log to
 * build a header, then groups the rows of the file's own log by error. Both paths fill a list of
 * Run inlines that is appended to ContentNotes in one step. The role and the chosen path stay in
 * fields, so the Help button, F1 and the hyperlink all act on the report being shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.Common;
using System.Collections.Specialized;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for SpecMigration_ErrorReport.xaml
    /// </summary>
    public partial class SpecMigration_ErrorReport : Window
    {
        /// <summary>
        /// Selects which report the dialog builds and which help topic it opens.
        /// </summary>
        public enum CurrentRole
        {
            eOverallReport,
            eIndividualReport,
        };

        /// <summary>
        /// Set once during construction and read by InvokeHelp to pick the help topic.
        /// </summary>
        CurrentRole m_CurrentRole;
        /// <summary>
        /// Holds the path passed for the active role; the hyperlink hands it to Explorer. It stays
        /// empty if the role matches neither branch.
        /// </summary>
        string m_CSVDirectory = string.Empty;

        public SpecMigration_ErrorReport(CurrentRole Role, string IndividualErrorFilePath,
            string OverallErrorFilePath)
        {
            this.InitializeComponent();
            ExtraInitializeComponent(Role, IndividualErrorFilePath, OverallErrorFilePath);
        }

        /// <summary>
        /// Builds all runs into a local list and adds them to ContentNotes at the end. A role that
        /// matches neither branch leaves the report empty. A missing or unreadable file also leaves
        /// it empty, because both readers return early or swallow errors.
        /// </summary>
        private void ExtraInitializeComponent(CurrentRole Role, string IndividualErrorFilePath,
            string OverallErrorFilePath)
        {
            base.Icon = (ImageSource)(HelperUtils.loadIcon(Resourses.SEAppIco));
            m_CurrentRole = Role;

            List<Run> Inlines = new List<Run>();

            if (m_CurrentRole == CurrentRole.eIndividualReport)
            {
                m_CSVDirectory = IndividualErrorFilePath;
                GetIndividualErrorTextContent(ref Inlines, IndividualErrorFilePath, OverallErrorFilePath);
            }

            else if (m_CurrentRole == CurrentRole.eOverallReport)
            {
                m_CSVDirectory = OverallErrorFilePath;
                GetOverallErrorTextContent(ref Inlines, OverallErrorFilePath);
            }

            this.ContentNotes.Inlines.AddRange(Inlines);
        }

        #region ------------------------------------- Event Handlers ---------------------------------------

        /// <summary>
        /// Disables the maximize and minimize boxes once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.DisableMaxmizeAndMinimizBox(this);
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        /// <summary>
        /// Any role other than eIndividualReport gets the overall help topic.
        /// </summary>
        private void InvokeHelp()
        {
            if (m_CurrentRole == CurrentRole.eIndividualReport)
            {
                HelpHookup.InvokeHelp("SpecConversionReportDialog");
            }

            else
            {
                HelpHookup.InvokeHelp("SpecConversionReportDialogOverall");
            }
        }

        /// <summary>
        /// Handled on key up, so F1 gives the same help as the Help button.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                InvokeHelp();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Hyperlink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The path is wrapped in quotes so that a path containing spaces reaches Explorer as
            // one argument.
            Process.Start("explorer.exe", "\"" + m_CSVDirectory + "\"");
        }

        #endregion

        #region ------------------------------- Private Helper Functions ---------------------------------

        /// <summary>
        /// Reads the overall log and emits these runs in order: output folder, conversion date,
        /// total row count, then one block per status value. Columns used are 1 (status key), 3
        /// (value inserted into IDS_SMR_CONVERTED), 4 (source path) and 7 (date). Errors while
        /// reading rows are swallowed by the inner catch, so the reader is still closed and the
        /// runs built so far are kept. Errors from opening the file are swallowed by the outer
        /// catch.
        /// </summary>
        private void GetOverallErrorTextContent(ref List<Run> Inlines, string OverallErrorFilePath)
        {
            try
            {
                if (string.IsNullOrEmpty(OverallErrorFilePath))
                {
                    return;
                }

                // Check if it exists first, otherwise can not open
                if (!File.Exists(OverallErrorFilePath))
                {
                    return;
                }

                CsvReader ErrorFileReader = new CsvReader(OverallErrorFilePath, true);
                ErrorFileReader.Open();

                try
                {
                    // Now extract the data    
                    {
                        Run Headers = new Run();
                        Headers.Text = IDS_SMR_OUTPUTFOLDER;
                        Headers.FontWeight = FontWeights.Bold;
                        Inlines.Add(Headers);

                        Run OutputFolder = new Run();
                        // The folder is the parent of the log file itself, not a path taken from
                        // the CSV.
                        OutputFolder.Text = Directory.GetParent(OverallErrorFilePath)?.ToString() + "\n\n";
                        Inlines.Add(OutputFolder);

                        // Maintain a dictionary containing the results
                        int TotalCount = 0;
                        // Starts as today's date. Only the first row's column 7 is parsed. If that
                        // parse fails, TryParse sets Date to DateTime.MinValue, and that value is
                        // what gets shown.
                        DateTime Date = DateTime.Today;

                        // Key - SMR_SUCCESS, value - List of converted files
                        Dictionary<string, StringCollection> TypesAndFailures = new Dictionary<string, StringCollection>();

                        while (ErrorFileReader.Next())
                        {
                            if (TotalCount == 0)
                            {
                                DateTime.TryParse(ErrorFileReader[7], out Date);
                            }

                            StringCollection SourceFileCollection = null;

                            // Groups rows by the status in column 1. Removing and re-adding the
                            // key stores the same collection again, so rows with the same status
                            // build up under one key. For example, two SUCCESS rows and one ERROR
                            // row give two keys with two and one entries.
                            if (TypesAndFailures.ContainsKey(ErrorFileReader[1]) == false)
                            {
                                SourceFileCollection = new StringCollection();
                            }

                            else
                            {
                                SourceFileCollection = TypesAndFailures[ErrorFileReader[1]];
                            }

                            // Each entry is the source path followed by the formatted text.
                            // AddSuccessPartialFailRuns later passes the whole string through
                            // Path.GetFileName.
                            SourceFileCollection.Add(ErrorFileReader[4] + string.Format(IDS_SMR_CONVERTED, ErrorFileReader[3]));
                            TypesAndFailures.Remove(ErrorFileReader[1]);
                            TypesAndFailures.Add(ErrorFileReader[1], SourceFileCollection);

                            TotalCount += 1;
                        }

                        Run Date1 = new Run();
                        Date1.Text = IDS_SMR_DATECONVERTED;
                        Date1.FontWeight = FontWeights.Bold;
                        Inlines.Add(Date1);

                        Run Date2 = new Run();
                        Date2.Text = Date.ToShortDateString() + "\n\n";
                        Inlines.Add(Date2);

                        Run Totals = new Run();
                        // TotalCount counts data rows, so it is the number of files listed in the
                        // overall log.
                        Totals.Text = string.Format(IDS_SMR_TOTALPROCESSED + "\n\n", TotalCount.ToString());
                        Inlines.Add(Totals);

                        foreach (KeyValuePair<string, StringCollection> ErrorType in TypesAndFailures)
                        {
                            AddSuccessPartialFailRuns(ref Inlines, ErrorType.Key + "\n", ErrorType.Value, Brushes.Black);
                        }
                    }
                }

                catch { }

                ErrorFileReader.Close();   
            }

            catch { }
        }

        /// <summary>
        /// Needs both files to exist. It first scans the overall log for the row whose column 6
        /// equals the individual log path. That row supplies the source file (column 4), the date
        /// (column 7) and the success percentage (column 3). It then groups the individual log's
        /// rows by error type. If no row matches, the header runs are left out but the failure
        /// section is still built.
        /// </summary>
        private void GetIndividualErrorTextContent(ref List<Run> Inlines, string IndividualErrorFilePath, string OverallErrorFilePath)
        {
            try
            {
                if (string.IsNullOrEmpty(IndividualErrorFilePath))
                {
                    return;
                }

                // Check if it exists first, otherwise can not open
                if (!File.Exists(OverallErrorFilePath) || !File.Exists(IndividualErrorFilePath))
                {
                    return;
                }

                CsvReader IndividualErrorFileReader = new CsvReader(IndividualErrorFilePath, true);
                IndividualErrorFileReader.Open();
                
                CsvReader OverallErrorFileReader = new CsvReader(OverallErrorFilePath, true);
                OverallErrorFileReader.Open();

                try
                {
                    // Get the header information first.
                    {
                        while (OverallErrorFileReader.Next())
                        {
                            // This is a plain string comparison, so the path must match exactly,
                            // including case. Only the first matching row is used.
                            if (OverallErrorFileReader[6] == IndividualErrorFilePath)
                            {
                                Run SourceHeader = new Run();
                                SourceHeader.Text = IDS_SMR_SOURCEFILE;
                                SourceHeader.FontWeight = FontWeights.Bold;
                                Inlines.Add(SourceHeader);

                                Run SourceFile = new Run();
                                SourceFile.Text = OverallErrorFileReader[4] + "\n\n";
                                Inlines.Add(SourceFile);

                                Run DateHeader = new Run();
                                DateHeader.Text = IDS_SMR_DATECONVERTED;
                                DateHeader.FontWeight = FontWeights.Bold;
                                Inlines.Add(DateHeader);

                                Run DateValue = new Run();
                                DateValue.Text = OverallErrorFileReader[7] + "\n\n";
                                Inlines.Add(DateValue);

                                Run PercentHeader = new Run();
                                PercentHeader.Text = IDS_SMR_SUCCESSPERCENT;
                                PercentHeader.FontWeight = FontWeights.Bold;
                                Inlines.Add(PercentHeader);

                                Run Percentage = new Run();
                                Percentage.Text = OverallErrorFileReader[3] + "\n\n";
                                Inlines.Add(Percentage);

                                break;
                            }
                        }
                    }

                    // Now extract the component table failure data.    
                    {
                        // Key - Error, value - the list of UDBs that failed conversion.
                        Dictionary<string, StringCollection> TypesAndFailures = new Dictionary<string, StringCollection>();
                        int TotalCount = 0;

                        while (IndividualErrorFileReader.Next())
                        {
                            StringCollection FailureCollection = null;

                            // The error type is the second-to-last column. For example, with 6
                            // columns the key is field 4.
                            if (TypesAndFailures.ContainsKey(IndividualErrorFileReader[IndividualErrorFileReader.FieldNames.Count - 2]) == false)
                            {
                                FailureCollection = new StringCollection();
                                TypesAndFailures.Add(IndividualErrorFileReader[IndividualErrorFileReader.FieldNames.Count - 2], FailureCollection);
                            }

                            else
                            {
                                TypesAndFailures.TryGetValue(IndividualErrorFileReader[IndividualErrorFileReader.FieldNames.Count - 2], out FailureCollection);
                            }

                            StringBuilder FailureRow = new StringBuilder();

                            // The last columns of each row are not values we need, so they are skipped when extracting.
                            for (int RowCount = 0; RowCount < IndividualErrorFileReader.FieldNames.Count - 3; RowCount++)
                            {
                                if (RowCount != 0)
                                {
                                    FailureRow.Append(", ");
                                }

                                FailureRow.Append(IndividualErrorFileReader[RowCount]);
                            }

                            FailureCollection.Add(FailureRow.ToString());

                            TotalCount += 1;
                        }

                        Run TotalTableFailHeader = new Run();
                        // TotalCount is the number of failure rows across all error types.
                        TotalTableFailHeader.Text = string.Format(IDS_SMR_TOTALCOMPONENTSFAILED + "\n\n", TotalCount.ToString());
                        TotalTableFailHeader.FontWeight = FontWeights.Bold;
                        Inlines.Add(TotalTableFailHeader);

                        Run TotalTableHeader = new Run();
                        TotalTableHeader.Text = IDS_SMR_COMPONENTSUNCONVERTED + "\n\n";
                        TotalTableHeader.FontWeight = FontWeights.Bold;
                        Inlines.Add(TotalTableHeader);

                        foreach (KeyValuePair<string, StringCollection> ErrorType in TypesAndFailures)
                        {
                            AddIndividualErrorTypes(ref Inlines, ErrorType);
                        }
                    }
                }

                catch { }

                IndividualErrorFileReader.Close();
                OverallErrorFileReader.Close();
            }

            catch { }
        }
        
        /// <summary>
        /// Does nothing when Conversions is null or empty, so a status with no entries produces no
        /// header. Each entry is cut down to its Path.GetFileName part and drawn in the given
        /// brush. Two newlines close the block.
        /// </summary>
        private void AddSuccessPartialFailRuns(ref List<Run> Inlines, string Header, StringCollection Conversions, Brush Color)
        {
            if (Conversions == null || Conversions.Count <= 0)
            {
                return;
            }

            Run RunHeader = new Run();
            RunHeader.Text = Header;
            RunHeader.FontWeight = FontWeights.Bold;
            Inlines.Add(RunHeader);

            foreach (string Conversion in Conversions)
            {
                Run Run = new Run();
                Run.Text = string.Format("{0}\n", Path.GetFileName(Conversion));
                Run.Foreground = Color;

                Inlines.Add(Run);
            }

            Run NewLine = new Run();
            NewLine.Text = "\n\n";
            Inlines.Add(NewLine);
        }

        /// <summary>
        /// Writes the error type as a bold dark-orange header, then each joined row in orange, then
        /// a blank gap.
        /// </summary>
        private void AddIndividualErrorTypes(ref List<Run> Inlines, KeyValuePair<string, StringCollection> ErrorType)
        {
            if (ErrorType.Value.Count <= 0)
            {
                return;
            }

            Run Header = new Run();
            Header.Text = string.Format("{0}\n", ErrorType.Key);
            Header.FontWeight = FontWeights.Bold;
            Header.Foreground = Brushes.DarkOrange;
            Inlines.Add(Header);

            foreach (string ErrorTable in ErrorType.Value)
            {
                Run Run = new Run();
                Run.Text = string.Format("{0}\n", ErrorTable);
                Run.Foreground = Brushes.Orange;

                Inlines.Add(Run);
            }

            Run NewLine = new Run();
            NewLine.Text = "\n\n";
            Inlines.Add(NewLine);
        }

        #endregion
    }
}
