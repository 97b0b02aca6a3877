/*
 * Flattens a WPF Grid of bordered text boxes into rows of strings for spreadsheet export, then
 * hands those rows out one at a time through a cursor. Each constructor reads the grid row by row
 * and orders the cells by column. A cell's text comes from an attached ControlTag when there is
 * one. The first constructor also adds a spec header row and puts notes, legend text and
 * symbol/description pairs to the right of the table. Callers then step through rows with Next,
 * from a starting cursor of -1, and read cells by index; Prepare only resets the column-name list.
 */
using System;
using Autodesk.ZenlaTro.Common;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using System.Collections.Specialized;
using System.Data;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class PnP3dBrachTableExportSource : PnPExportSource, IDisposable
    {
        /// <summary>
        /// Exported rows in output order; rows can differ in length, and the list stays null when
        /// the grid is null or has neither row nor column definitions.
        /// </summary>
        private List<List<string>> m_strsList;
        private List<string> m_ColumnNames;
        private DataTable m_dataTable;
        /// <summary>
        /// Index of the current row in m_strsList; -1 means Next has not been called yet, so the
        /// first Next moves it to row 0.
        /// </summary>
        int m_count = -1;
        public bool IsFlag { get; set; }

        public DataTable DataTable
        {
            get { return m_dataTable; }
            // Null assignments are ignored, so once the table is set it cannot be cleared through
            // this property.
            set { if (value != null) { m_dataTable = value; } }
        }

        /// <summary>
        /// The legend is added only when SymbolNames and SymbolDesc have equal counts; everything
        /// runs inside a catch-all, so any exception leaves m_strsList holding whatever rows were
        /// built up to that point.
        /// </summary>
        public PnP3dBrachTableExportSource(string SpecName, Grid Container, StringCollection SymbolNames, StringCollection SymbolDesc, string LegendNotes, string LegendText)
        {
            // Width of the widest grid row, used to place the legend one blank column past the
            // table.
            int maxCols = 0;
            try
            {
                m_count = -1;
                if (Container != null)
                {
                    int iCountRows = Container.RowDefinitions.Count, iCountCols = Container.ColumnDefinitions.Count;
                    // A grid that has rows but no column definitions, or the reverse, still passes
                    // this check.
                    if (iCountRows != 0 || iCountCols != 0)
                    {
                        m_strsList = new List<List<string>>();
                        // Keyed by grid column, so enumeration gives the cells left to right
                        // whatever the order of the children.
                        SortedDictionary<int, TextBox> tempCells = new SortedDictionary<int, TextBox>();

                        #region Call this function while save as XLS file
                        //save spec infro
                        List<string> strRowList = new List<string>();
                        // Output row 0 is the spec label and spec name, so grid row k ends up at
                        // output row k + 1.
                        strRowList.Add(string.Format(Resources.IDS_FRMT_SPEC, string.Empty));
                        strRowList.Add(SpecName);
                        m_strsList.Add(strRowList);
                        //save branch table
                        for (int k = 0; k < iCountRows; k++)
                        {
                            tempCells.Clear();
                            List<string> strColumnList = new List<string>();
                            // Every child is cast to Border and its child to TextBox; when two
                            // borders share a cell, the first one in Children is kept.
                            foreach (Border b in Container.Children)
                            {
                                if (Grid.GetRow(b) == k)
                                {
                                    if (!tempCells.ContainsKey(Grid.GetColumn(b)))
                                    {
                                        tempCells.Add(Grid.GetColumn(b), (TextBox)b.Child);
                                    }
                                }
                            }
                            foreach (KeyValuePair<int, TextBox> kv in tempCells)
                            {
                                strColumnList.Add(GetTextBoxValidText(kv.Value));
                            }
                            if (strColumnList.Count > maxCols)
                            {
                                maxCols = strColumnList.Count;
                            }
                            m_strsList.Add(strColumnList);
                        }
                        #endregion
                    }
                }
                // If the symbol lists differ in length or no grid was read, the export holds only
                // the spec row and the table.
                if (SymbolNames.Count != SymbolDesc.Count || m_strsList == null)
                {
                    return;
                }
                //Add 'Notes:' and 'Legend' text
                int strIdx = 4;//index start of fixed content row
                // Appends empty rows until there are at least SymbolDesc.Count + 4, so rows 1 to 3
                // and every symbol row exist even for a short grid; with 2 symbols and 2 rows so
                // far, rows 2 to 5 are added.
                for (int index = m_strsList.Count; index < SymbolDesc.Count + strIdx; index++)
                {
                    List<string> strTemp = new List<string>();
                    m_strsList.Add(strTemp);
                }
                for (int losq = 1; losq < strIdx; losq++)
                {
                    int tempIndex = losq;
                    // Pads the row to maxCols + 1 entries, so the legend starts at column maxCols
                    // + 1 after one blank column; for maxCols 3 and a 3-cell row, one empty string
                    // is added and the notes go in column 4.
                    for (int k = m_strsList[tempIndex].Count; k <= maxCols; k++)
                    {
                        m_strsList[tempIndex].Add("");
                    }
                    if (tempIndex == 1)
                    {
                        m_strsList[tempIndex].Add(LegendNotes);
                        continue;
                    }
                    if (tempIndex == 2)
                    {
                        m_strsList[tempIndex].Add(LegendText);

                        continue;
                    }
                    if (tempIndex == 3)
                    {
                        m_strsList[tempIndex].Add(Resources.IDS_BRANCH_TABLE_LEGEND_SYMBOL);
                        m_strsList[tempIndex].Add(Resources.IDS_BRANCH_TABLE_LEGEND_DESCRIPTION);
                        continue;
                    }
                }

                //Add name/desc to excel
                for (int index = 0; index < SymbolDesc.Count; index++)
                {
                    // Symbol i goes to row i + 4 and is padded like the legend rows, so names and
                    // descriptions line up under the Symbol and Description headers.
                    int row = index + strIdx;
                    for (int k = m_strsList[row].Count; k <= maxCols; k++)
                    {
                        m_strsList[row].Add("");
                    }
                    m_strsList[row].Add(SymbolNames[index]);
                    m_strsList[row].Add(SymbolDesc[index]);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks the grid the same way as the first constructor, but uses a literal spec label,
        /// adds no legend and has no catch, so cast exceptions reach the caller.
        /// </summary>
        public PnP3dBrachTableExportSource(string SpecName, Grid Container)
        {
            m_count = -1;
            if (Container != null)
            {
                int iCountRows = Container.RowDefinitions.Count, iCountCols = Container.ColumnDefinitions.Count;
                if (iCountRows != 0 || iCountCols != 0)
                {
                    m_strsList = new List<List<string>>();
                    SortedDictionary<int, TextBox> tempCells = new SortedDictionary<int, TextBox>();

                    #region Call this function while save as XLS file
                    //save spec infro
                    List<string> strRowList = new List<string>();
                    strRowList.Add("SPEC: ");
                    strRowList.Add(SpecName);
                    m_strsList.Add(strRowList);
                    //save branch table
                    for (int k = 0; k < iCountRows; k++)
                    {
                        tempCells.Clear();
                        List<string> strColumnList = new List<string>();
                        foreach (Border b in Container.Children)
                        {
                            if (Grid.GetRow(b) == k)
                            {
                                if (!tempCells.ContainsKey(Grid.GetColumn(b)))
                                {
                                    tempCells.Add(Grid.GetColumn(b), (TextBox)b.Child);
                                }
                            }
                        }
                        foreach (KeyValuePair<int, TextBox> kv in tempCells)
                        {
                            strColumnList.Add(GetTextBoxValidText(kv.Value));
                        }
                        m_strsList.Add(strColumnList);
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Exports only the grid rows with no spec header, so grid row k becomes output row k.
        /// </summary>
        public PnP3dBrachTableExportSource(Grid Container)
        {
            m_count = -1;
            if (Container != null)
            {
                int iCountRows = Container.RowDefinitions.Count, iCountCols = Container.ColumnDefinitions.Count;
                if (iCountRows != 0 || iCountCols != 0)
                {
                    m_strsList = new List<List<string>>();
                    SortedDictionary<int, TextBox> tempCells = new SortedDictionary<int, TextBox>();

                    #region Call this function while save as XLS file
                    for (int k = 0; k < iCountRows; k++)
                    {
                        tempCells.Clear();
                        List<string> strColumnList = new List<string>();
                        foreach (Border b in Container.Children)
                        {
                            if (Grid.GetRow(b) == k)
                            {
                                if (!tempCells.ContainsKey(Grid.GetColumn(b)))
                                {
                                    tempCells.Add(Grid.GetColumn(b), (TextBox)b.Child);
                                }
                            }
                        }
                        foreach (KeyValuePair<int, TextBox> kv in tempCells)
                        {
                            strColumnList.Add(GetTextBoxValidText(kv.Value));
                        }
                        m_strsList.Add(strColumnList);
                    }
                    #endregion
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Close is empty, so disposing releases nothing.
        /// </summary>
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

        #region Get Text From TextBox

        /// <summary>
        /// Prefers the Text of a ControlTag stored in Tag over the box's displayed Text.
        /// </summary>
        private string GetTextBoxValidText(TextBox cell)
        {
            var tag = cell.Tag as ControlTag;
            if (tag != null)
            {
                return tag.Text;
            }

            return cell.Text;
        }

        #endregion

        #region Prepare()

        // prepare helps the ExportSource fill out the list of column names
        // that will be used when source columns are requested and during
        // automatic column matching.
        public void Prepare(PnPMap map)
        {
            // Only resets the column names to an empty list; the rows were already built in the
            // constructor, and the map is not used.
            m_ColumnNames = new List<string>();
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
            // Returns the whole row list, which is null if no grid was read.
            return m_strsList;
        }

        #endregion

        #region PnPExportSource overrides

        /// <summary>
        /// No named properties are reported, and IsReadOnly calls every column read-only.
        /// </summary>
        public int NumProperties
        {
            get { return 0; }
        }

        public bool IsReadOnly(string colname)
        {
            return true;
        }

        #endregion

        #region IsValidExportSource()

        public bool IsValidExportSource()
        {
            // A null or empty row list makes the source invalid.
            if (m_strsList == null || m_strsList.Count == 0)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Next()

        public bool Next()
        {
            // Advances the cursor while a row remains; with 5 rows, five calls return true (cursor
            // 0 to 4) and the sixth returns false.
            if (m_count < m_strsList.Count - 1)
            {
                m_count++;
                return true;
            }
            return false;
        }

        #endregion

        #region this[string index]

        public string this[string index]
        {
            get
            {
                // The key must appear in m_ColumnNames and is then converted to an integer column
                // number; a row shorter than that column yields an empty string.
                if (m_ColumnNames.Contains(index))
                {
                    if (System.Convert.ToInt32(index) < m_strsList[m_count].Count)
                    {
                        return m_strsList[m_count][System.Convert.ToInt32(index)];
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
        }

        public string this[int index]
        {
            get
            {
                // Rows are ragged, so a column past the end of the current row reads as an empty
                // string.
                if (index < m_strsList[m_count].Count)
                {
                    return m_strsList[m_count][index];
                }
                return string.Empty;
            }
        }
        #endregion


        public string SheetName
        {
            // The sheet title comes from the localized resources.
            get { return Resources.IDS_EXPORT_BRANCHTABLE; }
        }
    }
}
