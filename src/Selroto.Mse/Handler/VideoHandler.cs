/*
 * Abstract base for handlers built on a VideoHandlerModel. It wraps the model's active and
 * transition output channel status models in OutputChannelStatus objects, first at construction
 * and then whenever the model reports that either model changed. When a wrapper is replaced, the
 * old one is uninitialised. Port and Plugin write through to the model, and writing Port also
 * refreshes the status. The remaining virtual properties are stored only on this object.
 */
namespace Selroto.Mse.Handler
{
    using System.ComponentModel;

    using Selroto.Mse.Handler.Model;

    public abstract class VideoHandler : VizAndVideoHandlerBase
    {
        /// <summary>
        /// Kept as a VideoHandlerModel alongside the base HandlerModel. Port and Plugin dereference
        /// it, so they need a non-null model.
        /// </summary>
        private readonly VideoHandlerModel model;

        private OutputChannelStatus activeOutputChannelStatus;
        private OutputChannelStatus transitionOutputChannelStatus;

        internal VideoHandler(VideoHandlerModel model)
            : base(model)
        {
            this.model = model;
            // With a null model both status properties stay null.
            if (model != null)
            {
                // Initialize status
                if (model.ActiveOutputChannelStatusModel != null)
                {
                    // Each status model present at construction gets a wrapper; an absent one
                    // leaves its property null until a change arrives.
                    this.ActiveOutputChannelStatus = new OutputChannelStatus(model.ActiveOutputChannelStatusModel);
                }

                if (model.TransitionOutputChannelStatusModel != null)
                {
                    this.TransitionOutputChannelStatus = new OutputChannelStatus(
                        model.TransitionOutputChannelStatusModel);
                }
            }
        }

        public OutputChannelStatus ActiveOutputChannelStatus
        {
            get { return this.activeOutputChannelStatus; }
            set { this.Set(ref this.activeOutputChannelStatus, value, "ActiveOutputChannelStatus"); }
        }

        public OutputChannelStatus TransitionOutputChannelStatus
        {
            get { return this.transitionOutputChannelStatus; }
            set { this.Set(ref this.transitionOutputChannelStatus, value, "TransitionOutputChannelStatus"); }
        }

        public string Port
        {
            get { return this.model.Port; }
            set
            {
                // The status is refreshed after the model holds the new port.
                this.model.Port = value;

                // Reload the handler.
                this.RefreshStatus();
            }
        }

        public string Plugin
        {
            get { return this.model.Plugin; }
            set
            {
                this.model.Plugin = value;
            }
        }

        /// <summary>
        /// Gets or sets the channel on which video clips will play.
        /// </summary>
        public virtual int ClipChannel { get; set; }

        /// <summary>
        /// Gets or sets the alternate clip channel.
        /// </summary>
        public virtual int AlternateClipChannel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the video handler render fullscreen.
        /// </summary>
        public virtual bool Fullscreen { get; set; }

        public virtual bool UseTransitions { get; set; }

        public virtual string FullscreenScene { get; set; }

        public void Reinitialise()
        {
            // Turning Enabled off and then on always leaves the handler enabled, even if it was
            // disabled before the call.
            this.HandlerModel.Enabled = false;
            this.HandlerModel.Enabled = true;
        }

        protected override bool HandleModelPropertyChange(PropertyChangedEventArgs e)
        {
            // The base class gets the first chance. If it handled the change, this override does
            // nothing.
            if (base.HandleModelPropertyChange(e))
            {
                return true;
            }

            var handled = true;

            switch (e.PropertyName)
            {
                case "TransitionOutputChannelStatusModel":
                    // The old wrapper is uninitialised before it is replaced. If the model now
                    // holds null, the property becomes null.
                    if (this.TransitionOutputChannelStatus != null)
                    {
                        this.TransitionOutputChannelStatus.UnInit();
                    }

                    this.TransitionOutputChannelStatus = this.model.TransitionOutputChannelStatusModel == null
                        ? null
                        : new OutputChannelStatus(this.model.TransitionOutputChannelStatusModel);

                    break;

                case "ActiveOutputChannelStatusModel":
                    // Same replacement steps as for the transition status.
                    if (this.ActiveOutputChannelStatus != null)
                    {
                        this.ActiveOutputChannelStatus.UnInit();
                    }

                    this.ActiveOutputChannelStatus = this.model.ActiveOutputChannelStatusModel == null
                        ? null
                        : new OutputChannelStatus(this.model.ActiveOutputChannelStatusModel);

                    break;

                default:
                    // Unknown property names return false so the caller can handle them.
                    handled = false;
                    break;
            }

            return handled;
        }
    }
}
