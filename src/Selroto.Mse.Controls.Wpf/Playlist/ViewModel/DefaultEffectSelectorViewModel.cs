/*
 * Lets the user pick a playlist's default scene and video effects from lists and writes the
 * choices back. The constructor turns the stored values into display form: the scene effect
 * becomes its last path level, and the video effect becomes the description of the transition with
 * that path. It also fills both option lists, each headed by an empty string meaning no effect.
 * Save reverses the mapping: the scene name is joined to SceneTransitionPath, the description is
 * looked up again to get a transition path, and an empty or unmatched choice stores an empty
 * string.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.Playlist;
using Selroto.Utilities.General;

namespace Selroto.Mse.Controls.Wpf.Playlist.ViewModel
{
    public class DefaultEffectSelectorViewModel : NotifyPropertyChangedBase
    {
        readonly Selroto.Mse.Playlist.Playlist playlist;

        public DefaultEffectSelectorViewModel(Selroto.Mse.Playlist.Playlist playlist)
        {
            SceneEffects = new ObservableCollection<string>();
            VideoEffects = new ObservableCollection<string>();

            this.playlist = playlist;
            // An empty stored scene effect leaves DefaultSceneEffect null rather than empty.
            if (!string.IsNullOrEmpty(playlist.DefaultSceneEffect))
                DefaultSceneEffect = playlist.DefaultSceneEffect.GetLastPathLevel();
            // A stored path with no matching transition, or no Transitions at all, shows as null.
            var transition = FindTransitionByPath(playlist.DefaultVideoEffect);
            DefaultVideoEffect = transition == null ? null : transition.Description;

            VideoEffects.Add(string.Empty);
            SceneEffects.Add(string.Empty);

            foreach (var str in playlist.SceneTransitions)
            {
                SceneEffects.Add(str);
            }

            if (playlist.Transitions != null)
            {
                foreach (var t in playlist.Transitions.TransitionsList)
                {
                    VideoEffects.Add(t.Description);
                }
            }
        }
        
        string defaultSceneEffect;

        /// <summary>
        /// The configured default scene effect.
        /// This is the last level of the path of the default scene effect.
        /// </summary>
        public string DefaultSceneEffect
        {
            get { return defaultSceneEffect; }
            set
            {
                Set(ref defaultSceneEffect, value, "DefaultSceneEffect");
            }
        }

        string defaultVideoEffect;
        /// <summary>
        /// The description of the configured default video effect.
        /// </summary>
        public string DefaultVideoEffect
        {
            get { return defaultVideoEffect; }
            set
            {
                Set(ref defaultVideoEffect, value, "DefaultVideoEffect");
            }
        }

        /// <summary>
        /// All possible scene effects
        /// </summary>
        public ObservableCollection<string> SceneEffects { get; private set; }

        /// <summary>
        /// All possible video effects.
        /// </summary>
        public ObservableCollection<string> VideoEffects { get; private set; }

        /// <summary>
        /// Configures the playlist with the currently selected default effects.
        /// </summary>
        public void Save()
        {
            // For example, choosing "Wipe" stores SceneTransitionPath with "Wipe" appended by
            // AddPath.
            playlist.DefaultSceneEffect = !string.IsNullOrEmpty(DefaultSceneEffect) ?
                playlist.SceneTransitionPath.AddPath(DefaultSceneEffect) : string.Empty;
            var transition = FindTransitionByDescription(DefaultVideoEffect);
            // If two transitions share a description, FirstOrDefault takes the first, so the saved
            // path can differ from the one loaded.
            playlist.DefaultVideoEffect = transition == null ? string.Empty : transition.Path;
        }

        Transition FindTransitionByPath(string path)
        {
            if (playlist.Transitions == null)
                return null;
            // Paths are compared with ordinal, case-sensitive string equality.
            return playlist.Transitions.TransitionsList.FirstOrDefault(t => t.Path == path);
        }

        Transition FindTransitionByDescription(string description)
        {
            if (playlist.Transitions == null)
                return null;
            return playlist.Transitions.TransitionsList.FirstOrDefault(t => t.Description == description);
        }
    }
}
