// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects): relationships between rows, kept in tables of the DataSet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;

namespace Autodesk.ZenlaTro.DataObjects
{
    /// <summary>
    /// One relationship: the row ids in its first and second role.
    /// </summary>
    public class PnPRelationship
    {
        private readonly string m_type;
        private readonly int[] m_rows;

        internal PnPRelationship(string typeName, int row1, int row2)
        {
            m_type = typeName;
            m_rows = new int[] { row1, row2 };
        }

        public string RelationshipTypeName
        {
            get { return m_type; }
        }

        /// <summary>
        /// Row id in role 0 or 1.
        /// </summary>
        public int this[int role]
        {
            get { return m_rows[role]; }
        }
    }

    /// <summary>
    /// A relationship type with two named roles; its relationships are rows of the table
    /// PnPRelationships.
    /// </summary>
    public class PnPRelationshipType
    {
        private readonly PnPDatabase m_db;
        private readonly string m_name;
        private readonly StringCollection m_roles = new StringCollection();

        internal PnPRelationshipType(PnPDatabase db, string name, string role1, string role2)
        {
            m_db = db;
            m_name = name;
            m_roles.Add(role1);
            m_roles.Add(role2);
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The two role names, first role first.
        /// </summary>
        public StringCollection RoleTypes
        {
            get { return m_roles; }
        }

        /// <summary>
        /// Relates two rows: row1 in the first role, row2 in the second. The new relationship is a
        /// pending change of the database like any added row.
        /// </summary>
        public int CreateRelationship(int row1, int row2)
        {
            PnPTable t = m_db.RelationshipTypes.InstanceTable(true);
            PnPRow r = t.NewRow();
            r[PnPRelationshipTypeCollection.TypeColumn] = m_name;
            r[PnPRelationshipTypeCollection.Row1Column] = row1;
            r[PnPRelationshipTypeCollection.Row2Column] = row2;
            t.Rows.Add(r);
            return r.RowId;
        }

        /// <summary>
        /// Ids of the rows in role wantedRole related to the row given as (its role, its id).
        /// </summary>
        public int[] FindRelatedRows(KeyValuePair<string, int> known, string wantedRole)
        {
            int knownIdx = RoleIndex(known.Key);
            int wantedIdx = RoleIndex(wantedRole);
            List<int> ids = new List<int>();
            PnPTable t = m_db.RelationshipTypes.InstanceTable(false);
            if (t == null || knownIdx < 0 || wantedIdx < 0)
                return ids.ToArray();
            string[] cols = { PnPRelationshipTypeCollection.Row1Column, PnPRelationshipTypeCollection.Row2Column };
            string filter = string.Format(CultureInfo.InvariantCulture, "{0}={1} and {2}={3}",
                PnPRelationshipTypeCollection.TypeColumn, PnPDatabase.ToSQLLiteral(m_name), cols[knownIdx], known.Value);
            foreach (PnPRow r in t.Select(filter))
                ids.Add((int)r[cols[wantedIdx]]);
            return ids.ToArray();
        }

        private int RoleIndex(string role)
        {
            for (int i = 0; i < m_roles.Count; i++)
            {
                if (string.Compare(m_roles[i], role, StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// The relationship types of a database, kept as rows of the table PnPRelationshipTypes.
    /// </summary>
    public class PnPRelationshipTypeCollection : IEnumerable<PnPRelationshipType>
    {
        internal const string TypesTable = "PnPRelationshipTypes";
        internal const string InstancesTable = "PnPRelationships";
        internal const string NameColumn = "Name";
        internal const string Role1Column = "Role1";
        internal const string Role2Column = "Role2";
        internal const string TypeColumn = "RelationshipType";
        internal const string Row1Column = "Row1";
        internal const string Row2Column = "Row2";

        private readonly PnPDatabase m_db;

        internal PnPRelationshipTypeCollection(PnPDatabase db)
        {
            m_db = db;
        }

        public bool Contains(string name)
        {
            return Find(name) != null;
        }

        public PnPRelationshipType this[string name]
        {
            get
            {
                PnPRelationshipType t = Find(name);
                if (t == null)
                    throw new ArgumentException(string.Format("Relationship type '{0}' does not exist.", name));
                return t;
            }
        }

        /// <summary>
        /// Defines a relationship type with two roles.
        /// </summary>
        public PnPRelationshipType Add(string name, string role1, string role2)
        {
            if (Contains(name))
                throw new ArgumentException(string.Format("Relationship type '{0}' already exists.", name));
            if (!m_db.Tables.Contains(TypesTable))
            {
                PnPTable tt = new PnPTable(TypesTable);
                tt.Columns.Add(new PnPColumn(NameColumn, typeof(string), PnPDatabase.MaxStringValueLength));
                tt.Columns.Add(new PnPColumn(Role1Column, typeof(string), PnPDatabase.MaxStringValueLength));
                tt.Columns.Add(new PnPColumn(Role2Column, typeof(string), PnPDatabase.MaxStringValueLength));
                m_db.Tables.Add(tt);
            }
            PnPTable types = m_db.Tables[TypesTable];
            PnPRow r = types.NewRow();
            r[NameColumn] = name;
            r[Role1Column] = role1;
            r[Role2Column] = role2;
            types.Rows.Add(r);
            InstanceTable(true);
            return new PnPRelationshipType(m_db, name, role1, role2);
        }

        internal PnPTable InstanceTable(bool bCreate)
        {
            if (m_db.Tables.Contains(InstancesTable))
                return m_db.Tables[InstancesTable];
            if (!bCreate)
                return null;
            PnPTable t = new PnPTable(InstancesTable);
            t.Columns.Add(new PnPColumn(TypeColumn, typeof(string), PnPDatabase.MaxStringValueLength));
            t.Columns.Add(new PnPColumn(Row1Column, typeof(int), 4));
            t.Columns.Add(new PnPColumn(Row2Column, typeof(int), 4));
            m_db.Tables.Add(t);
            return t;
        }

        private PnPRelationshipType Find(string name)
        {
            foreach (PnPRelationshipType t in this)
            {
                if (string.Compare(t.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return t;
            }
            return null;
        }

        public IEnumerator<PnPRelationshipType> GetEnumerator()
        {
            List<PnPRelationshipType> list = new List<PnPRelationshipType>();
            if (m_db.Tables.Contains(TypesTable))
            {
                foreach (PnPRow r in m_db.Tables[TypesTable].Select())
                    list.Add(new PnPRelationshipType(m_db, (string)r[NameColumn], (string)r[Role1Column], (string)r[Role2Column]));
            }
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
