/*
 * Keeps a project's drawing properties as columns of the drawings table in the cache database,
 * opens and shares the data links manager for the project's data cache file, and compresses and
 * audits that cache. Drawing properties are matched to columns through the DrawingCategory and
 * DrawingProperty column attributes, and through a naming rule when those attributes are absent.
 * The DataLinksManager property opens the manager on first access and refreshes the cached project
 * tables, and most other members reach the database through it. Audit subscribes to the manager's
 * audition events and sets instance fields that dlmAuditionEventOccurred reads to label each
 * relayed event, then returns the database mode to its earlier value when it ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.Common;
using AcDbNS = Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.ProjectManager
{
	public abstract partial class Project : XmlDocument
	{
		#region Related Methods

		#region Project Drawing Properties

		/// <summary>
		/// Applies the naming rule: in the general category (compared case-insensitively) the title
		/// property maps to TITLECOLUMN and any other property keeps its own name; other categories
		/// join with an underscore, so category "Piping" and property "Size" give "Piping_Size".
		/// </summary>
		string DrawingPropertyNameToTableName(string cat, string prop)
		{
			bool bIsGeneral = string.Compare(GENERALCATEGORY, cat, true) == 0;
			string sColName = bIsGeneral ?
				(PnPDatabase.CompareIdentifiers(prop, XMLDWGTITLE) == 0 ? TITLECOLUMN : prop) : (cat + "_" + prop);
			return sColName;
		}

		/// <summary>
		/// Builds a column name for a new property that fits the maximum identifier length and is
		/// not yet used in the drawings table; when no database or drawings table is available, the
		/// untrimmed base name is returned.
		/// </summary>
		string MakeColumnNameFromDrawingPropertyName(string cat, string prop)
		{
			string sColName = DrawingPropertyNameToTableName(cat, prop);
			PnPDatabase database = DataLinksManager.GetPnPDatabase();
			if (database != null && database.Tables.Contains(DRAWINGSTABLE))
			{
				PnPTable table = database.Tables[DRAWINGSTABLE];
				if (sColName.Length > PnPDatabase.MaxColumnNameLength)
					sColName = sColName.Substring(0, PnPDatabase.MaxColumnNameLength);
				// Each suffix is appended to the name from the previous pass, so if "A_B" and
				// "A_B1" both exist the loop produces "A_B1" and then "A_B12"; when a suffix would
				// overflow the limit, characters are cut from the end first to make room for it.
				int k = 1;
				while (table.Columns.Contains(sColName))
				{
					if (sColName.Length + k.ToString().Length > PnPDatabase.MaxColumnNameLength)
						sColName = sColName.Substring(0, PnPDatabase.MaxColumnNameLength - k.ToString().Length);
					sColName = sColName + k.ToString();
					k++;
				}
			}
			return sColName;
		}

		/// <summary>
		/// Looks up the existing column by its DrawingCategory and DrawingProperty attributes,
		/// case-insensitively, and returns the first match; the name-based fallback adds no
		/// trimming or numeric suffix, so a column that got a suffix at creation is found only
		/// through its attributes.
		/// </summary>
		string FindColumnNameByDrawingPropertyName(string cat, string prop)
		{
			PnPDatabase database = DataLinksManager.GetPnPDatabase();
			if (database != null && database.Tables.Contains(DRAWINGSTABLE))
			{
				PnPTable table = database.Tables[DRAWINGSTABLE];
				foreach (PnPColumn dwgcolumn in table.Columns)
				{
					string columnCat = table.GetColumnAttribute(dwgcolumn.Name, "DrawingCategory");
					string columnProp = table.GetColumnAttribute(dwgcolumn.Name, "DrawingProperty");
					if (string.Compare(cat, columnCat, true) == 0 && string.Compare(prop, columnProp, true) == 0)
						return dwgcolumn.Name;
				}
			}
			// if we failed to retrieve info from the database, fallback to using name
			bool bIsGeneral = string.Compare(GENERALCATEGORY, cat, true) == 0;
			return bIsGeneral ?
				(PnPDatabase.CompareIdentifiers(prop, XMLDWGTITLE) == 0 ? TITLECOLUMN : prop) : (cat + "_" + prop);
		}

		/// <summary>
		/// Maps a drawings-table column back to a DrawingProperty, reading the category and name
		/// from the column attributes first.
		/// </summary>
		DrawingProperty TableColumnToDrawingProperty(PnPColumn col)
		{
			string sCategory = string.Empty;
			string sName = string.Empty;
			if (col.Table != null)
			{
				sCategory = col.Table.GetColumnAttribute(col.Name, "DrawingCategory");
				sName = col.Table.GetColumnAttribute(col.Name, "DrawingProperty");
			}
			// if this is pre-6.0 schema, category is General Project Properties and column is not defined
			if (string.IsNullOrEmpty(sCategory) && string.IsNullOrEmpty(sName))
			{
				// loop through project categories and compare their names with beginning of column name
				string sColName = col.Name;
				List<DrawingCategory> categories = GetDrawingCategoryMetadata();
				foreach (DrawingCategory c in categories)
				{
					sCategory = string.Empty;
					sName = string.Empty;
					int nResult = sColName.IndexOf(c.Name, StringComparison.InvariantCultureIgnoreCase);
					if (nResult >= 0 && c.Name.Length < sColName.Length && sColName[c.Name.Length] == '_')
					{
						// category is c.Name
						sCategory = c.Name;
						sName = sColName.Substring(c.Name.Length + 1);
						break;
					}
				}
			}
			// A column with no category after both lookups is taken as a general property named
			// after the column, and the title column maps back to the title property name.
			if (string.IsNullOrEmpty(sCategory))
			{
				// it is General Drawing Properties which is Title
				sCategory = GENERALCATEGORY;
				sName = col.Name;
				if (PnPDatabase.CompareIdentifiers(sName, TITLECOLUMN) == 0)
					sName = XMLDWGTITLE;
			}

			DrawingProperty dwgprop = new DrawingProperty();
			dwgprop.Name = sName;
			dwgprop.Category = sCategory;
			dwgprop.Description = "";


			// The display name comes from the localized string table keyed by category and name,
			// then from the column's display-name attribute, and last from the property name
			// itself, so it is never left empty.
			string sDisplayName = string.Empty;
			if (m_OwnerPlantProject.GetStringTableReader().FindLocalizedString(AppStringTableReader.StringTableType.NONDIALOG_TEXT, sCategory, sName, ref sDisplayName) &&
				sDisplayName != null && sDisplayName.Length > 0)
				dwgprop.DisplayName = sDisplayName;

			if (col.Table != null)
			{
				if (string.IsNullOrEmpty(dwgprop.DisplayName))
					dwgprop.DisplayName = col.Table.GetColumnAttribute(col.Name, PnPDatabase.DisplayNameAttribute);
				dwgprop.Description = col.Table.GetColumnAttribute(col.Name, "Description");
			}
			if (string.IsNullOrEmpty(dwgprop.DisplayName))
				dwgprop.DisplayName = sName;

			return dwgprop;
		}

		/// <summary>
		/// Returns true only when a new column was created. Any exception, including one from
		/// CheckInitialized or CheckProjectTable, is swallowed and gives false.
		/// </summary>
		public bool AddDrawingProperty(DrawingProperty dwgprop)
		{
			try
			{
				CheckInitialized();
				PnPDatabase database = DataLinksManager.GetPnPDatabase();
				CheckProjectTable(database, DRAWINGSTABLE);
				PnPTable dwgtable = database.Tables[DRAWINGSTABLE];
				PnPColumn dwgcolumn = null;
				string sColName = MakeColumnNameFromDrawingPropertyName(dwgprop.Category, dwgprop.Name);
				if (!dwgtable.Columns.Contains(sColName))
				{
					// New columns are strings of the database's maximum string length. The four
					// attributes set next let FindColumnNameByDrawingPropertyName and
					// TableColumnToDrawingProperty map the column back to this property.
					dwgcolumn = new PnPColumn(sColName, typeof (string), PnPDatabase.MaxStringValueLength);
					dwgtable.Columns.Add(dwgcolumn);
					dwgtable.SetColumnAttribute(dwgcolumn.Name, "DrawingCategory", dwgprop.Category);
					dwgtable.SetColumnAttribute(dwgcolumn.Name, "DrawingProperty", dwgprop.Name);
					dwgtable.SetColumnAttribute(dwgcolumn.Name, PnPDatabase.DisplayNameAttribute, dwgprop.DisplayName);
					dwgtable.SetColumnAttribute(dwgcolumn.Name, "Description", dwgprop.Description);
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Only the display name and description change; the category and name identify the column
		/// and are not rewritten. Returns false when no column matches or any step throws.
		/// </summary>
		public bool UpdateDrawingProperty(DrawingProperty dwgprop)
		{
			try
			{
				CheckInitialized();
				PnPDatabase database = DataLinksManager.GetPnPDatabase();
				CheckProjectTable(database, DRAWINGSTABLE);
				PnPTable dwgtable = database.Tables[DRAWINGSTABLE];
				PnPColumn dwgcolumn = null;
				string sColName = FindColumnNameByDrawingPropertyName(dwgprop.Category, dwgprop.Name);
				if (dwgtable.Columns.Contains(sColName))
				{
					dwgcolumn = dwgtable.Columns[sColName];
					dwgtable.SetColumnAttribute(dwgcolumn.Name, PnPDatabase.DisplayNameAttribute, dwgprop.DisplayName);
					dwgtable.SetColumnAttribute(dwgcolumn.Name, "Description", dwgprop.Description);
					return true;
				}
				return false;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Drops the whole column of the matching property; returns false when no column matches or
		/// any step throws.
		/// </summary>
		public bool RemoveDrawingProperty(DrawingProperty dwgprop)
		{
			try
			{
				CheckInitialized();
				PnPDatabase database = DataLinksManager.GetPnPDatabase();
				CheckProjectTable(database, DRAWINGSTABLE);
				PnPTable dwgtable = database.Tables[DRAWINGSTABLE];
				string sColName = FindColumnNameByDrawingPropertyName(dwgprop.Category, dwgprop.Name);
				if (dwgtable.Columns.Contains(sColName))
				{
					dwgtable.Columns.Remove(sColName);
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		#endregion Drawing Properties

		#region Misc

		/// <summary>
		/// Reading the version changes the document: if no ProjectVersion element exists, one
		/// holding VERSION_0 is appended to the root element before its text is returned.
		/// </summary>
		public string Version
		{
			get
			{
				XmlNode element = this.DocumentElement.SelectSingleNode("ProjectVersion");
				if (element == null)
				{
					element = CreateElement("ProjectVersion");
					element.InnerText = Migration.PnPProjectMigrationHelper.VERSION_0;
					DocumentElement.AppendChild(element);
				}
				return element.InnerText;
			}
		}

		/// <summary>
		/// Writes the version into the XML and then copies it into the project property table. A
		/// failure in the second step is swallowed, so the XML element is updated even when the
		/// table copy fails.
		/// </summary>
		protected void SetVersion(string ver)
		{
			XmlNode n = this.DocumentElement.SelectSingleNode("ProjectVersion");
			if (n == null)
			{
				n = CreateElement("ProjectVersion");
				this.DocumentElement.AppendChild(n);
			}
			n.InnerText = ver;
			// store version in project property table
			try
			{
				ProjectProperty p = new ProjectProperty(GENERALCATEGORY, PROJECTVERSIONCOLUMN);
				SetProjectPropertyValue(p, ver);
			}
			catch
			{
				// we can fail here if PROJECT table does not exist
			}
		}

		/// <summary>
		/// The base class has no project standard and returns an empty string; derived projects may
		/// override it.
		/// </summary>
		public virtual string ProjectStandardAsString { get { return string.Empty; } }

		public bool ReadOnly { get { return m_bReadOnly; } }
        public bool SchemaOrPssReadOnly { get { return m_bSchemaOrPssReadOnly; } }

        #endregion // Misc

        #endregion // Related Methods

        #region Pnp Database Functions

        /// <summary>
        /// Does work only while no manager is held. With no data cache file it returns and leaves
        /// the field null, so the DataLinksManager property can return null.
        /// </summary>
        private void InitializeDataLinksManager()
		{
			if (m_dataLinkManager == null)
			{
                string sDataCacheFile = DataCacheFile;
                if (string.IsNullOrEmpty(sDataCacheFile))
				{
					// this is a case when PLanT DWG is opened and project is not ready yet
					return;
				}

				// A manager already registered with the owning plant project under the same cache
				// file path is reused, so projects that share a cache share one manager.
				DataLinksManager mgr = null;
				if (OwnerPlantProject != null)
					mgr = OwnerPlantProject.DataLinksManagers[sDataCacheFile];
				if (mgr == null)
				{
					string sExtension = System.IO.Path.GetExtension(sDataCacheFile);
					if (string.Compare(sExtension, ".dcfx", true) == 0)
						mgr = GetDataLinksManagerFromDcfx(sDataCacheFile);
					else
					{
						// Non-dcfx caches need the project lock before the manager is opened; if
						// opening throws, the lock is released before the exception is rethrown,
						// and a refused lock throws CannotGetLock.
						bool bLocked = CreateLock();
						if (!bLocked)
							throw new DLException(DLStatus.CannotGetLock);
						try
						{
							mgr = DataLinksManager.GetManager(sDataCacheFile);
						}
						catch
						{
							DestroyLock();
							throw;
						}
					}
				}
				// Registration happens whether the manager was found or created; the Remove call
				// in CloseDataLinksManager on the same key is its counterpart.
				if (OwnerPlantProject != null)
					OwnerPlantProject.DataLinksManagers.Add(sDataCacheFile, mgr);
				// The field is set before the three calls below, so any of them that reads the
				// DataLinksManager property finds a manager and does not re-enter initialization.
				m_dataLinkManager = mgr;

				RefreshProjectTables();
				InitializeTagRegistry();
				AddDLMEventHandler();
			}
		}

		/// <summary>
		/// Reloads the cached rows of each project table that exists, calling Select after each
		/// refresh to load the rows at once. Project variables are refreshed after the pick list
		/// tables and before the tag formats, and the project name and description are read from
		/// the cache last.
		/// </summary>
		void RefreshProjectTables()
		{
			if (m_dataLinkManager == null)
				return;
			PnPDatabase database = m_dataLinkManager.GetPnPDatabase();
			// refresh this tables in case the cached rows were not loaded
			if (database.Tables.Contains(PROJECTCATEGORIESTABLE))
			{
				database.Tables[PROJECTCATEGORIESTABLE].RefreshCachedRows();
				database.Tables[PROJECTCATEGORIESTABLE].Select();
			}
			if (database.Tables.Contains(DRAWINGCATEGORIESTABLE))
			{
				database.Tables[DRAWINGCATEGORIESTABLE].RefreshCachedRows();
				database.Tables[DRAWINGCATEGORIESTABLE].Select();
			}
			if (database.Tables.Contains(PROJECTTABLE))
			{
				database.Tables[PROJECTTABLE].RefreshCachedRows();
				database.Tables[PROJECTTABLE].Select();
			}
			if (database.Tables.Contains(DRAWINGSTABLE))
			{
				database.Tables[DRAWINGSTABLE].RefreshCachedRows();
				database.Tables[DRAWINGSTABLE].Select();
			}
			if (database.Tables.Contains(PICKLISTTABLE))
			{
				database.Tables[PICKLISTTABLE].RefreshCachedRows();
				database.Tables[PICKLISTTABLE].Select();
			}
			if (database.Tables.Contains(PICKLISTVALUESTABLE))
			{
				database.Tables[PICKLISTVALUESTABLE].RefreshCachedRows();
				database.Tables[PICKLISTVALUESTABLE].Select();
			}
			RefreshProjectVariables();
			// this should be the last one stop
			if (database.Tables.Contains(TAGFORMATSTABLE))
			{
				database.Tables[TAGFORMATSTABLE].RefreshCachedRows();
				database.Tables[TAGFORMATSTABLE].Select(); // to load rows at once
			}
			// we need to load project name in some cases (e.g. in opened PassThru project)
			LoadProjectNameFromCache();
			LoadProjectDescriptionFromCache();
		}

		/// <summary>
		/// Each read tries to open the manager if none is held, so a read can return null when
		/// there is no cache file, or throw when the lock cannot be taken.
		/// </summary>
		public DataLinksManager DataLinksManager
		{
			get
			{
				InitializeDataLinksManager();
				return m_dataLinkManager;
			}
		}

		/// <summary>
		/// If the owning project's collection reports that it removed the manager, closing is left
		/// to the collection; otherwise the manager is closed and disposed here. The lock and event
		/// handlers are released in both cases, and clearing the field lets the next access open
		/// the manager again.
		/// </summary>
		void CloseDataLinksManager()
		{
			if (m_dataLinkManager != null)
			{
				bool bClosed = false;
				if (OwnerPlantProject != null)
				{
					bClosed = OwnerPlantProject.DataLinksManagers.Remove(DataCacheFile);
				}
				if (!bClosed)
				{
					m_dataLinkManager.Close();
					m_dataLinkManager.Dispose();
				}
				DestroyLock();
				RemoveDLMEventHandler();
				m_dataLinkManager = null;
			}
		}

		/// <summary>
		/// Returns null when no manager can be opened, so callers must check it before use.
		/// </summary>
		PnPDatabase CacheDatabase
		{
			get
			{
				if (DataLinksManager == null)
					return null;
				return DataLinksManager.GetPnPDatabase();
			}
		}

		/// <summary>
		/// Only a positive id is cached, so the lookup of the first project-table row repeats until
		/// such a row exists. Returns -1 when there is no manager, no table, no row, or when the
		/// lookup throws.
		/// </summary>
		internal int ProjectRowId
		{
			get
			{
				if (m_prjId > 0)
					return m_prjId;
				try
				{
					DataLinksManager dlm = DataLinksManager;
					if (dlm == null)
						return -1;
					PnPDatabase database = dlm.GetPnPDatabase();
					m_prjId = -1;
					if (database.Tables.Contains(PROJECTTABLE))
					{
						PnPTable table = database.Tables[PROJECTTABLE];
						PnPRow[] prjrows = table.Select();
						if (prjrows.Length > 0)
							m_prjId = prjrows[0].RowId;
					}
				}
				catch (Exception)
				{
				}
				return m_prjId;
			}
		}

		/// <summary>
		/// Reading ProjectRowId first makes sure m_prjId is filled before Rows.Find uses it.
		/// </summary>
		internal PnPRow ProjectRow
		{
			get
			{
				if (ProjectRowId <= 0)
					return null;
				PnPDatabase database = CacheDatabase;
				if (database == null)
					return null;
				if (database.Tables.Contains(PROJECTTABLE))
				{
					PnPTable table = database.Tables[PROJECTTABLE];
					return table.Rows.Find(m_prjId);
				}
				return null;
			}
		}

		#endregion // PnP Database Functions

		#region Compress / Audit Functions

		/// <summary>
		/// The result code is set before each step, so an exception leaves the code of the step
		/// that failed: eCannotOpenInExclusiveMode if switching mode throws, eCompressionFailed if
		/// compression throws. The earlier mode is restored in every case.
		/// </summary>
		public Project.CompressAuditError Compress()
		{
			PnPDatabase database = DataLinksManager.GetPnPDatabase();

			Project.CompressAuditError nResult = Project.CompressAuditError.eOk;

            PnPDatabaseMode doInitDbMode = this.Mode;			
			try
			{
				nResult = Project.CompressAuditError.eCannotOpenInExclusiveMode;
				this.Mode = PnPDatabaseMode.Exclusive;
				nResult = Project.CompressAuditError.eCompressionFailed;
				database.Compress();
				nResult = Project.CompressAuditError.eOk;
			}
			catch (Exception)
			{
			}
			finally
			{
				this.Mode = doInitDbMode;
			}
			return nResult;
		}

		#region Audit

		/// <summary>
		/// Runs a database-level audit, audits each project drawing, removes drawing rows with no
		/// project drawing, audits the tag registry, marks duplicate tags per drawing, and finally
		/// audits acquisition data. Exceptions are swallowed and leave the code of the step that
		/// failed; otherwise the result is the one from AuditAcquisition.
		/// </summary>
		public virtual Project.CompressAuditError Audit()
		{
			if (DataLinksManager == null)
			{
				// it can be if project is not initialized
				return Project.CompressAuditError.eOk;
			}
            
            PnPDatabase database = DataLinksManager.GetPnPDatabase();

            Project.CompressAuditError nResult = Project.CompressAuditError.eOk;

            PnPDatabaseMode doInitDbMode = this.Mode;

			try
			{
				// Setup the events.
				this.DataLinksManager.AuditionEventOccurred += new AuditionEventHandler(dlmAuditionEventOccurred);

				// Do we have pending changes, we cant audit if we have!!
				if (database.HasChanges())
				{
					return Project.CompressAuditError.eOutstandingChanges;
				}

				// We need to be in exclusive mode, 
				nResult = Project.CompressAuditError.eCannotOpenInExclusiveMode;
				this.Mode = PnPDatabaseMode.Exclusive;
				nResult = Project.CompressAuditError.eAuditFailed;

				// Audit only issues a backup of this cache.
				database.BackupDatabase();

				//Perform the actual audit here.
				// 1. Audit on db level, problems report by DB service level
				List<KeyValuePair<PnPCompletionStatus, object>> keys = new List<KeyValuePair<PnPCompletionStatus, object>>();
				// Each problem the database reports is relayed as fixed; for
				// eTableLastIDNotCorrect the reported value is the table name and becomes the
				// event name.
				database.Audit(true, ref keys);
				foreach (KeyValuePair<PnPCompletionStatus, object> key in keys)
				{
					if (key.Key == PnPCompletionStatus.eTableLastIDNotCorrect)
					{
						PnPProjectAuditionEventArgs e = new PnPProjectAuditionEventArgs();
						string sTable = string.Empty;
						if (key.Value != null && key.Value!=DBNull.Value)
							sTable = System.Convert.ToString(key.Value);
						e.ObjectType = PnPAuditObjectType.eCustom;
						e.Name = sTable;
						e.CustomObjectValue = sTable;
						e.State = PnPAuditState.FixedErrors;
						FireAuditEvent(e);
					}
					else
					{
						PnPProjectAuditionEventArgs e = new PnPProjectAuditionEventArgs();
						e.ObjectType = PnPAuditObjectType.eCustom;
						e.CustomObjectValue = key.Value;
						e.State = PnPAuditState.FixedErrors;
						FireAuditEvent(e);
					}
				}

				// 2. Audit project level, problems found and fixed by Project Manager
				List<PnPProjectDrawing> targets = GetPnPDrawingFiles();
				// Audit-label fields are cleared first. m_auditDrawingName and the row count are
				// set before AuditDrawing, so manager events raised during it are labeled with
				// that drawing.
				m_auditTagRegistry = string.Empty;
				m_auditDrawingName = string.Empty;
				m_auditRowCount = 0;
				PnPRowIdArray openDwgIds = new PnPRowIdArray();
				foreach (PnPProjectDrawing drw in targets)
				{
					bool bIsOpen = false;
                    // A drawing whose database cannot be obtained is reported as not found and
                    // skipped for the rest of this pass.
                    AcDbNS.Database drawing = PnPProjectUtils.GetDatabase(drw.ResolvedFilePath, out bIsOpen);
                    if(drawing == null)
                    {
                        PnPProjectAuditionEventArgs e = new PnPProjectAuditionEventArgs();
                        e.ObjectType = PnPAuditObjectType.eProjectDrawing;
                        e.Name = drw.ResolvedFilePath;
                        e.DrawingStatus = DrawingAuditStatus.eDrawingNotFound;
                        FireAuditEvent(e);
                        continue;
                    }

                    // A drawing with no id is enlisted once; if that fails the error is swallowed
                    // and the drawing is reported as not consistent below.
                    int dwid = DataLinksManager.GetDrawingId(drawing);
                    if (dwid <= 0)
                    {
                        // drawing is not enlisted
                        try
                        {
                            DataLinksManager.EnlistDrawing(drawing);
                            dwid = DataLinksManager.GetDrawingId(drawing);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (dwid > 0)
                    {
                        string refId = DataLinksManager.GetDrawingGuid(dwid);
                        PnPRowIdArray dwrows = DataLinksManager.SelectAcPpRowIds(dwid);
                        m_auditDrawingName = drw.ResolvedFilePath;
                        m_auditRowCount = dwrows.Count;
                        DataLinksManager.AuditDrawing(drawing);
                        // Ids of drawings already open in the host are recorded. The tag pass
                        // below treats only the other drawings (loaded from disk for the audit)
                        // as old and releases their rows afterwards.
                        if (bIsOpen)
                            openDwgIds.AddLast(dwid);
                    }
                    else
                    {
                        PnPProjectAuditionEventArgs e = new PnPProjectAuditionEventArgs();
                        e.ObjectType = PnPAuditObjectType.eProjectDrawing;
                        e.Name = drw.ResolvedFilePath;
                        e.DrawingStatus = DrawingAuditStatus.eDrawingNotConsistent;
                        FireAuditEvent(e);
                    }
                    // Only a database that GetDatabase loaded from disk for the audit (bIsOpen
                    // false) is disposed here. The database of a drawing already open in the host
                    // is left to its document.
                    if (!bIsOpen)
                    {
                        drawing.Dispose();
                    }
				}

				// Now loop through the business objects to remove any unused ones.
                PnPTable drwtable = CacheDatabase.Tables[DRAWINGSTABLE];
                PnPRow[] dwrows2 = drwtable.Select();
                foreach (PnPRow dwrow in dwrows2)
				{
					bool bOrphan = false;
					string sGuid = string.Empty;

					if (dwrow.IsNull(DWGGUIDPROP))
					{
						bOrphan = true;
					}
					else
					{
						sGuid = System.Convert.ToString(dwrow[DWGGUIDPROP]);
						PnPProjectDrawing hit = GetDwgFile(sGuid);
						if (hit == null)
						 bOrphan = true;
					}

					if (bOrphan)
					{
						DataLinksManager.RemoveDrawing(dwrow.RowId);
						string sName = string.Empty;
						if (!dwrow.IsNull(DWGNAMECOLUMN))
							sName = (string)dwrow[DWGNAMECOLUMN];
						PnPProjectAuditionEventArgs e = new PnPProjectAuditionEventArgs();
						e.ObjectType = PnPAuditObjectType.eProjectDrawing;
						e.Name = string.Format("{0} ({1})", sName, sGuid);
						e.DrawingStatus = DrawingAuditStatus.eDrawingNotFoundInProjectXml;
						FireAuditEvent(e);
					}
				}

				// Check tags for doublets

				string sTagRegistryName = GetTagRegistryName(string.Empty, string.Empty);
				m_auditTagRegistry = sTagRegistryName;
				m_auditDrawingName = string.Empty;

				DataLinksManager.AuditTagRegistry(sTagRegistryName);

				// We need to check if tags are unique on a per-Drawing basis.

				foreach (PnPProjectDrawing prjdwg in targets)
				{
                    // This pass finds drawings by GUID, so a drawing that could not be enlisted
                    // above has no id and is skipped.
                    int dwid = DataLinksManager.GetDrawingId(prjdwg.DrawingGuid);

                    if (dwid > 0)
                    {
                        bool bOldDrawing = !openDwgIds.Contains(dwid);
                        PnPRowIdArray tagrows2fix = new PnPRowIdArray();
                        PnPRowIdArray tagrows2release = new PnPRowIdArray();

                        // Only tag sources whose base table exists in the cache and has the tag
                        // column are checked, and only this drawing's rows with a non-null tag are
                        // selected.
                        List<KeyValuePair<string, string>> tagSources = DataLinksManager.GetTagEnlistedColumns(sTagRegistryName);
                        foreach (KeyValuePair<string, string> tagSource in tagSources)
                        {
                            string sBaseTableName = tagSource.Key;

                            string sTagColumn = tagSource.Value;

                            if (CacheDatabase.Tables.Contains(sBaseTableName))
                            {
                                PnPTable baseTable = CacheDatabase.Tables[sBaseTableName];

                                // Make sure that the base table has the tag column...
                                if (baseTable != null && baseTable.AllColumns.Contains(sTagColumn))
                                {
                                    PnPRowIdArray ids = DataLinksManager.SelectAcPpRowIds(dwid, sBaseTableName);
                                    PnPRow[] occs = baseTable.Select(
                                        string.Format("{0} is not null", sTagColumn), ids);
                                    foreach (PnPRow occ in occs)
                                    {
                                        int occRowId = occ.RowId;
                                        if (bOldDrawing)
                                            tagrows2release.AddLast(occRowId);
                                        string sTag = occ[sTagColumn].ToString();

                                        // A tag is a duplicate when the registry maps it to a
                                        // different row. The occurrence gets a '?' appended, so
                                        // "P-101" becomes "P-101?", and is reported as fixed with
                                        // its row id.
                                        int foundrowid =
                                            DataLinksManager.FindRowByTag(sTagRegistryName, sTag);

                                        // Check to see if tags are unique on a per
                                        // design basis.
                                        if (foundrowid > 0 && foundrowid != occRowId)
                                        {
                                            occ[sTagColumn] = sTag + '?';
                                            tagrows2fix.AddLast(occ.RowId);
                                            PnPProjectAuditionEventArgs e =
                                                new PnPProjectAuditionEventArgs();
                                            e.ObjectType = PnPAuditObjectType.eTag;
                                            e.State = PnPAuditState.FixedErrors;
                                            e.Name = sTag;
                                            e.CustomObjectValue = occRowId;
                                            FireAuditEvent(e);
                                        }
                                    }
                                }
                            }
                        }
                        // Only the renamed rows are accepted, and this happens before the rows of
                        // a drawing not open in the host are released. Every scanned row of such a
                        // drawing is released, not only the renamed ones.
                        if (tagrows2fix.Count > 0)
                            CacheDatabase.AcceptChanges(tagrows2fix);
                        if (bOldDrawing)
                            CacheDatabase.ReleaseRows(tagrows2release);
                    }
				}

				// Audit acquisition info (projects < ver 6 and passthru projects)
				nResult = AuditAcquisition();
			}
			catch (Exception)
			{
			}
			finally
			{
				this.Mode = doInitDbMode;

				// Make sure we dont notify the UI anymore.
                this.DataLinksManager.AuditionEventOccurred -= new AuditionEventHandler(dlmAuditionEventOccurred);
            }

            return nResult;
		}

		// this method is called from "Audit" after central part of audit finishes
		protected virtual Project.CompressAuditError AuditAcquisition()
		{
			if (DataLinksManager == null)
				return Project.CompressAuditError.eAuditFailed;
			return Project.CompressAuditError.eOk;
		}

		/// <summary>
		/// Returns false without changes for a null table, an empty name, a length of zero or less,
		/// or a name already present in AllColumns. Exceptions from adding the column or setting
		/// its attributes reach the caller.
		/// </summary>
		private static bool AddColumnToTable(PnPTable table, 
	   string colName, System.Type colType, int colLen, KeyValuePair<string, string>[] attributes)
		{
			if (table == null || string.IsNullOrEmpty(colName))
				return false;
			if (colLen <= 0)
				return false;

			if (table.AllColumns.Contains(colName))
				return false;

			PnPColumn col = new PnPColumn(colName, colType, colLen);
			table.Columns.Add(col);
			if (attributes != null)
			{
				foreach (KeyValuePair<string, string> attribute in attributes)
				{
					table.SetColumnAttribute(colName, attribute.Key, attribute.Value);
				}
			}
			return true;
		}

		/// <summary>
		/// Adds the acquisition column, a hidden, read-only, non-removable 256-character string, to
		/// each listed table that exists; tables that are missing are skipped with no event.
		/// </summary>
		protected Project.CompressAuditError AuditAcquisitionModeColumn(string[] baseTables)
		{
			if (baseTables == null)
				return Project.CompressAuditError.eOk;
			if (DataLinksManager == null)
				return Project.CompressAuditError.eAuditFailed;

			KeyValuePair<string, string>[] attributes = new KeyValuePair<string, string>[]
			{
				new KeyValuePair<string, string> ("VALUE", ""),
				new KeyValuePair<string, string> ("TYPE", "PnPStringType"),
				new KeyValuePair<string, string> (PnPDatabase.DisplayNameAttribute, "ACQUISITIONCOLUMN"),
				new KeyValuePair<string, string> ("ISREADONLY", "true"),
				new KeyValuePair<string, string> ("ISHIDDEN", "true"),
				new KeyValuePair<string, string> ("ISREMOVABLE", "false"),
				new KeyValuePair<string, string> ("ISNEWCREATION", "true"),
				new KeyValuePair<string, string> ("DESCRIPTION", "System property which can not be removed")
			};
			Project.CompressAuditError emRes = Project.CompressAuditError.eOk;
			PnPDatabase database = DataLinksManager.GetPnPDatabase();
			foreach (string tableName in baseTables)
			{
				if (database.Tables.Contains(tableName))
				{
					// Each table fires Processing and then one final state: FixedErrors when the
					// column was added, OK when it already existed, or Failed when adding threw,
					// which also marks the whole result as failed.
					PnPProjectAuditionEventArgs e = new PnPProjectAuditionEventArgs();
					e.ObjectType = PnPAuditObjectType.eAcquisition;
					e.Name = tableName;
					e.State = PnPAuditState.Processing;
					FireAuditEvent(e);

					PnPTable table = database.Tables[tableName];
					bool bAdded = false;
					try
					{
						bAdded = AddColumnToTable(table, ACQUISITIONCOLUMN, typeof(string), 256, attributes);
					}
					catch
					{
						bAdded = false;
						emRes = Project.CompressAuditError.eAuditFailed;

						e.State = PnPAuditState.Failed;
						FireAuditEvent(e);

						continue;
					}
					e.State = bAdded ? PnPAuditState.FixedErrors : PnPAuditState.OK;
					FireAuditEvent(e);
				}
			}
			try
			{
				// Schema changes for all tables are accepted once, after the loop; a failure here
				// also marks the result as failed.
				database.AcceptSchemaChanges();
			}
			catch
			{
				emRes = Project.CompressAuditError.eAuditFailed;
			}
			return emRes;
		}

		#endregion // Audit


		#endregion

        #region Audit Events
		/// <summary>
		/// Wraps a manager audit event. The current drawing name takes precedence over the tag
		/// registry name, and when both are empty the object type keeps its default; the current
		/// row count is copied in every case.
		/// </summary>
		private void dlmAuditionEventOccurred(object sender, AuditionEventArgs e)
		{
			PnPProjectAuditionEventArgs args = new PnPProjectAuditionEventArgs();
		    args.DataLinkManagerArgs = e;
			if (!string.IsNullOrEmpty(m_auditDrawingName))
			{
				args.ObjectType = PnPAuditObjectType.eDrawing;
				args.Name = m_auditDrawingName;
			}
			else if (!string.IsNullOrEmpty(m_auditTagRegistry))
			{
				args.ObjectType = PnPAuditObjectType.eTagRegistry;
				args.Name = m_auditTagRegistry;
			}
			args.RowsCount = m_auditRowCount;
			FireAuditEvent(args);
		}

        public event PnPProjectAuditionEventHandler AuditEvents
        {
            // The backing handler is an instance field, so subscribers receive audit events from
            // this Project instance only.
            add { m_auditEventHandler += value; }
            remove { m_auditEventHandler -= value; }
        }

		/// <summary>
		/// Subscribers run synchronously on the calling thread, so an exception from a subscriber
		/// during Audit is caught by Audit's catch and ends the audit with the current result code.
		/// </summary>
		protected void FireAuditEvent(PnPProjectAuditionEventArgs args)
		{
			if (m_auditEventHandler != null)
				m_auditEventHandler(this, args);
		}

        #endregion // Audit Events
	}
}
