// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Specification): what a spec keeps beside
// its parts (extra package parts, each as XML in its package file .pspc beside its data file), the parts that came from
// one catalog (by their CatalogId), and a copy of a spec under a new name.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
    public partial class PipePartSpecification
    {
        private const string PackageElement = "SpecificationPackage";
        private const string CatalogIdProperty = "CatalogId";

        // The spec's package file: its data file's name with the package extension.
        private string PackageFileName
        {
            get { return Path.ChangeExtension(Database.FileName, PackageFileExtension); }
        }

        private static XmlDocument NewPackage()
        {
            XmlDocument package = new XmlDocument();
            package.AppendChild(package.CreateElement(PackageElement));
            return package;
        }

        // The package file's parts; none when there is no package file yet.
        private XmlDocument ReadPackage()
        {
            if (!File.Exists(PackageFileName))
                return NewPackage();
            XmlDocument package = new XmlDocument();
            package.Load(PackageFileName);
            return package;
        }

        private void WritePackage(XmlDocument package)
        {
            package.Save(PackageFileName);
        }

        /// <summary>Reads the package part of the name from the package file into the object; nothing is read when there is no such part.</summary>
        public void LoadXPackagePart(string name, string contentType, string uri, IXmlSerializable part)
        {
            XmlElement element = ReadPackage().DocumentElement[XmlConvert.EncodeLocalName(name)];
            if (element == null)
                return;
            using (XmlReader reader = new XmlNodeReader(element))
            {
                reader.MoveToContent();
                part.ReadXml(reader);
            }
        }

        /// <summary>Writes the object as the package part of the name into the package file at once (the part of that name is replaced).</summary>
        public void SaveXPackagePart(string name, string contentType, string uri, IXmlSerializable part)
        {
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement(XmlConvert.EncodeLocalName(name));
                part.WriteXml(writer);
                writer.WriteEndElement();
            }
            XmlDocument package = ReadPackage();
            XmlElement old = package.DocumentElement[XmlConvert.EncodeLocalName(name)];
            if (old != null)
                package.DocumentElement.RemoveChild(old);
            XmlDocumentFragment fragment = package.CreateDocumentFragment();
            fragment.InnerXml = xml.ToString();
            package.DocumentElement.AppendChild(fragment);
            WritePackage(package);
        }

        /// <summary>A spec file that cannot be written.</summary>
        public bool IsReadOnly
        {
            get
            {
                string file = Database.FileName;
                return !string.IsNullOrEmpty(file) && File.Exists(file) && (File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
            }
        }

        /// <summary>
        /// The row ids of the spec's parts of the class that came from the catalog, and the filter that selects their
        /// catalog parts (by guid) in the catalog (empty when there are none).
        /// </summary>
        public PnPRowIdArray SelectPartIdsByCatalogName(string className, string catalogName, ref string catalogFilter)
        {
            PnPRowIdArray ids = new PnPRowIdArray();
            List<string> literals = new List<string>();
            PnPTable table = GetPartTable(className);
            if (table != null && table.AllColumns.Contains(CatalogIdProperty))
            {
                foreach (PnPRow row in table.Select(string.Format("{0} = {1}", CatalogIdProperty, PnPDatabase.ToSQLLiteral(catalogName)), null))
                {
                    ids.AddLast(row.RowId);
                    literals.Add(PnPDatabase.ToSQLLiteral(Convert.ToString(row[PartGuidProperty])));
                }
            }
            catalogFilter = literals.Count == 0 ? string.Empty : string.Format("{0} in ({1})", PartGuidProperty, string.Join(", ", literals.ToArray()));
            return ids;
        }

        /// <summary>
        /// The row ids of the spec's valves that came from the catalog (also added to valveIds), the filter that selects
        /// their valve bodies in the catalog (by the valves' ValveBodyPartSizeId) and the one that selects their catalog
        /// valves (both empty when there are none).
        /// </summary>
        public PnPRowIdArray SelectValveIdsByCatalogName(string catalogName, ref string valveBodyFilter, PnPRowIdArray valveIds, ref string valveFilter)
        {
            PnPRowIdArray ids = SelectPartIdsByCatalogName("Valve", catalogName, ref valveFilter);
            List<string> bodies = new List<string>();
            foreach (int id in ids)
            {
                valveIds.AddLast(id);
                PnPRow row = Database.GetRow(id);
                if (row.Table.AllColumns.Contains("ValveBodyPartSizeId") && !row.IsNull("ValveBodyPartSizeId"))
                    bodies.Add(PnPDatabase.ToSQLLiteral(Convert.ToString(row["ValveBodyPartSizeId"])));
            }
            valveBodyFilter = bodies.Count == 0 ? string.Empty : string.Format("{0} in ({1})", PartGuidProperty, string.Join(", ", bodies.ToArray()));
            return ids;
        }

        /// <summary>
        /// A copy of the spec, its parts and attributes included, as a new spec of the name in the file (package or data
        /// file name); its package file, with the package parts of the spec's, is written at once.
        /// </summary>
        public static PipePartSpecification CreateCopy(string name, string fileName, PipePartSpecification from)
        {
            PnPDatabase database = new PnPDatabaseLink(from.Database).OpenCopy();
            database.DataSetName = name;
            database.FileName = DataFileName(fileName);
            PipePartSpecification copy = new PipePartSpecification(database);
            copy.WritePackage(from.ReadPackage());
            return copy;
        }
    }
}
