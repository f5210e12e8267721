using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Selroto.Utilities.Logging;
using Selroto.Mse.Playlist;
using Selroto.Mse.Profile;

namespace Selroto.Mse.MseClient.ElementScheduler
{
	/// <summary>
	/// Takes an element from a playlist on which an mse command is performed and executes the mse command on
	/// that element, also scheduling the command to the enabled MSE-clients if schedule is triggered.
	/// </summary>
	public class ElementScheduler
	{
		/// <summary>
		/// The Model-side connection to the MSE.
		/// </summary>
		readonly MseConnection mse;

		/// <summary>
		/// The profiles available on our server
		/// </summary>
		readonly Profile.Profiles profiles;

		/// <summary>
		/// LogicActions are stored here until they are scheduled. They will be reused if a read-command is performed.
		/// </summary>
		readonly Dictionary<string, LogicAction> previouslyScheduledActions = new Dictionary<string, LogicAction>();

		/// <summary>
		/// Creates an ElementScheduler that executes mse-commands to an MSE and schedules these mse-commands to the 
		/// available clients.
		/// </summary>
		/// <param name="mseConnection">Connection to the Mse</param>
		public ElementScheduler(MseConnection mseConnection)
		{
			mse = mseConnection;
			profiles = Profile.Profiles.Create(mseConnection);
		}

        /// <summary>
        /// Gets or sets the last read element. Successfully scheduled read-commands will update the last read element.
        /// </summary>
        public PlaylistEntry LastReadElement { get; set; }

		/// <summary>
		/// Performs an mse-command on the content of a PlaylistEntry, schedules this command to the enabled clients.
		/// </summary>
		/// <param name="entry">Element to perform operation on</param>
		/// <param name="command">Which mse command to perform on the element</param>
		/// <param name="contextVariables">Context variables to use when scheduling, is a dictionary mapping context variable as key to the context variable value</param>
		public void SchedulePlaylistEntry(PlaylistEntry entry, string command, IDictionary<string, string> contextVariables = null)
		{			
			// Without a profile only "read" may go ahead, since a read still records
			// LastReadElement and can run as a local read that never reaches the MSE.
			if (entry.Playlist.CurrentProfile == null && command != "read")
			{
				return;
			}
					
			// Check if the Entry supports the command recieved.
            if (!entry.SupportsScheduleCommand(command))
            {
                AppLog.Error("The command \"{0}\" is not supported on entry {1}", command, entry.Name);
                return;
            }
			
			// Warning comes before the action is built so unavailable entries are still scheduled;
			// the log is informational only.
			WarnOnUnavailable(entry, command);

			// Generate the logic action to use when scheduling.
		    LogicAction logicAction = GenerateLogicAction(entry, command);

			// Schedule information such as which graphic sets to load with element, if any.
			if (contextVariables != null && contextVariables.Count > 0)
				logicAction.AddContextVariables(contextVariables);

			// Caller-supplied context variables are applied after GenerateLogicAction, so they
			// override the transition, effect, concept and preview values it set.
			ScheduleAction(logicAction);
		}

		/// <summary>
		/// Schedules the logic action by its path, or by its xml if it has no path.
		/// </summary>
		/// <param name="logicAction">The action to schedule.</param>
		public void ScheduleAction(LogicAction logicAction) {
			
			bool scheduleCommandSuccessful = false;
			
			if (!String.IsNullOrEmpty(logicAction.SchedulePath)) {
				scheduleCommandSuccessful = SchedulePath(logicAction);
			}
			else if (logicAction.ScheduleXml != null) {
				scheduleCommandSuccessful = ScheduleXml(logicAction);
			}

			if (scheduleCommandSuccessful) {
				// Only successful schedules are remembered, keyed by command, so a later command
				// of the same name replaces the earlier action.
				previouslyScheduledActions[logicAction.Command] = logicAction;
			}
		}

