/*
 * Models a scene selector inside a master template as a list of alternatives, each carrying
 * attributes such as concept and variant plus a SceneInfo with a layer. Init(mt) stores the
 * template, takes the alternatives from ExternalSceneSelector when one is set, subscribes to the
 * collection and to each alternative, and registers their concepts, variants and layer with the
 * template; Uninit undoes those registrations. After Init, additions and removals in the
 * collection keep the template's concept and variant lists current, and an alternative that gains
 * a SceneInfo is reported to the template. Layer is taken only from the first alternative.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.Predicates;
using Selroto.Mse.ShowStructure;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Playlist.Model
{
    public class SceneSelector : VdomNodeBase
    {
        /// <summary>
        /// Concepts this selector has added, each stored once. A concept is removed again only when
        /// no alternative still carries it.
        /// </summary>
        private readonly ObservableCollection<string> concepts = new ObservableCollection<string>();
        /// <summary>
        /// The single instance that LayerVariants returns. It is cleared and refilled on every
        /// read, so a reference obtained earlier sees the new contents.
        /// </summary>
        private readonly ObservableCollection<string> layerVariants = new ObservableCollection<string>();
        /// <summary>
        /// Not readonly, because Init may swap in the external selector's collection. After that,
        /// Alternatives returns that shared collection.
        /// </summary>
        private ObservableCollection<SceneSelectorAlternative> alternatives = new ObservableCollection<SceneSelectorAlternative>();
        private ExternalSceneSelector externalSceneSelector;
        private MasterTemplateModel masterTemplate;

        /// <summary>
        ///     Version 7 MSE compatibility property.
        /// </summary>
        [BindTarget(BindPredicate = typeof(IsNotRef))]
        public ExternalSceneSelector ExternalSceneSelector
        {
            get
            {
                return externalSceneSelector;
            }

            // Once the master template reports IsComplete, a new value first unregisters the old
            // alternatives and layer and then registers those of the new selector. Before that
            // point, or with no template yet, the value is only stored, and a later Init(mt) picks
            // it up.
            set
            {
                if (masterTemplate != null && masterTemplate.IsComplete)
                {
                    Uninit();
                    externalSceneSelector = value;
                    Init();
                }
                else
                {
                    externalSceneSelector = value;
                }
            }
        }

        [Bind("layer_alternative")]
        public string LayerAlternative { get; set; }

        [BindChildren]
        public ObservableCollection<SceneSelectorAlternative> Alternatives
        {
            get
            {
                return alternatives;
            }
        }

        /// <summary>
        ///     Indicator to determine if this scene selector has a layer with multiple variants.
        /// </summary>
        public bool HasLayerVariants
        {
            get
            {
                // True only when the first alternative has a SceneInfo with a non-empty layer and
                // also carries an attribute named after that layer; for example, layer "lower"
                // together with an attribute lower="red".
                return !string.IsNullOrEmpty(Layer)
                   && alternatives.Count > 0
                   && alternatives[0].SceneInfo != null
                   && alternatives[0].Attributes.ContainsKey(Layer);
            }
        }

        /// <summary>
        ///     Gets the layer related to this scene selector.
        /// </summary>
        public string Layer
        {
            get
            {
                // Gives an empty string when there is no alternative or the first one has no
                // SceneInfo. The SceneInfo's own Layer may still be null, which is why ToString
                // guards it.
                return alternatives.Count > 0 && alternatives[0].SceneInfo != null
                   ? alternatives[0].SceneInfo.Layer
                   : string.Empty;
            }
        }

        /// <summary>
        ///     Gets the variants for the SceneSelector's <see cref="Layer" />.
        /// </summary>
        public ObservableCollection<string> LayerVariants
        {
            get
            {
                // Each alternative with an attribute keyed by the layer name contributes that
                // attribute's value, in collection order and with duplicates kept.
                layerVariants.Clear();
                foreach (SceneSelectorAlternative alt in Alternatives)
                {
                    if (alt.Attributes.ContainsKey(Layer))
                    {
                        layerVariants.Add(alt.Attributes[Layer]);
                    }
                }

                return layerVariants;
            }
        }

        /// <summary>
        ///     Gets the scene info that pertains to the SceneSelector's <see cref="Layer" />.
        /// </summary>
        public ObservableCollection<SceneInfo> SceneInfoVariants
        {
            get
            {
                // Unlike LayerVariants, this builds a new collection on every read. It gathers the
                // SceneInfo of each alternative that has the layer attribute, and that SceneInfo
                // may be null.
                var sceneInfos = new ObservableCollection<SceneInfo>();
                foreach (SceneSelectorAlternative alt in Alternatives)
                {
                    if (alt.Attributes.ContainsKey(Layer))
                    {
                        sceneInfos.Add(alt.SceneInfo);
                    }
                }

                return sceneInfos;
            }
        }

        /// <summary>
        ///     Determines if this SceneSelector has a concept.
        /// </summary>
        /// <param name="concept">The concept to check.</param>
        /// <returns> True if this SceneSelector has this concept. </returns>
        public bool HasConcept(string concept)
        {
            // Reads the alternatives field as it is at call time. Uninit and the Remove path
            // depend on this to ask only about the alternatives that remain.
            return Alternatives.Any(salt => salt.Attributes.ContainsKey("concept") && salt.Attributes["concept"] == concept);
        }

        /// <summary>
        ///     Determines if this SceneSelector has a concept and specific variant.
        /// </summary>
        /// <param name="concept">The concept to check.</param>
        /// <param name="variant">The variant to check.</param>
        /// <returns> True if this SceneSelector has this concepts variant. </returns>
        public bool HasVariant(string concept, string variant)
        {
            return Alternatives.Any(
                salt => salt.Attributes.ContainsKey("concept")
                   && salt.Attributes["concept"] == concept
                   && salt.Attributes.ContainsKey("variant")
                   && salt.Attributes["variant"] == variant);
        }

        /// <summary>
        ///     Updates the master template's concepts and variants
        ///     with the new SceneSelectorAlternative.
        /// </summary>
        /// <param name="alternative">The SceneSelectorAlternative that was added.</param>
        /// <param name="add">Determines if this part is being added. If false it is removed.</param>
        public void UpdateConceptsAndVariants(SceneSelectorAlternative alternative, bool add)
        {
            // An alternative without a concept attribute, or with an empty one, changes nothing.
            // The add path below needs masterTemplate, which only Init(mt) sets.
            string concept, variant;
            alternative.Attributes.TryGetValue("concept", out concept);
            if (string.IsNullOrEmpty(concept))
            {
                return;
            }

            alternative.Attributes.TryGetValue("variant", out variant);
            if (add)
            {
                if (!concepts.Contains(concept))
                {
                    concepts.Add(concept);
                }

                // A concept new to the template gets a variant list seeded with one empty entry
                // and is appended to the template's concept list. A non-empty variant is then
                // added to that list once.
                ObservableCollection<string> variants;
                if (!masterTemplate.ConceptToVariantList.TryGetValue(concept, out variants))
                {
                    variants = new ObservableCollection<string> { string.Empty };
                    masterTemplate.ConceptToVariantList.Add(concept, variants);
                    masterTemplate.Concepts.Add(concept);
                }

                if (!string.IsNullOrEmpty(variant) && !variants.Contains(variant))
                {
                    variants.Add(variant);
                }
            }
            else
            {
                // Runs after the alternative has left the collection, so HasConcept asks whether
                // any remaining alternative still has the concept. If none does, the concept is
                // dropped from this selector and from the template; otherwise the variant is
                // dropped only when no remaining alternative pairs it with this concept. The
                // variant is null when the attribute is missing.
                if (!HasConcept(concept))
                {
                    concepts.Remove(concept);
                    masterTemplate.RemoveConcept(concept);
                }
                else if (!HasVariant(concept, variant))
                {
                    masterTemplate.RemoveVariant(concept, variant);
                }
            }
        }

        /// <summary>
        /// Stores the template before the private Init runs, because that method dereferences it
        /// for layers and concept lists.
        /// </summary>
        public void Init(MasterTemplateModel mt)
        {
            masterTemplate = mt;
            Init();
        }

        public override string ToString()
        {
            return Layer ?? string.Empty;
        }

        private void Alternatives_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled. Replace, Move and Reset throw
            // ArgumentOutOfRangeException, so calling Clear on the collection throws after the
            // items are gone.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (SceneSelectorAlternative newItem in e.NewItems)
                    {
                        newItem.PropertyChanged += Alternative_PropertyChanged;
                        UpdateConceptsAndVariants(newItem, true);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (SceneSelectorAlternative oldItem in e.OldItems)
                    {
                        oldItem.PropertyChanged -= Alternative_PropertyChanged;
                        UpdateConceptsAndVariants(oldItem, false);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException("e", "There is no case for: " + e.Action);
            }
        }

        private void Alternative_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SceneInfo changes are acted on. A SceneInfo set to null, or one that arrives
            // before Init(mt), is not reported to the template.
            if (e.PropertyName == "SceneInfo")
            {
                SceneSelectorAlternative alt = (SceneSelectorAlternative)sender;
                if (masterTemplate == null || alt.SceneInfo == null)
                {
                    return;
                }

                masterTemplate.OnSceneInfoAddedInAlternative(alt);
            }
        }

        private void Init()
        {
            // The external selector's collection replaces this object's own, and LayerAlternative
            // is copied from it. The collection held until now is no longer used by this object.
            if (ExternalSceneSelector != null)
            {
                alternatives = ExternalSceneSelector.Alternatives;
                LayerAlternative = ExternalSceneSelector.LayerAlternative;
            }

            // Alternatives already present raise no CollectionChanged event, so each is registered
            // here by hand as an add.
            foreach (SceneSelectorAlternative alt in alternatives)
            {
                alt.PropertyChanged += Alternative_PropertyChanged;
                UpdateConceptsAndVariants(alt, true);
            }

            alternatives.CollectionChanged += Alternatives_CollectionChanged;

            // The layer is registered once. Meeting one the template already lists logs a warning
            // and does not add it again.
            if (!string.IsNullOrEmpty(Layer))
            {
                if (!masterTemplate.Layers.Contains(Layer))
                {
                    masterTemplate.Layers.Add(Layer);
                }
                else
                {
                    AppLog.Warning(
                        "It seems to be an error in master template " + masterTemplate.Name
                        + ". We try to add a layer that already exists: " + Layer);
                }
            }
        }

        private void Uninit()
        {
            // Unsubscribing first stops later changes to a possibly shared collection from
            // reaching this selector.
            alternatives.CollectionChanged -= Alternatives_CollectionChanged;
            // HasConcept and HasVariant read the alternatives field, so they are taken out of a copy
            // one at a time, as a Remove would, and the field is restored afterwards.
            var current = alternatives;
            alternatives = new ObservableCollection<SceneSelectorAlternative>(current);
            // For example, with two alternatives of concept "news": after the first is removed,
            // HasConcept is still true, so only the variant is checked; after the second is
            // removed, the concept leaves the template.
            foreach (SceneSelectorAlternative alt in current)
            {
                alt.PropertyChanged -= Alternative_PropertyChanged;
                alternatives.Remove(alt);
                UpdateConceptsAndVariants(alt, false);
            }
            // The original collection is left unchanged, so an external selector's alternatives
            // keep all their items.
            alternatives = current;

            // Layer is read after the field is restored, so it names the layer this collection
            // registered in Init.
            if (!string.IsNullOrEmpty(Layer) && masterTemplate.Layers.Contains(Layer))
            {
                masterTemplate.Layers.Remove(Layer);
            }
        }
    }
}
