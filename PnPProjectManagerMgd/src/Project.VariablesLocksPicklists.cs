using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.ProjectManager.SymbolPicklists;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Xml;

namespace Autodesk.ZenlaTro.ProjectManager
{    
    /// <summary>
    /// The Project class is the base class for all known AutoCAD Plant 3D Project types.
    ///
    ///A Project is an XmlDocument subclass (usually loaded from an .xml file) and a data
    ///link to an external database (usually an MDB file, but potentially any database supported
    ///by DataLinksMgd. Project subclasses know how to load the XML file; access property and 
    ///configuration data stored in the file; communicate with the specified database; update 
    ///themselves based on changes in the database contents; and transmit updated 
    ///property/configuration values back to the database.
    /// </summary>
    public abstract partial class Project : XmlDocument
    {
        /// <summary>
        /// Adds or new variables to the local project variables. If a variable is existing the old value
        /// gets override by the new one.
        /// </summary>
        /// <param name="vals"></param>
        public void SetProjectVariables(Dictionary<string, string> vals)
        {
            // An empty or null dictionary returns before the project is checked, so no database
            // access or initialization check happens.
            if (vals == null || vals.Count == 0)
            {
                return;
            }
            CheckInitialized();
            PnPDatabase db = m_dataLinkManager.GetPnPDatabase();
            CheckProjectTable(db, PROJECTVARIABLESTABLE);
            PnPTable table = db.Tables[PROJECTVARIABLESTABLE];
            System.Text.StringBuilder b = new System.Text.StringBuilder(1024);
            // The filter has the form "Name in ('A','B')"; each key goes through ToSQLLiteral so
            // that quotes inside a name cannot break the expression.
            b.Append(string.Format("{0} in (", PROJECTVARIABLESNAMECOLUMN));
            bool bAdded = false;
            foreach (string strName in vals.Keys)
            {
                if (bAdded == true)
                {
                    b.Append(",");
                }
                b.Append(PnPDatabase.ToSQLLiteral(strName));
                bAdded = true;
            }
            b.Append(")");

            PnPRowIdArray Ids = new PnPRowIdArray();
            {
                // Only rows whose name is in vals are returned, so every row here is updated; its
                // name is removed from vals so the loop below inserts just the names not yet
                // stored.
                PnPRow[] rows = GetProjectVariablesRows(b.ToString());
                foreach (PnPRow rIt in rows)
                {
                    string strName = rIt[PROJECTVARIABLESNAMECOLUMN] as string;
                    string strValue = null;
                    if (vals.TryGetValue(strName, out strValue))
                    {
                        rIt[PROJECTVARIABLESVALUECOLUMN] = strValue;
                        Ids.AddLast(rIt.RowId);
                        // This removes the key from the caller's dictionary, so after the call
                        // vals holds only the names that were inserted as new rows.
                        vals.Remove(strName);
                    }
                }
                // Whatever is left in vals has no existing row; for example, with vals {A,B,C} and
                // rows for A and C, only B is inserted here.
                foreach (KeyValuePair<string, string> kvp in vals)
                {
                    PnPRow newrow = table.NewRow();
                    newrow[PROJECTVARIABLESNAMECOLUMN] = kvp.Key;
                    newrow[PROJECTVARIABLESVALUECOLUMN] = kvp.Value;
                    table.Rows.Add(newrow);
                    Ids.AddLast(newrow.RowId);
                }
                // Only the touched rows are committed; with nothing matched or inserted,
                // AcceptChanges is skipped.
                if (Ids.Count > 0)
                {
                    db.AcceptChanges(Ids);
                }
            }
        }

        /// <summary>
        /// Gets the project variables from <see cref="PnPPoject.PROJECTVARIABLESTABLE"/> and returns them
        /// as an array of <see cref="PnPRow"/>.
        /// </summary>
        /// <returns></returns>
        /// <seealso cref="PnPRow"/>
        internal PnPRow[] GetProjectVariablesRows(string filter)
        {
            CheckInitialized();
            PnPDatabase db = m_dataLinkManager.GetPnPDatabase();
            CheckProjectTable(db, PROJECTVARIABLESTABLE);
            PnPTable table = db.Tables[PROJECTVARIABLESTABLE];
            PnPRow[] rows = table.Select(filter);
            return rows;
        }

