using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.ProjectManager;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PnPCommonDbx;
using Autodesk.ZenlaTro.CommonDotNet;
using Autodesk.ZenlaTro.Common;

#if ACAD
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop;

namespace Autodesk.ZenlaTro.ProjectManager
{
   //this abstract class serves as base class for PnID and Piping project object 
   //it holds the state and methods for overall project information,however, the project settings, name tags properties etc are different accross the two disciplines and would be implementec in their respective derived classes
   public abstract partial class Project : XmlDocument
   {
      #region "General Settings"

      public WorkHistoryPromptType WorkHistoryPromptType
      {
         get
         {
            assertLatestXmlState();
            if (!Isloaded())
               return WorkHistoryPromptType.eUnknown;
            XmlElement nodeGS = (XmlElement)DocumentElement.SelectSingleNode("GeneralSettings");
            if (nodeGS == null)
               return WorkHistoryPromptType.eUnknown;
            if (nodeGS.HasAttribute("workHistory"))
            {
               string workHistory = nodeGS.Attributes.GetNamedItem("workHistory").Value;
               return GetWorkHistoryPromptTypeEnumFromString(workHistory);
            }
            return WorkHistoryPromptType.eUnknown;
         }

         set
         {
            assertLatestXmlState();
            if (!Isloaded())
               return;
            if (ValidateWorkHistoryPromptType(value) == false)
               return;
            XmlElement nodeGS = (XmlElement)DocumentElement.SelectSingleNode("GeneralSettings");
            if (nodeGS == null)
            {
               nodeGS = CreateElement("GeneralSettings");
               DocumentElement.AppendChild(nodeGS);
            }
            string workHistory = GetWorkHistoryPromptTypeStringFromEnum(value);
            nodeGS.SetAttribute("workHistory", workHistory);
         }
      }

      #endregion

      #region "Drawing Autogen"

      public bool HasDefinedDrawingAutogenProperties
      {
         get
         {
            assertLatestXmlState();
            if (!Isloaded())
               return false;
            string sXPath = "/Project/DrawingAutogen/DrawingAutogenItem";
            XmlNodeList refPropertyNS = DocumentElement.SelectNodes(sXPath);
            if (refPropertyNS == null)
               return false;
            return refPropertyNS.Count > 0;
         }
      }
     
      //Get or Set Annotation Offset Distance
      public float AnnotationOffsetDistance
      {
         get
         {
            assertLatestXmlState();
            float ret = 1.0f;
            if (Isloaded())
            {
               XmlElement root = (XmlElement)this.SelectSingleNode(@"/Project/GeneralSettings");
               if (root != null && root.HasAttribute("annotationOffsetDistance"))
               {
                  XmlAttribute attrNode = root.Attributes["annotationOffsetDistance"];
                  float.TryParse(attrNode.Value, out ret);
               }
            }
            return ret;
         }
         set
         {
            assertLatestXmlState();
            if (Isloaded())
            {
               XmlElement root = DocumentElement;
               XmlElement gs = (XmlElement)root.SelectSingleNode(@"//GeneralSettings");
               if (gs == null)
               {
                  gs = CreateElement("GeneralSettings");
                  root.AppendChild(gs);
               }

               if (gs != null)
               {
                  gs.SetAttribute("annotationOffsetDistance", value.ToString());
               }
            }
         }
      }
      #endregion

      #region "Project Files"

      //given a string of either a full file path (assumed to be the full path set for
      //the drawing) or a  unique identifier, get the corresponding project drawing file
      //the project drawing item includes the node in the XML along with the drawing name
      //and unique identifier.  Nothing is returned for no matches or invalid
      //identifier/filename
      private PnPProjectItem FindProjectItem(List<PnPProjectItem> items, string guid)
      {
         PnPProjectItem item = null;
         if (items == null)
            return null;
         foreach (PnPProjectItem curitem in items)
         {
            if (curitem.ItemType == PnPProjectItemType.Folder)
            {
               PnPProjectFolder folder = (PnPProjectFolder)curitem;
               if (string.Compare(folder.FolderGuid, guid, true) != 0)
                  item = this.FindProjectItem(folder.Children, guid);
               else
                  item = curitem;

               if (item != null)
                  break;
            }
            else if (curitem.ItemType == PnPProjectItemType.DwgFile)
            {
               PnPProjectDrawing drw = (PnPProjectDrawing)curitem;
               if (string.Compare(drw.DrawingGuid, guid, true) == 0)
               {
                  item = curitem;
                  break;
               }
            }
         }
         return item;
     }

