/*
 * Multi-binding converter that reads a ScrollViewer from the first bound value and reports whether
 * it is scrolled fully to the right. It returns true when HorizontalOffset equals ScrollableWidth,
 * which also holds for content that does not scroll, where both are zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class IsScrolledToEndConverter : IMultiValueConverter
    {
        public object Convert(object[] sender, Type targetType, 
            object parameter, System.Globalization.CultureInfo culture)
        {
            ScrollViewer scrollView = (ScrollViewer)sender[0];
            return scrollView.HorizontalOffset == scrollView.ScrollableWidth;
        }

        public object[] ConvertBack(object value, Type[] targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
