using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// Runs rules on rows. IsProcessing is true while a rule runs, so the row changes a rule makes
    /// do not fire triggers or acquisitions again.
    /// </summary>
    internal class RuleEngine
    {
        private int m_depth;

        public bool IsProcessing
        {
            get { return m_depth > 0; }
        }

        internal void BeginProcessing()
        {
            m_depth++;
        }

        internal void EndProcessing()
        {
            m_depth--;
        }

        /// <summary>
        /// Runs the rule on row; sourceRow, when given, is the row the change came from. Returns
        /// the rule's result. Exceptions from validation or execution are passed on.
        /// </summary>
        public object Execute(Project project, PnPRule rule, PnPRow row, PnPRow sourceRow)
        {
            PnPProjectExecutionContext ctx = new PnPProjectExecutionContext(row);
            ctx.ProjectObject = project;
            ctx.Rule = rule;
            ctx.SourceRow = sourceRow;
            BeginProcessing();
            try
            {
                return rule.Execute(ctx);
            }
            finally
            {
                EndProcessing();
            }
        }
    }

    /// <summary>
    /// Keeps the project's rules and triggers working: fires the triggers on inserted and updated
    /// rows of the project database, sorts and adds triggers, and purges rules that no longer
    /// validate.
    /// </summary>
    internal class RuleManager
    {
        private Project m_project;
        private RuleEngine m_engine = new RuleEngine();
        private PnPRowChangeMonitor m_monitor;

        public RuleManager(Project project)
        {
            m_project = project;
        }

        public RuleEngine RuleEngine
        {
            get { return m_engine; }
        }

        /// <summary>
        /// Starts firing triggers on row changes of the project database. Calling it again
        /// restarts on the current database.
        /// </summary>
        public void Initialize()
        {
            Terminate();
            PnPDatabase db = GetProjectDatabase(m_project);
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

        /// <summary>
        /// Orders the triggers by table name, keeping the order of triggers on the same table, so
        /// that triggers run in the same order after every load.
        /// </summary>
        public void SortTriggers()
        {
            PnPTriggersCollection triggers = m_project.Triggers;
            // OrderBy is a stable sort.
            List<PnPTrigger> sorted = CopyTriggers(triggers)
                .OrderBy(t => t.TableName ?? string.Empty, StringComparer.InvariantCultureIgnoreCase)
                .ToList();
            triggers.Clear();
            foreach (PnPTrigger trigger in sorted)
            {
                triggers.Add(trigger);
            }
        }

        /// <summary>
        /// Adds a trigger, named after the rule, that runs the rule on every inserted or updated
        /// row of the rule's class. A trigger of that name is replaced.
        /// </summary>
        public void AddSelfTrigger(PnPClassRule rule)
        {
            if (rule == null || string.IsNullOrEmpty(rule.Name))
            {
                return;
            }
            PnPTrigger trigger = new PnPTrigger();
            trigger.Name = rule.Name;
            trigger.RuleName = rule.Name;
            trigger.TableName = rule.Classname;
            trigger.Action = PnPTriggerAction.Insert | PnPTriggerAction.Update;
            trigger.Target = PnPTargetObject.Self;

            PnPTriggersCollection triggers = m_project.Triggers;
            if (triggers.Contains(trigger.Name))
            {
                triggers.Remove(trigger.Name);
            }
            triggers.Add(trigger);
            SortTriggers();
        }

        /// <summary>
        /// Removes the rules that do not validate against the project database (incomplete rules,
        /// rules on missing classes or columns) and the triggers naming a rule that is not there.
        /// </summary>
        public void Purge()
        {
            PnPRulesCollection rules = m_project.Rules;
            PnPDatabase db = GetProjectDatabase(m_project);
            List<string> bad = new List<string>();
            foreach (PnPRule rule in rules)
            {
                try
                {
                    PnPProjectExecutionContext ctx = new PnPProjectExecutionContext();
                    ctx.ProjectObject = m_project;
                    ctx.Database = db;
                    rule.Validate(ctx);
                }
                catch (Exception)
                {
                    bad.Add(rule.Name);
                }
            }
            foreach (string name in bad)
            {
                rules.Remove(name);
            }

            PnPTriggersCollection triggers = m_project.Triggers;
            List<string> dangling = new List<string>();
            foreach (PnPTrigger trigger in triggers)
            {
                if (string.IsNullOrEmpty(trigger.RuleName) || !rules.Contains(trigger.RuleName))
                {
                    dangling.Add(trigger.Name);
                }
            }
            foreach (string name in dangling)
            {
                triggers.Remove(name);
            }
        }

        /// <summary>
        /// Runs the rules of the triggers that fire for this action on this row. Returns how many
        /// rules ran without an exception.
        /// </summary>
        internal int ExecuteTriggers(PnPRow row, PnPTriggerAction action)
        {
            int count = 0;
            if (row == null || row.Table == null)
            {
                return count;
            }
            // A copy, since a rule may change the collection.
            List<PnPTrigger> triggers = CopyTriggers(m_project.Triggers);
            foreach (PnPTrigger trigger in triggers)
            {
                if ((trigger.Action & action) == 0 || string.IsNullOrEmpty(trigger.TableName) ||
                    !IsKindOf(row.Table, trigger.TableName))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(trigger.RuleName) || !m_project.Rules.Contains(trigger.RuleName))
                {
                    continue;
                }
                PnPRule rule = m_project.Rules[trigger.RuleName];
                if (trigger.Target == PnPTargetObject.RelatedObjects)
                {
                    foreach (PnPRow related in GetRelatedRows(row))
                    {
                        count += RunRule(rule, related, row);
                    }
                }
                else
                {
                    count += RunRule(rule, row, null);
                }
            }
            return count;
        }

        private static List<PnPTrigger> CopyTriggers(PnPTriggersCollection triggers)
        {
            List<PnPTrigger> list = new List<PnPTrigger>();
            foreach (PnPTrigger trigger in triggers)
            {
                list.Add(trigger);
            }
            return list;
        }

        private void OnRowChanged(PnPRow row, PnPTriggerAction action)
        {
            if (m_engine.IsProcessing)
            {
                return;
            }
            ExecuteTriggers(row, action);
        }

        private int RunRule(PnPRule rule, PnPRow row, PnPRow sourceRow)
        {
            // A class rule runs only on rows of its class or of a class derived from it.
            PnPClassRule classRule = rule as PnPClassRule;
            if (classRule != null && !string.IsNullOrEmpty(classRule.Classname) && !IsKindOf(row.Table, classRule.Classname))
            {
                return 0;
            }
            try
            {
                m_engine.Execute(m_project, rule, row, sourceRow);
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        internal static bool IsKindOf(PnPTable table, string tabname)
        {
            if (table == null || string.IsNullOrEmpty(tabname))
            {
                return false;
            }
            return PnPDatabase.CompareIdentifiers(table.Name, tabname) == 0 || table.IsKindOf(tabname);
        }

        /// <summary>
        /// The rows on the other side of every relationship the row takes part in.
        /// </summary>
        internal static List<PnPRow> GetRelatedRows(PnPRow row)
        {
            List<PnPRow> result = new List<PnPRow>();
            PnPDatabase db = row.Table.Database;
            if (db == null)
            {
                return result;
            }
            foreach (PnPRelationship rel in db.SelectRowRelationships(row.RowId))
            {
                int other = -1;
                if (rel[0] == row.RowId)
                {
                    other = rel[1];
                }
                else if (rel[1] == row.RowId)
                {
                    other = rel[0];
                }
                if (other == -1)
                {
                    continue;
                }
                PnPRow related = db.GetRow(other);
                if (related != null && !result.Contains(related))
                {
                    result.Add(related);
                }
            }
            return result;
        }

        /// <summary>
        /// The project's data cache database, or null when the project has none (yet).
        /// </summary>
        internal static PnPDatabase GetProjectDatabase(Project project)
        {
            try
            {
                DataLinksManager dlm = project.DataLinksManager;
                return dlm == null ? null : dlm.GetPnPDatabase();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
