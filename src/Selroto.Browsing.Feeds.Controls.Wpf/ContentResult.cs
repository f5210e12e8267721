using System;

namespace Selroto.Browsing.Feeds.Controls.Wpf
{
    /// <summary>
    /// The content contained in a feed Atom Entry.
    /// </summary>
    public class ContentResult
    {
        /// <summary>
        /// Null on success. When set, ContentText should not be relied on.
        /// </summary>
        public string ErrorMessage { get; internal set; }
        public string ContentType { get; internal set; }

        /// <summary>
        /// This will be text if string.IsNullOrEmpty(ErrorMessage) is true.
        /// </summary>
        public string ContentText { get; internal set; }
        /// <summary>
        /// Set only for URL content, even when the download fails.
        /// </summary>
        public Uri ContentUri { get; internal set; }
    }
}
