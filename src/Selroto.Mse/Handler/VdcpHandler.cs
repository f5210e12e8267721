namespace Selroto.Mse.Handler
{
    using System;
    using System.Threading.Tasks;
    using Selroto.Mse.Directory;
    using Selroto.Mse.Handler.Model;
    using Selroto.Mse.MseClient;
    using Selroto.Mse.MseClient.Common;

    /// <summary>
    /// A <see cref="VdcpHandler"/> wraps a <see cref="Selroto.Mse.Handler.Model.VdcpHandlerModel"/> and offers a more user friendly API.
    /// </summary>
    public class VdcpHandler : HandlerBase, ICompletable
    {
        public static readonly string DefaultHandlerName = "vdcp_client";

        /// <summary>
        /// Held separately from the base model so the typed VDCP properties can be read without
        /// casting.
        /// </summary>
        private readonly VdcpHandlerModel model;
        private readonly ElementCollection target;
        private readonly CompositeEntityResolver compositeEntityResolver;

        /// <summary>
        /// Constructs a new <see cref="VdcpHandler"/> object.
        /// </summary>
        /// <param name="mseConnection">Connection to the MSE that this <see cref="VdcpHandler"/> will be a part of.</param>
        /// <param name="compositeEntityResolver">The entity storage handler that has mappings from MSE locations to Ocp/Vdom paths.</param>
        public VdcpHandler(MseConnection mseConnection, CompositeEntityResolver compositeEntityResolver)
            : this(mseConnection, new VdcpHandlerModel(), compositeEntityResolver)
        {
            // Load the existing values for the VDCP Handler
            mseConnection.Load(this.model, "/scheduler/vdcp_client", true);
        }

        /// <summary>
        /// Constructs a new <see cref="VdcpHandler"/> object.
        /// </summary>
        /// <param name="mseConnection">Connection to the MSE that this <see cref="VdcpHandler"/> will be a part of.</param>
        /// <param name="model">The model for this ConnectionHandler</param>
        /// <param name="compositeEntityResolver">The identifier translator responsible for mappings from endpoint object
        ///     identifier to the persistent object identifier.</param>
        public VdcpHandler(
            MseConnection mseConnection,
            VdcpHandlerModel model,
            CompositeEntityResolver compositeEntityResolver)
            : base(model)
        {
            if (mseConnection == null) throw new ArgumentNullException("mseConnection");
            if (model == null) throw new ArgumentNullException("model");
            if (compositeEntityResolver == null) throw new ArgumentNullException("compositeEntityResolver");

            this.model = model;
            this.compositeEntityResolver = compositeEntityResolver;

            // Built after the fields are set because the collection is given this handler's model
            // and resolver.
            this.target = new ElementCollection(mseConnection, this.model, this.compositeEntityResolver);

            // IsComplete becomes true only after both the model and the target report completion,
            // so both completion tasks are awaited together.
            var tasks = new[]
            {
                CompletionTrigger.CreateFor(model).CompletionTask,
                CompletionTrigger.CreateFor(this.target).CompletionTask
            };
            // Runs synchronously on whichever thread completes the last task, so listeners may be
            // notified off the UI thread.
            Task.Factory.ContinueWhenAll(
                tasks,
                t => { FirePropertyChanged("IsComplete"); },
                TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// True when both the model and the target are complete.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                // Combines the two completion states, which is why no setter-driven notification
                // exists and the change is raised from the constructor's continuation.
                return this.Model.IsComplete && this.Target.IsComplete;
            }

            set
            {
                // Read-only in practice; the setter exists only to satisfy the property shape and
                // always throws.
                throw new NotSupportedException("Changing of the value of the IsComplete property is not allowed externally, as this object manages its own state.");
            }
        }

        public VdcpHandlerModel VdcpHandlerModel
        {
            get { return this.model; }
        }

        /// <summary>
        /// The name of the port to connect to
        /// </summary>
        public string PortName
        {
            get
            {
                return this.model.PortName;
            }

            set
            {
                this.model.PortName = value;
            }
        }

		/// <summary>
		/// Force the use of the extended status command
		/// </summary>
        public bool ForceExtendedModeForStatusCommand
        {
            get
            {
                return this.model.ForceExtendedModeForStatusCommand;
            }

            set
            {
                this.model.ForceExtendedModeForStatusCommand = value;
            }
        }

        /// <summary>
        /// Identifies which of the Dyn.current_ properties from VDOM should be sent as an identifier when elements are cued or taken
        /// </summary>
        public string ElementIdentifier
        {
            get
            {
                return this.model.ElementIdentifier;
            }

            set
            {
                this.model.ElementIdentifier = value;
            }
        }

        /// <summary>
        /// If true, VDCP Handler will expand CasparCG entity identifiers from two to eight characters when it selects, cues and takes elements.
        /// </summary>
        public bool UseEightCharacterIds
        {
            get
            {
                return this.model.UseEightCharacterIds;
            }

            set
            {
                this.model.UseEightCharacterIds = value;
            }
        }

        public ElementCollection Target
        {
            get
            {
                return this.target;
            }
        }

        public CompositeEntityResolver CompositeEntityResolver
        {
            get { return this.compositeEntityResolver; }
        }

        /// <summary>
        /// Properties that are forwarded from the model to this handler
        /// </summary>
        /// <param name="e">Specifies the property that changed.</param>
        /// <returns>True if the property was handled locally; otherwise, false.</returns>
        protected override bool HandleModelPropertyChange(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Do the default handling in the base class
            if (base.HandleModelPropertyChange(e))
            {
                // Enabled and Name are already forwarded by the base class, so they are not raised
                // twice.
                return true;
            }

            // Starts as handled so that known but ignored model properties still report true and
            // stop further processing.
            bool ret = true;
            switch (e.PropertyName)
            {
                case "PortName":
                case "ForceExtendedModeForStatusCommand":
                case "UseEightCharacterIds":
                case "ProfilePath":
                case "ElementIdentifier":
                    {
                        // The wrapper exposes properties with the same names as the model, so the
                        // model's name is raised unchanged.
                        FirePropertyChanged(e.PropertyName);
                        break;
                    }

                // These model properties have no wrapper property, so they are swallowed without a
                // notification but still count as handled.
                case "CollectionPath":
                    {
                        break;
                    }

                case "FallbackCollectionPath":
                    {
                        break;
                    }

                case "ShowName":
                    {
                        break;
                    }

                case "BoundElementIdentifier":
                    {
                        break;
                    }

                default:
                    // Unknown names return false so a derived class can handle them.
                    ret = false;
                    break;
            }

            return ret;
        }
    }
}
