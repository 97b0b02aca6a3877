// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): a size shown in a
// unit system of the editor's choice.
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public static partial class HelperUtils
    {
        /// <summary>The size as text in the units ("in" or "mm"): the paired size of the other system when it is in the
        /// other one, the size as it is when no units are given or no pair is known.</summary>
        public static string ValueToDisplayString(NominalDiameter size, string units)
        {
            if (!string.IsNullOrEmpty(units) && !size.IsNull && string.Compare(size.Units, units, true) != 0)
            {
                NominalDiameter other = size.GetAlternativeND();
                if (!other.IsNull)
                    return other.ToDisplayString();
            }
            return size.ToDisplayString();
        }
    }
}
