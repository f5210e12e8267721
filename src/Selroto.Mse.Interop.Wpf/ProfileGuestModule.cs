/*
 * Exposes one profile through the IProfile interface, mostly by checking channel names and passing
 * each request on to the profile, its model, the MSE logic or the playout slots. Nearly every
 * public member writes any failure to the trace and rethrows it; CleanupChannel instead logs a
 * ChannelException and returns normally. The constructor subscribes to profile and channel change
 * events, so changes to LastElement, StatusString and the program or preview assignment reach the
 * registered listeners. Viz requests are tracked by request id until their scheduler raises
 * AnswerAvailable, which delivers the answer to the matching response listener and then drops the
 * bookkeeping for that id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Selroto.Mse.Handler;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.Profile;
using Selroto.Mse.Profile.Model;
using Selroto.Mse.Profile.PlayoutSlots;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Interop.Wpf
{
	/// <summary>
	/// Implements IProfile for a single profile, and callers name channels by plain strings.
	/// </summary>
	public class ProfileGuestModule : IProfile
	{

		#region Fields

		/// <summary>
		/// Supplies the channel list, the names, the current program and preview assignments and
		/// the handlers, and raises the change events that the constructor subscribes to.
		/// </summary>
		private readonly Profile.Profile profile;
		private readonly ProfileMseLogic logic;
        private readonly PlayoutSlots playoutSlots;
        /// <summary>
        /// Maps a request id from SendVizRequestToChannel to the listener that will get the answer;
        /// the entry is removed once that answer has been delivered.
        /// </summary>
        private readonly IDictionary<int, IProfileCommandResponseListener> handlerMap = new Dictionary<int, IProfileCommandResponseListener>();
		/// <summary>
		/// Keyed by channel name; the list is created when the first listener arrives, and the key
		/// is removed again when its list becomes empty.
		/// </summary>
		private readonly IDictionary<string, IList<ILastElementChangedListener>> lastElementListeners = new Dictionary<string, IList<ILastElementChangedListener>>();
		/// <summary>
		/// Runs on the dispatcher of the creating thread, so each tick is handled there; each tick
		/// empties vizCommandSchedulers.
		/// </summary>
		private readonly System.Windows.Threading.DispatcherTimer timer;

        /// <summary>
        /// Every scheduler started by either Send method is appended here, whether or not it is
        /// answered; the timer empties the list every five minutes.
        /// </summary>
        private readonly List<VizCommandScheduler> vizCommandSchedulers = new List<Profile.VizCommandScheduler>();

        /// <summary>
        /// Notified for whichever channel is the Viz program at the time, and also whenever the
        /// program assignment itself changes; previewLastElementListeners does the same for the Viz
        /// preview.
        /// </summary>
        private readonly IList<ILastElementChangedListener> programLastElementListeners = new List<ILastElementChangedListener>();
        private readonly IList<ILastElementChangedListener> previewLastElementListeners = new List<ILastElementChangedListener>();
        /// <summary>
        /// Told only about status changes of the channel that is currently the Viz program.
        /// </summary>
        private readonly IList<IChannelStatusListener> programChannelStatusListeners = new List<IChannelStatusListener>();

        /// <summary>
        /// Request id to scheduler; an entry is removed when its answer arrives, and a new
        /// scheduler with the same id overwrites the old entry.
        /// </summary>
        private readonly Dictionary<int, VizCommandScheduler> vizCommands = new Dictionary<int, Profile.VizCommandScheduler>();

        #endregion

		public ProfileGuestModule(Profile.Profile profile, ProfileMseLogic logic, PlayoutSlots playoutSlots)
		{
			this.profile = profile;
			this.logic = logic;
		    this.playoutSlots = playoutSlots;
			// Subscribing to collection changes makes channels added later get
			// ChannelPropertyChanged too, while the next call covers the channels that already
			// exist.
			profile.Channels.CollectionChanged += ChannelsCollectionChanged;
			profile.PropertyChanged += ProfilePropertyChanged;
			RegisterPropertyChangedListener(profile.Channels);
			timer = new System.Windows.Threading.DispatcherTimer();
			timer.Tick += Timer_Tick;
			// The timer is started at once, so the first clearing happens five minutes after
			// construction.
			timer.Interval = TimeSpan.FromMinutes(5);
			timer.Start();
		}

		#region IProfile Members

		/// <see cref="IProfile.GetName"/>
		public string GetName()
		{
			return profile.Name;
		}

		/// <see cref="IProfile.GetVizProgramChannel"/>
		public string GetVizProgramChannel()
		{
			try
			{
				return profile.VizProgram;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.SetVizProgramChannel" />
		public void SetVizProgramChannel(string newChannel)
		{
			try
			{
				// With allowNull true, a null or empty name passes the check and is stored as is;
				// a name that is not among the model's Viz channels throws ChannelException before
				// anything is assigned.
				CheckChannel(newChannel, profile.Model.VizChannels, allowNull: true);
				profile.Model.VizProgram = newChannel;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.GetVizPreviewChannel" />
		public string GetVizPreviewChannel()
		{
			try
			{
				return profile.VizPreview;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.SetVizPreviewChannel" />
		public void SetVizPreviewChannel(string newChannel)
		{
			try
			{
                // Same rule as for the program: only names from the model's Viz channels, or null
                // or empty, are accepted.
                CheckChannel(newChannel, profile.Model.VizChannels, allowNull: true);
				profile.Model.VizPreview = newChannel;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.GetVideoProgramChannel" />
		public string GetVideoProgramChannel()
		{
			try
			{
				return profile.VideoProgram;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.SetVideoProgramChannel" />
		public void SetVideoProgramChannel(string newChannel)
		{
			try
			{
                // Video assignments are checked against the model's video channel list, not the
                // Viz list.
                CheckChannel(newChannel, profile.Model.VideoChannels, allowNull: true);
				profile.Model.VideoProgram = newChannel;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.GetVideoPreviewChannel" />
		public string GetVideoPreviewChannel()
		{
			try
			{
				return profile.VideoPreview;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.SetVideoPreviewChannel" />
		public void SetVideoPreviewChannel(string newChannel)
		{
			try
			{
                CheckChannel(newChannel, profile.Model.VideoChannels, allowNull: true);
				profile.Model.VideoPreview = newChannel;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.AddChannel"/>
		public void AddChannel(string channel)
		{
			try
			{
				// Both null and an empty string raise ArgumentNullException.
				if (string.IsNullOrEmpty(channel))
				{
					throw new ArgumentNullException("channel", "Cannot add a nameless channel.");
				}
				// Names are compared with ordinary case-sensitive string equality, so "CH1" and
				// "ch1" count as different channels.
				if (ChannelExists(channel))
				{
					throw new ArgumentException("Channel " + channel + " already exists.", "channel");
				}
				profile.AddChannel(channel);
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.RemoveChannel"/>
		public void RemoveChannel(string channel)
		{
			try
			{
				// FindChannel throws for an empty or unknown name, so profile.RemoveChannel always
				// gets an existing channel.
				var c = FindChannel(channel);
				profile.RemoveChannel(c);
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.ChannelExists"/>
		public bool ChannelExists(string channel)
		{
			try
			{
				return profile.Channels.Any(ch => ch.Name == channel);
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.GetVizOutputs"/>
		public string GetVizOutputs(string channel)
		{
			try
			{
				Channel c = FindChannel(channel);
				// Host names of the Viz outputs are joined with a comma and no spaces; outputs on
				// hosts a and b give "a,b", and a channel without Viz outputs gives an empty
				// string.
				return string.Join(",", c.Outputs.Where(o => o.Model.IsVizChannel).Select(o => o.HostName));
			}
			catch (Exception ex)
			{
				Trace.TraceError(Logger.ExceptionToMessage(ex));
				throw;
			}
		}

		/// <see cref="IProfile.SetVizOutputs"/>
		public void SetVizOutputs(string channel, string hostList)
		{
			try
			{
				Channel c = FindChannel(channel);
				var hosts = GetHostList(hostList);
				// FetchVizHandler serves as the factory: it reuses a Viz handler already bound to
				// the host, or else creates one and sets its host.
				c.SetVizOutputs(hosts, FetchVizHandler);
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

        /// <see cref="IProfile.GetVizHandlers"/>
        public string GetVizHandlers(string channel)
        {
            try
            {
                Channel c = FindChannel(channel);
                // Uses the same filter over the same Outputs as GetVizOutputs, so each handler
                // name lines up by position with a host name there.
                return string.Join(",", c.Outputs.Where(o => o.Model.IsVizChannel).Select(o => o.Handler.Name));
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

		/// <see cref="IProfile.GetVideoOutputs"/>
		public string GetVideoOutputs(string channel)
		{
			try
			{
				Channel c = FindChannel(channel);
				return string.Join(",", c.Outputs.Where(o => o.Model.IsVideoChannel).Select(o => o.HostName));
			}
			catch (Exception ex)
			{
				Trace.TraceError(Logger.ExceptionToMessage(ex));
				throw;
			}
		}

		/// <see cref="IProfile.SetVideoOutputs"/>
		public void SetVideoOutputs(string channel, string hostList)
		{
			try
			{
				Channel c = FindChannel(channel);
				var hosts = GetHostList(hostList);
				// Video outputs get their handlers from FetchVideoHandler, which searches
				// VideoHandlers and creates a Viz video handler when none matches.
				c.SetVideoOutputs(hosts, FetchVideoHandler);
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.GetVizChannelNames"/>
		public string GetVizChannelNames()
		{
			try
			{
				return string.Join(",", profile.Model.VizChannels.Select(ch => ch.Name));
			}
			catch (Exception ex)
			{
				Trace.TraceError(Logger.ExceptionToMessage(ex));
				throw;
			}
		}

		/// <see cref="IProfile.GetVideoChannelNames"/>
		public string GetVideoChannelNames()
		{
			try
			{
				return string.Join(",", profile.Model.VideoChannels.Select(ch => ch.Name));
			}
			catch (Exception ex)
			{
				Trace.TraceError(Logger.ExceptionToMessage(ex));
				throw;
			}
		}

		/// <see cref="IProfile.ChannelHasOutputInMode"/>
		public bool ChannelHasOutputInMode(string channel, string mode)
		{
			try
			{
				Channel c = FindChannel(channel);
				// The mode must equal an output's Method exactly; an output-less channel gives
				// false.
				return c.Outputs.Any(o => o.Method == mode);
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.SendVizCommandToChannel"/>
		public void SendVizCommandToChannel(string channel, string cmd)
		{
			try
			{
				// With allowNull false, a null or empty name throws ChannelException, and only Viz
				// channels from the model are accepted.
				CheckChannel(channel, profile.Model.VizChannels, allowNull: false);
				// No response listener is stored for this request, so when the answer comes the
				// handler finds no entry in handlerMap and only removes the scheduler's
				// bookkeeping.
				var vizCommandScheduler = logic.ScheduleVizCmdOnChannel(profile.Path, channel, cmd);
                vizCommandSchedulers.Add(vizCommandScheduler);
                vizCommandScheduler.AnswerAvailable += VizCommandSchedulerAnswerAvailable;
                vizCommands[vizCommandScheduler.ReqId] = vizCommandScheduler;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.SendVizRequestToChannel"/>
		public int SendVizRequestToChannel(string channel, string cmd, IProfileCommandResponseListener commandResponseListener)
		{
			try
			{
                CheckChannel(channel, profile.Model.VizChannels, allowNull: false);
				var vizCommandScheduler = logic.ScheduleVizCmdOnChannel(profile.Path, channel, cmd);
                vizCommandSchedulers.Add(vizCommandScheduler);
                // The listener is stored before AnswerAvailable is subscribed, because the handler
                // looks it up by ReqId when the event fires.
                handlerMap[vizCommandScheduler.ReqId] = commandResponseListener;
                vizCommandScheduler.AnswerAvailable += VizCommandSchedulerAnswerAvailable;
                vizCommands[vizCommandScheduler.ReqId] = vizCommandScheduler;
                // The caller gets the same id that is later passed to ReceivedResponse, so it can
                // match answers to requests.
                return vizCommandScheduler.ReqId;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.CleanupChannel"/>
		public void CleanupChannel(string channel)
		{
			try
			{
				// This overload checks the live profile.Channels and, with allowNoOutputs false,
				// also rejects a channel that has no outputs; these ChannelExceptions are logged
				// below and not rethrown, so the caller sees no error.
				CheckChannel(channel, profile.Channels, allowNull: false, allowNoOutputs: false);
				logic.ScheduleCleanupForChannel(profile.Path, channel);
			}
		    catch (ChannelException ce)
		    {
		        AppLog.Error("Could not cleanup channel: " + ce.Message);
		    }
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.CleanupShow"/>
		public void CleanupShow(string showPath)
		{
			try
			{
				// Passes the current Viz program and preview channel names along with the show
				// path; no channel check is made here.
				logic.ScheduleCleanupForShow(profile.Path, profile.VizProgram, profile.VizPreview, showPath);
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.CleanupProfile"/>
		public void CleanupProfile()
		{
			try
			{
				// Only Viz channels are visited; because CleanupChannel swallows ChannelException,
				// a channel without outputs is logged and the loop goes on.
				foreach (var channel in profile.Channels.Where(channel => channel.IsVizChannel))
				{
					CleanupChannel(channel.Name);
				}
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.ClearChannel"/>
		public void ClearChannel(string channel)
		{
			try
			{
				// Accepts a name from either the Viz or the video channel list of the model.
				CheckChannel(channel, profile.Model.VizChannels.Concat(profile.Model.VideoChannels), allowNull: false);
				logic.ScheduleClearForChannel(profile.Path, channel);
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.RequestStatus"/>
		public bool RequestStatus(string channel)
		{
			try
			{
				Channel c = FindChannel(channel);
				// The handler status is refreshed first, and only then are VizStatus and
				// VideoStatus read.
				c.RefreshHandlersStatus();
				// The result is true only if every kind the channel carries reports Good. A
				// channel that is neither Viz nor video returns true.
				bool ok = true;
				if (c.IsVizChannel)
				{
					ok &= c.VizStatus == HandlerStatus.Good;
				}
				if (c.IsVideoChannel)
				{
					ok &= (c.VideoStatus == HandlerStatus.Good);
				}
				return ok;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.GetLastElement"/>
		public string GetLastElement(string channelName)
		{
			try
			{
				var channel = FindChannel(channelName);
				return channel.LastElement;
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.AddLastElementChangedListener"/>
		public void AddLastElementChangedListener(string channelName, ILastElementChangedListener listener)
		{
			try
			{
				var channel = FindChannel(channelName);
				// FindChannel runs first, so an unknown name raises its ArgumentException before
				// the Viz and output checks.
				if (!channel.IsVizChannel)
				{
					throw new ArgumentException("The given channel " + channelName + " is not a Viz channel.", "channelName");
				}
				if (channel.Model.Outputs.Count == 0)
				{
					throw new ArgumentException("The given channel " + channelName + " does not have any outputs.", "channelName");
				}
				// The same listener added twice is stored twice and will be called twice for each
				// change.
				if (!lastElementListeners.ContainsKey(channelName))
				{
					lastElementListeners[channelName] = new List<ILastElementChangedListener>();
				}
				lastElementListeners[channelName].Add(listener);
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

		/// <see cref="IProfile.RemoveLastElementChangedListener"/>
		public void RemoveLastElementChangedListener(string channelName, ILastElementChangedListener listener)
		{
			try
			{
				// The name must be a Viz channel in the model; a channel that never had listeners
				// makes the method return without further work.
				CheckChannel(channelName, profile.Model.VizChannels, allowNull: false);
				if (!lastElementListeners.ContainsKey(channelName))
				{
					return;
				}
				var listeners = lastElementListeners[channelName];
				// List.Remove drops only the first occurrence of a listener added more than once.
				listeners.Remove(listener);
				if (Marshal.IsComObject(listener))
				{
					Marshal.ReleaseComObject(listener);
					Marshal.ReleaseComObject(listener);
				}
				// Removing the key once the list is empty lets HandleLastElementChanged return
				// early for this channel.
				if (listeners.Count == 0)
				{
					lastElementListeners.Remove(channelName);
				}
			}
			catch (Exception e)
			{
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
			}
		}

        /// <summary>
        /// No channel is checked: the listener follows whichever channel is the Viz program, so the
        /// program can change without re-registering it.
        /// </summary>
        public void AddVizProgramLastElementChangedListener(ILastElementChangedListener listener)
        {
		    try
		    {
		        programLastElementListeners.Add(listener);
		    }
		    catch (Exception e)
		    {
				Trace.TraceError(Logger.ExceptionToMessage(e));
				throw;
		    }
        }

        public void AddVizPreviewLastElementChangedListener(ILastElementChangedListener listener)
        {
            try
            {
                previewLastElementListeners.Add(listener);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void RemoveVizProgramLastElementChangedListener(ILastElementChangedListener listener)
        {
            try
            {
                // Removing a listener that is not in the list does not make the list throw.
                programLastElementListeners.Remove(listener);
                if (Marshal.IsComObject(listener))
                {
                    Marshal.ReleaseComObject(listener);
                    Marshal.ReleaseComObject(listener);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void RemoveVizPreviewLastElementChangedListener(ILastElementChangedListener listener)
        {
            try
            {
                previewLastElementListeners.Remove(listener);
                if (Marshal.IsComObject(listener))
                {
                    Marshal.ReleaseComObject(listener);
                    Marshal.ReleaseComObject(listener);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void AddProgramStatusListener(IChannelStatusListener listener)
        {
            try
            {
                // These listeners hear only about the Viz program channel, as HandleStatusChanged
                // shows.
                programChannelStatusListeners.Add(listener);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void RemoveProgramStatusListener(IChannelStatusListener listener)
        {
            try
            {
                programChannelStatusListeners.Remove(listener);
                if (Marshal.IsComObject(listener))
                {
                    Marshal.ReleaseComObject(listener);
                    Marshal.ReleaseComObject(listener);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void ArmElement(string elementPath, string channelName)
        {
            try
            {
                // Passes false as the last argument; ArmCopyOfElement makes the same call with
                // true.
                playoutSlots.ArmElement(elementPath, channelName, profile.Name, false);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void ArmCopyOfElement(string elementPath, string channelName)
        {
            try
            {
                playoutSlots.ArmElement(elementPath, channelName, profile.Name, true);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void UnArmChannel(string channelName)
        {
            try
            {
                // Like the other arm and fire calls, this is scoped by the profile's name.
                playoutSlots.UnArmChannel(channelName, profile.Name);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void UnArmElement(string elementPath)
        {
            try
            {
                // Clears a single armed element by its path, again within this profile.
                playoutSlots.ClearElement(profile.Name, elementPath);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void UnArmAll()
        {
            try
            {
                playoutSlots.ClearAll(profile.Name);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void InitializeAllArmed()
        {
            try
            {
                playoutSlots.InitializeAll(profile.Name);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void FireChannel(string channelName, string command, bool shouldAutoClear)
        {
            try
            {
                // The command and the auto-clear flag are passed through unchanged.
                playoutSlots.FireChannel(channelName, profile.Name, command, shouldAutoClear);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void FireAll(string command, bool shouldAutoClear)
        {
            try
            {
                // Same as FireChannel, but for every channel of this profile.
                playoutSlots.FireAll(profile.Name, command, shouldAutoClear);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void ReinitialiseTransitionVideoHandlers()
        {
            try
            {
                profile.Handlers.ReinitialiseTransitionVideoHandlers();
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void SetExternalCursor(string path)
        {
            try
            {
                // The path is stored on the profile without any check.
                profile.ExternalCursor = path;
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }
        #endregion

		/// <summary>
		/// Kept apart from other exceptions so that CleanupChannel can catch the failures of
		/// CheckChannel alone; outside this class it is seen only as an Exception.
		/// </summary>
		private class ChannelException : Exception
		{
			public ChannelException(string message) : base(message)
			{
			}
		}

		#region Utilities

		// this is what can be sent in for the channel name
		private static void CheckChannel(string channel, IEnumerable<ChannelModel> channels, bool allowNull)
		{
			// A null or empty name either throws or, when allowed, counts as valid and skips the
			// lookup.
			if (string.IsNullOrEmpty(channel))
			{
				ThrowIfNullNotAllowed(allowNull);
				return;
			}
			// All over an empty list is true, so with no channels defined, any non-empty name
			// throws.
			if ( channels.All(ch => ch.Name != channel))
			{
				throw new ChannelException("The given channel " + channel + " is not a defined channel.");
			}
		}

		// this is what can be sent in for the channel name
		private static void CheckChannel(string channelName, IEnumerable<Channel> channels, bool allowNull, bool allowNoOutputs)
		{
			if (string.IsNullOrEmpty(channelName))
			{
				ThrowIfNullNotAllowed(allowNull);
				return;
			}

			// Unlike the overload above, this finds the channel itself, so its Outputs count can
			// be checked.
			var channel = channels.FirstOrDefault(ch => ch.Name == channelName);
			if (channel == null)
			{
				throw new ChannelException("The given channel " + channelName + " is not a defined channel.");
			}
			// Outputs are checked only when allowNoOutputs is false; CleanupChannel is the one
			// caller shown that passes false.
			if (!allowNoOutputs && channel.Outputs.Count == 0)
			{
				throw new ChannelException("The given channel " + channelName + " does not have any outputs.");
			}
		}

		private static void ThrowIfNullNotAllowed(bool allowNull)
		{
			if (!allowNull)
			{
				throw new ChannelException("A channel name must be specified.");
			}
		}

		private static string[] GetHostList(string hostList)
		{
			// Splits on space, comma or semicolon, so "a,b;c" gives three hosts; null or empty
			// input gives an empty array.
			return !string.IsNullOrEmpty(hostList) 
				? hostList.Split(' ', ',', ';') 
				: new string[0];
		}

		private static void TriggerLastElementChanged(Channel channel, IEnumerable<ILastElementChangedListener> listeners)
		{
			// A null channel comes from ProfilePropertyChanged when the program or preview is
			// cleared; listeners then get an empty name and an empty element.
			var name = channel == null ? string.Empty : channel.Name;
			var lastElement = channel == null ? string.Empty : channel.LastElement;
			foreach (var listener in listeners)
			{
				listener.LastElementChanged(name, lastElement);
			}
		}

		private static void TriggerStatusChanged(Channel channel, IEnumerable<IChannelStatusListener> listeners)
		{
			foreach (var listener in listeners)
			{
				// The channel must be non-null here, which HandleStatusChanged ensures by passing
				// the sender it has cast.
				listener.ChannelStatusChanged(channel.Name, channel.StatusString);
			}
		}

		private void RegisterPropertyChangedListener(IEnumerable<Channel> channelList)
		{
			foreach (var channel in channelList)
			{
				// Each channel must be subscribed once, because subscribing twice would deliver
				// each change twice; UnRegisterPropertyChangedListener undoes it.
				channel.PropertyChanged += ChannelPropertyChanged;
			}
		}

		private void UnRegisterPropertyChangedListener(IEnumerable<Channel> channelList)
		{
			foreach (var channel in channelList)
			{
				channel.PropertyChanged -= ChannelPropertyChanged;
			}
		}

		#endregion

		#region Find Methods

		private Channel FindChannel(string channel)
		{
			// Null or empty gives ArgumentNullException and an unknown name gives
			// ArgumentException, so callers can use the result without a null check.
			if (string.IsNullOrEmpty(channel))
			{
				throw new ArgumentNullException("channel", "A channel name must be specified.");
			}
			var c = profile.Channels.FirstOrDefault(ch => ch.Name == channel);
			if (c == null)
			{
				throw new ArgumentException("Channel " + channel + " doesn't exist.", "channel");
			}
			return c;
		}

		private VizHandler FetchVizHandler(string host)
		{
			// Takes the first Viz handler whose Host matches exactly; otherwise it creates one and
			// sets its Host.
			var handler = profile.Handlers.VizHandlers.FirstOrDefault(h => h.Host == host);
			if (handler == null)
			{
				handler = profile.Handlers.CreateVizHandler();
				handler.Host = host;
			}
			return handler;
		}

		private VizAndVideoHandlerBase FetchVideoHandler(string host)
		{
			var handler = profile.Handlers.VideoHandlers.FirstOrDefault(h => h.Host == host);
			if (handler == null)
			{
				handler = profile.Handlers.CreateVizVideoHandler();
				handler.Host = host;
			}
			return handler;
		}

		#endregion

		private void ChannelsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Only Add and Remove change subscriptions; Replace, Move and Reset leave them as they
			// are.
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					RegisterPropertyChangedListener(e.NewItems.OfType<Channel>());
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					UnRegisterPropertyChangedListener(e.OldItems.OfType<Channel>());
					break;
			}
		}

		#region ChannelPropertyChanged

		private void ChannelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Senders that are not a Channel are ignored.
			var channel = sender as Channel;
			if (channel == null)
			{
				return;
			}

			// Property names are matched as literal strings, so renaming either property would
			// silently stop these notifications.
			switch (e.PropertyName)
			{
				case "LastElement":
					HandleLastElementChanged(channel);
					break;
				case "StatusString":
					HandleStatusChanged(channel);
					break;
			}
		}

		private void HandleLastElementChanged(Channel channel)
		{
			// A channel that is both the program and the preview notifies both lists, and then its
			// own per-channel listeners.
			if (channel.IsVizProgram)
			{
				TriggerLastElementChanged(channel, programLastElementListeners);
			}
            if (channel.IsVizPreview)
            {
                TriggerLastElementChanged(channel, previewLastElementListeners);
            }
		    if (!lastElementListeners.ContainsKey(channel.Name))
			{
				return;
			}
			// The list is copied first, so a listener that adds or removes listeners for this
			// channel during its callback does not change the list being looped over.
			var listeners = new List<ILastElementChangedListener>(lastElementListeners[channel.Name]);
			TriggerLastElementChanged(channel, listeners);
		}

		private void HandleStatusChanged(Channel channel)
		{
			if (channel.IsVizProgram)
			{
				TriggerStatusChanged(channel, programChannelStatusListeners);
			}
		}

		#endregion

        #region ProfilePropertyChanged

        private void ProfilePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "VizProgram":
                    // An empty program name sends null, so listeners get empty strings; a name not
                    // among profile.Channels makes FindChannel throw inside this event handler.
                    TriggerLastElementChanged(string.IsNullOrEmpty(profile.VizProgram) ? null : FindChannel(profile.VizProgram), programLastElementListeners);
                    break;
                case "VizPreview": 
                    TriggerLastElementChanged(string.IsNullOrEmpty(profile.VizPreview) ? null : FindChannel(profile.VizPreview), previewLastElementListeners);
                    break;
            }
        }
        #endregion

        #region VizCommandSchedulerAnswerAvailable

        private void VizCommandSchedulerAnswerAvailable(VizCommandScheduler scheduler)
        {
            // Requests from SendVizCommandToChannel have no entry here, so only the cleanup after
            // this block runs for them.
            if (handlerMap.ContainsKey(scheduler.ReqId))
            {
                var handler = handlerMap[scheduler.ReqId];
                // The listener is called before its entry is removed, and the COM object is
                // released only after this class stops holding it.
                handler.ReceivedResponse(scheduler.ReqId, scheduler.Answer);
                handlerMap.Remove(scheduler.ReqId);
                if (Marshal.IsComObject(handler))
                {
                    Marshal.ReleaseComObject(handler);
                }
            }
            vizCommands.Remove(scheduler.ReqId);
            // Unsubscribing lets this module stop receiving further answers from a scheduler that
            // has already been handled.
            scheduler.AnswerAvailable -= VizCommandSchedulerAnswerAvailable;
        }

        #endregion

        void Timer_Tick(object sender, EventArgs e)
        {
			// This drops the list's references to every scheduler so far, answered or not, and
			// leaves vizCommands and handlerMap as they are.
			vizCommandSchedulers.Clear();
        }

	}
}
