namespace Selroto.Media.Controls.Wpf.Imaging
{
    /// <summary>
    /// describes a crop: its name, the aspect ratio the selection keeps and the minimum size of the
    /// cropped image.
    /// </summary>
    public class CropInfo
    {
        /// <summary>
        /// a crop without aspect ratio and without minimum size.
        /// </summary>
        public CropInfo()
            : this(string.Empty, 0, 0, 0, 0)
        {
        }

        /// <summary>
        /// a crop keeping aspectWidth:aspectHeight; a zero or negative side means no aspect ratio.
        /// </summary>
        public CropInfo(string name, double aspectWidth, double aspectHeight, double minimumWidth, double minimumHeight)
        {
            Name = name;
            AspectWidth = aspectWidth;
            AspectHeight = aspectHeight;
            MinimumWidth = minimumWidth;
            MinimumHeight = minimumHeight;
        }

        /// <summary>
        /// display name of the crop.
        /// </summary>
        public string Name { get; private set; }

        public double AspectWidth { get; private set; }

        public double AspectHeight { get; private set; }

        /// <summary>
        /// minimum width of the cropped image, in image pixels.
        /// </summary>
        public double MinimumWidth { get; private set; }

        /// <summary>
        /// minimum height of the cropped image, in image pixels.
        /// </summary>
        public double MinimumHeight { get; private set; }

        /// <summary>
        /// true when the selection must keep <see cref="AspectRatio"/>.
        /// </summary>
        public bool HasAspectRatio
        {
            get { return AspectWidth > 0 && AspectHeight > 0; }
        }

        /// <summary>
        /// width divided by height; 0 without aspect ratio.
        /// </summary>
        public double AspectRatio
        {
            get { return HasAspectRatio ? AspectWidth / AspectHeight : 0; }
        }
    }
}
