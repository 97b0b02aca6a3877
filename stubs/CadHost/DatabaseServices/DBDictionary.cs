// Stand-in for the CAD host's database services (Autodesk.AutoCAD.DatabaseServices): a named dictionary of database objects.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class DBDictionary : DBObject
    {
        // Keys are case-insensitive, as the host's dictionary keys are.
        private readonly SortedDictionary<string, DBObject> m_entries =
            new SortedDictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);

        public DBDictionary()
        {
        }

        public bool Contains(string entryName)
        {
            return entryName != null && m_entries.ContainsKey(entryName);
        }

        public ObjectId GetAt(string entryName)
        {
            DBObject obj;
            if (entryName == null || !m_entries.TryGetValue(entryName, out obj))
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.KeyNotFound, "No dictionary entry '" + entryName + "'.");
            }
            return obj.ObjectId;
        }

        // Adds or replaces an entry. A new object set into a dictionary that is in a database goes
        // into that database; a replaced object is erased.
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (string.IsNullOrEmpty(searchKey) || newValue == null)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "A dictionary entry needs a key and an object.");
            }
            AssertWriteEnabled();

            DBObject old;
            if (m_entries.TryGetValue(searchKey, out old) && !ReferenceEquals(old, newValue) && old.IsResident)
            {
                Database.RemoveObject(old);
            }
            m_entries[searchKey] = newValue;
            if (IsResident && !newValue.IsResident)
            {
                Database.AddObject(newValue, this);
            }
            return newValue.ObjectId;
        }

        internal override IEnumerable<DBObject> OwnedObjects
        {
            get { return m_entries.Values; }
        }

        internal override void ForgetOwned(DBObject obj)
        {
            foreach (KeyValuePair<string, DBObject> entry in m_entries)
            {
                if (ReferenceEquals(entry.Value, obj))
                {
                    m_entries.Remove(entry.Key);
                    return;
                }
            }
        }

        internal override void WriteData(XElement element)
        {
            foreach (KeyValuePair<string, DBObject> entry in m_entries)
            {
                element.Add(new XElement("Entry",
                    new XAttribute("name", entry.Key),
                    new XAttribute("handle", entry.Value.Handle)));
            }
        }

        internal override void ReadData(XElement element, Database database)
        {
            m_entries.Clear();
            foreach (XElement entry in element.Elements("Entry"))
            {
                m_entries[(string)entry.Attribute("name")] = database.GetStoredObject((long)entry.Attribute("handle"));
            }
        }
    }
}
