/*
 * Keeps the latest status message for each clip from a listener obtained through the commander,
 * and uses those messages to line up video clips with the renderer position. WaitForVideoClips
 * finds the active clip channels. On the first status message for each clip, it pauses that clip
 * and cues it to its cue-in plus the renderer position. It then waits until every clip reports a
 * frame near the expected one, or until the timeout passes. Start must be called before
 * WaitForVideoClips, because the wait subscribes to the current listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using Selroto.FenleRio.Interfaces;
using Selroto.FenleRio.Internal;

namespace Selroto.FenleRio.Client {
	public class ClipStatusMonitor {
		/// <summary>
		/// Prefix for the placeholder names given to texture channels that report no clip name.
		/// CheckMessage binds such an entry to the first unmatched clip name it sees.
		/// </summary>
		private const string Unknown = "<unknown>";

		private readonly VizCommander commander;
		/// <summary>
		/// Newest message for each clip name, filled from the listener thread. WaitForVideoClips
		/// replays it so that clips which reported earlier are not missed.
		/// </summary>
		private readonly ConcurrentDictionary<string, ClipStatusMessage> lastReceivedMessages;
		private readonly ILogger logger;

		private ClipStatusListener clipStatusListener;

		public ClipStatusMonitor(VizCommander commander, ILogger logger) {
			this.commander = commander;
			this.logger = logger;
			this.lastReceivedMessages = new ConcurrentDictionary<string, ClipStatusMessage>();
		}

		public void Start() {
			// Stopping first means a second call to Start replaces the listener instead of leaving
			// the old one subscribed.
			Stop();
			clipStatusListener = commander.StartClipStatusListener();
			clipStatusListener.StatusChanged += ClipStatusListener_StatusChanged;
		}

		public void Stop() {
			if (clipStatusListener == null) {
				return;
			}
			clipStatusListener.StatusChanged -= ClipStatusListener_StatusChanged;
			commander.StopClipStatusListener(clipStatusListener);
			clipStatusListener = null;
			lastReceivedMessages.Clear();
		}

		/// <summary>
		/// Returns once all clips are synced, after timeout milliseconds, or on cancellation.
		/// Cancellation is swallowed. Other failures, such as two channels with the same clip name
		/// or a missing listener, are only logged.
		/// </summary>
		public void WaitForVideoClips(CancellationToken token, int timeout) {
			try {
				Task<double> getPositionTask = commander.Renderer.GetPosition();
				var getChannelsVideoTextureTasks = GetChannelsWithVideoTextureTasks(token);
				Task.WaitAll(getChannelsVideoTextureTasks.ToArray(), token);
				var activeVideoTextures = getChannelsVideoTextureTasks
					.Select(task => task.Result)
					.Where(info => info.Active)
					.ToArray();
				if (activeVideoTextures.Length == 0) {
					return;
				}
				var positionTime = TimeSpan.FromSeconds(getPositionTask.Result);
				var expectedClipNames = activeVideoTextures.ToDictionary(info => info.ClipName, 
					info => {
						// -1 marks a clip whose cue has not been set yet; CheckMessage tests for
						// it.
						info.ExpectedFrame = -1;
						return info;
					});
				var setPositionTasks = expectedClipNames.Keys.ToDictionary(key => key, str => new TaskCompletionSource<bool>());
				var listener = clipStatusListener;
				void OnStatusChanged(ClipStatusMessage msg) => CheckMessage(expectedClipNames, msg, setPositionTasks, positionTime);
				listener.StatusChanged += OnStatusChanged;
				try {
					// Replays messages received before the subscription, so a clip can be checked
					// both here and by the event.
					foreach (var msg in lastReceivedMessages.Values) {
						logger.Debug("Checking already received clip status message.");
						CheckMessage(expectedClipNames, msg, setPositionTasks, positionTime);
					}
					logger.Debug(string.Format("Waiting max {0}ms for the video clips to load...", timeout));
					var tasks = setPositionTasks.Values.Select(tcs => tcs.Task).ToArray();
					if (!Task.WaitAll(tasks, timeout, token)) {
						logger.Warning("Waiting for video clips timed out...");
					} else {
						logger.Debug("Done waiting for the video clips.");
					}
				} finally {
					listener.StatusChanged -= OnStatusChanged;
				}
			} catch (OperationCanceledException) {
			} catch (Exception ex) {
				logger.Exception(ex);
			}
		}

		private List<Task<VideoTextureInfo>> GetChannelsWithVideoTextureTasks(CancellationToken token) {
			var tasks = new List<Task<VideoTextureInfo>>(2);
			// Only channels 3 and 4 are queried, with one task each.
			for (int i = 3; i <= 4; i++) {
				// Copies the loop variable so that each continuation keeps its own channel number.
				int number = i;
				var targetTask = commander.StartNewTextQuery("RENDERER*TARGA3200*CHANNEL" + number + "*TARGET GET", true).ContinueWith(t => {
					string clipName = null;
					string cueIn = null;
					// The cue-in and name are fetched only when the channel's target is a texture.
					// Any other target leaves ClipName null, which marks the channel inactive.
					if (t.Result == "TEXTURE") {
						cueIn = commander.StartNewTextQuery("RENDERER*TARGA3200*CHANNEL" + number + "*CLIP_IN GET", true).Result;
						clipName = commander.StartNewTextQuery("RENDERER*TARGA3200*CHANNEL" + number + "*CLIP_NAME GET", true).Result;
						// An empty name becomes "<unknown>3" or "<unknown>4", so the channel still
						// gets a dictionary key.
						clipName = string.IsNullOrEmpty(clipName) ? Unknown + number : clipName;
					}
					return new {
						ClipName = clipName,
						CueIn = cueIn,
					};
				}).ContinueWith(task => {
					return new VideoTextureInfo {
						Active = task.Result.ClipName != null,
						ClipName = task.Result.ClipName,
						Number = number,
						CueIn = task.Result.CueIn,
					};
				}, token);
				tasks.Add(targetTask);
			}
			return tasks;
		}

		private void CheckMessage(Dictionary<string, VideoTextureInfo> expectedClipNames, ClipStatusMessage msg, Dictionary<string, TaskCompletionSource<bool>> setPositionTasks, TimeSpan positionTime) {
			VideoTextureInfo info;
			bool containsExpectedClip = expectedClipNames.TryGetValue(msg.ClipName, out info);
			if (!containsExpectedClip) {
				// An unmatched clip name takes over the first placeholder entry. Both its info and
				// its completion source move to the real name, so later messages match directly.
				string key = expectedClipNames.Keys.Where(str => str.StartsWith(Unknown)).FirstOrDefault();
				if (!string.IsNullOrEmpty(key)) {
					info = expectedClipNames[key];
					info.ClipName = msg.ClipName;
					expectedClipNames.Remove(key);
					expectedClipNames.Add(info.ClipName, info);
					var setPositionTask = setPositionTasks[key];
					setPositionTasks.Remove(key);
					setPositionTasks.Add(info.ClipName, setPositionTask);
					containsExpectedClip = true;
				}
			}
			if (containsExpectedClip) {
				logger.Debug(string.Format("Current = {0}, Expected = {1}, Clip = {2}", msg.CurrentFrame, info.ExpectedFrame, msg.ClipName));
				// The cue target is the cue-in, parsed at the clip's frame rate, plus the renderer
				// position as a timecode. The channel is paused before the cue is set.
				if (info.ExpectedFrame < 0) {
					// clip info not yet fetched, must have been called twice,
					// we need to skip synchronize calculation second time
					var cueIn = TimeCode.Parse(info.CueIn, msg.FramesPerSecond);
					var timeCode = cueIn + positionTime.ToTimeCode(msg.FramesPerSecond);
					commander.StartNewTextQuery("RENDERER*TARGA3200*CHANNEL" + info.Number + "*CLIP_CONTROL PAUSE", false);
					commander.StartNewTextQuery("RENDERER*TARGA3200*CHANNEL" + info.Number + "*CLIP_CUE SET " + timeCode, false);
					// Position in frames less one, never below 0: at 25 fps and 2.0 s, floor(50) -
					// 1 = 49.
					info.ExpectedFrame = Math.Max(0, (int)Math.Floor(msg.FramesPerSecond * positionTime.TotalSeconds) - 1);
				}
				// Completes the clip's wait once its current frame is within 10 of the expected
				// frame; an expected frame of 49 accepts 39 to 59. The IsCompleted check keeps
				// SetResult from running twice.
				if (0 <= info.ExpectedFrame && info.ExpectedFrame <= msg.CurrentFrame + 10 && info.ExpectedFrame >= msg.CurrentFrame - 10 && !setPositionTasks[info.ClipName].Task.IsCompleted) {
					setPositionTasks[info.ClipName].SetResult(true);
				}
			}
		}

		/// <summary>
		/// Runs for every message while started, whether or not a wait is active, and keeps only
		/// the newest message for each clip name.
		/// </summary>
		void ClipStatusListener_StatusChanged(ClipStatusMessage msg) {
			logger.Debug("ClipStatus: " + msg);
			lastReceivedMessages[msg.ClipName] = msg;
		}
	}
}
