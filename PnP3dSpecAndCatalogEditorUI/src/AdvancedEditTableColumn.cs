/*
 * Describes one column of an editable table: its internal name, display name, associated port
 * name, property type, and whether it is read-only and visible. Four constructors fill different
 * subsets of these settings and give the rest default values. Every setting stays changeable
 * afterwards through its property.
 */
using System;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    internal class AdvancedEditTableColumn
    {
        private bool m_readonly;
        private string m_portName;
        private string m_columnName;
        private string m_columnDisplayName;
        private eSizeComponentPropType m_type;
        private bool m_visible;
        
        /// <summary>
        /// Full constructor; the caller supplies every setting.
        /// </summary>
        public AdvancedEditTableColumn(string columnName, string columnDispName, 
            string portName, eSizeComponentPropType type, bool isreadonly, bool visible)
        {
            m_columnName = columnName;
            m_columnDisplayName = columnDispName;
            m_portName = portName;
            m_type = type;
            m_readonly = isreadonly;
            m_visible = visible;
        }

        /// <summary>
        /// Same as the full constructor, but the column defaults to editable and visible.
        /// </summary>
        public AdvancedEditTableColumn(string columnName, string columnDispName, string portName,
            eSizeComponentPropType type)
        {
            m_columnName = columnName;
            m_columnDisplayName = columnDispName;
            m_portName = portName;
            m_type = type;
            m_readonly = false;
            m_visible = true;
        }

        /// <summary>
        /// For columns with no port: PortName becomes an empty string rather than null.
        /// </summary>
        public AdvancedEditTableColumn(string columnName, string columnDispName, eSizeComponentPropType type,
            bool isreadonly, bool visible)
        {
            m_columnName = columnName;
            m_columnDisplayName = columnDispName;
            m_portName = string.Empty;
            m_readonly = isreadonly;
            m_type = type;
            m_visible = visible;
        }

        /// <summary>
        /// The display name reuses the column name, so a column built as ("Size", port, type) shows
        /// "Size". The column is editable and visible.
        /// </summary>
        public AdvancedEditTableColumn(string columnName, string portName, eSizeComponentPropType type)
        {
            m_columnName = columnName;
            m_columnDisplayName = columnName;
            m_portName = portName;
            m_readonly = false;
            m_type = type;
            m_visible = true;
        }
        /// <summary>
        /// No setter validates its value, so null names are stored as given.
        /// </summary>
        public bool IsReadOnly { get { return m_readonly; } set { m_readonly = value; } }
        public string PortName { get { return m_portName; } set { m_portName = value; } }
        public string ColumnName { get { return m_columnName; } set { m_columnName = value; } }
        public string ColumnDisplayName { get { return m_columnDisplayName; } set { m_columnDisplayName = value; } }
        public eSizeComponentPropType Type { get { return m_type; } set { m_type = value; } }
        public bool Visible { get { return m_visible; } set { m_visible = value; } }
    }
}
