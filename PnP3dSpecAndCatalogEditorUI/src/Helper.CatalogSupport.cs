using System.IO;
using System.Windows;
using System.Windows.Controls;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Helpers of the catalog properties panel and the catalog editor.
    /// </summary>
    public static partial class Helper
    {
        /// <summary>
        /// The support folder of a catalog (its block-family drawings and previews): the folder beside the catalog
        /// file named as the file without its extension. False, with the folder's path, when it does not exist.
        /// </summary>
        public static bool GetCatalogSupportDirectory(string catalogFile, out string supportDirectory)
        {
            supportDirectory = string.Empty;
            if (string.IsNullOrEmpty(catalogFile))
                return false;
            supportDirectory = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(catalogFile)), Path.GetFileNameWithoutExtension(catalogFile));
            return Directory.Exists(supportDirectory);
        }

        /// <summary>
        /// Makes the support folder of the new catalog. When an existing catalog is named (a catalog made from it),
        /// the folder is made only if that catalog has one, whose files the caller then copies; false when nothing was made.
        /// </summary>
        public static bool CreateCatalogSupportFolder(string existingCatalogFile, string newCatalogFile)
        {
            string directory;
            if (!string.IsNullOrEmpty(existingCatalogFile) && !GetCatalogSupportDirectory(existingCatalogFile, out directory))
                return false;
            if (string.IsNullOrEmpty(newCatalogFile))
                return false;
            if (!GetCatalogSupportDirectory(newCatalogFile, out directory))
                Directory.CreateDirectory(directory);
            return true;
        }

        /// <summary>
        /// Called when family drawings were written into a support folder. Content folders are looked up anew on
        /// each use here, so nothing is kept that could be stale.
        /// </summary>
        public static void ClearContentFoldersCache()
        {
        }

        /// <summary>A port that can be saved: it has a name and a nominal diameter.</summary>
        public static bool IsValidPort(Port port)
        {
            if (port == null || string.IsNullOrEmpty(port.Name))
                return false;
            return port.NominalDiameter != null && !port.NominalDiameter.IsNull;
        }

        /// <summary>
        /// False when a text box within the element (its logical tree) holds input its validation refused.
        /// </summary>
        public static bool IsAllTextBoxInputValueValid(UIElement element)
        {
            TextBox textBox = element as TextBox;
            if (textBox != null && RequiredModifier.GetValidationHasError(textBox))
                return false;
            DependencyObject parent = element;
            if (parent == null)
                return true;
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                UIElement childElement = child as UIElement;
                if (childElement != null && !IsAllTextBoxInputValueValid(childElement))
                    return false;
            }
            return true;
        }
    }
}
