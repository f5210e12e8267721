namespace Selroto.FenleRio.Image
{
    /// <summary>
    /// Which image <see cref="VizSnapshot.ToBitmap"/> builds from a snapshot.
    /// </summary>
    public enum SnapshotView
    {
        /// <summary>
        /// The colours, with the key as alpha.
        /// </summary>
        Regular,

        /// <summary>
        /// The colours at full alpha.
        /// </summary>
        BW,

        /// <summary>
        /// The key as a grayscale image at full alpha.
        /// </summary>
        Key,
    }

    /// <summary>
    /// Row order of the bitmap <see cref="VizSnapshot.ToBitmap"/> builds.
    /// </summary>
    public enum Orientation
    {
        Normal,

        /// <summary>
        /// Rows in reverse order: the image mirrored about its horizontal axis.
        /// </summary>
        HorizontalFlip,
    }
}
