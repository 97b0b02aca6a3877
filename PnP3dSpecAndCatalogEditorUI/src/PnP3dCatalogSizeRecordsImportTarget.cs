using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PartsRepository.Specification;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	class PnP3dCatalogSizeRecordsImportTarget : PnPImportTarget
	{
        private PnPDataView m_dataview;
        private int m_count;
        private Dictionary<string, int> m_dispnamemap;
        private StringCollection m_dispnames;

        public PnP3dCatalogSizeRecordsImportTarget(StringCollection PropertyNames, PnPDataView dataview)
        {
            // The property-name lookup ignores case. When a name repeats only its first column is
            // used, so the later duplicates get no index.
            m_dispnamemap = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            int i = 0; // current index
            // We have cases where users have different case property names coming in and hence we ignore the
            // case here.
            foreach (string colname in PropertyNames)
            {
                if (!m_dispnamemap.ContainsKey(colname))
                {
                    // Each kept name takes its own position in PropertyNames, which is its column
                    // in the data view, so skipped duplicates still count.
                    m_dispnamemap.Add(colname, i);
                }
                i++;
            }

            m_dispnames = PropertyNames;

            m_dataview = dataview;
            // The cursor starts at -1, so the first Next() moves to row 0. Reset() also sets it
            // to -1, so the Next() after a Reset starts at row 0.
            m_count = -1;
        }

        #region Blank Implmentation

        public void Prepare(PnPMap map)
        {
            //NOTHING
        }

        public void Finish()
        {
            //NOTHING
        }

        #endregion

        public void Reset()
        {
            m_count = -1;
        }

        public bool Next()
        {
            // Moves forward only while another row exists. With an empty view, Next() returns
            // false straight away.
            if (m_count < (m_dataview.Count - 1))
            {
                m_count++;
                return true;
            }
            else
                return false;
        }

        public string this[string col]
        {
            get
            {
                int id;
                // An unknown column name returns an empty string and does not throw.
                if (m_dispnamemap.TryGetValue(col, out id))
                {
                    return this[id];
                }
                else
                    return string.Empty;
            }
        }

        public string this[int col]
        {
            get
            {
                // Reads the row under the cursor, so it is valid only after Next() has returned
                // true.
                PnPRowView currow = (PnPRowView)m_dataview[m_count];
                return ValueToString(currow[col]);
            }
        }

        public string this[int col, int row]
        {
            get
            {
                PnPRowView currow = (PnPRowView)m_dataview[row];
                return ValueToString(currow[col]);
            }
        }

        public string this[string col, int row]
        {
            get
            {
                int id;
                if (m_dispnamemap.TryGetValue(col, out id))
                {
                    return this[id, row];
                }
                else
                    return string.Empty;
            }
        }

        private string ValueToString(object val)
        {
            // Have to check for Convert.IsDBNull() as we have formulas in our migration that might produce DBNull
            if ((null != val) && (val != Convert.DBNull))
            {
                return Convert.ToString(val);
            }
            else
                return string.Empty;
        }

        public StringCollection getPropertyNames()
        {
            return m_dispnames;
        }

        public string GetBoundPropertyName(string propName)
        {
            return String.Empty;
        }

        public MapCellKey MakeDiffKey(string keyCol, string colname, int rowIdx)
        {
            //Exception for previews
            MapCellKey key = new MapCellKey();
            // Preview columns always get an empty default key.
            if (String.Compare(colname, "Previews", true) == 0)
            {
                return key;
            }

            key.colName = string.Empty;
            //try convert to integer, and if will only use colname if is an integer
            if (int.TryParse(this[keyCol, rowIdx], out key.id))
            {
                key.colName = colname;
            }
            return key;
        }
    }
}
