/*
 * Defines the drag payload for playlist entries, the source record carrying the originating
 * playlist's path, host and type, and the argument bundle handed to a drop handler.
 * PlaylistDragObject's static constructor registers a parameterless creator under the
 * "playlistentry" key in DragObject.DragObjectCreators, so code looking up that key gets a fresh
 * PlaylistDragObject. PlaylistDragSource writes its playlist path as an XML attribute in
 * SerialiseSourceAttributes and reads it back in ParseXmlData. PlaylistDropEventArgs holds the
 * target playlist, drag object, entry, insertion point, operation and reverse-order flag as
 * read-only properties.
 */
namespace Selroto.Mse.Playlist.DragDrop
{
    using Collections.Trees;
    using Mse.DragDrop;
    using Utilities.DragDrop;

    #region Model entry drag object and adjusted drop event model

    public class PlaylistDragObject : MseDragObject
    {
        /// <summary>
        /// The static constructor registers the creator before the type is first used;
        /// RegisterInFactory is also public, so it can be called directly.
        /// </summary>
        static PlaylistDragObject() { RegisterInFactory(); }
        /// <summary>
        /// Uses an empty host, an empty playlist path and Move; this is the form the registered
        /// factory creator invokes.
        /// </summary>
        public PlaylistDragObject()
            : this(string.Empty, string.Empty, DragDropOperation.Move)
        {
        }

        public PlaylistDragObject(string host, string playlist, DragDropOperation operation)
            : base(new PlaylistDragSource(host, playlist), operation)
        {
            // This string must match the key used in RegisterInFactory.
            DragObjectType = "playlistentry";
        }

        public PlaylistDragObject(Playlist playlist, DragDropOperation operation)
            : base(new PlaylistDragSource(playlist), operation)
        {
            DragObjectType = "playlistentry";
        }

        public static void RegisterInFactory()
        {
            // Indexer assignment replaces any earlier creator for this key, so calling this more
            // than once leaves one registration.
            DragObject.DragObjectCreators["playlistentry"] = () => new PlaylistDragObject();
        }
    }

    public class PlaylistDragSource : MseDragSource
    {
        /// <summary>
        /// Only read by IsReadonly; it stays null for the parameterless and string-based
        /// constructors.
        /// </summary>
        private readonly Playlist playlist;

        public PlaylistDragSource()
        {
            PlaylistPath = string.Empty;
        }

        public PlaylistDragSource(Playlist playlist)
        {
            this.playlist = playlist;
            // A null playlist gives an empty path and host and PlaylistType.None instead of
            // failing on the dereferences below.
            if (playlist == null)
            {
                PlaylistPath = string.Empty;
                MseHost = string.Empty;
                PlaylistType = PlaylistType.None;
                return;
            }
            PlaylistPath = playlist.Path;
            MseHost = playlist.MseConnection.ConnectedHost;
            PlaylistType = playlist.PlaylistType;
        }

        /// <summary>
        /// Leaves PlaylistType at its default and the playlist field null, so IsReadonly falls back
        /// to the base value.
        /// </summary>
        public PlaylistDragSource(string host, string playlistPath)
        {
            MseHost = host;
            PlaylistPath = playlistPath;
        }

        public string PlaylistPath { get; set; }

        public PlaylistType PlaylistType { get; set; }

        public override bool IsReadonly
        {
            // With a playlist held, read-only state follows the playlist itself, and values
            // written through the setter are not reflected.
            get { return playlist == null ? base.IsReadonly : playlist.IsReadOnly; }
            set { base.IsReadonly = value; }
        }

        public override void SerialiseSourceAttributes(System.Text.StringBuilder sb)
        {
            base.SerialiseSourceAttributes(sb);
            // Writes playlist="path" with the path XML-escaped so it stays valid attribute text.
            sb.Append(" playlist=\"");
            sb.Append(System.Security.SecurityElement.Escape(PlaylistPath));
            sb.Append("\" ");
        }

        public override void ParseXmlData(System.Xml.XmlNode xn)
        {
            base.ParseXmlData(xn);
            // A missing playlist attribute leaves PlaylistPath unchanged, for example empty after
            // the parameterless constructor.
            var playlistAttribute = xn.Attributes.GetNamedItem("playlist");
            if (playlistAttribute != null)
                PlaylistPath = playlistAttribute.Value;
        }
    }

    public class PlaylistDropEventArgs
    {
        public PlaylistDropEventArgs(Playlist playlist, PlaylistDragObject dragObject, PlaylistEntry entry, Where insertionPoint, DragDropOperation operation,
                                     bool reverseDropOrder)
        {
            Playlist = playlist;
            DragObject = dragObject;
            PlaylistEntry = entry;
            InsertionPoint = insertionPoint;
            DragOperation = operation;
            DropInReverse = reverseDropOrder;
        }

        public Playlist Playlist { get; private set; }
        public PlaylistDragObject DragObject { get; private set; }
        public PlaylistEntry PlaylistEntry { get; private set; }
        public Where InsertionPoint { get; private set; }
        public DragDropOperation DragOperation { get; private set; }
        public bool DropInReverse { get; private set; }
    }

    #endregion
}
