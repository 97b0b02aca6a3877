/*
 * Holds a plant project stored as a Project.xml file. The project groups named project parts, each
 * built by a factory looked up by part name, along with named part directories. CreateProject and
 * LoadProject are the only places that call the private constructor. Load reads the XML, and Save
 * writes the same element layout back, saving each part as it goes. Once the parts exist,
 * InitializeStringReader picks a StringTables folder beside the project file, creates it when
 * allowed and sets up an AppStringTableReader whose override depends on the pnid part's standard.
 * CustomContext supplies an XPath context with a case-insensitive equals() function.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using System.Xml;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.ApplicationServices;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.ProjectManager.Migration;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.Common;


namespace Autodesk.ZenlaTro.ProjectManager
{
    public class PlantProject
    {
        // File name constants for PnP Project
        private const string PROJECTXML = "Project.xml";

        #region private members

        private string m_strName;
        private string m_strDesc;
        private string m_strVersion;
        private string m_strFileName;
        /// <summary>
        /// Parts keyed by part name. Load adds only the parts whose own Load succeeded, and Close
        /// empties the collection.
        /// </summary>
        private ProjectPartCollection m_projParts;
        private DataLinksManagerCollection m_dlms;
        /// <summary>
        /// Keyed by the name attribute of each ProjectPartDirectory element. Each FileHelper is
        /// built relative to the project folder.
        /// </summary>
        private Dictionary<string, FileHelper> m_projPartDirs;
        /// <summary>
        /// Stays empty until InitializeStringReader runs. While it is empty, both
        /// CreateStringTableDir and LoadStringsTableFile do nothing and return false.
        /// </summary>
        private string m_StringsTableDirectory = string.Empty;

        private AppStringTableReader m_stringTable = null; // Reads the project StringTable for Display names
        /// <summary>
        /// Once set, later LoadStringsTableFile calls return false and keep the existing reader.
        /// </summary>
        private bool m_bIsStringTableLoaded = false; // Flag indicating IsStringTable was loaded already

        private ProjectErrorEventHandler m_errorOccurredEvent;
        private DrawingBeginAddEventHandler m_beginAddHandler;
        private DrawingEndAddEventHandler m_endAddHandler;
        #endregion

        #region event handling

        /// <summary>
        /// The collections are created here so that Load and CreateProject can add to them right
        /// away.
        /// </summary>
        private PlantProject()
        {
            m_projParts = new ProjectPartCollection();
            m_projPartDirs = new Dictionary<string, FileHelper>();
            m_dlms = new DataLinksManagerCollection();
        }

        /// <summary>
        /// Handlers are kept in a private delegate field so FireErrorOccurred can test for
        /// subscribers before invoking.
        /// </summary>
        public event ProjectErrorEventHandler ErrorOccurred
        {
            add
            {
                m_errorOccurredEvent += value;
            }
            remove
            {
                m_errorOccurredEvent -= value;
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached. Otherwise handlers run synchronously on the
        /// caller's thread, with this object as sender.
        /// </summary>
        internal void FireErrorOccurred(ProjectErrorOccurredEventArgs args)
        {
            if (m_errorOccurredEvent != null)
                m_errorOccurredEvent(this, args);
        }

        public event DrawingBeginAddEventHandler DrawingBeginAdd
        {
            add
            {
                m_beginAddHandler += value;
            }
            remove
            {
                m_beginAddHandler -= value;
            }
        }

        /// <summary>
        /// The event arguments are only built when at least one handler is attached.
        /// </summary>
        internal void FireDrawingBeginAdd(Project prj, string dwgname)
        {
            if (m_beginAddHandler == null)
                return;

            DrawingBeginAddEventArgs args = new DrawingBeginAddEventArgs(prj, dwgname);
            m_beginAddHandler(this, args);
        }

        public event DrawingEndAddEventHandler DrawingEndAdd
        {
            add
            {
                m_endAddHandler += value;
            }
            remove
            {
                m_endAddHandler -= value;
            }
        }

        /// <summary>
        /// bSuccess reaches subscribers as DrawingEndAddEventArgs.Added.
        /// </summary>
        internal void FireDrawingEndAdd(Project prj, string dwgname, bool bSuccess)
        {
            if (m_endAddHandler == null)
                return;

            DrawingEndAddEventArgs args = new DrawingEndAddEventArgs(prj, dwgname, bSuccess);
            m_endAddHandler(this, args);
        }

        #endregion

        #region public & internal members

        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }

        public string Description
        {
            get
            {
                return m_strDesc;
            }
            set
            {
                m_strDesc = value;
            }
        }

        public string Version
        {
            get
            {
                return m_strVersion;
            }
            set
            {
                m_strVersion = value;
            }
        }

        public string FileName
        {
            get
            {
                return m_strFileName;
            }
            set
            {
                m_strFileName = value;
            }
        }

        public ProjectPartCollection ProjectParts
        {
            get
            {
                return m_projParts;
            }
        }

        public DataLinksManagerCollection DataLinksManagers
        {
            get
            {
                return m_dlms;
            }
        }


        public Dictionary<string, FileHelper> ProjectPartDirectories
        {
            get
            {
                return m_projPartDirs;
            }
        }

        /// <summary>
        /// Returns an empty string for a null part. Otherwise it returns whatever name the part
        /// collection reports for that instance.
        /// </summary>
        public string ProjectPartName(Project prj)
        {
            string strName = string.Empty;

            if (prj != null)
                strName = m_projParts.ProjectPartName(prj);

            return strName;
        }

        /// <summary>
        /// Read Current project file path from registry
        /// </summary>
        private static string ReadProjectPathFromRegistry()
        {
            // The registry value is named after the current process id, so each running process
            // reads its own entry.
            Process process = Process.GetCurrentProcess();
            string sProcessId = process.Id.ToString();
            string sProjectKey = SystemObjects.DynamicLinker.ProductKey + "\\ZenlaTro\\CurrentProject";
            string sPath = string.Empty;

            // CreateSubKey opens the key or creates it if it is missing, so GetValue always has a
            // key to read. A missing value leaves the result empty.
            using (RegistryKey oProcessKey = Registry.CurrentUser.CreateSubKey(sProjectKey))
            {
                Object oValue = oProcessKey.GetValue(sProcessId);
                if (oValue != null)
                {
                    sPath = oValue.ToString();
                }
            }

            return sPath;
        }

        /// <summary>
        /// Return the default project
        /// </summary>
        public static string DefaultProject
        {
            get
            {
                // Falls back to the key's default (unnamed) value when this process has no entry
                // of its own. The result is an empty string when neither value exists.
                string sProjectKey = SystemObjects.DynamicLinker.ProductKey + "\\ZenlaTro\\CurrentProject";
                string sPath = ReadProjectPathFromRegistry();
                if (string.IsNullOrEmpty(sPath))
                {
                    // Get the legacy key
                    using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(sProjectKey))
                    {
                        Object oValue = oKey.GetValue(null);
                        if (oValue != null)
                        {
                            sPath = oValue.ToString();
                        }
                    }
                }
                return sPath;
            }
        }

        /// <summary>
        /// Checks if the given file is a valid project file, i.e. all of its project parts are valid.
        /// </summary>
        /// <param name="strFileName">Full path of a file for testing.</param>
        /// <param name="strVersion">Returns the version string in the Project Xml</param>
        public static bool IsValidProjectFile(string strFileName, out string strVersion)
        {
            // The flag becomes true when a part fails its own check, and its negation is returned.
            // A project with no parts therefore counts as valid. Load failures are not caught
            // here: LoadProject rethrows them.
            bool bIsValid = false;
            PlantProject project = LoadProject(strFileName);

            // Version is copied before the parts are checked. It is "0" when the file has no
            // ProjectVersion element.
            strVersion = project.Version;

            if (project.ProjectParts.Count > 0)
            {
                foreach (Project p in project.ProjectParts)
                {
                    if (!p.IsValidProjectFile())
                    {
                        bIsValid = true;
                        p.Close();
                        break;
                    }
                }
            }
            project.Close();

            return !bIsValid;
        }

        /// <summary>
        /// Checks if the given file is a valid project file, i.e. all of its project parts are valid.
        /// </summary>
        /// <param name="strFileName">Full path of a file for testing.</param>
        public static bool IsValidProjectFile(string strFileName)
        {
            string strVersion = string.Empty;
            return IsValidProjectFile(strFileName, out strVersion);
        }

        /// <summary>
        /// Returns an empty string when the file is missing or cannot be parsed, since the catch
        /// swallows the error. Returns "0" when the root has no ProjectVersion child, and otherwise
        /// the element's text.
        /// </summary>
        public static string GetProjectVersion(string strFileName)
        {
            string sVersion = string.Empty;
            XmlNode oNode = null;

            if (!File.Exists(strFileName))
            {
                return sVersion;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(strFileName);
                oNode = doc.DocumentElement.SelectSingleNode("ProjectVersion");
                if (oNode != null)
                {
                    sVersion = oNode.InnerText;
                }
                else
                {
                    sVersion = "0";
                }
            }
            catch
            {
            }

            return sVersion;
        }

        /// <summary>
        /// Builds a new project from the parts of tmpProj, used as templates. Each template part is
        /// matched by its name against the cache-database and drawing-folder maps. Parts whose name
        /// has no registered factory are left out. The result is then saved to
        /// strProjDir\Project.xml, and every created part is saved with it.
        /// </summary>
        public static PlantProject CreateProject(string strProjName, string strProjDesc,
            string strProjDir, Dictionary<string, string> dwgDirs, Dictionary<string, PnPDatabaseLink> sCacheDatabases,
            PlantProject tmpProj)
        {
            PlantProject project = null;
            try
            {
                project = new PlantProject();

                project.Name = strProjName;
                project.Description = strProjDesc;
                project.FileName = Path.Combine(strProjDir, PROJECTXML);
                project.Version = PnPProjectMigrationHelper.VERSION_CURRENT;

                // Now, create each project part from its template
                foreach (Project prjPart in tmpProj.ProjectParts)
                {
                    PnPDatabaseLink newDSDL = null;
                    string dwgDir = string.Empty;
                    string prjPartName = tmpProj.ProjectPartName(prjPart);

                    // When a name is absent, TryGetValue leaves newDSDL and dwgDir null. The part
                    // then gets a null database link, and the check below replaces the null
                    // folder.
                    sCacheDatabases.TryGetValue(prjPartName, out newDSDL);
                    dwgDirs.TryGetValue(prjPartName, out dwgDir);

                    // For example, if dwgDirs has no entry for a part's name, that part's drawings
                    // go to strProjDir.
                    if (string.IsNullOrEmpty(dwgDir))
                    {
                        dwgDir = strProjDir; // default to project directory
                    }

                    PnPProjectPartFactory ppf = PnPProjectPartFactoryRegistry.GetFactory(prjPartName);
                    if (ppf != null)
                    {
                        CreateProjectSettings cps = new CreateProjectSettings();
                        cps.Name = strProjName;
                        cps.Description = strProjDesc;
                        cps.ProjectFolder = strProjDir;
                        cps.DrawingFolder = dwgDir;
                        cps.DatabaseLink = newDSDL;
                        cps.Template = prjPart;
                        // The new part receives the plant project as its owner.
                        cps.Owner = project;

                        Project prj = ppf.CreateProject(cps);
                        project.ProjectParts.Add(prjPartName, prj);
                    }
                }

                // Save project
                project.Save(project.FileName);
                // Runs after the parts are added, so LoadStringsTableFile can read the pnid part's
                // standard when choosing the override.
                project.InitializeStringReader(null, project.FileName);
            }
            catch (System.Exception ex)
            {
                // Any failure, whether from a factory, a part or Save, reaches the caller. Files
                // written before the failure are left in place.
                throw ex;
            }

            return project;
        }

        /// <summary>
        /// Returns a loaded project or throws; it never returns null. On failure, any parts loaded
        /// so far are closed, errors from closing are ignored, and the original exception is
        /// rethrown.
        /// </summary>
        public static PlantProject LoadProject(string strFileName)
        {
            PlantProject oPlantProject = null;

            try
            {
                oPlantProject = new PlantProject();
                oPlantProject.Load(strFileName);
            }
            catch (System.Exception ex)
            {
                if (oPlantProject != null)
                {
                    try
                    {
                        oPlantProject.Close();
                    }
                    catch
                    { }
                }

                oPlantProject = null;
                throw ex;
            }

            return oPlantProject;
        }

        public string StringsTableDirectory
        {
            get
            {
                return m_StringsTableDirectory;
            }
            internal set
            {
                m_StringsTableDirectory = value;
            }
        }

        /// <summary>
        /// Derives the StringTables folder from the XML file's parent directory and records the
        /// file name. It then creates the folder if allowed and configures the string reader.
        /// Returns false when the reader was already configured or no directory is set.
        /// </summary>
        private bool InitializeStringReader(XmlDocument oXmlDoc, string sPlantProjectXmlFile)
        {
            // INPUT: sPlantProjectXmlFile = abspath\prjname\pnpproject.xml

            // Get the project directory that should have a StringTables sub-directory
            DirectoryInfo oDir1 = Directory.GetParent(sPlantProjectXmlFile);           // project directory : abspath\prjname
            StringsTableDirectory = Path.Combine(oDir1.FullName, STRINGTABLES); // StringTableDirectory: abspath\prjname\StringTables

            // This must be set before CreateStringTableDir, which takes the project folder from
            // m_strFileName.
            m_strFileName = sPlantProjectXmlFile;

            // NOTE: The path may not exist yet, so make sure we create it.
            CreateStringTableDir();

            return LoadStringsTableFile();

        }

        /// <summary>
        /// Returns true when the folder already exists or is created. Returns false when no
        /// directory is set, when the project folder equals the application folder, or when
        /// creation throws.
        /// </summary>
        private bool CreateStringTableDir()
        {
            if (string.IsNullOrEmpty(StringsTableDirectory))
                return false;

            // Do not create directory, if the project is in the application path
            AcadApplication oApp = (AcadApplication)Application.AcadApplication;
            String sProjDir = Path.GetDirectoryName(m_strFileName);

            // The comparison ignores case, so "C:\App" and "c:\app" count as the same folder. No
            // trailing separator is added to either side.
            if(String.Equals(oApp.Path, sProjDir, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            DirectoryInfo oDir1 = Directory.GetParent(m_strFileName);           // project directory : abspath\prjname
            // Computes the same path that InitializeStringReader stored in StringsTableDirectory,
            // this time from m_strFileName.
            string sStringsTableDir = Path.Combine(oDir1.FullName, STRINGTABLES); // StringTableDirectory: abspath\prjname\StringTables
            try
            {
                if (!Directory.Exists(sStringsTableDir))
                {
                    Directory.CreateDirectory(sStringsTableDir);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            
            return true;
        }

        public AppStringTableReader GetStringTableReader()
        {
            return m_stringTable;
        }

        /// <summary>
        /// Only the first call, and only once a directory is set, configures the reader. The
        /// translation file is DisplayNames.xml in the application folder. The customization file
        /// is named after the current UI culture, so a UI culture of "de-DE" gives
        /// StringTables\de-DE.xml. Neither file is checked for existence here.
        /// </summary>
        private bool LoadStringsTableFile()
        {
            if (!m_bIsStringTableLoaded && !(string.IsNullOrEmpty(StringsTableDirectory)))
            {
                AcadApplication oApp = (AcadApplication)Application.AcadApplication;
                // Where is DisplayNames located?
                string sPNPAddinPath = Path.Combine(oApp.Path, "DisplayNames.xml");

                // Get the current culture
                CultureInfo oCultureInfo = CultureInfo.CurrentUICulture;

                // construct Customization file
                string sFileName = Path.Combine(StringsTableDirectory, oCultureInfo.Name + ".xml");

                // Create an AppStringTableReader instance and load string table files
                m_stringTable = new AppStringTableReader();

                string sStandard = string.Empty;
                string sProjectStandardValue = string.Empty;

                // Convert Project_standard values to Standards(DIN:ISA:ISO:JIS)
                Project oProject;
                // The standard comes only from the pnid part. Without that part the value stays
                // empty and no override is set.
                if (m_projParts.Contains("PnId"))
                {
                    oProject = m_projParts["pnid"];
                    if (oProject != null)
                    {
                        sProjectStandardValue = oProject.ProjectStandardAsString;
                    }
                }

                // The value is lowercased before matching, so "eDIN_Metric" becomes "edin_metric"
                // and maps to "DIN". Values not listed leave sStandard empty.
                string sProjecStandard = sProjectStandardValue.ToLower();
                switch (sProjecStandard)
                {
                    case "edin_metric":
                        sStandard = "DIN";
                        break;
                    case "eisa_imperial":
                        sStandard = "ISA";
                        break;
                    case "eiso_metric":
                        sStandard = "ISO";
                        break;
                    case "ejis_metric":
                        sStandard = "JIS";
                        break;
                    default:
                        break;
                }  // switch ( sProjecStandard )

                if(!string.IsNullOrEmpty(sStandard))
                {
                    m_stringTable.Override = sStandard;
                }

                m_stringTable.TranslationFile = sPNPAddinPath;
                m_stringTable.CustomizationFile = sFileName;
                m_bIsStringTableLoaded = true;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Throws with a localized message when the file is missing. Name, description and version
        /// are always read. For PRJ_VERSION_0 or PRJ_VERSION_1 files, parts, part directories and
        /// the string reader are skipped, and only these header fields and the file name are set.
        /// </summary>
        public void Load(string strFileName)
        {
            if (!File.Exists(strFileName))
            {
                string sMsg = LocalResources.IDS_ERR_PROJECT_NOT_EXISTS;
                throw new System.Exception(string.Format(sMsg, strFileName));
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(strFileName);

            XmlNode oNode = null;
            oNode = doc.DocumentElement.SelectSingleNode("ProjectName");
            m_strName = oNode.InnerText;
            oNode = doc.DocumentElement.SelectSingleNode("ProjectDescription");
            m_strDesc = oNode.InnerText;
            oNode = doc.DocumentElement.SelectSingleNode("ProjectVersion");
            if (oNode != null)
            {
                m_strVersion = oNode.InnerText;
            }
            else
            {
                m_strVersion = "0";
            }

            string sProjDir = Path.GetDirectoryName(strFileName);

            // Version "0", set above when the element is missing, is compared against these two
            // constants.
            if (m_strVersion != PnPProjectUtils.PRJ_VERSION_0 && m_strVersion != PnPProjectUtils.PRJ_VERSION_1)
            {
                // Load the project parts
                XmlNodeList partNodes = doc.DocumentElement.SelectNodes("ProjectParts/ProjectPart");
                foreach (XmlNode partNode in partNodes)
                {
                    XmlAttribute nameAttr = (XmlAttribute)partNode.Attributes.GetNamedItem("name");
                    // Part elements without a name attribute are skipped.
                    if (nameAttr == null)
                        continue;

                    string sPartFile = FileHelper.ResolveFileName(sProjDir, partNode);
                    // A bare file name with no folder part is placed in the project folder. For
                    // example, "Part.xml" becomes sProjDir\Part.xml.
                    if (string.IsNullOrEmpty(Path.GetDirectoryName(sPartFile)))
                    {
                        sPartFile = Path.Combine(sProjDir, sPartFile);
                    }

                    string sPartName = nameAttr.Value;
                    Project prj = null;
                    // A part name with no registered factory leaves prj null, and that entry is
                    // skipped.
                    PnPProjectPartFactory ppf = PnPProjectPartFactoryRegistry.GetFactory(sPartName);
                    if (ppf != null)
                    {
                        prj = ppf.CreateInstance();
                    }

                    try
                    {
                        if (prj != null)
                        {
                            // The owner is assigned before prj.Load runs, so it is already set
                            // during loading.
                            prj.OwnerPlantProject = this;
                            // A part whose Load returns false is not added, and neither is one
                            // whose file raises FileNotFoundException. Other exceptions propagate
                            // to LoadProject, which closes the parts loaded so far.
                            if (prj.Load(sPartFile))
                            {
                                m_projParts.Add(sPartName, prj);
                            }
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        // A missing project part file is skipped
                    }
                }

                // Load the project part directories
                XmlNodeList dirNodes = doc.DocumentElement.SelectNodes("ProjectPartDirectories/ProjectPartDirectory");
                foreach (XmlNode dirNode in dirNodes)
                {
                    XmlAttribute nameAttr = (XmlAttribute)dirNode.Attributes.GetNamedItem("name");
                    if (nameAttr == null)
                        continue;

                    // Entries that resolve to an empty directory are skipped.
                    string sDir = FileHelper.ResolveDirectoryName(sProjDir, dirNode);
                    if (!string.IsNullOrEmpty(sDir))
                    {
                        FileHelper helper = new FileHelper(sProjDir, sDir);
                        // Dictionary.Add throws ArgumentException if two directory elements share
                        // a name.
                        m_projPartDirs.Add(nameAttr.Value, helper);
                    }
                }

                // Runs after the parts load, so the pnid part's standard can set the string table
                // override.
                InitializeStringReader(doc, strFileName);
            }

            // Assigned after all reading succeeded. It was already set inside
            // InitializeStringReader for newer versions.
            m_strFileName = strFileName;
        }

        /// <summary>
        /// Closes each part and then empties the collection. Any exception is swallowed. If one
        /// part's Close throws, the later parts are not closed and the collection is not cleared.
        /// </summary>
        public void Close()
        {
            try
            {
                foreach (Project prj in ProjectParts)
                {
                    prj.Close();
                }
                m_projParts.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any failure while saving is passed on to the caller.
        /// </summary>
        public void Save()
        {
            // Writes to the path from the last Load, Save or CreateProject.
            Save(m_strFileName);
        }

        /// <summary>
        /// Builds a new document in the layout Load reads and writes it to strFileName. Each part
        /// is saved in the same loop that records it. If a part fails to save, an IOException is
        /// thrown before doc.Save, so the Project.xml on disk keeps its previous content. The file
        /// name is only updated after doc.Save succeeds.
        /// </summary>
        public void Save(string strFileName)
        {
            XmlDocument doc = new XmlDocument();
            // The root element is Project, and the header elements are appended to it in the order
            // Load's lookups expect by name.
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Project xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />");

            XmlNode oNode = doc.CreateElement("ProjectName");
            oNode.InnerText = m_strName;
            doc.DocumentElement.AppendChild(oNode);

            oNode = doc.CreateElement("ProjectDescription");
            oNode.InnerText = m_strDesc;
            doc.DocumentElement.AppendChild(oNode);

            oNode = doc.CreateElement("ProjectVersion");
            oNode.InnerText = m_strVersion;
            doc.DocumentElement.AppendChild(oNode);

            // Save the project parts
            XmlNode partsNode = doc.CreateElement("ProjectParts");
            doc.DocumentElement.AppendChild(partsNode);
            foreach (Project prj in m_projParts)
            {
                oNode = doc.CreateElement("ProjectPart");
                partsNode.AppendChild(oNode);

                XmlAttribute nameAttr = doc.CreateAttribute("name");
                nameAttr.Value = ProjectPartName(prj);
                oNode.Attributes.Append(nameAttr);

                // FileHelper records the part's XML file on the node, relative to the part's own
                // project directory.
                FileHelper.SetPathInXmlnode(doc, prj.ProjectDirectory, ref oNode, prj.ProjectXmlFile);
                if (!prj.Save())
                    throw new IOException("The project part " + ProjectPartName(prj) + " was not saved.");
            }

            // Save the project part directories
            XmlNode dirsNode = doc.CreateElement("ProjectPartDirectories");
            doc.DocumentElement.AppendChild(dirsNode);

            // Part directories are recorded relative to the folder of the file being written,
            // matching how Load resolves them against sProjDir.
            string sProjDir = Path.GetDirectoryName(strFileName);
            foreach (KeyValuePair<string, FileHelper> entry in m_projPartDirs)
            {
                oNode = doc.CreateElement("ProjectPartDirectory");
                dirsNode.AppendChild(oNode);

                XmlAttribute nameAttr = doc.CreateAttribute("name");
                nameAttr.Value = entry.Key;
                oNode.Attributes.Append(nameAttr);

                FileHelper helper = entry.Value;
                FileHelper.SetDirectoryInXmlnode(doc, sProjDir, ref oNode, helper.FileName);
            }

            doc.Save(strFileName);
            m_strFileName = strFileName;
        }

        #region Constants

        // This is the directory containing all the Xml file for Localization and Translation
        protected static string STRINGTABLES = "StringTables";

        /// <summary>
        /// Table and column names shared as constants. Internal ones are visible across the
        /// assembly, and protected ones are visible to subclasses.
        /// </summary>
        internal static string PICKLISTTABLE = "PnPPicklists";
        internal static string PICKLISTNAMECOLUMN = "PicklistName";
        internal static string PICKLISTDISPLAYNAMECOLUMN = "DisplayName";
        internal static string PICKLISTTYPECOLUMN = "PicklistType";
        internal static string PICKLIST_ISREADONLY_COLUMN = "IsReadOnly";
        internal static string PICKLISTVALUESTABLE = "PnPPicklistValues";
        internal static string PICKLISTIDCOLUMN = "PicklistId";
        internal static string PICKLISTVALUECOLUMN = "PicklistValue";
        internal static string PICKLISTVALUEDESCRIPTIONCOLUMN = "PicklistValueDescription";

        internal static string PROJECTTABLE = "PnPProject";
        protected static string PROJECTSTANDARDCOLUMN = "Project_Standard";

        internal static string DRAWINGSTABLE = "PnPDrawings";
        internal static string CONNECTORSTABLE = "Connectors";
        internal static string TITLECOLUMN = "Title";
        internal static string PATHCOLUMN = "Path";
        internal static string DWGNAMECOLUMN = "Dwg Name";
        internal static string ACQUISITIONCOLUMN = "AcquisitionProperties";

        protected static string GENERALCATEGORY = "General";

        #endregion

        #endregion
    }

    /// <summary>
    /// XPath context that adds a case-insensitive equals() in the Autodesk.ZenlaTro namespace
    /// and resolves no variables.
    /// </summary>
    class CustomContext : System.Xml.Xsl.XsltContext
    {
        #region Constructor
        public CustomContext()
        {
        }

        /// <summary>
        /// The name table goes to the base XmlNamespaceManager, where prefixes are added so that
        /// LookupNamespace in ResolveFunction can map them.
        /// </summary>
        public CustomContext(NameTable table)
            : base(table)
        {
        }
        #endregion

        #region XsltContext Members
        public override bool Whitespace
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns 0, which reports every pair of documents as having the same order.
        /// </summary>
        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return 0;
        }

        public override bool PreserveWhitespace(System.Xml.XPath.XPathNavigator node)
        {
            // Always preserve the spaces and let the user control it using the 
            // standard xlst functions like normalize-space, translate etc
            return true;
        }

        public override System.Xml.Xsl.IXsltContextFunction ResolveFunction(string prefix, string name, System.Xml.XPath.XPathResultType[] ArgTypes)
        {
            System.Xml.Xsl.IXsltContextFunction pXsltContextFunction = null;
            if (LookupNamespace(prefix) == "Autodesk.ZenlaTro" && name == "equals")
            {
                pXsltContextFunction = new EqualsFunction();
            }
            return pXsltContextFunction;
        }

        /// <summary>
        /// No variables are resolved, so any $variable reference in a query gets null.
        /// </summary>
        public override System.Xml.Xsl.IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            return null;
        }
        #endregion

        #region IXsltContextFunction
        class EqualsFunction : System.Xml.Xsl.IXsltContextFunction
        {
            public const string Namespace = "Autodesk.ZenlaTro";
            public const string FunctionName = "equals";

            /// <summary>
            /// Both arguments are declared as Any, so literals and node-sets both reach Invoke
            /// unconverted.
            /// </summary>
            private System.Xml.XPath.XPathResultType[] m_argTypes = { System.Xml.XPath.XPathResultType.Any, System.Xml.XPath.XPathResultType.Any };
            #region IXsltContextFunction Members
            public System.Xml.XPath.XPathResultType[] ArgTypes
            {
                get
                {
                    return m_argTypes;
                }
            }

            /// <summary>
            /// A string is passed through unchanged. For a node-set, the string value of its first
            /// node is used, and an empty node-set gives an empty string. Numbers, booleans and
            /// other types throw ArgumentException.
            /// </summary>
            private string GetStringFromInvokeArgument(Object arg)
            {
                String strFromInvoke = string.Empty;
                if (arg is string)
                {
                    strFromInvoke = (string)arg;
                }
                else if (arg is System.Xml.XPath.XPathNodeIterator)
                {
                    System.Xml.XPath.XPathNodeIterator pIterator = (System.Xml.XPath.XPathNodeIterator)arg;
                    if (pIterator.Count > 0)
                    {
                        if (pIterator.MoveNext())
                        {
                            System.Xml.XPath.XPathNavigator pNavigator = pIterator.Current;
                            strFromInvoke = pNavigator.ToString();
                        }
                        else
                        {
                            throw new ArgumentException("One of argument doesn't expand as string.");
                        }
                    }
                }
                else
                {
                    throw new ArgumentException("equals() only support string or node path");
                }

                return strFromInvoke;
            }

            /// <summary>
            /// Both arguments become strings and are compared ignoring case under the current
            /// culture. For example, the literal "Pump" and a node whose text is "PUMP" give true.
            /// </summary>
            public object Invoke(System.Xml.Xsl.XsltContext xsltContext, object[] args, System.Xml.XPath.XPathNavigator docContext)
            {
                if (args.Length != 2)
                {
                    throw new ArgumentException("equals() only takes two arguments");
                }

                String strLeft = GetStringFromInvokeArgument(args[0]);
                String strRight = GetStringFromInvokeArgument(args[1]);

                bool bRet = String.Equals(strLeft, strRight, StringComparison.CurrentCultureIgnoreCase);

                return bRet;
            }

            /// <summary>
            /// Minargs and Maxargs are both 2, matching the count check in Invoke.
            /// </summary>
            public int Maxargs
            {
                get
                {
                    return 2;
                }
            }

            public int Minargs
            {
                get
                {
                    return 2;
                }
            }

            public System.Xml.XPath.XPathResultType ReturnType
            {
                get
                {
                    return System.Xml.XPath.XPathResultType.Boolean;
                }
            }
            #endregion
        }
        #endregion
    }
}
