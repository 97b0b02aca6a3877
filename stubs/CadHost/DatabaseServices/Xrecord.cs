// Stand-in for the CAD host's database services (Autodesk.AutoCAD.DatabaseServices): a record that holds one text value in a dictionary.
using System.Xml.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Xrecord : DBObject
    {
        private string m_data = string.Empty;

        public string Data
        {
            get { return m_data; }
            set
            {
                AssertWriteEnabled();
                m_data = value ?? string.Empty;
            }
        }

        internal override void WriteData(XElement element)
        {
            element.Add(new XAttribute("data", m_data));
        }

        internal override void ReadData(XElement element, Database database)
        {
            m_data = (string)element.Attribute("data") ?? string.Empty;
        }
    }
}
