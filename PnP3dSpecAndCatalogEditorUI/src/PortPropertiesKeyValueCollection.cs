/*
 * Compares port property collections value by value at matching positions, leaving out the
 * port-name entry so that two ports with the same settings compare equal.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using Autodesk.ZenlaTro.PartsRepository;
    using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
    using Autodesk.ZenlaTro.ExtensionMethods;


    /// <summary>
    /// Represents port properties information, Name:Value restriction, for example, PortIndex:Schedule-Thickness
    /// According to information here, we are able to break/dissolve the model into part and port information.
    /// </summary>
    public class PortPropertiesKeyValueCollection : OrderedKeyValueCollection<string, PartPortProperty>
    {
        /// <summary>
        /// A null argument throws, and different counts give false. The remaining values are
        /// compared by position as case-sensitive strings, so the same properties stored in a
        /// different order compare unequal.
        /// </summary>
        public virtual bool Equals(PortPropertiesKeyValueCollection ppc)
        {
            if (ppc == null)
            {
                throw new System.NullReferenceException();
            }
            if (this.Count != ppc.Count)
            {
                return false;
            }

            int nameIndex = -1;
            if (ppc.Contains(HelperUtils.PortName))
            {
                // The position is taken from this collection and skipped in both, so the two
                // ports' names never affect the result.
                nameIndex = GetIndex(HelperUtils.PortName);           
            }

            for (int i = 0; i < this.Count; i++)
            {
                if (nameIndex != i)//must compare
                {
                    PartPortProperty ppp = this.Values[i] as PartPortProperty;
                    PartPortProperty ppp2 = ppc.Values[i] as PartPortProperty;
                    if (string.Compare(ppp.PropertyValue.SafeToString(), ppp2.PropertyValue.SafeToString(), false) != 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

}
