/*
 * Links drawing files to the project, keeps each drawing's work history, and stores the project's
 * folder tree, history statuses and support-file paths. GetFingerprintGuid stamps a drawing with a
 * new fingerprint GUID, registers it through PnPProjectUtils, writes the project hint into it and
 * saves it, either as an open editor document or as a database read from disk. Work-history
 * entries live as rows of WORKHISTORYTABLE in the PnP database from m_dataLinkManager and are
 * committed row by row with AcceptChanges. Folders, status items and support-file paths live in
 * this XmlDocument. Most members call assertLatestXmlState first. The path properties cache their
 * resolved values until a setter or ClearProjectSupportFilesCache sets the cache back to null.
 */
using System;

using System.Collections.Generic;
using System.Collections.Specialized;

using System.Xml;
using System.Xml.XPath;


using System.IO;
using System.ComponentModel;
using System.Drawing;

using System.Runtime.InteropServices;

using Microsoft.Win32;

using Autodesk.AutoCAD.Interop;

using Autodesk.AutoCAD.Runtime;


using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;


using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataLinks.XmlSerialize;

using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.FileTools;

using Autodesk.ZenlaTro.AcPp3dObjectManager;




namespace Autodesk.ZenlaTro.ProjectManager
{
  //-----------------------------------------------------------------------------
  //
  //   class Project
  //
  //-----------------------------------------------------------------------------

