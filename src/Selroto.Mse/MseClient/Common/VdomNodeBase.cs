/*
 * Common base for vdom nodes. It adds bindable Name, Description, Path and Tag properties and a
 * set of ElementDispatcherController objects that decide together whether the node may be reused.
 * Controllers are added and removed through the explicit IDispatcherControlRelay methods.
 * IDispatcherAware.IsReuseAllowed asks each controller in turn and refuses reuse as soon as one
 * says no. Changing Name keeps the previous value in OldName.
 */
namespace Selroto.Mse.MseClient.Common
{
    using Selroto.Collections;
    using Selroto.Mse.MseClient.XmlBindings;

    public abstract class VdomNodeBase : NotifyPropertyChangedBase, IDispatcherAware, IDispatcherControlRelay
    {
        #region backing variables

        /// <summary>
        /// A HashSet, so one controller cannot be registered twice, and the order of registration
        /// is not kept.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<ElementDispatcherController> dispatcherControllers;

        private string name = string.Empty;
        private string description = string.Empty;
        private string path = string.Empty;

        #endregion backing variables

        #region methods

        protected VdomNodeBase()
        {
            this.dispatcherControllers = new System.Collections.Generic.HashSet<ElementDispatcherController>();
        }

        #region IDispatcherControlRelay implementation

        void IDispatcherControlRelay.RegisterDispatcherController(ElementDispatcherController controller)
        {
            // Registering the same controller twice is an error, not silently ignored, so each
            // registration must be paired with exactly one removal.
            if (!this.dispatcherControllers.Add(controller))
            {
                throw new System.InvalidOperationException("The specified controller is already registered.");
            }
        }

        void IDispatcherControlRelay.RemoveRegisteredDispatcherController(ElementDispatcherController controller)
        {
            // Removing a controller that was never added, or removing it twice, throws.
            if (!this.dispatcherControllers.Remove(controller))
            {
                throw new System.InvalidOperationException("The specified controller hasn't been registered.");
            }
        }

        #endregion IDispatcherControlRelay implementation

        #region IDispatcherAware implementation

        bool IDispatcherAware.IsReuseAllowed()
        {
            // Stops at the first controller that refuses; with no controllers registered, reuse is
            // allowed.
            foreach (var ctrl in this.dispatcherControllers)
            {
                if (!ctrl.IsReuseAllowed(this))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion IDispatcherAware implementation

        #endregion methods

        #region properties

        /// <summary>
        /// Gets or sets the name of the parameter.
        /// This is used when binding to a string this nodes name. 
        /// </summary>
        [BindName]
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                // OldName changes only when the value really changes, so assigning "a", then "b",
                // then "b" again leaves OldName as "a".
                if (value != this.name)
                {
                    this.OldName = this.name;
                }

                this.Set(ref this.name, value, "Name");
            }
        }

        /// <summary>
        /// Gets or sets the description of the element.
        /// </summary>
        [Bind("description")]
        public virtual string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.Set(ref this.description, value, "Description");
            }
        }
        /// <summary>
        /// Gets or sets the Path of the node.
        /// </summary>
        [BindPath]
        public string Path
        {
            get
            {
                return this.path;
            }

            set
            {
                this.Set(ref this.path, value, "Path");
            }
        }

        /// <summary>
        /// Gets or sets the tag of the node.
        /// </summary>
        [BindTagName]
        public string Tag { get; set; }

        /// <summary>
        /// Name before its latest real change; null until Name is first set to a different value.
        /// </summary>
        public string OldName { get; private set; }

        #endregion properties
    }
}
