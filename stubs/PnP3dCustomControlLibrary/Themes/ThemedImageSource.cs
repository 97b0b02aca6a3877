// Stand-in for the CAD host's UI theme library (namespace Autodesk.Windows.Themes): an image source that picks an
// image by the current theme. There is one theme here, the light one: the image is the resource at the light path.
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Autodesk.Windows.Themes
{
    public class ThemedImageSource
    {
        /// <summary>The image at the light-theme resource path ("Assembly;Component/path"), or null where no
        /// assembly holds that resource.</summary>
        public System.Windows.Media.ImageSource this[string lightPath, string darkPath]
        {
            get
            {
                Uri uri = new Uri("pack://application:,,,/" + lightPath, UriKind.Absolute);
                try
                {
                    if (Application.GetResourceStream(uri) == null)
                        return null;
                }
                catch (System.IO.IOException)
                {
                    return null;
                }
                return new BitmapImage(uri);
            }
        }
    }
}