  public abstract partial class Project : XmlDocument
  {
    //-----------------------------------------------------------------------------
    protected internal string GetFingerprintGuid(string sFile, string sTitle,
                                                string sProjectPartType,
                                                ref bool bSameFileAlreadyExists)
    {
      // The editor of the active document is used only to report errors; if no document is active,
      // errors are caught and no message is written. The GUID is returned only when a new
      // data-links item was created, and otherwise the result is string.Empty.
      DocumentCollection acDocMgr = Application.DocumentManager;
      Editor ed = null;
      if (acDocMgr.MdiActiveDocument != null)
      {
        ed = acDocMgr.MdiActiveDocument.Editor;
      }

      // The extension test lowers the case first, so "Plant.DXF" also takes the DXF branches for
      // both reading and saving.
      bool IsDXF = sFile != null && sFile.ToLower().EndsWith(".dxf");

      foreach (Document doc in acDocMgr)
      {
        // Document names are compared without regard to case. A read-only open document does not
        // match, so the file is then read from disk by the code after this loop.
        if (!doc.IsReadOnly && string.Compare(doc.Name, sFile, true) == 0)
        {
          try
          {
            bool bItemCreated = false;

            Database acCurDb = doc.Database;
            string acCurDbGuid = acCurDb.FingerprintGuid;
            bool bOk = false;
            // The fingerprint read on the line above is replaced straight away, so the drawing
            // always receives a fresh GUID in registry ("B") format, such as
            // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}".
            acCurDbGuid = System.Guid.NewGuid().ToString("B");

            // The open document must be locked before its database is changed from this context,
            // so the assignment is wrapped in its own lock.
            using (DocumentLock docLock = doc.LockDocument())
            {
              acCurDb.FingerprintGuid = acCurDbGuid;
            }
            bOk = true;
            // When the caller says the same file is already in the project, the drawing still gets
            // a new fingerprint and is saved, but it is not registered again and string.Empty is
            // returned.
            if (!bSameFileAlreadyExists)
            {
              using (DocumentLock docLock = doc.LockDocument())
              {
                // Registration and the hint write share one lock. The hint is written only if
                // AddDrawingToDataLinksManager reports that it created an item.
                bItemCreated = PnPProjectUtils.AddDrawingToDataLinksManager(this,
                  acCurDb, sTitle, sFile);

                if (bItemCreated)
                {
                  using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
                  {
                    // The hint and the LastWriteNonProject flag are set in the same transaction,
                    // so neither is kept unless Commit is reached.
                    WriteHintToDictionary(tr, acCurDb, acCurDbGuid, sFile, sProjectPartType);

                    PnPDrawingHintInfo dhi = new PnPDrawingHintInfo(tr, acCurDb);
                    dhi.LastWriteNonProject = false;

                    tr.Commit();
                  }
                  bOk = true;
                }
              }
            }

            // bOk was already set to true after the fingerprint was assigned, so this save runs on
            // every path that gets here without an exception.
            if (bOk)
            {
              // Save the drawing file...
              string cmd = "";

              if (IsDXF == false)
              {
                // If the COM document is available, it is saved directly and cmd becomes null so
                // that no command is queued. Otherwise qsave is sent to the document's command
                // line.
                AcadDocument acadDoc = doc.AcadDocument as AcadDocument;
                if (acadDoc == null)
                {
                  cmd = "_.qsave\n";
                }
                else
                {
                  acadDoc.Save();
                  cmd = null;
                }
              }
              else
              {
                // Get current value of FileDlg variable and restore it after saving
                short fileDlg = (short)Application.GetSystemVariable("FILEDIA");

                // FILEDIA is set to 0 so that qsave reads its answers from the command line. "DXF"
                // and the following empty answers take the save prompts, "Y" confirms, and the
                // value read above is written back at the end.
                cmd = "_.filedia\n0" +
                  "\n_.qsave\nDXF" +
                  "\n\n\nY\n_.filedia\n" + fileDlg + "\n";
              }

              // SendStringToExecute only queues the text for the document. The save therefore runs
              // after this call returns and is not finished when the GUID is returned.
              if (cmd != null)
                doc.SendStringToExecute(cmd, false, false, false);
            }

            // When no item was created, control falls through to the string.Empty return.
            // Returning here also means the disk branch below is never tried for a file that was
            // open and writable.
            if (bItemCreated)
              return acCurDbGuid;
          }
          catch (Autodesk.AutoCAD.Runtime.Exception ex)
          {
            if (ed != null)
              ed.WriteMessage(ex.ToString());
          }

          return string.Empty;
        }
      }

      // A database built without a default drawing and without a document, used only to load,
      // change and write back the file. The finally block disposes it on every path.
      Database dwgDb = new Database(false, true);
      try
      {
        bool bItemCreated = false;

        try
        {
          if (IsDXF == false)
          {
            // The file is opened with FileShare.ReadWrite. DXF files go through DxfIn instead,
            // because ReadDwgFile reads DWG files.
            dwgDb.ReadDwgFile(sFile, System.IO.FileShare.ReadWrite, true, null);
          }
          else
          {
            dwgDb.DxfIn(sFile, null);
          }

          string dbGuid = dwgDb.FingerprintGuid;
          bool bOk = false;
          dbGuid = System.Guid.NewGuid().ToString("B");

          dwgDb.FingerprintGuid = dbGuid;
          bOk = true;
          // This branch matches the open-document branch, except that no document lock is needed
          // because this database belongs to no document.
          if (!bSameFileAlreadyExists)
          {
            bItemCreated = PnPProjectUtils.AddDrawingToDataLinksManager(this,
              dwgDb, sTitle, sFile);

            if (bItemCreated)
            {
              using (Transaction tr = dwgDb.TransactionManager.StartTransaction())
              {
                WriteHintToDictionary(tr, dwgDb, dbGuid, sFile, sProjectPartType);

                PnPDrawingHintInfo dhi = new PnPDrawingHintInfo(tr, dwgDb);
                dhi.LastWriteNonProject = false;

                tr.Commit();
              }
              bOk = true;
            }
          }

          if (bOk)
          {
            // Save the drawing file...

            // In 2008 onwards the drawing does not get its updated bitmap.
            // The next 2 lines forces it to be written
            Bitmap bmpTmp = dwgDb.ThumbnailBitmap;
            // Reading ThumbnailBitmap and then setting RetainOriginalThumbnailBitmap makes the
            // save write out the existing preview image.
            dwgDb.RetainOriginalThumbnailBitmap = true;

            // The save happens inside this wrapper's using block, so the wrapper is disposed as
            // soon as SaveAs or DxfOut returns or throws.
            DatabaseForceDcfCommitOnSave forceDbCommitOnSave =
              new DatabaseForceDcfCommitOnSave(dwgDb);
            using (forceDbCommitOnSave)
            {
              if (IsDXF == false)
              {
                dwgDb.SaveAs(sFile, DwgVersion.Current);
              }
              else
              {
                dwgDb.DxfOut(sFile, 16, DwgVersion.Current);
              }
            }
          }

          // The fingerprint and hint are written to disk even when registration fails; only the
          // return value tells the caller whether an item was created.
          return bItemCreated ? dbGuid : string.Empty;

        }
        catch (Autodesk.AutoCAD.Runtime.Exception ex)
        {
          if (ed != null)
          {
            // A missing file and error status 190 get localized messages that include the path;
            // any other status prints the whole exception. Exceptions of other types are not
            // caught here and reach the caller after the database is disposed.
            if (ex.ErrorStatus == ErrorStatus.FileNotFound)
              ed.WriteMessage(LocalResources.IDS_ERR_FILE_NOT_FOUND, sFile);
            else if ((int)ex.ErrorStatus == 190)
              ed.WriteMessage(LocalResources.IDS_ERR_DWG_NEEDS_RECOVERY, sFile);
            else
              ed.WriteMessage(ex.ToString());
          }

          return string.Empty;
        }
      }
      finally
      {
        dwgDb.Dispose();
      }
    }



