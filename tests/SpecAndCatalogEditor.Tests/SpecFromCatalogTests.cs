using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;

// Mono's configuration system is not safe to start from two threads at once (DataSet.ReadXml and XmlSerializer both read
// it on first use: "ConfigurationSectionGroup cannot be edited..."), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpecAndCatalogEditor.Tests
{
    [Collection("content folder")]
    public class SpecFromCatalogTests : IDisposable
    {
        private readonly string m_catalogFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");
        private readonly string m_secondCatalogFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");
        private readonly string m_specFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pspx");
        private readonly string m_content = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string m_oldContent = Environment.GetEnvironmentVariable("PNP3D_CONTENT");

        public void Dispose()
        {
            foreach (string file in new[] { m_catalogFile, m_secondCatalogFile, m_specFile, Path.ChangeExtension(m_specFile, PipePartSpecification.PackageFileExtension) })
                if (File.Exists(file))
                    File.Delete(file);
            CatalogFileCollection.Remove(m_catalogFile);
            Environment.SetEnvironmentVariable("PNP3D_CONTENT", m_oldContent);
            if (Directory.Exists(m_content))
                Directory.Delete(m_content, true);
        }

        private Part NewCatalogPart(CatalogFileObject catalog, string longDesc)
        {
            Part p = catalog.PipePartCatalog.NewPart("Flange");
            p[HelperUtils.PartFamilyId] = Guid.NewGuid().ToString();
            p[HelperUtils.PartFamilyLongDesc] = longDesc;
            Port port = p.NewPort("S1");
            port[HelperUtils.NominalDiameter] = 2.0;
            p.Ports.Add(port);
            catalog.PipePartCatalog.AddPart(p);
            return p;
        }

        // New spec, catalog parts added (a disabled one and a second copy of the same part are left out), saved with
        // its catalog reference, reopened and read back.
        [Fact]
        public void CatalogPartsAddedToANewSpecAreSavedAndReadBackWithTheirCatalog()
        {
            CatalogFileObject catalog = new CatalogFileObject(m_catalogFile);
            Part flange = NewCatalogPart(catalog, "Flange WN");
            Part disabled = NewCatalogPart(catalog, "Flange SO");
            catalog.PipePartCatalog.AcceptChanges();

            SpecFileObject spec = new SpecFileObject(m_specFile);
            ArrayList parts = new ArrayList { flange, new PartTransferData(disabled, null, false) };
            Helper.AddCatalogPartsToSpec(ref spec, parts, null, m_catalogFile);
            Helper.AddCatalogPartsToSpec(ref spec, new ArrayList { flange }, null, m_catalogFile);
            string catalogName = Path.GetFileNameWithoutExtension(m_catalogFile);
            spec.CatalogFileReferences.Add(new EditorCatalogFileReference(catalogName, m_catalogFile));
            spec.PipePartSpecification.SaveXPackagePart(HelperUtils.CatReferences, HelperUtils.CatReferenceType, HelperUtils.CatReferenceUri, spec.CatalogFileReferences);
            spec.PipePartSpecification.AcceptChanges();

            PipePartSpecification reopened = PipePartSpecification.OpenSpecification(m_specFile);
            EditorCatalogFileReferences references = new EditorCatalogFileReferences();
            reopened.LoadXPackagePart(HelperUtils.CatReferences, HelperUtils.CatReferenceType, HelperUtils.CatReferenceUri, references);
            Assert.Equal(m_catalogFile, references.GetCatalogFileReference(catalogName));
            Assert.Equal(new[] { catalogName }, new ArrayList(reopened.ReferencedCatalogs).ToArray());
            Assert.Equal("Flange WN", reopened.FindPart(flange.PartGuid)[HelperUtils.PartFamilyLongDesc]);
            Assert.Null(reopened.FindPart(disabled.PartGuid));
            string catalogFilter = null;
            Assert.Equal(1, reopened.SelectPartIdsByCatalogName("Flange", catalogName, ref catalogFilter).Count);
        }

        // The window's open of a spec (the open dialog hands it the package file): the spec, its catalog references read.
        private static SpecFileObject OpenSpecAsTheWindowDoes(string fileName)
        {
            Assert.True(Helper.IsSpecFile(fileName));
            PipePartSpecification spec = PipePartSpecification.OpenSpecification(fileName);
            spec.AutoAccept = false;
            EditorCatalogFileReferences references = new EditorCatalogFileReferences();
            spec.LoadXPackagePart(HelperUtils.CatReferences, HelperUtils.CatReferenceType, HelperUtils.CatReferenceUri, references);
            return new SpecFileObject(spec, fileName) { CatalogFileReferences = references };
        }

        // A spec made by the New Spec dialog's code, given parts of two catalogs and their references, saved the window's
        // way (changes accepted, then the catalog references written), closed, and opened again by its package file: its
        // parts and both catalog references are back.
        [Fact]
        public void SpecSavedAndReopenedByItsPackageFileKeepsItsPartsAndCatalogReferences()
        {
            string packageFile = Path.ChangeExtension(m_specFile, PipePartSpecification.PackageFileExtension);
            PipePartSpecification made = PipePartSpecification.CreateSpecificationPackage("CS150", packageFile, string.Empty);
            made.AcceptChanges();
            made.Close();
            SpecFileObject spec = OpenSpecAsTheWindowDoes(packageFile);
            var parts = new List<Part>();
            foreach (string catalogFile in new[] { m_catalogFile, m_secondCatalogFile })
            {
                CatalogFileObject catalog = new CatalogFileObject(catalogFile);
                parts.Add(NewCatalogPart(catalog, "Flange " + parts.Count));
                Helper.AddCatalogPartsToSpec(ref spec, new ArrayList { parts[parts.Count - 1] }, catalogFile);
                spec.CatalogFileReferences.Add(new EditorCatalogFileReference(Path.GetFileNameWithoutExtension(catalogFile), catalogFile));
            }
            spec.PipePartSpecification.AcceptChanges();
            spec.PipePartSpecification.SaveXPackagePart(HelperUtils.CatReferences, HelperUtils.CatReferenceType, HelperUtils.CatReferenceUri, spec.CatalogFileReferences);
            spec.PartsRepository.Close();

            SpecFileObject reopened = OpenSpecAsTheWindowDoes(packageFile);
            foreach (string catalogFile in new[] { m_catalogFile, m_secondCatalogFile })
                Assert.Equal(catalogFile, reopened.CatalogFileReferences.GetCatalogFileReference(Path.GetFileNameWithoutExtension(catalogFile)));
            foreach (Part part in parts)
                Assert.Equal(part[HelperUtils.PartFamilyLongDesc], reopened.PartsRepository.FindPart(part.PartGuid)[HelperUtils.PartFamilyLongDesc]);
        }

        // A spec opened the window's way (its repository handed to the file object): adding catalog parts after an undo
        // mark can be undone; undo and redo put the rows back in memory, the file stays as it was (the added parts are
        // accepted at once) until the spec is saved.
        [Fact]
        public void CatalogPartsAddedToAnOpenedSpecAreUndoneAndRedoneUntilSaved()
        {
            CatalogFileObject catalog = new CatalogFileObject(m_catalogFile);
            Part flange = NewCatalogPart(catalog, "Flange WN");
            SpecFileObject spec = new SpecFileObject(PipePartSpecification.OpenOrCreate(m_specFile), m_specFile);
            spec.UndoRecorder.WriteStartMark("Add parts");
            Helper.AddCatalogPartsToSpec(ref spec, new ArrayList { flange }, m_catalogFile);
            byte[] written = File.ReadAllBytes(m_specFile);
            Assert.NotNull(spec.PartsRepository.FindPart(flange.PartGuid));
            Assert.False(spec.UndoRecorder.IsUndoStackEmpty);

            spec.UndoRecorder.Undo();
            Assert.Null(spec.PartsRepository.FindPart(flange.PartGuid));
            Assert.Equal(written, File.ReadAllBytes(m_specFile));
            spec.UndoRecorder.Redo();
            Assert.NotNull(spec.PartsRepository.FindPart(flange.PartGuid));
            spec.UndoRecorder.Undo();
            Assert.Equal(written, File.ReadAllBytes(m_specFile));
            spec.PipePartSpecification.AcceptChanges();
            Assert.Null(PipePartSpecification.OpenSpecification(m_specFile).FindPart(flange.PartGuid));
        }

        // The spec template of the content folder: the class's property flagged to be taken over from the catalog.
        private void UseTemplateFlagging(string className, string property)
        {
            Directory.CreateDirectory(m_content);
            Environment.SetEnvironmentVariable("PNP3D_CONTENT", m_content);
            PipePartSpecification template = PipePartSpecification.OpenOrCreate(Path.Combine(m_content, "Pn3DSpecSchema.dcfx"));
            template.NewPart(className)[property] = string.Empty;
            template.GetPartTable(className).SetColumnAttribute(property, "UPDATEAUTOMATICALLY", "1");
            template.Database.Save();
        }

        // The catalog open in the editor (as the window keeps it) and a spec opened the window's way, with the catalog's
        // parts added and the catalog's file stored as its reference.
        private SpecFileObject OpenCatalogAndSpec(CatalogFileObject catalog, params object[] parts)
        {
            catalog.PipePartCatalog.AcceptChanges();
            CatalogFileCollection.Add(catalog.FileName, catalog);
            SpecFileObject spec = new SpecFileObject(PipePartSpecification.OpenOrCreate(m_specFile), m_specFile);
            Helper.AddCatalogPartsToSpec(ref spec, new ArrayList(parts), m_catalogFile);
            spec.CatalogFileReferences.Add(new EditorCatalogFileReference(Path.GetFileNameWithoutExtension(m_catalogFile), m_catalogFile));
            return spec;
        }

        // The batch job's synchronization of a spec with its changed catalog: the property the spec update settings flag
        // (the template's UPDATEAUTOMATICALLY) is taken over, another is not; a second run finds nothing to update; a spec
        // without catalogs fails.
        [Fact]
        public void SpecTakesItsChangedCatalogsFlaggedPropertiesOnce()
        {
            UseTemplateFlagging("Flange", HelperUtils.Material);
            CatalogFileObject catalog = new CatalogFileObject(m_catalogFile);
            Part flange = NewCatalogPart(catalog, "Flange WN");
            flange[HelperUtils.Material] = "CS";
            SpecFileObject spec = OpenCatalogAndSpec(catalog, flange);

            flange[HelperUtils.Material] = "SS";
            flange[HelperUtils.PartFamilyLongDesc] = "Flange RF";
            catalog.PipePartCatalog.AcceptChanges();

            Window_SpecAndCatalogEditor window = new Window_SpecAndCatalogEditor();
            Assert.True(window.SynchronizeWithoutPrompts(spec));
            Part specFlange = spec.PartsRepository.FindPart(flange.PartGuid);
            Assert.Equal("SS", specFlange[HelperUtils.Material]);
            Assert.Equal("Flange WN", specFlange[HelperUtils.PartFamilyLongDesc]);
            Assert.Null(window.SynchronizeWithoutPrompts(spec));

            string noCatalogsFile = m_catalogFile + ".pspx";
            Assert.False(window.SynchronizeWithoutPrompts(new SpecFileObject(PipePartSpecification.OpenOrCreate(noCatalogsFile), noCatalogsFile)));
        }

        private static Part NewPart(PartsRepository repository, string className, params object[] namesAndValues)
        {
            Part part = repository.NewPart(className);
            for (int i = 0; i < namesAndValues.Length; i += 2)
                part[(string)namesAndValues[i]] = namesAndValues[i + 1];
            repository.AddPart(part);
            return part;
        }

        private static void MapActuator(PartsRepository repository, Guid valveFamily, Part actuator)
        {
            NewPart(repository, "ValveActuatorMap", "ValvePartFamilyId", valveFamily, HelperUtils.ActuatorPartSizeId, new Guid(actuator.PartGuid),
                HelperUtils.NominalUnit, NominalDiameter.Imperial, "ValveNominalDiameterFrom", 1.0, "ValveNominalDiameterTo", 4.0);
        }

        // The catalog maps a valve family to another actuator now (the spec update settings flag the valve's operator): the
        // spec's mapping rows of the family become the catalog's, the newly mapped actuator is copied into the spec and
        // the spec's valve takes it and its type; so too from a catalog not open in the editor.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SpecTakesItsCatalogsNewActuatorMappingAndItsValvesFollow(bool catalogOpenInEditor)
        {
            UseTemplateFlagging(HelperUtils.Valve, "DefaultOperator");
            CatalogFileObject catalog = new CatalogFileObject(m_catalogFile);
            Part gear = NewPart(catalog.PartsRepository, HelperUtils.ValveActuator, "ActuatorType", "Gear");
            Part lever = NewPart(catalog.PartsRepository, HelperUtils.ValveActuator, "ActuatorType", "Lever");
            Guid family = Guid.NewGuid();
            Part valve = catalog.PipePartCatalog.NewPart(HelperUtils.Valve);
            valve[HelperUtils.PartFamilyId] = family.ToString();
            valve[HelperUtils.ValveBodyFamilyId] = family.ToString();
            valve["DefaultOperator"] = "Gear";
            valve["ActuatorType"] = "Gear";
            valve[HelperUtils.ActuatorPartSizeId] = gear.PartGuid;
            Port port = valve.NewPort("S1");
            port[HelperUtils.NominalDiameter] = 2.0;
            port[HelperUtils.NominalUnit] = NominalDiameter.Imperial;
            valve.Ports.Add(port);
            catalog.PipePartCatalog.AddPart(valve);
            MapActuator(catalog.PartsRepository, family, lever);
            SpecFileObject spec = OpenCatalogAndSpec(catalog, new PartTransferData(valve, gear, true));
            MapActuator(spec.PartsRepository, family, gear);
            if (!catalogOpenInEditor)
                CatalogFileCollection.Remove(m_catalogFile);

            Assert.True(new Window_SpecAndCatalogEditor().SynchronizeWithoutPrompts(spec));
            Assert.Equal(new Guid(lever.PartGuid), Assert.Single(spec.PartsRepository.SelectValveActuatorMapEntries(family)).ActuatorSizeRecordId);
            Assert.Equal(Path.GetFileNameWithoutExtension(m_catalogFile), spec.PartsRepository.FindPart(lever.PartGuid)[HelperUtils.CatalogId]);
            Part specValve = spec.PartsRepository.FindPart(valve.PartGuid);
            Assert.Equal(lever.PartGuid, specValve[HelperUtils.ActuatorPartSizeId].ToString());
            Assert.Equal("Lever", specValve["ActuatorType"]);
        }
    }
}
