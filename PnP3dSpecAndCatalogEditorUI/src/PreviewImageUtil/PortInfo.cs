namespace PreviewImageUtil
{
    /// <summary>
    /// The drawing's view window of a preview image, in drawing units: the image spans Left..Right and Bottom..Top.
    /// </summary>
    public class ViewPortInfo
    {
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>
    /// A port's point in the drawing units of the preview image's view window.
    /// </summary>
    public class PortPointInfo
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