    //-----------------------------------------------------------------------------
    public bool IsDrawingHistoryStatusInUse(string status)
    {
      // A status counts as in use if any drawing in the project XML has a DrawingHistory element
      // with that status, or if any row of the work history table has it. The table is checked
      // only when the database contains it.
      assertLatestXmlState();

      XmlNodeList hnL = DocumentElement.SelectNodes("PnPDrawingFiles/File/DrawingHistory[@status='" + status + "']");
      // entries are kept in the work history table (AddDrawingHistoryEntry)
      PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase();
      // The status is passed through ToSQLLiteral before it is used in the row filter, so the
      // table comparison is an exact literal match.
      return (hnL.Count > 0) || (pnpDb.Tables.Contains(WORKHISTORYTABLE) &&
        pnpDb.Tables[WORKHISTORYTABLE].Select(WH_COL_STATUS + "=" + PnPDatabase.ToSQLLiteral(status)).Length > 0);
    }







    //-----------------------------------------------------------------------------
    public List<DrawingHistoryEntry> GetDrawingHistoryEntries(string dwgguid)
    {
      // Null or empty input gives null, while a drawing with no history gives an empty list.
      // Callers can tell the two cases apart.
      if (string.IsNullOrEmpty(dwgguid))
        return null;

      List<DrawingHistoryEntry> dhl = new List<DrawingHistoryEntry>();

      CheckInitialized();

      PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase();
      try
      {
        // CheckProjectTable runs before the table is indexed. Any exception from here on is
        // swallowed, and the list built so far is returned.
        CheckProjectTable(pnpDb, WORKHISTORYTABLE);

        PnPTable t = pnpDb.Tables[WORKHISTORYTABLE];

        string qry = string.Format("{0}={1}",
          WH_COL_DWGGUID,
          PnPDatabase.ToSQLLiteral(dwgguid));

        PnPRow[] rows = t.Select(qry);
        if (rows == null)
          return dhl;

        foreach (PnPRow row in rows)
          dhl.Add(MakeDrawingHistoryEntry(row));
      }
      catch { }

      // Each row becomes an entry through MakeDrawingHistoryEntry, in the order the Select call
      // returned them.
      return dhl;
    }

    //-----------------------------------------------------------------------------
    public string AddDrawingHistoryEntry(string dwgGuid, DrawingHistoryEntry dh)
    {
      // A null or empty drawing GUID is returned unchanged, so the caller gets null or "" back
      // without a row being added.
      if (string.IsNullOrEmpty(dwgGuid))
        return dwgGuid;

      CheckInitialized();

      PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase();
      try
      {
        CheckProjectTable(pnpDb, WORKHISTORYTABLE);

        PnPTable t = pnpDb.Tables[WORKHISTORYTABLE];

        PnPRow r = t.NewRow();
        r[WH_COL_DWGGUID] = dwgGuid;
        // Each entry gets its own braced GUID. That GUID is the key later used by
        // GetDrawingHistoryEntry, UpdateDrawingHistoryEntry and RemoveDrawingHistoryEntry.
        string sHistoryGuid = System.Guid.NewGuid().ToString("B");
        r[WH_COL_HISTORY_GUID] = sHistoryGuid;
        r[WH_COL_AUTHOR] = dh.Author;
        // Dates are stored as the decimal text of their UTC tick count, where one tick is 100 ns.
        // For a local time one hour ahead of UTC, the stored value is 36,000,000,000 ticks lower
        // than the local DateTime's own Ticks. MakeDrawingHistoryEntry reverses this.
        r[WH_COL_STARTDATE] = dh.StartDate.ToUniversalTime().Ticks.ToString();
        r[WH_COL_ENDDATE] = dh.EndDate.ToUniversalTime().Ticks.ToString();
        r[WH_COL_STATUS] = dh.Status;
        r[WH_COL_NOTES] = dh.Comments;

        t.Rows.Add(r);

        PnPRowIdArray changes = new PnPRowIdArray();
        changes.AddLast(r.RowId);
        // Only the new row's id is passed, so AcceptChanges commits this insert and no other
        // pending rows.
        pnpDb.AcceptChanges(changes);

        return sHistoryGuid;
      }
      catch
      {
        // Any failure, including a missing table, gives string.Empty instead of a history GUID.
        return string.Empty;
      }
    }

    //-----------------------------------------------------------------------------
    public DrawingHistoryEntry GetDrawingHistoryEntry(string sHistoryGuid)
    {
      // Returns null when the GUID is empty, no row matches, or the lookup throws.
      PnPRow row = GetDrawingHistoryEntryRow(sHistoryGuid);
      if (row == null)
        return null;

      return MakeDrawingHistoryEntry(row);
    }

