/*
 * Keeps the pending list of part property edits. Each edit is an AddedProperty that ties a
 * PartProperty to the tables it applies to, a display name, an add-or-remove action and a flag
 * telling whether it is already in the database. AddProperty merges a new request into the list:
 * the same property for another table only gains that table, while a different property sharing a
 * field name gets its own entry, and the names of the clashing entries are qualified by table.
 * Lookups by display name, or by field name and table, return an empty AddedProperty instead of
 * null when nothing matches. SaveFileChanges in HelperEditProperties reads UpdatedProperties to
 * apply the list.
 */
using System;
using Autodesk.ZenlaTro.PartsRepository;
using System.Collections;
using System.Collections.Specialized;
using static Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.EditProperties;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class PropertyManager
    {
      /// <summary>
      /// Holds AddedProperty objects only; every loop here casts each item to that type.
      /// </summary>
      private ArrayList m_PartProperties;

        public PropertyManager()
        {
            m_PartProperties = new ArrayList();
        }
        public void Clear()
        {
            m_PartProperties.Clear();
        }
        public ArrayList UpdatedProperties
        {
            get { return m_PartProperties; }
            // The setter swaps in a whole list, so outside code can replace the collection being
            // tracked.
            set { m_PartProperties = value; }
        }

        public void AddProperty(PartsRepository.PartProperty prop, string tableName, string displayName, EditProperties.eAddRemove AddRemove, bool IsInDB)
        {
            // Worked case: adding property P for table T1 creates an entry, and adding P again for
            // T2 appends T2 to that entry. Adding P for T1 a third time returns here. Adding a
            // different property Q with P's field name for T3 renames the P entry and adds a Q
            // entry named with T3.
            if (ContainsIdenticalProperty(prop) || ContainsFieldName(prop))
            {
                // GetAddedProperty returns the entry for this field that lists the table, or an
                // empty placeholder. It never returns null.
                if (GetAddedProperty(prop, tableName).ContainsTableName(tableName))
                    return;
            }

            // Reached when the matching entry does not list this table yet.
            if (ContainsIdenticalProperty(prop))
            {
                AddTableName(prop, tableName); //Already in m_PartProperties just need to add tablename
                return;
            }
            if (ContainsFieldName(prop))
            {
                // Existing same-named entries are renamed before the new entry is added, so only
                // the older entries get the table qualifier from ChangeDisplayNames.
                ChangeDisplayNames(prop, tableName);
                // The new entry's display name is qualified with its own table through the
                // IDS_EDITPARTS_SIMPLEBRACKETS format.
                displayName = string.Format(Properties.Resources.IDS_EDITPARTS_SIMPLEBRACKETS,displayName, tableName);
                m_PartProperties.Add(new AddedProperty(prop, AddRemove, displayName, tableName, IsInDB));
                return;
            }

            m_PartProperties.Add(new AddedProperty(prop, AddRemove, displayName, tableName, IsInDB));
        }

        private bool ContainsIdenticalProperty(PartsRepository.PartProperty prop)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                // Equality here is whatever PartProperty.Equals defines, unlike ContainsFieldName,
                // which matches on Name alone.
                if (prop.Equals(ad.PartProperty))
                    return true;
            }
            return false;
        }
        private bool ContainsFieldName(PartsRepository.PartProperty prop)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                // String.CompareTo is a culture-sensitive, case-sensitive comparison, so field
                // names match only when they are equal under those rules.
                if (ad.PartProperty.Name.CompareTo(prop.Name) == 0)
                    return true;
            }
            return false;
        }

        public bool ContainsFieldorDisplayName(string FieldName, string DisplayName)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                // True when either the field name or the display name is already taken by any
                // entry.
                if (ad.PartProperty.Name.CompareTo(FieldName) == 0 || ad.PartProperty.DisplayName.CompareTo(DisplayName) == 0)
                { 
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on equality or on field name and returns the first entry found; with no match it
        /// returns an empty placeholder rather than null.
        /// </summary>
        private AddedProperty FindAddedProperty(PartsRepository.PartProperty prop)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                if (prop.Equals(ad.PartProperty) || prop.Name.CompareTo(ad.PartProperty.Name) == 0)
                {
                    return ad;
                }
            }

            return new AddedProperty();
        }

        private void AddTableName(PartsRepository.PartProperty prop, string tableName)
        {
            // Every entry equal to prop gains the table at most once.
            foreach (AddedProperty ad in m_PartProperties)
            {
                if (prop.Equals(ad.PartProperty))
                {
                    if (!ad.ContainsTableName(tableName))
                    {
                        ad.AddTableName(tableName);
                    }
                }
            }
        }
        private void SetDisplayName(PartsRepository.PartProperty prop, string displayName)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                if (prop.Equals(ad.PartProperty) || prop.Name.CompareTo(ad.PartProperty.Name) == 0)
                {
                    ad.DisplayName = displayName;
                }
            }
        }

        private void ChangeDisplayNames(PartsRepository.PartProperty prop, string tableName)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                // Only entries with the same field name that do not already list the incoming
                // table are renamed.
                if (ad.PartProperty.Name.CompareTo(prop.Name) == 0 && !ad.Tables.Contains(tableName))
                {
                    // A single-table entry gets that table added to its name; an entry with
                    // several tables gets the IDS_EDITPARTS_MULTIPLE form instead.
                    if (ad.Tables.Count == 1)
                    {

                        StringEnumerator enumerator = ad.Tables.GetEnumerator();

                        if (enumerator.MoveNext())
                        {
                            ad.DisplayName = String.Format (Properties.Resources.IDS_EDITPARTS_SIMPLEBRACKETS, ad.DisplayName, enumerator.Current);
                        }

                    }
                    else
                    {
                        //More than one table
                        ad.DisplayName = string.Format(Properties.Resources.IDS_EDITPARTS_MULTIPLE, ad.DisplayName);
                    }
                }
            }
        }
        
        public bool ManagerContainsProperty(PartsRepository.PartProperty prop, string tableName)
        {
            // True only when an entry with prop's field name lists tableName; the placeholder from
            // GetAddedProperty has no tables, so a miss gives false.
            return ContainsFieldName(prop) && (GetAddedProperty(prop, tableName).ContainsTableName(tableName));
        }

        public bool ManagerContainsProperty(string displayName)
        {
            // Entries built from a property always hold at least one table, so a zero count means
            // no entry had this display name.
            return  GetAddedProperty(displayName).Tables.Count != 0;
        }

        public void SetAllPropertyActions(EditProperties.eAddRemove addRemove)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                    ad.AddRemove = addRemove;
            }
        }

        public void SetPropertyAction(string displayName, EditProperties.eAddRemove addRemove)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                // Every entry with this display name is changed, not only the first one.
                if (ad.DisplayName.CompareTo(displayName) == 0)
                {
                    ad.AddRemove = addRemove;
                }
            }
        }

        public void SetPropertyAction(PartsRepository.PartProperty prop, string tableName, EditProperties.eAddRemove addRemove)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                if (ad.PartProperty.Name.CompareTo(prop.Name) == 0 && ad.ContainsTableName(tableName))
                {
                    ad.AddRemove = addRemove;
                }
            }
        }

        public EditProperties.eAddRemove GetPropertyAction(PartsRepository.PartProperty prop, string tableName)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                if (ad.PartProperty.Name.CompareTo(prop.Name) == 0 && ad.ContainsTableName(tableName))
                {
                    return ad.AddRemove;
                }
            }
            // No entry for this field and table means eDoNothing.
            return EditProperties.eAddRemove.eDoNothing;
        }


        public AddedProperty GetAddedProperty(string displayName)
        {

         
            foreach(AddedProperty ad in m_PartProperties)
            {

                if (ad.DisplayName.CompareTo(displayName) == 0)
                {
                    return ad;
                }
            }
            return new AddedProperty();
        }

        public AddedProperty GetAddedProperty(PartsRepository.PartProperty prop, string tableName)
        {
            foreach (AddedProperty ad in m_PartProperties)
            {
                if (ad.PartProperty.Name.CompareTo(prop.Name) == 0 && ad.ContainsTableName(tableName))
                {
                    return ad;
                }
            }
            return new AddedProperty();
        }
        
        /// <summary>
        /// Walks up the base-table chain from CurrentTableName and returns the highest ancestor
        /// reached while each step still lists the property; the walk stops at the first base table
        /// without it. Example: with Valve based on Inline, and Inline based on Part, and the
        /// property listed on Inline but not on Part, the result for Valve is Inline.
        /// </summary>
        public string GetPropertyOwnerTableName(string PropertyName, string CurrentTableName,ref Autodesk.ZenlaTro.PartsRepository.PartsRepository PR)
        {
            string OwnerTableName = CurrentTableName;
            Autodesk.ZenlaTro.DataObjects.PnPTable t = PR.Database.Tables[CurrentTableName];
            while ( t.BaseTable != null)
            {
                t = t.BaseTable;
                if (!PR.GetPartPropertyNames(t.Name, false).Contains(PropertyName))
                {
                    break;
                }
                else
                {
                    //This Table owns the Property
                    OwnerTableName = t.Name;
                }
            }
            return OwnerTableName;
        }

    }//Class


    /// <summary>
    /// One pending property edit: the property, the tables it applies to, its display name, the
    /// action, and whether it already exists in the database.
    /// </summary>
    public class AddedProperty
    {
        private PartsRepository.PartProperty m_PartProperty;
        private StringCollection m_Tables;
        private string m_DisplayName;
        private Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.EditProperties.eAddRemove m_AddRemove;
        bool IsInDB = false;

        public AddedProperty(PartsRepository.PartProperty partProp, EditProperties.eAddRemove AddRemove, string displayName, string tableName, bool InDB)
        {
            m_PartProperty = partProp;
            m_AddRemove = AddRemove;
            m_DisplayName = displayName;
            // The display name is also stored on the PartProperty, and the DisplayName setter
            // keeps the two in step; ContainsFieldorDisplayName relies on this when it reads
            // PartProperty.DisplayName.
            m_PartProperty.DisplayName = displayName;
            m_Tables = new StringCollection();
            m_Tables.Add(tableName);
            this.IsInDB = InDB;
        }
        /// <summary>
        /// Placeholder returned by failed lookups, with no tables, an empty name and eDoNothing, so
        /// callers can test it without a null check.
        /// </summary>
        public AddedProperty()
        {
            m_PartProperty = new PartsRepository.PartProperty();
            m_Tables = new StringCollection();
            m_DisplayName = string.Empty;
            m_AddRemove = EditProperties.eAddRemove.eDoNothing;
            IsInDB = false;
        }
        public void AddTableName(string tableName)
        {
             // There is no duplicate check here; PropertyManager.AddTableName checks
             // ContainsTableName before calling.
             m_Tables.Add(tableName);
        }

        public bool ContainsTableName(string tableName)
        {
            return m_Tables.Contains(tableName);
        }

        public PartsRepository.PartProperty PartProperty
        {
            get { return m_PartProperty; }
            set { m_PartProperty = value; }
        }

        public string GetAddedPropertyAttr(string attrname)
        {
            return m_PartProperty.GetAttributeValue(attrname);

        }

        public string DisplayName
        {
            get { return m_DisplayName; }
            set
            {
                m_DisplayName = value;
                m_PartProperty.DisplayName = value;
            }
        }
        public StringCollection Tables
        {
            get { return m_Tables; }
            set { m_Tables = value; }
        }

        public EditProperties.eAddRemove AddRemove
        {
            get { return m_AddRemove; }
            set { m_AddRemove = value; }
        }
        public bool InDB
        {
            get { return IsInDB; }
            set { IsInDB = value; }
        }

    }


}
