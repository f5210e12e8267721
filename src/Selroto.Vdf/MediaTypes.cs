namespace Selroto.Vdf
{
    /// <summary>
    /// Contains constants for different MIME media types used in VDF.
    /// </summary>
    public static class MediaTypes
    {
        /// <summary>
        /// Plain text.
        /// </summary>
        public const string TextPlain = "text/plain";
        /// <summary>
        /// Rich text (only bold, italic, size, color).
        /// </summary>
        public const string RichText = "application/vnd.selroto.richtext+xml";
        /// <summary>
        /// A two dimensional scattered data set.
        /// </summary>
        public const string Duplet = "application/vnd.selroto.duplet";
        /// <summary>
        /// A three dimensional scattered data set.
        /// </summary>
        public const string Triplet = "application/vnd.selroto.triplet";
        /// <summary>
        /// Viz material.
        /// </summary>
        public const string Material = "application/vnd.selroto.viz.material";
        /// <summary>
        /// Viz geom.
        /// </summary>
        public const string Geom = "application/vnd.selroto.viz.geom";
        /// <summary>
        /// Fonts.
        /// </summary>
        public const string Font = "application/vnd.selroto.viz.font";
        /// <summary>
        /// Image.
        /// </summary>
        public const string Image = "application/vnd.selroto.viz.image";
        /// <summary>
        /// Clock.
        /// </summary>
        public const string Clock = "application/vnd.selroto.viz.clockcommands";
        /// <summary>
        /// Audio.
        /// </summary>
        public const string Audio = "application/vnd.selroto.viz.audio";
        /// <summary>
        /// Video.
        /// </summary>
        public const string Video = "application/vnd.selroto.viz.video";
        /// <summary>
        /// Viz Map.
        /// </summary>
        public const string VizMap = "application/vnd.selroto.curious.map+xml";
        /// <summary>
        /// Scroll Elements.
        /// </summary>
        public const string ScrollElements = "application/vnd.selroto.trio.scrollelements+xml";

        /// <summary>
        /// Atom, audio asset.
        /// </summary>
        public const string AssetAudio = "application/atom+xml;type=entry;media=audio";
        /// <summary>
        /// Atom, image asset.
        /// </summary>
        public const string AssetImage = "application/atom+xml;type=entry;media=image";
        /// <summary>
        /// Atom, video asset.
        /// </summary>
        public const string AssetVideo = "application/atom+xml;type=entry;media=video";
    }
}
