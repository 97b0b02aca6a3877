// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): conversion of
// full-width (SBC) characters, as East Asian input modes type them, to their half-width (DBC) forms.
using System.Text;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public static class CaseConvert
    {
        /// <summary>The text with full-width ASCII forms (U+FF01..U+FF5E) and the ideographic space made half-width.</summary>
        public static string ConvertSBC2DBC(string text)
        {
            if (text == null)
                return null;
            StringBuilder result = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\u3000')
                    result.Append(' ');
                else if (c >= '\uFF01' && c <= '\uFF5E')
                    result.Append((char)(c - 0xFEE0));
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
