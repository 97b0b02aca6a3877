/*
 * Turns an XElement into the text of its pid attribute for WPF binding. Any value that is not an
 * element yields null. ConvertBack throws, so the binding can only read.
 */
using System;
using System.Xml.Linq;
using System.Globalization;
using System.Windows.Data;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    class XmlNodePIDConverter : IValueConverter
    {
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            XElement xElem = value as XElement;
            if (xElem == null)
            {
                return null;
            }
            return xElem.Attribute("pid").Value;
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
