using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public static partial class Helper
    {
        /// <summary>The most recent files kept for each of specs and catalogs.</summary>
        public const int MaxRecentFiles = 10;

        /// <summary>The product and language the program was started for (from its command line).</summary>
        public static string CurrentProduct { get; set; }
        public static string CurrentLang { get; set; }

        /// <summary>Whether the welcome screen shows at start: until the user ticks "do not show".</summary>
        public static bool ShowWelcomeScreen()
        {
            WelcomeScreenSettings settings = null;
            XmlIO_Helper.ReadWelcomeScreenUserSettingsXML(ref settings);
            return !settings.DoNotShow;
        }

        /// <summary>The recent specs (or catalogs), the most recent first: names and paths at the same index.</summary>
        public static void GetRecentFiles(bool bSpec, ref StringCollection names, ref StringCollection paths)
        {
            WelcomeScreenSettings settings = null;
            XmlIO_Helper.ReadWelcomeScreenUserSettingsXML(ref settings);
            names = new StringCollection();
            paths = new StringCollection();
            foreach (RecentFile file in bSpec ? settings.RecentSpecs : settings.RecentCatalogs)
            {
                names.Add(file.Name);
                paths.Add(file.Path);
            }
        }

        /// <summary>Puts the file first in its recent list (once, paths compared without case) and keeps the list short.</summary>
        public static void AddRecentFile(bool bSpec, string name, string path)
        {
            WelcomeScreenSettings settings = null;
            XmlIO_Helper.ReadWelcomeScreenUserSettingsXML(ref settings);
            List<RecentFile> files = bSpec ? settings.RecentSpecs : settings.RecentCatalogs;
            files.RemoveAll(f => string.Compare(f.Path, path, true) == 0);
            files.Insert(0, new RecentFile() { Name = name, Path = path });
            if (files.Count > MaxRecentFiles)
            {
                files.RemoveRange(MaxRecentFiles, files.Count - MaxRecentFiles);
            }
            XmlIO_Helper.WriteWelcomeScreenUserSettingsXML(settings);
        }

        public static void RemoveRecentFile(bool bSpec, string path)
        {
            WelcomeScreenSettings settings = null;
            XmlIO_Helper.ReadWelcomeScreenUserSettingsXML(ref settings);
            (bSpec ? settings.RecentSpecs : settings.RecentCatalogs).RemoveAll(f => string.Compare(f.Path, path, true) == 0);
            XmlIO_Helper.WriteWelcomeScreenUserSettingsXML(settings);
        }

        /// <summary>The repository's actuators by their size record id.</summary>
        public static Dictionary<string, Part> FetchAllActuatorDesc(PnPDatabase database, PartsRepository.PartsRepository repository)
        {
            Dictionary<string, Part> actuators = new Dictionary<string, Part>();
            using (PartQueryResults results = repository.SelectParts("ValveActuator", string.Empty))
            {
                Part part;
                while ((part = results.NextPart()) != null)
                {
                    actuators[part[HelperUtils.SizeRecordId].ToString()] = part;
                }
            }
            return actuators;
        }
    
        /// <summary>The family of content a geometry domain belongs to: BLK is block based, P3D parametric.</summary>
        public static FamilyType GetPartFamilyType(string domain)
        {
            if (string.Compare(domain, "BLK", true) == 0)
            {
                return FamilyType.eBlockBased;
            }
            if (string.Compare(domain, "P3D", true) == 0)
            {
                return FamilyType.eP3dParametric;
            }
            return FamilyType.eNone;
        }

        /// <summary>The valve families of the class: family id to the family's long description.</summary>
        public static Dictionary<string, string> FetchAllValveFamilyNames(PartsRepository.PartsRepository repository, string className)
        {
            Dictionary<string, string> families = new Dictionary<string, string>();
            using (PartQueryResults results = repository.SelectParts(className, string.Empty))
            {
                Part part;
                while ((part = results.NextPart()) != null)
                {
                    if (!string.IsNullOrEmpty(part.PartFamilyID) && !families.ContainsKey(part.PartFamilyID))
                    {
                        families.Add(part.PartFamilyID, part[HelperUtils.PartFamilyLongDesc].ToString());
                    }
                }
            }
            return families;
        }

        /// <summary>Whether the spec's valves came from a catalog (they carry their catalog family id).</summary>
        public static bool CheckSpecLinedToCatalog(PartsRepository.PartsRepository repository)
        {
            using (PartQueryResults results = repository.SelectParts(HelperUtils.Valve, string.Empty))
            {
                Part part;
                while ((part = results.NextPart()) != null)
                {
                    if (!string.IsNullOrEmpty(part["CatalogPartFamilyId"].ToString()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
