/*
 * Holds a block's name, port count and image name, serialized to XML under the type name "block".
 */
using System;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    [Serializable]
    [System.Xml.Serialization.XmlType("block")]
    public class BlockDescription
    {
        public string name;
        public int portCnt;
        public string imageName;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; it starts fields empty or
        /// zero rather than null.
        /// </summary>
        public BlockDescription()
        {
            this.name = String.Empty;
            this.portCnt = 0;
            this.imageName = String.Empty;
        }
    }
}
