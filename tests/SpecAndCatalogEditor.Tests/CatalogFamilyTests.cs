/*
 * Exercises part-family editing against temporary catalog files, from the model to the file on
 * disk. NewCatalogWithFamily builds a one-size flange family. Each test wraps it in a
 * PartFamilyWrapper and calls PrepareProperties before touching sizes or properties. Changes are
 * written with Update and proved by opening the file again in a fresh CatalogFileObject.
 * CheckClosingReminders runs the family check while a timer closes any message box it raises, so a
 * failing check cannot block the test. The extern alias picks out the assembly whose
 * CatalogProperties panel is used under the name Panel.
 */
extern alias CatalogPanel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;
using Panel = CatalogPanel::Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.CatalogProperties;

namespace SpecAndCatalogEditor.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so these tests and the other class
    /// in "X display" do not show forms at the same time.
    /// </summary>
    [Collection("X display")]
    public class CatalogFamilyTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own unused source and
        /// target paths and its own family id.
        /// </summary>
        private readonly string m_source = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");
        private readonly string m_target = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcat");
        private readonly string m_family = Guid.NewGuid().ToString();

        public void Dispose()
        {
            // Runs after each test; a test that never saved a file leaves nothing behind, hence
            // the existence check.
            foreach (string file in new[] { m_source, m_target })
                if (File.Exists(file))
                    File.Delete(file);
        }

        // A new catalog with one family of one size: a flange with two ports.
        private CatalogFileObject NewCatalogWithFamily()
        {
            CatalogFileObject catalog = new CatalogFileObject(m_source);
            Part p = catalog.PipePartCatalog.NewPart("Flange");
            p[HelperUtils.PartFamilyId] = m_family;
            p[HelperUtils.PartFamilyLongDesc] = "Flange WN";
            p[HelperUtils.PartSizeLongDesc] = "Flange WN 2";
            p[HelperUtils.ContentDomain] = "P3D";
            for (int j = 1; j <= 2; j++)
            {
                Port port = p.NewPort("S" + j);
                // The two ports get different end types (S1 "FL", S2 "BV"), so a round trip that
                // swapped or merged ports would fail the "FL" check on Ports[0].
                port[HelperUtils.EndType] = j == 1 ? "FL" : "BV";
                port[HelperUtils.NominalDiameter] = 2.0;
                port[HelperUtils.NominalUnit] = NominalDiameter.Imperial;
                p.Ports.Add(port);
            }
            catalog.PipePartCatalog.AddPart(p);
            return catalog;
        }

        // The family check as Save runs it; a reminder it shows (a modal message box) is closed as the user would.
        private static bool CheckClosingReminders(PartFamilyWrapper wrapper, out int reminders)
        {
            // A WinForms timer ticks through the message loop, and the modal box runs that loop,
            // so the tick fires while Check is still waiting on the box.
            var closer = new System.Windows.Forms.Timer { Interval = 200 };
            int shown = 0;
            closer.Tick += (s, e) =>
            {
                // OpenForms is copied into a list before closing, because closing a form changes
                // the collection being enumerated.
                foreach (System.Windows.Forms.Form box in new List<System.Windows.Forms.Form>(System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>()))
                {
                    shown++;
                    box.Close();
                }
            };
            closer.Start();
            bool checkedOk = wrapper.Check();
            closer.Stop();
            // The count is the number of forms closed across all ticks, so one reminder gives 1
            // and no reminder gives 0.
            reminders = shown;
            return checkedOk;
        }

        [Fact]
        public void FamilyWithAnAddedSizeIsSavedAndReadBackFromTheReopenedCatalog()
        {
            var wrapper = new PartFamilyWrapper(NewCatalogWithFamily(), "Flange", m_family);
            wrapper.PrepareProperties();
            Part added;
            // The new size is copied from the existing one, so it starts with the same two ports,
            // S1 "FL" and S2 "BV".
            Assert.True(wrapper.AttachNewPart(wrapper.Parts[0], true, new Dictionary<string, object>(), AddedSizeType.eCopyFromOther, out added));
            // Moving the copy to 3 inches makes it tell apart from the 2-inch original when read
            // back.
            added.Ports[0][HelperUtils.NominalDiameter] = 3.0;
            added.Ports[1][HelperUtils.NominalDiameter] = 3.0;
            // A general property belongs to the family, so the new description is expected on both
            // sizes after the save.
            wrapper.PartGeneralProperties.UpdateGeneralProperty(HelperUtils.PartFamilyLongDesc, "Flange WN class 150");
            wrapper.Update();

            // A new CatalogFileObject on the same path reads what Update wrote, not the in-memory
            // catalog.
            var reopened = new PartFamilyWrapper(new CatalogFileObject(m_source), "Flange", m_family);
            Assert.Equal(2, reopened.Count);
            foreach (Part part in reopened.Parts)
            {
                Assert.Equal("Flange WN class 150", part[HelperUtils.PartFamilyLongDesc]);
                Assert.Equal(new[] { "S1", "S2" }, new[] { part.Ports[0].Name, part.Ports[1].Name });
                Assert.Equal("FL", part.Ports[0][HelperUtils.EndType]);
            }
            // The added size is found again by its PartGuid, which survives the save.
            Assert.Equal(3.0, reopened.Parts[added.PartGuid].Ports[1].NominalDiameter.Value);
        }

        // One family selected in the properties panel (single-family mode, as PopulatePropertiesList sets it): a size added,
        // its grids' edits made by the panel's own update code (as the helper library compiles it), then Save (SaveToCatalog:
        // the check, then the update).
        [Fact]
        public void SizeAddedToOneSelectedFamilyAndEditedInThePanelIsSaved()
        {
            var wrapper = new PartFamilyWrapper(NewCatalogWithFamily(), "Flange", m_family);
            wrapper.PrepareProperties();
            Part added;
            Assert.True(wrapper.AttachNewPart(wrapper.Parts[0], true, new Dictionary<string, object>(), AddedSizeType.eCopyFromOther, out added));
            // The panel's fields are set directly to the state one selected family and one
            // selected size would give it.
            var panel = new Panel { m_partFamilyMultiSelectType = PartFamilyMultiSelectType.eSingleSelect, CurrentPartFamilyWrapper = wrapper, m_CurrentPart = added, SizeListBoxSelectedCount = 1 };
            PartNonGeneralPropertiesKeyValueCollection size = wrapper.PartsNonGeneralProperties[added.PartGuid];
            panel.Edit(GridType.eComponentSizePropertyGrid, size[HelperUtils.PartSizeLongDesc], "Flange WN 4");
            // The loop counter is the panel's own shown-port index, so each port-grid edit is made
            // while that port is the one the panel shows.
            for (panel.m_showPortIndex = 0; panel.m_showPortIndex < size.Ports.Count; panel.m_showPortIndex++)
                foreach (string name in new[] { HelperUtils.NominalDiameter, HelperUtils.OuterDiameter })
                    if (size.Ports[panel.m_showPortIndex].Keys.Contains(name))
                        panel.Edit(GridType.ePortGraphicPropertyGrid, size.Ports[panel.m_showPortIndex][name], 4.0);
            int reminders;
            // The check runs before Update, in the order Save uses; a failure here would mean the
            // edits left a value the check rejects.
            Assert.True(CheckClosingReminders(wrapper, out reminders));
            wrapper.Update();

            Part saved = new PartFamilyWrapper(new CatalogFileObject(m_source), "Flange", m_family).Parts[added.PartGuid];
            Assert.Equal("Flange WN 4", saved[HelperUtils.PartSizeLongDesc]);
            Assert.Equal(4.0, saved.Ports[1].NominalDiameter.Value);
        }

        [Fact]
        public void DuplicatedFamilyHasNewIdsAndTheSameSizesAndPortsAndAnUnknownFamilyCopiesNothing()
        {
            CatalogFileObject source = NewCatalogWithFamily();
            CatalogFileObject target = new CatalogFileObject(m_target);
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A family id the source does not contain clones to an empty array, and the target is
            // left unchanged.
            Assert.Empty(source.PartsRepository.ClonePartsFamilyTo(Guid.NewGuid().ToString(), target.PartsRepository, map));

            Part[] copies = source.PartsRepository.ClonePartsFamilyTo(m_family, target.PartsRepository, map);
            // Cloned parts reach the target only once they are added and the changes accepted.
            foreach (Part copy in copies)
                target.PartsRepository.AddPart(copy);
            target.PartsRepository.AcceptChanges();

            // The copies carry a new family id; the first copy's id is used to open the duplicate.
            string newFamily = copies[0].PartFamilyID;
            Assert.NotEqual(m_family, newFamily);
            var duplicate = new PartFamilyWrapper(new CatalogFileObject(m_target), "Flange", newFamily);
            Part original = new PartFamilyWrapper(source, "Flange", m_family).Parts[0];
            Part copied = duplicate.Parts[0];
            Assert.Equal(1, duplicate.Count);
            Assert.Equal(original.PartGuid, map[copied.PartGuid]);
            Assert.NotEqual(original.PartGuid, copied.PartGuid);
            Assert.Equal(duplicate.GetPartSize(copied.PartGuid), new PartFamilyWrapper(source, "Flange", m_family).GetPartSize(original.PartGuid));
            Assert.Equal("FL", copied.Ports[0][HelperUtils.EndType]);
            // The source still holds one size, so cloning did not add or move parts there.
            Assert.Equal(1, new PartFamilyWrapper(source, "Flange", m_family).Count);
        }

        // The editor checks a family before saving it: a required value left blank, or a size's nominal diameter still
        // at the not-filled-in mark a new size starts with, fails the check (with a reminder, closed here).
        [Fact]
        public void FamilyCheckFailsOnANewSizeUntilItsSizeIsFilledIn()
        {
            var wrapper = new PartFamilyWrapper(NewCatalogWithFamily(), "Flange", m_family);
            wrapper.PrepareProperties();
            // The family as built has every required value, so this check passes and shows no box.
            Assert.True(wrapper.Check());
            Part added;
            Assert.True(wrapper.AttachNewPart(wrapper.Parts[0], true, new Dictionary<string, object>(), AddedSizeType.eCopyFromOther, out added));
            int reminders;
            // The copied size starts with its nominal diameter unfilled, so the check fails and
            // raises one reminder.
            Assert.False(CheckClosingReminders(wrapper, out reminders));
            Assert.Equal(1, reminders);

            // Only ports that have the diameter properties are filled; with both set to 3.0 the
            // check passes again.
            foreach (PortNonGeneralProperties port in wrapper.PartsNonGeneralProperties[added.PartGuid].Ports.Values)
                foreach (string name in new[] { HelperUtils.NominalDiameter, HelperUtils.OuterDiameter })
                    if (port.Keys.Contains(name))
                        port[name].PropertyValue = 3.0;
            Assert.True(wrapper.Check());
        }
    }
}
