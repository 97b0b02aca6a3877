using System;
using System.Collections.Generic;

using System.Xml;

using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.ProjectManager
{
    //
    // Project property partial class contains the methods that set project properties
    //
    public abstract partial class Project : XmlDocument
    {

        #region Drawing Properties Operations

        #region Class methods

        public bool HasDrawingPropertyCategories
        {
            get 
            {
                // The category list is rebuilt from the database on every get.
                List<DrawingCategory> categories = GetDrawingCategoryMetadata();
                return categories != null && categories.Count > 0;
            }
        }


        public DrawingProperty GetDrawingPropertyMetadata(string catname, string propname)
        {
            List<DrawingProperty> recs = GetDrawingPropertyMetadata(catname);
            foreach (DrawingProperty prop in recs)
            {
                if (String.Compare(propname, prop.Name, true) == 0)
                    return prop;
            }
            return null;
        }

        public List<DrawingCategory> GetDrawingCategoryMetadata()
        {
            List<DrawingCategory> allCategories = new List<DrawingCategory>();

            PnPDatabase pnpdb = CacheDatabase;
            CheckProjectTable(pnpdb, DRAWINGCATEGORIESTABLE);
            PnPTable ptTable = pnpdb.Tables[DRAWINGCATEGORIESTABLE];
            PnPRow[] rows = ptTable.Select();


            foreach (PnPRow eachRow in rows)
            {
                // Get Drawing Category Name (non localized) from the project data tables

                string sCategoryName = (string)eachRow[CATEGORYNAME];

                // Get localized Drawing Category Name (if available) from the string tables
                //
                string strLocName = String.Empty;
                // Same lookup as project categories but against the DrawingProperties string
                // table. A DBNull in either column throws on the cast, uncaught.
                m_OwnerPlantProject.GetStringTableReader().FindLocalizedString(AppStringTableReader.StringTableType.DrawingProperties, sCategoryName, ref strLocName);

                // If we cannot find the localized category name in the string tables, simply use the same name
                // stored in this (project) table
                //
                if (String.IsNullOrEmpty(strLocName))
                {
                    strLocName = (string)eachRow[DISPLAYNAME];
                }

                DrawingCategory singleCategory = new DrawingCategory(sCategoryName, strLocName);
                allCategories.Add(singleCategory);
            }


            return allCategories;
        }

        public bool DrawingCategoryExists(string catname)
        {
            List<DrawingCategory> allCategories = GetDrawingCategoryMetadata();
            foreach (DrawingCategory cat in allCategories)
            {
                if (String.Compare(cat.Name, catname, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// There is no CheckInitialized, CheckProjectTable or duplicate check. A missing table ends
        /// in an exception, which is caught, and false is returned. The row is not accepted.
        /// </summary>
        public bool AddDrawingCategory(DrawingCategory cat)
        {
            try
            {
                PnPDatabase PnPDB = CacheDatabase;
                if (PnPDB != null)
                {
                    PnPTable TagFormatsTable = PnPDB.Tables[DRAWINGCATEGORIESTABLE];
                    PnPRow row = TagFormatsTable.NewRow();
                    row[CATEGORYNAME] = cat.Name;
                    row[DISPLAYNAME] = cat.DisplayName;
                    TagFormatsTable.Rows.Add(row);
                }
                return true;
            }
            catch (Exception e)
            {

            }
            return false;
        }

        public bool RemoveDrawingCategory(DrawingCategory cat)
        {
            try
            {
                CheckInitialized();
                PnPDatabase PnPDB = CacheDatabase;
                CheckProjectTable(PnPDB, DRAWINGCATEGORIESTABLE);

                //find all the properties that belong to this category and remove them
                List<DrawingProperty> props = GetDrawingPropertyMetadata(cat.Name);
                foreach (DrawingProperty prop in props)
                {
                    RemoveDrawingProperty(prop);
                }

                //Find the row by reversing engineering the Table select statement and run it on Table
                PnPTable TagFormatsTable = PnPDB.Tables[DRAWINGCATEGORIESTABLE];
                PnPRow[] focusRows = TagFormatsTable.Select(String.Format("{0}={1}",
                                                                        PnPDatabase.ToSQLIdentifier(CATEGORYNAME),
                                                                        PnPDatabase.ToSQLLiteral(cat.Name)));

                foreach (PnPRow row in focusRows)
                {
                    row.Delete();
                }

                return true;
            }
            catch (Exception e)
            {

            }
            return false;
        }

        public bool IsDrawingPropertyExist(DrawingProperty prop)
        {
            return GetDrawingPropertyMetadata(prop.Category, prop.Name) != null;
        }

        public List<DrawingProperty> GetDrawingPropertyMetadata(string catname)
        {
            CheckInitialized();
            List<DrawingProperty> retVal = new List<DrawingProperty>();
            PnPDatabase PnPDB = DataLinksManager.GetPnPDatabase();
            CheckProjectTable(PnPDB, DRAWINGSTABLE);
            PnPTable ptTable = PnPDB.Tables[DRAWINGSTABLE];
            foreach (PnPColumn col in ptTable.Columns)
            {
                DrawingProperty tmpprop = TableColumnToDrawingProperty(col);
                if (String.Compare(tmpprop.Category, catname, true) == 0)
                    retVal.Add(tmpprop);
            }
            return retVal;
        }

        /// <summary>
        /// sDrawing may be a drawing GUID or a file name. Every failure gives an empty list. Pairs
        /// come in column order, with null cells as empty strings. A failure on one column skips
        /// only that column.
        /// </summary>
        public List<KeyValuePair<string, string>> GetDrawingProperties(string sDrawing, string sCategoryName)
        {
            List<KeyValuePair<string, string>> retList = new List<KeyValuePair<string, string>>();

            if (!Isloaded())
            {
                return retList;
            }

            try
            {
                CheckInitialized();
                string guid = String.Empty;
                if (IsGuid(sDrawing))
                {
                    guid = sDrawing; //we assume the drawing GUID is being passed
                }
                else
                {
                    //otherwise we assume the DWG name is being supplied and we have to convert to guid

                    PnPProjectDrawing pnpdwg = GetDwgFile(sDrawing);
                    if (pnpdwg == null)
                    {
                        return retList;
                    }

                    guid = pnpdwg.DrawingGuid;

                }

                DataLinksManager dlman = DataLinksManager;
                int pnpdwgfileid = dlman.GetDrawingId(guid);

                PnPDatabase PnPDB = dlman.GetPnPDatabase();
                CheckProjectTable(PnPDB, DRAWINGSTABLE);

                // Get the row with the given index
                PnPTable table = PnPDB.Tables[DRAWINGSTABLE];
                // The row is found by the drawing id that DataLinksManager maps from the GUID.
                PnPRow row = table.Rows.Find(pnpdwgfileid);
                if (row == null)
                {
                    return retList;
                }

                foreach (PnPColumn col in table.Columns)
                {
                    DrawingProperty drwmeta = TableColumnToDrawingProperty(col);

                    //if we found it, add it, otherwise we should allow the user to add the prop
                    if (String.Compare(drwmeta.Category, sCategoryName, true) == 0)
                    {
                        try
                        {
                            string sVal = (row.IsNull(col.Name)) ? string.Empty : Convert.ToString(row[col.Name]);
                            retList.Add(new KeyValuePair<string, string>(drwmeta.Name, sVal));
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                }

            }

            catch (Exception e)
            {
            }

            return retList;
        }

        /// <summary>
        /// Get the value of a drawing property, 
        /// </summary>
        /// <param name="sDrawing">drawing file name (not full path, and only filenamme) or drawing guid</param>
        /// <param name="sCategoryName">Category name of the drawing property</param>
        /// <param name="sPropertyName">Property name of the drawing property</param>
        /// <param name="sPropertyValue">Value of the drawing property if found, otherwise 
        /// it is an empty string</param>
        /// <returns>true if the value of the drawing property is found, otherwise we return false</returns>
        public bool GetDrawingPropertyValue(string sDrawing, string sCategoryName, string sPropertyName, out string sPropertyValue)
        {
            sPropertyValue = string.Empty;

            if (!Isloaded())
            {
                return false;
            }

            try
            {
                CheckInitialized();

                // Unlike GetDrawingProperties, sDrawing goes straight to GetDwgFile with no GUID
                // test.
                PnPProjectDrawing pnpdwg = GetDwgFile(sDrawing);
                if (pnpdwg == null)
                {
                    return false;
                }

                DataLinksManager dlman = DataLinksManager;
                int pnpdwgfileid = dlman.GetDrawingId(pnpdwg.DrawingGuid);

                PnPDatabase PnPDB = dlman.GetPnPDatabase();
                CheckProjectTable(PnPDB, DRAWINGSTABLE);

                PnPTable table = PnPDB.Tables[DRAWINGSTABLE];
                string columnName = FindColumnNameByDrawingPropertyName(sCategoryName, sPropertyName);
                // The column is checked before the row lookup. A non-string cell throws on the
                // cast, leaving the value empty and returning false.
                if (!table.Columns.Contains(columnName))
                    return false;

                // Get the row with the given index
                PnPRow row = table.Rows.Find(pnpdwgfileid);
                if (row == null)
                    return false;

                sPropertyValue = (row.IsNull(columnName)) ? string.Empty : (string)row[columnName];
                return true;
            }
            catch(Exception e)
            {}

            return false;
        }

        public void SetDrawingProperties(string sDwgFileName, string sCategory, List<KeyValuePair<string, string>> properties)
        {
            // One call per pair, in list order. Individual failures are not reported.
            foreach (KeyValuePair<string, string> val in properties)
                SetDrawingPropertyValue(sDwgFileName, sCategory,val.Key, val.Value);
        }

        #endregion Class methods

        #endregion Drawing Properties Operations

    }
}
