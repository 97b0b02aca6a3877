// Stand-in for the product's data links layer (Autodesk.ZenlaTro.DataLinks): links drawings and their objects to rows of a data cache.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using Autodesk.ZenlaTro.DataLinks.XmlSerialize;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.DataLinks
{
    /// <summary>
    /// One manager per data cache file. A drawing is a row of PnPDrawings (its id is that row's id,
    /// found by the drawing's fingerprint guid in PnPDrawingGuid); the links of drawing objects to
    /// rows are rows of PnPDataLinks; tag registries and their enlisted columns are rows of
    /// PnPTagRegistries and PnPTagEnlistedColumns. Changes made here are committed at once.
    /// Drawings are taken as plain objects (the CAD host's database): their FingerprintGuid,
    /// Filename and VersionGuid properties are read when present.
    /// </summary>
    public class DataLinksManager : IDisposable
    {
        public const string DrawingsTable = "PnPDrawings";
        public const string DrawingGuidColumn = "PnPDrawingGuid";
        public const string DrawingTimestampColumn = "PnPDwgSaveTimestamp";
        public const string LinksTable = "PnPDataLinks";
        public const string LinkRowIdColumn = "RowId";
        public const string LinkDwgIdColumn = "DwgId";
        public const string LinkHandleColumn = "Handle";
        public const string TagRegistriesTable = "PnPTagRegistries";
        public const string TagEnlistedColumnsTable = "PnPTagEnlistedColumns";
        public const string TagRegistryColumn = "TagRegistry";
        public const string TableNameColumn = "TableName";
        public const string ColumnNameColumn = "ColumnName";
        private const string NameColumn = "Name";

        private static readonly Dictionary<string, DataLinksManager> s_managers =
            new Dictionary<string, DataLinksManager>(StringComparer.OrdinalIgnoreCase);

        private readonly string m_cacheFile;
        private PnPDatabase m_db;
        // Drawing objects seen for a drawing id, so GetDrawing can hand back an open drawing.
        private readonly Dictionary<int, WeakReference> m_drawings = new Dictionary<int, WeakReference>();

        public event ErrorOccurredEventHandler ErrorOccurred;
        public event AuditionEventHandler AuditionEventOccurred;
        public event TagRegistryEventHandler TagRegistryEventOccurred;

        private DataLinksManager(string cacheFile, PnPDatabase db)
        {
            m_cacheFile = cacheFile;
            m_db = db;
            EnsureSystemTables();
        }

        #region Managers

        /// <summary>
        /// The manager of a data cache file, opening the file if no manager has it open yet.
        /// </summary>
        public static DataLinksManager GetManager(string cacheFile)
        {
            string key = Key(cacheFile);
            DataLinksManager mgr;
            if (s_managers.TryGetValue(key, out mgr))
                return mgr;
            if (!File.Exists(cacheFile))
                throw new DLException(DLStatus.CacheFileNotFound, "Data cache file not found: " + cacheFile);
            mgr = new DataLinksManager(cacheFile, PnPDatabase.Open(cacheFile));
            s_managers[key] = mgr;
            return mgr;
        }

        /// <summary>
        /// A manager over a cache read from a stream (e.g. a package part). Its changes stay in
        /// memory: the file it came from is not rewritten.
        /// </summary>
        public static DataLinksManager GetManager(string cacheFile, Stream stream)
        {
            string key = Key(cacheFile);
            DataLinksManager mgr;
            if (s_managers.TryGetValue(key, out mgr))
                return mgr;
            mgr = new DataLinksManager(cacheFile, PnPDatabase.Open(cacheFile, stream));
            s_managers[key] = mgr;
            return mgr;
        }

        /// <summary>
        /// The manager of a new data cache file: an existing file is opened, otherwise the cache
        /// starts as a copy of the linked database and is written to the file on its first commit.
        /// </summary>
        public static DataLinksManager Create(string cacheFile, PnPDatabaseLink link)
        {
            string key = Key(cacheFile);
            DataLinksManager mgr;
            if (s_managers.TryGetValue(key, out mgr))
                return mgr;
            if (File.Exists(cacheFile))
                return GetManager(cacheFile);
            PnPDatabase db = link != null ? link.OpenCopy() : new PnPDatabase();
            db.FileName = cacheFile;
            mgr = new DataLinksManager(cacheFile, db);
            s_managers[key] = mgr;
            return mgr;
        }

        private static string Key(string cacheFile)
        {
            return Path.GetFullPath(cacheFile);
        }

        public string CacheFile
        {
            get { return m_cacheFile; }
        }

        public PnPDatabase GetPnPDatabase()
        {
            return m_db;
        }

        /// <summary>
        /// Closes the cache: pending changes are dropped, the manager leaves the open managers.
        /// </summary>
        public void Close()
        {
            if (m_db == null)
                return;
            DataLinksManager mgr;
            string key = Key(m_cacheFile);
            if (s_managers.TryGetValue(key, out mgr) && mgr == this)
                s_managers.Remove(key);
            m_db.Close();
            m_db = null;
            m_drawings.Clear();
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Commits every pending change of the cache and saves it.
        /// </summary>
        public void AcceptChanges()
        {
            try
            {
                m_db.AcceptChanges();
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                throw;
            }
        }

        #endregion

        #region Drawings

        public int GetDrawingId(string drawingGuid)
        {
            PnPRow row = FindDrawingRow(drawingGuid);
            return row == null ? -1 : row.RowId;
        }

        public int GetDrawingId(object drawing)
        {
            int id = GetDrawingId(Fingerprint(drawing));
            if (id > 0)
                Remember(id, drawing);
            return id;
        }

        public string GetDrawingGuid(int dwgId)
        {
            PnPRow row = DrawingRow(dwgId);
            Guid g;
            if (row.IsNull(DrawingGuidColumn) || !Guid.TryParse(Convert.ToString(row[DrawingGuidColumn]), out g))
                throw new DLException(DLStatus.DrawingNotFound, "The drawing has no guid: " + dwgId);
            return Convert.ToString(row[DrawingGuidColumn]);
        }

        /// <summary>
        /// The drawing object last seen for the id while it is still alive, else null. It is the
        /// CAD host's database, returned as object because this layer does not depend on the host.
        /// </summary>
        public dynamic GetDrawing(int dwgId)
        {
            WeakReference wr;
            if (m_drawings.TryGetValue(dwgId, out wr) && wr.IsAlive)
                return wr.Target;
            return null;
        }

        /// <summary>
        /// The save stamp the cache holds for the drawing: the drawing's version guid as of its
        /// last registration or audit.
        /// </summary>
        public Guid? GetDwgSaveTimestampGuidFromCache(int dwgId)
        {
            PnPRow row = FindDrawingRowById(dwgId);
            Guid g;
            if (row == null || row.IsNull(DrawingTimestampColumn) || !Guid.TryParse(Convert.ToString(row[DrawingTimestampColumn]), out g))
                return null;
            return g;
        }

        /// <summary>
        /// The drawing's own save stamp (its VersionGuid), or null when it has none.
        /// </summary>
        public Guid? GetDwgSaveTimestampGuidFromDrawing(object drawing)
        {
            return VersionGuid(drawing);
        }

        /// <summary>
        /// Registers a drawing: a PnPDrawings row keyed by its fingerprint guid. A drawing already
        /// registered only gets its save stamp refreshed. With bCommit the row is committed at once.
        /// </summary>
        public void AddDrawing(object drawing, string fileName, bool bCommit)
        {
            string guid = Fingerprint(drawing);
            if (string.IsNullOrEmpty(guid))
                throw new DLException(DLStatus.DrawingNotFound, "The drawing has no fingerprint guid.");
            PnPTable t = m_db.Tables[DrawingsTable];
            PnPRow row = FindDrawingRow(guid);
            if (row == null)
            {
                row = t.NewRow();
                row[DrawingGuidColumn] = guid;
                t.Rows.Add(row);
            }
            Guid? stamp = VersionGuid(drawing);
            row[DrawingTimestampColumn] = (stamp.HasValue ? stamp.Value : Guid.NewGuid()).ToString("B");
            Remember(row.RowId, drawing);
            if (bCommit)
                Commit(row.RowId);
        }

        /// <summary>
        /// Registers a drawing under its own file name and commits it.
        /// </summary>
        public void EnlistDrawing(object drawing)
        {
            AddDrawing(drawing, ReadProperty(drawing, "Filename") as string, true);
        }

        public void RemoveDrawing(object drawing)
        {
            RemoveDrawing(Fingerprint(drawing));
        }

        public void RemoveDrawing(string drawingGuid)
        {
            int id = GetDrawingId(drawingGuid);
            if (id <= 0)
                throw new DLException(DLStatus.DrawingNotFound, "Drawing not in the data cache: " + drawingGuid);
            RemoveDrawing(id);
        }

        /// <summary>
        /// Removes a drawing, its object links and the rows linked to it alone; all of it is
        /// committed. Fails with DLDupInDrawingRelation, changing nothing, when such a row is
        /// related to a row that stays.
        /// </summary>
        public void RemoveDrawing(int dwgId)
        {
            PnPRow dwgRow = DrawingRow(dwgId);
            List<PnPRow> links = new List<PnPRow>(LinkRows(LinkDwgIdColumn, dwgId));
            HashSet<int> doomed = new HashSet<int>();
            foreach (PnPRow l in links)
            {
                int rowId = (int)l[LinkRowIdColumn];
                bool bElsewhere = false;
                foreach (PnPRow other in LinkRows(LinkRowIdColumn, rowId))
                {
                    if ((int)other[LinkDwgIdColumn] != dwgId)
                        bElsewhere = true;
                }
                if (!bElsewhere)
                    doomed.Add(rowId);
            }
            foreach (int rowId in doomed)
            {
                foreach (PnPRelationship rel in m_db.SelectRowRelationships(rowId))
                {
                    int other = rel[0] == rowId ? rel[1] : rel[0];
                    if (!doomed.Contains(other) && m_db.GetRow(other) != null)
                        throw new DLException(DLStatus.DLDupInDrawingRelation, "A row of the drawing is related to a row of another drawing.");
                }
            }
            PnPRowIdArray changed = new PnPRowIdArray();
            foreach (PnPRow l in links)
            {
                changed.AddLast(l.RowId);
                l.Delete();
            }
            foreach (int rowId in doomed)
            {
                PnPRow r = m_db.GetRow(rowId);
                if (r != null)
                {
                    changed.AddLast(rowId);
                    r.Delete();
                }
            }
            foreach (int rowId in doomed)
            {
                foreach (PnPRow rel in m_db.RelationshipRows(rowId))
                {
                    if (!changed.Contains(rel.RowId))
                    {
                        changed.AddLast(rel.RowId);
                        rel.Delete();
                    }
                }
            }
            changed.AddLast(dwgRow.RowId);
            dwgRow.Delete();
            m_drawings.Remove(dwgId);
            Commit(changed);
        }

        /// <summary>
        /// Sets columns of the drawing's PnPDrawings row and commits it.
        /// </summary>
        public void SetDrawingProperties(int dwgId, StringCollection names, StringCollection values)
        {
            SetRowValues(DrawingRow(dwgId), names, values);
            Commit(dwgId);
        }

        /// <summary>
        /// Checks a drawing's links: links to rows that no longer exist are removed, and the save
        /// stamp is brought up to date. Each finding is reported through AuditionEventOccurred.
        /// </summary>
        public void AuditDrawing(object drawing)
        {
            int dwgId = GetDrawingId(drawing);
            if (dwgId <= 0)
                throw new DLException(DLStatus.DrawingNotFound, "Drawing not in the data cache.");
            PnPRowIdArray changed = new PnPRowIdArray();
            foreach (PnPRow l in new List<PnPRow>(LinkRows(LinkDwgIdColumn, dwgId)))
            {
                int rowId = (int)l[LinkRowIdColumn];
                if (m_db.GetRow(rowId) == null)
                {
                    changed.AddLast(l.RowId);
                    l.Delete();
                    RaiseAudit(new AuditionEventArgs(string.Format("Removed the link to missing row {0}.", rowId), rowId, true));
                }
            }
            Guid? stamp = VersionGuid(drawing);
            if (stamp.HasValue)
            {
                PnPRow row = DrawingRow(dwgId);
                string s = stamp.Value.ToString("B");
                if (!string.Equals(Convert.ToString(row[DrawingTimestampColumn]), s, StringComparison.OrdinalIgnoreCase))
                {
                    row[DrawingTimestampColumn] = s;
                    changed.AddLast(dwgId);
                }
            }
            if (changed.Count > 0)
                Commit(changed);
        }

        /// <summary>
        /// A part of the cache for one drawing, as the drawing would carry it: the schema, the
        /// drawing's PnPDrawings row, its links and the rows they link to.
        /// </summary>
        public PnPDatabase GetCacheBlobDatabase(object drawing)
        {
            int dwgId = GetDrawingId(drawing);
            if (dwgId <= 0)
                return null;
            PnPRowIdArray ids = new PnPRowIdArray();
            ids.AddLast(dwgId);
            foreach (PnPRow l in LinkRows(LinkDwgIdColumn, dwgId))
            {
                ids.AddLast(l.RowId);
                ids.AddLast((int)l[LinkRowIdColumn]);
            }
            return CacheBlobSerializer.FromBlob(CacheBlobSerializer.ToBlob(m_db, ids));
        }

        #endregion

        #region Object links

        /// <summary>
        /// Links a row to an object (by handle) of a drawing and commits the link.
        /// </summary>
        public void AddLink(int rowId, int dwgId, long handle)
        {
            DrawingRow(dwgId);
            if (m_db.GetRow(rowId) == null)
                throw new DLException(DLStatus.RowNotFound, "Row not found: " + rowId);
            PnPTable t = m_db.Tables[LinksTable];
            PnPRow l = t.NewRow();
            l[LinkRowIdColumn] = rowId;
            l[LinkDwgIdColumn] = dwgId;
            l[LinkHandleColumn] = handle;
            t.Rows.Add(l);
            Commit(l.RowId);
        }

        public bool HasLinks(int rowId)
        {
            return LinkRows(LinkRowIdColumn, rowId).Length > 0;
        }

        public PpObjectIdArray FindAcPpObjectIds(int rowId)
        {
            PpObjectIdArray ids = new PpObjectIdArray();
            foreach (PnPRow l in LinkRows(LinkRowIdColumn, rowId))
                ids.AddLast(new PpObjectId((int)l[LinkDwgIdColumn], (long)l[LinkHandleColumn]));
            return ids;
        }

        /// <summary>
        /// Ids of the rows linked to objects of the drawing.
        /// </summary>
        public PnPRowIdArray SelectAcPpRowIds(int dwgId)
        {
            return SelectAcPpRowIds(dwgId, null);
        }

        /// <summary>
        /// Ids of the rows of the class (derived classes included) linked to objects of the drawing.
        /// </summary>
        public PnPRowIdArray SelectAcPpRowIds(int dwgId, string className)
        {
            PnPRowIdArray ids = new PnPRowIdArray();
            foreach (PnPRow l in LinkRows(LinkDwgIdColumn, dwgId))
            {
                int rowId = (int)l[LinkRowIdColumn];
                if (ids.Contains(rowId))
                    continue;
                PnPRow r = m_db.GetRow(rowId);
                if (r != null && (className == null || r.Table.IsKindOf(className)))
                    ids.AddLast(rowId);
            }
            return ids;
        }

        public string GetObjectClassname(int rowId)
        {
            PnPRow r = m_db.GetRow(rowId);
            if (r == null)
                throw new DLException(DLStatus.RowNotFound, "Row not found: " + rowId);
            return r.Table.Name;
        }

        /// <summary>
        /// Sets columns of a row (values converted to the column types) and commits it. A tag set
        /// on a column enlisted in a tag registry must be unique in that registry, otherwise
        /// DuplicateTag is thrown and nothing changes; a registered tag is announced through
        /// TagRegistryEventOccurred.
        /// </summary>
        public void SetProperties(int rowId, StringCollection names, StringCollection values)
        {
            PnPRow row = m_db.GetRow(rowId);
            if (row == null)
                throw new DLException(DLStatus.RowNotFound, "Row not found: " + rowId);
            List<TagRegistryEventArgs> tags = new List<TagRegistryEventArgs>();
            for (int i = 0; i < names.Count; i++)
            {
                string value = i < values.Count ? values[i] : null;
                if (string.IsNullOrEmpty(value))
                    continue;
                foreach (string registry in RegistriesOf(row.Table, names[i]))
                {
                    int found = FindRowByTag(registry, value);
                    if (found > 0 && found != rowId)
                        throw new DLException(DLStatus.DuplicateTag, string.Format("Tag '{0}' is already used in '{1}'.", value, registry));
                    tags.Add(new TagRegistryEventArgs(registry, value, rowId));
                }
            }
            SetRowValues(row, names, values);
            Commit(rowId);
            foreach (TagRegistryEventArgs e in tags)
            {
                if (TagRegistryEventOccurred != null)
                    TagRegistryEventOccurred(this, e);
            }
        }

        /// <summary>
        /// True for the data links' own tables and for tables marked with the ISSYSTEM attribute.
        /// </summary>
        public bool IsSystemTable(string tableName)
        {
            foreach (string s in new string[] { DrawingsTable, LinksTable, TagRegistriesTable, TagEnlistedColumnsTable })
            {
                if (PnPDatabase.CompareIdentifiers(s, tableName) == 0)
                    return true;
            }
            if (!m_db.Tables.Contains(tableName))
                return false;
            return string.Compare(m_db.Tables[tableName].GetTableAttributeValue("ISSYSTEM"), "TRUE", true) == 0;
        }

        #endregion

        #region Tag registries

        public void CreateTagRegistry(string registry)
        {
            if (RegistryRow(registry) != null)
                return;
            PnPTable t = m_db.Tables[TagRegistriesTable];
            PnPRow r = t.NewRow();
            r[NameColumn] = registry;
            t.Rows.Add(r);
        }

        /// <summary>
        /// Enlists a column of a table (and so of its derived tables) in a tag registry.
        /// </summary>
        public void EnlistColumnInTagRegistry(string registry, string tableName, string columnName)
        {
            if (RegistryRow(registry) == null)
                throw new DLException(DLStatus.TagRegistryNotFound, "Tag registry not found: " + registry);
            if (!m_db.Tables.Contains(tableName) || !m_db.Tables[tableName].AllColumns.Contains(columnName))
                throw new DLException(DLStatus.ColumnNotFound, string.Format("Column not found: {0}.{1}", tableName, columnName));
            foreach (KeyValuePair<string, string> kv in GetTagEnlistedColumns(registry))
            {
                if (PnPDatabase.CompareIdentifiers(kv.Key, tableName) == 0 && PnPDatabase.CompareIdentifiers(kv.Value, columnName) == 0)
                    return;
            }
            PnPTable t = m_db.Tables[TagEnlistedColumnsTable];
            PnPRow r = t.NewRow();
            r[TagRegistryColumn] = registry;
            r[TableNameColumn] = tableName;
            r[ColumnNameColumn] = columnName;
            t.Rows.Add(r);
        }

        /// <summary>
        /// The (table, column) pairs enlisted in the registry.
        /// </summary>
        public List<KeyValuePair<string, string>> GetTagEnlistedColumns(string registry)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            PnPTable t = m_db.Tables[TagEnlistedColumnsTable];
            foreach (PnPRow r in t.Select(TagRegistryColumn + "=" + PnPDatabase.ToSQLLiteral(registry)))
                list.Add(new KeyValuePair<string, string>((string)r[TableNameColumn], (string)r[ColumnNameColumn]));
            return list;
        }

        /// <summary>
        /// The id of the row holding the tag in one of the registry's columns, or -1.
        /// </summary>
        public int FindRowByTag(string registry, string tag)
        {
            foreach (PnPRow r in RowsWithTag(registry, tag))
                return r.RowId;
            return -1;
        }

        /// <summary>
        /// Reports every tag held by more than one row of the registry's columns.
        /// </summary>
        public void AuditTagRegistry(string registry)
        {
            Dictionary<string, List<int>> byTag = new Dictionary<string, List<int>>();
            foreach (KeyValuePair<string, string> kv in GetTagEnlistedColumns(registry))
            {
                if (!m_db.Tables.Contains(kv.Key) || !m_db.Tables[kv.Key].AllColumns.Contains(kv.Value))
                {
                    RaiseAudit(new AuditionEventArgs(string.Format("Enlisted column {0}.{1} does not exist.", kv.Key, kv.Value), -1, false));
                    continue;
                }
                foreach (PnPRow r in m_db.Tables[kv.Key].Select(PnPDatabase.ToSQLIdentifier(kv.Value) + " is not null"))
                {
                    string tag = Convert.ToString(r[kv.Value], CultureInfo.InvariantCulture);
                    if (tag.Length == 0)
                        continue;
                    List<int> ids;
                    if (!byTag.TryGetValue(tag, out ids))
                        byTag[tag] = ids = new List<int>();
                    if (!ids.Contains(r.RowId))
                        ids.Add(r.RowId);
                }
            }
            foreach (KeyValuePair<string, List<int>> kv in byTag)
            {
                if (kv.Value.Count < 2)
                    continue;
                foreach (int id in kv.Value)
                    RaiseAudit(new AuditionEventArgs(string.Format("Tag '{0}' is not unique in '{1}'.", kv.Key, registry), id, false));
            }
        }

        private List<PnPRow> RowsWithTag(string registry, string tag)
        {
            List<PnPRow> rows = new List<PnPRow>();
            foreach (KeyValuePair<string, string> kv in GetTagEnlistedColumns(registry))
            {
                if (!m_db.Tables.Contains(kv.Key) || !m_db.Tables[kv.Key].AllColumns.Contains(kv.Value))
                    continue;
                PnPTable t = m_db.Tables[kv.Key];
                if (t.AllColumns[kv.Value].DataType != typeof(string))
                    continue;
                rows.AddRange(t.Select(PnPDatabase.ToSQLIdentifier(kv.Value) + "=" + PnPDatabase.ToSQLLiteral(tag)));
            }
            return rows;
        }

        // The registries in which the column of the table (or of a base table) is enlisted.
        private List<string> RegistriesOf(PnPTable table, string column)
        {
            List<string> regs = new List<string>();
            foreach (PnPRow r in m_db.Tables[TagEnlistedColumnsTable].Select())
            {
                if (PnPDatabase.CompareIdentifiers((string)r[ColumnNameColumn], column) == 0 && table.IsKindOf((string)r[TableNameColumn]))
                    regs.Add((string)r[TagRegistryColumn]);
            }
            return regs;
        }

        private PnPRow RegistryRow(string registry)
        {
            PnPRow[] rows = m_db.Tables[TagRegistriesTable].Select(NameColumn + "=" + PnPDatabase.ToSQLLiteral(registry));
            return rows.Length > 0 ? rows[0] : null;
        }

        #endregion

        #region Helpers

        // The data links' own tables and columns, created when the cache lacks them.
        private void EnsureSystemTables()
        {
            PnPTable baseTable = m_db.Tables.Contains(PnPDatabase.PnPBase) ? m_db.Tables[PnPDatabase.PnPBase] : null;
            if (!m_db.Tables.Contains(DrawingsTable))
                m_db.Tables.Add(new PnPTable(DrawingsTable, baseTable, false));
            PnPTable dwg = m_db.Tables[DrawingsTable];
            if (!dwg.AllColumns.Contains(DrawingGuidColumn))
                dwg.Columns.Add(new PnPColumn(DrawingGuidColumn, typeof(string), PnPDatabase.MaxStringValueLength));
            if (!dwg.AllColumns.Contains(DrawingTimestampColumn))
                dwg.Columns.Add(new PnPColumn(DrawingTimestampColumn, typeof(string), PnPDatabase.MaxStringValueLength));
            if (!m_db.Tables.Contains(LinksTable))
            {
                PnPTable t = new PnPTable(LinksTable);
                t.Columns.Add(new PnPColumn(LinkRowIdColumn, typeof(int), 4));
                t.Columns.Add(new PnPColumn(LinkDwgIdColumn, typeof(int), 4));
                t.Columns.Add(new PnPColumn(LinkHandleColumn, typeof(long), 8));
                m_db.Tables.Add(t);
            }
            if (!m_db.Tables.Contains(TagRegistriesTable))
            {
                PnPTable t = new PnPTable(TagRegistriesTable);
                t.Columns.Add(new PnPColumn(NameColumn, typeof(string), PnPDatabase.MaxStringValueLength));
                m_db.Tables.Add(t);
            }
            if (!m_db.Tables.Contains(TagEnlistedColumnsTable))
            {
                PnPTable t = new PnPTable(TagEnlistedColumnsTable);
                t.Columns.Add(new PnPColumn(TagRegistryColumn, typeof(string), PnPDatabase.MaxStringValueLength));
                t.Columns.Add(new PnPColumn(TableNameColumn, typeof(string), PnPDatabase.MaxStringValueLength));
                t.Columns.Add(new PnPColumn(ColumnNameColumn, typeof(string), PnPDatabase.MaxStringValueLength));
                m_db.Tables.Add(t);
            }
        }

        private PnPRow FindDrawingRow(string drawingGuid)
        {
            if (string.IsNullOrEmpty(drawingGuid))
                return null;
            PnPRow[] rows = m_db.Tables[DrawingsTable].Select(
                PnPDatabase.ToSQLIdentifier(DrawingGuidColumn) + "=" + PnPDatabase.ToSQLLiteral(drawingGuid));
            if (rows.Length > 0)
                return rows[0];
            // Guids may be stored in another format (braces, case): compare them as guids.
            Guid wanted;
            if (!Guid.TryParse(drawingGuid, out wanted))
                return null;
            foreach (PnPRow r in m_db.Tables[DrawingsTable].Select())
            {
                Guid g;
                if (!r.IsNull(DrawingGuidColumn) && Guid.TryParse(Convert.ToString(r[DrawingGuidColumn]), out g) && g == wanted)
                    return r;
            }
            return null;
        }

        private PnPRow FindDrawingRowById(int dwgId)
        {
            return m_db.Tables[DrawingsTable].Rows.Find(dwgId);
        }

        private PnPRow DrawingRow(int dwgId)
        {
            PnPRow row = FindDrawingRowById(dwgId);
            if (row == null)
                throw new DLException(DLStatus.DrawingNotFound, "Drawing not in the data cache: " + dwgId);
            return row;
        }

        private PnPRow[] LinkRows(string column, int value)
        {
            return m_db.Tables[LinksTable].Select(string.Format(CultureInfo.InvariantCulture, "{0}={1}", column, value));
        }

        private static void SetRowValues(PnPRow row, StringCollection names, StringCollection values)
        {
            PnPTable t = row.Table;
            for (int i = 0; i < names.Count; i++)
            {
                if (!t.AllColumns.Contains(names[i]))
                    throw new DLException(DLStatus.ColumnNotFound, string.Format("Column not found: {0}.{1}", t.Name, names[i]));
            }
            for (int i = 0; i < names.Count; i++)
            {
                string value = i < values.Count ? values[i] : null;
                Type type = t.AllColumns[names[i]].DataType;
                if (value == null || (value.Length == 0 && type != typeof(string)))
                    row[names[i]] = DBNull.Value;
                else
                    row[names[i]] = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
        }

        private void Commit(int rowId)
        {
            PnPRowIdArray ids = new PnPRowIdArray();
            ids.AddLast(rowId);
            Commit(ids);
        }

        private void Commit(PnPRowIdArray ids)
        {
            try
            {
                m_db.AcceptChanges(ids);
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                throw;
            }
        }

        private void RaiseError(Exception ex)
        {
            if (ErrorOccurred != null)
                ErrorOccurred(this, new ErrorOccurredEventArgs(ex.Message, ex));
        }

        private void RaiseAudit(AuditionEventArgs e)
        {
            if (AuditionEventOccurred != null)
                AuditionEventOccurred(this, e);
        }

        private void Remember(int dwgId, object drawing)
        {
            if (drawing != null && !(drawing is string))
                m_drawings[dwgId] = new WeakReference(drawing);
        }

        // A drawing is given as its fingerprint guid or as an object with a FingerprintGuid property.
        private static string Fingerprint(object drawing)
        {
            if (drawing == null)
                return null;
            string s = drawing as string;
            if (s != null)
                return s;
            object v = ReadProperty(drawing, "FingerprintGuid");
            return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private static Guid? VersionGuid(object drawing)
        {
            object v = ReadProperty(drawing, "VersionGuid");
            Guid g;
            if (v is Guid)
                return (Guid)v;
            if (v != null && Guid.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), out g))
                return g;
            return null;
        }

        private static object ReadProperty(object o, string name)
        {
            if (o == null)
                return null;
            PropertyInfo p = o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            return p == null ? null : p.GetValue(o, null);
        }

        #endregion
    }
}