      public PnPProjectItem FindProjectItem(string guid)
      {
         if (Isloaded() == false || string.IsNullOrEmpty(guid))
            return null;

         return this.FindProjectItem(this.ProjectItems, guid);
      }

      public List<PnPProjectItem> ProjectItems
      {
         get
         {
            assertLatestXmlState();
            XmlNode root = DocumentElement.SelectSingleNode("PnPDrawingFiles");
            if (root == null)
               return new List<PnPProjectItem>();

            PnPProjectFolder folder = new PnPProjectFolder(root, this);
            return folder.Children;
         }
      }

      public static event AddOrRemoveDrawingEventHandler AddOrRemoveDrawingEvent
      {
         add { s_AddOrRemoveDwgEvent += value; }
         remove { s_AddOrRemoveDwgEvent -= value; }
      }

      private bool IsGuid(string text)
      {
         bool isGuid = true;
         try
         {
            new Guid(text);
         }
         catch
         {
            isGuid = false;
         }
         return isGuid;
      }

      private bool GetPnPDrawingFileNode(string sFile, out XmlNode nodeFile)
      {
         nodeFile = null;
         if (!Isloaded())
            return false;
         XmlElement root = DocumentElement;
         XmlNode rootnode = root.SelectSingleNode("PnPDrawingFiles");

          if (rootnode == null)
            return false;

            if (IsGuid(sFile))
            {
                nodeFile = rootnode.SelectSingleNode("//File[s:equals(@id, \"" + sFile + "\")]", m_ctx);
            }
            else
            {
                nodeFile = rootnode.SelectSingleNode("//File[s:equals(@fileName, \"" + sFile + "\")]", m_ctx);

                if (nodeFile == null)
                {
                    nodeFile = rootnode.SelectSingleNode("//File[s:equals(@uncFileName, \"" + sFile + "\")]", m_ctx);
                    if (nodeFile == null)
                        nodeFile = rootnode.SelectSingleNode("//File[s:equals(@relativeFileName, \"" + sFile + "\")]", m_ctx);
                }
            }

          return (nodeFile == null) ? false : true;

      }

      PnPProjectDrawing FindDwgFile(List<PnPProjectItem> items, string str, bool bGuid)
      {
         PnPProjectDrawing drawing = null;
         if (items == null || string.IsNullOrEmpty(str))
            return null;
         foreach (PnPProjectItem curitem in items)
         {
            if (curitem.ItemType == PnPProjectItemType.Folder)
            {
               PnPProjectFolder folder = (PnPProjectFolder)curitem;
               drawing = this.FindDwgFile(folder.Children, str, bGuid);
               if (drawing != null)
                  break;
            }
            else if (curitem.ItemType == PnPProjectItemType.DwgFile)
            {
               PnPProjectDrawing drw = (PnPProjectDrawing)curitem;
               if (bGuid)
               {
                  if (string.Compare(drw.DrawingGuid, str, true) == 0)
                  {
                     drawing = drw;
                     break;
                  }
               }
               else
               {
                  if (string.Compare(drw.AbsoluteFileName, str, true) == 0 || string.Compare(drw.UniversalFileName, str, true) == 0 || string.Compare(drw.RelativeFileName, str, true) == 0 || string.Compare(drw.ResolvedFilePath, str, true) == 0)
                  {
                     drawing = drw;
                     break;
                  }
               }
            }
         }
         return drawing;
      }
      public PnPProjectDrawing GetDwgFile(string sFile)
      {
         assertLatestXmlState();
         if (string.IsNullOrEmpty(sFile))
            return null;
         if (!Isloaded())
            return null;
         bool bGuid = IsGuid(sFile);
         
         PnPProjectDrawing pnpdrawing = FindDwgFile(this.ProjectItems, sFile, bGuid);
         return pnpdrawing;
      }

