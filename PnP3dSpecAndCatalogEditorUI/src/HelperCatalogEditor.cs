using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Helpers of the catalog editor: what its list's selected rows stand for.
    /// </summary>
    public static partial class Helper
    {
        /// <summary>The classes of the selected list rows, each once.</summary>
        public static StringCollection GetSelectedClassNames(ArrayList selectedRows)
        {
            StringCollection names = new StringCollection();
            foreach (object item in selectedRows)
            {
                CatalogPartRow row = item as CatalogPartRow;
                if (row != null && !string.IsNullOrEmpty(row.ClassName()) && !names.Contains(row.ClassName()))
                    names.Add(row.ClassName());
            }
            return names;
        }

        /// <summary>The part families of the selected list rows, each once, with their class and long description.</summary>
        public static List<PartFamilyIdDesc> GetSelectedPartFamilyIds(ArrayList selectedRows)
        {
            List<PartFamilyIdDesc> families = new List<PartFamilyIdDesc>();
            foreach (object item in selectedRows)
            {
                CatalogPartRow row = item as CatalogPartRow;
                if (row == null)
                    continue;
                string familyId = row.PropertyValueAsString(HelperUtils.PartFamilyId);
                if (string.IsNullOrEmpty(familyId) || families.Exists(f => f.FamilyId == familyId))
                    continue;
                families.Add(new PartFamilyIdDesc { FamilyId = familyId, PartType = row.ClassName(), LongDescription = row.PropertyValueAsString(HelperUtils.PartFamilyLongDesc) });
            }
            return families;
        }

        /// <summary>The parts of the row ids, each as a PartTransferData with its actuator: what is added to a spec.</summary>
        public static ArrayList GetTransferPartsFromPnPIds(PnPRowIdArray rowIds, PartsRepository.PartsRepository repository)
        {
            ArrayList parts = new ArrayList();
            if (rowIds == null)
                return parts;
            foreach (int rowId in rowIds)
            {
                Part part = repository.FindPart(rowId);
                if (part != null)
                    parts.Add(new PartTransferData(part, GetValveActuatorPartFromBody(part), true));
            }
            return parts;
        }
    }
}