    //-----------------------------------------------------------------------------
    public void UpdateDrawingHistoryEntry(string sHistoryGuid, DrawingHistoryEntry dh)
    {
      PnPRow row = GetDrawingHistoryEntryRow(sHistoryGuid);
      if (row == null)
        return;

      PnPRowIdArray rowChanges = new PnPRowIdArray();

      // Only fields that carry a value overwrite the row. An empty Author, Status or Comments, or
      // a date equal to DateTime.MinValue, leaves the stored value as it is, so this method cannot
      // clear a field.
      if (!string.IsNullOrEmpty(dh.Author))
        row[WH_COL_AUTHOR] = dh.Author;
      if (dh.StartDate != System.DateTime.MinValue)
        row[WH_COL_STARTDATE] = dh.StartDate.ToUniversalTime().Ticks.ToString();
      if (dh.EndDate != System.DateTime.MinValue)
        row[WH_COL_ENDDATE] = dh.EndDate.ToUniversalTime().Ticks.ToString();
      if (!string.IsNullOrEmpty(dh.Status))
        row[WH_COL_STATUS] = dh.Status;
      if (!string.IsNullOrEmpty(dh.Comments))
        row[WH_COL_NOTES] = dh.Comments;

      // The array always holds exactly this one row id, so the Count test always passes. The row
      // is committed whether or not any field changed.
      rowChanges.AddLast(row.RowId);
      if (rowChanges.Count > 0)
      {
        PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase();
        if (pnpDb != null)
          pnpDb.AcceptChanges(rowChanges);
      }
    }

    //-----------------------------------------------------------------------------
    public void RemoveDrawingHistoryEntry(string sGuid, bool bIsDwgGuid)
    {
      // bIsDwgGuid selects the column to match. A drawing GUID deletes the drawing's whole
      // history, while a history GUID deletes the one entry with that key.
      if (string.IsNullOrEmpty(sGuid))
        return;

      CheckInitialized();

      PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase();
      try
      {
        CheckProjectTable(pnpDb, WORKHISTORYTABLE);

        PnPTable t = pnpDb.Tables[WORKHISTORYTABLE];
        PnPRow[] rows = t.Select((bIsDwgGuid ? WH_COL_DWGGUID : WH_COL_HISTORY_GUID) + "=" + PnPDatabase.ToSQLLiteral(sGuid));
        PnPRowIdArray rowDeletes = new PnPRowIdArray();

        if (rows.Length > 0)
        {
          foreach (PnPRow r in rows)
          {
            rowDeletes.AddLast(r.RowId);
            // Each row's id is recorded before Delete is called. AcceptChanges then commits all
            // the deletions at once, and only when at least one row matched.
            r.Delete();
          }
          pnpDb.AcceptChanges(rowDeletes);
        }
      }
      catch { }
    }

    //-----------------------------------------------------------------------------
    PnPRow GetDrawingHistoryEntryRow(string sHistoryGuid)
    {
      // Shared by the Get and Update methods. It returns the first row whose history GUID matches,
      // and null for empty input, no match, or any exception.
      if (string.IsNullOrEmpty(sHistoryGuid))
        return null;

      CheckInitialized();

      PnPDatabase pnpDb = m_dataLinkManager.GetPnPDatabase();
      try
      {
        CheckProjectTable(pnpDb, WORKHISTORYTABLE);

        PnPTable t = pnpDb.Tables[WORKHISTORYTABLE];

        string qry = string.Format("{0}={1}",
          WH_COL_HISTORY_GUID,
          PnPDatabase.ToSQLLiteral(sHistoryGuid));

        PnPRow[] rows = t.Select(qry);
        if (rows == null || rows.Length == 0)
          return null;

        return rows[0];
      }
      catch { }

      return null;
    }

    //-----------------------------------------------------------------------------
    DrawingHistoryEntry MakeDrawingHistoryEntry(PnPRow row)
    {
      long begTicks, endTicks;

      // Text that does not parse as a tick count falls back to the current UTC time, so an entry
      // with bad dates shows "now" and is not dropped.
      if (!long.TryParse(row[WH_COL_STARTDATE].ToString(), out begTicks))
      {
        begTicks = new DateTime(DateTime.UtcNow.Ticks).Ticks;
      }
      if (!long.TryParse(row[WH_COL_ENDDATE].ToString(), out endTicks))
      {
        endTicks = new DateTime(DateTime.UtcNow.Ticks).Ticks;
      }

      // new DateTime(ticks) has Kind Unspecified, and ToLocalTime treats Unspecified as UTC. The
      // stored UTC ticks therefore come back as local time, reversing the conversion done on
      // write.
      DateTime startDt = new DateTime(begTicks).ToLocalTime();
      DateTime endDt = new DateTime(endTicks).ToLocalTime();

      string sID = row[WH_COL_HISTORY_GUID].ToString();
      string sAuthor = row[WH_COL_AUTHOR].ToString();
      string status = row[WH_COL_STATUS].ToString();
      string comments = row[WH_COL_NOTES].ToString();

      return new DrawingHistoryEntry(sID, sAuthor, startDt, endDt, status, comments);
    }



    //-----------------------------------------------------------------------------
    public List<DrawingHistoryStatus> DrawingHistoryStatuses
    {
      // A new list is built from the XML on every read, so changes to the returned list are not
      // stored back.
      get { return GetDrawingHistoryStatusMetadata(); }
    }


