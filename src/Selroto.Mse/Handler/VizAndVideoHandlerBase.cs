/*
 * Abstract handler layer over a VizAndVideoHandlerBaseModel that exposes the model's connection,
 * status, memory and publishing point values as properties. It relays the model's change
 * notifications as PropertyChanged events with matching names. Model changes reach
 * HandleModelPropertyChange through HandlerBase's subscription. Names that the base class handles
 * are consumed there first, the rest are matched here, and unmatched names return false so a
 * further derived class can take them. Edit mode is the only value kept here rather than in the
 * model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Selroto.Mse.Handler.Model;

namespace Selroto.Mse.Handler
{
    public abstract class VizAndVideoHandlerBase : HandlerBase
    {
        private readonly VizAndVideoHandlerBaseModel handler;
        /// <summary>
        /// Kept only on this object; unlike the other values, it is not stored in the model.
        /// </summary>
        private bool isInEditMode;

        /// <summary>
        /// Constructor is internal because only our derived classes should create <see cref="VizAndVideoHandlerBase"/>s.
        /// </summary>
        internal VizAndVideoHandlerBase(VizAndVideoHandlerBaseModel handler) : base(handler)
        {
            if (handler == null)
            {
                throw new NullReferenceException("Handler must not be null to ConnectionHandler.");
            }
            this.handler = handler;
        }

        public bool IsInEditMode
        {
            get { return this.isInEditMode; }
            set { base.Set(ref this.isInEditMode, value, () => IsInEditMode); }
        }

        public bool Connected
        {
            get { return handler.Connected; }
        }

        public HandlerStatus Status
        {
            get { return handler.Status; }
        }

        public string Host
        {
            get
            {
                return handler.Host;
            }
            set
            {
                // Assigns only when the text differs, but the status is refreshed in both cases,
                // so setting the same host again still requests a fresh status.
                if (!handler.Host.Equals(value))
                {
                    handler.Host = value;
                }

                RefreshStatus();
            }
        }

        public VizAndVideoHandlerBaseModel HandlerModel
        {
            get { return handler; }
        }

        public int SystemMemoryUsage
        {
            get { return handler.SystemMemoryUsage; }
        }

        public int TextureMemoryUsage
        {
            get { return handler.TextureMemoryUsage; }
        }

        public string StatusString
        {
            get { return handler.StatusString; }
        }

        public string Method
        {
            get { return handler.Method; }
        }

        public string PublishingPointUri
        {
            get { return handler.PublishingPointUri; }
            set
            {
                // Returning early on an equal value keeps an unchanged assignment from writing to
                // the model or raising PropertyChanged.
                if (value == PublishingPointUri)
                {
                    return;
                }
                handler.PublishingPointUri = value;
                FirePropertyChanged("PublishingPointUri");
            }
        }

        public string PublishingPointId
        {
            get { return handler.PublishingPointId; }
            set
            {
                if (value == PublishingPointId)
                {
                    return;
                }
                // PublishingPointId is not forwarded by the switch below, so this line is the only
                // place here that raises its PropertyChanged.
                handler.PublishingPointId = value;
                FirePropertyChanged("PublishingPointId");
            }
        }

        public void RefreshStatus()
        {
            this.HandlerModel.RefreshStatus();
        }

        public void ClearMemoryUsage()
        {
            this.HandlerModel.ClearMemoryUsage();
        }

        public override string ToString()
        {
            return Name + " (" + Host + ")";
        }

        public void ReInitialize()
        {
            // Afterwards Enabled is always true, whatever it was before. If it was already true,
            // it passes through false first.
            HandlerModel.Enabled = false;
            HandlerModel.Enabled = true;
        }

        /// <summary>
        /// Properties that are forwarded from the handler model to this handler
        /// </summary>
        /// <param name="e"></param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors",
            Justification="If overriden by a derived type it might not call the base methods, so we call the method defined on this type explicitly.")]
        protected override bool HandleModelPropertyChange(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The base class handles Enabled and Name first. The names below are considered only
            // when it returns false, and returning true tells a further override that the name has
            // been dealt with.
            if (base.HandleModelPropertyChange(e))
            {
                return true;
            }

            bool ret = true;
            switch (e.PropertyName)
            {
                case "Name":
                case "Host":
                case "Port":
                case "Type":
                case "Fullscreen":
                case "FullscreenScene":
                case "UseTransitions":
                case "SystemMemoryUsage":
                case "TextureMemoryUsage":
                case "StatusString":
                case "LastElement":
                case "LastElementDescription":
                case "PublishingPointUri":
                {
                    base.FirePropertyChanged(e.PropertyName);
                    break;
                }
                    
                // These two properties also notify the properties derived from them.
                case "Status":
                {
                    base.FirePropertyChanged("Status");
                    base.FirePropertyChanged("StatusImageName");
                    break;
                }
                case "Connected":
                {
                    base.FirePropertyChanged("Connected");
                    base.FirePropertyChanged("ConnectedString");
                    break;
                }
                // Unlisted names, such as PublishingPointId, return false so that a derived
                // override can handle them.
                default:
                    ret = false;
                    break;
            }

            return ret;
        }
    }
}
