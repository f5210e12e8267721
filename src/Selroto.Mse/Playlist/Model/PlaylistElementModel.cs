/*
 * Connects an element to its playlist and decides which commands the scheduler may receive for it.
 * Init stores the playlist, registers the element's master template with it and listens to the
 * element's own property changes, so a template assigned later is registered too; UnInit reverses
 * the registration and the listener. PlaylistEntryFactory turns parsed nodes into playlist model
 * objects by tag, and any node whose parser path names a master templates section becomes a master
 * template model.
 */
using System.ComponentModel;
using System.Linq;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Mse.Vdf;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Mse.Playlist.Model
{
    public class PlaylistElementModel : ElementModel, IPlaylistModelEntry
    {
        public PlaylistModel Playlist { get; private set; }

        /// <summary>
        /// If the template is null at this point, registration waits until a MasterTemplate change
        /// reaches PlaylistElement_PropertyChanged.
        /// </summary>
        public void Init(PlaylistModel playlist)
        {
            Playlist = playlist;
            if (MasterTemplate != null)
            {
                Playlist.RegisterMasterTemplate(MasterTemplate);
            }
            PropertyChanged += PlaylistElement_PropertyChanged;
        }

        /// <summary>
        /// Unregisters the current MasterTemplate only when a playlist was set, and removes the
        /// handler; Playlist itself stays assigned.
        /// </summary>
        public void UnInit()
        {
            if (Playlist != null)
            {
                Playlist.UnregisterMasterTemplate(MasterTemplate);
            }
            PropertyChanged -= PlaylistElement_PropertyChanged;
        }

        /// <summary>
        /// A set of controlls commands which are defined as allowed to be passed to the scheduler service.
        /// 
        /// Typically these commands perform some operation at a specific time, as determined by a scheduler.
        /// </summary>
        private readonly string[] supportedScheduleCommands =
            {
                "take",
                "read",
                "out",
                "cue",
                "prepare",
                "cut",
                "continue",
                "update",
                "clear_read",
            };

        /// <summary>
        /// Checks if the command is part of the schedule supported commands list
        /// </summary>
        /// <returns>True when supported, false otherwise</returns>
        public bool SupportsScheduleCommand(string command)
        {
            // Matching is exact and case-sensitive, so "take" passes and "Take" does not.
            // "cue_append" passes only when Type is "image".
            return supportedScheduleCommands.Contains(command) || (IsImage && command == "cue_append");
        }

        public override string ToString()
        {
            // String conversions of the element show its Name.
            return Name;
        }

        void PlaylistElement_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // if master template was changed after Init call - need to update registered concepts
            if (args.PropertyName == "MasterTemplate" && MasterTemplate != null && Playlist != null)
            {
                // Registers only when the change comes after Init with both a playlist and a
                // non-null template present.
                Playlist.RegisterMasterTemplate(MasterTemplate);
            }
        }
    }


    public class PlaylistEntryFactory : IElementFactoryEx
    {
        public object CreateElement(VdomParser xmlParser)
        {
            // The path is checked before the tag, so a node whose path contains "mastertemplates"
            // or "master_templates" becomes a master template model whatever its tag.
            if (xmlParser.Path.Contains("mastertemplates") || xmlParser.Path.Contains("master_templates"))
            {
                return new PlaylistMasterTemplateModel();
            }

            switch (xmlParser.NodeTag)
            {
                // "group" and "sequence" share PlaylistGroupModel.
                case "group":
                case "sequence":
                    return new PlaylistGroupModel();
                case "ref":
                    return new PlaylistRefModel();
                case "element":
                    return new PlaylistElementModel();
                case "video":
                    return new PlaylistVideoModel();
                case "section":
                    return new PlaylistSectionModel();
                case "viz":
                    return new PlaylistVizCommandModel();
                // Unrecognized tags give an UnknownEntryModel rather than null.
                default:
                    return new UnknownEntryModel();
            }
        }

        /// <summary>
        /// Picks the type from the tag alone, with no path check, so a node under a master
        /// templates path maps by its tag here.
        /// </summary>
        public System.Type GetElementType(VdomParser xmlParser)
        {
            switch (xmlParser.NodeTag)
            {
                case "group":
                    return typeof(PlaylistGroupModel);
                case "sequence":
                    return typeof(PlaylistGroupModel);
                case "ref":
                    return typeof(PlaylistRefModel);
                case "element":
                    return typeof(PlaylistElementModel);
                case "video":
                    return typeof(PlaylistVideoModel);
                case "section":
                    return typeof(PlaylistSectionModel);
                case "viz":
                    return typeof(PlaylistVizCommandModel);
                default:
                    return typeof(UnknownEntryModel);
            }
        }
    }
}
