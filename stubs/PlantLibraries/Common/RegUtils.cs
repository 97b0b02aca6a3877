// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): where the help pages of a topic are, the
// machine's settings of the product (read from environment variables here) and its support folder.
using System;
using System.IO;

namespace Autodesk.ZenlaTro.Common
{
    public static class RegUtils
    {
        /// <summary>
        /// The page of a help topic: TOPIC.htm in the folder named by PNP_HELP_ROOT, else in the program's Help folder.
        /// </summary>
        public static string GetWBHUrl(string topicId)
        {
            string root = Environment.GetEnvironmentVariable("PNP_HELP_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help");
            return new Uri(Path.Combine(root, topicId + ".htm")).AbsoluteUri;
        }

        /// <summary>A machine setting of the product: the variable PNP_NAME when set, else the default.</summary>
        public static string GetHKLMAcadRegKeyValueString(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable("PNP_" + name);
            return value ?? defaultValue;
        }

        /// <summary>The product's support folder (schemas, templates): PNP_VERTICAL_ENV when set, else the program's folder.</summary>
        public static string GetLocalMachineVerticalEnvPath()
        {
            string path = Environment.GetEnvironmentVariable("PNP_VERTICAL_ENV");
            return string.IsNullOrEmpty(path) ? AppDomain.CurrentDomain.BaseDirectory : path;
        }
    }
}
