/*
 * Builds one picker thumbnail per valve-actuator family found in a pipe part catalog, and holds a
 * set of shared static column-name strings. The catalog query returns actuator parts one at a
 * time. The first part seen for each family supplies that thumbnail's actuator type, family id,
 * geometry script name, parameter definition and image. Later parts of the same family are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class OperatorHelperUtils
    {
        public static string ValvePartGuidColName = "GUID";

        public static string SizeColName = "Size";

        public static string ActuatorGeometryDefinition = "ContentGeometryParamDefinition";

        public static string ActuatorTypeColName = "Operator";

        public static string RepositoryColName = "From";

        public static string ActuatorFamilyGuidColName = "AFGUID";

        public static string GROUP = "Group";

        public static string TYPE = "Type";

        public static string VARIES = "*VARIES*";


        public OperatorHelperUtils()
        {
        }

        /// <summary>
        /// The actuator families of the catalog as thumbnails, one per family (from its first size): the actuator
        /// type, the family, its script and parameters, and its preview (else sizing) image.
        /// </summary>
        public static List<GraphicsThumbnail> GetActuatorGraphicsThumbnail(PipePartCatalog cat)
        {
            List<GraphicsThumbnail> thumbnails = new List<GraphicsThumbnail>();
            // A null catalog gives an empty list rather than null, so callers can always iterate
            // the result.
            if (cat == null)
                return thumbnails;

            // Family ids are compared ignoring case, so ids that differ only in letter case count
            // as one family.
            HashSet<string> families = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            PartQueryResults results = cat.SelectParts(HelperUtils.ValveActuator, string.Empty);
            for (Part part = results.NextPart(); part != null; part = results.NextPart())
            {
                // Add returns false for a family already seen, so only the first part of each
                // family reaches the thumbnail.
                if (!families.Add(part.PartFamilyID))
                    continue;
                Bitmap parametric = null;
                Bitmap actual = null;
                // Both bitmaps are filled through ref parameters; either may stay null.
                Helper.GetPartGeomertyImage(part, ref parametric, ref actual);
                // The actual image wins, and the parametric one is used only when the actual image
                // is null. If both are null, Image stays null (see the conditional below).
                Bitmap image = actual ?? parametric;
                thumbnails.Add(new GraphicsThumbnail
                {
                    Description = Convert.ToString(part[HelperUtils.ActuatorType]),
                    PartFamilyId = part.PartFamilyID,
                    P3dParametricScript = part.Geometry.Name,
                    P3dGeometryParamDefinition = Convert.ToString(part[HelperUtils.ContentGeometryParamDefinition]),
                    Image = image == null ? null : HelperUtils.loadBitmap(image)
                });
            }
            return thumbnails;
        }
    }
}
