/*
 * Holds the data behind one graphics thumbnail: a description, an image, a parametric script, a
 * part family id, a port count and a geometry parameter definition. Description and Image have
 * setters that compare the new value with the stored one and, only on a change, call
 * OnPropertyChanged, which passes the event to any subscribers. The remaining properties just
 * store and return their values.
 */
using System.Windows.Media;
using System.ComponentModel;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Only Description and Image raise PropertyChanged; changes to the script, port count and
    /// parameter definition do not refresh bound views.
    /// </summary>
    public class GraphicsThumbnail : INotifyPropertyChanged
    {
        string m_description;
        public string Description
        {
            get 
            { 
                return m_description; 
            }
            set
            {
                // Setting the same value again raises no notification.
                if (m_description != value)
                {
                    m_description = value;
                    // The name string must match the property name exactly, because bindings pick
                    // which property to refresh by this name; renaming the property without
                    // changing the string would stop its views from updating.
                    OnPropertyChanged(new PropertyChangedEventArgs("Description"));
                }
            }
        }
        string m_P3dParametricScript;
        public string P3dParametricScript
        {
            get
            {
                return m_P3dParametricScript;
            }
            set
            {
                m_P3dParametricScript = value;
            }
        }
        /// <summary>
        /// The part family the thumbnail shows.
        /// </summary>
        public string PartFamilyId { get; set; }

        int m_PortCount;
        public int PortCount
        {
            get{ return m_PortCount; }
            // Any int is stored as given, including zero and negative values.
            set{ m_PortCount = value; }
        }
        string m_P3dGeometryParamDefinition;
        public string P3dGeometryParamDefinition
        {
            get { return m_P3dGeometryParamDefinition; }
            set { m_P3dGeometryParamDefinition = value; }
        }
        ImageSource m_image;
        public ImageSource Image 
        {
            get
            {
                return m_image;
            }
            set
            {
                if (m_image != value)
                {
                    m_image = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Image"));
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Being protected virtual, a subclass can override it to add work or raise events for more
        /// properties.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers the event is null, so this check skips raising it instead of
            // calling a null delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion
    }
}
