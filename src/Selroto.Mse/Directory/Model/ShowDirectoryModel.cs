namespace Selroto.Mse.Directory.Model
{
    using Selroto.Collections;
    using Selroto.Utilities;
    using Selroto.Utilities.General;
    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.ListenerTree;
    using Selroto.Mse.MseClient.Model;
    using Selroto.Mse.MseClient.XmlParser;
    using Selroto.Mse.ShowStructure;

    using System;
    using System.ComponentModel;
    using System.IO;

    /// <summary>Represents the model for the show directory.</summary>
    public class ShowDirectoryModel : NotifyPropertyChangedBase, IDirectoryModel, ICompletable
    {
        /// <summary>The path of the show directory.</summary>
        internal static readonly string ShowDirectoryPath = "/directory/shows";

        /// <summary>The dispatcher.</summary>
        private ElementDispatcher dispatcher;

        /// <summary>True if this object is completed.</summary>
        private bool isComplete;

        /// <summary>Initializes a new instance of the ShowDirectoryModel class.</summary>
        /// <param name="mseConnection">The mse connection.</param>
        public ShowDirectoryModel(MseConnectionModel mseConnection)
        {
            // The show directory path is created on the server before the dispatcher listens on
            // it.
            mseConnection.EnsurePathExists(ShowDirectoryPath);
            Root = new ShowDirectoryItemModel();
            // The handler is attached before the dispatcher is created, so completion reported
            // during set-up is not missed.
            Root.PropertyChanged += Root_PropertyChanged;
            dispatcher = new ElementDispatcher(Root, mseConnection, ShowDirectoryPath);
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

        /// <summary>Gets the root.</summary>
        /// <value>The root.</value>
        public IDirectoryItemModel Root { get; private set; }

        /// <summary>Gets the show storage path.</summary>
        /// <param name="path">Full pathname of the file.</param>
        /// <returns>The show storage path.</returns>
        internal string GetShowStoragePath(string path)
        {
            ShowDirectoryItemModel model = GetDirectoryItem(path);
            if (model == null)
            {
                // Returns null when no item exists at the path.
                return null;
            }

            return model.RefPath;
        }

        /// <summary>Adds a directory entry.</summary>
        /// <param name="path">Full pathname of the file.</param>
        /// <returns>A ShowDirectoryItemModel.</returns>
        internal ShowDirectoryItemModel AddDirectoryEntry(string path)
        {
            ElementDispatcher parent = dispatcher;
            // This walks the path one element at a time and creates any missing level as a new
            // item under the current one.
            foreach (string subPath in path.GetPathElements())
            {
                ElementDispatcher child = parent.GetDispatcherAtSubPath(subPath);
                if (child == null)
                {
                    var newParent = parent.Receiver as ShowDirectoryItemModel;
                    var newItem = new ShowDirectoryItemModel();
                    newItem.Name = subPath;
                    newItem.RefPath = string.Empty;
                    // A parent loaded as a reference has no children. Clearing its RefPath makes
                    // its setter create the collection before the Add below.
                    if (newParent.Children == null)
                    {
                        //this is a hack, because the item already had children (null)
                        //so we assume the new item does not have children
                        newParent.RefPath = string.Empty;
                    }

                    //here we can now create items even if it is assumed that they have children.
                    if (subPath.EndsWith(".show"))
                    {
                        //then we actually have the last item.
                        //because we add the show file directly
                        newItem.Tag = "ref";
                    }

                    // The dispatcher finds the child only after the new item has been added to the
                    // parent's children.
                    newParent.Children.Add(newItem);
                    // If the dispatcher has not picked up the new child, the method returns null,
                    // even though the item has already been added.
                    parent = parent.GetDispatcherAtSubPath(subPath);

                    if (parent == null)
                    {
                        return null;
                    }
                }
                else
                {
                    parent = child;
                }
            }

            return parent.Receiver as ShowDirectoryItemModel;
        }

        /// <summary>Gets the directory item.</summary>
        /// <param name="path">Full pathname of the file.</param>
        /// <returns>The directory item.</returns>
        private ShowDirectoryItemModel GetDirectoryItem(string path)
        {
            return dispatcher.GetObjectAtSubPath(path) as ShowDirectoryItemModel;
        }

        /// <summary>Root_ property changed.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Property changed event information.</param>
        private void Root_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsComplete")
            {
                // The cast holds because Root is always built as a ShowDirectoryItemModel in the
                // constructor.
                IsComplete = ((ShowDirectoryItemModel)Root).IsComplete;
            }
        }
    }
}
