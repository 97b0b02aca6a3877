// Stand-in for the product's managed editor support library (Autodesk.ZenlaTro.P3dSpecAndCatalogEditorMgd): finding the
// product's assemblies at run time, the product and language the editor runs for and the user's roaming folder.
using System;
using System.IO;
using System.Reflection;

namespace Autodesk.ZenlaTro.P3dSpecAndCatalogEditorMgd
{
    public static class PnPAssemblyLoader
    {
        private static bool s_added;

        /// <summary>Assemblies the runtime does not find beside the program are looked for in the product's support folder.</summary>
        public static void AddAssemblyResolveHandler()
        {
            if (s_added)
                return;
            s_added = true;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string file = Path.Combine(Common.RegUtils.GetLocalMachineVerticalEnvPath(), new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
        }

        /// <summary>Puts the product's support folder on the process's PATH (once), so native parts load from it.</summary>
        public static void UpdateEnvironmentVariable()
        {
            string folder = Common.RegUtils.GetLocalMachineVerticalEnvPath();
            string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            foreach (string part in path.Split(Path.PathSeparator))
            {
                if (string.Compare(part.TrimEnd(Path.DirectorySeparatorChar), folder.TrimEnd(Path.DirectorySeparatorChar), true) == 0)
                    return;
            }
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
        }
    }

    public static class P3dSpecAndCatalogEditorUtils
    {
        public static string Product { get; private set; }
        public static string Language { get; private set; }

        /// <summary>Sets the product and language the editor runs for; a product is required.</summary>
        public static void InitProductParams(string product, string language)
        {
            if (string.IsNullOrEmpty(product))
                throw new ArgumentException("No product given.", "product");
            Product = product;
            Language = language;
        }

        /// <summary>The user's roaming folder of the product (PNP_ROAMING_ROOT when set), where its Support folder is.</summary>
        public static string GetRoamingRootFolderPath()
        {
            string root = Environment.GetEnvironmentVariable("PNP_ROAMING_ROOT");
            if (!string.IsNullOrEmpty(root))
                return root;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PnP3dSpecAndCatalogEditor", Product ?? string.Empty);
        }
    }
}