      private void CollectDwgFiles(List<PnPProjectItem> src, List<PnPProjectDrawing> lst)
      {
         if (src == null)
            return;
         foreach (PnPProjectItem item in src)
         {
            if (item.ItemType == PnPProjectItemType.Folder)
            {
               PnPProjectFolder folder = (PnPProjectFolder)item;
               this.CollectDwgFiles(folder.Children, lst);
            }
            else if (item.ItemType == PnPProjectItemType.DwgFile)
               lst.Add((PnPProjectDrawing)item);
         }
      }

      public List<PnPProjectDrawing> GetPnPDrawingFiles()
      {
         assertLatestXmlState();
         List<PnPProjectDrawing> fileItems = new List<PnPProjectDrawing>();
         if (!Isloaded())
            return fileItems;

         this.CollectDwgFiles(this.ProjectItems, fileItems);
         return fileItems;
      }

      private void CollectMiscFiles(List<PnPProjectItem> src, List<PnpProjectMiscItem> lst)
      {
         if (src == null)
            return;
         foreach (PnPProjectItem item in src)
         {
            if (item.ItemType == PnPProjectItemType.Folder)
            {
               PnPProjectFolder folder = (PnPProjectFolder)item;
               this.CollectMiscFiles(folder.Children, lst);
            }
            else if (item.ItemType == PnPProjectItemType.MiscFile)
               lst.Add((PnpProjectMiscItem)item);
         }
      }

      public List<PnpProjectMiscItem> GetPnPMiscItems()
      {
         assertLatestXmlState();
         List<PnpProjectMiscItem> fileItems = new List<PnpProjectMiscItem>();
         if (!Isloaded())
            return fileItems;

         this.CollectMiscFiles(this.ProjectItems, fileItems);
         return fileItems;
      }

      public string GetDwgLastWriteTime(string sDwgGuid)
      {
         try
         {
            int nDwgId = DataLinksManager.GetDrawingId(sDwgGuid);
            if (nDwgId <= 0)
               return string.Empty;

            Guid timestamp = (Guid)DataLinksManager.GetDwgSaveTimestampGuidFromCache(nDwgId);
            return timestamp.ToString();
         }
         catch (Exception)
         {
         }
         return string.Empty;
      }

      public bool UpdateDwgLastWriteTime(string sDwgGuid, string sTimeGuid)
      {
         return false;
      }

