/*
 * Edits a valve type held as an XML element that serves as the window's DataContext, so XAML
 * bindings read and write its attributes directly. The constructor builds a new Type element and
 * then fills the valveType text box. The Add button appends blank Property children. A combo box
 * selection copies the chosen item's id into the pid of the grid row being edited.
 */
using System.Windows;
using System.Xml.Linq;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{

    /// <summary>
    /// Interaction logic for ValveTypeDialog.xaml
    /// </summary>
    public partial class ValveTypeDialog : Window
    {
        public ValveTypeDialog(string type)
        {
            InitializeComponent();
            // SetDataContext runs after InitializeComponent, so the controls already exist when
            // the context is assigned.
            SetDataContext();
            valveType.Text = type;
        }

        private void SetDataContext()
        {
            XElement typeElem = new XElement("Type");
            // Each dialog instance gets a fresh GUID string as its id.
            XAttribute typeId = new XAttribute("id", System.Guid.NewGuid().ToString());
            typeElem.Add(typeId);
            XAttribute typeName = new XAttribute("name", "");
            typeElem.Add(typeName);
            DataContext = typeElem;
        }

        private XElement CreateProperty()
        {
            XElement property = new XElement("Property");
            // Both attributes start empty; ComboBox_SelectionChanged fills pid later.
            property.Add(new XAttribute("pid", string.Empty));
            property.Add(new XAttribute("value", string.Empty));
            return property;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext is not an XElement, the click does nothing.
            XElement typeElem = DataContext as XElement;
            if(typeElem != null)
            {
                typeElem.Add(CreateProperty());
            }
        }

        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // CurrentItem is the grid row being edited, and the handler writes into that row's
                // element.
                XElement propElem = PropGrid.CurrentItem as XElement;
                XElement selPropElem = e.AddedItems[0] as XElement;
                if (propElem != null && selPropElem != null)
                {
                    // Rows made by CreateProperty always carry a pid attribute; the selected item
                    // supplies the id that goes into it.
                    propElem.Attribute("pid").Value = selPropElem.Attribute("id").Value;
                }
            }
        }
    }
}