        /// <summary>
        /// Gets all project variables from the overall project. These project variables
        /// are written locally into the dwg with <see cref="PropertyValueRule"/>
        /// </summary>
        /// <returns></returns>
        internal Dictionary<string, string> GetProjectVariablesByFilter(string filter)
        {
            PnPRow[] rows = GetProjectVariablesRows(filter);
            return GetProjectVariablesFromRows(rows);
        }

        /// <summary>
        /// Converts over <see cref="PnPRow"/> created from PRojectvariable Table to string pairs dictionary.
        /// The first string is the project variable name, the second string is the value.
        /// </summary>
        /// <param name="rows"> Array of <see cref="PnPRow"/> objects created from PRojectvariable Table</param>
        /// <returns></returns>
        internal Dictionary<string, string> GetProjectVariablesFromRows(PnPRow[] rows)
        {
            Dictionary<string, string> rvals = new Dictionary<string, string>();
            if (rows != null)
            {
                foreach (PnPRow row in rows)
                {
                    // A row whose name or value cannot be read is skipped silently instead of
                    // failing the whole read.
                    try
                    {
                        string strPVName = row[PROJECTVARIABLESNAMECOLUMN] as string;
                        string strPVValue = row[PROJECTVARIABLESVALUECOLUMN] as string;
                        // Indexer assignment lets a duplicate name overwrite the earlier value;
                        // the last row read wins.
                        rvals[strPVName] = strPVValue;
                    }
                    catch
                    {
                    }
                }
            }
            return rvals;
        }

        internal PnPRow GetProjectVariableRow(string strName)
        {
            CheckInitialized();
            PnPDatabase db = m_dataLinkManager.GetPnPDatabase();
            CheckProjectTable(db, PROJECTVARIABLESTABLE);
            PnPTable table = db.Tables[PROJECTVARIABLESTABLE];
            // Only the first matching row is returned, so with duplicate names the others are
            // ignored; null means no row exists.
            PnPRow[] rows = table.Select(string.Format("{0}={1}", PnPDatabase.ToSQLIdentifier(PROJECTVARIABLESNAMECOLUMN), PnPDatabase.ToSQLLiteral(strName)));
            if (rows != null && rows.Length > 0)
            {
                return (rows[0]);
            }
            return (null);
        }

        /// <summary>
        /// Returns the class hierarchy from the given name until the
        /// first inherited base class has been reached. Names of the
        /// inherited classes between the given <see cref="strClassName"/> and
        /// the first base class is returned.
        /// </summary>
        /// <param name="strClassName">The name of the class seen as the start.</param>
        /// <returns>Returns a StringCollection exclusive the first base class </returns>
        public StringCollection GetNamesInClassHierarchy(string strClassName)
        {
            StringCollection colNames = new StringCollection();
            if (string.IsNullOrEmpty(strClassName))
            {
                return colNames;
            }
            CheckInitialized();
            PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase();
            // An unknown class name gives an empty collection rather than an error.
            if (pnpDb.Tables.Contains(strClassName) == false)
            {
                return colNames;
            }
            PnPTable table = pnpDb.Tables[strClassName];
            // The walk stops at pnpbase (case-insensitive) or at the root, so pnpbase itself is
            // never in the result.
            while (table != null)
            {
                if (string.Compare(table.Name, "pnpbase", true) == 0)
                {
                    break;
                }
                colNames.Add(table.Name);
                table = table.BaseTable;
            }
            return colNames;
        }

        #region WriteHintToDictionary Function