      //The caller may or may not have a handle to the PnP database, depending
      //on the scenario it is ok to give a null pnpDb and we will just open a
      //database using the filename provided.  This can still be risky since
      //the database could be cached from the DWG, in which case the FingerprintGuid
      //may not be reflective of the DWG as it existed on disk at the time of this
      //function being called.  It would be better to pass a pnpDb in of a doc
      //that has been loaded from the same path, as the Drawing Explorer in the project
      //editor requires.  In most use cases for this function, however, this is unnecessary
      //such as in changes to the project XML as then a database shim could be implemented.
      public bool IsDrawingOutOfSync(string sDwgName, Database pnpDb)
      {
         Guid? GuidFromCache = null;
         Guid? GuidFromDwgFile = null;
         try
         {
            int nDrawingId = -1;

            if (null != pnpDb)
            {
               nDrawingId = DataLinksManager.GetDrawingId(pnpDb);
               if (-1 != nDrawingId)
               {
                  GuidFromCache = DataLinksManager.GetDwgSaveTimestampGuidFromCache(nDrawingId);
                  if (!GuidFromCache.HasValue)
                  {
                     return false;
                  }
                  GuidFromDwgFile = DataLinksManager.GetDwgSaveTimestampGuidFromDrawing(pnpDb);
                  if (!GuidFromDwgFile.HasValue)
                     return false;
                  else
                  {
                     return ((Guid)GuidFromCache).CompareTo(GuidFromDwgFile) != 0 ? true : false;
                  }
               }
            }
         }
         catch
         { }

         //fall through, get timestamp info the old way
         if (string.IsNullOrEmpty(sDwgName))
            return false;
         bool bWeInstantiatedDatabase = false;
         bool bIsDxf = sDwgName.ToLower().EndsWith(".dxf");

         List<PnPProjectDrawing> vPnpDrawings = this.GetPnPDrawingFiles();
         foreach (PnPProjectDrawing vPnpDrawing in vPnpDrawings)
         {
            if (
               (string.Compare(Path.GetFileName(vPnpDrawing.AbsoluteFileName), Path.GetFileName(sDwgName), true) == 0) &&
               (string.Compare(vPnpDrawing.ResolvedFilePath, sDwgName, true) == 0)
            )
            {
               string sGuidFromCache = GetDwgLastWriteTime(vPnpDrawing.DrawingGuid);
               if (!string.IsNullOrEmpty(sGuidFromCache))
               {
                  GuidFromCache = new Guid(sGuidFromCache);
               }
               else
                  return false;

               if (null == pnpDb)
               {
                  try
                   {
                     bWeInstantiatedDatabase = true;
                     pnpDb = new Database(false, true);
                     if (!bIsDxf)
                      pnpDb.ReadDwgFile(sDwgName, FileShare.Read, true, null);
                     else
                      pnpDb.DxfIn(sDwgName, null);
                   }
                   catch (Exception)
                   {
                     if (pnpDb != null)
                     {
                       pnpDb.Dispose();
                       return false;	// if file does not exist, or we are unable to read it, then it must have been newly created
                     }
                   }
               }

               GuidFromDwgFile = DataLinksManager.GetDwgSaveTimestampGuidFromDrawing(pnpDb);
               
               if (!GuidFromDwgFile.HasValue)
               {
                  if (bWeInstantiatedDatabase)
                     pnpDb.Dispose();
                  return false;
               }
               if (bWeInstantiatedDatabase)
                  pnpDb.Dispose();
               return ((Guid)GuidFromCache).CompareTo(GuidFromDwgFile) != 0 ? true : false;
            }
         }
         return false;
      }

      public string ComposeDwgName(PnPProjectDrawing pnpDwg)
      {
         return Path.GetFileNameWithoutExtension(pnpDwg.ResolvedFilePath);
      }
     
