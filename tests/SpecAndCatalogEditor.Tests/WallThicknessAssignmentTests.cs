/*
 * Builds a catalog in a temporary file holding three one-port pipes of one family and a
 * wall-thickness mapping table. It adds the pipes to a spec the way the editor does, then assigns
 * each spec port the thickness CatalogHelper.GetWallThicknesses finds for the chosen matching
 * properties. With fewer matching properties it checks the choices FetchPortRowsForWallThickness
 * offers. Both files are GUID-named in the temp folder and removed on Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    // The wall-thickness assignment (WallThicknessAssignMapping) over spec parts added from a catalog the
    // editor's way (Helper.AddCatalogPartsToSpec, as the spec sheet and the part editor add them): the catalogs it
    // offers, the matching properties it keeps in the spec, and the thickness each port takes (SaveAllPartPorts).
    public class WallThicknessAssignmentTests : IDisposable
    {
        /// <summary>
        /// GUID-named so parallel or repeated runs never share a catalog or spec file.
        /// </summary>
        private readonly string m_catalogFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");
        private readonly string m_specFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pspc");

        public void Dispose()
        {
            // Also deletes the spec path with a .pspx extension, if a file exists there, besides
            // the .pspc path the spec was created with.
            foreach (string file in new[] { m_catalogFile, m_specFile, Path.ChangeExtension(m_specFile, "pspx") })
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Adds to the catalog a pipe with one port "S1" of the given metric size and pressure
        /// class. The port starts with wall thickness 1.0, which is what remains when no mapping
        /// entry matches.
        /// </summary>
        private static Part NewPipe(CatalogFileObject catalog, string family, double nd, string pressureClass)
        {
            Part p = catalog.PipePartCatalog.NewPart("Pipe");
            p[HelperUtils.PartFamilyId] = family;
            p[HelperUtils.PartSizeLongDesc] = "Pipe " + nd;
            p[HelperUtils.Material] = "CS";
            Port port = p.NewPort("S1");
            port[HelperUtils.NominalDiameter] = nd;
            port[HelperUtils.NominalUnit] = NominalDiameter.Metric;
            port[HelperUtils.PressureClass] = pressureClass;
            port[HelperUtils.WallThickness] = 1.0;
            p.Ports.Add(port);
            catalog.PipePartCatalog.AddPart(p);
            return p;
        }

        /// <summary>
        /// Adds one mapping entry keyed by metric nominal diameter and pressure class, with the
        /// thickness given as a string.
        /// </summary>
        private static void AddMapping(CatalogFileObject catalog, double nd, string pressureClass, string thickness)
        {
            WallThicknessMappingTable table = catalog.PipePartCatalog.WallThicknessMappingTable;
            WallThicknessMapEntry entry = table.NewMapEntry();
            entry.NominalDiameter = new NominalDiameter(NominalDiameter.Metric, nd);
            entry[HelperUtils.PressureClass] = pressureClass;
            entry[HelperUtils.WallThickness] = thickness;
            table.Add(entry);
        }

        [Fact]
        public void SpecPartsTakeTheWallThicknessTheirCatalogMapsForTheirMatchingProperties()
        {
            var catalog = new CatalogFileObject(m_catalogFile);
            // A fresh family id, so the existence checks below can only match these three parts.
            string family = Guid.NewGuid().ToString();
            var parts = new ArrayList { NewPipe(catalog, family, 50, "PN16"), NewPipe(catalog, family, 80, "PN16"), NewPipe(catalog, family, 100, "PN16") };
            // With no mapping entries the catalog is not a valid DIN catalog; after the three
            // entries below it is.
            Assert.False(Helper.IsValidDINCatalog(catalog.PartsRepository));
            AddMapping(catalog, 50, "PN16", "2.9");
            AddMapping(catalog, 50, "PN40", "3.6");
            AddMapping(catalog, 80, "PN16", "3.2");
            Assert.True(Helper.IsValidDINCatalog(catalog.PartsRepository));

            var spec = new SpecFileObject(m_specFile);
            Helper.AddCatalogPartsToSpec(ref spec, parts, null, catalog.FileName);
            // Adding the first part a second time leaves three pipes in the spec, as the count
            // below checks.
            Helper.AddCatalogPartsToSpec(ref spec, new ArrayList { parts[0] }, null, catalog.FileName);
            Assert.All(parts.Cast<Part>(), p => Assert.True(Helper.DoesPartExistInSpec(spec.PipePartSpecification, family, p)));
            Assert.Equal(3, spec.PartsRepository.SelectParts("Pipe", string.Empty).Count);
            // The assignment offers the catalogs the spec's parts came from that map wall thicknesses.
            Assert.Contains(catalog.PartsRepository.Name, spec.PipePartSpecification.ReferencedCatalogs.Cast<string>());

            // The matching properties checked in the dialog are kept in the spec.
            var matchProperties = spec.PipePartSpecification.SpecSettings.WallThicknessMatchProperties;
            // Cleared first so the settings hold exactly these two names, in this order.
            matchProperties.Clear();
            matchProperties.Add(HelperUtils.NominalDiameter);
            matchProperties.Add(HelperUtils.PressureClass);
            Assert.Equal(new[] { HelperUtils.NominalDiameter, HelperUtils.PressureClass }, spec.PipePartSpecification.SpecSettings.WallThicknessMatchProperties);

            var names = new StringCollection();
            names.AddRange(matchProperties.ToArray());
            // Starts null and is passed by ref to every call, so every port's look-up shares the
            // same reference.
            Dictionary<ArrayList, KeyValuePair<double, string>> lookup = null;
            foreach (Part part in parts)
            {
                Part specPart = spec.PartsRepository.FindPart(part.PartGuid);
                foreach (Port port in specPart.Ports)
                {
                    // An empty Value means no entry matched and the port keeps its thickness. For
                    // example, ND 50 with PN16 matches the 2.9 entry but not the PN40 one, ND 80
                    // with PN16 gives 3.2, and ND 100 has no entry.
                    KeyValuePair<double, string> thickness = CatalogHelper.GetWallThicknesses(port, specPart, catalog, names, ref lookup);
                    if (!string.IsNullOrEmpty(thickness.Value))
                        port[HelperUtils.WallThickness] = thickness.Key;
                }
            }
            double[] assigned = parts.Cast<Part>().Select(p => Convert.ToDouble(spec.PartsRepository.FindPart(p.PartGuid).Ports[0][HelperUtils.WallThickness])).ToArray();
            // A size the mapping has no entry for keeps its thickness.
            Assert.Equal(new[] { 2.9, 3.2, 1.0 }, assigned);

            // The port list offers the thicknesses mapped for the port's size when only the size is matched.
            names.Remove(HelperUtils.PressureClass);
            Part first = spec.PartsRepository.FindPart(((Part)parts[0]).PartGuid);
            var columns = new StringCollection { HelperUtils.NominalDiameter, HelperUtils.WallThickness };
            // The same columns are passed as both column lists. The part has one port, so exactly
            // one row comes back.
            CatalogPartRow row = CatalogHelper.FetchPortRowsForWallThickness(catalog, first, first.Ports, columns, columns, names).CatalogPartRows.Single();
            var offered = (CatalogComboItem)row.PropertyValue(HelperUtils.WallThickness);
            // Both mapped thicknesses for ND 50 are offered in entry order, and the first one,
            // 2.9, is selected.
            Assert.Equal(new[] { "2.9", "3.6" }, offered.ItemsCollection);
            Assert.Equal("2.9", offered.SelectedItem);

            // Removing the third part from the spec means it no longer counts as existing there.
            Helper.RemovePartsFromSpec(ref spec, new List<Part> { (Part)parts[2] });
            Assert.False(Helper.DoesPartExistInSpec(spec.PipePartSpecification, family, (Part)parts[2]));
        }
    }
}
