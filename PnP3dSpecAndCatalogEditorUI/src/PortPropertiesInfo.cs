using System;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// collection of properties for port
    /// note: port name is used as key of this collection
    /// </summary>
    class PortPropertiesInfo : OrderedKeyValueCollection<string, PartPortProperty>
    {
       
        /// <summary>
        /// create a new object
        /// </summary>
        /// <param name="PortName">port name</param>
        /// <param name="PortNamePPP">property to index the port (the value of this property is PortName)</param>
        public PortPropertiesInfo(string PortName, PartPortProperty PortNamePPP) : base()
        {
            m_portName = PortName;
            m_portNamePPP = PortNamePPP;
        }


        /// <summary>
        /// name of this port
        /// </summary>
        public string PortName
        {
            get 
            { 
                return m_portName; 
            }
        }

        /// <summary>
        /// the property to index the port 
        /// </summary>
        public PartPortProperty PartPortProperty
        {
            get 
            { 
                return m_portNamePPP; 
            }
        }

        /// <summary>
        /// True when both hold the same keys and each pair of values is equal by
        /// PartPortProperty.Equals; order, port name and PartPortProperty are not compared.
        /// </summary>
        public virtual bool Equals(PortPropertiesInfo other)
        {
            if (m_itemsmap.Count != other.m_itemsmap.Count) return false;
            bool same = true;
            // Order does not matter: every key is looked up in other, and equal counts mean no
            // extra keys can remain.
            foreach (KeyValuePair<String, int> item in m_itemsmap)
            {
                if (!other.Contains(item.Key))
                {
                    same = false;
                    break;
                }
                else
                {
                    same = other[item.Key].Equals(this[item.Key]);
                    if (!same) break;
                }
            }
            return same;
        }


        private PartPortProperty m_portNamePPP;
        private string m_portName;
    }

    /// <summary>
    /// a collection to maintain all ports and their paramters 
    /// note: each port info is its own key in this collection
    /// </summary>
    internal class PortPropertiesInfoCollection : OrderedKeyValueCollection<PortPropertiesInfo, PortPropertiesInfo>
    {
        /// <summary>
        /// add the info of a port
        /// note: this method ignore an info that is already added
        /// </summary>
        /// <param name="info">info</param>
        public void Add(PortPropertiesInfo info)
        {
            Add(info, info);
        }
    }
   
}
