using System;
using System.Collections.Specialized;
using System.Xml;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Text;
using System.Xml.Schema;
using Autodesk.ZenlaTro.ProjectManager.Migration;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.ProjectManager.Acquisition;

namespace Autodesk.ZenlaTro.ProjectManager
{
	/// <summary>
	/// The in-memory representation of the PnPProject.xml file.
	/// </summary>
	public abstract partial class Project : XmlDocument
	{
		#region Compatibility methods
		//We are using existing methods in project to implement category and property methods on both Drawing
		//as well as Picklist definitions to avoid having to move the class to a new folder , add files where
		//using statements might have to be added.

		/// <summary>
		/// sets the value of the property on the specified drawing record
		/// </summary>
		/// <param name="sDrawing"></param>
		/// <param name="sCategoryName"></param>
		/// <param name="sPropertyName"></param>
		/// <param name="sPropertyValue"></param>
		/// <returns></returns>
		public bool SetDrawingPropertyValue(string sDrawing, string sCategoryName, string sPropertyName, string sPropertyValue)
		{
			PnPProjectDrawing drawing = this.GetDwgFile(sDrawing);
			if (null == drawing)
				return false;

			DataLinksManager db = DataLinksManager;
			int drawing_id = db.GetDrawingId(drawing.DrawingGuid);

			StringCollection collNames = new StringCollection();
			StringCollection collVals = new StringCollection();

			// The database stores drawing properties by column name, so the category and property
			// names are mapped to a column first.
			string columnname= FindColumnNameByDrawingPropertyName(sCategoryName, sPropertyName);
			collNames.Add(columnname);
			collVals.Add(sPropertyValue);

			db.SetDrawingProperties(drawing_id, collNames, collVals);

			//Also update the prj file, if it is a title.
			XmlNode drawingnode;
			// The title is also written to the drawing node in the project XML, but only for the
			// General category's title property (names compared case-insensitively) and only when
			// that node is found.
			if (string.Compare(GENERALCATEGORY, sCategoryName, true) == 0 &&
				string.Compare(XMLDWGTITLE, sPropertyName, true) == 0 &&
				this.GetPnPDrawingFileNode(sDrawing, out drawingnode))
			{ 
				PnPProjectUtils.SetXmlAttributeValue(this, drawingnode, "Title", sPropertyValue);
			}

			return true;
		}

		/// <summary>
		/// updates all the drawing property rows with the value in cache.
		/// </summary>
		/// <param name="sDrawing"></param>
		/// <returns></returns>
		public bool AcceptDrawingProperties(string sDrawing)
		{
			PnPProjectDrawing drawing = this.GetDwgFile(sDrawing);
			if (null == drawing)
				return false;

			DataLinksManager db = DataLinksManager;
			int dwgid = db.GetDrawingId(drawing.DrawingGuid);
			// An id of zero or less means the drawing has no database row; false is returned
			// before the database is touched.
			if (0 >= dwgid)
			{
				return false;
			}
			return AcceptDrawingProperties(dwgid);
		}
		/// <summary>
		/// updates all the drawing property rows with the value in cache.
		/// </summary>
		/// <param name="dwgid"></param>
		/// <returns></returns>
		public bool AcceptDrawingProperties(int dwgid)
		{
			if(0 >= dwgid)
				return false;
			DataLinksManager DLManager = DataLinksManager;
			PnPDatabase db = DLManager.GetPnPDatabase();
			PnPRowIdArray rowarray = new PnPRowIdArray();
			// Only the row of this one drawing is committed; pending changes to other rows stay
			// pending.
			rowarray.AddLast(dwgid);
			db.AcceptChanges(rowarray, true);
			return true;
		}
		/// <summary>
		/// Retrieves the collection of category names of the given type.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public List<string> GetCategoryNames(CategoryType type)
		{
			List<string> temp = new List<string>();
			switch(type)
			{
				case CategoryType.eProject:
					List<ProjectCategory> rcat = GetProjectCategoryMetadata();
					if( null!= rcat)
						foreach (ProjectCategory cat in rcat)
						{
							temp.Add(cat.Name);
						}
					break;
				case CategoryType.eDrawing:
					List<DrawingCategory> dwgcats = GetDrawingCategoryMetadata();
					if(null != dwgcats)
						foreach(DrawingCategory cat in dwgcats)
						{
							temp.Add(cat.Name);
						}
					break;
				case CategoryType.ePickList:
					PnPPicklistCollection collection = Picklists;
					foreach (PnPPicklist picklist in collection)
					{
						temp.Add(picklist.Name);
					}
					break;
			}
			return temp;
		}

