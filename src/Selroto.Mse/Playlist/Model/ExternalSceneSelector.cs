/*
 * Binds a layer-alternative name and a list of scene selector alternatives from the one_of
 * sub-node. The alternatives collection is created once and exposed without a setter, so binding
 * can only fill it in place.
 */
using System.Collections.ObjectModel;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Playlist.Model
{
    /// <summary>
    /// Scene selector for selecting alternatives at runtime when defining scenes
    /// </summary>
    public class ExternalSceneSelector : VdomNodeBase
    {
        [Bind("layer_alternative", SubPath = "one_of")]
        public string LayerAlternative { get; set; }

        [BindChildren(SubPath = "one_of")]
        public ObservableCollection<SceneSelectorAlternative> Alternatives
        {
            get { return alternatives; }
        }

        private readonly ObservableCollection<SceneSelectorAlternative> alternatives = new ObservableCollection<SceneSelectorAlternative>();
    }
}
