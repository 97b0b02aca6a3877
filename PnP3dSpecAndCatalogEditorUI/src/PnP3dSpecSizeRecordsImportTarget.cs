using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.Common;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    ///
    /// This import target reads the rows of a pnp data view.
    /// All the column values are returned as string. 
    ///
    class PnP3dSpecSizeRecordsImportTarget : PnPImportTarget
    {
        private PnPDataView m_dataview;
        private int m_count;
        private Dictionary<string, int> m_dispnamemap;
        private StringCollection m_dispnames;
        public PnP3dSpecSizeRecordsImportTarget(StringCollection PropertyNames, PnPDataView dataview)
        {
            m_dispnamemap = new Dictionary<string,int>(StringComparer.InvariantCultureIgnoreCase);
            int i = 0;
            foreach (String s in PropertyNames)
            {
                // If a name appears twice, only the first is kept, at its own place in
                // PropertyNames (its column in the data view). Matching ignores case, so names
                // that differ only in case also count as duplicates.
                if (!m_dispnamemap.ContainsKey(s))
                    m_dispnamemap.Add(s, i);
                i++;
            }
            m_dispnames = PropertyNames;
            m_dataview = dataview;
            // Starts before the first row, so Next() must be called before reading the current-row
            // indexers.
            m_count = -1;
        }
        /// <summary>
        /// Prepare the import
        /// </summary>
        public void Prepare(PnPMap map)
        {
        }
        /// <summary>
        /// Finish the update.
        /// </summary>
        public void Finish()
        {
        }
        /// <summary>
        /// Reset the internal pointer to the beginning.
        /// </summary>
        public void Reset()
        {
            // Like the constructor, this puts the pointer before the first row, so the next Next()
            // call goes to row 0.
            m_count = -1;
        }
        /// <summary>
        /// Move the internal row pointer to next row.
        /// </summary>
        /// <returns>If false, there is no more next row</returns>
        public bool Next()
        {
            // Stops at the last view row. An empty view returns false at once.
            if (m_count < m_dataview.Count - 1)
            {
                m_count++;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Indexer for string, by name of the column in the current rows.
        /// </summary>
        public string this[string col]
        {
            get
            {
                int index;
                // An unknown column name returns an empty string instead of throwing.
                if (m_dispnamemap.TryGetValue(col, out index))
                    return this[index];
                else
                    return String.Empty;
            }
        }
        /// <summary>
        /// Indexer for string, by index of the column in the current rows.
        /// </summary>
        public string this[int col]
        {
            get
            {
                // The current row is used without a range check, so reading before Next() or after
                // Reset on an empty view fails.
                PnPRowView rowview = (PnPRowView) m_dataview[m_count];
                object val = rowview[col];
                return ValueToString(val);
            }
        }
        /// <summary>
        /// Indexer for string, by index of the row and column.
        /// </summary>
        public string this[int col, int row]
        {
            get
            {
                // The row is read directly by index, independent of the Next() pointer.
                PnPRowView rowview = (PnPRowView)m_dataview[row];
                object val = rowview[col];
                return ValueToString(val);
            }
        }
        /// <summary>
        /// Indexer for string, by name of the column and index of the row.
        /// </summary>
        public string this[string col , int row]
        {
            get
            {
                int index;
                if (m_dispnamemap.TryGetValue(col, out index))
                    return this[index,row];
                else
                    return String.Empty;
            }
        }
        // convert the object to string. 
        // if the value is null, it would return string.Empty instead of null string.
        private string ValueToString( object val )
        {
            // Both null and DBNull come back as an empty string, so callers never get null.
            if ((null == val) || (val == DBNull.Value))
                return string.Empty;
            else
                return Convert.ToString(val);
        }
        /// <summary>
        /// Get the column names
        /// </summary>
        public StringCollection getPropertyNames()
        {
            return m_dispnames;
        }

        /// <summary>
        /// Get the bind property name, this method always return string.Empty
        /// </summary>
        /// <param name="propName">Property Name</param>
        public string GetBoundPropertyName(string propName)
        {
            return string.Empty;
        }
        /// <summary>
        /// Builds a key that identifies a cell by the whole-number id found in keyCol. If that
        /// value does not parse, the key is left with an empty column name and id 0, which callers
        /// can treat as a row with no usable id.
        /// </summary>
        public MapCellKey MakeDiffKey(string keyCol, string colname, int rowIdx)
        {
            MapCellKey key;
            key = new MapCellKey(); key.colName = string.Empty;
            if (Int32.TryParse(this[keyCol, rowIdx], out key.id))
            {
                key.colName = colname;
            }
            return key;
        }
    }
}
