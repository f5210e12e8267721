/*
 * Turns the status and timecode strings of one output channel model into a playout state,
 * durations and a running clock for display. Once the model is complete, each model property
 * change is mapped to this view model's change notifications, and a Status change runs
 * UpdateStatus, which resets the time values and starts or stops the clock. While playing, a
 * DispatcherTimer ticks every drift-check period. Each tick realigns a local stopwatch with the
 * model's Location when the two differ by more than the tolerated number of frames, then
 * recomputes elapsed, remaining and percent. The stopwatch plus an offset is the clock shown, so
 * the display advances between the model's own location updates.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Threading;

using Selroto.Collections;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.Playlist;
using Selroto.Utilities.General;

namespace Selroto.Mse.Handler
{
	public class OutputChannelStatus : NotifyPropertyChangedBase, IViewModel<OutputChannelStatusModel>
    {
		private readonly OutputChannelStatusModel model;
		private readonly Stopwatch stopWatch = new Stopwatch();
		/// <summary>
		/// Status before the latest UpdateStatus; a change from Paused to Playing keeps the
		/// stopwatch's time instead of resetting it.
		/// </summary>
		private PlayoutState previousState;
		private bool isActive;
		private DispatcherTimer timer;
		/// <summary>
		/// Added to the stopwatch's reading; AdjustStopWatch sets it so that the sum equals the
		/// model's location.
		/// </summary>
		private TimeSpan stopWatchOffset;

		public OutputChannelStatus(OutputChannelStatusModel statusModel)
		{
			model = statusModel;
			model.PropertyChanged += ModelPropertyChanged;

			// If the model already reports playing, the clock starts here.
			UpdateStatus();
			UpdateTimeProperties();
		}

        #region forwarding
        public string Name
		{
			get { return model.Name; }
		}

		public string PlayoutDescription
		{
			get
			{
				// Description wins when it is non-empty; otherwise the clip name is shown.
				if (!String.IsNullOrEmpty(model.Description))
					return model.Description;
				return model.ClipName;
			}
		}		

		public string RawStatus
		{
			get { return model.Status; }
		}

		public TimeCode PlayoutDuration
		{
			get
			{
				// A framerate of zero would make the timecode arithmetic meaningless, so duration
				// is reported as null. UpdateTimeProperties checks for it; ProgressPercent and
				// Remaining dereference this value, so their callers must expect that.
				if (Math.Abs(model.Framerate) < 1e-05)
					return null;

				TimeCode endTimeCode;
				var defaultTcDurationUnknown = new TimeCode(0, model.Framerate);
				// An End that cannot be parsed, or one equal to a zero timecode, counts as unknown
				// and FallbackEnd is tried; if that fails too, the duration is zero frames.
				if (!TimeCode.TryParse(model.End, out endTimeCode, model.Framerate) ||
				    endTimeCode.Equals(defaultTcDurationUnknown))
				{
					if (!TimeCode.TryParse(model.FallbackEnd, out endTimeCode, model.Framerate))
					{
						endTimeCode = defaultTcDurationUnknown;
					}
				}

				return endTimeCode;
			}
		}

		public TimeCode PlayoutLocation
		{
			get
			{
				TimeCode playoutLocation;
				// An unparseable Location reads as zero at the model's framerate.
				return TimeCode.TryParse(model.Location, out playoutLocation, model.Framerate) ? playoutLocation : new TimeCode(0, model.Framerate);
			}
		}

		public TimeCode TimeElapsed { get; private set; }
		public TimeCode TimeRemaining { get; private set; }

        public string TimeElapsedDisplayString
        {
            get
            {
                // While cueing, both clocks show dashes; after Stopped they are null and show as
                // an empty string.
                return PlayoutStatus == PlayoutState.Cueing
                    ? "--:--:--:--"
                    : (TimeElapsed != null
                        ? TimeElapsed.ToString()
                        : String.Empty);
            }
        }

		 public string TimeRemainingDisplayString
        {
            get
            {
                return PlayoutStatus == PlayoutState.Cueing
                    ? "--:--:--:--"
                    : (TimeRemaining != null
                        ? TimeRemaining.ToString()
                        : String.Empty);
            }
        }

		public double TimePercent { get; private set; }

		public TimeCode Remaining
		{
			// Derived from the model's Location, unlike TimeRemaining, which follows the local
			// stopwatch.
			get { return PlayoutDuration - PlayoutLocation; }
		}

		public PlayoutState PlayoutStatus { get; private set; }

		public double ProgressPercent
		{
			get
			{
				if (!PlayoutDuration.HasDuration)
					return 0;
				// Example: a location of 50 frames against a duration of 200 frames gives 25.
				var current = PlayoutLocation.GetFrames();
				var total = PlayoutDuration.GetFrames();
				return (1.0 * current / total) * 100.0;
			}
		}

		public bool IsActive
		{
			get { return isActive; }
			set { Set(ref isActive, value); }
		}

        public string PendingDescription
        {
            get { return model.PendingDescription; }
        }
		#endregion

		public OutputChannelStatusModel Model { get { return model; } }
		internal TraceSource Tracer { private get; set; }
		internal OutputChannelStatusSettings Settings { private get; set; }

		/// <summary>
		/// Without Settings, the defaults on OutputChannelStatusSettings apply.
		/// </summary>
		private int DriftCheckPeriodInMilliseconds { get { return Settings != null ? Settings.DriftCheckPeriodInMilliseconds : OutputChannelStatusSettings.DefaultDriftCheckPeriodInMilliseconds; } }
		private int ToleratedDriftInFrames { get { return Settings != null ? Settings.ToleratedDriftInFrames : OutputChannelStatusSettings.DefaultToleratedDriftInFrames; } }

		public override string ToString()
		{
			return String.Format("{0}, Clip: {1}", Name, PlayoutDescription);
		}

		public void UnInit()
		{
			// Must run when the view model is discarded; otherwise the model's event keeps this
			// object reachable and the timer keeps ticking.
			model.PropertyChanged -= ModelPropertyChanged;
			StopTimer();
		}

		private void FireTimeChangedEvents()
		{
			FirePropertyChanged("ProgressPercent");
			FirePropertyChanged("PlayoutDuration");
			FirePropertyChanged("PlayoutLocation");
			FirePropertyChanged("Remaining");
		}

		private void CheckLooping()
		{
			if (PlayoutStatus == PlayoutState.Playing && !PlayoutLocation.HasDuration)
			{
				// This is a looping clip. Restart the timer.
				RestartClock();
			}
		}

		private void RestartClock()
		{
			// Elapsed restarts at zero, and AdjustStopWatch then sets the offset to the current
			// location if the two differ by more than the tolerance.
			stopWatch.Reset();
			stopWatch.Start();

			TraceStatus("Restarted stop watch");

			AdjustStopWatch();
		}

		private void ResetTimeProperties()
		{
			// Cued shows the full duration remaining, Ended shows the full duration elapsed, and
			// Stopped clears both. Paused, Cueing and other states take elapsed from the model's
			// location and remaining from the full duration.
			switch (PlayoutStatus)
			{
				case PlayoutState.Cued:
					TimeRemaining = PlayoutDuration;
					TimeElapsed = new TimeCode(0, model.Framerate);
					TimePercent = 0;
					break;
				case PlayoutState.Ended:
					TimeRemaining = new TimeCode(0, model.Framerate);
					TimeElapsed = PlayoutDuration;
					TimePercent = 100;
					break;
				case PlayoutState.Stopped:
					TimeRemaining = null;
					TimeElapsed = null;
					TimePercent = 0;
					break;
                // Another event will call FireClockTimeEvents() in order to set a few properties before firing a single event for them.
				case PlayoutState.Playing:
					break;
				default:
                    TimeElapsed = PlayoutLocation;
                    TimeRemaining = PlayoutDuration;
					break;
			}

			FireClockTimeEvents();
		}

		private void TimerEvent(object sender, EventArgs arguments)
		{
			// Realigns first, so the recomputed times use the corrected offset.
			AdjustStopWatch();
			UpdateTimeProperties();
			FireClockTimeEvents();

			TraceStatus("Stop watch proceeded to {0} while the playout location is {1}", TimeElapsed, PlayoutLocation);
		}

		private void UpdateTimeProperties()
		{
			// Nothing changes without a usable duration, for example when the framerate is zero.
			if (PlayoutDuration == null || !PlayoutDuration.HasDuration)
				return;

			// Example at 25 fps with a 250-frame duration: 4 s on the clock gives 100 frames
			// elapsed, 150 remaining and 40 percent.
			TimeElapsed = new TimeCode(GetStopWatchElapsed(), model.Framerate);
			TimeRemaining = PlayoutDuration - TimeElapsed;

			// Keep within limits
			if (TimeElapsed > PlayoutDuration)
			{
				// Could happen on the first tick if status changed slowly.
				TimeElapsed = PlayoutDuration;
				TimeRemaining = new TimeCode(0, model.Framerate);
				TimePercent = 100;
			}

			else
				TimePercent = 1.0 * TimeElapsed.GetFrames() / PlayoutDuration.GetFrames() * 100.0;
		}

		private void FireClockTimeEvents()
		{
			FirePropertyChanged("TimeElapsedDisplayString");
			FirePropertyChanged("TimeRemainingDisplayString");
			FirePropertyChanged("TimeElapsed");
			FirePropertyChanged("TimeRemaining");
			FirePropertyChanged("TimePercent");
		}

		private void StopTimer()
		{
			// The stopwatch is stopped, not reset, so its reading is kept; with no timer, the
			// timer part is skipped.
			stopWatch.Stop();

			TraceStatus("Stopped stop watch");

			if (timer != null)
			{
				timer.IsEnabled = false;
				timer.Tick -= TimerEvent;
				timer = null;
			}
		}

		private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Changes that arrive before the model is complete are dropped; the IsComplete change
			// then announces the status and time properties together.
			if (!model.IsComplete)
				return;

			switch (e.PropertyName)
			{
				case "IsComplete":
					FirePropertyChanged("PlayoutStatus");
					FireTimeChangedEvents();
                    FirePropertyChanged("PendingDescription");
					break;
				case "Status":
					FirePropertyChanged("RawStatus");
					UpdateStatus();
					break;
				case "Location":
					FireTimeChangedEvents();
					CheckLooping();
					break;
				case "End":
				case "Framerate":
					// A new end or framerate changes every derived time, so they are all
					// recomputed.
					ResetTimeProperties();
					FireTimeChangedEvents();
					break;
				case "Description":
				case "ClipName":
					FirePropertyChanged("PlayoutDescription");
					break;
                case "PendingDescription":
                    FirePropertyChanged(e.PropertyName);
                    break;
			}
			TraceStatus("Got a property changed for {0}", e.PropertyName);
		}

		private void UpdateStatus()
		{
			// The previous state is captured before the reset to Unavailable, so
			// StartStopClockBasedOnStatus can tell a resume from a fresh start.
			previousState = PlayoutStatus;
			PlayoutStatus = PlayoutState.Unavailable;

			if (String.IsNullOrEmpty(model.Status))
				return; // Stay as Unavailable

			// Any status string not listed leaves the state Unavailable.
			switch (model.Status)
			{
				case "cueing":
					PlayoutStatus = PlayoutState.Cueing;
					break;
				case "cued":
					PlayoutStatus = PlayoutState.Cued;
					break;
				case "playing":
					PlayoutStatus = PlayoutState.Playing;
					break;
				case "paused":
					PlayoutStatus = PlayoutState.Paused;
					break;
				case "ended":
					PlayoutStatus = PlayoutState.Ended;
					break;
				case "stopped":
					PlayoutStatus = PlayoutState.Stopped;
					break;
			}

			FirePropertyChanged("PlayoutStatus"); // Needed by playlist.

			TraceStatus("Playout status changed from {0} to {1}", previousState, PlayoutStatus);

			// On Unavailable, the time values and the clock are left as they were.
			if (PlayoutStatus != PlayoutState.Unavailable)
			{
				ResetTimeProperties();
				StartStopClockBasedOnStatus();
			}
		}

		private void StartStopClockBasedOnStatus()
		{
			if (PlayoutStatus == PlayoutState.Playing)
			{
				// Any earlier timer is dropped first, so a repeated playing status does not leave
				// two timers ticking.
				StopTimer();
				timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(DriftCheckPeriodInMilliseconds), IsEnabled = true };
				timer.Tick += TimerEvent;

				// Resuming from Paused continues the stopwatch; any other start begins again from
				// zero.
				if (previousState != PlayoutState.Paused)
				{
					stopWatch.Reset();
					TraceStatus("Reset stop watch");
				}

				stopWatch.Start();

				TraceStatus("Started stop watch (check period: {0} ms, tolerated drift: {1} frames)", DriftCheckPeriodInMilliseconds, ToleratedDriftInFrames);

				AdjustStopWatch();
			}
			else if (PlayoutStatus == PlayoutState.Paused)
			{
				stopWatch.Stop();

				TraceStatus("Stopped stop watch");
			}
			else
				StopTimer();
		}

		private TimeSpan GetStopWatchElapsed()
		{
			return stopWatch.Elapsed + stopWatchOffset;
		}

		private void AdjustStopWatch()
		{
			// The tolerance is frames converted to milliseconds: 2 frames at 25 fps is 80 ms.
			// Example: a clock of 10.2 s against a location of 10.0 s differs by 200 ms, so the
			// offset is set to make the clock read 10.0 s.
			if (Math.Abs((GetStopWatchElapsed() - PlayoutLocation.ToTimeSpan()).TotalMilliseconds) > ToleratedDriftInFrames * 1000 / model.Framerate)
			{
				stopWatchOffset = PlayoutLocation.ToTimeSpan() - stopWatch.Elapsed;
				TraceStatus("Adjusted stop watch offeset to {0}", stopWatchOffset);
			}
		}

		private void TraceStatus(string formattedMessage, params object[] messageParameters)
		{
			// Tracing is skipped unless a Tracer has been assigned; messages go out at Verbose
			// level with event id 0.
			if (Tracer == null)
				return;

			Tracer.TraceEvent(TraceEventType.Verbose, 0, formattedMessage, messageParameters);
		}
	}
}
