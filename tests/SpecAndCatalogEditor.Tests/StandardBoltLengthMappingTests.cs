extern alias BoltLength;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Xunit;
using AddMapping = BoltLength::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.StandardBoltLengthAddMapping;
using EditMapping = BoltLength::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.StandardBoltLengthEditMapping;
using Key = BoltLength::System.Windows.Input.Key;
using TaskDialog = BoltLength::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.TaskDialog_Enhanced;
using TextBox = BoltLength::System.Windows.Controls.TextBox;
using Window = BoltLength::System.Windows.Window;

namespace SpecAndCatalogEditor.Tests
{
    // The standard bolt-length mapping windows as the helper library compiles them (see its project file): the edit window
    // opened on a catalog the main window's way, and its Add popup filled and applied by the test acting as the user.
    public class StandardBoltLengthMappingTests : IDisposable
    {
        private readonly string m_catalogFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");

        public void Dispose()
        {
            Window.Showing = null;
            File.Delete(m_catalogFile);
        }

        private EditMapping Open(out CatalogFileObject catalog)
        {
            catalog = new CatalogFileObject(m_catalogFile);
            var catalogs = new Dictionary<string, CatalogFileObject> { { m_catalogFile, catalog } };
            return new EditMapping(m_catalogFile, ref catalogs);
        }

        // The user's Add: a standard name typed, the metric unit chosen, the rows entered; then Apply, or Cancel when the
        // popup does not close (Apply stays disabled); gives the popup. A duplicate standard is added to ("Add" in the task dialog).
        private static AddMapping Add(EditMapping window, string standard, params EditMapping.ClBoltStandardAdd[] rows)
        {
            AddMapping shown = null;
            Window.Showing = w =>
            {
                if (w is TaskDialog task)
                {
                    task.Pick(1);
                    return;
                }
                AddMapping popup = shown = (AddMapping)w;
                popup.tbBoltCompatibleStd.Focus();
                popup.tbBoltCompatibleStd.Text = standard;
                popup.cbUnit.Focus();
                popup.cbUnit.SelectedIndex = 1;
                foreach (var row in rows)
                    popup.dgBoltLengthIncl.CommitNewRow(row);
                popup.btApply.PerformClick();
                if (!popup.m_rangeAdded)
                    popup.btCancel.PerformClick();
            };
            window.btAddBoltStandard.PerformClick();
            return shown;
        }

        private static EditMapping.ClBoltStandardAdd Row(string size, double from, double to, double increment)
        {
            return new EditMapping.ClBoltStandardAdd { BoltSize = size, LengthFrom = from, LengthTo = to, Increment = increment };
        }

        private static string Prop(object item, string name)
        {
            return Convert.ToString(item.GetType().GetProperty(name).GetValue(item));
        }

        // The user types a length into the item's row of the grid.
        private static void EditLength(EditMapping window, object item, double length)
        {
            item.GetType().GetProperty("StandardLength").SetValue(item, length);
            window.dgBoltLength.CommitCellEdit(item);
        }

        private static string[] Grid(EditMapping window)
        {
            return window.dgBoltLength.ItemsSource.Cast<object>().Select(i => Prop(i, "BoltSize") + " " + Prop(i, "StandardLength")).ToArray();
        }

        // Each range's lengths from From to To by Increment; the new standard is listed after the two unit defaults,
        // selected, and its lengths read into the grid. Adding to it again with an overlapping range adds only the new
        // length, and a row without a size is dropped. Apply saves the catalog: the lengths are in the file.
        [Fact]
        public void AddedLengthsAreReadBackWithoutDuplicatesAndSaved()
        {
            EditMapping window = Open(out CatalogFileObject catalog);
            Add(window, "ISO 4014", Row("M12", 40, 50, 5), Row("M16", 60, 70, 10));
            Assert.Equal(3, window.lbBoltMappingStd.Items.Count);
            Assert.Equal(2, window.lbBoltMappingStd.SelectedIndex);
            Assert.True(window.btRemBoltStandard.IsEnabled);
            Assert.Equal(new[] { "M12 40", "M12 45", "M12 50", "M16 60", "M16 70" }, Grid(window));

            Add(window, "ISO 4014", Row("M12", 45, 55, 5), Row(null, 10, 20, 5));
            Assert.Equal(3, window.lbBoltMappingStd.Items.Count);
            Assert.Equal(new[] { "M12 40", "M12 45", "M12 50", "M16 60", "M16 70", "M12 55" }, Grid(window));

            window.btApply.PerformClick();
            Assert.True(catalog.CatalogModified);
            var saved = PipePartCatalog.OpenCatalog(m_catalogFile).GetStandardBoltLengthEntrys("ISO 4014", "mm");
            Assert.Equal(new[] { "M12 40", "M12 45", "M12 50", "M16 60", "M16 70", "M12 55" }, saved.Select(r => r["BoltSize"] + " " + r["StandardLength"]));
        }

        // A range with a zero increment leaves Apply disabled, so nothing is added; lengths added but not applied are
        // undone when the window is cancelled.
        [Fact]
        public void AZeroIncrementIsNotAppliedAndCancelUndoesTheAddedLengths()
        {
            EditMapping window = Open(out CatalogFileObject catalog);
            Assert.False(Add(window, "DIN 931", Row("M20", 80, 100, 0)).btApply.IsEnabled);
            Assert.Equal(2, window.lbBoltMappingStd.Items.Count);
            Assert.Empty(catalog.PartsRepository.GetStandardBoltLengthEntrys("DIN 931", "mm"));

            Add(window, "DIN 931", Row("M20", 80, 100, 10));
            Assert.Equal(3, catalog.PartsRepository.GetStandardBoltLengthEntrys("DIN 931", "mm").Length);
            window.btCancel.PerformClick();
            Assert.Empty(catalog.PartsRepository.GetStandardBoltLengthEntrys("DIN 931", "mm"));
        }

        // A standard removed with a length just edited, and an edited length deleted with the Delete key, are gone and
        // not written back; Delete pressed while typing in a cell deletes nothing. Apply saves the rest.
        [Fact]
        public void EditedLengthsRemovedWithTheirStandardOrDeletedAreNotWrittenBack()
        {
            EditMapping window = Open(out CatalogFileObject catalog);
            Add(window, "DIN 931", Row("M20", 80, 100, 10));
            EditLength(window, window.dgBoltLength.Items[0], 85);
            window.btRemBoltStandard.PerformClick();
            Assert.Equal(2, window.lbBoltMappingStd.Items.Count);
            Assert.Empty(catalog.PartsRepository.GetStandardBoltLengthEntrys("DIN 931", "mm"));

            Add(window, "ISO 4014", Row("M12", 40, 50, 5));
            object first = window.dgBoltLength.Items[0];
            EditLength(window, first, 42);
            window.dgBoltLength.SelectedItems.Add(first);
            window.dgBoltLength.PressKey(Key.Delete, new TextBox());
            Assert.Equal(3, catalog.PartsRepository.GetStandardBoltLengthEntrys("ISO 4014", "mm").Length);
            window.dgBoltLength.PressKey(Key.Delete);
            window.btApply.PerformClick();

            PipePartCatalog saved = PipePartCatalog.OpenCatalog(m_catalogFile);
            Assert.Equal(new[] { "M12 45", "M12 50" }, saved.GetStandardBoltLengthEntrys("ISO 4014", "mm").Select(r => r["BoltSize"] + " " + r["StandardLength"]));
            Assert.Empty(saved.GetStandardBoltLengthEntrys("DIN 931", "mm"));
        }
    }
}
