namespace Selroto.Mse.Directory
{
    using Selroto.Mse.DragDrop;
    using Selroto.Utilities.DragDrop;

    /// <summary>
    /// Used by playlist directories during drag and drop. Each source on which a drag
    /// and drop operation is started can create the necessary representation for the item.
    /// </summary>
    public class PlaylistDirectoryDragObject : MseDragObject
    {
        /// <summary>Registers the drag object class in the factory.</summary>
        static PlaylistDirectoryDragObject()
        {
            // The static constructor runs before the first use of the type, so the factory entry
            // exists before any drag object of this kind is asked for.
            RegisterInFactory();
        }

        /// <summary>Initializes a new instance of the PlaylistDirectoryDragObject class.</summary>
        public PlaylistDirectoryDragObject()
            : this("localhost", DragDropOperation.Move)
        {
        }

        /// <summary>Initializes a new instance of the PlaylistDirectoryDragObject class.</summary>
        /// <param name="host">The MSE host.</param>
        /// <param name="operation">The drag drop operation.</param>
        public PlaylistDirectoryDragObject(string host, DragDropOperation operation)
            : base(new MseDragSource(host), operation)
        {
            // This key has to match the one used in RegisterInFactory, or a dropped object could
            // not be recreated from its type name.
            DragObjectType = "playlistdirectoryitem";
        }

        /// <summary> Register a factory there instances of this class can be created.</summary>
        public static void RegisterInFactory()
        {
            // Assigning by index overwrites any earlier entry, so calling this more than once is
            // harmless.
            DragObject.DragObjectCreators["playlistdirectoryitem"] =
                delegate { return new PlaylistDirectoryDragObject(); };
        }
    }
}
