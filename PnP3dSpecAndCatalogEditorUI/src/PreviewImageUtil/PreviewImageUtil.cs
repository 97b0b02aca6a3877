/*
 * Builds preview bitmaps of a part image with its ports marked. ImagePortInfo is the XML form of a
 * viewport rectangle in drawing coordinates together with a list of PortPointInfo points.
 * PreviewImageInfor loads name.png and name.xml and maps each port into pixel space as a square
 * hotspot. BuildImage then draws the picture with an icon and an "S" number at each hotspot.
 * loadBitmap turns the resulting GDI+ Bitmap into a WPF BitmapSource and frees the GDI handle.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;
using System.Runtime.InteropServices;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;

namespace PreviewImageUtil
{
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class ImagePortInfo
    {
        private ImagePortInfo()
        {
        }

        public ViewPortInfo ViewPort
        {
            get
            {
                return (_viewInfo);
            }
            set
            {
                _viewInfo = value;
            }
        }

        /// <summary>
        /// Tells the serializer that the items in the untyped ArrayList are PortPointInfo, so items
        /// of any other type cannot be serialized.
        /// </summary>
        [XmlArrayItem(typeof(PortPointInfo))]
        public System.Collections.ArrayList PortsInfo
        {
            get
            {
                return _portsInfo;
            }
            set
            {
                _portsInfo = value;
            }
        }

        public ImagePortInfo(System.Collections.ArrayList ports, ViewPortInfo view)
        {
            _portsInfo = ports;
            _viewInfo = view;
        }

        #region Serialize to and deserialize from xml file
        public void ToXmlFile(string filename)
        {
            StreamWriter writer = new StreamWriter(filename);
            ToXmlStreamWriter(writer);
            writer.Close();
        }

        public void ToXmlStream(System.IO.Stream stream)
        {
            StreamWriter writer = new StreamWriter(stream);
            ToXmlStreamWriter(writer);
        }

        /// <summary>
        /// The serializer is created on first use and cached in a static field shared by the
        /// writing and reading paths.
        /// </summary>
        public void ToXmlStreamWriter(System.IO.StreamWriter writer)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof (ImagePortInfo));
            }
            s_serializer.Serialize(writer, this);
        }

        public static ImagePortInfo FromXmlFile(string filename)
        {
            StreamReader reader = new StreamReader(filename);
            ImagePortInfo info = null;
            try
            {
                info = FromXmlStreamReader(reader);
            }
            finally
            {
                reader.Close();
            }
            return info;
        }

        /// <summary>
        /// Closing the reader in finally also closes the caller's stream.
        /// </summary>
        public static ImagePortInfo FromXmlStream(System.IO.Stream stream)
        {
            StreamReader reader = new StreamReader(stream);
            ImagePortInfo info = null;
            try
            {
                info = FromXmlStreamReader(reader);
            }
            finally
            {
                reader.Close();
            }
            return info;
        }

        public static ImagePortInfo FromXmlStreamReader(System.IO.StreamReader reader)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof (ImagePortInfo));
            }
            return (ImagePortInfo) s_serializer.Deserialize(reader);
        }
        #endregion

        private System.Collections.ArrayList _portsInfo;
        private ViewPortInfo _viewInfo;        

        private static XmlSerializer s_serializer = null;
    }

    public class PreviewImageInfor
    {
        public System.Collections.ArrayList _HotSpotInfor;

        public int Width;
        public int Height;
        public int HotSpotSize;
        public ImagePortInfo _imagePortInfo;

        private Image _image;

        /// <summary>
        /// Any failure loading either file leaves both the image and the port info null.
        /// _HotSpotInfor then stays null and BuildImage returns null. A readable image is discarded
        /// if its XML fails.
        /// </summary>
        public PreviewImageInfor(string fileName, int width, int height, int hotSpotSize)
        {
            string portFileName = fileName + ".xml";
            string imageFileName = fileName + ".png";
            try
            {
                _image = Image.FromFile(imageFileName);
                _imagePortInfo = ImagePortInfo.FromXmlFile(portFileName);
            }
            catch
            {
                _imagePortInfo = null;
                _image = null;
            }

            Width = width;
            Height = height;
            HotSpotSize = hotSpotSize;

            InitializeHotSpotInfor();
        }
        
        private void InitializeHotSpotInfor()
        {
            if (_imagePortInfo == null)
            {
                return;
            }

            _HotSpotInfor = new System.Collections.ArrayList();

            foreach(PortPointInfo ptInfo in _imagePortInfo.PortsInfo)
            {
                int centerX, centerY;
                // Scales each port's offset inside the viewport to the pixel size. Y is subtracted
                // from Height because bitmap rows grow downward, so a port at Right lands at x =
                // Width and a port at Bottom lands at y = Height.
                centerX = (int)(Width * ((ptInfo.X - _imagePortInfo.ViewPort.Left) / (_imagePortInfo.ViewPort.Right - _imagePortInfo.ViewPort.Left)));
                centerY = Height - (int)(Height * ((ptInfo.Y - _imagePortInfo.ViewPort.Bottom) / (_imagePortInfo.ViewPort.Top - _imagePortInfo.ViewPort.Bottom)));//Must transfer it.

                // Centers a square of HotSpotSize on the port, using integer halving: a size of 20
                // offsets by 10, and 15 offsets by 7.
                Rectangle rectHotSpot = new Rectangle(centerX - HotSpotSize/2, centerY - HotSpotSize/2, HotSpotSize, HotSpotSize);

                _HotSpotInfor.Add(rectHotSpot);
            }
        }

        public Bitmap BuildImage(int index)
        {
            if (_image == null || _imagePortInfo == null)
            {
                return null;
            }

            // The canvas is always Width by Height, and the source image is drawn from the
            // top-left corner.
            Bitmap myImage = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
           
            Graphics grap = Graphics.FromImage(myImage);
            grap.DrawImage(_image, 0, 0);

            for (int i=0; i < _HotSpotInfor.Count; i++)
            {
                Rectangle rect = (Rectangle)_HotSpotInfor[i];
                grap.DrawIcon(Resources.Error, rect);

                //1. Draw string at the right place
                Rectangle rectText = new Rectangle((rect.X > Width/2 ? rect.X - 15 : rect.X + 15), (rect.Y > Height/2 ? rect.Y : rect.Y + rect.Height), 20, 20); //Suppose the rect == 20
                grap.DrawString("S" + (i+1).ToString(), new Font("", 8, System.Drawing.FontStyle.Bold), new System.Drawing.SolidBrush(System.Drawing.Color.Blue), rectText);
            }
            
            return myImage;
        }

        public static BitmapSource loadBitmap(Bitmap source)
        {
            // GetHbitmap creates a GDI handle owned by the caller. The finally block deletes it
            // whether or not the conversion succeeds.
            IntPtr ip = source.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(ip);
            }
        }

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr handle);
    }
}
