/*
 * Supplies the fixed choice lists for the component editor. These are the categories allowed for a
 * catalog type and geometry kind, the component names in each category, and lazily built lists of
 * end types, facings and weight units. Category and component lists are rebuilt on every call. The
 * end-type, facing and unit lists are created once and cached in static fields, so all callers
 * share the same ArrayList instance. ComponentList matches against category names that
 * GetCatagoryList returns, such as Fittings and Valves.
 */
using System.Collections;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PartsRepository;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public static class PropertiesLists
    {
        public static ArrayList GetCatagoryList(string catalogType, NewCompGeometryType type)
        {
            ArrayList catalogs = new ArrayList();

            // Stores the most recent catalog type in static state that all callers share.
            if (m_catalogType != catalogType)
            {
                m_catalogType = catalogType;
            }

            // Equipment and PipeSupports are checked before the geometry kind, so each yields a
            // single category whatever the type is.
            if (catalogType == HelperUtils.Equipment)
            {
                catalogs = new ArrayList(new string[] { HelperUtils.Nozzles });
            }
            else if (catalogType == HelperUtils.PipeSupports)
            {
                catalogs = new ArrayList(new string[] { HelperUtils.Supports });
            }
            else if ( type == NewCompGeometryType.eCustomGeometry )
            {
                // Custom geometry offers the parametric categories without Fasteners and Pipe.
                catalogs = new ArrayList(new string[] { "Fittings", "Miscellaneous", "Olet", "Flanges", "Valves", "Actuators", "Instruments" });
            }
            else if (type == NewCompGeometryType.eParametricGeometry)
            {
                catalogs = new ArrayList(new string[] { "Fittings", "Miscellaneous", "Olet", "Fasteners", "Flanges", "Pipe", "Valves", "Actuators", "Instruments" });
            }

            // The list is empty for any other catalog type combined with a geometry kind that is
            // neither custom nor parametric.
            return catalogs;
        }
        /// <summary>
        /// Categories are matched by exact, case-sensitive string equality, and an unknown category
        /// returns an empty list. Entries come from ComponentEditorHelperRes, so the displayed text
        /// follows those resources.
        /// </summary>
        public static ArrayList ComponentList(string category, NewCompGeometryType type)
        {
            ArrayList components = new ArrayList();

            if ("Fittings" == category)
            {
                string[] compList = { ComponentEditorHelperRes.CEH_FTTG_ELBOW, ComponentEditorHelperRes.CEH_FTTG_COUPLING, ComponentEditorHelperRes.CEH_FTTG_CROSS,
                                      ComponentEditorHelperRes.CEH_FTTG_CROSSOVER, ComponentEditorHelperRes.CEH_FTTG_LATERAL, ComponentEditorHelperRes.CEH_FTTG_NIPPLE,
                                      ComponentEditorHelperRes.CEH_FTTG_REDUCER, ComponentEditorHelperRes.CEH_FTTG_SWAGE, ComponentEditorHelperRes.CEH_FTTG_SLEEVE,
										              ComponentEditorHelperRes.CEH_FTTG_TEE, ComponentEditorHelperRes.CEH_FTTG_WYE
                };
                components.AddRange(compList);
            }
            else if (HelperUtils.Nozzles == category)
            {
                string[] compList = { ComponentEditorHelperRes.CEH_NOZZ_STRAIGHT_NOZZLE, ComponentEditorHelperRes.CEH_NOZZ_BENT_NOZZLE, ComponentEditorHelperRes.CEH_NOZZ_VENT_NOZZLE,
                                      ComponentEditorHelperRes.CEH_NOZZ_MANHANDWAY
                };
                components.AddRange( compList );
            }
            else if ( "Miscellaneous" == category )
            {
                string[] compList = { ComponentEditorHelperRes.CEH_MISC_BLEEDRING, ComponentEditorHelperRes.CEH_MISC_BLINDDISK, ComponentEditorHelperRes.CEH_MISC_CAP, ComponentEditorHelperRes.CEH_MISC_ORIFICEPLATE, ComponentEditorHelperRes.CEH_MISC_PLUG, ComponentEditorHelperRes.CEH_MISC_SPACERDISK, ComponentEditorHelperRes.CEH_MISC_SPECTACLEBLIND, ComponentEditorHelperRes.CEH_MISC_STRAINER };
                components.AddRange( compList );
            }
            else if ("Olet" == category)
            {
                string[] compList = { ComponentEditorHelperRes.CEH_OLET_OLET, ComponentEditorHelperRes.CEH_OLET_ELBOWSIDE, ComponentEditorHelperRes.CEH_OLET_TEESIDE };
                components.AddRange(compList);
            }
            else if ("Fasteners" == category)
            {
                // Custom geometry gets the same fastener list as parametric geometry, minus the
                // bolt set.
                if ( type == NewCompGeometryType.eCustomGeometry )
                {   // Boltsets are not offered for custom geometry
                     string[] compList = { ComponentEditorHelperRes.CEH_FAST_CLAMP, ComponentEditorHelperRes.CEH_FAST_COLLAR, ComponentEditorHelperRes.CEH_FAST_GASKET, ComponentEditorHelperRes.CEH_FAST_GLAND, ComponentEditorHelperRes.CEH_FAST_STUBEND, ComponentEditorHelperRes.CEH_FAST_BACKING_RING, ComponentEditorHelperRes.CEH_FAST_REINFORCEMENT_RING };
                    components.AddRange(compList);
                }
                else
                {
                    string[] compList = { ComponentEditorHelperRes.CEH_FAST_BOLTSET, ComponentEditorHelperRes.CEH_FAST_CLAMP, ComponentEditorHelperRes.CEH_FAST_COLLAR, ComponentEditorHelperRes.CEH_FAST_GASKET, ComponentEditorHelperRes.CEH_FAST_GLAND, ComponentEditorHelperRes.CEH_FAST_STUBEND, ComponentEditorHelperRes.CEH_FAST_BACKING_RING, ComponentEditorHelperRes.CEH_FAST_REINFORCEMENT_RING };
                    components.AddRange(compList);
                }
            }
            else if ("Flanges" == category)
            {
                string[] compList = { ComponentEditorHelperRes.CEH_FLNG_FLANGE, ComponentEditorHelperRes.CEH_FLNG_BLIND };
                components.AddRange( compList );
            }
            else if ("Pipe" == category)
            {
                // Pipe yields its single entry only for parametric geometry and otherwise an empty
                // list, which fits GetCatagoryList offering Pipe only for parametric geometry.
                if ( type == NewCompGeometryType.eParametricGeometry )
                {   // Plant3d Parametric only feature
                    string[] compList = { ComponentEditorHelperRes.CEH_PIPE_PIPE };
                    components.AddRange( compList );
                }
            }
            else if ("Valves" == category)
            {
                string[] compList = { ComponentEditorHelperRes.CEH_VALV_VALVE, ComponentEditorHelperRes.CEH_VALV_VALVEBODY };
                components.AddRange( compList );
            }
            else if ("Actuators" == category)
            {
                string[] compList = { ComponentEditorHelperRes.CEH_ACTU_VALVEACTUATOR };
                components.AddRange( compList );
            }
            else if ("Supports" == category)
            {
                string[] compList = { ComponentEditorHelperRes.CEH_SPPT_SUPPORT, ComponentEditorHelperRes.CEH_SPPT_VERTICAL, ComponentEditorHelperRes.CEH_SPPT_TRAPEZEBAR, ComponentEditorHelperRes.CEH_SPPT_DUMMYLEG };
                components.AddRange( compList );
            }
            else if ("Instruments" == category)
            {
        string[] compList = {ComponentEditorHelperRes.CEH_INST_INSTRUMENT };
                components.AddRange( compList );
            }

            return components;
        }

        public static ArrayList EndTypeList
        {
            get
            {
                // The list is built once on first access; if P3dEndConditionsUtils.Instance is
                // null at that moment, the cached empty list stays empty for every later caller.
                if (m_EndTypes == null)
                {
                    m_EndTypes = new ArrayList();
                    P3dEndConditionsConfiguration endcfg = P3dEndConditionsUtils.Instance;
                    if (endcfg != null)
                    {
                        foreach (P3dEndCondition name in endcfg.EndConditions)
                        {
                            // Only the Name of each end condition is kept, in configuration order.
                            m_EndTypes.Add(name.Name);
                        }
                    }
                }
                return m_EndTypes;
            }
        }
        public static ArrayList FacingList
        {
            get
            {
                if (m_Facings == null)
                {
                    // Three fixed facing codes are returned; the list is shared, so an item one
                    // caller adds or removes is seen by every later caller.
                    m_Facings = new ArrayList(new string[] { "FF", "RF", "RTJ" });
                }
                return m_Facings;
            }
        }

        public static ArrayList WeightUnitList
        {
            get
            {
                if (m_WeightUnits == null)
                {
                    // Weight units have the imperial unit first and the metric unit second.
                    m_WeightUnits = new ArrayList(new string[] { "LB", "KG"});
                }
                return m_WeightUnits;
            }
        }

        public static ArrayList LinearWeightUnitList
        {
            get
            {
                if (m_LinearWeightUnits == null)
                {
                    // Linear weight units follow the same imperial-then-metric order as
                    // WeightUnitList.
                    m_LinearWeightUnits = new ArrayList(new string[] { "LB/FT", "KG/M" });
                }
                return m_LinearWeightUnits;
            }
        }

        #region Member Data
        private static string m_catalogType            = string.Empty;
        /// <summary>
        /// The null values mark lists that have not been built yet; each property fills its list on
        /// first read.
        /// </summary>
        private static ArrayList m_EndTypes            = null;
        private static ArrayList m_Facings             = null;
        private static ArrayList m_WeightUnits         = null;
        private static ArrayList m_LinearWeightUnits   = null;

        #endregion
    }
}
