using Selroto.Collections;
using Selroto.Mse.Handler;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// Video handler view model.
    /// </summary>
    public class VideoHandlerViewModel: HandlerViewModel, IViewModel<VideoHandler>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoHandlerViewModel"/> class.
        /// </summary>
        /// <param name="model">Model.</param>
        public VideoHandlerViewModel(VideoHandler model): base(model) {
            Model = model;
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public new VideoHandler Model { get; private set; }

        /// <summary>
        /// Gets the port of the video server.
        /// </summary>
        /// <value>The port.</value>
        public string Port {
            get { return Model.Port; }
        }
    }
}
