// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the spec and catalog
// files the editor has open (each a parts repository file), and the undo marks written while they are edited (undo puts
// the file's rows back as they were at a mark).
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PartsRepository.Specification;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    /// <summary>Named marks that start each undoable step, in the order written.</summary>
    public class UndoRecorder : PnPUndoRecorder
    {
        private readonly List<string> m_marks = new List<string>();

        public IList<string> Marks
        {
            get { return m_marks.AsReadOnly(); }
        }

        private bool m_recording = true;

        /// <summary>Turns the writing of marks on or off; gives whether it was on.</summary>
        public bool EnableRecording(bool enable)
        {
            bool was = m_recording;
            m_recording = enable;
            return was;
        }

        /// <summary>Undoes the last step.</summary>
        public void Undo()
        {
            Undo(1);
        }

        public override void WriteStartMark(string name)
        {
            if (!m_recording)
                return;
            m_marks.Add(name);
            base.WriteStartMark(name);
        }
    }

    /// <summary>An open catalog file: its parts repository, modified flag and undo marks.</summary>
    public class CatalogFileObject
    {
        private readonly PipePartCatalog m_catalog;
        private readonly UndoRecorder m_undoRecorder = new UndoRecorder();

        /// <summary>Opens the catalog file; a file that does not exist yet gives a new, empty catalog.</summary>
        public CatalogFileObject(string fileName)
        {
            FileName = fileName;
            m_catalog = PipePartCatalog.OpenOrCreate(fileName);
            m_undoRecorder.Database = m_catalog.Database;
        }

        /// <summary>The catalog already opened from the file.</summary>
        public CatalogFileObject(PipePartCatalog catalog, string fileName)
        {
            FileName = fileName;
            m_catalog = catalog;
            m_undoRecorder.Database = m_catalog.Database;
        }

        public string FileName { get; private set; }

        public bool CatalogModified { get; set; }

        public PartsRepository.PartsRepository PartsRepository
        {
            get { return m_catalog; }
        }

        public PipePartCatalog PipePartCatalog
        {
            get { return m_catalog; }
        }

        public UndoRecorder UndoRecorder
        {
            get { return m_undoRecorder; }
        }

        /// <summary>The file's name without folder and extension (as the recent files list shows it).</summary>
        public override string ToString()
        {
            return Path.GetFileNameWithoutExtension(FileName);
        }
    }

    /// <summary>An open spec file: its parts repository and modified flag.</summary>
    public class SpecFileObject
    {
        private readonly PipePartSpecification m_spec;

        /// <summary>Opens the spec file; a file that does not exist yet gives a new, empty spec.</summary>
        public SpecFileObject(string fileName)
        {
            FileName = fileName;
            m_spec = PipePartSpecification.OpenOrCreate(fileName);
            m_undoRecorder.Database = m_spec.Database;
        }

        /// <summary>The spec already opened from the file.</summary>
        public SpecFileObject(PipePartSpecification spec, string fileName)
        {
            FileName = fileName;
            m_spec = spec;
            m_undoRecorder.Database = m_spec.Database;
        }

        private EditorCatalogFileReferences m_catalogFileReferences = new EditorCatalogFileReferences();

        /// <summary>Where the editor found the spec's catalogs.</summary>
        public EditorCatalogFileReferences CatalogFileReferences
        {
            get { return m_catalogFileReferences; }
            set { m_catalogFileReferences = value; }
        }

        private readonly UndoRecorder m_undoRecorder = new UndoRecorder();

        public UndoRecorder UndoRecorder
        {
            get { return m_undoRecorder; }
        }

        public string FileName { get; private set; }

        public bool SpecModified { get; set; }

        public PartsRepository.PartsRepository PartsRepository
        {
            get { return m_spec; }
        }

        public PipePartSpecification PipePartSpecification
        {
            get { return m_spec; }
        }

        /// <summary>The file's name without folder and extension (as the recent files list shows it).</summary>
        public override string ToString()
        {
            return Path.GetFileNameWithoutExtension(FileName);
        }
    }
}
