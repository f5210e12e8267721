namespace Selroto.Mse.Handler
{
    using System;
    using System.ComponentModel;
    using Selroto.Collections;
    using Selroto.Mse.Handler.Model;

    /// <summary>
	/// The Base class for MSE Handlers. Contains common properties for all Handler types.
	/// </summary>
    public class HandlerBase : NotifyPropertyChangedBase, IViewModel<HandlerBaseModel>
    {
        private readonly HandlerBaseModel model;

        /// <summary>
        /// Raised only through FireHandlerRemovedEvent from inside this assembly.
        /// </summary>
        public event EventHandler NotifyHandlerRemoved;

        /// <summary>
		/// Creates a new instance of the <see cref="HandlerBase"/> class.
		/// </summary>
		/// <param name="model">The model to wrap.</param>
        public HandlerBase(HandlerBaseModel model)
        {
            // The reported parameter name differs from the constructor argument name "model".
            if (model == null) throw new ArgumentNullException("handlerModel");

            this.model = model;
            // The subscription is never removed, so the model keeps this wrapper reachable for its
            // whole lifetime.
            this.model.PropertyChanged += OnModelPropertyChanged;
        }

        public virtual string Name
        {
            get { return model.Name; }

            set
            {
                model.Name = value;
            }
        }

        /// <summary>
        /// Get the current type of the handler.
        /// </summary>
        public string Type
        {
            get { return model.Type; }
        }

        public HandlerBaseModel Model
        {
            get { return model;}
        }

        /// <summary>
        /// Is the handler enabled?
        /// </summary>
        public bool Enabled
        {
            get { return model.Enabled; }
            set { model.Enabled = value; }
        }

        internal void FireHandlerRemovedEvent()
        {
            // The null check keeps a handler without subscribers from throwing; the event field is
            // read twice, so a handler removed between the check and the call on another thread
            // can cause a null call.
            if (NotifyHandlerRemoved != null)
            {
                NotifyHandlerRemoved(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Properties that are forwarded from the model to this handler
        /// </summary>
        /// <param name="e"></param>
        protected virtual bool HandleModelPropertyChange(PropertyChangedEventArgs e)
        {
            // Returns true for names this class raised, so derived overrides can return early and
            // not raise them again.
            bool ret = true;
            switch (e.PropertyName)
            {
                case "Enabled":
                {
                    base.FirePropertyChanged("Enabled");
                    break;
                }
                case "Name":
                {
                    base.FirePropertyChanged("Name");
                    break;
                }
                default:
                    ret = false;
                    break;
            }

            return ret;
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Just invoke the Handle method - the Handle method MAY or MAY NOT be overriden in a derived class
            HandleModelPropertyChange(e);
        }
    }
}
