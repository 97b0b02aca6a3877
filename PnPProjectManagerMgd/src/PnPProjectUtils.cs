using System;
using System.Xml;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.ProjectManager
{
    #region PnPProjectUtils
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]

    public class PnPProjectUtils
    {
        #region AutoCAD Methods

        [System.Runtime.InteropServices.DllImport("acad.exe",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            EntryPoint = "?acedPostCommand@@YAHPB_W@Z")]
        internal static extern int acedPostCommand(String strCommand);
        #endregion AutoCAD
        #region public static constants

        public static string PRJ_VERSION_0 = "0";
        public static string PRJ_VERSION_1 = "1";
        public static string PRJ_VERSION_2 = "2";
        public static string PRJ_VERSION_3 = "3";
        public static string PRJ_VERSION_4 = "4";
        /// <summary>
        /// Set this latest version number when the version of project schema or project resource format is updated
        /// do not update this constant, just update the contents of the project xml schema files.
        /// </summary>
        public static string PRJ_VERSION_CURRENT = PRJ_VERSION_4;
        public static string DWG_VERSION_0 = "0";
        public static string DWG_VERSION_1 = "1";
        public static string DWG_VERSION_2 = "2";
        public static string DWG_VERSION_3 = "3";
        public static string DWG_VERSION_4 = "4";
        public static string DWG_VERSION_CURRENT = DWG_VERSION_4;
        //Added for Drawing Version Control
        /// <summary>
        /// Dictionary Key used in Drawing to store History Entries
        /// </summary>
        public static string DWGHIST_UNASSIGNED = "<Unassigned>";
        #endregion

        #region GetProjectNameVersionString
        public static string GetProjectNameVersionString(string sPrjVersion)
        {
            if (string.Compare(sPrjVersion, PRJ_VERSION_0) == 0)
            {
                return "2007";
            }
            else if (string.Compare(sPrjVersion, PRJ_VERSION_1) == 0)
            {
                return "2008";
            }
            else if (string.Compare(sPrjVersion, PRJ_VERSION_2) == 0)
            {
                return "2009";
            }
            else if (string.Compare(sPrjVersion, PRJ_VERSION_3) == 0)
            {
                return "2010";
            }
            else if (string.Compare(sPrjVersion, PRJ_VERSION_4) == 0)
            {
                return "2011";
            }

            return string.Empty;
        }
        #endregion

        public static Project GetProjectPartForCurrentDocument()
        {
            Project prj = null;
            try
            {
                if (PlantApplication.CurrentProject != null)
                {
                    string sDrawingFileType = GetActiveDocumentType();
                    if (!string.IsNullOrEmpty(sDrawingFileType))
                    {
                        prj = PlantApplication.ProjectPart(sDrawingFileType);
                    }

                    if (prj == null)
                    {
                        prj = PlantApplication.ProjectPart("PnId");
                    }
                }
            }
            catch
            {
            }

            return prj;
        }

        #region Project Related APIs

        public static DwgProject DoesDocumentBelongToCurrentProject(Autodesk.AutoCAD.ApplicationServices.Document oDoc,
            out string sProjectPartName, out string sOtherProject)
        {
            sProjectPartName = string.Empty;
            sOtherProject = string.Empty;

            string sDwg = oDoc.Name;
            string sName = System.IO.Path.GetFileName(oDoc.Name);
            // Path.GetFileName returns the whole name unchanged only when the name has no
            // directory part, which is how a drawing that was never saved to disk shows up.
            if (string.Compare(sName, sDwg, true) == 0)
            {
                return DwgProject.eDwgNotSaved;
            }

            PlantProject currPrj = PlantApplication.CurrentProject;
            if (currPrj == null)
            {
                return DwgProject.eDwgNotInProject;
            }
            DwgProject result = DwgProject.eDwgNotInProject;

            // The document is locked for the whole search because both loops read from its
            // database and the hint dictionary.
            using (Autodesk.AutoCAD.ApplicationServices.DocumentLock dlock = oDoc.LockDocument())
            {
                // Note We have to compare file name and the FingerprintGuid
                foreach (Project prj in currPrj.ProjectParts)
                {
                    // Reset on every part so a status from an earlier part does not leak into the
                    // final result.
                    result = DwgProject.eDwgNotInProject;

                    if (prj != null)
                    {
                        // A Misc part keeps its entries as MiscItem nodes, so it is checked first
                        // with the Misc matcher before the general File matcher.
                        if (prj is MiscProject)
                        {
                            //To check whether the drwaing is available in MiscItem or not
                            if (DoesMiscProjectContainDrawing(prj.ProjectXmlFile, oDoc.Name) == DwgProject.eOk)
                            {
                                sProjectPartName = "Misc";
                                return DwgProject.eOk;
                            }
                        }

                        // eOk means the file and its fingerprint both match this part;
                        // eDwgGUIDMatch means the fingerprint is registered but under a different
                        // file name, and the search stops there.
                        if ((result = DoesProjectContainDrawing(prj.ProjectXmlFile, oDoc.Name,
                                oDoc.Database.FingerprintGuid)) == DwgProject.eOk)
                        {
                            sProjectPartName = prj.OwnerPlantProject.ProjectPartName(prj);
                            return DwgProject.eOk;
                        }
                        else if (result == DwgProject.eDwgGUIDMatch)
                        {
                            return DwgProject.eDwgGUIDMatch;
                        }
                    }
                }

                // Only reached when no part of the current project claims the drawing; the second
                // pass then looks at the project recorded in the drawing's own hint.
                foreach (Project prj in currPrj.ProjectParts)
                {
                    if (prj != null && DoesDrawingBelongToOtherProject(prj, oDoc.Name, oDoc.Database, out sOtherProject))
                    {
                        return DwgProject.eDwgInOtherProject;
                    }
                }
            }
            // A drawing that matches neither the current project nor the project named in its hint
            // is reported as not in the project.
            return DwgProject.eDwgNotInProject;
        }

        public static DwgProject DoesCurrentDwgBelongtoCurrentProject(out string sProjectPartName, out string sOtherProject)
        {
            sProjectPartName = string.Empty;
            sOtherProject = string.Empty;
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return DwgProject.eNoDocument;
            }
            return DoesDocumentBelongToCurrentProject(doc, out sProjectPartName, out sOtherProject);
        }


        #region Project Part XML Matching Routines - No COM Calls

        /// <summary>
        /// Checks whether the supplied project path's xml contains a pnpdrawingfiles section
        /// that contains the specified dwgPath.  It first checks to see whether the files
        /// guid is present ie. the file is registered with the project.  If it is not, it then
        /// checks the file name, and the checks the relative path, and finally the absolute filepath
        /// </summary>
        /// <param name="projPath">The xml filename of the project to search</param>
        /// <param name="dwgPath">The name of the drawing to search for</param>
        /// <param name="dwgGUID">The guid of the fingerprint</param>
        /// <returns> returns a status, DwgProject.eOk means drawing found and matches
        ///           dwggguidmatch - means guid process match the drawing does not. Drawing MUST be in same folder
        /// </returns>
        public static DwgProject DoesProjectContainDrawing(string projPath, string dwgPath, string dwgGUID)
        {
            // Any missing input counts as no match rather than an error, so callers can pass raw
            // document names without checking them.
            if (string.IsNullOrEmpty(projPath) ||
                string.IsNullOrEmpty(dwgPath) ||
                string.IsNullOrEmpty(dwgGUID))
            {
                return DwgProject.eDwgNoMatch;
            }

            //Note MISC projects does not have PnPDrawingFiles
            XmlDocument doc = new XmlDocument();
            // With no resolver the loader does not fetch external DTDs or entities named in the
            // project file.
            doc.XmlResolver = null;
            try
            {
                // An unreadable or malformed project file is treated as holding no drawings.
                doc.Load(projPath);
            }
            catch
            {
                return DwgProject.eDwgNoMatch;
            }

            //Note MISC projects does not have PnPDrawingFiles
            CustomContext ctx = new CustomContext((NameTable)doc.NameTable);
            // The "s" prefix binds to the custom XPath functions in CustomContext; the equals
            // calls below depend on this namespace name.
            ctx.AddNamespace("s", "Autodesk.ZenlaTro");

            // A project part without a PnPDrawingFiles section cannot hold drawings.
            XmlNode dvels = doc.DocumentElement.SelectSingleNode("PnPDrawingFiles");
            if (dvels == null)
            {
                return DwgProject.eDwgNoMatch;
            }

            // The fingerprint is spliced straight into the XPath, so a value containing a double
            // quote would break the expression.
            XmlNode file = dvels.SelectSingleNode(
                "//File[s:equals(@id, \"" + dwgGUID + "\")]", ctx);

            // The fingerprint lookup is tried first; the file name lookup in the else branch is
            // only used when no entry has this fingerprint.
            bool foundbyguid = (file != null);
            if (foundbyguid)
            {
                string fn = file.Attributes.GetNamedItem("fileName").Value;
                // The same fingerprint under a different file name means a copy of a registered
                // drawing. This is reported as eDwgGUIDMatch rather than a match.
                if (string.Compare(System.IO.Path.GetFileName(fn), System.IO.Path.GetFileName(dwgPath), true) != 0)
                {
                    return DwgProject.eDwgGUIDMatch;
                }

                // the right drawing - carry on

                //RelativeFileName
                string relfn = file.Attributes.GetNamedItem("relativeFileName").Value;
                //absolute path name for project
                string prjTest = System.IO.Path.GetDirectoryName(projPath);
                // the relative path name for the drawing file
                string relTest = "";

                try
                {
                    // RelativePathTo can throw, for example when the paths are on different
                    // drives; relTest then stays empty and the relative check is skipped.
                    relTest = FileHelper.RelativePathTo(prjTest, dwgPath);
                }
                catch
                {

                }

                // The relTest check stops an empty stored relative name from matching a path that
                // failed to resolve.
                if (string.Compare(relfn, relTest, true) == 0 && relTest != "")
                {
                    return DwgProject.eOk;
                }

                //fileName
                if (string.Compare(fn, dwgPath, true) == 0)
                {
                    return DwgProject.eOk;
                }

                // A UNC form lets a drawing opened through a mapped drive match an entry saved
                // with a network path, or the other way round.
                string uncPath = file.Attributes.GetNamedItem("uncFileName").Value;

                if (!string.IsNullOrEmpty(uncPath) &&
                    string.Compare(uncPath, Common.ShareCollection.PathToUnc(dwgPath), true) == 0)
                {
                    return DwgProject.eOk;
                }

            }
            else
            {
                // The path goes into the XPath unescaped, the same as the fingerprint above.
                XmlNode xfile = dvels.SelectSingleNode("//File[s:equals(@fileName, \"" + dwgPath + "\")]", ctx);
                if (xfile != null)
                {
                    //FileName
                    string fn = xfile.Attributes.GetNamedItem("fileName").Value;

                    //RelativeFileName
                    string relfn = xfile.Attributes.GetNamedItem("relativeFileName").Value;
                    //absolute path name for project
                    string prjTest = System.IO.Path.GetDirectoryName(projPath);
                    // the relative path name for the drawing file
                    string relTest = "";
                    try
                    {
                        relTest = FileHelper.RelativePathTo(prjTest, dwgPath);
                    }
                    catch
                    {

                    }

                    // Relative names only count when they resolve, so two drawings with the same
                    // name in different folders stay distinct.
                    if (string.Compare(relfn, relTest, true) == 0 && relTest != "")
                    {
                        return DwgProject.eOk;
                    }
                    //Note
                    //We do not check relative FileName alone - due to some customers doing this deliberately
                    //to save two files with same name in the same project - however we do for absolute file names

                    //fileName
                    if (string.Compare(fn, dwgPath, true) == 0)
                    {
                        return DwgProject.eOk;
                    }

                    string uncPath = xfile.Attributes.GetNamedItem("uncFileName").Value;
                    if (!string.IsNullOrEmpty(uncPath) &&
                        string.Compare(uncPath, Common.ShareCollection.PathToUnc(dwgPath), true) == 0)
                    {
                        return DwgProject.eOk;
                    }

                }
            }
            // Reaching here with a fingerprint hit means the name matched but no path form did, so
            // the caller still hears about the fingerprint match.
            return foundbyguid ? DwgProject.eDwgGUIDMatch : DwgProject.eDwgNoMatch;
        }


        /// <summary>
        /// Same path matching as DoesProjectContainDrawing but on MiscItem nodes and with no
        /// fingerprint check, since Misc items are not tracked by fingerprint here.
        /// </summary>
        public static DwgProject DoesMiscProjectContainDrawing(string projPath, string dwgPath)
        {
            if (string.IsNullOrEmpty(projPath) ||
                string.IsNullOrEmpty(dwgPath))
            {
                return DwgProject.eDwgNoMatch;
            }

            //Note MISC projects does not have PnPDrawingFiles
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(projPath);
            }
            catch
            {
                return DwgProject.eDwgNoMatch;
            }

            //Note MISC projects does not have PnPDrawingFiles
            XmlNode dvels = doc.DocumentElement.SelectSingleNode("PnPDrawingFiles");
            if (dvels == null)
            {
                return DwgProject.eDwgNoMatch;
            }

            CustomContext ctx = new CustomContext((NameTable)doc.NameTable);
            ctx.AddNamespace("s", "Autodesk.ZenlaTro");

            // The drawing path is spliced into the XPath unescaped.
            XmlNode xfile = dvels.SelectSingleNode(
                "//MiscItem[s:equals(@fileName, \"" + dwgPath + "\")]", ctx);

            if (xfile != null)
            {

                //FileName
                string fn = xfile.Attributes.GetNamedItem("fileName").Value;

                //RelativeFileName
                string relfn = xfile.Attributes.GetNamedItem("relativeFileName").Value;
                //absolute path name for project
                string prjTest = System.IO.Path.GetDirectoryName(projPath);
                // the relative path name for the drawing file
                string relTest = "";
                try
                {
                    relTest = FileHelper.RelativePathTo(prjTest, dwgPath);
                }
                catch
                {

                }

                if (string.Compare(relfn, relTest, true) == 0 && relTest != "")
                {
                    return DwgProject.eOk;
                }
                //Note
                //We do not check relative FileName alone - due to some customers doing this deliberately
                //to save two files with same name in the same project - however we do for absolute file names

                //fileName
                if (string.Compare(fn, dwgPath, true) == 0)
                {
                    return DwgProject.eOk;
                }

                string uncPath = xfile.Attributes.GetNamedItem("uncFileName").Value;

                if (!string.IsNullOrEmpty(uncPath)
                    && string.Compare(uncPath, Common.ShareCollection.PathToUnc(dwgPath), true) == 0)
                {
                    return DwgProject.eOk;
                }

            }
            // Misc matching never reports eDwgGUIDMatch; it is either a match or no match.
            return DwgProject.eDwgNoMatch;
        }
        #endregion Project Part XML Matching Routines - No COM Calls
        #endregion

        #region Drawing related APIs

        /// <summary>
        /// Determines the drawing type from the drawing file path. This mainly used for Open dwg
        /// event & Save(AS) dwg Event
        /// </summary>
        /// <param name="dwgPath"></param>
        /// <returns></returns>
        public static string GetProjectPartTypeFromDrawingFile(string dwgPath)
        {
            string fileType = string.Empty;

            if (string.IsNullOrEmpty(dwgPath))
                return fileType;

            bool isOpen = false;
            // isOpen tells whether the database belongs to an open document; only a database
            // loaded here from disk may be disposed by this method.
            Autodesk.AutoCAD.DatabaseServices.Database dwg = GetDatabase(dwgPath, out isOpen);

            fileType = GetProjectPartTypeFromDrawingFile(dwg);

            // Never dispose a database owned by an open document, since that document still uses
            // it.
            if (!isOpen && dwg != null)
                dwg.Dispose();

            return fileType;
        }


        // When trying to open a Ortho Select temp file in MPAC you
        //          see a dialog warning that you should not edit this file. This doesn't happen in P&ID
        /// <summary>
        /// Verifies if the document is the ortho temp file.
        /// </summary>
        /// <returns>True - if the temporary dwg is Ortho temp file or 
        /// else it returns False</returns>
        public static bool DoesCurrentDwgIsTempOrthoDwg()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null || string.IsNullOrEmpty(doc.Name))
                return false;
            Project prj = PlantApplication.ProjectPart("Ortho");
            if (prj == null)
                return false;
            string sTempdir = prj.ProjectDwgDirectory;
            // A fixed file name inside the Ortho part's drawing folder marks the temporary
            // selection drawing.
            string sOrthoTempFile = sTempdir + "\\Orthographic View Selection.dwg";
            if (string.Compare(doc.Name, sOrthoTempFile, true) == 0)
                return true;
            return false;
        }

        public static string GetProjectPartTypeFromDrawingFile(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            string fileType = string.Empty;
            if (db == null) return fileType;
            // The hint is read inside a transaction that is never committed, so it is dropped on
            // dispose and the drawing is not changed.
            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
            {
                PnPDrawingHintInfo hint = new PnPDrawingHintInfo(trans, db);
                fileType = hint.FileType;
            }
            return fileType;
        }

        /// <summary>
        /// Determines whether the drawing has project version number set up
        /// </summary>
        /// <param name="dwgPath"></param>
        /// <returns></returns>
        public static bool DoesDrawingHaveVersion(string dwgPath)
        {
            bool result = false;
            bool isOpen = false;
            Autodesk.AutoCAD.DatabaseServices.Database dwg = GetDatabase(dwgPath, out isOpen);
            if (dwg == null)
                return false;
            result = DoesDrawingHaveVersion(dwg);
            // Only a database loaded from disk is disposed; an open document's database stays
            // alive.
            if (!isOpen)
                dwg.Dispose();
            return result;
        }
        public static bool DoesDrawingHaveVersion(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            bool result = false;
            if (db == null)
                return false;
            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
            {
                PnPDrawingHintInfo hint = new PnPDrawingHintInfo(trans, db);
                if (!string.IsNullOrEmpty(hint.Version))
                    result = true;
            }
            return result;
        }

        public static bool DoesDrawingBelongToOtherProject(Project prj, string dwgPath, out string sProject)
        {
            sProject = "";
            if (string.IsNullOrEmpty(dwgPath))
                return false;
            bool isOpen = false;
            Autodesk.AutoCAD.DatabaseServices.Database dwg = GetDatabase(dwgPath, out isOpen);
            bool result = DoesDrawingBelongToOtherProject(prj, dwgPath, dwg, out sProject);
            if (!isOpen && dwg != null)
                dwg.Dispose();

            return result;
        }

        public static bool DoesDrawingBelongToOtherProject(Project prj, string dwgPath, Autodesk.AutoCAD.DatabaseServices.Database db, out string sProject)
        {
            sProject = string.Empty;
            if (string.IsNullOrEmpty(dwgPath) || db == null || prj == null)
            {
                return false;
            }

            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
            {
                PnPDrawingHintInfo hint = new PnPDrawingHintInfo(trans, db);
                string plantPrjPath = hint.PlantProjectXML;
                string prjPath = hint.ProjectXML;
                // The hint's project file path is compared case-insensitively; if it equals this
                // part's file, this part owns the drawing and it is not "other".
                if (string.Compare(prjPath, prj.ProjectXmlFile, true) != 0 /*Current Prj does not own it.*/ )
                {
                    // Prefer the plant project path from the hint for the name shown to the user,
                    // and fall back to the part's own path.
                    if (!string.IsNullOrEmpty(plantPrjPath))
                    {
                        sProject = plantPrjPath;
                    }
                    else
                    {
                        sProject = prjPath;
                    }
                    // The drawing only counts as belonging elsewhere if that other project's file
                    // really lists it by path and fingerprint; a stale hint alone is not enough.
                    return (DoesProjectContainDrawing(prjPath, dwgPath, db.FingerprintGuid) == DwgProject.eOk);
                }
                return false;
            }
        }


        public static string GetDwgTitleFromProjectDataBase(Project prj, string sDwgName)
        {
            string sTitle = string.Empty;
            bool isopen = false;
            if (prj == null || prj.DataLinksManager == null)
                return sTitle;

            try
            {
                //BlobBased
                Autodesk.AutoCAD.DatabaseServices.Database db = GetDatabase(sDwgName, out isopen);
                using (PnPDatabase prjlinkdb =
                           prj.DataLinksManager.GetCacheBlobDatabase(db))
                {
                    // The database is disposed right after the cache blob is read from it, before
                    // the tables are scanned.
                    if (!isopen && null != db)
                        db.Dispose();
                    if (prjlinkdb != null &&
                        prjlinkdb.Tables.Contains("PnPDrawings") &&
                        prjlinkdb.Tables.Contains("PnPDataLinks"))
                    {
                        PnPTable dvTable = prjlinkdb.Tables["PnPDrawings"];
                        PnPRow[] drows = dvTable.Select();
                        // When there are several drawing rows, the last non-null Title wins.
                        for (int drow = 0; drows != null && drow < drows.Length; drow++)
                        {
                            PnPRow r = drows[drow];
                            if (!(r.IsNull("Title")))
                                sTitle = (string)r["Title"];
                        }
                    }

                }
            }
            catch (System.Exception)
            {
                // Any failure while reading the cache gives an empty title, the same as a drawing
                // with no title.
                return string.Empty;
            }
            return sTitle;
        }


        public static bool DoesDwgTitleExistInProject(Project prj, string sDwgTitle, out string sFileName)
        {
            bool found = false;
            sFileName = string.Empty;
            if (prj == null ||
                string.IsNullOrEmpty(sDwgTitle))
            {
                return false;
            }

            XmlDocument prjdoc = prj.ProjectXmlDocument;

            if (prjdoc == null)
            {
                return false;
            }

            try
            {
                XmlNodeList fc = prjdoc.DocumentElement.SelectNodes("/Project/PnPDrawingFiles/File");
                if (fc != null)
                {
                    foreach (XmlNode n in fc)
                    {
                        XmlAttribute title = n.Attributes.GetNamedItem("Title") as XmlAttribute;
                        XmlAttribute fileName = n.Attributes.GetNamedItem("fileName") as XmlAttribute;
                        XmlAttribute guid = n.Attributes.GetNamedItem("id") as XmlAttribute;

                        if (fileName != null)
                        {
                            // The match is on the file name without extension, not on the stored
                            // Title attribute, and ignores case; the first match wins.
                            string currTitle = System.IO.Path.GetFileNameWithoutExtension(fileName.Value);
                            if (string.Compare(sDwgTitle, currTitle, true) == 0)
                            {
                                if (fileName != null)
                                    sFileName = fileName.Value;
                                found = true;
                                break;
                            }
                        }
                    }

                }
            }
            catch
            {
                found = false;
            }

            return found;
        }


        /// <summary>
        /// Strictly not API, but Internal to PPUI API
        /// Reload/Initialise the datalinks, database and cache dictionary
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static bool FullLoadContent(Project p)
        {
            return p.Reload();
        }

        /// <summary>
        /// Strictly Not API
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static bool InitialiseProjectContent(Project p)
        {
            return p.InitializeNewContent(p.ProjectXmlFile);
        }

        /// <summary>
        /// The default sharing is Read, so other readers are allowed but writers are blocked while
        /// the file is loaded.
        /// </summary>
        public static Autodesk.AutoCAD.DatabaseServices.Database GetDatabase(string dwgPath, out bool isOpen)
        {
            return GetDatabase(dwgPath,
                System.IO.FileShare.Read,
                out isOpen);
        }


        public static Autodesk.AutoCAD.DatabaseServices.Database GetDatabase(
            string dwgPath,
            System.IO.FileShare fileShare,
            out bool isOpen)
        {
            isOpen = false;
            Autodesk.AutoCAD.DatabaseServices.Database db = null;
            if (string.IsNullOrEmpty(dwgPath))
                return db;

            // An already open document is reused so its unsaved state is seen and the file is not
            // opened twice.
            foreach (Autodesk.AutoCAD.ApplicationServices.Document doc
                in Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager)
            {
                if (string.Compare(doc.Name, dwgPath, true) == 0)
                {
                    try
                    {
                        db = doc.Database;
                    }
                    catch
                    {
                        db = null;
                        return db;
                    }
                    isOpen = true;
                    return db;
                }
            }

            // DXF files need DxfIn; ReadDwgFile only reads DWG.
            bool isDxf = dwgPath.ToLower().EndsWith(".dxf");

            //Not found in document manager
            db = new Autodesk.AutoCAD.DatabaseServices.Database(false, true);
            try
            {
                if (isDxf)
                {
                    db.DxfIn(dwgPath, null);
                }
                else
                {
                    db.ReadDwgFile(dwgPath, fileShare, true, null);
                }
            }
            catch
            {
                // Any read failure gives null, so callers see "cannot read" and "no such file" the
                // same way.
                db = null;
            }
            return db;
        }



        /// <summary>
        /// 
        /// checks if the drawing is read only
        /// checks if the drawing is lockded by another process/session
        /// mostly used for non P&ID files - needs a physical file on the disk
        /// </summary>
        /// <param name="sFile">Full physical file path of the drawing. Can not be null or empty </param>
        /// <param name="doc">When the drawing is open for writing in this session, doc contains the document, it is null otherwise</param>
        /// <returns>true if readonly, false otherwise</returns>
        public static bool IsDrawingReadOnly(string sFile, out Autodesk.AutoCAD.ApplicationServices.Document doc)
        {
            doc = null;
            bool locked = false;

            try
            {
                // Trying to open for read and write is the test for a lock; the stream is closed
                // at once and nothing is written.
                using (System.IO.FileStream stream = new System.IO.FileStream(sFile,
                    System.IO.FileMode.Open,
                    System.IO.FileAccess.ReadWrite,
                    System.IO.FileShare.ReadWrite))
                {
                    locked = false;
                }
            }
            catch
            {
                locked = true;
            }

            // Test to see whether the selected drawing file is locked.
            // if it is not locked then it can be written
            if (!locked)
            {
                return false;
            }

            // A locked file may be open for writing in this session
            foreach (Autodesk.AutoCAD.ApplicationServices.Document d in Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager)
            {
                // A file locked by this session's own writable document can still be written
                // through that document, so it is reported as not read-only and the document is
                // handed back.
                if (string.Compare(d.Name, sFile, true) == 0 && !d.IsReadOnly)
                {
                    doc = d;
                    return false;
                }
            }
            // Locked by another process, or open read-only in this session.
            return true;
        }

        /// <summary>
        /// Opens the database - if it is already open then that is used
        /// ok to call on non-drawing files - will fail.
        /// </summary>
        /// <param name="dwgPath">Path to drawing - may be XML file</param>
        /// <returns>pp version id string</returns>
        public static string GetDwgVersion(string dwgPath)
        {
            bool isOpen = false;
            Autodesk.AutoCAD.DatabaseServices.Database db = GetDatabase(dwgPath, out isOpen);
            // Null, as opposed to empty, means the file could not be loaded at all.
            if (db == null)
                return null;

            string dwgVersion = string.Empty;
            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
            {
                PnPDrawingHintInfo pHint = new PnPDrawingHintInfo(trans, db);
                dwgVersion = pHint.Version;
                //All Under PnPPlant drawings does not have PlantProject Version
                // so these will be treated as latest
                // So shouldn't call MigratePnIdDrawings - looks like it is causing dwg corruption
                // in the under plant environment
                // because site project saves plant dwg xrefs
                if (string.IsNullOrEmpty(dwgVersion))
                    dwgVersion = DWG_VERSION_CURRENT;
            }
            if (!isOpen)
                db.Dispose();

            return dwgVersion;
        }

        public static bool IsDwgVersionRequireMigration(string version)
        {
            if (string.IsNullOrEmpty(version))
                return false;

            // This is an ordinal string comparison, so it only orders versions correctly while
            // they stay single digits, for example "3" against "4"; "10" would sort before "4".
            return string.Compare(version, DWG_VERSION_CURRENT) < 0;
        }

        public static bool IsDwgVersionNewerThanCurrent(string version)
        {
            // An empty string passes this check and compares as lower than current, so it is not
            // reported as newer.
            if (null == version)
                return false;

            return string.Compare(version, DWG_VERSION_CURRENT) > 0;
        }

        /// <summary>
        /// Returns the release name for a drawing version number.
        /// </summary>
        /// <param name="sDwgVersion"></param>
        /// <returns></returns>
        public static string GetDrawingVersionString(string sDwgVersion)
        {
            if (string.Compare(sDwgVersion, DWG_VERSION_0) == 0)
            {
                return "2007";
            }
            else if (string.Compare(sDwgVersion, DWG_VERSION_1) == 0)
            {
                return "2008";
            }
            else if (string.Compare(sDwgVersion, DWG_VERSION_2) == 0)
            {
                return "2009";
            }
            else if (string.Compare(sDwgVersion, DWG_VERSION_3) == 0)
            {
                return "2010";
            }
            else if (string.Compare(sDwgVersion, DWG_VERSION_4) == 0)
            {
                return "2011";
            }
            return string.Empty;
        }

        /// <summary>
        /// This is used for Drawings Moved to different ownership or different location. When drawings are 
        /// moved due to this reasons the PPHint is updated accordingly.
        /// </summary>
        /// <param name="prj"></param>
        /// <param name="pdwg"></param>
        /// <returns></returns>
        public static bool UpdatePPHint(Project prj, PnPProjectDrawing pdwg)
        {


            Autodesk.AutoCAD.ApplicationServices.DocumentCollection docColl = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
            string sDwg = string.Empty;

            // Without a drawing fingerprint there is no hint to write.
            if (string.IsNullOrEmpty(pdwg.DrawingGuid))
                return false;
            sDwg = pdwg.ResolvedFilePath;

            if (string.IsNullOrEmpty(sDwg))
                return false;

            Autodesk.AutoCAD.ApplicationServices.Document doc = null;

            // IsDrawingReadOnly also hands back the document when this session has the file open
            // for writing, and that picks the branch below.
            if (IsDrawingReadOnly(sDwg, out doc))
            {
                return false;
            }

            bool dOpen = false;
            if (doc != null)
            {
                dOpen = true;
            }
            bool commit = false;
            string sPrj = string.Empty;
            string sProjectPartName = prj.OwnerPlantProject.ProjectPartName(prj);
            sPrj = sProjectPartName;
            if (!dOpen)
            {
                // A closed drawing is loaded privately, stamped with the hint and saved back to
                // the same path.
                using (Autodesk.AutoCAD.DatabaseServices.Database db = new Autodesk.AutoCAD.DatabaseServices.Database(false, true))
                {
                    try
                    {
                        // ReadWrite sharing is needed because SaveAs writes back over the file it
                        // was read from.
                        db.ReadDwgFile(sDwg, System.IO.FileShare.ReadWrite, true, null);
                        Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;
                        using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
                        {
                            commit = prj.WriteHintToDictionary(trans, db,
                                 pdwg.DrawingGuid,
                                 pdwg.AbsoluteFileName,
                                 sPrj);
                            if (commit)
                            {
                                trans.Commit();
                                // Keeps the existing preview image, since no view is drawn to make
                                // a new one.
                                db.RetainOriginalThumbnailBitmap = true;
                                db.SaveAs(sDwg, Autodesk.AutoCAD.DatabaseServices.DwgVersion.Current);
                            }
                        }

                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        // Errors are reported only when there is an active document whose editor
                        // can show them.
                        if (Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Count > 0)
                        {
                            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
                            if (ex.ErrorStatus == Autodesk.AutoCAD.Runtime.ErrorStatus.FileNotFound)
                            {
                                ed.WriteMessage(LocalResources.IDS_ERR_FILE_NOT_FOUND, sDwg);
                            }
                            else
                            {
                                ed.WriteMessage(ex.ToString());
                            }
                        }
                    }
                }
            }
            else
            {
                Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
                // Changes to an open document's database need a document lock.
                using (Autodesk.AutoCAD.ApplicationServices.DocumentLock doclock = doc.LockDocument())
                {
                    using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        commit = prj.WriteHintToDictionary(trans, db,
                             pdwg.DrawingGuid,
                             pdwg.AbsoluteFileName,
                             sPrj);
                        if (commit)
                        {
                            trans.Commit();
                            //Note: At this point, it is not clear this API is used anywhere, but still
                            //pervious uncompiled code never supported this outside mdi active - wont support now
                            doc.SendStringToExecute("_.qsave\n", true, false, false);
                        }
                    }
                }
            }
            // The result is true even when the hint was not written or saving failed; only the
            // early returns give false.
            return true;
        }
        #endregion

        #region typecaster
        /// <summary>
        /// Returns the project part type of the active document.
        /// </summary>
        /// <returns></returns>
        public static string GetActiveDocumentType()
        {
            Autodesk.AutoCAD.ApplicationServices.Document currDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            return GetDocumentProjectPartType(currDoc);
        }
        public static string GetDocumentProjectPartType(Autodesk.AutoCAD.ApplicationServices.Document doc)
        {
            if (doc == null)
            {
                return string.Empty;
            }

            string sDrawingFileType = string.Empty;

            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
            {
                PnPDrawingHintInfo hint = new PnPDrawingHintInfo(trans, db);
                sDrawingFileType = hint.FileType;
            }

            // Misc drawings carry no file type in their hint, so the Misc part's own list is
            // checked instead.
            if (string.IsNullOrEmpty(sDrawingFileType))
            {
                Project miscPrjPart = PlantApplication.ProjectPart("Misc");
                if (miscPrjPart != null &&
                    DoesMiscProjectContainDrawing(miscPrjPart.ProjectXmlFile, doc.Name) == DwgProject.eOk)
                {
                    sDrawingFileType = "Misc";
                }
            }
            return sDrawingFileType;
        }
        #endregion typecaster


        #region XMLFragmentCachingMethods

        internal static T XmlNodeToEnumerableObject<T>(XmlElement elem)
            where T : class, System.Collections.IEnumerable
        {
            if (elem == null ||
                string.IsNullOrEmpty(elem.Name))
            {
                return default(T);
            }

            T result = default(T);
            System.IO.MemoryStream stream = null;

            try
            {
                // By default use UTF8 Encoding
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;

                // find XML declaration from OwnerDoc
                System.Xml.XmlDeclaration xd = null;
                if (elem.OwnerDocument != null)
                {
                    // Only a declaration that is the very first child of the document is found;
                    // otherwise UTF8 is used.
                    xd = elem.OwnerDocument.FirstChild as System.Xml.XmlDeclaration;
                }

                if (xd != null)
                {
                    try
                    {
                        // if found use encoding from Xml Declaration first.
                        encoding = System.Text.Encoding.GetEncoding(xd.Encoding);
                    }
                    catch { }
                }

                stream = new System.IO.MemoryStream();
                XmlTextWriter writer = new XmlTextWriter(stream, encoding);
                elem.WriteTo(writer);
                writer.Flush();

                stream.Position = 0;

                // The root name is taken from the element so the serializer accepts any element
                // name, not only one fixed by T.
                System.Xml.Serialization.XmlRootAttribute root = new System.Xml.Serialization.XmlRootAttribute(elem.Name);
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T), root);

                // Any failure to deserialize gives null, the same as a missing element.
                result = serializer.Deserialize(stream) as T;
                stream.Close();
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }

            return result;
        }

        internal static XmlElement EnumerableObjectToXmlElement(System.Collections.IEnumerable enumObject, string elemName)
        {
            XmlElement retElem = null;

            if (enumObject == null)
            {
                return retElem;
            }

            System.IO.MemoryStream stream = null;

            try
            {
                System.Xml.Serialization.XmlRootAttribute root = new System.Xml.Serialization.XmlRootAttribute(elemName);

                stream = new System.IO.MemoryStream();
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(
                    enumObject.GetType(), root);
                serializer.Serialize(stream, enumObject);
                stream.Position = 0;

                XmlDocument doc = new XmlDocument();
                doc.Load(stream);

                retElem = doc.DocumentElement;
                if (retElem != null)
                {
                    // Drops the xmlns attributes the serializer adds, so the element matches the
                    // others in the project file.
                    retElem.RemoveAllAttributes();
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return retElem;
        }
        #endregion

        #region XMLFunctions
        public static string GetXmlAttributeValue(XmlNode node, string attname)
        {
            if (node == null)
            {
                return string.Empty;
            }
            // Attributes is null on nodes that are not elements, which would throw here.
            XmlAttribute att = node.Attributes[attname];
            if (att == null)
            {
                return string.Empty;
            }
            return att.Value;
        }

        internal static void SetXmlAttributeValue(XmlDocument doc, XmlNode node, string name, Object ovalue)
        {
            // Null or empty values leave any existing attribute as it is; they are not cleared.
            if (ovalue == null)
            {
                return;
            }
            string value = ovalue.ToString();
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            XmlNode attnode = node.Attributes.GetNamedItem(name);
            if (null != attnode)
            {
                attnode.Value = value;
            }
            else
            {
                XmlAttribute att = doc.CreateAttribute(name);
                att.Value = value;
                node.Attributes.Append(att);
            }

        }
        #endregion

        #region Schema APIs

        /// <summary>
        /// Api to allow the re-import of the data from .DCF or .XSD files into the current project.
        /// The current project is taken from the PlantApplication.CurrentProject variable.
        /// </summary>
        /// <param name="schemaPath">The full path for the .DCF or .XSD file to import</param>
        /// <param name="db">The database object for the .DCF or .XSD file to import</param>
        /// <returns>True if succeeded, else false</returns>
        public static bool ReloadClassSchema(string schemaPath, Autodesk.ZenlaTro.DataObjects.PnPDatabase db)
        {
            bool result = false;
            string sExt = System.IO.Path.GetExtension(schemaPath);
            if (string.IsNullOrEmpty(sExt))
            {
                return false;
            }
            try
            {
                // The extension is compared without regard to case; .xsd is converted straight
                // into the given database.
                if (string.Compare(".xsd", sExt, true) == 0)
                {
                    //In Memory only no XML on Disk
                    result = Autodesk.ZenlaTro.SchemaConverter.PnIdSchemaConverter.CreateCacheSchema(schemaPath,
                        string.Empty, db, false);
                }
                else if (string.Compare(".dcfx", sExt, true) == 0)
                {
                    Autodesk.ZenlaTro.DataObjects.PnPDatabase dbtemp = Project.GetPnPDatabaseFromDcfx(schemaPath);
                    // Only tables derived from PnPBase are merged in; a .dcfx without that table
                    // has no effect and gives false.
                    if (dbtemp != null && dbtemp.Tables.Contains(Autodesk.ZenlaTro.DataObjects.PnPDatabase.PnPBase))
                    {
                        PnPTable pnpbasetab = dbtemp.Tables[Autodesk.ZenlaTro.DataObjects.PnPDatabase.PnPBase];
                        if (pnpbasetab != null)
                        {
                            Project.AddDerivedTables(db, dbtemp, pnpbasetab);
                            result = true;
                        }
                        // The temporary database is only closed when it holds PnPBase; if it has
                        // no such table it is not closed here.
                        dbtemp.Close();
                    }
                }
            }
            catch (System.Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Api to allow the export of the class schema into a .DCF file.
        /// </summary>
        /// <param name="filePath">The path for the new .DCF file</param>
        /// <param name="db">The database whose schema is written out</param>
        /// <returns>True if successful, Otherwise false</returns>
        public static bool SaveClassSchema(string filePath, Autodesk.ZenlaTro.DataObjects.PnPDatabase db)
        {
            bool result = false;

            try
            {
                Project.CreateDcfx(filePath, db, true);
                result = true;
            }
            catch (System.Exception)
            {
                result = false;
            }
            return result;
        }

        #endregion Schema APIs

        /// <summary>
        /// Remove the drawing from the project.
        /// THIS DOES NOT ASK FOR CONFIRMATION
        /// </summary>
        /// <param name="dwgPath">The path of the drawing to remove e.g. C:\proj\prj\test.dwg </param>
        /// <returns>True if succeeded, else false</returns>
        public static bool RemoveDrawing(string dwgPath)
        {
            bool found = false;
            // The project part is the one for the active document's type, not the type of the
            // drawing being removed.
            string currTypeStr = GetActiveDocumentType();
            Project prj = PlantApplication.ProjectPart(currTypeStr);
            if (prj == null || !prj.Isloaded())
                return false;

            //Guid
            bool isOpen = false;
            Autodesk.AutoCAD.DatabaseServices.Database dwg = GetDatabase(dwgPath, out isOpen);
            // Without a readable drawing and its fingerprint nothing is removed, even if the
            // project lists the path.
            if (dwg != null && !string.IsNullOrEmpty(dwg.FingerprintGuid))
            {
                string sGuid = dwg.FingerprintGuid;
                if (!isOpen)
                    dwg.Dispose();
                XmlDocument prjdoc = prj.ProjectXmlDocument;
                //search database
                XmlNodeList fc = prjdoc.DocumentElement.SelectNodes("/Project/PnPDrawingFiles/File");
                if (null != fc)
                {
                    foreach (XmlNode n in fc)
                    {
                        XmlAttribute fileName = n.Attributes.GetNamedItem("fileName") as XmlAttribute;
                        XmlAttribute guid = n.Attributes.GetNamedItem("id") as XmlAttribute;
                        // A match needs both a file name and an id. Paths are compared after
                        // trimming and lowering, so they must be written the same way apart from
                        // case.
                        if (fileName != null && !string.IsNullOrEmpty(fileName.Value)
                            && guid != null && !string.IsNullOrEmpty(guid.Value)
                            && fileName.Value.Trim().ToLower() == dwgPath.Trim().ToLower())
                        {
                            RemoveDrawingFromDataLinksManager(prj, guid.Value, dwgPath);
                            // Removing the node during the loop works because SelectNodes gives a
                            // list that is already built; with several matches, each one is
                            // removed.
                            n.ParentNode.RemoveChild(n);
                            found = true;
                        }
                    }
                }
                if (!found)
                {
                    // Falls back to the fingerprint when the stored path differs, for example
                    // after the drawing was moved.
                    XmlNode n = prjdoc.DocumentElement.SelectSingleNode("descendant::File[@id='" + sGuid + "']");
                    if (n != null)
                    {
                        RemoveDrawingFromDataLinksManager(prj, sGuid, dwgPath);
                        n.ParentNode.RemoveChild(n);
                        found = true;
                    }
                }

                if (found)
                {
                    // The project file is saved first and then reloaded, so the in-memory state
                    // comes from the saved file.
                    prjdoc.Save(prj.ProjectXmlFile);
                    prj.Reload();
                }
            }
            return found;
        }

        internal static bool AddDrawingToDataLinksManager(Project prj, Autodesk.AutoCAD.DatabaseServices.Database db,
            string sTitle, string sFile)
        {
            bool bAdded = false;
            Autodesk.ZenlaTro.DataLinks.DataLinksManager dlm = null;
            if (prj == null || !prj.Isloaded())
                return false;
            // Remembers whether undo was off before this call so the same setting can be put back
            // on every exit.
            bool enableDb = !db.UndoRecording;
            try
            {
                // Undo recording is off while links are added, so they cannot be undone one step
                // at a time.
                db.DisableUndoRecording(true);

                dlm = prj.DataLinksManager;
                if (dlm == null)
                    return false;
                dlm.AddDrawing(db, sFile, true);
                bAdded = true;
                //Blanks
                int drawId = dlm.GetDrawingId(db.FingerprintGuid);
                // -1 means the drawing was not found after adding it, so tags and properties are
                // skipped but the add still counts as done.
                if (drawId != -1)
                {
                    prj.RebuildBlankTags(drawId);

                    //Build Drawing Properties

                    string title = null;
                    if (string.IsNullOrEmpty(sTitle))
                    {
                        // get the title from the drawing name if none supplied.
                        title = System.IO.Path.GetFileNameWithoutExtension(sFile);
                    }
                    else
                    {
                        title = sTitle;
                    }

                    StringCollection propNames = new StringCollection();
                    StringCollection propValues = new StringCollection();

                    propNames.Add(Autodesk.ZenlaTro.ProjectManager.Project.TITLECOLUMN);
                    propValues.Add(title);

                    propNames.Add(Autodesk.ZenlaTro.ProjectManager.Project.PATHCOLUMN);
                    propValues.Add(sFile);

                    propNames.Add(Autodesk.ZenlaTro.ProjectManager.Project.DWGNAMECOLUMN);
                    propValues.Add(System.IO.Path.GetFileName(sFile));

                    dlm.SetDrawingProperties(drawId, propNames, propValues);
                }
            }
            catch (System.Exception)
            {
                // Rolls back a half-done add so the data links do not keep a drawing without its
                // properties.
                if (bAdded)
                    dlm.RemoveDrawing(db);
                db.DisableUndoRecording(enableDb);
                return false;
            }
            db.DisableUndoRecording(enableDb);
            return true;
        }
        /// <summary>
        /// Removes drawing from Datalinks manager
        /// </summary>
        /// <param name="prj">Project from where the drawing is to be removed.</param>
        /// <param name="sGuid">GUID of the drawing</param>
        /// <param name="sFile">Path of the drawing</param>
        /// <returns>returns True if drawings removed from datalinks manager.</returns>

        public static bool RemoveDrawingFromDataLinksManager(Project prj, string sGuid, string sFile)
        {
            try
            {
                if (prj == null || !prj.Isloaded())
                    return false;
                Autodesk.ZenlaTro.DataLinks.DataLinksManager dlm = prj.DataLinksManager;
                if (dlm == null)
                    return false;
                // DXF files cannot be saved through COM Save, so they go out again through DXFOUT.
                bool dxfMode = sFile != null && sFile.ToLower().EndsWith(".dxf");

                //Search all the documents Manager 
                //we need to find out whether this drawing is open
                foreach (Autodesk.AutoCAD.ApplicationServices.Document doc in Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager)
                {
                    // Read-only documents are skipped, so a drawing open read-only is handled by
                    // the closed-file path below.
                    if (doc.IsReadOnly)
                        continue;
                    Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
                    if (db == null || string.IsNullOrEmpty(db.FingerprintGuid))
                        continue;

                    if (string.Compare(doc.Name, sFile, true) == 0)
                    {
                        bool executeResult = false;
                        Autodesk.AutoCAD.ApplicationServices.DocumentLock dlock = doc.LockDocument();
                        try
                        {
                            try
                            {
                                dlm.RemoveDrawing(sGuid);
                                //Remove Version history also
                                prj.RemoveDrawingHistoryEntry(sGuid, true);
                            }
                            catch (DataLinks.DLException datlinkExc)
                            {
                                // Any data links error stops the removal; only the relation error
                                // is shown to the user.
                                if (datlinkExc.ErrorCode == Autodesk.ZenlaTro.DataLinks.DLStatus.DLDupInDrawingRelation)
                                {
                                    // Drawiiangs are still part of relations
                                    // In theory we should never get here. The method is checking to see whether one or more
                                    // objects are still related to or from a drawing.  Should be better to just
                                    // prevent them in the first place.
                                    Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
                                    ed.WriteMessage(LocalResources.IDS_ERR_DWG_CANNOT_REMOVE + "\n", sFile);
                                }
                                return false;
                            }
                            // From here on the data links record is gone, so the result is true
                            // even if updating the hint or saving fails.
                            executeResult = true;

                            //needs locking here.
                            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
                            {
                                PnPDrawingHintInfo hint = new PnPDrawingHintInfo(trans, db);
                                if (hint.UpdateHint_OnDrawingRemovedFromProject())
                                {
                                    trans.Commit();
                                }
                            }

                            object sDoc = doc.AcadDocument;
                            if (sDoc is Autodesk.AutoCAD.Interop.AcadDocument)
                            {
                                // Only unsaved documents are written, which avoids saving a
                                // drawing whose hint did not change.
                                if (!((Autodesk.AutoCAD.Interop.AcadDocument)sDoc).Saved)
                                {
                                    if (!dxfMode)
                                    {
                                        ((Autodesk.AutoCAD.Interop.AcadDocument)sDoc).Save();
                                    }
                                    else
                                    {
                                        // As the DXFOUT commands currently work on the current
                                        // document in that thread, we have to make the doc as the current doc.

                                        Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument = doc;

                                        // FILEDIA 0 makes DXFOUT read its answers from the command
                                        // line instead of showing a file dialog.
                                        short oldvalue = (short)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("FILEDIA");
                                        if (oldvalue != 0)
                                            Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", 0);
                                        // The command is only posted and runs later, so FILEDIA is
                                        // put back by a command queued after DXFOUT.
                                        acedPostCommand("_.DXFOUT\n\n16\nY\n");
                                        if (oldvalue != 0)
                                            acedPostCommand("_.FILEDIA\n" + oldvalue.ToString() + "\n");
                                    }
                                }

                            }
                        }
                        finally
                        {
                            if (dlock != null)
                            { dlock.Dispose(); }
                        }
                        return executeResult;
                    }
                }


                //Original logic to update datalinks only without updating the drawing/dxf data
                //So that when it is opened in future the contents are migrated.
                dlm.RemoveDrawing(sGuid);
                prj.RemoveDrawingHistoryEntry(sGuid, true);

                // With no file left there is no hint to update.
                if (!System.IO.File.Exists(sFile))
                {
                    return true;
                }
                //Load the file.
                using (Autodesk.AutoCAD.DatabaseServices.Database db = new Autodesk.AutoCAD.DatabaseServices.Database(false, true))
                {
                    if (dxfMode)
                    {
                        db.DxfIn(sFile, null);
                    }
                    else
                    {
                        db.ReadDwgFile(sFile, System.IO.FileShare.ReadWrite, true, null);
                    }

                    using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        PnPDrawingHintInfo hint = new PnPDrawingHintInfo(trans, db);
                        if (hint.UpdateHint_OnDrawingRemovedFromProject())
                        {
                            trans.Commit();
                            db.RetainOriginalThumbnailBitmap = true;
                            if (dxfMode)
                            {
                                // Precision 16 matches the value given to the posted DXFOUT
                                // command above.
                                db.DxfOut(sFile, 16, Autodesk.AutoCAD.DatabaseServices.DwgVersion.Current);
                            }
                            else
                            {
                                db.SaveAs(sFile, Autodesk.AutoCAD.DatabaseServices.DwgVersion.Current);
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the name of the lockfile for <paramref name="project"/>.  I.e. <paramref name="project.FileName"/> + ".lock".
        /// </summary>
        /// <param name="project">The project whose lockfile name is wanted.</param>
        /// <returns>The name of <paramref name="project"/>'s lockfile.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// If no project name was supplied.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// If the project name property of <paramref name="project"/> was not set.
        /// </exception>
        public static string GetProjectLockPath(PlantProject project)
        {
            if (project == null)
            {
                throw new ArgumentNullException();
            }

            if (string.IsNullOrEmpty(project.FileName))
            {
                throw new System.InvalidOperationException();
            }

            // For example a project file "C:\p\Project.xml" gives "C:\p\Project.xml.lock".
            return project.FileName + ".lock";
        }

        /// <summary>
        /// Returns the UTC last-write time of <paramref name="fname"/> or
        /// the value DateTime(0) if the <paramref name="fname"/> does not exist.
        /// Note that the last-write time is only accurate to 16 msecs.1
        /// </summary>
        /// <param name="fname">Full name of the file, or a file name relative to the current directory.</param>
        /// <returns>UTC last-write time of <paramref name="fname"/>, or DateTime(0).</returns>
        public static DateTime GetFileLastWriteTimeUtc(string fname)
        {
            try
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(fname);

                // Make sure we have the latest info about the file.  The properties do
                // no do the refresh themselves.
                fileInfo.Refresh();

                // For a missing file this returns the file system's "no time" value and does not
                // throw; DateTime(0) comes only from the catch.
                return fileInfo.LastWriteTimeUtc;
            }
            catch
            {
                // On any exception return DateTime(0).
                return new DateTime( 0L );
            }
        }
    }
    #endregion
}
