// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects): the plant database, here a System.Data DataSet.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using Autodesk.ZenlaTro.DataObjects.FileTools;

namespace Autodesk.ZenlaTro.DataObjects
{
    public enum PnPDatabaseMode
    {
        Shared,
        Exclusive
    }

    public enum PnPCompletionStatus
    {
        eOk,
        eTableLastIDNotCorrect,
        eDuplicateRowId
    }

    /// <summary>
    /// A plant database: a DataSet of PnPTables. Row ids (column PnPID) come from one counter per
    /// database that is saved with it, so ids are unique across all tables and never reused.
    /// The database file is the DataSet's XML with schema; only committed row states are written.
    /// </summary>
    public class PnPDatabase : DataSet
    {
        public const string PnPID = "PnPID";
        public const string PnPBase = "PnPBase";
        public const string DisplayNameAttribute = "DISPLAYNAME";
        public const int MaxColumnNameLength = 64;
        public const int MaxStringValueLength = 255;
        public const string SQLiteEngineClass = "SQLite";

        // Keys of the extended properties that carry the data layer's own bookkeeping in the file.
        internal const string NextIdProperty = "PnPNextRowId";
        internal const string BaseTableProperty = "PnPBaseTable";
        internal const string AbstractProperty = "PnPAbstract";
        internal const string InheritedProperty = "PnPInherited";
        internal const string AttributeTypePrefix = "PnPAttributeType.";

        private readonly PnPTableCollection m_tables;
        private PnPRelationshipTypeCollection m_relTypes;
        private int m_nextId = 1;
        private string m_fileName;
        private DateTime m_fileTime;

        /// <summary>
        /// A new, empty database holding only the root table PnPBase.
        /// </summary>
        public PnPDatabase()
            : this(true)
        {
        }

        private PnPDatabase(bool bCreateBase)
        {
            m_tables = new PnPTableCollection(this);
            if (bCreateBase)
                Tables.Add(new PnPTable(PnPBase, null, true));
        }

        public new PnPTableCollection Tables
        {
            get { return m_tables; }
        }

        internal DataTableCollection BaseTables
        {
            get { return base.Tables; }
        }

        /// <summary>
        /// The file this database is saved to when changes are accepted; null for a database that
        /// lives in memory only (read from a stream, or not yet saved).
        /// </summary>
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        /// <summary>How many times an undo or redo has put the rows back; what keeps rows it read reads them again when it changes.</summary>
        internal int Restores { get; set; }

        /// <summary>
        /// False: there is no local copy of a remote store, the DataSet itself is the cache.
        /// </summary>
        public bool UsingPersistentLocalCache
        {
            get { return false; }
        }

        public PnPRelationshipTypeCollection RelationshipTypes
        {
            get
            {
                if (m_relTypes == null)
                    m_relTypes = new PnPRelationshipTypeCollection(this);
                return m_relTypes;
            }
        }

        #region Identifiers and literals

