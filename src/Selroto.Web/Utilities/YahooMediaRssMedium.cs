namespace Selroto.Web.Utilities
{
    /// <summary>
    /// the yahoo medium 
    /// </summary>
    public enum YahooMediaRssMedium
    {
        /// <summary>
        /// These lower-case names are written as they stand, so they can be used directly as Media
        /// RSS medium values.
        /// </summary>
        image,
        audio,
        video,
        document,
        executable
    }
}
