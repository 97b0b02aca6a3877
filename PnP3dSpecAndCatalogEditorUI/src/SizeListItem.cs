using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Row of the component size list: one size of one part family, or, when several families are
    /// selected, one size with the part guid of each family (the undefined text where a family lacks it).
    /// </summary>
    public class SizeListItem : ISizeItem
    {
        public SizeListItem(string size, string partGuid)
        {
            Size = size;
            PartGuid = partGuid;
        }

        public SizeListItem(string size, Dictionary<PartFamily, string> sizeDic)
        {
            Size = size;
            SizeDic = sizeDic;
        }

        public bool IsNew { get; set; }
        public string Size { get; set; }
        public string PartGuid { get; set; }
        public Dictionary<PartFamily, string> SizeDic { get; private set; }

        public override string ToString()
        {
            return Size;
        }

        public override bool Equals(object obj)
        {
            SizeListItem other = obj as SizeListItem;
            return other != null && other.Size == Size && other.PartGuid == PartGuid;
        }

        public override int GetHashCode()
        {
            return (Size ?? string.Empty).GetHashCode() ^ (PartGuid ?? string.Empty).GetHashCode();
        }

        public static bool operator ==(SizeListItem a, SizeListItem b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(SizeListItem a, SizeListItem b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// Row of the block-based size grid: a size, its part guid, whether it shows a block model, and the block.
    /// </summary>
    public class SizeGridViewItem : ISizeItem, INotifyPropertyChanged
    {
        private string m_Size;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsNew { get; set; }
        public bool Model { get; set; }
        public bool IsModified { get; set; }
        public string PartGuid { get; set; }
        public BlockInfo BlockInformation { get; set; }

        public string Size
        {
            get { return m_Size; }
            set
            {
                m_Size = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Size"));
            }
        }

        public override string ToString()
        {
            return Size;
        }
    }

    /// <summary>
    /// Which port properties a port update takes over.
    /// </summary>
    public enum PortPart
    {
        eGeneric,
        eGraphic,
        eAll
    }

    /// <summary>
    /// Kind of value control the catalog properties grids make for a property.
    /// </summary>
    public enum ControlType
    {
        ComboBox,
        TextBox
    }
}
