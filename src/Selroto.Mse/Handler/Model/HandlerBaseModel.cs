namespace Selroto.Mse.Handler.Model
{
    using Selroto.Collections;
    using Selroto.Mse.Handler.Model.Transformers;
    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.ListenerTree;
    using Selroto.Mse.MseClient.XmlBindings;

    /// <summary>
    /// Common handler state bound from the handler element: name, type, enabled mode and tag.
    /// </summary>
    public class HandlerBaseModel : NotifyPropertyChangedBase, IDispatcherHolder, ICompletable
    {
        private string name;
        private string type;
        /// <summary>
        /// Defaults to enabled, so a missing mode attribute counts as enabled.
        /// </summary>
        private bool enabled = true;
        private string tag = "handler";
        private bool isComplete;

        public ElementDispatcher Dispatcher { get; set; }

        [BindName]
        public string Name
        {
            get { return this.name; }
            set { this.Set(ref this.name, value, "Name"); }
        }

        /// <summary>
        /// Gets or sets the type of this handler. The type is fetched from the "type"
        /// attribute and cannot be changed from outside the Model. This attribute 
        /// defines which type the handler is, e.g. channel handler, VDCP client, etc..
        /// </summary>
        [Bind("type")]
        public string Type
        {
            get { return this.type; }
            internal set { this.Set(ref this.type, value, "Type"); }
        }

        /// <summary>
        /// Gets or sets the value if the handler is enabled.
        /// </summary>
        /// <value><c>true</c> if the handler is enabled.</value>
        [Bind("mode", Transformer = typeof(EnabledTransformer))]
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.Set(ref this.enabled, value, "Enabled");
            }
        }

        /// <summary>
        /// Gets or sets the tag value of the handler. The tag value contains what tag
        /// this xml-node is stored in. Most handlers are using <code>handler</code> 
        /// or <code>handler_template</code> as their tag names.
        /// </summary>
        [BindTagName]
        public string Tag
        {
            get { return this.tag; }
            set { this.Set(ref this.tag, value, "Tag"); }
        }

        public bool IsComplete
        {
            get { return this.isComplete; }
            set
            {
                // The hook runs only on a false-to-true change and before the field is set, so any
                // override still sees IsComplete as false.
                if (!this.isComplete && value)
                {
                    this.OnCompletelyLoaded();
                }

                this.Set(ref this.isComplete, value, "IsComplete");
            }
        }

        protected virtual void OnCompletelyLoaded()
        {
        }
    }
}
