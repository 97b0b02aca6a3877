/*
 * Plain settable holders for two kinds of project settings: automatic numbering counters, and
 * typicals that pair an instrument type key with a detail drawing. No member here validates or
 * computes anything, so callers do the numbering arithmetic and any key checks.
 */
namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// An automatic numbering counter (ProjectAutogen/AutogenItem or DrawingAutogenItem): each
    /// next value is LastUsed + Increment.
    /// </summary>
    public class AutogenProperty
    {
        private string m_key;
        private string m_displayName;
        private string m_description;
        /// <summary>
        /// With these defaults a new counter steps by 1 from 0, so its first value is 1. The
        /// setters accept any int, zero and negative increments included, without checks.
        /// </summary>
        private int m_lastUsed = 0;
        private int m_increment = 1;

        public string Key
        {
            get { return m_key; }
            set { m_key = value; }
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

        public int LastUsed
        {
            get { return m_lastUsed; }
            set { m_lastUsed = value; }
        }

        public int Increment
        {
            get { return m_increment; }
            set { m_increment = value; }
        }
    }

    /// <summary>
    /// A typical (Typicals/TypicalItem): an instrument type key with its detail drawing.
    /// </summary>
    public class Typical
    {
        /// <summary>
        /// Nothing here enforces that keys are unique or non-empty.
        /// </summary>
        private string m_key;
        private string m_description;
        private PnPProjectDrawing m_detail;

        public string Key
        {
            get { return m_key; }
            set { m_key = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public PnPProjectDrawing Detail
        {
            get { return m_detail; }
            set { m_detail = value; }
        }
    }
}
