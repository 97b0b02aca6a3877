using System;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Shared helpers of the editor: the "not filled in" number sentinels, part class rules and reminders.
    /// </summary>
    public static partial class Helper
    {
        /// <summary>The value a length or size holds while it is not filled in (inch based).</summary>
        public const double InvalidNumber = 9999.0;

        /// <summary>The same sentinel after conversion to millimetres.</summary>
        public const double InvalidMetricNumber = InvalidNumber * 25.4;

        /// <summary>
        /// Whether the part class belongs to the category: its table is of the category's kind, or a part of the
        /// class is filed under the category.
        /// </summary>
        public static bool IsPipePartType(PnPDatabase database, string partType, string category)
        {
            if (database == null || string.IsNullOrEmpty(partType) || string.IsNullOrEmpty(category))
                return false;
            if (!database.Tables.Contains(partType))
                return false;
            PnPTable table = database.Tables[partType];
            if (table.IsKindOf(category))
                return true;
            if (!table.AllColumns.Contains(HelperUtils.PartCategory))
                return false;
            string filter = string.Format("{0} = {1}", HelperUtils.PartCategory, PnPDatabase.ToSQLLiteral(category));
            return table.Select(filter).Length > 0;
        }

        /// <summary>
        /// Takes the maximize and minimize buttons off the window's title bar: at once when it has a handle (the
        /// dialogs call this when loaded), else once it gets one.
        /// </summary>
        public static void DisableMaxmizeAndMinimizBox(System.Windows.Window window)
        {
            Action disable = () =>
            {
                IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~(WS_MAXIMIZEBOX | WS_MINIMIZEBOX));
            };
            if (new System.Windows.Interop.WindowInteropHelper(window).Handle != IntPtr.Zero)
                disable();
            else
                window.SourceInitialized += (sender, e) => disable();
        }

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>Tells the user that the named value is required and still empty.</summary>
        public static void PrintReminderMsg(string displayName)
        {
            System.Windows.Forms.MessageBox.Show(string.Format(Properties.Resources.IDS_REQUIRED_VALUE_MISSING, displayName),
                System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }
}
