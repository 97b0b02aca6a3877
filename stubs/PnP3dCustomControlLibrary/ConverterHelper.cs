// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): checks of typed input
// and the piping end conditions offered in the editors.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public static class ConverterHelper
    {
        /// <summary>Whether the text reads as a value of the type (numbers in the current or the invariant culture).</summary>
        public static bool ValidateInput(Type dataType, string value)
        {
            if (dataType == null || dataType == typeof(string) || dataType == typeof(object))
                return true;
            string text = (value ?? string.Empty).Trim();
            if (dataType == typeof(double) || dataType == typeof(float) || dataType == typeof(decimal))
            {
                double d;
                return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out d)
                    || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            }
            if (dataType == typeof(int) || dataType == typeof(short) || dataType == typeof(long))
            {
                long l;
                return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l);
            }
            if (dataType == typeof(bool))
            {
                bool b;
                return bool.TryParse(text, out b);
            }
            try
            {
                System.Convert.ChangeType(text, dataType, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The text as a value of the type (numbers in the current, else the invariant culture); throws
        /// FormatException when it reads as none.</summary>
        public static object Convert(Type dataType, string value)
        {
            if (!ValidateInput(dataType, value))
                throw new FormatException(value);
            if (dataType == null || dataType == typeof(string) || dataType == typeof(object))
                return value;
            string text = (value ?? string.Empty).Trim();
            double d;
            if (IsNumber(dataType) && double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out d))
                return System.Convert.ChangeType(d, dataType, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(text, dataType, CultureInfo.InvariantCulture);
        }

        private static bool IsNumber(Type dataType)
        {
            return dataType == typeof(double) || dataType == typeof(float) || dataType == typeof(decimal);
        }
    }

}

// The end conditions (end types) of the parts repository, from the end codes file.
namespace Autodesk.ZenlaTro.PartsRepository
{
    public class P3dEndCondition
    {
        public string Name { get; set; }

        /// <summary>Whether the end joins like a flange (attribute IsFlangeLike="true" in the end codes file).</summary>
        public bool IsFlangeLike { get; set; }
    }

    public class P3dEndConditionsConfiguration
    {
        private readonly List<P3dEndCondition> m_endConditions = new List<P3dEndCondition>();

        public List<P3dEndCondition> EndConditions
        {
            get { return m_endConditions; }
        }
    }

    public static class P3dEndConditionsUtils
    {
        /// <summary>The end conditions configuration in use; null until one is loaded.</summary>
        public static P3dEndConditionsConfiguration Instance { get; set; }

        /// <summary>Reads the end codes file (EndCondition elements, each with a Name attribute) and makes it the configuration in use.</summary>
        public static void LoadAndSetInstance(string fileName)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(fileName);
            P3dEndConditionsConfiguration configuration = new P3dEndConditionsConfiguration();
            foreach (System.Xml.XmlElement e in doc.GetElementsByTagName("EndCondition"))
                configuration.EndConditions.Add(new P3dEndCondition { Name = e.GetAttribute("Name"), IsFlangeLike = string.Equals(e.GetAttribute("IsFlangeLike"), "true", StringComparison.OrdinalIgnoreCase) });
            Instance = configuration;
        }

        /// <summary>Whether the named end type of the configuration in use joins like a flange; false for an unknown one.</summary>
        public static bool IsFlangeLike(string endType)
        {
            if (Instance == null)
                return false;
            P3dEndCondition condition = Instance.EndConditions.Find(c => string.Equals(c.Name, endType, StringComparison.OrdinalIgnoreCase));
            return condition != null && condition.IsFlangeLike;
        }
    }
}
