/*
 * Round-trips operator settings through an XML file at a per-test temporary path, and checks that
 * a valve family mapping stores a copy of the size table it is given. Dispose deletes the file.
 */
using System;
using System.Data;
using System.IO;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    public class ValveOperatorTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public void Dispose()
        {
            File.Delete(m_file);
        }

        [Fact]
        public void OperatorSettingsAreWrittenAndReadBackAndAForeignFileReadsAsNone()
        {
            OperatorSetting setting = new OperatorSetting();
            setting.Add("Gear", "GEAR", "Manual", false);
            setting.Add("Gear", "GEAR2", "Manual", true);
            setting.Add("Diaphragm", "DIA", "Pneumatic", true);
            setting.ToXml(m_file);

            OperatorSetting read = OperatorSetting.LoadFromXml(m_file);
            // Three adds give two entries because the second Gear add replaces the first, so Gear
            // reads back with BeControlValve true.
            Assert.Equal(2, read.Count);
            Assert.True(read.GetActuatorTypeEntry("Gear").BeControlValve);
            // Looking up the lowercase code dia still finds the DIA entry.
            Assert.Equal("Diaphragm", read.GetFirstMatchEntry("dia").ActuatorType);
            Assert.Null(read.GetActuatorTypeEntry("Lever"));

            File.WriteAllText(m_file, "<Other />");
            // A file with any other root element loads as null rather than as an empty setting.
            Assert.Null(OperatorSetting.LoadFromXml(m_file));
        }

        [Fact]
        public void AValveFamilyMappingKeepsACopyOfTheSizeTable()
        {
            DataTable sizes = new DataTable("Sizes");
            sizes.Columns.Add("Size", typeof(double));
            sizes.Rows.Add(2.0);
            VavleFamilyMappingInfo info = new VavleFamilyMappingInfo(Guid.NewGuid().ToString()) { SizeMappingTable = sizes };
            // Both changes come after assignment, and the single row of 2.0 shows the setter
            // stored a copy; assigning null throws.
            sizes.Rows.Add(4.0);
            sizes.Rows[0][0] = 3.0;
            Assert.Equal(2.0, (double)Assert.Single(info.SizeMappingTable.Select()).ItemArray[0]);
            Assert.False(info.IsModified);
            Assert.Throws<NullReferenceException>(() => info.SizeMappingTable = null);
        }
    }
}
