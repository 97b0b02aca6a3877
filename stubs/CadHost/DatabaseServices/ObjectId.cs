// Stand-in for the CAD host's database services (Autodesk.AutoCAD.DatabaseServices): object ids, open modes and file versions.
namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2
    }

    public enum DwgVersion
    {
        Current = 0,
        AC1021 = 1
    }

    // Names an object of one database by its handle; the handle is never reused within a database.
    public struct ObjectId
    {
        private readonly Database m_database;
        private readonly long m_handle;

        internal ObjectId(Database database, long handle)
        {
            m_database = database;
            m_handle = handle;
        }

        public static ObjectId Null
        {
            get { return new ObjectId(); }
        }

        internal bool IsNull
        {
            get { return m_database == null || m_handle == 0; }
        }

        internal Database Database
        {
            get { return m_database; }
        }

        internal long Handle
        {
            get { return m_handle; }
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && this == (ObjectId)obj;
        }

        public override int GetHashCode()
        {
            return m_handle.GetHashCode();
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return a.m_handle == b.m_handle && (a.m_handle == 0 || ReferenceEquals(a.m_database, b.m_database));
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return "(" + m_handle + ")";
        }
    }
}
