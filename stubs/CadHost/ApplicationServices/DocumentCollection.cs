// Stand-in for the CAD host's document manager (Autodesk.AutoCAD.ApplicationServices.DocumentCollection): the open drawings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    // Holds the documents that the host program opens (the stand-in opens none by itself).
    public sealed class DocumentCollection : IEnumerable
    {
        private readonly List<Document> m_documents = new List<Document>();
        private Document m_mdiActiveDocument;

        internal DocumentCollection()
        {
        }

        public int Count
        {
            get { return m_documents.Count; }
        }

        // Null when no document is open or none is active.
        public Document MdiActiveDocument
        {
            get { return m_mdiActiveDocument; }
            set
            {
                if (value != null && !m_documents.Contains(value))
                {
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "The document is not open.");
                }
                m_mdiActiveDocument = value;
            }
        }

        // Opens a drawing file as a document and makes it the active one; a file that is open
        // already is made active and returned.
        public Document Open(string fileName, bool forReadOnly)
        {
            string path = Path.GetFullPath(fileName);
            foreach (Document open in m_documents)
            {
                if (string.Compare(open.Name, path, true) == 0)
                {
                    m_mdiActiveDocument = open;
                    return open;
                }
            }
            Document doc = new Document(path, forReadOnly);
            m_documents.Add(doc);
            m_mdiActiveDocument = doc;
            return doc;
        }

        internal void Remove(Document doc)
        {
            m_documents.Remove(doc);
            if (ReferenceEquals(m_mdiActiveDocument, doc))
            {
                m_mdiActiveDocument = m_documents.Count > 0 ? m_documents[m_documents.Count - 1] : null;
            }
        }

        // Walks a copy, so documents may be opened or closed while the collection is walked.
        public IEnumerator GetEnumerator()
        {
            return m_documents.ToArray().GetEnumerator();
        }
    }
}
