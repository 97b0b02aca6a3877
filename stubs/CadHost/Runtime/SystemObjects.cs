// Stand-in for the CAD host's system objects (Autodesk.AutoCAD.Runtime): the dynamic linker and the product's registry key.
namespace Autodesk.AutoCAD.Runtime
{
    public static class SystemObjects
    {
        private static readonly DynamicLinker s_dynamicLinker = new DynamicLinker();

        public static DynamicLinker DynamicLinker
        {
            get { return s_dynamicLinker; }
        }
    }

    public sealed class DynamicLinker
    {
        internal DynamicLinker()
        {
        }

        // The key under HKEY_CURRENT_USER (or HKEY_LOCAL_MACHINE) where the host keeps its settings;
        // callers append their own subkeys to it.
        public string ProductKey
        {
            get { return @"Software\CadHost\R1.0\CadHost-0001:409"; }
        }
    }
}
