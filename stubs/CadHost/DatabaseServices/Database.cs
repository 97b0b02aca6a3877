// Stand-in for the CAD host's drawing database (Autodesk.AutoCAD.DatabaseServices.Database): file name, fingerprint, objects; no geometry.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public sealed class Database : IDisposable
    {
        private readonly TransactionManager m_transactionManager;
        private readonly List<Transaction> m_transactions = new List<Transaction>();
        private Dictionary<long, DBObject> m_objects = new Dictionary<long, DBObject>();
        private long m_nextHandle = 1;
        private DBDictionary m_namedObjects;
        private BlockTable m_blockTable;
        private string m_fileName = string.Empty;
        private string m_fingerprintGuid;
        // The bytes of the file the drawing was read from; SaveAs writes them again (a copy of the file).
        private byte[] m_content = new byte[0];
        private bool m_undoRecording = true;
        private bool m_retainOriginalThumbnailBitmap;
        private bool m_modified;
        private bool m_disposed;

        // buildDefaultDrawing adds the model and paper space blocks; noDocument has no effect here,
        // since the stand-in's documents make their databases themselves.
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            m_transactionManager = new TransactionManager(this);
            m_fingerprintGuid = Guid.NewGuid().ToString("B");
            CreateRootObjects(buildDefaultDrawing);
        }

        public string Filename
        {
            get { return m_fileName; }
        }

        // The drawing's identity, a Guid in "B" form; it travels with the file when the file is copied.
        public string FingerprintGuid
        {
            get { return m_fingerprintGuid; }
            set
            {
                Guid guid;
                if (!Guid.TryParse(value, out guid))
                {
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "Not a Guid: " + value);
                }
                m_fingerprintGuid = value;
                m_modified = true;
            }
        }

        public TransactionManager TransactionManager
        {
            get { return m_transactionManager; }
        }

        public ObjectId BlockTableId
        {
            get { return m_blockTable.ObjectId; }
        }

        public ObjectId NamedObjectsDictionaryId
        {
            get { return m_namedObjects.ObjectId; }
        }

        public bool UndoRecording
        {
            get { return m_undoRecording; }
        }

        public void DisableUndoRecording(bool disable)
        {
            m_undoRecording = !disable;
        }

        // The stand-in draws nothing, so a drawing has no preview image.
        public Bitmap ThumbnailBitmap
        {
            get { return null; }
        }

        public bool RetainOriginalThumbnailBitmap
        {
            get { return m_retainOriginalThumbnailBitmap; }
            set { m_retainOriginalThumbnailBitmap = value; }
        }

        // The whole file is read at once, so no handle stays open and the sharing mode only applies
        // while reading.
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            CheckNotDisposed();
            string path = FullPath(fileName);
            if (!File.Exists(path))
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.FileNotFound, "File not found: " + path);
            }
            byte[] bytes;
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, fileSharing))
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    bytes = ms.ToArray();
                }
            }
            catch (IOException e)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.FileAccessErr, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.FileAccessErr, e.Message);
            }
            Load(path, bytes);
        }

        // The stand-in has one file format, so a DXF file is read like any other drawing file.
        public void DxfIn(string fileName, string logFilename)
        {
            ReadDwgFile(fileName, FileShare.Read, true, null);
        }

        // Nothing to do beyond checks: ReadDwgFile has already read the whole file and let it go.
        public void CloseInput(bool closeFile)
        {
            CheckNotDisposed();
        }

        /// <summary>The sharing modes of ReadDwgFile's other form.</summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            ReadDwgFile(fileName, mode == FileOpenMode.OpenForReadAndAllShare ? FileShare.ReadWrite : FileShare.Read, allowCPConversion, password);
        }

        /// <summary>
        /// Copies the source database's block definition of the first name into this database under the second name
        /// (replacing a definition of that name); the error eKeyNotFound when the source has no such block.
        /// </summary>
        public ObjectId Insert(string sourceBlockName, string destinationBlockName, Database dataBase, bool preserveSourceDatabase)
        {
            CheckNotDisposed();
            if (!dataBase.m_blockTable.Has(sourceBlockName))
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound, sourceBlockName);
            if (m_blockTable.Has(destinationBlockName))
                return m_blockTable[destinationBlockName];
            m_blockTable.Add(new BlockTableRecord(destinationBlockName));
            return m_blockTable[destinationBlockName];
        }

        /// <summary>Saves to the file the drawing was read from or last saved as.</summary>
        public void Save()
        {
            SaveAs(m_fileName, DwgVersion.Current);
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            CheckNotDisposed();
            string path = FullPath(fileName);
            // Changes of a transaction that is still open are not saved, unless a
            // DatabaseForceDcfCommitOnSave scope asks for them.
            XElement objects = (m_transactions.Count > 0 && ForceCommitOnSave == 0) ? m_transactions[0].Snapshot : SaveObjects();
            XElement data = new XElement("Drawing", new XAttribute("fingerprint", m_fingerprintGuid), objects);
            byte[] bytes = DrawingFile.Join(m_content, data.ToString(SaveOptions.DisableFormatting));
            try
            {
                File.WriteAllBytes(path, bytes);
            }
            catch (IOException e)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.FileAccessErr, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.FileAccessErr, e.Message);
            }
            m_fileName = path;
            m_modified = false;
        }

        public void DxfOut(string fileName, int precision, DwgVersion dwgVersion)
        {
            if (precision < 0 || precision > 16)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "The DXF precision must be 0 to 16.");
            }
            SaveAs(fileName, dwgVersion);
        }

        public void Dispose()
        {
            m_disposed = true;
        }

        internal bool IsModified
        {
            get { return m_modified; }
        }

        internal int ForceCommitOnSave { get; set; }

        internal void MarkModified()
        {
            m_modified = true;
        }

        internal void BeginTransaction(Transaction transaction)
        {
            CheckNotDisposed();
            m_transactions.Add(transaction);
        }

        internal void EndTransaction(Transaction transaction)
        {
            m_transactions.Remove(transaction);
            if (m_transactions.Count == 0)
            {
                // Objects are open only while a transaction runs.
                foreach (DBObject obj in m_objects.Values)
                {
                    obj.WriteEnabled = false;
                }
            }
        }

        internal DBObject FindObject(long handle)
        {
            DBObject obj;
            return m_objects.TryGetValue(handle, out obj) ? obj : null;
        }

        internal DBObject GetStoredObject(long handle)
        {
            DBObject obj = FindObject(handle);
            if (obj == null)
            {
                throw new InvalidDataException("The drawing data names a missing object " + handle + ".");
            }
            return obj;
        }

        // Puts obj, and the objects it holds, into this database.
        internal void AddObject(DBObject obj, DBObject owner)
        {
            if (obj.IsResident)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "The object is already in a database.");
            }
            obj.Attach(this, m_nextHandle++, owner == null ? 0 : owner.Handle);
            m_objects[obj.Handle] = obj;
            obj.WriteEnabled = m_transactions.Count > 0;
            foreach (DBObject owned in obj.OwnedObjects.ToArray())
            {
                if (!owned.IsResident)
                {
                    AddObject(owned, obj);
                }
            }
        }

        // Erases obj and the objects it holds, and takes it out of its owner.
        internal void RemoveObject(DBObject obj)
        {
            foreach (DBObject owned in obj.OwnedObjects.ToArray())
            {
                if (ReferenceEquals(owned.Database, this))
                {
                    RemoveObject(owned);
                }
            }
            DBObject owner = FindObject(obj.OwnerHandle);
            if (owner != null)
            {
                owner.ForgetOwned(obj);
            }
            m_objects.Remove(obj.Handle);
            obj.Detach();
        }

        internal XElement SaveObjects()
        {
            XElement root = new XElement("Objects",
                new XAttribute("nextHandle", m_nextHandle),
                new XAttribute("namedObjects", m_namedObjects.Handle),
                new XAttribute("blockTable", m_blockTable.Handle));
            foreach (DBObject obj in m_objects.Values.OrderBy(o => o.Handle))
            {
                XElement element = new XElement("Object",
                    new XAttribute("type", obj.GetType().FullName),
                    new XAttribute("handle", obj.Handle),
                    new XAttribute("owner", obj.OwnerHandle));
                obj.WriteData(element);
                root.Add(element);
            }
            return root;
        }

        // Puts the objects back as a transaction found them; objects that still exist keep their
        // instances, so references held by an outer transaction stay valid.
        internal void RestoreObjects(XElement root)
        {
            LoadObjects(root, true);
        }

        private void LoadObjects(XElement root, bool reuseInstances)
        {
            Dictionary<long, DBObject> loaded = new Dictionary<long, DBObject>();
            foreach (XElement element in root.Elements("Object"))
            {
                long handle = (long)element.Attribute("handle");
                Type type = typeof(DBObject).Assembly.GetType((string)element.Attribute("type"), true);
                DBObject obj;
                if (!reuseInstances || !m_objects.TryGetValue(handle, out obj) || obj.GetType() != type)
                {
                    obj = (DBObject)Activator.CreateInstance(type, true);
                }
                obj.Attach(this, handle, (long)element.Attribute("owner"));
                loaded[handle] = obj;
            }
            foreach (KeyValuePair<long, DBObject> old in m_objects)
            {
                if (!loaded.ContainsKey(old.Key) || !ReferenceEquals(loaded[old.Key], old.Value))
                {
                    old.Value.Detach();
                }
            }
            m_objects = loaded;
            foreach (XElement element in root.Elements("Object"))
            {
                m_objects[(long)element.Attribute("handle")].ReadData(element, this);
            }
            m_nextHandle = (long)root.Attribute("nextHandle");
            m_namedObjects = (DBDictionary)GetStoredObject((long)root.Attribute("namedObjects"));
            m_blockTable = (BlockTable)GetStoredObject((long)root.Attribute("blockTable"));
        }

        private void CreateRootObjects(bool buildDefaultDrawing)
        {
            foreach (DBObject obj in m_objects.Values)
            {
                obj.Detach();
            }
            m_objects = new Dictionary<long, DBObject>();
            m_nextHandle = 1;
            m_namedObjects = new DBDictionary();
            AddObject(m_namedObjects, null);
            m_blockTable = new BlockTable();
            AddObject(m_blockTable, null);
            if (buildDefaultDrawing)
            {
                m_blockTable.Add(new BlockTableRecord("*Model_Space"));
                m_blockTable.Add(new BlockTableRecord("*Paper_Space"));
            }
        }

        private void Load(string path, byte[] bytes)
        {
            byte[] content;
            string data;
            DrawingFile.Split(bytes, out content, out data);
            if (data == null)
            {
                // A file the stand-in never saved: its fingerprint comes from its bytes, so reading
                // the same file again gives the same fingerprint.
                using (MD5 md5 = MD5.Create())
                {
                    m_fingerprintGuid = new Guid(md5.ComputeHash(content)).ToString("B");
                }
                CreateRootObjects(true);
            }
            else
            {
                try
                {
                    XElement drawing = XElement.Parse(data);
                    string fingerprint = (string)drawing.Attribute("fingerprint");
                    if (fingerprint == null)
                    {
                        throw new InvalidDataException("The drawing data has no fingerprint.");
                    }
                    LoadObjects(drawing.Element("Objects"), false);
                    m_fingerprintGuid = fingerprint;
                }
                catch (System.Exception e)
                {
                    CreateRootObjects(true);
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.DwgNeedsRecovery,
                        "The drawing data of " + path + " is damaged: " + e.Message);
                }
            }
            m_content = content;
            m_fileName = path;
            m_modified = false;
        }

        private static string FullPath(string fileName)
        {
            try
            {
                return Path.GetFullPath(fileName);
            }
            catch (System.Exception e)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "Not a file name: " + fileName + " (" + e.Message + ")");
            }
        }

        private void CheckNotDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("Database");
            }
        }
    }
}
