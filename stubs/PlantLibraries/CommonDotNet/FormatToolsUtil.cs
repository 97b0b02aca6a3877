// Stand-in for the product's tag-format tools (Autodesk.ZenlaTro.CommonDotNet): builds a tag from a tag format.
using System;
using System.Text;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.CommonDotNet
{
    public class FormatToolsUtil
    {
        /// <summary>
        /// Replaces each [Column] of the format with that column of the row; a column that is
        /// missing or empty gives "?" (or defaultValue when one is given). Other text is kept.
        /// </summary>
        public string RebuildTagValue(string tagFormat, string defaultValue, int rowId, DataLinksManager dlm)
        {
            PnPRow row = dlm.GetPnPDatabase().GetRow(rowId);
            StringBuilder tag = new StringBuilder();
            int i = 0;
            while (i < tagFormat.Length)
            {
                int open = tagFormat.IndexOf('[', i);
                int close = open < 0 ? -1 : tagFormat.IndexOf(']', open);
                if (close < 0)
                {
                    tag.Append(tagFormat.Substring(i));
                    break;
                }
                tag.Append(tagFormat, i, open - i);
                string column = tagFormat.Substring(open + 1, close - open - 1);
                string value = null;
                if (row != null && row.Table.AllColumns.Contains(column) && !row.IsNull(column))
                    value = Convert.ToString(row[column]);
                tag.Append(string.IsNullOrEmpty(value) ? (string.IsNullOrEmpty(defaultValue) ? "?" : defaultValue) : value);
                i = close + 1;
            }
            return tag.ToString();
        }
    }
}
