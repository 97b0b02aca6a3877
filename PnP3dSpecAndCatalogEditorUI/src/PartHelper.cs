/*
 * Turns a part's properties into the groups the spec and catalog editor shows, each as a keyed
 * collection of PartPortProperty wrappers carrying a value plus required and read-only flags. The
 * static name lists decide the grouping. Size-level getters walk those lists in their own order,
 * while getPartFamilyPipingProperties keeps whatever part property is not claimed by a size, port
 * or custom list. Parametric size properties come instead from the content adapter found for the
 * part's geometry domain. Each getter returns null for a null part or port and swallows
 * exceptions, returning whatever it had collected before the failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	public class PartHelper
	{
		/// <summary>
		/// Port property names handled at family level. getPortFamilyProperties keeps only these,
		/// and getPartFamilyPipingProperties excludes them from the part's own list.
		/// </summary>
		public static readonly System.Collections.Specialized.StringCollection PartFamilyPortProperties =
		   new System.Collections.Specialized.StringCollection(){
			   HelperUtils.PortName,
			   HelperUtils.EndType,
			   HelperUtils.Schedule, //we need this in port so let's make the port and part size have the all set of pipe properties
			   HelperUtils.PressureClass, //the port pressure class not pipe pressure class
			   HelperUtils.Facing,
			   HelperUtils.NominalUnit,
			   HelperUtils.FlangeStd,
			   HelperUtils.GasketStd
		   };

		public static readonly System.Collections.Specialized.StringCollection PartFamilyPipingProperties =
		   new System.Collections.Specialized.StringCollection(){
			   HelperUtils.PartFamilyLongDesc, 
			   HelperUtils.ShortDescription,
			   HelperUtils.Material,
			   HelperUtils.MaterialCode,
			   HelperUtils.Manufacturer,
			   HelperUtils.WeightUnit,
			   HelperUtils.IndustryStd,
			   HelperUtils.DesignStd,
			   HelperUtils.ContentIsoSymbolDefinition,
			   HelperUtils.ConnectionPortCount
		   };

		/// <summary>
		/// getPartSizePipingProperties reads these in this order, so the list order is the display
		/// order of the size piping group.
		/// </summary>
		public static readonly System.Collections.Specialized.StringCollection PartSizePipingProperties =
		   new System.Collections.Specialized.StringCollection(){
			   HelperUtils.PartSizeLongDesc,
			   HelperUtils.ItemCode,
			   HelperUtils.Weight,
			   HelperUtils.LinearWeight
		   };

		/// <summary>
		/// Extra size-level names that are appended after PartSizePipingProperties in the size
		/// group and excluded from the family group.
		/// </summary>
		public static readonly System.Collections.Specialized.StringCollection SizeAdditionalProperties =
		   new System.Collections.Specialized.StringCollection(){
			   HelperUtils.ActuatorHeight,
			   HelperUtils.ActuatorWidth,
			   "MinLength",
			   "MaxLength",
			   "Length",
			   "BoltSize",
			   "NumberInSet",
			   "FlangeOffset",
			   "CurveRadius"
		   };


		/// <summary>
		/// getPortSizeProperties walks this list rather than the port's own names, so its results
		/// follow this order.
		/// </summary>
		public static readonly System.Collections.Specialized.StringCollection PartSizePortProperties =
		   new System.Collections.Specialized.StringCollection(){
			   HelperUtils.PortName,
			   HelperUtils.NominalDiameter,
			   HelperUtils.OuterDiameter,
			   HelperUtils.WallThickness,
			   HelperUtils.EngagementLength,
			   HelperUtils.FlangeThickness
		   };

		/// <summary>
		/// The family group is what remains after exclusions: the size and port lists, custom size
		/// properties, a few fixed names, hidden descriptors, and ConnectionPortCount for certain
		/// part types. Order follows part.PropertyNames.
		/// </summary>
		public static OrderedKeyValueCollection<string, PartPortProperty> getPartFamilyPipingProperties(Part part)
		{
			if (null == part)
				return null;

			OrderedKeyValueCollection<string, PartPortProperty> retValueCollection = new OrderedKeyValueCollection<string, PartPortProperty>();
			try
			{
				foreach (string propertyName in part.PropertyNames)
				{
					if (PartSizePipingProperties.Contains(propertyName))
						continue;
					if (PartFamilyPortProperties.Contains(propertyName))
						continue;
					if (PartSizePortProperties.Contains(propertyName))
						continue;
					if (SizeAdditionalProperties.Contains(propertyName))
						continue;
					if (part.CustomPartSizePropertyNames.Contains(propertyName))
						continue;
					if ("Status" == propertyName)
						continue;
					if ("ComponentDesignation" == propertyName)
						continue;
					if ("ItemCode" == propertyName)
						continue;
					if ("UseFixedLength" == propertyName)
						continue;
					//PlantPart.UnitOfMeasureSize - the size in mm/in only, we have PartSize
					if (HelperUtils.Size == propertyName)
						continue;

					string partType = part.PartType;
					PnPDatabase database = part.Repository.Database;
					// ConnectionPortCount is dropped for ValveActuator parts and for types that
					// Helper.IsPipePartType matches against "Fasteners"; for other types it is
					// kept but shown read-only.
					if (("ValveActuator" == partType || Helper.IsPipePartType(database, partType, "Fasteners"))
						&& HelperUtils.ConnectionPortCount == propertyName)
						continue;

					PartProperty property = part.GetPropertyDesc(propertyName);
					if (property.IsHidden)
						continue;
					// The wrapper starts from the repository descriptor; the value and the flags
					// below are then set from the part and from fixed rules.
					PartPortProperty editorProperty = new PartPortProperty(property);
					editorProperty.PropertyValue = part[propertyName];
					//Display Name, the length of the component should be Required in Part Family
					if (propertyName == HelperUtils.PartFamilyLongDesc)
						editorProperty.IsRequired = true;
					if (propertyName == HelperUtils.ActuatorType && "ValveActuator" == partType)
						editorProperty.IsRequired = true;
					if (propertyName == HelperUtils.ConnectionPortCount)
						editorProperty.IsReadOnly = true;

					retValueCollection.Add(propertyName, editorProperty);
				}
			}
			catch (Exception) { }
			// If a property throws midway, the exception is swallowed and the properties already
			// added are returned, so the group can be partial.
			return retValueCollection;
		}

		public static OrderedKeyValueCollection<string, PortPropertiesKeyValueCollection> getPartFamilyPortProperties(Part part)
		{
			if (null == part)
				return null;

			OrderedKeyValueCollection<string, PortPropertiesKeyValueCollection> retValueCollection = new OrderedKeyValueCollection<string, PortPropertiesKeyValueCollection>();
			try
			{
				// Keyed by port name, with one entry per port, each holding that port's
				// family-level properties.
				for (int i = 0; i < part.Ports.Count; i++)
				{
					Port port = part.Ports[i];
					// The part type is passed so the EndType rule can exempt BoltSet parts.
					PortPropertiesKeyValueCollection propValueCollection = getPortFamilyProperties(port, part.PartType);
					retValueCollection.Add(port.Name, propValueCollection);
				}
			}
			catch (Exception) { }
			return retValueCollection;
		}

		public static PortPropertiesKeyValueCollection getPortFamilyProperties(Port port, string partType)
		{
			if (null == port)
				return null;

			PortPropertiesKeyValueCollection retValueCollection = new PortPropertiesKeyValueCollection();

			try
			{
				foreach (string portPropName in port.PropertyNames)
				{
					if (PartFamilyPortProperties.Contains(portPropName))
					{
						PartPortProperty editorProperty = new PartPortProperty(port.GetPropertyDesc(portPropName));
						editorProperty.PropertyValue = port[portPropName];
						editorProperty.PortName = port.Name;
						retValueCollection.Add(portPropName, editorProperty);
						// EndType is required on every port except on BoltSet parts.
						if (portPropName == HelperUtils.EndType && "BoltSet" != partType)
							editorProperty.IsRequired = true;
					}
				}
			}
			catch { }
			return retValueCollection;
		}

		public static PortNonGeneralProperties getPortSizeProperties(Port port, string partType)
		{
			if (port == null)
				return null;

			// Holds size-level port properties only; a name in PartSizePortProperties that the
			// port lacks is skipped.
			PortNonGeneralProperties retValueCollection = new PortNonGeneralProperties();
			try
			{
				foreach (string propName in PartSizePortProperties)
				{
					if (port.PropertyNames.Contains(propName))
					{
						PartPortProperty editorProperty = new PartPortProperty(port.GetPropertyDesc(propName));
						editorProperty.PropertyValue = port[propName];
						editorProperty.PortName = port.Name;
						// NominalDiameter is always required; OuterDiameter is required unless the
						// part type is BoltSet.
						if (HelperUtils.NominalDiameter == propName)
							editorProperty.IsRequired = true;
						if (HelperUtils.OuterDiameter == propName && "BoltSet" != partType)
							editorProperty.IsRequired = true;
						// EngagementLength and FlangeThickness are made editable, whatever
						// read-only flag the descriptor gave.
						if (HelperUtils.EngagementLength == propName || HelperUtils.FlangeThickness == propName)
							editorProperty.IsReadOnly = false;
						retValueCollection.Add(propName, editorProperty);
					}
				}
			}
			catch { }
			return retValueCollection;
		}

		/// <summary>
		/// Family custom properties are added properties that are not listed in
		/// CustomPartSizePropertyNames. No value is copied here, unlike
		/// getPartSizeCustomProperties.
		/// </summary>
		public static OrderedKeyValueCollection<string, PartPortProperty> getPartFamilyCustomProperties(Part part)
		{
			if (null == part)
				return null;

			OrderedKeyValueCollection<string, PartPortProperty> retValueCollection = new OrderedKeyValueCollection<string, PartPortProperty>();
			try
			{
				foreach (string propertyName in part.PropertyNames)
				{
					PartPortProperty editorProperty = new PartPortProperty(part.GetPropertyDesc(propertyName));
					if (editorProperty.IsAdded && !part.CustomPartSizePropertyNames.Contains(editorProperty.Name))
						retValueCollection.Add(editorProperty.Name, editorProperty);
				}
			}
			catch { }
			return retValueCollection;
		}

		/// <summary>
		/// The complement of getPartFamilyCustomProperties: added properties that are listed as
		/// custom size properties, returned with their current values.
		/// </summary>
		public static OrderedKeyValueCollection<string, PartPortProperty> getPartSizeCustomProperties(Part part)
		{
			if (null == part)
				return null;

			OrderedKeyValueCollection<string, PartPortProperty> retValueCollection = new OrderedKeyValueCollection<string, PartPortProperty>();
			try
			{
				foreach (string propertyName in part.PropertyNames)
				{
					PartPortProperty editorProperty = new PartPortProperty(part.GetPropertyDesc(propertyName));
					if (editorProperty.IsAdded && part.CustomPartSizePropertyNames.Contains(editorProperty.Name))
					{
						editorProperty.PropertyValue = part[propertyName];
						retValueCollection.Add(editorProperty.Name, editorProperty);
					}
				}
			}
			catch { }
			return retValueCollection;
		}

		public static OrderedKeyValueCollection<string, PartPortProperty>
			getPartSizePipingProperties(Part part)
		{
			if (null == part)
				return null;

			OrderedKeyValueCollection<string, PartPortProperty> retValueCollection = new OrderedKeyValueCollection<string, PartPortProperty>();
			try
			{
				// The first pass takes the standard size names the part has, and the second pass
				// appends SizeAdditionalProperties, so standard names always come first.
				foreach (string propertyName in PartSizePipingProperties)
				{
					if (part.PropertyNames.Contains(propertyName))
					{
						PartPortProperty editorProperty = new PartPortProperty(part.GetPropertyDesc(propertyName));
						editorProperty.PropertyValue = part[propertyName];
						//the length of the component should be Required in PartSize
						if (HelperUtils.PartSizeLongDesc == propertyName)
							editorProperty.IsRequired = true;
						retValueCollection.Add(propertyName, editorProperty);
					}
				}

				foreach (string propertyName in SizeAdditionalProperties)
				{
					if (part.PropertyNames.Contains(propertyName))
					{
						PartPortProperty editorProperty = new PartPortProperty(part.GetPropertyDesc(propertyName));
						editorProperty.PropertyValue = part[propertyName];
						// Actuator height and width are required only on ValveActuator parts; for
						// other types they are listed but optional.
						if (HelperUtils.ActuatorHeight == propertyName || HelperUtils.ActuatorWidth == propertyName)
						{
							//the ActuatorHeight/ActuatorWidth should be required if it is valve.
							if ("ValveActuator" == part.PartType)
								editorProperty.IsRequired = true;
						}
						retValueCollection.Add(propertyName, editorProperty);
					}
				}
			}
			catch { }
			return retValueCollection;
		}

		public static OrderedKeyValueCollection<string, PartPortProperty>
			getPartSizeParamProperties(Part part)
		{
			if (part == null)
				return null;

			// If no adapter exists for the part's geometry domain, there is no parametric group,
			// so null is returned rather than an empty collection.
			PnP3dContentAdapter contentAdapter = getContentAdapter(part);
			if (contentAdapter == null)
				return null;

			return getPartSizeParamProperties(contentAdapter, part);
		}

		public static OrderedKeyValueCollection<string, PartPortProperty>
			getPartSizeParamProperties(PnP3dContentAdapter adapter, Part part)
		{
			if (part == null)
				return null;

			OrderedKeyValueCollection<string, PartPortProperty> retValueCollection = new OrderedKeyValueCollection<string, PartPortProperty>();
			try
			{
				// Null metadata returns null, but a null adapter throws here and the catch returns
				// an empty collection instead.
				PnP3dACPScript metaData = adapter.getMetaData(part);
				if (metaData == null)
					return null;

				// Every script parameter becomes a required string property seeded with its
				// default value. It counts as a unit property when its type name contains
				// "LENGTH".
				foreach (PnP3dACPParam param in metaData.Params)
				{
					PartPortProperty editorProperty = new PartPortProperty(param.ParamName, typeof(System.String), false, false, false, param.LongTip);
					editorProperty.PropertyValue = param.DefaultValue;
					editorProperty.IsUnitProperty = param.ParamType.Contains("LENGTH") ? true : false;
					editorProperty.IsRequired = true;
					retValueCollection.Add(param.ParamName, editorProperty);
				}

				// Geometry data then overrides defaults for matching keys only. For example, a
				// parameter defaulting to "10" with a geometry value of "25" ends up as "25"; keys
				// with no matching parameter are ignored.
				Dictionary<string, string> partcals = adapter.getPartGeometryData(part);
				foreach (KeyValuePair<string, string> value in partcals)
				{
					if (retValueCollection.Contains(value.Key))
						retValueCollection[value.Key].PropertyValue = value.Value;
				}
			}
			catch (Exception) { }
			return retValueCollection;
		}

		/// <summary>
		/// A null part throws inside the try and yields null, as does a missing content manager or
		/// an empty geometry domain.
		/// </summary>
		public static PnP3dContentAdapter getContentAdapter(Part part)
		{
			try
			{
				//get the 3d content manager
				PnP3dContentManager contentManager = PnP3dContentManager.getContentManager();
				if (null == contentManager)
					return null;

				string contentDomain = part.Geometry.Domain;
				if (string.IsNullOrEmpty(contentDomain))
					return null;
				return contentManager.findAdapterByContentDomain(contentDomain);
			}
			catch { }
			return null;
		}
	}
}
