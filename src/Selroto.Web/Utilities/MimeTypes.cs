/*
 * Holds media type strings as compile-time constants for links and content types, such as those
 * LinkManager puts on self, payload, model and thumbnail feed links.
 */
namespace Selroto.Web.Utilities
{
    /// <summary>
    /// the defined mime types
    /// </summary>
    public static class MimeTypes
    {
        /// <summary>
        /// Because these are const, their values are copied into calling assemblies at compile
        /// time, so a changed value only reaches those assemblies after they are rebuilt.
        /// </summary>
        public const string AtomPub = "application/atomsvc+xml";
        public const string Atom = "application/atom+xml";
        public const string Rss = "application/rss+xml";
        public const string Css = "text/css";
        public const string Html = "text/html";
        public const string Xhtml = "application/xhtml+xml";
        public const string JavaScript = "application/javascript";
        public const string Png = "image/png";
        public const string Jpeg = "image/jpeg";
        public const string Bmp = "image/bmp";
        public const string Tiff = "image/tiff";
        public const string Gif = "image/gif";
        public const string Ief = "image/ief";
        public const string Pict = "image/pict";
        /// <summary>
        /// Plain text
        /// </summary>
        public const string Text = "text/plain";
        /// <summary>
        /// XML text
        /// </summary>
        public const string Xml = "text/xml";
        /// <summary>
        /// Vendor-specific types; LinkManager labels payload links with Payload, model links with
        /// Model and update script links with Updatescript.
        /// </summary>
        public const string Payload = "application/vnd.selroto.payload+xml";
        public const string Model = "application/vnd.selroto.model+xml";
        public const string Silverlight = "application/x-silverlight-2";
        public const string Updatescript="application/vnd.selroto.updatescript+text";
        public const string Sceneinfo="application/vnd.selroto.sceneinfo+xml";
        public const string Mastertemplate = "application/vnd.selroto.mastertemplate+xml";
        /// <summary>
        /// The type parameter tells clients whether an Atom document is a feed or a single entry;
        /// LinkManager uses AtomEntry for self links and AtomFeed for collections.
        /// </summary>
        public const string AtomFeed="application/atom+xml;type=feed";
        public const string AtomEntry="application/atom+xml;type=entry";
        public const string OpenSearchDescription = "application/opensearchdescription+xml";
        public const string Icon = "image/vnd.microsoft.icon";
        public const string VizError="application/vnd.selroto.error+xml";
    }
}
