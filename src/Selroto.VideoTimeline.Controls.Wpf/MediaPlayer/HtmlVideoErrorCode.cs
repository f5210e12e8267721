namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <remarks>
    /// <seealso href="https://html.spec.whatwg.org/multipage/embedded-content.html#error-codes">HTML specification of these error codes</seealso>
    /// </remarks>
    public enum HtmlVideoErrorCode
    {
        /// <summary>
        /// Indicates no error condition.
        /// </summary>
        NoError = 0,

        /// <summary>
        /// Fetching the media was aborted by the user.
        /// </summary>
        MEDIA_ERR_ABORTED = 1,

        /// <summary>
        /// The media format is supported, but the user agent could not download the media,
        /// due to network errors.
        /// </summary>
        MEDIA_ERR_NETWORK = 2,

        /// <summary>
        /// The media format is supported, but opening it as a video was not possible due to
        /// an error in the encoding, or the fact that the format requires features the user agent
        /// does not have.
        /// </summary>
        MEDIA_ERR_DECODE = 3,

        /// <summary>
        /// The given media format, as determined by the server, is not supported.
        /// </summary>
        MEDIA_ERR_SRC_NOT_SUPPORTED = 4,

        /// <summary>
        /// The file could be opened, but it was empty or does not consist of any recognized
        /// video streams.
        /// </summary>
        MEDIA_ERR_SRC_NOT_SUPPORTED_2 = 5
    }
}
