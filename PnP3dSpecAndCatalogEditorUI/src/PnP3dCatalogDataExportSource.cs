/*
 * Exposes a catalog PnPDataView as an export source whose columns are named from parts-repository
 * display names. Prepare must run before the indexers or IsReadOnly. It builds a unique display
 * name for each result column and remembers the PartProperty behind it. Callers then advance with
 * Next, from a starting cursor of -1, and read values straight from the current row view by column
 * name or position; no rows are copied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Exports Catalog Data
    /// </summary> 
    public class PnP3dCatalogDataExportSource : PnPExportSource, IDisposable
    {
        private List<string> m_ColumnNames;

        /// <summary>
        /// Maps each unique display name to its PartProperty, or to null when the repository has
        /// none for that column.
        /// </summary>
        private Dictionary<string, PartProperty> m_dispcolmap;
        private PnPDataView m_CatalogDataView;

        #region Membership	
        PartsRepository.PartsRepository m_PartsRepository;
        #endregion

        #region constructor/destructor

        int m_count = -1;

        public bool IsFlag { get; set; }

        public DataTable DataTable { get; set; }

        public PnP3dCatalogDataExportSource(PnPDataView dv, PartsRepository.PartsRepository PR)
        {
            m_CatalogDataView = dv;
            m_PartsRepository = PR;
            m_count = -1;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Close();
        }

        #endregion

        #region Close()

        public void Close()
        {
        }

        #endregion

        #region Prepare()

        // prepare helps the ExportSource fill out the list of column names
        // that will be used when source columns are requested and during
        // automatic column matching.
        public void Prepare(PnPMap map)
        {
            m_ColumnNames = new List<string>();
            
            // Case-insensitive, so "Size" and "SIZE" count as the same name during de-duplication.
            m_dispcolmap = new Dictionary<string, PartProperty>(StringComparer.InvariantCultureIgnoreCase);

            // if there is no PartsRepository, nothing to do
            if (m_PartsRepository.Database == null)
            {
                // With no database the column list stays empty, so IsReadOnly returns true for any
                // name.
                return;
            }

            foreach (KeyValuePair<PnPTable, PnPColumn> kv in m_CatalogDataView.DescribeResults())
            {
                PartProperty p = m_PartsRepository.GetPartProperty(
                    kv.Key.Name,
                    kv.Value.Name,
                    false);

                string colname = kv.Value.Name;

                // Falls back to the raw column name when the repository has no property for it.
                if (p != null)
                    colname = p.DisplayName;

                string uniquename = colname;
                int num = 0;

                // Adds a counter until the name is free: a third "Size" tries "Size", then
                // "Size0", then "Size1".
                while (m_dispcolmap.ContainsKey(uniquename))
                {
                    uniquename = string.Format("{0}{1}", colname, num++);
                }

                // Names are added in DescribeResults order, so a name's position equals its column
                // index in each row view.
                m_ColumnNames.Add(uniquename);
                m_dispcolmap.Add(uniquename, p);
            }
        }

        #endregion

        #region GetPropertyNames()

        // Get PropertyNames
        public List<string> GetPropertyNames()
        {
            return m_ColumnNames;
        }

        #endregion

        #region GetRows()

        // Get Rows
        public List<List<string>> GetRows()
        {
            // Rows are not built here; values are read through Next and the indexers.
            return null;
        }

        #endregion	

        #region PnPExportSource overrides

        public int NumProperties
        {
            get { return 0; }
        }

        public bool IsReadOnly(string colname)
        {
            PartProperty p = null;

            // Unknown names, and names with no repository property, are treated as read-only.
            if (!m_dispcolmap.TryGetValue(colname, out p))
                return true;

            if (p == null)
                return true;

            return p.IsReadOnly;
        }

        #endregion

        #region IsValidExportSource()

        public bool IsValidExportSource()
        {
            if (m_CatalogDataView == null)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Next()

        public bool Next()
        {
            // The cursor starts at -1, so the first call moves to row 0 of the view.
            if (m_count < m_CatalogDataView.Count - 1)
            {
                m_count++;
                return true;
            }
            return false;
        }

        #endregion

        #region this[string name]

        public string this[string name]
        {
            get
            {
                int nIdx = m_ColumnNames.IndexOf(name);

                if (nIdx >= 0)
                {
                    // Turns the display name into its position and reads that column of the
                    // current row.
                    return this[nIdx];
                }
                return string.Empty;
            }
        }

        public string this[int index]
        {
            get
            {
                if (index < m_ColumnNames.Count)
                {
                    // Casts the current view entry to PnPRowView and reads by position; null and
                    // DBNull both become an empty string.
                    object obj = (m_CatalogDataView[m_count] as PnPRowView)[index];

                    if (obj != null && obj != DBNull.Value)
                    {
                        return obj.ToString();
                    }
                }
                return string.Empty;
            }
        }

        #endregion

        public string SheetName
        {
            get { return PnP3dExportManager.CatalogData; }
        }
    }
}