        /// <summary>
        /// Writes the project's directory path, project definition file (.xml) path, and the AcDbObjectId
        /// of the Fabrication Task's dictionary to the current AutoCAD file's Autodesk_PNP dictionary.
        /// If the Autodesk_PNP dictionary and associated subdictionaries do not exist, they will be created.
        /// </summary>
        /// <param name="ta">Open AutoCAD transaction.</param>
        /// <param name="db">AutoCAD database to check for the PNP dictionaries.</param>
        /// <param name="dwgguid">GUID of the AutoCAD drawing file.</param>
        /// <param name="filename">Path to the AutoCAD drawing file being created/updated.</param>
        /// <param name="sProjectPartType">Additional information required for connectors to write out the task id.</param>
        /// <returns></returns>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool WriteHintToDictionary(Transaction ta, Database db, string dwgguid, string filename, string sProjectPartType) {
            bool bDwgChanged = false;
            //lets turn off the undo recording for that global db while manipulating the db
            bool bUndoBegin = !db.UndoRecording;
            try {
                db.DisableUndoRecording(true);

                //Write required information to the Autodesk_PNP dictionary.
                DBDictionary dictnameddobjects = (DBDictionary)ta.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                DBDictionary dictpnp = null;
                if (!dictnameddobjects.Contains("Autodesk_PNP")) {
                    dictpnp = new DBDictionary();
                    dictnameddobjects.SetAt("Autodesk_PNP", dictpnp);
                    ta.AddNewlyCreatedDBObject(dictpnp, true);
                    bDwgChanged = true;
                }
                else
                    dictpnp = (DBDictionary)ta.GetObject(dictnameddobjects.GetAt("Autodesk_PNP"), OpenMode.ForWrite);

                // All three subdictionaries are ensured on every call; existing ones are left
                // untouched.
                string[] strDictCreate = new string[] {"PNP_PROJECTMGR",
                                                      "PNP_STYLES",
                                                     "PNP_TAGFORMAT"};
                foreach (string strName in strDictCreate) {
                    if (!dictpnp.Contains(strName))
                    {
                        DBDictionary tempDict = new DBDictionary();
                        dictpnp.SetAt(strName, tempDict);
                        ta.AddNewlyCreatedDBObject(tempDict, true);
                        bDwgChanged = true;
                    }
                }

                //Write the project's path, definition file path, and the task
                //object ID to the dictionary.
                PnPDrawingHintInfo dp = new PnPDrawingHintInfo(ta, db);
                dp.FileGuid = dwgguid;
                dp.FilePath = filename;
                dp.ProjectXML = m_strProjectXML;
                dp.PlantProjectXML = m_OwnerPlantProject.FileName;
                dp.FileType = sProjectPartType;       // For modeled connectors.
                dp.Version = PnPProjectUtils.DWG_VERSION_CURRENT;
                // The hint values are always written, so a successful call always reports the
                // drawing as changed, even when the dictionaries existed already.
                bDwgChanged = true;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex) {
                // If there is an error, just display an error
                if (Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Count > 0) {
                    Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(ex.ToString());
                }
                // On error the result is false even if dictionaries were already created in the
                // transaction.
                bDwgChanged = false;
            }
            finally {
                // Restores the recording state captured before the changes, whatever the outcome.
                db.DisableUndoRecording(bUndoBegin);
            }
            return bDwgChanged;
        }
        #endregion

        #region Handler for the DataLinksManager Error Event

        private void AddDLMEventHandler()
        {
            if (m_dataLinkManager != null)
            {
                m_dataLinkManager.ErrorOccurred += new ErrorOccurredEventHandler(m_dataLinkManager_ErrorOccurred);
            }
        }

        private void RemoveDLMEventHandler()
        {
            if (m_dataLinkManager != null)
            {
                // Removal builds a new delegate to the same method, which matches the one added in
                // AddDLMEventHandler.
                m_dataLinkManager.ErrorOccurred -= new ErrorOccurredEventHandler(m_dataLinkManager_ErrorOccurred);
            }
        }

        private void m_dataLinkManager_ErrorOccurred(object sender, ErrorOccurredEventArgs e)
        {
            // Wraps the data-link error with this project as source so the plant project receives
            // project-level arguments.
            ProjectErrorOccurredEventArgs pErrorArgs = new ProjectErrorOccurredEventArgs(this,e);
            FireErrorOccurred(pErrorArgs);
        }
        #endregion

        /// <summary>
        /// Fires an error occurred event for this project
        /// </summary>
        /// <param name="args"></param>
        protected void FireErrorOccurred(ProjectErrorOccurredEventArgs args)
        {
            // Without an owner plant project the error is dropped.
            if (OwnerPlantProject != null)
                OwnerPlantProject.FireErrorOccurred(args);
        }

