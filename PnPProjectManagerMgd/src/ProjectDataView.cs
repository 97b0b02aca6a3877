/*
 * Holds one saved view as plain settable state: the view's name, the class whose rows it shows, a
 * filter and the ordered column names. Clone returns a separate view whose column list is a new
 * list holding the same strings.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// A saved data view of the project (ProjectDataViews element, written by XmlSerializer):
    /// the rows of one class, filtered, showing the listed columns.
    /// </summary>
    [Serializable]
    public class ProjectDataView : ICloneable
    {
        private string m_name;
        private string m_className;
        private string m_filter;
        private List<string> m_columns = new List<string>();

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string ClassName
        {
            get { return m_className; }
            set { m_className = value; }
        }

        public string Filter
        {
            get { return m_filter; }
            set { m_filter = value; }
        }

        public List<string> Columns
        {
            get { return m_columns; }
            // Assigning null stores an empty list, so Columns never returns null and callers can
            // add to it or iterate it without checking.
            set { m_columns = value ?? new List<string>(); }
        }

        public object Clone()
        {
            ProjectDataView view = new ProjectDataView();
            view.Name = m_name;
            view.ClassName = m_className;
            view.Filter = m_filter;
            view.Columns = new List<string>(m_columns);
            return view;
        }
    }
}
