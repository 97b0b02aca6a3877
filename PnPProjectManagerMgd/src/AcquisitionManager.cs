/*
 * Manages acquisition for a project. Definitions are stored as acquisition rules in the project's
 * rule collection and are matched by class and column name without regard to case. Through
 * FindRuleDerived, a rule on a base class also applies to classes derived from it. Initialize
 * creates a row-change monitor that calls OnRowChanged: an inserted row runs its own rules through
 * AcquireRow, and any other change runs the rules of related rows through PassOnFromSource. Both
 * paths end in Run, which skips properties marked Overridden. SetAcquisitionStatus writes the
 * status text between BeginProcessing and EndProcessing, and OnRowChanged ignores changes made
 * while the engine reports processing, so that write is not acted on.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.ProjectManager.Acquisition;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// Property acquisition of a project: a column of a class takes its value from a property of
    /// related rows. Definitions are PnPPropertyAcquisitionRule objects in the project's rules;
    /// the per-row status lives in the row's AcquisitionProperties column as
    /// "Property=Status;..." (only properties that are not Acquired are listed).
    /// </summary>
    internal class AcquisitionManager
    {
        /// <summary>
        /// Its Rules collection holds every definition, and its database is the one the monitor
        /// watches.
        /// </summary>
        private Project m_project;
        /// <summary>
        /// Null until Initialize finds a project database, and null again after Terminate; while it
        /// is set, every row change reaches OnRowChanged.
        /// </summary>
        private PnPRowChangeMonitor m_monitor;

        public AcquisitionManager(Project project)
        {
            m_project = project;
        }

        /// <summary>
        /// Starts acquiring values on row changes: an inserted row takes the values of its
        /// acquired properties, and an updated row passes its values on to the related rows that
        /// acquire from it.
        /// </summary>
        public void Initialize()
        {
            // Disposing any earlier monitor first means that calling Initialize twice leaves one
            // subscription, and each change is not handled twice.
            Terminate();
            PnPDatabase db = RuleManager.GetProjectDatabase(m_project);
            // Without a project database no monitor is made, and GetRow also returns null, so only
            // UpdateExternalAcquisitionValues, which reads the data links database, can still
            // acquire values.
            if (db != null)
            {
                m_monitor = new PnPRowChangeMonitor(db, OnRowChanged);
            }
        }

        public void Terminate()
        {
            if (m_monitor != null)
            {
                m_monitor.Dispose();
                m_monitor = null;
            }
        }

        #region Definitions

        /// <summary>
        /// Creates or changes the rule for exactly this class and column. When a project database
        /// exists, both the target and the source must name existing columns. A null initializeOnly
        /// keeps the rule's current setting, and relConstraint is handed to the rule as it is.
        /// </summary>
        public bool SetAcquisitionSource(PnPObjectProperty property, PnPProperty sourceProperty, bool? initializeOnly,
            PnPAcquisitionRelationship relConstraint)
        {
            if (!IsValid(property) || sourceProperty == null ||
                !ColumnExists(sourceProperty.ClassName, sourceProperty.PropertyName))
            {
                return false;
            }
            // FindRule rather than FindRuleDerived: a rule inherited from a base class is left
            // untouched, and a new rule is added on this class, which FindRuleDerived then finds
            // first.
            PnPPropertyAcquisitionRule rule = FindRule(property.CategoryName, property.PropertyName);
            if (rule == null)
            {
                rule = new PnPPropertyAcquisitionRule(
                    PnPPropertyAcquisitionRule.MakeRuleName(property.CategoryName, property.PropertyName),
                    property.CategoryName, property.PropertyName);
                // A rule that already holds the generated name but was not found by FindRule is
                // removed, so Add does not meet a duplicate name.
                if (m_project.Rules.Contains(rule.Name))
                {
                    m_project.Rules.Remove(rule.Name);
                }
                m_project.Rules.Add(rule);
            }
            rule.SetSource(sourceProperty, relConstraint);
            if (initializeOnly.HasValue)
            {
                rule.InitializeOnly = initializeOnly.Value;
            }
            return true;
        }

        public bool IsAcquisitionProperty(PnPObjectProperty property)
        {
            return property != null && IsAcquisitionProperty(property.CategoryName, property.PropertyName);
        }

        /// <summary>
        /// True also when the property is acquired through a base class.
        /// </summary>
        public bool IsAcquisitionProperty(string className, string propertyName)
        {
            return FindRuleDerived(className, propertyName) != null;
        }

        public bool SetAcquisitionIsInitializeOnly(PnPObjectProperty property, bool initializeOnly)
        {
            // Only a rule defined on this exact class is changed. A property acquired only through
            // a base class returns false, because the base rule also serves every other derived
            // class.
            PnPPropertyAcquisitionRule rule = property == null ? null : FindRule(property.CategoryName, property.PropertyName);
            if (rule == null)
            {
                return false;
            }
            rule.InitializeOnly = initializeOnly;
            return true;
        }

        /// <summary>
        /// The setting in effect for the property, inherited from a base class if need be; null
        /// when the property is not acquired.
        /// </summary>
        public bool? GetAcquisitionIsInitializeOnly(PnPObjectProperty property)
        {
            PnPPropertyAcquisitionRule rule = property == null ? null : FindRuleDerived(property.CategoryName, property.PropertyName);
            if (rule == null)
            {
                return null;
            }
            return rule.InitializeOnly;
        }

        /// <summary>
        /// Adds a definition for a property that has none of its own; false otherwise.
        /// </summary>
        public bool AddAcquisitionDefinition(PnPAcquisitionDefinition definition)
        {
            // This fails only when the same class already has a definition. A property acquired
            // through a base class can still get its own definition, which FindRuleDerived then
            // prefers.
            if (definition == null || !IsValid(definition.Property) ||
                FindRule(definition.Property.CategoryName, definition.Property.PropertyName) != null)
            {
                return false;
            }
            // Definition.InitializeOnly is a plain bool, so the rule's setting is always written
            // here.
            return SetAcquisitionSource(definition.Property, definition.Source, definition.InitializeOnly, definition.Relationship);
        }

        public bool RemoveAcquisitionDefinition(PnPObjectProperty property)
        {
            // Only the rule on this exact class is removed; a base-class rule, if there is one,
            // applies to the property again afterwards.
            PnPPropertyAcquisitionRule rule = property == null ? null : FindRule(property.CategoryName, property.PropertyName);
            if (rule == null)
            {
                return false;
            }
            m_project.Rules.Remove(rule.Name);
            return true;
        }

        public List<PnPAcquisitionDefinition> GetAcquisitionDefinitions()
        {
            List<PnPAcquisitionDefinition> list = new List<PnPAcquisitionDefinition>();
            // One definition for each acquisition rule of every class, in the order of the rule
            // collection.
            foreach (PnPPropertyAcquisitionRule rule in GetRules())
            {
                list.Add(rule.ToDefinition());
            }
            return list;
        }

        /// <summary>
        /// The definition made on exactly this class; null when there is none.
        /// </summary>
        public PnPAcquisitionDefinition GetAcquisitionDefinition(PnPObjectProperty property)
        {
            PnPPropertyAcquisitionRule rule = property == null ? null : FindRule(property.CategoryName, property.PropertyName);
            return rule == null ? null : rule.ToDefinition();
        }

        /// <summary>
        /// The definition in effect: the class's own or the nearest base class's.
        /// </summary>
        public PnPAcquisitionDefinition GetAcquisitionDefinitionDerived(PnPObjectProperty property)
        {
            PnPPropertyAcquisitionRule rule = property == null ? null : FindRuleDerived(property.CategoryName, property.PropertyName);
            return rule == null ? null : rule.ToDefinition();
        }

        #endregion

        #region Row status and values

        public bool SetAcquisitionStatus(int rowid, string propertyName, AcquisitionStatus status)
        {
            PnPRow row = GetRow(rowid);
            // False when the row is missing, when its class does not acquire the property, or when
            // its table has no status column.
            if (row == null || FindRuleDerived(row.Table.Name, propertyName) == null ||
                !row.Table.AllColumns.Contains(Project.ACQUISITIONCOLUMN))
            {
                return false;
            }
            // Keys compare without regard to case, so "tag" and "Tag" are one entry. Example: the
            // column holds "Size=Overridden" and Tag is set to Overridden, giving both entries
            // joined by ';'; setting Size back to Acquired then leaves "Tag=Overridden".
            Dictionary<string, AcquisitionStatus> states = ReadStates(row);
            if (status == AcquisitionStatus.Acquired)
            {
                states.Remove(propertyName);
            }
            else
            {
                states[propertyName] = status;
            }
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, AcquisitionStatus> state in states)
            {
                parts.Add(state.Key + "=" + state.Value.ToString());
            }
            string text = string.Join(";", parts.ToArray());

            // While processing is active, OnRowChanged returns at once, so the write below starts
            // no acquisition and passes nothing on.
            RuleEngine engine = m_project.RuleManager.RuleEngine;
            engine.BeginProcessing(); // the status write is no data change to act on
            try
            {
                // No entries left join to an empty string, which is stored as DBNull so that
                // ReadStates finds no states.
                if (text.Length == 0)
                {
                    row[Project.ACQUISITIONCOLUMN] = DBNull.Value;
                }
                else
                {
                    row[Project.ACQUISITIONCOLUMN] = text;
                }
            }
            catch (Exception)
            {
                return false; // e.g. longer than the column allows
            }
            finally
            {
                // Ending in finally keeps a failed write from leaving the engine processing, which
                // would make OnRowChanged ignore every later change.
                engine.EndProcessing();
            }
            return true;
        }

        public AcquisitionStatus? GetAcquisitionStatus(int rowid, string propertyName)
        {
            // A rowid of zero or less, or a missing database, gives null, the same as a class that
            // does not acquire the property.
            return GetAcquisitionStatus(GetRow(rowid), propertyName);
        }

        /// <summary>
        /// Null when the row's class does not acquire the property; Acquired unless a status was
        /// stored for it.
        /// </summary>
        public AcquisitionStatus? GetAcquisitionStatus(PnPRow row, string propertyName)
        {
            if (row == null || row.Table == null || FindRuleDerived(row.Table.Name, propertyName) == null)
            {
                return null;
            }
            AcquisitionStatus status;
            if (ReadStates(row).TryGetValue(propertyName, out status))
            {
                return status;
            }
            return AcquisitionStatus.Acquired;
        }

        /// <summary>
        /// Takes the property's value from its source again, even when it is initialize-only or
        /// overridden; an overridden property is Acquired again afterwards. False when no source
        /// value was found.
        /// </summary>
        public bool RefreshAcquisitionValue(int rowid, string propertyName)
        {
            PnPRow row = GetRow(rowid);
            if (row == null)
            {
                return false;
            }
            // The rule is looked up through the class hierarchy, so a property acquired through a
            // base class can be refreshed too.
            PnPPropertyAcquisitionRule rule = FindRuleDerived(row.Table.Name, propertyName);
            if (rule == null)
            {
                return false;
            }
            object val;
            try
            {
                // Unlike Run, no status check comes first, so the rule runs even for overridden or
                // initialize-only properties. The result of Execute is the source value, and null
                // or DBNull counts as none found.
                val = m_project.RuleManager.RuleEngine.Execute(m_project, rule, row, null);
            }
            catch (Exception)
            {
                return false;
            }
            if (val == null || val == DBNull.Value)
            {
                return false;
            }
            // The override is cleared only after a value was obtained, so a refresh that finds no
            // value leaves it in place.
            if (GetAcquisitionStatus(row, propertyName) == AcquisitionStatus.Overridden)
            {
                SetAcquisitionStatus(rowid, propertyName, AcquisitionStatus.Acquired);
            }
            return true;
        }

        /// <summary>
        /// Acquires again every acquired property of the drawing's rows in the given tables,
        /// except initialize-only and overridden ones.
        /// </summary>
        public bool UpdateExternalAcquisitionValues(int dwgId, StringCollection tblNames)
        {
            DataLinksManager dlm = m_project.DataLinksManager;
            // A drawing id of zero or less is refused. Names of tables the database lacks are
            // skipped below and do not count as failures.
            if (dlm == null || tblNames == null || dwgId <= 0)
            {
                return false;
            }
            PnPDatabase db = dlm.GetPnPDatabase();
            bool ok = true;
            foreach (string tblName in tblNames)
            {
                if (!db.Tables.Contains(tblName))
                {
                    continue;
                }
                // A failure in one table makes the result false, but the loop goes on with the
                // remaining tables.
                try
                {
                    foreach (int rowid in dlm.SelectAcPpRowIds(dwgId, tblName))
                    {
                        // Passing false skips initialize-only rules, and Run skips overridden
                        // properties.
                        AcquireRow(db.GetRow(rowid), false, null);
                    }
                }
                catch (Exception)
                {
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Same for the rows rids (all rows when null) of one table of the drawing, and only for
        /// the properties acquired through relationshipName (through any relationship when it is
        /// empty).
        /// </summary>
        public bool UpdateExternalAcquisitionValues(int dwgId, string tblName, string relationshipName, PnPRowIdArray rids)
        {
            DataLinksManager dlm = m_project.DataLinksManager;
            if (dlm == null || dwgId <= 0 || string.IsNullOrEmpty(tblName))
            {
                return false;
            }
            PnPDatabase db = dlm.GetPnPDatabase();
            if (!db.Tables.Contains(tblName))
            {
                return false;
            }
            try
            {
                // Only rows of this drawing are processed. With rids {5, 9} and drawing rows {5,
                // 7}, only row 5 runs; with rids null, rows 5 and 7 run.
                PnPRowIdArray dwgRows = dlm.SelectAcPpRowIds(dwgId, tblName);
                foreach (int rowid in (rids ?? dwgRows))
                {
                    if (dwgRows.Contains(rowid))
                    {
                        AcquireRow(db.GetRow(rowid), false, relationshipName);
                    }
                }
            }
            catch (Exception)
            {
                // The first exception stops the remaining rows; rows already processed keep their
                // new values.
                return false;
            }
            return true;
        }

        #endregion

        #region Execution

        private void OnRowChanged(PnPRow row, PnPTriggerAction action)
        {
            // Changes made while the engine reports processing, such as the status write in
            // SetAcquisitionStatus, are not acted on.
            if (m_project.RuleManager.RuleEngine.IsProcessing)
            {
                return;
            }
            // Only an insert initializes the row itself, initialize-only rules included; any other
            // action treats the row as a possible source for related rows.
            if (action == PnPTriggerAction.Insert)
            {
                AcquireRow(row, true, null);
            }
            else
            {
                PassOnFromSource(row);
            }
        }

        /// <summary>
        /// Runs the acquisition rules of the row's class hierarchy on the row. Initialize-only
        /// rules run only when initializing; overridden properties are skipped.
        /// </summary>
        private void AcquireRow(PnPRow row, bool initializing, string relationshipName)
        {
            if (row == null || row.Table == null)
            {
                return;
            }
            // GetRulesFor returns every rule whose class the table is a kind of, base-class rules
            // included, in the order of the rule collection.
            foreach (PnPPropertyAcquisitionRule rule in GetRulesFor(row.Table))
            {
                if (!initializing && rule.InitializeOnly)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(relationshipName))
                {
                    // With a relationship filter, a rule without a relationship constraint is
                    // skipped, and so is a rule for another relationship type; names are compared
                    // with PnPDatabase.CompareIdentifiers.
                    PnPAcquisitionRelationship rel = rule.ToDefinition().Relationship;
                    if (rel == null || PnPDatabase.CompareIdentifiers(rel.RelationshipTypeName, relationshipName) != 0)
                    {
                        continue;
                    }
                }
                // No source row is given, so the engine gets only the target row.
                Run(rule, row, null);
            }
        }

        /// <summary>
        /// Passes the values of a changed row on to the related rows whose acquired properties
        /// have the row's class as their source.
        /// </summary>
        private void PassOnFromSource(PnPRow source)
        {
            if (source == null || source.Table == null)
            {
                return;
            }
            // Each related row is a possible target. Its rules apply only when the changed row's
            // table is a kind of the rule's source class.
            foreach (PnPRow target in RuleManager.GetRelatedRows(source))
            {
                foreach (PnPPropertyAcquisitionRule rule in GetRulesFor(target.Table))
                {
                    PnPProperty from = rule.ToDefinition().Source;
                    // Initialize-only rules pass nothing on after a change; such values change
                    // only on insert or through RefreshAcquisitionValue.
                    if (rule.InitializeOnly || from == null || !RuleManager.IsKindOf(source.Table, from.ClassName))
                    {
                        continue;
                    }
                    // The changed row goes to the engine as the source of the value.
                    Run(rule, target, source);
                }
            }
        }

        /// <summary>
        /// The common last step of change-driven and update-driven acquisition. An Overridden
        /// property is left as it is, and an exception from one rule is caught, so the caller's
        /// loop goes on with the other rules.
        /// </summary>
        private void Run(PnPPropertyAcquisitionRule rule, PnPRow row, PnPRow source)
        {
            // The status is looked up under the rule's column name, the same key
            // SetAcquisitionStatus stores under.
            if (GetAcquisitionStatus(row, rule.ColumnName) == AcquisitionStatus.Overridden)
            {
                return;
            }
            try
            {
                m_project.RuleManager.RuleEngine.Execute(m_project, rule, row, source);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Helpers

        private List<PnPPropertyAcquisitionRule> GetRules()
        {
            List<PnPPropertyAcquisitionRule> list = new List<PnPPropertyAcquisitionRule>();
            // The rules are filtered by type on every call and nothing is cached, so added or
            // removed rules take effect at once.
            foreach (PnPRule rule in m_project.Rules)
            {
                PnPPropertyAcquisitionRule acq = rule as PnPPropertyAcquisitionRule;
                if (acq != null)
                {
                    list.Add(acq);
                }
            }
            return list;
        }

        private List<PnPPropertyAcquisitionRule> GetRulesFor(PnPTable table)
        {
            List<PnPPropertyAcquisitionRule> list = new List<PnPPropertyAcquisitionRule>();
            foreach (PnPPropertyAcquisitionRule rule in GetRules())
            {
                if (RuleManager.IsKindOf(table, rule.Classname))
                {
                    list.Add(rule);
                }
            }
            return list;
        }

        private PnPPropertyAcquisitionRule FindRule(string className, string propertyName)
        {
            foreach (PnPPropertyAcquisitionRule rule in GetRules())
            {
                // Both names are compared without regard to case, and the first matching rule in
                // collection order wins.
                if (string.Compare(rule.Classname, className, true) == 0 &&
                    string.Compare(rule.ColumnName, propertyName, true) == 0)
                {
                    return rule;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks in the class and then in its base classes, nearest first.
        /// </summary>
        private PnPPropertyAcquisitionRule FindRuleDerived(string className, string propertyName)
        {
            // Empty names never match, so status and refresh calls with an empty property name
            // give null or false.
            if (string.IsNullOrEmpty(className) || string.IsNullOrEmpty(propertyName))
            {
                return null;
            }
            StringCollection classes = null;
            try
            {
                classes = m_project.GetNamesInClassHierarchy(className);
            }
            catch (Exception)
            {
            }
            // When the hierarchy cannot be read or comes back empty, only the class itself is
            // searched.
            if (classes == null || classes.Count == 0)
            {
                classes = new StringCollection();
                classes.Add(className);
            }
            foreach (string name in classes)
            {
                PnPPropertyAcquisitionRule rule = FindRule(name, propertyName);
                if (rule != null)
                {
                    return rule;
                }
            }
            return null;
        }

        private bool IsValid(PnPObjectProperty property)
        {
            // A null property, empty names, or a column the project database lacks make a property
            // invalid.
            return property != null && ColumnExists(property.CategoryName, property.PropertyName);
        }

        /// <summary>
        /// Checks names against the project database; without one only non-empty names are asked.
        /// </summary>
        private bool ColumnExists(string className, string propertyName)
        {
            if (string.IsNullOrEmpty(className) || string.IsNullOrEmpty(propertyName))
            {
                return false;
            }
            PnPDatabase db = RuleManager.GetProjectDatabase(m_project);
            if (db == null)
            {
                return true;
            }
            return db.Tables.Contains(className) && db.Tables[className].AllColumns.Contains(propertyName);
        }

        private PnPRow GetRow(int rowid)
        {
            PnPDatabase db = RuleManager.GetProjectDatabase(m_project);
            // Ids of zero or less return null without asking the database.
            if (db == null || rowid <= 0)
            {
                return null;
            }
            return db.GetRow(rowid);
        }

        /// <summary>
        /// Parses the "Property=Status;..." text. A part with no '=', or with '=' first, or with an
        /// unknown status, is skipped, and a later duplicate replaces an earlier one. Example:
        /// "Tag=Overridden;bad;=x;Size=1" gives Tag→Overridden and Size→Overridden, because
        /// Enum.TryParse also accepts the number 1.
        /// </summary>
        private static Dictionary<string, AcquisitionStatus> ReadStates(PnPRow row)
        {
            Dictionary<string, AcquisitionStatus> states =
                new Dictionary<string, AcquisitionStatus>(StringComparer.InvariantCultureIgnoreCase);
            // A table without the column, or a null value in it, gives an empty dictionary, so
            // every property reads as Acquired.
            if (!row.Table.AllColumns.Contains(Project.ACQUISITIONCOLUMN) || row.IsNull(Project.ACQUISITIONCOLUMN))
            {
                return states;
            }
            foreach (string part in Convert.ToString(row[Project.ACQUISITIONCOLUMN]).Split(';'))
            {
                int eq = part.IndexOf('=');
                AcquisitionStatus status;
                if (eq > 0 && Enum.TryParse(part.Substring(eq + 1), out status))
                {
                    states[part.Substring(0, eq)] = status;
                }
            }
            return states;
        }

        #endregion
    }
}