    //-----------------------------------------------------------------------------
    private List<DrawingHistoryStatus> GetDrawingHistoryStatusMetadata()
    {
      // Returns an empty list when the project has no DrawingHistoryStatus element.
      assertLatestXmlState();

      List<DrawingHistoryStatus> list = new List<DrawingHistoryStatus>();

      XmlNode hsNode = DocumentElement.SelectSingleNode("DrawingHistoryStatus");
      if (hsNode == null)
        return list;

      foreach (XmlNode sNode in hsNode.SelectNodes(".//StatusItem"))
      {
        // Status items with empty text are skipped.
        string rawStatus = sNode.InnerText;
        if (!string.IsNullOrEmpty(rawStatus))
        {
          string localStatus = null;
          // The raw status is looked up in the owner plant project's string table. When no
          // localized text is found, the raw value is used as the display name too.
          m_OwnerPlantProject.GetStringTableReader().FindLocalizedString(Autodesk.ZenlaTro.Common.AppStringTableReader.StringTableType.DrawingHistoryStatus, rawStatus, ref localStatus);
          DrawingHistoryStatus dhs = new DrawingHistoryStatus(rawStatus, string.IsNullOrEmpty(localStatus) ? rawStatus : localStatus);
          list.Add(dhs);
        }
      }

      return list;
    }

    


    //-----------------------------------------------------------------------------
    [Obsolete("Use Project.DrawingHistoryStatuses property instead")]
    public StringCollection GetDrawingHistoryStatuses()
    {
      // Returns raw status strings only, with no localization and with empty items included.
      assertLatestXmlState();

      XmlNode hsNode = DocumentElement.SelectSingleNode("DrawingHistoryStatus");
      StringCollection strCol = new StringCollection();
      if (hsNode != null)
      {
        // A path beginning with "//" searches the whole document, so StatusItem elements anywhere
        // in the project are collected, not only those under hsNode.
        foreach (XmlNode sNode in hsNode.SelectNodes("//StatusItem"))
        {
          strCol.Add(sNode.InnerText);
        }
      }
      return strCol;
    }

    //-----------------------------------------------------------------------------
    public void ClearDrawingHistoryStatuses()
    {
      assertLatestXmlState();

      XmlNode hsNode = DocumentElement.SelectSingleNode("DrawingHistoryStatus");
      if (hsNode != null)
      {
        // The whole element and every item in it are removed. A later AddDrawingHistoryStatus
        // creates the element again.
        hsNode.ParentNode.RemoveChild(hsNode);
      }
    }
    //-----------------------------------------------------------------------------
    public void AddDrawingHistoryStatus(string stat)
    {
      assertLatestXmlState();

      XmlNode hsNode = DocumentElement.SelectSingleNode("DrawingHistoryStatus");
      if (hsNode == null)
      {
        hsNode = CreateElement("DrawingHistoryStatus");
        DocumentElement.AppendChild(hsNode);
      }

      // Items are appended in call order without checking for duplicates. Adding the same status
      // twice lists it twice.
      XmlNode statusItem = CreateElement("StatusItem");
      statusItem.InnerText = stat;
      hsNode.AppendChild(statusItem);
    }




    //-----------------------------------------------------------------------------
    public string CreateFolder(string sCat)
    {
      assertLatestXmlState();

      // "-1" is the result both when the project is not loaded and when the category is blank
      // after trimming. sCat itself must not be null, because it is trimmed before any check.
      if (!Isloaded())
        return "-1";

      XmlElement rootElem = DocumentElement;

      XmlNode fileNode = rootElem.SelectSingleNode("PnPDrawingFiles");
      if (fileNode == null)
      {
        fileNode = CreateElement("PnPDrawingFiles");
        rootElem.AppendChild(fileNode);
      }

      sCat = sCat.Trim();

      if (sCat != "")
      {
        // Create node for path /path1/path21....
        String[] splitRes = sCat.Split(new char[] { '/', '\\' });

        // Each path segment is found or created under the folder matched for the segment before
        // it. For "Area1/Unit2", Area1 is found or created under PnPDrawingFiles, then Unit2 under
        // Area1, and the id of Unit2 is returned.
        string catGuid = "";
        for (int i = 0; i < splitRes.Length; i++)
        {
          // A name is matched only against the children of the parent that was just found.
          XmlNode subfolder = fileNode.SelectSingleNode("Folder[s:equals(@name, \"" +
                                                   splitRes[i] + "\")]", m_ctx);
          // The name is matched with the s:equals function resolved through m_ctx. A new Folder
          // gets a braced GUID as its id and the segment as its name, and a doubled separator
          // gives a segment with an empty name.
          if (subfolder == null)
          {
            subfolder = CreateElement("Folder");
            XmlAttribute attribute = CreateAttribute("id");
            catGuid = System.Guid.NewGuid().ToString("B");
            attribute.Value = catGuid;
            subfolder.Attributes.Append(attribute);
            attribute = CreateAttribute("name");
            attribute.Value = splitRes[i];
            subfolder.Attributes.Append(attribute);

            fileNode.AppendChild(subfolder);
          }
          // The search moves one level down, so the next segment is looked up only among this
          // folder's children.
          fileNode = subfolder;
        }

        // The id is read from the XML node, so the result is the same whether the last folder
        // already existed or was just created.
        return fileNode.Attributes.GetNamedItem("id").Value;
      }
      else
        return "-1";
    }

