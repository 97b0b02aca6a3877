/*
 * Shows a startup window that offers spec and catalog actions, lists recent files and remembers a
 * "do not show" choice. The constructor loads icons and images, reads the stored settings and
 * fills the recent spec and catalog lists. When TimeBomb.DayDifference returns a positive count,
 * that count is put into the context text. Pointing at a link shows a context message, and
 * clicking it raises a matching event through the shared SnCManager, then closes the window for
 * most links. Closing writes the checkbox state back to the settings XML.
 */
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for WelcomeScreen.xaml
    /// </summary>
    public partial class WelcomeScreen : Window
    {
        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap creates, which the garbage collector
        /// does not release; each finally block deletes it right after conversion, even if
        /// CreateBitmapSourceFromHBitmap throws.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr handle);

        /// <summary>
        /// Holds the manager passed to the constructor; every link click raises its event through
        /// this object.
        /// </summary>
        private SnCManager m_SnCManager;
        /// <summary>
        /// Filled by ReadWelcomeScreenSettings before LoadWelcomeScreenSettings reads DoNotShow
        /// from it, so that call order in ExtraInitializeComponent has to hold.
        /// </summary>
        private WelcomeScreenSettings m_WSS;

        public WelcomeScreen(ref SnCManager sncManager)
        {
            InitializeComponent();
            // Runs after InitializeComponent because it sets Source on named XAML elements and
            // adds children to the named stack panels, which exist only once the markup is loaded.
            ExtraInitializeComponent(ref sncManager);
        }

        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            this.Icon = (ImageSource)HelperUtils.loadIcon(Resourses.SEAppIco);

            m_SnCManager = sncManager;

            CloseButtonImage.Source = (ImageSource)HelperUtils.loadIcon(Properties.Resources.CloseWS);

            IntPtr hBitmap = Resourses.SEWelcome.GetHbitmap();
            try
            {
                WelcomeMainImage.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }

            hBitmap = Resourses.SEWelcomeTop.GetHbitmap();
            try
            {
                WelcomeImageTop.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }

            //Read Welcome Screen Settings.
            ReadWelcomeScreenSettings();

            //Load Settings.
            LoadWelcomeScreenSettings();

            int DaysTobeBlocked = TimeBomb.DayDifference();
            if (DaysTobeBlocked > 0)
            {
                ContextText.Text = string.Format(Properties.Resources.IDS_TIMEBOMB_MESSAGE3, DaysTobeBlocked);
            }
        }

        /// <summary>
        /// Runs however the window closes, including the close button and the Close call after a
        /// link click, so the checkbox state is saved in each case.
        /// </summary>
        private void WelcomeScreenDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WriteWelcomeScreenSettings();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TextBlock? TextBlock = sender as TextBlock;
            if (TextBlock == null)
                return;

            DoAction(TextBlock, true);
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBlock? TextBlock = sender as TextBlock;
            if (TextBlock == null)
                return;

            DoAction(TextBlock, false);
        }

        /// <summary>
        /// Maps the sender's Name to one action: when bClick is true it raises that action's event,
        /// and when false it shows its hover message. For example, clicking "SpecNew" raises
        /// SnC_CreateSpec with an empty RootEventArgsData and then closes the window, while
        /// hovering over it formats IDS_WS_SPEC_NEW.
        /// </summary>
        private void DoAction(TextBlock TextBlock, bool bClick)
        {
            RootEventArgsData oRoot = new RootEventArgsData();

            switch (TextBlock.Name)
            {
                case "SpecOpen":
                    if (bClick)
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SnC_OpenSpec, oRoot));
                    else
                        ShowContextString(Properties.Resources.IDS_WS_SPEC_OPEN);
                    break;
                case "SpecNew":
                    if (bClick)
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SnC_CreateSpec, oRoot));
                    else
                        ShowContextString(Properties.Resources.IDS_WS_SPEC_NEW);
                    break;
                case "SpecNewFromExisting":
                    if (bClick)
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SnC_NewFromExisting_Spec, oRoot));
                    else
                        ShowContextString(Properties.Resources.IDS_WS_SPEC_NEW_FROM_EXST);
                    break;
                // The three online entries leave with return instead of break, so a click raises
                // the event but skips the Close call at the end and the window stays open.
                case "Help":
                    if (bClick)
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SnC_LogonForOnlineHelp, oRoot));
                    else
                        ShowContextString(Properties.Resources.IDS_WS_HELP);
                    return;
                case "SampleFiles":
                    if (bClick)
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SnC_LogonForSampleFiles, oRoot));
                    else
                        ShowContextString(Properties.Resources.IDS_WS_SAMPLE_FILES);
                    return;
                case "PlantExchange":
                    if (bClick)
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SnC_LogonForPlantExchange, oRoot));
                    else
                        ShowContextString(Properties.Resources.IDS_WS_PLANT_EXCHANGE);
                    return;
                case "CatalogOpen":
                    if (bClick)
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SnC_OpenCatalog, oRoot));
                    else
                        ShowContextString(Properties.Resources.IDS_WS_CATALOG_OPEN);
                    break;
                case "CatalogNewFromExisting":
                    if (bClick)
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SnC_NewFromExisting_Catalog, oRoot));
                    else
                        ShowContextString(Properties.Resources.IDS_WS_CATALOG_NEW_FROM_EXST);
                    break;
                // Recent-file entries carry the full path in ToolTip, set in AddRecentFile. A
                // click sends that path as StringData with SnC_File, and hovering shows the raw
                // path without formatting.
                case "RecentFile":
                    if (bClick)
                    {
                        string path = TextBlock.ToolTip.ToString();
                        StringData? oStringData = new StringData(path);
                        m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.SnC_File, oStringData));
                    }
                    else
                        ContextText.Text = TextBlock.ToolTip.ToString();
                    break;
                // A name not listed here does nothing on hover, and on click it only closes the
                // window.
                default:
                    break;
            }

            if (bClick)
                this.Close();
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears the context text, because string.Format on an empty pattern yields an empty
            // string.
            ShowContextString(string.Empty);
        }

        private void ReadWelcomeScreenSettings()
        {
            XmlIO_Helper.ReadWelcomeScreenUserSettingsXML(ref m_WSS);
        }

        /// <summary>
        /// Reads the stored settings again before changing only DoNotShow, so the other values
        /// written back come from the file rather than from the copy loaded at startup.
        /// </summary>
        private void WriteWelcomeScreenSettings()
        {
            XmlIO_Helper.ReadWelcomeScreenUserSettingsXML(ref m_WSS);

            m_WSS.DoNotShow = DoNotShowCheck.IsChecked.Value;

            XmlIO_Helper.WriteWelcomeScreenUserSettingsXML(m_WSS);
        }

        private void LoadWelcomeScreenSettings()
        {
            System.Collections.Specialized.StringCollection RecentSpecs = null;
            System.Collections.Specialized.StringCollection RecentSpecPaths = null;

            // Passing true asks for recent specs, and false below asks for catalogs. Names and
            // paths come back as parallel collections, and the loop indexes the paths collection
            // with the names' index.
            Helper.GetRecentFiles(true, ref RecentSpecs, ref RecentSpecPaths);

            for (int i = 0; i < RecentSpecs.Count; i++)
            {
                AddRecentFile(true, RecentSpecs[i], RecentSpecPaths[i]);
            }

            System.Collections.Specialized.StringCollection RecentCatalogs = null, RecentCatalogPaths = null;
            Helper.GetRecentFiles(false, ref RecentCatalogs, ref RecentCatalogPaths);

            for (int i = 0; i < RecentCatalogs.Count; i++)
            {
                AddRecentFile(false, RecentCatalogs[i], RecentCatalogPaths[i]);
            }

            DoNotShowCheck.IsChecked = m_WSS.DoNotShow;
        }

        /// <summary>
        /// Uses the resource string as a format pattern whose placeholder receives the product name
        /// with its release year.
        /// </summary>
        private void ShowContextString(string ContextString)
        {
            ContextText.Text = string.Format(ContextString, PnPAcExeBrandRes.Helper.GetSpecCatalogNameWithReleaseYear());
        }

        /// <summary>
        /// Builds a clickable text block styled from the window's SubItem resources, and skips any
        /// entry whose name is null or empty. Every entry is named "RecentFile", which is how
        /// DoAction routes it to the recent-file case.
        /// </summary>
        private void AddRecentFile(bool bSpec, string Name, string Path)
        {
            if (string.IsNullOrEmpty(Name))
                return;

            TextBlock RecentFile = new TextBlock();
            RecentFile.Name = "RecentFile";
            RecentFile.FontFamily = FindResource("SubItem_FontFamily") as FontFamily;
            RecentFile.FontSize = 16F;
            RecentFile.Foreground = FindResource("SubItem_Brush") as SolidColorBrush;
            RecentFile.Cursor = FindResource("SubItem_Cursor") as Cursor;
            // Cuts long names with an ellipsis on a single line; the full path stays visible
            // through the tooltip and the hover text.
            RecentFile.TextTrimming = TextTrimming.CharacterEllipsis;

            RecentFile.TextWrapping = TextWrapping.NoWrap;
            RecentFile.Text = Name;

            RecentFile.ToolTip = Path;

            RecentFile.MouseEnter += new MouseEventHandler(TextBlock_MouseEnter);
            RecentFile.MouseLeave += new MouseEventHandler(TextBlock_MouseLeave);
            RecentFile.MouseDown += new MouseButtonEventHandler(TextBlock_MouseDown);

            // The flag picks the panel, so specs and catalogs appear in separate lists in the
            // order the helper returned them.
            if (bSpec)
                RecentSpecsStackPanel.Children.Add(RecentFile);
            else
                RecentCatalogsStackPanel.Children.Add(RecentFile);
        }
    }
}
