/*
 * Builds and recognises symbol picklist names of the form SSPL$class_column.
 */
namespace Autodesk.ZenlaTro.ProjectManager.SymbolPicklists
{
    public class PnPSymbolPicklistHelper
    {
        private static string SYMBOLPICKLISTPREFIX = "SSPL$";

        /// <summary>
        /// For example, class "Pipe" and column "Size" give "SSPL$Pipe_Size".
        /// </summary>
        public static string GetPicklistName(string strClass, string strColumn)
        {
            return SYMBOLPICKLISTPREFIX + strClass + "_" + strColumn;
        }

        public static bool IsSymbolPicklistName(string strName)
        {
            bool bret = false;
            // Only the first five characters are compared, ignoring case; any exception leaves the
            // result false.
            try { bret = string.Compare(strName, 0, SYMBOLPICKLISTPREFIX, 0, SYMBOLPICKLISTPREFIX.Length, true) == 0; }
            catch { }
            return bret;
        }

        public static bool IsSymbolPicklist(PnPPicklist oPicklist)
        {
            // oPicklist must not be null, and both the name prefix and the PnPSymbolPicklist type
            // are required.
            return IsSymbolPicklistName(oPicklist.Name) && oPicklist is PnPSymbolPicklist;
        }
    }
}
