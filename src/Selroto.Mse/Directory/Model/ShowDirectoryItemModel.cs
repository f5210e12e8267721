namespace Selroto.Mse.Directory.Model
{
    using Selroto.Collections;
    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.XmlBindings;
    using Selroto.Utilities.General;

    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>Represents the trio show items in the Show Directory.</summary>
    public class ShowDirectoryItemModel : NotifyPropertyChangedBase, IDirectoryItemModel, ICompletable
    {
        /// <summary>Type of the trio show collection.</summary>
        public static readonly string TrioShowCollectionTypeName = "Trio show";

        /// <summary>True if this element is completed.</summary>
        private bool isComplete;

        /// <summary>The name.</summary>
        private string name;

        /// <summary>The reference path.</summary>
        private string refPath;

        /// <summary>The description.</summary>
        private string description;


        /// <summary>Initializes a new instance of the ShowDirectoryItemModel class.</summary>
        public ShowDirectoryItemModel()
        {
            // Children starts out non-null.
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
            get { return TrioShowCollectionTypeName; }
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
        [BindChildren(ElementFactory = typeof(ShowDirectoryItemModelFactory))]
        public ObservableCollection<IDirectoryItemModel> Children { get; private set; }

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
                    // The ".show" extension is dropped for display; for example "intro.show" is
                    // described as "intro".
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
