/*
 * Builds a tooltip from the first TextBox found among the multi-bound values, returning null when
 * the values are null or contain no TextBox. A validation error's required-field message comes
 * first. Otherwise the text itself is shown unless it is blank, in which case null leaves no
 * tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class TooltipBindToTextConverter : IMultiValueConverter
    {
        public object Convert( object[] sender, Type targetType,
          object parameter, System.Globalization.CultureInfo culture )
        {
            // make sure that sender is valid        
            if (sender == null) return null;
            // see it is a TextBox
            TextBox tboxSource = null;
            foreach( var snd in sender )
            {
                tboxSource = snd as TextBox;
                if( tboxSource != null ) break;
            }
            if (tboxSource == null) return null;

            string ttstr = null;
            // see if the value has error message
            if( RequiredModifier.GetValidationHasError( tboxSource ) )
            {
                ttstr = RequiredModifier.GetRequiredFieldMessage(tboxSource);
            }
            // The code also falls back to the text when an error is flagged but its message is
            // null or empty.
            if( string.IsNullOrEmpty(ttstr ) && ( tboxSource.Text.Trim() != String.Empty ) )
            {
                ttstr = tboxSource.Text;
            }
            return ttstr;
        }
        public object[] ConvertBack( object value, Type[] targetType,
          object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
