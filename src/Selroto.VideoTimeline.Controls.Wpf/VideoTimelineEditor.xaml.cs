using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using Selroto.Controls.Wpf.Gestures;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf;
using Selroto.VideoTimeline.Controls.Wpf.MediaPlayer;
using Selroto.VideoTimeline.Controls.Wpf.Timeline;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Interaction logic for VideoTimelineEditor.xaml
    /// </summary>
    public partial class VideoTimelineEditor : IVideoPlayer
    {
        #region Events

        /// <summary>
        /// Implements the VideoPositionChanged event.
        /// </summary>
        public event VideoPositionChangedEventHandler VideoPositionChanged;

        /// <summary>
        /// Occurs when a major internal error has occurred and the component should be reloaded.
        /// </summary>
        /// <remarks>
        /// This is commonly due to disconnecting and reconnecting a remote desktop session which
        /// makes the media player controls lose their receivers.
        /// </remarks>
        public event EventHandler<InternalErrorEventArgs> InternalError;

        /// <summary>
        /// Occurs when the abort button has been clicked.
        /// </summary>
        public event EventHandler<EventArgs> AbortButtonClicked;

        #endregion

        #region Routed Commands

        /// <summary>
        /// Goes to mark in.
        /// </summary>
        public static RoutedCommand GotoMarkInCommand { get; private set; }

        /// <summary>
        /// Goes to mark out.
        /// </summary>
        public static RoutedCommand GotoMarkOutCommand { get; private set; }

        /// <summary>
        /// Plays mark in to out.
        /// </summary>
        public static RoutedCommand PlayMarkInToMarkOutCommand { get; private set; }

        /// <summary>
        /// Steps forward one frame.
        /// </summary>
        /// <remarks>
        /// Whether or not ctrl is down determines whether or not to step by one second instead.
        /// </remarks>
        public static RoutedCommand StepForwardCommand { get; private set; }

        /// <summary>
        /// Steps backwards one frame.
        /// </summary>
        /// <remarks>
        /// Whether or not ctrl is down determines whether or not to step by one second instead.
        /// </remarks>
        public static RoutedCommand StepBackwardsCommand { get; private set; }

        /// <summary>
        /// Set timeline name.
        /// </summary>
        public static RoutedCommand SetTimelineNameCommand { get; private set; }

        /// <summary>
        /// Clears the current timeline name.
        /// </summary>
        public static RoutedCommand ClearTimelineNameCommand { get; private set; }

        /// <summary>
        /// Toggle looping. A shortcut alias for the LoopToggleButton's functionality.
        /// </summary>
        public static RoutedCommand ToggleLoopCommand { get; private set; }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the current video length.
        /// If the length has not been loaded this will be TimeSpan.Zero.
        /// </summary>
        /// <value>The length.</value>
        public TimeSpan VideoDuration
        {
            get { return media.TimelineDuration; }
        }

        /// <summary>
        /// Gets the current position in the video.
        /// This is only updated when the timeline editor has pressed Play.
        /// </summary>
        public TimeSpan VideoPosition
        {
            get { return (TimeSpan)GetValue(VideoPositionProperty); }
        }

        /// <summary>
        /// Returns whether or not the video is playing.
        /// Legacy member for VCP.
        /// </summary>
        public bool IsPlaying
        {
            get { return media.IsPlaying; }
        }

        /// <summary>
        /// Gets the video loading exception if any.
        /// </summary>
        public Exception VideoLoadingException
        {
            get { return videoLoadingException; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Seek to the provided position.
        /// </summary>
        /// <param name="value">The timespan to seek to.</param>
        public void Seek(TimeSpan value)
        {
            media.TimelinePosition = value;
        }

        /// <summary>
        /// Sets the timeline duration.
        /// </summary>
        /// <param name="value">The duration to set the timeline to. May be zero.</param>
        public void SetTimelineDuration(TimeSpan value)
        {
            media.TimelineDuration = value;
        }

        /// <summary>
        /// Limit the playback "duration" of the currently loaded media file.
        /// </summary>
        /// <param name="limitedDuration">The position in the loaded video to limit playback to.</param>
        public void LimitMediaDuration(TimeSpan limitedDuration)
        {
            media.LimitMediaDuration(limitedDuration);
        }

        /// <summary>
        /// Blocks the current thread until the video has loaded, or an exception be thrown.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token that will cancel the waiting for the video.</param>
        public void WaitUntilVideoIsLoaded(CancellationToken cancellationToken)
        {
            // This returns once MediaLoaded or MediaLoadingFailed has set the event, or throws
            // OperationCanceledException when the token is cancelled. A stored load failure is
            // rethrown on every call until a new non-null source clears it.
            videoLoadingFinishedEvent.Wait(cancellationToken);
            if(videoLoadingException != null)
            {
                throw videoLoadingException;
            }
        }

        /// <summary>
        /// Tells the VideoTimelineEditor to begin to play whatever it's currently pointed to.
        /// </summary>
        public void Play()
        {
            if (MediaCommands.Play.CanExecute(null, media))
            {
                MediaCommands.Play.Execute(null, media);
            }
        }

        /// <summary>
        /// Tells the VideoTimelineEditor to pause where it's currently playing.
        /// </summary>
        public void Pause()
        {
            if (MediaCommands.Pause.CanExecute(null, media))
            {
                MediaCommands.Pause.Execute(null, media);
            }
        }

        /// <summary>
        /// Mute the video.
        /// </summary>
        public void Mute()
        {
            if (MediaCommands.MuteVolume.CanExecute(null, media))
            {
                MediaCommands.MuteVolume.Execute(null, media);
            }
        }

        /// <summary>
        /// Sets the play pause state to the opposite of what it is.
        /// </summary>
        public void TogglePlayPause()
        {
            if (MediaCommands.TogglePlayPause.CanExecute(null, media))
            {
                MediaCommands.TogglePlayPause.Execute(null, media);
            }
        }

        /// <summary>
        /// Closes the player to prepare it for another file being loaded;
        /// </summary>
        public void CloseVideo()
        {
            VisualStateManager.GoToState(this, "HideInfoMessage", true);
            // Resetting here makes later waits block until the next load finishes or fails.
            videoLoadingFinishedEvent.Reset();
            media.CloseMedia();
        }

        /// <summary>
        /// Shows a message to the user.
        /// </summary>
        /// <param name="message">The messag to be displayed.</param>
        /// <param name="force">Set to <c>true</c> to force the message even if it was closed by the user.</param>
        public void ShowMessage(string message, bool force = false)
        {
            // Once the user closes the bar, unforced messages are dropped until the control is
            // loaded again or a video is shown.
            if(force || !messageBarClosedByUser)
            {
                MessageTextBox.Text = message;
                MessageBorder.ToolTip = message;
                VisualStateManager.GoToState(this, "ShowInfoMessage", true);
            }
        }

        /// <summary>
        /// Hide the information bar.
        /// </summary>
        public void HideMessage()
        {
            VisualStateManager.GoToState(this, "HideInfoMessage", true);
        }

        /// <summary>
        /// Resets all states to default.
        /// </summary>
        public void ResetState()
        {
            HideMessage();
            ResetZoom();
        }

        /// <summary>
        /// Sets the abort operation button visibility.
        /// </summary>
        /// <param name="visible">If <c>true</c> automatically go visible after 2 seconds. If <c>false</c> hide it immediately.</param>
        /// <remarks>
        /// The button must not be shown if an operation is cancelled very fast. This is why it will be visible after 2 seconds.
        /// If the cancel will be performed in under 2 seconds, the button must be hidden explicitly.
        /// </remarks>
        public void SetAbortButtonVisibility(bool visible)
        {
            // Showing is delayed: the timer's tick makes the button visible after 2 s, so an
            // operation that finishes sooner never shows it.
            if(visible)
            {
                abortButtonTimer.Start();
                return;
            }

            // The timer is stopped before hiding so that a pending tick cannot show the button
            // again.
            abortButtonTimer.Stop();
            AbortButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Mark the beginning of the timeline editor initialization
        /// </summary>
        public void BeginTimelineEditorInitialization()
        {
            // Until EndTimelineEditorInitialization clears this, a finished load does not show the
            // player.
            initializing = true;
            ResetZoom();
            VisualStateManager.GoToState(this, "Loading", true);
        }

        /// <summary>
        /// Mark the end of the timeline editor initialization
        /// </summary>
        public void EndTimelineEditorInitialization()
        {
            initializing = false;
            ShowMediaPlayer();
        }

        /// <summary>
        /// Returns an object that implements the ISecondaryEventPreviewPresenter interface, a where video and button can be used at will inside the VidePlayer control
        /// </summary>
        /// <returns>Always "media", this function differents IVideoPlayer from this last</returns>
        public ISecondaryEventPreviewPresenter GetSecondaryEventPreviewPresenter()
        {
            return media;
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This is a hack to set looptogglebutton's status outside normal binding affairs.
        /// </summary>
        /// <param name="isVideoLoopEnabled">If <c>true</c> then the button will appear pressed. If <c>false</c> it will look normal.</param>
        public void VCP4155LoopToggleButtonUpdateHack(bool isVideoLoopEnabled)
        {
            // Assigning IsChecked while it is bound would either drop a one-way binding or write
            // through a two-way one. The binding is detached for the assignment and the same
            // Binding object is reattached afterwards. Without a binding the value is simply set.
            var originalBinding = BindingOperations.GetBinding(LoopToggleButton, ToggleButton.IsCheckedProperty);
            BindingOperations.ClearBinding(LoopToggleButton, ToggleButton.IsCheckedProperty);
            LoopToggleButton.IsChecked = isVideoLoopEnabled;
            if (originalBinding != null)
            {
                LoopToggleButton.SetBinding(ToggleButton.IsCheckedProperty, originalBinding);
            }
        }

        /// <summary>
        /// Dispose managed resources when <see cref="Dispose()"/> is called.
        /// </summary>
        /// <param name='disposing'>If <c>true</c> dispose managed resources.
        /// If <c>false</c> only dispose local (non static) unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if(!isDisposed)
            {
                if(disposing)
                {
                    DependencyPropertyDescriptor.FromProperty(PilotVideoPlayerWithOverlays.TimelinePositionProperty, typeof(PilotVideoPlayerWithOverlays)).RemoveValueChanged(media, OnVideoPlayerTimelinePositionChanged);
                    DependencyPropertyDescriptor.FromProperty(PilotVideoPlayer.SourceProperty, typeof(PilotVideoPlayer)).RemoveValueChanged(media, OnVideoPlayerSourceChanged);
                    media.Dispose();
                    videoLoadingFinishedEvent.Dispose();
                }
                isDisposed = true;
            }
        }

        /// <summary>
        /// Raises the PreviewMouseDown attached event.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Keyboard focus moves into the timeline so that the shortcuts and zoom bindings act
            // on it.
            TimeLine.Focus();
        }

        /// <summary>
        /// Handles keyboard input.
        /// Added because we can't just have single key input on an InputBinding.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="keyEventArgs"></param>
        protected void OnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // This handler is attached to PreviewKeyDown, so it sees keys before the focused child
            // does. Space without Shift is always marked handled, even when play/pause cannot run,
            // so it never also presses a focused button.
            if (keyEventArgs.Key == Key.Space && keyEventArgs.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            {
                if (MediaCommands.TogglePlayPause.CanExecute(null, media))
                {
                    MediaCommands.TogglePlayPause.Execute(null, media);
                }
                keyEventArgs.Handled = true;
            }
            else if (keyEventArgs.Key == Key.Space &&
                keyEventArgs.KeyboardDevice.Modifiers == ModifierKeys.Shift &&
                PlayMarkInToMarkOutCommand.CanExecute(null, TimeLine))
            {
                PlayMarkInToMarkOutCommand.Execute(null, TimeLine);
                keyEventArgs.Handled = true;
            }
            // It would be preferable to use InputBindings, however single letter keys are not valid as KeyGestures.
            else if (keyEventArgs.Key == Key.I)
            {
                if (keyEventArgs.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                {
                    if (GotoMarkInCommand.CanExecute(null, TimeLine))
                    {
                        GotoMarkInCommand.Execute(null, TimeLine);
                    }
                }
                else if (TimelineEditor.SetMarkInCommand.CanExecute(null, TimeLine))
                {
                    TimelineEditor.SetMarkInCommand.Execute(null, TimeLine);
                }
            }
            else if (keyEventArgs.Key == Key.O)
            {
                if (keyEventArgs.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                {
                    if (GotoMarkOutCommand.CanExecute(null, TimeLine))
                    {
                        GotoMarkOutCommand.Execute(null, TimeLine);
                    }
                }
                else if (TimelineEditor.SetMarkOutCommand.CanExecute(null, TimeLine))
                {
                    TimelineEditor.SetMarkOutCommand.Execute(null, TimeLine);
                }
            }
            else if (keyEventArgs.Key == Key.P)
            {
                if (TimelineEditor.SetPosterFrameCommand.CanExecute(null, TimeLine))
                {
                    TimelineEditor.SetPosterFrameCommand.Execute(null, TimeLine);
                }
            }
            else if (keyEventArgs.Key == Key.OemComma)
            {
                // Only Ctrl alone selects the one-second step. Any other modifier combination
                // steps one frame.
                var largerStep = (keyEventArgs.KeyboardDevice.Modifiers == ModifierKeys.Control);
                if (StepBackwardsCommand.CanExecute(null, TimeLine))
                {
                    StepBackwardsCommand.Execute(largerStep, TimeLine);
                }
                keyEventArgs.Handled = true;
            }
            else if (keyEventArgs.Key == Key.OemPeriod)
            {
                var largerStep = (keyEventArgs.KeyboardDevice.Modifiers == ModifierKeys.Control);
                if (StepForwardCommand.CanExecute(null, TimeLine))
                {
                    StepForwardCommand.Execute(largerStep, TimeLine);
                }
                keyEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Handles Drop events.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            var viewModel = GetViewModel();
            if(viewModel != null && viewModel.DragDropHandler != null)
            {
                // This converts the drop x coordinate to a timeline time. For example, 100,000
                // ticks per pixel at x = 250 gives 25,000,000 ticks, which is 2.5 s. A drop left
                // of the panel gives a negative x and is clamped to zero.
                long ticks = (long)(TimeLine.TicksPerPixel * e.GetPosition(TimeLine.BackgroundPanel).X);

                if(ticks < 0)
                {
                    ticks = 0;
                }

                viewModel.DragDropHandler.OnDrop(e, viewModel.AdjustTime(new TimeSpan(ticks)));
            }

            // The insertion marker is removed even when there is no view model or handler to take
            // the drop.
            RemoveInsertionAdorner();
        }

        /// <summary>
        /// Handles DragLeave events.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            RemoveInsertionAdorner();
        }

        /// Handles DragOver events.
        protected override void OnDragOver(DragEventArgs e)
        {
            try
            {
                // None is the default, so any early return or exception refuses the drop.
                e.Effects = DragDropEffects.None;

                // A timeline with no duration accepts no drops.
                if (TimeLine.Duration.Ticks == 0)
                {
                    return;
                }

                var timeline = e.OriginalSource as DependencyObject;
                var timelineEditor = VisualHelper.FindVisualAncestor<TimelineEditor>(timeline);
                var viewer = VisualHelper.FindVisualAncestor<PilotVideoPlayer>(timeline);

                if (timelineEditor != null)
                {
                    var viewModel = GetViewModel();
                    if (viewModel != null && viewModel.DragDropHandler != null)
                    {
                        // The handler may change e.Effects through the ref parameter. It returns
                        // the length of the dropped item.
                        var duration = viewModel.DragDropHandler.OnDragOver(ref e);

                        // If the handler reports no length, the marker is drawn as 5 seconds wide.
                        if (duration.Ticks <= 0)
                        {
                            duration = new TimeSpan(0, 0, 0, 5);
                        }

                        if (e.Effects != DragDropEffects.None)
                        {
                            // The adorner layer is looked up once and cached. It stays null if no
                            // adorner decorator is above TimeLine, and then no marker is drawn.
                            if (adornerLayer == null)
                            {
                                adornerLayer = AdornerLayer.GetAdornerLayer(TimeLine);
                            }

                            if (adornerLayer != null)
                            {
                                // DragOver fires repeatedly. The previous marker is removed first
                                // so that only one is ever on the layer.
                                RemoveInsertionAdorner();
                                // This gives the marker width in pixels. For example, 5 s is
                                // 50,000,000 ticks, which at 100,000 ticks per pixel is 500 px. It
                                // never drops below 1 px, so very short items stay visible.
                                double width = duration.Ticks / TimeLine.TicksPerPixel;

                                if (width < 1)
                                {
                                    width = 1;
                                }

                                insertionAdorner = new SimpleInsertionAdorner(TimeLine, e.GetPosition(TimeLine), width);
                                adornerLayer.Add(insertionAdorner);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                AppLog.Exception(ex);
            }
            finally
            {
                // Marking the event handled even after an exception keeps parent elements from
                // applying their own drag effects.
                e.Handled = true;
            }

        }

        #endregion

        #region Private and internal members

        /// DependencyProperty that contains the current video position.
        public static readonly DependencyProperty VideoPositionProperty;
        private static readonly DependencyPropertyKey VideoPositionPropertyKey;

        private readonly System.Windows.Threading.DispatcherTimer abortButtonTimer;
        private readonly ManualResetEventSlim videoLoadingFinishedEvent;
        private Exception videoLoadingException;

        private AdornerLayer adornerLayer;
        private SimpleInsertionAdorner insertionAdorner;
        private bool messageBarClosedByUser;
        private bool isDisposed;
        private bool initializing;
        private bool previewing;
        
        #endregion

        #region Construction
        
        static VideoTimelineEditor()
        {
            // The property is read-only from outside and is only written through the key in
            // OnVideoPositionChanged's source callback.
            VideoPositionPropertyKey = DependencyProperty.RegisterReadOnly("VideoPosition",
                                                                   typeof(TimeSpan),
                                                                   typeof(VideoTimelineEditor),
                                                                   new UIPropertyMetadata(TimeSpan.Zero, OnVideoPositionChanged));
            VideoPositionProperty = VideoPositionPropertyKey.DependencyProperty;

            GotoMarkInCommand = new RoutedCommand("GotoMarkIn", typeof(VideoTimelineEditor));
            GotoMarkOutCommand = new RoutedCommand("GotoMarkOut", typeof(VideoTimelineEditor));
            PlayMarkInToMarkOutCommand = new RoutedCommand("PlayMarkInToMarkOut", typeof(VideoTimelineEditor));

            StepForwardCommand = new RoutedCommand("StepForward", typeof(TimelineEditor));
            StepBackwardsCommand = new RoutedCommand("StepBackwards", typeof(TimelineEditor));
            SetTimelineNameCommand = new RoutedCommand("SetTimelineName", typeof(TimelineEditor));
            ClearTimelineNameCommand = new RoutedCommand("ClearTimelineName", typeof(TimelineEditor));
            ToggleLoopCommand = new RoutedCommand("ToggleLoop", typeof(VideoTimelineEditor));
            ToggleLoopCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));

            // These commands are executed with TimeLine as target. They bubble from TimeLine up to
            // this control, where the class bindings handle them with the editor as sender.
            CommandManager.RegisterClassCommandBinding(
                typeof(VideoTimelineEditor),
                new CommandBinding(GotoMarkInCommand, ExecuteGotoMarkIn, CanExecuteGotoMarkInOrOut));
            CommandManager.RegisterClassCommandBinding(
                typeof(VideoTimelineEditor),
                new CommandBinding(GotoMarkOutCommand, ExecuteGotoMarkOut, CanExecuteGotoMarkInOrOut));
            CommandManager.RegisterClassCommandBinding(
                typeof(VideoTimelineEditor),
                new CommandBinding(PlayMarkInToMarkOutCommand, ExecutePlayMarkInToMarkOutCommand, CanExecutePlayMarkInToMarkOutCommand));
            CommandManager.RegisterClassCommandBinding(
                typeof(VideoTimelineEditor),
                new CommandBinding(StepForwardCommand, StepForwardExecuted, StepForwardCanExecute));
            CommandManager.RegisterClassCommandBinding(
                typeof(VideoTimelineEditor),
                new CommandBinding(StepBackwardsCommand, StepBackwardsExecuted, StepBackwardsCanExecute));
            CommandManager.RegisterClassCommandBinding(
                typeof(VideoTimelineEditor),
                new CommandBinding(SetTimelineNameCommand, SetTimelineNameExecuted, SetTimelineNameCanExecute));
            CommandManager.RegisterClassCommandBinding(
                typeof(VideoTimelineEditor),
                new CommandBinding(ClearTimelineNameCommand, ClearTimelineNameExecuted, ClearTimelineNameCanExecute));
            CommandManager.RegisterClassCommandBinding(
                typeof(VideoTimelineEditor),
                new CommandBinding(ToggleLoopCommand, ToggleLoopExecuted, ToggleLoopCanExecute));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoTimelineEditor" /> class.
        /// </summary>
        public VideoTimelineEditor()
        {
            InitializeComponent();

            // This event is invoked whenever the media's position changes.
            var descriptor = DependencyPropertyDescriptor.FromProperty(PilotVideoPlayerWithOverlays.TimelinePositionProperty, typeof(PilotVideoPlayerWithOverlays));
            descriptor.AddValueChanged(media, OnVideoPlayerTimelinePositionChanged);

            var sourceDescriptor = DependencyPropertyDescriptor.FromProperty(PilotVideoPlayer.SourceProperty, typeof(PilotVideoPlayer));
            sourceDescriptor.AddValueChanged(media, OnVideoPlayerSourceChanged);

            media.InternalError += OnPilotVideoPlayerInternalError;

            // The player's command bindings are copied here so its media commands also work when
            // routed to this control.
            CommandBindings.AddRange(media.CommandBindings);
            PreviewKeyDown += OnKeyDown;
            Loaded += VideoTimelineEditorLoaded;

            AllowDrop = true;

            abortButtonTimer = new DispatcherTimer();
            abortButtonTimer.Tick += ShowAbortButton;
            abortButtonTimer.Interval = TimeSpan.FromSeconds(2.0);

            SetupInputBindings();

            isDisposed = false;

            videoLoadingFinishedEvent = new ManualResetEventSlim(false);
            // Start in the loading state with no transition. The video state changes only through
            // ShowMediaPlayer.
            VisualStateManager.GoToState(this, "Loading", false);
        }

        #endregion

        #region IVideoPlayer members

        event RoutedEventHandler IVideoPlayer.Loaded
        {
            add { Loaded += value; }
            remove { Loaded -= value; }
        }

        event RoutedEventHandler IVideoPlayer.Unloaded
        {
            add { Unloaded += value; }
            remove { Unloaded -= value; }
        }

        CommandBindingCollection IVideoPlayer.CommandBindings
        {
            get { return CommandBindings; }
        }

        InputBindingCollection IVideoPlayer.InputBindings
        {
            get { return InputBindings; }
        }

        object IVideoPlayer.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion

        #region Command and event handlers

        /// <summary>
        /// WPF calls this only when the value really changes, so seeking to the same position
        /// raises no event.
        /// </summary>
        static void OnVideoPositionChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var ctrl = dependencyObject as VideoTimelineEditor;
            if (ctrl != null)
            {
                // Can't just declare the method, because 'You must check for null reference before using the event'.
                // This is also the recommended method on MSDN where the method is declared for bindings.
                // http://msdn.microsoft.com/en-us/library/2te54a8s.aspx
                if (ctrl.VideoPositionChanged != null)
                {
                    ctrl.VideoPositionChanged(ctrl, new VideoPositionChangedEventArgs(ctrl.VideoPosition));
                }
            }
        }

        static void CanExecuteGotoMarkInOrOut(object sender, CanExecuteRoutedEventArgs e)
        {
            var videoTimelineEditor = sender as VideoTimelineEditor;
            if (videoTimelineEditor != null && videoTimelineEditor.TimeLine != null)
            {
                // Without the mark indicators shown, CanExecute stays at its default of false.
                e.CanExecute = videoTimelineEditor.TimeLine.ShowMarkInOutIndicators;
            }
        }

        static void ExecuteGotoMarkIn(object sender, ExecutedRoutedEventArgs e)
        {
            var videoTimelineEditor = sender as VideoTimelineEditor;
            if (videoTimelineEditor != null && videoTimelineEditor.TimeLine != null)
            {
                videoTimelineEditor.PauseAndSeek(videoTimelineEditor.TimeLine.MarkIn);
            }
        }

        static void ExecuteGotoMarkOut(object sender, ExecutedRoutedEventArgs e)
        {
            var videoTimelineEditor = sender as VideoTimelineEditor;
            if (videoTimelineEditor != null && videoTimelineEditor.TimeLine != null)
            {
                videoTimelineEditor.PauseAndSeek(videoTimelineEditor.TimeLine.MarkOut);
            }
        }

        static void CanExecutePlayMarkInToMarkOutCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            var videoTimelineEditor = sender as VideoTimelineEditor;
            if (videoTimelineEditor != null && videoTimelineEditor.TimeLine != null)
            {
                e.CanExecute = videoTimelineEditor.TimeLine.ShowMarkInOutIndicators && MediaCommands.TogglePlayPause.CanExecute(null, videoTimelineEditor.media);
            }
        }

        static void ExecutePlayMarkInToMarkOutCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var videoTimelineEditor = sender as VideoTimelineEditor;
            if (videoTimelineEditor != null && videoTimelineEditor.TimeLine != null)
            {
                videoTimelineEditor.Seek(videoTimelineEditor.TimeLine.MarkIn);
                // The start and stop range is set after the seek and stays in force only until the
                // next Play or TogglePlayPause media command clears it.
                videoTimelineEditor.media.StartPosition = videoTimelineEditor.TimeLine.MarkIn;
                videoTimelineEditor.media.StopPosition = videoTimelineEditor.TimeLine.MarkOut;
                // Leaving preview mode here makes playback update VideoPosition again.
                videoTimelineEditor.previewing = false;
                videoTimelineEditor.media.Play();
            }
        }

        static void StepForwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Can't assert video is loaded since then VideoPlayerBinder can't send Play for 
            // initially generated BPM frames which loads video.
            e.CanExecute = true;
        }

        static void StepForwardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var videoTimelineEditor = sender as VideoTimelineEditor;
            if (videoTimelineEditor != null)
            {
                // Playback is paused first so a step from a playing clip lands on a still frame.
                videoTimelineEditor.Pause();

                // The command parameter must be a bool: true steps one second and false steps one
                // frame. Stepping starts from VideoPosition, which is the last non-preview
                // position.
                var stepTimeSpan = videoTimelineEditor.GetStepTimeSpan((bool)e.Parameter);
                var position = videoTimelineEditor.VideoPosition.Add(stepTimeSpan);
                // The result is clamped to the timeline duration, so stepping past the end stops
                // at the end.
                if(position > videoTimelineEditor.VideoDuration)
                {
                    position = videoTimelineEditor.VideoDuration;
                }
                videoTimelineEditor.Seek(position);
            }
        }

        static void StepBackwardsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Can't assert video is loaded since then VideoPlayerBinder can't send Play for 
            // initially generated BPM frames which loads video.
            e.CanExecute = true;
        }

        static void StepBackwardsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var videoTimelineEditor = sender as VideoTimelineEditor;
            if (videoTimelineEditor != null)
            {
                videoTimelineEditor.Pause();

                var stepTimeSpan = videoTimelineEditor.GetStepTimeSpan((bool)e.Parameter);
                var position = videoTimelineEditor.VideoPosition.Subtract(stepTimeSpan);
                // The result is clamped at zero, so stepping back near the start stops at the
                // start.
                if (position < TimeSpan.Zero)
                {
                    position = TimeSpan.Zero;
                }
                videoTimelineEditor.Seek(position);
            }
        }

        static void SetTimelineNameCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        static void SetTimelineNameExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var videoTimelineEditor = sender as VideoTimelineEditor;
            if (videoTimelineEditor != null)
            {
                var viewModel = videoTimelineEditor.GetViewModel();
                if (viewModel != null)
                {
                    var dialog = new TimelineNameDialog(viewModel.TimelineName);
                    // The name is only changed when the dialog returns true. Cancel or close keeps
                    // the old name.
                    if (InteropDialogHelper.ShowDialog(dialog, videoTimelineEditor) == true)
                    {
                        viewModel.TimelineName = dialog.TimelineName.Text;
                    }
                }
            }
        }

        static void ClearTimelineNameCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            var videoTimelineEditor = sender as VideoTimelineEditor;
            if (videoTimelineEditor != null)
            {
                var viewModel = videoTimelineEditor.GetViewModel();
                if (viewModel != null)
                {
                    // Clearing is only offered when there is a non-empty name. With no view model
                    // it stays disabled.
                    e.CanExecute = (!string.IsNullOrEmpty(viewModel.TimelineName));
                }
            }
        }

        static void ClearTimelineNameExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var videoTimelineEditor = sender as VideoTimelineEditor;
            if (videoTimelineEditor != null)
            {
                var viewModel = videoTimelineEditor.GetViewModel();
                if (viewModel != null)
                {
                    viewModel.TimelineName = string.Empty;
                }
            }
        }

        static void ToggleLoopCanExecute(object sender, CanExecuteRoutedEventArgs canExecuteRoutedEventArgs)
        {
            var viewModel = ((VideoTimelineEditor) sender).GetViewModel();
            canExecuteRoutedEventArgs.CanExecute = viewModel != null && viewModel.IsVideoLoaded;
        }

        static void ToggleLoopExecuted(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            var viewModel = ((VideoTimelineEditor) sender).GetViewModel();
            viewModel.IsVideoLoopEnabled = !viewModel.IsVideoLoopEnabled;
        }

        #endregion

        /// <summary>
        /// Gets the increment/decrement timespan for stepping.
        /// </summary>
        /// <param name="largeStep">If <c>true</c> then seek in 1 second increments.
        /// If <c>false</c> then seek in 1 frame increments.
        /// </param>
        /// <returns>a timespan of the appropriate duration.</returns>
        TimeSpan GetStepTimeSpan(bool largeStep)
        {
            if (largeStep)
            {
                return TimeSpan.FromSeconds(1d);
            }

            // At 25 fps a frame is 40 ms. A frame rate of zero or less falls back to 25 fps.
            // TimeSpan.FromMilliseconds rounds to whole milliseconds here, so 29.97 fps gives 33
            // ms, not 33.37 ms.
            var fr = GetViewModel().FrameRate;
            if (fr <= 0)
            {
                fr = 25.0;
            }
            return TimeSpan.FromMilliseconds(1000 / fr);
        }

        void OnVideoPlayerTimelinePositionChanged(object sender, EventArgs e)
        {
            // While a hover preview is showing, VideoPosition is not updated. It keeps the last
            // real playback position, and leaving the preview seeks back to it.
            if(previewing)
            {
                return;
            }
            SetValue(VideoPositionPropertyKey, media.TimelinePosition);
        }

        void OnVideoPlayerSourceChanged(object sender, EventArgs e)
        {
            // Shut the video loading event down if / when the source changes.
            // Should make the Wait method return waiting for the new video.
            if(media.Source == null)
            {
                return;
            }

            // The old failure is cleared before the reset. A waiter woken by the next Set then
            // sees only the result of the new source.
            videoLoadingException = null;
            videoLoadingFinishedEvent.Reset();
        }

        private void OnPilotVideoPlayerInternalError(object sender, PilotVideoPlayerInternalErrorEventArgs e)
        {
            if(InternalError != null)
            {
                InternalError(this, e);
            }
        }

        private void RemoveInsertionAdorner()
        {
            if (insertionAdorner != null && adornerLayer != null)
            {
                adornerLayer.Remove(insertionAdorner);
                insertionAdorner = null;
            }
        }

        /// <summary>
        /// When the user ctrl+clicks the TimelineEditor, the TimelineEditor's zoom level will be changed.  This method will gracefully set up InputBindings for that behaviour.
        /// </summary>
        private void SetupInputBindings()
        {
            var increaseZoomMouseBinding = new MouseBinding(NavigationCommands.IncreaseZoom, new MouseWheelGesture(MouseWheelAction.WheelUp, ModifierKeys.Control));
            increaseZoomMouseBinding.CommandTarget = TimeLine;
            InputBindings.Add(increaseZoomMouseBinding);

            var decreaseZoomMouseBinding = new MouseBinding(NavigationCommands.DecreaseZoom, new MouseWheelGesture(MouseWheelAction.WheelDown, ModifierKeys.Control));
            decreaseZoomMouseBinding.CommandTarget = TimeLine;
            InputBindings.Add(decreaseZoomMouseBinding);

            var decreaseZoomKeyBinding = new KeyBinding(NavigationCommands.DecreaseZoom, Key.OemMinus, ModifierKeys.Control);
            decreaseZoomKeyBinding.CommandTarget = TimeLine;
            InputBindings.Add(decreaseZoomKeyBinding);

            var increaseZoomKeyBinding = new KeyBinding(NavigationCommands.IncreaseZoom, Key.OemPlus, ModifierKeys.Control);
            increaseZoomKeyBinding.CommandTarget = TimeLine;
            InputBindings.Add(increaseZoomKeyBinding);

            // Ctrl+0 sets zoom to 100 percent, the same level as ResetZoom.
            var zoomZeroKeyBinding = new KeyBinding(NavigationCommands.Zoom, Key.D0, ModifierKeys.Control);
            zoomZeroKeyBinding.CommandTarget = TimeLine;
            zoomZeroKeyBinding.CommandParameter = 100.0;
            InputBindings.Add(zoomZeroKeyBinding);
        }

        private void TimelineEditorSliderScrubbed(object sender, RoutedEventArgs e)
        {
            var position = ((SliderScrubbedEventArgs)e).Position;

            // In-sequence scrubbing seeks without changing play state. Any other seek kind pauses
            // first.
            if(((SliderScrubbedEventArgs)e).SeekKind == UserSeekKind.InSequence)
            {
                Seek(position);
            }
            else
            {
                PauseAndSeek(position);
            }
        }

        private void TimelineEditorPreviewFrameChanged(object sender, RoutedEventArgs e)
        {
            var previewFrameChangedEventArgs = e as PreviewFrameChangedEventArgs;
            if (previewFrameChangedEventArgs.IsPreviewFrameNeeded)
            {
                // Pause only on entering preview mode. Later preview frames just seek, so a clip
                // that was paused stays paused and is not paused again.
                if (!previewing)
                {
                    previewing = true;
                    Pause();
                }
                Seek(previewFrameChangedEventArgs.Position);
            }
            else
            {
                // Previewing is cleared before the seek so that the position-changed callback
                // stores this seek in VideoPosition again.
                previewing = false;
                Seek(VideoPosition);
            }
        }

        private void PauseAndSeek(TimeSpan position)
        {
            // The second Pause runs after the seek, so the player ends up paused whatever state
            // the seek leaves it in.
            Pause();
            Seek(position);
            Pause();
        }

        private void MediaLoaded(object sender, EventArgs e)
        {
            // Waiters are released before the player is shown.
            videoLoadingFinishedEvent.Set();
            previewing = false;

            // Don't allow the player to be shown before initialization is done
            if(!initializing)
            {
                ShowMediaPlayer();
            }
        }

        private void MediaLoadingFailed(object sender, MediaLoadingFailedEventArgs e)
        {
            // The exception is stored before Set, so a thread woken in WaitUntilVideoIsLoaded
            // always finds it.
            videoLoadingException = new MediaLoadingFailedException();
            videoLoadingFinishedEvent.Set();
        }

        private VideoTimelineEditorViewModel GetViewModel()
        {
            return DataContext as VideoTimelineEditorViewModel;
        }

        private void AudioTrackMenuItemClick(object sender, RoutedEventArgs e)
        {
            Play();
        }

        private void VideoPlayerContextMenuOpened(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        private void MessageBarCloseButtonClick(object sender, RoutedEventArgs e)
        {
            messageBarClosedByUser = true;
            VisualStateManager.GoToState(this, "HideInfoMessage", true);
        }

        private void VideoTimelineEditorLoaded(object sender, RoutedEventArgs e)
        {
            messageBarClosedByUser = false;
        }

        private void ErrorMessageBarCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the message string from the error item template. Remove
            // deletes only the first equal string, so one duplicate stays.
            var message = (string) ((Button)sender).DataContext;
            GetViewModel().ErrorMessages.Remove(message);
        }

        private void ShowMediaPlayer()
        {
            var viewModel = GetViewModel();

            if(viewModel != null)
            {
                // Only show the media player if the loading of the video succeeded
                if(string.IsNullOrEmpty(viewModel.VideoLoadingErrorMessage))
                {
                    VisualStateManager.GoToState(this, "VideoLoaded", true);

                    // Update all the commands when we are done with the videomedia
                    CommandManager.InvalidateRequerySuggested();

                    viewModel.IsVideoLoaded = true;

                    // Ensure that the trimmer stays in the video; without this
                    // the video position would jump back to the markin only after the
                    // user would click on the timeline.
                    if (viewModel.MarkInOutReadonly)
                    {
                        PauseAndSeek(TimeLine.MarkIn);
                    }

                    // Eventually play the video if required
                    switch(viewModel.LoadedAction)
                    {
                        // Pause, NextChange and DoNothing leave the player in whatever state
                        // loading left it.
                        case VideoPlayerLoadedAction.Pause:
                        case VideoPlayerLoadedAction.NextChange:
                        case VideoPlayerLoadedAction.DoNothing:
                            break;
                        case VideoPlayerLoadedAction.Play:
                            previewing = false;
                            if(MediaCommands.Play.CanExecute(null, media))
                            {
                                MediaCommands.Play.Execute(null, media);
                            }
                            break;
                        case VideoPlayerLoadedAction.Preview:
                            if(PlayMarkInToMarkOutCommand.CanExecute(null, TimeLine))
                            {
                                PlayMarkInToMarkOutCommand.Execute(null, TimeLine);
                            }
                            break;
                        case VideoPlayerLoadedAction.PausedPreview:
                            if(GotoMarkInCommand.CanExecute(null, TimeLine))
                            {
                                GotoMarkInCommand.Execute(null, TimeLine);
                            }
                            break;
                        // Any LoadedAction value not listed above throws.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // A new load lets messages show again even if the user closed the bar earlier.
                messageBarClosedByUser = false;
                viewModel.IsTimelineSetup = true;
            }
        }

        private void ResetZoom()
        {
            TimeLine.ZoomPercentage = 100.0;
        }

        private void Media_BeforeMediaCommandExecuted(object sender, BeforeCommandExecutedEventArgs e)
        {
            if (e.Command == MediaCommands.Play || e.Command == MediaCommands.TogglePlayPause)
            {
                // Any plain Play or TogglePlayPause media command drops the mark-in/out range. The
                // next normal play then runs over the whole clip, not just the marked part.
                media.ClearStartPosition();
                media.ClearStopPosition();

                TimeLine.Focus();
            }
        }

        private void ShowAbortButton(object sender, EventArgs e)
        {
            AbortButton.Visibility = Visibility.Visible;
        }

        private void AbortButtonClick(object sender, RoutedEventArgs e)
        {
            // The button is hidden before subscribers run, so a handler may show it again.
            AbortButton.Visibility = Visibility.Hidden;
            if (AbortButtonClicked != null)
            {
                AbortButtonClicked(this, e);
            }
        }
    }
}