    //-----------------------------------------------------------------------------
    public void UpdateFolder(string fid, PnPProjectFolder folder)
    {
      assertLatestXmlState();

      if (!Isloaded())
        return;

      // The folder is searched for at any depth by its id. An unknown id leaves the XML unchanged.
      XmlNode node = DocumentElement.SelectSingleNode("descendant::Folder[@id='" + fid + "']");
      if (node != null)
      {
        // Each value is written through SetXmlAttributeValue, which is given this document so that
        // it can create the attribute on the node.
        PnPProjectUtils.SetXmlAttributeValue(this, node, "name", folder.Name);

        PnPProjectUtils.SetXmlAttributeValue(this, node, "directoryName", folder.AbsoluteFolderPath);
        PnPProjectUtils.SetXmlAttributeValue(this, node, "relativeDirectoryName", folder.RelativeFolderPath);
        PnPProjectUtils.SetXmlAttributeValue(this, node, "uncFileName", folder.UniversalFileName);

        PnPProjectUtils.SetXmlAttributeValue(this, node, "PromptForTemplate", folder.PromptForTemplate);
        PnPProjectUtils.SetXmlAttributeValue(this, node, "fileName", folder.TemplateFile);
        PnPProjectUtils.SetXmlAttributeValue(this, node, "relativeFileName", folder.TemplateRelativePath);
        PnPProjectUtils.SetXmlAttributeValue(this, node, "uncFileName", folder.TemplateUniversalPath);
      }
    }

    //-----------------------------------------------------------------------------
    public void RemoveFolder(string fid)
    {
      assertLatestXmlState();

      // Removing the Folder node also removes every subfolder and child element it holds. Unlike
      // UpdateFolder, this does not check Isloaded.
      XmlNode node = DocumentElement.SelectSingleNode("descendant::Folder[@id='" + fid + "']");
      if (node != null)
        node.ParentNode.RemoveChild(node);
    }

    //-----------------------------------------------------------------------------
    public void RenameFolder(string fid, string newname)
    {
      assertLatestXmlState();

      XmlNode node = DocumentElement.SelectSingleNode("descendant::Folder[@id='" + fid + "']");
      // The folder node is expected to have a name attribute already, since only its text is
      // replaced here.
      if (node != null)
        node.Attributes["name"].InnerText = newname;
    }

    //-----------------------------------------------------------------------------
    PnPProjectFolder FindFolder(List<PnPProjectItem> items, string fguid)
    {
      // Searches depth-first through the item tree and compares folder GUIDs without regard to
      // case. The first match wins, and null means no folder has that GUID.
      PnPProjectFolder subfolder = null;

      if (items == null)
        return null;

      foreach (PnPProjectItem item in items)
      {
        if (item.ItemType == PnPProjectItemType.Folder)
        {
          PnPProjectFolder folder = (PnPProjectFolder)item;
          // A folder that does not match is searched in turn through its Children, and the loop
          // stops as soon as any level returns a folder.
          if (string.Compare(folder.FolderGuid, fguid, true) != 0)
            subfolder = FindFolder(folder.Children, fguid);
          else
            subfolder = folder;

          if (subfolder != null)
            break;
        }
      }
      return subfolder;
    }

    //-----------------------------------------------------------------------------
    public PnPProjectFolder GetFolder(string fguid)
    {
      assertLatestXmlState();

      if (!Isloaded())
        return null;

      // The search runs over the ProjectItems object tree, not over the XML nodes that the other
      // folder methods change.
      return FindFolder(ProjectItems, fguid);
    }




    //-----------------------------------------------------------------------------
    protected string getProjectFile(string xPath)
    {
      // Returns string.Empty when the project has no XML path, so the cached value becomes "" and
      // not null.
      if (string.IsNullOrEmpty(m_strProjectXML))
        return string.Empty;

      string sProjectPath = Path.GetDirectoryName(m_strProjectXML);
      // Relative paths stored in the node are resolved against the folder that holds the project
      // XML file.
      return FileHelper.ResolveFileName(sProjectPath, DocumentElement.SelectSingleNode(xPath));
    }

