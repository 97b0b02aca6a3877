using System;
using System.Diagnostics;
using System.IO;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Helpers of the component editor, the catalog browser and the filter panels.
    /// </summary>
    public static partial class Helper
    {
        /// <summary>The catalog builder program, beside the editor.</summary>
        internal const string CatalogBuilderExe = "CatalogBuilder.exe";

        /// <summary>
        /// Starts the catalog builder; a failure to start is reported, not thrown.
        /// </summary>
        public static void StartCatalogBuilder()
        {
            try
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CatalogBuilderExe);
                Process.Start(new ProcessStartInfo(File.Exists(exe) ? exe : CatalogBuilderExe) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ex.PrintException(false);
            }
        }
    }
}
