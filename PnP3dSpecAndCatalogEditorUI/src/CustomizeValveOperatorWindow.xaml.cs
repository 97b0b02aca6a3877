/*
 * Shows a dialog where the user picks a valve actuator from a list of thumbnails, then returns the
 * matching catalog part. The constructor loads the thumbnails from the given catalog. Changing the
 * list box selection records the chosen family id. After OK sets DialogResult, the caller calls
 * GetSelectedActuator, which queries the same catalog with that id. F1 and the Help button open
 * the same help topic. A small converter turns a selection index into a flag that says whether
 * anything is selected.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using System.Windows.Controls;
using System.Windows.Forms;
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for CustomValveOperatorWindow.xaml
    /// </summary>
    public partial class CustomizeValveOperatorWindow : Window
    {
        const string ActuaotrCatalogName = "Actuator Catalog.acat";
        PipePartCatalog acat = null;
        
		#region Constructors

        /// <summary>
        /// Builds the XAML tree first, then sets the icon and fills the thumbnail collection from
        /// the given catalog.
        /// </summary>
        public CustomizeValveOperatorWindow(PipePartCatalog cat)
		{
			this.InitializeComponent();

			ExternalInitialize(cat);
		}
		#endregion Constructors

        /// <summary>
        /// Family id of the thumbnail selected in the list box, or empty when nothing is selected;
        /// GetSelectedActuator uses it as the query key.
        /// </summary>
        private String m_partFamilyId = String.Empty;

        /// <summary>
        /// Filled by ExternalInitialize and exposed through GraphicsThumbnails; it is cleared
        /// before filling and null thumbnails are skipped.
        /// </summary>
        GraphicsThumbnailCollection m_graphicsThumbnailCollection = new GraphicsThumbnailCollection();

        #region Interfaces
        private void ExternalInitialize(PipePartCatalog cat)
        {
            // set the icon
            this.Icon = (System.Windows.Media.ImageSource)(HelperUtils.loadIcon(Resourses.SEAppIco));

            // The stored catalog may be null, in which case GetSelectedActuator returns null
            // without querying.
            this.acat = cat as PipePartCatalog;
            m_graphicsThumbnailCollection.Clear();
            foreach (GraphicsThumbnail gt in OperatorHelperUtils.GetActuatorGraphicsThumbnail(cat))
            {
                if (gt != null)
                    m_graphicsThumbnailCollection.Add(gt);
            }
        }

        /// <summary>
        /// Returns null when there is no catalog or the query yields no result set; otherwise it
        /// returns the first part found for the actuator family type and the selected family id, so
        /// call it after the user has chosen a thumbnail.
        /// </summary>
        public Part GetSelectedActuator()
        {
            Part part = null;
            if (this.acat == null)
                return part;

            PartQueryResults qryResult = this.acat.SelectPartsByFamilyGuid(HelperUtils.ValveActuator, m_partFamilyId);
            if (qryResult != null)
                part = qryResult.NextPart();
            return part;
        }

        public GraphicsThumbnailCollection GraphicsThumbnails
        {
            get { return m_graphicsThumbnailCollection; }
        }

        #endregion Interfaces

        #region window Actions

        /// <summary>
        /// Keeps m_partFamilyId in step with the list box, resetting it to empty when the selection
        /// is cleared.
        /// </summary>
        private void P3dGraphicsThumbnail_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            GraphicsThumbnail graphic = P3dGraphicsThumbnailListBox.SelectedItem as GraphicsThumbnail;
            if (graphic != null)
                m_partFamilyId = graphic.PartFamilyId;
            else
                m_partFamilyId = String.Empty;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        void InvokeHelp()
        {
            HelpHookup.InvokeHelp("ValveOperatorShapeBrowserDialog");
        }

        /// <summary>
        /// F1 on key-up opens the same help topic as the Help button.
        /// </summary>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
         	if (System.Windows.Input.Key.F1 == e.Key)
                InvokeHelp();
        }
        #endregion window Actions
    }

    /// <summary>
    /// Maps an integer index to whether it is non-negative, for example -1 gives false and 0 or 3
    /// give true; a value that is not a boxed int makes the cast throw, and conversion back is not
    /// supported.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class HasSelectedItemConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value >= 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
