/*
 * Wraps one catalog part family and keeps three editable property sets in step with the
 * repository: family general values, port general values, and per-part non-general values keyed by
 * part GUID. The property sets hold edits until Update writes them back. If the editor shows
 * values in a non-native unit, Update first scales them back to the native unit, then accepts the
 * repository changes and clears the modified flags. Adding, removing or creating parts turns
 * repository AutoAccept off, writes an undo start mark, and restores AutoAccept in a finally
 * block. NativeUnit, CurrentDisplayUnit and IsInNonNativeUnit are read by ConvertPropsUnits,
 * GetPartSize, AttachNewPart and Update.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Microsoft.Win32;

using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using ClosedXML.Excel;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.ExtensionMethods;


/// <summary>
/// Utility Methods of PlantPartCatalog Control
/// </summary>
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    #region PartFamilyWrapper
    /// <summary>
    /// wrapper class for Part Family
    /// </summary>
    public class PartFamilyWrapper
    {
        #region Private Data Members
        /// <summary>
        /// Exposed as IsInNonNativeUnit; when set, Update and GetPartSize treat the held
        /// non-general values as scaled to m_displayUnit instead of m_nativeUnit.
        /// </summary>
        bool m_isInDisplayUnit = false; // 0 -- It is in native unit, 1 -- It is in Display Unit
        /// <summary>
        /// Both unit fields start as Unknown and are only set from outside through NativeUnit and
        /// CurrentDisplayUnit; they are passed as the from and to units of
        /// NominalDiameter.GetScale.
        /// </summary>
        Units m_nativeUnit = Units.Unknown;
        Units m_displayUnit = Units.Unknown;
        /// <summary>
        /// Set by AttachNewPart and by DetachPart when a repository row is deleted; cleared at the
        /// end of Update.
        /// </summary>
        bool m_isModified = false;
        /// <summary>
        /// Within this class it is only read and written through IsPortChangeHandled.
        /// </summary>
        bool m_isPortChangeHandled = false;

        /// <summary>
        /// Source of the repository, catalog file, part type and live part list used by every
        /// method here.
        /// </summary>
        private PartFamily m_partFamily;
        private PartGeneralProperties m_partGeneralProperties;
        private PortsGeneralProperties m_portsGeneralProperties;
        private PartsNonGeneralProperties m_partsNonGeneralProperties;

        /// <summary>
        /// Set only by the two-argument constructor; IsNewPartFamily ORs it with
        /// PartFamily.IsNewCreated.
        /// </summary>
        private bool m_bNewPartFamily;
        #endregion

        #region Public Properties
        /// <summary>
        /// Builds the PartFamily from the catalog file, part type and family GUID, then chains to
        /// the main constructor.
        /// </summary>
        internal PartFamilyWrapper(CatalogFileObject catalogFile, string partType, string PartFamilyGUID)
            : this(new PartFamily(catalogFile, partType, PartFamilyGUID))
        {
        }
        /// <summary>
        /// Each property set receives this wrapper so it can reach the family, but it stays empty
        /// until PrepareProperties fills it.
        /// </summary>
        internal PartFamilyWrapper(PartFamily partFamily)
        {
            m_partFamily = partFamily;
            m_partGeneralProperties = new PartGeneralProperties(this);
            m_portsGeneralProperties = new PortsGeneralProperties(this);
            m_partsNonGeneralProperties = new PartsNonGeneralProperties(this);
        }
        /// <summary>
        /// Marks a family created in this session so that IsNewPartFamily reports it even before
        /// the family itself is flagged.
        /// </summary>
        internal PartFamilyWrapper(PartFamily partFamily, bool bNewCreatedFamily)
            : this(partFamily)
        {
            m_bNewPartFamily = bNewCreatedFamily;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Fills the three property sets from the family in a fixed order; the port set needs the
        /// part type to choose its properties.
        /// </summary>
        public void PrepareProperties()
        {
            m_partGeneralProperties.PrepareProperties();

            m_portsGeneralProperties.PrepareProperties(PartFamily.PartType);

            m_partsNonGeneralProperties.PrepareProperties();
        }
        /// <summary>
        /// Clearing before refilling discards any edits held in the collections, so they match the
        /// repository again.
        /// </summary>
        public void ReGenerateProperties()
        {
            m_partGeneralProperties.Clear();
            m_portsGeneralProperties.Clear();
            m_partsNonGeneralProperties.Clear();
            m_partGeneralProperties.PrepareProperties();

            m_portsGeneralProperties.PrepareProperties(PartFamily.PartType);

            m_partsNonGeneralProperties.PrepareProperties();
        }
        /// <summary>
        /// Clears the repository filter cache for this part type in two cases. The first is when
        /// family general properties exist and the first part has family custom properties. The
        /// second is when non-general properties exist and the first part has size custom
        /// properties. Either test indexes Parts[0], so it expects at least one part whenever its
        /// collection has entries.
        /// </summary>
        private void UpdateFilterCacheInRepository()
        {

            bool isPartChanged = false;

            //Check Family properties first.
            if ((m_partGeneralProperties != null) && (m_partGeneralProperties.Count != 0)
                && (PartHelper.getPartFamilyCustomProperties(Parts[0]).Count > 0))
            {
                isPartChanged = true;
            }

            //If above check not passed then check Part properties.
            if ((m_partsNonGeneralProperties != null) && (m_partsNonGeneralProperties.Count != 0)
                && !isPartChanged && (PartHelper.getPartSizeCustomProperties(Parts[0]).Count > 0))
                isPartChanged = true;

            // Makes later size, shape and material lookups for this part type rebuild from the
            // repository.
            if (isPartChanged)
                // Notify BTQ control to refresh cache of Sizes, Shaped and Materials
                m_partFamily.Repository.ClearFilterCache(m_partFamily.PartType);
        }

        #region Update Method
        /// <summary>
        /// The cache check runs before any property set writes back. General and port values are
        /// written first. Non-general values are the only ones ConvertPropsUnits scales, so they
        /// are turned back to native units before their own Update. AcceptChanges then commits the
        /// repository, and the catalog, family and wrapper flags are reset.
        /// </summary>
        public void Update()
        {
            UpdateFilterCacheInRepository();

            m_partGeneralProperties.Update();
            m_portsGeneralProperties.Update();
            //Once we have our display unit as metric/English, that means we are in check mode and not 
            //ready to save to repository yet, we need to convert everything back to its native unit scale.
            if (IsInNonNativeUnit)
            {
                // Scale factor goes from the display unit back to the native unit, the reverse of
                // the conversion done when entering display mode.
                ConvertPropsUnits(CurrentDisplayUnit, NativeUnit);
            }
            m_partsNonGeneralProperties.Update();
            // Commits everything written above to the repository.
            m_partFamily.Repository.AcceptChanges();
            m_partFamily.CatalogFile.CatalogModified = false;
            m_partFamily.IsNewCreated = false;
            IsModified = false;
        }
        #endregion

        #region Check Method
        /// <summary>
        /// Validates the sets in order and stops at the first failure, so later sets are not
        /// checked once one fails.
        /// </summary>
        public bool Check()
        {

            if (!m_partGeneralProperties.Check())
            {
                return false;
            }

            // Actuators skip the port check.
            if (!IsActuator && !m_portsGeneralProperties.Check())
            {
                return false;
            }

            if (!m_partsNonGeneralProperties.Check())
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Process Properties Units
        /// <summary>
        /// This function is used to convert all number values into another unit (metric or English)
        /// </summary>
        /// <param name="FromUnit"></param>
        /// <param name="ToUnit"></param>
        public void ConvertPropsUnits(Units FromUnit, Units ToUnit)
        {
            // GetScale gives the factor between the two units; a factor of exactly 1.0, such as
            // the same unit on both sides, leaves all values untouched. Only the non-general
            // per-part values are scaled; general and port-general values are not.
            double scale = PartsRepository.NominalDiameter.GetScale(FromUnit, ToUnit);
            if (scale == 1.0)
                return;

            // Each entry holds one part's values, keyed by part GUID.
            foreach (string key in m_partsNonGeneralProperties.Keys)
            {
                PartNonGeneralPropertiesKeyValueCollection KeyValuePairColl = m_partsNonGeneralProperties[key];
                ConvertNonGeneralPortPropsByScale(FromUnit, scale, KeyValuePairColl);
            }
        }

        /// <summary>
        /// Scales one part's values in three passes: part-level values, then each port's values,
        /// then geometry values. Values that cannot be converted to double are left unchanged,
        /// because each conversion sits in an empty catch. Nominal diameters and bolt sizes are
        /// mapped to the alternative size in the other unit system rather than multiplied.
        /// </summary>
        private void ConvertNonGeneralPortPropsByScale(Units FromUnit, double scale, PartNonGeneralPropertiesKeyValueCollection KeyValuePairColl)
        {
            foreach (PartPortProperty propValue in KeyValuePairColl.Values)
            {
                try
                {
                    // A bolt size is held as a nominal-diameter display string and is replaced by
                    // its alternative size. The continue skips numeric scaling even when no
                    // alternative exists. A null value, or a parse that throws, falls through to
                    // the unit check below.
                    if (propValue.Name.Equals(HelperUtils.BoltSize))
                    {
                        if (propValue.PropertyValue != null)
                        {
                            PartsRepository.NominalDiameter ntemp = PartsRepository.NominalDiameter.FromDisplayString(null, propValue.PropertyValue.ToString());
                            PartsRepository.NominalDiameter ntemp2 = ntemp.GetAlternativeND(null);
                            if (!ntemp2.IsNull)
                                propValue.PropertyValue = ntemp2.ToDisplayString(null);
                            continue;
                        }
                    }
                }
                catch
                {
                }

                // Part-level values in the range -9 up to but not including 0 are kept as they
                // are, as geometry offsets are below.
                if (propValue.IsUnitProperty)
                {
                    try
                    {
                        double nPropVal = Convert.ToDouble(propValue.PropertyValue, CultureInfo.InvariantCulture);
                        if (nPropVal < 0 && nPropVal >= -9)
                        {
                            continue;
                        }
                        // Example: with a scale of 2.0, a stored 3.5 becomes 7.0; the new value is
                        // stored as a double, not the original type.
                        nPropVal *= scale;
                        propValue.PropertyValue = nPropVal;
                    }
                    catch
                    {
                    }
                }
            }
            // Second pass: each port's properties, in port order.
            OrderedKeyValueCollection<string, PortNonGeneralProperties> Ports = KeyValuePairColl.Ports;
            foreach (var PortName in Ports.Keys)
            {
                PortNonGeneralProperties PropsOfPort = Ports[PortName];
                foreach (var propName in PropsOfPort.Keys)
                {
                    PartPortProperty propValue = PropsOfPort[propName];
                    object val = propValue.PropertyValue;
                    // Null, DBNull and any value whose text contains either invalid-number
                    // sentinel are skipped, so placeholders survive conversion.
                    if (val == DBNull.Value || val == null ||
                        val.ToString().Contains(Helper.InvalidMetricNumber.ToString()) ||
                        val.ToString().Contains(Helper.InvalidNumber.ToString()))
                    {
                        continue;
                    }
                    // The nominal diameter is read in the system given by FromUnit and replaced by
                    // its alternative size. It keeps the old value when there is no alternative,
                    // and is skipped entirely if conversion throws.
                    if (propName.Equals(HelperUtils.NominalDiameter))
                    {
                        try
                        {
                            double nND = Convert.ToDouble(val, CultureInfo.InvariantCulture);
                            // English selects the imperial reference; any other unit, Unknown
                            // included, selects metric.
                            string RefNDS = (FromUnit == Units.English ? PartsRepository.NominalDiameter.Imperial : PartsRepository.NominalDiameter.Metric);
                            PartsRepository.NominalDiameter nd = new PartsRepository.NominalDiameter(RefNDS, nND);
                            PartsRepository.NominalDiameter result = nd.GetAlternativeND(null);
                            if (result.IsNull)
                                propValue.PropertyValue = val;
                            else
                                propValue.PropertyValue = result.Value;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    // Port values are scaled without the negative-offset exception and without the
                    // rounding used for geometry.
                    if (propValue.IsUnitProperty)
                    {
                        try
                        {
                            double nPropVal = Convert.ToDouble(val, CultureInfo.InvariantCulture);
                            nPropVal *= scale;
                            propValue.PropertyValue = nPropVal;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Third pass: geometry values.
            var Geometries = KeyValuePairColl.Geometries;
            foreach (var propName in Geometries.Keys)
            {
                PartPortProperty propValue = Geometries[propName];
                object val = propValue.PropertyValue;
                if (val == DBNull.Value || val == null ||
                    val.ToString().Contains(Helper.InvalidMetricNumber.ToString()) ||
                    val.ToString().Contains(Helper.InvalidNumber.ToString()))
                {
                    continue;
                }
                if (propValue.IsUnitProperty)
                {
                    try
                    {
                        double nPropVal = Convert.ToDouble(val, CultureInfo.InvariantCulture);
                        //Size is added by offset value which has very high precision.
                        //Values less than -9 mm -86 mm reuired from user to position offset so allowing them.
                        //Values between 0 and -9 mm has no meaning in offset as both sides are at equal no of steps
                        //from 0 so shouldn't be converted.
                        if (nPropVal < 0 && nPropVal >= -9)
                        {
                            continue;
                        }
                        // The -9 to 0 check above runs before scaling, so it applies to the value
                        // in the source unit.
                        nPropVal *= scale;
                        //metric to development and back to metric adds more
                        //precision but what user entered works fine no reason to change
                        //also while calling AddParts and GetPartSize specified values like
                        //868.93699999 would create multiple problems hence rounding is required. 
                        if (scale > 1.0)
                        {
                            // Rounding to 6 decimals only when scaling up; for example 12.0000004
                            // becomes 12.0.
                            nPropVal = Math.Round(nPropVal, 6);    // due to development and back to metric adds precision
                        }
                        propValue.PropertyValue = nPropVal;
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

        //obtain the part size of the part
        public string GetPartSize(string PartGuid)
        {
            // Builds the size label for one part from its ports' nominal diameters joined by "x",
            // for example "4x2". Ports that all share one diameter show it once, so 4, 4, 4 gives
            // "4". A port equal to the part's own size uses the part size display string;
            // otherwise a diameter is built in the current display system. Returns IDS_UNDEFINED
            // when nothing was built; an exception returns whatever text was built before it.
            string sPartSize = string.Empty;
            try
            {
                // Holds a unit-system name, not a numeric factor; English selects imperial, any
                // other unit selects metric.
                var scale = (CurrentDisplayUnit == Units.English ? PartsRepository.NominalDiameter.Imperial : PartsRepository.NominalDiameter.Metric);
                var part = PartsNonGeneralProperties[PartGuid];
                bool allNDAreSame = true;
                // Fixed start index: all ports are walked from the first.
                var i = 0;
                // Compares every port's diameter text with the first port's; one difference clears
                // allNDAreSame.
                for (var index = 0; index < part.Ports.Count - 1; index++)
                {
                    if (part.Ports[0][HelperUtils.NominalDiameter].PropertyValue.ToString() !=
                        part.Ports[index + 1][HelperUtils.NominalDiameter].PropertyValue.ToString())
                    {
                        allNDAreSame = false;
                        break;
                    }
                }

                var dispSizeStrStream = string.Empty;
                // sPartSize collects the text in the display system; dispSizeStrStream collects
                // the repository's stored values for the parentheses added later.
                for (int itPort = i; itPort < part.Ports.Count; itPort++)
                {
                    var nd = part.Ports[itPort][HelperUtils.NominalDiameter].PropertyValue;
                    if (nd != null)
                    {
                        double ndv = 0.0;
                        if (double.TryParse(nd.ToString(), out ndv))
                        {
                            // The invalid-number sentinel stops the walk, and later ports add
                            // nothing.
                            if (ndv == Helper.InvalidNumber)
                                break;

                            // Exact numeric match with the part's own size value.
                            if (part.Size.Value.CompareTo(ndv) == 0)
                            {
                                sPartSize += part.Size.ToDisplayString();
                                dispSizeStrStream += part.Size.ToDisplayString();
                                if (scale.Equals(PartsRepository.NominalDiameter.Imperial))
                                {
                                    // Replaces the imperial unit marker with an inch mark in both
                                    // texts.
                                    sPartSize = sPartSize.Replace(PartsRepository.NominalDiameter.Imperial, "\"");
                                    dispSizeStrStream = dispSizeStrStream.Replace(PartsRepository.NominalDiameter.Imperial, "\"");
                                }
                            }
                            else
                            {
                                PartsRepository.NominalDiameter nD;
                                if (scale.Equals(PartsRepository.NominalDiameter.Imperial))
                                    nD = new PartsRepository.NominalDiameter(PartsRepository.NominalDiameter.Imperial, ndv);
                                else
                                    nD = new PartsRepository.NominalDiameter(PartsRepository.NominalDiameter.Metric, ndv);
                                sPartSize += nD.ToDisplayString();
                                // The stored text comes from the repository part's port, not from
                                // the converted values held in the property set.
                                var parts = Parts[PartGuid];
                                dispSizeStrStream += parts.Ports[itPort].NominalDiameter.ToDisplayString();
                            }

                            // When all diameters match, only the first port is emitted.
                            if (allNDAreSame) break;
                            // No separator is added after the last port.
                            if (itPort < part.Ports.Count - 1)
                            {
                                sPartSize += "x";
                                dispSizeStrStream += "x";
                            }
                        }
                    }
                }
                // An empty result, such as no ports or only null diameters, is shown as the
                // undefined label.
                if (string.IsNullOrEmpty(sPartSize))
                {
                    return Resources.IDS_UNDEFINED;
                }
                //add actual stored values in parentheses.
                if (IsInNonNativeUnit)
                {
                    // Example: display "100" with stored "4\"" gives "100 (4\")".
                    sPartSize = sPartSize + " (" + dispSizeStrStream + ")";
                }
            }
            catch
            {
            }
            return sPartSize;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Set from outside; AttachNewPart, GetPartSize and Update read it to decide whether values
        /// are held in display units.
        /// </summary>
        public bool IsInNonNativeUnit
        {
            get { return m_isInDisplayUnit; }
            set { m_isInDisplayUnit = value; }
        }
        public Units NativeUnit
        {
            get { return m_nativeUnit; }
            set { m_nativeUnit = value; }
        }
        public Units CurrentDisplayUnit
        {
            get { return m_displayUnit; }
            set { m_displayUnit = value; }
        }
        public bool IsModified
        {
            get { return m_isModified; }
            set { m_isModified = value; }
        }
        public bool IsPortChangeHandled
        {
            get { return m_isPortChangeHandled; }
            set { m_isPortChangeHandled = value; }
        }
        public PartFamily PartFamily
        {
            get { return m_partFamily; }
        }
        public FamilyType PartFamilyType
        {
            get { return m_partFamily.PartFamilyType; }
        }
        /// <summary>
        /// Case-insensitive match of the part type against "ValveActuator"; IsBoltSet and IsPipe
        /// follow the same pattern.
        /// </summary>
        public bool IsActuator
        {
            get
            {
                if (String.Compare(PartFamily.PartType, "ValveActuator", true) == 0)
                    return true;
                return false;

            }
        }
        public bool IsBoltSet
        {
            get
            {
                if (String.Compare(PartFamily.PartType, "BoltSet", true) == 0)
                    return true;
                return false;

            }
        }
        public bool IsPipe
        {
            get
            {
                if (String.Compare(PartFamily.PartType, "Pipe", true) == 0)
                    return true;
                return false;

            }
        }
        public int Count
        {
            get { return m_partFamily.Count; }
        }
        /// <summary>
        /// The family's live part collection; AttachNewPart and DetachPart change it directly.
        /// </summary>
        public PartCollection Parts
        {
            get { return m_partFamily.Parts; }
        }

        /// <summary>
        /// To clear Geometry data of a Part
        /// </summary>
        /// <param name="part"> Part Object</param>
        /// <returns></returns>
        private bool ClearPartGeometryData(Part part)
        {
            // Sets every parameter of the part's geometry script to the invalid-number sentinel
            // through the content adapter for the part's domain. It returns false when there is no
            // content manager, domain, adapter or script metadata, and the caller then uses a
            // fallback. The result of setPartGeometryData is returned as is.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            PnP3dContentManager contentManager = PnP3dContentManager.getContentManager();
            if (contentManager == null)
            {
                return false;
            }

            string strDomain = part.Geometry.Domain;
            if (string.IsNullOrEmpty(strDomain))
            {
                return false;
            }

            PnP3dContentAdapter contentAdapter = contentManager.findAdapterByContentDomain(strDomain);
            if (contentAdapter == null)
            {
                return false;
            }

            PnP3dACPScript scriptMeta = contentAdapter.getMetaData(part);
            if (scriptMeta == null)
            {
                return false;
            }


            foreach (var param in scriptMeta.Params)
            {
                // Dictionary.Add throws if two script parameters share a name.
                dict.Add(param.ParamName, Helper.InvalidNumber.ToString());
            }


            return contentAdapter.setPartGeometryData(part, dict);
        }

        #region To Attach New Part
        /// <summary>
        /// To Attach A new part to part family, and copy specified sibling data
        /// </summary>
        /// <param name="siblingPart"></param>
        /// <param name="bCopy"></param>
        /// <param name="newPart"></param>
        /// <returns></returns>
        public bool AttachNewPart(PartsRepository.Part siblingPart, bool bCopy,
            Dictionary<string, object> AddedPropertiesDefaultValue, AddedSizeType type, out PartsRepository.Part newPart)
        {
            // Clones a sibling into a new repository part and clears the sibling's size-specific
            // data. The new part goes at the head of Parts with a matching non-general entry,
            // converted to display units when needed. The out part is null on every false return
            // and when the sibling is null.
            bool bSuccess = true;
            newPart = null;

            if (siblingPart == null)
            {
                // A null sibling counts as success with no part created.
                return true;
            }
            if (m_partFamily.Repository == null)
            {
                return false;
            }
            // AutoAccept is restored in the finally block whether or not the clone succeeds.
            bool oldAutoAcceptFlag = m_partFamily.Repository.AutoAccept;

            m_partFamily.Repository.AutoAccept = false;
            m_partFamily.CatalogFile.UndoRecorder.WriteStartMark("Add part to catalog");
            try
            {
                // The clone keeps the sibling's family id.
                newPart = m_partFamily.CatalogFile.PipePartCatalog.NewPart(siblingPart,
                    siblingPart["PartFamilyId"].SafeToString(), true);
                if (newPart != null)
                {

                    // Acuator, Bolt Set appear to do Not have a part family, so they must have a guid for consistency in the part list           
                    if (IsActuator || IsBoltSet)
                        newPart.PartGuid = Guid.NewGuid().ToString();

                    m_partFamily.CatalogFile.PipePartCatalog.AddPart(newPart);
                }
                else
                {
                    bSuccess = false;
                }
            }
            catch (Exception ex)
            {
                bSuccess = false;
                ex.PrintException(true);
            }
            finally
            {
                m_partFamily.Repository.AutoAccept = oldAutoAcceptFlag;
            }

            if (!bSuccess || newPart == null)
            {
                return false;
            }
            // Resets size-specific values: the long description becomes a placeholder, and weight
            // is cleared only when the sibling had one.
            newPart[HelperUtils.PartSizeLongDesc] = Resources.IDS_NEW_PART_REQUIRED;
            if (siblingPart[HelperUtils.Weight].SafeToString().Trim() != String.Empty)
                newPart[HelperUtils.Weight] = DBNull.Value;
            foreach (PartsRepository.Port port in newPart.Ports)
            {
                // Port diameters are set to the sentinel, so they are skipped by unit conversion
                // and stop GetPartSize until the user enters them.
                port[HelperUtils.NominalDiameter] = Helper.InvalidNumber;
                port[HelperUtils.OuterDiameter] = Helper.InvalidNumber;
            }

            // Apply the default values of the added properties to the new part
            if (type == default(AddedSizeType) && AddedPropertiesDefaultValue.Count > 0)
            {
                // Defaults apply only when the size type is its default value and defaults were
                // given; keys the part does not define are skipped.
                foreach (string key in AddedPropertiesDefaultValue.Keys)
                {
                    if (newPart.GetPropertyDesc(key) != null)
                    {
                        newPart[key] = AddedPropertiesDefaultValue[key];

                    }
                }
            }

            // When not copying, geometry parameters are blanked. If that fails, the sibling's
            // geometry parameter definition is written onto the new part.
            if (!bCopy)
            {
                if (!ClearPartGeometryData(newPart))
                {
                    newPart[HelperUtils.ContentGeometryParamDefinition] =
                        siblingPart[HelperUtils.ContentGeometryParamDefinition];
                }
            }

            // Placing the part at the head makes it the first entry.
            Parts.InsertToHead(newPart);
            // The entry is built from native-unit part values. In display mode it is scaled from
            // native to display units so it matches the entries already converted.
            var newPartProps = new PartNonGeneralPropertiesKeyValueCollection(newPart);

            if (IsInNonNativeUnit)
            {
                //To convert all number values into another unit (metric or English)
                double scale = PartsRepository.NominalDiameter.GetScale(NativeUnit, CurrentDisplayUnit);
                if (scale != 1.0)
                {
                    ConvertNonGeneralPortPropsByScale(NativeUnit, scale, newPartProps);
                }
            }
            // Keyed by the new part's GUID, which for actuators and bolt sets is the one generated
            // above.
            m_partsNonGeneralProperties.Add(newPart.PartGuid, newPartProps);

            IsModified = true;
            return true;
        }
        #endregion

        #region To Detach Part
        /// <summary>
        /// To detach a old part from part family
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public bool DetachPart(Part part)
        {
            // Removes the part from Parts and from the property set first. It then deletes every
            // repository row of the part's class whose PnPID matches. The local removal is not
            // reverted when the repository delete throws; in that case the method returns false.
            if (part == null)
            {
                return false;
            }
            if (m_partFamily.Repository == null)
            {
                return false;
            }

            Parts.Remove(part);
            m_partsNonGeneralProperties.Remove(part.PartGuid);

            bool bSuccess = true;
            bool oldAutoAcceptFlag = m_partFamily.Repository.AutoAccept;

            m_partFamily.Repository.AutoAccept = false;
            m_partFamily.CatalogFile.UndoRecorder.WriteStartMark("Remove part from catalog");
            try
            {
                Part tempPart = null;
                string className = (part[HelperUtils.PnPClassName]).ToString();

                string id = (part[PnPDatabase.PnPID]).ToString();
                // Filter text of the form "<PnPID column> = <id>", using the part's own id.
                string query = String.Format("{0} = {1}", PnPDatabase.PnPID, id);
                var partQueryResults = m_partFamily.Repository.SelectParts(className, query);
                while ((tempPart = partQueryResults.NextPart()) != null)
                {
                    tempPart.Delete();
                    // IsModified is set only when at least one row is deleted.
                    IsModified = true;
                }
                partQueryResults.Dispose();
            }
            catch (Exception ex)
            {
                bSuccess = false;
                ex.PrintException(true);
            }
            finally
            {
                m_partFamily.Repository.AutoAccept = oldAutoAcceptFlag;
            }
            if (!bSuccess)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Property Pages
        public PartGeneralProperties PartGeneralProperties
        {
            get { return m_partGeneralProperties; }
        }
        public PortsGeneralProperties PortsGeneralProperties
        {
            get { return m_portsGeneralProperties; }
        }
        public OrderedKeyValueCollection<string, PartNonGeneralPropertiesKeyValueCollection>
            PartsNonGeneralProperties
        {
            get { return m_partsNonGeneralProperties; }
        }
        #endregion

        public bool IsNewPartFamily
        {
            get
            {
                // True when either this wrapper or the family marks the family as new.
                return m_bNewPartFamily || PartFamily.IsNewCreated;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates one repository part per size item, with nominal and outer diameter, end type and
        /// units on each port. Nozzles and supports use the generic class, and the chosen class
        /// name is stored as the subtype. All parts are built before any is added, so an exception
        /// while building adds none. Parts, the property sets and IsModified are left as they are.
        /// </summary>
        public bool CreatPartSize(Plant3DParametricPropertiesCollection propsOfNewComponent)
        {
            if (m_partFamily.Repository == null)
            {
                return false;
            }
            PartsRepository.Part newPart = null;
            bool bSuccess = true;
            bool oldAutoAcceptFlag = m_partFamily.Repository.AutoAccept;

            m_partFamily.Repository.AutoAccept = false;
            m_partFamily.CatalogFile.UndoRecorder.WriteStartMark("Add part to catalog");
            // The direct casts throw InvalidCastException if these entries are not strings.
            string category = (string)propsOfNewComponent[HelperUtils.PartCategory];
            string className = (string)propsOfNewComponent[HelperUtils.PnPClassName];
            string partSubType = string.Empty;
            bool isNozzle = category == HelperUtils.Nozzles;
            bool isSupport = category == HelperUtils.Supports;
            if (isNozzle || isSupport)
            {
                partSubType = className;
                className = isNozzle ? HelperUtils.Nozzle : HelperUtils.Support;
            }
            if (isSupport) //Set End Type as Unknown for Support as n/a type is not supported
                //for the class (reference: HelperUtils.GetDefaultEndType)
                propsOfNewComponent.Update(HelperUtils.EndType, HelperUtils.UndefinedET);

            System.Collections.ArrayList newParts = new System.Collections.ArrayList();
            try
            {
                //Create multiple sizes by looping on Nominal Diameter.
                foreach (NominalDiameter nD in propsOfNewComponent.SizeItems())
                {
                    newPart = m_partFamily.CatalogFile.PipePartCatalog.NewPart(
                        className);

                    if (newPart != null)
                    {
                        // Every new part is linked to this family's GUID and marked with the "P3D"
                        // content domain, plus the component's script and parameter definition.
                        newPart[HelperUtils.PartFamilyId] = m_partFamily.PartFamilyGUID;
                        newPart[HelperUtils.PartCategory] = category;
                        newPart[HelperUtils.ContentDomain] = "P3D";
                        if (!string.IsNullOrEmpty(partSubType))
                            newPart[HelperUtils.PartSubType] = partSubType;

                        newPart[HelperUtils.ShortDescription] = propsOfNewComponent[HelperUtils.ShortDescription];
                        newPart[HelperUtils.ContentGeometryTemplate] = propsOfNewComponent.P3dParametricScript;
                        newPart[HelperUtils.ContentGeometryParamDefinition] =
                            propsOfNewComponent.P3dGeometryParamDefinition;

                        #region Port Queries

                        // Ports are named "S1" to "Sn" from this count; actuators and bolt sets
                        // create a single port regardless.
                        int nPortCount = propsOfNewComponent.PortCount;
                        newPart[HelperUtils.ConnectionPortCount] = nPortCount;
                        newPart[HelperUtils.PartSizeLongDesc] =
                            Resources.IDS_NEW_PARTSIZE; //Create default port records

                        if (propsOfNewComponent.IsActuator)
                        {
                            string temp = (string)propsOfNewComponent["OperatorType"];
                            // An empty operator type defaults to "Manual".
                            if (string.IsNullOrEmpty(temp))
                                temp = "Manual";

                            string operatorTypeHandwheelExist = (string)propsOfNewComponent["ActuatorType"];

                            newPart["OperatorType"] = temp;
                            newPart["ActuatorType"] = operatorTypeHandwheelExist;

                            // The actuator port gets only a record id and length unit, with no
                            // diameter or end type.
                            var port = newPart.NewPort("S" + 1);
                            string PortRecordId = Guid.NewGuid().ToString();
                            port[HelperUtils.SizeRecordId] = PortRecordId;
                            port[HelperUtils.LengthUnit] = nD.Units;
                            newPart.Ports.Add(port);
                        }
                        else if (propsOfNewComponent.IsBoltSet)
                        {
                            var port = newPart.NewPort("S" + 1);
                            string portRecordId = Guid.NewGuid().ToString();
                            port[HelperUtils.SizeRecordId] = portRecordId;
                            port[HelperUtils.EndType] = propsOfNewComponent[HelperUtils.EndType];
                            port[HelperUtils.NominalDiameter] = nD.Value;
                            port[HelperUtils.OuterDiameter] = Helper.InvalidNumber;
                            port[HelperUtils.NominalUnit] = nD.Units;
                            port[HelperUtils.LengthUnit] = nD.Units;
                            newPart.Ports.Add(port);
                        }
                        else
                        {
                            for (int j = 1; j <= nPortCount; j++)
                            {
                                var port = newPart.NewPort("S" + j);
                                // For nozzles, ports after the first get "BV"; with two ports, S1
                                // takes the component end type and S2 gets "BV".
                                port[HelperUtils.EndType] = (isNozzle && j > 1 ? "BV" : propsOfNewComponent[HelperUtils.EndType]);
                                string portRecordId = Guid.NewGuid().ToString();
                                // Each port gets its own GUID as its size record id.
                                port[HelperUtils.SizeRecordId] = portRecordId;
                                port[HelperUtils.NominalDiameter] = nD.Value;
                                // Outer diameter starts as the invalid-number sentinel.
                                port[HelperUtils.OuterDiameter] = Helper.InvalidNumber;
                                port[HelperUtils.NominalUnit] = nD.Units;
                                port[HelperUtils.LengthUnit] = nD.Units;
                                newPart.Ports.Add(port);
                            }
                        }

                        #endregion
                        newParts.Add(newPart);
                    }
                }

                // Parts are added only after all sizes are built.
                foreach (PartsRepository.Part part in newParts)
                {
                    m_partFamily.CatalogFile.PipePartCatalog.AddPart(part);
                }
            }
            catch (Exception ex)
            {
                bSuccess = false;
                ex.PrintException(true);
            }
            finally
            {
                m_partFamily.Repository.AutoAccept = oldAutoAcceptFlag;
            }

            return bSuccess;
        }
        /// <summary>
        /// Same flow as the parametric overload, but parts use the "BLK" content domain and carry
        /// no geometry script fields. An actuator gets exactly one part and ignores the size items.
        /// A null from NewPart returns false before any part in the loop is added, and the finally
        /// block still restores AutoAccept.
        /// </summary>
        public bool CreatPartSize(CustomGeometryPropertiesCollection propsOfNewComponent)
        {
            if (m_partFamily.Repository == null)
            {
                return false;
            }
            PartsRepository.Part newPart = null;
            bool bSuccess = true;
            bool oldAutoAcceptFlag = m_partFamily.Repository.AutoAccept;

            m_partFamily.Repository.AutoAccept = false;
            m_partFamily.CatalogFile.UndoRecorder.WriteStartMark("Add part to catalog");
            string category = (string)propsOfNewComponent[HelperUtils.PartCategory];
            string className = (string)propsOfNewComponent[HelperUtils.PnPClassName];
            string partSubType = string.Empty;
            bool isNozzle = category == HelperUtils.Nozzles;
            bool isSupport = category == HelperUtils.Supports;
            if (isNozzle || isSupport)
            {
                partSubType = className;
                className = isNozzle ? HelperUtils.Nozzle : HelperUtils.Support;
            }
            if (isSupport) //Set End Type as Unknown for Support as n/a type is not supported
                //for the class (reference: HelperUtils.GetDefaultEndType)
                propsOfNewComponent.Update(HelperUtils.EndType, HelperUtils.UndefinedET);
            System.Collections.ArrayList newParts = new System.Collections.ArrayList();
            try
            {
                if (propsOfNewComponent.IsActuator)
                {
                    newPart = m_partFamily.CatalogFile.PipePartCatalog.NewPart(
                        className);

                    if (newPart == null)
                    {
                        return false;
                    }


                    newPart[HelperUtils.PartFamilyId] = m_partFamily.PartFamilyGUID;
                    newPart[HelperUtils.PartCategory] = category;
                    newPart[HelperUtils.ContentDomain] = "BLK";
                    if (!string.IsNullOrEmpty(partSubType))
                        newPart[HelperUtils.PartSubType] = partSubType;

                    newPart[HelperUtils.ShortDescription] = propsOfNewComponent[HelperUtils.ShortDescription];

                    string temp = (string)propsOfNewComponent["OperatorType"];
                    if (string.IsNullOrEmpty(temp))
                        temp = "Manual";

                    string operatorTypeHandwheelExist = (string)propsOfNewComponent["ActuatorType"];

                    newPart["OperatorType"] = temp;
                    newPart["ActuatorType"] = operatorTypeHandwheelExist;

                    var port = newPart.NewPort("S" + 1);
                    string PortRecordId = Guid.NewGuid().ToString();
                    port[HelperUtils.SizeRecordId] = PortRecordId;
                    // The length unit comes from the size range: English selects imperial, any
                    // other unit selects metric.
                    port[HelperUtils.LengthUnit] = (propsOfNewComponent.SizeRange.Unit == Units.English ? PartsRepository.NominalDiameter.Imperial : PartsRepository.NominalDiameter.Metric);
                    newPart.Ports.Add(port);

                    // An actuator is added immediately, since only one part is created.
                    m_partFamily.CatalogFile.PipePartCatalog.AddPart(newPart);
                }
                else
                {
                    //Create multiple sizes by looping on Nominal Diameter.
                    foreach (NominalDiameter nD in propsOfNewComponent.SizeItems())
                    {
                        newPart = m_partFamily.CatalogFile.PipePartCatalog.NewPart(
                        className);

                        if (newPart == null)
                        {
                            return false;
                        }

                        newPart[HelperUtils.PartFamilyId] = m_partFamily.PartFamilyGUID;
                        newPart[HelperUtils.PartCategory] = category;
                        newPart[HelperUtils.ContentDomain] = "BLK";
                        if (!string.IsNullOrEmpty(partSubType))
                            newPart[HelperUtils.PartSubType] = partSubType;

                        newPart[HelperUtils.ShortDescription] = propsOfNewComponent[HelperUtils.ShortDescription];


                        #region Port Queries

                        int nPortCount = propsOfNewComponent.PortCount;
                        newPart[HelperUtils.ConnectionPortCount] = nPortCount;
                        newPart[HelperUtils.PartSizeLongDesc] =
                            Resources.IDS_NEW_PARTSIZE; //Create default port records


                        for (int j = 1; j <= nPortCount; j++)
                        {
                            var port = newPart.NewPort("S" + j);
                            // Same port rule as the parametric overload: nozzle ports after the
                            // first get "BV".
                            port[HelperUtils.EndType] = (isNozzle && j > 1 ? "BV" : propsOfNewComponent[HelperUtils.EndType]);
                            string portRecordId = Guid.NewGuid().ToString();
                            port[HelperUtils.SizeRecordId] = portRecordId;
                            port[HelperUtils.NominalDiameter] = nD.Value;
                            port[HelperUtils.OuterDiameter] = Helper.InvalidNumber;
                            port[HelperUtils.NominalUnit] = nD.Units;
                            port[HelperUtils.LengthUnit] = nD.Units;
                            newPart.Ports.Add(port);
                        }


                        #endregion
                        newParts.Add(newPart);
                    }

                    // Parts are added only after every size has been built.
                    foreach (PartsRepository.Part part in newParts)
                    {
                        m_partFamily.CatalogFile.PipePartCatalog.AddPart(part);
                    }
                }


            }
            catch (Exception ex)
            {
                bSuccess = false;
                ex.PrintException(true);
            }
            finally
            {
                m_partFamily.Repository.AutoAccept = oldAutoAcceptFlag;
            }

            return bSuccess;
        }
        #endregion
    }
    #endregion
}
