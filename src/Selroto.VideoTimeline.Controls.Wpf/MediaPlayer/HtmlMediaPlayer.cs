using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Selroto.Utilities.Wpf;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// Represents an HTML media player: a WPF-embedded web browser that shows a
    /// HTML5 MEDIA element--the <c>video</c> HTML element, for instance--and
    /// which allows its content be manipulated via the <see cref="HtmlMediaPlayer"/>
    /// class.
    /// </summary>
    public class HtmlMediaPlayer : IDisposable
    {
        private readonly WebBrowser browser;
        private readonly BrowserCallbackListener browserCallbackListener;
        bool isHtmlLoadingRequested;
        bool isDisposed;

        /// <summary>
        /// Initializes this instance with the given browser.
        /// </summary>
        /// <param name="browser">The browser to use. Cannot be <c>null</c>.</param>
        public HtmlMediaPlayer(WebBrowser browser)
        {
            if (browser == null)
                throw new ArgumentNullException("browser");

            this.browser = browser;
            // The mediator only forwards callbacks to this player, so the listener can be detached
            // from it on disposal.
            browserCallbackListener = new BrowserCallbackListener
            {
                CallbackMediator = new CallbackMediator(this)
            };

            browser.DocumentCompleted += OnBrowserDocumentCompleted;
            // Page script reaches the listener, and through it HandleCallback, by way of this
            // object.
            browser.ObjectForScripting = browserCallbackListener;
            // Loading a blank page first makes DocumentCompleted fire, and that handler then
            // replaces the page with the assembled player HTML.
            browser.Navigate("about:blank");
        }

        /// <summary>
        /// Occurs when the user clicks the media player.
        /// </summary>
        public event EventHandler Click;
        
        /// <summary>
        /// Occurs when the media player becomes ready.
        /// </summary>
        /// <remarks>
        /// It is safe to change the <see cref="Source"/> property
        /// only after this event occurs; before, the object it's not
        /// fully initialized.
        /// </remarks>
        public event EventHandler ReadyToUse;
        
        /// <summary>
        /// Occurs when loading of media just begins.
        /// </summary>
        public event EventHandler LoadingStarted;
        
        /// <summary>
        /// Occurs when loading of media fails.
        /// </summary>
        public event EventHandler LoadingFailed;
        
        /// <summary>
        /// Occurs when the media source is emptied; for instance, right after
        /// setting the <see cref="Source"/> property to null.
        /// </summary>
        public event EventHandler Emptied;
        
        /// <summary>
        /// Occurs when metadata has been loaded.
        /// </summary>
        /// <remarks>
        /// For a video element, the duration of the media resource and the
        /// dimensions of the video can be determined after this event occurs.
        /// </remarks>
        public event EventHandler MetadataLoaded;

        /// <summary>
        /// Occurs when the user right-clicks the media player.
        /// </summary>
        public event EventHandler ContextMenuRequested;

        /// <summary>
        /// Occurs when the <see cref="MediaDuration"/> property changes.
        /// </summary>
        public event EventHandler DurationChanged;

        /// <summary>
        /// Occurs when playback pauses or resumes.
        /// </summary>
        public event EventHandler<HtmlMediaPlayerPlayingStateChangedEventArgs> PlayingStateChanged;

        /// <summary>
        /// Occurs when a seek operations begins.
        /// </summary>
        public event EventHandler Seeking;

        /// <summary>
        /// Occurs when a seek operation ends.
        /// </summary>
        public event EventHandler Seeked;

        /// <summary>
        /// Occurs when a JavaScript exception is thrown by the hosted HTML page.
        /// </summary>
        public event EventHandler<HtmlMediaPlayerScriptErrorEventArgs> ScriptError;

        /// <summary>
        /// Gets or sets a boolean value indicating if the HTML media player
        /// should automatically start playing media when it is ready to play.
        /// </summary>
        public virtual bool AutoPlay
        {
            // The script must return a boolean, because a different boxed type makes this unboxing
            // cast throw.
            get { return (bool) InvokeGetter("AutoPlay"); }
            set { InvokeSetter("AutoPlay", value); }
        }

        /// <summary>
        /// Gets or sets the player's volume.
        /// </summary>
        public virtual double Volume
        {
            get { return (double) InvokeGetter("Volume"); }
            set { InvokeSetter("Volume", value); }
        }

        /// <summary>
        /// Gets a boolean value indicating whether audio tracks can be manipulated.
        /// </summary>
        public virtual bool IsAudioTrackSelectionSupported
        {
            get { return (bool) InvokeGetter("IsAudioTrackSelectionSupported"); }
        }

        /// <summary>
        /// Gets the error, if any,  that has occurred while loading
        /// the media file, or <see cref="HtmlVideoErrorCode.None"/> if
        /// no error has occurred.
        /// </summary>
        public virtual HtmlVideoErrorCode MediaError
        {
            // The script value is unboxed as int first and then converted to the enum.
            get { return (HtmlVideoErrorCode) (int) InvokeGetter("MediaError"); }
        }

        /// <summary>
        /// Gets or sets the current position of the playing media file.
        /// </summary>
        public virtual double MediaPosition
        {
            get { return (double) InvokeGetter("MediaPosition"); }
            set { InvokeSetter("MediaPosition", value); }
        }

        /// <summary>
        /// Gets or sets the source, expressed as a URL, of the video.
        /// </summary>
        public virtual string Source
        {
            get
            {
                return (string) InvokeGetter("Source");
            }
            set 
            { 
                InvokeSetter("Source", value);
            }
        }

        /// <summary>
        /// Gets the total time, in seconds, of playing the loaded media.
        /// </summary>
        public virtual double MediaDuration
        {
            get { return (double) InvokeGetter("MediaDuration"); }
        }

        /// <summary>
        /// Gets or sets the HTML video element width.
        /// </summary>
        public virtual double Width
        {
            get { return (double) InvokeGetter("Width"); }
            set { InvokeSetter("Width", value); }
        }

        /// <summary>
        /// Gets or sets the HTML video element height.
        /// </summary>
        public virtual double Height
        {
            get { return (double) InvokeGetter("Height"); }
            set { InvokeSetter("Height", value); }
        }

        /// <summary>
        /// Gets or sets the current rate at which the video is being played.
        /// </summary>
        /// <remarks>
        /// <para>Some video engines support rates that are higher than 1,
        /// for instance, <c>3.25</c> meaning three and a quarter faster than
        /// normally.</para>
        /// </remarks>
        public virtual double PlaybackRate
        {
            get { return (double) InvokeGetter("PlaybackRate"); }
            set { InvokeSetter("PlaybackRate", value); }
        }

        /// <summary>
        /// Gets a value specifying how to interpret the sources of media
        /// that is loaded.
        /// </summary>
        public virtual HtmlMediaPlayerReadyState MediaReadyState
        {
            get { return (HtmlMediaPlayerReadyState) InvokeGetter("MediaReadyState"); }
        }

        /// <summary>
        /// Gets the browser hosting this instance.
        /// </summary>
        protected WebBrowser Browser
        {
            get { return browser; }
        }

        private bool IsPaused
        {
            get { return (bool) InvokeGetter("IsPaused"); }
        }

        /// <summary>
        /// Disposes this instance, and releases all resources used by it.
        /// </summary>
        public void Dispose()
        {
            // Do not allow twice-disposals: this would lead to
            // null-pointer exceptions.
            if (isDisposed)
                return;

            // COM errors raised while tearing down the browser are swallowed, so the remaining
            // cleanup and the disposed flag still take effect.
            try
            {
                browser.Url = null;
                browser.Dispose();
            }
            catch (COMException)
            {
            }
            // Detaching the mediator means page callbacks that arrive after disposal no longer
            // reach this player.
            browserCallbackListener.CallbackMediator = null;
            isDisposed = true;
        }

        /// <summary>
        /// Starts playing the source media.
        /// </summary>
        public virtual void Play()
        {
            InvokeMethod("play");
        }

        /// <summary>
        /// Stops playing the source media.
        /// </summary>
        public virtual void Pause()
        {
            InvokeMethod("pause");
        }

        /// <summary>
        /// Gets a collection of audio tracks appropriate for the current video.
        /// </summary>
        /// <returns>A collection of audio tracks. May be empty.</returns>
        /// <exception cref="InvalidOperationException">
        /// This media player doesn't support audio track selection.
        /// </exception>
        public virtual Collection<HtmlMediaPlayerAudioTrack> GetAudioTracks()
        {
            // Checking support first prevents script calls for tracks that the element cannot
            // expose.
            if (!IsAudioTrackSelectionSupported)
                throw new InvalidOperationException("Audio tracks are not supported by this media player.");

            // Tracks are fetched one index at a time. Each fetch is a separate script call, so the
            // list reflects the element's state during this loop.
            int count = (int) InvokeGetter("AudioTrackCount");
            Collection<HtmlMediaPlayerAudioTrack> tracks = new Collection<HtmlMediaPlayerAudioTrack>();
            for (int i = 0; i < count; i++)
            {
                // Each node is read dynamically, and the casts throw if a member is missing or has
                // another type.
                dynamic node = InvokeMethod("getAudioTrack", i);
                HtmlMediaPlayerAudioTrack track;
                tracks.Add(track = new HtmlMediaPlayerAudioTrack
                {
                    Id = (string) node.id,
                    Label = (string) node.label,
                    Language = (string) node.language,
                    IsEnabled = (bool) node.enabled
                });
            }
            return tracks;
        }

        /// <summary>
        /// Sets the is-enabled property of the given audio track.
        /// </summary>
        /// <param name="audioTrackIndex">
        /// The index of the audio track to disable or enable.
        /// </param>
        /// <param name="value">
        /// <c>True</c> to enable the corresponding audio track, or
        /// <c>false</c> to disable it.
        /// </param>
        /// <remarks>
        /// <para>
        /// Most video engines only allow selecting one audio track at a time,
        /// so when one track gets enabled, all others gets disabled
        /// automatically.
        /// </para>
        /// </remarks>
        public virtual void SetAudioTrackIsEnabled(int audioTrackIndex, bool value)
        {
            // The index is passed through unchecked; an out-of-range index is left to the page
            // script.
            InvokeMethod("setAudioTrackEnabled", audioTrackIndex, value);
        }

        /// <summary>
        /// Gets a collection of time ranges that are, at the time of
        /// invocation, spooled down in cache or ready to ready to play.
        /// </summary>
        /// <returns>An ordered set of ranges.</returns>
        public virtual TimelineRanges GetBufferedRanges()
        {
            // A single snapshot object is passed to every later call, so the count and each start
            // and end are read from the same set of ranges, even while buffering continues.
            object nativeBufferedRanges = InvokeMethod("getBufferedRangesSnapshot");
            int count = (int) InvokeMethod("getBufferedRangesCount", nativeBufferedRanges);

            // A count of zero yields an empty TimelineRanges rather than null.
            TimeRange[] bufferedRanges = new TimeRange[count];

            for (int i = 0; i < count; i++)
            {
                dynamic start = InvokeMethod("getBufferedRangeStart", nativeBufferedRanges, i);
                dynamic end = InvokeMethod("getBufferedRangeEnd", nativeBufferedRanges, i);

                // Start and end arrive as script numbers in seconds and are converted here to
                // TimeSpan.
                bufferedRanges[i] = new TimeRange(TimeSpan.FromSeconds(start), TimeSpan.FromSeconds(end));
            }

            return new TimelineRanges(bufferedRanges);
        }

        /// <summary>
        /// Customizes the web browser with any desired additional stylesheets,
        /// JavaScript, or anything needed.
        /// </summary>
        /// <param name="builder">A browser helper used to perform the customization.</param>
        protected virtual void CustomizeHtml(PilotVideoPlayerHtmlBuilder builder)
        {
            builder.SetBody(builder.GetDefaultBody());
            builder.AddScript(builder.GetDefaultScript());
            builder.AddStyle(builder.GetDefaultStyle());
        }

        /// <summary>
        /// Processes the event sent by the callback created by the JavaScript
        /// <c>getObjectCallback</c> method.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="argument">The argument given with the action.</param>
        protected virtual bool HandleCallback(string action, object argument)
        {
            // Returns true when the action was recognised and raised an event, and false
            // otherwise.
            switch (action)
            {
                case "Click":
                    OnClick();
                    break;

                case "ReadyToUse":
                    OnReadyToUse();
                    break;

                case "LoadingStarted":
                    OnLoadingStarted();
                    break;

                case "MetadataLoaded":
                    OnMetadataLoaded();
                    break;

                case "ContextMenuRequested":
                    OnContextMenuRequested();
                    break;

                case "DurationChanged":
                    OnDurationChanged();
                    break;

                case "LoadingFailed":
                    OnLoadingFailed();
                    break;

                case "PlayingStateChanged":
                    // The argument is expected to be a string here. Anything else makes the cast
                    // throw.
                    string playingState = (string)argument;
                    if (playingState == "play" || playingState == "playing")
                    {
                        OnPlayingStateChanged(true);
                    }
                    else if (playingState == "pause" || playingState == "ended")
                    {
                        // Both "pause" and "ended" are reported as not playing. The element is
                        // paused explicitly when it does not already report paused, so IsPaused
                        // agrees with the raised event.
                        if (!IsPaused)
                            Pause();

                        OnPlayingStateChanged(false);
                    }
                    else
                    {
                        // Any other state string raises no event and is reported to the caller as
                        // unhandled.
                        return false;
                    }
                    break;

                case "Emptied":
                    OnEmptied();
                    break;

                case "Seeking":
                    OnSeeking();
                    break;

                case "Seeked":
                    OnSeeked();
                    break;

                case "ScriptError":
                    dynamic eventArgs = argument;
                    // The script error argument is read dynamically; it must carry errorMessage,
                    // row and column members that convert to string and int.
                    OnScriptError((string) eventArgs.errorMessage, (int) eventArgs.row, (int) eventArgs.column);
                    break;

                default:
                    // Tell the caller the action was unknown.
                    return false;
            }
            // Tell the caller the action was handled.
            return true;
        }

        /// <summary>
        /// Raises the <see cref="Click"/> event.
        /// </summary>
        protected virtual void OnClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="ReadyToUse"/> event.
        /// </summary>
        protected virtual void OnReadyToUse()
        {
            if (ReadyToUse != null)
                ReadyToUse(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="LoadingStarted"/> event.
        /// </summary>
        protected virtual void OnLoadingStarted()
        {
            if (LoadingStarted != null)
                LoadingStarted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="LoadingFailed"/> event.
        /// </summary>
        protected virtual void OnLoadingFailed()
        {
            if (LoadingFailed != null)
                LoadingFailed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="MetadataLoaded"/> event.
        /// </summary>
        protected virtual void OnMetadataLoaded()
        {
            if (MetadataLoaded != null)
                MetadataLoaded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="ContextMenuRequested"/> event.
        /// </summary>
        protected virtual void OnContextMenuRequested()
        {
            if (ContextMenuRequested != null)
                ContextMenuRequested(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="DurationChanged"/> event.
        /// </summary>
        protected virtual void OnDurationChanged()
        {
            if (DurationChanged != null)
                DurationChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="PlayingStateChanged"/> event.
        /// </summary>
        /// <param name="isPlaying">True if the media is playing, or false if it has been paused.</param>
        protected virtual void OnPlayingStateChanged(bool isPlaying)
        {
            if (PlayingStateChanged != null)
                PlayingStateChanged(this, new HtmlMediaPlayerPlayingStateChangedEventArgs(isPlaying));
        }

        /// <summary>
        /// Raises the <see cref="Emptied"/> event.
        /// </summary>
        protected virtual void OnEmptied()
        {
            if (Emptied != null)
                Emptied(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="Seeking"/> event.
        /// </summary>
        protected virtual void OnSeeking()
        {
            if (Seeking != null)
                Seeking(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="Seeked"/> event.
        /// </summary>
        protected virtual void OnSeeked()
        {
            if (Seeked != null)
                Seeked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="ScriptError"/> event.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="scriptSourceRow">The row in the JavaScript where the error occurs.</param>
        /// <param name="scriptSourceColumn">The column in the JavaScript where the error occurs.</param>
        protected virtual void OnScriptError(string errorMessage, int scriptSourceRow, int scriptSourceColumn)
        {
            if (ScriptError != null)
                ScriptError(this, new HtmlMediaPlayerScriptErrorEventArgs(errorMessage, scriptSourceRow, scriptSourceColumn));
        }

        /// <summary>
        /// Invokes the given HTML video getter.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The value of the property.</returns>
        protected object InvokeGetter(string propertyName)
        {
            // The property name is passed as data to one shared page function, so new properties
            // need matching script support rather than new C# plumbing.
            return InvokeScript("invokeMediaPlayerGetter", propertyName);
        }

        /// <summary>
        /// Invokes the given HTML video setter.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">The new property value.</param>
        protected void InvokeSetter(string propertyName, object value)
        {
            InvokeScript("invokeMediaPlayerSetter", propertyName, value);
        }

        /// <summary>
        /// Invokes the given HTML video method.
        /// </summary>
        /// <param name="methodName">The name of the method</param>
        /// <param name="arguments">Any arguments given to the method.</param>
        /// <returns>The value returned by the method.</returns>
        protected object InvokeMethod(string methodName, params object[] arguments)
        {
            // The method name becomes the first script argument. For example,
            // InvokeMethod("getAudioTrack", 2) becomes invokeMediaPlayerMethod("getAudioTrack",
            // 2).
            var realArguments = new object[arguments.Length + 1];
            realArguments[0] = methodName;
            for (var i = 0; i < arguments.Length; ++i)
                realArguments[i + 1] = arguments[i];

            return InvokeScript("invokeMediaPlayerMethod", realArguments);
        }

        object InvokeScript(string scriptName, params object[] arguments)
        {
            // Every getter, setter and method call goes through a named function of the assembled
            // page. These calls therefore depend on that page having been loaded, not the initial
            // blank one.
            return browser.Document.InvokeScript(scriptName, arguments);
        }

        void OnBrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Navigation can still complete after disposal, and the browser must not be touched
            // once it has been disposed.
            if (isDisposed)
                return;
            // Setting DocumentText below starts a new navigation, which raises DocumentCompleted
            // again. This flag stops that second event from rebuilding the page in an endless
            // loop.
            if (isHtmlLoadingRequested)
                return;
            isHtmlLoadingRequested = true;
            PilotVideoPlayerHtmlBuilder builder = new PilotVideoPlayerHtmlBuilder();
            // Subclasses can change the body, scripts and styles here before the page is
            // assembled. It runs only once per instance.
            CustomizeHtml(builder);
            browser.DocumentText = builder.Assemble();
        }

        /// <summary>
        /// Sits between the scripting object and the player, so the protected HandleCallback is
        /// reachable from the listener without being public.
        /// </summary>
        internal sealed class CallbackMediator
        {
            private readonly HtmlMediaPlayer parent;

            public CallbackMediator(HtmlMediaPlayer parent)
            {
                this.parent = parent;
            }

            internal void Handle(string action, object argument)
            {
                // The handled or unhandled result is discarded here.
                parent.HandleCallback(action, argument);
            }
        }
    }

}
