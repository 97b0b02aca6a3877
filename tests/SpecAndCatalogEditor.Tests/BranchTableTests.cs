using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using ClosedXML.Excel;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    // The branch table helpers keep static caches, so these tests run one at a time with the window-fake tests.
    [Collection("X display")]
    public class BranchTableTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string m_file;
        private readonly SpecFileObject m_spec;
        private readonly string m_tee = Guid.NewGuid().ToString();

        // A spec with 2" and 4" pipes, a 4x4x2 reducing tee family and a 3x2 reducer.
        public BranchTableTests()
        {
            Directory.CreateDirectory(m_dir);
            m_file = Path.Combine(m_dir, "CS150.pspc");
            m_spec = new SpecFileObject(m_file);
            AddPart("Pipe", Guid.NewGuid().ToString(), 2, 2);
            AddPart("Pipe", Guid.NewGuid().ToString(), 4, 4);
            AddPart("Tee", m_tee, 4, 4, 2);
            AddPart("Reducer", Guid.NewGuid().ToString(), 3, 2);
            BranchTableHelper.ReleaseCachedSymbolFamily();
            BranchTableSetupHelper.ReleaseBranchTableSetupCache();
            BranchTableSetupHelper.SaveBranchSymbolRows(m_spec, new ArrayList
            {
                new BranchSymbolRow("Tee", new SpecPartItem(new SpecPartReference("Tee", "Tee, CS", m_tee)), false, "T", "Reducing tee", string.Empty),
                new BranchSymbolRow("Pipe", SpecPartItem.GetPreferredItem(), false, "P", "Stub-in", string.Empty),
            });
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private void AddPart(string cls, string family, params double[] nds)
        {
            Part p = m_spec.PipePartSpecification.NewPart(cls);
            p[HelperUtils.PartFamilyId] = family;
            for (int i = 0; i < nds.Length; i++)
            {
                Port port = p.NewPort("S" + (i + 1));
                port[HelperUtils.NominalDiameter] = nds[i];
                port["NominalUnit"] = "in";
                port[HelperUtils.EndType] = "BV";
                p.Ports.Add(port);
            }
            m_spec.PipePartSpecification.AddPart(p);
        }

        // The job: symbols set up for the spec, a cell (main 4", branch 2") given both symbols as the editor writes a cell,
        // accepted, and read back from the file on both axes' sizes.
        [Fact]
        public void SymbolsAndCellWrittenToTheSpecAreReadBack()
        {
            NominalDiameter[] sizes = m_spec.PartsRepository.GetPartTypeNominalSizes("Pipe");
            Assert.Equal(new[] { "2in", "4in" }, sizes.Select(s => HelperUtils.ValueToDisplayString(s, NominalDiameter.Imperial)));
            var item = new BranchTableItem(Helper.FromString("4in"), Helper.FromString("2in"));
            foreach (string way in MultiBranchDlgHelper.TryParseMultiBranches(" T, ,P "))
                item.Branches.Add(way);
            m_spec.PipePartSpecification.BranchTable.Branches[item.MainSize, item.BranchSize] = item;
            m_spec.PipePartSpecification.BranchTable.AcceptChanges();

            var opened = new SpecFileObject(m_file);
            ArrayList rows = BranchTableSetupHelper.LoadBranchSymbolRows(opened);
            Assert.Equal(new[] { "T", "P" }, BranchTableSetupHelper.LegendSymbols.Cast<string>());
            Assert.Equal(new[] { "Reducing tee", "Stub-in" }, BranchTableSetupHelper.LegendNames.Cast<string>());
            var tee = (BranchSymbolRow)rows[0];
            Assert.Equal(m_tee, tee.SpecPart.PartFamilyId);
            Assert.Equal(PartTypesKind.FirstPort, tee.KindPartTypes);
            BranchTableItem read = opened.PipePartSpecification.BranchTable.Branches[Helper.FromString("4in"), Helper.FromString("2in")];
            Assert.Equal(new[] { "T", "P" }, read.Branches.Cast<string>());
            Assert.False(opened.PipePartSpecification.BranchTable.Branches.Contains(Helper.FromString("2in"), Helper.FromString("2in")));
        }

        // A cell edit, written after an undo mark as the editor writes one, is undone and redone in the branch table the
        // editor reads again; saved as the window saves the spec, while the branch table editor shows (and accepts) another.
        [Fact]
        public void CellEditIsUndoneAndSavedWithItsSpecWhileAnotherIsShown()
        {
            m_spec.UndoRecorder.WriteStartMark("Adding Branches");
            var item = new BranchTableItem(Helper.FromString("4in"), Helper.FromString("2in"));
            item.Branches.Add("T");
            m_spec.PipePartSpecification.BranchTable.Branches[item.MainSize, item.BranchSize] = item;
            m_spec.UndoRecorder.Undo(1);
            Assert.False(m_spec.PipePartSpecification.BranchTable.Branches.Contains(item.MainSize, item.BranchSize));
            m_spec.UndoRecorder.Redo();
            Assert.True(m_spec.PipePartSpecification.BranchTable.Branches.Contains(item.MainSize, item.BranchSize));

            var shown = new SpecFileObject(Path.Combine(m_dir, "SS300.pspc"));
            m_spec.PipePartSpecification.AcceptChanges();
            shown.PipePartSpecification.BranchTable.AcceptChanges();
            BranchTableItem read = new SpecFileObject(m_file).PipePartSpecification.BranchTable.Branches[item.MainSize, item.BranchSize];
            Assert.Equal(new[] { "T" }, read.Branches.Cast<string>());
        }

        // Use As Branch on a spec part row: the symbol row it sends, added as the branch table editor adds new symbol rows
        // (BranchTableSaveSymbolRowEvent, which the window raises for it), is among the spec's branch symbols when saved.
        [Fact]
        public void UseAsBranchAddsTheRowsSymbolToTheSpec()
        {
            string reducer = m_spec.PipePartSpecification.SelectParts("Reducer", null).NextPart().PartFamilyID;
            var row = new SpecSheetEditorRow { SpecialRow = SpecialRowType.tPart, ClassName = "Reducer", PartFamilyId = reducer, LongDesc = "Reducer, CS" };
            var data = new BranchSymbolRowData(new ArrayList { Helper.GetBranchSymbolRowFromSpecSheetEditorRow(row, m_spec.PipePartSpecification) });
            BranchTableSetupHelper.SaveNewBranchSymbolRows(m_spec, data.BranchSymbolRows);

            m_spec.PipePartSpecification.AcceptChanges();
            BranchSymbol symbol = new SpecFileObject(m_file).PipePartSpecification.BranchTable.BranchSymbols["R"];
            Assert.Equal(reducer, symbol.BranchPartReferences.Single().PartReference.PartFamilyId);
        }

        // Availability: a symbol fits a cell when one of its parts has the main size at its first port and the branch
        // size at its last; a fit that needs a reducer on the branch end (here 2" to 3") says so (the editor shades such cells as unavailable),
        // and is no fit where reducers are not allowed;
        // a stub-in pipe fits any main size not smaller than itself; an unknown symbol never fits.
        [Fact]
        public void SymbolAvailabilityFollowsPortSizesReducersAndStubIns()
        {
            PipePartSpecification spec = m_spec.PipePartSpecification;
            bool reducer;
            Assert.True(BranchTableHelper.IsSymbolFitForBranchCell(spec, "T", "4in", "2in", true, out reducer));
            Assert.False(reducer);
            Assert.True(BranchTableHelper.IsSymbolFitForBranchCell(spec, "T", "4in", "3in", true, out reducer));
            Assert.True(reducer);
            Assert.False(BranchTableHelper.IsSymbolFitForBranchCell(spec, "T", "4in", "3in", false, out reducer));
            Assert.False(reducer);
            Assert.False(BranchTableHelper.IsSymbolFitForBranchCell(spec, "T", "2in", "2in", true, out reducer));
            Assert.True(BranchTableHelper.IsSymbolFitForBranchCell(spec, "P", "4in", "2in", true, out reducer));
            Assert.False(BranchTableHelper.IsSymbolFitForBranchCell(spec, "X", "4in", "2in", true, out reducer));
            Assert.False(BranchTableSetupHelper.RemoveBranchSymbols(m_spec, new StringCollection { "X" }));
        }

        // A symbol whose part family has no parts left is reported and taken out of the cells that list it (pipes are
        // never reported); a hidden editor, or none set, checks nothing.
        [Fact]
        public void SymbolsWithoutPartsAreDeletedFromTheirCells()
        {
            Part tee = m_spec.PipePartSpecification.SelectPartsByFamilyGuid("Tee", m_tee).NextPart();
            tee.Delete();
            var editor = new BranchTableEditor { CurrentSpecFile = m_spec, IsVisible = false };
            var cells = new ArrayList
            {
                new TextBox { Tag = new ControlTag("2in", "4in", 0, 1, "T,P") },
                new TextBox { Tag = new ControlTag("2in", "2in", 0, 0, "P") },
                new TextBox(),
            };
            var check = new CheckNeedToDeleteSymbol();
            check.Start(m_spec, cells, null);
            check.SetBranchTableEditor(editor);
            check.Start(m_spec, cells, null);
            Assert.Empty(editor.Events);

            editor.IsVisible = true;
            check.Start(m_spec, cells, null);
            SpecAndCatalog_EventArgs removed = Assert.Single(editor.Events);
            Assert.Equal(SnCEventType.BranchTableRemoveSymbolRowEvent, removed.EventType);
            Assert.Equal(new[] { "T" }, ((StringCollectionData)removed.Data).Data.Cast<string>());
            BranchTableCellEditedData edit = Assert.Single(editor.Edits);
            Assert.Equal(BranchTableCellEditedType.CheckSymbol, edit.Type);
            SpecifiedBranchCell cell = (SpecifiedBranchCell)Assert.Single((ArrayList)edit.Data);
            Assert.Equal(new object[] { 0, 1, "P" }, new object[] { cell.RowIndex, cell.ColIndex, cell.Text });
        }

        // The export source writes the drawn table (the symbols a cell holds, else its text) under the spec's name,
        // with the legend right of it; names and descriptions of different counts leave the legend out.
        [Fact]
        public void BranchTableExportSourceWritesTheTableAndLegendToASheet()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.Children.Add(new Border { Row = 0, Column = 1, Child = new TextBox { Text = "4in" } });
            grid.Children.Add(new Border { Row = 0, Column = 0, Child = new TextBox { Text = "" } });
            grid.Children.Add(new Border { Row = 1, Column = 0, Child = new TextBox { Text = "2in" } });
            grid.Children.Add(new Border { Row = 1, Column = 1, Child = new TextBox { Text = "T\nP", Tag = new ControlTag("2in", "4in", 0, 0, "T,P") } });
            var names = new StringCollection { "T", "P" };
            var source = new PnP3dBrachTableExportSource("CS150", grid, names, new StringCollection { "Reducing tee", "Stub-in" }, "Notes: none", "Legend");
            string xlsx = Path.Combine(m_dir, "branch.xlsx");
            new PnPExportManager(null, new PnPExcelMultiSheetExportTarget(xlsx, new StringCollection { source.SheetName }), new ArrayList { source }).Export(true, null);

            using (var wb = new XLWorkbook(xlsx))
            {
                IXLWorksheet ws = wb.Worksheet(source.SheetName);
                Func<int, string[]> row = r => Enumerable.Range(1, 5).Select(c => ws.Cell(r, c).GetString()).ToArray();
                Assert.Equal("CS150", ws.Cell(1, 2).GetString());
                Assert.Equal(new[] { "", "4in", "", "Notes: none", "" }, row(2));
                Assert.Equal(new[] { "2in", "T,P", "", "Legend", "" }, row(3));
                Assert.Equal(new[] { "", "", "", "T", "Reducing tee" }, row(5));
                Assert.Equal(new[] { "", "", "", "P", "Stub-in" }, row(6));
            }
            var noLegend = new PnP3dBrachTableExportSource("CS150", grid, names, new StringCollection { "Reducing tee" }, "Notes: none", "Legend");
            Assert.Equal(3, noLegend.GetRows().Count);
            Assert.False(new PnP3dBrachTableExportSource("CS150", null, names, names, "", "").IsValidExportSource());
        }
    }
}