		/// <summary>
		/// Schedules XML with the specified command
		/// </summary>
		/// <param name="xml">Xml to schedule.</param>
		/// <param name="command">What command to use when scheduling</param>
		/// <param name="originPath">What file the xml was loaded from.</param>
		/// <param name="contextMap">Context variables to apply when scheduling. Any variable in context will overwrite the environment
		/// and profile variables when scheduling.</param>
		public void ScheduleElementXml(XElement xml, string command, string originPath, IDictionary<string, string> contextMap = null)
		{
			// Uses the active profile of the server rather than a playlist's current profile,
			// since XML has no playlist entry.
			LogicAction logicAction = new LogicAction {
				Profile = profiles.ActiveProfile,				
				Command = command,
				ScheduleXml = xml,
				OriginPath = originPath
			};

			if (contextMap != null)
				logicAction.AddContextVariables(contextMap);

			ScheduleAction(logicAction);
		}
        
		/// <summary>
		/// Returns LogicAction performed on the playlist entry. Instead of giving a fresh Logic Action, it uses the original on and
		/// modifies it so that the context variables is still used when performing new action.
		/// </summary>
		/// <param name="prevCommand">Previous command performed on entry</param>
		/// <param name="newCommand">New command that will be performed on entry after returning logic action</param>
		/// <returns>Returns a LogicAction, or a copy of LogicAction if newCommand is empty string or null</returns>
		public LogicAction GetPreviousLogicAction(string prevCommand, string newCommand = "")
		{
			// Returns null when no action was stored under prevCommand, so callers must check the
			// result.
			if (previouslyScheduledActions.ContainsKey(prevCommand))
			{
				if (String.IsNullOrEmpty(newCommand))
				{
					// Whatever the previous command is, return a copy of its schedule-information and discard the rest.
					return new LogicAction(previouslyScheduledActions[prevCommand]);
				}

				LogicAction previousLogicAction = previouslyScheduledActions[prevCommand];

			    // XML-scheduled actions have no entry to regenerate from, so the copy keeps every
			    // context variable, including previews.
			    if (previousLogicAction.PlaylistEntry == null)
			    {
                    // No playlist so copy all context variables.
			        return new LogicAction(previousLogicAction) {Command = newCommand};
                }
				// Regenerating from the entry picks up its current transitions, channel and
				// profile before the old non-local variables are layered on top.
				LogicAction logicAction = GenerateLogicAction(previousLogicAction.PlaylistEntry, newCommand);

				// Load non-element specific information, such as concept and profile-path
				foreach (KeyValuePair<string, string> contextVar in previousLogicAction.ContextVariables)
				{
					string key = contextVar.Key;
                    // "command" is skipped so the new command set by GenerateLogicAction is not
                    // overwritten by the old one.
                    if (key == "command" || key == "video_preview" || key == "viz_preview")
                    {
                        // Commands, viz- and video preview paths are local context-variables not used when scheduling. Therefore do not apply them to the logicAction here.
                        continue;
                    }
                    logicAction.AddContextVariable(contextVar.Key, contextVar.Value);
				}

				return logicAction;
			}

			// Couldn't find information about the previous command, was it previously performed?
			return null;
		}

        protected static bool IsLocalReadCommand(IDictionary<string, string> contextMap)
        {
            // Throws KeyNotFoundException if "command" is absent; every LogicAction built here
            // sets Command, so the key is present in normal use.
            return contextMap["command"] == "read" &&
                   !contextMap.ContainsKey("viz_preview") && !contextMap.ContainsKey("video_preview");
        }
        
        protected virtual bool SchedulePath(LogicAction logicAction)
        {
            // A read with no preview target is local only and is not sent, yet still counts as
            // successful so it is remembered for reuse.
            if (!IsLocalReadCommand(logicAction.ContextVariables))
            {
                mse.Schedule(logicAction.SchedulePath, String.Empty, logicAction.ContextVariables);
            }
            return true;
        }

