/*
 * Models a master template entry read from XML for use in playlists.
 * MasterTemplatePlaylistEntryFactory creates no object for a "group" tag or a "client_settings"
 * node and a new PlaylistMasterTemplateModel otherwise, while its GetElementType always reports
 * that model type. The model adds keywords and a live-update flag. It falls back from its own
 * template description to the first scene's, and a playlist attaches to it through Init. It checks
 * schedule commands against a fixed set and resolves a scene path when it has exactly one scene
 * selector. SchemaField only binds a "type" value.
 */
namespace Selroto.Mse.Playlist.Model
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using MseClient.Common;
    using MseClient.XmlBindings;
    using MseClient.XmlParser;
    using ShowStructure;
    using Selroto.Vdf.Modeling;

    public class MasterTemplatePlaylistEntryFactory : IElementFactoryEx
    {
        public object CreateElement(VdomParser xmlParser)
        {
            if (xmlParser.NodeTag == "group" || xmlParser.NodeName == "client_settings") return null;
            return new PlaylistMasterTemplateModel();
        }
        public System.Type GetElementType(VdomParser xmlParser)
        {
            return typeof(PlaylistMasterTemplateModel);
        }
    }

    internal class PlaylistMasterTemplateModel : MasterTemplateModel, IPlaylistModelEntry, INotifyPropertyChanged, IDispatcherControlRelay
    {
        public PlaylistModel Playlist { get; set; }

        // Pool of schedule commands supported by playlist entries
        private readonly string[] supportedScheduleCommands = new[] { "take", "read", "out", "cue", "prepare", "cut", "continue", "update" };

        private string keywords;
        private bool hasLiveUpdateSupport;

        [Bind("keywords")]
        public string Keywords
        {
            get { return keywords; }
            set { this.Set(ref keywords, value, () => Keywords); }
        }

        /// <summary>
        /// BindExists makes this true when a "live_update" sub-path is present, rather than reading
        /// any value from it.
        /// </summary>
        [BindExists(SubPath = "live_update")]
        public bool HasLiveUpdateSupport
        {
            get { return hasLiveUpdateSupport; }
            set { this.Set(ref hasLiveUpdateSupport, value, () => HasLiveUpdateSupport); }
        }

        public override string Description {
            get {
                // A null or empty TemplateDescription falls through to the first scene info's
                // description, and to an empty string when there is no scene info.
                if (!string.IsNullOrEmpty(TemplateDescription))
                    return TemplateDescription;
                var firstSceneInfo = GetFirstSceneInfo();
                return firstSceneInfo != null ? firstSceneInfo.TemplateDescription : string.Empty;
            }
        }

        public void Init(PlaylistModel playlist)
        {
            Playlist = playlist;
        }

        /// <summary>
        /// Does nothing, so the Playlist reference set by Init remains after UnInit.
        /// </summary>
        public void UnInit()
        {
        }

        public bool SupportsScheduleCommand(string command)
        {
            // Matching is exact and case-sensitive: "take" is supported, but "Take" is not.
            return System.Linq.Enumerable.Contains(supportedScheduleCommands, command);
        }

        internal string ResolveScenePath(IDictionary<string, string> context)
        {
            var scenePath = string.Empty;
            // Only exactly one selector is resolved; with zero or several selectors the result is
            // an empty string.
            if (SceneSelectors.Count == 1)
            {
                var sceneSelectorModel = SceneSelectors[0];
                var selector = new SceneSelectorResolver(sceneSelectorModel.LayerAlternative);
                foreach (var alternative in sceneSelectorModel.Alternatives)
                    selector.Add(alternative);
                // The context plus the default and required alternatives pick one scene; a null
                // result also yields an empty path.
                var sceneInfo = selector.ResolveSceneInfo(context, DefaultAlternatives, RequiredAlternatives);
                scenePath = sceneInfo == null ? string.Empty : sceneInfo.SceneInfo.ScenePath;
            }
            return scenePath;
        }
    }

    public class SchemaField : VdomNodeBase
    {
        private string type;
        [Bind("type")]
        public string Type
        {
            get { return type; }
            set { this.Set(ref type, value, () => Type); }
        }
    }
}
