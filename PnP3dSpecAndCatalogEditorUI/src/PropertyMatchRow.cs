/*
 * Holds one property's internal name, display name and two flags, which the constructor sets
 * together, and exposes a read-only inverse of the PropertyCumpolsary flag.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class PropertyMatchRow
    {
        #region Private Data Members
        private bool m_bPropertyRequired = false;
        private bool m_bPropertyCumpolsary = false;
        public string PropertyName
        {
            get { return m_sPropertyName; }
            set { m_sPropertyName = value; }
        }
        public string PropertyDisplayName
        {
            get { return m_sPropertyDisplayName; }
            set { m_sPropertyDisplayName = value; }
        }
        public bool PropertyRequired
        {
            get { return m_bPropertyRequired; }
            set { m_bPropertyRequired = value; }
        }
        public bool PropertyCumpolsary
        {
            get { return m_bPropertyCumpolsary; }
            set { m_bPropertyCumpolsary = value; }
        }

        /// <summary>
        /// Has no setter or field of its own and is recomputed from m_bPropertyCumpolsary on every
        /// read, so setting PropertyCumpolsary to true makes this false.
        /// </summary>
        public bool PropertyNotCumpolsary
        {
            get
            {
                return !m_bPropertyCumpolsary;
            }
        }
        #endregion

        #region Private member attributes
        /// <summary>
        /// Both names start as empty strings, but the constructor overwrites them with whatever it
        /// receives, so null can still end up stored.
        /// </summary>
        private string m_sPropertyName = string.Empty;
        private string m_sPropertyDisplayName = string.Empty;
        #endregion

        /// <summary>
        /// Assigns through the property setters, which store each value unchecked.
        /// </summary>
        public PropertyMatchRow(string sPropertyName, string sPropertyDisplayName, bool bPropertyRequired, bool bPropertyCumpolsary)
        {
            PropertyName = sPropertyName;
            PropertyDisplayName = sPropertyDisplayName;
            PropertyRequired = bPropertyRequired;
            PropertyCumpolsary = bPropertyCumpolsary;
        }
    }
}
