// Stand-in for the CAD host's database services (Autodesk.AutoCAD.DatabaseServices): transactions over a database's objects.
using System;
using System.Xml.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class TransactionManager
    {
        private readonly Database m_database;

        internal TransactionManager(Database database)
        {
            m_database = database;
        }

        public Transaction StartTransaction()
        {
            return new Transaction(m_database);
        }
    }

    // A transaction keeps a copy of the database's objects as they were at its start: Commit keeps
    // the changes, ending it any other way (Dispose without Commit) puts that copy back.
    public class Transaction : IDisposable
    {
        private readonly Database m_database;
        private readonly XElement m_snapshot;
        private bool m_ended;

        internal Transaction(Database database)
        {
            m_database = database;
            m_snapshot = database.SaveObjects();
            database.BeginTransaction(this);
        }

        internal XElement Snapshot
        {
            get { return m_snapshot; }
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            CheckActive();
            if (id.IsNull)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NullObjectId, "The object id is null.");
            }
            if (!ReferenceEquals(id.Database, m_database))
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.WrongDatabase, "The object belongs to another database.");
            }
            DBObject obj = m_database.FindObject(id.Handle);
            if (obj == null)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.WasErased, "The object " + id + " was erased.");
            }
            if (mode == OpenMode.ForWrite)
            {
                obj.WriteEnabled = true;
            }
            return obj;
        }

        // add == true: the transaction takes the new object over (it stays open for write until the
        // transaction ends); add == false: the new object is taken out of the database again.
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            CheckActive();
            if (obj == null || !ReferenceEquals(obj.Database, m_database))
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NotInDatabase, "The object is not in this transaction's database.");
            }
            if (add)
            {
                obj.WriteEnabled = true;
            }
            else
            {
                m_database.RemoveObject(obj);
            }
        }

        public void Commit()
        {
            CheckActive();
            if (!XNode.DeepEquals(m_snapshot, m_database.SaveObjects()))
            {
                m_database.MarkModified();
            }
            End();
        }

        public void Dispose()
        {
            if (!m_ended)
            {
                m_database.RestoreObjects(m_snapshot);
                End();
            }
        }

        private void End()
        {
            m_ended = true;
            m_database.EndTransaction(this);
        }

        private void CheckActive()
        {
            if (m_ended)
            {
                throw new InvalidOperationException("The transaction has ended.");
            }
        }
    }
}
