using System.Collections.ObjectModel;
using Selroto.Collections;
using Selroto.Mse.Handler;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// Mvcp handler view model.
    /// </summary>
    public class MvcpHandlerViewModel: VideoHandlerViewModel, IViewModel<MvcpHandler>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MvcpHandlerViewModel"/> class.
        /// </summary>
        /// <param name="model">Model.</param>
        public MvcpHandlerViewModel(MvcpHandler model): base(model) {
            // Keeps a typed MvcpHandler reference alongside the base class's wider one.
            Model = model;
            Channels = new ObservableCollection<MvcpChannelViewModel>();
            CollectionWrapper<MvcpChannelViewModel, MvcpChannel>.WrapCollection(model.Channels, Channels);
        }

        #region Properties
        /// <summary>
        /// Gets or sets the channels.
        /// </summary>
        /// <value>The channels.</value>
        public ObservableCollection<MvcpChannelViewModel> Channels { get; private set; }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public new MvcpHandler Model { get; private set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public new string DisplayName {
            get {
                // Shows host and port, e.g. "server1:5250".
                return string.Format("{0}:{1}", Model.Host, Port);
            }
        }

        #endregion
    }
}
