/*
 * A WPF panel with a title line, an optional description, an optional element beside the title, a
 * stack of property rows and a footer border. Each of the four dependency properties registers a
 * static change callback that casts the sender to this control and passes the new value to an
 * instance method. That method writes straight to a named element created by InitializeComponent.
 * Callers fill the rows through PropertiesContainer, reach the footer through FootContainer, and
 * empty the rows with CleanCommonProperties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Public Panel : Shows Common Properties Grid
    /// </summary>
    public partial class CommonPropertiesGrid : UserControl
    {
        /// <summary>
        /// The callback runs only when the value actually changes. With no default given, the title
        /// text block keeps its markup text until Title is first assigned.
        /// </summary>
        public static readonly DependencyProperty TitleProperty
            = DependencyProperty.Register("Title", typeof(string), typeof(CommonPropertiesGrid), new FrameworkPropertyMetadata(new PropertyChangedCallback(ChangeTitle)));

        public static readonly DependencyProperty DescriptionProperty
            = DependencyProperty.Register("Description", typeof(object), typeof(CommonPropertiesGrid), new FrameworkPropertyMetadata(new PropertyChangedCallback(ChangeDescription)));

        public static readonly DependencyProperty TitleAddtionProperty
            = DependencyProperty.Register("TitleAddtion", typeof(UIElement), typeof(CommonPropertiesGrid), new FrameworkPropertyMetadata(new PropertyChangedCallback(ChangeTitleAddtion)));

        /// <summary>
        /// Hidden is the default, but WPF does not run the change callback for a default value. The
        /// footer border therefore keeps its markup visibility until this property is set to
        /// something different.
        /// </summary>
        public static readonly DependencyProperty FootContainerVisibilityProperty
            = DependencyProperty.Register("FootContainerVisibility", typeof(Visibility), typeof(CommonPropertiesGrid), new FrameworkPropertyMetadata(Visibility.Hidden, new PropertyChangedCallback(ChangeFootContainerVisibility)));

        /// <summary>
        /// Change Title
        /// </summary>
        static void ChangeTitle(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as CommonPropertiesGrid).UpdateTitle(e.NewValue?.ToString());
        }
        /// <summary>
        /// Update Title
        /// </summary>
        private void UpdateTitle(string title)
        {
            // A null Title arrives here as null through the null-conditional ToString, which
            // clears the text block.
            CommonPropertiesTitleTextBlock.Text = title;
        }
        /// <summary>
        /// Change Description
        /// </summary>
        static void ChangeDescription(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as CommonPropertiesGrid).ChangeDescription(e.NewValue);
        }
        /// <summary>
        /// Change Description
        /// </summary>
        private void ChangeDescription(object description)
        {
            // Any object is accepted, so emptiness is judged by ToString. Null or a value whose
            // text is empty collapses the border, freeing its layout space. A non-empty string or
            // an element shows it.
            if (description == null || description.ToString() == string.Empty)
            {
                this.CommonPropritesDescriptionBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.CommonPropritesDescriptionBorder.Visibility = Visibility.Visible;
            }
            // Content is assigned even when the border is collapsed, so a previous description
            // never lingers behind an empty one.
            this.CommonPropritesDescription.Content = description;
        }
        /// <summary>
        /// Change TitleAddtion
        /// </summary>
        static void ChangeTitleAddtion(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as CommonPropertiesGrid).ChangeTitleAddtion(e.NewValue as UIElement);
        }
        /// <summary>
        /// Change TitleAddtion
        /// </summary>
        private void ChangeTitleAddtion(UIElement titleAddition)
        {
            // Assigning replaces any earlier element on the title line, and null removes it.
            this.CommonPropertiesTitleAddtion.Child = titleAddition;
        }

        static void ChangeFootContainerVisibility(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as CommonPropertiesGrid).ChangeFootContainerVisibility((Visibility)e.NewValue);
        }

        private void ChangeFootContainerVisibility(Visibility visibility)
        {
            // Hidden keeps the footer's layout space reserved, while Collapsed releases it.
            this.CommonPropertiesFootBorder.Visibility = visibility;
        }

        /// <summary>
        /// Common properties constructor
        /// </summary>
        public CommonPropertiesGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Title content
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(CommonPropertiesGrid.TitleProperty); }
            set { SetValue(CommonPropertiesGrid.TitleProperty, value); }
        }
        /// <summary>
        /// Description content
        /// </summary>
        public object Description
        {
            get { return GetValue(CommonPropertiesGrid.DescriptionProperty); }
            set { SetValue(CommonPropertiesGrid.DescriptionProperty, value); }
        }
        /// <summary>
        /// Add a button/content to title line
        /// </summary>
        public UIElement TitleAddtion
        {
            get { return (UIElement)GetValue(CommonPropertiesGrid.TitleAddtionProperty); }
            set { SetValue(CommonPropertiesGrid.TitleAddtionProperty, value); }
        }
        /// <summary>
        /// Properties Container
        /// </summary>
        public StackPanel PropertiesContainer
        {
            // The rows container is exposed directly, so callers add and remove rows themselves
            // without any property or callback.
            get { return this.CommonPropertiesGridContainer; }
        }

        public Border FootContainer
        {
            get { return CommonPropertiesFootBorder; }
        }

        public Visibility FootContainerVisibility
        {
            get { return (Visibility)GetValue(CommonPropertiesGrid.FootContainerVisibilityProperty); }
            set { SetValue(CommonPropertiesGrid.FootContainerVisibilityProperty, value); }
        }

        /// <summary>
        /// Clean Common Properties
        /// </summary>
        public void CleanCommonProperties()
        {
            // Each direct child that is a Grid is emptied first, then every row is detached from
            // the container. Children of other types, and grids nested deeper, are only removed
            // along with their row.
            foreach (var obj in this.CommonPropertiesGridContainer.Children)
            {
                if (obj is Grid)
                {
                    (obj as Grid).Children.Clear();
                }
            }
            this.CommonPropertiesGridContainer.Children.Clear();
        }
    }
}
