/*
 * Runs the spec migration end to end, from a CSV folder and from a converter's log, and checks the
 * parts it rests on: expression functions evaluated per CSV row, nominal-size normalisation,
 * per-file success percentages, and the class-mapping editor's save and reload. Each test gets a
 * fresh temporary folder that holds the mapping files, the source tables and the output, and the
 * folder is deleted afterwards. The migration takes its inputs from static fields, which each test
 * sets before the call. Tests in the same xUnit collection do not run in parallel, so they cannot
 * overwrite each other's statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects.Expression;
using Autodesk.ZenlaTro.PnP3dContentMigration;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    // SpecMigration runs here compiled against the window fakes (WindowFakes/); the other tests run the logic its CSV path
    // rests on, as SetScript uses it.
    [Collection("window fakes")]
    public class SpecMigrationTests : IDisposable
    {
        /// <summary>
        /// The folder has a GUID name. xUnit builds a new instance for each test, so no two tests
        /// share files.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public SpecMigrationTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            // The recursive delete removes everything written during the test, including the
            // output specs and logs.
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
                    // Parsing waits for the first row because the evaluator context is built on
                    // the reader. A table with no data rows returns an empty list and never
                    // parses, so even an unknown function raises nothing.
                    if (exp == null)
                    {
                        PnPQryParser parser = new PnPQryParser();
                        parser.SetProduction(new PropertyEvaluator(new PropertyEvaluatorContext(reader)));
                        exp = parser.ParseExpression(expression);
                        Type t = null;
                        // The expression is prepared once, before the first call to executeSExpr.
                        exp.prepareSExpr(ref t, null);
                    }
                    // Invariant culture keeps 1.5 from printing as 1,5 under a comma-decimal
                    // culture; the string assertions depend on this.
                    values.Add(Convert.ToString(exp.executeSExpr(reader), System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            finally
            {
                // The reader is closed in finally, so a parse error on the first row, which the
                // refusal test expects, still releases the file.
                reader.Close();
            }
            return values;
        }

        // The mapping files of the import type (CSV, CW) and a source folder of CSV tables.
        private string WriteMappingsAndSource(string prefix, string name)
        {
            // ATP_BASE gives every class DESC as PartSizeLongDesc. ELBOW maps to the native Elbow
            // class, with a literal port count of 2 and MAT as Material. S1 and S2 take ND as the
            // nominal diameter and the quoted literal "in" as the unit. PUMP has no class map.
            File.WriteAllText(Path.Combine(m_dir, prefix + "ToP3dClassMapping.xml"), "<Mapping>"
                + "<ClassMap Name=\"ATP_BASE\"><Property Name=\"PartSizeLongDesc\" External=\"DESC\" /></ClassMap>"
                + "<ClassMap Name=\"ELBOW\" NativeClassName=\"Elbow\"><Property Name=\"ConnectionPortCount\" External=\"2\" Sync=\"true\" />"
                + "<Property Name=\"Material\" External=\"MAT\" /></ClassMap>"
                + "<ClassMap Name=\"S1\"><Property Name=\"NominalDiameter\" External=\"ND\" /><Property Name=\"NominalUnit\" External='\"in\"' /></ClassMap>"
                + "<ClassMap Name=\"S2\"><Property Name=\"NominalDiameter\" External=\"ND\" /><Property Name=\"NominalUnit\" External='\"in\"' /></ClassMap></Mapping>");
            // Elbows are matched on TYPE, and only TYPE=LR selects script CPEL. Its L is LEN ×
            // 1.5, so LEN 2 gives L=3 and LEN 4 gives L=6.
            File.WriteAllText(Path.Combine(m_dir, prefix + "toP3DGeometryMapping.xml"),
                "<Mapping><Class Name=\"ELBOW\" Match=\"TYPE\"><Script Values=\"LR\" Name=\"CPEL\"><Param Name=\"L\" Value=\"LEN * 1.5\" /></Script></Class></Mapping>");
            // Turns the value CS of Material into Carbon Steel.
            File.WriteAllText(Path.Combine(m_dir, prefix + "ToP3dUtilityMapping.xml"),
                "<Mapping><ClassMap Name=\"Material\"><Property Name=\"CS\" External=\"Carbon Steel\" /></ClassMap></Mapping>");
            // Error-log rows carry CLASS_NAME_DEF and DESC. The part family ID is built from
            // CLASS_NAME_DEF then TYPE (ELBOW and LR give ELBOWLR), and the size ID from DESC.
            File.WriteAllText(Path.Combine(m_dir, prefix + "ToP3dMiscMapping.xml"), "<Mapping RunningTextProperty=\"DESC\">"
                + "<ErrorLogPropertyNames><Item>CLASS_NAME_DEF</Item><Item>DESC</Item></ErrorLogPropertyNames>"
                + "<PartFamilyIdList><Item>CLASS_NAME_DEF</Item><Item>TYPE</Item></PartFamilyIdList><PartSizeIdList><Item>DESC</Item></PartSizeIdList></Mapping>");
            string source = Path.Combine(m_dir, name);
            Directory.CreateDirectory(Path.Combine(source, "DataTables"));
            // The table has four rows: two LR elbows that convert, a PUMP with no class mapping,
            // and an elbow with TYPE XX that no geometry script matches. Half the rows fail.
            File.WriteAllText(Path.Combine(source, "DataTables", "Elbows.csv"), "CLASS_NAME_DEF,DESC,ND,TYPE,LEN,MAT\n"
                + "ELBOW,Elbow 2in,2,LR,2,CS\nELBOW,Elbow 4in,4,LR,4,CS\nPUMP,Pump,2,,,CS\nELBOW,Elbow odd,3,XX,3,CS\n");
            return source;
        }

        [Fact]
        public void ACsvFolderMigratesToASpecWithItsMappedPartsAndLogsTheRowsThatFailed()
        {
            string source = WriteMappingsAndSource("CSV", "MySpec");
            string output = Path.Combine(m_dir, "Out");
            Directory.CreateDirectory(output);
            // These statics outlive the test, which is why Folders is cleared before the source is
            // added.
            PnP3dEXTToP3dHelperMapping.MappingFolder = m_dir;
            SpecMigration_ConversionDialog.Folders.Clear();
            SpecMigration_ConversionDialog.Folders.Add(source);
            SpecMigration_ConversionDialog.Output = output;
            SpecMigration_ConversionDialog.Spec = true;
            TaskDialog_Enhanced.Pick = -1;

            SpecMigration.MigrateContentFromCSV();

            // The output spec takes its name from the source folder.
            PipePartSpecification spec = PipePartSpecification.OpenSpecification(Path.Combine(output, "MySpec.pspc"));
            List<Part> parts = new List<Part>();
            using (PartQueryResults results = spec.SelectParts("Elbow", string.Empty))
            {
                for (Part p = results.NextPart(); p != null; p = results.NextPart())
                    parts.Add(p);
            }
            // Parts come back in table order, and the PUMP and XX rows left none.
            Assert.Equal(new[] { "Elbow 2in", "Elbow 4in" }, parts.ConvertAll(p => p["PartSizeLongDesc"].ToString()).ToArray());
            Assert.Equal(new[] { "L=3", "L=6" }, parts.ConvertAll(p => p["ContentGeometryParamDefinition"].ToString()).ToArray());
            Assert.All(parts, p => Assert.Equal("Carbon Steel", p["Material"]));
            // Both elbows share one family, the hash of CLASS_NAME_DEF followed by TYPE.
            Assert.All(parts, p => Assert.Equal(Encryption.ComputeHashGuid("ELBOWLR").ToString(), p.PartFamilyID));
            Assert.Equal(2, parts[1].Ports.Count);
            // The second row's ND of 4 becomes the port diameter.
            Assert.Equal(4.0, parts[1].Ports[1].NominalDiameter.Value);
            Assert.Equal("in", parts[1].NominalDiameter.Units);
            spec.Close();

            // The per-spec log is read tab-separated, with a header naming the error-log columns;
            // the message is read from column 3.
            CsvReader errors = new CsvReader(Path.Combine(output, "MySpec-log.txt"), true);
            errors.Open();
            List<string> failed = new List<string>();
            while (errors.Next())
                failed.Add(errors["DESC"] + ": " + errors[3]);
            errors.Close();
            Assert.Equal(new[] { "Pump: The class PUMP has no class mapping.", "Elbow odd: No geometry script matches TYPE=XX" }, failed.ToArray());
            CsvReader overall = new CsvReader(Path.Combine(output, "MIGRATION-LOG.txt"), true);
            overall.Open();
            Assert.True(overall.Next());
            // Two of four rows converted gives 50% and the partial status; column 2 is not
            // compared.
            Assert.Equal(new[] { "MySpec", "Partly converted", "50%" }, new[] { overall[0], overall[1], overall[3] });
            overall.Close();
        }

        [Fact]
        public void TheConvertersLogIsReadAndEachConvertedFileImported()
        {
            string source = WriteMappingsAndSource("CW", "Plant");
            string output = Path.Combine(m_dir, "Out");
            Directory.CreateDirectory(output);
            // The converter, another program, stands here as a script that writes its log: the first file converted to
            // the CSV folder beside it, the second one failed.
            string converter = Path.Combine(m_dir, "PnP3dCWtoCSVConverter.exe");
            // The script writes a tab-separated Migration_Log.txt under $TMPDIR/SpecMigration. Its
            // first argument is marked OK, with its folder named by dropping .txt, so Plant.txt
            // points at the Plant folder built above. Its second argument is marked ERROR with a
            // message.
            File.WriteAllText(converter, "#!/bin/sh\ndir=\"${TMPDIR:-/tmp}/SpecMigration\"\nmkdir -p \"$dir\"\n"
                + "printf 'FileName\\tFileType\\tFolderName\\tStatus\\n%s\\tTrue\\t%s\\tOK\\n%s\\tERROR\\t\\tThe file cannot be read\\n' \"$1\" \"${1%.txt}\" \"$2\" > \"$dir/Migration_Log.txt\"\n");
            // The script only runs as a program once it has the execute bit, so this test needs a
            // Unix-like system.
            System.Diagnostics.Process.Start("chmod", "+x " + converter).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting the temp folder first on PATH lets the converter be found by name.
            Environment.SetEnvironmentVariable("PATH", m_dir + Path.PathSeparator + path);
            PnP3dEXTToP3dHelperMapping.MappingFolder = m_dir;
            SpecMigration_ConversionDialog.Folders.Clear();
            SpecMigration_ConversionDialog.Folders.Add(source + ".txt");
            SpecMigration_ConversionDialog.Folders.Add(Path.Combine(m_dir, "Broken.txt"));
            SpecMigration_ConversionDialog.Output = output;
            TaskDialog_Enhanced.Pick = -1;
            try
            {
                SpecMigration.MigrateContent(SpecMigration_ConversionDialog_UseCase.eImportFromTxt);
            }
            finally
            {
                // PATH is restored in finally so a failing migration does not leave it changed for
                // later tests.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            PipePartSpecification spec = PipePartSpecification.OpenSpecification(Path.Combine(output, "Plant.pspc"));
            using (PartQueryResults results = spec.SelectParts("Elbow", string.Empty))
                Assert.Equal(2, results.Count);
            spec.Close();
            CsvReader overall = new CsvReader(Path.Combine(output, "MIGRATION-LOG.txt"), true);
            overall.Open();
            List<string> rows = new List<string>();
            while (overall.Next())
                rows.Add(overall[0] + "|" + overall[1] + "|" + overall[2]);
            overall.Close();
            // Plant has the same failing rows as MySpec, so it is partial with no message.
            // Broken.txt carries the converter's message in the third column.
            Assert.Equal(new[] { "Plant.txt|Partly converted|", "Broken.txt|Failed|The file cannot be read" }, rows.ToArray());
        }

        [Fact]
        public void CsvRowsGiveTheirGeometryParametersThroughTheMigrationFunctions()
        {
            // Row 1 has an empty LEN and row 2 has both lengths. Row 3's quoted first field keeps
            // its comma, so KIND still reads LR.
            string table = "CLASS_NAME_DEF,LEN,ALT_LEN,KIND\nELBOW,,40,LR\nELBOW,25,40,SR\n\"ELBOW, 45\",0,0,LR\n";
            // Row 1 falls back to ALT_LEN: 40 × 2 = 80. Row 2 uses LEN: 25 × 2 = 50. Row 3 gives 0
            // either way.
            Assert.Equal(new[] { "80", "50", "0" }, Evaluate(table, false, "NOTNILLNUMBER(LEN, ALT_LEN) * 2"));
            // IFNILLNUMBER(a, b, c) gives b when a is empty and c otherwise: 40, then 25, then 0.
            Assert.Equal(new[] { "40", "25", "0" }, Evaluate(table, false, "IFNILLNUMBER(LEN, ALT_LEN, LEN)"));
            Assert.Equal(new[] { "1.5", "1", "1.5" }, Evaluate(table, false, "IFEQUALSTHENELSE(KIND, 'LR', 1.5, 1)"));
            // In a tab-separated table, a bracketed name reads the same column: 25 / 2 = 12.5.
            Assert.Equal(new[] { "12.5" }, Evaluate("CLASS_NAME_DEF\tLEN\nTEE\t25\n", true, "[LEN] / 2"));
        }

        [Fact]
        public void UnknownFunctionsAndWrongArgumentCountsAreRefused()
        {
            string table = "CLASS_NAME_DEF,LEN\nELBOW,1\n";
            // Errors appear only at parse time on the first row, so each case needs the one data
            // row.
            Assert.Equal(EQryError.eUnknownFunctionName, Assert.Throws<PnPExpressionException>(() => Evaluate(table, false, "MAXNUMBER(LEN, 2)")).Error);
            Assert.Equal(EQryError.eWrongNumberOfArgs, Assert.Throws<PnPExpressionException>(() => Evaluate(table, false, "IFNILLNUMBER(LEN, 2)")).Error);
            Assert.Equal(EQryError.eWrongNumberOfArgs, Assert.Throws<PnPExpressionException>(() => Evaluate(table, false, "NOTNILLNUMBER()")).Error);
        }

        [Fact]
        public void NominalSizesAreNormalisedFromUnitsAndFractions()
        {
            // A fraction becomes a decimal, and a whole part joins its fraction with +, so 1 + 1/2
            // = 1.5.
            Assert.Equal("0.75", SpecMigration_Helper.ConvertNominaDiameter("3/4"));
            Assert.Equal("1.5", SpecMigration_Helper.ConvertNominaDiameter("1+1/2"));
            // The unit letters go but the space before them stays, hence the trailing space.
            Assert.Equal("25 ", SpecMigration_Helper.ConvertNominaDiameter("25 mm"));
            Assert.Equal("50", SpecMigration_Helper.ConvertNominaDiameter("DN50"));
            // A + with nothing after it keeps only the whole part, and a non-numeric numerator
            // gives an empty string.
            Assert.Equal("2", SpecMigration_Helper.ConvertNominaDiameter("2+"));
            Assert.Equal(string.Empty, SpecMigration_Helper.ConvertNominaDiameter("x/4"));
        }

        [Fact]
        public void AFilesOutcomeFollowsItsPartCounts()
        {
            // IsSuccess has three values: false for a partial file, true when nothing failed, and
            // null when every part failed or there were none. Here the result is (10 − 3) / 10 ×
            // 100 = 70.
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
            // ATP_BASE names the base map whose properties every class also gets.
            PnP3dEXTToP3dClassMapping mapping = new PnP3dEXTToP3dClassMapping("ATP_BASE", file);
            ClassMappingDataContext context = new ClassMappingDataContext(mapping.BaseMap);
            // The uniqueness check ignores case, so elbow clashes with ELBOW.
            Assert.False(context.IsClassNameUnique("elbow"));
            PnPClassMapWrapper tee = new PnPClassMapWrapper { Name = "TEE" };
            context.AddClassMap(tee);
            // TEE gets ELBOW's Material mapping. ItemCode reads back later through ATP_BASE, since
            // ELBOW never had it.
            context.CopyDetailsOver("ELBOW", "TEE");
            tee.NativeClassName = "Tee";
            context.SelectedClassMap = tee;
            // Moving the selected TEE up puts it before ELBOW, as the read-back order shows.
            context.MoveUp();
            // UpdateDataContext comes before WriteToXmlFile, and the read-back shows the edits
            // reached the file.
            context.UpdateDataContext();
            mapping.WriteToXmlFile();

            PnP3dEXTToP3dClassMapping read = new PnP3dEXTToP3dClassMapping("ATP_BASE", file);
            Assert.Equal(new[] { "ATP_BASE", "TEE", "ELBOW" }, read.BaseMap.ClassMaps.ConvertAll(m => m.Name).ToArray());
            // Native class lookup ignores case, and an unknown class gives an empty string rather
            // than null.
            Assert.Equal("Tee", read.FindNativeClassName("tee"));
            Assert.Equal("MAT", read.FindPropertiesMappingByExternalClassName("TEE")["Material"].ExternalPropertyName);
            Assert.Equal("CODE", read.FindPropertiesMappingByExternalClassName("TEE")["ItemCode"].ExternalPropertyName);
            Assert.Equal(string.Empty, read.FindNativeClassName("CROSS"));
        }
    }
}
