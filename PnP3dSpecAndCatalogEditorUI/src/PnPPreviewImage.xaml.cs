/*
 * A WPF user control that shows a catalog part's preview image, lets the user pick one of ten
 * named views or click a port hot spot, and shows a separate dimension image. SetSource(Part) is
 * the entry point: it reads the part's class name and asks Helper for the part's preview and size
 * bitmaps. It then loads the file image for the selected view through LoadImage, falling back to
 * the part's own bitmap on failure. LoadImage builds a PreviewImageInfor from a path made of
 * _ImagePath, _ClassName and a view or port suffix, and keeps it so clicks can be hit-tested
 * against its hot spots; a hit loads that port's image and raises the bubbling PortClicked event.
 * Three two-way boolean dependency properties show or hide the update button, the view combo box
 * and the preview/dimension radio panel.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for PnPPreviewImage.xaml
    /// </summary>
    public partial class PnPPreviewImage : UserControl
    {
        public static readonly int IMAGEOFFSET = 10;

        /// <summary>
        /// Defaults to true; the callback runs only when the value actually changes, so the button
        /// keeps its XAML state until a binding or setter supplies a different value.
        /// </summary>
        public static readonly DependencyProperty IsUpdateNeededProperty =
            DependencyProperty.Register("IsUpdateNeeded",
            typeof(bool),
            typeof(PnPPreviewImage),
            new FrameworkPropertyMetadata(bool.Parse(bool.TrueString),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(ChangeUpdateShow))
            );

        /// <summary>
        /// The new value is a boxed bool, so the ToString and bool.Parse round trip yields the same
        /// bool; the cast relies on the property being registered only for this control type.
        /// </summary>
        private static void ChangeUpdateShow(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as PnPPreviewImage).UpdateBtnShow(bool.Parse(e.NewValue.ToString()));
        }

        private void UpdateBtnShow(bool bShow)
        {
            // Hidden rather than Collapsed keeps the button's layout space, so surrounding
            // controls do not shift when it is shown or hidden.
            UpdatePreviewBtn.Visibility = bShow ? Visibility.Visible : Visibility.Hidden;
            UpdatePreviewBtn.IsEnabled = bShow;
        }

        public bool IsUpdateNeeded
        {
            get { return (bool)GetValue(IsUpdateNeededProperty); }
            set { SetValue(IsUpdateNeededProperty, value); }
        }

        public static readonly DependencyProperty IsViewSelectionNeededProperty =
            DependencyProperty.Register("IsViewSelectionNeeded",
            typeof(bool),
            typeof(PnPPreviewImage),
            new FrameworkPropertyMetadata(bool.Parse(bool.TrueString),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(ChangeViewSelectionCmbShow))
            );

        private static void ChangeViewSelectionCmbShow(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as PnPPreviewImage).ViewSelectionCmbShow(bool.Parse(e.NewValue.ToString()));
        }

        private void ViewSelectionCmbShow(bool bShow)
        {
            // RefreshBtnStatus also writes ViewCollection.IsEnabled, so a later image load can
            // re-enable a combo box disabled here, or disable a visible one.
            ViewCollection.Visibility = bShow ? Visibility.Visible : Visibility.Hidden;
            ViewCollection.IsEnabled = bShow;
        }

        public bool IsViewSelectionNeeded
        {
            get { return (bool)GetValue(IsViewSelectionNeededProperty); }
            set { SetValue(IsViewSelectionNeededProperty, value); }
        }

        public static readonly DependencyProperty IsPreviewDimensionNeededProperty =
            DependencyProperty.Register("IsPreviewDimensionNeeded",
            typeof(bool),
            typeof(PnPPreviewImage),
            new FrameworkPropertyMetadata(bool.Parse(bool.TrueString),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(ChangePreviewDimensionRadioShow))
            );

        private static void ChangePreviewDimensionRadioShow(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as PnPPreviewImage).PreviewDimensionRadioShow(bool.Parse(e.NewValue.ToString()));
        }

        private void PreviewDimensionRadioShow(bool bShow)
        {
            PreviewDimensionPanel.Visibility = bShow ? Visibility.Visible : Visibility.Hidden;
            PreviewDimensionPanel.IsEnabled = bShow;
        }

        /// <summary>
        /// Reads and writes the property registered under the name IsPreviewDimensionNeeded.
        /// </summary>
        public bool IsPreviewDimensionPanelNeeded
        {
            get { return (bool)GetValue(IsPreviewDimensionNeededProperty); }
            set { SetValue(IsPreviewDimensionNeededProperty, value); }
        }

        public delegate void PortClickedEventHandler(object sender, PortClickedEventArgs e);

        /// <summary>
        /// Bubble routing lets any ancestor element handle port clicks from this control;
        /// RaisePortClickedEvent is where it is raised.
        /// </summary>
        public static readonly RoutedEvent PortClickedEvent =
            EventManager.RegisterRoutedEvent("PortClicked",
            RoutingStrategy.Bubble,
            typeof(PortClickedEventHandler),
            typeof(PnPPreviewImage));

        /// <summary>
        /// _CurrentImagePath is rebuilt by FetchCurrentImagePath for each view load, _ImagePath is
        /// the folder every image name is combined with, and _ClassName is taken from the part in
        /// SetSource(Part).
        /// </summary>
        private string _CurrentImagePath = string.Empty;
        private string _ImagePath = string.Empty;
        private string _ClassName = string.Empty;
        /// <summary>
        /// Kept after each load so clicks can be hit-tested against its hot spots; null before the
        /// first load and again after an eNull load.
        /// </summary>
        private PreviewImageUtil.PreviewImageInfor _PreviewImageInfo;
        private const int PREVIEWWIDTH = 200;
        private const int PREVIEWHEIGHT = 200;
        private const int HOTSPOTSIZE = 16;

        /// <summary>
        /// Negative members select special loads in LoadImage; non-negative values are port indexes
        /// passed straight to GetImagePortPath, so hot-spot index i gives the file suffix _S
        /// followed by i.
        /// </summary>
        private enum ImageType : int
        {
            eNull = -2,
            eTenView = -1,
            eS0 = 0,
            eS1 = 1,
            eS2 = 2,
            eS3 = 3,
        }


        public PnPPreviewImage()
        {
            InitializeComponent();
            ExtraInitialize();
        }

        private void ExtraInitialize()
        {
        }

        /// <summary>
        /// Any change of the selected view reloads the image for that view.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadImage(ImageType.eTenView);
        }

        private void CatalogPartImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click position, in the image element's own coordinates, is truncated to whole
            // units to match the integer hot-spot rectangles.
            System.Drawing.Point point = new System.Drawing.Point((int)e.GetPosition(CatalogPartImage).X, (int)e.GetPosition(CatalogPartImage).Y);

            if((_PreviewImageInfo == null) ||(_PreviewImageInfo._HotSpotInfor == null))
                return;

            // The first hot spot whose rectangle contains the point wins, so later overlapping
            // spots are not reached; the port image is loaded before the event is raised, so
            // handlers see the new image already shown.
            for (int i = 0; i < _PreviewImageInfo._HotSpotInfor.Count; i++)
            {
                if (((System.Drawing.Rectangle)_PreviewImageInfo._HotSpotInfor[i]).Contains(point))
                {
                    LoadImage((ImageType)i);
                    OnPortClicked(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true when an image is shown or the eNull clear is done, false when the image
        /// cannot be built; the eTenView path lookup runs before the try, so an out-of-range view
        /// selection throws to the caller.
        /// </summary>
        private bool LoadImage(ImageType typeImage)
        {
            string strFilePath = string.Empty;
            if (typeImage == ImageType.eTenView)
            {
                FetchCurrentImagePath();
                strFilePath = _CurrentImagePath;
            }
            else if (typeImage != ImageType.eNull)
            {
                strFilePath = GetImagePortPath((int)typeImage); 
            }
            else
            {
                // eNull clears the hot spots and the image and disables the view combo box without
                // touching any file.
                _PreviewImageInfo = null;
                CatalogPartImage.Source = null;
                RefreshBtnStatus(false);
                return true;
            }

            try
            {
                // A new info object replaces the old one only if construction succeeds; if it
                // throws, the previous hot spots stay in place.
                _PreviewImageInfo = new PreviewImageUtil.PreviewImageInfor(strFilePath, PREVIEWWIDTH, PREVIEWHEIGHT, HOTSPOTSIZE); 
                Bitmap _imgZoom = _PreviewImageInfo.BuildImage(0);
                if (_imgZoom == null)
                {
                    RefreshBtnStatus(false);
                    return false;
                }

                CatalogPartImage.Source = PreviewImageUtil.PreviewImageInfor.loadBitmap(_imgZoom);
            }
            catch
            {
                RefreshBtnStatus(false);
                return false;
            }

            // Success re-enables the view combo box.
            RefreshBtnStatus(true);
            return true;
        }

        private void RefreshBtnStatus(bool enable)
        {
            ViewCollection.IsEnabled = enable;
        }

        private StringCollection ViewCollectionNames;
        /// <summary>
        /// Built once and reused; the list order maps ViewCollection.SelectedIndex to a view name,
        /// so it must match the order of the combo box items, e.g. index 7 gives SEISO.
        /// </summary>
        private void FetchViewNames()
        {
            if(ViewCollectionNames == null)
            {
                ViewCollectionNames = new StringCollection();

                ViewCollectionNames.Add("TOP");
                ViewCollectionNames.Add("BOTTOM");
                ViewCollectionNames.Add("RIGHT");
                ViewCollectionNames.Add("LEFT");
                ViewCollectionNames.Add("FRONT");
                ViewCollectionNames.Add("BACK");
                ViewCollectionNames.Add("SWISO");
                ViewCollectionNames.Add("SEISO");
                ViewCollectionNames.Add("NWISO");
                ViewCollectionNames.Add("NEISO");
            }
        }

        /************************************************************************/
        /* In DM, the preview image names are catalogPartNumber_viewName.bmp
         * i.e. 12-WSBC65_SWISO.bmp. Read the catalog part name and view 
         * name to fetch the image.
        /************************************************************************/
        private void FetchCurrentImagePath()
        {
            // SelectedIndex is used directly as a list index, so it must lie between 0 and 9; with
            // nothing selected (-1) the StringCollection indexer throws.
            int viewCollection_SelectedIndex = ViewCollection.SelectedIndex;
            string viewName = string.Empty;
            FetchViewNames();
            viewName = ViewCollectionNames[viewCollection_SelectedIndex];

            // E.g. class name "A" with index 7 gives "A_SEISO", combined with the image folder; no
            // file extension is appended here.
            string previewImageName = _ClassName + "_" + viewName;
            _CurrentImagePath = System.IO.Path.Combine(GetImagePath(), previewImageName);
        }


        /// <summary>
        /// Get the preview image from dm, the image path is passed 
        /// when the request is sent to service from AC
        /// </summary>
        /// <returns>founded the image path</returns>
        private string GetImagePath()
        {
            return _ImagePath;
        }

        /// <summary>
        /// Set the scource from the bitmapSource
        /// </summary>
        /// <param name="bitMap"></param>
        /// <returns></returns>
        protected BindResourceErrorState SetSource( BitmapSource bitMap)
        {
            // Clearing first also drops the hot spots and disables the combo box, so a bitmap
            // shown through this method is not clickable.
            try
            {
                LoadImage(ImageType.eNull);//Set a null source
                if (bitMap != null)
                {
                    CatalogPartImage.Source = bitMap;
                }
            }
            catch
            {
                return BindResourceErrorState.eNoPreviewBind;
            }

            return BindResourceErrorState.eOk;
        }

        /// <summary>
        /// Returns eFailed for a null part without changing any state; otherwise the result records
        /// failures from three stages in turn: fetching the bitmaps, loading the file image and
        /// loading the dimension image.
        /// </summary>
        public BindResourceErrorState SetSource(Autodesk.ZenlaTro.PartsRepository.Part part)
        {
            if (part == null)
            {
                return BindResourceErrorState.eFailed;
            }
            // The class name is read first because both view and port file names are built from
            // it.
            _ClassName = part[HelperUtils.PnPClassName].ToString();

            BindResourceErrorState result = BindResourceErrorState.eOk;

            try
            {
                Helper.GetPartGeomertyImage(part, ref _OriginalPreviewImage, ref _SizeImage);
            }
            catch
            {
                // These checks run only when the call throws; when both bitmaps are null,
                // eNoDimensionBind overwrites eNoPreviewBind.
                if (_OriginalPreviewImage == null)
                {
                    result = BindResourceErrorState.eNoPreviewBind;
                }
                if (_SizeImage == null)
                {
                    result = BindResourceErrorState.eNoDimensionBind;
                }
            }

            try
            {
                // A false return and an exception while loading the selected view both become
                // eNoPortBind.
                if (!LoadImage(ImageType.eTenView))
                {
                    result = BindResourceErrorState.eNoPortBind;
                }
            }
            catch
            {
                result = BindResourceErrorState.eNoPortBind;
            }
            finally
            {
                // On any failure other than a missing preview, the part's own preview bitmap, when
                // there is one, replaces the file image, and the result becomes that of the
                // protected SetSource.
                switch (result)
                {
                    case BindResourceErrorState.eOk:
                    case BindResourceErrorState.eNoPreviewBind:
                        break;

                    default:
                        if (_OriginalPreviewImage != null)
                        {
                            result = SetSource(PreviewImageUtil.PreviewImageInfor.loadBitmap(_OriginalPreviewImage));
                        }
                        break;
                }
            }

            // Preview mode is selected and the dimension panel is made visible whatever
            // IsPreviewDimensionPanelNeeded holds.
            PreviewRadio.IsChecked = true;
            PreviewDimensionPanel.Visibility = Visibility.Visible;
            try
            {
                CatalogPartDimensionImage.Source = PreviewImageUtil.PreviewImageInfor.loadBitmap(_SizeImage);
            }
            catch
            {
                // A dimension failure combines with any earlier result: eOk becomes
                // eNoDimensionBind, and every other state, eNoPortBind included, becomes
                // eNoPreviewAndDimensionBind.
                if (result == BindResourceErrorState.eOk)
                {
                    result = BindResourceErrorState.eNoDimensionBind;
                }
                else
                {
                    result = BindResourceErrorState.eNoPreviewAndDimensionBind;
                }
            }

            return result;

        }


        private void ParseImagePathFromAPI(string path)
        {
            // Null or empty input leaves the current image folder unchanged.
            if (String.IsNullOrEmpty(path))
            {
                return;
            }
            /*Parse the image paht and filename from the collection
             * "C:\temp\Data\v1\test\SimpleData\12-GES150F150_200.dat"
             */
            string imgPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), "Images"), "200");
            _ImagePath = imgPath;
        }

        private string GetImagePortPath(int index)
        {

            // Port images always come from the SEISO view: class "A" with index 2 gives
            // "A_SEISO_S2" inside the image folder.
            string imageName = _ClassName + "_SEISO_S" + index;
            return System.IO.Path.Combine(GetImagePath(), imageName);
        }

        /// <summary>
        /// Filled by Helper in SetSource(Part): the part's own preview, used as a fallback when the
        /// file image fails, and the dimension image.
        /// </summary>
        private Bitmap _OriginalPreviewImage;
        private Bitmap _SizeImage;

        /***********************************/
        /* Raise the event
        /***********************************/
        private void RaisePortClickedEvent(int index)
        {
            // RaiseEvent sets this control as the source; the index is the hot spot's position in
            // the list.
            PortClickedEventArgs args = new PortClickedEventArgs(PnPPreviewImage.PortClickedEvent);
            args.PortClickedIndex = index;
            RaiseEvent(args);
        }

        /// <summary>
        /// Handlers are stored by the routed event system rather than in a delegate field, so they
        /// run during bubbling like handlers attached in XAML.
        /// </summary>
        public event PortClickedEventHandler PortClicked
        {
            add { AddHandler(PortClickedEvent, value); }
            remove { RemoveHandler(PortClickedEvent, value); }
        }

        protected void OnPortClicked(int index)
        {
            RaisePortClickedEvent(index);
        }

        /// <summary>
        /// Switching back to preview makes the combo box visible but leaves its enabled state as
        /// the last image load set it.
        /// </summary>
        private void PreviewRadio_Checked(object sender, RoutedEventArgs e)
        {
            this.CatalogPartDimensionImage.Visibility = Visibility.Hidden;
            this.ViewCollection.Visibility = Visibility.Visible;
            this.PreviewBorder.Visibility = Visibility.Visible;
        }

        private void DimensionRadio_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewCollection.Visibility = Visibility.Hidden;
            this.PreviewBorder.Visibility = Visibility.Hidden;
            this.CatalogPartDimensionImage.Visibility = Visibility.Visible;
        }
    }
}
