// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): checks of file names typed by the user.
using System;
using System.IO;

namespace Autodesk.ZenlaTro.Common
{
    public static class PnPCommonMgdHelper
    {
        public enum CheckFileResult
        {
            FILE_CHECK_OKAY,
            FILE_INVALID_NAME
        }

        /// <summary>True when the path has a file name and neither holds a character the file system refuses.</summary>
        public static bool IsFullNameValid(string fullName)
        {
            if (string.IsNullOrEmpty(fullName) || fullName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            string name = Path.GetFileName(fullName);
            return name.Length > 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>Checks the name and makes it a full path; an invalid name is left as it is.</summary>
        public static CheckFileResult CheckFullFileName(ref string fullName)
        {
            if (!IsFullNameValid(fullName))
                return CheckFileResult.FILE_INVALID_NAME;
            fullName = Path.GetFullPath(fullName);
            return CheckFileResult.FILE_CHECK_OKAY;
        }
    }
}
