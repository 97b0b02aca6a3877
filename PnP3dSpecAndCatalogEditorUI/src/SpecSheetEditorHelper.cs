/*
 * Holds two shared string lists, fitting categories barred from branch fittings and end types
 * treated as weld capable, each exposed through a static getter that returns the same collection
 * every time. It also has a helper that returns the first part a repository query finds for a part
 * name and family id.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	using System.Collections.Specialized;

    internal class SpecSheetEditorHelper
    {
        /// <summary>It contains a list of fitting categories which can not do branch fittings</summary>
        private static StringCollection m_DisabledBranchFittingCategory = new StringCollection { "Fasteners", "Valve" };

        /// <summary>It contains a list of fitting categories which can not do branch fittings</summary>
        public static StringCollection DisabledBranchFittingCategory
        {
            get
            {
                // The collection itself is returned, so an entry added or removed by one caller is
                // seen by every later caller.
                return m_DisabledBranchFittingCategory;
            }
        }

        private static StringCollection m_weldCapableEndTypes = new StringCollection { "PL", "BV", "BW", "SO", "SW", "Universal_ET" };

        public static StringCollection WeldCapableEndTypes
        {
            get
            {
                return m_weldCapableEndTypes;
            }
        }

        public static Autodesk.ZenlaTro.PartsRepository.Part GetFirstPartFromReposity(Autodesk.ZenlaTro.PartsRepository.PartsRepository partsReposity, string partName, string partFamilyID)
        {
            Autodesk.ZenlaTro.PartsRepository.PartQueryResults results = partsReposity.SelectPartsByFamilyGuid(partName, partFamilyID);
            Autodesk.ZenlaTro.PartsRepository.Part part = null;
            // The using block disposes the query results as soon as the first part is read; an
            // empty query leaves whatever NextPart returns for that case.
            using (results)
            {
                part = results.NextPart();
            }
            return part;
        }
    }
}
