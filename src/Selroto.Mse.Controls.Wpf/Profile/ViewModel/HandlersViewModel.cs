using System;
using System.Collections.ObjectModel;
using Selroto.Collections;
using Selroto.Mse.Handler;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// Handlers view model.
    /// </summary>
    public class HandlersViewModel: IViewModel<Handler.Handlers>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HandlersViewModel"/> class.
        /// </summary>
        /// <param name="model">Model.</param>
        public HandlersViewModel(Handler.Handlers model) {
            Model = model;
            VizOutputs = new ObservableCollection<VizHandlerViewModel>();
            VideoOutputs = new ObservableCollection<HandlerViewModel>();
            CollectionWrapper<VizHandlerViewModel, VizHandler>.WrapCollection(model.VizHandlers, VizOutputs);
            // Video outputs hold several handler types, so a factory picks the view model subclass
            // for each one.
            CollectionWrapper<HandlerViewModel, VizAndVideoHandlerBase>.WrapCollection(model.VideoOutputs, VideoOutputs, new HandlerViewModelFactory());
        }

        #region Properties

        /// <summary>
        /// Gets or sets the viz outputs.
        /// </summary>
        /// <value>The viz outputs.</value>
        public ObservableCollection<VizHandlerViewModel> VizOutputs { get; private set; }

        /// <summary>
        /// Gets or sets the video outputs.
        /// </summary>
        /// <value>The video outputs.</value>
        public ObservableCollection<HandlerViewModel> VideoOutputs { get; private set; }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public Handler.Handlers Model { get; private set; }

        #endregion

        /// <summary>
        /// Finds the MVCP handler.
        /// </summary>
        /// <returns>The MVCP handler.</returns>
        /// <param name="name">Name.</param>
        public MvcpHandler FindMvcpHandler(string name) {
            // Returns null when no handler has that name or the found handler is not an
            // MvcpHandler.
            return Model.FindHandler(name) as MvcpHandler;
        }

        /// <summary>
        /// Creates the viz handler.
        /// </summary>
        /// <returns>The viz handler.</returns>
        public VizAndVideoHandlerBase CreateVizHandler() {
            return Model.CreateVizHandler();
        }

        /// <summary>
        /// Creates the video handler.
        /// </summary>
        /// <returns>The video handler.</returns>
        public VideoHandler CreateVideoHandler() {
            return Model.CreateVizVideoHandler();
        }

        /// <summary>
        /// Creates the MVCP handler.
        /// </summary>
        /// <returns>The MVCP handler.</returns>
        public MvcpHandler CreateMvcpHandler() {
            return Model.CreateMvcpHandler();
        }

        /// <summary>
        /// Deletes the handler.
        /// </summary>
        /// <param name="handler">Handler.</param>
        public void DeleteHandler(VizAndVideoHandlerBase handler) {
            Model.DeleteHandler(handler);
        }

        #region private class HandlerViewModelFactory
        private class HandlerViewModelFactory: IViewModelFactory<HandlerViewModel, VizAndVideoHandlerBase> {
            public HandlerViewModel CreateViewModel(VizAndVideoHandlerBase model) {
                // MvcpChannel is tested before MvcpHandler and VideoHandler so the most specific
                // wrapper is chosen; reordering these checks would change which view model is
                // built.
                if (model is MvcpChannel) {
                    return new MvcpChannelViewModel(model as MvcpChannel);
                }
                if (model is MvcpHandler) {
                    return new MvcpHandlerViewModel(model as MvcpHandler);
                }
                if (model is VideoHandler) {
                    return new VideoHandlerViewModel(model as VideoHandler);
                }
                // Any other handler type in VideoOutputs throws, so new handler types need a case
                // here.
                throw new ArgumentException("Cannot wrap a model of type " + model.GetType());
            }
        }
        #endregion
    }
}
