namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using System.Windows.Forms;

    using Autodesk.ZenlaTro.ExtensionMethods;
    using Autodesk.ZenlaTro.PartsRepository;
    using Autodesk.ZenlaTro.PnP3dContentMgd;
    using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
 
    /// <summary>
    /// One PartFamilyWrapper item has one key-value collection:
    /// <para>General key-value pairs for Part Family property, for example, Specification. </para>
    /// </summary>
    public class PartGeneralProperties : OrderedKeyValueCollection<string, PartPortProperty>
    {
        private PartFamilyWrapper m_owner;

        /// <summary>
        /// PartGeneralProperties constructor
        /// </summary>
        /// <param name="owner"> pass PartFamilyWrapper reference to me</param>
        internal PartGeneralProperties(PartFamilyWrapper owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Update the data modified by customer
        /// </summary>
        public void Update()
        {
            // Only entries flagged IsModified are written back. Each one is applied to every part
            // of the family, not just the template part it was read from.
            for (int i = 0; i < Count; i++)
            {
                PartPortProperty p = this[i];
                if (p.IsModified)
                {
                    Owner.PartFamily.UpdatePartRegularPropertyForWholeFamily(p.Name, p.PropertyValue);
                }
            }
        }

        /// <summary>
        /// Check the General Properties are valid or not
        /// For example, show warning message if mandatory data is missing
        /// </summary>
        /// <returns> true for check successfully </returns>
        public bool Check()
        {
            // Stops at the first required entry whose value is null, empty or only whitespace.
            // Only that entry's name is reported, so later missing values surface one per call.
            for (int i = 0; i < Count; i++)
            {
                PartPortProperty p = this[i];
                if (p.IsRequired)
                {
                    // SafeToString lets a null PropertyValue count as empty here instead of
                    // failing.
                    if (string.IsNullOrEmpty(p.PropertyValue.SafeToString().Trim()))
                    {
                        Helper.PrintReminderMsg(p.DisplayName);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Update PartFamily general properties
        /// </summary>
        /// <param name="propName">General Property Name</param>
        /// <param name="propValue">General Property Value</param>
        public void UpdateGeneralProperty(string propName, object propValue)
        {
            // Unknown names are ignored silently, so a caller cannot tell a skipped update from a
            // stored one.
            if (!this.Contains(propName))
            {
                return;
            }

            PartPortProperty partpro = this[propName];
            partpro.PropertyValue = propValue;
            // Setting IsModified is what makes Update write this value back. Assigning
            // PropertyValue alone would be dropped.
            partpro.IsModified = true;
        }

        /// <summary>
        /// Refresh PartGeneralProperties by first part in owner Part family
        /// </summary>
        public void PrepareProperties()
        {
            // With no parts there is no template to read from, and the collection stays as it was.
            if (Owner.PartFamily.Parts.Count > 0)
            {
                // The first part stands in for the whole family: its piping and custom values seed
                // the general properties shown for every part.
                Part TemplatePart = Owner.PartFamily.Parts[0];
                OrderedKeyValueCollection<string, PartPortProperty> PipingProperties = PartHelper.getPartFamilyPipingProperties(TemplatePart);
                // Append adds to what is already held. Calling this twice without clearing first
                // would add the entries again.
                this.Append(PipingProperties);
                OrderedKeyValueCollection<string, PartPortProperty> CustomProperties = PartHelper.getPartFamilyCustomProperties(TemplatePart);
                this.Append(CustomProperties);
            }
        }
        /// <summary>
        /// The owner of general properties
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
    /// One PartFamilyWrapper item has one multi-level key-value collection:
    /// <para>The first level is key value pair for each port, the port index is this key; and every port property is one Specification key value pair. </para>
    /// </summary>
    public class PortsGeneralProperties : OrderedKeyValueCollection<string, PortPropertiesKeyValueCollection>
    {
        private PartFamilyWrapper m_owner;
        /// <summary>
        /// PortsGeneralProperties constructor
        /// </summary>
        /// <param name="owner"> pass PartFamilyWrapper reference to me</param>
        internal PortsGeneralProperties(PartFamilyWrapper owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Update the data modified by customer
        /// </summary>
        public void Update()
        {
            // The outer position i doubles as the port index passed to the family update. The
            // order of ports here must match the port order of the family's parts.
            for (int i = 0; i < Count; i++)
            {
                PortPropertiesKeyValueCollection ports = this[i];
                for (int j = 0; j < ports.Count; j++)
                {
                    PartPortProperty p = ports[j];
                    if (p.IsModified)
                    {
                        Owner.PartFamily.UpdatePortPropertyForWholeFamily(i, p.Name, p.PropertyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Check the Piping Properties are valid or not
        /// For example, show warning message if mandatory data is missing
        /// </summary>
        /// <returns> true for check successfully </returns>
        public bool Check()
        {
            // Same rule as the general check: the first required port value that is blank stops
            // the check and is the only one reported.
            for (int i = 0; i < Count; i++)
            {
                PortPropertiesKeyValueCollection ports = this[i];
                for (int j = 0; j < ports.Count; j++)
                {
                    PartPortProperty p = ports[j];
                    if (p.IsRequired)
                    {
                        if (string.IsNullOrEmpty(p.PropertyValue.SafeToString().Trim()))
                        {
                            Helper.PrintReminderMsg(p.DisplayName);
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Update PartFamily general properties
        /// </summary>
        /// <param name="portName">Port name</param>
        /// <param name="portPropName">Port Property Name</param>
        /// <param name="portPropValue">Port Property Value</param>
        public void UpdatePortGeneralProperty(string portName, string portPropName, object portPropValue)
        {
            // Unknown port names are ignored, and the name is turned into its position so the
            // index overload does the work.
            if (Contains(portName))
            {
                UpdatePortGeneralProperty(GetIndex(portName), portPropName, portPropValue);
            }
        }

        /// <summary>
        /// Update PartFamily general properties
        /// </summary>
        /// <param name="portIndex">Port Index</param>
        /// <param name="portPropName"> Port Property Name</param>
        /// <param name="portPropValue"> Port Property Value</param>
        public void UpdatePortGeneralProperty(int portIndex, string portPropName, object portPropValue)
        {
            // An out-of-range index is ignored. An unknown property name within a valid port is
            // not checked here and falls to the collection's indexer.
            if (portIndex >= 0 && portIndex < Count)
            {
                PartPortProperty partpro = this[portIndex][portPropName];
                partpro.PropertyValue = portPropValue;
                partpro.IsModified = true;
            }
        }

        /// <summary>
        /// Prepare port properties for current PartFamily
        /// </summary>
        /// <param name="partType"> Part Type of current PartFamily</param>
        public void PrepareProperties(string partType)
        {
            // Port layout is taken from the first part only. partType is accepted but not used in
            // building the collection.
            if (Owner.Count > 0)
            {
                OrderedKeyValueCollection<string, PortPropertiesKeyValueCollection> Ports = PartHelper.getPartFamilyPortProperties(Owner.Parts[0]);
                this.Append(Ports);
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
}
