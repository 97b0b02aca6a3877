/*
 * Keeps the display order of data grid columns as a three-level tree that XmlSerializer writes and
 * reads. The root holds views keyed by a type string, each view holds nodes keyed by name, and
 * each node holds its columns. SaveColumnOrder on the root finds or creates the view, the view
 * finds or creates the node, and the node takes the caller's column list and sorts it by
 * DisplayIndex. Views, nodes and columns are matched by name ignoring case, both in the indexers
 * and in Equals. Lookups return null when nothing matches, and the To and From methods write or
 * read the whole tree as one XML document.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.IO;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// Represents datagrid column object
    /// </summary>
    public class DataGridPersistColumn
    {
        private string m_ColumnName;
        private int m_DisplayIndex;

        /// <summary>
        /// XmlSerializer uses the parameterless constructor to build each column before it sets the
        /// attribute properties from the XML.
        /// </summary>
        public DataGridPersistColumn()
        {
            m_ColumnName = string.Empty;
            m_DisplayIndex = 0;
        }
        public DataGridPersistColumn(string name, int index)
        {
            m_ColumnName = name;
            m_DisplayIndex = index;
        }

        /// <summary>
        /// Written as the Name attribute of each DataGridColumn element, not as ColumnName.
        /// </summary>
        [XmlAttribute("Name")]
        public string ColumnName
        {
            get { return m_ColumnName; }
            set { m_ColumnName = value; }
        }

        [XmlAttribute()]
        public int DisplayIndex
        {
            get { return m_DisplayIndex; }
            set { m_DisplayIndex = value; }
        }

        /// <summary>
        /// Only the column name is compared, ignoring case, and DisplayIndex plays no part, so
        /// ("Size", 1) equals ("size", 4). Both objects must have exactly the same runtime type, so
        /// an instance of a subclass never equals a base instance.
        /// </summary>
        public override bool Equals(object obj)
        {

            if (null == obj)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            DataGridPersistColumn col = (DataGridPersistColumn)obj;

            if (0 != string.Compare(m_ColumnName, col.ColumnName, true))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// A comparer to sort ArrayList that contains DataGridPersistColumn objects
    /// </summary>
    public class PnPDataGridColumnComparer : IComparer
    {
        /// <summary>
        /// Sorts ascending by DisplayIndex using subtraction: x at 3 and y at 1 gives 2, so x goes
        /// after y. Any exception, such as from a null item or an item that is not a
        /// DataGridPersistColumn, makes the pair compare as equal.
        /// </summary>
        public int Compare(object x, object y)
        {
            try
            {
                int iResult = ((DataGridPersistColumn)x).DisplayIndex - ((DataGridPersistColumn)y).DisplayIndex;
                return iResult;

            }
            catch (Exception)
            {
                return 0;
            }
        }
    }


    /// <summary>
    /// Represents DataGridTable object
    /// </summary>
    public class DataGridPersistNode
    {
        private string m_NodeName;
        private ArrayList m_arrColumns;

        public DataGridPersistNode()
        {
            m_arrColumns = new ArrayList();
            m_NodeName = string.Empty;
        }

        public DataGridPersistNode(string nodeName)
        {
            m_arrColumns = new ArrayList();
            m_NodeName = nodeName;
        }

        [XmlAttribute("Name")]
        public string NodeName
        {
            get { return m_NodeName; }
            set { m_NodeName = value; }
        }

        /// <summary>
        /// Each DataGridColumn element inside DataGridColumns is read back as a
        /// DataGridPersistColumn, which is why the untyped ArrayList round-trips.
        /// </summary>
        [XmlArrayItem("DataGridColumn", typeof(DataGridPersistColumn))]
        [XmlArray("DataGridColumns")]
        public ArrayList ColumnsArray
        {
            get { return m_arrColumns; }
            set { m_arrColumns = value; }
        }

        /// <summary>
        /// The node keeps the caller's ArrayList itself and sorts it in place, so the caller's list
        /// is reordered too. A null list is stored as null, and a list of one item is left as it
        /// is. ArrayList.Sort is not stable, so columns with the same DisplayIndex may end up in
        /// either order.
        /// </summary>
        public void SaveColumnOrder(ArrayList colorder)
        {
            m_arrColumns = colorder;
            if (null != m_arrColumns && m_arrColumns.Count > 1)
            {
                PnPDataGridColumnComparer comparer = new PnPDataGridColumnComparer();
                m_arrColumns.Sort(comparer);
            }
        }

        /// <summary>
        /// Two nodes are equal when their names match ignoring case; their column lists are never
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (null == obj)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            DataGridPersistNode node = (DataGridPersistNode)obj;

            if (0 != string.Compare(this.m_NodeName, node.NodeName, true))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

    }

    /// <summary>
    /// Represents DataGridView object
    /// </summary>
    public class DataGridPersistView
    {
        private string m_ViewType;
        private ArrayList m_arrNodes;

        public DataGridPersistView()
        {
            m_ViewType = string.Empty;
            m_arrNodes = new ArrayList();
        }

        public DataGridPersistView(string type)
        {
            m_ViewType = type;
            m_arrNodes = new ArrayList();
        }

        [XmlAttribute("Type")]
        public string ViewType
        {
            get { return m_ViewType; }
            set { m_ViewType = value; }
        }


        [XmlArrayItem("DataGridNode", typeof(DataGridPersistNode))]
        [XmlArray("DataGridNodes")]
        public ArrayList NodesArray
        {
            get { return m_arrNodes; }
            set { m_arrNodes = value; }
        }

        /// <summary>
        /// XmlIgnore keeps the indexer out of the XML. It scans NodesArray in order and returns the
        /// first node whose name matches ignoring case, or null if none does.
        /// </summary>
        [XmlIgnore]
        public DataGridPersistNode this[string name]
        {
            get
            {
                foreach (DataGridPersistNode node in NodesArray)
                {
                    if (0 == string.Compare(node.NodeName, name, true))
                        return node;
                }
                return null;
            }
        }

        /// <summary>
        /// The node is found or created by classname, so saving twice for the same class replaces
        /// that node's columns and never adds a second node.
        /// </summary>
        public void SaveColumnOrder(ArrayList colorder, string classname)
        {
            DataGridPersistNode node = this[classname];
            if (null == node)
            {
                node = new DataGridPersistNode(classname);
                m_arrNodes.Add(node);
            }
            node.SaveColumnOrder(colorder);
        }

    }

    /// <summary>
    /// Represents DataGridColumnPersist
    /// </summary>
    [XmlRoot("PnPDataGridColumnOrder", IsNullable = false)]
    public class PnPDataGridColumnPersist
    {

        private ArrayList m_arrViews;
        public PnPDataGridColumnPersist()
        {
            m_arrViews = new ArrayList();
        }

        [XmlArrayItem("DataGridView", typeof(DataGridPersistView))]
        [XmlArray("DataGridViews")]
        public ArrayList ViewsArrays
        {
            get { return m_arrViews; }
            set { m_arrViews = value; }
        }

        [XmlIgnore]
        public DataGridPersistView this[string viewType]
        {
            get
            {
                foreach (DataGridPersistView view in ViewsArrays)
                {
                    if (0 == string.Compare(view.ViewType, viewType, true))
                        return view;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null when either the view or the node inside it is missing, so callers need only
        /// one null check.
        /// </summary>
        public DataGridPersistNode GetColumnOrderNode(string viewType, string nodeName)
        {
            DataGridPersistView view = this[viewType];
            if (null == view)
            {
                return null;
            }
            return view[nodeName];

        }

        /// <summary>
        /// Find-or-create: an existing view with the same type, ignoring case, is returned as it
        /// is; otherwise a new empty view is appended and returned.
        /// </summary>
        public DataGridPersistView AddView(string controlType)
        {
            DataGridPersistView dgView = this[controlType];
            if (null == dgView)
            {
                dgView = new DataGridPersistView(controlType);
                m_arrViews.Add(dgView);
            }
            return dgView;
        }

        /// <summary>
        /// A null or empty list returns at once, so no view or node is created and any order saved
        /// earlier is kept.
        /// </summary>
        public void SaveColumnOrder(ArrayList colorder, string viewType, string name)
        {
            if (null == colorder || colorder.Count == 0)
            {
                return;
            }

            DataGridPersistView view = this.AddView(viewType);
            if (null == view)
            {
                return;
            }
            view.SaveColumnOrder(colorder, name);

        }

        /// <summary>
        /// StreamWriter creates the file or overwrites it, and the writer is closed after
        /// serializing.
        /// </summary>
        public void ToXmlFile(string filename)
        {
            StreamWriter writer = new StreamWriter(filename);
            this.ToXmlTextWriter(writer);
            writer.Close();
        }

        /// <summary>
        /// The writer is left unclosed, so the caller's stream stays open after the XML is written.
        /// </summary>
        public void ToXmlStream(Stream stream)
        {
            StreamWriter writer = new StreamWriter(stream);
            this.ToXmlTextWriter(writer);
        }

        public void ToXmlTextWriter(TextWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PnPDataGridColumnPersist));
            serializer.Serialize(writer, this);
        }

        /// <summary>
        /// The finally block closes the file even when deserialization throws, and the exception
        /// then reaches the caller.
        /// </summary>
        public static PnPDataGridColumnPersist FromXmlFile(string filename)
        {
            PnPDataGridColumnPersist item = null;
            StreamReader reader = null;
            try
            {
                reader = new StreamReader(filename);
                item = PnPDataGridColumnPersist.FromXmlTextReader(reader);

            }
            finally
            {
                if (reader != null) reader.Close();
            }
            return item;
        }

        /// <summary>
        /// Closing the StreamReader also closes the caller's stream, unlike ToXmlStream, which
        /// leaves its stream open.
        /// </summary>
        public static PnPDataGridColumnPersist FromXmlStream(Stream stream)
        {
            StreamReader reader = new StreamReader(stream);
            PnPDataGridColumnPersist item = null;
            try
            {
                item = PnPDataGridColumnPersist.FromXmlTextReader(reader);
            }
            finally
            {
                reader.Close();
            }
            return item;
        }

        /// <summary>
        /// XmlSerializer throws InvalidOperationException when the XML does not match the
        /// PnPDataGridColumnOrder layout.
        /// </summary>
        public static PnPDataGridColumnPersist FromXmlTextReader(TextReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PnPDataGridColumnPersist));
            PnPDataGridColumnPersist item = (PnPDataGridColumnPersist)serializer.Deserialize(reader);
            return item;
        }


    }
}
