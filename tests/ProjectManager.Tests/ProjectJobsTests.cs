using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;
using Xunit;

namespace ProjectManager.Tests
{
    /// <summary>
    /// The library's jobs run as the example joins them: a plant project created from the shipped
    /// template, its Misc part worked on, saved, and opened again.
    /// </summary>
    public class ProjectJobsTests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "pmtest-" + Guid.NewGuid().ToString("N"));
        PlantProject m_plant;
        Project m_part;

        public ProjectJobsTests()
        {
            PnPProjectPartFactoryRegistry.Register(MiscProject.PartName, new MiscProjectFactory());
            string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", "Project.xml");
            PlantProject tmp = PlantProject.LoadProject(template);
            Project tpart = tmp.ProjectParts[MiscProject.PartName];
            m_plant = PlantProject.CreateProject("Plant1", "First plant", m_dir, new Dictionary<string, string>(),
                new Dictionary<string, PnPDatabaseLink> { { "Misc", new PnPDatabaseLink(tpart.DataCacheFile) } }, tmp);
            tmp.Close();
            PlantApplication.CurrentProject = m_plant;
            m_part = m_plant.ProjectParts[MiscProject.PartName];
        }

        public void Dispose()
        {
            m_plant.Close();
            PlantApplication.CurrentProject = null;
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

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
            Assert.Equal("4", PlantProject.GetProjectVersion(file));
            SaveAndReopen();
            Assert.Equal("Plant1", m_plant.Name);
            Assert.Equal("First plant", m_plant.Description);
            Assert.Equal(1, m_plant.ProjectParts.Count);
            Assert.Equal("Plant1", m_part.ProjectName);
            Assert.Equal("First plant", m_part.ProjectDescription);
            Assert.Equal(string.Empty, PlantProject.GetProjectVersion(Path.Combine(m_dir, "none.xml")));
        }

        [Fact]
        public void PartReloadsSavesDiscardsAndSwitchesLockMode()
        {
            m_part.SetProjectPropertyValue("General", "Project_Number", "P-1");
            Assert.True(m_part.Save());
            m_part.SetProjectPropertyValue("General", "Project_Number", "P-2");
            m_part.DiscardChanges();
            string value;
            Assert.True(m_part.GetPropertyValue(CategoryType.eProject, "General", "Project_Number", out value));
            Assert.Equal("P-1", value);
            Assert.True(m_part.Reload());
            SaveAndReopen();
            Assert.True(m_part.GetPropertyValue(CategoryType.eProject, "General", "Project_Number", out value));
            Assert.Equal("P-1", value);
            // an opened part holds its cache exclusively until it lets others share it
            Assert.Equal(PnPDatabaseMode.Exclusive, m_part.Mode);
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
            Assert.True(m_part.AddProjectProperty(prop));
            Assert.True(m_part.SetProjectPropertyValue(prop, "Oslo"));
            SaveAndReopen();
            Assert.True(m_part.ProjectCategoryExists("Site"));
            ProjectProperty read = m_part.GetProjectPropertyMetadata("Site", "City");
            Assert.Equal("Oslo", m_part.GetProjectPropertyValue(read));
            Assert.True(m_part.RemoveProjectProperty(read));
            Assert.False(m_part.IsProjectPropertyExist(read));
            Assert.True(m_part.RemoveProjectCategory(new ProjectCategory("Site", "Site")));
            Assert.False(m_part.ProjectCategoryExists("Site"));
        }
    }
}
