/*
 * Wraps an HTML video element hosted in a browser control as a WPF control. Source, position,
 * start and stop range, volume and autoplay are dependency properties, and changes to them become
 * calls on an HtmlMediaPlayer that is created when the control is first loaded. Events from that
 * player (ready, metadata, seeking, seeked, playing state, errors) flow back into read-only
 * properties such as MediaState, IsPlaying, MediaDuration and BufferedRanges. A dispatcher timer
 * polls the player's position and buffered ranges and writes them back under a guard flag, so
 * polled values are not re-sent as seeks. Property changes made before the player raises
 * ReadyToUse are applied at that point. Once the end of the media has been reached, a seek that
 * runs too long reloads the source, with some playback state captured first and restored when
 * metadata arrives again.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selroto.Utilities.Wpf;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation.Peers;
using System.Runtime.CompilerServices;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
	public partial class PilotVideoPlayer : UserControl, IDisposable
	{
		/// <summary>
		/// Changes reach OnSourceChanged, which forwards the URI to the HTML player only after it
		/// is ready; until then OnHtmlMediaPlayerReadyToUse applies the current value.
		/// </summary>
		public static readonly DependencyProperty SourceProperty =
				DependencyProperty.Register("Source", typeof (Uri), typeof (PilotVideoPlayer),
				                            new FrameworkPropertyMetadata(
						                            null,
						                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
						                            OnSourceChanged));

		/// <summary>
		/// This one property carries both requested seeks and polled positions;
		/// isMediaPositionBeingChangedInternally tells OnMediaPositionChanged which kind a change
		/// is.
		/// </summary>
		public static readonly DependencyProperty MediaPositionProperty =
				DependencyProperty.Register("MediaPosition", typeof (TimeSpan), typeof(PilotVideoPlayer),
				                            new FrameworkPropertyMetadata(
						                            TimeSpan.Zero,
						                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
						                            OnMediaPositionChanged));

		/// <summary>
		/// Coerced into [0, MediaDuration] and coerced again by OnMediaDurationChanged, so a start
		/// set before the duration is known reads as zero until the duration arrives.
		/// </summary>
		public static readonly DependencyProperty StartPositionProperty =
				DependencyProperty.Register("StartPosition", typeof (TimeSpan), typeof (PilotVideoPlayer),
				                            new PropertyMetadata(
						                            TimeSpan.Zero,
						                            OnStartPositionChanged,
						                            CoerceStartPosition));

		/// <summary>
		/// The MaxValue default means no stop limit. Coercion clamps it to MediaDuration while WPF
		/// keeps MaxValue as the base value, so the effective stop follows each new duration.
		/// </summary>
		public static readonly DependencyProperty StopPositionProperty =
				DependencyProperty.Register("StopPosition", typeof (TimeSpan), typeof (PilotVideoPlayer),
				                            new PropertyMetadata(
						                            TimeSpan.MaxValue,
						                            OnStopPositionChanged,
						                            CoerceStopPosition));

		/// <summary>
		/// Pushed to the HTML player's AutoPlay once it is ready, and again on every later change.
		/// </summary>
		public static readonly DependencyProperty StartPlayingAutomaticallyProperty =
				DependencyProperty.Register("StartPlayingAutomatically", typeof (bool), typeof (PilotVideoPlayer),
				                            new FrameworkPropertyMetadata(
						                            true,
						                            OnStartPlayingAutomaticallyChanged));

		/// <summary>
		/// Passed unchanged to the HTML player, with no range check here; the MuteVolume command
		/// sets it to 0.
		/// </summary>
		public static readonly DependencyProperty VolumeProperty =
				DependencyProperty.Register("Volume", typeof (double), typeof (PilotVideoPlayer),
				                            new FrameworkPropertyMetadata(
						                            1.0,
						                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
						                            OnVolumeChanged));

		/// <summary>
		/// Defines LastSafePosition and the "end visited" test in PollVideoPlayer. Example: a 10 s
		/// clip has 9.759 s as its last safe position.
		/// </summary>
		private static readonly TimeSpan OffsetFromEndOfMediaOfLastSafePosition = TimeSpan.FromMilliseconds(241);
		/// <summary>
		/// Position differences at or below this are not sent as seeks (IsChangeBigEnough);
		/// CorrectDisplayedFrameOnPause also uses it as its nudge step.
		/// </summary>
		private const double MinimumEffectiveSeekDistanceInSeconds = 0.016683350016683352;
		/// <summary>
		/// Floor for the stuck-seek timeout, which is max(this, 3 × longest seek seen). A longest
		/// seek of 50 ms gives 250 ms; one of 200 ms gives 600 ms.
		/// </summary>
		private static readonly TimeSpan MinimumAllowedSeekTime = TimeSpan.FromMilliseconds(250);
		/// <summary>
		/// UpdatePollingInterval picks the fast interval while playing or within 100 ms of
		/// stopping, and the slow one otherwise.
		/// </summary>
		private static readonly TimeSpan PollingIntervalWhilePlaying = TimeSpan.FromMilliseconds(18);
		private static readonly TimeSpan PollingIntervalWhilePaused = TimeSpan.FromMilliseconds(250);

		/// <summary>
		/// The NoMedia and Loading states reset all per-media state; polling runs only while the
		/// state is Ready.
		/// </summary>
		private static readonly DependencyPropertyKey MediaStatePropertyKey =
				DependencyProperty.RegisterReadOnly("MediaState", typeof (PilotVideoPlayerMediaState), typeof (PilotVideoPlayer),
				                                    new PropertyMetadata(PilotVideoPlayerMediaState.NoMedia, OnMediaStateChanged));

		/// <summary>
		/// Mirrors the HTML player's PlayingStateChanged event; a change to false stamps
		/// playingLastEndedTime and retunes polling.
		/// </summary>
		private static readonly DependencyPropertyKey IsPlayingPropertyKey =
				DependencyProperty.RegisterReadOnly("IsPlaying", typeof (bool), typeof (PilotVideoPlayer),
				                                    new PropertyMetadata(false, OnIsPlayingChanged));

		/// <summary>
		/// Read from the HTML player unless LimitMediaDuration has overridden it; each change
		/// re-coerces StartPosition and StopPosition.
		/// </summary>
		private static readonly DependencyPropertyKey MediaDurationPropertyKey =
				DependencyProperty.RegisterReadOnly("MediaDuration", typeof (TimeSpan), typeof (PilotVideoPlayer),
				                                    new PropertyMetadata(TimeSpan.Zero, OnMediaDurationChanged));

		private static readonly DependencyPropertyKey IsAudioTrackSelectionSupportedPropertyKey =
				DependencyProperty.RegisterReadOnly("IsAudioTrackSelectionSupported", typeof (bool), typeof (PilotVideoPlayer),
				                                    new PropertyMetadata(false));

		private static readonly DependencyPropertyKey HasAudioPropertyKey =
				DependencyProperty.RegisterReadOnly("HasAudio", typeof (bool), typeof (PilotVideoPlayer),
				                                    new PropertyMetadata(false));

		/// <summary>
		/// Raw buffered ranges shifted by bufferCorrection; only UpdatePublicBufferedRanges sets
		/// it.
		/// </summary>
		private static readonly DependencyPropertyKey BufferedRangesPropertyKey =
				DependencyProperty.RegisterReadOnly("BufferedRanges", typeof (TimelineRanges), typeof (PilotVideoPlayer),
				                                    new PropertyMetadata(TimelineRanges.Empty));

		/// <summary>
		/// Filled on metadata load and cleared on NoMedia/Loading; callers only see
		/// readOnlyAudioTracks.
		/// </summary>
		private readonly ObservableCollection<AudioTrackViewModel> audioTracks;
		private readonly ReadOnlyObservableCollection<AudioTrackViewModel> readOnlyAudioTracks;
		private readonly PilotVideoPlayerHttpProxy proxy;
		private readonly SafeDispatcherTimer pollingTimer;
		private readonly SafeDispatcherTimer seekingTimer;
		private readonly DelegateCommand<AudioTrackViewModel> setEnabledAudioTrackCommand;
		/// <summary>
		/// Null until OnLoaded creates it. isReadyToUse becomes true only from this player's
		/// ReadyToUse event.
		/// </summary>
		private HtmlMediaPlayer htmlMediaPlayer;
		private bool isDisposed;
		private bool isReadyToUse;

		/// <summary>
		/// Set while a polled position is written into MediaPosition, so OnMediaPositionChanged
		/// does not turn that write into a seek.
		/// </summary>
		private bool isMediaPositionBeingChangedInternally;
		private bool isSeeking;
		/// <summary>
		/// Lets HasRecentlyBeenPlaying stay true for 100 ms after playback stops.
		/// </summary>
		private DateTime playingLastEndedTime;
		/// <summary>
		/// Raw value from the previous poll; an identical reading skips the rest of
		/// PollVideoPlayer.
		/// </summary>
		private double lastPolledMediaPosition;
		/// <summary>
		/// Adds up the polling intervals; buffered ranges are queried once the total exceeds 200
		/// ms, and the total then restarts at zero.
		/// </summary>
		private TimeSpan timeSinceLastBufferedRangesQuery;
		/// <summary>
		/// Set by LimitMediaDuration and cleared by SetSource; while set, duration reports from the
		/// HTML player are ignored.
		/// </summary>
		private bool isMediaDurationOverriddenExternally;
		/// <summary>
		/// Set when stopping at StopPosition must write StopPosition back. It lets that nested
		/// MediaPosition change, still flagged as internal, fall through to the seek path once.
		/// </summary>
		private bool isInRecursiveMediaPositionUpdate;

		/// <summary>
		/// The position the HTML player is known to hold: the last requested seek, or the polled
		/// position while playing. A seek target too close to it is not sent.
		/// </summary>
		private TimeSpan lastCertainHtmlMediaPosition;
		/// <summary>
		/// Maps a raw buffered position in seconds to an offset added when publishing ranges; each
		/// metadata load resets it to the single point (0, 0).
		/// </summary>
		private LinearInterpolation bufferCorrection;
		/// <summary>
		/// With pendingSeekTargetPosition and lastRequestedPosition, this tracks which seek's
		/// Seeked event is used to calibrate bufferCorrection, as traced in
		/// OnHtmlMediaPlayerSeeked.
		/// </summary>
		private bool isSeekPending;
		private TimeSpan lastRequestedPosition;
		private TimeSpan pendingSeekTargetPosition;
		/// <summary>
		/// Baseline for spotting which buffered range start is new after a seek.
		/// </summary>
		private TimelineRanges bufferedRangesAtPreviousCorrection;
		/// <summary>
		/// Ranges from the previous QueryBufferedRanges call, so the published ranges are rebuilt
		/// only when the raw ranges change.
		/// </summary>
		private TimelineRanges bufferedRangesAtLastDisplayQuery;
		/// <summary>
		/// A Play or Pause requested during a seek, replayed by the IsSeeking setter when the seek
		/// ends.
		/// </summary>
		private PilotVideoPlayerPlayingState pendingPlayingState;
		/// <summary>
		/// Set once a polled position comes within OffsetFromEndOfMediaOfLastSafePosition of the
		/// end; until then seeks do not arm the stuck-seek timer.
		/// </summary>
		private bool hasEndOfMediaBeenVisited;
		/// <summary>
		/// With maxSeekDuration, this measures seeks so the stuck-seek timeout scales with the
		/// slowest seek seen for the current media.
		/// </summary>
		private DateTime lastSeekStartTime;
		private TimeSpan maxSeekDuration;
		/// <summary>
		/// Non-null exactly while a reload after a stuck seek is in progress.
		/// </summary>
		private CapturedState stateCapturedBeforeReloadingAfterGettingStuck;

		/// <summary>
		/// The HTML player is not created here but in OnLoaded. The polling timer starts with the
		/// slow interval and runs only once MediaState becomes Ready.
		/// </summary>
		public PilotVideoPlayer()
		{
			InitializeComponent();
			bufferCorrection = new LinearInterpolation();

			audioTracks = new ObservableCollection<AudioTrackViewModel>();
			readOnlyAudioTracks = new ReadOnlyObservableCollection<AudioTrackViewModel>(audioTracks);

			proxy = new PilotVideoPlayerHttpProxy();
			pollingTimer = new SafeDispatcherTimer(OnPollingTimerTick);
			pollingTimer.Interval = PollingIntervalWhilePaused;
			seekingTimer = new SafeDispatcherTimer(OnSeekingTimerTick);

			// All four routed media commands share one CanExecute handler and one Executed
			// handler, which branch on the command.
			CommandBindings.Add(new CommandBinding(MediaCommands.Play, ExecuteBuiltInWpfCommand, CanExecuteBuiltInWpfCommand));
			CommandBindings.Add(new CommandBinding(MediaCommands.Pause, ExecuteBuiltInWpfCommand, CanExecuteBuiltInWpfCommand));
			CommandBindings.Add(new CommandBinding(MediaCommands.TogglePlayPause, ExecuteBuiltInWpfCommand, CanExecuteBuiltInWpfCommand));
			CommandBindings.Add(new CommandBinding(MediaCommands.MuteVolume, ExecuteBuiltInWpfCommand, CanExecuteBuiltInWpfCommand));

			setEnabledAudioTrackCommand = new DelegateCommand<AudioTrackViewModel>(SetEnabledAudioTrack, CanExecuteSetEnabledAudioTrack);
		}

		public event EventHandler ReadyToUse;
		public event EventHandler MediaLoaded;
		public event EventHandler<BeforeCommandExecutedEventArgs> BeforeMediaCommandExecuted;
		public event EventHandler<MediaLoadingFailedEventArgs> MediaLoadingFailed;
		public event EventHandler<PilotVideoPlayerInternalErrorEventArgs> InternalError;

		public bool IsReadyToUse
		{
			get { return isReadyToUse; }
		}

		public Uri Source
		{
			get { return (Uri)GetValue(SourceProperty); }
			set
			{
				ThrowIfDisposed();
				SetValue(SourceProperty, value);
			}
		}

		public TimeSpan MediaPosition
		{
			get { return (TimeSpan)GetValue(MediaPositionProperty); }
			set
			{
				ThrowIfDisposed();
				SetValue(MediaPositionProperty, value);
			}
		}

		public TimeSpan StartPosition
		{
			get { return (TimeSpan)GetValue(StartPositionProperty); }
			set
			{
				ThrowIfDisposed();
				SetValue(StartPositionProperty, value);
			}
		}

		public TimeSpan StopPosition
		{
			get { return (TimeSpan)GetValue(StopPositionProperty); }
			set
			{
				ThrowIfDisposed();
				SetValue(StopPositionProperty, value);
			}
		}

		public bool StartPlayingAutomatically
		{
			get { return (bool)GetValue(StartPlayingAutomaticallyProperty); }
			set
			{
				ThrowIfDisposed();
				SetValue(StartPlayingAutomaticallyProperty, value);
			}
		}

		public double Volume
		{
			get { return (double)GetValue(VolumeProperty); }
			set
			{
				ThrowIfDisposed();
				SetValue(VolumeProperty, value);
			}
		}

		public PilotVideoPlayerMediaState MediaState
		{
			get { return (PilotVideoPlayerMediaState)GetValue(MediaStatePropertyKey.DependencyProperty); }
			private set { SetValue(MediaStatePropertyKey, value); }
		}

		public bool IsPlaying
		{
			get { return (bool)GetValue(IsPlayingPropertyKey.DependencyProperty); }
			private set { SetValue(IsPlayingPropertyKey, value); }
		}

		public TimeSpan MediaDuration
		{
			get { return (TimeSpan)GetValue(MediaDurationPropertyKey.DependencyProperty); }
			private set { SetValue(MediaDurationPropertyKey, value); }
		}

		public bool IsAudioTrackSelectionSupported
		{
			get { return (bool)GetValue(IsAudioTrackSelectionSupportedPropertyKey.DependencyProperty); }
			private set { SetValue(IsAudioTrackSelectionSupportedPropertyKey, value); }
		}

		public bool HasAudio
		{
			get { return (bool)GetValue(HasAudioPropertyKey.DependencyProperty); }
			private set { SetValue(HasAudioPropertyKey, value); }
		}

		public TimelineRanges BufferedRanges
		{
			get { return (TimelineRanges)GetValue(BufferedRangesPropertyKey.DependencyProperty); }
			private set { SetValue(BufferedRangesPropertyKey, value); }
		}

		public ReadOnlyObservableCollection<AudioTrackViewModel> AudioTracks
		{
			get { return readOnlyAudioTracks; }
		}

		public ICommand SetEnabledAudioTrackCommand
		{
			get { return setEnabledAudioTrackCommand; }
		}

		/// <summary>
		/// The setter acts only on a real transition. Starting a seek stamps the start time and may
		/// arm the stuck-seek timer. Ending one records the longest duration, stops the timer,
		/// replays any pending Play or Pause, and clears the request.
		/// </summary>
		private bool IsSeeking
		{
			get { return isSeeking; }
			set
			{
				if (isSeeking == value)
				{
					return;
				}

				isSeeking = value;

				if (isSeeking)
				{
					lastSeekStartTime = DateTime.Now;
					UpdateSeekingTimerOnSeekStart();
				}
				else
				{
					// Example: a seek that ends 120 ms after it started, with a previous maximum
					// of 80 ms, raises the maximum to 120 ms, so the next timeout is 360 ms.
					TimeSpan lastSeekDuration = DateTime.Now - lastSeekStartTime;
					if (lastSeekDuration > maxSeekDuration)
					{
						maxSeekDuration = lastSeekDuration;
					}

					seekingTimer.Stop();

					// Play and Pause throw when their preconditions fail, so the replay checks
					// CanExecutePlay or CanExecutePause first and silently drops the request
					// otherwise.
					if (pendingPlayingState == PilotVideoPlayerPlayingState.Playing && CanExecutePlay())
					{
						Play();
					}
					else if (pendingPlayingState == PilotVideoPlayerPlayingState.Paused && CanExecutePause())
					{
						Pause();
					}

					pendingPlayingState = PilotVideoPlayerPlayingState.None;
				}
			}
		}

		/// <summary>
		/// The 100 ms tail keeps fast polling and range clamping active for the polls just after a
		/// pause, so the final position is still written back.
		/// </summary>
		private bool HasRecentlyBeenPlaying
		{
			get
			{
				return IsPlaying || DateTime.Now - playingLastEndedTime < TimeSpan.FromMilliseconds(100);
			}
		}

		private bool IsReloadInProgress
		{
			get { return stateCapturedBeforeReloadingAfterGettingStuck != null; }
		}

		/// <summary>
		/// Duration minus the end offset, floored at zero. A 10 s clip gives 9.759 s; a 0.2 s clip
		/// gives 0.
		/// </summary>
		private TimeSpan LastSafePosition
		{
			get
			{
				TimeSpan value = MediaDuration - OffsetFromEndOfMediaOfLastSafePosition;

				if (value < TimeSpan.Zero)
				{
					return TimeSpan.Zero;
				}
				else
				{
					return value;
				}
			}
		}

		public void Dispose()
		{
			// Later calls return at once.
			if (isDisposed)
			{
				return;
			}

			seekingTimer.Dispose();
			pollingTimer.Dispose();
			proxy.Dispose();
			if (htmlMediaPlayer != null)
			{
				htmlMediaPlayer.Dispose();
			}
			windowsFormsHost.Dispose();

			isDisposed = true;
		}

		/// <summary>
		/// Goes through OnSourceChanged and SetSource, which set the HTML source to an empty
		/// string.
		/// </summary>
		public void CloseMedia()
		{
			ThrowIfDisposed();
			Source = null;
		}

		/// <summary>
		/// Throws unless the player is ready, not disposed and MediaState is Ready. A position
		/// before StartPosition, or at or past StopPosition or LastSafePosition, is first moved to
		/// StartPosition. Those assignments can start a seek, in which case the play request waits
		/// in pendingPlayingState.
		/// </summary>
		public void Play()
		{
			ExecuteCommandPrefix(CanExecutePlay);

			if (!IsGreaterOrRoughlyEqual(MediaPosition, StartPosition))
			{
				MediaPosition = StartPosition;
			}

			// Example: duration 10 s with stop unset (coerced to 10 s) and position 9.8 s; 9.8 ≥
			// 9.759, so playback restarts from StartPosition.
			if (IsGreaterOrRoughlyEqual(MediaPosition, StopPosition) || IsGreaterOrRoughlyEqual(MediaPosition, LastSafePosition))
			{
				MediaPosition = StartPosition;
			}

			if (IsSeeking)
			{
				pendingPlayingState = PilotVideoPlayerPlayingState.Playing;
			}
			else
			{
				pendingPlayingState = PilotVideoPlayerPlayingState.None;
				htmlMediaPlayer.Play();
			}
		}

		/// <summary>
		/// Has the same preconditions as Play but does not check IsPlaying. It drops any deferred
		/// request, then nudges the displayed frame.
		/// </summary>
		public void Pause()
		{
			ExecuteCommandPrefix(CanExecutePause);

			pendingPlayingState = PilotVideoPlayerPlayingState.None;
			htmlMediaPlayer.Pause();
			CorrectDisplayedFrameOnPause();
		}

		public void TogglePlayPause()
		{
			if (IsPlaying)
			{
				Pause();
			}
			else
			{
				Play();
			}
		}

		/// <summary>
		/// Throws if track selection is unsupported or the target is not in AudioTracks. Every
		/// track's IsEnabled is assigned, true only for the target, and PilotAudioTrackViewModel
		/// forwards the assignments to the HTML player.
		/// </summary>
		public void SetEnabledAudioTrack(AudioTrackViewModel targetTrack)
		{
			ExecuteCommandPrefix(CanExecuteSetEnabledAudioTrack, targetTrack);
			foreach (AudioTrackViewModel track in AudioTracks)
			{
				track.IsEnabled = (track == targetTrack);
			}
		}

		public void ClearStartPosition()
		{
			StartPosition = TimeSpan.Zero;
		}

		public void ClearStopPosition()
		{
			StopPosition = TimeSpan.MaxValue;
		}

		/// <summary>
		/// Throws when no media is open, or when the limit exceeds a known HTML duration; an
		/// unknown duration (NaN, read as zero) accepts any limit. The override lasts until the
		/// next SetSource, and setting MediaDuration re-coerces start and stop.
		/// </summary>
		public void LimitMediaDuration(TimeSpan limitedDuration)
		{
			ThrowIfDisposed();
			if (MediaState == PilotVideoPlayerMediaState.NoMedia)
			{
				throw new InvalidOperationException("No media is currently open.");
			}

			TimeSpan actualMediaDuration = GetMediaDurationFromHtml();
			if (actualMediaDuration != TimeSpan.Zero && actualMediaDuration < limitedDuration)
			{
				throw new InvalidOperationException(
						"When overriding the media duration externally, the new duration must be shorter than what is reported by the media.");
			}

			isMediaDurationOverriddenExternally = true;
			MediaDuration = limitedDuration;
		}

		/// <summary>
		/// Factory that subclasses can override to supply another HtmlMediaPlayer.
		/// </summary>
		protected virtual HtmlMediaPlayer CreateHtmlMediaPlayer(System.Windows.Forms.WebBrowser browser)
		{
			return new HtmlMediaPlayer(browser);
		}

		/// <summary>
		/// Every HTML player event is subscribed before the player is stored; a null player throws
		/// ArgumentNullException.
		/// </summary>
		protected virtual void ConfigureAndSaveHtmlMediaPlayer(HtmlMediaPlayer htmlMediaPlayer)
		{
			if (htmlMediaPlayer == null)
			{
				throw new ArgumentNullException("htmlMediaPlayer");
			}

			htmlMediaPlayer.ReadyToUse += OnHtmlMediaPlayerReadyToUse;
			htmlMediaPlayer.ScriptError += OnHtmlMediaPlayerScriptError;
			htmlMediaPlayer.Click += OnHtmlMediaPlayerClick;
			htmlMediaPlayer.ContextMenuRequested += OnHtmlMediaPlayerContextMenuRequested;
			htmlMediaPlayer.LoadingStarted += OnHtmlMediaPlayerLoadingStarted;
			htmlMediaPlayer.LoadingFailed += OnHtmlMediaPlayerLoadingFailed;
			htmlMediaPlayer.MetadataLoaded += OnHtmlMediaPlayerMetadataLoaded;
			htmlMediaPlayer.Emptied += OnHtmlMediaPlayerEmptied;
			htmlMediaPlayer.DurationChanged += OnHtmlMediaPlayerDurationChanged;
			htmlMediaPlayer.PlayingStateChanged += OnHtmlMediaPlayerPlayingStateChanged;
			htmlMediaPlayer.Seeking += OnHtmlMediaPlayerSeeking;
			htmlMediaPlayer.Seeked += OnHtmlMediaPlayerSeeked;

			this.htmlMediaPlayer = htmlMediaPlayer;
		}

		/// <summary>
		/// Pushes values whose change handlers returned early before readiness: autoplay, volume,
		/// size and source.
		/// </summary>
		protected virtual void OnHtmlMediaPlayerReadyToUse(object sender, EventArgs e)
		{
			isReadyToUse = true;
			htmlMediaPlayer.AutoPlay = StartPlayingAutomatically;
			htmlMediaPlayer.Volume = Volume;
			UpdateVideoSize();
			SetSource(Source);

			if (ReadyToUse != null)
			{
				ReadyToUse(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Builds a message with the script row and column; with no subscribers the error is
		/// dropped.
		/// </summary>
		protected virtual void OnHtmlMediaPlayerScriptError(object sender, HtmlMediaPlayerScriptErrorEventArgs e)
		{
			if (InternalError != null)
			{
				var eventArgs = new PilotVideoPlayerInternalErrorEventArgs(
					"PilotVideoPlayer script error: '" + e.ErrorMessage + "' at line " + e.ScriptSourceRow +
					", column " + e.ScriptSourceColumn + ".", e.ScriptSourceRow, e.ScriptSourceColumn);
				InternalError(this, eventArgs);
			}
		}

		/// <summary>
		/// Routes the click through the TogglePlayPause command, so its CanExecute and
		/// BeforeMediaCommandExecuted both apply.
		/// </summary>
		protected virtual void OnHtmlMediaPlayerClick(object sender, EventArgs e)
		{
			if (MediaCommands.TogglePlayPause.CanExecute(null, this))
			{
				MediaCommands.TogglePlayPause.Execute(null, this);
			}
		}

		protected virtual void OnHtmlMediaPlayerContextMenuRequested(object sender, EventArgs e)
		{
			if (ContextMenu != null)
			{
				ContextMenu.PlacementTarget = this;
				ContextMenu.IsOpen = true;
			}
		}

		protected virtual void OnHtmlMediaPlayerLoadingStarted(object sender, EventArgs e)
		{
			MediaState = PilotVideoPlayerMediaState.Loading;
		}

		/// <summary>
		/// A failed load during a reload restores the captured autoplay setting and ends the reload
		/// before MediaLoadingFailed is raised.
		/// </summary>
		protected virtual void OnHtmlMediaPlayerLoadingFailed(object sender, EventArgs e)
		{
			MediaState = PilotVideoPlayerMediaState.Failed;
			if (IsReloadInProgress)
			{
				AbortReload();
			}
			if (MediaLoadingFailed != null)
			{
				MediaLoadingFailed(this, new MediaLoadingFailedEventArgs());
			}
		}

		/// <summary>
		/// Order matters. The duration is read before MediaPosition is set to StartPosition, so
		/// coercion uses the new duration. Buffer calibration resets before Ready enables polling.
		/// Only then does either the reload finish or MediaLoaded fire. Tracks are listed only when
		/// selection is supported; otherwise HasAudio stays false.
		/// </summary>
		protected virtual void OnHtmlMediaPlayerMetadataLoaded(object sender, EventArgs e)
		{
			IsAudioTrackSelectionSupported = htmlMediaPlayer.IsAudioTrackSelectionSupported;
			if (IsAudioTrackSelectionSupported)
			{
				Collection<HtmlMediaPlayerAudioTrack> detectedTracks = htmlMediaPlayer.GetAudioTracks();
				HasAudio = detectedTracks.Count > 0;
				foreach (HtmlMediaPlayerAudioTrack detectedTrack in detectedTracks)
				{
					AudioTrackViewModel newTrack = new PilotAudioTrackViewModel(this,
					                                                            detectedTrack.Id, detectedTrack.Label,
					                                                            detectedTrack.Language, detectedTrack.IsEnabled);
					audioTracks.Add(newTrack);
				}
			}

			UpdateMediaDurationFromHtml();
			MediaPosition = StartPosition;

			bufferedRangesAtLastDisplayQuery = TimelineRanges.Empty;
			isSeekPending = false;
			bufferedRangesAtPreviousCorrection = TimelineRanges.Empty;
			bufferCorrection.Clear();
			bufferCorrection.AddDataPoint(0, 0);

			MediaState = PilotVideoPlayerMediaState.Ready;

			if (IsReloadInProgress)
			{
				FinishReload();
			}
			else
			{
				OnMediaLoaded();
			}
		}

		/// <summary>
		/// For an about:blank source, the emptied event counts as the load finishing.
		/// </summary>
		protected virtual void OnHtmlMediaPlayerEmptied(object sender, EventArgs e)
		{
			MediaState = PilotVideoPlayerMediaState.NoMedia;
			if (IsAboutBlank(Source))
			{
				OnMediaLoaded();
			}
		}

		protected virtual void OnHtmlMediaPlayerDurationChanged(object sender, EventArgs e)
		{
			UpdateMediaDurationFromHtml();
		}

		protected virtual void OnHtmlMediaPlayerPlayingStateChanged(object sender, HtmlMediaPlayerPlayingStateChangedEventArgs e)
		{
			IsPlaying = e.IsPlaying;
		}

		protected virtual void OnHtmlMediaPlayerSeeking(object sender, EventArgs e)
		{
			IsSeeking = true;
		}

		/// <summary>
		/// Example: seek to 5 s, then request 7 s while it runs. The first Seeked calibrates with 5
		/// s and finds 7 ≠ 5, so it stays pending and retargets to 7 s. The next Seeked calibrates
		/// with 7 s and clears the pending flag.
		/// </summary>
		protected virtual void OnHtmlMediaPlayerSeeked(object sender, EventArgs e)
		{
			if (isSeekPending)
			{
				AdjustBufferCorrection(pendingSeekTargetPosition);
			}

			isSeekPending = lastRequestedPosition != pendingSeekTargetPosition;
			if (isSeekPending)
			{
				pendingSeekTargetPosition = lastRequestedPosition;
			}

			IsSeeking = false;
		}

		/// <summary>
		/// An outside change of Source ends any reload in progress. The reload itself calls
		/// SetSource directly, so it does not pass through here.
		/// </summary>
		protected virtual void OnSourceChanged(DependencyPropertyChangedEventArgs e)
		{
			ThrowIfDisposed();

			if (IsReloadInProgress)
			{
				AbortReload();
			}

			if (!IsReadyToUse)
			{
				return;
			}

			SetSource(Source);
		}

		/// <summary>
		/// Internal writes (polling) do not seek, except to enforce StopPosition while playing.
		/// Outside writes are ignored while the HTML player has no data. Otherwise the target is
		/// clamped to LastSafePosition and sent only if it differs from
		/// lastCertainHtmlMediaPosition by more than the minimum distance.
		/// </summary>
		protected virtual void OnMediaPositionChanged(DependencyPropertyChangedEventArgs e)
		{
			ThrowIfDisposed();

			if (!IsReadyToUse)
			{
				return;
			}

			if (isMediaPositionBeingChangedInternally && !isInRecursiveMediaPositionUpdate)
			{
				// Example: stop at 8 s and a polled 7.9995 s, which counts as reached. After
				// pausing, the write of 8 s differs from 7.9995 s, so the flag lets that nested
				// change seek to 8 s; if the values are equal, WPF raises no change and the flag
				// stays false.
				if (IsGreaterOrRoughlyEqual(MediaPosition, StopPosition) && IsPlaying)
				{
					Pause();
					isInRecursiveMediaPositionUpdate = (MediaPosition != StopPosition);
					MediaPosition = StopPosition;
					return;
				}

				// No media operations to perform
				return;
			}

			isInRecursiveMediaPositionUpdate = false;

			if (htmlMediaPlayer.MediaReadyState == HtmlMediaPlayerReadyState.HaveNothing)
			{
				// The media is not loaded yet, and it will be initialized as part of loading.
				return;
			}

			TimeSpan constrainedTargetPosition = CoerceSeekTargetPositionToOutsideOfDangerZone(MediaPosition);
			if (IsChangeBigEnough(lastCertainHtmlMediaPosition.TotalSeconds, constrainedTargetPosition.TotalSeconds))
			{
				IsSeeking = true;

				if (IsGreaterOrRoughlyEqual((TimeSpan)e.OldValue, MediaDuration))
				{
					// Work around this strange video element behavior:
					// When the playback had reached the end the previous time, seeking to a different position in a paused video
					// will flicker and display stale rendered content from the end of the media, then jump to the seek position.
					// Working around this (simpler than by resetting the video element) requires first seeking to another
					// position in the video, then performing the intended seek.
					//
					// In addition, this workaround adds a Z-index to the video element. Without that setting, a few changes in the position when a
					// pause is immediately followed by a seek will still display the stale frame with a jump afterwards.	
					SetHtmlMediaPlayerMediaPosition(GetInitialSafeSeekPosition(constrainedTargetPosition));
				}

				SetHtmlMediaPlayerMediaPosition(constrainedTargetPosition);
			}
		}

		/// <summary>
		/// Coercion starts from the stored base values, so a start or stop set earlier reappears
		/// once the duration can hold it.
		/// </summary>
		protected virtual void OnMediaDurationChanged(DependencyPropertyChangedEventArgs e)
		{
			ThrowIfDisposed();

			this.CoerceValue(StartPositionProperty);
			this.CoerceValue(StopPositionProperty);
		}

		protected virtual void OnStartPositionChanged(DependencyPropertyChangedEventArgs e)
		{
			if (!IsReadyToUse)
			{
				return;
			}

			// Moves the position forward to StartPosition only when media is Ready, paused and
			// behind the start.
			if (MediaState == PilotVideoPlayerMediaState.Ready && !IsPlaying && !IsGreaterOrRoughlyEqual(MediaPosition, StartPosition))
			{
				MediaPosition = StartPosition;
			}
		}

		protected virtual void OnStopPositionChanged(DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// pendingPlayingState is cleared first so that the IsSeeking = false below replays
		/// nothing. maxSeekDuration is reset after that assignment, because ending a seek can raise
		/// it.
		/// </summary>
		protected virtual void OnMediaStateChanged(DependencyPropertyChangedEventArgs e)
		{
			pendingPlayingState = PilotVideoPlayerPlayingState.None;

			var mediaState = (PilotVideoPlayerMediaState)e.NewValue;

			if (mediaState == PilotVideoPlayerMediaState.NoMedia || mediaState == PilotVideoPlayerMediaState.Loading)
			{
				ClearStartPosition();
				ClearStopPosition();
				SetMediaPositionPropertyWithoutUpdatingThePlayer(TimeSpan.Zero);
				lastCertainHtmlMediaPosition = TimeSpan.Zero;
				IsSeeking = false;
				hasEndOfMediaBeenVisited = false;
				lastSeekStartTime = DateTime.MaxValue;
				maxSeekDuration = TimeSpan.Zero;
				IsPlaying = false;
				MediaDuration = TimeSpan.Zero;
				HasAudio = false;
				audioTracks.Clear();
				BufferedRanges = TimelineRanges.Empty;
			}

			if (mediaState == PilotVideoPlayerMediaState.Loading)
			{
				// Volume is re-sent whenever a new load starts.
				UpdateVideoVolume();
			}

			pollingTimer.IsEnabled = (mediaState == PilotVideoPlayerMediaState.Ready);
			// Asks WPF to re-query CanExecute, because the media commands depend on MediaState.
			CommandManager.InvalidateRequerySuggested();
		}

		protected virtual void OnIsPlayingChanged(DependencyPropertyChangedEventArgs e)
		{
			if (!IsPlaying)
			{
				playingLastEndedTime = DateTime.Now;
			}

			UpdatePollingInterval();
		}

		protected virtual void OnStartPlayingAutomaticallyChanged(DependencyPropertyChangedEventArgs e)
		{
			ThrowIfDisposed();

			if (!IsReadyToUse)
			{
				return;
			}

			htmlMediaPlayer.AutoPlay = StartPlayingAutomatically;
		}

		protected virtual void OnVolumeChanged(DependencyPropertyChangedEventArgs e)
		{
			UpdateVideoVolume();
		}

		/// <summary>
		/// Sets the position away by the minimum seek distance and straight back, which can issue
		/// two seeks. It steps forward when the paused position is below four steps so the detour
		/// stays non-negative, and backward otherwise. It is skipped during internal updates such
		/// as the pause at StopPosition.
		/// </summary>
		protected virtual void CorrectDisplayedFrameOnPause()
		{
			if (isMediaPositionBeingChangedInternally)
			{
				return;
			}

			TimeSpan paused = MediaPosition;
			if (paused.TotalSeconds < 4 * MinimumEffectiveSeekDistanceInSeconds)
			{
				MediaPosition = paused + TimeSpan.FromSeconds(MinimumEffectiveSeekDistanceInSeconds);
			}
			else
			{
				MediaPosition = paused - TimeSpan.FromSeconds(MinimumEffectiveSeekDistanceInSeconds);
			}
			MediaPosition = paused;
		}

		protected virtual TimeSpan CoerceStopPosition(TimeSpan raw)
		{
			return CoercePositionWithinMedia(raw);
		}

		/// <summary>
		/// The desired size is the whole available size; an infinite constraint is reported as
		/// double.MaxValue.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			base.MeasureOverride(constraint);
			return new Size(Math.Min(constraint.Width, double.MaxValue), Math.Min(constraint.Height, double.MaxValue));
		}

		protected void ThrowIfDisposed()
		{
			if (isDisposed)
			{
				throw new ObjectDisposedException("PilotVideoPlayer");
			}
		}

		/// <summary>
		/// These static callbacks only forward to the virtual instance handlers, so subclasses
		/// override those.
		/// </summary>
		private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PilotVideoPlayer)d).OnSourceChanged(e);
		}

		private static void OnMediaPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PilotVideoPlayer)d).OnMediaPositionChanged(e);
		}

		private static void OnMediaDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PilotVideoPlayer)d).OnMediaDurationChanged(e);
		}

		private static void OnStartPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PilotVideoPlayer)d).OnStartPositionChanged(e);
		}

		private static void OnStopPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PilotVideoPlayer)d).OnStopPositionChanged(e);
		}

		private static void OnMediaStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PilotVideoPlayer)d).OnMediaStateChanged(e);
		}

		private static void OnIsPlayingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PilotVideoPlayer)d).OnIsPlayingChanged(e);
		}

		private static void OnStartPlayingAutomaticallyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PilotVideoPlayer)d).OnStartPlayingAutomaticallyChanged(e);
		}

		private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PilotVideoPlayer)d).OnVolumeChanged(e);
		}

		private static object CoerceStartPosition(DependencyObject d, object baseValue)
		{
			return ((PilotVideoPlayer)d).CoerceStartPosition((TimeSpan)baseValue);
		}

		private static object CoerceStopPosition(DependencyObject d, object baseValue)
		{
			return ((PilotVideoPlayer)d).CoerceStopPosition((TimeSpan)baseValue);
		}

		/// <summary>
		/// Strictly greater: a difference exactly equal to the minimum distance is not big enough.
		/// </summary>
		private static bool IsChangeBigEnough(double oldPosition, double newPosition)
		{
			return Math.Abs(oldPosition - newPosition) > MinimumEffectiveSeekDistanceInSeconds;
		}

		private static bool IsGreaterOrRoughlyEqual(TimeSpan left, TimeSpan right)
		{
			return IsGreaterOrRoughlyEqual(left.TotalSeconds, right.TotalSeconds);
		}

		/// <summary>
		/// Allows 1 ms of tolerance: 4.9995 s counts as at least 5 s, 4.998 s does not.
		/// </summary>
		private static bool IsGreaterOrRoughlyEqual(double secondsLeft, double secondsRight)
		{
			return secondsLeft >= secondsRight - 0.001;
		}

		/// <summary>
		/// Compares the original string exactly, so other spellings of about:blank go through the
		/// proxy path.
		/// </summary>
		private static bool IsAboutBlank(Uri sourceUrl)
		{
			return sourceUrl != null && sourceUrl.OriginalString == "about:blank";
		}

		private TimeSpan CoerceStartPosition(TimeSpan raw)
		{
			return CoercePositionWithinMedia(raw);
		}

		/// <summary>
		/// Clamps to [0, MediaDuration]; while the duration is zero, every position coerces to
		/// zero.
		/// </summary>
		private TimeSpan CoercePositionWithinMedia(TimeSpan raw)
		{
			TimeSpan coerced = raw;

			if (coerced < TimeSpan.Zero)
			{
				coerced = TimeSpan.Zero;
			}

			if (coerced > MediaDuration)
			{
				coerced = MediaDuration;
			}

			return coerced;
		}

		private void OnMediaLoaded()
		{
			if (MediaLoaded != null)
			{
				MediaLoaded(this, EventArgs.Empty);
			}
		}

		private void UpdateVideoVolume()
		{
			ThrowIfDisposed();

			// Before readiness the value is applied later by OnHtmlMediaPlayerReadyToUse.
			if (IsReadyToUse)
			{
				htmlMediaPlayer.Volume = Volume;
			}
		}

		private void UpdatePollingInterval()
		{
			pollingTimer.Interval = HasRecentlyBeenPlaying ? PollingIntervalWhilePlaying : PollingIntervalWhilePaused;
		}

		/// <summary>
		/// Workaround for a video position feature in Chrome, which freezes the display at the last visible video frame when seeking to the
		/// end of the media. As a workaround, seeking will use the intermediary position provided by this method before seeking to the next
		/// position when the target position is at the end of the media.
		/// </summary>
		private TimeSpan GetInitialSafeSeekPosition(TimeSpan targetPosition)
		{
			// Uses the midpoint unless the target is within the minimum distance of it, then a
			// third of the duration. Example: duration 10 s and target 5 s gives 3.333 s.
			TimeSpan safeSeekPosition = TimeSpan.FromSeconds(MediaDuration.TotalSeconds / 2);
			if (!IsChangeBigEnough(safeSeekPosition.TotalSeconds, targetPosition.TotalSeconds))
			{
				safeSeekPosition = TimeSpan.FromSeconds(MediaDuration.TotalSeconds / 3);
			}

			return safeSeekPosition;
		}

		/// <summary>
		/// Exit strategy for the proposed workaround for the Chrome endless seeking issue.
		/// This workaround allows the user to move past the end of the media without first having to move away from the end,
		/// by setting the position to the last safe position instead. The justification for this approach is that encoders and compositors
		/// usually do not operate across clip boundaries, so moving to the magic offset behind the last frame will have the same result anyway.
		/// </summary>
		private TimeSpan CoerceSeekTargetPositionToOutsideOfDangerZone(TimeSpan position)
		{
			// Targets past LastSafePosition are clamped to it, so requests beyond the end land 241
			// ms before it.
			if (position > LastSafePosition)
			{
				return LastSafePosition;
			}

			return position;
		}

		/// <summary>
		/// The first request opens a pending seek and fixes its target; later requests during that
		/// seek only update lastRequestedPosition. The target becomes the known HTML position at
		/// once, without waiting for Seeked.
		/// </summary>
		private void SetHtmlMediaPlayerMediaPosition(TimeSpan position)
		{
			lastRequestedPosition = position;
			if (!isSeekPending)
			{
				isSeekPending = true;
				pendingSeekTargetPosition = position;
			}

			htmlMediaPlayer.MediaPosition = position.TotalSeconds;
			lastCertainHtmlMediaPosition = position;
		}

		// The WebBrowser reports a smaller buffer than what the browser actually has available to render. This workaround
		// adjusts the displayed buffer to compensate by using the last known rendered frame.
		private void AdjustBufferCorrection(TimeSpan justSeekedTo)
		{
			// Compares buffered range starts before and after the seek. If exactly one start is
			// new and it is not zero, the gap between the seek target and that start becomes a
			// correction point, accepted only within a tenth of the duration. Example: a 60 s
			// clip, a seek to 30 s and a new range at 29.5 s add +0.5 s at 29.5 s (limit 6 s).
			TimelineRanges oldRanges = bufferedRangesAtPreviousCorrection;
			TimelineRanges newRanges = htmlMediaPlayer.GetBufferedRanges();
			bufferedRangesAtPreviousCorrection = newRanges;

			IEnumerable<TimeSpan> newRangeStarts = newRanges.Select((newRange) => newRange.Start);
			IEnumerable<TimeSpan> oldRangeStarts = oldRanges.Select((oldRange) => oldRange.Start);
			IEnumerable<TimeSpan> newRangeStartsDifferingFromOld = newRangeStarts.Except(oldRangeStarts);

			double maximumCorrectionInSeconds = MediaDuration.TotalSeconds / 10;
			if (newRangeStartsDifferingFromOld.Count() == 1)
			{
				TimeSpan alteredRangeStart = newRangeStartsDifferingFromOld.Single();
				if (alteredRangeStart != TimeSpan.Zero)
				{
					double correctionInSeconds = (justSeekedTo - alteredRangeStart).TotalSeconds;
					if (Math.Abs(correctionInSeconds) <= maximumCorrectionInSeconds)
					{
						bufferCorrection.AddDataPoint(alteredRangeStart.TotalSeconds, correctionInSeconds);
						UpdatePublicBufferedRanges(newRanges);
					}
				}
			}
		}

		private void PollVideoPlayer()
		{
			// The elapsed interval is added before the interval may change for the next tick.
			timeSinceLastBufferedRangesQuery += pollingTimer.Interval;
			UpdatePollingInterval();

			double polledPosition = htmlMediaPlayer.MediaPosition;
			if (IsPlaying)
			{
				// Only while playing does a polled value count as the known HTML position; while
				// paused, requested seeks define it.
				lastCertainHtmlMediaPosition = TimeSpan.FromSeconds(polledPosition);
			}

			// Example: duration 10 s and polled 9.8 s leave 0.2 s < 0.241 s, so the end counts as
			// visited.
			if (MediaDuration.TotalSeconds - polledPosition < OffsetFromEndOfMediaOfLastSafePosition.TotalSeconds)
			{
				hasEndOfMediaBeenVisited = true;
			}

			// Position writes and buffered queries are skipped while seeking, though the end check
			// above still runs.
			if (IsSeeking)
			{
				return;
			}

			if (timeSinceLastBufferedRangesQuery > TimeSpan.FromMilliseconds(200))
			{
				timeSinceLastBufferedRangesQuery = TimeSpan.Zero;
				QueryBufferedRanges();
			}

			if (!IsPlaying && IsGreaterOrRoughlyEqual(MediaPosition, LastSafePosition))
			{
				// Chrome cannot seek at the end of the clip, so it is safe to not poll when playback is at the end.
				// After setting the MediaPosition to a little before the last safe position, and then dragging past the end of the media, Chrome
				// will cause LastSafePosition to be set to a little less. When releasing, causing the MediaPosition to be set to a really high
				// number, this ensures that it is polled to a lower value.
				return;
			}

			if (polledPosition == lastPolledMediaPosition)
			{
				// This position is already known, so there is nothing to set.
				return;
			}

			lastPolledMediaPosition = polledPosition;

			// While playing or just stopped, the position is clamped into the start/stop range and
			// is written even for tiny changes. When paused, only changes beyond the minimum
			// distance are written.
			if (HasRecentlyBeenPlaying)
			{
				polledPosition = CoercePolledMediaPositionIntoValidRange(polledPosition);
			}

			if (!HasRecentlyBeenPlaying && !IsChangeBigEnough(MediaPosition.TotalSeconds, polledPosition))
			{
				return;
			}

			// Writes without seeking; OnMediaPositionChanged still pauses at StopPosition if it is
			// reached while playing.
			SetMediaPositionPropertyWithoutUpdatingThePlayer(TimeSpan.FromSeconds(polledPosition));
		}

		private double CoercePolledMediaPositionIntoValidRange(double polledPosition)
		{
			// Clamps to [max(0, StartPosition), min(MediaDuration, StopPosition)]. Example: start
			// 2 s, stop 8 s and polled 8.3 s give 8 s.
			return Math.Min(Math.Min(Math.Max(Math.Max(polledPosition, 0), StartPosition.TotalSeconds), MediaDuration.TotalSeconds), StopPosition.TotalSeconds);
		}

		private void SetMediaPositionPropertyWithoutUpdatingThePlayer(TimeSpan value)
		{
			// The finally resets the flag even if a change handler throws, so later outside writes
			// still seek.
			try
			{
				isMediaPositionBeingChangedInternally = true;
				MediaPosition = value;
			}
			finally
			{
				isMediaPositionBeingChangedInternally = false;
			}
		}

		private void QueryBufferedRanges()
		{
			// The new raw ranges become the baseline even when unchanged, and publishing happens
			// only on a change.
			TimelineRanges ranges = htmlMediaPlayer.GetBufferedRanges();
			TimelineRanges rangesLastQueried = bufferedRangesAtLastDisplayQuery;
			bufferedRangesAtLastDisplayQuery = ranges;

			if (!IsBufferChanged(rangesLastQueried, ranges))
			{
				return;
			}

			UpdatePublicBufferedRanges(ranges);
		}

		/// <summary>
		/// Each endpoint is shifted by the interpolated correction at that point. Ranges that fall
		/// outside [0, MediaDuration] or collapse are dropped. Example: a start at 29.5 s with a
		/// 0.5 s correction there is published as 30 s.
		/// </summary>
		private void UpdatePublicBufferedRanges(TimelineRanges queried)
		{
			List<TimeRange> relocated = new List<TimeRange>();
			foreach (TimeRange range in queried)
			{
				TimeSpan newStart = range.Start + TimeSpan.FromSeconds(bufferCorrection.GetValueAt(range.Start.TotalSeconds));
				TimeSpan newEnd = range.End + TimeSpan.FromSeconds(bufferCorrection.GetValueAt(range.End.TotalSeconds));

				if (newStart < TimeSpan.Zero) continue;
				if (newStart > MediaDuration) continue;
				if (newEnd < TimeSpan.Zero) continue;
				if (newEnd > MediaDuration) continue;
				if (newEnd <= newStart) continue;

				relocated.Add(new TimeRange(newStart, newEnd));
			}

			BufferedRanges = new TimelineRanges(relocated);
		}

		/// <summary>
		/// Counts first, then each pair after both lists are sorted by start; any unequal pair
		/// counts as a change.
		/// </summary>
		private bool IsBufferChanged(TimelineRanges oldRanges, TimelineRanges newRanges)
		{
			if (oldRanges.Count != newRanges.Count)
			{
				return true;
			}

			IOrderedEnumerable<TimeRange> oldOrdered = oldRanges.OrderBy(range => range.Start);
			IOrderedEnumerable<TimeRange> newOrdered = newRanges.OrderBy(range => range.Start);
			return oldOrdered.Zip(newOrdered, (oldRange, newRange) => oldRange == newRange).Any((equal) => !equal);
		}

		private void UpdateSeekingTimerOnSeekStart()
		{
			if (!hasEndOfMediaBeenVisited)
			{
				// Workaround for messed up frame picking when encountering the end of the video for the first time.
				// Do nothing now, we will forcibly reload the player after an appropriate delay.
				return;
			}

			// Example: with no seek measured yet the timeout is 250 ms; with a longest seek of 400
			// ms it is 1.2 s.
			seekingTimer.Interval = TimeSpan.FromSeconds(Math.Max(MinimumAllowedSeekTime.TotalSeconds, 3 * maxSeekDuration.TotalSeconds));
			seekingTimer.Start();
		}

		/// <summary>
		/// An aborted reload restores only the autoplay setting.
		/// </summary>
		private void AbortReload()
		{
			stateCapturedBeforeReloadingAfterGettingStuck.ApplyOnAbortedReload(this);
			stateCapturedBeforeReloadingAfterGettingStuck = null;
		}

		private void FinishReload()
		{
			stateCapturedBeforeReloadingAfterGettingStuck.ApplyOnFinishedReload(this);
			stateCapturedBeforeReloadingAfterGettingStuck = null;
		}

		/// <summary>
		/// Any duration override ends with a new source. For about:blank with no media open,
		/// MediaLoaded is raised later through the dispatcher instead of changing the HTML source.
		/// Otherwise an empty source leads to the emptied handler. Any other URI is loaded through
		/// the proxy's URL.
		/// </summary>
		private void SetSource(Uri source)
		{
			isMediaDurationOverriddenExternally = false;

			if (IsAboutBlank(source))
			{
				if (MediaState == PilotVideoPlayerMediaState.NoMedia)
				{
					Dispatcher.BeginInvoke(new Action(() => OnMediaLoaded()));
				}
				else
				{
					htmlMediaPlayer.Source = string.Empty;
				}
			}
			else if (source != null)
			{
				Uri proxyUrl = proxy.GetProxyUrl(source);
				htmlMediaPlayer.Source = proxyUrl.OriginalString;
			}
			else
			{
				htmlMediaPlayer.Source = string.Empty; // Instead of going to file:///
			}
		}

		/// <summary>
		/// The non-strict checks guard the public methods and the end-of-seek replay. The strict
		/// variants add the IsPlaying check for the routed commands, so Play is disabled while
		/// playing and Pause while paused.
		/// </summary>
		private bool CanExecutePlay()
		{
			return IsReadyToUse && !isDisposed && MediaState == PilotVideoPlayerMediaState.Ready;
		}

		private bool CanExecutePlayStrict()
		{
			return CanExecutePlay() && !IsPlaying;
		}

		private bool CanExecutePause()
		{
			return IsReadyToUse && !isDisposed && MediaState == PilotVideoPlayerMediaState.Ready;
		}

		private bool CanExecutePauseStrict()
		{
			return CanExecutePause() && IsPlaying;
		}

		private bool CanExecuteTogglePlayPause()
		{
			if (IsPlaying)
			{
				return CanExecutePause();
			}
			else
			{
				return CanExecutePlay();
			}
		}

		private bool CanExecuteTogglePlayPauseStrict()
		{
			if (IsPlaying)
			{
				return CanExecutePauseStrict();
			}
			else
			{
				return CanExecutePlayStrict();
			}
		}

		private bool CanExecuteMute()
		{
			// Mute also needs an audio track, which HasAudio reports only when track selection is
			// supported.
			return IsReadyToUse && !isDisposed && MediaState == PilotVideoPlayerMediaState.Ready && HasAudio;
		}

		private bool CanExecuteSetEnabledAudioTrack(AudioTrackViewModel targetTrack)
		{
			return IsReadyToUse && !isDisposed && IsAudioTrackSelectionSupported && AudioTracks.Contains(targetTrack);
		}

		private void CanExecuteBuiltInWpfCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			if (e.Command == MediaCommands.Play)
			{
				e.CanExecute = CanExecutePlayStrict();
			}
			else if (e.Command == MediaCommands.Pause)
			{
				e.CanExecute = CanExecutePauseStrict();
			}
			else if (e.Command == MediaCommands.TogglePlayPause)
			{
				e.CanExecute = CanExecuteTogglePlayPauseStrict();
			}
			else if (e.Command == MediaCommands.MuteVolume)
			{
				e.CanExecute = CanExecuteMute();
			}
		}

		private void ExecuteBuiltInWpfCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// Subscribers can veto a routed media command by leaving CanExecute false on the event
			// args.
			if (BeforeMediaCommandExecuted != null)
			{
				var eventArgs = new BeforeCommandExecutedEventArgs(e.Command);
				BeforeMediaCommandExecuted(this, eventArgs);
				if (!eventArgs.CanExecute)
				{
					return;
				}
			}

			if (e.Command == MediaCommands.Play)
			{
				Play();
			}
			else if (e.Command == MediaCommands.Pause)
			{
				Pause();
			}
			else if (e.Command == MediaCommands.TogglePlayPause)
			{
				TogglePlayPause();
			}
			else if (e.Command == MediaCommands.MuteVolume)
			{
				// Mute sets Volume to zero; the earlier volume is not stored.
				Volume = 0;
			}
		}

		private void ExecuteCommandPrefix(Func<bool> canExecute)
		{
			// Throws ObjectDisposedException first, then InvalidOperationException when the
			// precondition fails.
			ThrowIfDisposed();

			if (!canExecute())
			{
				ThrowCannotExecuteCommand();
			}
		}

		private void ExecuteCommandPrefix<T>(Func<T, bool> canExecute, T argument)
		{
			ThrowIfDisposed();

			if (!canExecute(argument))
			{
				ThrowCannotExecuteCommand();
			}
		}

		private void ThrowCannotExecuteCommand()
		{
			throw new InvalidOperationException("The preconditions for this command are not met.");
		}

		private void UpdateMediaDurationFromHtml()
		{
			if (isMediaDurationOverriddenExternally)
			{
				return;
			}

			MediaDuration = GetMediaDurationFromHtml();
		}

		private TimeSpan GetMediaDurationFromHtml()
		{
			double duration = htmlMediaPlayer.MediaDuration;
			// An unknown duration (NaN) is reported as zero.
			if (double.IsNaN(duration))
			{
				return TimeSpan.Zero;
			}
			else
			{
				return TimeSpan.FromSeconds(duration);
			}
		}

		private void OnPollingTimerTick(object sender, EventArgs e)
		{
			PollVideoPlayer();

			if (IsSeeking)
			{
				// Make Chrome notice movement possibility and try to re-render
				double rate = htmlMediaPlayer.PlaybackRate;
				htmlMediaPlayer.PlaybackRate += 0.1;
				htmlMediaPlayer.PlaybackRate = rate;
			}
		}

		// As a final stop-gap workaround, reload the media file if it gets too stuck.
		private void OnSeekingTimerTick(object sender, EventArgs e)
		{
			// One-shot: the timer is stopped before acting. Autoplay is switched off so the reload
			// does not start playing. Clearing the source and setting it again forces a new load,
			// after which the metadata handler calls FinishReload and restores the captured state.
			seekingTimer.Stop();
			stateCapturedBeforeReloadingAfterGettingStuck = CapturedState.Create(this);

			StartPlayingAutomatically = false;
			SetSource(null);
			SetSource(Source);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Only the first Loaded event creates the HTML player; later Loaded events reuse it.
			if (htmlMediaPlayer != null)
			{
				return;
			}

			HtmlMediaPlayer player = CreateHtmlMediaPlayer(browser);
			ConfigureAndSaveHtmlMediaPlayer(player);
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (!IsReadyToUse)
			{
				return;
			}

			UpdateVideoSize();
		}

		private void UpdateVideoSize()
		{
			// Outside a presentation source there is no device transform, so nothing is sized.
			PresentationSource presentationSource = PresentationSource.FromVisual(this);
			if (presentationSource == null)
			{
				return;
			}

			var transform = presentationSource.CompositionTarget.TransformToDevice;
			// Converts the grid's size from device-independent units to device pixels; at 150%
			// scaling, 100 × 50 becomes 150 × 75.
			var renderSize = (Size)transform.Transform(new Vector(theGrid.ActualWidth, theGrid.ActualHeight));

			htmlMediaPlayer.Width = renderSize.Width;
			htmlMediaPlayer.Height = renderSize.Height;
		}

		private class PilotAudioTrackViewModel : AudioTrackViewModel
		{
			private readonly PilotVideoPlayer player;

			public PilotAudioTrackViewModel(PilotVideoPlayer player, string id, string label, string language, bool isEnabled)
					: base(id, label, language, isEnabled)
			{
				this.player = player;
			}

			protected override void OnIsEnabledChanged()
			{
				// The HTML player addresses tracks by position, so the index in AudioTracks must
				// match the order the tracks were added in on metadata load.
				int trackIndex = player.AudioTracks.IndexOf(this);
				player.htmlMediaPlayer.SetAudioTrackIsEnabled(trackIndex, IsEnabled);

				base.OnIsEnabledChanged();
			}
		}

		/// <summary>
		/// State that can be reverted to after failing slightly. We only capture state that is reasonable to change while using the player,
		/// reset the rest (by returning a small StartPosition first, for instance).
		/// </summary>
		private class CapturedState
		{
			/// <summary>
			/// Captures the position, the autoplay flag, the indices of enabled audio tracks and
			/// the longest seek, in the form they are later reapplied.
			/// </summary>
			private CapturedState()
			{
				EnabledAudioTrackIndices = new List<int>();
			}

			public TimeSpan MediaPosition { get; set; }

			public bool StartPlayingAutomatically { get; set; }

			public List<int> EnabledAudioTrackIndices { get; set; }

			public TimeSpan MaxSeekDuration { get; set; }

			/// <summary>
			/// Tracks are recorded by index, which matches again only if the reloaded media lists
			/// them in the same order.
			/// </summary>
			public static CapturedState Create(PilotVideoPlayer player)
			{
				CapturedState savedState = new CapturedState();
				savedState.MediaPosition = player.MediaPosition;
				savedState.StartPlayingAutomatically = player.StartPlayingAutomatically;

				for (int i = 0; i < player.AudioTracks.Count; i++)
				{
					if (player.AudioTracks[i].IsEnabled)
					{
						savedState.EnabledAudioTrackIndices.Add(i);
					}
				}

				savedState.MaxSeekDuration = player.maxSeekDuration;

				return savedState;
			}

			/// <summary>
			/// Restores autoplay, then the position (which can start a seek), then track enablement
			/// by index. It marks the end as visited so later seeks arm the stuck-seek timer, and
			/// brings back the measured longest seek.
			/// </summary>
			public void ApplyOnFinishedReload(PilotVideoPlayer player)
			{
				ApplyOnAbortedReload(player);

				player.MediaPosition = MediaPosition;
				for (int i = 0; i < player.AudioTracks.Count; i++)
				{
					player.AudioTracks[i].IsEnabled = EnabledAudioTrackIndices.Contains(i);
				}

				player.hasEndOfMediaBeenVisited = true;
				player.maxSeekDuration = MaxSeekDuration;
			}

			public void ApplyOnAbortedReload(PilotVideoPlayer player)
			{
				player.StartPlayingAutomatically = StartPlayingAutomatically;
			}
		}
	}
}
