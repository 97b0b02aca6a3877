// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): units, nominal diameters and the
// imperial/metric size map.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>Unit systems of a spec or catalog; Imperial is another name of English.</summary>
    public enum Units
    {
        Unknown = 0,
        None = Unknown,
        English = 1,
        Imperial = English,
        Inch = English,
        @in = English,
        Metric = 2,
        Millimeter = Metric,
        mm = Metric,
        Mixed = 3,
        /// <summary>Sizes in the unit each part was made in.</summary>
        OriginatingValue = 4,
        // the names the editor's unit menu gives them
        eUnknown = Unknown,
        eImperial = English,
        eMetric = Metric
    }

    /// <summary>
    /// A nominal diameter: a value and its unit string ("in" or "mm"). An instance without unit is the null size.
    /// </summary>
    public class NominalDiameter
    {
        public const string Imperial = "in";
        public const string Metric = "mm";

        private readonly string m_units;
        private readonly double m_value;

        public NominalDiameter(string units, double value)
        {
            m_units = units;
            m_value = value;
        }

        /// <summary>A size given by its value alone, as a branch table row names it.</summary>
        public NominalDiameter(double value)
            : this(null, value)
        {
        }

        /// <summary>Orders sizes by value.</summary>
        public int CompareTo(NominalDiameter other)
        {
            return m_value.CompareTo(other.m_value);
        }

        public static NominalDiameter Null
        {
            get { return new NominalDiameter(null, 0.0); }
        }

        public string Units
        {
            get { return m_units; }
        }

        public double Value
        {
            get { return m_value; }
        }

        public bool IsNull
        {
            get { return string.IsNullOrEmpty(m_units); }
        }

        /// <summary>Factor that turns a length in the first unit system into the second one.</summary>
        public static double GetScale(Units fromUnit, Units toUnit)
        {
            if (fromUnit == global::Autodesk.ZenlaTro.PartsRepository.Units.English && toUnit == global::Autodesk.ZenlaTro.PartsRepository.Units.Metric)
                return 25.4;
            if (fromUnit == global::Autodesk.ZenlaTro.PartsRepository.Units.Metric && toUnit == global::Autodesk.ZenlaTro.PartsRepository.Units.English)
                return 1.0 / 25.4;
            return 1.0;
        }

        /// <summary>The size of the other unit system that the default map pairs with this one; the null size when none.</summary>
        public NominalDiameter GetAlternativeND()
        {
            return GetAlternativeND(NominalDiameterMap.DefaultMap);
        }

        /// <summary>The size of the other unit system that the map pairs with this one; the null size when none.</summary>
        public NominalDiameter GetAlternativeND(NominalDiameterMap map)
        {
            if (IsNull)
                return Null;
            foreach (NominalDiameterMapEntry entry in map ?? NominalDiameterMap.DefaultMap)
            {
                if (entry.ND.Equals(this))
                    return entry.AlternativeND;
            }
            return Null;
        }

        /// <summary>The value with its unit, e.g. "2in" or "50mm"; empty for the null size.</summary>
        public string ToDisplayString()
        {
            if (IsNull)
                return string.Empty;
            return m_value.ToString("0.###", CultureInfo.InvariantCulture) + m_units;
        }

        public string ToDisplayString(NominalDiameterMap map)
        {
            return ToDisplayString();
        }

        /// <summary>
        /// The size in the unit system (the map's paired size when it is of the other one), with or without its unit;
        /// empty for the null size.
        /// </summary>
        public string ToDisplayString(NominalDiameterMap map, Units units, bool withUnit)
        {
            string wanted = units == global::Autodesk.ZenlaTro.PartsRepository.Units.Metric ? Metric : units == global::Autodesk.ZenlaTro.PartsRepository.Units.English ? Imperial : m_units;
            NominalDiameter size = IsNull || string.Compare(m_units, wanted, true) == 0 ? this : GetAlternativeND(map);
            if (size.IsNull)
                return string.Empty;
            return withUnit ? size.ToDisplayString() : size.m_value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>Reads "2in", "2\"", "2 in" or "50mm"; a plain number takes the map's first unit system.</summary>
        public static NominalDiameter FromDisplayString(NominalDiameterMap map, string text)
        {
            if (string.IsNullOrEmpty(text))
                return Null;
            string s = text.Trim();
            string units = null;
            if (s.EndsWith("\""))
            {
                units = Imperial;
                s = s.Substring(0, s.Length - 1);
            }
            else if (s.EndsWith(Imperial, StringComparison.OrdinalIgnoreCase))
            {
                units = Imperial;
                s = s.Substring(0, s.Length - Imperial.Length);
            }
            else if (s.EndsWith(Metric, StringComparison.OrdinalIgnoreCase))
            {
                units = Metric;
                s = s.Substring(0, s.Length - Metric.Length);
            }
            double value = double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            if (units == null)
            {
                foreach (NominalDiameterMapEntry entry in map ?? NominalDiameterMap.DefaultMap)
                {
                    units = entry.ND.Units;
                    break;
                }
            }
            return new NominalDiameter(units, value);
        }

        public override bool Equals(object obj)
        {
            NominalDiameter other = obj as NominalDiameter;
            if (other == null)
                return false;
            if (IsNull || other.IsNull)
                return IsNull && other.IsNull;
            return string.Compare(m_units, other.m_units, true) == 0 && Math.Abs(m_value - other.m_value) < 1e-6;
        }

        public override int GetHashCode()
        {
            return IsNull ? 0 : m_units.ToLowerInvariant().GetHashCode() ^ Math.Round(m_value, 6).GetHashCode();
        }

        public override string ToString()
        {
            return ToDisplayString();
        }
    }

    /// <summary>One size of the map and the size of the other unit system that goes with it.</summary>
    public class NominalDiameterMapEntry
    {
        public NominalDiameterMapEntry(NominalDiameter nd, NominalDiameter alternativeND)
        {
            ND = nd;
            AlternativeND = alternativeND;
        }

        public NominalDiameter ND { get; private set; }
        public NominalDiameter AlternativeND { get; private set; }
    }

    /// <summary>
    /// The pairs of imperial (inch) and metric (DN, mm) nominal sizes; the default map lists the imperial sizes in
    /// ascending order, then the metric ones.
    /// </summary>
    public class NominalDiameterMap : IEnumerable<NominalDiameterMapEntry>
    {
        private static readonly double[,] Pairs =
        {
            { 0.125, 6 }, { 0.25, 8 }, { 0.375, 10 }, { 0.5, 15 }, { 0.75, 20 }, { 1, 25 }, { 1.25, 32 }, { 1.5, 40 },
            { 2, 50 }, { 2.5, 65 }, { 3, 80 }, { 3.5, 90 }, { 4, 100 }, { 5, 125 }, { 6, 150 }, { 8, 200 },
            { 10, 250 }, { 12, 300 }, { 14, 350 }, { 16, 400 }, { 18, 450 }, { 20, 500 }, { 24, 600 }, { 30, 750 },
            { 36, 900 }, { 42, 1050 }, { 48, 1200 }
        };

        private static NominalDiameterMap s_default;
        private readonly List<NominalDiameterMapEntry> m_entries = new List<NominalDiameterMapEntry>();

        public static NominalDiameterMap DefaultMap
        {
            get
            {
                if (s_default == null)
                {
                    NominalDiameterMap map = new NominalDiameterMap();
                    for (int i = 0; i < Pairs.GetLength(0); i++)
                        map.m_entries.Add(new NominalDiameterMapEntry(new NominalDiameter(NominalDiameter.Imperial, Pairs[i, 0]), new NominalDiameter(NominalDiameter.Metric, Pairs[i, 1])));
                    for (int i = 0; i < Pairs.GetLength(0); i++)
                        map.m_entries.Add(new NominalDiameterMapEntry(new NominalDiameter(NominalDiameter.Metric, Pairs[i, 1]), new NominalDiameter(NominalDiameter.Imperial, Pairs[i, 0])));
                    s_default = map;
                }
                return s_default;
            }
        }

        public IEnumerator<NominalDiameterMapEntry> GetEnumerator()
        {
            return m_entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
