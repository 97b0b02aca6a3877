// Stand-in for the product's data links XML serialization (Autodesk.ZenlaTro.DataLinks.XmlSerialize): a drawing's part of the data cache as an XML blob.
using System.IO;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.DataLinks.XmlSerialize
{
    /// <summary>
    /// A cache blob is the XML (with the whole schema) of a chosen set of rows of a data cache.
    /// </summary>
    public static class CacheBlobSerializer
    {
        public static byte[] ToBlob(PnPDatabase db, PnPRowIdArray rowIds)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                db.WriteXml(rowIds, ms);
                return ms.ToArray();
            }
        }

        public static PnPDatabase FromBlob(byte[] blob)
        {
            using (MemoryStream ms = new MemoryStream(blob))
                return PnPDatabase.Open(null, ms);
        }
    }
}
