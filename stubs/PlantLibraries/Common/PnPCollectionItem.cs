// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): base of the items kept in a named collection.
using System;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// An item known by its name inside a PnPGenericNamedCollection. Name is its only public
    /// member, so XmlSerializer writes nothing else of the base class.
    /// </summary>
    [Serializable]
    public class PnPCollectionItem
    {
        private string m_name;

        public PnPCollectionItem()
        {
        }

        public PnPCollectionItem(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
    }
}
