/*
 * Validates text box input for WPF multi-bindings and for direct calls, using the required flag
 * and field type from RequiredModifier. Convert takes these from the binding array, stores the
 * negated result in the box's ValidationHasError and returns the result. The public ValidateInput
 * reads the same settings from attached properties instead. Both end in one private rule set that
 * defers type checks to ConverterHelper.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;    
    public class TextBoxValidatingConverter : IMultiValueConverter
    {
        
        public object Convert(object[] sender, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects the TextBox at index 0, the required flag at 2 and the field type at 3;
            // index 1 is not read, and any other shape fails the casts.
            TextBox txtBox = (TextBox)sender[0];
            bool isRequried = (bool)sender[2];            
            Type dataType = (Type)sender[3];            
            bool isOk = ValidateInput(isRequried, dataType, txtBox.Text);

            RequiredModifier.SetValidationHasError(txtBox, !isOk);
            return isOk;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static bool ValidateInput(System.Windows.DependencyObject obj, string value)
        {
            bool isRequripded = RequiredModifier.GetIsRequired(obj);
            Type dataType = RequiredModifier.GetFieldType(obj);

            return ValidateInput(isRequripded, dataType, value);
        }

        private static bool ValidateInput(bool isRequired, Type dataType, string value)
        {
            bool flag = true;
            string str = value ?? string.Empty;
            if (isRequired)
            {
                if (string.Compare(value, Properties.Resources.IDS_VARIES) == 0)
                {
                    return true;
                }

                // A required object or string field fails only when its text is empty. Other types
                // go to ConverterHelper even when empty, while optional fields with empty text
                // pass.
                if (((dataType == typeof(object)) || (dataType == typeof(string))) && (str == string.Empty))
                {
                    flag = false;
                }
                else
                {
                    flag = ConverterHelper.ValidateInput(dataType, str);
                }
            }
            else
            {
                if (string.Compare(value, Properties.Resources.IDS_VARIES) == 0)
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(str))
                {
                    flag = ConverterHelper.ValidateInput(dataType, str);
                }
            }
            return flag;
        }
    }
}
