/*
 * Reads and rewrites the custom properties stored for one drawing in the project XML, kept as
 * DrawingCustomProperty elements under a DrawingCustomProperties element inside that drawing's
 * File node. GetDrawingCustomProperties finds the File node through GetPnPDrawingFileNode and
 * converts each child with XmlNodeToDrawingCustomProperty. SetDrawingCustomProperties finds the
 * File node by its id attribute and replaces the whole property element from the supplied list.
 * Both methods call assertLatestXmlState before touching the document.
 */
using System;
using System.IO;
using System.Collections.Generic;

using System.Xml;

using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.ProjectManager
{
    //
    // Project property partial class contains the methods that set project properties
    //
    public abstract partial class Project : XmlDocument
    {

        #region Drawing Custom Property Operations

        #region Class methods

        /// <summary>
        /// Gets the DrawingCustomProperty objects for the DWG supplied
        /// </summary>
        /// <param name="sDrawing"></param>
        /// <returns></returns>
        public DrawingCustomProperty[] GetDrawingCustomProperties(string sDrawing)
        {
            assertLatestXmlState();

            if (!Isloaded())
            {
                return null;
            }

            XmlNode n = DocumentElement;
            XmlNode FileNode;
            if (!GetPnPDrawingFileNode(sDrawing, out FileNode))
            {
                return null;
            }

            XmlNode PropNode = FileNode.SelectSingleNode("DrawingCustomProperties");
            // Every "nothing stored" case returns null rather than an empty array, so callers must
            // check for null.
            if (PropNode == null)
            {
                return null;
            }

            if (!PropNode.HasChildNodes)
            {
                return null;
            }

            XmlNodeList TheProperties = null;
            TheProperties = PropNode.SelectNodes("DrawingCustomProperty");

            // Only direct children named DrawingCustomProperty count, so a node whose children all
            // have other names passes the HasChildNodes check but still returns null here.
            if (TheProperties.Count < 1)
            {
                return null;
            }


            List<DrawingCustomProperty> retVal = new List<DrawingCustomProperty>();
            foreach (XmlNode PropertyNode in TheProperties)
            {
                retVal.Add(XmlNodeToDrawingCustomProperty(PropertyNode));
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Replaces the DrawingCustomProperties node of the drawing file node with one
        /// DrawingCustomProperty node (propName, propValue attributes) per property.
        /// </summary>
        public bool SetDrawingCustomProperties(string dguid, List<DrawingCustomProperty> coll)
        {
            assertLatestXmlState();

            XmlNode Filesxref = DocumentElement.SelectSingleNode("/Project/PnPDrawingFiles");
            if (Filesxref == null)
            {
                return false;
            }

            // The id is placed inside a double-quoted XPath literal, so a quote in it would end
            // the literal early and change the query. A null id passes this check and is formatted
            // as an empty string, so the query matches id="".
            if (dguid != null && dguid.Contains("\""))
            {
                return false;
            }

            // The descendant axis matches a File element at any depth below PnPDrawingFiles, and
            // SelectSingleNode returns the first one in document order.
            XmlNode filenode = Filesxref.SelectSingleNode(String.Format(@"descendant::File[@id=""{0}""]", dguid));
            if (filenode == null)
            {
                return false;
            }


            //delete the custom property nodes that might exist
            XmlNode propnode = filenode.SelectSingleNode("DrawingCustomProperties");
            if (propnode != null)
            {
                // Dropping the old element discards everything in it, including any description
                // attribute read at 136, because the loop below writes only propName and
                // propValue.
                propnode.ParentNode.RemoveChild(propnode);                
            }

            //create it
            XmlNode propsnode = CreateElement("DrawingCustomProperties");
            //put it in th file node
            filenode.AppendChild(propsnode);

            //iterate through the collection
            foreach (DrawingCustomProperty prop in coll)
            {
                // Elements are written in list order, so properties {A,1},{B,2} give two elements
                // in that order. An empty list leaves an empty container, which the getter then
                // reports as null.
                XmlNode elem = CreateElement("DrawingCustomProperty");
                //add stuff to the element
                XmlAttribute att = CreateAttribute("propName");
                att.InnerText = prop.Name;
                elem.Attributes.Append(att);

                att = CreateAttribute("propValue");
                att.InnerText = prop.Value;
                elem.Attributes.Append(att);

                propsnode.AppendChild(elem);
            }
            
            // The XML is changed in memory only; nothing here saves the document.
            return true;
        }

        internal DrawingCustomProperty XmlNodeToDrawingCustomProperty(XmlNode node)
        {
            DrawingCustomProperty retVal = new DrawingCustomProperty();
            retVal.Name = PnPProjectUtils.GetXmlAttributeValue(node, "propName");
            retVal.Value = PnPProjectUtils.GetXmlAttributeValue(node, "propValue");
            retVal.Description = PnPProjectUtils.GetXmlAttributeValue(node, "description"); //this is likely to be empty;
            return retVal;
        }
        #endregion Class methods

        #endregion Drawing Custom property operations


    }
}
