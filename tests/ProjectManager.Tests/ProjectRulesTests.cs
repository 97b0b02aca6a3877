/*
 * Tests three project rules. A drawing path stored in XML follows a moved project through its
 * relative form and otherwise falls back to the other stored forms. Only known project file
 * versions count as supported. Picklist providers make symbol picklists only for the symbol type
 * and a symbol picklist name, and read-only picklists refuse changes.
 */
using System;
using System.IO;
using System.Xml;
using Autodesk.ZenlaTro.ProjectManager;
using Autodesk.ZenlaTro.ProjectManager.Migration;
using Autodesk.ZenlaTro.ProjectManager.SymbolPicklists;
using Xunit;

namespace ProjectManager.Tests
{
    public class ProjectRulesTests
    {
        static string NewDirectory()
        {
            // A new GUID-named folder under the temp path keeps each test's files apart from other
            // runs.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void StoredPathsFollowAMovedProjectAndFallBackWhenMissing()
        {
            string root = NewDirectory();
            string project = Path.Combine(root, "Plant");
            Directory.CreateDirectory(Path.Combine(project, "Drawings"));
            string drawing = Path.Combine(project, "Drawings", "A.dwg");
            File.WriteAllText(drawing, "x");

            XmlDocument doc = new XmlDocument();
            XmlNode node = doc.AppendChild(doc.CreateElement("File"));
            // Stores the drawing in several forms on the node; the relative one is kept against
            // the project folder, as the next assertion shows.
            FileHelper.SetPathInXmlnode(doc, project, ref node, drawing);
            Assert.Equal(Path.Combine("Drawings", "A.dwg"), node.Attributes["relativeFileName"].Value);

            // the project moves: the relative form finds the file in its new place
            string moved = Path.Combine(root, "Moved");
            Directory.Move(project, moved);
            bool bExists = false;
            // Resolving against the new project folder joins it with the stored relative form and
            // finds the file, so bExists turns true.
            Assert.Equal(Path.Combine(moved, "Drawings", "A.dwg"), FileHelper.ResolveRelativeFileName(moved, node, ref bExists));
            Assert.True(bExists);

            // nothing exists any more: the first form given comes back, marked missing
            Directory.Delete(root, true);
            Assert.Equal(Path.Combine(moved, "Drawings", "A.dwg"), FileHelper.ResolveRelativeFileName(moved, node, ref bExists));
            Assert.False(bExists);
            // A node with no stored path resolves to null.
            Assert.Null(FileHelper.ResolveFileName(moved, doc.CreateElement("Empty")));


            // only the network form still reaches the file: it is the one resolved
            string share = NewDirectory();
            File.WriteAllText(Path.Combine(share, "A.dwg"), "x");
            // Setting the value of an existing "uncFileName" attribute shows that SetPathInXmlnode
            // also wrote that form. Pointing it at a live copy makes it the only form that still
            // reaches a file.
            node.Attributes["uncFileName"].Value = Path.Combine(share, "A.dwg");
            Assert.Equal(Path.Combine(share, "A.dwg"), FileHelper.ResolveRelativeFileName(moved, node, ref bExists));
            Assert.True(bExists);
            Directory.Delete(share, true);
        }

        [Fact]
        public void OnlyKnownProjectVersionsAreSupported()
        {
            string dir = NewDirectory();
            string file = Path.Combine(dir, "Project.xml");
            // Version 4 is supported.
            File.WriteAllText(file, "<Project><ProjectVersion>4</ProjectVersion></Project>");
            Assert.True(PnPProjectMigrationHelper.IsSupportedVersion(PlantProject.GetProjectVersion(file)));
            // A project file without a ProjectVersion element reads as VERSION_0, which is also
            // supported.
            File.WriteAllText(file, "<Project />");
            Assert.Equal(PnPProjectMigrationHelper.VERSION_0, PlantProject.GetProjectVersion(file));
            Assert.True(PnPProjectMigrationHelper.IsSupportedVersion(PlantProject.GetProjectVersion(file)));
            // Version 5 is not supported.
            File.WriteAllText(file, "<Project><ProjectVersion>5</ProjectVersion></Project>");
            Assert.False(PnPProjectMigrationHelper.IsSupportedVersion(PlantProject.GetProjectVersion(file)));
            // A missing file reads as an empty string, and a null version is not supported.
            Assert.Equal(string.Empty, PlantProject.GetProjectVersion(Path.Combine(dir, "missing.xml")));
            Assert.False(PnPProjectMigrationHelper.IsSupportedVersion(null));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PicklistProvidersMakeSymbolListsOnlyForTheirType()
        {
            PnPPicklistProvidersManager providers = new PnPPicklistProvidersManager(null);
            string name = PnPSymbolPicklistHelper.GetPicklistName("Pump", "Type");
            // The provider found by "symbolselect" makes a symbol picklist when given a name built
            // by GetPicklistName.
            PnPPicklist symbol = providers.Find("symbolselect").CreateInstance(Project.PicklistSymbol, name, "", false, 1);
            Assert.True(PnPSymbolPicklistHelper.IsSymbolPicklist(symbol));
            // Both conditions matter: the regular type with the symbol name, and the symbol type
            // with the plain name "Sizes", each give a list that is not a symbol picklist.
            Assert.False(PnPSymbolPicklistHelper.IsSymbolPicklist(providers.Find(Project.PicklistRegular).CreateInstance(Project.PicklistRegular, name, "", false, 2)));
            Assert.False(PnPSymbolPicklistHelper.IsSymbolPicklist(providers.Find(Project.PicklistSymbol).CreateInstance(Project.PicklistSymbol, "Sizes", "", false, 3)));
            // There is no provider for the end-connection type, so Find gives null.
            Assert.Null(providers.Find(Project.PicklistEndConnection));

            // values added locally are found ignoring case; a read-only list refuses changes
            PnPPicklist readOnly = providers.Find(Project.PicklistRegular).CreateInstance(Project.PicklistRegular, "Sizes", "", true, 4);
            // The three-argument Add with true goes through on the read-only list, unlike the
            // two-argument Add and the Remove below, which throw InvalidOperationException.
            readOnly.Add("DN50", "2 inch", true);
            Assert.True(readOnly.Contains("dn50"));
            Assert.Throws<InvalidOperationException>(() => readOnly.Add("DN80", "3 inch"));
            Assert.Throws<InvalidOperationException>(() => readOnly.Remove("DN50"));
        }
    }
}
