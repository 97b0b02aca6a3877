/*
 * Edits the default mapping from valve types to operators, with the data kept as XElement trees.
 * DefaultValveMappingConverter looks up the Mapping elements for a type id in the XElement held by
 * an ObjectDataProvider passed as the converter parameter. XmlNodeConverter reads a mapping's
 * operator id, and ButtonViewConverter flags Category elements. The window's handlers change that
 * XML directly. They add a new type under the selected tree node, copy a chosen operator id into
 * the current grid row, and switch between the operator and valve image buttons. They also accept
 * a DWG path only when a matching .xml file sits next to it.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;

using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    class DefaultValveOperatorMappingHelper
    {
    }

    class DefaultValveMappingConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Returns every Mapping element below the provider's XElement whose typeid attribute
        /// equals the value as a string; for example, a value of 12 matches typeid="12". The result
        /// may be an empty array. It returns null when the value, the parameter or its data is
        /// missing. A Mapping element without typeid throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            ObjectDataProvider pro = parameter as ObjectDataProvider;
            if (pro == null)
                return null;

            XElement doc = pro.Data as XElement;
            if (doc == null)
                return null;

            var query1 = from elem in doc.Descendants("Mapping")
                         where elem.Attribute("typeid").Value.ToString() == value.ToString()
                         select elem;

            return query1.ToArray();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    class XmlNodeConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Yields the element's opid attribute text; an element without opid throws, and a
        /// non-element value gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            XElement item = value as XElement;
            if (item == null)
                return null;

            return item.Attribute("opid").Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    class ButtonViewConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// True only for elements whose local name is Category, ignoring namespace; null and
        /// non-element values give false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            XElement item = value as XElement;
            if (item == null)
                return false;

            return item.Name.LocalName == "Category";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Holds an XPath template string as a dependency property with a null default, so it can be
    /// set or bound from XAML.
    /// </summary>
    class DefaultValveMappingXPathParam : DependencyObject
    {
        public static readonly DependencyProperty XPathTemplateProperty =
            DependencyProperty.Register("XPathTemplate", typeof(string), typeof(DefaultValveMappingXPathParam), new UIPropertyMetadata(null));

        public string XPathTemplate
        {
            get { return (string)GetValue(XPathTemplateProperty); }
            set { SetValue(XPathTemplateProperty, value); }
        }
    }

    /// <summary>
    /// Interaction logic for DefaultValveOperatorMappingWindow.xaml
    /// </summary>
    public partial class DefaultValveOperatorMappingWindow : Window
    {
        public DefaultValveOperatorMappingWindow()
        {
            InitializeComponent();
        }

        private void SizeRecordGridView_SortCompare(object sender, System.Windows.Forms.DataGridViewSortCompareEventArgs e)
        {
            // Setting Handled makes the grid use e.SortResult instead of comparing the cells
            // itself.
            e.Handled = true;
        }

        /// <summary>
        /// The two image buttons act as a toggle: the clicked one is disabled and the other is
        /// enabled.
        /// </summary>
        private void OperatorImageBtn_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorImageBtn.IsEnabled = false;
            this.ValveImageBtn.IsEnabled = true;
        }

        private void ValveImageBtn_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorImageBtn.IsEnabled = true;
            this.ValveImageBtn.IsEnabled = false;
        }

        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Needs a selected tree item that is an XElement with a type attribute; a missing
        /// attribute throws. The dialog's DataContext element is appended as a child only when the
        /// dialog returns true.
        /// </summary>
        private void AddType(object sender, RoutedEventArgs e)
        {
            XElement item = valveTree.SelectedItem as XElement;
            if (item == null)
                return;

            ValveTypeDialog dlg = new ValveTypeDialog(item.Attribute("type").Value);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                XElement t = dlg.DataContext as XElement;
                if (t != null)
                    item.Add(t);
            }
        }

        /// <summary>
        /// Writes the id of the first newly selected operator into the current row's opid
        /// attribute; that row must already have opid, or the assignment throws.
        /// </summary>
        private void OperatorSelection_Change(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                XElement item = dataGrid.CurrentItem as XElement;
                XElement newOp = e.AddedItems[0] as XElement;

                if (item != null && newOp != null)
                    item.Attribute("opid").Value = newOp.Attribute("id").Value; 
            }
        }

        /// <summary>
        /// Accepts a .dwg file only when a file with the same full name plus ".xml" exists, so
        /// valve.dwg needs valve.dwg.xml. Otherwise the user sees a message and the path box keeps
        /// its old text.
        /// </summary>
        private void DWGBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();
            openFile.Title = Properties.Resources.IDS_SELECT_DWG_MSG;
            openFile.Filter = "DWG File|*.dwg";
            openFile.RestoreDirectory = true;
            openFile.ValidateNames = true;

            if ((bool)openFile.ShowDialog())
            {
                string str = openFile.FileName;
                if (!System.IO.File.Exists(str + ".xml"))
                {
                    System.Windows.MessageBox.Show(Properties.Resources.IDS_PLANTPART_CONVERT_BLOCK_MSG);
                    return;
                }

                this.DwgFilePathTB.Text = str;
            }
        }
    }
}
