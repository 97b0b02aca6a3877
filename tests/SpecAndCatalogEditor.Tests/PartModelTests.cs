/*
 * Tests the catalog editor's part-family model against a temporary catalog file. The constructor
 * fills a fresh catalog with two elbow sizes of one family, with nominal diameters 2 and 4 and two
 * ports each, and marks the port outer diameter as a length. Each test then wraps that family,
 * edits, converts or resizes it, and checks the wrapper, a reloaded wrapper or the catalog.
 * Dispose deletes the file if it was written. A second class checks the ordered key-value
 * collection and the port and compound property types without any file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;
using Units = Autodesk.ZenlaTro.PartsRepository.Units;

namespace SpecAndCatalogEditor.Tests
{
    public class PartModelTests : IDisposable
    {
        /// <summary>
        /// A new GUID name keeps runs from sharing a catalog; Dispose deletes the file only if it
        /// exists, since a test may end without writing it.
        /// </summary>
        private readonly string m_file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");
        private readonly CatalogFileObject m_catalog;
        /// <summary>
        /// A random family id limits every wrapper lookup to the parts this fixture adds.
        /// </summary>
        private readonly string m_family = Guid.NewGuid().ToString();

        public PartModelTests()
        {
            m_catalog = new CatalogFileObject(m_file);
            // Each inner array is one size, with one nominal diameter per port, so the family has
            // two straight sizes: 2 and 4.
            foreach (double[] nds in new[] { new[] { 2.0, 2.0 }, new[] { 4.0, 4.0 } })
                AddPart("Elbow", m_family, nds);
            var ports = m_catalog.PartsRepository.Database.Tables["Port"];
            // Typing the outer diameter column as a length is what the later tests rely on: it is
            // expected to be a unit property and to scale on conversion, so 2.375 in becomes
            // 60.325 mm.
            ports.SetColumnAttribute(HelperUtils.OuterDiameter, "UNITTYPE", "LengthUnit");
        }

        public void Dispose()
        {
            if (File.Exists(m_file))
                File.Delete(m_file);
        }

        /// <summary>
        /// Builds one part of class cls in the given family with fixed family values (material CS,
        /// template CPEL, parameter text L=3.5) and one port per entry of nds, named S1, S2 and so
        /// on. It adds the part to the catalog and returns it.
        /// </summary>
        private Part AddPart(string cls, string family, double[] nds)
        {
            Part p = m_catalog.PipePartCatalog.NewPart(cls);
            p[HelperUtils.PartFamilyId] = family;
            p[HelperUtils.PartFamilyLongDesc] = "Elbow 90";
            p[HelperUtils.PartSizeLongDesc] = "Elbow " + nds[0];
            p[HelperUtils.Material] = "CS";
            // The port count is set from nds.Length, which matches the ports the loop below adds.
            p[HelperUtils.ConnectionPortCount] = nds.Length;
            p[HelperUtils.ContentDomain] = "P3D";
            p[HelperUtils.ContentGeometryTemplate] = "CPEL";
            p[HelperUtils.ContentGeometryParamDefinition] = "L=3.5";
            for (int j = 0; j < nds.Length; j++)
            {
                Port port = p.NewPort("S" + (j + 1));
                port[HelperUtils.EndType] = "BV";
                port[HelperUtils.NominalDiameter] = nds[j];
                port[HelperUtils.NominalUnit] = NominalDiameter.Imperial;
                // The outer diameter is derived from the nominal one: 2 gives 2.375 and 4 gives
                // 4.375.
                port[HelperUtils.OuterDiameter] = nds[j] + 0.375;
                p.Ports.Add(port);
            }
            m_catalog.PipePartCatalog.AddPart(p);
            return p;
        }

        /// <summary>
        /// A wrapper over this fixture's elbow family; PrepareProperties runs before any test reads
        /// the wrapper's property collections.
        /// </summary>
        private PartFamilyWrapper Family()
        {
            var wrapper = new PartFamilyWrapper(m_catalog, "Elbow", m_family);
            wrapper.PrepareProperties();
            return wrapper;
        }

        /// <summary>
        /// A family-level edit (material) reaches every size, while a size-level edit (geometry L)
        /// reaches only the first. After Update, a wrapper over a new catalog object on the same
        /// file sees SS on both parts and L=4.25 in the first part's parameter text.
        /// </summary>
        [Fact]
        public void EditingAPartFamilyWritesFamilyAndSizeValuesBackToTheCatalog()
        {
            var wrapper = Family();
            Assert.Equal(2, wrapper.Count);
            Assert.True(wrapper.PartGeneralProperties[HelperUtils.PartFamilyLongDesc].IsRequired);
            // Ports are keyed by name in the order they were created.
            Assert.Equal(new List<string> { "S1", "S2" }, wrapper.PortsGeneralProperties.Keys);
            string first = wrapper.Parts[0].PartGuid;
            Assert.Equal("3.5", wrapper.PartsNonGeneralProperties[first].Geometries["L"].PropertyValue);

            wrapper.PartGeneralProperties.UpdateGeneralProperty(HelperUtils.Material, "SS");
            ((PartNonGeneralPropertiesKeyValueCollection)wrapper.PartsNonGeneralProperties[first]).UpdateGeometryParam("L", 4.25);
            wrapper.Update();

            // A new CatalogFileObject on the same path checks what Update wrote, not the wrapper's
            // memory.
            var reloaded = new PartFamilyWrapper(new CatalogFileObject(m_file), "Elbow", m_family);
            foreach (Part part in reloaded.Parts)
                Assert.Equal("SS", part[HelperUtils.Material]);
            Assert.Equal("L=4.25", reloaded.Parts[first][HelperUtils.ContentGeometryParamDefinition]);
        }

        /// <summary>
        /// The setup gives each property a different rule. Material is hidden, so it leaves the
        /// family properties. Status has no ADDED flag, so it is not custom. Coating is ADDED but
        /// listed under CUSTOMSIZEPROPERTIES, so it counts as a size property. Finish is ADDED and
        /// not sized, so it is the only custom family property.
        /// </summary>
        [Fact]
        public void PartHelperSortsPropertiesIntoFamilySizeAndPortGroups()
        {
            Part part = Family().Parts[0];
            var table = part.Repository.Database.Tables["Elbow"];
            part["Coating"] = "none";
            part["Finish"] = "none";
            part["Status"] = "draft";
            table.SetColumnAttribute("Coating", "ADDED", "true");
            table.SetColumnAttribute("Finish", "ADDED", "true");
            table.SetColumnAttribute(HelperUtils.Material, "HIDDEN", "true");
            table.SetTableAttribute("CUSTOMSIZEPROPERTIES", "Coating", "string");

            var family = PartHelper.getPartFamilyPipingProperties(part);
            Assert.False(family.Contains(HelperUtils.Material));
            Assert.False(family.Contains("Status"));
            Assert.False(family.Contains(HelperUtils.PartSizeLongDesc));
            Assert.False(family.Contains("Coating"));
            // The port count stays in the family group but cannot be edited there.
            Assert.True(family[HelperUtils.ConnectionPortCount].IsReadOnly);
            Assert.Equal(new List<string> { "Finish" }, PartHelper.getPartFamilyCustomProperties(part).Keys);
            Assert.Equal("none", PartHelper.getPartSizeCustomProperties(part)["Coating"].PropertyValue);

            // Port size properties follow the fixed list order; the outer diameter is optional on bolt sets only.
            var sizes = PartHelper.getPortSizeProperties(part.Ports[0], "Elbow");
            // The end type is not among these, because it is grouped as a port family property.
            Assert.Equal(new List<string> { HelperUtils.PortName, HelperUtils.NominalDiameter, HelperUtils.OuterDiameter }, sizes.Keys);
            Assert.True(sizes[HelperUtils.OuterDiameter].IsRequired && sizes[HelperUtils.OuterDiameter].IsUnitProperty);
            // The same port passed with the class name BoltSet instead of Elbow changes which
            // fields are required.
            Assert.False(PartHelper.getPortSizeProperties(part.Ports[0], "BoltSet")[HelperUtils.OuterDiameter].IsRequired);
            Assert.True(PartHelper.getPortFamilyProperties(part.Ports[0], "Elbow")[HelperUtils.EndType].IsRequired);
            Assert.False(PartHelper.getPortFamilyProperties(part.Ports[0], "BoltSet")[HelperUtils.EndType].IsRequired);
        }

        /// <summary>
        /// The second port's outer diameter is set unset beforehand, so conversion must pass it by.
        /// Part size is read in English display from the first part's ND 2, giving 2". Converting
        /// to Metric maps ND 2 through the size table to 50, not 50.8. Lengths are scaled by 25.4:
        /// 2.375 gives 60.325 and L 3.5 gives 88.9.
        /// </summary>
        [Fact]
        public void UnitConversionScalesLengthsMapsSizesAndSkipsUnsetValues()
        {
            var wrapper = Family();
            string guid = wrapper.Parts[0].PartGuid;
            var part = wrapper.PartsNonGeneralProperties[guid];
            part.Ports[1][HelperUtils.OuterDiameter].PropertyValue = Helper.InvalidNumber;

            wrapper.CurrentDisplayUnit = Units.English;
            Assert.Equal("2\"", wrapper.GetPartSize(guid));

            wrapper.ConvertPropsUnits(Units.English, Units.Metric);
            Assert.Equal(50.0, part.Ports[0][HelperUtils.NominalDiameter].PropertyValue);
            Assert.Equal(60.325, (double)part.Ports[0][HelperUtils.OuterDiameter].PropertyValue, 6);
            Assert.Equal(Helper.InvalidNumber, part.Ports[1][HelperUtils.OuterDiameter].PropertyValue);
            Assert.Equal(88.9, (double)part.Geometries["L"].PropertyValue, 6);
        }

        /// <summary>
        /// Copying the first size as a new one puts the new part at index 0, gives it the
        /// placeholder long description and leaves its second port's nominal diameter unset. The
        /// catalog then holds 3 parts of the family; detaching the part drops its properties and
        /// brings the catalog back to 2.
        /// </summary>
        [Fact]
        public void AttachingAndDetachingASizeChangesTheFamilyAndTheCatalog()
        {
            var wrapper = Family();
            Part added;
            Assert.True(wrapper.AttachNewPart(wrapper.Parts[0], true, new Dictionary<string, object>(), AddedSizeType.eCopyFromOther, out added));
            Assert.Equal(3, wrapper.Count);
            Assert.Same(added, wrapper.Parts[0]);
            Assert.Equal("New part (required)", added[HelperUtils.PartSizeLongDesc]);
            Assert.Equal(Helper.InvalidNumber, added.Ports[1][HelperUtils.NominalDiameter]);
            Assert.Equal(3, new PartFamilyWrapper(m_catalog, "Elbow", m_family).Count);

            string guid = added.PartGuid;
            Assert.True(wrapper.DetachPart(added));
            Assert.False(wrapper.PartsNonGeneralProperties.Contains(guid));
            Assert.Equal(2, new PartFamilyWrapper(m_catalog, "Elbow", m_family).Count);
        }

        /// <summary>
        /// An imperial range from 1 to 2 yields the map sizes in between, 1, 1.25, 1.5 and 2; a
        /// From of 0 yields no sizes.
        /// </summary>
        [Fact]
        public void SizeRangesPickTheMapSizesOfTheirUnitSystem()
        {
            var props = new Plant3DParametricPropertiesCollection();
            props.SizeRange.Unit = Units.Imperial;
            props.SizeRange.From = new NominalDiameter(NominalDiameter.Imperial, 1);
            props.SizeRange.To = new NominalDiameter(NominalDiameter.Imperial, 2);
            Assert.Equal(new[] { 1.0, 1.25, 1.5, 2.0 }, props.SizeItems().ConvertAll(nd => nd.Value));
            props.SizeRange.From = new NominalDiameter(NominalDiameter.Imperial, 0);
            Assert.Empty(props.SizeItems());
        }
    }

    /// <summary>
    /// Tests collections and property types that need no catalog.
    /// </summary>
    public class PropertyCollectionTests
    {
        [Fact]
        public void OrderedCollectionKeepsOrderAcrossRemoveAndIgnoresDuplicates()
        {
            var c = new OrderedKeyValueCollection<string, int>();
            c.Add("a", 1);
            c.Add("b", 2);
            c.Add("c", 3);
            // A second add under an existing key is ignored, so "a" keeps 1.
            c.Add("a", 9);
            Assert.True(c.Remove("b"));
            Assert.Equal(new List<string> { "a", "c" }, c.Keys);
            Assert.Equal(1, c["a"]);
            // After "b" is removed, "c" moves up from index 2 to 1; both reading and writing a
            // missing key throw IndexOutOfRangeException.
            Assert.Equal(1, c.GetIndex("c"));
            Assert.Throws<IndexOutOfRangeException>(() => c["b"]);
            Assert.Throws<IndexOutOfRangeException>(() => c["b"] = 4);
        }

        [Fact]
        public void PortAndCompoundPropertiesCompareAndJoinTheirValues()
        {
            // Local factory: a property with the given name, type and value, its three flags false
            // and its display name equal to its name.
            PartPortProperty Prop(string name, Type type, object value) =>
                new PartPortProperty(name, type, false, false, false, name) { PropertyValue = value };
            var p1 = new PortPropertiesKeyValueCollection();
            p1.Add(HelperUtils.PortName, Prop(HelperUtils.PortName, typeof(string), "S1"));
            p1.Add(HelperUtils.EndType, Prop(HelperUtils.EndType, typeof(string), "BV"));
            var p2 = new PortPropertiesKeyValueCollection();
            p2.Add(HelperUtils.PortName, Prop(HelperUtils.PortName, typeof(string), "S2"));
            p2.Add(HelperUtils.EndType, Prop(HelperUtils.EndType, typeof(string), "BV"));
            // S1 and S2 still compare equal while their end types match; changing one end type
            // makes them differ.
            Assert.True(p1.Equals(p2));
            p2[HelperUtils.EndType].PropertyValue = "FL";
            Assert.False(p1.Equals(p2));

            CultureInfo before = GlobalizationService.NumberDisplayCultrulInfo;
            // Under German number formatting, "1,5" is read as 1.5. The joined value writes it
            // with a dot and drops the empty B, giving "A=1.5,C=x". The finally block restores the
            // shared culture for later tests.
            GlobalizationService.NumberDisplayCultrulInfo = new CultureInfo("de-DE");
            try
            {
                var compound = new CompoundPartPortProperty("Dims", typeof(string), false, false, false, "Dims");
                compound.addSubProperty(new ChildPartPortProperty(Prop("A", typeof(double), "1,5")));
                compound.addSubProperty(new ChildPartPortProperty(Prop("B", typeof(string), "")));
                compound.addSubProperty(new ChildPartPortProperty(Prop("C", typeof(string), "x")));
                Assert.Equal("A=1.5,C=x", compound.PropertyValue);
            }
            finally
            {
                GlobalizationService.NumberDisplayCultrulInfo = before;
            }
        }
    }
}
