/*
 * Exposes a DataTable as a row-by-row import source. The constructor records each column's name
 * and position, and Next advances a shared row cursor that the single-argument indexers read. The
 * two-argument indexers read any row directly. Column lookups ignore case, unknown names yield an
 * empty string, and null or DBNull cells become empty strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    class PnP3dCatalogFullRecordsImportTarget : PnPImportTarget
    {
        private System.Data.DataTable m_dt;  // dt to import
        private int m_count;       // count the dt row to import
        private Dictionary<string, int> m_dispnamemap; // the display name and its index in collection
        private StringCollection m_dispnames;

        public PnP3dCatalogFullRecordsImportTarget(DataTable dt)
        {
            m_dispnamemap = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            m_dispnames = new StringCollection();
            int idx = 0;
            foreach (DataColumn col in dt.Columns)
            {
                // For column names that differ only in case, only the first index is kept, but
                // every name still goes into the display-name list, so that list can hold
                // duplicates.
                if (!m_dispnamemap.ContainsKey(col.ColumnName))
                    m_dispnamemap.Add(col.ColumnName, idx);
                m_dispnames.Add(col.ColumnName);
                idx++;
            }
            m_dt = dt;
            // -1 means before the first row, so the first Next moves to row 0.
            m_count = -1;
        }
        #region PnPImportTarget Members

        public void Prepare(PnPMap map)
        {
        }

        public void Finish()
        {
        }

        public void Reset()
        {
            m_count = -1;
        }

        public bool Next()
        {
            // With 3 rows, Next moves the cursor from -1 to 0, 1 and 2 returning true, then
            // returns false and leaves the cursor at 2.
            if (m_count < m_dt.Rows.Count - 1)
            {
                m_count++;
                return true;
            }
            return false;
        }

        public string this[string col] {
            get {
                int intCol;
                if (m_dispnamemap.TryGetValue(col, out intCol))
                    return this[intCol];
                return string.Empty;
                
            }
        }

        public string this[int col] {
            // Reads the row at the cursor, so Next must have returned true before this is used.
            get { return ValueToString(m_dt.Rows[m_count][col]); }
        }

        public string this[int col, int row] {
            get { return ValueToString(m_dt.Rows[row][col]); }
        }

        public string this[string col, int row] {
            get {
                int intCol;
                if (m_dispnamemap.TryGetValue(col, out intCol))
                    return this[intCol,row];
                return string.Empty;
            }
        }

        private string ValueToString(object val)
        {
            if ( (val != null) &&(val.GetType() != typeof(System.DBNull)))          
                return Convert.ToString(val);
            return string.Empty;
        }

        public StringCollection getPropertyNames()
        {
            return m_dispnames; // all property from the dt spreadsheet
        }

        public string GetBoundPropertyName(string propName)
        {
            return string.Empty;
        }

        public MapCellKey MakeDiffKey(string keyCol, string colname, int rowIdx)
        {
            MapCellKey key = new MapCellKey();
            // A Previews column gets a default key regardless of row content.
            if (String.Compare(colname, "Previews", true) == 0)
                return key;
            key.colName = string.Empty;
            // The id comes from the key column of the same row; "12" sets id 12 and keeps colname,
            // while "A7" leaves colName empty.
            if (int.TryParse(this[keyCol, rowIdx], out key.id))
                key.colName = colname;
            return key;
        }
        #endregion
    }
}
