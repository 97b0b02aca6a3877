/*
 * Stores component properties as a name-to-value dictionary, with helpers to upsert, list and read
 * them and typed wrappers for a geometry script and a parameter definition kept under HelperUtils
 * keys. SizeRange holds a unit and a From/To nominal diameter pair. Each derived collection owns
 * one SizeRange and turns it into the matching entries of NominalDiameterMap.DefaultMap. The two
 * derived classes repeat the same size filter and the same actuator and bolt-set flags.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PartsRepository;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class SizeRange
    {
        public Units       Unit { get; set; }
        public NominalDiameter From { get; set; }
        public NominalDiameter To { get; set; }
    }
    public class PropertiesCollection
    {
        #region Data retrieval helper methods.
        public void Update(string property, object value)
        {
            // Null or empty names are ignored without error; any other name is inserted or
            // overwritten, so each name holds at most one value.
            if ( string.IsNullOrEmpty(property) ) return;

            if (!m_properites.ContainsKey(property))
            {
                m_properites.Add(property, value);
            }
            else
            {
                m_properites[property] = value;
            }
        }

        /// <summary>
        /// Returns a new list of the names in dictionary enumeration order, so changing the list
        /// does not change the collection.
        /// </summary>
        public ArrayList PropertyNames()
        {
            ArrayList propNames = new ArrayList();
            foreach (string key in m_properites.Keys)
            {
                propNames.Add(key);
            }
            return propNames;
        }

        /// <summary>
        /// A missing name gives null, just as a stored null does; the dictionary compares names
        /// case-sensitively, and a null name throws ArgumentNullException from ContainsKey.
        /// </summary>
        public object GetPropertyValue(string property)
        {
            if (!m_properites.ContainsKey(property))
            {
                return null;
            }
            return m_properites[property];
        }

        // The indexer will return the value if the key has one or else null
        public object this[string property]
        {
            get
            {
                // Uses the same lookup as GetPropertyValue; the indexer is read-only, so writes go
                // through Update.
                if (!m_properites.ContainsKey(property))
                {
                    return null;
                }
                return m_properites[property];
            }
        }

        #endregion

        #region Functional methods
        public string P3dParametricScript
        {
            // Returns null when the key is absent, and throws InvalidCastException if a non-string
            // value was stored under the key through Update.
            get { return (string)GetPropertyValue( HelperUtils.ContentGeometryTemplate ); }
            set { Update( HelperUtils.ContentGeometryTemplate, value ); }
        }

        /// <summary>
        /// PortCount is a plain auto-property that is not kept in the dictionary, so PropertyNames
        /// never lists it.
        /// </summary>
        public int PortCount { get; set; }

        public string P3dGeometryParamDefinition
        {
          get { return (string)GetPropertyValue(HelperUtils.ContentGeometryParamDefinition); }
          set { Update(HelperUtils.ContentGeometryParamDefinition, value); }
        }

        protected Dictionary<string, object> m_properites = new Dictionary<string, object>();
        #endregion
    }

    public class Plant3DParametricPropertiesCollection : PropertiesCollection
    {
        /// <summary>
        /// There is only a getter, but the returned SizeRange is mutable, so callers set Unit, From
        /// and To on this shared instance.
        /// </summary>
        public SizeRange SizeRange
        {
            get { return m_sizeRange; }
        }
        public List<NominalDiameter> SizeItems()
        {
            List<NominalDiameter> ndList = new List<NominalDiameter>();
            // A bound within 0.01 of zero counts as unset and yields an empty list.
            if ( (System.Math.Abs( m_sizeRange.From.Value ) < 0.01 ) || ( System.Math.Abs( m_sizeRange.To.Value ) < 0.01 ) ) return ndList  ;

            Units unit = m_sizeRange.Unit;
            foreach (NominalDiameterMapEntry nd in NominalDiameterMap.DefaultMap)
            {
                // A unit other than Imperial or Metric skips every entry, so the result is empty.
                if (unit != Units.Imperial && unit != Units.Metric)
                {
                    continue;
                }
                // Units are compared case-insensitively against the NominalDiameter unit names.
                if (unit == Units.Imperial && string.Compare(nd.ND.Units, NominalDiameter.Imperial, true) != 0)
                {
                    continue;
                }
                if (unit == Units.Metric && string.Compare(nd.ND.Units, NominalDiameter.Metric, true) != 0)
                {
                    continue;
                }
                // Both bounds are inclusive within 0.01. For example, with From 2 and To 6, the
                // entry 2 is kept because 2.01 > 2, the entry 6 is kept because 5.99 < 6, and 1.5
                // and 8 are dropped. The output order follows DefaultMap.
                if (nd.ND.Value + 0.01 > m_sizeRange.From.Value)
                {
                    if (nd.ND.Value - 0.01 < m_sizeRange.To.Value)
                    {
                        ndList.Add(nd.ND);
                    }
                }
            }
            return ndList;
        }

        public bool IsActuator
        {
            get;
            set;
        }
        public bool IsBoltSet
        {
            get;
            set;
        }

        private SizeRange m_sizeRange  = new SizeRange();

    }

    /// <summary>
    /// Has the same flags and size filter as Plant3DParametricPropertiesCollection, but is a
    /// separate type with its own SizeRange.
    /// </summary>
    public class CustomGeometryPropertiesCollection : PropertiesCollection
    {
        public bool IsActuator
        {
            get;
            set;
        }
        public bool IsBoltSet
        {
            get;
            set;
        }

        public SizeRange SizeRange
        {
            get { return m_sizeRange; }
        }

        public List<NominalDiameter> SizeItems()
        {
            List<NominalDiameter> ndList = new List<NominalDiameter>();
            // As in the parametric version, a From or To value within 0.01 of zero returns an
            // empty list.
            if ( ( Math.Abs( m_sizeRange.From.Value ) < 0.01 ) || ( Math.Abs( m_sizeRange.To.Value ) < 0.01 ) ) return ndList;

            Units unit = m_sizeRange.Unit;
            foreach( NominalDiameterMapEntry nd in NominalDiameterMap.DefaultMap )
            {
                if( unit != Units.Imperial && unit != Units.Metric )
                {
                    continue;
                }
                if( unit == Units.Imperial && string.Compare( nd.ND.Units, NominalDiameter.Imperial, true ) != 0 )
                {
                    continue;
                }
                if (unit == Units.Metric && string.Compare( nd.ND.Units, NominalDiameter.Metric, true) != 0)
                {
                    continue;
                }
                // Keeps entries from From - 0.01 to To + 0.01, both ends excluded, so values equal
                // to either bound are kept.
                if( nd.ND.Value + 0.01 > m_sizeRange.From.Value )
                {
                    if (nd.ND.Value - 0.01 < m_sizeRange.To.Value )
                    {
                        ndList.Add( nd.ND );
                    }
                }
            }
            return ndList;
        }
        private SizeRange m_sizeRange  = new SizeRange();
    }
}
