// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): sorting the items of a
// list or combo box by value (sizes as numbers or nominal diameters, other values as text), an "All" first item kept first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    /// <summary>Compares list items (a ComboBoxItem by its content) by value.</summary>
    public class ComboBoxItemCustomCompare : IComparer
    {
        private static readonly Regex s_number = new Regex(@"^\s*[-+]?(\d+(\.\d*)?|\.\d+)([eE][-+]?\d+)?");

        /// <summary>The first item is the "All" filter and stays first.</summary>
        public bool HasAllFilter { get; set; }

        /// <summary>The type the items are compared as (NominalDiameter, double); null compares text.</summary>
        public Type TargetValueType { get; set; }

        /// <summary>The property the items hold: a size or nominal diameter compares by its number.</summary>
        public string SortBy { get; set; }

        private static object Content(object item)
        {
            ComboBoxItem comboItem = item as ComboBoxItem;
            return comboItem != null ? comboItem.Content : item;
        }

        private static bool TryNumber(object value, out double number)
        {
            number = 0;
            if (value is NominalDiameter)
            {
                number = ((NominalDiameter)value).Value;
                return true;
            }
            Match match = s_number.Match(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
            return match.Success && double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        public int Compare(object x, object y)
        {
            object a = Content(x);
            object b = Content(y);
            if (TargetValueType == typeof(NominalDiameter) && a is NominalDiameter && b is NominalDiameter)
                return ((NominalDiameter)a).CompareTo((NominalDiameter)b);
            bool numeric = TargetValueType == typeof(NominalDiameter) || TargetValueType == typeof(double) || TargetValueType == typeof(int)
                || string.Equals(SortBy, HelperUtils.Size, StringComparison.OrdinalIgnoreCase)
                || string.Equals(SortBy, HelperUtils.NominalDiameter, StringComparison.OrdinalIgnoreCase);
            if (numeric)
            {
                bool hasA = TryNumber(a, out double na);
                bool hasB = TryNumber(b, out double nb);
                if (hasA && hasB && na != nb)
                    return na.CompareTo(nb);
                if (hasA != hasB)
                    return hasA ? -1 : 1;
            }
            return string.Compare(Convert.ToString(a, CultureInfo.CurrentCulture), Convert.ToString(b, CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>Sorts a list in place with a comparer.</summary>
    public class ListItemsSorting
    {
        private readonly ComboBoxItemCustomCompare m_compare;

        public ListItemsSorting(ComboBoxItemCustomCompare compare)
        {
            m_compare = compare;
        }

        public void Sort(IList items)
        {
            int first = m_compare.HasAllFilter && items.Count > 0 ? 1 : 0;
            List<object> sorted = new List<object>();
            for (int i = first; i < items.Count; i++)
                sorted.Add(items[i]);
            // a stable sort, so items of equal value keep their order
            List<object> ordered = new List<object>(System.Linq.Enumerable.OrderBy(sorted, item => item, Comparer<object>.Create(m_compare.Compare)));
            for (int i = 0; i < ordered.Count; i++)
                items[first + i] = ordered[i];
        }
    }
}
