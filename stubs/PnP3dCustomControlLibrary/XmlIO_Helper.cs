// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the user settings of
// the editor's dialogs, each kept as an XML file in the user's application data folder.
using System;
using System.IO;
using System.Xml.Serialization;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    /// <summary>Settings of the Excel export and import: the folder last exported to.</summary>
    public class ExcelImportAndExportSettings
    {
        public string LastExportedLocation { get; set; }
    }

    public static partial class XmlIO_Helper
    {
        /// <summary>The settings folder: PNP3D_USER_SETTINGS when set, else a folder in the user's application data.</summary>
        internal static string SettingsFile(string name)
        {
            string dir = Environment.GetEnvironmentVariable("PNP3D_USER_SETTINGS");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PnP3dSpecAndCatalogEditor");
            return Path.Combine(dir, name + ".xml");
        }

        /// <summary>Reads the settings; missing or unreadable settings give new, empty ones.</summary>
        internal static T Read<T>(string name) where T : new()
        {
            string file = SettingsFile(name);
            if (!File.Exists(file))
                return new T();
            try
            {
                using (FileStream stream = File.OpenRead(file))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (InvalidOperationException)
            {
                return new T();
            }
        }

        internal static void Write<T>(string name, T settings)
        {
            string file = SettingsFile(name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream stream = File.Create(file))
                new XmlSerializer(typeof(T)).Serialize(stream, settings);
        }

        public static void ReadExcelImportAndExportUserSettingsXML(ref ExcelImportAndExportSettings settings)
        {
            settings = Read<ExcelImportAndExportSettings>("ExcelImportAndExport");
        }

        public static void WriteExcelImportAndExportUserSettingsXML(ExcelImportAndExportSettings settings)
        {
            Write("ExcelImportAndExport", settings);
        }
    }
}
