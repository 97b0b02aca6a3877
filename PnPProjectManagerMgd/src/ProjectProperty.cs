/*
 * Plain data holders for property metadata, with no validation. ProjectProperty and
 * DrawingProperty name a table column by category and property name and add an optional display
 * name and description. DrawingCustomProperty is a free name/value pair with a description. Any
 * field that a constructor or setter does not fill stays null.
 */
namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// A project property: a column of the project table, named by category and property.
    /// </summary>
    public class ProjectProperty
    {
        private string m_category;
        private string m_name;
        private string m_displayName;
        private string m_description;

        /// <summary>
        /// Leaves all four fields null until their setters are called.
        /// </summary>
        public ProjectProperty()
        {
        }

        /// <summary>
        /// Sets only the identifying pair; DisplayName and Description stay null until set.
        /// </summary>
        public ProjectProperty(string category, string name)
        {
            m_category = category;
            m_name = name;
        }

        public string Category
        {
            get { return m_category; }
            set { m_category = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
    }

    /// <summary>
    /// A drawing property: a column of the drawings table, named by category and property.
    /// </summary>
    public class DrawingProperty
    {
        private string m_category;
        private string m_name;
        private string m_displayName;
        private string m_description;

        public DrawingProperty()
        {
        }

        /// <summary>
        /// As with ProjectProperty's category/name overload, the display name and description stay
        /// null.
        /// </summary>
        public DrawingProperty(string category, string name)
        {
            m_category = category;
            m_name = name;
        }

        /// <summary>
        /// Fills all four fields in one call; ProjectProperty has no such overload, so its display
        /// name and description are only ever set through the setters.
        /// </summary>
        public DrawingProperty(string category, string name, string displayName, string description)
        {
            m_category = category;
            m_name = name;
            m_displayName = displayName;
            m_description = description;
        }

        public string Category
        {
            get { return m_category; }
            set { m_category = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
    }

    /// <summary>
    /// A name/value pair kept on a drawing's File node in the project XML.
    /// </summary>
    public class DrawingCustomProperty
    {
        /// <summary>
        /// All three fields stay null until set, since the parameterless constructor assigns
        /// nothing.
        /// </summary>
        private string m_name;
        private string m_value;
        private string m_description;

        public DrawingCustomProperty()
        {
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Kept as text whatever the property means, so callers convert it themselves.
        /// </summary>
        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
    }
}
