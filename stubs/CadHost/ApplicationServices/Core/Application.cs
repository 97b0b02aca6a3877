// Stand-in for the CAD host's application object (Autodesk.AutoCAD.ApplicationServices.Core.Application): documents and system variables.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public class Application
    {
        private static readonly DocumentCollection s_documentManager = new DocumentCollection();
        private static readonly AcadApplicationObject s_acadApplication = new AcadApplicationObject();
        private static readonly object s_lock = new object();

        // The host's system variables with their start values; a value keeps the type it starts with.
        private static readonly Dictionary<string, object> s_systemVariables =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "FILEDIA", (short)1 }
            };

        protected Application()
        {
        }

        public static DocumentCollection DocumentManager
        {
            get { return s_documentManager; }
        }

        // The host's automation object; callers cast it to Interop.AcadApplication.
        public static object AcadApplication
        {
            get { return s_acadApplication; }
        }

        public static object GetSystemVariable(string name)
        {
            lock (s_lock)
            {
                object value;
                if (name == null || !s_systemVariables.TryGetValue(name, out value))
                {
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "Unknown system variable " + name + ".");
                }
                return value;
            }
        }

        // The value is converted to the variable's own type (an int 0 for FILEDIA is kept as a short).
        public static void SetSystemVariable(string name, object value)
        {
            lock (s_lock)
            {
                object current = GetSystemVariable(name);
                try
                {
                    s_systemVariables[name] = Convert.ChangeType(value, current.GetType(), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (System.Exception e)
                {
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "Bad value for " + name + ": " + e.Message);
                }
            }
        }
    }
}
