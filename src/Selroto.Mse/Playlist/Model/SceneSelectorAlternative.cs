/*
 * One alternative of a scene selector. Its XML attributes are bound into a dictionary, the element
 * text into SceneInfoPath, and the referenced scene into SceneInfo. Only SceneInfo goes through
 * the Set helper, and SceneSelector listens for its change. ContextVariables and the explicit
 * ISceneSelectorAlternative.SceneInfo expose the same dictionary and scene through the interface.
 */
using System.Collections.Generic;
using Selroto.Collections;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.ShowStructure;
using Selroto.Utilities.General;
using Selroto.Vdf.Converters.Vdom;

namespace Selroto.Mse.Playlist.Model
{
    public class SceneSelectorAlternative : NotifyPropertyChangedBase, ISceneSelectorAlternative
    {
        /// <summary>
        /// Readonly and created once, so the binding fills this same instance, and every reference
        /// handed out through Attributes or ContextVariables stays current.
        /// </summary>
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
        private SceneInfo sceneInfo;

        [BindAttributes]
        public Dictionary<string, string> Attributes
        {
            get
            {
                return attributes;
            }
        }

        [BindText]
        public string SceneInfoPath { get; set; }

        [BindTarget]
        public SceneInfo SceneInfo
        {
            get
            {
                return sceneInfo;
            }
            set
            {
                Set(ref sceneInfo, value);
            }
        }

        /// <summary>
        /// Returns the same dictionary as Attributes, not a copy, so a write made through either
        /// property is seen through both.
        /// </summary>
        public IDictionary<string, string> ContextVariables
        {
            get
            {
                return attributes;
            }
        }

        ISceneInfo ISceneSelectorAlternative.SceneInfo
        {
            get
            {
                return SceneInfo;
            }
        }

        public override string ToString()
        {
            return ContextVariables.CommaText();
        }
    }
}