      internal ArrayList CollectRowsWithBlankTags(int dwgId)
      {
       
         ArrayList rows = new ArrayList();
          
         PnPDatabase db = DataLinksManager.GetPnPDatabase();
         List<KeyValuePair<string, string>> Classes = this.DataLinksManager.GetTagEnlistedColumns("PnPTagRegistry");

         foreach (KeyValuePair<string, string> enlistedtable in Classes)
         {
            try
            {
               string classname = enlistedtable.Key;
               string columnname = enlistedtable.Value;

               if (db.Tables.Contains(classname) == false)
                 continue;
               PnPTable table = db.Tables[classname];
               if (table == null)
                  continue;

               PnPRowIdArray array = DataLinksManager.SelectAcPpRowIds(dwgId, classname);
               string sClause = string.Format("{0}={1} or {0} is null", PnPDatabase.ToSQLIdentifier(enlistedtable.Value), PnPDatabase.ToSQLLiteral(String.Empty));

               PnPRow[] untaggedRows = table.Select(sClause, array, false);
               foreach (PnPRow row in untaggedRows)
               {
                  rows.Add(row.RowId);
               }
            }
            catch (System.SystemException)
            {
               // just continue with the next table if this one cannot be queried
            }
         }

         // Capture any PipeLines without a tag and include them
         {
            if (db.Tables.Contains("PipeLines"))
            {
               PnPTable pipelinestable = db.Tables["PipeLines"];
               try
               {
                  PnPRowIdArray array = DataLinksManager.SelectAcPpRowIds(dwgId, "PipeLines");
                  string sClause = string.Format("{0}={1} or {0} is null", PnPDatabase.ToSQLIdentifier("Tag"), PnPDatabase.ToSQLLiteral(String.Empty));
                  PnPRow[] untaggedRows = pipelinestable.Select(sClause, array, false);
                  foreach (PnPRow row in untaggedRows)
                  {
                 
                     rows.Add(row.RowId);
                  }
               }
               catch (System.SystemException)
               {
                  // just continue if pipeline table is not present 
               }
            }
         }

         return rows;
      }
      internal void RebuildBlankTags(int dwgId)
      {
         try
         {
            ArrayList rows = this.CollectRowsWithBlankTags(dwgId);
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            FormatToolsUtil ftools = new FormatToolsUtil();
            PnPCommonUtilsDbxMgd cmntool = new PnPCommonUtilsDbxMgd();

            Dictionary<string, string> CachedTagFormats = new Dictionary<string, string>();
            StringCollection propnames = new StringCollection();
            StringCollection propvalues = new StringCollection();
            propnames.Add("Tag");

            foreach (int wRowId in rows)
            {
               string classname = DataLinksManager.GetObjectClassname(wRowId);
               string tagfmt = null;
               if (CachedTagFormats.ContainsKey(classname))
               {
                  tagfmt = CachedTagFormats[classname];
               }
               else
               {
                  Project prj = this.OwnerPlantProject.ProjectParts[OwnerPlantProject.ProjectPartName(this)];
                  PnPTable wTable = db.Tables[classname];

                  if (wTable != null)
                  {
                     string tfname = wTable.GetTableAttributeValue("TagFormatName");
                     string AutoGenTag;
                     prj.GetTagFormat(tfname, out tagfmt, out AutoGenTag);
                     CachedTagFormats.Add(classname, tagfmt);
                  }
               }
               if (string.IsNullOrEmpty(tagfmt))
               {
                  continue; // we don't manage tags for this column
               }
               string tagvalue = ftools.RebuildTagValue(tagfmt, "", wRowId, DataLinksManager);

               int op_wdwgid = -1; //dummy value
               int op_wrowid = -1; //dummy value
               //the tag value is "?" at this point, so make sure that it is unique
               bool bResult = cmntool.isTagUnique(DataLinksManager, tagvalue,
                                                ref op_wdwgid, ref op_wrowid, wRowId);
               if (!bResult)
               {
                  tagvalue = tagvalue + "?";
               }
              
               propvalues.Clear();
               propvalues.Add(tagvalue);
               int tagbeingassigned = cmntool.setTagIsBeingAssigned(wRowId);
               try
               {
                  DataLinksManager.SetProperties(wRowId, propnames, propvalues);
               }
               catch (DLException)
               {
                  cmntool.setTagIsBeingAssigned(tagbeingassigned);
                  continue;
               }
               cmntool.setTagIsBeingAssigned(tagbeingassigned);
            }
         }
         catch (Exception)
         {
         }
      }

