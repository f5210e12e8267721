/*
 * Models a playlist element node whose properties are bound to XML through binding attributes, and
 * derives display values from the master template it points to. Most properties store a backing
 * field through Set and raise change notifications. Derived properties such as TemplateName,
 * TemplateDescription, Layers, DefaultVizLayer and HasTransitionLogic read the MasterTemplate and
 * the first alternative of its first scene selector. For that reason the MasterTemplate,
 * MasterTemplatePath, ElementChannel and VizProgram setters also announce the derived names that
 * depend on them. Channel is a combined view over ElementChannel and VizProgram, and
 * ResolveScenePath combines the first scene selector's alternatives with this element's default
 * variables to pick a scene path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.KeyConverters;
using Selroto.Mse.ShowStructure;
using Selroto.Mse.Vdf;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Mse.Playlist.Model
{
    public class ElementModel : PlaylistVdomNodeBase
    {
        private string type;
        private string masterTemplatePath;
        private string category;
        private string subcategory;
        private string vizprogram;
        private string programchannel;
        private bool pilotNode;
        private string instanceId;
        private string timeToLive;
        /// <summary>
        /// Backing field that Layers and ResolveScenePath read directly; the MasterTemplate setter
        /// also adds and removes the handler on this template's Layers collection.
        /// </summary>
        private MasterTemplateModel masterTemplate;
        /// <summary>
        /// Stays null until a RunsPerChannel value is assigned, since nothing here creates it.
        /// </summary>
        private ObservableDictionary<string, int> runsPerChannel;
        private MsePayload externalDataPayload;
        private string keywords;
        private string channel;
        private string sourcePage;
        private string concept;
        private string modified;
        private string updated;
        /// <summary>
        /// Its keys are matched against scene selector layer names in the Layers getter, and it is
        /// passed as the fallback argument in ResolveScenePath.
        /// </summary>
        private readonly ObservableDictionary<string, string> defaultVariables = new ObservableDictionary<string, string>();
        /// <summary>
        /// One instance reused by the Layers getter, which empties and refills it in place, so code
        /// holding a reference sees the rebuilt contents.
        /// </summary>
        private readonly ObservableCollection<string> layers = new ObservableCollection<string>();

        public ElementModel()
        {
            // The tag "element" is the same tag PlaylistEntryFactory maps to PlaylistElementModel
            // when parsing.
            Tag = "element";
        }


        /// <summary>
        /// Prefers the loaded template's Name. Otherwise it takes the text after the last '/' of
        /// MasterTemplatePath, e.g. "shows/news/Lower" gives "Lower", while a path ending in '/'
        /// gives an empty name.
        /// </summary>
        public string TemplateName
        {
            get
            {
                if (MasterTemplate != null)
                {
                    return MasterTemplate.Name;
                }

                if (string.IsNullOrEmpty(masterTemplatePath))
                {
                    return string.Empty;
                }
                return masterTemplatePath.Split(new[] {'/'}).Last();
            }
        }

        /// <summary>
        /// Falls through the template's Description, then its TemplateDescription, then the first
        /// scene info's TemplateDescription, and returns empty when there is no template or no
        /// first scene info.
        /// </summary>
        public string TemplateDescription
        {
            get
            {
                if (MasterTemplate == null)
                {
                    return string.Empty;
                }

                if (!string.IsNullOrEmpty(MasterTemplate.Description))
                {
                    return MasterTemplate.Description;
                }

                if (!string.IsNullOrEmpty(MasterTemplate.TemplateDescription))
                {
                    return MasterTemplate.TemplateDescription;
                }

                SceneInfo firstSceneInfo = MasterTemplate.GetFirstSceneInfo();
                if (firstSceneInfo == null)
                {
                    return string.Empty;
                }

                return firstSceneInfo.TemplateDescription;
            }
        }

        /// <summary>
        /// For the actual MasterTemplate Layers do not match the Layers of the SceneInfos, e.g. layer
        /// names might be like MAIN_1, MAIN_2, but the first SceneSelector can offer several alternatives
        /// with SceneInfos whose Layers are named like MOSS_1, MOSS_2, etc.
        /// Overriding the Layers and letting the TemplateListItemModel handle this overriden Layers instead
        /// of the originals ones will help setting self as dirty when this Layers changes, so the
        /// Script can be marked as dirty.
        /// </summary>
        public ObservableCollection<string> Layers
        {
            get
            {
                // With no template attached, the collection is returned as it was last built,
                // without clearing it.
                if (masterTemplate != null)
                {
                    // Clear and each Add raise collection change notifications, and this happens
                    // on every read of the property.
                    layers.Clear();
                    foreach (var selector in masterTemplate.SceneSelectors)
                    {
                        // A selector without layer variants always contributes its layer; one with
                        // variants contributes only if DefaultVariables has a key equal to its
                        // layer name. E.g. MAIN_1 without variants and MAIN_2 with variants, with
                        // only MAIN_1 as a key, gives [MAIN_1].
                        if ((selector.HasLayerVariants && DefaultVariables.ContainsKey(selector.Layer)) || (!selector.HasLayerVariants))
                        {
                            layers.Add(selector.Layer);
                        }
                    }
                }

                return layers;
            }
        }

        #region Properties

        [BindText(SubPath = "settings/modified")]
        public string Modified
        {
            get { return modified; }
            set { Set(ref modified, value); }
        }

        [Bind("updated")]
        public string Updated
        {
            get { return updated; }
            set { Set(ref updated, value); }
        }

        [Bind("ttl")]
        public string TimeToLive
        {
            get { return timeToLive; }
            set { Set(ref timeToLive, value); }
        }

        [Bind("category")]
        public string Category
        {
            get { return category; }
            set { Set(ref category, value); }
        }

        [Bind("subcategory")]
        public string SubCategory
        {
            get { return subcategory; }
            set { Set(ref subcategory, value); }
        }

        /// <summary>
        /// Setting "A" stores "A" in both VizProgram and ElementChannel, so the getter returns "A".
        /// Setting "viz_program" leaves ElementChannel empty, so the getter falls back to
        /// VizProgram and returns "viz_program".
        /// </summary>
        public string Channel
        {
            get
            {
                if(!String.IsNullOrEmpty(ElementChannel))
                    return ElementChannel;
                else
                    return VizProgram;
            }
            set
            {
                // A null value is stored as an empty string in VizProgram, but is passed unchanged
                // to ElementChannel.
                VizProgram = !String.IsNullOrEmpty(value) ? value : string.Empty;
                if (value == "viz_program")
                {
                    value = string.Empty;
                }
                ElementChannel = value;
            }
        }

        [Bind("alternative_concept")]
        public string Concept
        {
            get { return concept; }
            set { Set(ref concept, value); }
        }

        [Bind("channel")]
        public string ElementChannel
        {
            get { return channel; }
            // Channel is derived from this value, so its notification is raised as well.
            set { Set(ref channel, value); FirePropertyChanged("Channel"); }
        }

        [Bind("viz_program")]
        public string VizProgram
        {
            get { return vizprogram; }
            // Channel falls back to this value when ElementChannel is empty, so Channel is
            // notified too.
            set { Set(ref vizprogram, value); FirePropertyChanged("Channel"); }
        }

        [Bind("programchannel")]
        public string ProgramChannel
        {
            get { return programchannel; }
            set { Set(ref programchannel, value); }
        }

        [BindExists(SubPath = "pilot")]
        public bool PilotNode
        {
            get { return pilotNode; }
            set { Set(ref pilotNode, value); }
        }

        [Bind("InstanceID")]
        public override string InstanceId
        {
            get { return instanceId; }
            set { Set(ref instanceId, value); }
        }

        [BindTarget(SubPath = "master_template")]
        public MasterTemplateModel MasterTemplate
        {
            get { return masterTemplate; }
            set
            {
                // The handler on the old template's Layers is removed only when the template is
                // being cleared to null.
                if (value == null && masterTemplate != null)
                {
                    MasterTemplate.Layers.CollectionChanged -= MasterTemplateLayersCollectionChanged;
                }

                // The subscription and the derived-property notifications happen only when Set
                // reports an actual change.
                if (Set(ref masterTemplate, value))
                {
                    if (value != null)
                    {
                        // Changes in the template's Layers reach listeners as a Layers
                        // notification through MasterTemplateLayersCollectionChanged.
                        MasterTemplate.Layers.CollectionChanged += MasterTemplateLayersCollectionChanged;
                    }
                    FirePropertyChanged("TemplateName");
                    FirePropertyChanged("TemplateDescription");
                    FirePropertyChanged("HasTransitionLogic");
                    // The Layers getter rebuilds from the new template on its next read, so
                    // listeners are told to read it again.
                    FirePropertyChanged("Layers");
                }
            }
        }
        
        [BindTarget(SubPath = "external_data/payload", CanBeInline = true, BindPredicate = typeof(IsInlineTarget))]
        public MsePayload ExternalDataPayload
        {
            get { return externalDataPayload; }
            set { Set(ref externalDataPayload, value); }
        }

        public bool IsImage
        {
            // Compares the raw bound Type with ==, which is case-sensitive and returns false while
            // Type is null.
            get { return Type == "image"; }
        }

        public bool IsScene
        {
            get { return Type == "viz_scene"; }
        }

        /// <summary>
        /// VizLayer.Default unless the template has a first scene info, in which case its VizLayer
        /// is used.
        /// </summary>
        public VizLayer DefaultVizLayer
        {
            get
            {
                var layer = VizLayer.Default;
                var si = GetFirstSceneInfo();
                if (si != null)
                    layer = si.VizLayer;
                return layer;
            }
        }

        /// <summary>
        /// False when there is no template or no first scene info; otherwise the first scene info's
        /// IsTransitionLogic.
        /// </summary>
        public bool HasTransitionLogic
        {
            get
            {
                bool hasLogic = false;
                var si = GetFirstSceneInfo();
                if (si != null)
                {
                    hasLogic = si.IsTransitionLogic;
                }
                return hasLogic;
            }
        }

        /// <summary>
        /// Getter-only, so the binding fills the readonly dictionary in place instead of replacing
        /// it.
        /// </summary>
        [BindChildren(SubPath = "default_alternatives")]
        public ObservableDictionary<string, string> DefaultVariables
        {
            get
            {
                return defaultVariables;
            }
        }
        
        [BindAttributes(KeyConverter = typeof(RunsPrefix))]
        public ObservableDictionary<string, int> RunsPerChannel
        {
            get { return runsPerChannel; }
            set { Set(ref runsPerChannel, value); }
        }

        [Bind("keywords")]
        public string Keywords
        {
            get { return keywords; }
            set { Set(ref keywords, value); }
        }

        [Bind("page")]
        public string SourcePage
        {
            get { return sourcePage; }
            set { Set(ref sourcePage, value); }
        }
    
     #endregion

        [Bind("type")]
        internal string Type
        {
            get { return type; }
            set { Set(ref type, value); }
        }

        [BindText(SubPath = "master_template")]
        internal string MasterTemplatePath
        {
            get { return masterTemplatePath; }
            set
            {
                // TemplateName is notified even when Set reports no change, because TemplateName
                // falls back to this path when no MasterTemplate is loaded.
                Set(ref masterTemplatePath, value);
                FirePropertyChanged("TemplateName");
            }
        }

        /// <summary>
        /// Only the first scene selector is used. Its alternatives feed a new SceneSelectorResolver
        /// along with the caller's context, this element's default variables and the template's
        /// required alternatives.
        /// </summary>
        internal string ResolveScenePath(IDictionary<string, string> context)
        {
            string scenePath = string.Empty;

            // Returns an empty string when there is no template or it has no scene selectors.
            if (masterTemplate != null && masterTemplate.SceneSelectors.Count > 0)
            {
                var fallback = defaultVariables;
                var selector = masterTemplate.SceneSelectors[0];
                // A new resolver is built on each call, so nothing carries over between calls.
                var resolver = new SceneSelectorResolver(selector.LayerAlternative);
                foreach (var alternative in selector.Alternatives)
                {
                    resolver.Add(alternative);
                }
                var sceneInfo = resolver.ResolveSceneInfo(context, fallback, masterTemplate.RequiredAlternatives);
                // An unresolved selection gives an empty string rather than null.
                scenePath = sceneInfo == null ? string.Empty : sceneInfo.SceneInfo.ScenePath;
            }

            return scenePath;
        }

        /// <summary>
        /// Lets DefaultVizLayer and HasTransitionLogic share one null check on the template.
        /// </summary>
        private SceneInfo GetFirstSceneInfo()
        {
            if (MasterTemplate != null)
            {
                return MasterTemplate.GetFirstSceneInfo();
            }
            return null;
        }

        private void MasterTemplateLayersCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Forwards changes in the template's layer list as a Layers notification, so bound
            // views read the Layers getter again.
            FirePropertyChanged("Layers");
        }
    }
}
