/*
 * Schedules playout actions on an MSE connection. Playout slot commands are sent as a small XML
 * document, and Viz commands are wrapped in VizCommandScheduler objects. Clear and cleanup
 * requests schedule fixed logic paths, passing a context map of channel, profile and show values.
 * Clearing has two routes, chosen by a flag that the constructor asks MSE to set depending on
 * whether the newer clear logic path exists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Model;

namespace Selroto.Mse.Profile {
    public class ProfileMseLogic {
        private readonly MseConnection mse;

        /// <summary>
        /// Written by the IsPathExisting callback started in the constructor. Until that callback
        /// sets it, the field keeps its default false and clears take the old route.
        /// </summary>
        private bool useNewClearLogic;

        public ProfileMseLogic(MseConnection mse) {
            this.mse = mse;
            CheckLogicExists();
        }

        public void SchedulePlayoutSlotsAction(string action, string elementPath, string profileName, string channelName, string command) {
            var playoutSlots = BuildPlayoutSlotsXml(action, profileName, channelName, elementPath, command);
            mse.ScheduleXml(playoutSlots, null);
        }

        public VizCommandScheduler ScheduleVizCmdOnChannel(string profilePath, string channel, string cmd) {
            return new VizCommandScheduler(mse, profilePath, channel, cmd, 0);
        }

        public VizCommandScheduler ScheduleVizCmdOnHandler(string handler, string cmd) {
            return new VizCommandScheduler(mse, handler, cmd, 0);
        }

        public void ScheduleClearForChannel(string profilePath, string channel) {
            // The clear routes read the target under the key "channel", while the cleanup methods
            // below use "viz", "viz_program" and "viz_preview" instead.
            var contextMap = new Dictionary<string, string> {
                {"channel", channel}, {"profile", profilePath}
            };
            if(useNewClearLogic) {
                ScheduleClearForChannelNew(contextMap);
            }
            else {
                ScheduleClearForChannelOld(contextMap);
            }
        }

        public void ScheduleCleanupForChannel(string profilePath, string channel) {
            var contextMap = new Dictionary<string, string> {
                {"viz", channel}, {"profile", profilePath}
            };
            mse.Schedule(CleanupPath, string.Empty, contextMap);
        }

        public void ScheduleCleanupForShow(string profilePath, string programChannel, string previewChannel, string showPath) {
            var contextMap = new Dictionary<string, string> {
                {"show", showPath}, {"profile", profilePath}
            };
            // Program and preview keys are added only when a name is given, so a show cleanup with
            // both empty sends just show and profile.
            if(!string.IsNullOrEmpty(programChannel)) {
                contextMap["viz_program"] = programChannel;
            }
            if( !string.IsNullOrEmpty( previewChannel ) ) {
                contextMap["viz_preview"] = previewChannel;
            }
            mse.Schedule(CleanupShowPath, string.Empty, contextMap);
        }

        internal static readonly string CleanupShowPath = "/logic/element/viz_cleanup_for_show";
        internal static readonly string CleanupPath = "/logic/element/viz_cleanup";
        /// <summary>
        /// Built once per process from the machine name, so different machines write to different
        /// temporary clear nodes.
        /// </summary>
        internal static readonly string OldClearPath = "/temp/temp" + Environment.MachineName + "/clear_channel";
        internal static readonly string NewClearPath = "/logic/clear/clear_channel";

        /// <summary>
        /// Parameters arrive in profile, channel, element order, unlike the public caller's
        /// element-first order. Children are emitted as action, profile, channel, element, command.
        /// For example, action "cue" with a null command gives playout_slots whose command child is
        /// take.
        /// </summary>
        private static XElement BuildPlayoutSlotsXml(string action, string profileName, string channelName, string elementPath, string command) {
            if(string.IsNullOrEmpty(command)) {
                command = "take";
            }
            var actionElement = new XElement("action", action);
            var profileElement = new XElement("profile", profileName);
            var channelElement = new XElement("channel", channelName);
            var elementElement = new XElement("element", elementPath);
            var commandElement = new XElement("command", command);

            return new XElement("playout_slots", actionElement, profileElement, channelElement, elementElement, commandElement);
        }

        private void CheckLogicExists() {
            mse.IsPathExisting( NewClearPath, value => useNewClearLogic = value );
        }

        private  void ScheduleClearForChannelNew(IDictionary<string, string> contextMap) {
            mse.Schedule(NewClearPath, string.Empty, contextMap);
        }

        private void ScheduleClearForChannelOld( IDictionary<string, string> contextMap ) {
            // The node must exist before its content is replaced. The forked exec entry is written
            // next and only then scheduled, so the scheduled run uses the freshly written content.
            mse.EnsurePathExists(OldClearPath);

            // Builds an entry named clear_channel holding a forked_exec that runs
            // /logic/clear/all_viz_layers at zero timecode. Its execution_group is taken from the
            // context variable channel supplied when scheduling.
            var referenceElement = new XElement("relative", new XElement("ref", new XAttribute("timecode", "0:0:0:0"), "/logic/clear/all_viz_layers"));
            var parameter = new XElement("entry", new XAttribute("name", "execution_group"), new XElement("var", "channel"));
            var forkedExec = new XElement("entry", new XAttribute("name", "clear_channel"), new XElement("forked_exec", parameter, referenceElement));

            mse.ReplaceWithXml(OldClearPath, forkedExec.ToString());
            mse.Schedule(OldClearPath, string.Empty, contextMap);
        }
    }
}
