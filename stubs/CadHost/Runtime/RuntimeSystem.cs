// Stand-in for the CAD host's runtime (Autodesk.AutoCAD.Runtime): starting and ending the drawing database runtime of a
// program that hosts it outside the CAD system. Plain: it records the host services and the locale it runs with.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    public static class RuntimeSystem
    {
        public static HostApplicationServices Host { get; private set; }
        public static int LocaleId { get; private set; }

        public static bool IsInitialized
        {
            get { return Host != null; }
        }

        public static void Initialize(HostApplicationServices host, int lcid)
        {
            Host = host;
            LocaleId = lcid;
        }

        public static void Terminate()
        {
            Host = null;
            LocaleId = 0;
        }
    }
}
