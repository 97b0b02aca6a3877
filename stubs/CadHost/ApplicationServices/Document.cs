// Stand-in for the CAD host's document (Autodesk.AutoCAD.ApplicationServices.Document): an open drawing file, its lock and command line.
using System;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class Document
    {
        private readonly string m_name;
        private readonly bool m_isReadOnly;
        private readonly Database m_database;
        private readonly Editor m_editor;
        private readonly AcadDocumentObject m_acadDocument;
        private int m_lockCount;

        internal Document(string fileName, bool forReadOnly)
        {
            m_name = fileName;
            m_database = new Database(false, false);
            if (fileName.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase))
            {
                m_database.DxfIn(fileName, null);
            }
            else
            {
                m_database.ReadDwgFile(fileName, forReadOnly ? FileShare.ReadWrite : FileShare.Read, true, null);
            }
            m_isReadOnly = forReadOnly || (File.GetAttributes(fileName) & FileAttributes.ReadOnly) != 0;
            m_editor = new Editor();
            m_acadDocument = new AcadDocumentObject(this);
        }

        public string Name
        {
            get { return m_name; }
        }

        public Database Database
        {
            get { return m_database; }
        }

        public Editor Editor
        {
            get { return m_editor; }
        }

        public bool IsReadOnly
        {
            get { return m_isReadOnly; }
        }

        // The document's automation object; callers cast it to Interop.AcadDocument.
        public object AcadDocument
        {
            get { return m_acadDocument; }
        }

        public DocumentLock LockDocument()
        {
            // The lock is only a counter, which CloseAndDiscard checks. Unlike the host's document
            // lock, it blocks no other access to the document.
            m_lockCount++;
            return new DocumentLock(this);
        }

        internal void Unlock()
        {
            m_lockCount--;
        }

        // The stand-in runs the command string at once instead of queueing it for the command line.
        // It knows QSAVE (its answers, such as a DXF format prompt, are skipped) and FILEDIA (the next
        // line is the value); other commands are reported as unknown on the editor.
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            if (activate)
            {
                Application.DocumentManager.MdiActiveDocument = this;
            }
            string[] lines = (command ?? string.Empty).Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string name = lines[i].Trim().TrimStart('_', '.').ToUpperInvariant();
                if (name.Length == 0)
                {
                    continue;
                }
                if (echoCommand)
                {
                    m_editor.WriteMessage("Command: " + lines[i].Trim() + "\n");
                }
                if (name == "QSAVE")
                {
                    while (i + 1 < lines.Length && !lines[i + 1].TrimStart().StartsWith("_"))
                    {
                        i++;
                    }
                    Save();
                }
                else if (name == "FILEDIA" && i + 1 < lines.Length)
                {
                    i++;
                    Application.SetSystemVariable("FILEDIA", lines[i].Trim());
                }
                else
                {
                    m_editor.WriteMessage("Unknown command \"" + lines[i].Trim() + "\".\n");
                }
            }
        }

        // Host side: closes the document without saving.
        public void CloseAndDiscard()
        {
            if (m_lockCount > 0)
            {
                throw new InvalidOperationException("The document is locked.");
            }
            Application.DocumentManager.Remove(this);
            m_database.Dispose();
        }

        // Host side: saves the document to fileName and closes it.
        public void CloseAndSave(string fileName)
        {
            m_database.SaveAs(fileName, DwgVersion.Current);
            CloseAndDiscard();
        }

        internal bool IsSaved
        {
            get { return !m_database.IsModified; }
        }

        internal void Save()
        {
            if (m_isReadOnly)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.FileAccessErr, m_name + " is open read-only.");
            }
            m_database.SaveAs(m_name, DwgVersion.Current);
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        private Document m_document;

        internal DocumentLock(Document document)
        {
            m_document = document;
        }

        public void Dispose()
        {
            if (m_document != null)
            {
                m_document.Unlock();
                m_document = null;
            }
        }
    }
}
