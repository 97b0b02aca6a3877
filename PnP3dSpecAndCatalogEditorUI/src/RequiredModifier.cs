/*
 * Declares four WPF attached properties: one marks an element as a required field, one gives the
 * type its text must convert to, one holds a message for a required field, and one records whether
 * validation failed. The static constructor registers them once on this class, and each Get/Set
 * pair reads or writes the value on any DependencyObject. TextBoxValidatingConverter reads
 * IsRequired and FieldType to validate text, then writes ValidationHasError with the result.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class RequiredModifier
    {      
        public static readonly DependencyProperty IsRequiredProperty;
        public static readonly DependencyProperty FieldTypeProperty;
        public static readonly DependencyProperty RequiredFieldMessageProperty;
        public static readonly DependencyProperty ValidationHasErrorProperty;
        

        static RequiredModifier()
        {
            // IsRequired and ValidationHasError default to false, so unmarked elements are
            // optional and error-free.
            IsRequiredProperty = DependencyProperty.RegisterAttached("IsRequired", typeof(bool), typeof(RequiredModifier),
                                                             new FrameworkPropertyMetadata(false));
            ValidationHasErrorProperty = DependencyProperty.RegisterAttached("ValidationHasError", typeof(bool), typeof(RequiredModifier),
                                                                     new FrameworkPropertyMetadata(false));

            // FieldType defaults to string, so an element without it validates as text;
            // RequiredFieldMessage defaults to null.
            FieldTypeProperty  = DependencyProperty.RegisterAttached("FieldType", typeof(Type), typeof(RequiredModifier),
                                                            new FrameworkPropertyMetadata(typeof(string)));
            RequiredFieldMessageProperty = DependencyProperty.RegisterAttached("RequiredFieldMessage", typeof(string), typeof(RequiredModifier),
                                                                     new FrameworkPropertyMetadata(null));
        }

        public static bool GetIsRequired(DependencyObject obj)
        {
            // The cast relies on the registered bool type; an element never given a value returns
            // the default false.
            return (bool)obj.GetValue(IsRequiredProperty);
        }

        public static void SetIsRequired(DependencyObject obj, bool value)
        {
            obj.SetValue(IsRequiredProperty, value);
        }

        public static bool GetValidationHasError(DependencyObject obj)
        {
            return (bool)obj.GetValue(ValidationHasErrorProperty);
        }

        public static void SetValidationHasError(DependencyObject obj, bool value)
        {
            obj.SetValue(ValidationHasErrorProperty, value);
        }


        public static Type GetFieldType(DependencyObject obj)
        {
            return (Type)obj.GetValue(FieldTypeProperty);
        }

        public static void SetFieldType(DependencyObject obj, Type value)
        {
            obj.SetValue(FieldTypeProperty, value);
        }

        public static string GetRequiredFieldMessage(DependencyObject obj)
        {
            return (string)obj.GetValue(RequiredFieldMessageProperty);
        }

        public static void SetRequiredFieldMessage(DependencyObject obj, string value)
        {
            obj.SetValue(RequiredFieldMessageProperty, value);
        }
    }
}