      //Adds a drawing file to a project file.
      //sFile is the absolute path to the drawing file
      public string AddPnPDrawingFile(string sFile, string sCategory, string sTitle, int index, ref bool FileAlreadyExists, ref bool IllegalXrefs)
      {
         bool bValidateXref = true;
         return AddPnPDrawingFile(sFile, sCategory, sTitle, index, bValidateXref, ref FileAlreadyExists, ref IllegalXrefs);
      }
      public string AddPnPDrawingFile(string sFile, string sCategory, string sTitle, int index, bool bValidateXref, 
                                      ref bool FileAlreadyExists, ref bool IllegalXrefs)
      {
         assertLatestXmlState();
         if (!Isloaded())
            return "";
         if (bValidateXref)
         {
            bool bTreatNonProjectFileAsValid = false;
            IllegalXrefs = !AllXrefsAreLegal(sFile, bTreatNonProjectFileAsValid);
            if (IllegalXrefs)
               return string.Empty;
         }

         string sFingerprintGuid = string.Empty;
         bool bContinue = false;
         this.FireDrawingBeginAdd(sFile);
         try
         {
            sFingerprintGuid = GetFingerprintGuid(sFile, sTitle, ref FileAlreadyExists);
            if (FileAlreadyExists || string.IsNullOrEmpty(sFingerprintGuid))
               return sFingerprintGuid;

            XmlElement root = DocumentElement;
            string sFolder = this.CreateFolder(sCategory);
            XmlNode rootnode = root.SelectSingleNode("PnPDrawingFiles");
            if (sFolder != "-1")
            {
               rootnode = rootnode.SelectSingleNode(String.Format("//Folder[@id='{0}']", sFolder));
               if (rootnode == null)
                  return string.Empty;
            }

            XmlNode f = this.CreateElement("File");
            PnPProjectUtils.SetXmlAttributeValue(this, f, "id", sFingerprintGuid);
            if (string.IsNullOrEmpty(sTitle))
               sTitle = Path.GetFileNameWithoutExtension(sFile);
            PnPProjectUtils.SetXmlAttributeValue(this, f, "Title", sTitle);

            string PnPProjectFolder = Path.GetDirectoryName(m_strProjectXML);
            FileHelper.SetPathInXmlnode(this, PnPProjectFolder, ref f, sFile);
            this.InsertChild(rootnode, f, index);
            bContinue = true;

            //by invoking the drawing add event, the user will be able to prompt the user for additional drawing
            //properties that appear in Drawings dialog box in the add drawings context menu, as well as attach
            //anything additional to the Xml drawing entry that is relevant to that drawing, as in the case of nested ishlib
            // drawings to a piping iso drawing.
            if (s_AddOrRemoveDwgEvent != null)
            {
                string partname = OwnerPlantProject.ProjectPartName(this);
                if (!string.IsNullOrEmpty(partname))
                    s_AddOrRemoveDwgEvent(this, new AddOrRemoveDrawingEventArgs(sFingerprintGuid, partname, true));
            }
            return sFingerprintGuid;
         }
         finally
         {
            this.FireDrawingEndAdd(sFile, bContinue);
         }
      }

      /// <summary>
      /// Determine if there are any nested xrefs illegal (contained nested
      /// projects).
      /// </summary>
      protected bool NestedXRefsAreLegal(Database db, string sProjType,bool bTreatNonProjectFileAsValid, ref bool bNonProject, ref bool bCrossPart, StringCollection xrefPath)
      {
         bool ret = true;

         using (Transaction trans = db.TransactionManager.StartTransaction())
         {
            BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            foreach (ObjectId id in bt)
            {
               BlockTableRecord btr = trans.GetObject(id, OpenMode.ForRead) as
                                                      BlockTableRecord;
               if (btr.IsFromExternalReference || btr.IsFromOverlayReference)
               {
                  string xname = Path.Combine(Path.GetDirectoryName(db.Filename), btr.PathName);
                  string sfullpath = Path.GetFullPath(xname);
                  if (string.IsNullOrEmpty(sfullpath) || !File.Exists(sfullpath) || xrefPath.Contains(sfullpath.ToLower()))
                  {
                     ret = true;
                     continue;
                  }
                  xrefPath.Add(sfullpath.ToLower());
                  bool bIsDxf = sfullpath != null && sfullpath.ToLower().EndsWith(".dxf");
                  // open nested project drawings and make sure they are the same
                  // project type
                  using (Database tx = new Database(false, true))
                  {
                     try
                     {
                        if (bIsDxf)
                           tx.DxfIn(sfullpath, null);
                        else
                           tx.ReadDwgFile(sfullpath, System.IO.FileShare.ReadWrite,
                                          true, null);
                     }
                     catch (Autodesk.AutoCAD.Runtime.Exception)
                     {
                        ret = true;
                        continue;
                     }
                     bool isNonProjectDwg = false;
                     string fingerprint = tx.FingerprintGuid;
                     int dwgId = DataLinksManager.GetDrawingId(fingerprint);
                     string sCurProjType = PnPProjectUtils.GetProjectPartTypeFromDrawingFile(tx);
                     if (string.IsNullOrEmpty(sCurProjType))
                     {
                        if (PnPProjectUtils.DoesDrawingHaveVersion(tx))
                        {
                           if (string.Compare(sProjType, "PnId", true) != 0)
                              bCrossPart = true;
                        }
                        else
                        {
                           isNonProjectDwg = true;
                        }
                     }
                     else if (string.Compare(sCurProjType, sProjType, true) != 0)
                     {
                        bCrossPart = true;
                     }

                     ret = (!bCrossPart);
                     if (bCrossPart)
                        break;
                     // we may not care if they are or are not project drawings
                     if (bTreatNonProjectFileAsValid)
                        bNonProject = false;
                     else if (string.Compare(sProjType, "Piping", true) == 0)
                        bNonProject = isNonProjectDwg || dwgId == -1;
                     else if (string.Compare(sProjType, "PnId", true) == 0)
                        bNonProject = false;
                     else
                        bNonProject = isNonProjectDwg && dwgId == -1;
                     ret = (!bNonProject);
                     if (bNonProject)
                        break;
                     ret = NestedXRefsAreLegal(tx, sProjType,
                                               bTreatNonProjectFileAsValid, ref bNonProject, ref bCrossPart, xrefPath);
                     if (!ret)
                        break;
                  }
               }
            }
         }
         return ret;
      }

