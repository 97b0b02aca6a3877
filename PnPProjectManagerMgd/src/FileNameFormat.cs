namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// How the user supplies one part of a drawing file name.
    /// </summary>
    public enum FileNameFormatNameType
    {
        FreeText,
        SelectionList
    }

    /// <summary>
    /// One part of the drawing file name format, a row of the FileNameFormat table.
    /// </summary>
    public class FileNameFormat
    {
        private int m_rowId;
        private string m_name;
        private string m_type;
        private int m_length;
        private string m_delimiter;
        private FileNameFormatNameType m_nameType;

        public FileNameFormat(int rowId, string name, string type, int length, string delimiter, bool isSelectionList)
        {
            m_rowId = rowId;
            m_name = name;
            m_type = type;
            m_length = length;
            m_delimiter = delimiter;
            m_nameType = isSelectionList ? FileNameFormatNameType.SelectionList : FileNameFormatNameType.FreeText;
        }

        /// <summary>
        /// Row id in the data cache; 0 or less until the entry has been added.
        /// </summary>
        public int RowId
        {
            get { return m_rowId; }
            set { m_rowId = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public int Length
        {
            get { return m_length; }
            set { m_length = value; }
        }

        public string Delimiter
        {
            get { return m_delimiter; }
            set { m_delimiter = value; }
        }

        public FileNameFormatNameType NameType
        {
            get { return m_nameType; }
            set { m_nameType = value; }
        }
    }
}
