using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public enum PnPProjectItemType
    {
        Folder,
        DwgFile,
        MiscFile
    }

    /// <summary>
    /// An entry of the PnPDrawingFiles tree of a project XML: a Folder, File or MiscItem node.
    /// Items read the node when asked, so they follow later changes of the document.
    /// </summary>
    public abstract class PnPProjectItem
    {
        private XmlNode m_node;
        private Project m_owner;

        protected PnPProjectItem(XmlNode node, Project owner)
        {
            m_node = node;
            m_owner = owner;
        }

        public abstract PnPProjectItemType ItemType { get; }

        public XmlNode Node
        {
            get { return m_node; }
        }

        public Project OwnerProject
        {
            get { return m_owner; }
        }

        /// <summary>
        /// Folder of the project XML file, against which relative paths are stored.
        /// </summary>
        protected string ProjectFolder
        {
            get
            {
                if (m_owner == null || string.IsNullOrEmpty(m_owner.ProjectXmlFile))
                    return string.Empty;
                return Path.GetDirectoryName(m_owner.ProjectXmlFile);
            }
        }

        protected string GetAttribute(string name)
        {
            return PnPProjectUtils.GetXmlAttributeValue(m_node, name);
        }
    }

    /// <summary>
    /// A drawing of the project (a File node), or the detail drawing of a typical.
    /// </summary>
    public class PnPProjectDrawing : PnPProjectItem
    {
        public PnPProjectDrawing(XmlNode node, Project owner)
            : base(node, owner)
        {
        }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.DwgFile; }
        }

        /// <summary>
        /// The drawing fingerprint guid, the id attribute.
        /// </summary>
        public string DrawingGuid
        {
            get { return GetAttribute("id"); }
        }

        public string AbsoluteFileName
        {
            get { return GetAttribute("fileName"); }
        }

        public string RelativeFileName
        {
            get { return GetAttribute("relativeFileName"); }
        }

        public string UniversalFileName
        {
            get { return GetAttribute("uncFileName"); }
        }

        /// <summary>
        /// Where the drawing is now: its relative path against the project folder if that file
        /// exists, else its absolute or UNC path.
        /// </summary>
        public string ResolvedFilePath
        {
            get { return FileHelper.ResolveFileName(ProjectFolder, Node) ?? string.Empty; }
        }
    }

    /// <summary>
    /// A non-drawing file of the project (a MiscItem node).
    /// </summary>
    public class PnpProjectMiscItem : PnPProjectItem
    {
        public PnpProjectMiscItem(XmlNode node, Project owner)
            : base(node, owner)
        {
        }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.MiscFile; }
        }

        public string AbsoluteFileName
        {
            get { return GetAttribute("fileName"); }
        }

        public string ResolvedFilePath
        {
            get { return FileHelper.ResolveFileName(ProjectFolder, Node) ?? string.Empty; }
        }
    }

    /// <summary>
    /// A folder of the drawing tree, or the PnPDrawingFiles root itself. Its settings are read
    /// from the node when the object is made; changing them affects the object only, and
    /// Project.UpdateFolder writes them back.
    /// </summary>
    public class PnPProjectFolder : PnPProjectItem
    {
        private string m_name;
        private string m_absoluteFolderPath;
        private string m_relativeFolderPath;
        private string m_universalFileName;
        private bool m_promptForTemplate;
        private string m_templateFile;
        private string m_templateRelativePath;
        private string m_templateUniversalPath;

        public PnPProjectFolder(XmlNode node, Project owner)
            : base(node, owner)
        {
            m_name = GetAttribute("name");
            m_absoluteFolderPath = FileHelper.ResolveDirectoryName(ProjectFolder, node) ?? string.Empty;
            m_relativeFolderPath = GetAttribute("relativeDirectoryName");
            m_universalFileName = GetAttribute("uncDirectoryName");
            bool.TryParse(GetAttribute("PromptForTemplate"), out m_promptForTemplate);
            // The template of new drawings in this folder is stored as the node's file path.
            m_templateFile = GetAttribute("fileName");
            m_templateRelativePath = GetAttribute("relativeFileName");
            m_templateUniversalPath = GetAttribute("uncFileName");
        }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.Folder; }
        }

        public string FolderGuid
        {
            get { return GetAttribute("id"); }
        }

        /// <summary>
        /// The folders, drawings and misc items directly in this folder, in document order.
        /// </summary>
        public List<PnPProjectItem> Children
        {
            get
            {
                List<PnPProjectItem> children = new List<PnPProjectItem>();
                if (Node == null)
                    return children;
                foreach (XmlNode child in Node.ChildNodes)
                {
                    if (child.NodeType != XmlNodeType.Element)
                        continue;
                    if (child.Name == "Folder")
                        children.Add(new PnPProjectFolder(child, OwnerProject));
                    else if (child.Name == "File")
                        children.Add(new PnPProjectDrawing(child, OwnerProject));
                    else if (child.Name == "MiscItem")
                        children.Add(new PnpProjectMiscItem(child, OwnerProject));
                }
                return children;
            }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string AbsoluteFolderPath
        {
            get { return m_absoluteFolderPath; }
            set { m_absoluteFolderPath = value; }
        }

        public string RelativeFolderPath
        {
            get { return m_relativeFolderPath; }
            set { m_relativeFolderPath = value; }
        }

        public string UniversalFileName
        {
            get { return m_universalFileName; }
            set { m_universalFileName = value; }
        }

        public bool PromptForTemplate
        {
            get { return m_promptForTemplate; }
            set { m_promptForTemplate = value; }
        }

        public string TemplateFile
        {
            get { return m_templateFile; }
            set { m_templateFile = value; }
        }

        public string TemplateRelativePath
        {
            get { return m_templateRelativePath; }
            set { m_templateRelativePath = value; }
        }

        public string TemplateUniversalPath
        {
            get { return m_templateUniversalPath; }
            set { m_templateUniversalPath = value; }
        }
    }
}
