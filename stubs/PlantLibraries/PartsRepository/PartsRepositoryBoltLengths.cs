// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): a catalog's standard bolt lengths, the
// parts of class StandardBoltLength (BoltCompatibleStd, BoltSize, StandardLength, LengthUnit); a length without a
// standard is one of the unit's defaults.
using System;
using System.Collections.Generic;
using System.Data;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartsRepository
    {
        private const string StandardBoltLengthClass = "StandardBoltLength";

        private static string Text(PnPRow row, string column)
        {
            return row.Table.AllColumns.Contains(column) && !row.IsNull(column) ? Convert.ToString(row[column]) : string.Empty;
        }

        /// <summary>The standards that have lengths, each with its unit once: columns BoltCompatibleStd and LengthUnit.</summary>
        public DataTable GetStandardBoltStdDefinitions()
        {
            DataTable definitions = new DataTable("StandardBoltStdDefinitions");
            definitions.Columns.Add("BoltCompatibleStd", typeof(string));
            definitions.Columns.Add("LengthUnit", typeof(string));
            PnPTable table = GetPartTable(StandardBoltLengthClass);
            if (table == null)
                return definitions;
            HashSet<string> seen = new HashSet<string>();
            foreach (PnPRow row in table.Select())
            {
                string standard = Text(row, "BoltCompatibleStd");
                string unit = Text(row, "LengthUnit");
                if (standard.Length > 0 && seen.Add(standard + "\n" + unit))
                    definitions.Rows.Add(standard, unit);
            }
            return definitions;
        }

        /// <summary>The length rows of the standard (empty: the unit's defaults) in the unit.</summary>
        public PnPRow[] GetStandardBoltLengthEntrys(string boltCompatibleStd, string lengthUnit)
        {
            List<PnPRow> rows = new List<PnPRow>();
            PnPTable table = GetPartTable(StandardBoltLengthClass);
            if (table == null)
                return rows.ToArray();
            foreach (PnPRow row in table.Select())
            {
                if (Text(row, "BoltCompatibleStd") == (boltCompatibleStd ?? string.Empty) && Text(row, "LengthUnit") == (lengthUnit ?? string.Empty))
                    rows.Add(row);
            }
            return rows.ToArray();
        }

        /// <summary>Whether the standard already has the length for the bolt size in the unit.</summary>
        public bool hasStandardBoltLengthEntry(string boltCompatibleStd, string boltSize, double standardLength, string lengthUnit)
        {
            foreach (PnPRow row in GetStandardBoltLengthEntrys(boltCompatibleStd, lengthUnit))
            {
                if (Text(row, "BoltSize") == (boltSize ?? string.Empty) && !row.IsNull("StandardLength") && Convert.ToDouble(row["StandardLength"]) == standardLength)
                    return true;
            }
            return false;
        }
    }
}
