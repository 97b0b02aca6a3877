/*
 * Builds a spec and a catalog in temporary files, fills them with valve bodies, actuators and an
 * earlier map row, then runs ValveOperatorMappingMgd's saves and checks the map rows and valve
 * attributes by reopening the files. AddPart creates every part, optionally with a single
 * nominal-diameter port. AddMapRow, Valves and MapRows write and read the map rows and the valves
 * of a family. The first test saves to the catalog, then to the spec, then removes the mappings.
 * The second checks that a failing save leaves pending edits untouched.
 */
extern alias Linked;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;
using SourceType = Linked::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.ValveOperatorMappingWindow.SourceType;
using ValveOperatorMappingMgd = Linked::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.ValveOperatorMappingMgd;

namespace SpecAndCatalogEditor.Tests
{
    // ValveOperatorMappingMgd as the helper library compiles it (see its project file), driven as the mapping window saves.
    public class ValveOperatorMappingSaveTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own spec and catalog
        /// file, and Dispose removes them.
        /// </summary>
        private readonly string m_specFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pspx");
        private readonly string m_catalogFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");
        /// <summary>
        /// Fresh guid strings, so family selections only find this test's parts; MapRows passes its
        /// family to new Guid, so the value must parse as a guid.
        /// </summary>
        private readonly string m_family = Guid.NewGuid().ToString(), m_body = Guid.NewGuid().ToString(), m_catalogFamily = Guid.NewGuid().ToString();
        /// <summary>
        /// The sizes handed to every ValveOperatorMappingMgd; they match the nominal diameters of
        /// the four valves each test adds.
        /// </summary>
        private readonly List<double> m_sizes = new List<double> { 2, 4, 6, 8 };

        /// <summary>
        /// File.Delete does not throw for a missing file, so a test that never wrote one of the
        /// files still disposes cleanly.
        /// </summary>
        public void Dispose()
        {
            File.Delete(m_specFile);
            File.Delete(m_catalogFile);
        }

        /// <summary>
        /// Values are read as name/value pairs, two at a time: ("NominalUnit", "in") sets
        /// part["NominalUnit"] to "in". A positive nd adds one port "S1" with that diameter in
        /// inches. Parts given nd 0, such as actuators and map rows, get no port.
        /// </summary>
        private static Part AddPart(PartsRepository repository, string className, string domain, double nd, params object[] values)
        {
            Part part = repository.NewPart(className);
            part.Geometry.Domain = domain;
            for (int i = 0; i < values.Length; i += 2)
                part[(string)values[i]] = values[i + 1];
            if (nd > 0)
            {
                Port port = part.NewPort("S1");
                port[HelperUtils.NominalDiameter] = nd;
                port["NominalUnit"] = "in";
                part.Ports.Add(port);
            }
            repository.AddPart(part);
            return part;
        }

        // A map row of an earlier save: the whole family on one actuator.
        private static void AddMapRow(PartsRepository repository, string family, string actuator)
        {
            // Covers 2.0 to 8.0 inches, so all four test sizes fall in this single row.
            AddPart(repository, "ValveActuatorMap", null, 0, "ValvePartFamilyId", family, "NominalUnit", "in",
                "ValveNominalDiameterFrom", 2.0, "ValveNominalDiameterTo", 8.0, "ActuatorPartSizeId", actuator);
        }

        /// <summary>
        /// Walks the query with NextPart until it returns null and collects the valves of the given
        /// family guid.
        /// </summary>
        private static Part[] Valves(PartsRepository repository, string family)
        {
            List<Part> parts = new List<Part>();
            PartQueryResults results = repository.SelectPartsByFamilyGuid(HelperUtils.Valve, family);
            for (Part part = results.NextPart(); part != null; part = results.NextPart())
                parts.Add(part);
            return parts.ToArray();
        }

        /// <summary>
        /// Formats each entry as "from-to actuator"; for example, NdFrom 2.0, NdTo 4.0 and the
        /// gear's guid give "2-4 " plus that guid.
        /// </summary>
        private static string[] MapRows(PartsRepository repository, string family)
        {
            return repository.SelectValveActuatorMapEntries(new Guid(family))
                .Select(e => string.Format("{0}-{1} {2}", e.NdFrom.Value, e.NdTo.Value, e.ActuatorSizeRecordId)).ToArray();
        }