		/// <summary>
		/// Retrieves the collection of property names of the given category type and category name.
		/// key = property name , value = property description
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public List<KeyValuePair<string,string>> GetCategoryDetails(CategoryType type, string sCategoryName)
		{
			List<KeyValuePair<string, string>> temp = new List<KeyValuePair<string, string>>();

			switch(type)
			{
				case CategoryType.eProject:
					List<ProjectProperty> properties = GetProjectPropertyMetadata(sCategoryName);
					if (null != properties)
						foreach (ProjectProperty projprop in properties)
						{
							string value = GetProjectPropertyValue(projprop);
							if (null == value)
							{
								value = string.Empty;
							}
							temp.Add(new KeyValuePair<string, string>(projprop.Name, value));
						}
					break;
				case CategoryType.eDrawing:
					List<DrawingProperty> drwprops = GetDrawingPropertyMetadata(sCategoryName);
					if (null != drwprops)
						foreach (DrawingProperty drwprop in drwprops)
						{
							temp.Add(new KeyValuePair<string, string>(drwprop.Name, drwprop.Description));
						}
					break;
				case CategoryType.ePickList:
					if (Picklists.Contains(sCategoryName))
					{
						PnPPicklist picklist = Picklists[sCategoryName];
						foreach (PnPPicklistItem item in picklist)
						{
							temp.Add(new KeyValuePair<string, string>(item.Value,item.Description));
						}
					}
					break;
			}
			return temp;
		}
		public bool AddCategory(CategoryType type, string sCategoryName, bool bReplaceExisting)
		{
			// With bReplaceExisting the old category is removed first; if that removal fails,
			// nothing is added and false is returned.
			if (IsCategoryExists(type, sCategoryName))
			{
				if (bReplaceExisting)
				{
					if (!RemoveCategory(type, sCategoryName))
						return false;
				}
				else
				{
					return false;
				}
			}
			switch(type)
			{
				case CategoryType.eProject:
					ProjectCategory cat = new ProjectCategory(sCategoryName, string.Empty);
					return AddProjectCategory(cat);
				case CategoryType.eDrawing:
					DrawingCategory drwcat = new DrawingCategory(sCategoryName, string.Empty);
					return AddDrawingCategory(drwcat);
				case CategoryType.ePickList:
					bool success = false;
					// Any exception from the picklist collection is turned into a false return.
					try
					{
						Picklists.Add(sCategoryName, string.Empty);
						success = true;
					}
					catch
					{

					}
					return success;
			}
			return false;
		}

		public bool RemoveCategory(CategoryType type, string sName)
		{
			switch(type)
			{
				case CategoryType.eProject:
					ProjectCategory cat = new ProjectCategory(sName, string.Empty);
					return RemoveProjectCategory(cat);
				case CategoryType.eDrawing:
					DrawingCategory drwcat = new DrawingCategory(sName, string.Empty);
					return RemoveDrawingCategory(drwcat);
				case CategoryType.ePickList:
					return (Picklists.Remove(sName));
			}
			return false;
		}


		public bool AddProperty(CategoryType type,string sCategoryName, string sPropName,string sValue, bool bReplaceExisting)
		{
			if (IsPropertyExists(type, sCategoryName, sPropName))
			{
				if (!bReplaceExisting)
				{
					return false;
				}
				else
				{
					if (!RemoveProperty(type, sCategoryName, sPropName))
						return false;
				}
			}
			switch(type)
			{
				case CategoryType.eProject:
					ProjectProperty prop = new ProjectProperty(sCategoryName, sPropName);
					// The value is set only after the property has been added; a failed add breaks
					// out and returns false.
					if (AddProjectProperty(prop))
					{
						return SetProjectPropertyValue(prop, sValue);
					}
					break;
				case CategoryType.eDrawing:
					DrawingProperty drwprop = new DrawingProperty(sCategoryName, sPropName, string.Empty,sValue);
					return AddDrawingProperty(drwprop);
				case CategoryType.ePickList:
					bool success = false;
					try
					{
						Picklists[sCategoryName].Add(sPropName, sValue);
						success = true;
					}
					catch
					{

					}
					return success;
			}
			return false;
		}


		public bool RemoveProperty(CategoryType type,string sCategoryName, string sPropName)
		{
			switch(type)
			{
				case CategoryType.eProject:
					ProjectProperty prop = new ProjectProperty(sCategoryName, sPropName);
					return RemoveProjectProperty(prop);
				case CategoryType.eDrawing:
					DrawingProperty drwprop = new DrawingProperty(sCategoryName, sPropName);
					return RemoveDrawingProperty(drwprop);
				case CategoryType.ePickList:
					bool success = false;
					// Contains is checked first so a missing picklist gives false instead of going
					// through the indexer.
					if(Picklists.Contains( sCategoryName))
					{
						success = Picklists[sCategoryName].Remove(sPropName);
					}
					return success;
			}
			return false;
		}



