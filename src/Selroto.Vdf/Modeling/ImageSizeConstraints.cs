namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Specifies constraints for images of a <see cref="FieldDef"/>.
    /// </summary>
    public class ImageSizeConstraints
    {
        /// <summary>
        /// Creates a new instance of the <see cref="Selroto.Vdf.Modeling.ImageSizeConstraints"/> class.
        /// </summary>
        /// <param name="minSizePixels">Minimum size pixels.</param>
        /// <param name="minAspect">Minimum aspect ratio.</param>
        /// <param name="maxAspect">Maximum aspect ratio.</param>
        public ImageSizeConstraints(int minSizePixels, double minAspect, double maxAspect)
        {
            // Stored as given; no ordering between minimum and maximum ratio is enforced.
            MinSizePixels = minSizePixels;
            MinAspectRatio = minAspect;
            MaxAspectRatio = maxAspect;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ImageSizeConstraints"/> class.
        /// </summary>
        public ImageSizeConstraints()
        {
            MinSizePixels = TypeDef.DefaultMinSizePixels;
            MinAspectRatio = TypeDef.DefaultMinAspectRatio;
            MaxAspectRatio = TypeDef.DefaultMaxAspectRatio;
        }

        /// <summary>
        /// Gets or sets minimum size (width or height depending) in pixels.
        /// </summary>
        /// <value>Minimum picture size (width or height) in pixels.</value>
        public int MinSizePixels { get; set; }

        /// <summary>
        /// Gets or sets minimum aspect ratio of the picture, specified as width divided by height.
        /// </summary>
        /// <value>Minimum aspect ratio.</value>
        public double MinAspectRatio { get; set; }

        /// <summary>
        /// Gets or sets maximum aspect ratio of the picture, specified as width divided by height.
        /// </summary>
        /// <value>Maximum aspect ratio.</value>
        public double MaxAspectRatio { get; set; }
    }
}
