using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects.Expression;
using Autodesk.ZenlaTro.PnP3dContentMigration;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    // SpecMigration itself holds WPF windows (its progress dialog) and does not load under Mono: these tests run the
    // logic its CSV path rests on, as SetScript, FindParameter and the outcome log use it.
    public class SpecMigrationTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public SpecMigrationTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        // The geometry parameters of each row, parsed once per table and executed per row as SetScript does.
        private List<string> Evaluate(string table, bool tsv, string expression)
        {
            string file = Path.Combine(m_dir, tsv ? "Elbows.txt" : "Elbows.csv");
            File.WriteAllText(file, table);
            CsvReader reader = new CsvReader(file, tsv);
            reader.Open();
            PnPQryNode exp = null;
            List<string> values = new List<string>();
            try
            {
                while (reader.Next())
                {
                    if (exp == null)
                    {
                        PnPQryParser parser = new PnPQryParser();
                        parser.SetProduction(new PropertyEvaluator(new PropertyEvaluatorContext(reader)));
                        exp = parser.ParseExpression(expression);
                        Type t = null;
                        exp.prepareSExpr(ref t, null);
                    }
                    values.Add(Convert.ToString(exp.executeSExpr(reader), System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            finally
            {
                reader.Close();
            }
            return values;
        }

        [Fact]
        public void CsvRowsGiveTheirGeometryParametersThroughTheMigrationFunctions()
        {
            string table = "CLASS_NAME_DEF,LEN,ALT_LEN,KIND\nELBOW,,40,LR\nELBOW,25,40,SR\n\"ELBOW, 45\",0,0,LR\n";
            Assert.Equal(new[] { "80", "50", "0" }, Evaluate(table, false, "NOTNILLNUMBER(LEN, ALT_LEN) * 2"));
            Assert.Equal(new[] { "40", "25", "0" }, Evaluate(table, false, "IFNILLNUMBER(LEN, ALT_LEN, LEN)"));
            Assert.Equal(new[] { "1.5", "1", "1.5" }, Evaluate(table, false, "IFEQUALSTHENELSE(KIND, 'LR', 1.5, 1)"));
            Assert.Equal(new[] { "12.5" }, Evaluate("CLASS_NAME_DEF\tLEN\nTEE\t25\n", true, "[LEN] / 2"));
        }

        [Fact]
        public void UnknownFunctionsAndWrongArgumentCountsAreRefused()
        {
            string table = "CLASS_NAME_DEF,LEN\nELBOW,1\n";
            Assert.Equal(EQryError.eUnknownFunctionName, Assert.Throws<PnPExpressionException>(() => Evaluate(table, false, "MAXNUMBER(LEN, 2)")).Error);
            Assert.Equal(EQryError.eWrongNumberOfArgs, Assert.Throws<PnPExpressionException>(() => Evaluate(table, false, "IFNILLNUMBER(LEN, 2)")).Error);
            Assert.Equal(EQryError.eWrongNumberOfArgs, Assert.Throws<PnPExpressionException>(() => Evaluate(table, false, "NOTNILLNUMBER()")).Error);
        }

        [Fact]
        public void NominalSizesAreNormalisedFromUnitsAndFractions()
        {
            Assert.Equal("0.75", SpecMigration_Helper.ConvertNominaDiameter("3/4"));
            Assert.Equal("1.5", SpecMigration_Helper.ConvertNominaDiameter("1+1/2"));
            Assert.Equal("25 ", SpecMigration_Helper.ConvertNominaDiameter("25 mm"));
            Assert.Equal("50", SpecMigration_Helper.ConvertNominaDiameter("DN50"));
            Assert.Equal("2", SpecMigration_Helper.ConvertNominaDiameter("2+"));
            Assert.Equal(string.Empty, SpecMigration_Helper.ConvertNominaDiameter("x/4"));
        }

        [Fact]
        public void AFilesOutcomeFollowsItsPartCounts()
        {
            FileMigrationStatus status = new FileMigrationStatus { TotalPartCount = 10, ErrorPartCount = 3 };
            Assert.False(status.IsSuccess);
            Assert.Equal(70.0, status.PercentageConverted, 6);
            status.ErrorPartCount = 0;
            Assert.True(status.IsSuccess);
            Assert.Equal(100.0, status.PercentageConverted);
            status.ErrorPartCount = 10;
            Assert.Null(status.IsSuccess);
            Assert.Equal(0.0, status.PercentageConverted);
            Assert.Null(new FileMigrationStatus().IsSuccess);
        }

        [Fact]
        public void ClassMappingsEditedInTheMappingEditorAreSavedAndReadBack()
        {
            string file = Path.Combine(m_dir, "CSVToP3dClassMapping.xml");
            File.WriteAllText(file, "<Mapping><ClassMap Name=\"ATP_BASE\"><Property Name=\"ItemCode\" External=\"CODE\" /></ClassMap>"
                + "<ClassMap Name=\"ELBOW\" NativeClassName=\"Elbow\"><Property Name=\"Material\" External=\"MAT\" /></ClassMap></Mapping>");
            PnP3dEXTToP3dClassMapping mapping = new PnP3dEXTToP3dClassMapping("ATP_BASE", file);
            ClassMappingDataContext context = new ClassMappingDataContext(mapping.BaseMap);
            Assert.False(context.IsClassNameUnique("elbow"));
            PnPClassMapWrapper tee = new PnPClassMapWrapper { Name = "TEE" };
            context.AddClassMap(tee);
            context.CopyDetailsOver("ELBOW", "TEE");
            tee.NativeClassName = "Tee";
            context.SelectedClassMap = tee;
            context.MoveUp();
            context.UpdateDataContext();
            mapping.WriteToXmlFile();

            PnP3dEXTToP3dClassMapping read = new PnP3dEXTToP3dClassMapping("ATP_BASE", file);
            Assert.Equal(new[] { "ATP_BASE", "TEE", "ELBOW" }, read.BaseMap.ClassMaps.ConvertAll(m => m.Name).ToArray());
            Assert.Equal("Tee", read.FindNativeClassName("tee"));
            Assert.Equal("MAT", read.FindPropertiesMappingByExternalClassName("TEE")["Material"].ExternalPropertyName);
            Assert.Equal("CODE", read.FindPropertiesMappingByExternalClassName("TEE")["ItemCode"].ExternalPropertyName);
            Assert.Equal(string.Empty, read.FindNativeClassName("CROSS"));
        }
    }
}