    //-----------------------------------------------------------------------------
    protected void setProjectFile(string sFile, string value)
    {
      assertLatestXmlState();

      if (Isloaded())
      {
        string sProjectPath = Path.GetDirectoryName(m_strProjectXML);

        XmlNode node = null;

        // The ProjectFiles container is created the first time any support file is set.
        node = DocumentElement.SelectSingleNode("//ProjectFiles");
        if (node == null)
        {
          node = CreateElement("ProjectFiles");
          DocumentElement.AppendChild(node);
        }

        if (node != null)
        {
          // The "//" prefix searches the whole document for an element with this name. A new one
          // is appended under ProjectFiles only when none exists.
          XmlNode fnode = node.SelectSingleNode("//" + sFile);
          if (fnode == null)
          {
            fnode = CreateElement(sFile);
            node.AppendChild(fnode);
          }

          // SetPathInXmlnode is given the project folder so that it can store the value relative
          // to it.
          FileHelper.SetPathInXmlnode(this, sProjectPath, ref fnode, value);
        }
      }
    }

    //-----------------------------------------------------------------------------
    protected string getProjectDirectory(string xPath)
    {
      string sProjectPath = Path.GetDirectoryName(m_strProjectXML);

      string sPath = FileHelper.ResolveDirectoryName(
              sProjectPath, DocumentElement.SelectSingleNode(xPath));

      // When the node is missing or resolves to an empty path, the folder of the project file is
      // returned, so this never yields an empty string for a loaded project.
      return string.IsNullOrEmpty(sPath) ? sProjectPath : sPath;
    }

    //-----------------------------------------------------------------------------
    protected void setProjectDirectory(string sFile, string value)
    {
      assertLatestXmlState();

      if (Isloaded())
      {
        string sProjectPath = Path.GetDirectoryName(m_strProjectXML);

        XmlNode node = null;

        node = DocumentElement.SelectSingleNode("//ProjectDirectories");
        if (node == null)
        {
          node = CreateElement("ProjectDirectories");
          DocumentElement.AppendChild(node);
        }

        if (node != null)
        {
          XmlNode fnode = node.SelectSingleNode("//" + sFile);
          if (fnode == null)
          {
            fnode = CreateElement(sFile);
            node.AppendChild(fnode);
          }

          FileHelper.SetDirectoryInXmlnode(this, sProjectPath, ref fnode, value);
        }
      }
    }


    //-----------------------------------------------------------------------------
    public void ClearProjectSupportFilesCache()
    {
      // Every cached path is set back to null, so the next property read resolves it again from
      // the XML and the registry.
      m_sSymbolAndStyleCacheFile = null;
      m_sDataCacheFile           = null;
      m_sAnnotationStyleCacheFile = null;
      m_sClassSchemaFile          = null;
      m_sClassDataFile            = null;
      m_sDwtTemplateFile          = null;
      m_sProjectDwfSettingsFile   = null;
      m_sProjectDirectory         = null;
      m_sProjectDwgDirectory      = null;
      m_SymbolsDirectory          = null;
      m_SymbolsDirectoryRegistry  = null;
      m_sReportQueriesDirectory   = null;
      m_sImportExportSettingsDirectory = null;
      m_sToolPaletteDirectory     = null;
    }

    public string SymbolAndStyleCacheFile
    {
      get
      {
        assertLatestXmlState();
        // A null cache means the value has not been resolved yet. An empty string is also cached
        // and is not resolved again.
        if (m_sSymbolAndStyleCacheFile == null)
        {
          m_sSymbolAndStyleCacheFile = getProjectFile("ProjectFiles/SymbolAndStyleCacheFile");
        }
        return m_sSymbolAndStyleCacheFile;
      }
      set
      {
        // The cache is cleared before the XML is written, so the next get resolves the stored
        // value again instead of returning the old one.
        m_sSymbolAndStyleCacheFile = null;
        setProjectFile("SymbolAndStyleCacheFile", value);
      }
    }

    public string DataCacheFile
    {
      get
      {
        assertLatestXmlState();
        if (m_sDataCacheFile == null)
        {
          m_sDataCacheFile = getProjectFile("ProjectFiles/DataCacheFile");
          // The fallback applies only when resolution gives null. It takes the schema file's path
          // with the extension changed, so "Schema.xml" becomes "Schema.mdb".
          if (m_sDataCacheFile == null)
            m_sDataCacheFile = Path.ChangeExtension(ClassSchemaFile, "mdb");
        }
        return m_sDataCacheFile;
      }

      set
      {
        m_sDataCacheFile = null;
        setProjectFile("DataCacheFile", value);
      }
    }

    public string AnnotationStyleCacheFile
    {
      get
      {
        assertLatestXmlState();
        if (m_sAnnotationStyleCacheFile == null)
        {
          m_sAnnotationStyleCacheFile = getProjectFile("ProjectFiles/AnnotationStyleCacheFile");
        }
        return m_sAnnotationStyleCacheFile;
      }
      set
      {
        m_sAnnotationStyleCacheFile = null;
        setProjectFile("AnnotationStyleCacheFile", value);
      }
    }

