using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using System.Data.Common;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// This class creates an export source for Spec sheet editor
    /// </summary>
    public class PnP3dSpecSheetExportSource : PnPExportSource , IDisposable
    {
        /// <summary>
        /// PnP3dSpecSheetExportSource constructor
        /// </summary>
        /// <param name="SpecSheetRows">ArrayList pointing to the rows in Spec Sheet editor</param>
        public PnP3dSpecSheetExportSource(ArrayList SpecSheetRows)
        {
             m_SpecRows = SpecSheetRows;
             m_strsList = new List<List<string>>();
             m_ColumnNames = new List<string>();
             // Starts one before the first row so the first Next() moves to row 0; the indexers
             // must not be read before Next() has returned true.
             m_count = -1;
             m_dataTable = null;
        }
        private ArrayList m_SpecRows;
        private List<List<string>> m_strsList;
        private List<string> m_ColumnNames;
        private DataTable m_dataTable;
        private int m_count;
        private bool m_IsFlag = false;
        public bool IsFlag
        {
            get { return m_IsFlag; }
            set
            {
                m_IsFlag = value; 
            }
        }
        public DataTable DataTable
        {
            get
            {
                return m_dataTable;
            }
            set
            {
                // A null assignment is ignored, so once a table is set it can only be replaced,
                // never cleared.
                if (value != null)
                {
                    m_dataTable = value;
                }
            }
        }
        /// <summary>
        /// Implements the IDisposable Dispose method
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        /// <summary>
        ///  Closes the export source
        /// </summary>
        public void Close()
        {
        }
        /// <summary>
        /// Prepares the export source to be ready to process the data
        /// </summary>
        /// <param name="map">PnP map</param>
        public void Prepare(PnPMap map)
        {
            if (m_SpecRows == null)
            {
                return;
            }
            // Both lists are cleared so that calling Prepare again rebuilds the rows instead of
            // appending a second copy.
            m_strsList.Clear();
            m_ColumnNames.Clear();
            bool IsColumnPrepared = false;
            //Converting Spec Sheet Rows into textual format
            foreach (SpecSheetEditorRow SpecRow in m_SpecRows)
            {
                List<string> SpecSheetRow = new List<string>();
                switch (SpecRow.SpecialRow)
                {
                    case SpecialRowType.StartSeparator:
                        // Pads the separator with dashes until it is 102 characters long, so every
                        // start separator lines up whatever the class name. A name that already
                        // makes the text longer than 101 characters gets no padding.
                        string str1 = "-------------------------------------------------- " + SpecRow.ClassName + " ";
                        for ( int i = str1.Length; i <= 100; i++ )
                        {
                            str1 += "-";
                        }
                        SpecSheetRow.Add(str1);
                        break;
                    case SpecialRowType.GroupHeadings:
                        SpecSheetRow.Add(SpecRow.SpecName);
                        // The spec name is added here as a row of its own, ahead of the detail
                        // lines, because SpecSheetRow is then replaced with an empty list that the
                        // check after the switch skips.
                        m_strsList.Add(SpecSheetRow);
                        SpecSheetRow = new List<string>();
                        // Each line of the details becomes a one-column row. Split never returns
                        // null or an empty array, so an empty string still yields one empty row.
                        string[] singleRow = SpecRow.SpecDetails.Split('\n');
                        if (singleRow != null && singleRow.Length != 0)
                        {
                            foreach (string line in singleRow)
                            {
                                m_strsList.Add(new List<string> { line });
                            }
                        }
                        break;
                    //Creating the list for Columns in Spec Editor
                    case SpecialRowType.ColumnNames:
                        List<string> strs = new List<string>();
                        strs.Add(Resources.IDS_PRINT_MINSIZE);
                        strs.Add(Resources.IDS_PRINT_TO);
                        strs.Add(Resources.IDS_PRINT_MAXSIZE);
                        strs.Add(Resources.IDS_PRINT_LONGDESC);
                        // Headings are taken only from the first ColumnNames row. Later ones add
                        // no row and leave the headings unchanged.
                        if (IsColumnPrepared == false)
                        {
                            strs.ForEach(s => m_ColumnNames.Add(s));
                            IsColumnPrepared = true;
                        }
                        break;
                    case SpecialRowType.Normal:
                        // The order of the values must match the order of the headings, because
                        // the name indexer reads by position.
                        SpecSheetRow.Add(SpecRow.MinSize);
                        SpecSheetRow.Add(SpecRow.To);
                        SpecSheetRow.Add(SpecRow.MaxSize);
                        SpecSheetRow.Add(SpecRow.LongDesc);
                        break;
                    case SpecialRowType.SpecialCase:
                        // Only two values are added, so the name indexer returns an empty string
                        // for the third and fourth headings.
                        SpecSheetRow.Add(SpecRow.SpecialRowData);
                        SpecSheetRow.Add(SpecRow.ClassName);
                        break;
                    case SpecialRowType.EndSeparator:
                        // Same padding as the start separator, with '+' instead, so each end
                        // marker is also 102 characters long.
                        string str = "++++++++++++++++++++++++++++++++++++++++++++++++++ " + SpecRow.ClassName + " ";
                        for ( int i = str.Length; i <= 100; i++ )
                        {
                            str += "+";
                        }
                        SpecSheetRow.Add(str);
                        break;
                    case SpecialRowType.ComplimentSize:
                        // Compliment-size rows are left out of the export.
                        break;
                }
                // Rows with no values, such as the column heading row, are not stored.
                if (SpecSheetRow.Count > 0)
                {
                    //Storing the rows for Spec sheet into a list
                    m_strsList.Add(SpecSheetRow);
                }
            }
           
        }
        /// <summary>
        /// Gets the names of the columns in the spec editor
        /// </summary>
        /// <returns>A list of the columns in the spec editor</returns>
        public List<string> GetPropertyNames()
        {
            // Returns null only when the source was built from a null list; otherwise it returns
            // the live heading list, which is empty until Prepare runs.
            if (m_strsList == null || m_SpecRows == null || m_ColumnNames == null)
            {
                return null;
            }
            return m_ColumnNames;   
        }
        /// <summary>
        /// Gets the rows from the spec editor
        /// </summary>
        /// <returns>A list of the rows in the spec editor</returns>
        public List<List<string>> GetRows()
        {
            return m_strsList;
        }
        /// <summary>
        /// Number of properties, always zero for this export source
        /// </summary>
        public int NumProperties
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        ///  Returns a flag indicating whether the column specified is read-only
        /// </summary>
        /// <param name="colname">columns</param>
        /// <returns>true,if the column is read only</returns>
        public bool IsReadOnly(string colname)
        {
            return true;
        }
        /// <summary>
        /// Check for valid export source
        /// </summary>
        /// <returns>flag value of valid source</returns>
        public bool IsValidExportSource()
        {
            // An empty list counts as invalid, even though Prepare would accept it.
            if (m_SpecRows == null || m_SpecRows.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Moves the internal record pointer to the next export record
        /// </summary>
        public bool Next()
        {
            // Stops at the last prepared row, so with no rows Next() returns false at once.
            if (m_count < m_strsList.Count - 1)
            {
                m_count++;
                return true;
            }
            return false;
        }
        /// <summary>
        ///  Gets the data from specified column in a property name
        /// </summary>
        /// <param name="index">Column name</param>
        public string this[string index]
        {
            get
            {
                // Maps the heading to a position. Rows shorter than the headings, such as
                // separators and group lines, give an empty string for their missing columns.
                int columnIndex = m_ColumnNames.IndexOf(index);
                if (columnIndex >= 0)
                {
                    if (columnIndex < m_strsList[m_count].Count)
                    {
                        return m_strsList[m_count][columnIndex];
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        ///  Gets the data from specified column in an index
        /// </summary>
        /// <param name="index">Column index</param>
        public string this[int index]
        {
            get
            {
                // A negative index is not checked here and will throw.
                if (index < m_strsList[m_count].Count)
                {
                    return m_strsList[m_count][index];
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Name of the Spec Editor to be exported to Excel
        /// </summary>
        public string SheetName
        {
            get { return Properties.Resources.IDS_EXPORT_SPECSHEET; }
        }
    }
}
