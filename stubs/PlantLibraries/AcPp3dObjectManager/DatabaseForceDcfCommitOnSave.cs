// Stand-in for the product's 3D object manager (Autodesk.ZenlaTro.AcPp3dObjectManager): forcing a drawing's data-cache commit on save.
using System;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.AcPp3dObjectManager
{
    /// <summary>
    /// While an instance is alive, saves of the given drawing database must commit its pending
    /// data-cache (DCF) data. Scopes may nest; the database is taken as object because this
    /// library does not reference the CAD host.
    /// </summary>
    public class DatabaseForceDcfCommitOnSave : IDisposable
    {
        private static readonly Dictionary<object, int> s_forced = new Dictionary<object, int>();
        private object m_database;

        public DatabaseForceDcfCommitOnSave(object database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }
            m_database = database;
            lock (s_forced)
            {
                int count;
                s_forced.TryGetValue(database, out count);
                s_forced[database] = count + 1;
            }
        }

        /// <summary>
        /// True while at least one scope is open for this database.
        /// </summary>
        public static bool IsForced(object database)
        {
            lock (s_forced)
            {
                return database != null && s_forced.ContainsKey(database);
            }
        }

        public void Dispose()
        {
            if (m_database == null)
            {
                return;
            }
            lock (s_forced)
            {
                int count;
                if (s_forced.TryGetValue(m_database, out count))
                {
                    if (count <= 1)
                    {
                        s_forced.Remove(m_database);
                    }
                    else
                    {
                        s_forced[m_database] = count - 1;
                    }
                }
            }
            m_database = null;
        }
    }
}
