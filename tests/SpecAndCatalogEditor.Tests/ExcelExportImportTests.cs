/*
 * Tests round trips between catalogs or spec sheets and Excel workbooks, reading the written
 * workbooks back with ClosedXML. The constructor builds a temporary folder and a catalog holding
 * one elbow family of a 2-inch and a 4-inch size, and records their PartIds in insertion order.
 * FamilySource builds the family's sheet layout and data table the way the exporter does.
 * ExportCatalog writes them after a catalog flag sheet. The import tests then edit a written
 * workbook and compare it against the catalog through the full-record and size-record targets and
 * the resolve-changes form. They check that the one changed cell is found and, in one test,
 * written back to the repository.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using ClosedXML.Excel;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    /// <summary>
    /// Shares the "X display" xUnit collection, so it never runs in parallel with the other tests
    /// that create forms.
    /// </summary>
    [Collection("X display")]
    public class ExcelExportImportTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly CatalogFileObject m_catalog;
        private readonly string m_family = Guid.NewGuid().ToString();
        /// <summary>
        /// PartIds of the two sizes, in the order added: index 0 is the 2-inch size, index 1 the
        /// 4-inch size.
        /// </summary>
        private readonly List<int> m_ids = new List<int>();

        public ExcelExportImportTests()
        {
            Directory.CreateDirectory(m_dir);
            m_catalog = new CatalogFileObject(Path.Combine(m_dir, "Test.pcat"));
            foreach (double nd in new[] { 2.0, 4.0 })
            {
                Part p = m_catalog.PipePartCatalog.NewPart("Elbow");
                p[HelperUtils.PartFamilyId] = m_family;
                p[HelperUtils.ShortDescription] = "Elbow 90";
                // The size is written as text, e.g. 2.0 gives "2", which is what the Sizes column
                // shows on export.
                p[HelperUtils.Size] = nd.ToString();
                p[HelperUtils.Material] = "CS";
                p[HelperUtils.ContentDomain] = "P3D";
                p[HelperUtils.ContentGeometryTemplate] = "CPEL";
                // The geometry parameter depends on the size: 2 gives "L=3" and 4 gives "L=6".
                p[HelperUtils.ContentGeometryParamDefinition] = "L=" + (nd * 1.5);
                for (int j = 1; j <= 2; j++)
                {
                    Port port = p.NewPort("S" + j);
                    port[HelperUtils.NominalDiameter] = nd;
                    port[HelperUtils.NominalUnit] = NominalDiameter.Imperial;
                    p.Ports.Add(port);
                }
                m_catalog.PipePartCatalog.AddPart(p);
                // The PartId is read only after AddPart, once the part is in the catalog.
                m_ids.Add(p.PartId);
            }
        }

        public void Dispose()
        {
            // Removes the whole folder recursively, catalog and every exported workbook with it.
            Directory.Delete(m_dir, true);
        }

        // The family's sheet as ExportToXlsFile builds it: its layout, then its sizes under a display-name row.
        private G2ExportSource FamilySource(out SheetDescriptionData sheet, out DataTable dt)
        {
            PartsRepository rp = m_catalog.PartsRepository;
            // The first size returned for the family is used to build the sheet layout.
            PartQueryResults results = rp.SelectPartsByFamilyGuid("Elbow", m_family);
            Part part = results.NextPart();
            sheet = G2FormatExcelExporter.GetSheetDescription(rp, m_dir, "Elbow", part, m_family);
            // The results and the current part are passed by ref, as the exporter's data fetch
            // takes them; the table's first row is the display-name row.
            dt = G2FormatExcelExporter.FechPartFamilyData("ELBOW 90", rp.GetPartPropertyNames("Elbow", false, false), sheet, ref results, ref part);
            var headings = new StringCollection();
            headings.AddRange(sheet.ColumnDescriptions.Keys.ToArray());
            // The headings are the sheet's column description keys, so the data table and headings
            // follow the same layout.
            return new G2ExportSource("ELBOW 90", headings, dt, false) { ColumnDscs = sheet.ColumnDescriptions };
        }

        private string ExportCatalog()
        {
            SheetDescriptionData sheet;
            DataTable dt;
            G2ExportSource source = FamilySource(out sheet, out dt);
            string xlsx = Path.Combine(m_dir, "catalog.xlsx");
            var names = new StringCollection { PnP3dExportManager.CatalogDataFlag, "ELBOW 90" };
            var flag = new DataTable();
            flag.Columns.Add("Dummy");
            // The flag sheet goes first with a single dummy column, followed by the family sheet;
            // the names collection lists the sheets in the same order.
            var sources = new ArrayList { new G2ExportSource(PnP3dExportManager.CatalogDataFlag, new StringCollection { "Dummy" }, flag, true), source };
            new PnP3dExportManager(null, new PnPExcelMultiSheetExportTarget(xlsx, names), sources)
                .Export(true, new Dictionary<string, ISheetDescription> { { "ELBOW 90", sheet } });
            return xlsx;
        }

        /// <summary>
        /// Maps each heading used in row 1 to the text of the given row in that heading's column;
        /// headings with no cell in row 1 are left out.
        /// </summary>
        private static Dictionary<string, string> Row(IXLWorksheet ws, int row)
        {
            var values = new Dictionary<string, string>();
            foreach (IXLCell cell in ws.Row(1).CellsUsed())
                values[cell.GetString()] = ws.Cell(row, cell.Address.ColumnNumber).GetString();
            return values;
        }

        [Fact]
        public void CatalogFamilyExportsToASheetWithDisplayRowSizesGeometryAndSharedPortColumns()
        {
            using (var wb = new XLWorkbook(ExportCatalog()))
            {
                Assert.Equal(new[] { PnP3dExportManager.CatalogDataFlag, "ELBOW 90" }, wb.Worksheets.Select(w => w.Name));
                IXLWorksheet ws = wb.Worksheet("ELBOW 90");
                // Row 2 holds display names, row 3 the 2-inch size and row 4 the 4-inch size.
                Dictionary<string, string> display = Row(ws, 2), small = Row(ws, 3), large = Row(ws, 4);
                Assert.Equal(HelperUtils.SizesDisp, display[HelperUtils.Sizes]);
                Assert.Equal(m_ids[0].ToString(), small[PnPDatabase.PnPID]);
                Assert.Equal("4", large[HelperUtils.Sizes]);
                // The parameter string "L=6" is split into its own "L" column holding 6.
                Assert.Equal("6", large["L"]);
                // The parameter definition cell keeps only the parameter name, "L".
                Assert.Equal("L", small[HelperUtils.ContentGeometryParamDefinition]);
                // Both ports have the same values, so they are written once under "_S-ALL"
                // columns, and no per-port "_S1" column appears.
                Assert.Equal("ALL", small[HelperUtils.PortName + "_S-ALL"]);
                Assert.Equal("in", small[HelperUtils.NominalUnit + "_S-ALL"]);
                Assert.Equal("2", small[HelperUtils.NominalDiameter + "_S-ALL"]);
                Assert.False(small.ContainsKey(HelperUtils.NominalDiameter + "_S1"));
                int pnpid = ws.Row(1).CellsUsed().First(c => c.GetString() == PnPDatabase.PnPID).Address.ColumnNumber;
                // The PnPID column is written but hidden.
                Assert.True(ws.Column(pnpid).IsHidden);
            }
        }

        // The catalog editor's export of the listed rows (CatalogEditor.GetCatalogDataExportElement) from the list as it opens,
        // a row per family (CatalogPartsList.GetAllRows): a family row stands for all of its sizes.
        [Fact]
        public void ExportFromTheFamilyViewWritesEverySizeOfTheFamily()
        {
            StringCollection props = new StringCollection(), names = new StringCollection(), portNames = new StringCollection(), portProps = new StringCollection();
            // No filters and grouped columns give the list as it first opens, one row per family.
            Helper.GetGroupCatalogPartsListProperties(new Dictionary<FilterType, string>(), ref props, ref names, ref portNames, ref portProps, m_catalog);
            var classCollection = new Dictionary<string, StringCollection>();
            var partCount = new Dictionary<string, PnPRowIdArray>();
            // Every row's family is recorded under its class. Only rows without a Quantity,
            // meaning single sizes, also add their row id to partCount. Grouped family rows add
            // nothing there.
            foreach (CatalogPartRow row in CatalogHelper.FetchRowArray(m_catalog.PartsRepository, m_catalog.FileName, HelperUtils.EngineeringItems, HelperUtils.PnPClassName,
                string.Empty, string.Empty, props, names, portProps, portNames).CatalogPartRows)
            {
                string pf = row.PropertyValueAsString(HelperUtils.PartFamilyId);
                if (!classCollection.ContainsKey(row.ClassName()))
                    classCollection.Add(row.ClassName(), new StringCollection());
                classCollection[row.ClassName()].Add(pf);
                if (!row.Contains(HelperUtils.Quantity))
                {
                    if (!partCount.ContainsKey(pf))
                        partCount.Add(pf, new PnPRowIdArray());
                    partCount[pf].AddLast(row.RowId());
                }
            }
            string xlsx = Path.Combine(m_dir, "listed.xlsx");
            G2FormatExcelExporter.ExportToXlsFile(m_catalog.PipePartCatalog, xlsx, false, false, classCollection, partCount);

            using (var wb = new XLWorkbook(xlsx))
            {
                IXLWorksheet ws = wb.Worksheet("ELBOW 90");
                // Although the list showed one family row, both sizes are written, in PartId
                // order, to rows 3 and 4, and row 5 stays empty.
                Assert.Equal(m_ids.Select(id => id.ToString()), new[] { 3, 4 }.Select(r => Row(ws, r)[PnPDatabase.PnPID]));
                Assert.True(ws.Row(5).IsEmpty());
            }
        }

        [Fact]
        public void SpecSheetRowsExportAsPaddedSeparatorsGroupLinesAndSizeRanges()
        {
            // The last row is a ComplimentSize row, which is expected to produce no line (row 7
            // empty).
            var rows = new ArrayList
            {
                new SpecSheetEditorRow { SpecialRow = SpecialRowType.StartSeparator, ClassName = "Pipe" },
                new SpecSheetEditorRow { SpecialRow = SpecialRowType.GroupHeadings, SpecName = "CS150", SpecDetails = "Carbon steel\nClass 150" },
                new SpecSheetEditorRow { SpecialRow = SpecialRowType.ColumnNames },
                new SpecSheetEditorRow { SpecialRow = SpecialRowType.Normal, MinSize = "1\"", To = "-", MaxSize = "4\"", LongDesc = "Pipe, CS" },
                new SpecSheetEditorRow { SpecialRow = SpecialRowType.ComplimentSize, LongDesc = "left out" },
            };
            var source = new PnP3dSpecSheetExportSource(rows);
            Assert.True(source.IsValidExportSource());
            string xlsx = Path.Combine(m_dir, "spec.xlsx");
            new PnPExportManager(null, new PnPExcelMultiSheetExportTarget(xlsx, new StringCollection { source.SheetName }), new ArrayList { source }).Export(true, null);

            using (var wb = new XLWorkbook(xlsx))
            {
                IXLWorksheet ws = wb.Worksheet(source.SheetName);
                Assert.Equal(new[] { "Min Size", "To", "Max Size", "Long Description" }, ws.Row(1).CellsUsed().Select(c => c.GetString()));
                // A start separator pads its class name with dashes: 50 before " Pipe " and 45
                // after.
                Assert.Equal(new string('-', 50) + " Pipe " + new string('-', 45), ws.Cell(2, 1).GetString());
                // The group heading puts the spec name on one row and each line of its details on
                // the next rows, here rows 3 to 5.
                Assert.Equal(new[] { "CS150", "Carbon steel", "Class 150" }, new[] { 3, 4, 5 }.Select(r => ws.Cell(r, 1).GetString()));
                Assert.Equal(new[] { "1\"", "-", "4\"", "Pipe, CS" }, ws.Row(6).Cells(1, 4).Select(c => c.GetString()));
                Assert.True(ws.Row(7).IsEmpty());
            }
        }

        [Fact]
        public void ChangedWorkbookCellsAreFoundBySizeAndFullRecordTargetsAndTakenIntoTheCatalog()
        {
            // The 4-inch size (row 4, m_ids[1]) gets its material changed from "CS" to "SS" in the
            // saved workbook.
            string xlsx = ExportCatalog();
            using (var wb = new XLWorkbook(xlsx))
            {
                IXLWorksheet ws = wb.Worksheet("ELBOW 90");
                int material = ws.Row(1).CellsUsed().First(c => c.GetString() == HelperUtils.Material).Address.ColumnNumber;
                ws.Cell(4, material).SetValue("SS");
                wb.Save();
            }

            // As the resolve-changes form compares a family: the repository's rows, less the display-name row.
            SheetDescriptionData sheet;
            DataTable dt;
            FamilySource(out sheet, out dt);
            // The display-name row is dropped so the table holds only size rows to match the sheet
            // against.
            dt.Rows.RemoveAt(0);
            // Differences are keyed by PnPID on both sides, and each one is stored under the row
            // id and column name of the changed cell.
            PnPDifferances full = new PnPImportManager(PnPDatabase.PnPID, PnPDatabase.PnPID,
                new PnP3dCatalogFullRecordsImportTarget(dt), new PnPExcelSheetImportSource(xlsx, "ELBOW 90", null), null).FindDifferances();
            var key = new MapCellKey { id = m_ids[1], colName = HelperUtils.Material };
            // Exactly one difference is found, the changed material.
            Assert.Equal("SS", Assert.Single(full.HashTable.Values.Cast<object>()));
            Assert.Equal("SS", full.HashTable[key]);

            // The size-record target compares only the listed columns of the elbow table, and it
            // finds the same single key.
            var names = new StringCollection { PnPDatabase.PnPID, HelperUtils.Material, HelperUtils.ShortDescription };
            var view = new PnPDataView(m_catalog.PartsRepository.GetPartTable("Elbow"), names, null);
            PnPDifferances sizes = new PnPImportManager(PnPDatabase.PnPID, PnPDatabase.PnPID,
                new PnP3dCatalogSizeRecordsImportTarget(names, view), new PnPExcelSheetImportSource(xlsx, "ELBOW 90", null), null).FindDifferances();
            Assert.Equal(new object[] { key }, sizes.HashTable.Keys.Cast<object>());

            var grid = new PnP3dDataGridViewControl { Repository = m_catalog.PartsRepository };
            // Accepting the change in the grid writes it to the repository; the return value
            // counts the cells applied, here 1.
            grid.changeCells.Add(key, full.HashTable[key]);
            Assert.Equal(1, grid.AcceptChanges());
            // The size is read back from the repository by its PnPID to confirm the material was
            // stored.
            Part changed = m_catalog.PartsRepository.SelectParts("Elbow", PnPDatabase.PnPID + " = " + m_ids[1]).NextPart();
            Assert.Equal("SS", changed[HelperUtils.Material]);
        }

        // With a second sheet of a family deleted from the catalog since the export, the form skips that sheet.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ResolveChangesFormOffersTheChangedWorkbookCellsForAcceptance(bool sheetOfADeletedFamily)
        {
            string xlsx = ExportCatalog();
            using (var wb = new XLWorkbook(xlsx))
            {
                IXLWorksheet ws = wb.Worksheet("ELBOW 90");
                int material = ws.Row(1).CellsUsed().First(c => c.GetString() == HelperUtils.Material).Address.ColumnNumber;
                ws.Cell(4, material).SetValue("SS");
                if (sheetOfADeletedFamily)
                {
                    // The copied sheet's first size row (row 3) gets a fresh family id that no
                    // family in the catalog has.
                    IXLWorksheet gone = ws.CopyTo("ELBOW 45");
                    int family = gone.Row(1).CellsUsed().First(c => c.GetString() == HelperUtils.PartFamilyId).Address.ColumnNumber;
                    gone.Cell(3, family).SetValue(Guid.NewGuid().ToString());
                }
                wb.Save();
            }
            CatalogFileObject catalog = m_catalog;
            ProgressDialog progress = new ProgressDialog();
            using (var form = new ResolveExcelImportChanges(ref catalog, ref progress, xlsx))
            {
                Assert.True(form.Prepare());
                // The form keeps its grid in a private field, so it is read by reflection.
                var grid = (PnP3dDataGridViewControl)typeof(ResolveExcelImportChanges)
                    .GetField("m_PnP3dDataGridViewControl", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
                Assert.Equal("SS", grid.changeCells[new MapCellKey { id = m_ids[1], colName = HelperUtils.Material }]);
                // Only the one change is offered, so the copied sheet of the unknown family added
                // nothing.
                Assert.Equal(1, grid.changeCells.Count);
            }
        }

        // A column name repeated in another case: the columns after it are still read from their own column.
        [Fact]
        public void FullRecordTargetReadsColumnsAfterARepeatedNameFromTheirOwnColumn()
        {
            var dt = new DataTable();
            dt.Columns.Add(PnPDatabase.PnPID);
            dt.Columns.Add(HelperUtils.Material);
            // The upper-case copy of the material column sits between Material and
            // ShortDescription. The reads at ShortDescription check that this repeated name does
            // not shift the later column.
            dt.Columns.Add(HelperUtils.Material.ToUpperInvariant());
            dt.Columns.Add(HelperUtils.ShortDescription);
            dt.Rows.Add("12", "CS", "cs", "Elbow 90");
            var target = new PnP3dCatalogFullRecordsImportTarget(dt);
            // Reading with an explicit row index works before Next is called.
            Assert.Equal("Elbow 90", target[HelperUtils.ShortDescription, 0]);
            // After Next the target's current row is row 0, so the reads without an index return
            // that row's values.
            Assert.True(target.Next());
            Assert.Equal("Elbow 90", target[HelperUtils.ShortDescription]);
            Assert.Equal("CS", target[HelperUtils.Material]);
        }

        [Fact]
        public void RowsWithoutAnIntegerKeyPreviewsAndEmptySpecSheetsGiveNothingToImportOrExport()
        {
            var dt = new DataTable();
            dt.Columns.Add(PnPDatabase.PnPID);
            dt.Columns.Add(HelperUtils.Preview);
            dt.Rows.Add("x12", "a.png");
            dt.Rows.Add("12", "b.png");
            var target = new PnP3dCatalogFullRecordsImportTarget(dt);
            // "x12" is not an integer, so the key for that row comes back with an empty column
            // name.
            Assert.Equal(string.Empty, target.MakeDiffKey(PnPDatabase.PnPID, HelperUtils.Material, 0).colName);
            // For the Preview column the key comes back with a null column name, even on a row
            // with an integer key.
            Assert.Null(target.MakeDiffKey(PnPDatabase.PnPID, HelperUtils.Preview, 1).colName);
            // An integer key parses to the row id, here 12.
            Assert.Equal(12, target.MakeDiffKey(PnPDatabase.PnPID, HelperUtils.Material, 1).id);
            // A column the table does not have reads as an empty string.
            Assert.Equal(string.Empty, target["NoSuchColumn"]);
            // A spec sheet source with no rows is not a valid export source.
            Assert.False(new PnP3dSpecSheetExportSource(new ArrayList()).IsValidExportSource());
        }
    }
}
