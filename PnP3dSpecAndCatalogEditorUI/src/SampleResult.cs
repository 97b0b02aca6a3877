/*
 * Pairs a current number with an untyped list of parts.
 */
using System.Collections;
using System.Data.OleDb;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class SampleResult
    {
        public int m_iCurrentNumber;
        public ArrayList m_alParts;
    }
}
