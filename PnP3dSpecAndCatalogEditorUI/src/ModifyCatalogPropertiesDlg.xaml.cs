namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
#region System namespace
    using System;
    using System.Collections;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
#endregion System namespace

#region Custom namespace
    using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
#endregion Custom namespace

    /// <summary>
    /// Interaction logic for ModifyCatalogPropertiesDlg.xaml
    /// </summary>
    public partial class ModifyCatalogPropertiesDlg : Window
    {
        #region Private Members
        /// <summary>
        /// These fields are set once in ExtraInitializeComponent. The catalog file and SnC manager
        /// are shared with the caller.
        /// </summary>
        private Autodesk.ZenlaTro.PnP3dCustomControlLibrary.SnCManager m_SnCManager = null;
        private EditProperties m_EditProperties = null;
        private CatalogFileObject m_CatalogFile = null;
        private ArrayList m_SelectedList = null;
        #endregion Private Member

        #region Constructor
        /// <summary>
        /// constructor declaration
        /// </summary>
        public ModifyCatalogPropertiesDlg()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// constructor declaration
        /// </summary>
        /// <param name="FileObject">catalog file object</param>
        /// <param name="sncManager">SnC manager</param>
        /// <param name="SelectedRows">selected catalog rows</param>
        public ModifyCatalogPropertiesDlg(ref CatalogFileObject FileObject, ref SnCManager sncManager, ArrayList SelectedRows)
        {
            this.InitializeComponent();
            // The parameterless constructor skips this call. A dialog built that way must call
            // ExtraInitializeComponent before OK or Apply is clicked, or m_EditProperties and
            // m_SnCManager are null there.
            ExtraInitializeComponent(ref FileObject, ref sncManager, SelectedRows);
        }
        #endregion Constructor

        #region Public Method

        /// <summary>
        /// Sets the catalog file object and SnC manager and also it initializes the variables required for the dialog.
        /// </summary>
        /// <param name="FileObject">catalog file object</param>
        /// <param name="sncManager">SnC manager</param>
        /// <param name="SelectedRows">selected catalog rows</param>
        public void ExtraInitializeComponent(ref CatalogFileObject FileObject, ref SnCManager sncManager, ArrayList SelectedRows)
        {
            this.Icon = (ImageSource)Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.loadIcon(Autodesk.ZenlaTro.PnPAcExeBrandRes.Resourses.SEAppIco);
            m_SnCManager = sncManager;

            m_CatalogFile = FileObject;
            m_EditProperties = new EditProperties(ref m_CatalogFile, ref sncManager);
            this.MainBorder.Child = m_EditProperties;

            m_EditProperties.SelectedCatalogRows = SelectedRows;
        }
        #endregion Public Method

        #region Private Method
        #region Control Events


        /// <summary>
        /// Executes when Apply button is clicked. Saves the edited properties and raises the modified event.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">routedEventArgs</param>
        private void ApplyButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Save must run before the event is raised, so that listeners reloading catalog
            // properties see the saved values rather than the old ones.
            this.m_EditProperties.Save();

            RaisePropertiesModifiedEvent();
        }

        private void RaisePropertiesModifiedEvent()
        {
            PnP3dCustomControlLibrary.RootEventArgsData e = new PnP3dCustomControlLibrary.RootEventArgsData();

            // Every listener registered on the SnC manager gets a ModifiedCatalogProperty event.
            // The event data carries no payload, so listeners have to re-read the catalog
            // themselves.
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SnCEvent_ModifiedCatalogProperty, e));
        }
        /// <summary>
        /// Executes when cancel button is clicked. The dialog is closed.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">routedEventArgs</param>
        private void CancelButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Cancel only closes the dialog. Anything saved earlier with Apply stays saved and is
            // not rolled back.
            this.Close();
        }

        /// <summary>
        /// Executes when Help button is clicked.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">routedEventArgs</param>
        private void HelpButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.InvokeHelp();
        }


        /// <summary>
        /// Executes when F1 is pressed.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">routedEventArgs</param>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Help is opened on key release, so holding F1 down opens it only once.
            if (e.Key == Key.F1)
            {
                this.InvokeHelp();
            }
        }

        /// <summary>
        /// Opens the help topic of this dialog
        /// </summary>
        private void InvokeHelp()
        {
            PnP3dSpecAndCatalogEditorUI.HelpHookup.InvokeHelp("ModifyCatalogPropertiesDialog");
        }

        /// <summary>
        /// Executes when form loaded
        /// </summary>
        /// <param name="Sender"> Object that invoked it </param>
        /// <param name="args"> Event arguments </param>
        private void Form_Loaded(Object Sender, System.EventArgs args)
        {
            // This runs on Loaded because the native window handle must exist before its caption
            // buttons can be changed.
            Helper.DisableMaxmizeAndMinimizBox(this);
        }

        /// <summary>
        /// Executes when the OK button is clicked.
        /// Saves the edited properties, raises the modified event and closes the dialog.
        /// </summary>
        /// <param name="sender">The source object.</param>
        /// <param name="e">The event data.</param>
        private void OKButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Same order as Apply: save first, then notify, then close. Closing last keeps
            // m_EditProperties attached while Save runs.
            this.m_EditProperties.Save();

            RaisePropertiesModifiedEvent();

            this.Close();
        }

        /// <summary>
        /// The selection given to the constructor goes to the property editor, not to this field.
        /// This property returns only what a caller assigned here, and it stays null otherwise.
        /// </summary>
        public ArrayList SelectedList
        {
            get { return this.m_SelectedList; }
            set { this.m_SelectedList = value; }
        }
        #endregion Control Events
        #endregion Private Method
    }
}
