/*
 * Part of the abstract Project class, an XmlDocument that holds a plant project's settings
 * together with the paths, managers and collections that go with them. assertLatestXmlState
 * reloads the XML when the file's last write time differs from the stored stamp. Mode maps the
 * project lock to a database mode. CreateCommonProject fills a fresh project from a template
 * project: string tables, reports, import/export maps, the data cache and its tables, rules,
 * triggers and views. Display-name lookups try the owner's string table reader first and fall back
 * to table attributes. The rest manages file-name-format rows in the data cache and reads and
 * writes data cache packages through System.IO.Packaging.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Windows.Forms;
using System.Xml;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.ProjectManager.Migration;
using Autodesk.ZenlaTro.ProjectManager.Persistence;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public abstract partial class Project : XmlDocument
    {
        #region Private Private variables
        /// <summary>
        /// Path of the project XML file; Isloaded requires it to be non-empty, and
        /// assertLatestXmlState reads its last write time.
        /// </summary>
        private string m_strProjectXML;
        /// <summary>
        /// Last write time (UTC) recorded for the project XML; it starts at DateTime's default
        /// value, and any difference from the file's current time makes assertLatestXmlState
        /// reload.
        /// </summary>
        private DateTime m_timeStamp = new DateTime();
        /// <summary>
        /// One of the three conditions Isloaded checks, together with a document element and a
        /// non-empty XML path.
        /// </summary>
        private bool m_bLoaded;
        private bool m_bReadOnly;

        //
        // flag to specify status of properties that can be modified by modifying 
        // Schema/Data/PattenSymbol files. Normal user (with non-admin priveleges)
        // is not permitted to add/edit/delete tables and Property entries of
        // drawing catgeory. For example, a normal user cannot add Pump3 as
        // a new type of equipment into Equipment category of Drawing category master list
        // 
        // m_bReadOnly will be true if and only if any DB in projet is readonly,
        // section 1 above
        // 
        // PnPConstants.m_arrAdminOnlyTables is default list -- not good fit everywhere
        // set in connection manager
        private bool m_bSchemaOrPssReadOnly;

        //
        // Pointers to PnPLAnt objects, call it context
        // transient to the project lifetime; but persistent to the plant. might be null
        // set by ConnectionManager
        private CustomContext m_ctx;

        // Project Name and Description properties
        private string m_projName;
        private string m_projDescription;
        // Palette Group Name & description
        private string m_toolPaletteGroupNameForPnid = null;
        private string m_toolPaletteGroupNameForPiping = null;
        // Substitution palette full pathname
        private string m_substPalettesFile = null;

        /// <summary>
        /// Protected so that CreateCommonProject can assign the target project's manager directly;
        /// the file-name-format methods read the data cache through it after CheckInitialized.
        /// </summary>
        protected DataLinksManager m_dataLinkManager;

        /// <summary>
        /// Cleared to null by the constructor.
        /// </summary>
        private PnPDataGridColumnPersist m_projectDefaultColumnOrder;

        /// <summary>
        /// Starts at -1.
        /// </summary>
        private int m_prjId = -1;
        /// <summary>
        /// Exposed through ImportExportMaps; CreateCommonProject replaces entries in it by removing
        /// and re-adding each template map.
        /// </summary>
        private PnPImportExportMapCollection m_importExportMaps;
        /// <summary>
        /// Source of the string table reader used by every display-name lookup; CreateCommonProject
        /// swaps it temporarily on the target project.
        /// </summary>
        private PlantProject m_OwnerPlantProject;

        private const string m_BACKUPSTRING = ".BAK";

        #endregion Private Private variables

        /// <summary>
        /// Default Constructor
        /// </summary>
        protected Project()
            : base()
        {
            // by default, AutomationRule is associated with PnPProject, might change in future
            //
            RegisterCustomRule(typeof(PnPPropertyAcquisitionRule));

            // With no XML path, Isloaded returns false, so timestamp checks do nothing until
            // content is loaded.
            m_strProjectXML = null;
            m_bLoaded = false;
            m_ctx = null;
            // A new project starts read-only.
            m_bReadOnly = true;
            m_projectDefaultColumnOrder = null;

            // at this level no assumption on the content of m_picklists should be done
            // m_picklists might not have been loaded from Project.xml yet
            m_picklists = null;

            // so the m_picklistManager should be created and the m_picklists be read the very first
            // moment that is needed
            m_picklistManager = new PnPPicklistProvidersManager(this);
        }

        /// <summary>
        /// When true, assertLatestXmlState neither compares timestamps nor reloads, and it returns
        /// true.
        /// </summary>
        private bool m_bSuppressTimestampChecks;
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool SuppressTimestampChecks
        {
            get { return m_bSuppressTimestampChecks; }
            set { m_bSuppressTimestampChecks = value; }
        }

        /// <summary>
        /// ALL code must explicitly call this. Enforcing it within property getters/setters could cause
        /// recursion.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool assertLatestXmlState()
        {
            // Stays true when checks are suppressed, when nothing is loaded, or when the file time
            // matches the stored stamp.
            bool bRet = true;
            try
            {
                if (!m_bSuppressTimestampChecks)
                {
                    if (Isloaded())
                    {
                        // The comparison is exact equality, so a file time that is earlier or
                        // later than the stamp both cause a reload.
                        DateTime tm = PnPProjectUtils.GetFileLastWriteTimeUtc(m_strProjectXML);
                        if (tm != m_timeStamp)
                        {
                            // Project tables are refreshed only after LoadContent reports success;
                            // a failed reload returns false and leaves the tables as they were.
                            bRet = LoadContent(false);
                            if (bRet == true)
                            {
                                RefreshProjectTables();
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception, including one from reading the file time, is reported as false
                // instead of being thrown.
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// True only when all three conditions hold: the loaded flag, a document element, and a
        /// non-empty XML path.
        /// </summary>
        public bool Isloaded()
        {
            if (!m_bLoaded)
                return false;
            if (DocumentElement == null)
                return false;
            if (String.IsNullOrEmpty(m_strProjectXML))
                return (false);

            return true;
        }

        /// <summary>
        /// PnPProject Mode - see PnPDatabaseMode
        /// </summary>
        public PnPDatabaseMode Mode
        {
            // EXCLUSIVE maps to Exclusive, and every other lock type, SHARED included, maps to
            // Shared.
            get
            {
                LockType lockType = LockType;
                switch (lockType)
                {
                    case (LockType.EXCLUSIVE):
                        return PnPDatabaseMode.Exclusive;
                    case (LockType.SHARED):
                        return PnPDatabaseMode.Shared;
                    default:
                        return PnPDatabaseMode.Shared;
                }
            }
            set
            {
                // Shared asks for a lock downgrade and Exclusive for an upgrade. Any other enum
                // value leaves bRet false, so it throws NOTSUPPORTED, and so does a lock change
                // that fails.
                bool bRet = false;
                switch (value)
                {
                    case PnPDatabaseMode.Shared:
                        bRet = DowngradeLock();
                        break;
                    case PnPDatabaseMode.Exclusive:
                        bRet = UpgradeLock();
                        break;
                }

                if (!bRet)
                    throw new DLException(DLStatus.NOTSUPPORTED);
            }
        }
        
        /// <summary>
        /// ADTParams member, mapping functions are saved here
        /// </summary>
        public PnPImportExportMapCollection ImportExportMaps
        {
            get { return m_importExportMaps; }
            set { m_importExportMaps = value; }
        }

        ///<summary>
        /// Static creator of common projects
        /// assume resPrj is empty with all its subdirectories created.
        ///</summary>
        protected static void CreateCommonProject(String sProjDir, Project resPrj, PnPDatabaseLink sCacheDatabase,
                                                  Project tmpProj)
        {
            // The target's data cache path is read first. It is the key for the owner's
            // DataLinksManagers and the file written below when it does not yet exist.
            String dataCachePath = resPrj.DataCacheFile;
            // Each of these three subfolders defaults to a child of sProjDir. If creating one
            // throws, sProjDir itself is used instead.
            String reportQDir = Path.Combine(sProjDir, "ReportTemplates"); // default case
            String importSettingsDir = Path.Combine(sProjDir, "ImportExportSettings"); // default case
            String stringTableDir = Path.Combine(sProjDir, "StringTables"); // default case
            
            if (!Directory.Exists(stringTableDir))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(stringTableDir);
                }
                catch (Exception)
                {
                    stringTableDir = sProjDir;
                }
            }

            // Only *.xml files from the template's StringTables folder are copied. A file already
            // present in the target is kept; for example, an existing target file with the same
            // name is not overwritten.
            String tempStringTableDir = System.IO.Path.Combine(tmpProj.ProjectDirectory, "StringTables");
            if (System.IO.Directory.Exists(tempStringTableDir))
            {
                String[] stringTableFiles = System.IO.Directory.GetFiles(tempStringTableDir, "*.xml");
                String fileName = string.Empty;
                String targetPath = string.Empty; ;
                foreach (String filePath in stringTableFiles)
                {
                    fileName = System.IO.Path.GetFileName(filePath);
                    targetPath = System.IO.Path.Combine(stringTableDir, fileName);
                    if (!System.IO.File.Exists(targetPath))
                    {
                        // File.Copy without overwrite would throw on an existing target, which the
                        // existence check above avoids.
                        System.IO.File.Copy(filePath, targetPath);
                    }
                }
            }
            

            if (!Directory.Exists(reportQDir))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(reportQDir);
                }
                catch (Exception)
                {
                    reportQDir = sProjDir;
                }
            }

            // The report directory is set before reports are re-added, so each added report points
            // at a file inside it.
            resPrj.ReportQueriesDirectory = reportQDir;
            {
                // For each template report, an entry with no file name is removed from the target
                // and skipped. Otherwise the file is copied, overwriting any existing copy, and
                // the report is re-registered with the copied path and the template's system flag.
                StringCollection orgReportFiles = tmpProj.GetReportNames();

                // copy file item by item
                foreach (String reportName in orgReportFiles)
                {
                    String rptFileName = tmpProj.GetReportFileName(reportName);
                    //cleanup bad data
                    if (String.IsNullOrEmpty(rptFileName))
                    {
                        resPrj.EraseReport(reportName); // flush all Files[] for reportName
                        continue; // skip copy
                    }
                    // copy report file
                    String toReportFile = Path.Combine(reportQDir, rptFileName);
                    String sFromReportFile = tmpProj.GetReportResolvedPathName(reportName);
                    File.Copy(sFromReportFile, toReportFile, true);

                    // Erasing before AddReport means the new entry replaces whatever the target
                    // held under this report name.
                    resPrj.EraseReport(reportName); // flush all Files[] for toReportFile
                    bool isSys = tmpProj.IsReportSystem(reportName);
                    resPrj.AddReport(reportName, toReportFile, isSys);
                }

                if (!Directory.Exists(importSettingsDir))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(importSettingsDir);
                    }
                    catch (Exception)
                    {
                        importSettingsDir = sProjDir;
                    }
                }

                // Set before the maps are copied, using the same create-or-fallback rule as the
                // other folders.
                resPrj.ImportExportSettingsDirectory = importSettingsDir;
                // copy all import export settings
                foreach (PnPMap map in tmpProj.ImportExportMaps)
                {
                    resPrj.ImportExportMaps.Remove(map); //first remove a map with this name if it exists
                    resPrj.ImportExportMaps.Add(map);
                }
                {
                    DataLinksManager localManager = null;
                    // An existing manager registered under the data cache path is reused. A new
                    // one is created from sCacheDatabase only when there is no owner or none is
                    // registered.
                    if (resPrj.OwnerPlantProject != null)
                    {
                        localManager = resPrj.OwnerPlantProject.DataLinksManagers[dataCachePath];
                    }

                    if (localManager == null)
                    {
                        localManager = DataLinksManager.Create(dataCachePath, sCacheDatabase);
                    }
                    if (resPrj.OwnerPlantProject != null)
                    {
                        resPrj.OwnerPlantProject.DataLinksManagers.Add(dataCachePath, localManager);
                    }
                    resPrj.m_dataLinkManager = localManager;

                    // If the file is not existed, then create it.
                    if (!File.Exists(dataCachePath))
                    {
                        // An existing data cache file is left untouched; only a missing one is
                        // written from sCacheDatabase.
                        sCacheDatabase.ToXmlFile(dataCachePath);
                    }

                    {
                        // The target temporarily takes the template's owner for the copy steps
                        // below, and the finally block puts the stored owner back even when a step
                        // throws.
                        PlantProject storedPlantProject = resPrj.OwnerPlantProject;
                        try
                        {
                            resPrj.OwnerPlantProject = tmpProj.OwnerPlantProject;
                            resPrj.DataLinksManager.GetPnPDatabase();
                            // The data cache steps run in this order: object definition tables,
                            // project metadata, then the file-name-format rows, properties and tag
                            // registry definitions copied from the template.
                            resPrj.CreateObjectDefinitonTablesInDataCache(tmpProj);
                            resPrj.CreateProjectMetadataInDataCache();
                            resPrj.CopyFileFormats(tmpProj);
                            resPrj.CopyProperties(tmpProj);
                            resPrj.CopyTagRegistryDefinitions(tmpProj);
                            // Stamps the new project with the current migration version, so it is
                            // treated as already migrated.
                            resPrj.SetVersion(PnPProjectMigrationHelper.VERSION_CURRENT);
                            resPrj.CreateDrawingsStorage();
                            resPrj.CreateHistoryStatus();                  
                            //
                            // copy automation rules
                            //
                            resPrj.Rules.Clear();
                            // Rules and triggers are cleared first, so the target ends up holding
                            // exactly clones of the template's items, in the template's order.
                            foreach (PnPRule rule in tmpProj.Rules)
                            {
                                resPrj.Rules.Add((PnPRule)rule.Clone());
                            }

                            //
                            // copy trigger actions
                            //
                            resPrj.Triggers.Clear();
                            foreach (PnPTrigger trigger in tmpProj.Triggers)
                            {
                                resPrj.Triggers.Add((PnPTrigger)trigger.Clone());
                            }
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                        finally
                        {
                            resPrj.OwnerPlantProject = storedPlantProject;
                        }
                        // Views are copied after the original owner is restored, again as clones,
                        // replacing any views the target had.
                        resPrj.Views.Clear();
                        foreach (ProjectDataView view in tmpProj.Views)
                        {
                            resPrj.Views.Add((ProjectDataView)view.Clone());
                        }
                    }
                }
            }
        }
        private int m_auditRowCount;

        #region Display names
        /// <summary>
        /// Base implementation returns the enum's default value. Every string table lookup in this
        /// file passes this value, so an override changes which localized table is searched.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual AppStringTableReader.StringTableType GetStringTableType()
        {
            return default(AppStringTableReader.StringTableType);
        }

        /// <summary>
        /// Display name of a column, extended with the column name when another column
        /// of the class shares the same display name.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string GetUniqueColumnDisplayName(string className, string colName)
        {
            // Without a data links manager or database, the raw column name is returned.
            PnPDatabase pnpDb = null;
            if (DataLinksManager == null || (pnpDb = DataLinksManager.GetPnPDatabase()) == null)
            {
                return colName;
            }

            string result;
            try
            {
                PnPTable pnpTable = pnpDb.Tables[className];
                string displayName = GetColumnDisplayName(pnpTable, colName);
                StringCollection allNames = GetAllColumnDisplayNames(className);
                // The column's own display name is normally part of allNames, so a count above one
                // means another column shares it. For example, if columns Size and NomSize both
                // display "Size", this call returns "Size-Size" for Size and "Size-NomSize" for
                // NomSize.
                int sameNameCount = 0;
                foreach (string name in allNames)
                {
                    if (name == displayName)
                    {
                        sameNameCount++;
                    }
                }
                if (sameNameCount > 1)
                {
                    displayName = String.Format("{0}-{1}", displayName, colName);
                }
                result = displayName;
            }
            catch (Exception)
            {
                // Any failure during the lookup falls back to the raw column name.
                result = colName;
            }
            return result;
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public StringCollection GetAllColumnDisplayNames(string className)
        {
            // Returns an empty collection when there is no manager or database. Exceptions are
            // swallowed, so the result holds whatever names were added before the failure.
            StringCollection displayNames = new StringCollection();
            if (DataLinksManager == null)
            {
                return displayNames;
            }
            PnPDatabase pnpDb = DataLinksManager.GetPnPDatabase();
            if (pnpDb == null)
            {
                return displayNames;
            }
            try
            {
                PnPTable pnpTable = pnpDb.Tables[className];
                foreach (PnPColumn column in pnpTable.AllColumns)
                {
                    displayNames.Add(GetColumnDisplayName(pnpTable, column.Name));
                }
            }
            catch (Exception)
            {
            }
            return displayNames;
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string GetColumnDisplayName(PnPTable pnptab, string colname)
        {
            // A PnID column, matched with CompareIdentifiers, always shows the localized drawing
            // number label, even when no table is given.
            string displayName = colname;
            if (PnPDatabase.CompareIdentifiers(colname, "PnID") == 0)
            {
                displayName = LocalResources.IDS_DrawingNo;
            }
            else
            {
                if (pnptab == null)
                {
                    return colname;
                }
                try
                {
                    AppStringTableReader reader = m_OwnerPlantProject.GetStringTableReader();
                    AppStringTableReader.StringTableType tableType = GetStringTableType();
                    // A column not in the table keeps its raw name. A localized string, when
                    // found, is written into displayName by ref. Otherwise the column's display
                    // name attribute is used.
                    if (pnptab.AllColumns.Contains(colname)
                        && !reader.FindLocalizedString(tableType, pnptab.Name, colname, ref displayName))
                    {
                        displayName = pnptab.GetColumnAttribute(colname, PnPDatabase.DisplayNameAttribute);
                    }
                }
                catch (Exception)
                {
                    // Any exception, for example when there is no owner project, falls back to the
                    // raw column name.
                    displayName = colname;
                }
            }
            return displayName;
        }

        /// <summary>
        /// Appends names depth-first: each derived table's name comes before its own descendants.
        /// For example, with B derived from A and C derived from B, a call on A appends B and then
        /// C. No system-table filter is applied at this level.
        /// </summary>
        private void GetDerivedClassDisplayNames(PnPTable tab, ref StringCollection classDisplayNames)
        {
            if (DataLinksManager == null || tab == null)
            {
                return;
            }
            PnPDatabase pnpDb = DataLinksManager.GetPnPDatabase();
            if (pnpDb == null)
            {
                return;
            }
            AppStringTableReader reader = m_OwnerPlantProject.GetStringTableReader();
            AppStringTableReader.StringTableType tableType = GetStringTableType();
            foreach (string derivedName in tab.DerivedTables)
            {
                PnPTable derivedTable = pnpDb.Tables[derivedName];
                string displayName = derivedName;
                if (!reader.FindLocalizedString(tableType, derivedName, ref displayName))
                {
                    displayName = derivedTable.GetTableAttributeValue(PnPDatabase.DisplayNameAttribute);
                }
                classDisplayNames.Add(displayName);
                GetDerivedClassDisplayNames(derivedTable, ref classDisplayNames);
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public StringCollection GetAllClassDisplayNames()
        {
            // Only root tables (those without a base table) are walked, and a root's own name is
            // never added. System tables are skipped only among a root's direct children; deeper
            // levels are added by GetDerivedClassDisplayNames without that check.
            StringCollection displayNames = new StringCollection();
            if (DataLinksManager == null)
            {
                return displayNames;
            }
            PnPDatabase pnpDb = DataLinksManager.GetPnPDatabase();
            if (pnpDb == null)
            {
                return displayNames;
            }
            try
            {
                AppStringTableReader reader = m_OwnerPlantProject.GetStringTableReader();
                AppStringTableReader.StringTableType tableType = GetStringTableType();
                foreach (PnPTable rootTable in pnpDb.Tables)
                {
                    if (rootTable.BaseTable != null)
                    {
                        continue;
                    }
                    foreach (string derivedName in rootTable.DerivedTables)
                    {
                        if (DataLinksManager.IsSystemTable(derivedName))
                        {
                            continue;
                        }
                        PnPTable derivedTable = pnpDb.Tables[derivedName];
                        string displayName = derivedName;
                        if (!reader.FindLocalizedString(tableType, derivedName, ref displayName))
                        {
                            displayName = derivedTable.GetTableAttributeValue(PnPDatabase.DisplayNameAttribute);
                        }
                        displayNames.Add(displayName);
                        GetDerivedClassDisplayNames(derivedTable, ref displayNames);
                    }
                }
            }
            catch (Exception)
            {
            }
            return displayNames;
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string GetClassDisplayName(string className)
        {
            // Tries the string table first and then the table's display name attribute. It returns
            // className when there is no database or when any step throws.
            string displayName = className;
            try
            {
                AppStringTableReader reader = m_OwnerPlantProject.GetStringTableReader();
                AppStringTableReader.StringTableType tableType = GetStringTableType();
                if (!reader.FindLocalizedString(tableType, className, ref displayName))
                {
                    PnPDatabase pnpDb = null;
                    if (DataLinksManager == null || (pnpDb = DataLinksManager.GetPnPDatabase()) == null)
                    {
                        return className;
                    }
                    PnPTable pnpTable = pnpDb.Tables[className];
                    displayName = pnpTable.GetTableAttributeValue(PnPDatabase.DisplayNameAttribute);
                }
            }
            catch (Exception)
            {
                displayName = className;
            }
            return displayName;
        }
        #endregion //Display names


        #region XML Data persistence for PnPDatabase objects
        
        #region Public API
        /// <summary>
        /// Appends every FileNameFormat row of the template's data cache to this project's table
        /// without clearing it first. It does nothing when the template has no such table, and it
        /// needs the table to exist in this cache.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void CopyFileFormats(Project tmpProj)
        {
            PnPDatabase srcDb = tmpProj.DataLinksManager.GetPnPDatabase();
            PnPDatabase dstDb = DataLinksManager.GetPnPDatabase();

            if (srcDb.Tables.Contains(TB_FNF))
            {
                PnPTable dstTable = dstDb.Tables[TB_FNF];
                PnPTable srcTable = srcDb.Tables[TB_FNF];
                PnPRow[] srcRows = srcTable.Select();
                foreach (PnPRow srcRow in srcRows)
                {
                    PnPRow newRow = dstTable.NewRow();
                    foreach (PnPColumn column in dstTable.Columns)
                    {
                        // Values are read from the source row by the destination column's name, so
                        // the two tables are matched by column name, not position.
                        newRow[column] = srcRow[column.Name];
                    }
                    dstTable.Rows.Add(newRow);
                }
            }
        }

        /// <summary>
        /// Creates the file name format table in the data cache if it does not exist yet.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public bool CreateFileNameFormatTable()
        {
            // Creates the table only when absent and returns true only in that case. The table
            // derives from PnPBase, is flagged ISSYSTEM, and gets Name (unique), Type, Length,
            // Delimiter and IsSelectionList columns.
            PnPDatabase dcDB = DataLinksManager.GetPnPDatabase();
            PnPTable pnpBaseTable = dcDB.Tables[PnPDatabase.PnPBase];

            if (!dcDB.Tables.Contains(TB_FNF))
            {
                PnPTable fileNameFormatTable = new PnPTable(TB_FNF, pnpBaseTable, false);
                dcDB.Tables.Add(fileNameFormatTable);
                fileNameFormatTable.SetTableAttribute("ISSYSTEM", "TRUE", "String");

                PnPColumn NameColumn = new PnPColumn(CL_Name, typeof(string), PnPDatabase.MaxStringValueLength);
                NameColumn.IsUnique = true;
                fileNameFormatTable.Columns.Add(NameColumn);

                PnPColumn TypeColumn = new PnPColumn(CL_TYPE, typeof(string), PnPDatabase.MaxStringValueLength);
                fileNameFormatTable.Columns.Add(TypeColumn);

                PnPColumn LengthColumn = new PnPColumn(CL_Length, typeof(int), 4);
                fileNameFormatTable.Columns.Add(LengthColumn);

                PnPColumn DelimiterColumn = new PnPColumn(CL_Delimiter, typeof(string), PnPDatabase.MaxStringValueLength);
                fileNameFormatTable.Columns.Add(DelimiterColumn);

                PnPColumn IsSelectionListColumn = new PnPColumn(CL_IsSelectionList, typeof(bool), 1);
                fileNameFormatTable.Columns.Add(IsSelectionListColumn);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns an empty list when the table is missing. Otherwise it returns rows sorted by
        /// PnPID ascending, skipping any row with a null or empty Name.
        /// </summary>
        public List<FileNameFormat> GetFileFormatNames()
        {
            CheckInitialized();

            PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase() as PnPDatabase;
            List<FileNameFormat> ret = new List<FileNameFormat>();
            if (!pnpDb.Tables.Contains(TB_FNF))
            {
                return ret;
            }

            PnPTable pnpTable = pnpDb.Tables[TB_FNF];

            List<PnPSortItem> sortByPnID = new List<PnPSortItem>();
            sortByPnID.Add(new PnPSortItem("PnPID", ListSortDirection.Ascending));
            PnPSelectFilter pnpSelFilter = pnpTable.PrepareFilter(null, sortByPnID) as PnPSelectFilter;
            PnPRow[] pnpRows = pnpSelFilter.Execute();
            foreach (PnPRow pnpRow in pnpRows)
            {
                string Name = pnpRow[CL_Name] as string;
                string Type = pnpRow[CL_TYPE] as string;
                int Length = (int)pnpRow[CL_Length];
                string Delim = pnpRow[CL_Delimiter] as string;
                bool IsSel = (bool)pnpRow[CL_IsSelectionList];

                if (!String.IsNullOrEmpty(Name))
                {
                    // Each entry keeps its RowId, which lets UpdateFileFormatEntry and
                    // RemoveFileFormatEntry find the row again.
                    FileNameFormat fnf = new FileNameFormat(pnpRow.RowId, Name, Type, Length, Delim, IsSel);
                    ret.Add(fnf);
                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes every row but keeps the table; a missing table or a null row array leaves
        /// everything unchanged.
        /// </summary>
        public void RemoveAllFileFormatNames()
        {
            CheckInitialized();
            PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase() as PnPDatabase;
            if (!pnpDb.Tables.Contains(TB_FNF))
            {
                return;
            }
            PnPTable pnpTable = pnpDb.Tables[TB_FNF];
            PnPRow[] pnpRows = pnpTable.Select();
            if (pnpRows != null)
            {
                foreach (PnPRow pnpRow in pnpRows)
                {
                    pnpRow.Delete();
                }
            }
        }

        /// <summary>
        /// When the table is missing, nothing is added and fnformat.RowId is left unchanged.
        /// </summary>
        public void AddFileFormatEntry(FileNameFormat fnformat)
        {
            CheckInitialized();

            PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase() as PnPDatabase;
            if (!pnpDb.Tables.Contains(TB_FNF))
            {
                return;
            }
            PnPTable pnpTable = pnpDb.Tables[TB_FNF];
            PnPRow r = pnpTable.NewRow();

            AssignTableFormatToRow(fnformat, r);
            pnpTable.Rows.Add(r);
            // The row id is read after Rows.Add and written back, so the caller's object can later
            // be matched to its row.
            fnformat.RowId = r.RowId;
        }

        /// <summary>
        /// An entry whose row cannot be found is ignored without error.
        /// </summary>
        public void RemoveFileFormatEntry(FileNameFormat fnformat)
        {
            PnPRow r = GetFileFormatNameRow(fnformat.RowId);
            if (r != null)
            {
                r.Delete();
            }
        }

        public void UpdateFileFormatEntry(FileNameFormat fnformat)
        {
            PnPRow r = GetFileFormatNameRow(fnformat.RowId);
            if (r != null)
            {
                AssignTableFormatToRow(fnformat, r);
            }
        }

        /// <summary>
        /// Returns null when the table is missing or the id is zero or negative, so such an entry
        /// is treated as never stored.
        /// </summary>
        private PnPRow GetFileFormatNameRow(int rowid)
        {
            CheckInitialized();
            PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase() as PnPDatabase;
            if (!pnpDb.Tables.Contains(TB_FNF))
            {
                return null;
            }

            if (rowid <= 0)
            {
                return null;
            }

            PnPTable pnpTable = pnpDb.Tables[TB_FNF];

            PnPRow r = pnpTable.Rows.Find(rowid);

            return r;
        }

        private void AssignTableFormatToRow(FileNameFormat fnformat, PnPRow r)
        {
            r[CL_Name] = fnformat.Name;
            r[CL_TYPE] = fnformat.Type;
            r[CL_Length] = fnformat.Length;
            r[CL_Delimiter] = fnformat.Delimiter;
            // The selection-list flag is stored as a boolean, true only for the SelectionList name
            // type, and GetFileFormatNames passes it back to the FileNameFormat constructor.
            r[CL_IsSelectionList] = fnformat.NameType == FileNameFormatNameType.SelectionList;
        }

        /// <summary>
        /// Private variables
        /// </summary>
        private const string TB_FNF = "FileNameFormat";
        /// <summary>
        /// These names are used both to create the table and to read it, so a change here no longer
        /// matches caches already written with the old names.
        /// </summary>
        private const string CL_Name = "Name";
        private const string CL_TYPE = @"Type";
        private const string CL_Length = @"Length";
        private const string CL_Delimiter = @"Delimiter";
        private const string CL_IsSelectionList = @"IsSelectionList";


        #endregion /// Public APIs

        /// <summary>
        /// Opens the package read-only and follows the data cache relationship ID to its part,
        /// checking the relationship type. It then opens a PnPDatabase from that part's stream, and
        /// returns null when the relationship is absent or has another type.
        /// </summary>
        internal static PnPDatabase GetPnPDatabaseFromDcfx(string dcfxPath)
        {
            PnPDatabase db = null;
            PackagePart prt = null;
            Uri dir = null;
          
            using (Package pkg = Package.Open(dcfxPath, FileMode.Open, FileAccess.Read))
            {
                PackageRelationship rel = pkg.GetRelationship(Project.DataCacheRelationshipID);
                if ((rel == null) || (string.Compare(rel.RelationshipType, Project.DataCacheRelationshipType) != 0))
                {
                    // close package and return null
                }
                else
                {
                    // The relationship target is resolved against the package root to get the part
                    // URI.
                    dir = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), rel.TargetUri);
                    prt = pkg.GetPart(dir);
                    db = PnPDatabase.Open(dcfxPath, prt.GetStream());
                }
            }

            return db;
            
        }

        /// <summary>
        /// Follows the same relationship lookup as GetPnPDatabaseFromDcfx but returns a
        /// DataLinksManager built from the part stream, or null.
        /// </summary>
        private DataLinksManager GetDataLinksManagerFromDcfx(string dcf)
        {
            DataLinksManager manager = null;
            PackagePart prt = null;
            Uri dir = null;
          
            using (Package pkg = Package.Open(dcf, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                PackageRelationship rel = pkg.GetRelationship(Project.DataCacheRelationshipID);
                if ((rel == null) || (String.Compare(rel.RelationshipType, Project.DataCacheRelationshipType) != 0))
                {
                    // close package and return null
                }
                else
                {
                    dir = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), rel.TargetUri);
                    prt = pkg.GetPart(dir);
                    manager = DataLinksManager.GetManager(dcf, prt.GetStream());
                }
            }
            return manager;
        }

        /// <summary>
        /// Write any PnPDatabase object into a Data Cache File
        /// </summary>
        internal static void CreateDcfx(string dcf, PnPDatabase db, bool bMetadataOnly)
        {
            // With bMetadataOnly false, all rows of the PnPBase table are written. With it true,
            // only rows of these project, category, picklist and tag tables are written, and any
            // table missing from db is skipped.
            string[] systemTables =
                {
                    PROJECTTABLE
                    , PROJECTCATEGORIESTABLE
                    , DRAWINGCATEGORIESTABLE
                    ,PICKLISTTABLE
                    ,PICKLISTVALUESTABLE
                    , TAGREGISTRIES
                    , TAGENLISTEDCOLUMNS
                };

            PnPRowIdArray pnprids = new PnPRowIdArray();

            if (!bMetadataOnly)
            {
                AppendTableRowIds(PnPDatabase.PnPBase, db, pnprids);
            }
            else
            {
                foreach (string tableName in systemTables)
                {
                    AppendTableRowIds(tableName, db, pnprids);
                }
            }

            Uri packageURI = PackUriHelper.CreatePartUri(new Uri(@"content\data.xml", UriKind.Relative));
            // FileMode.Create replaces any existing package at this path.
            using (Package pkg = Package.Open(dcf, System.IO.FileMode.Create))
            {                
                PackagePart prt = pkg.CreatePart(packageURI, "text/xml", CompressionOption.Normal);
                using(MemoryStream ms = new MemoryStream())
                {
                    db.WriteXml(pnprids, ms);
                    // The memory stream must be rewound after WriteXml; otherwise CopyStream reads
                    // nothing and the part stays empty.
                    ms.Position = 0;
                    Stream target = prt.GetStream();
                    CopyStream(ms, target);
                    // flushed before the relationship is written (Mono's package reads it back then)
                    target.Flush();
                }
                // The relationship uses the same ID and type that GetPnPDatabaseFromDcfx and
                // GetDataLinksManagerFromDcfx look for, so the written package can be read back by
                // them.
                pkg.CreateRelationship(prt.Uri, TargetMode.Internal, Project.DataCacheRelationshipType, Project.DataCacheRelationshipID);
            }
        }

        /// <summary>
        /// A missing table adds nothing; otherwise its row ids are appended in the order Select
        /// returns them.
        /// </summary>
        private static void AppendTableRowIds(string tabname, PnPDatabase db, PnPRowIdArray rids)
        {
            if (!db.Tables.Contains(tabname))
            {
                return;
            }

            PnPRow[] rows = db.Tables[tabname].Select();

            foreach (PnPRow row in rows)
            {
                rids.AddLast(row.RowId);
            }
        }

        private static void CopyStream(System.IO.Stream source, System.IO.Stream target)
        {
            // Copies in 4096-byte chunks until Read returns zero, writing only bytesRead bytes, so
            // a short final chunk is copied exactly.
            const int bufSize = 0x1000;
            byte[] buf = new byte[bufSize];
            int bytesRead = 0;
            while ((bytesRead = source.Read(buf, 0, bufSize)) > 0)
                target.Write(buf, 0, bytesRead);
        }
        #endregion //XML Data persistence for PnPDatabase objects

        public abstract string GetTagRegistryName(string tabname, string colname);
        public abstract string TagColumnNameForTable(string tabname);

        private string m_auditDrawingName = string.Empty;
        private string m_auditTagRegistry = string.Empty;

        #region Project audition
        protected abstract void TagRegistryEventHandler(object sender, TagRegistryEventArgs e);

        private PnPProjectAuditionEventHandler m_auditEventHandler;
        #endregion //Project audition

        #region Symbol and style database
        /// <summary>
        /// Static, so these handlers are shared by every Project instance in the process.
        /// </summary>
        private static AddOrRemoveDrawingEventHandler s_AddOrRemoveDwgEvent;
        private static DrawingToBeRemovedEventHandler s_DrawingToBeRemovedEvent;
        /// <summary>
        /// Starts null.
        /// </summary>
        private Database m_SymbolAndStyleDwg = null;
        #endregion //Symbol and style database

        #region Project files
        /// <summary>
        /// Project file and directory paths start null.
        /// </summary>
        private string m_sSymbolAndStyleCacheFile = null;
        private string m_sDataCacheFile = null;
        private string m_sAnnotationStyleCacheFile = null;
        private string m_sClassSchemaFile = null;
        private string m_sClassDataFile = null;
        private string m_sDwtTemplateFile = null;
        private string m_sProjectDwfSettingsFile = null;

        private string m_sProjectDirectory = null;
        private string m_sProjectDwgDirectory = null;
        private string m_SymbolsDirectory = null;
        private string m_SymbolsDirectoryRegistry = null;
        private string m_sReportQueriesDirectory = null;
        private string m_sImportExportSettingsDirectory = null;
        private string m_sToolPaletteDirectory;
        #endregion //Project files

        #region Tags/Attributes validation
        private RuleManager m_ruleManager;
        private AcquisitionManager m_acquisitionManager;
        /// <summary>
        /// Static, so this handler is shared across all projects.
        /// </summary>
        private static PnPObjectPropertyEventHandler s_objectPropertyEvent;
        #endregion //Tags/Attributes validation

        #region SWERVE 2012

        /// <summary>
        /// triggers and rules invoked by execute trigger actions
        /// </summary>
        private PnPTriggersCollection m_triggers = new PnPTriggersCollection();

        /// <summary>
        /// CreateCommonProject rebuilds the rules and triggers of a new project through the Rules
        /// and Triggers collections.
        /// </summary>
        private PnPRulesCollection m_rules = new PnPRulesCollection();

        /// <summary>
        /// dataviews
        /// </summary>
        private List<ProjectDataView> m_dataviews = new List<ProjectDataView>();

        #endregion 

        //
        // we look into history directory for last history
        // and we will generate here the following names prefixes +date +extension
        // (Project_, Drawings_, UOMAttributes,
        // EnumListAttributes,...) 
        // then we read from last set of files and we populate projec
        // see current CreatedBy implementation in Project.cs
        private DateTime m_CurrentDwgTime;
        // template dowage values
        private Dictionary<String, String> m_projvars;

        // transient lock for the project, LockType.SHARED or LockType.EXCLUSIVE does not mean someone else
        // can not be logged into the same project
        private FileLock m_prjLock;

        #region Project Vocabularies


        private PnPPicklistCollection m_picklists;
        private PnPPicklistProvidersManager m_picklistManager;
        #endregion
    }
}
