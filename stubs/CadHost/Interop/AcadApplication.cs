// Stand-in for the CAD host's automation interfaces (Autodesk.AutoCAD.Interop): the application and document objects.
using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.Interop
{
    public interface AcadApplication
    {
        // The folder the host program is installed in.
        string Path { get; }
    }

    public interface AcadDocument
    {
        // True when the drawing has no changes since it was read or saved.
        bool Saved { get; }

        void Save();
    }

    internal sealed class AcadApplicationObject : AcadApplication
    {
        public string Path
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(
                    System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            }
        }
    }

    internal sealed class AcadDocumentObject : AcadDocument
    {
        private readonly Document m_document;

        internal AcadDocumentObject(Document document)
        {
            m_document = document;
        }

        public bool Saved
        {
            get { return m_document.IsSaved; }
        }

        public void Save()
        {
            m_document.Save();
        }
    }
}
