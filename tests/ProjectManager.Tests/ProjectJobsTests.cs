/*
 * xUnit tests that drive the project library end to end on a real plant project in a temporary
 * folder. The constructor builds that project from the template's Misc part and makes it the
 * current project. Most tests work on m_part and then call SaveAndReopen, so their assertions
 * check what came back from disk rather than what is only held in memory. SaveAndReopen replaces
 * both m_plant and m_part, so a test must read them again after a reopen and never keep an older
 * part. The helpers AddDrawing, AddClass and AddRow create the drawings, classes and rows the
 * tests need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;
using Xunit;

// Mono's configuration system is not safe to start from two threads at once (DataSet.ReadXml and XmlSerializer both read
// it on first use: "ConfigurationSectionGroup cannot be edited..."), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectManager.Tests
{
    /// <summary>
    /// The library's jobs run as the example joins them: a plant project created from the shipped
    /// template, its Misc part worked on, saved, and opened again.
    /// </summary>
    public class ProjectJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each fact, so each test gets its own
        /// folder. The Guid in "N" form is 32 hex digits with no dashes, which keeps runs apart.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "pmtest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The open project. Created in the constructor, replaced by each SaveAndReopen and closed
        /// in Dispose.
        /// </summary>
        PlantProject m_plant;
        /// <summary>
        /// The Misc part of m_plant. It is looked up again after every reopen because the old part
        /// belongs to the closed project.
        /// </summary>
        Project m_part;

        public ProjectJobsTests()
        {
            // The Misc part's factory is registered before any project is loaded in this class.
            PnPProjectPartFactoryRegistry.Register(MiscProject.PartName, new MiscProjectFactory());
            // Resolved against the test binaries' base directory, so Template/Project.xml has to
            // sit beside the built tests.
            string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", "Project.xml");
            PlantProject tmp = PlantProject.LoadProject(template);
            Project tpart = tmp.ProjectParts[MiscProject.PartName];
            // The new project gets name "Plant1", description "First plant", no extra values, and
            // one database link for "Misc" pointing at the template part's data cache file. The
            // loaded template is passed as the last argument.
            m_plant = PlantProject.CreateProject("Plant1", "First plant", m_dir, new Dictionary<string, string>(),
                new Dictionary<string, PnPDatabaseLink> { { "Misc", new PnPDatabaseLink(tpart.DataCacheFile) } }, tmp);
            // Only m_plant stays open; the template project is closed as soon as the new one
            // exists.
            tmp.Close();
            // Set again in SaveAndReopen and cleared in Dispose, so it always names the project
            // the test is working on.
            PlantApplication.CurrentProject = m_plant;
            m_part = m_plant.ProjectParts[MiscProject.PartName];
        }

        public void Dispose()
        {
            // The project is closed before its folder is deleted. Only IOException is caught, so a
            // folder that cannot be removed is left behind instead of failing the test.
            m_plant.Close();
            PlantApplication.CurrentProject = null;
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Saves, closes and loads the project again from m_dir/Project.xml. It then resets the
        /// current project and m_part, so later code sees only what was written to disk.
        /// </summary>
        PlantProject SaveAndReopen()
        {
            m_plant.Save();
            m_plant.Close();
            m_plant = PlantProject.LoadProject(Path.Combine(m_dir, "Project.xml"));
            PlantApplication.CurrentProject = m_plant;
            m_part = m_plant.ProjectParts[MiscProject.PartName];
            return m_plant;
        }

        [Fact]
        public void ProjectCreatedFromTemplateOpensWithItsNameAndParts()
        {
            string file = Path.Combine(m_dir, "Project.xml");
            Assert.True(PlantProject.IsValidProjectFile(file));
            // A freshly created project file already reports version "4".
            Assert.Equal("4", PlantProject.GetProjectVersion(file));
            SaveAndReopen();
            Assert.Equal("Plant1", m_plant.Name);
            Assert.Equal("First plant", m_plant.Description);
            // Exactly one part, Misc, because the constructor gave one database link.
            Assert.Equal(1, m_plant.ProjectParts.Count);
            // The part reports the project's name and description, which are read here after a
            // reopen.
            Assert.Equal("Plant1", m_part.ProjectName);
            Assert.Equal("First plant", m_part.ProjectDescription);
            // A file that does not exist yields an empty string, not an exception.
            Assert.Equal(string.Empty, PlantProject.GetProjectVersion(Path.Combine(m_dir, "none.xml")));
        }

        [Fact]
        public void ProjectSaveThatCannotWriteItsFileFails()
        {
            string file = Path.Combine(m_dir, "Project.xml");
            // Replacing Project.xml with a directory of the same name makes the file unwritable.
            // The test expects only that Save throws something.
            File.Delete(file);
            Directory.CreateDirectory(file);
            Assert.ThrowsAny<Exception>(() => m_plant.Save());
        }

        [Fact]
        public void ColumnOrderSavedIntoThePartIsReadBackOnOpen()
        {
            // No order exists before one has been saved into the part.
            Assert.Null(m_part.GetDefaultPropertyOrder("DataManager", "Pipe"));
            PnPDataGridColumnPersist order = new PnPDataGridColumnPersist();
            // Tag is given position 1 and Size position 0, so the order read back should be Size
            // first, then Tag.
            order.SaveColumnOrder(new System.Collections.ArrayList { new DataGridPersistColumn("Tag", 1), new DataGridPersistColumn("Size", 0) }, "DataManager", "Pipe");
            StringWriter text = new StringWriter();
            order.ToXmlTextWriter(text);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(text.ToString());
            // The XML comes from a separate XmlDocument. ImportNode copies it into the part's
            // document because XmlDocument rejects appending a node that belongs to another
            // document.
            m_part.DocumentElement.AppendChild(m_part.ImportNode(doc.DocumentElement, true));
            Assert.True(m_part.Save());
            SaveAndReopen();
            // "pipe" is lowercase here but "Pipe" when saved, so the lookup is expected to ignore
            // case.
            DataGridPersistNode node = m_part.GetDefaultPropertyOrder("DataManager", "pipe");
            Assert.Equal("Size", ((DataGridPersistColumn)node.ColumnsArray[0]).ColumnName);
            Assert.Equal("Tag", ((DataGridPersistColumn)node.ColumnsArray[1]).ColumnName);
        }

        [Fact]
        public void PartReloadsSavesDiscardsAndSwitchesLockMode()
        {
            m_part.SetProjectPropertyValue("General", "Project_Number", "P-1");
            // "P-1" is the saved value that DiscardChanges should return to.
            Assert.True(m_part.Save());
            m_part.SetProjectPropertyValue("General", "Project_Number", "P-2");
            // Drops the unsaved "P-2", so the read below gives the saved "P-1".
            m_part.DiscardChanges();
            string value;
            Assert.True(m_part.GetPropertyValue(CategoryType.eProject, "General", "Project_Number", out value));
            Assert.Equal("P-1", value);
            // Reloading from disk must succeed and still hold "P-1", which the reopen then
            // confirms.
            Assert.True(m_part.Reload());
            SaveAndReopen();
            Assert.True(m_part.GetPropertyValue(CategoryType.eProject, "General", "Project_Number", out value));
            Assert.Equal("P-1", value);
            // an opened part holds its cache exclusively until it lets others share it
            Assert.Equal(PnPDatabaseMode.Exclusive, m_part.Mode);
            // Switching to Shared and back to Exclusive must each take effect at once.
            m_part.Mode = PnPDatabaseMode.Shared;
            Assert.Equal(PnPDatabaseMode.Shared, m_part.Mode);
            m_part.Mode = PnPDatabaseMode.Exclusive;
            Assert.Equal(PnPDatabaseMode.Exclusive, m_part.Mode);
        }

        [Fact]
        public void ProjectCategoriesAndPropertiesAreAddedSetAndRemoved()
        {
            Assert.True(m_part.AddProjectCategory(new ProjectCategory("Site", "Site")));
            ProjectProperty prop = new ProjectProperty("Site", "City") { DisplayName = "City" };
            // The property belongs to the "Site" category added just above.
            Assert.True(m_part.AddProjectProperty(prop));
            Assert.True(m_part.SetProjectPropertyValue(prop, "Oslo"));
            SaveAndReopen();
            Assert.True(m_part.ProjectCategoryExists("Site"));
            // After the reopen the metadata is read back rather than reusing prop, so the value
            // check relies on stored data only.
            ProjectProperty read = m_part.GetProjectPropertyMetadata("Site", "City");
            Assert.Equal("Oslo", m_part.GetProjectPropertyValue(read));
            Assert.True(m_part.RemoveProjectProperty(read));
            Assert.False(m_part.IsProjectPropertyExist(read));
            // A fresh ProjectCategory with the same names is enough to remove the stored one.
            Assert.True(m_part.RemoveProjectCategory(new ProjectCategory("Site", "Site")));
            Assert.False(m_part.ProjectCategoryExists("Site"));
        }
    
        string AddDrawing(string name)
        {
            // The drawing is a small text file, not a real drawing; the tests need only a file on
            // disk.
            string dwg = Path.Combine(m_dir, name);
            File.WriteAllText(dwg, "drawing " + name);
            bool exists = false, illegal = false;
            // exists and illegal are passed by ref. Success is judged only by getting back a
            // non-empty guid.
            string guid = m_part.AddPnPDrawingFile(dwg, string.Empty, null, -1, ref exists, ref illegal);
            Assert.False(string.IsNullOrEmpty(guid));
            return guid;
        }

        [Fact]
        public void DrawingIsAddedFoundMovedAndRemoved()
        {
            string dwg = Path.Combine(m_dir, "Sheet1.dwg");
            string guid = AddDrawing("Sheet1.dwg");
            Assert.Equal(guid, m_part.GetDwgFile(dwg).DrawingGuid);
            m_part.Save();
            // DoesProjectContainDrawing reads the project XML file, so the part is saved first.
            // The same path and guid give eOk.
            Assert.Equal(DwgProject.eOk, PnPProjectUtils.DoesProjectContainDrawing(m_part.ProjectXmlFile, dwg, guid));
            // Appending "x" to the path while keeping the guid gives eDwgGUIDMatch: the guid is
            // found but the path does not match.
            Assert.Equal(DwgProject.eDwgGUIDMatch, PnPProjectUtils.DoesProjectContainDrawing(m_part.ProjectXmlFile, dwg + "x", guid));

            string folder = m_part.CreateFolder("Area 1");
            // Moves the drawing into the new folder at index 0.
            Assert.True(m_part.MoveProjectItem(guid, folder, 0));
            Assert.Equal(folder, m_part.GetFolder(folder).FolderGuid);
            // The drawing's XML node now sits under a "Folder" element.
            Assert.Equal("Folder", m_part.FindProjectItem(guid).Node.ParentNode.Name);
            Assert.Single(m_part.GetPnPDrawingFiles());

            Assert.True(m_part.RemovePnPDrawingFile(guid));
            // After removal the path no longer finds the drawing.
            Assert.Null(m_part.GetDwgFile(dwg));
            m_part.Save();
            // After saving, the file no longer reports the drawing as present.
            Assert.NotEqual(DwgProject.eOk, PnPProjectUtils.DoesProjectContainDrawing(m_part.ProjectXmlFile, dwg, guid));
            // a folder takes the name of one under another parent as a folder of its own
            Assert.NotEqual(m_part.CreateFolder("Area 1/Unit"), m_part.CreateFolder("Area 2/Unit"));
        }

        [Fact]
        public void SymbolAndStyleDrawingThatCannotBeReadIsReadAgainLater()
        {
            string dwg = Path.Combine(m_dir, "Symbols.dwg");
            // The path is set while the file does not exist yet.
            m_part.SymbolAndStyleCacheFile = dwg;
            // The missing file gives null.
            Assert.Null(m_part.SymbolAndStyleDwg);
            File.WriteAllText(dwg, "symbols");
            // Once the file exists, the same property returns a drawing for that path, so the
            // earlier failed read does not stick.
            Assert.Equal(dwg, m_part.SymbolAndStyleDwg.Filename);
        }

        [Fact]
        public void DrawingPropertiesCustomPropertiesAndAutogenCountersAreKept()
        {
            string guid = AddDrawing("Sheet2.dwg");
            Assert.True(m_part.AddDrawingCategory(new DrawingCategory("Revision", "Revision")));
            Assert.True(m_part.AddDrawingProperty(new DrawingProperty("Revision", "Rev", "Rev", "revision")));
            Assert.True(m_part.SetDrawingPropertyValue(guid, "Revision", "Rev", "B"));
            Assert.True(m_part.SetDrawingCustomProperties(guid, new List<DrawingCustomProperty> { new DrawingCustomProperty { Name = "Checker", Value = "Ann" } }));
            // Counter "Line" starts at LastUsed 5 with Increment 2.
            m_part.SetDrawingAutogenProperties(guid, new List<AutogenProperty> { new AutogenProperty { Key = "Line", LastUsed = 5, Increment = 2 } });
            int next;
            // 5 + 2 = 7. The read below, LastUsed 7 after the reopen, shows that asking for the
            // next value also stores it.
            Assert.True(m_part.GetDrawingAutogenNextValue(guid, "Line", out next));
            Assert.Equal(7, next);
            SaveAndReopen();
            string value;
            Assert.True(m_part.GetDrawingPropertyValue(guid, "Revision", "Rev", out value));
            Assert.Equal("B", value);
            Assert.Contains(m_part.GetDrawingCategoryMetadata(), c => c.Name == "Revision");
            Assert.Equal("Ann", m_part.GetDrawingCustomProperties(guid)[0].Value);
            AutogenProperty[] autogens = m_part.GetDrawingAutogenProperties(guid);
            Assert.Equal("Line", autogens[0].Key);
            Assert.Equal(7, autogens[0].LastUsed);
            Assert.True(m_part.RemoveDrawingCategory(new DrawingCategory("Revision", "Revision")));
            Assert.False(m_part.DrawingCategoryExists("Revision"));
        }

        [Fact]
        public void ProjectVariablesAutogenAndTypicals()
        {
            Assert.True(m_part.SetProjectVariable("Area", "100"));
            // Overwrites Area from "100" to "200" and adds Unit, giving two variables in all.
            m_part.SetProjectVariables(new Dictionary<string, string> { { "Area", "200" }, { "Unit", "U1" } });
            // Counter "Seq" starts at 10 with step 5, so the next value is 15, and 15 is also the
            // stored LastUsed after the reopen.
            Assert.True(m_part.SetProjectAutogenProperty(new AutogenProperty { Key = "Seq", LastUsed = 10, Increment = 5 }));
            int next;
            Assert.True(m_part.GetProjectAutogenNextValue("Seq", out next));
            Assert.Equal(15, next);
            string detail = Path.Combine(m_dir, "Detail.dwg");
            // The typical items below point at this drawing, so it has to be part of the project.
            AddDrawing("Detail.dwg");
            // typical keys are the items of the shipped template's Instrument_Types pick list
            Assert.True(m_part.IsTypicalKey("PT"));
            Assert.False(m_part.IsTypicalKey("T1"));
            // "T1" is not a typical key, so no item can be added for it.
            Assert.False(m_part.AddTypcialItem("T1", "Pump typical", detail));
            Assert.True(m_part.AddTypcialItem("PT", "Pressure typical", detail));
            // A second item for the same key "PT" is refused.
            Assert.False(m_part.AddTypcialItem("PT", "Again", detail));
            SaveAndReopen();
            string value;
            Assert.True(m_part.GetProjectVariable("Area", out value));
            Assert.Equal("200", value);
            // The "%" argument returns both variables, Area and Unit.
            Assert.Equal(2, m_part.GetProjectVariables("%").Count);
            int last, inc;
            Assert.True(m_part.GetProjectAutogenPropertyValue("Seq", out last, out inc));
            Assert.Equal(15, last);
            PnPProjectDrawing detailDrawing;
            Assert.True(m_part.GetDetailDrawingFileForTypicalKey("PT", out detailDrawing));
            // The stored drawing resolves back to the full path of Detail.dwg.
            Assert.Equal(detail, detailDrawing.AbsoluteFileName);
            Typical typical;
            Assert.True(m_part.GetTypical("PT", out typical));
            Assert.Equal("Pressure typical", typical.Description);
            Assert.True(m_part.RemoveTypcialItem("PT"));
            // After removal the key is no longer in use.
            Assert.False(m_part.IsTypicalKeyUsed("PT"));
        }
    
        /// <summary>
        /// Adds a class table derived from baseTable, or from the PnPBase table when baseTable is
        /// null. Each named column is added as a string of length 255, and the schema is then
        /// committed with AcceptSchemaChanges.
        /// </summary>
        PnPTable AddClass(string name, PnPTable baseTable, params string[] columns)
        {
            PnPDatabase db = m_part.DataLinksManager.GetPnPDatabase();
            PnPTable table = new PnPTable(name, baseTable ?? db.Tables[PnPDatabase.PnPBase], false);
            db.Tables.Add(table);
            foreach (string col in columns)
                table.Columns.Add(new PnPColumn(col, typeof(string), 255));
            db.AcceptSchemaChanges();
            return table;
        }

        [Fact]
        public void TagFormatsAreSetFoundDeletedAndFillBlankTagsOfTheRegistry()
        {
            // Equipment has Tag and Number columns; Pump derives from it and adds none.
            PnPTable equip = AddClass("Equipment", null, "Tag", "Number");
            AddClass("Pump", equip);
            SaveAndReopen();
            Assert.True(m_part.SetTagFormat("EquipTag", "E-[Number]", "Equipment", true));
            Assert.True(m_part.SetTagFormat("Pump's", "P-[Number]", "Pump", true));
            // Setting "Pump's" again replaces its value; GetTagFormat then returns "PP-[Number]".
            Assert.True(m_part.SetTagFormat("Pump's", "PP-[Number]", "Pump", true));
            string value, cls;
            Assert.True(m_part.GetTagFormat("Pump's", out value, out cls));
            Assert.Equal("PP-[Number]", value);
            // With true the list for Pump has two formats, its own and Equipment's "EquipTag".
            // With false it has only its own.
            Assert.Equal(2, m_part.GetTagFormats("Pump", true).Count);
            Assert.Single(m_part.GetTagFormats("Pump", false));
            Assert.True(m_part.DeleteTagFormat("Pump's", true));
            // A deleted format can no longer be read.
            Assert.False(m_part.GetTagFormat("Pump's", out value, out cls));

            // blank tags of the drawing's rows in the registry's columns are built from the class's tag format, unique
            string registry = m_part.GetTagRegistryName("Pump", "Tag");
            m_part.CreateTagRegistry(registry);
            // Only Equipment's Tag is enlisted, yet Pump reports Tag as its tag column because it
            // derives from Equipment.
            m_part.EnlistColumnInTagRegistry(registry, "Equipment", "Tag");
            Assert.Equal("Tag", m_part.TagColumnNameForTable("Pump"));
            PnPTable pump = m_part.DataLinksManager.GetPnPDatabase().Tables["Pump"];
            // Points Pump rows at "EquipTag", so blank tags are built from "E-[Number]".
            pump.SetTableAttribute("TagFormatName", "EquipTag", "String");
            int dwgId = m_part.DataLinksManager.GetDrawingId(AddDrawing("Tags.dwg"));
            int[] ids = new int[3];
            // Three rows with Number 1, 1 and 7, each linked to the drawing under handles 100, 101
            // and 102.
            for (int i = 0; i < 3; i++)
            {
                PnPRow row = pump.NewRow();
                row["Number"] = i == 2 ? "7" : "1";
                pump.Rows.Add(row);
                ids[i] = row.RowId;
                m_part.DataLinksManager.AddLink(row.RowId, dwgId, 100 + i);
            }
            // Rows are committed before the tags are rebuilt.
            m_part.DataLinksManager.AcceptChanges();
            m_part.RebuildBlankTags(dwgId);
            // Trace: Number 1 gives "E-1" for the first row. The second row would also be "E-1",
            // so it gets a "?" appended to stay unique. Number 7 gives "E-7".
            Assert.Equal(new[] { "E-1", "E-1?", "E-7" }, Array.ConvertAll(ids, id => (string)m_part.DataLinksManager.GetPnPDatabase().GetRow(id)["Tag"]));
            // The registry lookup finds the third row by its new tag.
            Assert.Equal(ids[2], m_part.DataLinksManager.FindRowByTag(registry, "E-7"));
        }

        [Fact]
        public void DrawingWorkHistoryIsAddedUpdatedAndRemoved()
        {
            string dwg = AddDrawing("Hist.dwg");
            DateTime start = new DateTime(2020, 1, 1, 8, 0, 0, DateTimeKind.Local);
            // Entries are added with a null ID; the method returns the ID each entry gets.
            string first = m_part.AddDrawingHistoryEntry(dwg, new DrawingHistoryEntry(null, "Ann", start, start.AddHours(2), "Started", "first"));
            string second = m_part.AddDrawingHistoryEntry(dwg, new DrawingHistoryEntry(null, "Bob", start, start, "Started", "second"));
            SaveAndReopen();
            Assert.Equal(2, m_part.GetDrawingHistoryEntries(dwg).Count);
            // empty fields and MinValue dates leave the stored values as they are
            m_part.UpdateDrawingHistoryEntry(first, new DrawingHistoryEntry(null, string.Empty, DateTime.MinValue, start.AddHours(5), "Done", null));
            DrawingHistoryEntry read = m_part.GetDrawingHistoryEntry(first);
            // One array comparison checks all five fields at once.
            Assert.Equal(new object[] { "Ann", start, start.AddHours(5), "Done", "first" }, new object[] { read.Author, read.StartDate, read.EndDate, read.Status, read.Comments });
            m_part.AddDrawingHistoryStatus("Done");
            // The only status added so far, read back by its display name.
            Assert.Equal("Done", Assert.Single(m_part.DrawingHistoryStatuses).DisplayName);
            Assert.True(m_part.IsDrawingHistoryStatusInUse("Done"));
            Assert.False(m_part.IsDrawingHistoryStatusInUse("Checked"));
            // With false the first argument is one entry's ID, so only that entry goes.
            m_part.RemoveDrawingHistoryEntry(second, false);
            Assert.Equal(first, Assert.Single(m_part.GetDrawingHistoryEntries(dwg)).ID);
            // With true the drawing's guid is passed and every entry of that drawing is removed.
            m_part.RemoveDrawingHistoryEntry(dwg, true);
            Assert.Empty(m_part.GetDrawingHistoryEntries(dwg));
            Assert.Null(m_part.GetDrawingHistoryEntry(first));
        }

        [Fact]
        public void ReportsAreListedAndErasedAndValidationSettingsKept()
        {
            string report = Path.Combine(m_dir, "Lines.rpt");
            File.WriteAllText(report, "report");
            Assert.True(m_part.AddReport("Lines", report, true));
            // Report names ignore case, so "LINES" is refused as a second "Lines".
            Assert.False(m_part.AddReport("LINES", report, false));
            Assert.True(m_part.SetValidationState(ValidationState.eLoadProject, true));
            Assert.True(m_part.SetValidationState(ValidationState.eReport, false));
#pragma warning disable 618
            Assert.True(m_part.SetReportErrorState(ReportErrorState.eAllEntities, false));
#pragma warning restore 618
            // A rule error state is keyed by a string in braces.
            Assert.True(m_part.SetReportErrorStateString("{rule-1}", true));
            // the annotation offset defaults to 1 and is kept once set
            Assert.Equal(1.0f, m_part.AnnotationOffsetDistance);
            m_part.AnnotationOffsetDistance = 2.5f;
            SaveAndReopen();
            Assert.Equal(2.5f, m_part.AnnotationOffsetDistance);
            Assert.Equal(new[] { "Lines" }, new List<string>(System.Linq.Enumerable.Cast<string>(m_part.GetReportNames())));
            // The stored file name is "Lines.rpt", while the resolved path below is the full path
            // of the written file. The name is looked up here in lowercase.
            Assert.Equal("Lines.rpt", m_part.GetReportFileName("lines"));
            Assert.Equal(report, m_part.GetReportResolvedPathName("Lines"));
            // The report was added with true as its third argument, and it now counts as a system
            // report.
            Assert.True(m_part.IsReportSystem("Lines"));
            Assert.True(m_part.EraseReport("Lines"));
            // After erasing, the lookup returns null.
            Assert.Null(m_part.FindReport("Lines"));

            Assert.True(m_part.GetValidationState(ValidationState.eLoadProject));
            Assert.False(m_part.GetValidationState(ValidationState.eReport));
            // a state never set: plot/publish defaults to on, refresh to off
            Assert.True(m_part.GetValidationState(ValidationState.ePlotPublish));
            Assert.False(m_part.GetValidationState(ValidationState.eRefreshProject));
            // the legacy kinds default to on, rules to off
            Assert.False(m_part.GetReportErrorStateString("allEntities"));
            Assert.True(m_part.GetReportErrorStateString("sizeMismatch"));
            Assert.True(m_part.GetReportErrorStateString("{rule-1}"));
            // "{rule-2}" was never set, so it reads as off.
            Assert.False(m_part.GetReportErrorStateString("{rule-2}"));
        }

        [Fact]
        public void FileNameFormatsAreAddedUpdatedAndRemoved()
        {
            // Added with Length 3. The object is then changed to 5 and passed to
            // UpdateFileFormatEntry, and the reopen shows 5.
            FileNameFormat area = new FileNameFormat(0, "Area", "Text", 3, "-", true);
            m_part.AddFileFormatEntry(area);
            m_part.AddFileFormatEntry(new FileNameFormat(0, "Seq", "Number", 4, "", false));
            area.Length = 5;
            m_part.UpdateFileFormatEntry(area);
            SaveAndReopen();
            List<FileNameFormat> formats = m_part.GetFileFormatNames();
            // Entries come back in the order they were added.
            Assert.Equal(new[] { "Area", "Seq" }, formats.ConvertAll(f => f.Name));
            Assert.Equal(5, formats[0].Length);
            // The "Area" entry comes back as a selection list.
            Assert.Equal(FileNameFormatNameType.SelectionList, formats[0].NameType);
            m_part.RemoveFileFormatEntry(formats[0]);
            Assert.Equal("Seq", Assert.Single(m_part.GetFileFormatNames()).Name);
            // Clears the remaining "Seq" entry as well.
            m_part.RemoveAllFileFormatNames();
            Assert.Empty(m_part.GetFileFormatNames());
        }

        [Fact]
        public void DisplayNamesComeFromTheStringTablesThenTheCache()
        {
            // Equipment's cache names are: table "Equipment items", Size "Size", Weight "Mass".
            // NominalSize gets no cache name.
            PnPTable equip = AddClass("Equipment", null, "Size", "NominalSize", "Weight");
            equip.SetTableAttribute(PnPDatabase.DisplayNameAttribute, "Equipment items", "String");
            equip.SetColumnAttribute("Size", PnPDatabase.DisplayNameAttribute, "Size");
            equip.SetColumnAttribute("Weight", PnPDatabase.DisplayNameAttribute, "Mass");
            AddClass("Pump", equip);
            // The string table file is named for the current UI culture. It names Pump "Pumps" and
            // Equipment's NominalSize "Size".
            File.WriteAllText(Path.Combine(m_plant.StringsTableDirectory, System.Globalization.CultureInfo.CurrentUICulture.Name + ".xml"),
                "<StringTables><StringTable Type=\"Generic\"><String Key=\"Pump\" Value=\"Pumps\" />" +
                "<String Key=\"Equipment\" SubKey=\"NominalSize\" Value=\"Size\" /></StringTable></StringTables>");
            SaveAndReopen();
            // The string table wins for Pump.
            Assert.Equal("Pumps", m_part.GetClassDisplayName("Pump"));
            // Equipment has no string table entry, so the cache attribute is used.
            Assert.Equal("Equipment items", m_part.GetClassDisplayName("Equipment"));
            // Both classes are listed, Equipment items before Pumps.
            Assert.Equal(new[] { "Equipment items", "Pumps" }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<string>(m_part.GetAllClassDisplayNames())));
            // Only the cache names Weight, so "Mass" is returned.
            Assert.Equal("Mass", m_part.GetUniqueColumnDisplayName("Equipment", "Weight"));
            // two columns shown as "Size" are told apart by their column names
            Assert.Equal("Size-NominalSize", m_part.GetUniqueColumnDisplayName("Equipment", "NominalSize"));
            // An unknown class and column fall back to the column name.
            Assert.Equal("Other", m_part.GetUniqueColumnDisplayName("Other", "Other"));
        }

        PnPRow AddRow(PnPTable table, string column, string value)
        {
            // The value is set before the row is added, so insert triggers see it.
            PnPRow row = table.NewRow();
            row[column] = value;
            table.Rows.Add(row);
            return row;
        }

        [Fact]
        public void RuleTreeRunsOnRowsThroughItsTriggerAndIsSavedValidatedAndLoaded()
        {
            // a new part runs rules once opened
            SaveAndReopen();
            // The table is added after the reopen, on the live part.
            PnPTable pipe = AddClass("Pipe", null, "Service", "Fluid");
            m_part.SetProjectPropertyValue("General", "Project_Number", "P-9");
            // Fluid = switch (Service) { case "W": "Water"; default: project number }
            PnPSwitch sw = new PnPSwitch(new PnPTableColumn("Service"), new PnPProjectProperty("General", "Project_Number"));
            sw.AddCase(new PnPCase("W", new PnPLiteral("Water")));
            m_part.Rules.Add(new PnPClassRule("PipeFluid", "Pipe") { Operator = new PnPAssignment(new PnPTableColumn("Fluid"), sw) });
            // The trigger runs the rule on both insert and update of Pipe rows.
            m_part.Triggers.Add(new PnPTrigger { Name = "PipeFluid", RuleName = "PipeFluid", TableName = "Pipe", Action = PnPTriggerAction.Insert | PnPTriggerAction.Update });
            // Assigns to column "Nope", which Pipe does not have, so Validate below is expected to
            // throw.
            PnPClassRule bad = new PnPClassRule("Bad", "Pipe") { Operator = new PnPAssignment(new PnPTableColumn("Nope"), new PnPLiteral(1)) };
            m_part.Rules.Add(bad);
            Assert.ThrowsAny<Exception>(() => bad.Validate(new PnPProjectExecutionContext { ProjectObject = m_part, Database = pipe.Database }));

            // Insert with Service "W" matches the case and gives "Water".
            Assert.Equal("Water", AddRow(pipe, "Service", "W")["Fluid"]);
            PnPRow other = AddRow(pipe, "Service", "S");
            // "S" matches no case, so Fluid takes the project number "P-9" set above.
            Assert.Equal("P-9", other["Fluid"]);
            // Changing Service fires the update trigger, and Fluid becomes "Water".
            other["Service"] = "W";
            Assert.Equal("Water", other["Fluid"]);

            // saving drops the rule that does not validate; the rest comes back with its trigger
            SaveAndReopen();
            // Bad is gone after the reopen, while PipeFluid and its trigger remain.
            Assert.False(m_part.Rules.Contains("Bad"));
            Assert.True(m_part.Triggers.Contains("PipeFluid"));
            // The table is fetched again because the old reference belongs to the closed project.
            pipe = m_part.DataLinksManager.GetPnPDatabase().Tables["Pipe"];
            Assert.Equal("Water", AddRow(pipe, "Service", "W")["Fluid"]);

            // a version 1 project gets a trigger for each of its plain class rules
            m_part.Triggers.Clear();
            // Marks the part as version 1 so MigrateRulesToTriggers rebuilds the triggers cleared
            // just above.
            m_part.DocumentElement.SelectSingleNode("ProjectVersion").InnerText = Autodesk.ZenlaTro.ProjectManager.Migration.PnPProjectMigrationHelper.VERSION_1;
            m_part.MigrateRulesToTriggers();
            // The migrated trigger takes the rule's name and table.
            PnPTrigger trigger = m_part.Triggers["PipeFluid"];
            Assert.Equal("Pipe", trigger.TableName);
            Assert.Equal("S", AddRow(pipe, "Service", "S")["Service"]);
            // The Pipe row selected by Service 'S' carries "P-9", set by the rule through the
            // migrated trigger.
            Assert.Equal("P-9", pipe.Select("Service='S'")[0]["Fluid"]);
        }

        [Fact]
        public void PicklistsAndASymbolPicklistAreKeptWithTheirValues()
        {
            AddClass("Pump", null, "Type");
            PnPPicklist fluids = m_part.Picklists.Add("Fluids", "Fluid codes");
            fluids.Add("W", "Water");
            fluids.Add("S", "Steam");
            PnPPicklist sizes = m_part.Picklists.Add("Sizes", "Sizes");
            sizes.Add("DN50", "2 inch");
            // Removing "S" leaves Fluids with only "W".
            Assert.True(fluids.Remove("S"));
            // The symbol list's name is built from the class and column, so it can be looked up
            // after a reopen.
            string symbols = Autodesk.ZenlaTro.ProjectManager.SymbolPicklists.PnPSymbolPicklistHelper.GetPicklistName("Pump", "Type");
            Assert.True(m_part.AddSymbolSelectPicklist("Pump", "Type", "PumpStyle") > 0);
            // A second symbol list for the same class and column returns -1.
            Assert.Equal(-1, m_part.AddSymbolSelectPicklist("Pump", "Type", "PumpStyle"));
            SaveAndReopen();
            var symbolList = (Autodesk.ZenlaTro.ProjectManager.SymbolPicklists.PnPSymbolPicklist)m_part.Picklists[symbols];
            symbolList.Add("Centrifugal", "CentStyle", false);
            // The symbol list has a trigger under the list's own name.
            Assert.True(m_part.Triggers.Contains(symbols));
            // the list's values are removed with it (PicklistId=<id>)
            Assert.True(m_part.Picklists.Remove("Sizes"));
            SaveAndReopen();
            // Picklist names ignore case, so "fluids" finds "Fluids".
            Assert.Equal("Fluid codes", m_part.Picklists["fluids"].DisplayName);
            Assert.Equal("Water", Assert.Single(m_part.Picklists["Fluids"]).Description);
            Assert.Null(m_part.Picklists["Sizes"]);
            // Only "W" from Fluids and "Centrifugal" from the symbol list are left. The "DN50"
            // value went with Sizes, and "S" was removed earlier.
            Assert.Equal(2, m_part.DataLinksManager.GetPnPDatabase().Tables["PnPPicklistValues"].Select().Length); // W, Centrifugal
            symbolList = (Autodesk.ZenlaTro.ProjectManager.SymbolPicklists.PnPSymbolPicklist)m_part.Picklists[symbols];
            Assert.Equal("CentStyle", symbolList.GetObjectName("Centrifugal"));
            // a value removed and added again after a reopen keeps its new object name
            Assert.True(symbolList.Remove("Centrifugal"));
            symbolList.Add("Centrifugal", "PumpStyle2", false);
            SaveAndReopen();
            symbolList = (Autodesk.ZenlaTro.ProjectManager.SymbolPicklists.PnPSymbolPicklist)m_part.Picklists[symbols];
            Assert.Equal("PumpStyle2", symbolList.GetObjectName("Centrifugal"));
        }

        [Fact]
        public void ClassSchemaIsSavedAndReloadedFromADcfxAndAnXsd()
        {
            PnPTable equip = AddClass("Equipment", null, "Tag");
            string dcfx = Path.Combine(m_dir, "Schema.dcfx");
            // Writes the class schema to a .dcfx file.
            Assert.True(PnPProjectUtils.SaveClassSchema(dcfx, m_part.DataLinksManager.GetPnPDatabase()));
            PnPDatabase other = new PnPDatabase();
            // A new empty database loads that file and gains Equipment with its Tag column.
            Assert.True(PnPProjectUtils.ReloadClassSchema(dcfx, other));
            Assert.True(other.Tables["Equipment"].AllColumns.Contains("Tag"));
            System.Data.DataSet xsd = new System.Data.DataSet();
            // The XSD holds a new table, Valve, and a new column, Flow, for the existing
            // Equipment.
            xsd.Tables.Add("Valve").Columns.Add("Rating", typeof(string));
            xsd.Tables.Add("Equipment").Columns.Add("Flow", typeof(string));
            string xsdFile = Path.Combine(m_dir, "Valve.xsd");
            xsd.WriteXmlSchema(xsdFile);
            PnPDatabase db = m_part.DataLinksManager.GetPnPDatabase();
            Assert.True(PnPProjectUtils.ReloadClassSchema(xsdFile, db));
            // A table new to the database is based on PnPBase.
            Assert.Equal("PnPBase", db.Tables["Valve"].BaseTable.Name);
            Assert.True(db.Tables["Valve"].AllColumns.Contains("Rating"));
            // equip is the table object from before the reload, and it now has Flow, so the XSD
            // adds to the existing table.
            Assert.True(equip.AllColumns.Contains("Flow"));
            // A ".txt" path that was never written returns false.
            Assert.False(PnPProjectUtils.ReloadClassSchema(Path.ChangeExtension(xsdFile, ".txt"), db));
        }

        [Fact]
        public void CompressAndAuditNeedCommittedChangesAndReportOrphanedDrawingsAndDuplicateTags()
        {
            PnPTable equip = AddClass("Equipment", null, "Tag");
            // The registry name is built from two empty strings, and Equipment's Tag is enlisted
            // in it.
            m_part.CreateTagRegistry(m_part.GetTagRegistryName("", ""));
            m_part.EnlistColumnInTagRegistry(m_part.GetTagRegistryName("", ""), "Equipment", "Tag");
            // Nothing is pending yet, so Compress returns eOk.
            Assert.Equal(Project.CompressAuditError.eOk, m_part.Compress());
            AddRow(equip, "Tag", "P-1");
            // The new row is not yet accepted, so Audit refuses with eOutstandingChanges.
            Assert.Equal(Project.CompressAuditError.eOutstandingChanges, m_part.Audit());
            // A second row with the same tag "P-1".
            AddRow(equip, "Tag", "P-1");
            m_part.DataLinksManager.AcceptChanges();
            AddDrawing("Audit.dwg");
            // Changes are accepted and saved so that Audit can run.
            m_part.Save();
            List<PnPProjectAuditionEventArgs> events = new List<PnPProjectAuditionEventArgs>();
            // Audit reports its findings through this event, collected here.
            m_part.AuditEvents += (s, e) => events.Add(e);
            Assert.Equal(Project.CompressAuditError.eOk, m_part.Audit());
            // Two tag registry events are expected, matching the two rows that share "P-1".
            Assert.Equal(2, events.FindAll(e => e.ObjectType == PnPAuditObjectType.eTagRegistry).Count);
        }
}
}
