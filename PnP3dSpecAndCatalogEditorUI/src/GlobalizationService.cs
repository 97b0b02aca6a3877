using System;
using System.Globalization;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Number text of the editor: shown in the display culture (set at start-up), stored in the neutral culture.
    /// </summary>
    public static class GlobalizationService
    {
        private static CultureInfo s_display = CultureInfo.CurrentCulture;

        /// <summary>The culture numbers are shown and typed in.</summary>
        public static CultureInfo NumberDisplayCultrulInfo
        {
            get { return s_display; }
            set { s_display = value ?? CultureInfo.CurrentCulture; }
        }

        /// <summary>The culture numbers are stored in.</summary>
        public static CultureInfo NumericNeutralInfo
        {
            get { return CultureInfo.InvariantCulture; }
        }

        /// <summary>The number as stored text (neutral format, round-trip precision).</summary>
        public static string Format(double value)
        {
            return value.ToString("R", NumericNeutralInfo);
        }

        /// <summary>
        /// Rewrites a number from one format into another: a number value is written in the target format, text is
        /// read in the source format first; text that is no number comes back as it is.
        /// </summary>
        public static string Format(object value, NumberFormatInfo sourceFormat, NumberFormatInfo targetFormat)
        {
            if (value == null || value is DBNull)
                return string.Empty;
            if (value is double || value is float || value is decimal || value is int || value is long)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", targetFormat);
            string text = value.ToString();
            double d;
            if (double.TryParse(text, NumberStyles.Float, sourceFormat, out d))
                return d.ToString("R", targetFormat);
            return text;
        }

        /// <summary>
        /// Reads a number: number values as they are, text in the display culture, else in the neutral one;
        /// throws FormatException for text that is no number in either.
        /// </summary>
        public static double Parse(object value)
        {
            if (value == null || value is DBNull)
                throw new FormatException();
            if (value is double || value is float || value is decimal || value is int || value is long)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            string text = value.ToString().Trim();
            double d;
            if (double.TryParse(text, NumberStyles.Float, NumberDisplayCultrulInfo, out d))
                return d;
            return double.Parse(text, NumberStyles.Float, NumericNeutralInfo);
        }

        /// <summary>Stored number text (neutral culture) as shown in the display culture; other text as it is.</summary>
        public static string Format(object value)
        {
            return Format(value, NumericNeutralInfo.NumberFormat, NumberDisplayCultrulInfo.NumberFormat);
        }

        /// <summary>Reads a number in the given format; throws FormatException for text that is no number in it.</summary>
        public static double Parse(object value, IFormatProvider format)
        {
            if (value == null || value is DBNull)
                throw new FormatException();
            if (value is double || value is float || value is decimal || value is int || value is long)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return double.Parse(value.ToString().Trim(), NumberStyles.Float, format);
        }
    }
}
