using System;
using System.Collections;
using System.IO;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    [Collection("content folder")]
    public class SpecFromCatalogTests : IDisposable
    {
        private readonly string m_catalogFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");
        private readonly string m_specFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pspx");

        public void Dispose()
        {
            foreach (string file in new[] { m_catalogFile, m_specFile })
                if (File.Exists(file))
                    File.Delete(file);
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

        // A spec opened the window's way (its repository handed to the file object): adding catalog parts after an undo
        // mark is undone and redone.
        [Fact]
        public void CatalogPartsAddedToAnOpenedSpecAreUndoneAndRedone()
        {
            CatalogFileObject catalog = new CatalogFileObject(m_catalogFile);
            Part flange = NewCatalogPart(catalog, "Flange WN");
            SpecFileObject spec = new SpecFileObject(PipePartSpecification.OpenOrCreate(m_specFile), m_specFile);
            spec.UndoRecorder.WriteStartMark("Add parts");
            Helper.AddCatalogPartsToSpec(ref spec, new ArrayList { flange }, m_catalogFile);
            Assert.NotNull(spec.PartsRepository.FindPart(flange.PartGuid));

            spec.UndoRecorder.Undo();
            Assert.Null(spec.PartsRepository.FindPart(flange.PartGuid));
            spec.UndoRecorder.Redo();
            Assert.NotNull(spec.PartsRepository.FindPart(flange.PartGuid));
        }

        // The batch job's synchronization of a spec with its changed catalog (open in the editor, found through the spec's
        // catalog reference): the property the spec update settings flag (the template's UPDATEAUTOMATICALLY) is taken
        // over, another is not; a second run finds nothing to update; a spec without catalogs fails.
        [Fact]
        public void SpecTakesItsChangedCatalogsFlaggedPropertiesOnce()
        {
            string content = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string oldContent = Environment.GetEnvironmentVariable("PNP3D_CONTENT");
            Environment.SetEnvironmentVariable("PNP3D_CONTENT", content);
            Directory.CreateDirectory(content);
            try
            {
                PipePartSpecification template = PipePartSpecification.OpenOrCreate(Path.Combine(content, "Pn3DSpecSchema.dcfx"));
                template.NewPart("Flange")[HelperUtils.Material] = string.Empty;
                template.GetPartTable("Flange").SetColumnAttribute(HelperUtils.Material, "UPDATEAUTOMATICALLY", "1");
                template.Database.Save();

                CatalogFileObject catalog = new CatalogFileObject(m_catalogFile);
                Part flange = NewCatalogPart(catalog, "Flange WN");
                flange[HelperUtils.Material] = "CS";
                catalog.PipePartCatalog.AcceptChanges();
                CatalogFileCollection.Add(catalog.FileName, catalog);

                SpecFileObject spec = new SpecFileObject(PipePartSpecification.OpenOrCreate(m_specFile), m_specFile);
                Helper.AddCatalogPartsToSpec(ref spec, new ArrayList { flange }, m_catalogFile);
                spec.CatalogFileReferences.Add(new EditorCatalogFileReference(Path.GetFileNameWithoutExtension(m_catalogFile), m_catalogFile));

                flange[HelperUtils.Material] = "SS";
                flange[HelperUtils.PartFamilyLongDesc] = "Flange RF";
                catalog.PipePartCatalog.AcceptChanges();

                Window_SpecAndCatalogEditor window = new Window_SpecAndCatalogEditor();
                Assert.True(window.SynchronizeWithoutPrompts(spec));
                Part specFlange = spec.PartsRepository.FindPart(flange.PartGuid);
                Assert.Equal("SS", specFlange[HelperUtils.Material]);
                Assert.Equal("Flange WN", specFlange[HelperUtils.PartFamilyLongDesc]);
                Assert.Null(window.SynchronizeWithoutPrompts(spec));

                SpecFileObject noCatalogs = new SpecFileObject(PipePartSpecification.OpenOrCreate(m_catalogFile + ".pspx"), m_catalogFile + ".pspx");
                Assert.False(window.SynchronizeWithoutPrompts(noCatalogs));
            }
            finally
            {
                CatalogFileCollection.Remove(m_catalogFile);
                Environment.SetEnvironmentVariable("PNP3D_CONTENT", oldContent);
                Directory.Delete(content, true);
            }
        }
    }
}