    public string ClassSchemaFile
    {
      get
      {
        assertLatestXmlState();
        if (m_sClassSchemaFile == null)
        {
          m_sClassSchemaFile = getProjectFile("ProjectFiles/PnPSchemaFile");
        }
        return m_sClassSchemaFile;
      }

      set
      {
        m_sClassSchemaFile = null;
        setProjectFile("PnPSchemaFile", value);
      }
    }

    public string ClassDataFile
    {
      get
      {
        assertLatestXmlState();
        if (m_sClassDataFile == null)
        {
          m_sClassDataFile = getProjectFile("ProjectFiles/PnPDataFile");
        }
        return m_sClassDataFile;
      }

      set
      {
        m_sClassDataFile = null;
        setProjectFile("PnPDataFile", value);
      }
    }

    public string DwtTemplateFile
    {
      get
      {
        assertLatestXmlState();
        if (m_sDwtTemplateFile == null)
        {
          m_sDwtTemplateFile = getProjectFile("ProjectFiles/ProjectDwtTemplateFile");
        }
        return m_sDwtTemplateFile;
      }
      set
      {
        m_sDwtTemplateFile = null;
        setProjectFile("ProjectDwtTemplateFile", value);
      }
    }

    public string ProjectDwfSettingsFile
    {
      get
      {
        assertLatestXmlState();
        if (m_sProjectDwfSettingsFile == null)
        {
          m_sProjectDwfSettingsFile = getProjectFile("ProjectFiles/ProjectDwfSettingsFile");
        }
        return m_sProjectDwfSettingsFile;
      }
      set
      {
        m_sProjectDwfSettingsFile = null;
        setProjectFile("ProjectDwfSettingsFile", value);
      }
    }

    virtual public Boolean SupportRevisionClouds
    {
      // The base project reports no support, and derived project types can override this.
      get { return false; }
    }

    /// <summary>
    /// A plain field-backed value that is hidden from property grids and from code completion.
    /// ClearProjectSupportFilesCache does not reset it.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public String SubstitutionPalettesFile
    { get { return m_substPalettesFile; } set { m_substPalettesFile = value; } }

    public string ProjectDirectory
    {
      get
      {
        assertLatestXmlState();
        if (m_sProjectDirectory == null)
        {
          m_sProjectDirectory = getProjectDirectory("ProjectDirectories/ProjectDirectory");
        }
        return m_sProjectDirectory;
      }

      set
      {
        m_sProjectDirectory = null;
        setProjectDirectory("ProjectDirectory", value);
      }
    }

    public string ProjectDwgDirectory
    {
      get
      {
        assertLatestXmlState();
        if (m_sProjectDwgDirectory == null)
        {
          m_sProjectDwgDirectory = getProjectDirectory("ProjectDirectories/ProjectDwgDirectory");
        }
        return m_sProjectDwgDirectory;
      }

      set
      {
        m_sProjectDwgDirectory = null;
        setProjectDirectory("ProjectDwgDirectory", value);
      }
    }

    public string SymbolsDirectory
    {
      get
      {
        assertLatestXmlState();
        // The XML is read only while both caches are null. After the registry has been read once,
        // m_SymbolsDirectoryRegistry is no longer null and the XML is not consulted again until
        // the setter runs.
        if (m_SymbolsDirectory == null && m_SymbolsDirectoryRegistry == null)
        {
          string sProjectPath = Path.GetDirectoryName(m_strProjectXML);
          m_SymbolsDirectory =
                  FileHelper.ResolveDirectoryName(sProjectPath,
                                         DocumentElement.SelectSingleNode("ProjectDirectories/SymbolsDirectory"));
        }
        // A path from the project XML takes precedence. The registry is used only when that path
        // is null or empty.
        if (!String.IsNullOrEmpty(m_SymbolsDirectory))
          return m_SymbolsDirectory;
        else
        {
          try
          {
            // The per-user product key comes from the running application's DynamicLinker.
            string PRODUCT_KEY = "HKEY_CURRENT_USER\\" + SystemObjects.DynamicLinker.ProductKey;
            // Registry.GetValue returns "" when the key exists but the SymbolLibrary value does
            // not, and null when the key itself is missing. Either result is cached and returned.
            m_SymbolsDirectoryRegistry = (string)Registry.GetValue(PRODUCT_KEY, "SymbolLibrary", "");
          }
          catch
          { }
          // The registry is read again on every get that reaches this branch, since the cached
          // registry value is never checked before the read.
          return m_SymbolsDirectoryRegistry;
        }
      }

      set
      {
        // Both caches are cleared so that the next get reads the new XML value first and falls
        // back to the registry only if it is empty.
        m_SymbolsDirectory = null;
        m_SymbolsDirectoryRegistry = null;
        setProjectDirectory("SymbolsDirectory", value);
      }
    }
  }
}