        /// <summary>
        /// Fires the DrawingBeginAdd event
        /// </summary>
        /// <param name="dwgname">The name being added</param>
        internal void FireDrawingBeginAdd(string dwgname)
        {
            if (OwnerPlantProject != null) {
                OwnerPlantProject.FireDrawingBeginAdd(this, dwgname);
            }
        }

        /// <summary>
        /// Fires the DrawingEndAdd event
        /// </summary>
        /// <param name="dwgname">The name being added</param>
        /// <param name="bSuccess">Indicates whether the operation succeeded</param>
        internal void FireDrawingEndAdd(string dwgname, bool bSuccess)
        {
            if (OwnerPlantProject != null) {
                OwnerPlantProject.FireDrawingEndAdd(this, dwgname, bSuccess);
            }
        }

        /// <summary>
        /// Creates an exclusive lock of the int<see cref="m_strProjectXML"/>.plck
        /// </summary>
        /// <returns>False if a lock cannot be created because it is held by someone else.</returns>
        internal bool CreateLock()
        {
            string strLockName = LockFileName;
            if (string.IsNullOrEmpty(strLockName)) {
                return false;
            }
            m_prjLock = new FileLock(strLockName, LockType.Exclusive);
            // If the exclusive lock is held by someone else, the handle is released at once so no
            // partial lock is kept.
            if (m_prjLock.Locked == false) {
                m_prjLock.Dispose();
                m_prjLock = null;
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Destroys the lock file and marks it as being unlocked
        /// </summary>
        internal void DestroyLock()
        {
            if (m_prjLock != null) {
                // The lock file is dropped before disposing, so it is removed while the lock is
                // still held.
                m_prjLock.DropFile();
                m_prjLock.Dispose();
                m_prjLock = null;
            }
        }

        /// <summary>
        /// Upgrades the currently owned lock to Exclusive (if any).
        /// The call can wait forever. So please make sure that any threads
        /// wanting to upgrade are not canceled or aborted.
        /// </summary>
        /// <returns>false when upgrade fails</returns>
        internal bool UpgradeLock()
        {
            // With no lock held, upgrade and downgrade report success without doing anything.
            if (m_prjLock == null) {
                return (true);
            }
            return (m_prjLock.UpgradeLock());
        }

        /// <summary>
        /// Degrades the currently owned lock to Shared
        /// </summary>
        /// <returns>false when downgrade fails</returns>
        internal bool DowngradeLock()
        {
            if (m_prjLock == null) {
                return (true);
            }
            return (m_prjLock.DowngradeLock());
        }

        /// <summary>
        /// Returns the current lock type
        /// </summary>
        internal LockType LockType
        {
            get
            {
                // No lock object is reported as Shared.
                if (m_prjLock == null) {
                    return (LockType.Shared);
                }
                return (m_prjLock.LockType);
            }
        }

        /// <summary>
        /// Returns the name of the lockfile used by this project (empty if not determined yet)
        /// </summary>
        private string LockFileName
        {
            get
            {
                if (string.IsNullOrEmpty(m_strProjectXML)) {
                    return string.Empty;
                }
                // For "C:\P\Project.xml" the lock file is "C:\P\Project.xml.plck".
                return string.Format("{0}.{1}", m_strProjectXML, "plck");
            }
        }

        /// <summary>
        /// the manager of all picklist provider. PnP defines a
        /// <see cref="PnPRegularListProvider"/> for regular pick list providing
        /// and a <see cref="PnPSymbolProvider"/> for selecting symbols. Both are 
        /// registered automatically when the project were initizlized.
        /// If the project gets a plant project reference and this plant project updates
        /// its list it notifies all projects to reread it pick lists. Then the project
        /// cares about new, removed or changed pick lists in the plant project or database.
        /// </summary>
        public PnPPicklistProvidersManager PicklistProvidersManager
        {
            get
            {
                return m_picklistManager;
            }
        }


        // Make sure the picklist gets reloaded on next request
        private void ReloadPicklists()
        {
            // Clearing the cache makes the next Picklists access rebuild the collection from the
            // database.
            m_picklists = null;
        }

        /// <summary>
        /// Gets all picklists defined in this project.
        /// </summary>
        public PnPPicklistCollection Picklists
        {
            get
            {
                // The collection is built once and cached until ReloadPicklists clears it.
                if (m_picklists != null) {
                    return (m_picklists);
                }
                // The field is set before the database work, so an exception further down leaves a
                // partly filled collection cached.
                m_picklists = new PnPPicklistCollection(this);
                CheckInitialized();
                PnPDatabase db = (PnPDatabase)DataLinksManager.GetPnPDatabase();
                CheckProjectTable(db, Project.PICKLISTTABLE);
                CheckProjectTable(db, Project.PICKLISTVALUESTABLE);
                PnPTable auswahllistensTab = db.Tables[Project.PICKLISTTABLE];
                bool readOnlyAvailable = false;
                // Older databases may lack the read-only column; it is selected and read only when
                // present.
                if (auswahllistensTab.Columns.Contains(PICKLIST_ISREADONLY_COLUMN)) {
                    readOnlyAvailable = true;
                }
                PnPTable auswahllisteneintraegeTab = db.Tables[Project.PICKLISTVALUESTABLE];
                AppStringTableReader stringManager = m_OwnerPlantProject.GetStringTableReader();

                PnPTableQuerySpecification auswahllisteneintraegeQuerySpec = new PnPTableQuerySpecification(Project.PICKLISTVALUESTABLE, null);
                PnPTableQuerySpecification auswahllistenQuerySpec = new PnPTableQuerySpecification(Project.PICKLISTTABLE, null);
                StringCollection attributes = new StringCollection();
                attributes.Add(PICKLISTIDCOLUMN);
                StringCollection attributes1 = new StringCollection();
                attributes1.Add(PnPDatabase.PnPID);
                // A left outer join keeps list headers that have no values, so empty pick lists
                // are still created.
                PnPJoinQuerySpecification joinQuery = new PnPEqualJoinQuerySpecification(JoinType.LeftOuter, attributes1, attributes, auswahllistenQuerySpec, auswahllisteneintraegeQuerySpec);

                // The value table's own row id is selected qualified, separate from the header
                // PnPID used to group rows.
                string sListenHeaderID = string.Format("{0}.{1}", Project.PICKLISTVALUESTABLE, PnPDatabase.PnPID);

                StringCollection selectAttributes = new StringCollection();
                selectAttributes.Add(PnPDatabase.PnPID);
                selectAttributes.Add(PICKLISTIDCOLUMN);
                selectAttributes.Add(PICKLISTNAMECOLUMN);
                selectAttributes.Add(PICKLISTTYPECOLUMN);
                selectAttributes.Add(PICKLISTDISPLAYNAMECOLUMN);
                if (readOnlyAvailable)
                {
                    selectAttributes.Add(PICKLIST_ISREADONLY_COLUMN);
                }
                selectAttributes.Add(PICKLISTVALUECOLUMN);
                selectAttributes.Add(PICKLISTVALUEDESCRIPTIONCOLUMN);
                selectAttributes.Add(sListenHeaderID);
                // Sorting by header id keeps all values of one list together, which the grouping
                // check below depends on.
                List<PnPSortItem> sortList = new List<PnPSortItem>() { new PnPSortItem(PnPDatabase.PnPID, ListSortDirection.Ascending) };
                PnPQueryDefinition definition = new PnPQueryDefinition(selectAttributes, joinQuery, null, sortList);

                PnPQuery query = new PnPQuery(CacheDatabase, definition);
                PnPQueryResults rows = query.Execute();
                PnPPicklist list = null;
                while (rows.Next())
                {
                    PnPRow rIt = rows.CurrentRow;
                    int nValuesHeaderId = -1;
                    nValuesHeaderId = System.Convert.ToInt32(rIt[PnPDatabase.PnPID]);
                    string strName = string.Empty;
                    string strDisplayName = string.Empty;
                    string strType = string.Empty;
                    // A new list starts when the header id changes; rows with the same id add
                    // values to the current list.
                    if (list == null || list.RowId != nValuesHeaderId) {
                        if (!rIt.IsNull(PICKLISTNAMECOLUMN)) {
                            strName = (string)rIt[PICKLISTNAMECOLUMN];
                        }
                        // A header without a name is skipped; rows of a skipped header compare
                        // against the previous list and are not grouped with it.
                        if (string.IsNullOrEmpty(strName)) {
                            continue;
                        }
                        string localizedName = string.Empty;
                        if (!rIt.IsNull(PICKLISTDISPLAYNAMECOLUMN)) {
                            strDisplayName = (string)rIt[PICKLISTDISPLAYNAMECOLUMN];
                        }
                        strType = PicklistRegular;
                        if (!rIt.IsNull(PICKLISTTYPECOLUMN)) {
                            strType = (string)rIt[PICKLISTTYPECOLUMN];
                        }
                        if (string.IsNullOrEmpty(strType)) {
                            strType = PicklistRegular;
                        }
                        // A localized pick list name replaces the stored display name.
                        if (stringManager.FindLocalizedString(AppStringTableReader.StringTableType.PicklistName, strName, ref localizedName)) {
                            strDisplayName = string.Copy(localizedName);
                        }
                        PicklistProvider pp = PicklistProvidersManager.Find(strType);
                        PnPPicklist pick = null;
                        if (pp != null) {
                            bool bReadOnly = false;
                            if ((readOnlyAvailable == true) && (!rIt.IsNull(PICKLIST_ISREADONLY_COLUMN))) {
                                bReadOnly = (bool)rIt[PICKLIST_ISREADONLY_COLUMN];
                            }
                            pick = pp.CreateInstance(strType, strName, strDisplayName, bReadOnly, nValuesHeaderId);
                        }
                        // Lists whose type has no registered provider, or whose provider returns
                        // null, are skipped.
                        if (pick == null) {
                            continue;
                        }
                        m_picklists.Add(pick, true);
                        list = pick;
                    }
                    strName = list.Name;
                    strType = list.Type;
                    string strValue = string.Empty;
                    if (!rIt.IsNull(PICKLISTVALUECOLUMN)) {
                        strValue = (string)rIt[PICKLISTVALUECOLUMN];
                    }
                    // An empty value is the join row of a list with no entries and adds nothing.
                    if (!string.IsNullOrEmpty(strValue)) {
                        string strDesc = string.Empty;
                        if (!rIt.IsNull(PICKLISTVALUEDESCRIPTIONCOLUMN)) {
                            strDesc = (string)rIt[PICKLISTVALUEDESCRIPTIONCOLUMN];
                        }
                        string localizedName = string.Empty;
                        // Description and value are looked up by the original value text, so the
                        // description lookup must run before strValue is replaced.
                        if (stringManager.FindLocalizedString(AppStringTableReader.StringTableType.PicklistValueDescription, strName, strValue, ref localizedName)) {
                            strDesc = localizedName;
                        }
                        localizedName = string.Empty;
                        if (stringManager.FindLocalizedString(AppStringTableReader.StringTableType.PicklistValue, strName, strValue, ref localizedName)) {
                            strValue = localizedName;
                        }
                        PnPPicklistItem pItem = null;

                        if (strType == PicklistRegular) {
                            pItem = list.Add(strValue, strDesc, true);
                            pItem.RowId = Convert.ToInt32(rIt[sListenHeaderID]);
                        }
                        else if (strType == PicklistSymbol) {
                            string strObjectName = string.Empty;
                            PnPSwitch swStyleSwitch = null;
                            try {
                                // A symbol value takes its object name from the matching case of
                                // the list's switch rule; any failure in this lookup skips the
                                // value.
                                swStyleSwitch = (PnPSwitch)((PnPClassRule)Rules[strName]).Operator;
                                if (swStyleSwitch != null) {
                                    PnPCase dcCase = swStyleSwitch.FindCase(strValue);
                                    if (dcCase != null) {
                                        PnPAssignment pAssign = dcCase.Action as PnPAssignment;
                                        PnPLiteral dLiteral = pAssign.Source as PnPLiteral;
                                        strObjectName = (string)dLiteral.Value;
                                    }
                                }
                            }
                            catch
                            {
                                continue;
                            }
                            pItem = list.Add(strValue, strObjectName, true);
                            pItem.RowId = Convert.ToInt32(rIt[sListenHeaderID]);
                            // For symbol lists the description slot of Add holds the object name,
                            // so the real description is set separately.
                            pItem.SetDescriptionLocal(strDesc);
                        }
                    }
                }
                rows.Close();
                return (m_picklists);
            }
        }

        /// <summary>
        /// Adds a new picklist to this project and database. A picklist represents a table of values.
        /// These values are shown to the user when he is selecting a value inside a data dialog. It
        /// prevent wrong user input and simplifies data dialogs.
        /// </summary>
        /// <param name="strName">The name for indentifing the picklist. Name must be unique within this project and the database.</param>
        /// <param name="strDisplayName">A User visible description for this picklist. Will be shown to the user when an
        /// application needs a description.</param>
        /// <param name="strType">The type of the picklist list</param>
        /// <returns>-1 when it is a duplicated list name, otherwise the row id in the project table.</returns>
        /// <seealso cref="PnPPicklistProvidersManager.Find"/>
        internal int AddPicklist(string strName, string strDisplayName, string strType)
        {
            int nValId = -1;
            // Reading Picklists may load all lists from the database; a duplicate name returns -1.
            if (Picklists.Contains(strName)) {
                return (nValId);
            }
            try {
                CheckInitialized();
                PnPDatabase db = (PnPDatabase)DataLinksManager.GetPnPDatabase();
                CheckProjectTable(db, PICKLISTTABLE);
                PnPTable pTab = db.Tables[PICKLISTTABLE];
                PnPRow pRw = pTab.NewRow();
                pRw[PICKLISTNAMECOLUMN] = strName;
                pRw[PICKLISTTYPECOLUMN] = strType;
                pRw[PICKLISTDISPLAYNAMECOLUMN] = strDisplayName;
                // New lists are always writable.
                pRw[PICKLIST_ISREADONLY_COLUMN] = false;
                pTab.Rows.Add(pRw);
                nValId = pRw.RowId;
                m_OwnerPlantProject.GetStringTableReader().SetLocalizedString(AppStringTableReader.StringTableType.PicklistName, strName, null, strDisplayName);
            }
            catch (System.Exception) {
            }
            return (nValId);
        }

        /// <summary>
        /// removes the picklist header from the database and the
        /// picklist details table. All child objects are destroyed when
        /// the user calls Save on the database.
        /// </summary>
        /// <param name="picklistname">the name for the picklist</param>
        /// <returns>true on success</returns>
        internal bool RemovePickList(string picklistname)
        {
            try {
                PnPPicklistCollection pCol = Picklists;
                if (!pCol.Contains(picklistname)) {
                    return (false);
                }
                CheckInitialized();
                PnPDatabase db = (PnPDatabase)DataLinksManager.GetPnPDatabase();
                CheckProjectTable(db, PICKLISTTABLE);
                CheckProjectTable(db, PICKLISTVALUESTABLE);
                PnPTable auswahllistensTab = db.Tables[PICKLISTTABLE];
                PnPTable auswahllisteneintraegeTab = db.Tables[PICKLISTVALUESTABLE];
                PnPPicklist list = pCol[picklistname];
                PnPRow pRw = auswahllistensTab.Rows.Find(list.RowId);
                if (pRw == null) {
                    return (false);
                }
                // The header and its value rows are only marked deleted; they leave the database
                // on save.
                pRw.Delete();
                // Value rows are found by their list id column matching the header row id.
                PnPRow[] rows = auswahllisteneintraegeTab.Select(PICKLISTIDCOLUMN + "=" + list.RowId);
                foreach (PnPRow rDel in rows)
                {
                    rDel.Delete();
                }
            }
            catch (System.Exception) {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Adds a new pick list value to a pick list. The value
        /// is added to the project and database. Use the save function
        /// of the database to keep changes.
        /// </summary>
        /// <param name="picklistname">The name of the pick list to add the value.(<see cref="PnPPicklist.Name"/>)</param>
        /// <param name="val">The user visible value.</param>
        /// <param name="desc">The description of the value.</param>
        /// <returns>the row id. -1 if pick list name is not known</returns>
        internal int AddPickListValue(string picklistname, string val, string desc)
        {
            int nValId = -1;
            try {
                PnPPicklistCollection pCol = Picklists;
                if (!pCol.Contains(picklistname)) {
                    return (nValId);
                }
                PnPPicklist list = pCol[picklistname];
                PnPDatabase db = (PnPDatabase)DataLinksManager.GetPnPDatabase();
                CheckProjectTable(db, PICKLISTVALUESTABLE);
                PnPTable pTab = db.Tables[PICKLISTVALUESTABLE];
                PnPRow pRw = pTab.NewRow();
                pRw[PICKLISTVALUEDESCRIPTIONCOLUMN] = desc;
                pRw[PICKLISTVALUECOLUMN] = val;
                pRw[PICKLISTIDCOLUMN] = list.RowId;
                pTab.Rows.Add(pRw);
                nValId = pRw.RowId;
                AppStringTableReader stringManager = m_OwnerPlantProject.GetStringTableReader();
                // The value is registered as its own localized text, and the description under the
                // same list and value key.
                stringManager.SetLocalizedString(AppStringTableReader.StringTableType.PicklistValue, picklistname, val, val);
                stringManager.SetLocalizedString(AppStringTableReader.StringTableType.PicklistValueDescription, picklistname, val, desc);
            }
            catch (System.Exception) {
            }
            return (nValId);
        }

        /// <summary>
        /// Removes a row from the value table.
        /// </summary>
        /// <param name="nRowId">The row id in the PnPListDetails</param>
        /// <returns>true on success</returns>
        internal bool RemovePickListValue(int nRowId)
        {
            // Negative ids, such as the -1 returned on failure by AddPickListValue, are rejected
            // at once.
            if (nRowId < 0) {
                return (false);
            }
            try {
                PnPDatabase db = (PnPDatabase)DataLinksManager.GetPnPDatabase();
                CheckProjectTable(db, PICKLISTVALUESTABLE);
                PnPTable pTab = db.Tables[PICKLISTVALUESTABLE];
                PnPRow pRw = pTab.Rows.Find(nRowId);
                if (pRw != null) {
                    pRw.Delete();
                    return (true);
                }
            }
            catch (System.Exception) {
            }
            return (false);
        }

        /// <summary>
        /// Creats an pick list to select symbols. Additionally it creates a rule to allow the user
        /// selecting a style by its name in the database and the picklist at the given
        /// class name and column name.
        /// </summary>
        /// <remarks>
        /// This method simplifies some tasks. Is does not
        /// 
        /// - Add a style object to the database and project
        /// - Creates a primary object id in the database table
        /// - Creates a default dialog box to select objects
        /// </remarks>
        /// <param name="classname">The table name in the database</param>
        /// <param name="colname">The column name used to place a symbol selection box</param>
        /// <param name="defaultStyle">An existing style name in the database. This style
        /// is used as default symbol for all users. If null or empty self drawing objects
        /// are created.</param>
        internal int AddSymbolSelectPicklist(string classname, string colname, string defaultStyle)
        {
            string pickname = PnPSymbolPicklistHelper.GetPicklistName(classname, colname);
            // The rule is created only when the list was added; a name already present returns -1
            // and leaves rules unchanged.
            int ndigitlistid = AddPicklist(pickname, string.Empty, PicklistSymbol);
            if (ndigitlistid > -1) {
                // An existing rule with the same name is replaced so the switch matches the new
                // list.
                if (Rules.Contains(pickname)) {
                    Rules.Remove(pickname);
                }
                PnPClassRule cruleSymbol = new PnPClassRule(pickname, classname);
                PnPOperator defCaseAction = null;
                // Without a default style the switch has no default action.
                if (!string.IsNullOrEmpty(defaultStyle)) 
                    defCaseAction = new PnPAssignment(new PnPObjectProperty( PnPObjectProperty.Styles, PnPObjectProperty.GraphicalStyle), new PnPLiteral(defaultStyle));
                // The switch branches on the value of the given column; its cases are matched
                // against pick list values when the list is read.
                PnPSwitch swStyleSwitch = new PnPSwitch(new PnPTableColumn(colname), defCaseAction);
                cruleSymbol.Operator = swStyleSwitch;
                Rules.Add(cruleSymbol);
                //by default, this property value rule will trigger itself, as the operator is a switch.
                this.RuleManager.AddSelfTrigger(cruleSymbol);
                // the list joins the loaded pick lists, as those added through the collection do
                Picklists.Add(PicklistProvidersManager.Find(PicklistSymbol).CreateInstance(PicklistSymbol, pickname, string.Empty, false, ndigitlistid), true);
            }
            return ndigitlistid;
        }
    }
}
