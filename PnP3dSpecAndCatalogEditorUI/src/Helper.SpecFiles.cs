using System;
using System.Collections;
using System.IO;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPCommonUIMgdCs;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Helpers of the main window and the spec sheet editor: spec and catalog files, the spec update settings and the
    /// long descriptions of a spec's parts.
    /// </summary>
    public static partial class Helper
    {
        /// <summary>The folder of the shared content (the spec and catalog folders are in it).</summary>
        public static string GetDefaultContentPath()
        {
            return PnP3dContentConfig.GetInstance().ContentRoot;
        }

        /// <summary>A spec package file (.pspc).</summary>
        public static bool IsSpecFilePSPC(string fileName)
        {
            return string.Compare(Path.GetExtension(fileName), "." + PipePartSpecification.PackageFileExtension, true) == 0;
        }

        /// <summary>The spec data file (.pspx) of a spec package file.</summary>
        public static string ConvertPSPCtoPSPXext(string fileName)
        {
            return Path.ChangeExtension(fileName, PipePartSpecification.DataFileExtension);
        }

        /// <summary>A spec, by its package file (.pspc) or its data file (.pspx).</summary>
        public static bool IsSpecFile(string fileName)
        {
            return IsSpecFilePSPC(fileName) || string.Compare(Path.GetExtension(fileName), "." + PipePartSpecification.DataFileExtension, true) == 0;
        }

        public static bool IsCatalogFile(string fileName)
        {
            return string.Compare(Path.GetExtension(fileName), "." + Autodesk.ZenlaTro.PartsRepository.Catalog.PipePartCatalog.DataFileExtension, true) == 0;
        }

        /// <summary>Whether the file can be opened with the access now.</summary>
        public static bool IsFileInAccessMode(string fileName, FileAccess access)
        {
            try
            {
                using (new FileStream(fileName, FileMode.Open, access, FileShare.ReadWrite))
                    return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Copies the folder's files and subfolders into the target folder, which is made when missing.</summary>
        public static void copyDirectory(string sourceDirectory, string targetDirectory)
        {
            Directory.CreateDirectory(targetDirectory);
            foreach (string file in Directory.GetFiles(sourceDirectory))
                File.Copy(file, Path.Combine(targetDirectory, Path.GetFileName(file)), true);
            foreach (string directory in Directory.GetDirectories(sourceDirectory))
                copyDirectory(directory, Path.Combine(targetDirectory, Path.GetFileName(directory)));
        }

        /// <summary>
        /// The user's spec update settings: those of the spec template's technical standard, merged with the user's
        /// settings file (as the spec update settings dialog shows and saves them).
        /// </summary>
        public static SpecUpdateSettings GetSpecEditorUpdateSetting()
        {
            PartsRepository.PartsRepository template = new PartsRepository.PartsRepository(PartsRepository.PartsRepository.OpenDatabase(GetSpecTemplatePath()));
            SpecUpdateSettings settings = SpecUpdateSettings.GetFromDBSchema(template, SettingType.eTechnicalStandard);
            SpecUpdateSettings fromFile = SpecUpdateSettings.LoadFromXml(Path.Combine(GetSpecUpdateSettingsPath(), "SpecEditorSpecUpdateSettings.xml"), SettingType.eTechnicalStandard);
            SpecUpdateSettings.MergeCopy(ref settings, fromFile);
            return settings;
        }

        /// <summary>
        /// Writes the long description of the style (its file, or its name in the long-description styles folder)
        /// into the property of every part of the repository that the style has a formula for.
        /// </summary>
        public static void UpdateLongDescriptions(PartsRepository.PartsRepository repository, string style, string propertyName)
        {
            if (string.IsNullOrEmpty(style))
                return;
            string styleFile = File.Exists(style) ? style : Path.Combine(GetLDStylesPath(), style + "." + HelperUtils.LongDescStyleFileExt);
            if (!File.Exists(styleFile))
                return;
            LongDescriptionStyles styles = LongDescriptionStyles.FromXmlFile(styleFile);
            if (styles == null || styles.Count == 0)
                return;
            PartQueryResults results = repository.SelectParts(HelperUtils.EngineeringItems);
            Part part;
            while ((part = results.NextPart()) != null)
            {
                LongDescriptionFormula formula = styles[0].FindFormulaForPartType(repository, part.PartType);
                if (formula != null)
                    part[propertyName] = formula.Execute(part);
            }
            results.Dispose();
        }

        /// <summary>Copies the catalog parts into the spec (AddCatalogPartsToSpec without overridden properties).</summary>
        public static void AddCatalogPartsToSpec(ref SpecFileObject specFileObject, ArrayList parts, string catalogFileName)
        {
            AddCatalogPartsToSpec(ref specFileObject, parts, null, catalogFileName);
        }
    }
}
