// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): where the help pages of a topic are.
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
    }
}
