namespace Selroto.Mse.Directory.Model
{
    using Selroto.Collections;
    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.XmlBindings;
    using Selroto.Utilities.General;

    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// Sets up carousel data. Keep in mind that you can have sub carousels within carousels.
    /// </summary>
    public class CarouselDirectoryItemModel : NotifyPropertyChangedBase, IDirectoryItemModel, ICompletable
    {
        /// <summary>Type of the carousel collection.</summary>
        public static readonly string CarouselCollectionTypeName = "carousel";

        /// <summary>True if this element is completed.</summary>
        private bool isComplete;

        /// <summary>The name.</summary>
        private string name;

        /// <summary>The reference path.</summary>
        private string refPath;

        /// <summary>The description.</summary>
        private string description;


        /// <summary>Initializes a new instance of the CarouselDirectoryItemModel class.</summary>
        public CarouselDirectoryItemModel()
        {
            // Children starts out non-null, so the null check in RefPath only matters if something
            // clears it later.
            Children = new ObservableCollection<IDirectoryItemModel>();
        }


        /// <summary>
        /// Gets or sets a value indicating whether this directory item model is complete.
        /// </summary>
        /// <value>true if this object is completed, false if not.</value>
        public bool IsComplete
        {
            get { return isComplete; }
            set { Set(ref isComplete, value, "IsComplete"); }
        }

        /// <summary>Gets the type of the collection.</summary>
        /// <value>The type of the collection.</value>
        public string CollectionType
        {
            get { return CarouselCollectionTypeName; }
        }

        /// <summary>Gets or sets the path.</summary>
        /// <value>The path.</value>
        [BindPath]
        public string Path { get; set; }

        /// <summary>Gets or sets the tag name.</summary>
        /// <value>The tag.</value>
        [BindTagName]
        public string Tag { get; set; }

        /// <summary>Gets the children.</summary>
        /// <value>The children.</value>
        [BindChildren(ElementFactory = typeof(CarouselDirectoryItemModelFactory))]
        public ObservableCollection<IDirectoryItemModel> Children { get; private set; }

        /// <summary>Gets or sets the full pathname of the reference file.</summary>
        /// <value>The full pathname of the reference file.</value>
        [BindText]
        public string RefPath
        {
            get { return refPath; }
            set
            {
                // Null and whitespace-only values are stored as an empty string, so later checks
                // can rely on string.IsNullOrEmpty alone.
                Set(ref refPath, value == null || value.Trim() == string.Empty ? string.Empty : value, "RefPath");
                // An item with no reference is a container, so it gets a child collection if it
                // lacks one.
                if (Children == null && string.IsNullOrEmpty(refPath))
                {
                    Children = new ObservableCollection<IDirectoryItemModel>();
                }
            }
        }

        /// <summary>Gets or sets the name.</summary>
        /// <value>The name.</value>
        [BindName]
        public string Name
        {
            get { return name; } set
            {
                Set(ref name, value, "Name");
                if (name == null)
                {
                    Description = string.Empty;
                }
                else
                {
                    // The ".show" extension is dropped for display; for example "news.show" is
                    // described as "news".
                    if (name.EndsWith(".show"))
                    {
                        Description = (name.Substring(0, name.Length - ".show".Length));
                    }
                    else
                    {
                        Description = name; 
                    }
                }
            }
        }
        /// <summary>Gets or sets the description.</summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return description; }
            set { Set(ref description, value, "Description"); }
        }
    }
}
