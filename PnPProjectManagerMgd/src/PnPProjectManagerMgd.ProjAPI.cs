/*
 * Loads, edits and saves a project's XML settings document together with its cached
 * symbol-and-style drawing. Load and InitializeNewContent set the project XML path and call
 * LoadContent. LoadContent parses the file, checks its version, fills default directories,
 * optionally loads picklists, data links, rules, triggers, data views and import/export maps, and
 * then probes write access to set the read-only flags. Save backs up the XML file, writes the XML
 * parts, accepts pending cache rows and saves the file, restoring the backup if any step throws.
 * Validation and report-error settings live as elements and attributes under ValidationSettings,
 * and the zoom factor lives in the user registry profile.
 */
namespace Autodesk.ZenlaTro.ProjectManager
{
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Interop;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.ZenlaTro.DataLinks;
    using Autodesk.ZenlaTro.DataObjects;
    using Autodesk.ZenlaTro.ProjectManager.Migration;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Xml;
    using System.Xml.XPath;

    public abstract partial class Project : XmlDocument
    {
        /// <summary>
        /// Side database for the symbol-and-style file, opened lazily. The getter compares the
        /// stored write time with the file's current write time and reopens the file when they
        /// differ. The setter disposes whatever it held and records the new database's file time.
        /// </summary>
        public Database SymbolAndStyleDwg
        {
            get
            {
                // Any failure while choosing, timing or reading the file ends in the catch, which
                // drops the database, so the caller gets null and the next get starts from
                // scratch.
                try
                {
                    // While a database is open, its own Filename is used. A changed
                    // SymbolAndStyleCacheFile path therefore takes effect only after the database
                    // has been dropped.
                    string name = (m_SymbolAndStyleDwg != null) ? m_SymbolAndStyleDwg.Filename : SymbolAndStyleCacheFile;
                    // While LoadContent runs, timestamp checks are suppressed, so the stored time
                    // is reused instead of asking the disk. If no time is stored yet (MinValue),
                    // the file is still queried.
                    DateTime t = ((m_bSuppressTimestampChecks == true) && (m_CurrentDwgTime != DateTime.MinValue))
                        ? m_CurrentDwgTime
                        : PnPProjectUtils.GetFileLastWriteTimeUtc(name);

                    // A changed write time, for example after another session saved the file, goes
                    // through the setter, which disposes the stale database before the reload
                    // below.
                    if ((m_SymbolAndStyleDwg != null) && (m_CurrentDwgTime != t))
                    {
                        SymbolAndStyleDwg = null;
                    }

                    // Reached on the first use, after a stale database was dropped, or after a
                    // failed read left the field null.
                    if (m_SymbolAndStyleDwg == null)
                    {
                        // The database is created empty and filled from the file below; a
                        // failure while reading drops it in the outer catch, so the caller gets
                        // null and the next call reads the file again.
                        m_SymbolAndStyleDwg = new Database(false, true);
                        // Path.GetExtension can throw on a malformed path. The empty extension
                        // used then sends the file to the DWG reader, whose own failure is caught
                        // by the outer handler.
                        string extension;

                        try
                        {
                            extension = Path.GetExtension(name);
                        }
                        catch
                        {
                            extension = string.Empty;
                        }

                        // The comparison ignores case, so a name ending in ".DXF" is also imported
                        // through DxfIn rather than read as a DWG.
                        if (0 == string.Compare(extension, ".dxf", StringComparison.InvariantCultureIgnoreCase))
                        {
                            m_SymbolAndStyleDwg.DxfIn(name, null);
                        }
                        else
                        {
                            // FileShare.ReadWrite lets the file be read while another process
                            // still has it open for writing.
                            m_SymbolAndStyleDwg.ReadDwgFile(name, FileShare.ReadWrite, false, null);
                        }

                        // CloseInput(true) pulls in all remaining objects and releases the source
                        // file, so later saves to it can be detected by their new write time.
                        m_SymbolAndStyleDwg.CloseInput(true);
                        // The time taken before reading is stored. If the file is written again
                        // during the read, the next get still sees a different time and reloads.
                        m_CurrentDwgTime = t;
                    }
                }
                catch (System.Exception)
                {
                    // Going through the setter disposes the partly filled database and also resets
                    // the stored time to MinValue.
                    SymbolAndStyleDwg = null;
                }
                return m_SymbolAndStyleDwg;
            }
            set
            {
                // The property owns the database it holds: the old instance is always disposed
                // before replacement, including when Close assigns null.
                if (m_SymbolAndStyleDwg != null)
                {
                    m_SymbolAndStyleDwg.Dispose();
                }

                m_SymbolAndStyleDwg = value;
                // If the file time can't be read, MinValue is stored, so the next get sees a
                // mismatch with any real file time and reopens the database.
                try
                {
                    if (m_SymbolAndStyleDwg != null)
                    {
                        m_CurrentDwgTime = PnPProjectUtils.GetFileLastWriteTimeUtc(m_SymbolAndStyleDwg.Filename);
                    }
                    else
                    {
                        m_CurrentDwgTime = DateTime.MinValue;
                    }
                }
                catch (System.Exception)
                {
                    m_CurrentDwgTime = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Returns the project object itself, which is the XmlDocument, after assertLatestXmlState
        /// has run.
        /// </summary>
        public XmlDocument ProjectXmlDocument
        {
            get
            {
                assertLatestXmlState();
                return this;
            }
        }

        /// <summary>
        /// Setting the path loads nothing. Load, Reload and Save are what use it.
        /// </summary>
        public string ProjectXmlFile
        {
            get
            {
                return m_strProjectXML;
            }

            set
            {
                m_strProjectXML = value;
            }
        }

        /// <summary>
        /// Write time of the project XML, recorded after the last successful parse or save. Reload
        /// compares against it.
        /// </summary>
        public DateTime PrjXmlLoadTimeStamp
        {
            get
            {
                return m_timeStamp;
            }
        }

        /// <summary>
        /// Fills each empty directory setting: drawings go to the user's documents folder, and
        /// report queries and symbols go to the AutoCAD install path. Returns true if at least one
        /// value was filled.
        /// </summary>
        private bool setDefaultValues()
        {
            bool isDirty = false;
            AcadApplication acadApp = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            String strAcadDir = acadApp.Path;
            String strPersonalDocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // Only empty or null settings are replaced, so paths already stored in the project XML
            // survive every load.
            if (String.IsNullOrEmpty(ProjectDwgDirectory))
            {
                ProjectDwgDirectory = strPersonalDocs;
                isDirty = true;
            }
            if (String.IsNullOrEmpty(ReportQueriesDirectory))
            {
                ReportQueriesDirectory = strAcadDir;
                isDirty = true;
            }
            if (String.IsNullOrEmpty(SymbolsDirectory))
            {
                SymbolsDirectory = strAcadDir;
                isDirty = true;
            }

            return isDirty;
        }
        /// <summary>
        /// Full load: after the path is set, picklists, data links, rules, triggers, data views and
        /// map refresh are all loaded as well.
        /// </summary>
        public bool Load(string name)
        {
            m_strProjectXML = name;
            return LoadContent(true);
        }


        /// <summary>
        /// Re-parses only when the file's write time differs from the one recorded at the last load
        /// or save. An unchanged file returns true without doing any work. Any exception from
        /// LoadContent, including the DLException it rethrows, becomes false here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public bool Reload()
        {
            bool b = true;
            DateTime t = PnPProjectUtils.GetFileLastWriteTimeUtc(m_strProjectXML);

            if (t != m_timeStamp)
            {
                try
                {
                    b = LoadContent(true);
                }

                catch
                {
                    b = false;
                }
            }

            return b;
        }

        /// <summary>
        /// Partial load for new content. It uses the same parse, version check and defaults as
        /// Load, but skips picklists, data links, rules, triggers, data views and the map refresh.
        /// </summary>
        public bool InitializeNewContent(string name)
        {
            m_strProjectXML = name;
            return LoadContent(false);
        }

        /// <summary>
        /// Returns false and clears the path when the path is empty, the file is absent, the
        /// version is unsupported or any step throws. Only a DLException escapes, after the path
        /// has also been cleared.
        /// </summary>
        protected virtual bool LoadContent(bool bFullload)
        {
            // Tick counts taken after each phase feed the timing trace at the end.
            // Environment.TickCount is in milliseconds.
            int lStart = 0, lLoadXML=0, lSetDefaults=0, lDLM=0, lLoadRules=0, lColumnOrder=0;
            lStart = Environment.TickCount;
                ClearProjectSupportFilesCache();
            // Cleared first, so a load that fails before the flag is set below leaves the project
            // unloaded, and Save then returns false.
            m_bLoaded = false;
            if (String.IsNullOrEmpty(m_strProjectXML) == true)
            {
                return false;
            }
            try
            {
                // A missing file, or an error while checking for it, clears the path and returns
                // false. The FileNotFoundException is caught right here and never reaches the
                // caller.
                if (File.Exists(m_strProjectXML) == false)
                {
                    throw new FileNotFoundException(String.Format(LocalResources.IDS_ERR_PROJECT_NOT_EXISTS, m_strProjectXML));
                }
            }
            catch (System.Exception)
            {
                m_strProjectXML = null;
                return false;
            }

            // The previous suppression flag is kept and restored in the finally block, so a load
            // started while suppression was already on leaves it on.
            bool b = m_bSuppressTimestampChecks;

            try
            {
                // Suppression stays on for the whole load. Code reached meanwhile that checks
                // m_bSuppressTimestampChecks, such as SymbolAndStyleDwg, reuses stored times
                // instead of reading file times again.
                m_bSuppressTimestampChecks = true;
                // base.Load replaces the document's whole XML content with the file's content.
                base.Load(m_strProjectXML);
                m_timeStamp = PnPProjectUtils.GetFileLastWriteTimeUtc(m_strProjectXML);

                // The version test runs on the content just parsed. An unsupported version throws,
                // and the general catch below turns that into a false return.
                if (!PnPProjectMigrationHelper.IsSupportedVersion(this.Version))
                    throw new System.Exception(LocalResources.IDS_ERR_UNSUPPORTED_PROJECT_VERSION);

                // A new namespace context is built on this document's name table with the prefix
                // "s" bound, for XPath queries that use that prefix.
                m_ctx = new CustomContext((System.Xml.NameTable)NameTable);
                m_ctx.AddNamespace("s", "Autodesk.ZenlaTro");

                lLoadXML = Environment.TickCount;
                // Defaults are applied in memory only. The file on disk changes only when Save
                // runs.
                setDefaultValues();
                lSetDefaults = Environment.TickCount;

                if (bFullload)
                {
                    ReloadPicklists();
                    InitializeDataLinksManager();
                }

                lDLM = Environment.TickCount;

                // m_bLoaded is already true while the rules, triggers, data views and maps below
                // are loaded.
                m_bLoaded = true;

                // The map collection is created once and kept across reloads. Only a full load
                // refreshes it.
                if (ImportExportMaps == null)
                {
                    ImportExportMaps = new PnPImportExportMapCollection(this);
                }

                if (bFullload)
                {
                    LoadRules();
                    LoadTriggers();
                    LoadDataViews();

                    ImportExportMaps.Refresh();
                }

                lLoadRules = Environment.TickCount;

                //Determine the the drawing document is read only or not
                m_bReadOnly = true;
                // Both flags start out read-only and are cleared only when a write probe succeeds.
                m_bSchemaOrPssReadOnly = true;
                // Despite their names, canReadSchema and canReadPss become false when the matching
                // file opens for writing, so true means that file could not be written.
                bool canReadSchema = true, canReadPss = true;

                try
                {
                    // Opening read-write with full sharing succeeds only if this process may write
                    // the project XML. Any failure keeps the project read-only.
                    using (FileStream f = new FileStream(m_strProjectXML, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        m_bReadOnly = false;
                    }
                }
                catch
                {
                }

                try
                {
                    using (FileStream f = new FileStream(ClassSchemaFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        canReadSchema = false;
                    }
                }
                catch
                {
                }

                try
                {
                    // The same write probe is applied to the symbol-and-style file.
                    using (FileStream f = new FileStream(SymbolAndStyleCacheFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        canReadPss = false;
                    }
                }
                catch
                {
                    // After a failed write probe on an existing symbol-and-style file, open
                    // AutoCAD documents are checked. If the file is open as a document in this
                    // session and not marked read-only on disk, it still counts as writable.
                    if (File.Exists(SymbolAndStyleCacheFile))
                    {
                        // If opening for wrtite failed, the file may be exauthored in AutoCAD by another user using a lock. In order to determine the read-only state
                        // of that file, we look at the DocumentManager.
                        bool bOpenDoc = false;
                        FileInfo file = new FileInfo(SymbolAndStyleCacheFile);
                        // Document names are compared with the full cache path, ignoring case.
                        foreach (Document doc in Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager)
                        {
                            if (0 == string.Compare(doc.Name, SymbolAndStyleCacheFile, true))
                            {
                                bOpenDoc = true;
                                break;
                            }
                        }

                        if (bOpenDoc && (false == file.IsReadOnly))
                        {
                            canReadPss = false;
                        }
                    }
                }

                // Set the value for 'bSchemaOrPssReadOnly after checking both flags for 'canReadSchema' and 'canReadPss'.
                m_bSchemaOrPssReadOnly = canReadSchema && canReadPss;

                // The base version clears ProjectClassPropertyOrder. Overrides can build a default
                // order instead.
                LoadDefaultColumnOrder();
                lColumnOrder = Environment.TickCount;
                // Each figure is a gap between consecutive tick marks. "load xml" covers the cache
                // clear, existence check, parse, version check and context setup. "DLM" covers
                // picklists and data links. "load xml parts" covers the maps, rules, triggers and
                // data views. "column order" also includes the read-only probes.
                System.Diagnostics.Trace.WriteLine(
                    string.Format("API.Load, total = {0} ms, load xml = {1} ms, set default values = {2} ms, DLM = {3} ms, load xml parts = {4} ms, column order = {5} ms.", lColumnOrder - lStart, lLoadXML - lStart, lSetDefaults - lLoadXML, lDLM - lSetDefaults, lLoadRules - lDLM, lColumnOrder - lLoadRules));
            }
            catch (Autodesk.ZenlaTro.DataLinks.DLException e)
            {
                m_strProjectXML = null;
                // The DLException goes back to the caller after the path is cleared, and the
                // finally block still restores the suppression flag.
                throw e;
            }
            catch (System.Exception)
            {
                m_strProjectXML = null;
                return false;     // load failed, we don't need to do the rest.
            }
            finally
            {
                // Runs on every exit, including the false return from the catch and the rethrow.
                m_bSuppressTimestampChecks = b;
            }

            return true;
        }

        /// <summary>
        /// Stops the acquisition and rule managers when they exist and closes data links. Resetting
        /// the project row id to -1 keeps later metadata collections from adding it. Assigning null
        /// disposes the symbol-and-style database through its setter.
        /// </summary>
        public void Close()
        {
            if (m_acquisitionManager != null)
            {
                m_acquisitionManager.Terminate();
            }
            if (m_ruleManager != null)
            {
                m_ruleManager.Terminate();
            }

            CloseDataLinksManager();
            m_prjId = -1;
            SymbolAndStyleDwg = null;
        }

        /// <summary>
        /// Appends the ids of every live row in the named cache table, then the ids of its deleted
        /// rows, so accepting or rejecting also covers deletions. A missing cache or table adds
        /// nothing.
        /// </summary>
        protected void CollectMetadataRowIds(string tablename, PnPRowIdArray rowids)
        {
            // CacheDatabase can be null, for example before data links are set up, and then no ids
            // are collected.
            PnPDatabase db = CacheDatabase;
            if (db != null && db.Tables.Contains(tablename))
            {
                foreach (PnPRow row in db.Tables[tablename].Rows)
                {
                    rowids.AddLast(row.RowId);
                }

                PnPRowIdArray deleted = db.Tables[tablename].SelectDeletedRowIds();

                foreach (int index in deleted)
                {
                    rowids.AddLast(index);
                }
            }
        }

        /// <summary>
        /// Builds the id list passed to AcceptChanges or RejectChanges. It starts with the project
        /// row id when positive, then adds the category, picklist, tag format and TB_FNF tables and
        /// any subclass rows.
        /// </summary>
        private PnPRowIdArray CollectMetadataRowIds(bool bForAccept)
        {
            PnPRowIdArray rowids = new PnPRowIdArray();

            PnPDatabase db = CacheDatabase;
            if (db == null) return rowids;
            // A non-positive id, such as the -1 set by Close, means there is no project row to
            // include.
            if (m_prjId > 0)
            {
                rowids.AddLast(m_prjId);
            }

            CollectMetadataRowIds(DRAWINGCATEGORIESTABLE, rowids);
            CollectMetadataRowIds(PROJECTCATEGORIESTABLE, rowids);
            // Drawing rows are included only when bForAccept is true, so the discard path does not
            // pass them to RejectChanges.
            if (bForAccept)
            {
                CollectMetadataRowIds(DRAWINGSTABLE, rowids);
            }
            CollectMetadataRowIds(PICKLISTTABLE, rowids);
            CollectMetadataRowIds(PICKLISTVALUESTABLE, rowids);
            CollectMetadataRowIds(TAGFORMATSTABLE, rowids);
            CollectMetadataRowIds(TB_FNF, rowids);
            CollectCustomMetadataRowIds(rowids);

            return rowids;
        }

        /// <summary>
        /// Hook for subclasses to add ids from their own metadata tables. The base version adds
        /// none.
        /// </summary>
        protected virtual void CollectCustomMetadataRowIds(PnPRowIdArray rowid)
        {
        }

        /// <summary>
        /// Builds the backup name by inserting m_BACKUPSTRING before the extension, so "Plant.xml"
        /// in a given folder becomes "Plant" plus that string plus ".xml" in the same folder. An
        /// older backup is overwritten. sDestFile is set even when the copy fails.
        /// </summary>
        private bool MakeBackUpFile(string sSourceFile, string sDestDirectory, ref string sDestFile)
        {
            string fileName = Path.GetFileNameWithoutExtension(sSourceFile);
            string extension = Path.GetExtension(sSourceFile);
            sDestFile = Path.Combine(sDestDirectory, fileName + m_BACKUPSTRING + extension);
            try
            {
                File.Copy(sSourceFile, sDestFile, true);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private bool CreateBackupFileBeforeSave(string sSourceFile, ref string sDestFile)
        {
            bool retStatus = true;

            // The backup goes next to the source first. If that copy fails, for example because
            // the folder is not writable, the temp folder is tried next.
            string sourceDir = Path.GetDirectoryName(sSourceFile);
            retStatus = MakeBackUpFile(sSourceFile, sourceDir, ref sDestFile);

            if (!retStatus)
            {
                // sDestFile is then overwritten with the temp-folder path, so it always names the
                // last location tried.
                sourceDir = Path.GetTempPath();
                retStatus = MakeBackUpFile(sSourceFile, sourceDir, ref sDestFile);
            }

            return retStatus;
        }

        /// <summary>
        /// Copies the backup over the original. A failure returns false instead of throwing.
        /// </summary>
        private bool RestoreBackUpFilesAfterSave(string sBackUpFile, string strOriginalFile)
        {
            try
            {
                File.Copy(sBackUpFile, strOriginalFile, true);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the backup. A failure returns false instead of throwing.
        /// </summary>
        private bool DeleteBackUpFiles(string sBackUpFile)
        {
            try
            {
                File.Delete(sBackUpFile);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private void BackUp(ref Dictionary<String, String> sourceDestPair)
        {
            // sourceDestPair is reference parameter
            // Reason for reference is because when calling this method , sourceDestPair, which is Dictionary type, may be null
            // If it wasn't declared as variable reference, the caller function would have the original null pointer,
            // On the moving to the next statement, it would crash
            // Although this should never happen in the code path where project is already opened, it might happen
            // when the user exits ProjectPower environment without opening new/open project drawings
            if (sourceDestPair == null) return;

            // Earlier pairs are dropped, so the map only ever describes the current save.
            sourceDestPair.Clear();

            // backup project xml file
            string s = string.Empty;
            // With no project path, the map stays empty and the later restore or clean steps do
            // nothing.
            if (!string.IsNullOrEmpty(m_strProjectXML))
            {
                CreateBackupFileBeforeSave(m_strProjectXML, ref s);
                sourceDestPair.Add(m_strProjectXML, s);
            }
        }

        /// <summary>
        /// Called when saving throws. It copies the backup back over the project XML to undo a
        /// partial write, then deletes the backup.
        /// </summary>
        private void RestoreAndCleanBackUp(Dictionary<String, String> sourceDestPair)
        {
            if (sourceDestPair == null) return;

            // restore backup file for project xml file
            string backup = string.Empty;
            // The lookup uses the current path. If no backup was recorded for that path, nothing
            // is restored.
            sourceDestPair.TryGetValue(m_strProjectXML, out backup);
            if (!String.IsNullOrEmpty(backup))
            {
                RestoreBackUpFilesAfterSave(backup, m_strProjectXML);
                DeleteBackUpFiles(backup);                
            }
        }
        /// <summary>
        /// After a successful save, only the backup copy is deleted.
        /// </summary>
        private void CleanBackupFiles(Dictionary<String, String> sourceDestPair)
        {
            if (sourceDestPair == null) return;

            string backup = string.Empty;
            sourceDestPair.TryGetValue(m_strProjectXML, out backup);
            if(!String.IsNullOrEmpty(backup))
                DeleteBackUpFiles(backup);
        }

        /// <summary>
        /// Overrides XmlDocument.Save(string) to point the project at the new path and run the full
        /// project save. Because this override returns void, the bool result of Save() is dropped.
        /// </summary>
        public override void Save(string filename)
        {
            m_strProjectXML = filename;
            Save();
        }

        /// <summary>
        /// Order: back up the XML file, write name, description, rules, triggers and data views
        /// into the XML, push name and description into the cached project row, accept pending
        /// cache changes, then write the file and record its time. Any exception restores the
        /// backup, is reported through FireErrorOccurred and returns false.
        /// </summary>
        public virtual bool Save()
        {
            // An unloaded project, including one whose last load failed early, saves nothing and
            // creates no backup.
            if (!m_bLoaded) return false;

            Dictionary<String, String> sourceDestPairs = new Dictionary<string, string>();
            BackUp(ref sourceDestPairs);

            try
            {
                if (m_bLoaded)
                {
                    SaveProjectNameDescriptionV0();
                    SaveRules();
                    SaveTriggers();
                    SaveDataViews();

                    // project name and description is now a cached value - we need to update them here.
                    PnPDatabase db = CacheDatabase;
                    if (db != null)
                    {
                        // A positive m_prjId guards the ProjectRow lookup. After Close it is -1,
                        // so the cached row is left alone.
                        if (m_prjId > 0) // only set the cached project name/description if it contains a valid row ID
                        {
                            PnPRow projectRow = ProjectRow;
                            if (projectRow != null)
                            {
                                // only update the project name if we know the loaded project name (so we're sure we had
                                // the LoadProjectNameFromCache get called against a value associated with 
                                // PROJECTNAMECOLUMN, and if the cached value (which could come from a RESBUF or XML)
                                // is not the same value.
                                object cachedname = projectRow[PROJECTNAMECOLUMN];
                                // switch to using "m_x" backing variables so reading doesn' thappen by getter/trigger a read from RESBUF/XML!
                                // and will not save a null value!
                                if (m_projName != null)
                                {
                                    // The name is written only when the cached cell is NULL or
                                    // differs, for example cache "Plant A" and field "Plant B". An
                                    // equal value is not written again.
                                    if (Convert.IsDBNull(cachedname) || (string)cachedname != m_projName)
                                    {
                                        projectRow[PROJECTNAMECOLUMN] = m_projName;
                                    }
                                }
                                object cacheddescr = projectRow[PROJECTDESCRIPTIONCOLUMN];
                                // switch to using "m_x" backing variables so reading doesn' thappen by getter/trigger a read from RESBUF/XML!
                                // and will not save a null value!
                                if (m_projDescription != null)
                                {
                                    // The same rule applies to the description: a null field is
                                    // never written, and an equal cached value is kept.
                                    if (Convert.IsDBNull(cacheddescr) || (string)cacheddescr != m_projDescription)
                                    {
                                        projectRow[PROJECTDESCRIPTIONCOLUMN] = m_projDescription;
                                    }
                                }
                            }
                        }
                        // For accept, drawing rows are included too, so every collected metadata
                        // row, including deletions, becomes the new baseline.
                        PnPRowIdArray rows = CollectMetadataRowIds(/* bForAccept */ true);
                        db.AcceptChanges(rows);
                    }
                    // The XML is written after the cache is accepted. If this write throws, the
                    // catch restores the file from backup, but the cache changes stay accepted.
                    base.Save(m_strProjectXML);
                    // Recording the write time here keeps Reload from re-parsing the file this
                    // process just wrote.
                    m_timeStamp = PnPProjectUtils.GetFileLastWriteTimeUtc(m_strProjectXML);

                    // Debug only: write metadata as DCF in addition to xml
                    string env = Environment.GetEnvironmentVariable("PnPWriteMetadataDcfx");
                    // When the environment variable is set to any non-empty value, the cache is
                    // also written next to the XML with a .dcfx extension.
                    if (!string.IsNullOrEmpty(env))
                    {
                        string dcfxFile = Path.ChangeExtension(m_strProjectXML, "dcfx");
                        CreateDcfx(dcfxFile, CacheDatabase, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RestoreAndCleanBackUp(sourceDestPairs);
                ProjectErrorOccurredEventArgs e = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(e);
                return false;
            }

            CleanBackupFiles(sourceDestPairs);
            
            return true;
        }

        /// <summary>
        /// Stores the name and description backing fields as ProjectName and ProjectDescription
        /// elements directly under the root element.
        /// </summary>
        private void SaveProjectNameDescriptionV0()
        {
            XmlNode xn = null;
            //Project Name
            xn = this.DocumentElement.SelectSingleNode("ProjectName");
            // A missing element is created and appended at the end of the root, so repeated saves
            // reuse the same element rather than adding duplicates.
            if (xn == null)
            {
                xn = this.CreateElement("ProjectName");
                this.DocumentElement.AppendChild(xn);
            }
            xn.InnerText = m_projName;
            //Project Description
            xn = this.DocumentElement.SelectSingleNode("ProjectDescription");
            if (null == xn)
            {
                xn = this.CreateElement("ProjectDescription");
                this.DocumentElement.AppendChild(xn);
            }
            xn.InnerText = m_projDescription;
        }

        /// <summary>
        /// Rejects pending changes on the collected metadata rows (drawing rows excluded) and
        /// terminates the acquisition and rule managers. It then runs a full Load from the same
        /// path, which re-reads the XML and reloads everything.
        /// </summary>
        public virtual void DiscardChanges()
        {
            // Discard cache changes
            PnPDatabase db = CacheDatabase;
            if (db != null)
            {
                PnPRowIdArray rows = CollectMetadataRowIds(/*bForAccept*/ false);
                db.RejectChanges(rows);
            }
            this.AcquisitionManager.Terminate();
            this.RuleManager.Terminate();
            // Reload
            this.Load(m_strProjectXML);
        }

        /// <summary>
        /// Reads the name from the cached project row. With no row, the field stays null and the
        /// next get tries the cache again.
        /// </summary>
        private void LoadProjectNameFromCache()
        {
            PnPRow row = ProjectRow;
            if (row != null)
            {
                m_projName = (string)row[PROJECTNAMECOLUMN];
            }
        }

        public PlantProject OwnerPlantProject
        {
            get { return m_OwnerPlantProject; }
            set { m_OwnerPlantProject = value; }
        }
        /// <summary>
        /// The getter fills m_projName from the cache on first use. The setter goes through
        /// SetProjectPropertyValue in the general category instead of writing the field directly.
        /// </summary>
        public string ProjectName
        {
            get
            {
                if (null == m_projName) LoadProjectNameFromCache();
                return m_projName;
            }
            set
            {
                ProjectProperty prop = new ProjectProperty(GENERALCATEGORY, PROJECTNAMECOLUMN);
                SetProjectPropertyValue(prop, value);
            }
        }

        /// <summary>
        /// Unlike the name, a NULL description becomes an empty string. Once a project row exists,
        /// one read fills the field and later gets stop consulting the cache.
        /// </summary>
        private void LoadProjectDescriptionFromCache()
        {
            PnPRow row = ProjectRow;
            if (row != null)
            {
                if (!row.IsNull(PROJECTDESCRIPTIONCOLUMN))
                {
                    m_projDescription = (string)row[PROJECTDESCRIPTIONCOLUMN];
                }
                else
                {
                    m_projDescription = string.Empty;
                }
            }
        }

        /// <summary>
        /// The getter is lazy like ProjectName's. The setter also routes through
        /// SetProjectPropertyValue.
        /// </summary>
        public string ProjectDescription
        {
            get
            {
                if (null == m_projDescription) LoadProjectDescriptionFromCache();
                return m_projDescription;
            }
            set
            {
                ProjectProperty prop = new ProjectProperty(GENERALCATEGORY, PROJECTDESCRIPTIONCOLUMN);
                SetProjectPropertyValue(prop, value);
            }
        }

        /// <summary>
        /// The base version clears any stored property order. LoadContent calls it at the end of
        /// every load.
        /// </summary>
        protected virtual void LoadDefaultColumnOrder()
        {
            ProjectClassPropertyOrder = null;
        }

        /// <summary>
        /// Any enum value outside the listed legacy members returns false without touching the XML.
        /// The string version then decides whether the converted name is a legacy AutoCAD entry, a
        /// legacy PnP entry or a rule GUID.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Obsolete("Use SetReportErrorStateString.")]
        public bool SetReportErrorState(ReportErrorState enumReportError, bool bValue)
        {
            // Pre-validate against legacy enumeration values.
            if ((ReportErrorState.eAllEntities != enumReportError) && (ReportErrorState.eAnnotation != enumReportError) && (ReportErrorState.eApparentConnection != enumReportError) && (ReportErrorState.eBlock != enumReportError) && (ReportErrorState.eCircle != enumReportError) && (ReportErrorState.eFlowDirectionConflict != enumReportError) && (ReportErrorState.eLine != enumReportError) && (ReportErrorState.eNonTerminatingLine != enumReportError) && (ReportErrorState.eOrphanedAnnotation != enumReportError) && (ReportErrorState.ePolyline != enumReportError) && (ReportErrorState.eSizeMismatch != enumReportError) && (ReportErrorState.eSpecMismatch != enumReportError) && (ReportErrorState.eUnresolvedOffPageArrow != enumReportError) && (ReportErrorState.eFlippedReducer != enumReportError) && (ReportErrorState.eNonReducingReducer != enumReportError))
            {
                return false;
            }

            // Now call the string-based version, to do the "real" processing, with the legacy name
            // (eAllEntities -> allEntities).
            return this.SetReportErrorStateString(char.ToLowerInvariant(enumReportError.ToString()[1]) + enumReportError.ToString().Substring(2), bValue);
        }

        /// <summary>
        /// Creates missing elements along the way. Names in neither legacy set are treated as rule
        /// GUIDs and stored as text in ValidationSettings/EnabledRuleGuids/RuleGuid/Enabled. Legacy
        /// names become true/false attributes on ReportError/AutoCADObject or
        /// ReportError/PnPObject.
        /// </summary>
        public bool SetReportErrorStateString(string name, bool bValue)
        {
            // An unloaded project returns false and writes nothing.
            assertLatestXmlState();
            if (!Isloaded())
            {
                return false;
            }

            XmlNode n1, n2, n3;
            XmlElement owner = (XmlElement)DocumentElement.SelectSingleNode("ValidationSettings");
            if (null == owner)
            {
                owner = CreateElement("ValidationSettings");
                DocumentElement.AppendChild(owner);
                if (null == owner)
                {
                    return false;
                }
            }

            // The AutoCAD set is checked first: a name in both sets is treated only as an AutoCAD
            // object.
            bool legacyACADObject = s_legacyAcadObjectRESNames.Contains(name);
            bool legacyPnPObject = legacyACADObject ? false : s_legacyPnPObjectRESNames.Contains(name);

            if ((false == legacyACADObject) && (false == legacyPnPObject))
            {
                n1 = owner.SelectSingleNode("EnabledRuleGuids");
                if (null == n1)
                {
                    n1 = CreateElement("EnabledRuleGuids");
                    if (null == n1) { return false; }

                    owner.AppendChild(n1);
                }

                // Matches a RuleGuid whose Guid child text equals the name exactly, so setting the
                // same GUID twice updates one entry instead of adding a duplicate.
                n2 = n1.SelectSingleNode(string.Format("RuleGuid[Guid='{0}']", name));
                if (null == n2)
                {
                    // A new entry gets its Guid child first. Its Enabled child is added by the
                    // next block.
                    n2 = CreateElement("RuleGuid");
                    if (null == n2) { return false; }

                    XmlElement e = CreateElement("Guid");
                    if (null == e) { return false; }

                    XmlText guidTxt = CreateTextNode(name);
                    if (null == guidTxt) { return false; }

                    e.AppendChild(guidTxt);
                    n2.AppendChild(e);

                    n1.AppendChild(n2);
                }

                n3 = n2.SelectSingleNode("Enabled");
                if (null == n3)
                {
                    n3 = CreateElement("Enabled");
                    if (null == n3) { return false; }

                    // The "Undefined" placeholder is always overwritten just below with "true" or
                    // "false".
                    XmlText txt = CreateTextNode("Undefined");
                    if (null == txt) { return false; }

                    n3.AppendChild(txt);
                    n2.AppendChild(n3);
                }

                n3.InnerText = (bValue == true) ? "true" : "false";

                return true;
            }

            // For legacy names, both the PnPObject and AutoCADObject children are ensured, even
            // though only one of them receives the attribute.
            XmlElement n0 = (XmlElement)owner.SelectSingleNode("ReportError");
            if (null == n0)
            {
                n0 = CreateElement("ReportError");
                owner.AppendChild(n0);
                if (null == n0)
                {
                    return false;
                }
            }

            XmlElement n4 = (XmlElement)n0.SelectSingleNode("PnPObject");
            if (null == n4)
            {
                n4 = CreateElement("PnPObject");
                n0.AppendChild(n4);
                if (null == n4)
                {
                    return false;
                }
            }

            XmlElement n5 = (XmlElement)n0.SelectSingleNode("AutoCADObject");
            if (null == n5)
            {
                n5 = CreateElement("AutoCADObject");
                n0.AppendChild(n5);
                if (null == n5)
                {
                    return false;
                }
            }

            // For example, a name in the AutoCAD set with bValue false gives AutoCADObject an
            // attribute with that name and the value "false". Setting it again overwrites the
            // value.
            string value = (bValue == true) ? "true" : "false";

            if (legacyACADObject)
            {
                n5.SetAttribute(name, value);
            }
            else
            {
                n4.SetAttribute(name, value);
            }

            return true;
        }

        /// <summary>
        /// Accepts the same legacy members as the setter and converts the name the same way, so
        /// values written through either form read back through either form.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Obsolete("Use GetReportErrorStateString.")]
        public bool GetReportErrorState(ReportErrorState enumReportError)
        {
            // Pre-validate against legacy enumeration values.
            if ((ReportErrorState.eAllEntities != enumReportError) && (ReportErrorState.eAnnotation != enumReportError) && (ReportErrorState.eApparentConnection != enumReportError) && (ReportErrorState.eBlock != enumReportError) && (ReportErrorState.eCircle != enumReportError) && (ReportErrorState.eFlowDirectionConflict != enumReportError) && (ReportErrorState.eLine != enumReportError) && (ReportErrorState.eNonTerminatingLine != enumReportError) && (ReportErrorState.eOrphanedAnnotation != enumReportError) && (ReportErrorState.ePolyline != enumReportError) && (ReportErrorState.eSizeMismatch != enumReportError) && (ReportErrorState.eSpecMismatch != enumReportError) && (ReportErrorState.eUnresolvedOffPageArrow != enumReportError) && (ReportErrorState.eFlippedReducer != enumReportError) && (ReportErrorState.eNonReducingReducer != enumReportError))
            {
                return false;
            }

            // Now call the string-based version, to do the "real" processing, with the legacy name
            // (eAllEntities -> allEntities).
            return this.GetReportErrorStateString(char.ToLowerInvariant(enumReportError.ToString()[1]) + enumReportError.ToString().Substring(2));
        }

        /// <summary>
        /// Rule GUIDs count as enabled only when their Enabled text is "true" in any case, so a
        /// missing entry means off. Legacy names default to on and are off only when their
        /// attribute reads "false". A project without ValidationSettings returns false for every
        /// name.
        /// </summary>
        public bool GetReportErrorStateString(string name)
        {
            assertLatestXmlState();
            if (!Isloaded())
            {
                return false;
            }

            XmlNode n = DocumentElement.SelectSingleNode("ValidationSettings");
            if (null == n)
            {
                return false;
            }

            bool bRet = true;

            bool legacyACADObject = s_legacyAcadObjectRESNames.Contains(name);
            bool legacyPnPObject = legacyACADObject ? false : s_legacyPnPObjectRESNames.Contains(name);

            if ((false == legacyACADObject) && (false == legacyPnPObject))
            {
                // For example, for GUID g, a RuleGuid holding Guid g and Enabled "TRUE" gives
                // true. A Guid g with no Enabled child, or no RuleGuid at all, gives false.
                XmlNode n3 = n.SelectSingleNode(string.Format("EnabledRuleGuids/RuleGuid/Enabled[../Guid='{0}']", name));
                bRet = ((null != n3) && (StringComparer.InvariantCultureIgnoreCase.Equals("true", n3.InnerText)));
            }
            else
            {
                XmlNode n0 = n.SelectSingleNode("ReportError");
                if (null == n0)
                {
                    return false;
                }

                XmlElement n4 = (XmlElement)n0.SelectSingleNode("PnPObject");
                XmlElement n5 = (XmlElement)n0.SelectSingleNode("AutoCADObject");

                // With neither object element present, the answer is false, not the usual default
                // of true for legacy names.
                if ((null == n4) && (null == n5))
                {
                    return false;
                }

                string value = string.Empty;
                if (legacyACADObject)
                {
                    if ((null != n5) && n5.HasAttribute(name))
                    {
                        value = n5.Attributes.GetNamedItem(name).Value;
                    }
                }
                else
                {
                    if ((null != n4) && n4.HasAttribute(name))
                    {
                        value = n4.Attributes.GetNamedItem(name).Value;
                    }
                }

                // For example, an absent attribute or the value "yes" keeps true. "FALSE" or
                // "false" turns it off.
                if ((false == string.IsNullOrEmpty(value)) && (string.Compare(value, "false", true) == 0))
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Reads one attribute of ValidationSettings/ValidationState. Report and plot/publish
        /// default to true when their attribute is absent, while archive, refresh and load default
        /// to false. A missing ValidationSettings or ValidationState element gives false for every
        /// state.
        /// </summary>
        public bool GetValidationState(ValidationState enumValState)
        {
            assertLatestXmlState();
            // Values outside the five known states return false before the loaded check.
            switch (enumValState)
            {
                case ValidationState.eArchiveProject:
                case ValidationState.eLoadProject:
                case ValidationState.ePlotPublish:
                case ValidationState.eRefreshProject:
                case ValidationState.eReport:
                    break;

                default:
                    return false;
            }

            if (!Isloaded())
            {
                return false;
            }

            XmlNode n = DocumentElement.SelectSingleNode("ValidationSettings");
            if (null == n)
            {
                return false;
            }

            XmlElement n0 = (XmlElement)n.SelectSingleNode("ValidationState");
            if (null == n0)
            {
                return false;
            }

            // bRet starts false and is set true only by an absent report or plot/publish
            // attribute, or by a value of "true".
            bool bRet = false;
            String value = String.Empty;

            switch (enumValState)
            {
                case ValidationState.eArchiveProject:
                    if (true == n0.HasAttribute("archiveProject"))
                    {
                        value = n0.Attributes.GetNamedItem("archiveProject").Value;
                    }
                    break;
                // For example, report="false" leaves bRet false, report="True" sets it true, and
                // no report attribute at all gives true.
                case ValidationState.eReport:
                    if (true == n0.HasAttribute("report"))
                    {
                        value = n0.Attributes.GetNamedItem("report").Value;
                    }
                    else
                    {
                        bRet = true;
                    }
                    break;
                case ValidationState.eRefreshProject:
                    if (true == n0.HasAttribute("refreshProject"))
                    {
                        value = n0.Attributes.GetNamedItem("refreshProject").Value;
                    }
                    break;
                case ValidationState.eLoadProject:
                    if (true == n0.HasAttribute("loadProject"))
                    {
                        value = n0.Attributes.GetNamedItem("loadProject").Value;
                    }
                    break;
                case ValidationState.ePlotPublish:
                    if (true == n0.HasAttribute("plotPublish"))
                    {
                        value = n0.Attributes.GetNamedItem("plotPublish").Value;
                    }
                    else
                    {
                        bRet = true;
                    }
                    break;
            }

            // The comparison ignores case. Any value other than "true" leaves the earlier result,
            // which is false whenever the attribute exists.
            if ((false == String.IsNullOrEmpty(value)) && (string.Compare(value, "true", true) == 0))
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Writes "true" or "false" as the state's attribute on ValidationSettings/ValidationState,
        /// creating both elements when they are missing. Unknown states and an unloaded project
        /// return false without changes. The change stays in memory until Save.
        /// </summary>
        public bool SetValidationState(ValidationState enumValState, bool bValue)
        {
            assertLatestXmlState();
            switch (enumValState)
            {
                case ValidationState.eArchiveProject:
                case ValidationState.eLoadProject:
                case ValidationState.ePlotPublish:
                case ValidationState.eRefreshProject:
                case ValidationState.eReport:
                    break;

                default:
                    return false;
            }

            if (!Isloaded())
            {
                return false;
            }

            XmlNode n = DocumentElement.SelectSingleNode("ValidationSettings");

            if (null == n)
            {
                n = CreateElement("ValidationSettings");
                DocumentElement.AppendChild(n);
                if (null == n)
                {
                    return false;
                }
            }

            XmlElement n0 = (XmlElement)n.SelectSingleNode("ValidationState");

            if (null == n0)
            {
                n0 = CreateElement("ValidationState");
                n.AppendChild(n0);
                if (null == n0)
                {
                    return false;
                }
            }

            // Always writes an explicit value, which overrides the true default that the getter
            // applies to an absent report or plot/publish attribute.
            string value = (bValue == true) ? "true" : "false";

            switch (enumValState)
            {
                case ValidationState.eArchiveProject:
                    n0.SetAttribute("archiveProject", value);
                    break;
                case ValidationState.eReport:
                    n0.SetAttribute("report", value);
                    break;
                case ValidationState.eRefreshProject:
                    n0.SetAttribute("refreshProject", value);
                    break;
                case ValidationState.eLoadProject:
                    n0.SetAttribute("loadProject", value);
                    break;
                case ValidationState.ePlotPublish:
                    n0.SetAttribute("plotPublish", value);
                    break;
            }

            return true;
        }

        #region InteractiveZoomFactor

        /// <summary>
        /// Zoom factor stored as text under the user's fixed profile registry key. A parsed value
        /// outside 0 to 1 is reset to "0.6" in the registry. Missing, unparsable or non-string
        /// values, and any registry error, give 0.6 without writing anything.
        /// </summary>
        public static float InteractiveZoomFactor
        {
            get
            {
                try
                {
                    const float coMinValue = 0.0f;
                    const float coMaxValue = 1.0f;

                    // The getter returns null when the key is missing, which the cast passes
                    // through. A non-string value fails the cast, and the catch falls back to 0.6.
                    string versText = (string)Registry.GetValue(Project.sRegUserFixedProfile, "InteractiveZoomFactor", "");

                    float zoomFactor;

                    // float.TryParse uses the current culture, so under a comma-decimal locale
                    // "0,5" parses as one half.
                    if (!string.IsNullOrEmpty(versText) && float.TryParse(versText, out zoomFactor))
                    {
                        // Both ends are inclusive: 0 and 1 are accepted, while 1.5 is replaced.
                        // NaN compares below zero and is rejected too.
                        if ((zoomFactor.CompareTo(coMinValue) >= 0) && (zoomFactor.CompareTo(coMaxValue) <= 0))
                        {
                            return zoomFactor;
                        }
                        // The bad value is overwritten in the registry, and control falls through
                        // to the 0.6 return below.
                        Registry.SetValue(Project.sRegUserFixedProfile, "InteractiveZoomFactor", "0.6");
                    }
                }
                catch
                {
                }

                // Always return default, if we can not get from registry.
                return 0.6f;
            }

            set
            {
                const float coMinValue = 0.0f;
                const float coMaxValue = 1.0f;

                // Out-of-range values are ignored and the stored value stays unchanged. The number
                // is written with the current culture's ToString, which matches the culture the
                // getter parses with.
                if ((value.CompareTo(coMinValue) >= 0) && (value.CompareTo(coMaxValue) <= 0))
                {
                    Registry.SetValue(Project.sRegUserFixedProfile, "InteractiveZoomFactor", value.ToString());
                }
            }
        }

        #endregion
    }
}
