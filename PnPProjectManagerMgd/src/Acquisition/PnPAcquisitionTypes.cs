using System;

namespace Autodesk.ZenlaTro.ProjectManager.Acquisition
{
    /// <summary>
    /// State of one acquired property on one row, kept in the row's AcquisitionProperties column.
    /// </summary>
    public enum AcquisitionStatus
    {
        /// <summary>The value follows its source.</summary>
        Acquired = 0,
        /// <summary>The value was set by hand; acquisition leaves it alone until it is refreshed.</summary>
        Overridden = 1
    }

    /// <summary>
    /// A property (column) of a class (table): the source an acquired value is taken from.
    /// </summary>
    public class PnPProperty
    {
        private string m_className;
        private string m_propertyName;

        public PnPProperty()
        {
        }

        public PnPProperty(string className, string propertyName)
        {
            m_className = className;
            m_propertyName = propertyName;
        }

        public string ClassName
        {
            get { return m_className; }
            set { m_className = value; }
        }

        public string PropertyName
        {
            get { return m_propertyName; }
            set { m_propertyName = value; }
        }
    }

    /// <summary>
    /// Restricts acquisition to sources related through one relationship type: the acquiring row
    /// plays TargetRole and the source row SourceRole.
    /// </summary>
    public class PnPAcquisitionRelationship
    {
        private string m_relationshipTypeName;
        private string m_sourceRole;
        private string m_targetRole;

        public PnPAcquisitionRelationship()
        {
        }

        public PnPAcquisitionRelationship(string relationshipTypeName, string sourceRole, string targetRole)
        {
            m_relationshipTypeName = relationshipTypeName;
            m_sourceRole = sourceRole;
            m_targetRole = targetRole;
        }

        public string RelationshipTypeName
        {
            get { return m_relationshipTypeName; }
            set { m_relationshipTypeName = value; }
        }

        public string SourceRole
        {
            get { return m_sourceRole; }
            set { m_sourceRole = value; }
        }

        public string TargetRole
        {
            get { return m_targetRole; }
            set { m_targetRole = value; }
        }
    }

    /// <summary>
    /// Says that Property (category = class name, property = column) takes its value from Source
    /// on related rows; with InitializeOnly the value is taken only when a row is inserted or
    /// refreshed. Relationship is null when any related row may be the source.
    /// </summary>
    public class PnPAcquisitionDefinition
    {
        private PnPObjectProperty m_property;
        private PnPProperty m_source;
        private bool m_initializeOnly;
        private PnPAcquisitionRelationship m_relationship;

        public PnPAcquisitionDefinition()
        {
        }

        public PnPAcquisitionDefinition(PnPObjectProperty property, PnPProperty source, bool initializeOnly,
            PnPAcquisitionRelationship relationship)
        {
            m_property = property;
            m_source = source;
            m_initializeOnly = initializeOnly;
            m_relationship = relationship;
        }

        public PnPObjectProperty Property
        {
            get { return m_property; }
            set { m_property = value; }
        }

        public PnPProperty Source
        {
            get { return m_source; }
            set { m_source = value; }
        }

        public bool InitializeOnly
        {
            get { return m_initializeOnly; }
            set { m_initializeOnly = value; }
        }

        public PnPAcquisitionRelationship Relationship
        {
            get { return m_relationship; }
            set { m_relationship = value; }
        }
    }
}
