// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): parts and their ports, each a row of
// the repository's data layer (a table per part class, one table "Port" for all ports).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>Common base of a row-backed part or port: values by property name, columns made on first write.</summary>
    public abstract class PartRowObject
    {
        internal PnPRow m_row;

        internal PartRowObject(PnPRow row)
        {
            m_row = row;
        }

        internal abstract bool IsInternalColumn(string name);

        internal virtual object MissingValue(string name)
        {
            return DBNull.Value;
        }

        public StringCollection PropertyNames
        {
            get
            {
                StringCollection names = new StringCollection();
                foreach (PnPColumn column in m_row.Table.AllColumns)
                {
                    if (!IsInternalColumn(column.Name))
                        names.Add(column.Name);
                }
                return names;
            }
        }

        /// <summary>The property's description; null when the part has no such property.</summary>
        public PartProperty GetPropertyDesc(string name)
        {
            if (string.IsNullOrEmpty(name) || !m_row.Table.AllColumns.Contains(name))
                return null;
            return new PartProperty(m_row.Table, m_row.Table.AllColumns[name]);
        }

        public object this[string name]
        {
            get
            {
                // A property the part's class does not have reads as a database null (a part's size: see Part).
                if (!m_row.Table.AllColumns.Contains(name))
                    return MissingValue(name);
                return m_row[name];
            }
            set
            {
                PnPTable table = m_row.Table;
                if (!table.AllColumns.Contains(name))
                {
                    Type type = value is double || value is float ? typeof(double)
                        : value is int || value is short || value is long ? typeof(int)
                        : value is bool ? typeof(bool) : typeof(string);
                    table.Columns.Add(new PnPColumn(name, type, type == typeof(string) ? PnPDatabase.MaxStringValueLength : 0));
                }
                m_row[name] = value ?? DBNull.Value;
            }
        }

        internal NominalDiameter ReadND(string valueColumn, string unitColumn)
        {
            PnPTable table = m_row.Table;
            if (!table.AllColumns.Contains(valueColumn) || !table.AllColumns.Contains(unitColumn)
                || m_row.IsNull(valueColumn) || m_row.IsNull(unitColumn))
                return NominalDiameter.Null;
            return new NominalDiameter(Convert.ToString(m_row[unitColumn]), Convert.ToDouble(m_row[valueColumn]));
        }
    }

    /// <summary>What every part has: its class (the part type).</summary>
    public abstract class AbstractPart : PartRowObject
    {
        internal AbstractPart(PnPRow row)
            : base(row)
        {
        }

        public string PartType
        {
            get { return m_row.Table.Name; }
        }
    }

    /// <summary>Where a part's graphics come from: the content domain ("P3D", "BLK", ...).</summary>
    public class PartGeometry
    {
        private readonly Part m_part;

        internal PartGeometry(Part part)
        {
            m_part = part;
        }

        public string Domain
        {
            get
            {
                return m_part.PropertyNames.Contains(PartsRepository.ContentDomainProperty)
                    ? Convert.ToString(m_part[PartsRepository.ContentDomainProperty]) : string.Empty;
            }
            set { m_part[PartsRepository.ContentDomainProperty] = value; }
        }

        /// <summary>The geometry script (ContentGeometryTemplate).</summary>
        public string Name
        {
            get { return Convert.ToString(m_part["ContentGeometryTemplate"]); }
        }

        /// <summary>The geometry parameters, "name=value,..." (ContentGeometryParamDefinition).</summary>
        public string Definition
        {
            get { return Convert.ToString(m_part["ContentGeometryParamDefinition"]); }
        }
    }

    public class Part : AbstractPart
    {
        private readonly PartsRepository m_repository;
        private readonly PortCollection m_ports;

        internal Part(PartsRepository repository, PnPRow row)
            : base(row)
        {
            m_repository = repository;
            m_ports = new PortCollection(this);
        }

        internal override bool IsInternalColumn(string name)
        {
            return name == PnPDatabase.PnPID;
        }

        /// <summary>A part whose class has no NominalDiameter of its own reads its size there: its principal port's.</summary>
        internal override object MissingValue(string name)
        {
            return name == "NominalDiameter" && m_ports.Count > 0 ? m_ports[0][name] : DBNull.Value;
        }

        internal PnPRow Row
        {
            get { return m_row; }
        }

        internal bool IsAttached
        {
            get { return m_row.RowState != DataRowState.Detached; }
        }

        public PartsRepository Repository
        {
            get { return m_repository; }
        }

        public string PartGuid
        {
            get { return Convert.ToString(this[PartsRepository.PartGuidProperty]); }
            set { this[PartsRepository.PartGuidProperty] = value; }
        }

        public PortCollection Ports
        {
            get { return m_ports; }
        }

        /// <summary>The row id of the part.</summary>
        public int PartId
        {
            get { return m_row.RowId; }
        }

        public string PartFamilyID
        {
            get { return Convert.ToString(this[PartsRepository.FamilyIdProperty]); }
        }

        /// <summary>The unit system of the part's sizes: that of its first port.</summary>
        public Units LinearUnit
        {
            get { return m_ports.Count > 0 ? m_ports[0].LinearUnit : Units.Unknown; }
        }

        public PartGeometry Geometry
        {
            get { return new PartGeometry(this); }
        }

        /// <summary>The size of the part: the nominal diameter of its first port.</summary>
        public NominalDiameter NominalDiameter
        {
            get { return m_ports.Count > 0 ? m_ports[0].NominalDiameter : NominalDiameter.Null; }
        }

        /// <summary>Names of the user-added properties that take a value per size (table attribute CUSTOMSIZEPROPERTIES).</summary>
        public StringCollection CustomPartSizePropertyNames
        {
            get
            {
                StringCollection names = new StringCollection();
                string list = m_row.Table.GetTableAttributeValue(PartsRepository.CustomSizePropertiesAttribute);
                if (!string.IsNullOrEmpty(list))
                    names.AddRange(list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                return names;
            }
        }

        /// <summary>A new port of this part, not yet in its port list.</summary>
        public Port NewPort(string name)
        {
            PnPRow row = m_repository.PortTable.NewRow();
            Port port = new Port(this, row);
            port[PartsRepository.PortNameProperty] = name;
            return port;
        }

        /// <summary>Removes the part and its ports from the repository.</summary>
        public void Delete()
        {
            if (!IsAttached)
                return;
            foreach (Port port in m_ports)
                port.Row.Delete();
            m_row.Delete();
            m_repository.OnPartsChanged(PartType);
        }
    }

    public class Port : PartRowObject
    {
        private readonly Part m_part;

        internal Port(Part part, PnPRow row)
            : base(row)
        {
            m_part = part;
        }

        internal override bool IsInternalColumn(string name)
        {
            return name == PnPDatabase.PnPID || name == PartsRepository.PortPartIdColumn || name == PartsRepository.PortIndexColumn;
        }

        internal PnPRow Row
        {
            get { return m_row; }
        }

        public Part Part
        {
            get { return m_part; }
        }

        public string Name
        {
            get { return Convert.ToString(this[PartsRepository.PortNameProperty]); }
        }

        public NominalDiameter NominalDiameter
        {
            get { return ReadND("NominalDiameter", "NominalUnit"); }
        }

        /// <summary>Imperial when the port's nominal unit is inches, else metric.</summary>
        public Units LinearUnit
        {
            get { return Convert.ToString(this["NominalUnit"]) == NominalDiameter.Imperial ? Units.Imperial : Units.Metric; }
        }

        /// <summary>Whether the port is its part's principal (first) port, whose size is the part's size.</summary>
        public bool IsPrincipalPort
        {
            get { return m_part == null || m_part.Ports.Count == 0 || m_part.Ports[0] == this; }
        }

        /// <summary>The end type of the port (property EndType).</summary>
        public string EndCondition
        {
            get { return Convert.ToString(this["EndType"]); }
        }
    }

    /// <summary>The ports of a part in port order; adding to an attached part stores the port at once.</summary>
    public class PortCollection : IEnumerable<Port>
    {
        private readonly Part m_part;
        private readonly List<Port> m_ports = new List<Port>();

        internal PortCollection(Part part)
        {
            m_part = part;
        }

        internal List<Port> Items
        {
            get { return m_ports; }
        }

        public int Count
        {
            get { return m_ports.Count; }
        }

        public Port this[int index]
        {
            get { return m_ports[index]; }
        }

        /// <summary>The port of the name (S1, S2, ...); null when the part has none.</summary>
        public Port this[string name]
        {
            get { return m_ports.Find(p => string.Compare(p.Name, name, true) == 0); }
        }

        public void Add(Port port)
        {
            m_ports.Add(port);
            if (m_part.IsAttached)
                m_part.Repository.StorePort(m_part, port, m_ports.Count - 1);
        }

        public IEnumerator<Port> GetEnumerator()
        {
            return m_ports.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public enum ErrorStatus
    {
        OK = 0,
        NotFound,
        DuplicateKey,
        InvalidInput,
        ErrException,
        eInvalidDataInFile
    }

    public class PartRepositoryException : Exception
    {
        public PartRepositoryException(ErrorStatus status)
            : base(status.ToString())
        {
            Status = status;
        }

        public ErrorStatus Status { get; private set; }

        public ErrorStatus ErrorCode
        {
            get { return Status; }
        }
    }
}
