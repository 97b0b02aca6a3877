// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): the sizes a part class comes in and
// whether a part family reduces (has ports of different sizes), as the branch table asks them.
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartsRepository
    {
        /// <summary>The distinct nominal sizes of the class's parts (the size of their first port), smallest first.</summary>
        public NominalDiameter[] GetPartTypeNominalSizes(string className)
        {
            List<NominalDiameter> sizes = new List<NominalDiameter>();
            PartQueryResults results = SelectParts(className, null);
            for (Part part = results.NextPart(); part != null; part = results.NextPart())
            {
                if (part.Ports.Count == 0)
                    continue;
                NominalDiameter size = part.Ports[0].NominalDiameter;
                if (!size.IsNull && !sizes.Contains(size))
                    sizes.Add(size);
            }
            sizes.Sort((a, b) => a.CompareTo(b));
            return sizes.ToArray();
        }

        /// <summary>True when a part of the family has two ports of different sizes.</summary>
        public bool IsReducingPartFamily(string className, string partFamilyId)
        {
            PartQueryResults results = SelectPartsByFamilyGuid(className, partFamilyId);
            for (Part part = results.NextPart(); part != null; part = results.NextPart())
            {
                if (part.Ports.Count < 2)
                    continue;
                NominalDiameter first = part.Ports[0].NominalDiameter;
                foreach (Port port in part.Ports)
                {
                    if (!port.NominalDiameter.Equals(first))
                        return true;
                }
            }
            return false;
        }
    }
}
