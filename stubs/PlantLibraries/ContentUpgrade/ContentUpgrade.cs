// Stand-in for the product's content upgrade library (Autodesk.ZenlaTro.ContentUpgrade): the content versions of spec and
// catalog files (the repository's VERSION attribute) and the upgrade of an older file into a destination folder.
using System;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.ContentUpgrade
{
    public enum CopyUpgradeEventType
    {
        /// <summary>The upgrade needs the content folder of the file's original release.</summary>
        ContentFolderAccessNeeded,
    }

    /// <summary>Asked of the caller during an upgrade; setting Cancel stops it.</summary>
    public class CopyAndUpgradeEventArgs : EventArgs
    {
        public CopyAndUpgradeEventArgs(CopyUpgradeEventType type, string version)
        {
            Type = type;
            Version = version;
        }

        public CopyUpgradeEventType Type { get; private set; }
        public string Version { get; private set; }
        public string ContentPath { get; set; }
        public bool Cancel { get; set; }
    }

    public delegate void CopyAndUpgradeEventHandler(CopyAndUpgradeEventArgs args);

    public static class ContentVersion
    {
        public const string PLANT2010 = "0.8";
        public const string PLANT2011 = "0.9";
        /// <summary>The version this release writes (and a repository without a VERSION attribute has).</summary>
        public const string CURRENT = "1.0";

        private static readonly string[] s_known = { PLANT2010, PLANT2011, CURRENT };

        public static bool IsCurrentVersion(string version)
        {
            return string.CompareOrdinal(version, CURRENT) == 0;
        }

        public static bool IsKnownVersion(string version)
        {
            return Array.IndexOf(s_known, version) >= 0;
        }

        /// <summary>The version of a spec or catalog file; empty when there is no such file.</summary>
        public static string FileVersion(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return string.Empty;
            PnPDatabase db = PnPDatabase.Open(fileName);
            try
            {
                return new PartsRepository.PartsRepository(db).Version;
            }
            finally
            {
                db.Close();
            }
        }

        /// <summary>The version of an open spec or catalog.</summary>
        public static string RepositoryVersion(PartsRepository.PartsRepository repository)
        {
            return repository.Version;
        }

        public static Upgrader CurrentUpgrader()
        {
            return new Upgrader(CURRENT);
        }
    }

    /// <summary>Upgrades files to one target version.</summary>
    public class Upgrader
    {
        internal Upgrader(string targetVersion)
        {
            TargetVersion = targetVersion;
        }

        public string TargetVersion { get; private set; }
    }

    public static class UpgradeHelper
    {
        /// <summary>
        /// A file of the target version is left where it is and its own path returned. An older known version is copied
        /// into the destination folder and the copy upgraded: releases before the current one ask the handler for their
        /// original content folder first, and a cancel there returns an empty path. An unknown version throws.
        /// </summary>
        public static string CopyAndUpgrade(Upgrader upgrader, string fileName, string instancePath, string destFolder, bool overwrite, CopyAndUpgradeEventHandler handler)
        {
            string version = ContentVersion.FileVersion(fileName);
            if (string.CompareOrdinal(version, upgrader.TargetVersion) == 0)
                return fileName;
            if (!ContentVersion.IsKnownVersion(version))
                throw new InvalidDataException(string.Format("Unknown content version '{0}' of {1}", version, fileName));
            if (handler != null)
            {
                CopyAndUpgradeEventArgs args = new CopyAndUpgradeEventArgs(CopyUpgradeEventType.ContentFolderAccessNeeded, version);
                handler(args);
                if (args.Cancel)
                    return string.Empty;
            }
            Directory.CreateDirectory(destFolder);
            string target = Path.Combine(destFolder, Path.GetFileName(fileName));
            File.Copy(fileName, target, overwrite);
            PnPDatabase db = PnPDatabase.Open(target);
            try
            {
                PartsRepository.PartsRepository repository = new PartsRepository.PartsRepository(db);
                repository.PortTable.SetTableAttribute(PartsRepository.PartsRepository.VersionAttribute, upgrader.TargetVersion, "string");
                db.AcceptChanges();
            }
            finally
            {
                db.Close();
            }
            return target;
        }
    }
}
