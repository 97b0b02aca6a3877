// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): network share helpers.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Autodesk.ZenlaTro.Common
{
    public static class ShareCollection
    {
        /// <summary>
        /// The UNC form of a path: a path on a mapped network drive becomes \\server\share\...;
        /// a UNC path, or a local path (and any path off Windows), comes back as its full path.
        /// </summary>
        public static string PathToUnc(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string fullPath;
            try
            {
                fullPath = Path.GetFullPath(path);
            }
            catch (Exception)
            {
                return path;
            }
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || fullPath.Length < 2 || fullPath[1] != ':')
            {
                return fullPath;
            }
            string drive = fullPath.Substring(0, 2);
            try
            {
                StringBuilder remote = new StringBuilder(512);
                int length = remote.Capacity;
                if (WNetGetConnection(drive, remote, ref length) == 0)
                {
                    return remote.ToString().TrimEnd('\\') + fullPath.Substring(2);
                }
            }
            catch (Exception)
            {
                // No network provider library: treat the drive as local.
            }
            return fullPath;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);
    }
}
