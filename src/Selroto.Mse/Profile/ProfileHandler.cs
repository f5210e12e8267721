using Selroto.Mse.Profile.Model;

namespace Selroto.Mse.Profile
{
    /// <summary>
    /// Wraps a handler in a profile.
    /// </summary>
    public class ProfileHandler
    {
        /// <summary>
        /// All state is kept in the model, so edits made through this wrapper go straight into the
        /// profile data it was built from.
        /// </summary>
        private readonly ProfileHandlerModel handlerModel;

        public ProfileHandler(ProfileHandlerModel handler)
        {
            handlerModel = handler;
        }

        /// <summary>
        /// Gets or sets the name of this handler.
        /// </summary>
        public string Name
        {
            get { return handlerModel.Name; }
            set { handlerModel.Name = value; }
        }

        /// <summary>
        /// Gets or sets the wanted value of this handler.
        /// </summary>
        public string Want
        {
            get { return handlerModel.Want; }
            set { handlerModel.Want = value; }
        }

        /// <summary>
        /// Gets or sets the handler name of the underlying model.
        /// </summary>
        public string HandlerName
        {
            // This is kept separate from Name; the two are passed through independently and are
            // not kept in sync here.
            get { return handlerModel.HandlerName; }
            set { handlerModel.HandlerName = value; }
        }

        public override string ToString()
        {
            // Returns the model's Name unchanged, so a null Name produces a null string.
            return Name;
        }
    }
}
