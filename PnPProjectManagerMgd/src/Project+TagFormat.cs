using System;
using System.Collections.Specialized;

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

        #region Project TAG Property Operations

        #region Class methods
        /// <summary>
        /// Assigns/creates a TAG format and sets/adds it to the project database for an object class
        /// </summary>
        /// <param name="strValue">The format string value used to assign the TAG property</param>
        /// <param name="strClassName">The object class name the format is to be applied to (including inherited tags)</param>
        /// <param name="strName">The name of the format.  This is how it is referred to in the tag formats table</param>
        public virtual bool SetTagFormat(string strName, string strValue, string strClassName, bool bCommit)
        {
            // Both the format name and the class name are required. The value may be null or
            // empty. On a missing name the method returns false before the database is touched.
            if (string.IsNullOrEmpty(strName) || string.IsNullOrEmpty(strClassName))
            {
                return false;
            }

            CheckInitialized();

            //get the datalinks database
            DataLinksManager dataLinkManager = m_dataLinkManager;
            PnPDatabase PnPDB = dataLinkManager.GetPnPDatabase();
            PnPRowIdArray rowIds = new PnPRowIdArray();

            try
            {
                // An existing row with this name is updated in place, so this method never adds a
                // second row for a name that is already present.
                PnPRow TagFormatRow = GetTagFormatRow(strName);
                if (TagFormatRow != null)
                {
                    TagFormatRow[TAGFORMATSVALUECOLUMN] = strValue;
                    //We only update the class name in the table if clasname does not appear in the class family of the class in the row. 
                    StringCollection classnames = GetNamesInClassHierarchy(strClassName);
                    string rowclassname = TagFormatRow[TAGFORMATSCLASSNAMECOLUMN].ToString();
                    bool found = false;
                    foreach (string name1 in classnames)
                    {
                        if (String.Compare(name1, rowclassname, true) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // The row moves to strClassName only when its stored class is outside that
                        // hierarchy.
                        TagFormatRow[TAGFORMATSCLASSNAMECOLUMN] = strClassName;

                    }
                    //always accept the changes
                    rowIds.AddLast(TagFormatRow.RowId);
                }
                else
                {

                    PnPTable TagFormatsTable = PnPDB.Tables[TAGFORMATSTABLE];
                    PnPRow row = TagFormatsTable.NewRow();

                    row[TAGFORMATSNAMECOLUMN] = strName;
                    row[TAGFORMATSVALUECOLUMN] = strValue;
                    row[TAGFORMATSCLASSNAMECOLUMN] = strClassName;

                    //Add a the new tag format row to the Tagformat table
                    TagFormatsTable.Rows.Add(row);
                    rowIds.AddLast(row.RowId);
                }

                //Accepts the change in memory
                if (bCommit && rowIds.Count > 0)
                {
                    PnPDB.AcceptChanges(rowIds);
                }
                return true;
            }
            catch
            { } //suppress any error, we simply return false if error happens					

            // Any exception ends here with false. Columns already assigned before the failure are
            // not reverted by this method.
            return false;
        }//end SetTagFormat()

        /**
         * Returns a list of TagFormats defined for the object
         *  
         * This method returns a list of all the TagFormat names that might be applied to this object.  
         	Objects all have TAG properties.  The appropriate TAG property for a given object depends on the project.  
         	This method allows you to retrieve a collection of all the tagformats that might be applied to this object.  
         	FLAG should be unset if only tagformats unique to the current project class are desired
        */
        public virtual StringCollection GetTagFormats(string sInputClassName, bool bIncludeInherited)
        {

            StringCollection retCollection = new StringCollection();
            // A null or empty class name gives an empty collection, never null.
            if (string.IsNullOrEmpty(sInputClassName))
                return retCollection;

            CheckInitialized();

            PnPDatabase PnPProjectDB = m_dataLinkManager.GetPnPDatabase();
            if (PnPProjectDB == null)
                return retCollection;

            // The class must exist as a table in the database. Otherwise nothing is returned, even
            // if tag format rows name that class.
            if (!PnPProjectDB.Tables.Contains(sInputClassName))
                return retCollection;

            CheckProjectTable(PnPProjectDB, TAGFORMATSTABLE);

            StringCollection classNames = new StringCollection();

            // With bIncludeInherited the match set covers the whole hierarchy. Without it, only
            // the exact class is matched. Matching is case-insensitive either way.
            if (bIncludeInherited)//Add inherited or inheriting class names
                classNames = GetNamesInClassHierarchy(sInputClassName);
            else
                classNames.Add(sInputClassName);//otherwise we only add the current class name
            string sClassName = string.Empty;


            PnPTable TagFormatsTable = PnPProjectDB.Tables[TAGFORMATSTABLE];

            PnPRow[] focusRows = TagFormatsTable.Select();
            // Every tag format row is scanned in table order. The break adds each row at most
            // once, even if its class name appears twice in classNames.
            foreach (PnPRow tagFormatRow in focusRows)
            {
                sClassName = tagFormatRow[TAGFORMATSCLASSNAMECOLUMN].ToString();
                foreach (string sname in classNames)
                {

                    if (String.Compare(sClassName, sname, true) == 0)
                    {
                        //Add the tagcolumn which should be the name of the tagformat
                        retCollection.Add(tagFormatRow[TAGFORMATSNAMECOLUMN].ToString());

                        break;
                    }
                }

            }

            return retCollection;
        }//End

        /// <summary>
        /// Deletes a TAG format from the project database
        /// </summary>
        /// <param name="tagFormatName">name of the TAG format to delete</param>
        public bool DeleteTagFormat(string tagFormatName, bool bCommit)
        {
            // Only the first row with this name is deleted. Returns false when no row has the
            // name.
            PnPRow row = GetTagFormatRow(tagFormatName);
            PnPRowIdArray rowIds = new PnPRowIdArray();

            //Item was not found so we just return
            if (row == null)
            {
                return false;
            }
            // The row id is taken before Delete and passed to AcceptChanges afterwards.
            rowIds.AddLast(row.RowId);
            row.Delete();

            // Without bCommit the deletion stays pending.
            if (bCommit)
            {
                PnPDatabase PnPDB = m_dataLinkManager.GetPnPDatabase();
                PnPDB.AcceptChanges(rowIds);
            }

            return true;
        }//end DeleteTagFormat()

        /// <summary>
        /// Returns the first row whose name column equals strName, or null. The name goes through
        /// ToSQLLiteral and the column through ToSQLIdentifier, so the name is quoted as a literal
        /// in the filter rather than spliced in raw.
        /// </summary>
        internal PnPRow GetTagFormatRow(string strName)
        {
            CheckInitialized();

            //open the project DB
            PnPDatabase PnPDB = m_dataLinkManager.GetPnPDatabase();
            CheckProjectTable(PnPDB, TAGFORMATSTABLE);
            //Find the row by reversing engineering the Table select statement and run it on Table
            PnPTable TagFormatsTable = PnPDB.Tables[TAGFORMATSTABLE];
            PnPRow[] focusRows = TagFormatsTable.Select(String.Format("{0}={1}",
                                                                    PnPDatabase.ToSQLIdentifier(TAGFORMATSNAMECOLUMN),
                                                                    PnPDatabase.ToSQLLiteral(strName)));
            PnPRow row = null;
            if (focusRows != null && focusRows.Length > 0)
                row = focusRows[0];
            return row;
        }

        #endregion Class methods



        #endregion Project  TAG Property Operations
    }//End Project Class
}//End namespace
