// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): where the editor found
// the catalogs a spec refers to (catalog name and file), kept with the spec as one of its package parts, and the reader
// of the program's display names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    /// <summary>A catalog a spec refers to: its name and the file it was found in.</summary>
    public class EditorCatalogFileReference
    {
        public EditorCatalogFileReference(string name, string fileName)
        {
            Name = name;
            FileName = fileName;
        }

        public string Name { get; private set; }

        public string FileName { get; private set; }
    }

    /// <summary>The catalog files of a spec's catalogs, one per catalog name (names compare ignoring case).</summary>
    public class EditorCatalogFileReferences : IEnumerable, IXmlSerializable
    {
        private const string ReferenceElement = "CatalogReference";
        private readonly List<EditorCatalogFileReference> m_references = new List<EditorCatalogFileReference>();

        /// <summary>Adds the reference; one of the same name is replaced.</summary>
        public void Add(EditorCatalogFileReference reference)
        {
            m_references.RemoveAll(r => string.Compare(r.Name, reference.Name, true) == 0);
            m_references.Add(reference);
        }

        public bool Contains(string name)
        {
            return m_references.Exists(r => string.Compare(r.Name, name, true) == 0);
        }

        /// <summary>The file of the catalog of the name; empty when there is none.</summary>
        public string GetCatalogFileReference(string name)
        {
            EditorCatalogFileReference reference = m_references.Find(r => string.Compare(r.Name, name, true) == 0);
            return reference == null ? string.Empty : reference.FileName;
        }

        public IEnumerator GetEnumerator()
        {
            return m_references.GetEnumerator();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
                return;
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == ReferenceElement)
                    Add(new EditorCatalogFileReference(reader.GetAttribute("Name"), reader.GetAttribute("FileName")));
                reader.Skip();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (EditorCatalogFileReference reference in m_references)
            {
                writer.WriteStartElement(ReferenceElement);
                writer.WriteAttributeString("Name", reference.Name);
                writer.WriteAttributeString("FileName", reference.FileName);
                writer.WriteEndElement();
            }
        }
    }

    public static partial class HelperUtils
    {
        /// <summary>The package part of a spec that holds its catalog references: name, content type and address.</summary>
        public const string CatReferences = "CatalogReferences";
        public const string CatReferenceType = "application/xml";
        public const string CatReferenceUri = "/CatalogReferences.xml";

        /// <summary>
        /// The display names of the program (DisplayNames.xml beside it); with customized, the user's own names
        /// (DisplayNames.custom.xml beside it) win over them.
        /// </summary>
        public static AppStringTableReader GetDisplayStringReader(string programFile, bool customized)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(programFile));
            AppStringTableReader reader = new AppStringTableReader();
            reader.TranslationFile = Path.Combine(folder, "DisplayNames.xml");
            if (customized)
                reader.CustomizationFile = Path.Combine(folder, "DisplayNames.custom.xml");
            return reader;
        }
    }
}