      public virtual bool AllXrefsAreLegal(string sFile, bool bTreatNonProjectFileAsValid)
      {
         // do not use GetTmpFileCopy()
         // because we need to know the UNC path for nested xrefs
         bool ret = true;
         string sProjType = OwnerPlantProject.ProjectPartName(this);
            if (string.Compare(sProjType, "PnId", true) == 0)
            bTreatNonProjectFileAsValid = true;
         bool bIsDxf = sFile != null && sFile.ToLower().EndsWith(".dxf");
         using (Database tmpDb = new Database(false, true))
         {
           if (bIsDxf)
             tmpDb.DxfIn(sFile, null);
           else
             tmpDb.ReadDwgFile(sFile, System.IO.FileShare.ReadWrite, true, null);
           
           bool bNonProject = false;
            bool bCrossPart = false;
            StringCollection xrefPath = new StringCollection();
            xrefPath.Add(sFile.ToLower());
            ret = NestedXRefsAreLegal(tmpDb, sProjType, bTreatNonProjectFileAsValid, ref bNonProject, ref bCrossPart, xrefPath);
         }
         return ret;
      }

      protected void InsertChild(XmlNode parentnode, XmlNode newItem, int index)
      {
         //before create a cloned copy of parentnodes children
         //now clear the children of parentnode
         //and then put them back including the new item being
         //inserted
         XmlNodeList childlist = parentnode.Clone().ChildNodes;
         int nChildCount = childlist.Count;
         while (parentnode.HasChildNodes)
            parentnode.RemoveChild(parentnode.ChildNodes[0]);

         if (childlist.Count == 0)
         {
            parentnode.AppendChild(newItem);
            return;
         }

         int i = 0;
         bool bInserted = false;
         while (childlist.Count > 0)
         {
            XmlNode curitem = childlist[0];
            if (index == i && newItem != null)
            {
               parentnode.AppendChild(newItem);
               bInserted = true;
            }
            parentnode.AppendChild(curitem);
            i = i + 1;
         }
         if (newItem != null && !bInserted)
            parentnode.AppendChild(newItem);
      }

