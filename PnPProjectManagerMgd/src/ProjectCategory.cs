namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// A project property category, a row of the project categories table.
    /// </summary>
    public class ProjectCategory
    {
        private string m_name;
        private string m_displayName;

        public ProjectCategory(string name, string displayName)
        {
            m_name = name;
            m_displayName = displayName;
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
    }

    /// <summary>
    /// A drawing property category, a row of the drawing categories table.
    /// </summary>
    public class DrawingCategory
    {
        private string m_name;
        private string m_displayName;

        public DrawingCategory(string name, string displayName)
        {
            m_name = name;
            m_displayName = displayName;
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
    }
}
