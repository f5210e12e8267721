using Selroto.Collections;
using Selroto.Mse.Handler;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// Mvcp channel view model.
    /// </summary>
    public class MvcpChannelViewModel: HandlerViewModel, IViewModel<MvcpChannel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MvcpChannelViewModel"/> class.
        /// </summary>
        /// <param name="model">Model.</param>
        public MvcpChannelViewModel(MvcpChannel model): base(model) {
            // Stores the typed model in this class's own property, which hides the base Model of
            // the wider type.
            Model = model;
        }

        #region Properties
        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public new MvcpChannel Model { get; private set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public new string DisplayName {
            // Hidden with new, so bindings or code using the HandlerViewModel type still get the
            // base display name.
            get {
                return Model.Description;
            }
        }
        #endregion
    }
}
