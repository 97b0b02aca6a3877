/*
 * Tests VersionUtilities against real spec files and the fake dialogs. Each test writes its spec
 * files into its own temporary folder, and the test's Dispose deletes that folder again. The fakes
 * keep their answers and records in static members shared across the test collection. The
 * constructor therefore resets the message list and the task dialog counter before each test, and
 * each test sets the dialog answer before calling MigrateFiles or CheckAndNotifyFileVersions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.ContentUpgrade;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    // VersionUtilities runs here compiled against the window fakes (WindowFakes/), whose answers the tests of the
    // collection share.
    [Collection("window fakes")]
    public class VersionUtilitiesTests : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder per instance; xUnit builds a new instance for every test, so
        /// tests never see each other's files.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public VersionUtilitiesTests()
        {
            Directory.CreateDirectory(m_dir);
            // These lists and counters are static and outlive a test; without the reset, an
            // earlier test's messages and dialog count would break the exact-equality asserts
            // below.
            System.Windows.MessageBox.Shown.Clear();
            TaskDialog_Enhanced.Count = 0;
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Writes NAME.pspx into the test folder and returns its path. A null version leaves
        /// whatever version OpenOrCreate gives; otherwise the Port table's VERSION attribute is
        /// set.
        /// </summary>
        private string Spec(string name, string version)
        {
            string file = Path.Combine(m_dir, name + ".pspx");
            PipePartSpecification spec = PipePartSpecification.OpenOrCreate(file);
            string current = spec.Version;
            if (version != null)
                spec.GetPartTable("Port").SetTableAttribute("VERSION", version, "String");
            // AcceptChanges comes before Close so the VERSION attribute is kept in the file that
            // is read back later.
            spec.AcceptChanges();
            spec.Close();
            return file;
        }

        [Fact]
        public void OlderFilesAreUpgradedIntoTheFolderAndTheOthersReported()
        {
            string current = Spec("Current", null);
            string old1 = Spec("Old2011", ContentVersion.PLANT2011);
            string old2 = Spec("Old2011b", ContentVersion.PLANT2011);
            string unknown = Spec("Unknown", "0.1");
            string dest = Path.Combine(m_dir, "Upgraded");
            // The task dialog fake answers with option 1 and returns true from ShowDialog.
            TaskDialog_Enhanced.Pick = 1;

            // The four inputs are one current file, two PLANT2011 files sharing one version
            // question, and one file with the unknown version "0.1".
            Assert.True(VersionUtilities.MigrateFiles(null, dest, new[] { current, old1, old2, unknown }));

            // The upgraded copy in dest is at the current version, while the source file stays at
            // PLANT2011.
            Assert.Equal(ContentVersion.CURRENT, ContentVersion.FileVersion(Path.Combine(dest, "Old2011.pspx")));
            Assert.Equal(ContentVersion.PLANT2011, ContentVersion.FileVersion(old1));
            // A file that is already current is not copied into dest.
            Assert.False(File.Exists(Path.Combine(dest, "Current.pspx")));
            // The answer for a version is asked once per run.
            Assert.Equal(1, TaskDialog_Enhanced.Count);
            // One summary message counts the skipped current file and the one that failed.
            Assert.Equal(new[] { "1 file(s) are already up to date.\n1 file(s) could not be upgraded.\n" }, System.Windows.MessageBox.Shown.ToArray());
        }

        [Fact]
        public void ClosingTheContentFolderQuestionCancelsTheRunAndNoFilesOrOnlyCurrentOnesUpgradeNothing()
        {
            // With Pick at -1, ShowDialog returns false, as when the dialog is closed without a
            // choice.
            TaskDialog_Enhanced.Pick = -1;
            // Cancelling returns false, creates no output folder and shows no message.
            Assert.False(VersionUtilities.MigrateFiles(null, Path.Combine(m_dir, "Up"), new[] { Spec("Old", ContentVersion.PLANT2010) }));
            Assert.False(Directory.Exists(Path.Combine(m_dir, "Up")));
            Assert.Empty(System.Windows.MessageBox.Shown);
            // An empty file list and a list holding only a current file both return false.
            Assert.False(VersionUtilities.MigrateFiles(null, m_dir, new string[0]));
            Assert.False(VersionUtilities.MigrateFiles(null, Path.Combine(m_dir, "Up"), new[] { Spec("Current", null) }));
        }

        [Fact]
        public void FilesThatAreNotCurrentAreListedSpecsFirst()
        {
            // Cleared so the assert reads only the text this call passes to the dialog.
            UpgradeMigrationRequiredDialog.Text = null;
            // The int pairs per file decide whether a file is listed. "b.pspx" with {1,1} is left
            // out, while "a.pspx" {1,0} and "cat.pcat" {2,0} are listed, with specs, a blank line,
            // then catalogs.
            Dictionary<string, int[]> files = new Dictionary<string, int[]>
            {
                { "cat.pcat", new[] { 2, 0 } },
                { "a.pspx", new[] { 1, 0 } },
                { "b.pspx", new[] { 1, 1 } },
            };
            Assert.True(VersionUtilities.CheckAndNotifyFileVersions(files));
            string[] text = new string[UpgradeMigrationRequiredDialog.Text.Count];
            UpgradeMigrationRequiredDialog.Text.CopyTo(text, 0);
            Assert.Equal(new[] { "Specs:", "a.pspx", "", "Catalogs:", "cat.pcat" }, text);
            // Returns false when no file needs listing, and also for a null dictionary.
            Assert.False(VersionUtilities.CheckAndNotifyFileVersions(new Dictionary<string, int[]> { { "b.pspx", new[] { 1, 1 } } }));
            Assert.False(VersionUtilities.CheckAndNotifyFileVersions(null));
        }
    }
}
