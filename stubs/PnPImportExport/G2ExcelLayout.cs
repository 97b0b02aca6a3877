// Stand-in for the product's export/import library (in Autodesk.ZenlaTro.Common): the "G2" sheet layout of part
// families - one sheet per family, a column per part or port property (port columns suffixed per port, "_S1", "_S2",
// ..., or "_S-ALL" when all ports are alike), a display-name row under the headings, then one row per size.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>What describes the columns of one exported sheet.</summary>
    public interface ISheetDescription
    {
        Dictionary<string, ExportViewColumnDsc> ColumnDescriptions { get; set; }
    }

    /// <summary>The layout of a family sheet: part class, graphics, geometry and port sameness, columns.</summary>
    public class SheetDescriptionData : ISheetDescription
    {
        public SheetDescriptionData()
        {
            PartType = string.Empty;
            GraphicMode = string.Empty;
            GeoScript = string.Empty;
            GeoParms = string.Empty;
            ColumnDescriptions = new Dictionary<string, ExportViewColumnDsc>();
        }

        public string PartType { get; set; }
        public string GraphicMode { get; set; }
        public string GeoScript { get; set; }
        public string GeoParms { get; set; }
        public bool bAllPortSame { get; set; }
        public int RowCnt { get; set; }
        public Image Image { get; set; }
        public Image DimensionImage { get; set; }
        public string DimensionImagePath { get; set; }
        public Dictionary<string, ExportViewColumnDsc> ColumnDescriptions { get; set; }
    }

    /// <summary>One column: property name, display name, value type, tip, and whether it is read-only or hidden.</summary>
    public class ExportViewColumnDsc
    {
        public ExportViewColumnDsc(string name, string displayName, string type, string tip, bool isReadOnly)
        {
            Name = name;
            DisplayName = displayName;
            Type = type;
            Tip = tip;
            IsReadOnly = isReadOnly;
        }

        public string Name { get; private set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public string Tip { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsHidden { get; set; }
    }

    /// <summary>Builds the column list of a family sheet.</summary>
    public static class G2ExcelFileDecorator
    {
        private static readonly string[] s_partColumns =
        {
            "PartFamilyId", "PnPClassName", "ShortDescription", "ConnectionPortCount", "PartFamilyLongDesc", "PartSizeLongDesc",
            "DesignStd", "IndustryStd", "Material", "PartCategory", "Weight", "WeightUnit", "Skey", "Type"
        };

        private static readonly string[] s_portColumns =
        {
            "PortName", "SizeRecordId", "NominalUnit", "LengthUnit", "NominalDiameter", "EndType", "Facing", "GasketStd",
            "FlangeStd", "PressureClass", "Schedule", "EngagementLength", "WallThickness", "OuterDiameter", "FlangeThickness"
        };

        /// <summary>Adds a text column; a name already there is kept as it is.</summary>
        public static void AddColumnDescription(Dictionary<string, ExportViewColumnDsc> columns, string name, string displayName)
        {
            AddColumnDescription(columns, name, displayName, typeof(string).ToString(), string.Empty, false);
        }

        public static void AddColumnDescription(Dictionary<string, ExportViewColumnDsc> columns, string name, string displayName,
                                                string type, string tip, bool isReadOnly)
        {
            if (!columns.ContainsKey(name))
                columns.Add(name, new ExportViewColumnDsc(name, displayName, type, tip, isReadOnly));
        }

        /// <summary>Adds the part's property as a column, named as the repository shows it.</summary>
        public static void AddColumnDescription(Dictionary<string, ExportViewColumnDsc> columns, Part part, string name, bool isReadOnly)
        {
            PartProperty property = part.GetPropertyDesc(name);
            AddColumnDescription(columns, name, property == null ? name : property.DisplayName,
                                 property == null ? typeof(string).ToString() : property.Type.ToString(), string.Empty, isReadOnly);
        }

        /// <summary>
        /// Adds the part columns every family sheet has, the class's other properties, and the port columns: one
        /// "_S-ALL" group when all ports are alike, else a group per port.
        /// </summary>
        public static void AddPartProperties(PartsRepository.PartsRepository rp, string partType, Part part,
                                             Dictionary<string, ExportViewColumnDsc> columns, bool allPortsSame, int portCount)
        {
            foreach (string name in s_partColumns)
                AddColumnDescription(columns, part, name, false);
            foreach (string name in rp.GetPartPropertyNames(partType, false, false))
                AddColumnDescription(columns, part, name, false);
            int groups = allPortsSame ? Math.Min(portCount, 1) : portCount;
            for (int i = 1; i <= groups; i++)
            {
                string suffix = allPortsSame ? "_S-ALL" : "_S" + i;
                foreach (string name in s_portColumns)
                {
                    PartProperty property = rp.GetPartProperty(partType, name, true);
                    AddColumnDescription(columns, name + suffix, (property == null ? name : property.DisplayName) + suffix);
                }
            }
        }

        /// <summary>
        /// A sheet name not yet in use: the name when free, else the name with the first free number from start,
        /// cut to fit the 31 characters a sheet name may have; characters a sheet name cannot hold become "_".
        /// </summary>
        public static string NormalizeSheetName(string name, ICollection<string> existing, int start)
        {
            foreach (char c in new[] { ':', '\\', '/', '?', '*', '[', ']' })
                name = name.Replace(c, '_');
            if (name.Length > 31)
                name = name.Substring(0, 31);
            HashSet<string> used = new HashSet<string>(existing, StringComparer.InvariantCultureIgnoreCase);
            string candidate = name;
            for (int n = start; used.Contains(candidate); n++)
            {
                string suffix = n.ToString();
                candidate = (name.Length + suffix.Length > 31 ? name.Substring(0, 31 - suffix.Length) : name) + suffix;
            }
            return candidate;
        }
    }

    /// <summary>A family sheet (or the one-column flag sheet) to export: the headings and a table whose rows are written.</summary>
    public class G2ExportSource : PnPExportSource
    {
        private readonly string m_sheetName;
        private readonly List<string> m_headings = new List<string>();
        private int m_row = -1;

        public G2ExportSource(string sheetName, StringCollection columnHeadings, DataTable dt, bool isFlag)
        {
            m_sheetName = sheetName;
            foreach (string heading in columnHeadings)
                m_headings.Add(heading);
            DataTable = dt;
            IsFlag = isFlag;
        }

        public Dictionary<string, ExportViewColumnDsc> ColumnDscs { get; set; }
        public bool IsFlag { get; set; }
        public DataTable DataTable { get; set; }

        public string SheetName
        {
            get { return m_sheetName; }
        }

        public int NumProperties
        {
            get { return m_headings.Count; }
        }

        public void Prepare(PnPMap map)
        {
            m_row = -1;
        }

        public List<string> GetPropertyNames()
        {
            return m_headings;
        }

        public List<List<string>> GetRows()
        {
            List<List<string>> rows = new List<List<string>>();
            foreach (DataRow row in DataTable.Rows)
                rows.Add(m_headings.ConvertAll(h => Text(row, h)));
            return rows;
        }

        public bool IsReadOnly(string colname)
        {
            ExportViewColumnDsc dsc;
            return ColumnDscs != null && ColumnDscs.TryGetValue(colname, out dsc) && dsc.IsReadOnly;
        }

        public bool IsValidExportSource()
        {
            return DataTable != null;
        }

        /// <summary>The flag sheet has headings only.</summary>
        public bool Next()
        {
            if (IsFlag || DataTable == null || m_row >= DataTable.Rows.Count - 1)
                return false;
            m_row++;
            return true;
        }

        public string this[string name]
        {
            get { return Text(DataTable.Rows[m_row], name); }
        }

        public string this[int index]
        {
            get { return index < m_headings.Count ? this[m_headings[index]] : string.Empty; }
        }

        private static string Text(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
                return string.Empty;
            return Convert.ToString(row[column]);
        }

        public void Close()
        {
        }
    }
}
