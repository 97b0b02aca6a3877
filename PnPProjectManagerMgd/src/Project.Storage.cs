using System;
using System.Collections.Generic;
using System.Xml;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.ProjectManager
{
    //
    // Creates the project's own tables in the data cache and copies a template's content into
    // them when a project is created (see CreateCommonProject).
    //
    public abstract partial class Project : XmlDocument
    {
        #region Project storage

        /// <summary>
        /// Fills a new part's data cache and support folders from its template part; called by
        /// PnPProjectPartFactory.CreateProject once the part file is loaded.
        /// </summary>
        internal void CreateContentFrom(CreateProjectSettings settings)
        {
            CreateCommonProject(settings.ProjectFolder, this, settings.DatabaseLink, settings.Template);
        }

        // Attribute names the project code reads or writes; they are what a copy carries over.
        private static readonly string[] s_tableAttributes = { PnPDatabase.DisplayNameAttribute, "ISSYSTEM", "TagFormatName" };
        private static readonly string[] s_columnAttributes =
        {
            PnPDatabase.DisplayNameAttribute, "Description", "DESCRIPTION", "ProjectCategory", "ProjectProperty",
            "DrawingCategory", "DrawingProperty", "VALUE", "TYPE", "ISREADONLY", "ISHIDDEN", "ISREMOVABLE", "ISNEWCREATION"
        };

        /// <summary>
        /// Copies the class tables (the tables derived from PnPBase, with their columns and
        /// attributes) of the template's data cache into this project's data cache. The
        /// project's own tables and the data links system tables are left out: they are created
        /// by the other members of this file or by the data links manager.
        /// </summary>
        protected void CreateObjectDefinitonTablesInDataCache(Project tmpProj)
        {
            CheckInitialized();
            PnPDatabase src = tmpProj.CacheDatabase;
            PnPDatabase dst = CacheDatabase;
            if (src == null || !src.Tables.Contains(PnPDatabase.PnPBase) || !dst.Tables.Contains(PnPDatabase.PnPBase))
            {
                return;
            }
            AddDerivedTables(dst, src, src.Tables[PnPDatabase.PnPBase], IsNoObjectDefinition);
            dst.AcceptSchemaChanges();
        }

        /// <summary>
        /// Creates the project's metadata tables that do not exist yet: the project table with
        /// its single row, project and drawing categories (each with General), picklists and
        /// their values, tag formats, project variables and file name formats.
        /// </summary>
        protected void CreateProjectMetadataInDataCache()
        {
            CheckInitialized();
            PnPDatabase db = CacheDatabase;
            PnPRowIdArray rowids = new PnPRowIdArray();

            PnPTable prjTable = CreateSystemTable(db, PROJECTTABLE);
            AddGeneralProjectColumn(prjTable, PROJECTNAMECOLUMN, "Project Name");
            AddGeneralProjectColumn(prjTable, PROJECTDESCRIPTIONCOLUMN, "Project Description");
            AddGeneralProjectColumn(prjTable, PROJECTNUMBERCOLUMN, "Project Number");
            AddGeneralProjectColumn(prjTable, PROJECTVERSIONCOLUMN, "Version");
            AddGeneralProjectColumn(prjTable, PROJECTSTANDARDCOLUMN, "Project Standard");
            if (prjTable.Select().Length == 0)
            {
                // Name and description must not be null: LoadProjectNameFromCache casts them.
                PnPRow row = prjTable.NewRow();
                row[PROJECTNAMECOLUMN] = m_projName ?? string.Empty;
                row[PROJECTDESCRIPTIONCOLUMN] = m_projDescription ?? string.Empty;
                prjTable.Rows.Add(row);
                rowids.AddLast(row.RowId);
                m_prjId = -1; // ProjectRowId looks the row up again
            }

            foreach (string catTableName in new string[] { PROJECTCATEGORIESTABLE, DRAWINGCATEGORIESTABLE })
            {
                PnPTable catTable = CreateSystemTable(db, catTableName);
                AddColumnToTable(catTable, CATEGORYNAME, typeof(string), MaxCategoryNameLength, null);
                AddColumnToTable(catTable, DISPLAYNAME, typeof(string), PnPDatabase.MaxStringValueLength, null);
                PnPRow[] general = catTable.Select(string.Format("{0}={1}",
                    PnPDatabase.ToSQLIdentifier(CATEGORYNAME), PnPDatabase.ToSQLLiteral(GENERALCATEGORY)));
                if (general.Length == 0)
                {
                    PnPRow row = catTable.NewRow();
                    row[CATEGORYNAME] = GENERALCATEGORY;
                    row[DISPLAYNAME] = GENERALCATEGORY;
                    catTable.Rows.Add(row);
                    rowids.AddLast(row.RowId);
                }
            }

            PnPTable pickTable = CreateSystemTable(db, PICKLISTTABLE);
            AddColumnToTable(pickTable, PICKLISTNAMECOLUMN, typeof(string), PnPDatabase.MaxStringValueLength, null);
            AddColumnToTable(pickTable, PICKLISTDISPLAYNAMECOLUMN, typeof(string), PnPDatabase.MaxStringValueLength, null);
            AddColumnToTable(pickTable, PICKLISTTYPECOLUMN, typeof(string), PnPDatabase.MaxStringValueLength, null);
            AddColumnToTable(pickTable, PICKLIST_ISREADONLY_COLUMN, typeof(bool), 1, null);

            // PicklistId holds the PnPID of the list's row in PnPPicklists.
            PnPTable valueTable = CreateSystemTable(db, PICKLISTVALUESTABLE);
            AddColumnToTable(valueTable, PICKLISTIDCOLUMN, typeof(int), 4, null);
            AddColumnToTable(valueTable, PICKLISTVALUECOLUMN, typeof(string), PnPDatabase.MaxStringValueLength, null);
            AddColumnToTable(valueTable, PICKLISTVALUEDESCRIPTIONCOLUMN, typeof(string), PnPDatabase.MaxStringValueLength, null);

            PnPTable tagFormatTable = CreateSystemTable(db, TAGFORMATSTABLE);
            AddColumnToTable(tagFormatTable, TAGFORMATSNAMECOLUMN, typeof(string), PnPDatabase.MaxStringValueLength, null);
            AddColumnToTable(tagFormatTable, TAGFORMATSVALUECOLUMN, typeof(string), PnPDatabase.MaxStringValueLength, null);
            AddColumnToTable(tagFormatTable, TAGFORMATSCLASSNAMECOLUMN, typeof(string), PnPDatabase.MaxStringValueLength, null);

            PnPTable varTable = CreateSystemTable(db, PROJECTVARIABLESTABLE);
            AddColumnToTable(varTable, PROJECTVARIABLESNAMECOLUMN, typeof(string), PnPDatabase.MaxStringValueLength, null);
            AddColumnToTable(varTable, PROJECTVARIABLESVALUECOLUMN, typeof(string), PnPDatabase.MaxStringValueLength, null);

            CreateFileNameFormatTable();

            db.AcceptSchemaChanges();
            if (rowids.Count > 0)
            {
                db.AcceptChanges(rowids);
            }
        }

        /// <summary>
        /// Copies the template's project and drawing categories, project properties (columns and,
        /// into empty cells, values), drawing property columns and picklists with their values.
        /// Entries of the same name already here are kept.
        /// </summary>
        protected void CopyProperties(Project tmpProj)
        {
            CheckInitialized();
            PnPDatabase src = tmpProj.CacheDatabase;
            PnPDatabase dst = CacheDatabase;
            if (src == null)
            {
                return;
            }
            PnPRowIdArray rowids = new PnPRowIdArray();

            CopyRowsByName(src, dst, PROJECTCATEGORIESTABLE, CATEGORYNAME, rowids);
            CopyRowsByName(src, dst, DRAWINGCATEGORIESTABLE, CATEGORYNAME, rowids);

            if (src.Tables.Contains(PROJECTTABLE) && dst.Tables.Contains(PROJECTTABLE))
            {
                PnPTable srcTable = src.Tables[PROJECTTABLE];
                PnPTable dstTable = dst.Tables[PROJECTTABLE];
                CopyColumns(srcTable, dstTable);
                PnPRow srcRow = tmpProj.ProjectRow;
                PnPRow dstRow = ProjectRow;
                if (srcRow != null && dstRow != null)
                {
                    foreach (PnPColumn col in srcTable.Columns)
                    {
                        if (PnPDatabase.CompareIdentifiers(col.Name, PnPDatabase.PnPID) != 0 &&
                            dstTable.AllColumns.Contains(col.Name) && dstRow.IsNull(col.Name) && !srcRow.IsNull(col.Name))
                        {
                            dstRow[col.Name] = srcRow[col.Name];
                        }
                    }
                    rowids.AddLast(dstRow.RowId);
                }
            }

            if (src.Tables.Contains(DRAWINGSTABLE) && dst.Tables.Contains(DRAWINGSTABLE))
            {
                CopyColumns(src.Tables[DRAWINGSTABLE], dst.Tables[DRAWINGSTABLE]);
            }

            CopyPicklists(src, dst, rowids);

            dst.AcceptSchemaChanges();
            if (rowids.Count > 0)
            {
                dst.AcceptChanges(rowids);
            }
        }

        /// <summary>
        /// Copies the template's tag registry (the one the project uses, with the columns
        /// enlisted in it whose tables exist here) and its tag formats.
        /// </summary>
        protected void CopyTagRegistryDefinitions(Project tmpProj)
        {
            CheckInitialized();
            DataLinksManager srcDlm = tmpProj.DataLinksManager;
            DataLinksManager dstDlm = DataLinksManager;
            if (srcDlm == null)
            {
                return;
            }
            PnPDatabase dst = dstDlm.GetPnPDatabase();

            string registry = tmpProj.GetTagRegistryName(string.Empty, string.Empty);
            if (!string.IsNullOrEmpty(registry))
            {
                List<KeyValuePair<string, string>> enlisted = srcDlm.GetTagEnlistedColumns(registry);
                try
                {
                    dstDlm.CreateTagRegistry(registry);
                }
                catch (Exception)
                {
                    // the registry exists already
                }
                if (enlisted != null)
                {
                    foreach (KeyValuePair<string, string> tabcol in enlisted)
                    {
                        if (!dst.Tables.Contains(tabcol.Key))
                        {
                            continue;
                        }
                        try
                        {
                            dstDlm.EnlistColumnInTagRegistry(registry, tabcol.Key, tabcol.Value);
                        }
                        catch (Exception)
                        {
                            // enlisted already
                        }
                    }
                }
                dstDlm.AcceptChanges();
            }

            PnPRowIdArray rowids = new PnPRowIdArray();
            CopyRowsByName(srcDlm.GetPnPDatabase(), dst, TAGFORMATSTABLE, TAGFORMATSNAMECOLUMN, rowids);
            if (rowids.Count > 0)
            {
                dst.AcceptChanges(rowids);
            }
        }

        /// <summary>
        /// Creates the drawings table (one row per drawing, keyed by the drawing guid) with the
        /// General drawing properties Title, Path and Dwg Name, or adds what it lacks.
        /// </summary>
        protected void CreateDrawingsStorage()
        {
            CheckInitialized();
            PnPDatabase db = CacheDatabase;
            PnPTable table = CreateSystemTable(db, DRAWINGSTABLE);
            AddColumnToTable(table, DWGGUIDPROP, typeof(string), PnPDatabase.MaxStringValueLength, null);
            AddGeneralDrawingColumn(table, TITLECOLUMN, XMLDWGTITLE, "Title");
            AddGeneralDrawingColumn(table, PATHCOLUMN, PATHCOLUMN, "Path");
            AddGeneralDrawingColumn(table, DWGNAMECOLUMN, DWGNAMECOLUMN, "Dwg Name");
            db.AcceptSchemaChanges();
        }

        /// <summary>
        /// Creates the drawing work history table. Dates are kept as UTC tick counts in text.
        /// </summary>
        protected void CreateHistoryStatus()
        {
            CheckInitialized();
            PnPDatabase db = CacheDatabase;
            PnPTable table = CreateSystemTable(db, WORKHISTORYTABLE);
            foreach (string col in new string[] { WH_COL_HISTORY_GUID, WH_COL_DWGGUID, WH_COL_AUTHOR, WH_COL_STARTDATE,
                                                  WH_COL_ENDDATE, WH_COL_STATUS, WH_COL_NOTES })
            {
                AddColumnToTable(table, col, typeof(string), PnPDatabase.MaxStringValueLength, null);
            }
            db.AcceptSchemaChanges();
        }

        /// <summary>
        /// Adds to db every table derived, at any depth, from basetab of dbtemp, with the columns
        /// and attributes it lacks. Tables already in db keep their own columns and attributes.
        /// </summary>
        internal static void AddDerivedTables(PnPDatabase db, PnPDatabase dbtemp, PnPTable basetab)
        {
            AddDerivedTables(db, dbtemp, basetab, null);
        }

        private static void AddDerivedTables(PnPDatabase db, PnPDatabase dbtemp, PnPTable basetab, Predicate<string> skip)
        {
            if (!db.Tables.Contains(basetab.Name))
            {
                return;
            }
            PnPTable dstBase = db.Tables[basetab.Name];
            foreach (string name in basetab.DerivedTables)
            {
                if ((skip != null && skip(name)) || !dbtemp.Tables.Contains(name))
                {
                    continue;
                }
                PnPTable srcTable = dbtemp.Tables[name];
                PnPTable dstTable;
                if (db.Tables.Contains(name))
                {
                    dstTable = db.Tables[name];
                }
                else
                {
                    dstTable = new PnPTable(name, dstBase, false);
                    db.Tables.Add(dstTable);
                }
                foreach (string att in s_tableAttributes)
                {
                    string value = TryGetTableAttribute(srcTable, att);
                    if (!string.IsNullOrEmpty(value) && string.IsNullOrEmpty(TryGetTableAttribute(dstTable, att)))
                    {
                        dstTable.SetTableAttribute(att, value, "String");
                    }
                }
                CopyColumns(srcTable, dstTable);
                AddDerivedTables(db, dbtemp, srcTable, skip);
            }
        }

        #endregion

        #region Storage helpers

        /// <summary>
        /// The project's own tables, created by the members above.
        /// </summary>
        private static bool IsProjectSystemTable(string tabname)
        {
            if (s_systemTables == null)
            {
                Dictionary<string, bool> tables = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
                foreach (string name in new string[] { PROJECTTABLE, PROJECTCATEGORIESTABLE, DRAWINGCATEGORIESTABLE,
                    DRAWINGSTABLE, PICKLISTTABLE, PICKLISTVALUESTABLE, TAGFORMATSTABLE, PROJECTVARIABLESTABLE,
                    WORKHISTORYTABLE, TB_FNF })
                {
                    tables[name] = true;
                }
                s_systemTables = tables;
            }
            return s_systemTables.ContainsKey(tabname);
        }

        private bool IsNoObjectDefinition(string tabname)
        {
            if (IsProjectSystemTable(tabname))
            {
                return true;
            }
            try
            {
                return DataLinksManager.IsSystemTable(tabname);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the table of this name, creating it as a system table derived from PnPBase
        /// when it does not exist.
        /// </summary>
        private static PnPTable CreateSystemTable(PnPDatabase db, string tabname)
        {
            if (db.Tables.Contains(tabname))
            {
                return db.Tables[tabname];
            }
            PnPTable table = new PnPTable(tabname, db.Tables[PnPDatabase.PnPBase], false);
            db.Tables.Add(table);
            table.SetTableAttribute("ISSYSTEM", "TRUE", "String");
            return table;
        }

        private static void AddGeneralProjectColumn(PnPTable table, string colname, string displayName)
        {
            AddColumnToTable(table, colname, typeof(string), PnPDatabase.MaxStringValueLength, new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("ProjectCategory", GENERALCATEGORY),
                new KeyValuePair<string, string>("ProjectProperty", colname),
                new KeyValuePair<string, string>(PnPDatabase.DisplayNameAttribute, displayName)
            });
        }

        private static void AddGeneralDrawingColumn(PnPTable table, string colname, string propname, string displayName)
        {
            AddColumnToTable(table, colname, typeof(string), PnPDatabase.MaxStringValueLength, new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("DrawingCategory", GENERALCATEGORY),
                new KeyValuePair<string, string>("DrawingProperty", propname),
                new KeyValuePair<string, string>(PnPDatabase.DisplayNameAttribute, displayName)
            });
        }

        /// <summary>
        /// Adds the columns of src (its own, not inherited ones) that dst lacks, with the same
        /// type, length and attributes.
        /// </summary>
        private static void CopyColumns(PnPTable src, PnPTable dst)
        {
            foreach (PnPColumn col in src.Columns)
            {
                if (dst.AllColumns.Contains(col.Name))
                {
                    continue;
                }
                PnPColumn newcol = new PnPColumn(col.Name, col.DataType, ColumnLength(col));
                dst.Columns.Add(newcol);
                foreach (string att in s_columnAttributes)
                {
                    string value = null;
                    try
                    {
                        value = src.GetColumnAttribute(col.Name, att);
                    }
                    catch (Exception)
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        dst.SetColumnAttribute(col.Name, att, value);
                    }
                }
            }
        }

        /// <summary>
        /// Text columns keep their length; other types take their size in bytes, as the project's
        /// own columns are made (int 4, bool 1).
        /// </summary>
        private static int ColumnLength(PnPColumn col)
        {
            Type t = col.DataType;
            if (t == typeof(string))
            {
                return col.MaxLength > 0 ? col.MaxLength : PnPDatabase.MaxStringValueLength;
            }
            if (t == typeof(bool) || t == typeof(byte))
            {
                return 1;
            }
            if (t == typeof(short))
            {
                return 2;
            }
            if (t == typeof(int) || t == typeof(float))
            {
                return 4;
            }
            return 8;
        }

        private static string TryGetTableAttribute(PnPTable table, string att)
        {
            try
            {
                return table.GetTableAttributeValue(att);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the rows of a table whose name column holds a name not yet in dst (compared
        /// without case); the new row ids go to rowids.
        /// </summary>
        private static void CopyRowsByName(PnPDatabase src, PnPDatabase dst, string tabname, string namecol, PnPRowIdArray rowids)
        {
            if (!src.Tables.Contains(tabname) || !dst.Tables.Contains(tabname))
            {
                return;
            }
            PnPTable srcTable = src.Tables[tabname];
            PnPTable dstTable = dst.Tables[tabname];
            HashSet<string> names = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (PnPRow row in dstTable.Select())
            {
                names.Add(Convert.ToString(row[namecol]));
            }
            foreach (PnPRow srcRow in srcTable.Select())
            {
                string name = Convert.ToString(srcRow[namecol]);
                if (string.IsNullOrEmpty(name) || names.Contains(name))
                {
                    continue;
                }
                PnPRow newRow = dstTable.NewRow();
                CopyRowValues(srcTable, srcRow, dstTable, newRow);
                dstTable.Rows.Add(newRow);
                rowids.AddLast(newRow.RowId);
                names.Add(name);
            }
        }

        private static void CopyRowValues(PnPTable srcTable, PnPRow srcRow, PnPTable dstTable, PnPRow dstRow)
        {
            foreach (PnPColumn column in dstTable.Columns)
            {
                if (PnPDatabase.CompareIdentifiers(column.Name, PnPDatabase.PnPID) != 0 && srcTable.AllColumns.Contains(column.Name))
                {
                    dstRow[column.Name] = srcRow[column.Name];
                }
            }
        }

        /// <summary>
        /// Copies the picklists whose name is not here yet, with their values; the values are
        /// pointed at the new list rows.
        /// </summary>
        private void CopyPicklists(PnPDatabase src, PnPDatabase dst, PnPRowIdArray rowids)
        {
            if (!src.Tables.Contains(PICKLISTTABLE) || !src.Tables.Contains(PICKLISTVALUESTABLE) ||
                !dst.Tables.Contains(PICKLISTTABLE) || !dst.Tables.Contains(PICKLISTVALUESTABLE))
            {
                return;
            }
            PnPTable srcLists = src.Tables[PICKLISTTABLE];
            PnPTable srcValues = src.Tables[PICKLISTVALUESTABLE];
            PnPTable dstLists = dst.Tables[PICKLISTTABLE];
            PnPTable dstValues = dst.Tables[PICKLISTVALUESTABLE];

            HashSet<string> names = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (PnPRow row in dstLists.Select())
            {
                names.Add(Convert.ToString(row[PICKLISTNAMECOLUMN]));
            }
            foreach (PnPRow srcList in srcLists.Select())
            {
                string name = Convert.ToString(srcList[PICKLISTNAMECOLUMN]);
                if (string.IsNullOrEmpty(name) || names.Contains(name))
                {
                    continue;
                }
                PnPRow newList = dstLists.NewRow();
                CopyRowValues(srcLists, srcList, dstLists, newList);
                dstLists.Rows.Add(newList);
                rowids.AddLast(newList.RowId);
                names.Add(name);

                foreach (PnPRow srcValue in srcValues.Select(PICKLISTIDCOLUMN + "=" + srcList.RowId))
                {
                    PnPRow newValue = dstValues.NewRow();
                    CopyRowValues(srcValues, srcValue, dstValues, newValue);
                    newValue[PICKLISTIDCOLUMN] = newList.RowId;
                    dstValues.Rows.Add(newValue);
                    rowids.AddLast(newValue.RowId);
                }
            }
            // The cached picklists are read again on next use.
            m_picklists = null;
        }

        #endregion
    }
}
