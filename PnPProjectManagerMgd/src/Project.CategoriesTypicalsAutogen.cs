/*
 * Reads and edits parts of the loaded project XML: directory paths, tool palette group names
 * stored as general project properties, typical items under a Typicals element, category and
 * property lookups for project, drawing and picklist data, and autogen counters kept at project
 * and drawing level. Most readers first call assertLatestXmlState, then check Isloaded, then run
 * XPath queries. Name matches for categories and typicals use the s:equals function resolved
 * through the m_ctx context, while autogen items are matched with plain @key equality. The two
 * next-value methods add the increment to lastUsedValue, write it back and call Save; the other
 * editing methods change only the in-memory document. Property setters clear or refresh their
 * cache fields so the next get sees the new value.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Principal;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public abstract partial class Project : XmlDocument
    {
        #region Public Properties
        /// <summary>
        /// Lazily reads the report queries directory from the
        /// ProjectDirectories/ReportQueriesDirectory node and keeps it in m_sReportQueriesDirectory
        /// until the setter clears it.
        /// </summary>
        public string ReportQueriesDirectory
        {
            get
            {
                // Runs before the cache check, so even a cached path is returned only after the
                // XML state assertion.
                assertLatestXmlState();

                // A null field means not yet read. If getProjectDirectory itself returns null,
                // nothing is cached and the lookup repeats on every get.
                if (m_sReportQueriesDirectory == null)
                {
                    m_sReportQueriesDirectory = this.getProjectDirectory("ProjectDirectories/ReportQueriesDirectory");
                }

                return m_sReportQueriesDirectory;
            }
            set
            {
                // The cache is dropped rather than set to value, so the next get re-reads whatever
                // setProjectDirectory actually stored instead of echoing the raw argument.
                m_sReportQueriesDirectory = null;
                // The setter passes only the element name, while the getter queries the full
                // ProjectDirectories path.
                this.setProjectDirectory("ReportQueriesDirectory", value);
            }
        }
        /// <summary>
        /// Same lazy, cached read and cache-clearing write as ReportQueriesDirectory, for the
        /// import/export settings directory.
        /// </summary>
        public string ImportExportSettingsDirectory
        {
            get
            {
                assertLatestXmlState();

                if (m_sImportExportSettingsDirectory == null)
                {
                    m_sImportExportSettingsDirectory = this.getProjectDirectory("ProjectDirectories/ImportExportSettingsDirectory");
                }

                return m_sImportExportSettingsDirectory;
            }
            set
            {
                // Clearing first forces the next get to re-read the stored path.
                m_sImportExportSettingsDirectory = null;
                this.setProjectDirectory("ImportExportSettingsDirectory", value);
            }
        }
        /// <summary>
        /// Same lazy, cached pattern for the tool palette directory.
        /// </summary>
        public string ToolPaletteDirectory
        {
            get
            {
                assertLatestXmlState();
                if (m_sToolPaletteDirectory == null)
                {
                    m_sToolPaletteDirectory = this.getProjectDirectory("ProjectDirectories/ToolPaletteDirectory");
                }
                return m_sToolPaletteDirectory;
            }
            set
            {
                // Dropping the cache makes the next get go through getProjectDirectory again.
                m_sToolPaletteDirectory = null;
                setProjectDirectory("ToolPaletteDirectory", value);
            }
        }

        /// <summary>
        /// Tool palette group name kept as a project property in GENERALCATEGORY under
        /// PROJECTTOOLPALETTEGROUPNAME, cached in m_toolPaletteGroupNameForPnid.
        /// </summary>
        public string ToolPaletteGroupNameForPnid
        {
            get
            {
                // IsNullOrEmpty is used rather than a null check, so an empty cached value also
                // counts as unread and is looked up again on every get.
                if (string.IsNullOrEmpty(m_toolPaletteGroupNameForPnid))
                {
                    // GetPropertyValue sets its out parameter to string.Empty when the property is
                    // not found, so the cache then holds empty and the next get tries again.
                    this.GetPropertyValue(CategoryType.eProject, GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAME, out m_toolPaletteGroupNameForPnid);
                }
                return m_toolPaletteGroupNameForPnid;
            }
            set
            {
                // The ProjectProperty is built only as a key for the existence test and the
                // update.
                var prop = new ProjectProperty(GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAME);
                // Updates in place when the property exists, otherwise AddProperty creates it, so
                // the setter works whether or not the project file already has the entry.
                if (this.IsProjectPropertyExist(prop))
                {
                    this.SetProjectPropertyValue(prop, value);
                }
                else
                {
                    // The final argument here is false; the piping setter passes true for its
                    // property.
                    this.AddProperty(CategoryType.eProject, GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAME, value, false);
                }

                // The cache is refreshed after the write, so the getter returns the new value
                // without querying.
                m_toolPaletteGroupNameForPnid = value;
            }
        }
        /// <summary>
        /// Same read-through cache and create-or-update write as the previous property, keyed by
        /// PROJECTTOOLPALETTEGROUPNAMEFORPIPING and cached in m_toolPaletteGroupNameForPiping.
        /// </summary>
        public string ToolPaletteGroupNameForPiping
        {
            get
            {
                // An empty cache is re-queried each time, just as in the other group name
                // property.
                if (string.IsNullOrEmpty(m_toolPaletteGroupNameForPiping))
                {
                    this.GetPropertyValue(CategoryType.eProject, GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAMEFORPIPING, out m_toolPaletteGroupNameForPiping);
                }
                return m_toolPaletteGroupNameForPiping;
            }
            set
            {
                var prop = new ProjectProperty(GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAMEFORPIPING);
                // Existing property is updated; a missing one is added with the final argument
                // true.
                if (this.IsProjectPropertyExist(prop))
                {
                    this.SetProjectPropertyValue(prop, value);
                }
                else
                {
                    this.AddProperty(CategoryType.eProject, GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAMEFORPIPING, value, true);
                }
                m_toolPaletteGroupNameForPiping = value;
            }
        }

        /// <summary>
        /// Column order settings backed by m_projectDefaultColumnOrder; the setter is protected, so
        /// only this class and its subclasses replace them.
        /// </summary>
        public PnPDataGridColumnPersist ProjectClassPropertyOrder
        {
            get => m_projectDefaultColumnOrder;
            protected set => m_projectDefaultColumnOrder = value;
        }
        /// <summary>
        /// Default column order settings from the project file
        /// </summary>
        public virtual DataGridPersistNode GetDefaultPropertyOrder(string modeId, string node)
        {
            // An empty node name returns null before the column order is touched.
            if (string.IsNullOrEmpty(node))
                return null;
            var columnorder = ProjectClassPropertyOrder;

            // With no column order loaded the result is null, the same as for an empty node name,
            // so callers cannot tell the two apart.
            if (columnorder != null)
                return columnorder.GetColumnOrderNode(modeId, node);
            return null;
        }
        #endregion

        /// <summary>
        /// Parses by case-insensitive comparison against the enum names. For example "EFILECLOSE"
        /// gives eFileClose, but "FileClose" gives eUnknown because the leading e is part of the
        /// match. Null, empty or unmatched text gives eUnknown.
        /// </summary>
        public static WorkHistoryPromptType GetWorkHistoryPromptTypeEnumFromString(string sType)
        {
            var retval = WorkHistoryPromptType.eUnknown;

            if (string.IsNullOrEmpty(sType)) return retval;

            if (string.Compare(sType, "eFileOpen", true) == 0) retval = WorkHistoryPromptType.eFileOpen;
            else if (string.Compare(sType, "eFileClose", true) == 0) retval = WorkHistoryPromptType.eFileClose;
            else if (string.Compare(sType, "eNoAutoPrompt", true) == 0) retval = WorkHistoryPromptType.eNoAutoPrompt;

            return retval;
        }

        public static bool ValidateWorkHistoryPromptType(WorkHistoryPromptType type)
        {
            // The negated conjunction is true only for eFileOpen, eFileClose or eNoAutoPrompt;
            // eUnknown and any other value give false.
            return !(type != WorkHistoryPromptType.eFileOpen && type != WorkHistoryPromptType.eFileClose && type != WorkHistoryPromptType.eNoAutoPrompt);
        }

        public static bool ValidateCategoryType(CategoryType type)
        {
            // Same shape: true only for eProject, eDrawing and ePickList.
            return !(type != CategoryType.eProject && type != CategoryType.eDrawing && type != CategoryType.ePickList);
        }

        /// <summary>
        /// Inverse of GetWorkHistoryPromptTypeEnumFromString. eUnknown and any other value map to
        /// string.Empty, which parses back to eUnknown, so every value survives a round trip.
        /// </summary>
        public static string GetWorkHistoryPromptTypeStringFromEnum(WorkHistoryPromptType type)
        {
            if (type == WorkHistoryPromptType.eFileOpen) return "eFileOpen";
            else if (type == WorkHistoryPromptType.eFileClose) return "eFileClose";
            else if (type == WorkHistoryPromptType.eNoAutoPrompt) return "eNoAutoPrompt";
            return string.Empty;
        }

        /// <summary>
        /// Maps a category type to its top-level element under the document element:
        /// ProjectDetails, DrawingProperties or PickLists. Returns null for an invalid type or a
        /// missing element.
        /// </summary>
        private XmlNode GetCategoryRootNode(CategoryType type)
        {
            XmlNode node = null;

            if (!ValidateCategoryType(type))
                return node;

            // After validation the final else can only be ePickList.
            if (type == CategoryType.eProject)
                node = this.DocumentElement.SelectSingleNode("ProjectDetails");

            else if (type == CategoryType.eDrawing)
                node = this.DocumentElement.SelectSingleNode("DrawingProperties");

            else // PickList
                node = this.DocumentElement.SelectSingleNode("PickLists");

            return node;
        }

        /// <summary>
        /// Finds the named category under the root from GetCategoryRootNode. Project categories are
        /// Category elements, drawing ones DrawingCategory and picklists PickList, each matched on
        /// its name attribute with s:equals.
        /// </summary>
        private XmlNode GetCategoryNode(CategoryType type, string sCategoryName)
        {
            XmlNode node = null;
            XmlNode parentNode = GetCategoryRootNode(type);

            // An invalid type or missing root element gives null here, so callers need only one
            // null check.
            if (parentNode == null)
                return node;
            if (type == CategoryType.eProject)
                node = parentNode.SelectSingleNode("Category[s:equals(@name, \"" + sCategoryName + "\")]", m_ctx);

            else if (type == CategoryType.eDrawing)
                node = parentNode.SelectSingleNode("DrawingCategory[s:equals(@name, \"" + sCategoryName + "\")]", m_ctx);

            else // PickList
                node = parentNode.SelectSingleNode("PickList[s:equals(@name, \"" + sCategoryName + "\")]", m_ctx);

            return node;
        }
        /// <summary>
        /// Finds a property inside an already found category node. Project and drawing fields match
        /// on the name attribute; picklist items match on the value attribute.
        /// </summary>
        private XmlNode GetPropertyNode(CategoryType type, XmlNode CategoryNode, string sPropName)
        {
            XmlNode node = null;

            // A null category node yields null, so lookups can be chained without checks in
            // between.
            if (CategoryNode == null) return node;

            if (type == CategoryType.eProject)
                node = CategoryNode.SelectSingleNode("CategoryField[s:equals(@name, \"" + sPropName + "\")]", m_ctx);

            else if (type == CategoryType.eDrawing)
                node = CategoryNode.SelectSingleNode("DrawingCategoryField[s:equals(@name, \"" + sPropName + "\")]", m_ctx);

            // For picklists the item is matched by its value attribute, not by name.
            if (type == CategoryType.ePickList)
                node = CategoryNode.SelectSingleNode("Item[s:equals(@value, \"" + sPropName + "\")]", m_ctx);

            return node;
        }

        /// <summary>
        /// Overload that first resolves the category by name. Its final else sends every
        /// non-project, non-drawing type to the Item query, but GetCategoryNode already returns
        /// null for invalid types, so only ePickList reaches it.
        /// </summary>
        private XmlNode GetPropertyNode(CategoryType type, string CategoryName, string PropertyName)
        {
            XmlNode node = null;

            XmlNode cateNode = this.GetCategoryNode(type, CategoryName);

            if (cateNode == null)
                return node;

            if (type == CategoryType.eProject)
                node = cateNode.SelectSingleNode("CategoryField[s:equals(@name, \"" + PropertyName + "\")]", m_ctx);

            else if (type == CategoryType.eDrawing)
                node = cateNode.SelectSingleNode("DrawingCategoryField[s:equals(@name, \"" + PropertyName + "\")]", m_ctx);
            else
                node = cateNode.SelectSingleNode("Item[s:equals(@value, \"" + PropertyName + "\")]", m_ctx);
            return node;
        }

        /// <summary>
        /// True only when the project is loaded, a Typicals element exists and it holds a
        /// TypicalItem whose key matches sKey.
        /// </summary>
        public bool IsTypicalKeyUsed(string sKey)
        {
            assertLatestXmlState();

            if (!Isloaded()) return false;

            XmlElement projXmlElement = this.DocumentElement;
            // The // path searches the whole document, so the first Typicals element at any depth
            // is the one used.
            XmlNode typicalsNode = projXmlElement.SelectSingleNode("//Typicals");

            if (typicalsNode == null) return false;

            XmlNode node = typicalsNode.SelectSingleNode("TypicalItem[s:equals(@key, \"" + sKey + "\")]", m_ctx);
            if (node == null) return false;

            return true;
        }

        /// <summary>
        /// A key is a typical key when the Instrument_Types picklist has an Item whose value equals
        /// it. This is separate from whether a TypicalItem already uses that key.
        /// </summary>
        public bool IsTypicalKey(string sKey)
        {
            assertLatestXmlState();
            XmlNode node = GetPropertyNode(CategoryType.ePickList, "Instrument_Types", sKey);
            if (node == null) return false;

            return true;
        }

        /// <summary>
        /// On success the matching TypicalItem node itself is wrapped in a PnPProjectDrawing that
        /// also receives this project.
        /// </summary>
        public bool GetDetailDrawingFileForTypicalKey(string sKey, out PnPProjectDrawing oDetailFile)
        {
            assertLatestXmlState();
            // The out value is cleared before any early return, so callers always get null along
            // with false.
            oDetailFile = null;
            if (!Isloaded()) return false;

            XmlElement projXmlElement = this.DocumentElement;
            XmlNode typicalsNode = projXmlElement.SelectSingleNode("//Typicals");

            if (typicalsNode == null) return false;

            XmlNode node = typicalsNode.SelectSingleNode("TypicalItem[s:equals(@key, \"" + sKey + "\")]", m_ctx);
            if (node == null) return false;

            oDetailFile = new PnPProjectDrawing(node, this);
            return true;
        }

        /// <summary>
        /// Removes the first TypicalItem with the given key from Typicals. Only the in-memory
        /// document changes; nothing is saved here.
        /// </summary>
        public bool RemoveTypcialItem(string sKey)
        {
            assertLatestXmlState();
            if (!Isloaded()) return false;
            XmlElement projXmlElement = this.DocumentElement;
            XmlNode typicalsNode = projXmlElement.SelectSingleNode("//Typicals");
            if (typicalsNode == null) return false;
            XmlNode node = typicalsNode.SelectSingleNode("TypicalItem[s:equals(@key, \"" + sKey + "\")]", m_ctx);
            if (node == null) return false;
            typicalsNode.RemoveChild(node);
            return true;
        }
        /// <summary>
        /// Adds a TypicalItem only when the project is loaded, the key is listed in the
        /// Instrument_Types picklist and no TypicalItem already has that key, so this method never
        /// creates duplicate keys.
        /// </summary>
        public bool AddTypcialItem(string sKey, string sDesc, string sDetailFile)
        {
            if (!Isloaded()) return false;

            if (!IsTypicalKey(sKey)) return false;

            if (IsTypicalKeyUsed(sKey)) return false;

            XmlElement projXmlElement = this.DocumentElement;
            XmlNode typicalsNode = projXmlElement.SelectSingleNode("//Typicals");
            // When no Typicals element exists anywhere, one is created directly under the document
            // element.
            if (typicalsNode == null)
            {
                XmlElement typicals = null;
                typicals = this.CreateElement("Typicals");
                typicalsNode = projXmlElement.AppendChild(typicals);
            }
            if (typicalsNode == null) return false;

            XmlNode newTypicalItem = null;
            newTypicalItem = this.CreateElement("TypicalItem");

            XmlNode appendededTypicalItem = typicalsNode.AppendChild(newTypicalItem);
            if (appendededTypicalItem == null) return false;

            // AppendChild returns the node that was passed in, so the cast to XmlElement holds.
            XmlElement typItem = (XmlElement)appendededTypicalItem;

            typItem.SetAttribute("key", sKey);
            typItem.SetAttribute("description", sDesc);

            // The directory of ProjectXmlFile is handed to FileHelper as the root for the detail
            // file path it writes onto the new item.
            string sRootDir = System.IO.Path.GetDirectoryName(ProjectXmlFile);
            FileHelper.SetPathInXmlnode(this, sRootDir, ref appendededTypicalItem, sDetailFile);

            return true;
        }

        /// <summary>
        /// Builds a Typical from the key and description attributes, and wraps the same TypicalItem
        /// node as the Detail drawing.
        /// </summary>
        public bool GetTypical(string sKey, out Typical oTypical)
        {
            assertLatestXmlState();
            // Cleared first so every false return leaves oTypical null.
            oTypical = null;
            if (!Isloaded()) return false;

            XmlElement projXmlElement = this.DocumentElement;
            XmlNode typicalsNode = projXmlElement.SelectSingleNode("//Typicals");

            if (typicalsNode == null) return false;

            XmlNode node = typicalsNode.SelectSingleNode("TypicalItem[s:equals(@key, \"" + sKey + "\")]", m_ctx);
            if (node == null) return false;

            oTypical = new Typical();
            // Both attributes are read directly. AddTypcialItem always writes key and description,
            // so items created there satisfy this.
            oTypical.Key = node.Attributes.GetNamedItem("key").Value;
            oTypical.Description = node.Attributes.GetNamedItem("description").Value;
            oTypical.Detail = new PnPProjectDrawing(node, this);
            return true;
        }

        /// <summary>
        /// Project and drawing categories use their own existence checks, while picklists are
        /// checked through the Picklists collection rather than by XML query.
        /// </summary>
        public bool IsCategoryExists(CategoryType type, string name)
        {
            switch (type)
            {
                case CategoryType.eProject:
                    return this.ProjectCategoryExists(name);

                case CategoryType.eDrawing:
                    return this.DrawingCategoryExists(name);

                case CategoryType.ePickList:
                    return this.Picklists.Contains(name);
            }

            return false;
        }
        /// <summary>
        /// Project and drawing properties are tested by building a key object and asking the
        /// matching exist method. A picklist item exists only when both the list and the item are
        /// present.
        /// </summary>
        public bool IsPropertyExists(CategoryType type, string CategoryName, string PropertyName)
        {
            switch (type)
            {
                case CategoryType.eProject:
                    {
                        var prop = new ProjectProperty(CategoryName, PropertyName);
                        return this.IsProjectPropertyExist(prop);
                    }
                case CategoryType.eDrawing:
                    {
                        var prop = new DrawingProperty(CategoryName, PropertyName);
                        return this.IsDrawingPropertyExist(prop);
                    }
                case CategoryType.ePickList:
                    {
                        bool isFound = false;
                        // Checking Contains first avoids indexing Picklists with a missing name.
                        if (this.Picklists.Contains(CategoryName))
                        {
                            isFound = this.Picklists[CategoryName].Contains(PropertyName);
                        }
                        return isFound;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true with a value only when the property is found; otherwise PropertyValue stays
        /// string.Empty. Project properties return their stored value, while drawing properties and
        /// picklist items return the Description of their metadata or item.
        /// </summary>
        public bool GetPropertyValue(CategoryType type, string CategoryName, string PropertyName, out string PropertyValue)
        {
            PropertyValue = string.Empty;
            switch (type)
            {
                case CategoryType.eProject:
                    {
                        var prop = this.GetProjectPropertyMetadata(CategoryName, PropertyName);
                        if (prop != null)
                        {
                            string val = this.GetProjectPropertyValue(prop);
                            // A project property whose metadata exists but whose value is null
                            // counts as not found and returns false.
                            if (val != null)
                            {
                                PropertyValue = val;
                                return true;
                            }
                        }
                        break;
                    }
                case CategoryType.eDrawing:
                    {
                        var prop = this.GetDrawingPropertyMetadata(CategoryName, PropertyName);
                        if (prop != null)
                        {
                            // For drawings the metadata Description is returned, not a value from
                            // any particular drawing.
                            PropertyValue = prop.Description;
                            return true;
                        }
                        break;
                    }
                case CategoryType.ePickList:
                    {
                        if (this.Picklists.Contains(CategoryName))
                        {
                            PnPPicklist picklst = this.Picklists[CategoryName];

                            if (picklst.Contains(PropertyName))
                            {
                                // For picklists PropertyName is the item key, and the result is
                                // that item's Description.
                                PropertyValue = picklst[PropertyName].Description;
                                return true;
                            }
                        }
                        break;
                    }
            }
            return false;
        }

        /// <summary>
        /// Converts XML node into AutogenProperty object
        /// </summary>
        internal AutogenProperty XmlNodeToAutogenProperty(XmlNode node)
        {
            // Fields come from the node's attributes, then may be replaced by localized strings
            // below.
            AutogenProperty autogenproperty = new AutogenProperty();

            autogenproperty.Key = node.GetXmlAttributeValue("key");
            autogenproperty.Description = node.GetXmlAttributeValue("description");
            autogenproperty.DisplayName = node.GetXmlAttributeValue("displayName");
                
            // An empty or missing displayName falls back to the key. A localized string found
            // below may still replace it.
            if (string.IsNullOrEmpty(autogenproperty.DisplayName))
                autogenproperty.DisplayName = autogenproperty.Key;
            // One scratch variable serves both parses. A failed parse, such as
            // lastUsedValue="abc", leaves LastUsed at the AutogenProperty default.
            int singleAutogenAttributeValue = 0;

            if (int.TryParse(node.GetXmlAttributeValue("lastUsedValue"), out singleAutogenAttributeValue)) autogenproperty.LastUsed = singleAutogenAttributeValue;
            if (int.TryParse(node.GetXmlAttributeValue("increment"), out singleAutogenAttributeValue)) autogenproperty.Increment = singleAutogenAttributeValue;
            Common.AppStringTableReader.StringTableType? stringTableTypeDisplayName = null, stringTableTypeDescription = null;
            // The parent element name picks the string tables: DrawingAutogen uses the drawing
            // tables and ProjectAutogen the project tables. Items under any other parent keep
            // their XML text.
            if (node.ParentNode.Name == "DrawingAutogen")
            {
                stringTableTypeDisplayName = Common.AppStringTableReader.StringTableType.eDocDrawingAutoGenDisplayName;
                stringTableTypeDescription = Common.AppStringTableReader.StringTableType.eDocDrawingAutoGenDescription;
            }
            else if (node.ParentNode.Name == "ProjectAutogen")
            {
                stringTableTypeDisplayName = Common.AppStringTableReader.StringTableType.eDocProjectAutoGenDisplayName;
                stringTableTypeDescription = Common.AppStringTableReader.StringTableType.eDocProjectAutoGenDescription;
            }
            if (stringTableTypeDisplayName.HasValue)
            {
                string stringTableDisplayName = null;
                // The localized display name replaces the current one only when the lookup
                // succeeds and returns non-empty text; otherwise the XML value or the key fallback
                // stays.
                if (m_OwnerPlantProject.GetStringTableReader().FindLocalizedString(stringTableTypeDisplayName.Value, autogenproperty.Key, ref stringTableDisplayName) &&
                    !string.IsNullOrEmpty(stringTableDisplayName))
                    autogenproperty.DisplayName = stringTableDisplayName;
            }
            if (stringTableTypeDescription.HasValue)
            {
                string stringTableDescription = null;
                // Same rule for the description: only a found, non-empty localized string
                // overrides the attribute.
                if (m_OwnerPlantProject.GetStringTableReader().FindLocalizedString(stringTableTypeDescription.Value, autogenproperty.Key, ref stringTableDescription) &&
                    !string.IsNullOrEmpty(stringTableDescription))
                    autogenproperty.Description = stringTableDescription;
            }
            return autogenproperty;
        }

        /// <summary>
        /// Reads DrawingAutogenItem entries from the DrawingAutogen element directly under the
        /// /Project root. An unloaded project or a missing element yields an empty list, unlike the
        /// array-returning readers, which return null.
        /// </summary>
        public System.Collections.Generic.List<AutogenProperty> GetProjectDrawingAutogenMetadata()
        {
            assertLatestXmlState();
            System.Collections.Generic.List<AutogenProperty> retColl = new System.Collections.Generic.List<AutogenProperty>();
            if (!this.Isloaded()) return retColl;

            XmlElement projXmlElement = this.DocumentElement;
            // The absolute path reaches only the project-level DrawingAutogen, not those under
            // individual drawing File nodes.
            XmlNode drawingAutoGen = projXmlElement.SelectSingleNode("/Project/DrawingAutogen");

            if (drawingAutoGen == null) return retColl;

            XmlNodeList inList = drawingAutoGen.SelectNodes("DrawingAutogenItem");

            foreach (XmlNode inNode in inList)
            {
                var autogenproperty = XmlNodeToAutogenProperty(inNode);
                retColl.Add(autogenproperty);
            }
            return retColl;
        }

        /// <summary>
        /// Returns null when the project is not loaded or has no ProjectAutogen, and an empty array
        /// when the element exists but has no AutogenItem children.
        /// </summary>
        public AutogenProperty[] GetProjectAutogenProperties()
        {
            assertLatestXmlState();
            if (!this.Isloaded()) return null;

            XmlElement projXmlElement = this.DocumentElement;
            // The // path takes the first ProjectAutogen element found anywhere in the document.
            XmlNode projectAutogen = projXmlElement.SelectSingleNode("//ProjectAutogen");
            if (projectAutogen == null) return null;

            System.Xml.XmlNodeList projAutogens = projectAutogen.SelectNodes("AutogenItem");

            System.Collections.Generic.List<AutogenProperty> retAutogens = new System.Collections.Generic.List<AutogenProperty>();
            foreach (XmlNode autogen in projAutogens)
                retAutogens.Add(XmlNodeToAutogenProperty(autogen));

            return retAutogens.ToArray();
        }

        /// <summary>
        /// Inserts or updates the AutogenItem with the given key, creating the ProjectAutogen
        /// container if needed. Only key, description, lastUsedValue and increment are written, and
        /// nothing is saved here.
        /// </summary>
        public bool SetProjectAutogenProperty(AutogenProperty autogenProperty)
        {
            assertLatestXmlState();

            // An empty key is refused before anything is created, so no keyless item can be added.
            if (string.IsNullOrEmpty(autogenProperty.Key)) return false;

            if (!this.Isloaded()) return false;

            XmlElement projXmlElement = this.DocumentElement;

            XmlElement projectAutogen = (XmlElement)projXmlElement.SelectSingleNode("//ProjectAutogen");
            if (projectAutogen == null)
            {
                projectAutogen = this.CreateElement("ProjectAutogen");
                projXmlElement.AppendChild(projectAutogen);
            }
            // The key is matched by plain XPath equality, unlike the s:equals lookups used for
            // categories and typicals.
            string qry_property_key = string.Format("AutogenItem[@key=\"{0}\"]",autogenProperty.Key);
            XmlElement projautogen = (XmlElement)projectAutogen.SelectSingleNode(qry_property_key);
            if (projautogen == null)
            {
                projautogen = this.CreateElement("AutogenItem");
                projectAutogen.AppendChild(projautogen);
            }
            if (projautogen == null)
                return false;

            PnPProjectUtils.SetXmlAttributeValue(this, projautogen, "key", autogenProperty.Key);
            PnPProjectUtils.SetXmlAttributeValue(this, projautogen, "description", autogenProperty.Description);
            PnPProjectUtils.SetXmlAttributeValue(this, projautogen, "lastUsedValue", autogenProperty.LastUsed.ToString());
            PnPProjectUtils.SetXmlAttributeValue(this, projautogen, "increment", autogenProperty.Increment);  
            return true;
        }

        /// <summary>
        /// Deletes the AutogenItem with the given key from ProjectAutogen in memory only. Returns
        /// false for an empty key, an unloaded project, or a missing container or item.
        /// </summary>
        public bool RemoveProjectAutogenProperty(string sKey)
        {
            assertLatestXmlState();

            if (string.IsNullOrEmpty(sKey)) return false;
            if (!this.Isloaded()) return false;

            XmlElement projXmlElement = this.DocumentElement;
            XmlElement projectAutogen = (XmlElement)projXmlElement.SelectSingleNode("//ProjectAutogen");
            if (projectAutogen == null)
                return false;

            string qry_property_key = string.Format("AutogenItem[@key=\"{0}\"]", sKey);
            XmlElement autogenItem = (XmlElement)projectAutogen.SelectSingleNode(qry_property_key);
            if (autogenItem == null)
                return false; 

            // The item was selected as a child of projectAutogen, so it has a parent; the check
            // keeps the false path otherwise.
            if (autogenItem.ParentNode != null)
            {
                autogenItem.ParentNode.RemoveChild(autogenItem);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the DrawingAutogen element under the drawing's own file node, found by
        /// GetPnPDrawingFileNode. Returns null for a missing drawing, a missing element, an element
        /// with no children or one with no DrawingAutogenItem children.
        /// </summary>
        public AutogenProperty[] GetDrawingAutogenProperties(string sDrawing)
        {
            assertLatestXmlState();
            if (!this.Isloaded()) return null;

            XmlElement projXmlElement = this.DocumentElement;
            XmlNode DrawingNode = null;
            if (!this.GetPnPDrawingFileNode(sDrawing, out DrawingNode)) return null;

            XmlNode drawingAutogenProps = DrawingNode.SelectSingleNode("DrawingAutogen");
            if (drawingAutogenProps == null) return null;

            // An element whose only children are not DrawingAutogenItem passes this test but is
            // then caught by the count check.
            if (!drawingAutogenProps.HasChildNodes) return null;

            XmlNodeList autogens = null;
            autogens = drawingAutogenProps.SelectNodes("DrawingAutogenItem");
            if (autogens.Count < 1)
                return null;

            System.Collections.Generic.List<AutogenProperty> retAutogens = new System.Collections.Generic.List<AutogenProperty>();
            foreach (XmlNode autogen in autogens)
                retAutogens.Add(XmlNodeToAutogenProperty(autogen));

            return retAutogens.ToArray();
        }

        /// <summary>
        /// Collects keys from the first ProjectAutogen or DrawingAutogen found anywhere in the
        /// document, depending on bProject. strArray is always non-null, and items with an empty
        /// key are skipped.
        /// </summary>
        public bool GetAutogenPropertyKeys(bool bProject, out System.Collections.Specialized.StringCollection strArray)
        {
            assertLatestXmlState();
            strArray = new System.Collections.Specialized.StringCollection();

            if (!this.Isloaded()) return false;

            XmlElement projXmlElement = this.DocumentElement;
            XmlNode autoGenFields = null;
            if (bProject)
                autoGenFields = projXmlElement.SelectSingleNode("//ProjectAutogen");
            else
                autoGenFields = projXmlElement.SelectSingleNode("//DrawingAutogen");

            if (autoGenFields == null)
                return false;

            XmlNodeList inList = null;
            if (bProject)
                inList = autoGenFields.SelectNodes("AutogenItem");
            else
                inList = autoGenFields.SelectNodes("DrawingAutogenItem");

            if (inList == null)
                return false;

            foreach (XmlNode autog in inList)
            {
                string sKey = autog.Attributes.GetNamedItem("key").Value;
                if (!string.IsNullOrEmpty(sKey))
                    strArray.Add(sKey);
            }

            return true;
        }

        /// <summary>
        /// Advances a drawing's counter: next = lastUsedValue + increment, written back to the
        /// attribute and saved. For example, lastUsed 10 and increment 5 return 15 and store 15, so
        /// the next call returns 20. An unparseable attribute counts as 0, so lastUsed "x" with
        /// increment 2 returns 2.
        /// </summary>
        public bool GetDrawingAutogenNextValue(string sDrawing, string skey, out int nNextValue)
        {
            assertLatestXmlState();
            nNextValue = 0; int nLastUSed = 0; int nIncrement = 0;

            // Both the drawing and the key must be non-empty; the out value stays 0 on every false
            // return.
            if (string.IsNullOrEmpty(sDrawing) || string.IsNullOrEmpty(skey)) return false;
            if (!this.Isloaded()) return false;

            XmlElement projXmlElement = this.DocumentElement;
            XmlNode DrawingNode = null;
            if (!GetPnPDrawingFileNode(sDrawing, out DrawingNode)) return false;

            XmlNode drawingAutogen = DrawingNode.SelectSingleNode("DrawingAutogen");
            if (drawingAutogen == null)
                return false;

            string qry_property_key = string.Format("DrawingAutogenItem[@key=\"{0}\"]", skey);
            XmlNode autogen = drawingAutogen.SelectSingleNode(qry_property_key);
            if (autogen == null)
                return false;

            int nValue = 0;

            if (int.TryParse(autogen.Attributes.GetNamedItem("lastUsedValue").Value, out nValue)) nLastUSed = nValue;
            if (int.TryParse(autogen.Attributes.GetNamedItem("increment").Value, out nValue)) nIncrement = nValue;

            nLastUSed = nLastUSed + nIncrement;

            nNextValue = nLastUSed;

            XmlElement autogenElement = (XmlElement)autogen;
            // Writing the sum back before saving is what makes consecutive calls hand out
            // increasing values.
            autogenElement.SetAttribute("lastUsedValue", nLastUSed.ToString());

            // Save writes the whole document, so any other in-memory edits made earlier are
            // persisted along with the counter.
            Save();

            return true;
        }

        /// <summary>
        /// Reads a drawing counter without changing it. Both outputs stay 0 on failure or when an
        /// attribute does not parse.
        /// </summary>
        public bool GetDrawingAutogenPropertyValue(string sDrawing, string skey, out int nLastUsed, out int nIncrement)
        {
            assertLatestXmlState();
            nLastUsed = nIncrement = 0;

            if (string.IsNullOrEmpty(sDrawing) || string.IsNullOrEmpty(skey)) return false;
            if (!this.Isloaded()) return false;

            XmlElement projXmlElement = this.DocumentElement;
            XmlNode DrawingNode = null;
            if (!GetPnPDrawingFileNode(sDrawing, out DrawingNode)) return false;

            XmlNode drawingAutogen = DrawingNode.SelectSingleNode("DrawingAutogen");
            if (drawingAutogen == null)
                return false;

            string qry_property_key = string.Format("DrawingAutogenItem[@key=\"{0}\"]", skey);
            XmlNode autogen = drawingAutogen.SelectSingleNode(qry_property_key);
            if (autogen == null)
                return false;

            int nValue = 0;

            if (int.TryParse(autogen.Attributes.GetNamedItem("lastUsedValue").Value, out nValue)) nLastUsed = nValue;
            if (int.TryParse(autogen.Attributes.GetNamedItem("increment").Value, out nValue)) nIncrement = nValue;

            return true;
        }

        /// <summary>
        /// Replaces the existing autogen nodes of the drawing with the ones provided
        /// </summary>
        public void SetDrawingAutogenProperties(string dguid, System.Collections.Generic.List<AutogenProperty> coll)
        {
            assertLatestXmlState();

            // The drawing is found by a File element whose id equals dguid at any depth under
            // /Project/PnPDrawingFiles, unlike the other drawing methods, which go through
            // GetPnPDrawingFileNode.
            var drawings = DocumentElement.SelectSingleNode("/Project/PnPDrawingFiles");

            // A missing drawings element or drawing returns silently, leaving the document
            // untouched.
            if (drawings == null)
                return;

            var drawingnode = drawings.SelectSingleNode($"descendant::File[@id=\"{dguid}\"]");

            if (drawingnode == null)
                return;

            // abandon the existing node
            XmlNode drawingAutogenProps = drawingnode.SelectSingleNode("DrawingAutogen");
            // The old DrawingAutogen is removed and a fresh one appended, so coll replaces every
            // existing item. An empty coll leaves an empty DrawingAutogen element.
            if (drawingAutogenProps != null)
                drawingAutogenProps.ParentNode.RemoveChild(drawingAutogenProps);
            drawingAutogenProps = CreateElement("DrawingAutogen");
            drawingnode.AppendChild(drawingAutogenProps);

            // Items are written in list order with only key, lastUsedValue and increment;
            // description and display name are not stored per drawing, and nothing is saved here.
            foreach (AutogenProperty prop in coll)
            {
                var autogenxmlitem = CreateElement("DrawingAutogenItem");

                System.Xml.XmlAttribute attrkey = CreateAttribute("key");
                attrkey.InnerText = prop.Key;
                autogenxmlitem.Attributes.Append(attrkey);
                attrkey = CreateAttribute("lastUsedValue");
                attrkey.InnerText = prop.LastUsed.ToString();
                autogenxmlitem.Attributes.Append(attrkey);
                attrkey = CreateAttribute("increment");
                attrkey.InnerText = prop.Increment.ToString();
                autogenxmlitem.Attributes.Append(attrkey);
                drawingAutogenProps.AppendChild(autogenxmlitem);
            }
        }
        /// <summary>
        /// Reads a project counter without changing it. Both outputs stay 0 when the project is not
        /// loaded, the item is missing or an attribute does not parse.
        /// </summary>
        public bool GetProjectAutogenPropertyValue(string skey, out int nLastUsed, out int nIncrement)
        {
            assertLatestXmlState();
            nLastUsed = nIncrement = 0;

            if(!this.Isloaded()) return false;

            XmlElement projXmlElement = this.DocumentElement;
            XmlNode projectAutogen = projXmlElement.SelectSingleNode("//ProjectAutogen");
            if(projectAutogen == null)
                return false;

            string qry_property_key = string.Format("AutogenItem[@key=\"{0}\"]", skey);
            XmlNode autogen = projectAutogen.SelectSingleNode(qry_property_key);
            if (autogen == null)
                return false;

            int nValue= 0;

            if (int.TryParse(autogen.Attributes.GetNamedItem("lastUsedValue").Value, out nValue)) nLastUsed = nValue;
            if (int.TryParse(autogen.Attributes.GetNamedItem("increment").Value, out nValue))nIncrement = nValue;
            
            return true;
        }

        /// <summary>
        /// Advances a project counter the same way as the drawing version: lastUsedValue +
        /// increment is returned, stored and saved. For example, 0 and 1 give 1, then 2 on the next
        /// call.
        /// </summary>
        public bool GetProjectAutogenNextValue(string skey, out int nNextValue)
        {
            assertLatestXmlState();
            nNextValue = 0; int nLastUSed = 0; int nIncrement = 0;

            if (!this.Isloaded()) return false;

            XmlElement projXmlElement = this.DocumentElement;
            XmlNode projectAutogen = projXmlElement.SelectSingleNode("//ProjectAutogen");
            if (projectAutogen == null)
                return false;

            string qry_property_key = string.Format("AutogenItem[@key=\"{0}\"]", skey);
            XmlNode autogen = projectAutogen.SelectSingleNode(qry_property_key);
            if (autogen == null)
                return false;

            int nValue = 0;

            // An unparseable lastUsedValue counts as 0, and an unparseable increment counts as 0,
            // which leaves the counter unchanged.
            if (int.TryParse(autogen.Attributes.GetNamedItem("lastUsedValue").Value, out nValue)) nLastUSed = nValue;
            if (int.TryParse(autogen.Attributes.GetNamedItem("increment").Value, out nValue)) nIncrement = nValue;

            nLastUSed = nLastUSed + nIncrement;

            nNextValue = nLastUSed;

            XmlElement autogenElement = (XmlElement)autogen;
            autogenElement.SetAttribute("lastUsedValue", nLastUSed.ToString());
 
            // The new lastUsedValue reaches disk only through this Save, together with any other
            // pending edits in the document.
            Save();

            return true;
        }

        /// <summary>
        /// Retrieves a tag format of the project.
        /// </summary>
        /// <param name="strName">The type of tag format to retrieve.</param>
        /// <param name="strValue">Returns the <c>Value</c> column of the tag format</param>
        /// <param name="strBaseClass">Returns the <c>ClassName</c> column of the tag format</param>
        public virtual bool GetTagFormat(string strName, out string strValue, out string strBaseClass)
        {
            strValue = string.Empty;
            strBaseClass = string.Empty;            
                        
            // A null row from GetTagFormatRow returns false, leaving both outputs empty.
            DataObjects.PnPRow theRow = GetTagFormatRow(strName);
            if (theRow == null)
                return false;

            // Column values are converted with ToString, so the outputs hold the row's text form
            // of the Value and ClassName columns.
            strValue = theRow[TAGFORMATSVALUECOLUMN].ToString();
            strBaseClass = theRow[TAGFORMATSCLASSNAMECOLUMN].ToString();
            return true;
        }
    }
}
