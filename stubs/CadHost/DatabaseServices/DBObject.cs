// Stand-in for the CAD host's database services (Autodesk.AutoCAD.DatabaseServices): the base of the objects a database holds.
using System.Collections.Generic;
using System.Xml.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class DBObject
    {
        private Database m_database;
        private long m_handle;
        private long m_ownerHandle;

        // An object that belongs to a database may only be changed while a transaction has it open
        // for write; an object not yet added to a database may always be changed.
        internal bool WriteEnabled { get; set; }

        public ObjectId ObjectId
        {
            get { return m_database == null ? ObjectId.Null : new ObjectId(m_database, m_handle); }
        }

        internal Database Database
        {
            get { return m_database; }
        }

        internal bool IsResident
        {
            get { return m_database != null; }
        }

        internal long Handle
        {
            get { return m_handle; }
        }

        internal long OwnerHandle
        {
            get { return m_ownerHandle; }
        }

        internal void Attach(Database database, long handle, long ownerHandle)
        {
            m_database = database;
            m_handle = handle;
            m_ownerHandle = ownerHandle;
        }

        internal void Detach()
        {
            m_database = null;
            m_handle = 0;
            m_ownerHandle = 0;
            WriteEnabled = false;
        }

        protected void AssertWriteEnabled()
        {
            if (m_database != null && !WriteEnabled)
            {
                throw new Exception(ErrorStatus.NotOpenForWrite, GetType().Name + " is not open for write.");
            }
        }

        // Objects that go into the database with this one (a dictionary's entries).
        internal virtual IEnumerable<DBObject> OwnedObjects
        {
            get { return new DBObject[0]; }
        }

        // Removes a reference to an owned object that is being erased.
        internal virtual void ForgetOwned(DBObject obj)
        {
        }

        internal abstract void WriteData(XElement element);

        // Reads the object's own data back; other objects are looked up through the database by handle.
        internal abstract void ReadData(XElement element, Database database);
    }
}
