/*
 * Tests two parts of the catalog browser against one temporary catalog built fresh for each test.
 * AddPart fills the catalog with families of two-port parts. ListParts turns a set of picked
 * filter values into the parts list's columns and filter strings and fetches the rows. These are
 * the rows the list would show, grouped by family or one row per size. For the component editor,
 * NewComponent gathers the properties a new component is created from, and Create makes a new
 * family from them and reads back the parts the repository holds under its key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    // The catalog browser's filter panel (CatalogTools.UpdateFilters, CommonFilters) and parts list
    // (CatalogPartsList.GetAllRows) as they run under their WPF controls; the component editor's create button
    // (ComponentEditor: a PartFamilyWrapper of a new family, CreatPartSize of the collected properties).
    public class CatalogFilterAndComponentTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own catalog path, deleted again in Dispose.
        /// </summary>
        private readonly string m_file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");
        private readonly CatalogFileObject m_catalog;

        public CatalogFilterAndComponentTests()
        {
            m_catalog = new CatalogFileObject(m_file);
        }

        public void Dispose()
        {
            if (File.Exists(m_file))
                File.Delete(m_file);
        }

        /// <summary>
        /// Adds one size with two ports of the same end type and diameter. The family long
        /// description takes the first four characters of the family id, so ids shorter than four
        /// characters would throw. The size description is the class and diameter, e.g. "Valve" and
        /// 2 give "Valve 2". The valve body type is written only when given.
        /// </summary>
        private void AddPart(string cls, string category, string family, double nd, string endType, string valveType = null)
        {
            Part p = m_catalog.PipePartCatalog.NewPart(cls);
            p[HelperUtils.PartFamilyId] = family;
            p[HelperUtils.PartFamilyLongDesc] = cls + " " + family.Substring(0, 4);
            p[HelperUtils.PartSizeLongDesc] = cls + " " + nd;
            p[HelperUtils.PartCategory] = category;
            if (valveType != null)
                p[HelperUtils.ValveBodyType] = valveType;
            for (int j = 1; j <= 2; j++)
            {
                Port port = p.NewPort("S" + j);
                port[HelperUtils.EndType] = endType;
                port[HelperUtils.NominalDiameter] = nd;
                port[HelperUtils.NominalUnit] = NominalDiameter.Imperial;
                p.Ports.Add(port);
            }
            m_catalog.PipePartCatalog.AddPart(p);
        }

        /// <summary>
        /// Grouped mode asks for the family-level columns and expanded mode for the per-size
        /// columns. Both fill the four collections by ref, which are then handed to FetchRowArray
        /// with part and port filter strings built from the same picked values.
        /// </summary>
        private List<CatalogPartRow> ListParts(Dictionary<FilterType, string> picked, bool group)
        {
            StringCollection props = new StringCollection(), names = new StringCollection(), portNames = new StringCollection(), portProps = new StringCollection();
            if (group)
                Helper.GetGroupCatalogPartsListProperties(picked, ref props, ref names, ref portNames, ref portProps, m_catalog);
            else
                Helper.GetExpandCatalogPartsListProperties(picked, ref props, ref names, ref portNames, ref portProps, m_catalog);
            return CatalogHelper.FetchRowArray(m_catalog.PartsRepository, m_catalog.FileName, HelperUtils.EngineeringItems, HelperUtils.PnPClassName,
                Helper.GetFilterString(picked), Helper.GetFilterStringForPort(picked), props, names, portProps, portNames).CatalogPartRows;
        }

        [Fact]
        public void TheCatalogPartsListShowsThePartsOfTheValuesPickedInTheFilterPanel()
        {
            // Three families: two elbow sizes, two gate valve sizes and one check valve size, so
            // per-family counts are 2, 2 and 1.
            string elbows = Guid.NewGuid().ToString(), gates = Guid.NewGuid().ToString(), checks = Guid.NewGuid().ToString();
            AddPart("Elbow", "Fittings", elbows, 2, "BV");
            AddPart("Elbow", "Fittings", elbows, 4, "BV");
            AddPart("Valve", "Valves", gates, 2, "FL", "Gate");
            AddPart("Valve", "Valves", gates, 4, "FL", "Gate");
            AddPart("Valve", "Valves", checks, 2, "BV", "Check");

            // The choices the panel is filled with (CatalogTools.UpdateFilters): part values, and port values of the parts.
            PnPDatabase db = m_catalog.PartsRepository.Database;
            var query = new PnPTableQuerySpecification(HelperUtils.EngineeringItems, null);
            // The choices come back distinct and sorted: "BV" was added before "FL" yet "BV" still
            // comes first.
            Assert.Equal(new[] { "Fittings", "Valves" }, Helper.FetchFilterItems(query, db, HelperUtils.PartCategory).Cast<string>());
            Assert.Equal(new[] { "BV", "FL" }, Helper.FetchFilterItems(query, db, HelperUtils.EndType).Cast<string>());
            // The body type is read from the valve table, where only valves carry it.
            Assert.Equal(new[] { "Check", "Gate" }, Helper.FetchFilterItems(new PnPTableQuerySpecification(HelperUtils.Valve, null), db, HelperUtils.ValveBodyType).Cast<string>());

            // Everything at "All": every size listed, or a row per family with its number of sizes when grouped.
            var all = new Dictionary<FilterType, string> { { FilterType.PartCategoryFilter, Resources.IDS_ALL }, { FilterType.EndConnectionFilter, Resources.IDS_ALL } };
            // With every filter at "All", all five sizes appear when expanded.
            Assert.Equal(5, ListParts(all, false).Count);
            // Grouped, each family has one row whose quantity is its number of sizes: elbows 2,
            // gates 2, checks 1.
            Assert.Equal(new object[] { 2, 2, 1 }, ListParts(all, true).Select(r => r.PropertyValue(HelperUtils.Quantity)));

            // Valves with a flanged end: the gate valve's sizes, with their class, body type and port values.
            var picked = new Dictionary<FilterType, string> { { FilterType.PartCategoryFilter, "Valves" }, { FilterType.EndConnectionFilter, "FL" } };
            List<CatalogPartRow> rows = ListParts(picked, false);
            Assert.Equal(new[] { "Valve 2", "Valve 4" }, rows.Select(r => r.PropertyValueAsString(HelperUtils.PartSizeLongDesc)));
            Assert.All(rows, r => Assert.Equal("Valve", r.ClassName()));
            Assert.Equal("Gate", rows[0].PropertyValueAsString(HelperUtils.ValveBodyType));
            Assert.Equal("FL", rows[1].PropertyValueAsString(HelperUtils.EndType));
            // A minimum of 3 drops the 2-inch gate valve and keeps only "Valve 4".
            picked[FilterType.FilterMinValue] = "3";
            Assert.Equal("Valve 4", Assert.Single(ListParts(picked, false)).PropertyValueAsString(HelperUtils.PartSizeLongDesc));

            // A body type picked: classes without that property list nothing; no valve of a type no part has.
            picked = new Dictionary<FilterType, string> { { FilterType.ValveTypeFilter, "Check" } };
            // Only the check valve family has body type "Check", so one grouped row remains and it
            // carries that family's id.
            Assert.Equal(checks, Assert.Single(ListParts(picked, true)).PropertyValueAsString(HelperUtils.PartFamilyId));
            picked[FilterType.ValveTypeFilter] = "Ball";
            Assert.Empty(ListParts(picked, true));
        }

        /// <summary>
        /// Builds the properties the create button collects: class, category, "BV" ends, a geometry
        /// script and parameter string, two ports, and an imperial size range from..to.
        /// </summary>
        private Plant3DParametricPropertiesCollection NewComponent(string category, string cls, double from, double to)
        {
            var props = new Plant3DParametricPropertiesCollection();
            props.Update(HelperUtils.PartCategory, category);
            props.Update(HelperUtils.PnPClassName, cls);
            props.Update(HelperUtils.EndType, "BV");
            props.Update(HelperUtils.ShortDescription, "New " + cls);
            props.P3dParametricScript = "CPEL";
            props.P3dGeometryParamDefinition = "L=1,D=2";
            props.PortCount = 2;
            props.SizeRange.Unit = Units.Imperial;
            props.SizeRange.From = new NominalDiameter(NominalDiameter.Imperial, from);
            props.SizeRange.To = new NominalDiameter(NominalDiameter.Imperial, to);
            return props;
        }

        /// <summary>
        /// Creates the sizes of a new family under a fresh key, then collects every part the
        /// repository returns for that key.
        /// </summary>
        private List<Part> Create(string cls, Plant3DParametricPropertiesCollection props)
        {
            string key = Guid.NewGuid().ToString();
            var family = new PartFamilyWrapper(new PartFamily(m_catalog, cls, key) { IsNewCreated = true }, true);
            Assert.True(family.CreatPartSize(props));
            var parts = new List<Part>();
            // Supports are stored under the Support class, not the class they were created as, so
            // the lookup switches class for the Supports category.
            PartQueryResults results = m_catalog.PartsRepository.SelectPartsByFamilyGuid(props[HelperUtils.PartCategory] as string == HelperUtils.Supports ? HelperUtils.Support : cls, key);
            for (Part p = results.NextPart(); p != null; p = results.NextPart())
                parts.Add(p);
            return parts;
        }

        [Fact]
        public void TheComponentEditorCreatesAFamilyWithASizePerDefaultSizeInTheRange()
        {
            List<Part> elbows = Create("Elbow", NewComponent("Fittings", "Elbow", 2, 4));
            // The expected sizes are the imperial entries of the default diameter map from 2 to 4
            // inclusive, in map order; one part is expected for each, in the same order.
            var expected = NominalDiameterMap.DefaultMap.Select(e => e.ND).Where(nd => nd.Units == NominalDiameter.Imperial && nd.Value >= 2 && nd.Value <= 4).Select(nd => nd.Value);
            Assert.Equal(expected, elbows.Select(p => p.NominalDiameter.Value));
            Part first = elbows[0];
            Assert.Equal("CPEL", first[HelperUtils.ContentGeometryTemplate]);
            Assert.Equal("L=1,D=2", first[HelperUtils.ContentGeometryParamDefinition]);
            // The end type given to the component is applied to both ports.
            Assert.Equal(new[] { "BV", "BV" }, first.Ports.Select(p => p.EndCondition));

            // A support is filed as class Support with its kind as subtype and an undefined end type.
            Part support = Create("Hanger", NewComponent(HelperUtils.Supports, "Hanger", 2, 2)).Single();
            // The support's own class name becomes its subtype.
            Assert.Equal("Hanger", support[HelperUtils.PartSubType]);
            Assert.Equal(HelperUtils.UndefinedET, support.Ports[0].EndCondition);

            // So is a block-based one.
            var block = new CustomGeometryPropertiesCollection { PortCount = 1 };
            block.Update(HelperUtils.PartCategory, HelperUtils.Supports);
            block.Update(HelperUtils.PnPClassName, "Hanger");
            block.Update(HelperUtils.ShortDescription, "New Hanger");
            block.SizeRange.Unit = Units.Imperial;
            // From and To are both 2, so exactly one size is expected.
            block.SizeRange.From = block.SizeRange.To = new NominalDiameter(NominalDiameter.Imperial, 2);
            string blockKey = Guid.NewGuid().ToString();
            Assert.True(new PartFamilyWrapper(new PartFamily(m_catalog, "Hanger", blockKey) { IsNewCreated = true }, true).CreatPartSize(block));
            Part blockSupport = m_catalog.PartsRepository.SelectPartsByFamilyGuid(HelperUtils.Support, blockKey).NextPart();
            Assert.Equal("Hanger", blockSupport[HelperUtils.PartSubType]);

            // An actuator has one port without a size; a range left unset makes no size at all.
            var actuator = NewComponent("Actuators", "ValveActuator", 2, 2);
            // With IsActuator set, the "Gear" actuator type is expected to come out as operator
            // type "Manual".
            actuator.IsActuator = true;
            actuator.Update("ActuatorType", "Gear");
            Part gear = Create("ValveActuator", actuator).Single();
            Assert.Equal("Manual", gear["OperatorType"]);
            // The actuator's single port carries the null diameter value rather than a size from
            // the range.
            Assert.Equal(NominalDiameter.Null.Value, Assert.Single(gear.Ports).NominalDiameter.Value);
            // With From at 0, SizeItems yields no size, so nothing would be created.
            Assert.Empty(NewComponent("Fittings", "Tee", 0, 4).SizeItems());
        }
    }
}
