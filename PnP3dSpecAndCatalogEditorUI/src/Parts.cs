namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Autodesk.ZenlaTro.PartsRepository;
    using Autodesk.ZenlaTro.PnP3dContentMgd;
    using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
    using Autodesk.ZenlaTro.Common;
    using Autodesk.ZenlaTro.ExtensionMethods;
 
    /// <summary>
    /// The model class for non-general propertiesm includes
    /// <para> -Size and Geometry Parameter </para>
    /// <para> -Ports Size Properties </para>
    /// </summary>
    public class PartNonGeneralPropertiesKeyValueCollection : OrderedKeyValueCollection<string, PartPortProperty>
    {
        private Part part;

        /// <summary>
        /// Adapter object
        /// </summary>
        private PnP3dContentAdapter m_adapter;

        /// <summary>
        /// Key value collection for ports
        /// </summary>
        private OrderedKeyValueCollection<string, PortNonGeneralProperties> m_ports;

        /// <summary>
        /// Key value collection for GeometryParameterProperties
        /// </summary>
        private OrderedKeyValueCollection<string, PartPortProperty> m_geometries;

        /// <summary>
        /// Everything is gathered at construction time. The instance reflects the part as it was
        /// when built, and the three collections are filled in a fixed order.
        /// </summary>
        public PartNonGeneralPropertiesKeyValueCollection(Part part)
        {
            this.part = part;

            PrepareProperties();
        }

        /// <summary>
        /// Prepare all non-general properties,
        /// <para> -Size and Geometry Parameter </para>
        /// <para> -Ports Size Properties </para>
        /// </summary>
        private void PrepareProperties()
        {
            // Size and component values go into this collection itself. Ports and geometry go into
            // their own collections, so Count and the indexer cover only the size and component
            // entries.
            this.PrepareSizeComponentNonGeneralProperties();

            this.PreparePortsNonGeneralProperties();

            this.PrepareGeometryParameterProperties();
        }

        /// <summary>
        /// Prepare size and component properties, this is a kind of non-general properties.
        /// <para> size and component properties may contains piping and custom properties</para>
        /// </summary>
        private void PrepareSizeComponentNonGeneralProperties()
        {
            Append(PartHelper.getPartSizePipingProperties(part));
            Append(PartHelper.getPartSizeCustomProperties(part));
        }

        /// <summary>
        /// Update size and component properties
        /// </summary>
        /// <param name="compSizePropertyName">Size and component property Name</param>
        /// <param name="propValue">Size and component  Property Value</param>
        public void UpdateComponentSizeProperty(string compSizePropertyName, object propValue)
        {
            // No existence check here, unlike the general collection. An unknown name goes
            // straight to the indexer.
            PartPortProperty partpro = this[compSizePropertyName];
            partpro.PropertyValue = propValue;
            partpro.IsModified = true;
        }

        /// <summary>
        /// Prepare ports non-general properties, 
        /// <para> Ports Size</para>
        /// </summary>
        private void PreparePortsNonGeneralProperties()
        {
            if (m_ports == null)
            {
                m_ports = new OrderedKeyValueCollection<string, PortNonGeneralProperties>();
            }

            foreach (Port port in part.Ports)
            {
                // Keys are port names, so two ports with the same name on one part would collide
                // in this collection.
                m_ports.Add(port.Name, new PortNonGeneralProperties(port, ((AbstractPart)part).PartType));
            }
        }

        public void UpdatePortParameter(int portIndex, string PortPropName, object PortPropValue)
        {
            // Out-of-range port indexes are ignored.
            if (portIndex >= 0 && portIndex < this.Ports.Count)
            {
                PartPortProperty partpro = this.Ports[portIndex][PortPropName];
                partpro.PropertyValue = PortPropValue;
                partpro.IsModified = true;
            }
        }

        /// <summary>
        /// Prepare geometry parameter, this is a kind of special non-general properties.
        /// <para> it represents the geometry relationship between symbol and 3d content </para>
        /// </summary>
        private void PrepareGeometryParameterProperties()
        {
            if (m_geometries == null)
            {
                m_geometries = new OrderedKeyValueCollection<string, PartPortProperty>();
            }

            // The adapter is kept so Update can write geometry back through the same object that
            // supplied it.
            m_adapter = PartHelper.getContentAdapter(part);
            
            m_geometries.Append(PartHelper.getPartSizeParamProperties(m_adapter,part));
        }

        /// <summary>
        /// Update geometry parameter
        /// </summary>
        /// <param name="GeoKey">Geometry Property Name</param>
        /// <param name="GeoValue">Geometry Property Value</param>
        public void UpdateGeometryParam(string GeoKey, object GeoValue)
        {
            // Unknown keys are not checked here and fall to the indexer.
            PartPortProperty partpro = this.Geometries[GeoKey];
            partpro.PropertyValue = GeoValue;
            partpro.IsModified = true;
        }

        /// <summary>
        /// Update all valid data modified by customers on UI
        /// </summary>
        public void Update()
        {
            // Update all key-value pairs. (include Ports and Geometry Parameters)
            // 1. Update the size and component properties
            for (int i = 0; i < this.Count; i++)
            {
                PartPortProperty p = this[i];
                if (p.IsModified)
                {
                    // Size and component values are written straight onto the part through its
                    // name indexer.
                    this.part[p.Name] = p.PropertyValue;
                }
            }

            // 2. Update the ports properties
            for (int i = 0; i < this.m_ports.Count; i++)
            {
                m_ports[i].Update();
            }

            // 3. Update the Geometry Parameters.
            Dictionary<string, string> modifiedGeometryParameters = new Dictionary<string, string>();
            bool isModified = false;
            for (int i = 0; i < this.m_geometries.Count; i++)
            {
                PartPortProperty p = this.m_geometries[i];
                if (p.IsModified)
                {
                    isModified = true;
                }

                // Doubles are formatted through GlobalizationService so the stored text follows
                // its number format. Other values go as plain text, and null becomes the
                // SafeToString result.
                if (p.PropertyValue is double)
                {
                    // Dictionary.Add throws if two geometry entries share a name.
                    modifiedGeometryParameters.Add(p.Name, GlobalizationService.Format((double)p.PropertyValue));
                }
                else
                {
                    modifiedGeometryParameters.Add(p.Name, p.PropertyValue.SafeToString());
                }
            }

            // Nothing is sent when no geometry value changed, or when there is no adapter or part.
            if (isModified && m_adapter != null && part != null)
            {
                m_adapter.setPartGeometryData(part, modifiedGeometryParameters);
            }
        }

        /// <summary>
        /// Check all key-value pairs.
        /// </summary>
        /// <returns></returns>
        public bool Check()
        {
            // 1.check the key-value pairs for parts.
            for (int i = 0; i < this.Count; i++)
            {
                PartPortProperty p = this[i];
                if (p.IsRequired)
                {
                    // Actuator height and width may stay blank even when marked required. They are
                    // matched by their displayed resource text.
                    if (string.IsNullOrEmpty(p.PropertyValue.SafeToString().Trim()) && (p.DisplayName != Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_ACTUATOR_HEIGHT) && (p.DisplayName != Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_ACTUATOR_WIDTH))
                    {
                        Helper.PrintReminderMsg(p.DisplayName);
                        return false;
                    }
                }
            }

            // 2. check the key-value pairs for ports
            if (string.Compare(this.part.PartType, "ValveActuator", true) != 0)
            {
                for (int i = 0; i < this.m_ports.Count; i++)
                {
                    PortNonGeneralProperties p = this.m_ports[i];
                    if (!p.Check())
                    {
                        return false;
                    }
                }
            }

            // 3. check the key-value pairs for geometry
            for (int i = 0; i < this.m_geometries.Count; i++)
            {
                PartPortProperty p = this.m_geometries[i];
                if (p.IsRequired)
                {
                    // A required geometry value must be non-blank, must parse as a number, and
                    // must not lie within 0.01 of either invalid sentinel. For example, if
                    // Helper.InvalidNumber were 9999, then 9998.995 would be rejected.
                    bool isvalid = true;
                    if (string.IsNullOrEmpty(p.PropertyValue.SafeToString().Trim()))
                    {
                        isvalid = false;
                    }
                    else
                    {
                        try
                        {
                            double d = GlobalizationService.Parse(p.PropertyValue);
                            if (Math.Abs(d - Helper.InvalidNumber) < 0.01 || Math.Abs(d - Helper.InvalidMetricNumber) < 0.01)
                            {
                                isvalid = false;
                            }
                        }
                        catch
                        {
                            isvalid = false;
                        }
                    }
                    
                    if (!isvalid)
                    {
                        // All geometry failures report the same fixed label, not the parameter's
                        // own name.
                        Helper.PrintReminderMsg("Content Geometry Parameter Definition");
                        return false;
                    }

                }

            }
            return true;
        }

        /// <summary>
        /// The reference of Part
        /// </summary>
        public NominalDiameter Size
        {
            get
            {
                return this.part.NominalDiameter;
            }
        }

        /// <summary>
        /// The collection of Ports
        /// </summary>
        public OrderedKeyValueCollection<string, PortNonGeneralProperties> Ports
        {
            get
            {
                return this.m_ports;
            }
        }

        /// <summary>
        /// The collection of GeometryParameterProperties
        /// </summary>
        public OrderedKeyValueCollection<string, PartPortProperty> Geometries
        {
            get
            {
                return this.m_geometries;
            }
        }
    }
    /// <summary>
    /// One PartFamilyWrapper item has one multi-level key-value collection:
    /// <para>The first level is key value pair for part and port, the part guid and port index are keys; and every part port is one non-general piping key value pair. </para>
    /// </summary>
    public class PartsNonGeneralProperties : OrderedKeyValueCollection<string, PartNonGeneralPropertiesKeyValueCollection>
    {
        private PartFamilyWrapper m_owner;

        /// <summary>
        /// PartsNonGeneralProperties constructor
        /// </summary>
        /// <param name="owner"> pass PartFamilyWrapper reference to me</param>
        internal PartsNonGeneralProperties(PartFamilyWrapper owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Update the data modified by customer
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].Update();
            }
        }

        /// <summary>
        /// Check the Piping Properties are valid or not
        /// For example, show warning message if mandatory data is missing
        /// </summary>
        /// <returns> true for check successfully </returns>
        public bool Check()
        {
            // Parts are checked in collection order, and the first failing part ends the check.
            for (int i = 0; i < Count; i++)
            {
                if (!this[i].Check())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Update the non general property collection once selection is changed.
        /// </summary>
        public void PrepareProperties()
        {
            foreach (Part part in m_owner.Parts)
            {
                PartNonGeneralPropertiesKeyValueCollection portsKeyValueCollections = new PartNonGeneralPropertiesKeyValueCollection(part);
                // The Weight of a pipe part is made read-only in the editor. Other part types, or
                // pipes without a Weight entry, are left editable.
                if (part.PartType.Equals(HelperUtils.Pipe) && portsKeyValueCollections.Keys.Contains(HelperUtils.Weight))
                {
                    portsKeyValueCollections[HelperUtils.Weight].IsReadOnly = true;
                }

                // Keys are part GUIDs, so each part appears once. Calling this again on a filled
                // collection would add duplicate keys.
                Add(part.PartGuid, portsKeyValueCollections);
            }
        }

        /// <summary>
        /// The owner of ports general properties
        /// </summary>
        public PartFamilyWrapper Owner
        {
            get
            {
                return m_owner;
            }
        }

    }

    /// <summary>
    /// Port properties non-general piping information
    /// </summary>
    public class PortNonGeneralProperties : PortPropertiesKeyValueCollection
    {
        private Port m_port;

        public virtual bool Equals(PortNonGeneralProperties ppc)
        {
            return base.Equals(ppc);
        }

        public PortNonGeneralProperties()
            : base()
        {

        }

        /// <summary>
        /// PortNonGeneralProperties constructor
        /// </summary>
        /// <param name="port"> port object </param>
        public PortNonGeneralProperties(Port port, string partType)
        {
            m_port = port;
            this.PrepareProperties(partType);
        }

        private void PrepareProperties(string partType)
        {
            m_port.Name.Remove(0, 1);
            Append(PartHelper.getPortSizeProperties(m_port, partType));
        }

        /// <summary>
        /// Update the data modified by customer
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < this.Count; i++)
            {
                PartPortProperty p = this[i];
                if (p.IsModified)
                {
                    // Values are written onto the port through its name indexer, and only for
                    // modified entries.
                    m_port[p.Name] = p.PropertyValue;
                }
            }
        }

        /// <summary>
        /// Check the return true if data valid.
        /// </summary>
        public bool Check()
        {
            for (int i = 0; i < this.Count; i++)
            {
                PartPortProperty p = this[i];
                if (p.IsRequired)
                {
                    bool isvalid = true;
                    // Blank required values always fail. The numeric and sentinel test applies
                    // only when the property's Type is double; other types pass once they are
                    // non-blank.
                    if (string.IsNullOrEmpty(p.PropertyValue.SafeToString().Trim()))
                    {
                        isvalid = false;
                    }
                    else if (typeof(double) == p.Type)
                    {
                        try
                        {
                            double d = GlobalizationService.Parse(p.PropertyValue);
                            // A value within 0.01 of either invalid sentinel is treated as not
                            // filled in, the same rule used for geometry.
                            if (Math.Abs(d - Helper.InvalidNumber) < 0.01 || Math.Abs(d - Helper.InvalidMetricNumber) < 0.01)
                            {
                                isvalid = false;
                            }
                        }
                        catch
                        {
                            isvalid = false;
                        }
                    }

                    if (!isvalid)
                    {
                        Helper.PrintReminderMsg(p.DisplayName);
                        return false;
                    }
                }
            }

            return true;
        }

        private string FormatString(string portProp, string portIndex)
        {
            return string.Format("{0} {1}", portProp, portIndex);
        }
    }
}
