using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// This class is used to hold the modifications to the specs.
    /// Basically a dictionary of 
    /// TheSpecificationId -> a valve size mapping info.
    /// Or something like TheSpecificationId -> ValveMappingInfo.
    /// </summary>
    public class SpecModificationCollection
    {
        /// <summary>
        /// We don't use xml to save the data, instead we use in memory.
        /// </summary>
        Dictionary<string, VavleFamilyMappingInfo> m_dic;
        /// <summary>
        /// The map starts empty, and Clear empties it again.
        /// </summary>
        public SpecModificationCollection()
        {
            m_dic = new Dictionary<string, VavleFamilyMappingInfo>();
        }

        public void Clear()
        {
            if (m_dic != null)
            {
                m_dic.Clear();
            }

        }
    }

    /// <summary>
    /// Size mapping for one valve family, identified by its GUID. IsModified starts false.
    /// </summary>
    public class VavleFamilyMappingInfo
    {
        public VavleFamilyMappingInfo(string guid)
        {
            FamilyGuid = guid;
            IsModified = false;
        }

        #region Properties

        public string FamilyGuid { get; set; }


        /// <summary>
        /// indicate if the valve is added or is modified, if it is false,
        ///but it's in the mapping xml file. Then means it's deleted.
        /// </summary>
        public bool IsModified { get; set; }


        private System.Data.DataTable m_SizeMappingTable;
        
        public System.Data.DataTable SizeMappingTable
        {
            get
            {
                return m_SizeMappingTable;
            }
            // Stores a copy: Clone takes the schema, then each row is imported, so later edits to
            // the caller's table do not reach this one. A null value throws
            // NullReferenceException.
            set
            {    
                System.Data.DataTable source = value;
                m_SizeMappingTable = source.Clone();
                foreach (System.Data.DataRow row in source.Rows)
                {
                    // ImportRow keeps each row's state and original values.
                    m_SizeMappingTable.ImportRow(row);
                }
            }
        }

        #endregion
    }   
}
