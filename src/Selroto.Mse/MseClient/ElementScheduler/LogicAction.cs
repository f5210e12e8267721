using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Selroto.Mse.Profile;
using Selroto.Mse.Playlist;

namespace Selroto.Mse.MseClient.ElementScheduler
{
    /// <summary>
    /// Represents what path and context variables to schedule with to perform an action on a playlist entry.
    /// </summary>
    public class LogicAction
    {
        /// <summary>
        /// Select a profile for this action to be scheduled with.
        /// </summary>
        private Profile.Profile profile;

        /// <summary>
        /// Contains context variables used when scheduling action.
        /// </summary>
        readonly Dictionary<string, string> cm = new Dictionary<string, string>();

        /// <summary>
        /// Creates an action with no path to schedule.
        /// </summary>
        public LogicAction()
        {
        }

        /// <summary>
        /// Creates a copy of another logic action.
        /// </summary>
        public LogicAction(LogicAction other)
        {
            // Command, Channel, Concept and the effects live in the context dictionary, so copying
            // it copies them; the XElement is shared, not cloned.
            AddContextVariables(other.ContextVariables);
            SchedulePath = other.SchedulePath;
            ScheduleXml = other.ScheduleXml;
            Profile = other.Profile;
            PlaylistEntry = other.PlaylistEntry;
            OriginPath = other.OriginPath;
        }

        /// <summary>
        /// Returns the dictionary of the context variables used when scheduling this action.
        /// </summary>
        public Dictionary<string, string> ContextVariables
        {
            get { return cm; }
        }

        /// <summary>
        /// What resource path to schedule with.
        /// </summary>
        public string SchedulePath { get; set; }

        public XElement ScheduleXml { get; set; }

        /// <summary>
        /// What command to schedule the path with.
        /// </summary>
        public string Command
        {
            // Reads of unset variables return an empty string, never null.
            get { return GetContextVariable("command"); }
            set
            {
                AddContextVariable("command", value);
            }
        }

        public string Channel
        {
            get { return GetContextVariable("channel"); }
            set
            {
                AddContextVariable("channel", value);
            }
        }

        /// <summary>
        /// Which concept to schedule with.
        /// </summary>
        public String Concept
        {
            get { return GetContextVariable("alternative_concept"); }
            set
            {
                AddContextVariable("alternative_concept", value);
            }
        }

        /// <summary>
        /// Gets or sets the graphic variant.
        /// </summary>
        public String Variant
        {
            get { return GetContextVariable("alternative_variant"); }
            set
            {
                AddContextVariable("alternative_variant", value);
            }
        }

        /// <summary>
        /// What transition to use when scheduling command.
        /// </summary>
        public string SceneEffect
        {
            get { return GetContextVariable("transition"); }
            set { AddContextVariable("transition", value); }
        }

        /// <summary>
        /// What video effect to use when scheduling command.
        /// </summary>
        public string VideoEffect
        {
            get { return GetContextVariable("effect"); }
            set { AddContextVariable("effect", value); }
        }

        /// <summary>
        /// Gets or sets the effect duration for this action.
        /// </summary>
        public string EffectDuration
        {
            get { return GetContextVariable("effect_duration"); }
            set { AddContextVariable("effect_duration", value); }
        }

        /// <summary>
        /// The profile the action should be scheduled with.
        /// </summary>
        public Profile.Profile Profile
        {
            get { return profile; }
            set
            {
                profile = value;
                // A null profile removes the "profile" key so no stale path is scheduled.
                if (profile != null)
                    AddContextVariable("profile", profile.Path);
                else
                    cm.Remove("profile");
            }
        }

        /// <summary>
        /// The playlist entry affected by this action.
        /// </summary>
        public PlaylistEntry PlaylistEntry { get; set; }

        /// <summary>
        /// Gets or sets the path the ScheduleAction instruction was loaded from.
        /// </summary>
        public string OriginPath { get; set; }

        /// <summary>
        /// Adds a context variable to be scheduled with this action.
        /// </summary>
        /// <param name="key">What context variable name to use.</param>
        /// <param name="value">What context variable value to use.</param>
        public void AddContextVariable(string key, string value)
        {
            // Overwrites any existing value, so the last writer for a key wins.
            cm[key] = value;
        }

        /// <summary>
        /// Adds multiple context variables by using a dictionary
        /// </summary>
        /// <param name="contextVariables">Dictionary with the context variables and their values.</param>
        public void AddContextVariables(IDictionary<string, string> contextVariables)
        {
            foreach (KeyValuePair<string, string> cv in contextVariables)
            {
                cm[cv.Key] = cv.Value;
            }
        }

        public void AddEnvironment(IDictionary<string, string> environment)
        {
            foreach (KeyValuePair<string, string> cv in environment)
            {
                // Entries with an empty key or value are ignored rather than clearing a variable.
                if (cv.Key != String.Empty && cv.Value != String.Empty)
                {
                    // Keys are namespaced, e.g. "variant" becomes "alternative_variant", matching
                    // the Variant property; already-prefixed keys are kept as given.
                    var key = (cv.Key.StartsWith("alternative_")) ? cv.Key : "alternative_" + cv.Key;
                    AddContextVariable(key, cv.Value);
                }
            }
        }

        private string GetContextVariable(string key)
        {
            if (cm.ContainsKey(key) == false)
                return String.Empty;
            return cm[key];
        }
    }
}
