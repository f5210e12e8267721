namespace Selroto.Mse.Directory.Model
{
    using Selroto.Collections;
    using Selroto.Mse.MseClient.XmlBindings;

    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;

    /// <summary>
    /// Directory item model for playlists. Contains the child nodes of this item.
    /// </summary>
    public class PlaylistDirectoryItemModel : NotifyPropertyChangedBase, IDirectoryItemModel
    {
        /// <summary>Type of the playlist collection.</summary>
        public static readonly string PlaylistCollectionTypeName = "playlist";

        /// <summary>The name.</summary>
        private string name;

        /// <summary>The description.</summary>
        private string description;

        /// <summary>The reference path.</summary>
        private string refPath;

        /// <summary>The tag.</summary>
        private string tag;


        /// <summary>Initializes a new instance of the PlaylistDirectoryItemModel class.</summary>
        public PlaylistDirectoryItemModel()
        {
            // Intentionally left empty. The user should be in charge of initializing the children collection.
        }


        /// <summary>Gets the type of the collection.</summary>
        /// <value>The type of the collection.</value>
        public string CollectionType
        {
            get { return PlaylistCollectionTypeName; }
        }

        /// <summary>Gets or sets the path.</summary>
        /// <value>The path.</value>
        [BindPath]
        public string Path { get; set; }

        /// <summary>Gets the children.</summary>
        /// <value>The children.</value>
        [BindChildren(ElementFactory = typeof(PlaylistDirectoryItemModelFactory))]
        public ObservableCollection<IDirectoryItemModel> Children { get; private set; }

        /// <summary>Gets or sets the tag name.</summary>
        /// <value>The tag.</value>
        [BindTagName]
        public string Tag
        {
            get { return tag; }
            set
            {
                tag = value;
                // Only non-"ref" tags get a child collection, so a "ref" leaf keeps Children null.
                // Each time a non-"ref" tag is set, a new empty collection replaces the old one.
                if (value != "ref")
                {
                    Children = new ObservableCollection<IDirectoryItemModel>();
                }
            }
        }

        /// <summary>Gets or sets the full pathname of the reference file.</summary>
        /// <value>The full pathname of the reference file.</value>
        [BindText]
        public string RefPath
        {
            get { return refPath; }
            set
            {
                // Null and whitespace-only values are stored as an empty string.
                Set(ref refPath, value == null || value.Trim() == string.Empty ? string.Empty : value, "RefPath");
            }
        }

        /// <summary>Gets or sets the name.</summary>
        /// <value>The name.</value>
        [BindName]
        public string Name
        {
            get { return name; } set { Set(ref name, value, "Name"); }
        }
        
        /// <summary>Gets or sets the description.</summary>
        /// <value>The description.</value>
        [Bind("description")]
        public string Description
        {
            get { return description; }
            set { Set(ref description, value, "Description"); }
        }
    }
}
