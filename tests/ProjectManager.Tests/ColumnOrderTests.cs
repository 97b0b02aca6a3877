/*
 * Tests that a column order saved under a view and a node survives a round trip through a file or
 * a stream. It checks that the columns come back sorted by display index and that view and node
 * names are matched ignoring case. It also checks that an empty order is not kept and that saving
 * the same node again replaces its order.
 */
using System.Collections;
using System.IO;
using Autodesk.ZenlaTro.ProjectManager;
using Xunit;

namespace ProjectManager.Tests
{
    public class ColumnOrderTests
    {
        /// <summary>
        /// Saves two orders under the "DataManager" view: "Pipe" with three columns given out of
        /// display order, and "Valve" with no columns.
        /// </summary>
        static PnPDataGridColumnPersist MakeOrder()
        {
            PnPDataGridColumnPersist persist = new PnPDataGridColumnPersist();
            // The display indexes are Tag 2, Size 0 and Spec 1, so a read-back order of Size,
            // Spec, Tag shows that columns return sorted by display index.
            ArrayList cols = new ArrayList { new DataGridPersistColumn("Tag", 2), new DataGridPersistColumn("Size", 0), new DataGridPersistColumn("Spec", 1) };
            persist.SaveColumnOrder(cols, "DataManager", "Pipe");
            persist.SaveColumnOrder(new ArrayList(), "DataManager", "Valve");
            return persist;
        }

        /// <summary>
        /// Looks up "datamanager" and "PIPE" although the order was saved as "DataManager" and
        /// "Pipe", which shows that lookups ignore case.
        /// </summary>
        static void AssertOrder(PnPDataGridColumnPersist read)
        {
            DataGridPersistNode node = read.GetColumnOrderNode("datamanager", "PIPE");
            Assert.NotNull(node);
            Assert.Equal(new[] { "Size", "Spec", "Tag" }, new[] { ((DataGridPersistColumn)node.ColumnsArray[0]).ColumnName, ((DataGridPersistColumn)node.ColumnsArray[1]).ColumnName, ((DataGridPersistColumn)node.ColumnsArray[2]).ColumnName });
            Assert.Equal(2, ((DataGridPersistColumn)node.ColumnsArray[2]).DisplayIndex);
            // an empty order is never saved
            Assert.Null(read.GetColumnOrderNode("DataManager", "Valve"));
            // An unknown view gives null rather than an exception.
            Assert.Null(read.GetColumnOrderNode("Other", "Pipe"));
        }

        [Fact]
        public void ColumnOrderIsSavedToAFileAndReadBack()
        {
            string file = Path.GetTempFileName();
            MakeOrder().ToXmlFile(file);
            AssertOrder(PnPDataGridColumnPersist.FromXmlFile(file));
            File.Delete(file);
        }

        [Fact]
        public void ColumnOrderIsSavedToAStreamAndReadBack()
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            MakeOrder().ToXmlTextWriter(writer);
            writer.Flush();
            // Flush pushes the buffered XML into the stream, and the rewind lets the reader start
            // at its first byte instead of at the end.
            stream.Position = 0;
            AssertOrder(PnPDataGridColumnPersist.FromXmlStream(stream));
        }

        [Fact]
        public void SavingAgainReplacesTheOrderOfTheSameNode()
        {
            PnPDataGridColumnPersist persist = MakeOrder();
            // This save uses other letter case for the same view and node, so it replaces the Pipe
            // order instead of adding a node, leaving one view, one node and one column.
            persist.SaveColumnOrder(new ArrayList { new DataGridPersistColumn("Tag", 0) }, "DATAMANAGER", "pipe");
            Assert.Single(persist.ViewsArrays);
            Assert.Single(persist["DataManager"].NodesArray);
            Assert.Single(persist.GetColumnOrderNode("DataManager", "Pipe").ColumnsArray);
        }
    }
}
