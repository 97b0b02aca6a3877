/*
 * Migrates external piping content into new spec or catalog packages. MigrateContent first runs an
 * external converter that writes CSV folders and a conversion log, while MigrateContentFromCSV
 * takes CSV folders picked directly in the dialog. Both fill the four static mapping objects
 * through InitializeMappings and create the shared progress dialog, and the later steps read these
 * fields, so they must be set before any import. For each source, ImportSpec or ImportCatalog
 * creates an empty package, reopens it and calls Migrate, which turns each data-table row into a
 * Part and then may add valve actuators. Failed rows gather in a FileMigrationStatus, go to a
 * per-package error log, and a summary log of all sources is written before the completion dialog.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Windows;
using System.Diagnostics;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;

using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dContentMigration;



namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using PartsRepository = global::Autodesk.ZenlaTro.PartsRepository.PartsRepository;
    using Guid = global::System.Guid;

    /// <summary>
    /// All members are static, so the mapping, file-name and progress fields below are shared by
    /// every call in the process. A run reads whatever the last InitializeMappings or
    /// EditMigrationMapping call stored in them.
    /// </summary>
    public class SpecMigration
    {
        /// <summary>
        /// The four mapping file names and the content base key are set together by SetMapingFiles
        /// from the import type. InitializeMappings and EditMigrationMapping then hand them to the
        /// mapping constructors.
        /// </summary>
        private static string clsMappingFile = string.Empty;
        private static string geoMappingFile = string.Empty;
        private static string utlMappingFile = string.Empty;
        private static string micMappingFile = string.Empty;
        private static string contentBase = string.Empty;
        /// <summary>
        /// Progress dialog created by each entry point before any import starts. Migrate,
        /// MigrateDataTable and AddValveActuators write to it without a null check, so they rely on
        /// that order.
        /// </summary>
        private static ProgressDialog_Enhanced m_PDE = null;

        /// <summary>
        /// Loaded by InitializeMappings, which first resets all four to null. After a failed load
        /// at least one of them stays null, so the null test there reports the failure.
        /// </summary>
        private static global::Autodesk.ZenlaTro.PnP3dContentMigration.PnP3dEXTToP3dClassMapping m_ClassMapping = null;
        private static global::Autodesk.ZenlaTro.PnP3dContentMigration.PnP3dEXTToP3dGeometryMapping m_GeometryMapping = null;
        private static global::Autodesk.ZenlaTro.PnP3dContentMigration.PnP3dEXTToP3dUtilityMapping m_UtilityMapping = null;
        private static global::Autodesk.ZenlaTro.PnP3dContentMigration.PnP3dEXTToP3dMiscMapping m_MiscMapping = null;
        /// <summary>
        /// Owner of every dialog opened by this class. It stays null until ParentWindow is
        /// assigned, and then the dialogs open without an owner.
        /// </summary>
        private static System.Windows.Window m_ParentWindow = null;

        /// <summary>
        /// Write-only, so callers can set the owner window but never read it back.
        /// </summary>
        static public Window ParentWindow
        {
            set
            {
                m_ParentWindow = value;
            }
        }

        /// <summary>
        /// Full flow for the MDB and Txt cases: load mappings, clear the temp folder, ask for
        /// inputs, run the matching converter exe, then read the converter's log and import each
        /// listed CSV folder as a spec or catalog. A mapping failure shows a message and stops
        /// before any dialog or process is started.
        /// </summary>
        static public void MigrateContent(SpecMigration_ConversionDialog_UseCase importType)
        {
            if (!InitializeMappings(importType))
            {
                global::System.Windows.Forms.MessageBox.Show(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_MISSINGMAPPINGFILES);
                return;
            }


            // These locals are filled by the conversion dialog through ref parameters. They keep
            // their empty defaults when it returns false.
            global::System.Collections.Specialized.StringCollection ExternalFiles = new StringCollection();
            string MigratedFilesLocation = string.Empty;
            bool bCvtToSpec = true;
            string LibRefLocation = string.Empty;
            string CADWorxDATAFileLocation = string.Empty;
            // Removes the helper's temp directory with all of its contents, and any failure is
            // ignored. The same cleanup runs again after the log has been processed.
            DeleteTempFiles();
            if (!InvokeConversionDialog(ref ExternalFiles, ref MigratedFilesLocation, ref LibRefLocation, ref CADWorxDATAFileLocation, ref bCvtToSpec, importType))
            {
                return;
            }

            // The selected source paths come first on the converter command line. In the Txt case
            // two further paths are appended after them.
            List<string> commandLineArgs = new List<string>();
            foreach (string ExternalFile in ExternalFiles)
            {
                commandLineArgs.Add(ExternalFile);
            }

            int numConversionFiles = ExternalFiles.Count;



            m_PDE = new ProgressDialog_Enhanced();
            m_PDE.Owner = m_ParentWindow;
            // ExternalFiles is never empty here, because InvokeConversionDialog returns false for
            // an empty list, so the divisor is at least 1. For example, 4 sources give 25 per
            // source, and Migrate later spreads each 25 over the data files of that source.
            m_PDE.MainProgressIncrement = 100.0d / numConversionFiles;
            m_PDE.SetMainOperationText(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_INITIALIZING);
            m_PDE.Show();




            //
            // invoke conversion exe with the path selection
            //
            string exeName = string.Empty;
            // The exe is named without a folder, so it is found by the normal process search from
            // the running application. Any other import type leaves the method here, with the
            // progress dialog already shown.
            if (importType == SpecMigration_ConversionDialog_UseCase.eImportFromMDB)
            {
                exeName = "PnP3dAPtoCSVConverter.exe";
            }
            else if (importType == SpecMigration_ConversionDialog_UseCase.eImportFromTxt)
            {
                exeName = "PnP3dCWtoCSVConverter.exe";
                // Both paths are appended even when empty, in which case each becomes a quoted
                // empty argument "" on the command line.
                commandLineArgs.Add(LibRefLocation);
                commandLineArgs.Add(CADWorxDATAFileLocation);
            }
            else
            {
                return;
            }

            // The converter runs hidden and without the shell, each argument quoted so that paths
            // with spaces stay whole, and the call blocks until it exits.
            ProcessStartInfo csvConverterInfo = new ProcessStartInfo();
            csvConverterInfo.FileName = exeName;
            csvConverterInfo.CreateNoWindow = true;
            foreach (string commandLineArg in commandLineArgs)
            {
                // Arguments starts as null, and concatenating onto null yields just the new text.
                // For the paths a.mdb and b c.mdb the result is "a.mdb" "b c.mdb" with each path
                // in quotes and a trailing space.
                csvConverterInfo.Arguments += "\"" + commandLineArg + "\" ";
            }
            csvConverterInfo.UseShellExecute = false;

            Process csvConverter = new Process();
            csvConverter.StartInfo = csvConverterInfo;
            csvConverter.Start();
            // This blocks the calling UI thread until the converter ends. The exit code is not
            // read, so success is judged only by the log file checked below.
            csvConverter.WaitForExit();
            csvConverter.Dispose();


            //
            // parse the log file and run through the migration cycle
            //
            string logFilePath = SpecMigration_Helper.GetCSVConversionLogFilePath();
            // Without the log nothing can be imported. The progress bar is completed and the
            // method returns without writing the summary log or showing the completion dialog.
            if ((string.IsNullOrEmpty(logFilePath)) || (!File.Exists(logFilePath)))
            {
                global::System.Windows.Forms.MessageBox.Show(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_MIGRATIONFAILED);
                m_PDE.MainProgressSetComplete();
                return;
            }
            ArrayList MigrationStatuses = new ArrayList();
            // The second argument is the same TSV flag that MigrateDataTable passes, so the
            // converter log is read as a tab-separated file with a header row.
            CsvReader logReader = new CsvReader(logFilePath, true);
            logReader.Open();
            while (logReader.Next())
            {
                FileMigrationStatus migrationOutcome = new FileMigrationStatus();
                // Each log row names one converted source file and the folder holding its CSV
                // output. Every row shares the same destination folder.
                migrationOutcome.SourceFilePath = logReader[SpecMigration_Helper.LogFileHeader_FileName];
                migrationOutcome.CSVFolder = logReader[SpecMigration_Helper.LogFileHeader_FolderName];
                migrationOutcome.DestFolder = MigratedFilesLocation;

                // The FileType column does double duty. An empty value or the error marker means
                // the conversion failed, and the Status text becomes the details. Otherwise it
                // carries the spec flag, compared case-insensitively with bool.ToString(), so
                // "true" or "TRUE" selects a spec and "false" a catalog. Any other value is also
                // recorded only as details.
                if ((string.IsNullOrEmpty(logReader[SpecMigration_Helper.LogFileHeader_FileType])) ||
                    (string.Compare(logReader[SpecMigration_Helper.LogFileHeader_FileType], SpecMigration_Helper.ErrorType_Error, true) == 0) ||
                    (string.Compare(logReader[SpecMigration_Helper.LogFileHeader_FileType], SpecMigration_Helper.ErrorType_Error, true) == 0))
                {
                    migrationOutcome.MigrationDetails = logReader[SpecMigration_Helper.LogFileHeader_Status];
                }
                else
                {
                    m_PDE.SetMainOperationText(string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CONVERTING, migrationOutcome.SourceFileName));
                    if (string.Compare(logReader[SpecMigration_Helper.LogFileHeader_FileType], true.ToString(), true) == 0)
                    {
                        migrationOutcome.Spec = true;
                        ImportSpec(ref migrationOutcome);
                    }
                    else if (string.Compare(logReader[SpecMigration_Helper.LogFileHeader_FileType], false.ToString(), true) == 0)
                    {
                        migrationOutcome.Spec = false;
                        ImportCatalog(ref migrationOutcome);
                    }
                    else
                    {
                        migrationOutcome.MigrationDetails = logReader[SpecMigration_Helper.LogFileHeader_Status];
                    }
                }
                // A status is added for every log row, including failed or unknown ones, so the
                // summary log lists conversions that were never imported too.
                MigrationStatuses.Add(migrationOutcome);
            }
            logReader.Close();
            // Order: summary log first, then temp cleanup, then completing the progress bar. The
            // completion dialog comes last because it reads the summary log from the destination
            // folder.
            WriteOverAllErrorLog(ref MigrationStatuses, MigratedFilesLocation);
            DeleteTempFiles();
            m_PDE.MainProgressSetComplete();
            InvokeConversionCompleteDialog(ref MigrationStatuses, MigratedFilesLocation);
        }

        /// <summary>
        /// CSV variant: no converter process runs, and the dialog returns CSV folders, of which
        /// only those that exist as directories are kept. One spec-or-catalog choice applies to all
        /// of them. A mapping load failure returns silently here, and the temp folder is not
        /// touched.
        /// </summary>
        static public void MigrateContentFromCSV()
        {
            if (!InitializeMappings(SpecMigration_ConversionDialog_UseCase.eImportFromCSV))
            {
                return;
            }
            global::System.Collections.Specialized.StringCollection ExternalFiles = new StringCollection();
            bool bCvtToSpec = true;
            string MigratedFilesLocation = string.Empty;
            string LibRefLocation = string.Empty;
            string CADWorxDATAFileLocation = string.Empty;
            if (!InvokeConversionDialog(ref ExternalFiles, ref MigratedFilesLocation, ref LibRefLocation, ref CADWorxDATAFileLocation, ref bCvtToSpec, SpecMigration_ConversionDialog_UseCase.eImportFromCSV))
            {
                return;
            }

            int numConversionFiles = ExternalFiles.Count;
            m_PDE = new ProgressDialog_Enhanced();
            m_PDE.Owner = m_ParentWindow;
            m_PDE.MainProgressIncrement = 100.0d / numConversionFiles;
            m_PDE.SetMainOperationText(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_INITIALIZING);
            m_PDE.Show();

            ArrayList MigrationStatuses = new ArrayList();

            //
            //  parse the source csv files (each folder type to a seperate file) and run through the migration cycle
            //
            foreach (string ExternalFile in ExternalFiles)
            {
                FileMigrationStatus migrationOutcome = new FileMigrationStatus();
                migrationOutcome.SourceFilePath = ExternalFile;
                // The chosen folder serves as both the source path and the CSV folder.
                // RunSpecInitialization and RunCatalogInitialization then name the package after
                // it, so the folder …\Pipes yields a package named Pipes.
                migrationOutcome.CSVFolder = ExternalFile;
                migrationOutcome.DestFolder = MigratedFilesLocation;
                m_PDE.SetMainOperationText(string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CONVERTING, System.IO.Path.GetFileName(ExternalFile)));

                if (bCvtToSpec)
                {
                    migrationOutcome.Spec = true;
                    ImportSpec(ref migrationOutcome);
                }
                else
                {
                    migrationOutcome.Spec = false;
                    ImportCatalog(ref migrationOutcome);
                }

                MigrationStatuses.Add(migrationOutcome);
            }
            WriteOverAllErrorLog(ref MigrationStatuses, MigratedFilesLocation);
            m_PDE.MainProgressSetComplete();

            InvokeConversionCompleteDialog(ref MigrationStatuses, MigratedFilesLocation);
        }

        /// <summary>
        /// Returns true only when all four mapping objects were built. Any exception, including the
        /// unsupported-type exception from SetMapingFiles, becomes false, and MigrateContent
        /// reports that as missing mapping files.
        /// </summary>
        private static bool InitializeMappings(SpecMigration_ConversionDialog_UseCase importType)
        {
            m_ClassMapping = null;
            m_GeometryMapping = null;
            m_UtilityMapping = null;
            m_MiscMapping = null;
            try
            {
                SetMapingFiles(importType);
                m_ClassMapping = new PnP3dEXTToP3dClassMapping(contentBase, clsMappingFile);
                m_GeometryMapping = new PnP3dEXTToP3dGeometryMapping(geoMappingFile);
                m_UtilityMapping = new PnP3dEXTToP3dUtilityMapping(utlMappingFile);
                m_MiscMapping = new PnP3dEXTToP3dMiscMapping(micMappingFile);
            }
            catch
            {
                return false;
            }

            if ((m_ClassMapping == null) ||
                (m_GeometryMapping == null) ||
                (m_UtilityMapping == null) ||
                (m_MiscMapping == null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Chooses the four file names and the content base from the import type. The CSV case
        /// shares its content base with the MDB case but uses its own mapping files. An unknown
        /// type throws, which InitializeMappings and EditMigrationMapping both catch.
        /// </summary>
        private static void SetMapingFiles(SpecMigration_ConversionDialog_UseCase importType)
        {
            if (importType == SpecMigration_ConversionDialog_UseCase.eImportFromMDB)
            {
                clsMappingFile = "ATPToP3dClassMapping.xml";
                geoMappingFile = "ATPtoP3DGeometryMapping.xml";
                utlMappingFile = "ATPToP3dUtilityMapping.xml";
                micMappingFile = "ATPToP3dMiscMapping.xml";
                contentBase = "ATP_BASE";
            }
            else if (importType == SpecMigration_ConversionDialog_UseCase.eImportFromTxt)
            {
                clsMappingFile = "CWToP3dClassMapping.xml";
                geoMappingFile = "CWtoP3DGeometryMapping.xml";
                utlMappingFile = "CWToP3dUtilityMapping.xml";
                micMappingFile = "CWToP3dMiscMapping.xml";
                contentBase = "CW_BASE";
            }
            else if (importType == SpecMigration_ConversionDialog_UseCase.eImportFromCSV)
            {
                clsMappingFile = "CSVToP3dClassMapping.xml";
                geoMappingFile = "CSVtoP3DGeometryMapping.xml";
                utlMappingFile = "CSVToP3dUtilityMapping.xml";
                micMappingFile = "CSVToP3dMiscMapping.xml";
                contentBase = "ATP_BASE";
            }
            else
            {
                throw new Exception("Not support type.");
            }
        }

        /// <summary>
        /// Simpler dialog variant that keeps only chosen entries that exist as files. It then
        /// requires a non-empty list and an existing destination folder.
        /// </summary>
        private static bool InvokeConversionDialog(ref StringCollection ExternalFiles, ref string MigratedFilesLocation)
        {
            try
            {
                SpecMigration_ConversionDialog conversionDlg = new SpecMigration_ConversionDialog();
                conversionDlg.Owner = m_ParentWindow;
                Nullable<bool> dlgDialogResult = conversionDlg.ShowDialog();
                if (dlgDialogResult.Value == false)
                {
                    return false;
                }
                foreach (KeyValuePair<string, string> FileName in conversionDlg.FileNamesList)
                {
                    if (File.Exists(FileName.Key))
                    {
                        ExternalFiles.Add(FileName.Key);
                    }
                }
                if (ExternalFiles.Count <= 0)
                {
                    return false;
                }
                MigratedFilesLocation = conversionDlg.MigratedFilesLocation;
                if ((string.IsNullOrEmpty(MigratedFilesLocation)) || (!Directory.Exists(MigratedFilesLocation)))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the dialog was accepted, at least one source is kept and the
        /// destination folder exists. For CSV only existing directories are kept, while every entry
        /// passes for the other use cases. If ShowDialog returns null, reading Value throws
        /// InvalidOperationException, which the catch turns into false.
        /// </summary>
        private static bool InvokeConversionDialog(ref StringCollection ExternalFiles, ref string MigratedFilesLocation, ref string LibRefLocation, ref string CADWorxDATAFileLocation, ref bool bIsSpec, SpecMigration_ConversionDialog_UseCase UseCase)
        {
            try
            {
                SpecMigration_ConversionDialog conversionDlg = new SpecMigration_ConversionDialog(UseCase);
                conversionDlg.Owner = m_ParentWindow;
                Nullable<bool> dlgDialogResult = conversionDlg.ShowDialog();
                if (dlgDialogResult.Value == false)
                {
                    return false;
                }
                foreach (KeyValuePair<string, string> FileName in conversionDlg.FileNamesList)
                {
                    if ((Directory.Exists(FileName.Key)) || (UseCase != SpecMigration_ConversionDialog_UseCase.eImportFromCSV))
                    {
                        ExternalFiles.Add(FileName.Key);
                    }
                }
                // IsSpec is copied before the remaining checks, so the caller's flag may change
                // even when false is returned. The two extra paths are copied only on success.
                bIsSpec = conversionDlg.IsSpec;
                if (ExternalFiles.Count <= 0)
                {
                    return false;
                }
                MigratedFilesLocation = conversionDlg.MigratedFilesLocation;
                if ((string.IsNullOrEmpty(MigratedFilesLocation)) || (!Directory.Exists(MigratedFilesLocation)))
                {
                    return false;
                }
                LibRefLocation = conversionDlg.LibRefLocation;
                CADWorxDATAFileLocation = conversionDlg.CADWorxDATAFileLocation;
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Creates an empty spec package, reopens it with AutoAccept off, fills it through Migrate
        /// and commits the work with one AcceptChanges before closing. DestFilePath is recorded
        /// before opening, so the summary lists the package even if a later step fails. Exceptions
        /// are swallowed, and the status keeps whatever details were already set.
        /// </summary>
        private static void ImportSpec(ref FileMigrationStatus MigrationOutcome)
        {
            try
            {
                string PackageSpecPath = RunSpecInitialization(ref MigrationOutcome);
                if ((string.IsNullOrEmpty(PackageSpecPath)) ||
                    (!File.Exists(PackageSpecPath)))
                {
                    MigrationOutcome.MigrationDetails = global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_STATUS_CANNOTUPDATESPEC;
                    return;
                }
                MigrationOutcome.DestFilePath = PackageSpecPath;

                PipePartSpecification psp = PipePartSpecification.OpenSpecification(PackageSpecPath);
                if (psp == null)
                {
                    MigrationOutcome.MigrationDetails = global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_STATUS_CANNOTUPDATESPEC;
                    return;
                }
                psp.AutoAccept = false;
                // Migrate takes the repository by ref, and a ref argument must be a variable of
                // exactly the parameter type, hence this base-typed copy.
                PartsRepository pr = psp;
                Migrate(ref pr, ref MigrationOutcome);
                pr.AcceptChanges();
                pr.Close();
                pr.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same steps as ImportSpec, but for a catalog opened with AutoAccept on. A failed create
        /// and a failed open are reported with different status texts.
        /// </summary>
        private static void ImportCatalog(ref FileMigrationStatus MigrationOutcome)
        {
            try
            {
                string PackageCatalogPath = RunCatalogInitialization(ref MigrationOutcome);
                if ((string.IsNullOrEmpty(PackageCatalogPath)) ||
                    (!File.Exists(PackageCatalogPath)))
                {
                    MigrationOutcome.MigrationDetails = global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_STATUS_CANNOTCREATECATALOG;
                    return;
                }
                MigrationOutcome.DestFilePath = PackageCatalogPath;

                PipePartCatalog psp = PipePartCatalog.OpenCatalog(PackageCatalogPath);
                if (psp == null)
                {
                    MigrationOutcome.MigrationDetails = global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_STATUS_CANNOTUPDATECATALOG;
                    return;
                }
                psp.AutoAccept = true;
                PartsRepository pr = psp;
                Migrate(ref pr, ref MigrationOutcome);
                pr.AcceptChanges();
                pr.Close();
                pr.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates an empty spec package in the destination folder and returns its path, or an
        /// empty string on any exception, which ImportSpec reports as a failure. For a source named
        /// Carbon.mdb the path is DestFolder\Carbon plus the spec package extension. The schema
        /// file comes from the local environment path.
        /// </summary>
        private static string RunSpecInitialization(ref FileMigrationStatus MigrationOutcome)
        {
            try
            {
                string SpecSchemaFile = Path.Combine(RegUtils.GetLocalMachineVerticalEnvPath(), "Pn3DSpecSchema.dcfx");
                string Name = Path.GetFileNameWithoutExtension(MigrationOutcome.SourceFilePath);
                if (string.IsNullOrEmpty(Name))
                {
                    // A path ending in a separator has no file-name part. In that case the
                    // directory part of the path is used as the name instead.
                    Name = Path.GetDirectoryName(MigrationOutcome.SourceFilePath);
                }
                string PackageSpecPath = Path.Combine(MigrationOutcome.DestFolder, string.Format("{0}.{1}", Name, PipePartSpecification.PackageFileExtension));
                PipePartSpecification psp = PipePartSpecification.CreateSpecificationPackage(Name,
                        PackageSpecPath, SpecSchemaFile);
                psp.AcceptChanges();
                psp.Close();
                psp.Dispose();
                return PackageSpecPath;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Catalog counterpart of RunSpecInitialization. It builds the same name and uses the
        /// catalog data-file extension, then creates a SQLite-backed catalog at that path, sets
        /// ContentType to "Standard" and commits before closing.
        /// </summary>
        private static string RunCatalogInitialization(ref FileMigrationStatus MigrationOutcome)
        {
            try
            {
                string CatSchemaFile = Path.Combine(RegUtils.GetLocalMachineVerticalEnvPath(), "Pn3DCatalogSchema.dcfx");
                string Name = Path.GetFileNameWithoutExtension(MigrationOutcome.SourceFilePath);
                if (string.IsNullOrEmpty(Name))
                {
                    Name = Path.GetDirectoryName(MigrationOutcome.SourceFilePath);
                }
                string PackageCatalogPath = Path.Combine(MigrationOutcome.DestFolder, string.Format("{0}.{1}", Name, PipePartCatalog.DataFileExtension));

                string CatName = Name;

                // The catalog is reached through a database link. The package path becomes the
                // SQLite "Data Source" value, so the catalog file is created at exactly the path
                // that is returned.
                PnPDatabaseLink pdl = new PnPDatabaseLink();
                pdl.DatabaseEngine = PnPDatabase.SQLiteEngineClass;
                pdl.Add("Data Source", PackageCatalogPath);

                PipePartCatalog psp = PipePartCatalog.CreateCatalog(CatName, pdl, CatSchemaFile);

                psp.ContentType = "Standard";
                psp.AcceptChanges();
                psp.Close();
                psp.Dispose();
                return PackageCatalogPath;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Fills an open repository from one CSV folder. It adds base properties once, migrates
        /// each CSV or TSV data table in turn, then handles actuators, and writes an error log only
        /// when rows failed. Failure to find data sets MigrationDetails and returns before anything
        /// is added.
        /// </summary>
        private static void Migrate(ref PartsRepository PR, ref FileMigrationStatus MigrationOutcome)
        {
            if (PR == null)
            {
                MigrationOutcome.MigrationDetails = global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_STATUS_CANNOTCREATESPEC;
                return;
            }

            // The CSV folder is checked first, because GetDataTablesDirectory creates the data
            // tables folder under it (and throws where it cannot).
            if ((string.IsNullOrEmpty(MigrationOutcome.CSVFolder)) ||
                (!Directory.Exists(MigrationOutcome.CSVFolder)))
            {
                MigrationOutcome.MigrationDetails = global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_STATUS_CANNOTOPENCSVDATA;
                return;
            }

            string ExternalRootDir = SpecMigration_Helper.GetDataTablesDirectory(MigrationOutcome.CSVFolder);

            // All files are listed whatever their extension. Only .csv and .tsv names pass the
            // test in the loop, but this count still sets the sub-progress step.
            string[] CsvFiles = Directory.GetFiles(ExternalRootDir);

            if (CsvFiles.Count() == 0)
            {
                MigrationOutcome.MigrationDetails = global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_STATUS_CANNOTOPENCSVDATA;
                return;
            }

            m_PDE.ResetRunningText();
            m_PDE.SubProgressReset();
            // With 5 files in the folder each step is 20 on the sub bar, and each data table also
            // moves the main bar by MainProgressIncrement/5. With 4 sources that is 25/5 = 5.
            m_PDE.SubProgressIncrement = 100.0d / CsvFiles.Count();

            // Base-level properties must exist as columns before any row is written, so they are
            // added once here rather than per table.
            AddNewPropertiesAtBaseLevel(ref PR);

            foreach (string strCsvFile in CsvFiles)
            {
                if (!string.IsNullOrEmpty(strCsvFile))
                {
                    if ((string.Compare(Path.GetExtension(strCsvFile), SpecMigration_Helper.CSVFileExtention, true) == 0) || 
                        (string.Compare(Path.GetExtension(strCsvFile), SpecMigration_Helper.TSVFileExtention, true) == 0))
                    {
                        m_PDE.SetSubOperationText(string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_MIGRATINGPARTS, Path.GetFileNameWithoutExtension(strCsvFile)));
                        // The hardcode rule list is rebuilt from the misc mapping for every data
                        // file, even though its content does not depend on the file.
                        ArrayList HardcodePropertiesList = FetchHardcodePropertiesList();
                        MigrateDataTable(ref PR, strCsvFile, ref HardcodePropertiesList, ref MigrationOutcome);
                        m_PDE.SubProgressStep();
                        m_PDE.MainProgressStepBy(m_PDE.MainProgressIncrement / CsvFiles.Count());
                    }
                }
            }

            // Actuators run after every table, because they query the valves that these tables
            // created.
            AddValveActuators(ref PR, ref MigrationOutcome);

            // The per-package error log is named after the repository and written only when at
            // least one row failed, so LogFilePath stays unset otherwise.
            if (MigrationOutcome.ErrorPartCount > 0)
            {
                WriteErrorLog(PR.Name, ref MigrationOutcome);
            }
        }

        /// <summary>
        /// Turns each hardcode item of the misc mapping into a HardcodeProperty for
        /// SetHardcodedValues. A name containing the port number delimiter is split into a port
        /// name (PORTSUFFIX plus the number) and a property name. An item whose port name cannot be
        /// parsed, whose comparer names neither STRING nor NUMBER, or that throws is left out of
        /// the list.
        /// </summary>
        private static ArrayList FetchHardcodePropertiesList()
        {
            ArrayList HardcodePropertiesList = new ArrayList();

            foreach (P3dHardcodeItem hardcodeItem in m_MiscMapping.BaseMap.HardcodeItemCollection)
            {
                HardcodeProperty hardcodeProperty = new HardcodeProperty();
                try
                {
                    hardcodeProperty.PartType = hardcodeItem.PartType;
                    hardcodeProperty.PropertyComparer = hardcodeItem.PropertyComparer;
                    hardcodeProperty.PropertyValue = hardcodeItem.PropertyValue;
                    hardcodeProperty.HardcodePropertyValue = hardcodeItem.HardcodePropertyValue;

                    // For example, a name made of X, the delimiter and 2 targets property X on the
                    // port named PORTSUFFIX+"2". The match name and the name to write are parsed
                    // separately, so either may be a port property.
                    if (IsPortPropertyName(hardcodeItem.Name))
                    {
                        string PortPropertyName = string.Empty;
                        int PortNumber = -1;
                        if (!FetchPortNumberAndPropertyName(hardcodeItem.Name, ref PortPropertyName, ref PortNumber))
                        {
                            continue;
                        }
                        hardcodeProperty.IsPortProperty = true;
                        hardcodeProperty.PortName = PnP3dEXTToP3dClassMapping.PORTSUFFIX + PortNumber.ToString();
                        hardcodeProperty.PropertyName = PortPropertyName;
                    }
                    else
                    {
                        hardcodeProperty.PropertyName = hardcodeItem.Name;
                    }

                    if (IsPortPropertyName(hardcodeItem.HardcodePropertyName))
                    {
                        string PortPropertyName = string.Empty;
                        int PortNumber = -1;
                        if (!FetchPortNumberAndPropertyName(hardcodeItem.HardcodePropertyName, ref PortPropertyName, ref PortNumber))
                        {
                            continue;
                        }
                        hardcodeProperty.IsHardcodePortProperty = true;
                        hardcodeProperty.HardcodePortName = PnP3dEXTToP3dClassMapping.PORTSUFFIX + PortNumber.ToString();
                        hardcodeProperty.HardcodePropertyName = PortPropertyName;
                    }
                    else
                    {
                        hardcodeProperty.HardcodePropertyName = hardcodeItem.HardcodePropertyName;
                    }

                    // The comparer is matched case-insensitively by substring only to pick the
                    // comparison kind. SetHardcodedValues later requires the exact words
                    // STRINGEQUALS or NUMBEREQUALS before it counts a match.
                    if (hardcodeItem.PropertyComparer.ToUpper().Contains("STRING"))
                    {
                        hardcodeProperty.IsStringComparison = true;
                    }
                    else if (hardcodeItem.PropertyComparer.ToUpper().Contains("NUMBER"))
                    {
                        hardcodeProperty.IsStringComparison = false;
                    }
                    else
                    {
                        continue;
                    }

                    HardcodePropertiesList.Add(hardcodeProperty);
                }
                catch
                {
                }
            }

            return HardcodePropertiesList;
        }

        /// <summary>
        /// Adds each base-level mapped property that the EngineeringItems table lacks as a string
        /// column of size 16 with an empty default. A failure for one property skips just that
        /// property.
        /// </summary>
        private static void AddNewPropertiesAtBaseLevel(ref PartsRepository PR)
        {
            try
            {
                foreach (PnPPropertyPair p in m_ClassMapping.FindBasePropertiesMapping())
                {
                    try
                    {
                        if (!PR.GetPartTable(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.EngineeringItems).AllColumns.Contains(p.Name))
                        {
                            PR.AddPartProperty(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.EngineeringItems, new PartProperty(p.Name, typeof(string), 16, string.Empty));
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Converts each row of one CSV or TSV file into a Part and adds it to the repository. A
        /// row that throws is either ignored, when its class is on the ignore list, or recorded as
        /// an error row with a hint. A header-less file throws into the outer catch, so nothing
        /// from it is counted.
        /// </summary>
        private static void MigrateDataTable(ref PartsRepository PR, string DataFile, ref ArrayList HardcodePropertiesList, ref FileMigrationStatus MigrationOutcome)
        {
            bool bIsTSV = false;
            if (string.Compare(Path.GetExtension(DataFile), SpecMigration_Helper.TSVFileExtention, true) == 0)
            {
                bIsTSV = true;
            }

            CsvReader csvReader = new CsvReader(DataFile, bIsTSV);
            csvReader.Open();
            try
            {
                // Parsed geometry expressions, keyed case-insensitively by their text. They live
                // for this file only, so each distinct expression is parsed once and reused on
                // every row.
                Dictionary<string, PnPQryNode> pexpr = new Dictionary<string, PnPQryNode>(StringComparer.InvariantCultureIgnoreCase);

                StringCollection FieldNames = csvReader.FieldNames;
                if ((FieldNames == null) || (FieldNames.Count <= 0))
                {
                    throw new Exception("Empty File");
                }
                string strHint = string.Empty;

                StringCollection pSizeGuidProps = GetPartSizeIDDeterministicProperties();
                StringCollection pFamGuidProps = GetPartFamilyIDDeterministicProperties();

                while (csvReader.Next())
                {
                    // Counted before any check, so ignored and failed rows are included in
                    // TotalPartCount as well.
                    MigrationOutcome.TotalPartCount++;
                    try
                    {
                        string externalClassName = csvReader[SpecMigration_Helper.P3D_Prop_ClassName];
                        string nativeClassName = m_ClassMapping.FindNativeClassName(externalClassName);
                        strHint = string.Empty;
                        if ((string.IsNullOrEmpty(nativeClassName)))
                        {
                            strHint = string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_HINT_INVALIDCLASSMAPPING, externalClassName);
                            // The literal "[Hint]" joins the error text and the hint. The catch
                            // below splits on it to fill the error and details columns of the
                            // error log.
                            throw new Exception(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CANNOTFINDCLASS + "[Hint]" + strHint);
                        }
                        // Catalogs store valves under the ValveBody class. AddValveActuators
                        // queries that same class for catalogs for this reason.
                        if ((!MigrationOutcome.Spec) && (string.Compare(nativeClassName, Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.Valve, true) == 0))
                        {
                            nativeClassName = Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ValveBody;
                        }
                        
                        // The steps run in a fixed order. Record ids and the script come first,
                        // and ports must exist before SetNonGeomProperties, which indexes P.Ports
                        // by position, and before SetHardcodedValues, which looks ports up by
                        // name. The ISO step reads the definition already on the part.
                        Part P = PR.NewPart(nativeClassName);

                        if (!SetRecordIds(ref P, ref PR, ref csvReader, ref pSizeGuidProps, ref pFamGuidProps))
                        {
                            throw new Exception(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CANNOTSETRECORDIDS);
                        }
                        strHint = string.Empty;
                        if (!SetScript(ref P, ref csvReader, pexpr, ref strHint))
                        {
                            throw new Exception(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CANNOTSETGEOMDATA + "[Hint]" + strHint);
                        }
                        strHint = string.Empty;
                        if (!SetPorts(ref P, ref csvReader, ref strHint))
                        {
                            throw new Exception(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CANNOTSETPORTDATA + "[Hint]" + strHint);
                        }

                        SetNonGeomProperties(ref P, ref csvReader);

                        SetContentISOSymbolDefinition(ref P, ref csvReader);

                        SetHardcodedValues(ref P, ref HardcodePropertiesList, ref csvReader);

                        // The part is added only after every step succeeded. A throw anywhere
                        // above leaves it out of the repository.
                        PR.AddPart(P);
                        string strRunningText = csvReader[m_MiscMapping.BaseMap.RunningTextProperty].ToString();
                        m_PDE.SetRunningText(strRunningText, Brushes.Green);
                    }
                    catch (System.Exception e)
                    {
                        // The running text is gray for ignored classes and orange for real
                        // failures. Only the orange case adds an error row and raises
                        // ErrorPartCount.
                        string externalClassName = csvReader[SpecMigration_Helper.P3D_Prop_ClassName];
                        if (m_MiscMapping.BaseMap.ClassNamesIgnoreList.Contains(externalClassName))
                        {
                            string strRunningText = csvReader[m_MiscMapping.BaseMap.RunningTextProperty].ToString();
                            m_PDE.SetRunningText(strRunningText, Brushes.LightGray);
                        }
                        else
                        {
                            string strRunningText = csvReader[m_MiscMapping.BaseMap.RunningTextProperty].ToString();
                            m_PDE.SetRunningText(strRunningText, Brushes.Orange);
                            StringCollection ErrorLogValues = new StringCollection();
                            // Values follow the order of ErrorLogPropertyNames, matching the
                            // header that WriteErrorLog writes. The FileName and TableName columns
                            // take the data file name, and a column that cannot be read gives an
                            // empty value, so every row has one value per header column.
                            foreach (string ErrorLogProperty in GetErrorLogPropertyNames())
                            {
                                try
                                {
                                    if ((string.Compare(ErrorLogProperty, SpecMigration_Helper.LogFileHeader_FileName, true) == 0) || 
                                        (string.Compare(ErrorLogProperty, SpecMigration_Helper.LogFileHeader_TableName, true) == 0))
                                    {
                                        ErrorLogValues.Add(Path.GetFileNameWithoutExtension(DataFile));
                                    }
                                    else
                                    {
                                        ErrorLogValues.Add(csvReader[ErrorLogProperty]);
                                    }
                                }
                                catch
                                {
                                    ErrorLogValues.Add(string.Empty);
                                }
                            }
                            string[] strArry = new string[] { "[Hint]" };
                            // "Cannot find class[Hint]Foo" splits into "Cannot find class" and
                            // "Foo". A message without the marker gives one part, so the details
                            // column is left empty.
                            string[] ExpHelp = e.Message.Split(strArry, StringSplitOptions.None);
                            ErrorLogValues.Add(ExpHelp[0]);
                            if (ExpHelp.Count() == 2)
                            {
                                ErrorLogValues.Add(ExpHelp[1]);
                            }
                            else
                            {
                                ErrorLogValues.Add(string.Empty);
                            }

                            MigrationOutcome.MigrationErrorPartRows.Add(ErrorLogValues);
                            MigrationOutcome.ErrorPartCount++;
                        }
                    }
                }
            }
            catch
            {
            }
            // Runs after the outer catch, so the reader is closed even when the file had no header
            // row.
            csvReader.Close();
        }

        /// <summary>
        /// Creates actuator parts from the actuator config file and links them to valves, but only
        /// when AutoCreateActuators is set. A missing config file shows a message and the method
        /// still goes on. Actuators that no valve ended up using are deleted at the end.
        /// </summary>
        private static void AddValveActuators(ref PartsRepository PR, ref FileMigrationStatus MigrationOutcome)
        {
            try
            {
                if (!m_MiscMapping.BaseMap.AutoCreateActuators)
                {
                    return;
                }

                if (!File.Exists(PnP3dEXTToP3dHelperMapping.ActuatorConfigFileName))
                {
                    global::System.Windows.Forms.MessageBox.Show(string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_MISSINGACTUATORCONFIG, PnP3dEXTToP3dHelperMapping.ActuatorConfigFileName));
                }

                m_PDE.SetSubOperationText(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_PROCESSINGACTUATORS);
                ArrayList SMVActuators = new ArrayList();
                CsvReader csvReader = new CsvReader(PnP3dEXTToP3dHelperMapping.ActuatorConfigFileName, true);
                csvReader.Open();
                // Each config row gives a nominal size range, its units and the actuator's own
                // properties. Rows lacking a range bound or the length unit are skipped.
                while (csvReader.Next())
                {
                    string strRangeMinSize = csvReader["RangeMinSize"];
                    string strRangeMaxSize = csvReader["RangeMaxSize"];
                    string LengthUnit = csvReader["LengthUnit"];
                    string NominalUnit = csvReader["NominalUnit"];
                    if ((string.IsNullOrEmpty(strRangeMinSize)) ||
                        (string.IsNullOrEmpty(strRangeMaxSize)) ||
                        (string.IsNullOrEmpty(LengthUnit)))
                    {
                        continue;
                    }
                    double dMinSize = -1.0f;
                    double dMaxSize = -1.0f;
                    double.TryParse(strRangeMinSize, out dMinSize);
                    double.TryParse(strRangeMaxSize, out dMaxSize);
                    if ((dMinSize == -1) || (dMaxSize == -1))
                    {
                        continue;
                    }
                    // Every qualifying config row creates and adds an actuator up front. Whether a
                    // valve uses it is decided later, and the Used flag then decides whether it is
                    // kept.
                    Part p = CreateActuator(ref PR, ref csvReader);

                    if (p != null)
                    {
                        SpecMigrationValveActuator SMVActuator = new SpecMigrationValveActuator();
                        SMVActuator.Actuator = p;
                        SMVActuator.MinSize = dMinSize;
                        SMVActuator.MaxSize = dMaxSize;
                        SMVActuator.LengthUnit = LengthUnit;
                        SMVActuator.NominalUnit = NominalUnit;

                        SMVActuators.Add(SMVActuator);
                    }
                }
                csvReader.Close();

                // Specs hold valves under Valve and catalogs under ValveBody, matching the class
                // swap in MigrateDataTable.
                if (MigrationOutcome.Spec)
                {
                    AddValveActuators(ref PR, ref MigrationOutcome, ref SMVActuators, Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.Valve);
                }
                else
                {
                    AddValveActuators(ref PR, ref MigrationOutcome, ref SMVActuators, Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ValveBody);
                }

                foreach (SpecMigrationValveActuator SMVActuator in SMVActuators)
                {
                    if (!SMVActuator.Used)
                    {
                        SMVActuator.Actuator.Delete();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks every part of the given class and gives each valve that can take an actuator
        /// either the actuator already mapped for its size or the first config actuator whose range
        /// and units fit, then copies the actuator data onto the valve. Valves with no fit are
        /// skipped.
        /// </summary>
        private static void AddValveActuators(ref PartsRepository PR, ref FileMigrationStatus MigrationOutcome, ref ArrayList SMVActuators, string ClassName)
        {
            PartQueryResults qr = null;
            try
            {
                qr = PR.SelectParts(ClassName, "");
                if (qr == null)
                {
                    return;
                }
                Part pPart = null;
                Part pActuator = null;
                while ((pPart = qr.NextPart()) != null)
                {
                    string itemLongDesc = pPart[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.PartFamilyLongDesc].ToString();
                    m_PDE.SetRunningText(string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_PROCESSACTUATOR, itemLongDesc), Brushes.Blue);
                    //
                    // ignore check valves and relief valves
                    //
                    if (CanValveHaveActuator(ref pPart))
                    {
                        //
                        // if a valve already has an actuator mapping, no new actuator needs to be added
                        //
                        bool bActuatingValve = false;
                        // An existing map entry applies only when the valve size lies strictly
                        // between NdFrom and NdTo and both units match. For an entry from 2 to 6,
                        // a size-4 valve reuses it, but a size-2 valve does not.
                        Guid PartFamilyId = new Guid(pPart.PartFamilyID);
                        foreach (ValveActuatorMapEntry ValveActuatorMapEntry in PR.SelectValveActuatorMapEntries(PartFamilyId))
                        {
                            if ((pPart.NominalDiameter.CompareTo(ValveActuatorMapEntry.NdTo) < 0) &&
                                (pPart.NominalDiameter.CompareTo(ValveActuatorMapEntry.NdFrom) > 0) &&
                                (pPart.NominalDiameter.Units.CompareTo(ValveActuatorMapEntry.NdTo.Units) == 0) &&
                                (pPart.NominalDiameter.Units.CompareTo(ValveActuatorMapEntry.NdFrom.Units) == 0))
                            {
                                pActuator = PR.FindPart(ValveActuatorMapEntry.ActuatorSizeRecordId);
                                bActuatingValve = true;
                                break;
                            }
                        }

                        if (!bActuatingValve)
                        {
                            // The config ranges are inclusive at both ends and compared against
                            // the valve's nominal and length units, case-insensitively. For a
                            // range from 1 to 4, a size-4 valve matches, and the first matching
                            // range in config order wins.
                            SpecMigrationValveActuator SmActuator = null;
                            foreach (SpecMigrationValveActuator SMVActuator in SMVActuators)
                            {

                                if ((SMVActuator.MinSize <= pPart.NominalDiameter.Value) &&
                                    (SMVActuator.MaxSize >= pPart.NominalDiameter.Value) &&
                                    (string.Compare(SMVActuator.NominalUnit, pPart.NominalDiameter.Units, true) == 0) &&
                                    (string.Compare(SMVActuator.LengthUnit, pPart[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.LengthUnit].ToString(), true) == 0))
                                {
                                    SmActuator = SMVActuator;
                                    break;
                                }
                            }
                            if (SmActuator == null)
                            {
                                continue;
                            }
                            SmActuator.Used = true;
                            pActuator = SmActuator.Actuator;
                            // A new map row is written only for actuators taken from the config,
                            // not for ones already mapped.
                            AddMapToValveActuatorTable(ref PR, ref pPart, ref pActuator, SmActuator.MinSize, SmActuator.MaxSize);
                        }

                        UpdateValveEntry(ref PR, ref pPart, ref pActuator, MigrationOutcome.Spec);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // The query results are disposed in finally, so they are released on success and
                // on any swallowed exception alike.
                if (qr != null)
                {
                    qr.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds one actuator part from the current config row. Every column except the two range
        /// columns is copied as a property, and a column the part rejects is skipped. It gets new
        /// random part and family ids and one port named PORTSUFFIX+"1" that carries the units. It
        /// returns null when NewPart itself throws.
        /// </summary>
        private static Part CreateActuator(ref PartsRepository PR, ref CsvReader csvReader)
        {
            Part p = null;
            try
            {
                p = PR.NewPart("ValveActuator");
                foreach (string PropertyName in csvReader.FieldNames)
                {
                    try
                    {
                        if ((string.Compare(PropertyName, "RangeMinSize", true) == 0) ||
                            (string.Compare(PropertyName, "RangeMaxSize", true) == 0))
                        {
                            continue;
                        }
                        p[PropertyName] = csvReader[PropertyName];
                    }
                    catch
                    {
                    }
                }

                Guid pG = Guid.NewGuid();
                p.PartGuid = pG.ToString();

                Guid pFG = Guid.NewGuid();
                p[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.PartFamilyId] = pFG.ToString();

                string strConnPortName = PnP3dEXTToP3dClassMapping.PORTSUFFIX + "1";
                Port port = p.NewPort(strConnPortName);
                
                port[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.SizeRecordId] = Guid.NewGuid().ToString();
                port[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.LengthUnit] = csvReader[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.LengthUnit];
                port[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.NominalUnit] = csvReader[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.NominalUnit];

                p.Ports.Add(port);
                PR.AddPart(p);
            }
            catch
            {
            }
            return p;
        }

        /// <summary>
        /// Adds one ValveActuatorMap row that links the valve family to the actuator's part id. The
        /// row takes the config range as bounds and the valve's nominal unit. It returns false on
        /// any exception.
        /// </summary>
        private static bool AddMapToValveActuatorTable(ref PartsRepository PR, ref Part Valve, ref Part Actuator, double Min, double Max)
        {
            try
            {
                PnPTable ValveActuatorMap = PR.GetPartTable("ValveActuatorMap");
                PnPRow Row = ValveActuatorMap.NewRow();
                Row["ValvePartFamilyId"] = Valve.PartFamilyID;
                Row["ActuatorPartSizeId"] = Actuator.PartGuid;
                Row["NominalUnit"] = Valve.NominalDiameter.Units;
                Row["ValveNominalDiameterFrom"] = Min;
                Row["ValveNominalDiameterTo"] = Max;
                ValveActuatorMap.Rows.Add(Row);

                return true;
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// For specs, copies the actuator's type, operator, size and ids onto the valve. Both specs
        /// and catalogs then set ValveBodyFamilyId to the valve's own family id. It returns false
        /// for a null argument or an exception.
        /// </summary>
        private static bool UpdateValveEntry(ref PartsRepository PR, ref Part Valve, ref Part Actuator, bool bIsSpec)
        {
            if ((PR == null) || (Valve == null) || (Actuator == null))
            {
                return false;
            }
            try
            {
                if ((bIsSpec))
                {
                    Valve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ActuatorType] = Actuator[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ActuatorType];
                    Valve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.OperatorType] = Actuator[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.OperatorType];
                    Valve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ActuatorHeight] = Actuator[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ActuatorHeight];
                    Valve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ActuatorWidth] = Actuator[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ActuatorWidth];
                    Valve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ActuatorFamilyName] = Actuator[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.PartFamilyLongDesc];
                    Valve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ActuatorFamilyId] = Actuator[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.PartFamilyId];
                    Valve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ActuatorPartSizeId] = Actuator[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.SizeRecordId];
                }
                Valve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ValveBodyFamilyId] = Valve.PartFamilyID;
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Fills a spec's branch table from the branch table file in the misc folder. It returns
        /// quietly when that folder or file is absent or the repository is not a spec. Rows with
        /// the same size pair share one BranchTableItem, and each row's token is appended to it.
        /// The changes are committed once after all rows.
        /// </summary>
        private static void MigrateBranchTable(ref PartsRepository PR, string CSVFolder)
        {

            string ExternalMiscDir = SpecMigration_Helper.GetMiscTablesDirectory(CSVFolder);

            if ((string.IsNullOrEmpty(ExternalMiscDir)) ||
                (!Directory.Exists(ExternalMiscDir)))
            {
                return;
            }

            string BranchTable = Path.Combine(ExternalMiscDir, SpecMigration_Helper.BranchTableFileName);

            string[] CsvFiles = Directory.GetFiles(ExternalMiscDir);

            // The file must appear in the listing under exactly the combined path, so the test
            // depends on GetFiles and Path.Combine giving the same text.
            if ((CsvFiles.Count() == 0) || (!CsvFiles.Contains(BranchTable)))
            {
                return;
            }

            PipePartSpecification PS = PR as PipePartSpecification;
            if (PS == null)
            {
                return;
            }

            CsvReader csvReader = new CsvReader(BranchTable, true);
            csvReader.Open();
            try
            {
                Dictionary<string, PnPQryNode> pexpr = new Dictionary<string, PnPQryNode>(StringComparer.InvariantCultureIgnoreCase);

                StringCollection FieldNames = csvReader.FieldNames;
                if ((FieldNames == null) || (FieldNames.Count <= 0))
                {
                    throw new Exception();
                }

                while (csvReader.Next())
                {
                    try
                    {
                        string branchSize = SpecMigration_Helper.ConvertNominaDiameter(csvReader[SpecMigration_Helper.P3D_Prop_BTMainSize]);
                        string mainSize = SpecMigration_Helper.ConvertNominaDiameter(csvReader[SpecMigration_Helper.P3D_Prop_BTBranchSize]);
                        string token = csvReader[SpecMigration_Helper.P3D_Prop_BTToken];

                        double dMainSize = -1d;
                        double dBranchSize = -1d;

                        double.TryParse(branchSize, out dMainSize);
                        double.TryParse(mainSize, out dBranchSize);

                        NominalDiameter nMainSize = new NominalDiameter(dMainSize);
                        NominalDiameter nBranchSize = new NominalDiameter(dBranchSize);

                        BranchTableItem branchTableItem = null;
                        // An existing item for the size pair is reused, so several rows add tokens
                        // to one item. The item goes into the collection only when it was newly
                        // built.
                        if (!PS.BranchTable.Branches.Contains(nMainSize, nBranchSize))
                        {
                            branchTableItem = new BranchTableItem(nMainSize, nBranchSize);
                        }
                        else
                        {
                            branchTableItem = PS.BranchTable.Branches[nMainSize, nBranchSize];
                        }
                        branchTableItem.Branches.Add(token);

                        if (!PS.BranchTable.Branches.Contains(branchTableItem))
                        {
                            PS.BranchTable.Branches.Add(branchTableItem);
                        }
                    }
                    catch (System.Exception)
                    {
                    }

                }
                PS.BranchTable.AcceptChanges();
            }
            catch
            {
            }
            csvReader.Close();
        }

        /// <summary>
        /// Adds branch symbols to a spec from the branch tokens file, under the same folder and
        /// spec checks as MigrateBranchTable. Each row's external class name is mapped to a native
        /// class name, stored in SizeRecordId and used as the part reference. Rows missing the
        /// token or a mapping are skipped.
        /// </summary>
        private static void MigrateBranchTokensTable(ref PartsRepository PR, string CSVFolder)
        {

            string ExternalMiscDir = SpecMigration_Helper.GetMiscTablesDirectory(CSVFolder);

            if ((string.IsNullOrEmpty(ExternalMiscDir)) ||
                (!Directory.Exists(ExternalMiscDir)))
            {
                return;
            }

            string BranchTable = Path.Combine(ExternalMiscDir, SpecMigration_Helper.BranchTokensTableFileName);

            string[] CsvFiles = Directory.GetFiles(ExternalMiscDir);

            if ((CsvFiles.Count() == 0) || (!CsvFiles.Contains(BranchTable)))
            {
                return;
            }


            PipePartSpecification PS = PR as PipePartSpecification;
            if (PS == null)
            {
                return;
            }

            CsvReader csvReader = new CsvReader(BranchTable, true);
            csvReader.Open();
            try
            {
                StringCollection FieldNames = csvReader.FieldNames;
                if ((FieldNames == null) || (FieldNames.Count <= 0))
                {
                    throw new Exception();
                }

                while (csvReader.Next())
                {
                    try
                    {
                        string token = csvReader[SpecMigration_Helper.P3D_Prop_BTToken];
                        string externalClassName = csvReader[SpecMigration_Helper.P3D_Prop_ClassName];
                        string SizeRecordId = m_ClassMapping.FindNativeClassName(externalClassName);

                        if ((string.IsNullOrEmpty(token)) || (string.IsNullOrEmpty(SizeRecordId)))
                        {
                            continue;
                        }

                        BranchPartReference PartReference = new BranchPartReference(SizeRecordId);
                        BranchSymbol branchSymbol = new BranchSymbol(token, String.Empty, PartReference);
                        PS.BranchTable.BranchSymbols.Add(branchSymbol);
                    }
                    catch (System.Exception)
                    {
                    }

                }
                PS.BranchTable.AcceptChanges();
            }
            catch
            {
            }
            csvReader.Close();
        }

        /// <summary>
        /// Writes every mapped property of the row's class onto the part or one of its ports. Each
        /// value is parsed with GlobalizationService.Parse when the target is a double, and stored
        /// as text otherwise. A failing property is skipped, so the method always returns true.
        /// </summary>
        private static bool SetNonGeomProperties(ref Part P, ref CsvReader csvReader)
        {
            foreach (PnPPropertyPair propertyMapping in m_ClassMapping.FindPropertiesMappingByExternalClassName(csvReader[SpecMigration_Helper.P3D_Prop_ClassName]))
            {
                try
                {
                    if (IsPortPropertyName(propertyMapping.Name))
                    {
                        string PortPropertyName = string.Empty;
                        int PortNumber = -1;
                        if (!FetchPortNumberAndPropertyName(propertyMapping.Name, ref PortPropertyName, ref PortNumber))
                        {
                            continue;
                        }
                        bool bProcessed = false;
                        string strValue = FindParameter(PortPropertyName, propertyMapping.ExternalPropertyName, propertyMapping.SyncExtProperty, true, PortNumber, ref bProcessed, ref csvReader);
                        // Port numbers in names start at 1 and the Ports list starts at 0, so a
                        // number of 2 addresses Ports[1]. This relies on SetPorts having added the
                        // ports in order.
                        Port port = P.Ports[PortNumber - 1];
                        PartProperty pPartProperty = port.GetPropertyDesc(PortPropertyName);
                        if (pPartProperty != null && pPartProperty.Type == typeof(double))
                        {
                            port[PortPropertyName] = GlobalizationService.Parse(strValue);
                        }
                        else
                        {
                            port[PortPropertyName] = strValue;    
                        }
                    }
                    else
                    {
                        // A property unknown to the part's table is first added as a string column
                        // of size 16, so the assignment below has a column to land in.
                        if (!P.Repository.GetPartTable(P.PartType).AllColumns.Contains(propertyMapping.Name))
                        {
                            P.Repository.AddPartProperty(P.PartType, new PartProperty(propertyMapping.Name, typeof(string), 16, string.Empty));
                        }

                        bool bProcessed = false;
                        string strValue = FindParameter(propertyMapping.Name, propertyMapping.ExternalPropertyName, propertyMapping.SyncExtProperty, false, -1, ref bProcessed, ref csvReader);
                        PartProperty pPartProperty = P.GetPropertyDesc(propertyMapping.Name);
                        if (pPartProperty != null && pPartProperty.Type == typeof(double))
                        {
                            P[propertyMapping.Name] = GlobalizationService.Parse(strValue);
                        }
                        else
                        {
                            P[propertyMapping.Name] = strValue;
                        }
                    }
                }
                catch
                {
                }
            }
            return true;
        }

        /// <summary>
        /// Picks the geometry script for the row and builds its parameter string. The class's match
        /// properties select a script, and then each script parameter is evaluated as an expression
        /// over the row. It returns false with a Hint when the class has no mapping, no script
        /// fits, or a parameter is empty.
        /// </summary>
        private static bool SetScript(ref Part P, ref CsvReader csvReader, Dictionary<string, PnPQryNode> pexpr,  ref string Hint)
        {
            bool bRetVal = false;

            try
            {
                if (!m_GeometryMapping.DoesGeomMappingExist(csvReader[SpecMigration_Helper.P3D_Prop_ClassName]))
                {
                    Hint = string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_HINT_INVALIDGEOMMAPPING, SpecMigration_Helper.P3D_Prop_ClassName);
                    return bRetVal;
                }
                // These are the row columns whose values choose among the scripts mapped for this
                // class. A null result is treated as no match properties.
                StringCollection PropertiesToMatch = m_GeometryMapping.FindPropertyNamesToMatch(csvReader[SpecMigration_Helper.P3D_Prop_ClassName]);
                if (PropertiesToMatch == null)
                {
                    PropertiesToMatch = new StringCollection();
                }
                StringCollection PropertiesToMatchValues = new StringCollection();


                foreach (string PropertyToMatch in PropertiesToMatch)
                {
                    string CsvValue = csvReader[PropertyToMatch];
                    // Empty values are filled from the previous value only when FillEmptyPropertiesToMatch is set.
                    if ((string.IsNullOrEmpty(CsvValue.Trim())) && (PropertiesToMatchValues.Count > 0) && (m_MiscMapping.BaseMap.FillEmptyPropertiesToMatch))
                    {
                        // For example, match values "6", "" and "" become "6", "6" and "6" when
                        // filling is on. The first value is never filled, because nothing comes
                        // before it.
                        CsvValue = PropertiesToMatchValues[PropertiesToMatchValues.Count - 1];
                    }
                    PropertiesToMatchValues.Add(CsvValue);
                }

                string strExternalIdentifier = string.Empty;
                if (csvReader[SpecMigration_Helper.P3D_Prop_ClassName] == null)
                {
                    return bRetVal;
                }
                strExternalIdentifier = csvReader[SpecMigration_Helper.P3D_Prop_ClassName];

                List<P3dGeomPropertyPair> p3dParameterList = new List<P3dGeomPropertyPair>();
                string strScriptName = m_GeometryMapping.FindScriptNameAndParameters(strExternalIdentifier, PropertiesToMatchValues, ref p3dParameterList);
                // A class with no match properties and no script counts as success, and no
                // geometry is set. With match properties, a missing script fails.
                if ((string.IsNullOrEmpty(strScriptName)) || (p3dParameterList == null) || (p3dParameterList.Count == 0))
                {
                    if (PropertiesToMatch.Count == 0)
                    {
                        return true;
                    }
                }

                if ((string.IsNullOrEmpty(strScriptName)) || (p3dParameterList == null) || (p3dParameterList.Count == 0))
                {
                    StringBuilder strErrLog = new StringBuilder();
                    strErrLog.Append(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_HINT_MISSINGSCRIPT);
                    bool bFirst = true;
                    foreach (string PropertyToMatch in PropertiesToMatch)
                    {
                        if (!bFirst)
                        {
                            strErrLog.Append(",");
                        }
                        // The hint lists each match property with its row value, e.g.
                        // Size=6,Rating=150.
                        strErrLog.Append(string.Format("{0}={1}", PropertyToMatch, csvReader[PropertyToMatch]));
                        bFirst = false;
                    }
                    Hint = strErrLog.ToString();
                    return bRetVal;
                }
                P[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ContentGeometryTemplate] = strScriptName;
                StringBuilder strGeomData = new StringBuilder();
                foreach (P3dGeomPropertyPair pair in p3dParameterList)
                {
                    string strPropName = string.Empty;
                    string strValue = string.Empty;

                    if (!string.IsNullOrEmpty(strGeomData.ToString()))
                    {
                        strGeomData.Append(",");
                    }
                    strPropName = pair.Name;
                    try
                    {
                        PnPQryNode exp = null;
            
                        // The parser is set up with a context built from this reader, and the
                        // result is cached. Later rows reuse the cached expression and run it
                        // against the same reader.
                        if (!pexpr.TryGetValue(pair.ExternalValue, out exp))
                        {                            
                            PropertyEvaluatorContext evalContext = new PropertyEvaluatorContext(csvReader);
                            PnPQryParser parser = new PnPQryParser();
                            parser.SetProduction(new PropertyEvaluator(evalContext));
                            exp = parser.ParseExpression(pair.ExternalValue);
                            System.Type t = null;
                            exp.prepareSExpr(ref t, null);
                            pexpr[pair.ExternalValue] = exp;
                        }
                        
                        object retVal = exp.executeSExpr(csvReader);
                        if(retVal != DBNull.Value)
                        {
                            // Doubles are formatted with the invariant culture, so 2.5 becomes
                            // "2.5" whatever the user's locale.
                            if (retVal.GetType() == typeof(double))
                            {
                                strValue = Convert.ToString(retVal, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                strValue = retVal.ToString();
                            }
                        }
                        else
                        {
                            strValue = string.Empty;
                        }
                    }
                    catch (System.Exception)
                    {
                    }

                    // An empty result from DBNull, a failed evaluation or an empty name fails the
                    // whole script, and the hint names the failing expression.
                    if (string.IsNullOrEmpty(strValue) ||
                        string.IsNullOrEmpty(strPropName))
                    {
                        Hint = string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_HINT_MISSINGPARAMETER, pair.ExternalValue);
                        return bRetVal;
                    }
                    // The parameters accumulate as name=value pairs joined by commas, e.g.
                    // A=1,B=2.
                    strGeomData.Append(strPropName);
                    strGeomData.Append("=");
                    strGeomData.Append(strValue);
                }
                P[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ContentGeometryParamDefinition] = strGeomData;
                bRetVal = true;
            }
            catch
            {
            }
            return bRetVal;
        }

        /// <summary>
        /// Assigns ids only where the new part has none. The size id comes from the row's size-id
        /// properties, but when it is empty or already used by a part in the repository a random
        /// Guid replaces it, so two rows never share a part id. The family id is taken from the
        /// family properties without any such check, so rows alike in those properties share a
        /// family id.
        /// </summary>
        private static bool SetRecordIds(ref Part P, ref PartsRepository PR, ref CsvReader csvReader, ref StringCollection PartSizeRecordIdProperties, ref StringCollection PartFamilyIdProperties)
        {
            try
            {
                 if (string.IsNullOrEmpty(P.PartGuid))
                {
                    string strGuid = GetPartSizeRecordId(ref csvReader, ref PartSizeRecordIdProperties);
                    if ((string.IsNullOrEmpty(strGuid)) || ((PR.FindPart(strGuid)) != null))
                    {
                        strGuid = Guid.NewGuid().ToString();
                    }
                    P.PartGuid = strGuid;
                }
                if (string.IsNullOrEmpty(P.PartFamilyID))
                {
                    P[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.PartFamilyId] = GetPartFamilyRecordId(ref  csvReader, ref PartFamilyIdProperties);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Creates the ports of the part. Their count is the integer written as the external name
        /// of the ConnectionPortCount mapping: empty means 1, while non-numeric or negative fails,
        /// and 0 adds none. Each port gets a random size record id and its mapped values, and an
        /// empty NominalDiameter or NominalUnit fails with a hint.
        /// </summary>
        private static bool SetPorts(ref Part P, ref CsvReader csvReader, ref string Hint)
        {
            bool bRetVal = false;
            int PortCount = -1;
            
            PnPPropertyPairCollection pppc = m_ClassMapping.FindPropertiesMappingByExternalClassName(csvReader[SpecMigration_Helper.P3D_Prop_ClassName]);
            if (pppc == null)
            {
                return bRetVal;
            }
            
            PnPPropertyPair pppPortCount = pppc[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ConnectionPortCount];
            if (pppPortCount == null)
            {
                return bRetVal;
            }
            if (string.IsNullOrEmpty(pppPortCount.ExternalPropertyName))
            {
                PortCount = 1;
            }
            else if (!int.TryParse(pppPortCount.ExternalPropertyName, out PortCount))
            {
                return bRetVal;
            }
            if (PortCount < 0)
            {
                return bRetVal;
            }
            for (int i = 1; i <= PortCount; i++)
            {
                string PortName = PnP3dEXTToP3dClassMapping.PORTSUFFIX + i.ToString();
                Port port = P.NewPort(PortName);
                port[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.SizeRecordId] = Guid.NewGuid().ToString();
                foreach (PnPPropertyPair p in m_ClassMapping.FindPortProperiesMapping(PortName))
                {
                    try
                    {
                        bool bProcessed = false;
                        string strValue = FindParameter(p.Name, p.ExternalPropertyName, p.SyncExtProperty, true, i, ref bProcessed, ref csvReader);
                        if (string.IsNullOrEmpty(strValue))
                        {
                            // For example, if the mapped column for NominalDiameter is empty on
                            // port 2, the row fails with a hint naming that external column. Other
                            // empty values are still written.
                            if ((string.Compare(p.Name, Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.NominalDiameter, true) == 0) ||
                                (string.Compare(p.Name, Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.NominalUnit, true) == 0))
                            {
                                Hint = string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_HINT_CHECK, p.ExternalPropertyName);
                                return bRetVal;
                            }
                        }
                        PartProperty pPartProperty = port.GetPropertyDesc(p.Name);
                        if (pPartProperty != null && pPartProperty.Type == typeof(double))
                        {
                            port[p.Name] = GlobalizationService.Parse(strValue);
                        }
                        else
                        {
                            port[p.Name] = strValue;
                        }
                    }
                    catch
                    {
                    }
                }
                P.Ports.Add(port);
            }
            bRetVal = true;
            return bRetVal;
        }

        /// <summary>
        /// Applies the hardcode rules when EnableHardcodeRules is set. For each rule whose PartType
        /// is empty or equals the part's type, it reads the current part or port value, and on a
        /// match writes the rule's value to the target property. A failing rule is skipped, and the
        /// method always returns true.
        /// </summary>
        private static bool SetHardcodedValues(ref Part P, ref ArrayList HardcodePropertiesList, ref CsvReader csvReader)
        {
            bool bRetVal = true;
            if (!m_MiscMapping.BaseMap.EnableHardcodeRules)
            {
                return bRetVal;
            }

            foreach (HardcodeProperty hardcodeProperty in HardcodePropertiesList)
            {
                try
                {
                    if ((!string.IsNullOrEmpty(hardcodeProperty.PartType)) &&
                        (string.Compare(P.PartType, hardcodeProperty.PartType, true) != 0))
                    {
                        continue;
                    }
                    string strCurrentPropertyValue = string.Empty;
                    if (hardcodeProperty.IsPortProperty)
                    {
                        strCurrentPropertyValue = Convert.ToString(P.Ports[hardcodeProperty.PortName][hardcodeProperty.PropertyName], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        strCurrentPropertyValue = Convert.ToString(P[hardcodeProperty.PropertyName], System.Globalization.CultureInfo.InvariantCulture);
                    }

                    bool bFound = false;
                    if (hardcodeProperty.IsStringComparison)
                    {
                        if ((hardcodeProperty.PropertyComparer.ToUpper() == "STRINGEQUALS") &&
                            (string.Compare(hardcodeProperty.PropertyValue, strCurrentPropertyValue, true) == 0))
                        {
                            bFound = true;
                        }
                    }
                    else
                    {
                        double dConfigValue = double.NaN;
                        double dCurrentValue = double.NaN;

                        // A value that cannot be parsed leaves 0 in the out variable.
                        // object.Equals compares the two boxed doubles by value, so "150" and
                        // "150.0" match.
                        double.TryParse(hardcodeProperty.PropertyValue,out dConfigValue);
                        double.TryParse(strCurrentPropertyValue, out dCurrentValue);

                        if ((double.IsNaN(dConfigValue)) || (double.IsNaN(dCurrentValue)))
                        {
                            continue;
                        }
                        if ((hardcodeProperty.PropertyComparer.ToUpper() == "NUMBEREQUALS") &&
                            (object.Equals(dConfigValue,dCurrentValue)))
                        {
                            bFound = true;
                        }
                    }

                    if (bFound)
                    {
                        if (hardcodeProperty.IsHardcodePortProperty)
                        {
                            P.Ports[hardcodeProperty.HardcodePortName][hardcodeProperty.HardcodePropertyName] = hardcodeProperty.HardcodePropertyValue;
                        }
                        else
                        {
                            P[hardcodeProperty.HardcodePropertyName] = hardcodeProperty.HardcodePropertyValue;
                        }
                    }
                }
                catch
                {
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// A name counts as a port property when it contains the number delimiter anywhere.
        /// </summary>
        private static bool IsPortPropertyName(string PropertyName)
        {
            if (PropertyName.Contains(SpecMigration_Helper.MAPPING_DELIMITER_NUMBER))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The name must split into exactly two non-empty parts, and the second must parse to a
        /// positive integer. With d as the delimiter, "XdX3" would not split in two, while "Xd3"
        /// gives X and 3, and "Xd0" or "Xd3d1" fail.
        /// </summary>
        private static bool FetchPortNumberAndPropertyName(string PropertyName, ref string PortPropertyName, ref int PortNumber)
        {
            string []sTokens = new string []{SpecMigration_Helper.MAPPING_DELIMITER_NUMBER};
            string [] sSplitArry= PropertyName.Split(sTokens, StringSplitOptions.RemoveEmptyEntries);
            if (sSplitArry.Count() != 2)
            {
                return false;
            }
            PortPropertyName = sSplitArry[0];
            if (string.IsNullOrEmpty(PropertyName))
            {
                return false;
            }
            PortNumber = -1;
            int.TryParse(sSplitArry[1], out PortNumber);
            if (PortNumber <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only NominalDiameter, compared case-insensitively, has its value converted by the
        /// helper. Every other property is left as it is.
        /// </summary>
        private static void SpecialHandleND(ref string Value, string PropertyName, ref CsvReader csvReader)
        {
            if (string.Compare(PropertyName, Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.NominalDiameter, true) == 0)
            {
                    Value = SpecMigration_Helper.ConvertNominaDiameter(Value);
            }
        }
        /// <summary>
        /// Resolves one mapped value. With sync set, the external name itself is the value.
        /// Otherwise the OR alternatives are tried in order: a hardcoded literal wins at once, and
        /// a column value not listed in CascadingOrConditions is taken. On port 1, or for
        /// non-cascading properties, the last alternative is taken as it is. A cascading port
        /// property that finds nothing asks the previous port's mapping. Only values read from
        /// columns get ND and representation conversion.
        /// </summary>
        private static string FindParameter(string PropertyName, string ExternalPropertyName, bool bSyncExtProperty, bool bPortProperty, int iPortNumber, ref bool bProcessed, ref CsvReader csvReader)
        {
            string strValue = string.Empty;
            if (bSyncExtProperty)
            {
                strValue = ExternalPropertyName;
                bProcessed = true;
            }
            else
            {
                string[] strArry = new string[] { SpecMigration_Helper.MAPPING_DELIMITER_OR };
                string[] strSplit = ExternalPropertyName.Split(strArry, StringSplitOptions.RemoveEmptyEntries);
                bool bFoundProperty = false;
                foreach (string s in strSplit)
                {
                    try
                    {
                        if (IsHardcodedValue(s))
                        {
                            strValue = RetrieveHardcodedValue(s);
                            bFoundProperty = true;
                            bProcessed = true;
                            break;
                        }
                        // Any exception while reading an alternative just moves on to the next
                        // alternative.
                        strValue = csvReader[s].ToString();
                        if (!m_MiscMapping.BaseMap.CascadingOrConditions.Contains(strValue))
                        {
                            bFoundProperty = true;
                            break;
                        }
                        if (bPortProperty)
                        {
                            if ((iPortNumber == 1) || (!m_MiscMapping.BaseMap.CascadingPortProperties.Contains(PropertyName)))
                            {
                                if (string.Compare(s, strSplit.Last<string>()) == 0)
                                {
                                    bFoundProperty = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (bPortProperty)
                {
                    if (!bFoundProperty)
                    {
                        if (m_MiscMapping.BaseMap.CascadingPortProperties.Contains(PropertyName))
                        {
                            // The previous port repeats the same search, and so on down to port 1,
                            // because FindPortParameter returns empty at port 0. That call sets
                            // bProcessed, so the value is not converted a second time below.
                            strValue = FindPortParameter(PropertyName, ExternalPropertyName, bSyncExtProperty, bPortProperty, iPortNumber-1, ref bProcessed, ref csvReader);
                        }
                    }
                }
                // bProcessed is already true for sync values, hardcoded literals and cascaded
                // results, so only values read straight from columns are converted. Empty values
                // are never converted.
                if (!bProcessed)
                {
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        SpecialHandleND(ref strValue, PropertyName, ref csvReader);
                        if (SpecMigration_Helper.RequiresRepresentationChange(PropertyName, ref m_UtilityMapping))
                        {
                            strValue = SpecMigration_Helper.ConvertRepresentation(PropertyName, strValue, ref m_UtilityMapping);
                        }
                    }
                    bProcessed = true;
                }
            }
            return strValue;
        }

        /// <summary>
        /// Finds the mapping of the named property on the given port and resolves it through
        /// FindParameter. Port numbers of 0 or below yield an empty string, which ends the cascade.
        /// </summary>
        private static string FindPortParameter(string PropertyName, string ExternalPropertyName, bool bSyncExtProperty, bool bPortProperty, int iPortNumber, ref bool bProcessed, ref CsvReader csvReader)
        {
            if (iPortNumber <= 0)
            {
                return string.Empty;
            }
            string strPortName = SpecMigration_Helper.P3D_Port_Prefix + iPortNumber.ToString(); 
            PnPPropertyPair p = m_ClassMapping.FindPortProperiesMapping(strPortName)[PropertyName];
            return FindParameter(p.Name, p.ExternalPropertyName, p.SyncExtProperty, bPortProperty, iPortNumber, ref bProcessed, ref csvReader);
        }

        /// <summary>
        /// The marker must both start and end the text for it to count as a literal value.
        /// </summary>
        private static bool IsHardcodedValue(string Value)
        {
            if (Value.StartsWith(SpecMigration_Helper.MAPPING_HARDCODED_VALUE) &&
                Value.EndsWith(SpecMigration_Helper.MAPPING_HARDCODED_VALUE))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Every occurrence of the marker is removed, including any inside the value.
        /// </summary>
        private static string RetrieveHardcodedValue(string Value)
        {
            return Value.Replace(SpecMigration_Helper.MAPPING_HARDCODED_VALUE, "");
        }
        /// <summary>
        /// When the part's ISO definition contains the ISO delimiter, every occurrence is replaced
        /// by the representation converted from the row's ISOsubstituter column. It returns false
        /// when the substituter, its value or the conversion is empty, or on an exception, and
        /// leaves the definition unchanged in those cases.
        /// </summary>
        private static bool SetContentISOSymbolDefinition(ref Part P, ref CsvReader csvReader)
        {
            try
            {
                string ISOdef = P[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ContentIsoSymbolDefinition].ToString();
                if (ISOdef.Contains(SpecMigration_Helper.MAPPING_DELIMITER_ISO))
                {
                    if (string.IsNullOrEmpty(m_MiscMapping.BaseMap.ISOsubstituter))
                    {
                        return false;
                    }
                    string ISOprop = csvReader[m_MiscMapping.BaseMap.ISOsubstituter];
                    if (string.IsNullOrEmpty(ISOprop))
                    {
                        return false;
                    }
                    string newISO = m_UtilityMapping.ConvertRepresentation(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ContentIsoSymbolDefinition, ISOprop);
                    if (string.IsNullOrEmpty(newISO))
                    {
                        return false;
                    }
                    ISOdef = ISOdef.Replace(SpecMigration_Helper.MAPPING_DELIMITER_ISO, newISO);
                    P[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ContentIsoSymbolDefinition] = ISOdef;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the class, geometry and utility mappings for the type into the static fields,
        /// shows the mapping editor, and after OK saves all three files. Before saving it loops
        /// while any file is read-only, letting the user open the folder, check again or stop. The
        /// three files are written whichever option ended the loop, and any exception is swallowed.
        /// </summary>
        public static void EditMigrationMapping(SpecMigration_ConversionDialog_UseCase type)
        {
            try
            {
                SetMapingFiles(type);
                m_GeometryMapping = new PnP3dEXTToP3dGeometryMapping(geoMappingFile);
                m_ClassMapping = new PnP3dEXTToP3dClassMapping(contentBase, clsMappingFile);
                m_UtilityMapping = new PnP3dEXTToP3dUtilityMapping(utlMappingFile);

                P3dGeometryMap GeomMap = m_GeometryMapping.BaseMap;
                PnPMap ClassMap = m_ClassMapping.BaseMap;
                PnPMap UtilityMap = m_UtilityMapping.BaseMap;

                Nullable<bool> DialogResult = new SpecMigration_EditMapping(ClassMap, GeomMap, UtilityMap, type) { Owner = m_ParentWindow }.ShowDialog();
                if (DialogResult == true)
                {
                    bool bCheckReadOnly = true;
                    while (bCheckReadOnly)
                    {
                        if (((File.GetAttributes(m_ClassMapping.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) ||
                            ((File.GetAttributes(m_GeometryMapping.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) ||
                            ((File.GetAttributes(m_UtilityMapping.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
                        {
                            string strTitle = global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_READONLY_TITLE;
                            string strMHeader = global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_READONLY_HEADING;
                            string strMBody = string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_READONLY_TEXT, "ATPToP3dClassMapping.xml, ATPtoP3DGeometryMapping.xml, ATPToP3dUtilityMapping.xml");
                            StringCollection ButtonString = new StringCollection();
                            ButtonString.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_READONLY_OPENDIR);
                            ButtonString.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_READONLY_SAVE);
                            ButtonString.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_READONLY_IGNORE);

                            TaskDialog_Enhanced saveFilesDialog = new TaskDialog_Enhanced(strTitle, strMHeader, strMBody, MessageBoxImage.Warning, ButtonString) { Owner = m_ParentWindow };
                            saveFilesDialog.ShowDialog();
                            // Option 0 opens the mapping folder and keeps the flag set, so the
                            // dialog shows again. Option 1 rechecks the attributes. Option 2 or
                            // closing the dialog with -1 leaves the loop.
                            switch (saveFilesDialog.SelectedOption)
                            {
                                case 0:
                                    string strPath3 = Path.GetDirectoryName(m_ClassMapping.FileName);
                                    Process.Start("explorer.exe", strPath3);
                                    break;
                                case 1:
                                    if (((File.GetAttributes(m_ClassMapping.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) ||
                                        ((File.GetAttributes(m_GeometryMapping.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) ||
                                        ((File.GetAttributes(m_UtilityMapping.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
                                    {
                                        bCheckReadOnly = true;
                                    }
                                    else
                                    {
                                        bCheckReadOnly = false;
                                    }
                                    break;
                                case 2:
                                case -1:
                                    bCheckReadOnly = false;
                                    break;
                            }
                        }
                        else
                        {
                            bCheckReadOnly = false;
                        }
                    }
                    m_ClassMapping.WriteToXmlFile();
                    m_GeometryMapping.WriteToXmlFile();
                    m_UtilityMapping.WriteToXmlFile();
                }
            }
            catch
            {
            }
        }

        private static void DeleteTempFiles()
        {
            try
            {
                if (Directory.Exists(SpecMigration_Helper.GetTempDirectory()))
                {
                    Directory.Delete(SpecMigration_Helper.GetTempDirectory(), true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the package's error log into the destination folder. The header is the configured
        /// error columns plus the error and details columns, followed by one line per failed row.
        /// LogFilePath is set first, so the summary points to it even if writing fails.
        /// </summary>
        private static void WriteErrorLog(string PRName, ref FileMigrationStatus MigrationOutcome)
        {
            try
            {
                string ErrorLogFileName = GetErrorLogFileName(MigrationOutcome.DestFolder, PRName);
                MigrationOutcome.LogFilePath = ErrorLogFileName;
                CsvFileWriter ErrorLog = new CsvFileWriter(ErrorLogFileName, true);
                ErrorLog.Open();

                StringCollection strErrorLogColumns = new StringCollection();

                foreach (string col in GetErrorLogPropertyNames())
                {
                    strErrorLogColumns.Add(col);
                }
                strErrorLogColumns.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_ERRLOG_ERROR);
                strErrorLogColumns.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_ERRLOG_DETAILS);
                ErrorLog.WriteProperties(strErrorLogColumns);

                foreach (StringCollection row in MigrationOutcome.MigrationErrorPartRows)
                {
                    ErrorLog.WriteProperties(row);
                }

                ErrorLog.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes one summary line per source, with values in the same order as the columns from
        /// GetOverallErrorLogPropertyNames. The percentage is rounded to two places, so 87.456 is
        /// written as 87.46%. Failures are swallowed.
        /// </summary>
        private static void WriteOverAllErrorLog(ref ArrayList MigrationStatuses, string MigratedFilesFolder)
        {
            try
            {
                CsvFileWriter OverallLog = new CsvFileWriter(GetOverallErrorLogFileName(MigratedFilesFolder), true);
                OverallLog.Open();

                StringCollection colNames = GetOverallErrorLogPropertyNames();
                OverallLog.WriteProperties(colNames);

                foreach (FileMigrationStatus status in MigrationStatuses)
                {
                    StringCollection ColValues = new StringCollection();
                    ColValues.Add(status.SourceFileName);
                    ColValues.Add(status.MigrationStatus);
                    ColValues.Add(status.MigrationDetails);
                    ColValues.Add(string.Format("{0}%", Math.Round(status.PercentageConverted, 2).ToString()));
                    ColValues.Add(status.SourceFilePath);
                    ColValues.Add(status.DestFilePath);
                    ColValues.Add(status.LogFilePath);
                    ColValues.Add(string.Format("{0}, {1}", status.DateString, status.TimeString));
                    OverallLog.WriteProperties(ColValues);
                }

                OverallLog.Close();
            }
            catch
            {
            }
        }
        private static string GetErrorLogFileName(string MigratedFilesFolder, string PRName)
        {
            return Path.Combine(MigratedFilesFolder, PRName + SpecMigration_Helper.ErrorLogFileExtention);
        }
        private static string GetOverallErrorLogFileName(string MigratedFilesFolder)
        {
            return Path.Combine(MigratedFilesFolder, SpecMigration_Helper.MigrationOverallLogFile);
        }
        private static StringCollection GetErrorLogPropertyNames()
        {
            return m_MiscMapping.BaseMap.ErrorLogPropertyNames;
        }
        /// <summary>
        /// The order of these columns must match the values appended in WriteOverAllErrorLog.
        /// </summary>
        private static StringCollection GetOverallErrorLogPropertyNames()
        {
            StringCollection Columns = new StringCollection();
            Columns.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_OEL_EXTERNALNAME);
            Columns.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_OEL_STATUS);
            Columns.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_OEL_DETAILS);
            Columns.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_OEL_PERCENTAGECONVERTED);
            Columns.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_OEL_EXTERNALPATH);
            Columns.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_OEL_PLANT3DPATH);
            Columns.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_OEL_LOGPATH);
            Columns.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_OEL_CONVERSIONDATE);
            return Columns;
        }
        /// <summary>
        /// Shows the completion dialog with a count of conversions and two choices. Option 0 opens
        /// the summary report, option 1 opens the destination folder in Explorer, and -1 closes
        /// without action.
        /// </summary>
        private static void InvokeConversionCompleteDialog(ref ArrayList MigrationStatuses, string MigratedFilesFolder)
        {
            //
            // taxonomize the migration outcome
            //
            int NumSuccessFileConversions = 0;
            foreach (FileMigrationStatus MigationOutcome in MigrationStatuses)
            {
                if ((MigationOutcome.IsSuccess == true) ||
                    (MigationOutcome.IsSuccess == false))
                {
                    NumSuccessFileConversions++;
                }
            }
            //
            //  prepare and invoke conversion compplete dialog
            //
            StringCollection ButtonLabels = new StringCollection();
            ButtonLabels.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CCR_VIEWREPORT);
            ButtonLabels.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CCR_OPENFOLDER);
            StringCollection ButtonDescriptions = new StringCollection();
            ButtonDescriptions.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CCR_VIEWREPORTDESC);
            ButtonDescriptions.Add(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CCR_OPENFOLDERDESC);
            TaskDialog_Enhanced conversionCompleteDialog = new TaskDialog_Enhanced(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CCR_CONVCOMPLETE, string.Format(global::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_SM_CCR_CONVCOMPLETEDESC, NumSuccessFileConversions, Autodesk.ZenlaTro.PnPAcExeBrandRes.Helper.GetPlantProuctNameWithReleaseYear()), string.Empty, MessageBoxImage.Information, ButtonLabels, ButtonDescriptions) { Owner = m_ParentWindow };
            conversionCompleteDialog.ShowDialog();
            if (conversionCompleteDialog.SelectedOption == -1)
            {
                return;
            }
            else if (conversionCompleteDialog.SelectedOption == 0)
            {
                new SpecMigration_ErrorReport(SpecMigration_ErrorReport.CurrentRole.eOverallReport, string.Empty, GetOverallErrorLogFileName(MigratedFilesFolder)) { Owner = m_ParentWindow }.ShowDialog();
            }
            else if (conversionCompleteDialog.SelectedOption == 1)
            {
                System.Diagnostics.Process.Start("explorer.exe", MigratedFilesFolder);
            }
        }

        /// <summary>
        /// The summary log is assumed to sit beside the individual log, since both are written to
        /// the same destination folder.
        /// </summary>
        public static void InvokeIndividualErrorReport(string IndividualErrorLogName)
        {
            new SpecMigration_ErrorReport(SpecMigration_ErrorReport.CurrentRole.eIndividualReport, IndividualErrorLogName, GetOverallErrorLogFileName(Path.GetDirectoryName(IndividualErrorLogName))) { Owner = m_ParentWindow }.ShowDialog();
        }

        /// <summary>
        /// Builds the part size id from the row values of the configured properties, joined in list
        /// order with no separator. Values that are null or cannot be read are skipped, and the
        /// joined text is turned into a Guid. For Size 6 and Rating 150, the input text is "6150".
        /// </summary>
        private static string GetPartSizeRecordId(ref CsvReader csvReader, ref StringCollection psGuidDetermingProps)
        {
            try
            {
                try
                {
                    StringBuilder psGuidStringBuilder = new StringBuilder();
                    foreach (string property in psGuidDetermingProps)
                    {
                        try
                        {
                            if (csvReader[property] != null)
                            {
                                psGuidStringBuilder.Append(csvReader[property].ToString());
                            }
                        }
                        catch
                        {
                        }
                    }

                    Guid resGuid = GetDeterministicGuid(psGuidStringBuilder.ToString());
                    return resGuid.ToString();
                }
                catch
                {
                }
                return string.Empty;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Same scheme as GetPartSizeRecordId, using the family id properties instead of the size
        /// id properties.
        /// </summary>
        private static string GetPartFamilyRecordId(ref CsvReader csvReader, ref StringCollection pfGuidDetermingProps)
        {
            try
            {
                StringBuilder psGuidStringBuilder = new StringBuilder();
                foreach (string property in pfGuidDetermingProps)
                {
                    try
                    {
                        if (csvReader[property] != null)
                        {
                            psGuidStringBuilder.Append(csvReader[property].ToString());
                        }
                    }
                    catch
                    {
                    }
                }

                Guid resGuid = GetDeterministicGuid(psGuidStringBuilder.ToString());
                return resGuid.ToString();
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Both record-id helpers route their joined text through here to get a Guid.
        /// </summary>
        private static Guid GetDeterministicGuid(string input)
        {
            return Encryption.ComputeHashGuid(input);
        }

        private static StringCollection GetPartFamilyIDDeterministicProperties()
        {
            return m_MiscMapping.BaseMap.PartFamilyIdList;
        }

        private static StringCollection GetPartSizeIDDeterministicProperties()
        {
            return m_MiscMapping.BaseMap.PartSizeIdList;
        }

        /// <summary>
        /// A valve whose body type is null or empty can take an actuator. Check and Relief valves,
        /// compared case-insensitively, cannot, and every other body type can.
        /// </summary>
        private static bool CanValveHaveActuator(ref Part pValve)
        {
            if (pValve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ValveBodyType] == null)
            {
                 return true;
            }
            if (string.IsNullOrEmpty(pValve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ValveBodyType].ToString()))
            {
                return true;
            }
            if ((string.Compare(pValve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ValveBodyType].ToString(), Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.Check, true) == 0) ||
                (string.Compare(pValve[Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.ValveBodyType].ToString(), Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.Relief, true) == 0))
            {
                return false;
            }
            return true;
        }
    }
}