        /// <summary>
        /// Identifiers compare like SQL identifiers: ordinal and case-insensitive.
        /// </summary>
        public static int CompareIdentifiers(string a, string b)
        {
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Quotes a column name for a filter expression, e.g. Dwg Name gives [Dwg Name].
        /// </summary>
        public static string ToSQLIdentifier(string name)
        {
            return "[" + name.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
        }

        /// <summary>
        /// Quotes a string for a filter expression, e.g. O'Neil gives 'O''Neil'; null gives null.
        /// </summary>
        public static string ToSQLLiteral(Guid value)
        {
            return ToSQLLiteral(value.ToString());
        }

        /// <summary>A number for a filter expression, in the invariant culture.</summary>
        public static string ToSQLLiteral(double value)
        {
            return value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string ToSQLLiteral(string value)
        {
            if (value == null)
                return "null";
            return "'" + value.Replace("'", "''") + "'";
        }

        #endregion

        #region Row ids

        internal int AllocateRowId()
        {
            return m_nextId++;
        }

        internal int NextRowId
        {
            get { return m_nextId; }
        }

        public PnPRow GetRow(int rowId)
        {
            foreach (PnPTable t in m_tables)
            {
                PnPRow row = t.FindOwnRow(rowId, false);
                if (row != null)
                    return row;
            }
            return null;
        }

        public string GetRowTableName(int rowId)
        {
            PnPRow row = GetRow(rowId);
            return row == null ? null : row.Table.Name;
        }

        // Also finds rows deleted but not yet accepted, for AcceptChanges/RejectChanges.
        internal PnPRow FindAnyRow(int rowId)
        {
            foreach (PnPTable t in m_tables)
            {
                PnPRow row = t.FindOwnRow(rowId, true);
                if (row != null)
                    return row;
            }
            return null;
        }

        #endregion

        #region Changes

        /// <summary>
        /// Commits the changes of the given rows (added, changed or deleted) and saves the file.
        /// Other pending changes stay pending.
        /// </summary>
        public void AcceptChanges(PnPRowIdArray rowIds)
        {
            AcceptChanges(rowIds, true);
        }

        /// <summary>
        /// As AcceptChanges(rowIds); the file is written only when bSave is set.
        /// </summary>
        public void AcceptChanges(PnPRowIdArray rowIds, bool bSave)
        {
            if (rowIds != null)
            {
                foreach (int id in rowIds)
                {
                    PnPRow row = FindAnyRow(id);
                    if (row != null)
                        row.AcceptChanges();
                }
            }
            if (bSave)
                Save();
        }

        /// <summary>
        /// Commits every pending change and saves the file.
        /// </summary>
        public new void AcceptChanges()
        {
            base.AcceptChanges();
            Save();
        }

        /// <summary>
        /// Undoes the pending changes of the given rows: added rows go away, changed and deleted
        /// rows get their committed values back.
        /// </summary>
        public void RejectChanges(PnPRowIdArray rowIds)
        {
            if (rowIds == null)
                return;
            foreach (int id in rowIds)
            {
                PnPRow row = FindAnyRow(id);
                if (row != null)
                    row.RejectChanges();
            }
        }

        /// <summary>
        /// Commits schema changes (tables, columns, attributes) by saving the file.
        /// </summary>
        public void AcceptSchemaChanges()
        {
            Save();
        }

        /// <summary>
        /// Drops the given rows from the row cache. Every row of this stand-in lives in the DataSet
        /// itself, which is its store, so the rows stay and nothing else is needed.
        /// </summary>
        public void ReleaseRows(PnPRowIdArray rowIds)
        {
        }

        #endregion

        #region Relationships

        /// <summary>
        /// All relationships in which the row takes part, as pairs of row ids.
        /// </summary>
        public PnPRelationship[] SelectRowRelationships(int rowId)
        {
            List<PnPRelationship> rels = new List<PnPRelationship>();
            foreach (PnPRow r in RelationshipRows(rowId))
            {
                rels.Add(new PnPRelationship((string)r[PnPRelationshipTypeCollection.TypeColumn],
                    (int)r[PnPRelationshipTypeCollection.Row1Column], (int)r[PnPRelationshipTypeCollection.Row2Column]));
            }
            return rels.ToArray();
        }

        // The rows of PnPRelationships in which the row takes part.
        internal PnPRow[] RelationshipRows(int rowId)
        {
            PnPTable t = RelationshipTypes.InstanceTable(false);
            if (t == null)
                return new PnPRow[0];
            return t.Select(string.Format(CultureInfo.InvariantCulture, "{0}={2} or {1}={2}",
                PnPRelationshipTypeCollection.Row1Column, PnPRelationshipTypeCollection.Row2Column, rowId));
        }

        #endregion

        #region Files

        /// <summary>
        /// Opens a database from its file (XML with schema).
        /// </summary>
        public static PnPDatabase Open(string fileName)
        {
            PnPDatabase db;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                db = Open(fileName, fs);
            db.m_fileName = fileName;
            db.m_fileTime = File.GetLastWriteTimeUtc(fileName);
            return db;
        }

        /// <summary>
        /// Reads a database from a stream; the whole stream is read in this call. The name is kept
        /// as the database name; a stream database is not saved back to a file.
        /// </summary>
        public static PnPDatabase Open(string name, Stream stream)
        {
            DataSet plain = PnPDatabaseFile.Read(stream);
            PnPDatabase db = new PnPDatabase(false);
            db.Load(plain);
            if (!string.IsNullOrEmpty(name))
                db.DataSetName = Path.GetFileNameWithoutExtension(name);
            return db;
        }

        /// <summary>
        /// Writes the committed state of the database to its file; does nothing for a database
        /// without a file.
        /// </summary>
        /// <summary>
        /// Starts a group of edits that CancelEdits can take back: the changes not yet accepted are committed in
        /// memory first (the file is written on the next AcceptChanges or Save).
        /// </summary>
        public void BeginEdits()
        {
            base.AcceptChanges();
        }

        /// <summary>Ends a group of edits; its changes stay pending until they are accepted.</summary>
        public void EndEdits()
        {
        }

        /// <summary>Takes back the changes made since BeginEdits.</summary>
        public void CancelEdits()
        {
            RejectChanges();
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(m_fileName))
                return;
            SaveAs(m_fileName);
        }

        /// <summary>
        /// Writes the committed state of the database to the file and binds the database to it.
        /// </summary>
        public void SaveAs(string fileName)
        {
            PnPDatabaseFile.Write(ToPlainDataSet(null, true), fileName);
            m_fileName = fileName;
            m_fileTime = File.GetLastWriteTimeUtc(fileName);
        }

        /// <summary>
        /// Writes the whole schema and the current values of the given rows to the stream.
        /// </summary>
        public void WriteXml(PnPRowIdArray rowIds, Stream stream)
        {
            HashSet<int> ids = new HashSet<int>();
            if (rowIds != null)
            {
                foreach (int id in rowIds)
                    ids.Add(id);
            }
            ToPlainDataSet(ids, false).WriteXml(stream, XmlWriteMode.WriteSchema);
        }

        // The schema and the current values of all rows.
        internal void WriteCurrentXml(Stream stream)
        {
            ToPlainDataSet(null, false).WriteXml(stream, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Copies the database file to a backup beside it (file name + ".bak").
        /// </summary>
        public void BackupDatabase()
        {
            if (string.IsNullOrEmpty(m_fileName) || !File.Exists(m_fileName))
                return;
            PnPDatabaseFile.Backup(m_fileName);
        }

        /// <summary>
        /// Rewrites the file from the committed rows only, which drops everything else it held.
        /// </summary>
        public void Compress()
        {
            Save();
        }

        public void Close()
        {
            Clear();
            m_fileName = null;
            Dispose();
        }

        /// <summary>
        /// Checks the row id bookkeeping: the id counter must lie above every id in use (reported
        /// per table as eTableLastIDNotCorrect with the table name) and an id must not appear in two
        /// tables (eDuplicateRowId with the id). With bFix the counter is moved past the highest id.
        /// </summary>
        public void Audit(bool bFix, ref List<KeyValuePair<PnPCompletionStatus, object>> results)
        {
            if (results == null)
                results = new List<KeyValuePair<PnPCompletionStatus, object>>();
            Dictionary<int, string> seen = new Dictionary<int, string>();
            int maxId = 0;
            foreach (PnPTable t in m_tables)
            {
                int tableMax = 0;
                foreach (DataRow r in t.BaseRows)
                {
                    DataRowVersion v = r.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                    if (!t.BaseColumns.Contains(PnPID) || r[PnPID, v] == DBNull.Value)
                        continue;
                    int id = Convert.ToInt32(r[PnPID, v]);
                    tableMax = Math.Max(tableMax, id);
                    if (seen.ContainsKey(id))
                        results.Add(new KeyValuePair<PnPCompletionStatus, object>(PnPCompletionStatus.eDuplicateRowId, id));
                    else
                        seen.Add(id, t.Name);
                }
                if (tableMax >= m_nextId)
                    results.Add(new KeyValuePair<PnPCompletionStatus, object>(PnPCompletionStatus.eTableLastIDNotCorrect, t.Name));
                maxId = Math.Max(maxId, tableMax);
            }
            if (bFix && maxId >= m_nextId)
            {
                m_nextId = maxId + 1;
                Save();
            }
        }

        /// <summary>
        /// Reloads the committed rows of a table from the file when another writer changed the file
        /// since this database last read or wrote it. Rows with pending local changes are kept.
        /// </summary>
        internal void RefreshTableFromFile(PnPTable table)
        {
            if (string.IsNullOrEmpty(m_fileName) || !File.Exists(m_fileName))
                return;
            DateTime tm = File.GetLastWriteTimeUtc(m_fileName);
            if (tm == m_fileTime)
                return;
            DataSet plain;
            using (FileStream fs = new FileStream(m_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                plain = PnPDatabaseFile.Read(fs);
            if (plain.ExtendedProperties.Contains(NextIdProperty))
                m_nextId = Math.Max(m_nextId, Convert.ToInt32(plain.ExtendedProperties[NextIdProperty], CultureInfo.InvariantCulture));
            if (!plain.Tables.Contains(table.Name))
                return;
            DataTable src = plain.Tables[table.Name];
            HashSet<int> inFile = new HashSet<int>();
            foreach (DataRow s in src.Rows)
            {
                int id = Convert.ToInt32(s[PnPID]);
                inFile.Add(id);
                PnPRow mine = table.FindOwnRow(id, true);
                if (mine != null && mine.RowState != DataRowState.Unchanged)
                    continue;
                if (mine == null)
                {
                    mine = table.NewRowWithoutId();
                    CopyValues(s, mine);
                    table.BaseRows.Add(mine);
                }
                else
                    CopyValues(s, mine);
                mine.AcceptChanges();
            }
            List<DataRow> gone = new List<DataRow>();
            foreach (DataRow r in table.BaseRows)
            {
                if (r.RowState == DataRowState.Unchanged && !inFile.Contains(Convert.ToInt32(r[PnPID])))
                    gone.Add(r);
            }
            foreach (DataRow r in gone)
                table.BaseRows.Remove(r);
            m_fileTime = tm;
        }

        private static void CopyValues(DataRow src, DataRow dst)
        {
            foreach (DataColumn c in src.Table.Columns)
            {
                if (dst.Table.Columns.Contains(c.ColumnName))
                    dst[c.ColumnName] = src[c];
            }
        }

        // Builds a plain DataSet carrying the bookkeeping in extended properties. With bCommitted
        // rows are written as last accepted; otherwise the current values of the rows in ids.
        private DataSet ToPlainDataSet(HashSet<int> ids, bool bCommitted)
        {
            DataSet ds = new DataSet(string.IsNullOrEmpty(DataSetName) ? "PnPDatabase" : DataSetName);
            ds.Locale = CultureInfo.InvariantCulture;
            ds.ExtendedProperties[NextIdProperty] = m_nextId.ToString(CultureInfo.InvariantCulture);
            foreach (PnPTable t in m_tables)
            {
                DataTable pt = new DataTable(t.Name);
                pt.Locale = CultureInfo.InvariantCulture;
                foreach (DictionaryEntryCopy e in DictionaryEntryCopy.Of(t.ExtendedProperties))
                    pt.ExtendedProperties[e.Key] = e.Value;
                if (t.BaseTable != null)
                    pt.ExtendedProperties[BaseTableProperty] = t.BaseTable.Name;
                if (t.IsAbstract)
                    pt.ExtendedProperties[AbstractProperty] = "true";
                foreach (DataColumn c in t.BaseColumns)
                {
                    DataColumn pc = new DataColumn(c.ColumnName, c.DataType);
                    pc.AllowDBNull = c.AllowDBNull;
                    if (c.DataType == typeof(string))
                        pc.MaxLength = c.MaxLength;
                    pc.Unique = c.Unique && c.ColumnName != PnPID;
                    pc.DefaultValue = c.DefaultValue;
                    foreach (DictionaryEntryCopy e in DictionaryEntryCopy.Of(c.ExtendedProperties))
                        pc.ExtendedProperties[e.Key] = e.Value;
                    PnPColumn pnpc = c as PnPColumn;
                    if (pnpc != null && pnpc.IsInherited)
                        pc.ExtendedProperties[InheritedProperty] = "true";
                    pt.Columns.Add(pc);
                }
                if (pt.Columns.Contains(PnPID))
                    pt.PrimaryKey = new DataColumn[] { pt.Columns[PnPID] };
                foreach (DataRow r in t.BaseRows)
                {
                    DataRowVersion v;
                    if (bCommitted)
                    {
                        if (r.RowState == DataRowState.Added || r.RowState == DataRowState.Detached)
                            continue;
                        v = DataRowVersion.Original;
                    }
                    else
                    {
                        if (r.RowState == DataRowState.Deleted || r.RowState == DataRowState.Detached)
                            continue;
                        v = DataRowVersion.Current;
                        if (ids != null && !ids.Contains(Convert.ToInt32(r[PnPID])))
                            continue;
                    }
                    object[] vals = new object[t.BaseColumns.Count];
                    for (int i = 0; i < vals.Length; i++)
                        vals[i] = r[i, v];
                    pt.Rows.Add(vals);
                }
                ds.Tables.Add(pt);
            }
            return ds;
        }

        // Builds the PnPTables from a plain DataSet read from a file: base tables first, inherited
        // columns marked, rows imported as committed.
        private void Load(DataSet plain)
        {
            if (plain.ExtendedProperties.Contains(NextIdProperty))
                m_nextId = Convert.ToInt32(plain.ExtendedProperties[NextIdProperty], CultureInfo.InvariantCulture);
            List<DataTable> pending = new List<DataTable>();
            foreach (DataTable t in plain.Tables)
                pending.Add(t);
            int maxId = 0;
            while (pending.Count > 0)
            {
                bool bProgress = false;
                for (int i = 0; i < pending.Count; i++)
                {
                    DataTable src = pending[i];
                    string baseName = src.ExtendedProperties[BaseTableProperty] as string;
                    if (!string.IsNullOrEmpty(baseName) && !m_tables.Contains(baseName))
                        continue;
                    PnPTable baseTable = string.IsNullOrEmpty(baseName) ? null : m_tables[baseName];
                    maxId = Math.Max(maxId, LoadTable(src, baseTable));
                    pending.RemoveAt(i--);
                    bProgress = true;
                }
                if (!bProgress)
                    throw new InvalidDataException("The database file names a base table that it does not contain.");
            }
            // A file from an older writer may lack the counter; keep ids unique anyway.
            if (m_nextId <= maxId)
                m_nextId = maxId + 1;
            base.AcceptChanges();
        }

        private int LoadTable(DataTable src, PnPTable baseTable)
        {
            bool bAbstract = string.Compare(src.ExtendedProperties[AbstractProperty] as string, "true", true) == 0;
            PnPTable t = PnPTable.CreateEmpty(src.TableName, baseTable, bAbstract);
            foreach (DictionaryEntryCopy e in DictionaryEntryCopy.Of(src.ExtendedProperties))
            {
                if (e.Key != BaseTableProperty && e.Key != AbstractProperty)
                    t.ExtendedProperties[e.Key] = e.Value;
            }
            foreach (DataColumn c in src.Columns)
            {
                PnPColumn pc = new PnPColumn(c.ColumnName, c.DataType, c.MaxLength);
                pc.AllowDBNull = c.AllowDBNull;
                pc.Unique = c.Unique;
                pc.DefaultValue = c.DefaultValue;
                foreach (DictionaryEntryCopy e in DictionaryEntryCopy.Of(c.ExtendedProperties))
                {
                    if (e.Key != InheritedProperty)
                        pc.ExtendedProperties[e.Key] = e.Value;
                }
                pc.IsInherited = string.Compare(c.ExtendedProperties[InheritedProperty] as string, "true", true) == 0;
                t.BaseColumns.Add(pc);
            }
            if (t.BaseColumns.Contains(PnPID))
                t.PrimaryKey = new DataColumn[] { t.BaseColumns[PnPID] };
            m_tables.Add(t);
            int maxId = 0;
            t.BeginLoadData();
            foreach (DataRow r in src.Rows)
            {
                PnPRow row = t.NewRowWithoutId();
                foreach (DataColumn c in src.Columns)
                    row[c.ColumnName] = r[c];
                t.BaseRows.Add(row);
                if (t.BaseColumns.Contains(PnPID) && !row.IsNull(PnPID))
                    maxId = Math.Max(maxId, row.RowId);
            }
            t.EndLoadData();
            return maxId;
        }

        #endregion
    }

    // Snapshot of a PropertyCollection, so it can be copied while another one is filled.
    internal struct DictionaryEntryCopy
    {
        public string Key;
        public object Value;

        public static List<DictionaryEntryCopy> Of(PropertyCollection props)
        {
            List<DictionaryEntryCopy> list = new List<DictionaryEntryCopy>();
            foreach (System.Collections.DictionaryEntry e in props)
                list.Add(new DictionaryEntryCopy { Key = Convert.ToString(e.Key), Value = e.Value });
            return list;
        }
    }
}