		/// <summary>
		/// Returns the names of all queries in the project
		/// </summary>
		/// <returns> StringCollection of report names</returns>
		public StringCollection GetReportNames()
		{
			assertLatestXmlState();
			StringCollection result = new StringCollection();
			if (!Isloaded())
			{
				return result;
			}
			XmlNode reportsNode = this.SelectSingleNode("/Project/ReportQueryFiles");
			if (null != reportsNode && reportsNode.HasChildNodes)
			{
				XmlNodeList reportsList = reportsNode.ChildNodes;
				// loop through each report node 
				foreach (XmlNode reportNode in reportsList)
				{
					XmlAttributeCollection attrCol = reportNode.Attributes;
					// Every child of ReportQueryFiles is expected to carry a "name" attribute.
					result.Add(attrCol.GetNamedItem("name").Value);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the node of the specified report.
		/// </summary>
		/// <param name="name">The name of the report file to find</param>
		/// <returns>The XmlNode representing the report, null otherwise</returns>
		public XmlNode FindReport(string name)
		{
			assertLatestXmlState();
			if (Isloaded())
			{
				XmlNode reportsNode = this.SelectSingleNode("/Project/ReportQueryFiles");
				if (null != reportsNode && reportsNode.HasChildNodes)
				{
					XmlNodeList reportsList = reportsNode.ChildNodes;

					// loop through each report node 
					foreach (XmlNode reportNode in reportsList)
					{
						XmlAttributeCollection attrCol = reportNode.Attributes;
						// Names match case-insensitively and the first match wins, so "Lines" and
						// "LINES" refer to the same report.
						if (string.Compare(name, attrCol.GetNamedItem("name").Value,true) == 0)
						{
							return reportNode;
						}
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Gets the file that was used to initialize the report with this
		/// name.
		/// </summary>
		/// <param name="name">The name of the specified report</param>
		/// <returns>Returns the file name or null if not found</returns>
		public string GetReportFileName(string name)
		{
			XmlNode reportNode = FindReport(name);
			if (null != reportNode)
			{
				XmlAttributeCollection attrCol = reportNode.Attributes;
				// Only the file name part of the stored path is returned; any folders are dropped.
				return Path.GetFileName(attrCol.GetNamedItem("fileName").Value);
			}
			return null;
		}


		/// <summary>
		/// Gets the file that is resolved to the report with this
		/// name.
		/// </summary>
		/// <param name="name">The name of the specified report</param>
		/// <returns>Returns the file name or null if not found</returns>
		public string GetReportResolvedPathName(string name)
		{
			XmlNode reportNode = FindReport(name);
			if (null != reportNode)
			{
				string sPath = Path.GetDirectoryName(m_strProjectXML);
				// The report file is looked up relative to the project folder first, then relative
				// to the AutoCAD install folder; the second result is returned even if that file
				// does not exist either.
				string resolvedFileName = FileHelper.ResolveFileName(sPath, reportNode);
				if (!File.Exists(resolvedFileName))
				{
					AcadApplication oAcad = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
					sPath = oAcad.Path;
					resolvedFileName = FileHelper.ResolveFileName(sPath, reportNode);
				}

				return resolvedFileName;
			}
			return null;
		}


		/// <summary>
		/// Determines if a report is a system report (predefined Project report).
		/// </summary>
		/// <param name="name">The name of the report to query</param>
		/// <returns>True if it is a system report, false otherwise</returns>
		public bool IsReportSystem(string name)
		{
			bool result = false;
			XmlNode reportNode = FindReport(name);
			if (null != reportNode)
			{
				XmlAttributeCollection attrCol = reportNode.Attributes;
				// Any casing of "true" marks a system report; any other value counts as false.
				if (string.Compare("true", attrCol.GetNamedItem("isSystem").Value, true) == 0)
				{
					result = true;
				}
			}
			return result;
		}


		/// <summary>
		/// Embeds a new report which links to the a report file and adds it to the 
		/// Project.
		/// </summary>
		/// <param name="name">The name of the report</param>
		/// <param name="pathName">The file name to reference as this report</param>
		/// <returns>flag</returns>
		public bool AddReport(string name, string pathName, bool bSystem)
		{
			if (!Isloaded())
			{
				return false;
			}

			// A name already present, compared case-insensitively, is rejected rather than
			// replaced.
			XmlNode node = FindReport(name);

			if (null != node)
			{
				return false;
			}

			//ie. the reports node is missing.
			XmlNode reportsNode = this.SelectSingleNode("/Project/ReportQueryFiles");
			// The ReportQueryFiles node is not created here; without it no report can be added.
			if (null == reportsNode)
			{
				return false;
			}

			node = CreateElement("ReportFile");
			XmlAttribute attr = CreateAttribute("name");
			attr.Value = name;
			node.Attributes.Append(attr);

			//Make this reference with the project path
			string prjPath = Path.GetDirectoryName(m_strProjectXML);
			// The path attributes go on the node after the name and before isSystem, so attributes
			// are written in that order.
			FileHelper.SetPathInXmlnode(this, prjPath, ref node, pathName);

			attr = CreateAttribute("isSystem");
			attr.Value = bSystem ? "true" : "false";
			node.Attributes.Append(attr);
			reportsNode.AppendChild(node);
			return true;
		}


		/// <summary>
		/// Removes a report matching the name from the Project file
		/// </summary>
		/// <param name="name">The name of the report to delete</param>
		/// <returns>True on success, false otherwise</returns>
		public bool EraseReport(string name)
		{
			XmlNode node = FindReport(name);
			if (null != node)
			{
				// remove itself from its parent
				node.ParentNode.RemoveChild(node);
				return true;
			}
			return false;
		}


		/// <summary>
		/// Gets the rule manager interface
		/// </summary>
		/// <returns></returns>
		internal RuleManager RuleManager
		{
			get
			{
				// Created on first use and kept for the life of this project.
				if (null == m_ruleManager)
				{
					m_ruleManager = new RuleManager(this);
				}
				return m_ruleManager;
			}
		}

		internal AcquisitionManager AcquisitionManager
		{
			get
			{
				if (null == m_acquisitionManager)
				{
					m_acquisitionManager = new AcquisitionManager(this);
				}
				return m_acquisitionManager;
			}
		}

		/// <summary>
		/// Metadata object property event
		/// </summary>
		public static event PnPObjectPropertyEventHandler ObjectPropertyEvent
		{
			add
			{ 
				s_objectPropertyEvent += value;
			}
			remove
			{
				s_objectPropertyEvent -= value;
			}
		}
		internal void FireObjectPropertyEvent(PnPObjectPropertyEventArgs args)
		{
			// The event is static, so handlers receive property events from every Project
			// instance, with the firing project as sender.
			s_objectPropertyEvent(this, args);
		}

		/// <summary>
		/// Gets the triggers collection object.
		/// </summary>
		public PnPTriggersCollection Triggers
		{
			get { return m_triggers; }
		}
		/// <summary>
		/// Gets the rules collection object.
		/// </summary>
		public PnPRulesCollection Rules
		{
			get { return m_rules; }
		}
		/// <summary>
		/// Returns true when RuleManager is Project Processing Rules/Valuation.
		/// </summary>
		public bool IsProcessingRules
		{
			get { return this.RuleManager.RuleEngine.IsProcessing; }
		}

		//no api yet.
		private void RegisterCustomRule(Type ruletype)
		{
			PnPRulesCollection.EnlistRuleForSerialization(typeof(PnPPropertyAcquisitionRule));
		}



		private void SaveRules()
		{
			MemoryStream stream = new MemoryStream();
			try
			{
				// Purge runs before serializing so rules it removes are not written back into the
				// project file.
				this.RuleManager.Purge();	//clean up bad rules.
				stream = new MemoryStream();
				Rules.ToXmlStream(stream);
				stream.Position = 0;

				// The stream is loaded into a separate document so its root can be imported into
				// this one; a buffer that is not valid XML throws here and leaves the stored rules
				// node unchanged.
				XmlDocument doc = new XmlDocument();
				doc.Load(stream);
				stream.Close();

				XmlNode rootelem = doc.DocumentElement;

				// Rules are wrapped in a PROJECTRULES element, which matches the
				// "ProjectRules//ArrayOfPnPRule" path that LoadRules reads back.
				XmlNode node = this.CreateElement(PROJECTRULES);
				node.AppendChild(this.ImportNode(rootelem, true));

				XmlNode ruleNode = this.DocumentElement.SelectSingleNode(PROJECTRULES);
				if (null != ruleNode)
				{
					// The old node is replaced where it stands, which keeps its position among the
					// project elements.
					ruleNode.ParentNode.ReplaceChild(node, ruleNode);
				}
				else
				{
					this.DocumentElement.AppendChild(node);
				}
			}
			catch (Exception e)
			{
				//nothing to do
			}
			finally
			{
				stream.Dispose();
			}
		}

		private void LoadRules()
		{
			try
			{
				XmlNode rulenode = this.DocumentElement.SelectSingleNode("ProjectRules//ArrayOfPnPRule");

				if (null != rulenode)
				{
					string s = rulenode.InnerXml;
					MemoryStream stream = new MemoryStream();
					XmlTextWriter writer = new XmlTextWriter(stream, this.Encoding);

					 // WriteTo writes the element itself as well as its children, so the
					 // deserializer sees ArrayOfPnPRule as its root; InnerXml alone would lack
					 // that root.
					 rulenode.WriteTo(writer);

					writer.Flush();
					stream.Position = 0;

					PnPRulesCollection collection = PnPRulesCollection.FromXmlStream(stream);
					writer.Close();

					m_rules = collection;
				}
				// Both managers are initialized even when no rules node exists, so they start from
				// the rules collection already held.
				this.RuleManager.Initialize();
				this.AcquisitionManager.Initialize();
			}
			catch (Exception e)
			{
				//nothing to do
			}
		}

		private void SaveTriggers()
		{
			MemoryStream stream = null;
			try
			{
				stream = new MemoryStream();
				Triggers.ToXmlStream(stream);
				stream.Position = 0;

				XmlDocument doc = new XmlDocument();
				doc.Load(stream);	//also checks if buffer is invalid
				stream.Close();

				XmlElement rootelem = doc.DocumentElement;
				XmlNode childnode = this.ImportNode(rootelem, true);
				// Attributes that the serializer put on the root element are stripped before it
				// goes into the project document, so only the trigger content is stored.
				if (childnode is XmlElement)
				{
					(childnode as XmlElement).RemoveAllAttributes();	//removed trigs node created
				}

				// The serialized root is imported as it stands, with no wrapper element as in
				// SaveRules, so its name must equal PROJECTTRIGGERS for LoadTriggers and the next
				// save to find it and replace it rather than append another one.
				XmlNode ruleNode = this.DocumentElement.SelectSingleNode(PROJECTTRIGGERS);
				if (null != ruleNode)
				{
					ruleNode.ParentNode.ReplaceChild(childnode, ruleNode);
				}
				else
				{
					this.DocumentElement.AppendChild(childnode);
				}
			}
			catch (Exception e)
			{
				//nothing to do
			}
			finally
			{
				stream.Dispose();
			}
		}

		private void LoadTriggers()
		{
			try
			{
				XmlNode trignode = this.DocumentElement.SelectSingleNode(PROJECTTRIGGERS);
				if (null != trignode)
				{
					string s = trignode.InnerXml;
					MemoryStream stream = new MemoryStream();
					XmlTextWriter writer = new XmlTextWriter(stream, this.Encoding);

					trignode.WriteTo(writer);

					writer.Flush();
					stream.Position = 0;

					PnPTriggersCollection collection = PnPTriggersCollection.FromXmlStream(stream);
					writer.Close();

					m_triggers = collection;
					// Triggers are sorted only after a successful load; if loading fails, the
					// previous collection and its order stay in place.
					this.RuleManager.SortTriggers();
				}
			}
			catch (Exception e)
			{
				//nothing to do
			}
		}

		private Encoding Encoding
		{
			get 
			{
				Encoding defEncode = Encoding.UTF8;
				XmlDeclaration decl = this.FirstChild as XmlDeclaration;
				if (null != decl)
				{
					try
					{
						// An encoding name in the declaration that GetEncoding does not know is
						// ignored and UTF-8 is used.
						defEncode = Encoding.GetEncoding(decl.Encoding);
					}
					catch
					{
					}
				}

				return defEncode;
			}
		}

		public bool SetAcquisitionSource(PnPObjectProperty property, PnPProperty sourceProperty, bool? initializeOnly , PnPAcquisitionRelationship relConstraint)
		{
			return this.AcquisitionManager.SetAcquisitionSource(property, sourceProperty, initializeOnly, relConstraint);
		}
		public bool IsAcquisitionProperty(PnPObjectProperty property)
		{
			return this.AcquisitionManager.IsAcquisitionProperty(property);
		}

		public bool IsAcquisitionProperty(string className, string propertyName)
		{
			return this.AcquisitionManager.IsAcquisitionProperty(className, propertyName);
		}
		public bool SetAcquisitionStatus(int rowid, string propertyName, AcquisitionStatus status)
		{
			return this.AcquisitionManager.SetAcquisitionStatus(rowid, propertyName, status);
		}

		public AcquisitionStatus? GetAcquisitionStatus(int rowid, string propertyName)
		{
			return this.AcquisitionManager.GetAcquisitionStatus(rowid, propertyName);
		}


        public AcquisitionStatus? GetAcquisitionStatusRow( PnPRow row, string propertyName)
        {
            return this.AcquisitionManager.GetAcquisitionStatus(row, propertyName);
        }

		public bool SetAcquisitionIsInitializeOnly(PnPObjectProperty property, bool initializeOnly)
		{
			return this.AcquisitionManager.SetAcquisitionIsInitializeOnly(property, initializeOnly);
		}
		public bool? GetAcquisitionIsInitializeOnly(PnPObjectProperty property)
		{
			return this.AcquisitionManager.GetAcquisitionIsInitializeOnly(property);
		}
		public bool AddAcquisitionDefinition(PnPAcquisitionDefinition definition)
		{
			return this.AcquisitionManager.AddAcquisitionDefinition(definition);
		}
		public bool RemoveAcquisitionDefinition(PnPObjectProperty property)
		{
			return this.AcquisitionManager.RemoveAcquisitionDefinition(property);
		}
        public List<PnPAcquisitionDefinition> GetAcquisitionDefinitions()
		{
			return this.AcquisitionManager.GetAcquisitionDefinitions();
		}
		public PnPAcquisitionDefinition GetAcquisitionDefinition(PnPObjectProperty property)
		{
			return this.AcquisitionManager.GetAcquisitionDefinition(property);
		}
		public PnPAcquisitionDefinition GetAcquisitionDefinitionDerived(PnPObjectProperty property)
		{
			return this.AcquisitionManager.GetAcquisitionDefinitionDerived(property);
		}

		public bool RefreshAcquisitionValue(int rowid, string propertyName)
		{
			return this.AcquisitionManager.RefreshAcquisitionValue(rowid, propertyName);
		}

		public virtual bool UpdateExternalAcquisitionValues(Autodesk.AutoCAD.DatabaseServices.Database db, StringCollection tblNames)
		{
			// This base version only checks its inputs and reports success; derived classes do the
			// actual update.
			if (db == null || DataLinksManager == null)
				return false;
			return true;
		}

		public virtual bool UpdateExternalAcquisitionValues(int dwgId, StringCollection tblNames)
		{
			return this.AcquisitionManager.UpdateExternalAcquisitionValues(dwgId, tblNames);
		}

		public virtual bool UpdateExternalAcquisitionValues(Autodesk.AutoCAD.DatabaseServices.Database db, string tblName, string relationshipName, PnPRowIdArray rids)
		{
			if (db == null || DataLinksManager == null)
				return false;

			int dwgid = DataLinksManager.GetDrawingId(db);
			// A drawing not registered in the database has an id of zero or less and is skipped
			// with false.
			if (0 >= dwgid)
			{
				return false;
			}
			return UpdateExternalAcquisitionValues(dwgid, tblName, relationshipName, rids);
		}

		public virtual bool UpdateExternalAcquisitionValues(int dwgId, string tblName, string relationshipName, PnPRowIdArray rids)
		{
			return this.AcquisitionManager.UpdateExternalAcquisitionValues(dwgId, tblName, relationshipName, rids);
		}

        #endregion
		/// <summary>
		/// Gets/Sets the collection of data views.
		/// </summary>
		public List<ProjectDataView> Views
		{
			get 
			{
				if(null == m_dataviews)
					m_dataviews = new List<ProjectDataView>();
				return m_dataviews;
			}
			set
			{
				// Assigning null clears the current list in place instead of storing null, so
				// other holders of that list also see it emptied and the getter never returns
				// null.
				if (null == value)
				{
					if (null == m_dataviews)
					{
						m_dataviews = new List<ProjectDataView>();
					}
					m_dataviews.Clear();
					return;
				}
				m_dataviews = value;
			}
		}

		private void LoadDataViews()
		{
			try
			{
				// Views are cleared first so that a project without a data views node ends up with
				// an empty list.
				Views.Clear();
				XmlElement viewsXml = this.DocumentElement.SelectSingleNode(PROJECTDATAVIEWS) as XmlElement;
				if (null == viewsXml)
				{
					return;
				}
				Views = PnPProjectUtils.XmlNodeToEnumerableObject<List<ProjectDataView>>(viewsXml);
			}
			catch (Exception e)
			{
				//nothing to do
			}
		}
		private void SaveDataViews()
		{
			try
			{
				XmlElement viewsXml = PnPProjectUtils.EnumerableObjectToXmlElement(Views, PROJECTDATAVIEWS);

				XmlNode viewNode = this.DocumentElement.SelectSingleNode(PROJECTDATAVIEWS);

				if (null != viewNode)
				{
					//replace with new content
					if (null != viewsXml)
					{
						viewNode.ParentNode.ReplaceChild(this.ImportNode(viewsXml, true), viewNode);
					}
					else
					{
						//remove content completely since there are no more
						viewNode.RemoveAll();
					}
				}
				else
				{
					if (null != viewsXml)
					{
						this.DocumentElement.AppendChild(this.ImportNode(viewsXml, true));
					}
				}
			}
			catch (Exception ex)
			{

			}
		}


		/// <summary>
		/// Throws an exception, if project data links manager is not initialized
		/// </summary>
		protected virtual void CheckInitialized()
		{
			if (null == DataLinksManager)
			{
				throw new Exception(LocalResources.IDS_ERR_PROJECT_NOT_INITALIZED);
			}
		}

		/// <summary>
		/// Throws an exception if the table is not found in the project database.
		/// </summary>
		/// <param name="tabname">works for both user tables and master tables</param>
		protected void CheckProjectTable(PnPDatabase db, string tabname)
		{
			if (!db.Tables.Contains(tabname))
			{
				throw new Exception(LocalResources.IDS_ERR_INCOMPATIBLE_PROJECT_FORMAT);
			}
		}

		public void CreateTagRegistry(string tagregistry)
		{
			CheckInitialized();

			DataLinksManager dm = DataLinksManager;
			dm.CreateTagRegistry(tagregistry);
			// Each change is committed straight away, so a registry created here persists even if
			// later calls fail.
			dm.AcceptChanges();

		}

		public void EnlistColumnInTagRegistry(string tagregistry, string tabname, string colname)
		{
			CheckInitialized();
			DataLinksManager dm = DataLinksManager;
			dm.EnlistColumnInTagRegistry(tagregistry, tabname, colname);
			dm.AcceptChanges();
		}

		private void InitializeTagRegistry()
		{
			if (null != m_dataLinkManager)
			{
				m_dataLinkManager.TagRegistryEventOccurred += new TagRegistryEventHandler(this.dataLinkManager_TagRegistryEventOccurred);
			}
		}

		private void TerminateTagRegistry()
		{
			if (null != m_dataLinkManager)
			{
				// A new delegate over the same target and method compares equal, so this removes
				// the handler added in InitializeTagRegistry.
				m_dataLinkManager.TagRegistryEventOccurred -= new TagRegistryEventHandler(this.dataLinkManager_TagRegistryEventOccurred);
			}
		}

		private void dataLinkManager_TagRegistryEventOccurred(object sender, TagRegistryEventArgs e)
		{
			this.TagRegistryEventHandler(sender, e);
		}

		/// <summary>
		/// Returns true if the document has all the required elements of a valid
		/// PnP project.
		/// </summary>
		/// <param name="doc">doc under inspection</param>
		/// <returns>True if project elements are found</returns>
		public virtual bool HasAllProjectElements(XmlDocument doc)
		{
			bool result = false;
			foreach (string s in ProjectElements)
			{
				// Each required element may appear at any depth because of "//"; the first missing
				// one stops the loop. An empty ProjectElements list leaves the result false.
				result = (null != doc.DocumentElement.SelectSingleNode("//" + s));
				if (!result)
					break;
			}

			return result;
		}


		/// <summary>
		/// Determines if a file is a project file
		/// </summary>
		/// <returns>True if the file(s) form a project, false otherwise</returns>
		public bool IsValidProjectFile()
		{
			//check the root element name is Project and has child Title
			string strProjXmlFile = this.ProjectXmlFile;
			bool result = false;
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(strProjXmlFile);

			//check this is a PnP Project
            string VersionResult =null;
            System.Xml.XmlNode Vnode = doc.DocumentElement.SelectSingleNode("ProjectVersion");
            // A file with no ProjectVersion element is treated as VERSION_0 and checked against
            // the supported versions like any other.
            if (Vnode == null)
            {
                VersionResult = PnPProjectMigrationHelper.VERSION_0;
            }
            else 
            {
                VersionResult = Vnode.InnerText;
            }
            // An unsupported version throws instead of returning false, so callers must handle
            // both outcomes.
            if (!PnPProjectMigrationHelper.IsSupportedVersion(VersionResult))
            {
                throw new Exception(LocalResources.IDS_ERR_UNSUPPORTED_PROJECT_VERSION);
            }
            else
            {
                result = (doc.DocumentElement.Name == "Project");
                if (result)
                    result = HasAllProjectElements(doc);
            }
            return result;

		}

		/// <summary>
		/// This method is run after the PnPProject and all the associated
		/// project and attribute data plus rules has been fully loaded.
		/// </summary>
		/// <remarks>This method should not do anything immediate since it is quite a 
		/// heavy operation.</remarks>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]

        public void MigrateRulesToTriggers()
        {

            // Only projects at VERSION_1 are migrated; any other version returns without touching
            // rules or triggers.
            if (Version != PnPProjectMigrationHelper.VERSION_1)
                return;
            foreach (PnPRule rule in Rules)
            {
                // The type match is exact, so rule types derived from PnPClassRule are not turned
                // into triggers.
                if (rule.GetType() == typeof(PnPClassRule))
                {	//let the on-the-fly acquisition rule remain as is.
                    if (rule.GetType() != typeof(PnPPropertyAcquisitionRule))
                        this.RuleManager.AddSelfTrigger((PnPClassRule)rule);
                }
            }
        }

		/// <summary>
		/// Updates the database with the in memory object variable
        /// This method is currenlty not being called in any of the functions and handle to it should be remove later.
		/// </summary>
		private void RefreshProjectVariables()
		{
			if (null == m_dataLinkManager)
				return;

			PnPDatabase database = m_dataLinkManager.GetPnPDatabase();

			// Cached rows are reloaded only when the database does not use a persistent local
			// cache.
			if(!database.UsingPersistentLocalCache && database.Tables.Contains(PROJECTVARIABLESTABLE) )
			{
				database.Tables[PROJECTVARIABLESTABLE].RefreshCachedRows();
				database.Tables[PROJECTVARIABLESTABLE].Select();
			}
			// The in-memory cache is dropped so the next GetProjectVariable reads from the
			// database.
			m_projvars = null;
		}
		/// <summary>
		/// Retrieving the project variable value by project variable name from database.
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="strValue"></param>
		/// <returns></returns>
		public bool GetProjectVariable(string strName, out string strValue)
		{
			if (null == m_projvars)
			{
				// Variable names are matched case-insensitively, so "PROJNO" and "ProjNo" share
				// one entry.
				m_projvars = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			}

			//try memory cache variable first
			if (m_projvars.TryGetValue(strName, out strValue))
				return true;

			PnPRow row = GetProjectVariableRow(strName);

			//try value in database.
			if (null != row)
			{
				strValue = row[PROJECTVARIABLESVALUECOLUMN].ToString();
				// Only values that were found are cached; a name not found is queried again on
				// every call.
				m_projvars[strName] = strValue;
				return true;
			}
			// When the variable is not found, the out value is empty, not null.
			strValue = string.Empty;
			return false;
		}
		/// <summary>
		/// Setting the specified project variable value by project variable name and into database)
		/// </summary>
		/// <param name="rowid"></param>
		/// <param name="strValue"></param>
		/// <returns></returns>
		public bool SetProjectVariable(string strName, string strValue)
		{
			PnPDatabase database = m_dataLinkManager.GetPnPDatabase();
			PnPRow row = GetProjectVariableRow(strName);
			PnPRowIdArray rowids = new PnPRowIdArray();

			// An existing row is updated in place; otherwise a new name and value row is added, so
			// each name keeps a single row.
			if (null != row)//if project variables row found, update new value
			{
				row[PROJECTVARIABLESVALUECOLUMN] = strValue;
				rowids.AddLast(row.RowId);
				//project variable has not existed, create new.
			}
			else
			{
				PnPTable table = database.Tables[PROJECTVARIABLESTABLE]; 
				PnPRow r = table.NewRow();
                r[PROJECTVARIABLESNAMECOLUMN] = strName;
                r[PROJECTVARIABLESVALUECOLUMN] = strValue;
				table.Rows.Add(r);
				rowids.AddLast(r.RowId);
			}

			if (rowids.Count > 0)
			{
				database.AcceptChanges(rowids);
			}
			// The whole cache is invalidated, not just this name, so later reads pick up values
			// written by other rows.
			m_projvars = null;
			return true;
		}
        /// <summary>
        /// Retrieving the project variables dictionary object by the specified wildcard condition from projct database.
        /// </summary>
        /// <param name="pvarwcard"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetProjectVariables(string pvarwcard)
        {
            // pvarwcard is a SQL LIKE pattern quoted as a literal, and the column name is quoted
            // as an identifier; "Proj%" selects every variable whose name starts with "Proj".
            string like_cond = string.Format("{0} like {1}", PnPDatabase.ToSQLIdentifier(PROJECTVARIABLESNAMECOLUMN),
                                 PnPDatabase.ToSQLLiteral(pvarwcard));
            return GetProjectVariablesByFilter(like_cond);
        }
    }
}
