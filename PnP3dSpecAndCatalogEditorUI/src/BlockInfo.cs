using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    //
    // BlockInfo class defines information associated with each Block.
    public class BlockInfo
    {
        public string BlockName { get; set; }
        public string PreviewImagePath { get; set; }
        public int PortNumber { get; set; }		 
        public string DWGPath { get; set; }

        /// <summary>
        /// Two blocks are equal only when name, DWG path, port number and preview path all match
        /// exactly; names here are compared case-sensitively.
        /// </summary>
        public override bool Equals(object obj)
        {
            BlockInfo blockInfo = obj as BlockInfo;
            if (blockInfo == null)
            {
                return false;
            }
            if ((blockInfo.BlockName != this.BlockName) || (blockInfo.DWGPath != this.DWGPath) || (blockInfo.PortNumber != this.PortNumber) || (blockInfo.PreviewImagePath != this.PreviewImagePath))
            {
                return false;
            }
            return true;
        }
           
        public override int GetHashCode()
        {
            // The hash stays reference-based, so two equal blocks can hash differently; keep
            // instances out of hashed collections unless this is changed to match Equals.
            return base.GetHashCode();//Since we won't be using this object as Key in dictionary, so just leave it with default implementation.
        }

    }



    //
    // BlockInfoCollection class is just a serializable collection of
    // block descriptions.

    [Serializable()]
    [XmlType("BlockInfoCollection")]
    public class BlockInfoCollection
    {
        /// <summary>
        /// Left public so XmlSerializer reads and writes it as the element list.
        /// </summary>
        public List<BlockDescription> blockInfoList;

        public BlockInfoCollection()
        {
            blockInfoList = new List<BlockDescription>();
        }

        /// <summary>
        /// Count and both indexers are derived views, ignored so they are not written to or
        /// expected in the XML.
        /// </summary>
        [XmlIgnore]
        public int Count
        {
            get { return blockInfoList.Count; }
        }

        [XmlIgnore]
        public BlockDescription this[int index]
        {
            // An index outside 0..Count-1 yields null rather than throwing.
            get
            {
                BlockDescription blockInfo = null;
                if ((index >= 0) && (index < this.Count))
                {
                    blockInfo = blockInfoList[index];
                }

                return blockInfo;
            }
        }

        [XmlIgnore]
        public BlockDescription this[string blockName]
        {
            get
            {
                BlockDescription item = null;

                // The name lookup ignores case and returns the first match, so with duplicates
                // differing only in case the earlier entry wins; no match yields null.
                for (int itemNumber = 0; itemNumber < this.Count; itemNumber++)
                {
                    BlockDescription temItem = blockInfoList[itemNumber];
                    if (String.Compare(blockName, temItem.name, true) == 0)
                    {
                        item = temItem;
                        break;
                    }
                }
                return item;
            }
        }

        //
        // Static method that can deserialize the persisted object from the
        // Xml file. It takes the path of the Xml file from where to read the
        // persisted object. This method returns the BlockInfoCollection from
        // the Xml file.
        //
        public static BlockInfoCollection FromXml(string path)
        {
            // A missing file and a file that fails to read or parse both return null, so callers
            // cannot tell them apart.
            if (!File.Exists(path))
            {
                return null;
            }

            BlockInfoCollection desObject = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(BlockInfoCollection));
                // If Deserialize throws, Close is skipped and the reader stays open until
                // collected.
                StreamReader streamReader = new StreamReader(path);
                desObject = (BlockInfoCollection)serializer.Deserialize(streamReader);
                streamReader.Close();
            }
            catch (Exception)
            {
                return null;
            }
            return desObject;
        }
    }
}