      public bool MoveProjectItem(string itemguid, string newparentguid, int index)
      {
            PnPProjectItem pnpitem = this.FindProjectItem(itemguid);
            if (pnpitem == null)
               return false;

          PnPProjectItem pnpparent = this.FindProjectItem(newparentguid);
            if (!string.IsNullOrEmpty(newparentguid) && pnpparent == null)
               return false;
            else if (pnpparent != null && pnpparent.ItemType != PnPProjectItemType.Folder)
               return false;

            XmlNode itemnode = pnpitem.Node;
            XmlNode newparentnode = null;
            if (pnpparent != null)
            {
               newparentnode = pnpparent.Node;
            }
            else
            {
               newparentnode = this.DocumentElement.SelectSingleNode("PnPDrawingFiles");
               if (newparentnode == null)
               {
                  newparentnode = this.CreateElement("PnPDrawingFiles");
                  this.DocumentElement.AppendChild(newparentnode);
               }
            }
            XmlNode duplicatenode = itemnode.Clone();
            itemnode.ParentNode.RemoveChild(itemnode);
            this.InsertChild(newparentnode, duplicatenode, index);
            return true;
       
      }
      //this method does not actualy changes the instance of PnPProjectDrawing object
      //passed in, it actually remove it from the Project from which it belongs to
      public bool RemovePnPDrawingFile(string drawinguid)
      {
         PnPProjectDrawing pnpdwg = GetDwgFile(drawinguid);
         if (pnpdwg == null)
         {
            return false;
         }

         int dwgid = DataLinksManager.GetDrawingId(drawinguid);
         Database dwg = null;
         try
         {
           dwg = DataLinksManager.GetDrawing(dwgid);
         }
         catch {}

         //by Invoking the drawing remove event, the caller would have a chance to clean up after the drawing
         if ( null != s_DrawingToBeRemovedEvent)
         {
            s_DrawingToBeRemovedEvent(this, new DrawingToBeRemovedEventArgs(dwgid, dwg));
          }

         //by invoking the drawing remove event, the user will be able to prompt the user for additional drawing
         //properties that appear in Drawings dialog box in the remove drawings context menu.
         if (s_AddOrRemoveDwgEvent != null)
         {
            string partname = OwnerPlantProject.ProjectPartName(this);
             if (!string.IsNullOrEmpty(partname))
                s_AddOrRemoveDwgEvent(this, new AddOrRemoveDrawingEventArgs(drawinguid, partname, false));
         }
         bool bExists = false;
         string PnPProjectFolder = System.IO.Path.GetDirectoryName(pnpdwg.OwnerProject.ProjectXmlFile);
         string filename = FileHelper.ResolveRelativeFileName(PnPProjectFolder, pnpdwg.Node, ref bExists);
         if (!PnPProjectUtils.RemoveDrawingFromDataLinksManager(this, drawinguid, filename))
            return false;

         XmlNode fnode = pnpdwg.Node;
         if (fnode != null)
            fnode.ParentNode.RemoveChild(fnode);
         return true;
      }
      public static event DrawingToBeRemovedEventHandler DrawingToBeRemovedEvent
      {
         add { s_DrawingToBeRemovedEvent+= value; }
         remove { s_DrawingToBeRemovedEvent -= value; }
      }
      private bool IsFingerPrintUnique(string sFingerprintGuid, string sFile, ref bool SameFileAlreadyExists)
      {
         SameFileAlreadyExists = false;
         XmlNode root = DocumentElement;
         XmlNode rootnode = root.SelectSingleNode("PnPDrawingFiles");
         if (rootnode == null)
            return true;
         XmlNode nodeFile = rootnode.SelectSingleNode("//File[s:equals(@id, \"" + sFingerprintGuid + "\")]", m_ctx);
         if (nodeFile == null)
            return true;
         string wFileName = nodeFile.Attributes.GetNamedItem("fileName").Value;
         if (string.Compare(Path.GetFileName(wFileName), Path.GetFileName(sFile), true) != 0)
            return false;
         string drwRelativeFile = nodeFile.Attributes.GetNamedItem("relativeFileName").Value;
         string PnPProjectFolder = Path.GetDirectoryName(m_strProjectXML);
         string relativeFile = string.Empty;
         try
         {
            relativeFile = FileHelper.RelativePathTo(PnPProjectFolder, sFile);
         }
         catch
         { }
         if (string.Compare(drwRelativeFile, relativeFile, true) == 0 && relativeFile != "")
         {
            SameFileAlreadyExists = true;
            return true;
         }

         if (string.Compare(wFileName, sFile, true) == 0)
         {
            SameFileAlreadyExists = true;
            return true;
         }

         string drwUncFile = nodeFile.Attributes.GetNamedItem("uncFileName").Value;
         if (!string.IsNullOrEmpty(drwUncFile) && string.Compare(drwUncFile, Autodesk.ZenlaTro.Common.ShareCollection.PathToUnc(sFile), true) == 0)
         {
            SameFileAlreadyExists = true;
            return true;
         }

         return false;
      }
      public virtual string GetFingerprintGuid(string sFile, string sTitle, ref bool bSameFileAlreadyExists)
      {
         return string.Empty;
      }

      #endregion
   }
}
#endif//ACAD
