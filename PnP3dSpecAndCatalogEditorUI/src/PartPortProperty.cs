/*
 * Carries one part or port property as edited in the UI: the descriptive fields inherited from
 * PartProperty, the port it belongs to, its current value, and flags for length-unit, modified and
 * required state. Instances are built from raw arguments, copied from another PartPortProperty, or
 * derived from a repository PartProperty whose default becomes the value. PortPropertiesInfo
 * compares them through Equals, and FinderMatchTag reads them from element Tags.
 */
using System;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class PartPortProperty : PartProperty
    {

        private object m_PropertyValue;
        /// <summary>
        /// Starts empty rather than null, so instances built without a port name report an empty
        /// PortName.
        /// </summary>
        private string m_PortName = string.Empty;
        private bool m_IsModified;
        private bool m_IsUnitProperty;
        private bool m_IsRequired;
        
        public PartPortProperty(string name, Type type, bool added, bool hidden, bool onlyread, string dispName)
        {
            this.Name = name;
            this.Type = type;            
            this.IsAdded = added;
            this.IsHidden = hidden;
            this.IsReadOnly = onlyread;
            this.DisplayName = dispName;
        }

	    public PartPortProperty(string name, Type type, bool added, bool hidden, bool onlyread, string dispName, string portName)
        {
            this.Name = name;
            this.Type = type;            
            this.IsAdded = added;
            this.IsHidden = hidden;
            this.IsReadOnly = onlyread;
            this.DisplayName = dispName;
            this.PortName = portName;
        }

        /// <summary>
        /// IsModified and IsRequired are not copied, so the copy starts with both false.
        /// </summary>
        public PartPortProperty(PartPortProperty PPP)
        {
            this.Name = PPP.Name;
            this.Type = PPP.Type;
            this.IsAdded = PPP.IsAdded;
            this.IsHidden = PPP.IsHidden;
            this.IsReadOnly = PPP.IsReadOnly;
            this.DisplayName = PPP.DisplayName;
            this.PortName = PPP.PortName;
            this.PropertyValue = PPP.PropertyValue;
            this.IsUnitProperty = PPP.IsUnitProperty;
        }

        public PartPortProperty(PartProperty PP)
        {
            this.Name = PP.Name;
            this.Type = PP.Type;
            this.IsAdded = PP.IsAdded;
            this.IsHidden = PP.IsHidden;
            this.IsReadOnly = PP.IsReadOnly;
            this.DisplayName = PP.DisplayName;
            this.PropertyValue = PP.DefaultValue;
            // Unit detection is an exact, case-sensitive match: a UNITTYPE of "LengthUnit" sets
            // the flag, while null, empty or any other text leaves it false. PortName stays empty
            // on this path.
            string unitType = PP.GetAttributeValue("UNITTYPE");
            this.IsUnitProperty = (!String.IsNullOrEmpty(unitType) && unitType == "LengthUnit") ? true : false;
        }

        /// <summary>
        /// Matches on Name and value only; PortName, display name and all flags are ignored. A null
        /// PropertyValue on this instance, or a null argument, makes the call throw.
        /// </summary>
        public bool Equals(PartPortProperty PPP)
        {
            if (Name == PPP.Name &&
                PropertyValue.Equals(PPP.PropertyValue))
            {
                return true;
            }
            return false;
        }

        public string PortName
        {
            get { return m_PortName; }
            set { m_PortName = value; }
        }

        public object PropertyValue
        {
            get { return m_PropertyValue; }
            set { m_PropertyValue = value; }
        }

        public bool IsUnitProperty
        {
            get { return m_IsUnitProperty; }
            set { m_IsUnitProperty = value; }
        }

        public bool IsModified
        {
            get { return m_IsModified; }
            set { m_IsModified = value; }
        }

        public bool IsRequired
        {
            get { return m_IsRequired; }
            set { m_IsRequired = value; }
        }
    }
}
