// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): HelperUtils' names of
// actuators, ports and part-list columns, the actuator catalog, whether a valve takes an actuator, and the value
// comparisons of the part grids.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dContentMgd;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public static partial class HelperUtils
    {
        public const string ValveActuator = "ValveActuator";
        public const string Port = "Port";
        public const string DefaultOperator = "DefaultOperator";
        public const string CatalogPartFamilyId = "CatalogPartFamilyId";
        public const string DoNotInclude = "DoNotInclude";
        public const string CatalogId = "CatalogId";
        public const string DesignPressureFactor = "DesignPressureFactor";

        /// <summary>The file of the actuator catalog, in the content folder.</summary>
        public const string ActuatorCatalogFileName = "Actuator Catalog.acat";

        /// <summary>Words (lower case) of valve types that take no actuator.</summary>
        public static readonly string[] ValveWithoutActuators = { "check", "relief" };

        /// <summary>The actuator catalog of the content folder, newly opened (empty when the file is not there yet); the caller closes it.</summary>
        public static PipePartCatalog GetActuatorCatalog()
        {
            return PipePartCatalog.OpenOrCreate(Path.Combine(PnP3dContentConfig.GetInstance().ContentRoot, ActuatorCatalogFileName));
        }

        /// <summary>Whether a valve of the type and description takes an actuator: check and relief valves take none.</summary>
        public static bool HaveActuator(string valveType, string description)
        {
            foreach (string text in new[] { valveType, description })
            {
                foreach (string word in ValveWithoutActuators)
                {
                    if (text != null && text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                        return false;
                }
            }
            return true;
        }

        private static readonly Regex s_sizeTerm = new Regex(@"(\d+(?:\.\d+)?)\s*/\s*(\d+(?:\.\d+)?)|(\d+(?:\.\d+)?)");

        /// <summary>The value of a size expression such as 2, 1/2, 2 1/2" or 1-1/2 (whole and fractional terms added); null when it has no number.</summary>
        public static double? SizeExpressionValue(string size)
        {
            if (string.IsNullOrEmpty(size))
                return null;
            double total = 0;
            bool any = false;
            foreach (Match m in s_sizeTerm.Matches(size))
            {
                any = true;
                if (m.Groups[1].Success)
                {
                    double den = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                    total += den == 0 ? 0 : double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) / den;
                }
                else
                    total += double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
            }
            return any ? total : (double?)null;
        }

        /// <summary>Compares two sizes by their value; sizes without a number come last, compared as text.</summary>
        public static int SizeExpressionCompare(string size1, string size2)
        {
            double? a = SizeExpressionValue(size1);
            double? b = SizeExpressionValue(size2);
            if (a.HasValue && b.HasValue && a.Value != b.Value)
                return a.Value.CompareTo(b.Value);
            if (a.HasValue != b.HasValue)
                return a.HasValue ? -1 : 1;
            return string.Compare(size1, size2, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>Compares two values as the target type when both convert to it, else as text; empty values come first.</summary>
        public static int SortCompare(object value1, object value2, Type valueType, Type targetType)
        {
            string text1 = Convert.ToString(value1, CultureInfo.CurrentCulture) ?? string.Empty;
            string text2 = Convert.ToString(value2, CultureInfo.CurrentCulture) ?? string.Empty;
            if (text1.Length == 0 || text2.Length == 0)
                return text1.Length.CompareTo(text2.Length);
            try
            {
                IComparable a = (IComparable)Convert.ChangeType(value1, targetType, CultureInfo.CurrentCulture);
                object b = Convert.ChangeType(value2, targetType, CultureInfo.CurrentCulture);
                return a.CompareTo(b);
            }
            catch (Exception)
            {
                return string.Compare(text1, text2, StringComparison.CurrentCultureIgnoreCase);
            }
        }
    }
}
