/*
 * Wraps the drawing of one part family, found through PnP3dContentConfig from the family guid and
 * the repository's name and version. The constructor either opens the existing drawing or, when
 * asked to create, starts a new in-memory database. The indexer then finds size blocks by name or
 * copies blocks in from another family's drawing. Accept writes the drawing to disk and Dispose
 * releases it, so the order of use is construct, edit, Accept, Dispose.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.ZenlaTro.PartsRepository;
    using Autodesk.ZenlaTro.PnP3dContentMgd;

    public class BlockbasedPartFamily : IDisposable
    {
        private PartsRepository m_repository;
        private Database m_dwg;
        private string m_path;
        private string m_guid;

        public BlockbasedPartFamily(PartsRepository rep, string guid, bool bCreate = false)
        {
            m_repository = rep;
            m_guid = guid;
            PnP3dContentConfig pnpconfig = PnP3dContentConfig.GetInstance();

            // Only the path lookup gets the upper-cased guid, while PartFamilyID keeps the
            // caller's casing.
            m_path = pnpconfig.getBlkContentDWGPath(guid.ToUpper(), rep.Name, rep.Version, false);
            if (String.IsNullOrEmpty(m_path))
                throw new DirectoryNotFoundException("Directory of family drawing not found");

            // An existing file with bCreate throws. A missing file with bCreate gets a fresh
            // database. A missing file without bCreate throws FileNotFoundException.
            if (File.Exists(m_path))
            {
                if (bCreate)
                    throw new System.SystemException("Drawing already exists");

                // No default drawing is built because ReadDwgFile supplies the content. The new
                // database at 94 passes true so that it gets default tables.
                m_dwg = new Database(false, false);
                m_dwg.ReadDwgFile(m_path, FileOpenMode.OpenForReadAndAllShare, false, String.Empty);
            }
            else if (bCreate)
            {
                m_dwg = new Database(true, false);
            }
            else
                throw new FileNotFoundException("Part family drawing not found", m_path);
        }

        public PartsRepository Repository
        {
            get
            {
                return m_repository;
            }
        }
        public Database Drawing
        {
            get
            {
                return m_dwg;
            }
        }
        public string PartFamilyID
        {
            get
            {
                return m_guid;
            }
        }
        /// <summary>
        /// The getter returns a new wrapper on each call, or throws KeyNotFoundException when no
        /// block has that name.
        /// </summary>
        public BlockbasedPart this[string guid]
        {
            get
            {
                using (Transaction aT = m_dwg.TransactionManager.StartTransaction())
                {
                    BlockTable bt = aT.GetObject(m_dwg.BlockTableId, OpenMode.ForRead) as BlockTable;
                    if (bt != null && bt.Has(guid))
                    {
                        return new BlockbasedPart(this, guid);
                    }
                }
                throw new KeyNotFoundException("No such block");
            }
            // The size's block is copied from the other family's drawing under this guid.
            set
            {
                // The final true keeps the source family's database unchanged.
                m_dwg.Insert(value.SizeRecordId, guid, value.PartFamily.Drawing, true);
            }
        }
        /// <summary>
        /// File.Exists is checked at save time. A drawing that is already on disk is saved in
        /// place, while a new one gets its folder created first and is then written in the current
        /// DWG version.
        /// </summary>
        public void Accept()
        {
            if (File.Exists(m_path))
            {
                m_dwg.Save();
            }
            else
            {
                string sDir = Path.GetDirectoryName(m_path);
                if (!Directory.Exists(sDir))
                {
                    Directory.CreateDirectory(sDir);
                }
                m_dwg.SaveAs(m_path, Autodesk.AutoCAD.DatabaseServices.DwgVersion.Current);
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Only the drawing is released; the repository passed in stays with the caller.
        /// </summary>
        public void Dispose()
        {
            if (m_dwg != null) m_dwg.Dispose();
        }

        #endregion
    }
}
