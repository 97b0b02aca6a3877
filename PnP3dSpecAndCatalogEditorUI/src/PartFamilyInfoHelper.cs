/*
 * Holds the identifying strings of one part family (its part type, id and short description)
 * together with a DataTable that callers attach later through PartFamilyDataTable. Nothing here
 * reads or checks the values.
 */
using System.Data;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class PartFamilyInfoHelper
    {
        public PartFamilyInfoHelper(string partType, string partFamilyId, string partFamilyShortDes)
        {
            m_partType = partType;
            m_partFamilyId = partFamilyId;
            m_partFamilyShortDes = partFamilyShortDes;
        }

        public string PartType
        {
            get { return m_partType; }
            set { m_partType = value; }
        }

        public string PartFamilyId
        {
            get { return m_partFamilyId; }
            set { m_partFamilyId = value; }
        }

        public string PartFamilyShortDescription
        {
            get { return m_partFamilyShortDes; }
            set { m_partFamilyShortDes = value; }
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns a table.
        /// </summary>
        public DataTable PartFamilyDataTable
        {
            get { return m_dataTable; }
            set { m_dataTable = value; }
        }

        private string m_partType;
        private string m_partFamilyId;
        private string m_partFamilyShortDes;
        private DataTable m_dataTable;
    }
}
