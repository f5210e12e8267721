/*
 * Builds the selectable lists of video and scene transitions for a playlist. Each list starts with
 * an extra item standing for the inherited default, labelled with the resolved default in square
 * brackets, or empty when none resolves. The constructor copies the available transitions and the
 * playlist's scene transitions, then inserts these items. Because it subscribes to the playlist's
 * PropertyChanged, a change to DefaultVideoEffect or DefaultSceneEffect replaces the matching
 * first item. Defaults come from the playlist first, then from its ShowPlaylist.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Selroto.Utilities.General;

namespace Selroto.Mse.Playlist
{
  public class PlaylistTransitions
  {
    private readonly Playlist playlist;

    static PlaylistTransitions() // Static Constructor
    {
      Empty = new Transition { Description = string.Empty, Path = string.Empty };
    }

    public PlaylistTransitions(Transitions transitions, Playlist playlist)
    {
      this.playlist = playlist;
      playlist.PropertyChanged += PlaylistOnPropertyChanged;

      VideoTransitions = new ObservableCollection<Transition>(transitions.TransitionsList);
      SelectedDefaultForEntries = new Transition();
      InsertDefaultVideoTransitionChoice();

      SceneTransitions = new ObservableCollection<string>(playlist.SceneTransitions);
      InsertDefaultSceneTransitionChoice();
    }

    public ObservableCollection<Transition> VideoTransitions { get; private set; }

    public ObservableCollection<string> SceneTransitions { get; private set; }

    internal Transition SelectedDefaultForEntries { get; private set; }

    private static Transition Empty { get; set; }
    

    public static bool IsDefaultDescription(string description)
    {
      // Treats empty text or text wrapped in brackets as a default item, e.g. "[Cut]" gives true
      // and "Cut" gives false.
      return string.IsNullOrEmpty(description) || (description.StartsWith("[") && description.EndsWith("]"));
    }


    public Transition ResolveDefaultVideoTransition()
    {
      // The playlist's own effect path takes priority over the show playlist's.
      if (!string.IsNullOrEmpty(playlist.DefaultVideoEffect)) return GetVideoTransitionFromPath(playlist.DefaultVideoEffect);
      if (playlist.ShowPlaylist != null) return GetVideoTransitionFromPath(playlist.ShowPlaylist.DefaultVideoEffect);
      return Empty;// Can not return null, as it is used as binding source from the gui.
    }

    public Transition ResolveDefaultVideoTransitionDescriptionForEntries()
    {
      // Index 0 is the inserted default item, whose Description is empty when no default was
      // resolved.
      if (!string.IsNullOrEmpty(playlist.PlaylistTransitions.VideoTransitions[0].Description)) return playlist.PlaylistTransitions.VideoTransitions[0];
      if (playlist.ShowPlaylist != null) return playlist.ShowPlaylist.PlaylistTransitions.VideoTransitions[0];
      return Empty;// Can not return null, as it is used as binding source from the gui.
    }

    internal string GetDefaultSceneEffectPath()
    {
      var path = string.Empty;
      // Falls back to the show playlist's effect and returns an empty string when neither is set.
      if (!string.IsNullOrEmpty(playlist.DefaultSceneEffect))
      {
        path = playlist.DefaultSceneEffect;
      }
      else if (playlist.ShowPlaylist != null && !string.IsNullOrEmpty(playlist.ShowPlaylist.DefaultSceneEffect))
      {
        path = playlist.ShowPlaylist.DefaultSceneEffect;
      }
      return path;
    }


    private void InsertDefaultVideoTransitionChoice()
    {
      var transition = new Transition { Description = string.Empty, Path = string.Empty };
      // Looks up the playlist's effect path first, then the show's; if neither matches a known
      // transition, the item keeps an empty description.
      var videoTransition = GetVideoTransitionFromPath(playlist.DefaultVideoEffect) ?? GetVideoTransitionFromPath(GetDefaultVideoTransitionFromShow());
      // For example, a transition described as "Dissolve" gives the label "[Dissolve]".
      if (videoTransition != null) transition.Description = "[" + videoTransition.Description + "]";

      // Removes the previous default item so repeated calls keep exactly one at index 0.
      if (VideoTransitions.Count > 0 && IsDefaultDescription(VideoTransitions[0].Description))
        VideoTransitions.RemoveAt(0);

      VideoTransitions.Insert(0, transition);
      // Points SelectedDefaultForEntries at the newly inserted object, not the replaced one.
      SelectedDefaultForEntries = transition;
    }

    private void InsertDefaultSceneTransitionChoice()
    {
      var effectPath = GetDefaultSceneEffectPath();
      // Shows only the last level of the effect path, in brackets.
      if (!string.IsNullOrEmpty(effectPath)) effectPath = "[" + effectPath.GetLastPathLevel() + "]";

      if (SceneTransitions.Count > 0 && IsDefaultDescription(SceneTransitions[0]))
        SceneTransitions.RemoveAt(0);

      SceneTransitions.Insert(0, effectPath);
    }

    private Transition GetVideoTransitionFromPath(string path)
    {
      return playlist.Transitions.TransitionsList.FirstOrDefault(t => t.Path == path);
    }

    private string GetDefaultVideoTransitionFromShow()
    {
      var defaultEffect = string.Empty;
      if (playlist.ShowPlaylist != null && !string.IsNullOrEmpty(playlist.ShowPlaylist.DefaultVideoEffect)) defaultEffect = playlist.ShowPlaylist.DefaultVideoEffect;
      return defaultEffect;
    }

    /*
     * Update the default video transition choice and default scene transition choice whenever
     * the playlist's default video effect or default scene effect changes.
    */
    private void PlaylistOnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // Property names are matched as literal strings, and other property changes are ignored.
      switch (args.PropertyName)
      {
        case "DefaultVideoEffect":
          InsertDefaultVideoTransitionChoice();
          break;
        case "DefaultSceneEffect":
          InsertDefaultSceneTransitionChoice();
          break;
      }
    }
  }
}
