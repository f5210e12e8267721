using Selroto.Collections;
using Selroto.Mse.Handler;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// Viz handler view model.
    /// </summary>
    public class VizHandlerViewModel: HandlerViewModel, IViewModel<VizHandler>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VizHandlerViewModel"/> class.
        /// </summary>
        /// <param name="model">Model.</param>
        public VizHandlerViewModel(VizHandler model): base(model) {
            Model = model;
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public new VizHandler Model { get; private set; }
    }
}
