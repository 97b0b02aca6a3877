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
    }
}
