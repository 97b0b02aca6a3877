// Stand-in for the product's 3D content library (Autodesk.ZenlaTro.PnP3dContentMgd): the copy of a part family's images
// when the family is duplicated. A catalog keeps its family images in the support folder beside it (the folder named as
// the catalog file without its extension), in a subfolder per image size, each named <part type>_<family id>_<size>.png.
using System.IO;

namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public partial class PnP3dContentAdapter
    {
        /// <summary>Copies the source family's images of every size to the destination catalog's support folder under the new family.</summary>
        public void MakePartFamilyImageCopy(string srcPartType, string srcFamilyId, string srcCatalogFile,
            string dstPartType, string dstFamilyId, string dstCatalogFile)
        {
            string srcDir = SupportFolder(srcCatalogFile);
            string dstDir = SupportFolder(dstCatalogFile);
            if (srcDir == null || dstDir == null || !Directory.Exists(srcDir))
                return;
            string srcPrefix = srcPartType + "_" + srcFamilyId + "_";
            foreach (string sizeDir in Directory.GetDirectories(srcDir))
            {
                foreach (string image in Directory.GetFiles(sizeDir, srcPrefix + "*.png"))
                {
                    string target = Path.Combine(dstDir, Path.GetFileName(sizeDir));
                    Directory.CreateDirectory(target);
                    string name = dstPartType + "_" + dstFamilyId + "_" + Path.GetFileName(image).Substring(srcPrefix.Length);
                    File.Copy(image, Path.Combine(target, name), true);
                }
            }
        }

        private static string SupportFolder(string catalogFile)
        {
            if (string.IsNullOrEmpty(catalogFile))
                return null;
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(catalogFile)), Path.GetFileNameWithoutExtension(catalogFile));
        }
    }
}
