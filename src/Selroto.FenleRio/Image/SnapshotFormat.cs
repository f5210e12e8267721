namespace Selroto.FenleRio.Image
{
    /// <summary>
    /// A unknown snapshot might be request if using the old capture type (non-raw image types).
    /// </summary>
    public enum SnapshotFormat
    {
        /// <summary>
        /// Unknown snapshot image type
        /// </summary>
        Unknown,

        /// <summary>
        /// RGBA-formatted byte image type
        /// </summary>
        Rgba,

        /// <summary>
        /// BGRA-formatted byte image type
        /// </summary>
        Bgra,

        /// <summary>
        /// ARGB-formatted byte image type, which the snapshot decoder does not convert
        /// </summary>
        Argb01,
    }
}
