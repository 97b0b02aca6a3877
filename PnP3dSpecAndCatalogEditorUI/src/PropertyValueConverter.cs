/*
 * Converts between a StringCollection and one comma-joined string for WPF bindings: Convert joins
 * the entries, ConvertBack splits the text into a new collection, and both go through the two
 * public static helpers so other code can use the same format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Collections.Specialized;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    [ValueConversion(typeof(System.Collections.Specialized.StringCollection), typeof(string))]
    public class PropertyValueConverter : IValueConverter
    {
        public object Convert(object value,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (GetStringFromStringCollection((StringCollection)value));
        }



        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (GetStringCollectionFromString(value as string));
        }

        /// <summary>
        /// Adds a comma only once the builder holds text, so leading empty entries leave no
        /// separator: {"", "a", "b"} gives "a,b", while {"a", "", "b"} gives "a,,b". No entries, or
        /// only empty ones, give null rather than an empty string.
        /// </summary>
        public static string GetStringFromStringCollection(StringCollection PropertyValues)
        {
            StringBuilder propertyValue = new StringBuilder();
            foreach (string prop in PropertyValues)
            {
                if (!string.IsNullOrEmpty(propertyValue.ToString()))
                {
                    propertyValue.Append(",");
                }
                propertyValue.Append(prop);
            }
            if (string.IsNullOrEmpty(propertyValue.ToString()))
            {
                return null;
            }
            else
            {
                return propertyValue.ToString();
            }
        }

        public static StringCollection GetStringCollectionFromString(string PropertyValuesString)
        {
            string[] delimiter = new String[1] { (",") };
            // Empty pieces are dropped, so "a,,b" returns {"a", "b"}, and an entry that itself
            // held a comma comes back as two entries.
            string[] ParentClassNames = PropertyValuesString.Split(delimiter, System.StringSplitOptions.RemoveEmptyEntries);
            System.Collections.Specialized.StringCollection list = new StringCollection();
            list.AddRange(ParentClassNames);
            return list;
        }
    }
}
