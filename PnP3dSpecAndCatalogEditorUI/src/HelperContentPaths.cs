using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Where specs, catalogs, their templates and the long-description styles live (folders of the content folder),
    /// and the parts and images of catalog list rows.
    /// </summary>
    public static partial class Helper
    {
        private static string ContentFolder(string name)
        {
            return Path.Combine(PnP3dContentConfig.GetInstance().ContentRoot, name);
        }

        public static string GetDefaultSpecPath()
        {
            return ContentFolder("Spec Sheets");
        }

        public static string GetDefaultCatalogPath()
        {
            return ContentFolder("Catalogs");
        }

        public static string GetLDStylesPath()
        {
            return ContentFolder("LDStyles");
        }

        /// <summary>The template a new spec is made from; empty when it is not in the content folder.</summary>
        public static string GetSpecTemplatePath()
        {
            string template = ContentFolder("Pn3DSpecSchema.dcfx");
            return File.Exists(template) ? template : string.Empty;
        }

        /// <summary>The template a new catalog is made from; empty when it is not in the content folder.</summary>
        public static string GetCatalogTemplatePath()
        {
            string template = ContentFolder("Pn3DCatalogSchema.dcfx");
            return File.Exists(template) ? template : string.Empty;
        }

        /// <summary>The catalog files in the catalog folder and its subfolders; with a version, only catalogs of that version.</summary>
        public static List<string> GetDefaultCatalogs(string version)
        {
            List<string> catalogs = new List<string>();
            string folder = GetDefaultCatalogPath();
            if (!Directory.Exists(folder))
                return catalogs;
            foreach (string file in Directory.GetFiles(folder, "*." + PipePartCatalog.DataFileExtension, SearchOption.AllDirectories))
            {
                if (string.IsNullOrEmpty(version) || PipePartCatalog.OpenOrCreate(file).Version == version)
                    catalogs.Add(file);
            }
            return catalogs;
        }

        public static PnPDatabase OpenDatabase(string fileName)
        {
            return PnPDatabase.Open(fileName);
        }

        /// <summary>The parts of the selected catalog rows that are in the repository.</summary>
        public static List<Part> GetSelectedParts(ArrayList selectedList, PartsRepository.PartsRepository repository)
        {
            List<Part> parts = new List<Part>();
            foreach (CatalogPartRow row in selectedList)
            {
                PartQueryResults results = repository.SelectParts(row.ClassName(), string.Format("{0} = {1}", PnPDatabase.PnPID, row.RowId()));
                Part part = results.NextPart();
                results.Dispose();
                if (part != null)
                    parts.Add(part);
            }
            return parts;
        }

        /// <summary>
        /// The sizing image of the part's parametric script and the preview image of its content; false when the
        /// part's content domain is unknown.
        /// </summary>
        public static bool GetPartGeomertyImage(Part part, ref Bitmap parametricGeometry, ref Bitmap actualGeometry)
        {
            PnP3dContentAdapter adapter = PnP3dContentManager.getContentManager().findAdapterByContentDomain(part.Geometry.Domain);
            if (adapter == null)
                return false;
            if (string.Compare(adapter.ContentDomain, "P3D", true) == 0)
                parametricGeometry = new PnP3dACPAdapter().getSizingImage(part.Geometry.Name) as Bitmap;
            actualGeometry = adapter.getImage(part, PnP3dContentAdapter.imageType.SQUARED) as Bitmap;
            return true;
        }
    }
}
