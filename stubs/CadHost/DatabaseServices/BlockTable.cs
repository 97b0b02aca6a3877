// Stand-in for the CAD host's database services (Autodesk.AutoCAD.DatabaseServices): the block table and its records (no geometry).
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class BlockTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<BlockTableRecord> m_records = new List<BlockTableRecord>();

        internal BlockTable()
        {
        }

        /// <summary>
        /// This Add is internal and returns nothing, whereas the host's BlockTable.Add is public
        /// and returns the new record's ObjectId.
        /// </summary>
        internal void Add(BlockTableRecord record)
        {
            m_records.Add(record);
            if (IsResident && !record.IsResident)
            {
                Database.AddObject(record, this);
            }
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            // A copy, so that the table may change while it is walked.
            List<ObjectId> ids = new List<ObjectId>();
            foreach (BlockTableRecord record in m_records)
            {
                ids.Add(record.ObjectId);
            }
            return ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Whether a block of the name is in the table (names compare without case).</summary>
        public bool Has(string name)
        {
            return Find(name) != null;
        }

        /// <summary>The id of the named block; the error eKeyNotFound when there is none.</summary>
        public ObjectId this[string name]
        {
            get
            {
                BlockTableRecord record = Find(name);
                if (record == null)
                    throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound, name);
                return record.ObjectId;
            }
        }

        private BlockTableRecord Find(string name)
        {
            return m_records.Find(r => string.Compare(r.Name, name, System.StringComparison.OrdinalIgnoreCase) == 0);
        }

        internal override IEnumerable<DBObject> OwnedObjects
        {
            get { return m_records.ToArray(); }
        }

        internal override void ForgetOwned(DBObject obj)
        {
            m_records.Remove(obj as BlockTableRecord);
        }

        internal override void WriteData(XElement element)
        {
            foreach (BlockTableRecord record in m_records)
            {
                element.Add(new XElement("Record", new XAttribute("handle", record.Handle)));
            }
        }

        internal override void ReadData(XElement element, Database database)
        {
            m_records.Clear();
            foreach (XElement record in element.Elements("Record"))
            {
                m_records.Add((BlockTableRecord)database.GetStoredObject((long)record.Attribute("handle")));
            }
        }
    }

    // A block definition; an external reference (attached or overlaid) names the file it comes from.
    public class BlockTableRecord : DBObject
    {
        private string m_name = string.Empty;
        private string m_pathName = string.Empty;
        private bool m_isFromExternalReference;
        private bool m_isFromOverlayReference;

        internal BlockTableRecord()
        {
        }

        internal BlockTableRecord(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// The name is read-only here; the host's BlockTableRecord also lets it be set.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        public string PathName
        {
            get { return m_pathName; }
        }

        public bool IsFromExternalReference
        {
            get { return m_isFromExternalReference; }
        }

        public bool IsFromOverlayReference
        {
            get { return m_isFromOverlayReference; }
        }

        internal override void WriteData(XElement element)
        {
            element.Add(new XAttribute("name", m_name),
                new XAttribute("pathName", m_pathName),
                new XAttribute("xref", m_isFromExternalReference),
                new XAttribute("overlay", m_isFromOverlayReference));
        }

        internal override void ReadData(XElement element, Database database)
        {
            m_name = (string)element.Attribute("name") ?? string.Empty;
            m_pathName = (string)element.Attribute("pathName") ?? string.Empty;
            m_isFromExternalReference = (bool?)element.Attribute("xref") ?? false;
            m_isFromOverlayReference = (bool?)element.Attribute("overlay") ?? false;
        }
    }
}
