/*
 * Upgrades content files to the current version and warns the user about files that still need
 * upgrading. MigrateFiles walks the file list behind a progress dialog and calls
 * UpgradeHelper.CopyAndUpgrade for each file, passing UpgradeEventHandler as the callback. When
 * the upgrader needs an older release's content folder, the handler asks the user. It caches the
 * answer per version in s_verpath and records a cancel in s_canceled, which MigrateFiles checks
 * after each file. MigrateFiles resets both statics at the start and end of a run, so they hold
 * state for one migration only. CheckAndNotifyFileVersions lists spec and catalog files flagged
 * for upgrade in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Forms;
using Autodesk.ZenlaTro.ContentUpgrade;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    class VersionUtilities
    {
        /// <summary>
        /// Set by the handler when the user dismisses a prompt; MigrateFiles stops as soon as it
        /// sees it.
        /// </summary>
        static bool s_canceled = false;
        /// <summary>
        /// Maps a content version string to the folder the user chose, or to an empty string when
        /// the user took the second option, so each version is asked about at most once per run.
        /// </summary>
        static Dictionary<string, string> s_verpath = new Dictionary<string, string>();

        private static void UpgradeEventHandler(CopyAndUpgradeEventArgs args)
        {
            // Only requests for an older content folder are handled; every other event returns
            // without changes.
            if (args.Type != CopyUpgradeEventType.ContentFolderAccessNeeded)
            {
                return;
            }

            string verpath = string.Empty;
            // A cached answer is reused without asking again, including an empty one.
            if (s_verpath.TryGetValue(args.Version, out verpath))
            {
                args.ContentPath = verpath;
                return;
            }

            string plantProject = string.Empty;
            string version = args.Version;
            // Versions other than these two leave plantProject empty, so the formatted texts carry
            // no release name.
            if (string.CompareOrdinal(version, ContentVersion.PLANT2010) == 0)
            {
                plantProject = Resources.IDS_MIGRATE_PLANT2010;
            }
            else if (string.CompareOrdinal(version, ContentVersion.PLANT2011) == 0)
            {
                plantProject = Resources.IDS_MIGRATE_PLANT2011;
            }

            StringCollection contentOptions = new StringCollection();
            contentOptions.Add(string.Format(Resources.IDS_MIGRATE_ORIG_CONTENT_NEEDED_OP1, plantProject));
            contentOptions.Add(Resources.IDS_MIGRATE_ORIG_CONTENT_NEEDED_OP2);

            StringCollection emptyStringCollection = new StringCollection();
            TaskDialog_Enhanced td = new TaskDialog_Enhanced(Resources.IDS_MIGRATE_ORIG_CONTENT_NEEDED_TITLE,
                                                             Resources.IDS_MIGRATE_ORIG_CONTENT_NEEDED_HEADER,
                                                             string.Format(Resources.IDS_MIGRATE_ORIG_CONTENT_NEEDED_DESC, plantProject),
                                                             MessageBoxImage.Warning,
                                                             contentOptions,
                                                             emptyStringCollection,
                                                             true);
            bool? showDialog = td.ShowDialog();
            // Only an explicit false counts as a cancel; a null result falls through to the option
            // checks.
            if (showDialog == false)
            {
                s_canceled = true;
                args.Cancel = true;
                return;
            }

            // Option 0 lets the user browse to the original content folder.
            if (td.SelectedOption == 0)
            {
                var FBD = new FolderBrowserDialog();
                FBD.Description = string.Format(Resources.IDS_MIGRATE_ORIG_FOLDER_SELECT, plantProject);
                FBD.RootFolder = System.Environment.SpecialFolder.MyComputer;
                FBD.ShowNewFolderButton = false;
                if (FBD.ShowDialog() != DialogResult.OK)
                {
                    s_canceled = true;
                    args.Cancel = true;
                    return;
                }
                args.ContentPath = FBD.SelectedPath;
                // Caching the path lets later files of the same version reuse it.
                s_verpath[args.Version] = FBD.SelectedPath;
            }
            // Option 1 caches an empty path and leaves args.ContentPath as it was.
            if (td.SelectedOption == 1)
            {
                s_verpath[args.Version] = string.Empty;
                return;
            }
        }

        public static bool MigrateFiles(Window owner, string destfolderroot, string[] fnames)
        {
            if (fnames == null || fnames.Length == 0)
            {
                return false;
            }

            // Clearing here keeps answers from an earlier run from being reused.
            s_canceled = false;
            s_verpath.Clear();

            int failed = 0, success = 0, unchanged = 0;
            ProgressDialog pd = null;
            try
            {
                int totalcount = fnames.Length;
                Upgrader upgr = ContentVersion.CurrentUpgrader();
                foreach (string fname in fnames)
                {
                    try
                    {
                        string instancePath = string.Empty;
                        // The progress dialog is created on the first file only.
                        if (pd == null)
                        {
                            pd = new ProgressDialog();
                            pd.Owner = owner;
                            // Each file advances the bar by an equal share; with 4 files, each
                            // step is 25.
                            pd.ProgressIncrement = 100.0 / totalcount;
                            pd.SetMainOperationText(Resources.IDS_MIGRATION_PROGRESS);
                            pd.Show();
                        }
                        pd.ProgressStep();
                        pd.SetSubOperationText(fname);
                        pd.UpdateLayout();
                        string migrateFile = UpgradeHelper.CopyAndUpgrade(upgr, fname, instancePath, destfolderroot, true, UpgradeEventHandler);
                        // A cancel from the handler ends the whole run with false. The finally
                        // block still completes the progress, and no summary message is shown.
                        if (s_canceled)
                        {
                            return false;
                        }
                        // An empty result counts as failed, and a result equal to the source name
                        // counts as up to date. Anything else counts as migrated.
                        if (string.IsNullOrEmpty(migrateFile))
                        {
                            ++failed;
                        }
                        else if (string.Compare(migrateFile, fname) == 0)
                        {
                            ++unchanged;
                        }
                        else
                        {
                            ++success;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // An exception fails only the current file; its message is shown and the
                        // loop goes on.
                        ++failed;
                        pd.SetSubOperationText(ex.Message);
                        pd.UpdateLayout();
                    }
                }
            }
            finally
            {
                // Runs whether the loop ends normally, by cancel or by an exception.
                pd.ProgressStepComplete();
                s_canceled = false;
                s_verpath.Clear();
            }

            // Successful files alone produce no message; otherwise the up-to-date and failed
            // counts are joined into one text.
            if (unchanged > 0 || failed > 0)
            {
                string information = string.Empty;
                if (unchanged > 0)
                {
                    information += string.Format(Resources.IDS_MIGRATION_FILES_UP_TO_DATE, unchanged);
                }
                if (failed > 0)
                {
                    information += string.Format(Resources.IDS_MIGRATION_FILES_FAILED, failed);
                }
                System.Windows.MessageBox.Show(owner, information, Resources.IDS_MIGRATION_FILES_FAILED_HEADER);
            }
            // True when at least one file was migrated, even if others failed.
            return success > 0;
        }

        /// <summary>
        /// A file is listed only when the second entry of its array is 0; the first entry picks the
        /// group, 1 for specs and 2 for catalogs, and any other value is ignored. For example, key
        /// "a" with [2,0] goes under catalogs, while [2,1] is skipped.
        /// </summary>
        public static bool CheckAndNotifyFileVersions(Dictionary<string, int[]> files)
        {
            bool notified = false;
            if (files == null)
            {
                return false;
            }
            StringCollection reqUpgradeSpecFiles = new StringCollection();
            StringCollection reqUpgradeCatalogFiles = new StringCollection();
            foreach (var item in files)
            {
                if(item.Value[1] == 0)
                {
                    if (item.Value[0] == 1)
                    {
                        reqUpgradeSpecFiles.Add(item.Key);
                    }
                    else if (item.Value[0] == 2)
                    {
                        reqUpgradeCatalogFiles.Add(item.Key);
                    }
                }
            }

            if (reqUpgradeSpecFiles.Count > 0 || reqUpgradeCatalogFiles.Count > 0)
            {
                StringCollection msgs = new StringCollection();
                if(reqUpgradeSpecFiles.Count > 0)
                {
                    msgs.Add(Resources.IDS_MIGRATE_SPECS);
                    foreach (string spec in reqUpgradeSpecFiles)
                    {
                        msgs.Add(spec);
                    }
                }
                if (reqUpgradeCatalogFiles.Count > 0)
                {
                    // A blank line separates the catalog group from the specs only when specs were
                    // listed.
                    if (msgs.Count > 0)
                    {
                        msgs.Add(string.Empty);
                    }
                    msgs.Add(Resources.IDS_MIGRATE_CATALOGS);
                    foreach (string catalog in reqUpgradeCatalogFiles)
                    {
                        msgs.Add(catalog);
                    }
                }
                new UpgradeMigrationRequiredDialog(msgs).ShowDialog();
                // The method returns true only when the dialog was shown.
                notified = true;
            }
            return notified;
        }
    }
}
