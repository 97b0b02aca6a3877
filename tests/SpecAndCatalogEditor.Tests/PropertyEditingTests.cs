/*
 * Tests how PropertyManager collects property additions and removals per table and how they are
 * written to a temporary catalog file. The catalog holds one elbow part and is deleted on Dispose.
 * One entry can gather several tables, and entries are told apart by display name when field names
 * clash.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;
using static Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.EditProperties;

namespace SpecAndCatalogEditor.Tests
{
    // Adding and removing a property of part families through PropertyManager and HelperEditProperties.SaveFileChanges.
    public class PropertyEditingTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");
        private readonly CatalogFileObject m_catalog;

        public PropertyEditingTests()
        {
            // The catalog starts with one Elbow part under a new family id.
            m_catalog = new CatalogFileObject(m_file);
            Part p = m_catalog.PipePartCatalog.NewPart("Elbow");
            p[HelperUtils.PartFamilyId] = Guid.NewGuid().ToString();
            m_catalog.PipePartCatalog.AddPart(p);
        }

        public void Dispose()
        {
            if (File.Exists(m_file))
                File.Delete(m_file);
        }

        /// <summary>
        /// The same property object queued for Elbow and for Pipe becomes one entry with both
        /// tables. Saving gives both tables the column with its display name and default. For the
        /// removal, the property is read back from the file and queued with the last argument true,
        /// and only then is the column removed.
        /// </summary>
        [Fact]
        public void AddedPropertyIsSavedWithItsDisplayNameAndRemovedAgain()
        {
            PartsRepository pr = m_catalog.PartsRepository;
            var manager = new PropertyManager();
            var prop = new PartProperty("Coating", typeof(string), 32, "None", "Coating type", null);
            manager.AddProperty(prop, "Elbow", prop.DisplayName, eAddRemove.eAddProperty, false);
            manager.AddProperty(prop, "Pipe", prop.DisplayName, eAddRemove.eAddProperty, false);
            Assert.Single(manager.UpdatedProperties);

            Assert.True(HelperEditProperties.SaveFileChanges(ref pr, manager));
            PartProperty read = pr.GetPartProperty("Elbow", "Coating", false);
            Assert.Equal("Coating type", read.DisplayName);
            Assert.Equal("None", read.DefaultValue);
            Assert.NotNull(pr.GetPartProperty("Pipe", "Coating", false));

            // A removal of a property not yet in the database is not sent to the store.
            manager.SetAllPropertyActions(eAddRemove.eRemoveProperty);
            Assert.False(HelperEditProperties.SaveFileChanges(ref pr, manager));
            // Clearing drops the queued entries that could not be saved before the read-back
            // property is queued.
            manager.Clear();
            manager.AddProperty(read, "Elbow", read.DisplayName, eAddRemove.eRemoveProperty, true);
            Assert.True(HelperEditProperties.SaveFileChanges(ref pr, manager));
            Assert.Null(pr.GetPartProperty("Elbow", "Coating", false));
        }

        /// <summary>
        /// When a field name appears under two display names, the entry with two tables is found as
        /// "Coating type (Multiple)" and the single-table entry as "Coating (Flange)".
        /// ContainsFieldorDisplayName matches on the field name even when the display name is
        /// unrelated.
        /// </summary>
        [Fact]
        public void SameFieldNameForAnotherTableIsToldApartByDisplayName()
        {
            var manager = new PropertyManager();
            var prop = new PartProperty("Coating", typeof(string), 32, null, "Coating type", null);
            manager.AddProperty(prop, "Elbow", prop.DisplayName, eAddRemove.eAddProperty, false);
            manager.AddProperty(prop, "Pipe", prop.DisplayName, eAddRemove.eAddProperty, false);
            var other = new PartProperty("Coating", typeof(string), 16, null, "Coating", null);
            manager.AddProperty(other, "Flange", other.DisplayName, eAddRemove.eAddProperty, false);

            Assert.NotNull(manager.GetAddedProperty("Coating type (Multiple)"));
            Assert.Equal("Flange", manager.GetAddedProperty("Coating (Flange)").Tables[0]);
            Assert.True(manager.ContainsFieldorDisplayName("Coating", "x"));
        }

        // A property of a field name the manager already holds for another table (here read from the file for Pipe) is
        // added to two more tables: only its own entry gains them, it is found for each of them, and adding it again
        // (or the same field read again) for one of them changes nothing.
        [Fact]
        public void PropertyAddedToMoreTablesLeavesAnotherOfItsFieldNameAlone()
        {
            var manager = new PropertyManager();
            var inFile = new PartProperty("Coating", typeof(string), 16, null, "Coating", null);
            manager.AddProperty(inFile, "Pipe", inFile.DisplayName, eAddRemove.eDoNothing, true);
            var prop = new PartProperty("Coating", typeof(string), 32, null, "Coating type", null);
            manager.AddProperty(prop, "Elbow", prop.DisplayName, eAddRemove.eAddProperty, false);
            manager.AddProperty(prop, "Flange", prop.DisplayName, eAddRemove.eAddProperty, false);
            // Adding the same object again for Flange, or an equal property read again, does not
            // add a table or an entry.
            manager.AddProperty(prop, "Flange", prop.DisplayName, eAddRemove.eAddProperty, false);
            var readAgain = new PartProperty("Coating", typeof(string), 32, null, "Coating type", null);
            manager.AddProperty(readAgain, "Flange", readAgain.DisplayName, eAddRemove.eAddProperty, false);

            // Two entries remain: the one read for Pipe and the new one for Elbow and Flange.
            Assert.Equal(2, manager.UpdatedProperties.Count);
            Assert.Equal(new[] { "Pipe" }, manager.GetAddedProperty(inFile, "Pipe").Tables.Cast<string>());
            Assert.True(manager.ManagerContainsProperty(prop, "Elbow"));
            Assert.Equal(eAddRemove.eAddProperty, manager.GetAddedProperty(prop, "Flange").AddRemove);
        }
    }
}
