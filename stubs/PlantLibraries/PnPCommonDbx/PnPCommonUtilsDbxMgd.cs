// Stand-in for the product's common drawing-database utilities (Autodesk.ZenlaTro.PnPCommonDbx): tag helpers.
using System;
using System.Threading;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PnPCommonDbx
{
    public class PnPCommonUtilsDbxMgd
    {
        // Row whose tag is being assigned right now, process-wide; -1 for none.
        private static int s_tagBeingAssigned = -1;

        public PnPCommonUtilsDbxMgd()
        {
        }

        /// <summary>
        /// Marks the row whose tag is being assigned and returns the row marked before, so the
        /// caller can put it back when done (-1: none).
        /// </summary>
        public int setTagIsBeingAssigned(int rowId)
        {
            return Interlocked.Exchange(ref s_tagBeingAssigned, rowId);
        }
    
        /// <summary>
        /// False when another row (not excludeRowId) of the cache holds the same tag, ignoring
        /// case; rowId then names that row (dwgId is left as it is: no drawing lookup here).
        /// </summary>
        public bool isTagUnique(DataLinksManager dlm, string tag, ref int dwgId, ref int rowId, int excludeRowId)
        {
            PnPDatabase db = dlm.GetPnPDatabase();
            foreach (PnPTable table in db.Tables)
            {
                // each row is met once, in the table that holds it
                if (!table.AllColumns.Contains("Tag"))
                    continue;
                foreach (PnPRow row in table.Select(null, null))
                {
                    if (row.Table != table || row.RowId == excludeRowId || row.IsNull("Tag"))
                        continue;
                    if (string.Compare(Convert.ToString(row["Tag"]), tag, true) == 0)
                    {
                        rowId = row.RowId;
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
