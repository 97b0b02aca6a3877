/*
 * Resolves and assigns rule variables against one data row, acting as the context through which
 * the rule engine calls the overridden GetVariableValue, SetVariableValue, ValidateVariable and
 * ValidateTable. Row is the working row. Table and Database are derived from it on first read and
 * cached, unless they are set directly. Reads dispatch on the variable's type: plain columns come
 * from Row, related-table columns come from linked rows or SourceRow, and object, project and
 * drawing properties come from the Project in ProjectObject. Most failed reads raise
 * OnGetVariableValueFailed with a status and return DBNull.Value instead of throwing, while writes
 * either change Row or raise an object-property event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataLinks;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// Execution context for evaluating the rules.
    /// </summary>
    public class PnPProjectExecutionContext : PnPExecuteContext
    {

        #region Private Variable

        /// <summary>
        /// Must be set before any variable is read or written, because the column branches index it
        /// directly.
        /// </summary>
        private PnPRow m_row= null;

        /// <summary>
        /// An optional second row that the any-related-column lookup tries first; it is consulted
        /// only when Rule is a PnPPropertyAcquisitionRule.
        /// </summary>
        private Autodesk.ZenlaTro.DataObjects.PnPRow m_srcrow = null;

        /// <summary>
        /// SetVariableValue pushes a column name before its row edit and pops it after EndEdit, so
        /// while BeginEdit, the assignment and EndEdit run, the top of the stack names the column
        /// being written.
        /// </summary>
        private Stack<string> m_modifiedcols = new Stack<string>();

        private Autodesk.ZenlaTro.DataObjects.PnPTable m_table = null;

        private PnPRule m_rule = null;

        private PnPDatabase m_db = null;

        /// <summary>
        /// One shared instance created with no row, table or database; everyone who uses
        /// DefaultContext shares its state, including the ModifiedColumns stack.
        /// </summary>
        private static PnPProjectExecutionContext s_ctx = new PnPProjectExecutionContext();

        private Project m_project = null;

        #endregion

        #region Constructor

        public PnPProjectExecutionContext()
        {         
            m_row = null;

            m_srcrow = null;

            m_table = null;

            m_db = null;

            m_rule = null;
        }

        public PnPProjectExecutionContext(PnPRow row)
        {
            m_row = row;

            m_srcrow = null;

            m_table = null;

            m_db = null;

            m_rule = null;
        }

        #endregion

        #region Properties

        public static PnPProjectExecutionContext DefaultContext
        {
            get { return s_ctx; }
        }

        /// <summary>
        /// The project object that we need it in the implementation of project property.
        /// </summary>
        public Project ProjectObject
        {
            get { return m_project; }
            set { m_project = value; }
        }

        public PnPRow Row
        {
            get { return m_row; }
            set { m_row = value; }
        }

        public PnPRow SourceRow
        {
            get { return m_srcrow; }
            set { m_srcrow = value; }
        }

        public PnPTable Table
        {
            get
            {
                // On first read with a Row, the row's table is cached. A later change to Row does
                // not replace a table that is already cached, and ValidateTable can also set it.
                if (m_table == null && this.Row != null)
                {
                    m_table = this.Row.Table;
                }
                return m_table;
            }
            set
            {
                //Significant assumption!
                //
                //The row object which is passed to this constructor must be bound to the
                //destination table (not the source table) so that the user can easily set
                //the value of the columns.
                m_table = value;
            }
        }

        public PnPDatabase Database
        {
            get
            {
                // Derived from Table on first read and cached once it is found. It stays null
                // while neither Table nor Row is available, and then ValidateTable does nothing.
                if (m_db == null)
                {
                    if (this.Table != null)
                        m_db = this.Table.Database;
                }
                return m_db;
            }
            set {  m_db = value; } 
        }

        public PnPRule Rule
        {
            get { return m_rule; }
            set { m_rule=value; }
        }

        public Stack<string> ModifiedColumns
        {
            get { return m_modifiedcols; }
        }

        #endregion

        #region Override Methods


        /// <summary>
        /// The first four variable kinds are matched by exact runtime type, so a subclass of any of
        /// them is not handled by their branches. Project and drawing properties are matched with
        /// 'is' and so also accept subclasses.
        /// </summary>
        public override object GetVariableValue(PnPVariable prop)
        {
            //Here we want to resolve the variable.
            Type alphatype = prop.GetType();
            if (alphatype == typeof(PnPTableColumn))
            {
                PnPTableColumn sp = (PnPTableColumn)prop;

                // A null cell returns DBNull.Value without raising a failure, unlike the other
                // branches.
                if (this.m_row.IsNull(sp.ColumnName))
                {
                    return DBNull.Value;
                }

                return this.m_row[sp.ColumnName];
            }
            else if (alphatype == typeof(PnPAnyRelatedTableColumn))
            {
                // Looks for one consistent value of sp.ColumnName among rows related to Row,
                // trying SourceRow first. retval stays DBNull.Value until a value is found.
                // ambiguous records that two related rows disagree, and sourcerowover records that
                // some candidate row or table carries the column, which decides whether
                // FailedNoSource is also reported.
                PnPAnyRelatedTableColumn sp = (PnPAnyRelatedTableColumn)prop;

                //Well, we will not raise the exception in this case.
                bool ambiguous = false;
                bool anymatched = false;
                object retval = DBNull.Value;
                bool sourcerowover = false;

                if (this.SourceRow != null)
                {
                    // Any exception while reading either row, such as a missing column, is
                    // swallowed, and the relationship scan below runs instead.
                    try
                    {
                        //Find the real value that will be used as the
                        //join expression column.
                        PnPPropertyAcquisitionRule rlacqrule = this.Rule as PnPPropertyAcquisitionRule;

                        object joinexpvalue = null;

                        // The join value is Row's value in the rule's ColumnName. SourceRow
                        // matches only when its sp.ColumnName equals that value: if both hold 100,
                        // then 100 is returned and no relationships are scanned.
                        if (rlacqrule != null && Row != null)
                            joinexpvalue = Row[rlacqrule.ColumnName];

                        if (joinexpvalue != null)
                        {
                            //Here we'll use the source row to do the match.
                            PnPRow tmprow = SourceRow;
                            object value = null;

                            if (tmprow != null)
                            {
                                // Reading the column from SourceRow counts as having a source even
                                // when the value does not match.
                                value = tmprow[sp.ColumnName];
                                //The source row is over!
                                sourcerowover = true;
                            }

                            if (joinexpvalue != null && value != null && value.Equals(joinexpvalue))
                            {
                                retval = value;

                                anymatched = true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                if (!anymatched)
                {
                    //Get the relationships in which this table is
                    //involved.
                    Autodesk.ZenlaTro.DataObjects.PnPRelationship[] rels = this.Database.SelectRowRelationships(this.m_row.RowId);

                    //Iterate the relationship array and retrieve the row
                    //Which has same RowIds.
                    foreach (Autodesk.ZenlaTro.DataObjects.PnPRelationship rel in rels)
                    {
                        // Each relationship is read as a pair of row ids at indexes 0 and 1, and
                        // the id at the other end from Row becomes the candidate. refrow stays -1
                        // when Row's id is at neither index, and that relationship is skipped.
                        int refrow = -1;

                        if (rel[0] == this.m_row.RowId)
                        {
                            refrow = rel[1];
                        }
                        else if (rel[1] == this.m_row.RowId)
                        {
                            refrow = rel[0];
                        }
                        Autodesk.ZenlaTro.DataObjects.PnPTable reftable = null;

                        if (refrow != -1)
                        {

                            // A missing table name, or a table lookup that throws, also leaves
                            // reftable null and skips this relationship.
                            string refrowtable = this.Database.GetRowTableName(refrow);

                            if (!string.IsNullOrEmpty(refrowtable))
                            {
                                try
                                {
                                    reftable = this.Database.Tables[refrowtable];
                                }
                                catch
                                {
                                    reftable = null;
                                }
                            }
                        }

                        if (reftable != null)
                        {
                            if (reftable.IsKindOf(sp.TableName))
                            {
                                // Any matching table that has the column suppresses the
                                // FailedNoSource report, even if its cell turns out null or empty.
                                if (!sourcerowover)
                                    sourcerowover = reftable.AllColumns.Contains(sp.ColumnName);

                                Autodesk.ZenlaTro.DataObjects.PnPRow matchrow = this.Database.GetRow(refrow);

                                //We'll not put the pnp table here!
                                if (matchrow != null && reftable.AllColumns.Contains(sp.ColumnName))
                                {
                                    if (!matchrow.IsNull(sp.ColumnName))
                                    {
                                        object meetval = matchrow[sp.ColumnName];

                                        // Empty strings are skipped as if unset, so they neither
                                        // set retval nor make the result ambiguous.
                                        if (meetval is string)
                                        {
                                            if (((string)meetval).Length == 0)
                                                continue;
                                        }

                                        // Values are compared with Equals: related values 5 and 5
                                        // agree, but 5 then 6 marks the result ambiguous, and the
                                        // loop stops at the end of that iteration.
                                        if (retval != DBNull.Value)
                                        {
                                            if (retval.Equals(meetval) == false)
                                            {
                                                ambiguous = true;
                                            }
                                        }
                                        retval = meetval;
                                    }
                                }
                            }
                        }

                        if (ambiguous)
                            break;
                    }
                }

                //Make the retval by specifying the error code.
                if (ambiguous)
                {
                    // When related rows disagree, the read reports FailedUnresolvable only and
                    // returns DBNull.Value.
                    this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedUnresolvable, prop));
                    return System.DBNull.Value;
                }

                if (retval == DBNull.Value)
                {
                    // When nothing is found, FailedUnassigned is raised first and then
                    // FailedNoSource if no candidate carried the column at all, so a handler can
                    // receive two events for one read.
                    this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedUnassigned, prop));

                    if (!sourcerowover)
                        this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedNoSource, prop));
                    return DBNull.Value;
                }
                else
                    return retval;

            }
            else if (alphatype == typeof(PnPRelatedTableColumn))
            {
                PnPRelatedTableColumn spr = (PnPRelatedTableColumn)prop;

                // Follows one named relationship type instead of all relationships. An unknown
                // type, or a role missing from it, is reported only as unassigned.
                if (this.Database.RelationshipTypes.Contains(spr.RelationshipTypeName) == false)
                {
                    this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedUnassigned, prop));
                    return DBNull.Value;
                }

                Autodesk.ZenlaTro.DataObjects.PnPRelationshipType reltype = this.Database.RelationshipTypes[spr.RelationshipTypeName];

                if (reltype.RoleTypes.Contains(spr.SourceRole) == false || reltype.RoleTypes.Contains(spr.TargetRole) == false)
                {
                    this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedUnassigned, prop));
                    return DBNull.Value;
                }

                // Passes Row's id paired with TargetRole and asks for the ids of rows in
                // SourceRole.
                int[] neededrow = reltype.FindRelatedRows(new KeyValuePair<string, int>(spr.TargetRole, this.m_row.RowId), spr.SourceRole);

                bool ambiguous = false;

                //As long as the column matches, we get it.
                bool anymatched = false;
                object retval = DBNull.Value;

                foreach (int row in neededrow)
                {
                    Autodesk.ZenlaTro.DataObjects.PnPRow prow = this.Database.GetRow(row);

                    if (prow != null && prow.Table.IsKindOf(spr.TableName))
                    {
                        // Here anymatched only means that some related row's table has the column,
                        // not that a value was found; it drives the FailedNoSource report below.
                        if (!anymatched)
                            anymatched = prow.Table.AllColumns.Contains(spr.ColumnName);

                        //Get a matching column in this row.
                        //We'll not put the pnp table here!
                        if (prow.Table.AllColumns.Contains(spr.ColumnName) && !prow.IsNull(spr.ColumnName))
                        {
                            object meetval = prow[spr.ColumnName];

                            if (meetval is string)
                            {
                                if (((string)meetval).Length == 0)
                                    continue;
                            }
                            // Unlike the any-related branch, this loop breaks at the first value
                            // that disagrees.
                            if (retval != DBNull.Value)
                            {
                                //We have to compare with Equals, because sometimes meetval is a DateTime
                                //and comparing the ToString() results of DateTime values is not correct.
                                if (!retval.Equals(meetval))
                                {
                                    ambiguous = true;
                                    break;
                                }
                            }
                            retval = meetval;
                        }
                    }
                }

                if (ambiguous)
                {
                    this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedUnresolvable, prop));
                    return System.DBNull.Value;
                }

                if (retval == DBNull.Value)
                {
                    this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedUnassigned, prop));
                    // If there is no column, then there is no name to find.
                    if (!anymatched)
                        this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedNoSource, prop));
                    return DBNull.Value;
                }
                else
                    return retval;
            }

            else if (alphatype == typeof(PnPObjectProperty))
            {
                PnPObjectProperty sp = (PnPObjectProperty)prop;

                // Object properties are resolved by the project's event handlers. The event
                // carries the row id, category and property name, and a handler that sets
                // Processed supplies Value; an event that nobody processes falls through to the
                // generic Failed report.
                PnPObjectPropertyEventArgs e = new PnPObjectPropertyEventArgs(this.ProjectObject,this.Row.RowId,sp.CategoryName,sp.PropertyName,
                        PnPObjectPropertyEventType.GetValue);
                //raise the event 
                this.ProjectObject.FireObjectPropertyEvent(e);

                if (e.Processed)
                {
                    return e.Value;
                }
            }
            else if (prop is PnPProjectProperty)
            {
                PnPProjectProperty prjfunc = prop as PnPProjectProperty;

                // An empty or missing project property value is reported as unassigned, so this
                // branch never returns an empty string.
                string retstrValue = this.ProjectObject.GetProjectPropertyValue(new ProjectProperty(prjfunc.CategoryName, prjfunc.PropertyName));

                if (string.IsNullOrEmpty(retstrValue))
                {
                    this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedUnassigned, prop));
                    return System.DBNull.Value;
                }
                return retstrValue;
            }
            else if (prop is PnPDrawingProperty)
            {
                // Any exception in this branch not caught inside it is swallowed and ends in the
                // generic Failed report below.
                try
                {
                    //Get the drawing GUIDs which are assigned
                    //to given component.
                    DataLinksManager dlm = ProjectObject.DataLinksManager;

                    // A row with no drawing links, or an empty list of linked objects, returns
                    // DBNull.Value without raising any failure.
                    if (dlm != null && !dlm.HasLinks(Row.RowId))
                    {
                        return DBNull.Value;
                    }

                    PpObjectIdArray idarray = dlm.FindAcPpObjectIds(Row.RowId);

                    if (idarray == null || idarray.Count == 0)
                        return DBNull.Value;

                    string retString = string.Empty;
                    bool multValue = false;

                    // Each linked object adds its drawing's property value. Objects whose drawing
                    // GUID read throws DLException, or whose value is empty, are skipped.
                    foreach (PpObjectId odid in idarray)
                    {

                        string guid = string.Empty;

                        try
                        {
                            guid = dlm.GetDrawingGuid(odid.DwgId);
                        }
                        catch (DLException)
                        {
                        }
                        if (!string.IsNullOrEmpty(guid))
                        {

                            PnPDrawingProperty dwgprop = prop as PnPDrawingProperty;

                            //Suppose that project object is the
                            //right one.
                            string propval = string.Empty;

                            this.ProjectObject.GetDrawingPropertyValue(guid, dwgprop.CategoryName, dwgprop.PropertyName, out propval);

                            if (!string.IsNullOrEmpty(propval))
                            {
                                // Values are compared ordinally and are case-sensitive: objects in
                                // two drawings with 'A' and 'B' make the result unresolvable,
                                // while 'A' and 'A' return 'A'.
                                if (!string.IsNullOrEmpty(retString) && !string.Equals(retString, propval))
                                {
                                    multValue = true;
                                }
                                retString = propval;
                            }
                        }
                    }
                    if (multValue)
                    {
                        this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedUnresolvable, prop));
                        return DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(retString))
                    {
                        this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.FailedUnassigned, prop));
                        return DBNull.Value;
                    }
                    else
                    {
                        return retString;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Reached for variable kinds that no branch handles, for object-property events that
            // no handler processed, and for exceptions in the drawing branch.
            this.OnGetVariableValueFailed(new VariableOperationFailedEventArgs(VariableOperationStatus.Failed, prop));
            return DBNull.Value;
        }

        /// <summary>
        /// Only plain table columns and object properties can be written; any other variable kind
        /// is ignored without a report.
        /// </summary>
        public override void SetVariableValue(PnPVariable prop, object val)
        {
            Type alphatype = prop.GetType();
            if (alphatype == typeof(PnPTableColumn))
            {
                PnPTableColumn sp = (PnPTableColumn)prop;

                // The write is skipped when the current value already equals the new one, so no
                // edit starts and nothing is pushed on ModifiedColumns.
                if (this.m_row[sp.ColumnName].Equals(val) == false)
                {
                    this.m_modifiedcols.Push(sp.ColumnName);
                    this.m_row.BeginEdit();

                    // A value the column rejects with ArgumentException or InvalidCastException is
                    // replaced by DBNull.Value, so a bad value clears the cell instead of failing
                    // the rule.
                    try
                    {
                        this.m_row[sp.ColumnName] = val;
                    }
                    catch (ArgumentException)
                    {
                        //Ok. May be the table column type is string.
                        //In such a case, we need to set the row value to be
                        //empty.
                        this.m_row[sp.ColumnName] = DBNull.Value;
                    }
                    catch (InvalidCastException)
                    {
                        this.m_row[sp.ColumnName] = DBNull.Value;
                        // for some reason this exception happens sometimes even though the type is right.
                    }

                    this.m_row.EndEdit();
                    this.m_modifiedcols.Pop();
                }
            }
            else if (alphatype == typeof(PnPObjectProperty))
            {
                // The write goes to the project's handlers as a SetValue event carrying the new
                // value. Processed is not checked, so nothing here shows whether the value was
                // stored.
                PnPObjectProperty sp = (PnPObjectProperty)prop;

                PnPObjectPropertyEventArgs e = new PnPObjectPropertyEventArgs(this.ProjectObject, this.Row.RowId, sp.CategoryName, sp.PropertyName,
                        PnPObjectPropertyEventType.SetValue);
                e.Value = val;

                //raise the event 
                this.ProjectObject.FireObjectPropertyEvent(e);
            }

        }

        /// <summary>
        /// Only plain table columns are checked, and when no table is known the check is skipped
        /// and nothing is thrown.
        /// </summary>
        public override void ValidateVariable(PnPVariable prop)
        {
            if (prop.GetType() == typeof(PnPTableColumn))
            {
                //Here we need to validate the column.
                PnPTableColumn tprop = (PnPTableColumn)prop;

                PnPTable mytable = this.Table;

                if (mytable != null)
                {
                    if (!mytable.AllColumns.Contains(tprop.ColumnName))
                    {
                        string msg = string.Format(LocalResources.IDS_ERR_COLUMN_NOT_EXISTS, tprop.ColumnName, mytable.Name);
                        throw new Exception(msg);
                    }
                }
            }
        }

        public override void ValidateTable(string tabname)
        {
            //Note!
            //This call will never throw the exception if this object is created through
            //default constructor!
            if (this.Database != null)
            {
                // On success the validated table becomes Table, so later column checks in
                // ValidateVariable use it. Database was already cached by this point and does not
                // change.
                if (!this.Database.Tables.Contains(tabname))
                {
                    string msg = string.Format(LocalResources.IDS_ERR_TABLE_NOT_EXISTS, tabname);
                    throw new Exception(msg);
                }
                else
                    this.Table = this.Database.Tables[tabname];
            }
        }

        #endregion

    }
}
