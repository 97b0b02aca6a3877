/*
 * Checks that the row spinner clamps any index it is given: with 5 records, 9 reads back as 5 and
 * -2 as 1; with no records, any index reads 0. The control is disposed after the test.
 */
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    [Collection("X display")]
    public class RecordNavigatorTests
    {
        [Fact]
        public void RecordIndexIsClampedToOneBasedRecordsAndZeroWithoutRecords()
        {
            using (var spinner = new DataGridViewRowSpinner { RecordCount = 5 })
            {
                spinner.RecordIndex = 9;
                Assert.Equal(5, spinner.RecordIndex);
                spinner.RecordIndex = -2;
                Assert.Equal(1, spinner.RecordIndex);
                spinner.RecordCount = 0;
                spinner.RecordIndex = 3;
                Assert.Equal(0, spinner.RecordIndex);
            }
        }
    }
}
