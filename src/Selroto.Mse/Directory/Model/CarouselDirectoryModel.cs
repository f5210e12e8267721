namespace Selroto.Mse.Directory.Model
{
    using Selroto.Collections;
    using Selroto.Utilities;
    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.ListenerTree;
    using Selroto.Mse.MseClient.Model;

    using System.ComponentModel;

    /// <summary>
    /// Represents the model for the carousel directory, including the children of each carousel.
    /// </summary>
    public class CarouselDirectoryModel : NotifyPropertyChangedBase, IDirectoryModel, ICompletable
    {
        /// <summary>True if this item is completed.</summary>
        private bool isComplete;

        /// <summary>The dispatcher.</summary>
        private ElementDispatcher dispatcher;

        /// <summary>Initializes a new instance of the CarouselDirectoryModel class.</summary>
        /// <param name="mseConnection">The mse connection.</param>
        public CarouselDirectoryModel(MseConnectionModel mseConnection)
        {
            // The carousel path is created on the server before the dispatcher starts listening on
            // it.
            mseConnection.EnsurePathExists("/storage/ticker/default/carousels");
            Root = new CarouselDirectoryItemModel();
            // The handler is attached before the dispatcher is created, so a completion reported
            // during set-up is not lost.
            Root.PropertyChanged += Root_PropertyChanged;
            dispatcher = new ElementDispatcher(Root, mseConnection, "/storage/ticker/default/carousels");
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

        /// <summary>Root_ property changed.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Property changed event information.</param>
        private void Root_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsComplete")
            {
                // The cast holds because Root is always built as a CarouselDirectoryItemModel in
                // the constructor.
                IsComplete = ((CarouselDirectoryItemModel)Root).IsComplete;
            }
        }
        
    }
}
