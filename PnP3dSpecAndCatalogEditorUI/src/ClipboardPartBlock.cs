using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Windows;
using System.Xml.Serialization;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    [Serializable]
    public class ClipboardPartBlock
    {
        public enum PartBlockType
        {
            tString,
            tSpecSheetEditorRows,
            tCatalogRows,
        }
        private static DataFormat format;

        /// <summary>
        /// sets the clipboard format, used for cut and paste of specsheet and decatalog rows.
        /// </summary>
        static ClipboardPartBlock()
        {
            // Registering by the full type name gives the same format on every call and in every
            // process, so a block copied in one editor window can be pasted in another.
            format = DataFormats.GetDataFormat(typeof(ClipboardPartBlock).FullName);
        }

        /// <summary>
        /// returns the clipboard format, used for cut and paste of specsheet and decatalog rows.
        /// </summary>
        public static DataFormat Format
        {
            get
            {
                return format;
            }
        }

        public PartBlockType BlockType
        {
            get;
            set;
        }
        /// <summary>
        /// Must hold something the clipboard can serialize, since the class is marked Serializable;
        /// what it holds depends on BlockType.
        /// </summary>
        public Object DataContent
        {
            get;
            set;
        }
        public string OwnerName
        {
            get;
            set;
        }
    }
}
