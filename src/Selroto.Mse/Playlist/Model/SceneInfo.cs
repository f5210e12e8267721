/*
 * Describes a scene template as bound from XML: scene paths, layer, load mode, state, location,
 * director settings, template description, model XML and schema fields, most read from text under
 * viz sub-paths. Read-only aliases such as ScenePath, LayerName and BackgroundScenePath expose the
 * same stored values under the names of the implemented scene-info interfaces. IsTransitionLogic
 * is derived from Load, and reading Directors throws.
 */
using System;
using System.Collections.Generic;
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.Playlist.Model.Transformers;
using Selroto.Vdf.Converters.Vdom;
using Selroto.Vdf.Modeling;

namespace Selroto.Mse.Playlist.Model
{
    public class SceneInfo : VdomNodeBase, ISceneInfo, ISceneInfoBase
    {
        private string scene;
        private string backgroundScene;
        /// <summary>
        /// Starts as an empty string, while the other text fields here start null.
        /// </summary>
        private string layer = string.Empty;
        private string load;
        private string state;
        private string location;
        private VizLayer vizLayer;
        private bool hasJumpToTag;
        private string templateDescription;
        private string modelXml;
        private string previewEnabled;
        private string defaultDuration;
        /// <summary>
        /// Starts as an empty dictionary filled from the schema children; the setter can replace
        /// the whole instance.
        /// </summary>
        private ObservableDictionary<string, SchemaField> schemaFields = new ObservableDictionary<string, SchemaField>();

        [BindText(SubPath = "model_xml")]
        public string ModelXml
        {
            get { return modelXml; }
            set { Set(ref modelXml, value, "ModelXml"); }
        }

        [BindText(SubPath = "viz/front/scene")]
        public string Scene
        {
            get { return scene; }
            set { Set(ref scene, value, "Scene"); }
        }

        [BindText(SubPath = "viz/background_scene")]
        public string BackgroundScene
        {
            get { return backgroundScene; }
            set { Set(ref backgroundScene, value, "BackgroundScene"); }
        }

        [BindText(SubPath = "viz/layer")]
        public string Layer
        {
            get { return layer; }
            set { Set(ref layer, value, "Layer"); }
        }

        [BindText(SubPath = "viz/viz_layer", Transformer = typeof(EnumWithDefaultValueTransformer))]
        public VizLayer VizLayer
        {
            get { return vizLayer; }
            set { Set(ref vizLayer, value, "VizLayer"); }
        }

        [BindText(SubPath = "viz/load")]
        public string Load
        {
            get { return load; }
            set { Set(ref load, value, "Load"); }
        }

        /// <summary>
        /// These aliases return the stored fields directly, so they follow Scene, Layer and
        /// BackgroundScene but raise no change of their own.
        /// </summary>
        public string ScenePath { get { return Scene; } }

        public bool IsTransitionLogic
        {
            // True only for the exact, case-sensitive load value "object"; null or any other value
            // gives false.
            get { return "object".Equals(Load, StringComparison.Ordinal); }
        }

        public string LayerName
        {
            get { return layer; }
        }

        public string BackgroundScenePath
        {
            get { return backgroundScene; }
        }

        [BindText(SubPath = "viz/state")]
        public string State
        {
            get { return state; }
            set
            {
                Set(ref state, value, "State");
            }
        }

        [BindText(SubPath = "viz/location")]
        public string Location
        {
            get { return location; }
            set
            {
                Set(ref location, value, "Location");
            }
        }

        /// <summary>
        /// Read from the duration text of the director named Default and kept as a string.
        /// </summary>
        [BindText(SubPath = "viz/directors/Default/duration")]
        public string DefaultDuration
        {
            get { return defaultDuration; }
            set { Set(ref defaultDuration, value, "DefaultDuration"); }
        }

        [Bind("enable_preview_control", SubPath = "viz/directors")]
        public string PreviewEnabled
        {
            get { return previewEnabled; }
            set { Set(ref previewEnabled, value, "PreviewEnabled"); }
        }

        /// <summary>
        /// Bound to the text at the pilot1 path under namedkeyframes; JumpToTag returns that same
        /// fixed tag name.
        /// </summary>
        [BindText(SubPath = "viz/directors/namedkeyframes/exist/pilot1")]
        public bool HasJumpToTag
        {
            get { return hasJumpToTag; }
            set { Set(ref hasJumpToTag, value, "HasJumpToTag"); }
        }

        public string JumpToTag
        {
            get { return "pilot1"; }
        }

        [Bind("templatedescription")]
        public string TemplateDescription
        {
            get { return templateDescription; }
            set { Set(ref templateDescription, value, "TemplateDescription"); }
        }

        public List<Director> Directors
        {
            // Reading this property always throws NotSupportedException.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Filled from the children of the schema element.
        /// </summary>
        [BindChildren(SubPath = "schema")]
        public ObservableDictionary<string, SchemaField> SchemaFields
        {
            
            get { return schemaFields; }
            set
            {
                Set(ref schemaFields, value, "SchemaFields");
            }
        }
    }
}