        // Sizes 2 and 4 on a parametric gear operator, 6 and 8 on a block-based lever (the first mapping's bodies reach 6,
        // past its range); saved to the catalog (its first map rows), then to the spec, as the window does, and read back from the files. No
        // mappings with a family id that is not a guid leaves the spec as it is; no mappings with the family removes all.
        [Fact]
        public void MappingsSavedToASpecAndItsCatalogAreReadBackAndRemovedOnlyForAValidFamily()
        {
            SpecFileObject spec = new SpecFileObject(m_specFile);
            CatalogFileObject catalog = new CatalogFileObject(m_catalogFile);
            // One valve per size, all sharing the family, body family and catalog family ids, with
            // template GATE and parameters L=100 for the save to combine with an actuator's.
            foreach (double nd in m_sizes)
                AddPart(spec.PartsRepository, HelperUtils.Valve, "P3D", nd, HelperUtils.PartFamilyId, m_family, HelperUtils.ValveBodyFamilyId, m_body,
                    HelperUtils.CatalogPartFamilyId, m_catalogFamily, HelperUtils.PartFamilyLongDesc, "Gate Valve",
                    HelperUtils.ContentGeometryTemplate, "GATE", HelperUtils.ContentGeometryParamDefinition, "L=100");
            // A parametric actuator with width 300 and height 400, whose template and parameters
            // appear merged into the valves it is mapped to.
            Part gear = AddPart(spec.PartsRepository, "ValveActuator", "P3D", 0, HelperUtils.PartFamilyId, Guid.NewGuid().ToString(),
                HelperUtils.PartFamilyLongDesc, "Gear", HelperUtils.ActuatorType, "Gear", HelperUtils.ActuatorWidth, "300", HelperUtils.ActuatorHeight, "400",
                HelperUtils.ContentGeometryTemplate, "GEAR", HelperUtils.ContentGeometryParamDefinition, "AH=400,AW=300");
            // A block-based actuator with empty width and height.
            Part lever = AddPart(spec.PartsRepository, "ValveActuator", "BLK", 0, HelperUtils.PartFamilyId, Guid.NewGuid().ToString(),
                HelperUtils.PartFamilyLongDesc, "Lever", HelperUtils.ActuatorType, "Lever", HelperUtils.ActuatorWidth, "", HelperUtils.ActuatorHeight, "",
                HelperUtils.ContentGeometryTemplate, "LEVER", HelperUtils.ContentGeometryParamDefinition, "AH=90");
            // This earlier row is keyed by the body family, and the spec save must replace it.
            AddMapRow(spec.PartsRepository, m_body, gear.PartGuid);

            Part[] bodies = Valves(spec.PartsRepository, m_family);
            // Keyed by part guid, which is how the mappings below pick their actuator.
            Dictionary<string, Part> actuators = Helper.FetchAllActuatorDesc(spec.PartsRepository.Database, spec.PartsRepository);
            // The first mapping's bodies are sizes 2, 4 and 6; the second's are 6 and 8, so size 6
            // is in both lists.
            ArrayList mappings = new ArrayList
            {
                new ValveOperatorMapping { From = new NominalDiameter(2), To = new NominalDiameter(4), ValveBodies = bodies.Take(3).ToArray(), Actuator = actuators[gear.PartGuid] },
                new ValveOperatorMapping { From = new NominalDiameter(6), To = new NominalDiameter(8), ValveBodies = bodies.Skip(2).ToArray(), Actuator = actuators[lever.PartGuid] },
            };
            // The catalog save gets the catalog family id, the spec save below gets the valve
            // family id; each writes to its own repository.
            new ValveOperatorMappingMgd(catalog.PartsRepository, mappings, m_sizes, m_catalogFamily, SourceType.eSpec, null).SaveToCatalog();
            Assert.True(new ValveOperatorMappingMgd(spec.PartsRepository, mappings, m_sizes, m_family, SourceType.eSpec, null).SaveToSpec());

            // The spec's earlier 2-8 row is expected to be gone, leaving only these two rows.
            string[] expected = { "2-4 " + gear.PartGuid, "6-8 " + lever.PartGuid };
            Assert.Equal(expected, MapRows(PipePartCatalog.OpenCatalog(m_catalogFile), m_catalogFamily));
            PipePartSpecification reopened = PipePartSpecification.OpenSpecification(m_specFile);
            Assert.Equal(expected, MapRows(reopened, m_body));
            Part[] valves = Valves(reopened, m_family);
            Assert.Equal(new[] { 2.0, 4, 6, 8 }, valves.Select(v => v.NominalDiameter.Value));
            // Size 6 gets the lever: the actuator follows the nominal-diameter ranges, not the
            // body lists.
            Assert.Equal(new[] { gear.PartGuid, gear.PartGuid, lever.PartGuid, lever.PartGuid }, valves.Select(v => v[HelperUtils.ActuatorPartSizeId]));
            // Family description, then actuator description with width x height.
            Assert.Equal("Gate Valve, Gear (300 x 400)", valves[0][HelperUtils.PartFamilyLongDesc]);
            // Size 4, mapped to the gear: templates joined with an underscore, parameters with a
            // comma, and the actuator's height copied.
            Assert.Equal("GATE_GEAR|L=100,AH=400,AW=300|400", string.Join("|", valves[1][HelperUtils.ContentGeometryTemplate], valves[1][HelperUtils.ContentGeometryParamDefinition], valves[1][HelperUtils.ActuatorHeight]));
            // Size 8, mapped to the lever: template and parameters keep the valve's own values and
            // the height stays empty.
            Assert.Equal("GATE|L=100|", string.Join("|", valves[3][HelperUtils.ContentGeometryTemplate], valves[3][HelperUtils.ContentGeometryParamDefinition], valves[3][HelperUtils.ActuatorHeight]));

            // With a family id that is not a guid the save reports false and the four valves
            // remain.
            Assert.False(new ValveOperatorMappingMgd(reopened, new ArrayList(), m_sizes, "not a guid", SourceType.eSpec, null).SaveToSpec());
            Assert.Equal(4, Valves(reopened, m_family).Length);
            new ValveOperatorMappingMgd(reopened, new ArrayList(), m_sizes, m_family, SourceType.eSpec, null).SaveToSpec();
            // Reopened so the removal is checked as written to the file, not just in memory.
            reopened = PipePartSpecification.OpenSpecification(m_specFile);
            Assert.Empty(Valves(reopened, m_family));
            Assert.Empty(MapRows(reopened, m_body));
        }

