/*
 * Holds the fixed names the project document uses for its database tables and columns, its XML
 * elements, its relationship entries and its picklist types. It also keeps static name lists, a
 * registry path and the result codes for compress and audit. Most fields are static strings that
 * are not readonly, so the public ones can be reassigned by any code.
 */
using System;
using System.Xml;
using System.IO;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.DataLinks;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public abstract partial class Project : System.Xml.XmlDocument
    {

        #region Constants
        public static string DataCacheRelationshipID = "DataCacheFile";
        public static string DataCacheRelationshipType = "http://schemas.vendor.example/opc/2006/Project/DataCache";
        private static string TAGREGISTRIES = "PnPTagRegistries";
        private static string TAGENLISTEDCOLUMNS = "PnPTagEnlistedColumns";
        internal static string PROJECTTABLE = "PnPProject";
        private static string PROJECTNAMECOLUMN = "Project_Name"; 
        private static string PROJECTDESCRIPTIONCOLUMN = "Project_Description";
        private static string PROJECTNUMBERCOLUMN = "Project_Number";
        private static string PROJECTVERSIONCOLUMN = "Version";
        protected static string PROJECTSTANDARDCOLUMN = "Project_Standard";
        private static string PROJECTDATAVIEWS = "ProjectDataViews";
        private static string PROJECTTRIGGERS = "ProjectTriggers";
        private static string PROJECTRULES = "ProjectRules";
        private static string PROJECTCATEGORIESTABLE = "PnPProjectCategories";
        private static string DRAWINGCATEGORIESTABLE = "PnPDrawingCategories";
        internal static string DRAWINGSTABLE = "PnPDrawings";        
        internal static string DWGGUIDPROP = "PnPDrawingGuid";
        internal static string CONNECTORSTABLE = "Connectors";
        private static string XMLDWGTITLE = "DWG_Title";
        internal static string TITLECOLUMN = "Title";
        internal static string PATHCOLUMN = "Path";
        /// <summary>
        /// Contains a space, unlike the other column names here.
        /// </summary>
        internal static string DWGNAMECOLUMN = "Dwg Name";
        internal static string ACQUISITIONCOLUMN = "AcquisitionProperties";
        private static string CATEGORYNAME = "CategoryName";
        private static string DISPLAYNAME = "DisplayName";
        protected static string GENERALCATEGORY = "General";
        protected static string PROJECTTOOLPALETTEGROUPNAME = "ToolPaletteGroupName";
        protected static string PROJECTTOOLPALETTEGROUPNAMEFORPIPING = "ToolPaletteGroupNameForPiping";
        private static string PROJECTVARIABLESTABLE = "PnPProjectVariables";
        /// <summary>
        /// PROJECTVARIABLESTABLE and TAGFORMATSTABLE both use Name and Value as their column names.
        /// </summary>
        private static string PROJECTVARIABLESNAMECOLUMN = "Name";
        private static string PROJECTVARIABLESVALUECOLUMN = "Value";
        private static string TAGFORMATSTABLE = "PnPTagFormat";
        private static string TAGFORMATSNAMECOLUMN = "Name";
        private static string TAGFORMATSVALUECOLUMN = "Value";
        private static string TAGFORMATSCLASSNAMECOLUMN = "ClassName";
        private static string WORKHISTORYTABLE = "PnPWorkHistory";
        private static string WH_COL_HISTORY_GUID = "HistoryGuid";
        private static string WH_COL_DWGGUID = "DwgGuid";
        private static string WH_COL_AUTHOR = "Author";
        private static string WH_COL_STARTDATE = "Startdate";
        private static string WH_COL_ENDDATE = "Enddate";
        private static string WH_COL_STATUS = "Status";
        private static string WH_COL_NOTES = "Notes";
        private static string TAGREGISTRYTABLE = "PnPTagRegistry";
        /// <summary>
        /// Public and not readonly, so this limit can be changed at run time.
        /// </summary>
        public static int MaxCategoryNameLength = 255;

        /// <summary>
        /// Built once, when the type is first initialized, from the product key returned by the
        /// dynamic linker; it names a path under the current user's registry hive.
        /// </summary>
        protected static string sRegUserFixedProfile =
            "HKEY_CURRENT_USER\\" + Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.ProductKey + "\\FixedProfile\\General";

        #endregion

        /// <summary>
        /// StringCollection.Contains compares strings with Equals, so lookups in these lists are
        /// case-sensitive: "Line" does not match "line".
        /// </summary>
        private static StringCollection s_legacyAcadObjectRESNames =
            new StringCollection
                {
                    "allEntities",
                    "annotation",
                    "block",
                    "circle",
                    "line",
                    "polyline"
                };
        private static StringCollection s_legacyPnPObjectRESNames =
            new StringCollection
                {
                    "apparentConnection",
                    "flowDirectionConflict",
                    "nonTerminatingLine",
                    "orphanedAnnotation",
                    "sizeMismatch",
                    "specMismatch",
                    "unresolvedOffPageArrow",
                    "flippedReducer",
                    "nonReducingReducer"
                };
        /// <summary>
        /// Starts null, so any code that reads it must handle the case where it has not been built
        /// yet.
        /// </summary>
        private static Dictionary<string,bool> s_systemTables = null;

        #region Static Fields
        /// <summary>
        /// XPath expressions. The first matches a ProjectName element only when its text is not
        /// blank after normalize-space, so "  " fails and " A " passes. The other two require
        /// ProjectFiles and its DataCacheFile child.
        /// </summary>
        private static string[] ProjectElements = 
        {
        	"ProjectName[normalize-space(.) != \"\"]",
        	"ProjectFiles",
        	"ProjectFiles/DataCacheFile"
        };

        internal static string PICKLISTTABLE = "PnPPicklists";
        internal static string PICKLISTNAMECOLUMN = "PicklistName";
        internal static string PICKLISTDISPLAYNAMECOLUMN = "DisplayName";
        internal static string PICKLISTTYPECOLUMN = "PicklistType";
        internal static string PICKLIST_ISREADONLY_COLUMN = "IsReadOnly";
        internal static string PICKLISTVALUESTABLE = "PnPPicklistValues";
        internal static string PICKLISTIDCOLUMN = "PicklistId";
        internal static string PICKLISTVALUECOLUMN = "PicklistValue";
        internal static string PICKLISTVALUEDESCRIPTIONCOLUMN = "PicklistValueDescription";
        /// <summary>
        /// The provider manager's constructor registers providers under PicklistRegular and
        /// PicklistSymbol. Because these fields are not readonly, reassigning them later does not
        /// change the keys already registered.
        /// </summary>
        public static string PicklistRegular = "Regular";
        public static string PicklistSymbol = "SymbolSelect";
        public static string PicklistEndConnection = "EndConnections";
        #endregion

        /// <summary>
        /// eOk is zero and each other member names one failure; the explicit values keep each
        /// member's number fixed.
        /// </summary>
        public enum CompressAuditError
        {
            eOk = 0,
            eCannotOpenInExclusiveMode = 1,
            eCompressionFailed = 2,
            eOutstandingChanges = 3,
            eAuditFailed = 4
        }

    }
}
