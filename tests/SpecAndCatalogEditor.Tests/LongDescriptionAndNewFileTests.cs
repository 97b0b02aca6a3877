using System;
using System.Collections;
using System.IO;
using Autodesk.ZenlaTro.DataObjects.Expression;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    [Collection("content folder")]
    public class LongDescriptionAndNewFileTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string m_oldContent = Environment.GetEnvironmentVariable("PNP3D_CONTENT");

        public LongDescriptionAndNewFileTests()
        {
            Directory.CreateDirectory(m_dir);
            Environment.SetEnvironmentVariable("PNP3D_CONTENT", m_dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PNP3D_CONTENT", m_oldContent);
            Directory.Delete(m_dir, true);
        }

        // The batch job: a style file saved by the style editor (its formula in the editor's LDItem form, made for the
        // base class) is read back, found for a pipe of a spec and run on it; the spec keeps the style it was given.
        [Fact]
        public void StyleFileAppliedToSpecPartGivesItsLongDescription()
        {
            string specFile = Path.Combine(m_dir, "CS150.pspc");
            SpecFileObject spec = new SpecFileObject(specFile);
            Part pipe = spec.PipePartSpecification.NewPart("Pipe");
            pipe[HelperUtils.Size] = "4";
            pipe[HelperUtils.Material] = "CS";
            Port port = pipe.NewPort("S1");
            port[HelperUtils.NominalDiameter] = 4.0;
            pipe.Ports.Add(port);
            spec.PipePartSpecification.AddPart(pipe);

            var style = new LongDescriptionStyle("Short");
            style.Formulas.Add(new LongDescriptionFormula(HelperUtils.EngineeringItems,
                "LDItem ('PIPE ',\"Size\",'\" ') || LDItem ('',\"Material\",'') || LDItem (' SCH ',\"Schedule\",'') || LDItem (' ND ',\"NominalDiameter\",'')"));
            var styles = new LongDescriptionStyles();
            styles.Add(style);
            Directory.CreateDirectory(Helper.GetLDStylesPath());
            string styleFile = Path.Combine(Helper.GetLDStylesPath(), "Short." + HelperUtils.LongDescStyleFileExt);
            styles.ToXmlFile(styleFile);

            PipePartSpecification opened = PipePartSpecification.OpenSpecification(specFile);
            LongDescriptionFormula formula = LongDescriptionStyles.FromXmlFile(styleFile)[0].FindFormulaForPartType(opened, "Pipe");
            Part part = opened.SelectParts(HelperUtils.EngineeringItems).NextPart();
            Assert.Equal("PIPE 4\" CS ND 4", formula.Execute(part));
            Assert.Null(style.FindFormulaForPartType(opened, "NoSuchClass"));

            opened.SpecSettings.LongDescPartSizeStyle = styleFile;
            opened.AcceptChanges();
            Assert.Equal(styleFile, PipePartSpecification.OpenSpecification(specFile).SpecSettings.LongDescPartSizeStyle);
        }

        [Fact]
        public void BadFormulaIsRefused()
        {
            Part part = new SpecFileObject(Path.Combine(m_dir, "A.pspc")).PipePartSpecification.NewPart("Pipe");
            var wrongArgs = Assert.Throws<PnPExpressionException>(() => new LongDescriptionFormula("Pipe", "LDItem ('',\"Size\")").Execute(part));
            Assert.Equal(EQryError.eWrongNumberOfArgs, wrongArgs.Error);
            var unclosed = Assert.Throws<PnPExpressionException>(() => new LongDescriptionFormula("Pipe", "LDItem ('x,\"Size\",'')").ParseFormula());
            Assert.Equal(EQryError.eSyntaxError, unclosed.Error);
        }

        // What the new-file dialog offers: specs and catalogs in their content folders, the templates when present and
        // the catalogs to reference (of a version, or all).
        [Fact]
        public void NewFileDefaultsComeFromTheContentFolder()
        {
            Assert.Equal(Path.Combine(m_dir, "Spec Sheets"), Helper.GetDefaultSpecPath());
            Assert.Equal(string.Empty, Helper.GetSpecTemplatePath());
            string template = Path.Combine(m_dir, "Pn3DCatalogSchema.dcfx");
            File.WriteAllText(template, string.Empty);
            Assert.Equal(template, Helper.GetCatalogTemplatePath());

            Assert.Empty(Helper.GetDefaultCatalogs(string.Empty));
            string catalog = Path.Combine(Helper.GetDefaultCatalogPath(), "Common", "Piping." + PipePartCatalog.DataFileExtension);
            Directory.CreateDirectory(Path.GetDirectoryName(catalog));
            PipePartCatalog.OpenOrCreate(catalog).Database.Save();
            Assert.Equal(new[] { catalog }, Helper.GetDefaultCatalogs(string.Empty));
            Assert.Equal(new[] { catalog }, Helper.GetDefaultCatalogs("1.0"));
            Assert.Empty(Helper.GetDefaultCatalogs("2.0"));
        }

        // With no content folder set and none in the common application data (moved aside here when the machine has
        // one), the content folder is the plain one that ships beside the program: the spec update settings take their
        // classes and flags from its spec template (with no user settings file, in an empty roaming folder).
        [Fact]
        public void SpecUpdateSettingsComeFromTheShippedTemplate()
        {
            string common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PnP3dContent");
            string aside = common + "." + Guid.NewGuid();
            bool moved = Directory.Exists(common);
            if (moved)
                Directory.Move(common, aside);
            string oldRoaming = Environment.GetEnvironmentVariable("PNP_ROAMING_ROOT");
            Environment.SetEnvironmentVariable("PNP3D_CONTENT", null);
            Environment.SetEnvironmentVariable("PNP_ROAMING_ROOT", m_dir);
            try
            {
                Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "Pn3DSpecSchema.dcfx"), Helper.GetSpecTemplatePath());
                var settings = Helper.GetSpecEditorUpdateSetting();
                Assert.Equal(new[] { HelperUtils.ShortDescription, HelperUtils.Material }, new ArrayList(settings.getPartClassUpdateProps(HelperUtils.Pipe, null, false)).ToArray());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PNP_ROAMING_ROOT", oldRoaming);
                if (moved)
                    Directory.Move(aside, common);
            }
        }
    }
}
