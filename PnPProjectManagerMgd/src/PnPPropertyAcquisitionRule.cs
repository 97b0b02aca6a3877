using System;
using Autodesk.ZenlaTro.ProjectManager.Acquisition;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// Rule that keeps one column of a class filled from a property of related rows. Its
    /// operator is an assignment of ColumnName from a related-table-column variable. It is stored
    /// with the other project rules (the project enlists the type for serialization).
    /// </summary>
    [Serializable]
    public class PnPPropertyAcquisitionRule : PnPClassRule
    {
        private string m_colname;
        private bool m_initializeOnly;

        public PnPPropertyAcquisitionRule()
        {
        }

        public PnPPropertyAcquisitionRule(string name, string classname, string colname)
            : base(name, classname)
        {
            m_colname = colname;
        }

        /// <summary>
        /// The acquired column of the rule's class.
        /// </summary>
        public string ColumnName
        {
            get { return m_colname; }
            set { m_colname = value; }
        }

        public bool InitializeOnly
        {
            get { return m_initializeOnly; }
            set { m_initializeOnly = value; }
        }

        /// <summary>
        /// The name under which the rule of a class column is kept in the rules collection.
        /// </summary>
        public static string MakeRuleName(string classname, string colname)
        {
            return string.Format("Acquisition:{0}.{1}", classname, colname);
        }

        /// <summary>
        /// Sets the operator: ColumnName = source property, read from any related row or, with a
        /// relationship, from the rows in its source role.
        /// </summary>
        public void SetSource(PnPProperty source, PnPAcquisitionRelationship relationship)
        {
            PnPVariable sourceVar;
            if (relationship != null && !string.IsNullOrEmpty(relationship.RelationshipTypeName))
            {
                sourceVar = new PnPRelatedTableColumn(relationship.RelationshipTypeName, relationship.SourceRole,
                    relationship.TargetRole, source.ClassName, source.PropertyName);
            }
            else
            {
                sourceVar = new PnPAnyRelatedTableColumn(source.ClassName, source.PropertyName);
            }
            Operator = new PnPAssignment(new PnPTableColumn(m_colname), sourceVar);
            m_Validated = false;
        }

        /// <summary>
        /// The definition this rule stands for, read back from its operator.
        /// </summary>
        public PnPAcquisitionDefinition ToDefinition()
        {
            PnPProperty source = null;
            PnPAcquisitionRelationship relationship = null;
            PnPAssignment assign = Operator as PnPAssignment;
            if (assign != null)
            {
                PnPRelatedTableColumn related = assign.Source as PnPRelatedTableColumn;
                PnPAnyRelatedTableColumn anyRelated = assign.Source as PnPAnyRelatedTableColumn;
                if (related != null)
                {
                    source = new PnPProperty(related.TableName, related.ColumnName);
                    relationship = new PnPAcquisitionRelationship(related.RelationshipTypeName, related.SourceRole, related.TargetRole);
                }
                else if (anyRelated != null)
                {
                    source = new PnPProperty(anyRelated.TableName, anyRelated.ColumnName);
                }
            }
            return new PnPAcquisitionDefinition(new PnPObjectProperty(Classname, ColumnName), source, InitializeOnly, relationship);
        }

        /// <summary>
        /// Writes the acquired value into ColumnName only when a source value is found; otherwise
        /// the column keeps its value and DBNull.Value is returned.
        /// </summary>
        public override object Execute(PnPExecuteContext ctx)
        {
            PnPAssignment assign = Operator as PnPAssignment;
            if (assign == null || assign.Source == null || assign.Target == null)
            {
                return base.Execute(ctx);
            }
            if (!Validated)
            {
                Validate(ctx);
            }
            object val = assign.Source.Execute(ctx);
            if (val == null || val == DBNull.Value)
            {
                return DBNull.Value;
            }
            ctx.SetVariableValue(assign.Target, val);
            return val;
        }

        public override object Clone()
        {
            PnPPropertyAcquisitionRule newrule = new PnPPropertyAcquisitionRule(Name, Classname, ColumnName);
            newrule.InitializeOnly = InitializeOnly;
            if (Operator != null)
            {
                newrule.Operator = (PnPOperator)Operator.Clone();
            }
            return newrule;
        }
    }
}
