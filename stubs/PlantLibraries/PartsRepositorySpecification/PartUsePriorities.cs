// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Specification): the part use priorities
// of a spec, which part family of a class the spec uses first at a size where several families have parts. Each
// priority is a row of the spec's table PartUsePriority (class, size, resolved flag, families in order).
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
    /// <summary>A part family of a spec, by its class, name and id.</summary>
    public class SpecPartReference
    {
        public SpecPartReference(string partType, string partFamilyName, string partFamilyId)
        {
            PartType = partType;
            PartFamilyName = partFamilyName;
            PartFamilyId = partFamilyId;
        }

        public string PartType { get; private set; }
        public string PartFamilyName { get; private set; }
        public string PartFamilyId { get; private set; }

        public override bool Equals(object obj)
        {
            SpecPartReference other = obj as SpecPartReference;
            return other != null && string.Equals(PartType, other.PartType, StringComparison.OrdinalIgnoreCase)
                && string.Equals(PartFamilyId, other.PartFamilyId, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (PartFamilyId ?? string.Empty).ToLowerInvariant().GetHashCode();
        }
    }

    /// <summary>The families of a class at one size, in the order the spec uses them.</summary>
    public class PartTypeUsePriority
    {
        private ArrayList m_order = new ArrayList();
        private bool m_resolved;
        internal PartUsePriorityCollection Owner;

        public PartTypeUsePriority(string partType, NominalDiameter nd)
        {
            PartType = partType;
            NominalDiameter = nd;
        }

        public string PartType { get; private set; }
        public NominalDiameter NominalDiameter { get; private set; }

        /// <summary>The SpecPartReferences in order of use.</summary>
        public ArrayList PartFamilyUseOrder
        {
            get { return m_order; }
            set { m_order = value ?? new ArrayList(); Store(); }
        }

        public bool IsResolved
        {
            get { return m_resolved; }
            set { m_resolved = value; Store(); }
        }

        private void Store()
        {
            if (Owner != null)
                Owner.Store(this);
        }
    }

    /// <summary>The priorities of a spec by class and size, written to its table as they change.</summary>
    public class PartUsePriorityCollection
    {
        private const string TableName = "PartUsePriority";
        private readonly PnPDatabase m_database;
        private readonly List<PartTypeUsePriority> m_items = new List<PartTypeUsePriority>();

        internal PartUsePriorityCollection(PnPDatabase database)
        {
            m_database = database;
            if (!database.Tables.Contains(TableName))
                return;
            foreach (PnPRow row in database.Tables[TableName].Select())
            {
                PartTypeUsePriority priority = new PartTypeUsePriority(Convert.ToString(row["PartType"]),
                    new NominalDiameter(Convert.ToString(row["NominalUnit"]), Convert.ToDouble(row["NominalDiameter"])));
                foreach (string family in Convert.ToString(row["FamilyOrder"]).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = family.Split('\t');
                    priority.PartFamilyUseOrder.Add(new SpecPartReference(parts[0], parts[1], parts[2]));
                }
                priority.IsResolved = Convert.ToBoolean(row["IsResolved"]);
                priority.Owner = this;
                m_items.Add(priority);
            }
        }

        private PartTypeUsePriority Get(string partType, NominalDiameter nd)
        {
            return m_items.Find(p => string.Equals(p.PartType, partType, StringComparison.OrdinalIgnoreCase) && p.NominalDiameter.Equals(nd));
        }

        public bool Contains(string partType, NominalDiameter nd)
        {
            return Get(partType, nd) != null;
        }

        /// <summary>The priority of the class at the size (null when there is none); setting one replaces it.</summary>
        public PartTypeUsePriority this[string partType, NominalDiameter nd]
        {
            get { return Get(partType, nd); }
            set
            {
                PartTypeUsePriority old = Get(partType, nd);
                if (old != null)
                {
                    old.Owner = null;
                    m_items.Remove(old);
                    Remove(old);
                }
                if (value != null)
                    Add(value);
            }
        }

        public void Add(PartTypeUsePriority priority)
        {
            if (Contains(priority.PartType, priority.NominalDiameter))
                throw new PartRepositoryException(ErrorStatus.DuplicateKey);
            priority.Owner = this;
            m_items.Add(priority);
            Store(priority);
        }

        private PnPTable Table
        {
            get
            {
                if (!m_database.Tables.Contains(TableName))
                {
                    PnPTable table = new PnPTable(TableName);
                    table.Columns.Add(new PnPColumn("PartType", typeof(string), PnPDatabase.MaxStringValueLength));
                    table.Columns.Add(new PnPColumn("NominalDiameter", typeof(double), 0));
                    table.Columns.Add(new PnPColumn("NominalUnit", typeof(string), PnPDatabase.MaxStringValueLength));
                    table.Columns.Add(new PnPColumn("IsResolved", typeof(bool), 0));
                    table.Columns.Add(new PnPColumn("FamilyOrder", typeof(string), 0));
                    m_database.Tables.Add(table);
                }
                return m_database.Tables[TableName];
            }
        }

        private PnPRow Row(PartTypeUsePriority priority)
        {
            foreach (PnPRow row in Table.Select())
            {
                if (string.Equals(Convert.ToString(row["PartType"]), priority.PartType, StringComparison.OrdinalIgnoreCase)
                    && new NominalDiameter(Convert.ToString(row["NominalUnit"]), Convert.ToDouble(row["NominalDiameter"])).Equals(priority.NominalDiameter))
                    return row;
            }
            return null;
        }

        private void Remove(PartTypeUsePriority priority)
        {
            PnPRow row = Row(priority);
            if (row != null)
                Table.Rows.Remove(row);
        }

        internal void Store(PartTypeUsePriority priority)
        {
            PnPRow row = Row(priority);
            if (row == null)
            {
                row = Table.NewRow();
                row["PartType"] = priority.PartType;
                row["NominalDiameter"] = priority.NominalDiameter.Value;
                row["NominalUnit"] = priority.NominalDiameter.Units;
                Table.Rows.Add(row);
            }
            List<string> families = new List<string>();
            foreach (SpecPartReference family in priority.PartFamilyUseOrder)
                families.Add(family.PartType + "\t" + family.PartFamilyName + "\t" + family.PartFamilyId);
            row["FamilyOrder"] = string.Join("\n", families);
            row["IsResolved"] = priority.IsResolved;
        }
    }

    /// <summary>The part use priorities of a spec and the sizes where its families conflict.</summary>
    public class PartUsePriorities
    {
        private readonly PipePartSpecification m_spec;

        internal PartUsePriorities(PipePartSpecification spec)
        {
            m_spec = spec;
            PartUsePriorites = new PartUsePriorityCollection(spec.Database);
        }

        public PartUsePriorityCollection PartUsePriorites { get; private set; }

        /// <summary>
        /// The sizes of the class (by its parts' first port) at which more than one family has parts, with those families;
        /// with bIncludeSingle every size; with bOnlyUnresolved only sizes whose priority is not marked resolved.
        /// </summary>
        public Dictionary<NominalDiameter, LinkedList<SpecPartReference>> FindSizeConflicts(string className, bool bOnlyUnresolved, bool bIncludeSingle)
        {
            Dictionary<NominalDiameter, LinkedList<SpecPartReference>> sizes = new Dictionary<NominalDiameter, LinkedList<SpecPartReference>>();
            using (PartQueryResults parts = m_spec.SelectParts(className, null))
            {
                for (Part part = parts.NextPart(); part != null; part = parts.NextPart())
                {
                    NominalDiameter nd = part.NominalDiameter;
                    if (nd.IsNull)
                        continue;
                    LinkedList<SpecPartReference> families;
                    if (!sizes.TryGetValue(nd, out families))
                        sizes[nd] = families = new LinkedList<SpecPartReference>();
                    SpecPartReference family = new SpecPartReference(part.PartType, Convert.ToString(part["PartFamilyLongDesc"]), Convert.ToString(part["PartFamilyId"]));
                    if (!families.Contains(family))
                        families.AddLast(family);
                }
            }
            Dictionary<NominalDiameter, LinkedList<SpecPartReference>> conflicts = new Dictionary<NominalDiameter, LinkedList<SpecPartReference>>();
            foreach (KeyValuePair<NominalDiameter, LinkedList<SpecPartReference>> size in sizes)
            {
                if (size.Value.Count < 2 && !bIncludeSingle)
                    continue;
                PartTypeUsePriority priority = PartUsePriorites[className, size.Key];
                if (bOnlyUnresolved && priority != null && priority.IsResolved)
                    continue;
                conflicts.Add(size.Key, size.Value);
            }
            return conflicts;
        }

        /// <summary>The conflicts of the class at the size or at its alternative size.</summary>
        public Dictionary<NominalDiameter, LinkedList<SpecPartReference>> FindSizeConflicts(string className, NominalDiameter nd, bool bOnlyUnresolved, bool bIncludeSingle)
        {
            NominalDiameter alternative = nd.GetAlternativeND();
            Dictionary<NominalDiameter, LinkedList<SpecPartReference>> conflicts = new Dictionary<NominalDiameter, LinkedList<SpecPartReference>>();
            foreach (KeyValuePair<NominalDiameter, LinkedList<SpecPartReference>> size in FindSizeConflicts(className, bOnlyUnresolved, bIncludeSingle))
            {
                if (size.Key.Equals(nd) || (!alternative.IsNull && size.Key.Equals(alternative)))
                    conflicts.Add(size.Key, size.Value);
            }
            return conflicts;
        }
    }

    public partial class PipePartSpecification
    {
        private PartUsePriorities m_partPriorities;

        public PartUsePriorities PartPriorities
        {
            get { return m_partPriorities ?? (m_partPriorities = new PartUsePriorities(this)); }
        }
    }
}
