/*
 * Resolves support files and registry roots for a host of the AutoCAD database library. FindFile
 * turns the search hint into a default extension, then calls the Win32 SearchPath function twice:
 * first along the standard system search order, then along the directories in the ACAD environment
 * variable. It returns the first full path found, or null if neither search finds the file. Both
 * registry root keys are read from the PRODUCTREGROOT environment variable.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcDbMgdHost
{
    internal class HostApp : HostApplicationServices
    {
        /// <summary>
        /// Returns the length of the found path, or zero if no file matches; the full path is
        /// written into lpBuffer.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int SearchPath(string lpPath, string lpFileName, string lpExtension, int nBufferLength,
            StringBuilder lpBuffer, out IntPtr lpFilePart);

        public override string FindFile(string fileName, Autodesk.AutoCAD.DatabaseServices.Database database,
            Autodesk.AutoCAD.DatabaseServices.FindFileHint hint)
        {
            string extension;
            // SearchPath adds the extension only when fileName has none, so hint TrueTypeFontFile
            // turns "arial" into "arial.ttf"; a null extension searches the name as given.
            switch (hint)
            {
                case Autodesk.AutoCAD.DatabaseServices.FindFileHint.CompiledShapeFile:
                    extension = ".shx";
                    break;
                case Autodesk.AutoCAD.DatabaseServices.FindFileHint.TrueTypeFontFile:
                    extension = ".ttf";
                    break;
                case Autodesk.AutoCAD.DatabaseServices.FindFileHint.PatternFile:
                    extension = ".pat";
                    break;
                case Autodesk.AutoCAD.DatabaseServices.FindFileHint.ARXApplication:
                    extension = ".dbx";
                    break;
                case Autodesk.AutoCAD.DatabaseServices.FindFileHint.FontMapFile:
                    extension = ".fmp";
                    break;
                case Autodesk.AutoCAD.DatabaseServices.FindFileHint.XRefDrawing:
                    extension = ".dwg";
                    break;
                default:
                    extension = null;
                    break;
            }

            const int MAX_PATH = 260;
            var path = new StringBuilder(MAX_PATH, MAX_PATH);
            IntPtr ignore;

            // (1) searches the directories in the application directory
            if (0 == SearchPath(null, fileName, extension, MAX_PATH, path, out ignore))
                // (2) searches the directories listed in the ACAD environment variable
                if (0 == SearchPath(System.Environment.ExpandEnvironmentVariables("%ACAD%"), fileName, extension,
                        MAX_PATH, path, out ignore))
                    return null;
            return path.ToString();
        }

        /// <summary>
        /// User and machine roots share the same variable.
        /// </summary>
        public override string UserRegistryProductRootKey =>
            System.Environment.ExpandEnvironmentVariables("%PRODUCTREGROOT%");

        public override string MachineRegistryProductRootKey =>
            System.Environment.ExpandEnvironmentVariables("%PRODUCTREGROOT%");
    }
}
