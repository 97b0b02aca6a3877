using System;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// One row of the drawing work history table. Empty strings and DateTime.MinValue mean
    /// "leave unchanged" when passed to Project.UpdateDrawingHistoryEntry.
    /// </summary>
    public class DrawingHistoryEntry
    {
        private string m_id;
        private string m_author;
        private DateTime m_start;
        private DateTime m_end;
        private string m_status;
        private string m_comments;

        public DrawingHistoryEntry(string id, string author, DateTime startDate, DateTime endDate, string status, string comments)
        {
            m_id = id;
            m_author = author;
            m_start = startDate;
            m_end = endDate;
            m_status = status;
            m_comments = comments;
        }

        /// <summary>
        /// The history guid of the row; empty for an entry not yet added.
        /// </summary>
        public string ID
        {
            get { return m_id; }
        }

        public string Author
        {
            get { return m_author; }
            set { m_author = value; }
        }

        public DateTime StartDate
        {
            get { return m_start; }
            set { m_start = value; }
        }

        public DateTime EndDate
        {
            get { return m_end; }
            set { m_end = value; }
        }

        public string Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public string Comments
        {
            get { return m_comments; }
            set { m_comments = value; }
        }
    }

    /// <summary>
    /// A work history status as stored (Status) and as shown to the user (DisplayName).
    /// </summary>
    public class DrawingHistoryStatus
    {
        private string m_status;
        private string m_displayName;

        public DrawingHistoryStatus(string status, string displayName)
        {
            m_status = status;
            m_displayName = displayName;
        }

        public string Status
        {
            get { return m_status; }
        }

        public string DisplayName
        {
            get { return m_displayName; }
        }
    }
}
