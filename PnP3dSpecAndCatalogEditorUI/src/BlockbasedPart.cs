/*
 * Represents one size of a block-based part family. The size record id also names a block in the
 * family's drawing, and BlockId looks that name up again on every read.
 */
using System;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using Autodesk.AutoCAD.DatabaseServices;
    public class BlockbasedPart
    {
        private readonly BlockbasedPartFamily m_partFamily;
        private String m_sizeRecordId;

        public BlockbasedPart(BlockbasedPartFamily family, String sRecordId)
        {
            m_partFamily = family;
            m_sizeRecordId = sRecordId;
        }
        public BlockbasedPartFamily PartFamily
        {
            get
            {
                return m_partFamily;
            }
        }
        public String SizeRecordId
        {
            get
            {
                return m_sizeRecordId;
            }
        }
        public ObjectId BlockId
        {
            get
            {
                Database drawing = m_partFamily.Drawing;
                // The size record id is used as it stands as the block table key.
                string blockID = m_sizeRecordId.ToString();
                ObjectId returnId = ObjectId.Null;
                // The transaction is only used for reading and is disposed without a commit. If
                // the table can't be opened or has no block of that name, ObjectId.Null is
                // returned, so callers must check for it.
                using (Transaction trans = drawing.TransactionManager.StartTransaction())
                {
                    BlockTable btable = trans.GetObject(drawing.BlockTableId, OpenMode.ForRead) as BlockTable;
                    if (btable != null)
                    {
                        if (btable.Has(blockID))
                        {
                            returnId = btable[blockID];
                        }
                    }
                }
                return returnId;
            }
        }

    }
}
