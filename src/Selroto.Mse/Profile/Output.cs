using System.Collections.Generic;
using Selroto.Collections;
using Selroto.Mse.Handler;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.Profile.Model;
using Selroto.Utilities;
using Selroto.Utilities.Logging;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Selroto.Mse.Profile
{
    /// <summary>
    /// <para>One profile holds one or more channels. A channel is a "video signal" that is sent to an external device such as a monitor, a video switch, a video
    /// clip recorder / playout device, etc. The channel consists of one or more outputs, which must be of the same type (Viz or Video). Each Output holds one handler, either 
    /// a VizEngine-handler or a Video Handler.</para>
    /// </summary>
    public class Output : NotifyPropertyChangedBase, IViewModel<OutputModel>
    {
        /// <summary>
        /// The model is shared with the profile and its ContextChanged event drives handler
        /// re-resolution, so Unhook must detach from it before this output is dropped.
        /// </summary>
        private readonly OutputModel model;
        private readonly Channel parent;
        private VizAndVideoHandlerBase handler;
        private string armedElement;
        /// <summary>
        /// Starts true so that an output with no handler context reads as uninitialized rather than
        /// as a deleted handler until UpdateHandler decides otherwise.
        /// </summary>
        private bool handlerResolved = true;
        private TraceSource outputStatusTracer;
        private OutputChannelStatusSettings outputStatusSettings;

        public Output(Channel parent, OutputModel env)
        {
            model = env;
            model.ContextChanged += OutputContextChanged;
            this.parent = parent;
            // Runs after parent is assigned because resolution goes through parent.Parent; with
            // empty "viz" and "video" contexts the names match and nothing is resolved.
            UpdateHandler();
        }

        /// <summary>
        /// Gets the context of this Output. Holds viz or video and alternative_concept depending on what the <see cref="Output"/> is of.
        /// </summary>
        public ObservableDictionary<string, string> Context { get { return model.Context; } }

        /// <summary>
        /// Gets or sets the alternative concept for the highlighting. This only works when applied on a Video output.
        /// </summary>
        public string ConceptContext
        {
            get
            {
                return GetContext("alternative_concept");
            }
            set
            {
                SetContext(value, "alternative_concept");
                FirePropertyChanged("ConceptContext");
            }
        }

        /// <summary>
        /// Gets the hostname / computer name of this output. This is obtained from the handler it references.
        /// </summary>
        public string HostName
        {
            get
            {
                // A missing or deleted handler takes precedence over a null handler, so the user
                // sees a warning instead of an empty host.
                if(!HandlerResolved)
                    return "WARNING: Deleted or not yet resolved the handler name from mseq.";
                return Handler == null ? String.Empty : Handler.Host;
            }
        }

        /// <summary>
        /// Gets the display name of this output. Typically the the host name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if(!HandlerResolved)
                    return "WARNING: Deleted.";

                if (Handler == null)
                    return String.Empty;
                MvcpChannel mvcpOutput = Handler as MvcpChannel;
                if(mvcpOutput != null)
                    return mvcpOutput.FullDescription;

                VizVideoHandler vizOutput = Handler as VizVideoHandler;
                if(vizOutput != null)
                    return vizOutput.DisplayName;

                return Handler.Host;
            }
        }

        /// <summary>
        /// Gets the type of this output. Either Viz, Video or Empty - denoting that it is uninitialized.
        /// </summary>
        public string HandlerType
        {
            get
            {
                // "viz" is checked first, so if both keys are present the output reports itself as
                // viz; the Handler setter normally keeps only one of them.
                if(Context.ContainsKey("viz"))
                    return "viz";
                return Context.ContainsKey("video") ? "video" : String.Empty;
            }
        }

        /// <summary>
        /// Gets the <see cref="HandlerStatus"/> of the handler that is being reachered by this output.
        /// </summary>
        public HandlerStatus Status { get { return HandlerResolved ? (Handler == null ? HandlerStatus.Uninitialized : Handler.Status) : HandlerStatus.Error; } }
        
        /// <summary>
        /// Gets the ActiveOutputChannelStatus of this output, if this is a VideoOutput. Otherwise, this will be null.
        /// </summary>
        /// <value>The status of the active output channel.</value>
        public OutputChannelStatus ActiveOutputChannelStatus
        {
            get
            {
                var output = Handler as VideoHandler;
                return output != null ? output.ActiveOutputChannelStatus : null;
            }
        }

        public OutputChannelStatus TransitionOutputChannelStatus
        {
            get
            {
                var output = Handler as VideoHandler;
                return output != null ? output.TransitionOutputChannelStatus : null;
            }
        }

        /// <summary>
        /// Sets the output status tracer, which will be used when tracing information about the output's status.
        /// </summary>
        /// <param name="tracer">The tracer is a <see cref="TraceSource"/>.</param>
        public void SetOutputStatusTracer(TraceSource tracer)
        {
            outputStatusTracer = tracer;
            UpdateOutputStatusTracing();
        }

        /// <summary>
        /// Sets the output channel settings used by this output to detect formats. Only 
        /// affects Video Outputs.
        /// </summary>
        /// <param name="settings">The settings to use for format detection. See <see cref="OutputChannelStatusSettings"/>.</param>
        public void SetOutputChannelStatusSettings(OutputChannelStatusSettings settings)
        {
            outputStatusSettings = settings;
            UpdateOutputStatusSettings();
        }

        /// <summary>
        /// Gets a value indicating whether or not this output is connected to the remote host it is supposed to.
        /// </summary>
        public bool Connected { get { return Handler != null && Handler.Connected; } }


        /// <summary>
        /// Gets the memory usage (in bytes) of this handler and its connected template instances.
        /// This only counts system memory usage.
        /// </summary>
        public int SystemMemoryUsage
        {
            get
            {
                // -1 means no handler is attached, which keeps it distinct from a handler that
                // reports zero bytes.
                return handler != null ? handler.SystemMemoryUsage : -1;
            }
        }

        /// <summary>
        /// Gets the memory usage (in bytes) of this handler and its connected template instances.
        /// This only counts texture memory usage.
        /// </summary>
        public int TextureMemoryUsage
        {
            get
            {
                return handler != null ? handler.TextureMemoryUsage : -1;
            }
        }

        public string StatusString
        {
            get
            {
                return handler != null ? handler.StatusString : string.Empty;
            }
        }

        /// <summary>
        /// Gets the owning <see cref="Channel"/>.
        /// </summary>
        public Channel Parent { get { return parent; } }

        /// <summary>
        /// Gets or sets which element to be armeded on this specific output of a <see cref="Channel"/> on a <see cref="Profile"/> (when warming up).
        /// This element does not have to be on the same channel.
        /// </summary>
        public string ArmedElement
        {
            get { return armedElement; }
            set
            {
                Set(ref armedElement, value, "ArmedElement");
            }
        }


        /// <summary>
        /// Gets or sets the handler. When this is set, the underlying handler model is also updated with the handler's name.
        /// </summary>
        public VizAndVideoHandlerBase Handler
        {
            get { return handler; }
            set
            {
                // The events are swapped before the context is written. Writing the context raises
                // ContextChanged and so calls UpdateHandler, which normally finds the new and old
                // names equal and returns without resolving again; the given handler is attached
                // again afterwards in case an intermediate write did resolve.
                SetHandlerAndSetupHandlerEvents(value);

                // Passing null clears both keys, which leaves HandlerType empty.
                if (value == null)
                {
                    SetContext(String.Empty,"viz");
                    SetContext(String.Empty, "video");
                    return;
                }

                if (value.Type == "viz")
                {
                    SetContext(value.Name, "viz");
                    SetContext(String.Empty,"video");
                }
                // A handler whose Type is neither "viz" nor "video" is still attached, but the
                // context is left untouched.
                else if (value.Type == "video")
                {
                    SetContext(String.Empty,"viz");
                    SetContext(value.Name, "video");
                }
                if (handler != value)
                    SetHandlerAndSetupHandlerEvents(value);
                if (!HandlerResolved)
                    HandlerResolved = true;
            }
        }

        /// <summary>
        /// When a handler is in pulse mode, this string holds the alias of the last element loaded / taken on it.
        /// </summary>
        public string LastElement
        {
            get
            {
                if (handler == null)
                    return String.Empty;
                VizHandlerModel model = handler.HandlerModel as VizHandlerModel;
                return model != null ? model.LastElement : String.Empty;
            }
        }

        /// <summary>
        /// When a handler is in pulse mode, this string holds description of the last element loaded / taken on it.
        /// </summary>
        public string LastElementDescription
        {
            get
            {
                if (handler == null)
                    return String.Empty;
                VizHandlerModel model = handler.HandlerModel as VizHandlerModel;
                return model != null ? model.LastElementDescription : String.Empty;
            }
        }

        /// <summary>
        /// Gets the method this handler is working with.
        /// </summary>
        public String Method { get { return handler == null ? String.Empty : handler.Method; } }

        /// <summary>
        /// Holds whether or not this output is currently being reinitailized.
        /// </summary>
        public bool IsReInitializing { get; set; }


        /// <summary>
        /// Gets the underlying model.
        /// </summary>
        public OutputModel Model { get { return model; } }

        /// <summary>
        /// Gets or sets the handlerResolved
        /// </summary>
        private bool HandlerResolved
        {
            get { return handlerResolved; }
            set
            {
                handlerResolved = value;
                if(!value)
                {
                    // During reinitialization the handler is expected to be absent for a while, so
                    // the warning is suppressed, but the added-callback is still registered so the
                    // handler can be picked up again.
                    if(!IsReInitializing)
                        AppLog.Warning("Handler " + GetHandlerContext() + " has been deleted but is still used by channel " + Parent.Name + " in profile " + Parent.Parent.Name);
                    // While the handler is unresolved, every handler added to the profile is
                    // offered to NotifyHandlerAdded. Setting the flag to false more than once
                    // registers again each time.
                    Parent.Parent.AddHandlerAddedCallback(NotifyHandlerAdded);
                }
                else
                {
                    // Uses the field instead of Parent. This branch also runs from the constructor
                    // through UpdateHandler, so parent must already be set.
                    parent.Parent.RemoveHandlerAddedCallback(NotifyHandlerAdded);
                }
                // Every property that depends on HandlerResolved is raised here, because setting
                // the flag does not go through SetHandlerAndSetupHandlerEvents.
                FirePropertyChanged("Status");
                FirePropertyChanged("DisplayName");
                FirePropertyChanged("HostName");
                FirePropertyChanged("Connected");                
                FirePropertyChanged("SystemMemoryUsage");
                FirePropertyChanged("TextureMemoryUsage");
                FirePropertyChanged("StatusString");
            }
        }

        /// <summary>
        /// Resets the memory usage of this handler.
        /// </summary>
        public void ClearMemoryUsage()
        {
            if (handler != null)
                handler.ClearMemoryUsage();
        }

        /// <summary>
        /// Triggers a refresh of the status of this handler.
        /// </summary>
        public void RefreshStatus()
        {
            if (handler != null)
                handler.RefreshStatus();
        }

        public override string ToString()
        {
            return Handler != null ? "Output: " + Handler.Name : "Output handler not resolved.";
        }

        /// <summary>
        /// Prepares for being discarded.
        /// </summary>
        public void Unhook()
        {
            model.ContextChanged -= OutputContextChanged;
            // Passing null detaches from the current handler's events, so the handler no longer
            // keeps this output alive through its event subscriptions.
            SetHandlerAndSetupHandlerEvents(null);
        }



        private void UpdateOutputStatusTracing()
        {
            if (ActiveOutputChannelStatus == null)
                return;
            // Only video handlers expose ActiveOutputChannelStatus. For other handlers the tracer
            // is stored and applied later, when a video handler is attached.
            ActiveOutputChannelStatus.Tracer = outputStatusTracer;
        }

        private void UpdateOutputStatusSettings()
        {
            if (ActiveOutputChannelStatus == null)
                return;
            ActiveOutputChannelStatus.Settings = outputStatusSettings;
        }

        private void OutputContextChanged(string type)
        {
            if (type == "viz" || type == "video")
            {
                // Only the handler keys cause re-resolution. "alternative_concept" only notifies
                // bindings.
                UpdateHandler(); 
            }
            else if(type == "alternative_concept")
            {
                FirePropertyChanged("ConceptContext");
            }
        }

        private void HandlerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is VizAndVideoHandlerBase == false)
                return;

            VizAndVideoHandlerBase outputInstance = (VizAndVideoHandlerBase)sender;
            // Events from handlers of any other type are ignored, even when those handlers are
            // hooked.
            if (outputInstance.Type != "viz" && outputInstance.Type != "video") return; 


            switch (e.PropertyName)
            {
                case "Status":
                case "Connected":
                case "SystemMemoryUsage":
                case "TextureMemoryUsage":
                case "StatusString":

                // ActiveOutputStatus is only applicable to video handlers
                case "ActiveOutputChannelStatus":
                case "TransitionOutputChannelStatus":
                case "LastElement":
                case "LastElementDescription":
                    FirePropertyChanged(e.PropertyName);
                    return;

                // Host is a special case of a property that affects display name.
                case "Host":
                    FirePropertyChanged("HostName");
                    FirePropertyChanged("DisplayName");
                    return;
                case "Fullscreen":
                case "ClipChannel":
                    FirePropertyChanged("DisplayName");
                    return;
            }
        }

        /// <summary>
        /// Notification of a new handler being added to the parent <see cref="Profile"/>. This notification can make a 
        /// "deleted" handler being re-enlisted in the profile.
        /// </summary>
        /// <param name="sender">The entity that fired the event, in this case the handler's collection inside profile.</param>
        /// <param name="e">The args passed with the event. Has the new handler inside.</param>
        private void NotifyHandlerAdded(object sender, NotifyHandlerAddedEventArgs e)
        {
            // Only acts while no handler is attached. The name is compared case-sensitively
            // against the stored context, so a handler added under a different name does not
            // reattach.
            if(Handler == null && e.Handler.Name.Equals(GetHandlerContext()))
            {
                // Clearing the flag first means that if resolution fails again, the warning in
                // HandlerResolved is logged.
                IsReInitializing = false;
                UpdateHandler();
            }
        }

        /// <summary>
        /// Catches the notification from a handler in case it was removed from the collection of handlers in the parent profile.
        /// </summary>
        /// <param name="sender">The sender is the handler who fired the event.</param>
        /// <param name="e">No arguments will be supplied with this event.</param>
        private void HandlerNotifyHandlerRemoved(object sender, EventArgs e)
        {
            if (Handler != null && Handler.Equals(sender))
            {
                // The flag is set before the field is cleared, so the properties raised by the
                // setter still read the old handler. The events on the removed handler stay
                // hooked, because SetHandlerAndSetupHandlerEvents is not called here.
                HandlerResolved = false;
                handler = null;
            }
        }

        /// <summary>
        /// Resolves the handler by looking at <see cref="Profile"/> intance. Used when the context changes.
        /// </summary>
        private void UpdateHandler()
        {
            string newContext = GetHandlerContext();            
            // The name is read from the handler itself rather than from the context, so a context
            // edit that already matches the attached handler is a no-op.
            string oldContext = Handler == null ? string.Empty : Handler.Name;
            
            // Changing values of the context that doesn't actually update the handler, should not update anything. (Which it would by deffinition, since Handler didn't change).
            if (newContext == oldContext)
                return;

            // ResolveHandler can return a handler that is not viz or video, or none at all; both
            // cases mark the output as unresolved.
            HandlerBase newHandler = parent.Parent.ResolveHandler(newContext);
            if(newHandler is VizAndVideoHandlerBase)
            {
                SetHandlerAndSetupHandlerEvents(newHandler as VizAndVideoHandlerBase);
                // Setting the flag to true removes the profile's added-callback, so a handler
                // resolved later is not re-attached twice.
                HandlerResolved = true;
                return;
            }
            // The previous handler is detached here, so a matching handler added later can attach.
            SetHandlerAndSetupHandlerEvents(null);
            HandlerResolved = false;
        }

        /// <summary>
        /// Gets the handler context.
        /// </summary>
        /// <returns></returns>
        private string GetHandlerContext()
        {
            // First try/determine the path based on which handler type we have stored in the model.
            string newContext = GetContext("viz");
            // A "viz" entry takes precedence. "video" is used only when "viz" is missing or empty.
            if (newContext == String.Empty)
                newContext = GetContext("video");
            return newContext;
        }

        /// <summary>
        /// Sets the handler.
        /// </summary>
        /// <param name="newHandler">The new handler.</param>
        private void SetHandlerAndSetupHandlerEvents(VizAndVideoHandlerBase newHandler)
        {
            // Detach ourself from the current handlers events.
            UnHookHandlerEvents(Handler);

            // Replace the handler property of this instance with the new one.
            handler = newHandler;

            // Attach ourself to the new handlers events (if newHandler isn't null)
            HookUpHandlerEvents();

            // Setup property "change events" for this handler instance which will relay the the relevant items from the actual handler instance.
            FireHandlerPropertyChanges();


            // Update output status tracing, so that the new handler will use the tracing of this output.
            UpdateOutputStatusTracing();
            // These are repeated on every swap because the tracer and settings belong to this
            // output, not to the handler, so each newly attached video handler must be given them.
            UpdateOutputStatusSettings();
        }

        /// <summary>
        /// Fires the handler property changes.
        /// </summary>
        private void FireHandlerPropertyChanges()
        {
            FirePropertyChanged("Status");
            FirePropertyChanged("Connected");
            FirePropertyChanged("HostName");
            // "DisplayName" is not raised here. It is updated by the HandlerResolved setter or by
            // the Handler setter's context writes.
            FirePropertyChanged("Handler");
            FirePropertyChanged("SystemMemoryUsage");
            FirePropertyChanged("TextureMemoryUsage");
            FirePropertyChanged("StatusString");
        }

        private void HookUpHandlerEvents()
        {
            if (Handler != null)
            {
                Handler.PropertyChanged += HandlerPropertyChanged;
                Handler.NotifyHandlerRemoved += HandlerNotifyHandlerRemoved;
            }
        }

        private void UnHookHandlerEvents(VizAndVideoHandlerBase oldHandler)
        {
            if (oldHandler != null)
            {
                // Unhooking the old handler before the field is replaced is what stops its events
                // from reaching this output after a swap.
                oldHandler.PropertyChanged -= HandlerPropertyChanged;
                oldHandler.NotifyHandlerRemoved -= HandlerNotifyHandlerRemoved;
            }
        }


        /// <summary>
        /// Sets the context for this output.
        /// </summary>
        /// <param name="value">The new value for the output.</param>
        /// <param name="context">The context to set.</param>
        private void SetContext(string value, string context)
        {
            // A null or empty value removes the key instead of storing an empty string, so
            // ContainsKey in HandlerType reflects only real assignments.
            if (String.IsNullOrEmpty(value))
            {
                model.Context.Remove(context);
                return;
            }
            model.Context[context] = value;
        }

        /// <summary>
        /// Gets the current value of a given context.
        /// </summary>
        /// <param name="context">The context to look up, such as "viz", "video" or "alternative_concept".</param>
        /// <returns></returns>
        private string GetContext(string context)
        {
            // A missing key reads as empty, which GetHandlerContext and UpdateHandler treat the
            // same as no handler.
            if (model.Context.ContainsKey(context) == false)
                return string.Empty;
            return model.Context[context];
        }
    }
}