        // A save that fails (its second row's range holds no valve) takes back what it wrote and only that: the spec, open
        // for editing as the editor opens it (its changes pending until saved), keeps its map, its valves and a part added
        // before the save.
        [Fact]
        public void AFailedSaveToASpecTakesBackItsOwnChangesOnly()
        {
            SpecFileObject spec = new SpecFileObject(m_specFile);
            foreach (double nd in m_sizes)
                AddPart(spec.PartsRepository, HelperUtils.Valve, "P3D", nd, HelperUtils.PartFamilyId, m_family, HelperUtils.ValveBodyFamilyId, m_body,
                    HelperUtils.PartFamilyLongDesc, "Gate Valve", HelperUtils.ContentGeometryTemplate, "GATE", HelperUtils.ContentGeometryParamDefinition, "L=100");
            Part gear = AddPart(spec.PartsRepository, "ValveActuator", "P3D", 0, HelperUtils.PartFamilyId, Guid.NewGuid().ToString(),
                HelperUtils.PartFamilyLongDesc, "Gear", HelperUtils.ActuatorType, "Gear", HelperUtils.ActuatorWidth, "300", HelperUtils.ActuatorHeight, "400",
                HelperUtils.ContentGeometryTemplate, "GEAR", HelperUtils.ContentGeometryParamDefinition, "AH=400,AW=300");
            AddMapRow(spec.PartsRepository, m_body, gear.PartGuid);
            // From here changes stay pending until the spec is saved, so the pipe added next is an
            // edit made before the mapping save.
            spec.PartsRepository.AutoAccept = false;
            string pipe = AddPart(spec.PartsRepository, HelperUtils.Pipe, "P3D", 4, HelperUtils.PartFamilyId, Guid.NewGuid().ToString()).PartGuid;

            // Read before the save so their guids and order can be compared afterwards.
            Part[] bodies = Valves(spec.PartsRepository, m_family);
            Part actuator = Helper.FetchAllActuatorDesc(spec.PartsRepository.Database, spec.PartsRepository)[gear.PartGuid];
            ArrayList mappings = new ArrayList
            {
                new ValveOperatorMapping { From = new NominalDiameter(2), To = new NominalDiameter(4), ValveBodies = bodies.Take(2).ToArray(), Actuator = actuator },
                new ValveOperatorMapping { From = new NominalDiameter(6), To = new NominalDiameter(8), ValveBodies = new Part[0], Actuator = actuator },
            };
            Assert.False(new ValveOperatorMappingMgd(spec.PartsRepository, mappings, m_sizes, m_family, SourceType.eSpec, null).SaveToSpec());

            // Still the single 2-8 row written before the save.
            Assert.Equal(new[] { "2-8 " + gear.PartGuid }, MapRows(spec.PartsRepository, m_body));
            Assert.Equal(bodies.Select(b => b.PartGuid), Valves(spec.PartsRepository, m_family).Select(v => v.PartGuid));
            // The pending pipe survives, so the rollback covered only the save's own changes.
            Assert.NotNull(spec.PartsRepository.FindPart(pipe));
        }
    }
}
