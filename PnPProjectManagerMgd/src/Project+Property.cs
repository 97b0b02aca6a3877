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
        #region Project Properties Operations

        #region Class methods

        /// <summary>
        /// Categories come from CacheDatabase. The display name is taken from the ProjectProperties
        /// string table, keyed by the non-localized category name, and falls back to the
        /// DISPLAYNAME column. A DBNull in either column throws on the cast, and nothing here
        /// catches it.
        /// </summary>
        public List<ProjectCategory> GetProjectCategoryMetadata()
        {
            CheckInitialized();
            List<ProjectCategory> allCategories = new List<ProjectCategory>();

            PnPDatabase pnpdb = CacheDatabase;
            CheckProjectTable(pnpdb, PROJECTCATEGORIESTABLE);
            PnPTable ptTable = pnpdb.Tables[PROJECTCATEGORIESTABLE];
            PnPRow[] rows = ptTable.Select();

            foreach (PnPRow eachRow in rows)
            {
                // Get Project Category Name (non localized) from the project data tables

                string sCategoryName = (string)eachRow[CATEGORYNAME];

                // Get localized Project Category Name (if available) from the string tables
                //
                string strLocName = String.Empty;
                m_OwnerPlantProject.GetStringTableReader().FindLocalizedString(AppStringTableReader.StringTableType.ProjectProperties, sCategoryName, ref strLocName);

                // If we cannot find the localized category name in the string tables, simply use the same name
                // stored in this (project) table
                //
                if (String.IsNullOrEmpty(strLocName))
                {
                    strLocName = (string)eachRow[DISPLAYNAME];
                }

                ProjectCategory singleCategory = new ProjectCategory(sCategoryName, strLocName);
                allCategories.Add(singleCategory);
            }
            return allCategories;
        }

        public bool HasProjectCategories()
        {
            // The full category list is rebuilt on every call.
            List<ProjectCategory> allCategories = GetProjectCategoryMetadata();
            return allCategories.Count > 0;
        }

        public bool ProjectCategoryExists(string catname)
        {
            List<ProjectCategory> allCategories = GetProjectCategoryMetadata();
            foreach (ProjectCategory cat in allCategories)
            {
                if (String.Compare(cat.Name, catname, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// There is no duplicate check, so callers use ProjectCategoryExists first. The new row is
        /// added but not accepted.
        /// </summary>
        public bool AddProjectCategory(ProjectCategory cat)
        {
            try
            {
                CheckInitialized();
                PnPDatabase PnPDB = CacheDatabase;
                CheckProjectTable(PnPDB, PROJECTCATEGORIESTABLE);
                if ((PnPDB != null) && PnPDB.Tables.Contains(PROJECTCATEGORIESTABLE))
                {
                    PnPTable TagFormatsTable = PnPDB.Tables[PROJECTCATEGORIESTABLE];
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

        /// <summary>
        /// Property columns are removed before the category rows. TableColumnToProjectProperty
        /// parses unattributed column names against the current category list. Once the category
        /// row is gone, columns named category_property would read as General and would no longer
        /// be found for removal. The result of each RemoveProjectProperty is ignored.
        /// </summary>
        public bool RemoveProjectCategory(ProjectCategory cat)
        {
            try
            {
                CheckInitialized();
                PnPDatabase PnPDB = CacheDatabase;
                CheckProjectTable(PnPDB, PROJECTCATEGORIESTABLE);

                //find all the properties that belong to this category and remove them
                List<ProjectProperty> props = GetProjectPropertyMetadata(cat.Name);
                foreach (ProjectProperty prop in props)
                {
                    RemoveProjectProperty(prop);
                }

                //Find the row by reversing engineering the Table select statement and run it on Table
                PnPTable TagFormatsTable = PnPDB.Tables[PROJECTCATEGORIESTABLE];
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

        public bool IsProjectPropertyExist(ProjectProperty prop)
        {
            return GetProjectPropertyMetadata(prop.Category, prop.Name) != null;
        }

        /// <summary>
        /// The column is resolved through its ProjectCategory and ProjectProperty attributes, with
        /// the generated name as a fallback. Returns false when no such column exists.
        /// </summary>
        public bool RemoveProjectProperty(ProjectProperty prop)
        {
            //find the acutal column name that corresponds to this ProjectProperty
            //we cannot directly map from ProjectProperty to PnPColumn since
            //the column name also store the category name into the column name.
            try
            {
                CheckInitialized();
                PnPDatabase PnPDB = DataLinksManager.GetPnPDatabase();
                CheckProjectTable(PnPDB, PROJECTTABLE);
                PnPTable ptTable = PnPDB.Tables[PROJECTTABLE];
                string colname = FindColumnNameByProjectPropertyName(prop.Category, prop.Name);
                if (ptTable.Columns.Contains(colname))
                {
                    ptTable.Columns.Remove(colname);
                    return true;
                }
            }
            catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// MakeColumnNameFromProjectPropertyName already avoids existing column names, so adding
        /// the same category and property twice creates a second, suffixed column. Callers use
        /// IsProjectPropertyExist first.
        /// </summary>
        public bool AddProjectProperty(ProjectProperty prjprop)
        {
            try
            {
                CheckInitialized();
                PnPDatabase PnPDB = DataLinksManager.GetPnPDatabase();
                CheckProjectTable(PnPDB, PROJECTTABLE);
                PnPTable ptTable = PnPDB.Tables[PROJECTTABLE];
                //use always string type for now
                PnPColumn colProp = null;
                string newcolname = MakeColumnNameFromProjectPropertyName(prjprop.Category, prjprop.Name);
                if (!ptTable.Columns.Contains(newcolname))
                {

                    colProp = new PnPColumn(newcolname, typeof(string), PnPDatabase.MaxStringValueLength);
                    ptTable.Columns.Add(colProp);
                    // The true category and name are stored as attributes because the column name
                    // may be truncated or suffixed. FindColumnNameByProjectPropertyName matches on
                    // these attributes.
                    ptTable.SetColumnAttribute(colProp.Name, "ProjectCategory", prjprop.Category);
                    ptTable.SetColumnAttribute(colProp.Name, "ProjectProperty", prjprop.Name);
                    ptTable.SetColumnAttribute(colProp.Name, PnPDatabase.DisplayNameAttribute, prjprop.DisplayName);
                    ptTable.SetColumnAttribute(colProp.Name, "Description", prjprop.Description);
                    return true;
                }
            }
            catch (Exception e)
            {

            }

            return false;
        }

        public List<ProjectProperty> GetProjectPropertyMetadata(string catname)
        {
            CheckInitialized();
            PnPDatabase PnPDB = DataLinksManager.GetPnPDatabase();
            CheckProjectTable(PnPDB, PROJECTTABLE);
            PnPTable ptTable = PnPDB.Tables[PROJECTTABLE];

            List<ProjectProperty> retVal = new List<ProjectProperty>();
            // Every column of the project table is mapped, including ones that are not custom
            // properties. A column without attributes lands in its parsed category or in General.
            foreach (PnPColumn col in ptTable.Columns)
            {
                ProjectProperty tmpprop = TableColumnToProjectProperty(col);
                if (String.Compare(tmpprop.Category, catname, true) == 0)
                    retVal.Add(tmpprop);
            }
            return retVal;
        }

        public ProjectProperty GetProjectPropertyMetadata(string catname, string propname)
        {
            List<ProjectProperty> recs = GetProjectPropertyMetadata(catname);
            foreach (ProjectProperty prop in recs)
            {
                if (String.Compare(propname, prop.Name, true) == 0)
                    return prop;
            }
            return null;
        }

        public string GetProjectPropertyValue(ProjectProperty prop)
        {
            CheckInitialized();
            PnPRow row = ProjectRow;
            if (row == null)
                return String.Empty;

            string colname = FindColumnNameByProjectPropertyName(prop.Category, prop.Name);
            // A null cell, a missing column or a non-string value all yield an empty string. A
            // blank value cannot be told apart from a missing property.
            try
            {
                if (!row.IsNull(colname))
                    return (string)row[colname];
            }
            catch
            {
            }
            return String.Empty; // Blank value
        }

        // For classic properties, this will set the member variables as well as the project table


        public bool SetProjectPropertyValue(ProjectProperty prop, string value)
        {

            // The name and description fields are updated before the table write, so they change
            // even when the write fails.
            if (String.Compare(prop.Category, GENERALCATEGORY, true) == 0 && String.Compare(prop.Name, PROJECTNAMECOLUMN, true) == 0)
                m_projName = value;

            if (String.Compare(prop.Category, GENERALCATEGORY, true) == 0 && String.Compare(prop.Name, PROJECTDESCRIPTIONCOLUMN, true) == 0)
                m_projDescription = value;


            return SetProjectPropertyValueV1(prop, value);
        }

        public bool SetProjectPropertyValue(string sCategoryName, string sPropertyName, string sPropertyValue)
        {
            ProjectProperty prjprop = new ProjectProperty(sCategoryName, sPropertyName);
            return SetProjectPropertyValue(prjprop,sPropertyValue);
        }

        // New version of cache project
        private bool SetProjectPropertyValueV1(ProjectProperty prop, string value)
        {
            CheckInitialized();
            PnPRow row = ProjectRow;
            if (row == null)
                return false;

            string colname = FindColumnNameByProjectPropertyName(prop.Category, prop.Name);
            try
            {
                object curvalue = row[colname];
                // Null clears the cell. A non-null value is written only when it differs, by
                // case-sensitive comparison, from the current value's string form. A missing
                // column throws and returns false.
                if (value == null)
                {
                    if (!Convert.IsDBNull(curvalue))
                        row[colname] = DBNull.Value;
                }
                else if (String.Compare(value, Convert.ToString(curvalue)) != 0)
                {
                    row[colname] = value;
                }
                return true;
            }
            catch
            {
            }
            return false;
        }
        
        #endregion Class methods

        #region Supporting Methods
        /**
         * Genearte a string name based on the category + '_' + propname
         * The rule to generate unique column name in acdatalink is not well defined
         * and we had known problems of this simple method
         */
        private string ProjectPropertyNameToTableName(string cat, string prop)
        {
            // General properties use the bare property name. Any other category gives
            // category_property, for example "Process" and "Rating" give "Process_Rating".
            bool bGeneral = String.Compare(GENERALCATEGORY, cat, true) == 0;
            string retName;
            if (bGeneral)
                retName = prop;
            else
                retName = cat + "_" + prop;
            return retName;
        }

        /**
         * Calling this function for each column creation would be slow
         * because there are two open table for each call
         */
        private string MakeColumnNameFromProjectPropertyName(string cat, string prop)
        {

            // If the database or project table is absent, the name is returned untruncated and
            // unchecked.
            string proposedName = ProjectPropertyNameToTableName(cat, prop);
            PnPDatabase PnPDB = DataLinksManager.GetPnPDatabase();
            if ((PnPDB != null) && PnPDB.Tables.Contains(PROJECTTABLE))
            {
                PnPTable ptTable = PnPDB.Tables[PROJECTTABLE];
                //truncate name if necessary
                if (proposedName.Length > PnPDatabase.MaxColumnNameLength)
                    proposedName = proposedName.Substring(0, PnPDatabase.MaxColumnNameLength);
                //Ensure name is not conflicting with an existing column
                int count = 1;
                // Suffixes accumulate rather than replace. If "Cat_Prop" is taken, the next try is
                // "Cat_Prop1", then "Cat_Prop12", then "Cat_Prop123". At the length limit, the
                // name is cut to leave room for the digits of count.
                while (ptTable.Columns.Contains(proposedName))
                {
                    //Prevent overflow beyond maxcolumnnamelength while prefixing numbers
                    if (proposedName.Length + count.ToString().Length > PnPDatabase.MaxColumnNameLength)
                    {
                        //truncate it first
                        proposedName = proposedName.Substring(0, PnPDatabase.MaxColumnNameLength - count.ToString().Length);
                    }
                    proposedName = proposedName + count;
                    count++;
                }
            }
            return proposedName;
        }

        /**
         * This function is used to find the matching column name in the data tables for a project
         * TAG property given the category and property name.
         * The original assumption is that the column name is unique, and thus category and prop
         * are encoded into the column name. This will become troublesome when custom project property
         * are added. 
         * 
         * To support multiple project properties with the same column name but different category
         * we use the column attribute 'ProjectCategory' and 'ProjectProperty' to match the column name
         * with category + '_' + column name
         */
        private string FindColumnNameByProjectPropertyName(string cat, string prop)
        {
            // The first column whose attributes match case-insensitively wins.
            PnPDatabase PnPDB = DataLinksManager.GetPnPDatabase();
            if ((PnPDB != null) && PnPDB.Tables.Contains(PROJECTTABLE))
            {
                PnPTable ptTable = PnPDB.Tables[PROJECTTABLE];
                foreach (PnPColumn col in ptTable.Columns)
                {
                    string thisCat = ptTable.GetColumnAttribute(col.Name, "ProjectCategory");
                    string thisProp = ptTable.GetColumnAttribute(col.Name, "ProjectProperty");
                    if ((String.Compare(cat, thisCat, true) == 0) &&
                        (String.Compare(prop, thisProp, true) == 0))
                    {
                        return col.Name;
                    }
                }
            }
            // The fallback rebuilds the plain name without truncation or suffix. A column that was
            // renamed on creation can only be found through its attributes.
            bool bGeneral = String.Compare(GENERALCATEGORY, cat, true) == 0;
            string retName;
            if (bGeneral)
                retName = prop;
            else
                retName = cat + "_" + prop;

            return retName;
        }

        private ProjectProperty TableColumnToProjectProperty(PnPColumn col)
        {
            string thisCat = string.Empty;
            string thisProp = string.Empty;
            if (col.Table != null)//just in case something failed
            {
                thisCat = col.Table.GetColumnAttribute(col.Name, "ProjectCategory");
                thisProp = col.Table.GetColumnAttribute(col.Name, "ProjectProperty");
            }

            //some project table does not have column attribute ProjectProperty nor ProjectCategory
            //we try to parse column name
            if (string.IsNullOrEmpty(thisCat) && string.IsNullOrEmpty(thisProp))
            {
                string colName = col.Name;
                List<ProjectCategory> catList = GetProjectCategoryMetadata();
                foreach (ProjectCategory cat in catList)
                {
                    thisCat = string.Empty;
                    thisProp = string.Empty;
                    // The category must start the column name and be followed by '_'. The length
                    // test keeps the index inside colName. The first matching category in list
                    // order wins, so with categories "A" and "A_B", "A_B_C" maps to whichever
                    // comes first.
                    int index = colName.IndexOf(cat.Name, StringComparison.InvariantCultureIgnoreCase);
                    //find a prefix of the category before '_'
                    if (index == 0
                        && (cat.Name.Length < colName.Length)
                        && colName[cat.Name.Length] == '_')
                    {
                        thisCat = cat.Name;
                        thisProp = colName.Substring(cat.Name.Length + 1);
                        break;
                    }
                }
                //if we still cannot find a category for this, just set it to general
                if (string.IsNullOrEmpty(thisCat))
                {
                    thisCat = GENERALCATEGORY; 
                    thisProp = colName; //whole column name is prop name
                }
            }

            ProjectProperty retProp = new ProjectProperty();
            retProp.Name = thisProp;
            retProp.Category = thisCat;
            retProp.Description = "";

            {
                string sLocName = string.Empty;
                // Localization is keyed by property name only, so same-named properties in
                // different categories share a localized display name. Display name priority is:
                // localized string, then the column attribute, then the property name.
                if (m_OwnerPlantProject.GetStringTableReader().FindLocalizedString(AppStringTableReader.StringTableType.ProjectPropertyName, thisProp, ref sLocName))
                {
                    if (!string.IsNullOrEmpty(sLocName))
                        retProp.DisplayName = sLocName;
                }

                if (col.Table != null)
                {
                    if (string.IsNullOrEmpty(retProp.DisplayName))
                    {
                        retProp.DisplayName = col.Table.GetColumnAttribute(col.Name, PnPDatabase.DisplayNameAttribute);
                    }
                    retProp.Description = col.Table.GetColumnAttribute(col.Name, "Description");
                }

                if (string.IsNullOrEmpty(retProp.DisplayName))
                {
                    retProp.DisplayName = thisProp; //otherwise just use the propname
                }

                return retProp;
            }

        }
        #endregion Supporting methods
        #endregion Project property operations
    }
}
