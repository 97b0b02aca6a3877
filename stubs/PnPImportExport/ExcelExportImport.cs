// Stand-in for the product's export/import library (in Autodesk.ZenlaTro.Common): export sources and import targets,
// the managers that write sources to workbook sheets and find the cells where a sheet differs from a target, and the
// workbook helpers. Workbooks are read and written through ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using ClosedXML.Excel;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>How source columns map to target columns; null maps every column to the one of the same name.</summary>
    public partial class PnPMap
    {
    }

    /// <summary>Rows to export: Prepare, then Next over the rows, reading values by column name.</summary>
    public interface PnPExportSource
    {
        void Prepare(PnPMap map);
        List<string> GetPropertyNames();
        List<List<string>> GetRows();
        int NumProperties { get; }
        bool IsReadOnly(string colname);
        bool IsValidExportSource();
        bool Next();
        string this[string name] { get; }
        string this[int index] { get; }
        string SheetName { get; }
        bool IsFlag { get; set; }
        DataTable DataTable { get; set; }
        void Close();
    }

    /// <summary>Rows to compare an import against: by current row (Next) or by row index.</summary>
    public interface PnPImportTarget
    {
        void Prepare(PnPMap map);
        void Finish();
        void Reset();
        bool Next();
        string this[string col] { get; }
        string this[int col] { get; }
        string this[int col, int row] { get; }
        string this[string col, int row] { get; }
        StringCollection getPropertyNames();
        string GetBoundPropertyName(string propName);
        MapCellKey MakeDiffKey(string keyCol, string colname, int rowIdx);
    }

    /// <summary>Rows read for an import.</summary>
    public interface PnPImportSource
    {
        void Prepare(PnPMap map);
        StringCollection getPropertyNames();
        bool Next();
        string this[string col] { get; }
    }

    /// <summary>A cell: the row's key id and the column.</summary>
    public struct MapCellKey
    {
        public int id;
        public string colName;
    }

    /// <summary>The differing cells: MapCellKey to the imported (source) value.</summary>
    public class PnPDifferances
    {
        private readonly Hashtable m_table = new Hashtable();

        public Hashtable HashTable
        {
            get { return m_table; }
        }
    }

    /// <summary>Compares an import source with a target, row by row on their key columns.</summary>
    public class PnPImportManager
    {
        private readonly string m_sourceKey;
        private readonly string m_targetKey;
        private readonly PnPImportTarget m_target;
        private readonly PnPImportSource m_source;
        private readonly PnPMap m_map;

        public PnPImportManager(string sourceKeyColumn, string targetKeyColumn, PnPImportTarget target, PnPImportSource source, PnPMap map)
        {
            m_sourceKey = sourceKeyColumn;
            m_targetKey = targetKeyColumn;
            m_target = target;
            m_source = source;
            m_map = map;
        }

        /// <summary>
        /// Every cell of a source row whose key matches a target row, in a column the target has too (the key
        /// column aside), whose text differs from the target's; keyed by the target's MakeDiffKey.
        /// </summary>
        public PnPDifferances FindDifferances()
        {
            m_source.Prepare(m_map);
            m_target.Prepare(m_map);
            Dictionary<string, int> targetRows = new Dictionary<string, int>();
            for (int row = 0; m_target.Next(); row++)
            {
                string key = m_target[m_targetKey];
                if (key.Length > 0 && !targetRows.ContainsKey(key))
                    targetRows.Add(key, row);
            }
            HashSet<string> targetColumns = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (string name in m_target.getPropertyNames())
                targetColumns.Add(name);
            PnPDifferances differances = new PnPDifferances();
            while (m_source.Next())
            {
                int row;
                if (!targetRows.TryGetValue(m_source[m_sourceKey], out row))
                    continue;
                foreach (string col in m_source.getPropertyNames())
                {
                    if (!targetColumns.Contains(col) || string.Compare(col, m_targetKey, true) == 0)
                        continue;
                    string value = m_source[col];
                    if (value == m_target[col, row])
                        continue;
                    MapCellKey key = m_target.MakeDiffKey(m_targetKey, col, row);
                    if (!string.IsNullOrEmpty(key.colName))
                        differances.HashTable[key] = value;
                }
            }
            m_target.Finish();
            return differances;
        }
    }

    /// <summary>A workbook file to write, with its sheets in order.</summary>
    public class PnPExcelMultiSheetExportTarget
    {
        public PnPExcelMultiSheetExportTarget(string fileName, StringCollection sheetNames)
        {
            FileName = fileName;
            SheetNames = sheetNames;
        }

        public string FileName { get; private set; }

        public StringCollection SheetNames { get; private set; }
    }

    /// <summary>Writes each source to the sheet of the same position, one heading row, then one row per record.</summary>
    public class PnPExportManager
    {
        public const string FormatVersion = "1";

        protected readonly PnPMap m_map;
        protected readonly PnPExcelMultiSheetExportTarget m_target;
        protected readonly ArrayList m_sources;

        public PnPExportManager(PnPMap map, PnPExcelMultiSheetExportTarget target, ArrayList sources)
        {
            m_map = map;
            m_target = target;
            m_sources = sources;
        }

        /// <summary>Writes the workbook (replacing the file); with save the file is written, else only built.</summary>
        public virtual void Export(bool save, Dictionary<string, ISheetDescription> sheetDescriptions)
        {
            using (XLWorkbook wb = new XLWorkbook())
            {
                for (int i = 0; i < m_sources.Count && i < m_target.SheetNames.Count; i++)
                {
                    IXLWorksheet ws = wb.Worksheets.Add(m_target.SheetNames[i]);
                    PnPExportSource source = (PnPExportSource)m_sources[i];
                    source.Prepare(m_map);
                    WriteSheet(ws, source, sheetDescriptions);
                    OnSheetWritten();
                }
                if (save)
                    wb.SaveAs(m_target.FileName);
            }
        }

        protected virtual void OnSheetWritten()
        {
        }

        private static void WriteSheet(IXLWorksheet ws, PnPExportSource source, Dictionary<string, ISheetDescription> sheetDescriptions)
        {
            List<string> names = source.GetPropertyNames() ?? new List<string>();
            if (names.Count == 0 && source.GetRows() != null)
            {
                // A source without properties (a drawn table) gives its rows as they are, cell by position, from row 1.
                int width = 0;
                foreach (List<string> row in source.GetRows())
                    width = Math.Max(width, row.Count);
                for (int row = 1; source.Next(); row++)
                {
                    for (int c = 0; c < width; c++)
                        ws.Cell(row, c + 1).SetValue(source[c]);
                }
                return;
            }
            G2ExportSource g2 = source as G2ExportSource;
            for (int c = 0; c < names.Count; c++)
            {
                ws.Cell(1, c + 1).SetValue(names[c]);
                ExportViewColumnDsc dsc;
                if (g2 != null && g2.ColumnDscs != null && g2.ColumnDscs.TryGetValue(names[c], out dsc) && dsc.IsHidden)
                    ws.Column(c + 1).Hide();
            }
            if (g2 != null && !g2.IsFlag)
            {
                // The G2 layout: a format-version column after the properties, the display-name row, then the sizes.
                ws.Cell(1, names.Count + 1).SetValue(ExcelWrapper.CURRENT_G2_EXCEL_FORMAT_VERSION);
                ws.Cell(2, names.Count + 1).SetValue(FormatVersion);
                ws.Column(names.Count + 1).Hide();
            }
            int r = 2;
            while (source.Next())
            {
                for (int c = 0; c < names.Count; c++)
                    ws.Cell(r, c + 1).SetValue(source[names[c]]);
                r++;
            }
        }
    }

    /// <summary>The export manager of the 3D editor: sheet names of its data sheets, and a progress bar stepped per sheet.</summary>
    public class PnP3dExportManager : PnPExportManager
    {
        public const string CatalogData = "CatalogData";
        public const string SpecData = "SpecData";
        public const string CatalogDataFlag = "CatalogDataFlag";
        public const string SpecDataFlag = "SpecDataFlag";
        public const string MainTitle = "Exporting to Excel (step {0} of 2)";
        public const string SubTitle1 = "Reading part families";
        public const string SubTitle2 = "Writing sheets";

        public PnP3dExportManager(PnPMap map, PnPExcelMultiSheetExportTarget target, ArrayList sources)
            : base(map, target, sources)
        {
        }

        /// <summary>A progress dialog with ProgressStep(); null for none.</summary>
        public object ProgressBar { get; set; }

        protected override void OnSheetWritten()
        {
            if (ProgressBar != null)
                ((dynamic)ProgressBar).ProgressStep();
        }
    }

    /// <summary>Names used in the sheets of the G2 layout.</summary>
    public static class ExcelWrapper
    {
        public const string CURRENT_G2_EXCEL_FORMAT_VERSION = "G2ExcelFormatVersion";
    }

    /// <summary>Reads a sheet: the first row gives the column names, each later row a record.</summary>
    public class PnPExcelSheetImportSource : PnPImportSource, IDisposable
    {
        private readonly XLWorkbook m_wb;
        private readonly bool m_ownWorkbook;
        private readonly string m_sheetName;
        private StringCollection m_names;
        private Dictionary<string, int> m_index;
        private IXLWorksheet m_ws;
        private int m_row = 1;
        private int m_lastRow;

        /// <summary>Reads the sheet of the given workbook, or of the file when no workbook is given.</summary>
        public PnPExcelSheetImportSource(string fileName, string sheetName, XLWorkbook wb)
        {
            m_ownWorkbook = wb == null;
            m_wb = wb ?? ExcelUtils.GetWorkbook(fileName, true);
            m_sheetName = sheetName;
        }

        public void Prepare(PnPMap map)
        {
            m_ws = m_wb.Worksheet(m_sheetName);
            m_names = new StringCollection();
            m_index = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            IXLRow header = m_ws.Row(1);
            int lastCol = header.LastCellUsed() == null ? 0 : header.LastCellUsed().Address.ColumnNumber;
            for (int c = 1; c <= lastCol; c++)
            {
                string name = header.Cell(c).GetFormattedString();
                m_names.Add(name);
                if (name.Length > 0 && !m_index.ContainsKey(name))
                    m_index.Add(name, c);
            }
            m_lastRow = m_ws.LastRowUsed() == null ? 0 : m_ws.LastRowUsed().RowNumber();
            m_row = 1;
        }

        public StringCollection getPropertyNames()
        {
            return m_names;
        }

        public bool Next()
        {
            if (m_row >= m_lastRow)
                return false;
            m_row++;
            return true;
        }

        public string this[string col]
        {
            get
            {
                int c;
                return m_index.TryGetValue(col, out c) ? m_ws.Cell(m_row, c).GetFormattedString() : string.Empty;
            }
        }

        public void Dispose()
        {
            if (m_ownWorkbook)
                m_wb.Dispose();
        }
    }

    /// <summary>Opening workbooks and listing their sheets.</summary>
    public static class ExcelUtils
    {
        public static XLWorkbook GetWorkbook(string fileName, bool readOnly)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new XLWorkbook(stream);
        }

        public static List<string> GetSheets(XLWorkbook wb)
        {
            List<string> names = new List<string>();
            foreach (IXLWorksheet ws in wb.Worksheets)
                names.Add(ws.Name);
            return names;
        }

        public static List<string> GetSheets(string fileName)
        {
            using (XLWorkbook wb = GetWorkbook(fileName, true))
                return GetSheets(wb);
        }

        /// <summary>True when a sheet of the name is in the list, ignoring case.</summary>
        public static bool HasSheet(List<string> sheets, string name)
        {
            return sheets != null && sheets.Exists(s => string.Compare(s, name, true) == 0);
        }
    }
}
