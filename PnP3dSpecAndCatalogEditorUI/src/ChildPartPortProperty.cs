/*
 * A port property that adds only a settable link to a CompoundPartPortProperty and is built
 * through the base constructors.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    internal class ChildPartPortProperty : PartPortProperty
    {
        CompoundPartPortProperty m_parent;
        public ChildPartPortProperty(string name, System.Type type, bool added, bool hidden, bool onlyread, string dispName) : base(name, type, added, hidden, onlyread, dispName)
        {
        }
        public ChildPartPortProperty(PartPortProperty prop) : base(prop)
        {
        }

        /// <summary>
        /// Neither constructor sets this, so it stays null until a caller assigns it.
        /// </summary>
        public CompoundPartPortProperty Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }
    }
}
