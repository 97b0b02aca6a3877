/*
 * Pairs a table column name with a PartPortProperty and a flag marking it as a family property,
 * all freely readable and writable through the properties below.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    internal class PropertyTableColumn
    {
        private bool m_isFamilyProp;
        private string m_columnName;
        private PartPortProperty m_ppp;

        public PropertyTableColumn(string columnName, PartPortProperty ppp, bool isFamilyProp)
        {
            this.m_columnName = columnName;
            this.m_ppp = ppp;
            this.m_isFamilyProp = isFamilyProp;
        }

        /// <summary>
        /// Behaves like the three-argument constructor with the family flag left false.
        /// </summary>
        public PropertyTableColumn(string columnName, PartPortProperty ppp)
        {
            this.m_columnName = columnName;
            this.m_ppp = ppp;
            this.m_isFamilyProp = false;
        }

        /// <summary>
        /// Starts with an empty name and no PartPortProperty, so code reading PPP must handle null
        /// until it is set.
        /// </summary>
        public PropertyTableColumn()
        {
            this.m_columnName = string.Empty;
            this.m_ppp = null;
            this.m_isFamilyProp = false;
        }

        public bool isFamilyProp
        {
            get { return this.m_isFamilyProp; }
            set { this.m_isFamilyProp = value; }
        }

        public string ColumnName
        {
            get { return this.m_columnName; }
            set { this.m_columnName = value; }
        }

        /// <summary>
        /// The setter does no checks, so null or any other value replaces the stored property.
        /// </summary>
        public PartPortProperty PPP
        {
            get { return this.m_ppp; }
            set { this.m_ppp = value; }
        }
    }
}
