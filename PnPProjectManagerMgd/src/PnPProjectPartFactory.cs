using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.ProjectManager.Migration;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// What PlantProject.CreateProject hands a part factory to make one part of a new project
    /// from the matching part of a template project.
    /// </summary>
    public class CreateProjectSettings
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProjectFolder { get; set; }
        public string DrawingFolder { get; set; }
        /// <summary>
        /// The cache database of the new part; null when the caller gives none.
        /// </summary>
        public PnPDatabaseLink DatabaseLink { get; set; }
        public Project Template { get; set; }
        public PlantProject Owner { get; set; }
    }

    /// <summary>
    /// Makes the Project objects of one kind of project part. A plant project finds the factory
    /// by part name in PnPProjectPartFactoryRegistry, both to load a part (CreateInstance, then
    /// Load) and to create one from a template (CreateProject).
    /// </summary>
    public abstract class PnPProjectPartFactory
    {
        /// <summary>
        /// A new, empty part object, not loaded yet.
        /// </summary>
        public abstract Project CreateInstance();

        /// <summary>
        /// Creates the part's files for a new project and returns the part, initialized. The part file sits in the new project folder at the place the template part
        /// has in its own plant project; it is the template's XML with the new name and
        /// description, the current version and no drawings. Files listed under ProjectFiles are
        /// copied next to it.
        /// </summary>
        public virtual Project CreateProject(CreateProjectSettings settings)
        {
            if (settings == null || settings.Template == null || string.IsNullOrEmpty(settings.Template.ProjectXmlFile))
                throw new ArgumentException("A template project part is required.");
            if (string.IsNullOrEmpty(settings.ProjectFolder))
                throw new ArgumentException("A project folder is required.");

            Project template = settings.Template;
            string templateFile = template.ProjectXmlFile;
            string templateDir = Path.GetDirectoryName(templateFile);
            string partFile = Path.GetFullPath(Path.Combine(settings.ProjectFolder, PartFileLocation(template)));
            string partDir = Path.GetDirectoryName(partFile);
            Directory.CreateDirectory(partDir);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(template.OuterXml);
            XmlElement root = doc.DocumentElement;
            SetElementText(doc, root, "ProjectName", settings.Name);
            SetElementText(doc, root, "ProjectDescription", settings.Description);
            SetElementText(doc, root, "ProjectVersion", PnPProjectMigrationHelper.VERSION_CURRENT);
            XmlNode drawings = root.SelectSingleNode("PnPDrawingFiles");
            if (drawings != null)
                drawings.RemoveAll();

            XmlNode files = root.SelectSingleNode("ProjectFiles");
            if (files != null)
            {
                foreach (XmlNode fileNode in files.ChildNodes)
                {
                    if (fileNode.NodeType != XmlNodeType.Element)
                        continue;
                    string source = FileHelper.ResolveFileName(templateDir, fileNode);
                    if (string.IsNullOrEmpty(source) || !File.Exists(source))
                        continue;
                    string target = TargetOf(templateDir, partDir, source);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (!File.Exists(target))
                        File.Copy(source, target);
                    XmlNode node = fileNode;
                    FileHelper.SetPathInXmlnode(doc, partDir, ref node, target);
                }
            }
            doc.Save(partFile);

            Project prj = CreateInstance();
            prj.OwnerPlantProject = settings.Owner;
            if (!prj.InitializeNewContent(partFile))
                throw new InvalidOperationException(string.Format("The project part '{0}' could not be initialized.", partFile));
            if (!string.IsNullOrEmpty(settings.DrawingFolder))
            {
                Directory.CreateDirectory(settings.DrawingFolder);
                prj.ProjectDwgDirectory = settings.DrawingFolder;
            }
            prj.CreateContentFrom(settings);
            // Name and description live in the part's cache row, which Save writes back to the XML.
            prj.ProjectName = settings.Name ?? string.Empty;
            prj.ProjectDescription = settings.Description ?? string.Empty;
            // Written to disk by the plant project's Save, which saves every part.
            return prj;
        }

        /// <summary>
        /// Path of the template part file relative to its plant project folder; just the file
        /// name when it lies outside that folder.
        /// </summary>
        private static string PartFileLocation(Project template)
        {
            string fileName = Path.GetFileName(template.ProjectXmlFile);
            if (template.OwnerPlantProject == null || string.IsNullOrEmpty(template.OwnerPlantProject.FileName))
                return fileName;
            try
            {
                string rel = FileHelper.RelativePathTo(Path.GetDirectoryName(template.OwnerPlantProject.FileName), template.ProjectXmlFile);
                return rel.StartsWith("..") ? fileName : rel;
            }
            catch (ArgumentException)
            {
                return fileName;
            }
        }

        // A file below the template part folder keeps its place below the new part folder; any
        // other file goes straight into it.
        private static string TargetOf(string templateDir, string partDir, string source)
        {
            try
            {
                string rel = FileHelper.RelativePathTo(templateDir, source);
                if (!rel.StartsWith(".."))
                    return Path.GetFullPath(Path.Combine(partDir, rel));
            }
            catch (ArgumentException)
            {
            }
            return Path.Combine(partDir, Path.GetFileName(source));
        }

        private static void SetElementText(XmlDocument doc, XmlElement root, string name, string text)
        {
            XmlNode node = root.SelectSingleNode(name);
            if (node == null)
            {
                node = doc.CreateElement(name);
                root.AppendChild(node);
            }
            node.InnerText = text ?? string.Empty;
        }
    }

    /// <summary>
    /// The part factories known to this process, by part name (ignoring case). The Misc part is
    /// registered from the start; the host registers its own parts ("PnId", "Piping", ...) at
    /// start-up, and registering a name again replaces its factory.
    /// </summary>
    public static class PnPProjectPartFactoryRegistry
    {
        private static readonly object s_lock = new object();
        private static Dictionary<string, PnPProjectPartFactory> s_factories =
            new Dictionary<string, PnPProjectPartFactory>(StringComparer.OrdinalIgnoreCase);

        static PnPProjectPartFactoryRegistry()
        {
            s_factories[MiscProject.PartName] = new MiscProjectFactory();
        }

        public static void Register(string partName, PnPProjectPartFactory factory)
        {
            if (string.IsNullOrEmpty(partName))
                throw new ArgumentException("A project part name is required.");
            if (factory == null)
                throw new ArgumentNullException("factory");
            lock (s_lock)
            {
                s_factories[partName] = factory;
            }
        }

        /// <summary>
        /// The factory of this part name, or null when none is registered.
        /// </summary>
        public static PnPProjectPartFactory GetFactory(string partName)
        {
            if (string.IsNullOrEmpty(partName))
                return null;
            lock (s_lock)
            {
                PnPProjectPartFactory factory;
                return s_factories.TryGetValue(partName, out factory) ? factory : null;
            }
        }
    }
}