        protected virtual bool ScheduleXml(LogicAction logicAction)
        {
            mse.ScheduleXml(logicAction.ScheduleXml, logicAction.ContextVariables);
            return true;
        }

		static void WarnOnUnavailable(PlaylistEntry entry, String command)
		{
			// Null availability is shown as "0%", e.g. 0.456 becomes "46%" after rounding.
			string entryAvailability = entry.Available == null
										? "0%"
										: String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}%", Math.Round(entry.Available.Value * 100));

			// Warn that entry did not have 100% load when performing some important commands.
		    if (entry.Available >= 1)
		        return;
            // A null availability also reaches here, because a lifted comparison with null is
            // false.
            switch (command)
            {
                case "take":
                    {
                        AppLog.Warning("Performed operation {0} on element '{1}' while availability was at {2}.", command, entry.Description, entryAvailability);
                        break;
                    }
                case "read":
                    {
                        // Read warnings are limited to active playlists, or entries with no
                        // playlist.
                        if (entry.Playlist == null || entry.Playlist.IsActive)
                            AppLog.Warning("The currently read element '{0}' is only {1} available. On air operations like take or arm-and-fire will fail unless it becomes 100% available.", entry.Description, entryAvailability);
                        break;
                    }
            }
		}


        private LogicAction GenerateLogicAction(PlaylistEntry entry, string command)
        {
            LogicAction logicAction = new LogicAction
            {
                Profile = entry.Playlist.CurrentProfile,
                Command = command,
                SchedulePath = entry.Path,
                PlaylistEntry = entry
            };
			
            if (!string.IsNullOrEmpty(entry.Concept))
            {
                logicAction.Concept = entry.Concept;
            }
            // Images take a video effect below instead of a scene transition.
            if (entry.IsElement && !entry.IsImage)
            {
                logicAction.SceneEffect = 
                        !String.IsNullOrEmpty(entry.Model.Effect) ?
                        entry.Model.Effect : entry.Playlist.PlaylistTransitions.GetDefaultSceneEffectPath();
            }
            if ((entry.IsVideo || entry.IsVideoComposite || entry.IsImage) && !string.IsNullOrEmpty(entry.Model.EffectPath))
            {
                // Set video transition.
                logicAction.VideoEffect = entry.Model.EffectPath;
            }
            // Fallback for the branch above: runs only when the entry has no effect path of its
            // own, and adds the default duration too.
            if (!string.IsNullOrEmpty(entry.Model.EffectPath) == false && (entry.IsVideo || entry.IsVideoComposite || entry.IsImage))
            {
                Transition defaultTransition = entry.Playlist.PlaylistTransitions.ResolveDefaultVideoTransition();
                if(defaultTransition != null)
				{
                    logicAction.VideoEffect = defaultTransition.Path;
                    logicAction.EffectDuration = defaultTransition.Duration;
                }
            }

            // clear_read gets the same preview routing as read and never a playout channel.
            if (command == "read" || command == "clear_read")
            {
                // Schedule Read to preview if one is selected.
                LastReadElement = entry;
                // Video entries go to the video preview and all others to the viz preview; these
                // keys mark a read as non-local in IsLocalReadCommand.
                if (entry.Playlist.CurrentProfile != null)
                {
                    if (entry.IsVideo)
                    {
                        if (!string.IsNullOrEmpty(entry.Playlist.CurrentProfile.VideoPreview))
                            logicAction.AddContextVariable("video_preview", entry.Playlist.CurrentProfile.VideoPreview);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(entry.Playlist.CurrentProfile.VizPreview))
                            logicAction.AddContextVariable("viz_preview", entry.Playlist.CurrentProfile.VizPreview);
                    }
                }
            }
			else if (entry.IsElement && entry.Channel != Playlist.Playlist.PROGRAM) {
				logicAction.Channel = entry.PlayoutChannel;
			}

            return logicAction;
        }
    }
}
