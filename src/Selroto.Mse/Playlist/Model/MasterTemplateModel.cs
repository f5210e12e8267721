using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Mse.Playlist.Model
{
    /// <summary>
    /// Master template with its scene selectors per layer, the concepts and variants offered for
    /// selection, and the merged data schema in model_xml.
    /// </summary>
    public class MasterTemplateModel : PlaylistVdomNodeBase, ICompletable, INotifyPropertyChanged
    {
        private string templateDescription;
        private bool isComplete;
        public event ConceptsOrVariantsChangedEventHandler ConceptsOrVariantsChanged;
        public event Action<SceneSelectorAlternative> SceneInfoAdded;

        public const string XmlVdfModelNodeName = "model_xml";

        public MasterTemplateModel()
        {
            // The empty concept is always present so there is a "no concept" choice.
            concepts.Add(string.Empty);
            Layers = new ObservableCollection<string>();
        }

        public bool IsComplete
        {
            // Selectors are initialised only once loading completes. The collection handler is
            // attached then, so alternatives added during loading do not trigger layer rebuilds.
            set
            {
                //all scenes were loaded --> start collection changed observering
                if (value)
                {
                    foreach (var selector in sceneSelectors)
                    {
                        selector.Init(this);
                    }
                    // Setting true twice would attach this handler twice.
                    sceneSelectors.CollectionChanged += SceneSelectors_CollectionChanged;
                }

                Set(ref isComplete, value);
            }
            get { return isComplete; }
        }

        #region Properties

        private string modelXml;

        [BindText(SubPath = XmlVdfModelNodeName)]
        public string ModelXml
        {
            get { return modelXml; }
            set { Set(ref modelXml, value); }
        }

        /// <summary>
        /// This contains the description retrieved from the <master> section
        /// </summary>
        [Bind("templatedescription")]
        public string TemplateDescription
        {
            get { return templateDescription; }
            set { Set(ref templateDescription, value); FirePropertyChanged("Description"); }
        }

        private readonly ObservableCollection<string> concepts = new ObservableCollection<string>();
        public ObservableCollection<string> Concepts
        {
            get
            {
                return concepts;
            }
        }

        private readonly Dictionary<string, ObservableCollection<string>> conceptToVariantList = new Dictionary<string, ObservableCollection<string>>();
        public Dictionary<string, ObservableCollection<string>> ConceptToVariantList
        {
            get
            {
                return conceptToVariantList;
            }
        }

        public ObservableCollection<string> Layers { get; private set; }

        private readonly ObservableCollection<SceneSelector> sceneSelectors = new ObservableCollection<SceneSelector>();

        [BindChildren(SubPath = "layers")]
        public ObservableCollection<SceneSelector> SceneSelectors
        {
            get { return sceneSelectors; }
        }

        private readonly ObservableCollection<string> requiredAlternatives = new ObservableCollection<string>();
        /// <summary>
        /// Contains all required alternatives
        /// </summary>
        [BindChildren(SubPath ="required_alternatives")]
        public ObservableCollection<string> RequiredAlternatives
        {
            get { return requiredAlternatives; }
        }

        private readonly ObservableDictionary<string, string> defaultAlternatives = new ObservableDictionary<string, string>();
        [BindChildren(SubPath = "default_alternatives")]
        public ObservableDictionary<string, string> DefaultAlternatives
        {
            get
            {
                return defaultAlternatives;
            }
        }

        /// <summary>
        /// Returns true if the first sceneinfo indicates the preview node should be generated.
        /// </summary>
        internal bool PreviewEnabled
        {
            get
            {
                var si = GetFirstSceneInfo();
                // Any value other than the exact string "false", including null, enables the
                // preview.
                return si != null && si.PreviewEnabled != "false";
            }
        }

        #endregion

        /// <summary>
        /// Takes a list of model xml fragments and merges them with the model_xml element of this element.
        /// </summary>
        /// <param name="sceneInfoModelXmls"></param>
        /// <param name="masterTemplateModelXml"></param>
        /// <returns>The merged XML</returns>
        /// <remarks>
        /// Used to refresh the MasterTemplate's model_xml element by merging the model_xml of all SceneInfos.
        /// </remarks>
        public static string MergeModels(IEnumerable<string> sceneInfoModelXmls, string masterTemplateModelXml)
        {
            // Fields are merged across scene infos first. Where a master field has the same name,
            // media type and sub-field structure, it replaces the merged one at the same position.
            // Master fields with no match are dropped.
            List<Selroto.Vdf.Modeling.Model> sceneInfoModels = sceneInfoModelXmls.Select(GetModelFromXml).ToList();
            var fieldDefinitions = new List<FieldDef>();

            // With no scene info models the result is an empty model, whatever the master XML
            // holds.
            if (sceneInfoModels.Count > 0)
            {
                // Since we are merging all fields from SceneInfos with MasterTemplates model_xml,
                // the resulting Model may be conflicting - has some fields multiple times.
                // To work around this, we first merge the SceneInfo Models to create one consisting of
                // all fields and then merge those with the MasterTemplates Model.
                var mergedSceneInfoModel = sceneInfoModels.Skip(1).Aggregate(sceneInfoModels.First(),
                    (current, nextModel) => current.MergedWith(nextModel));
                
                fieldDefinitions.AddRange(mergedSceneInfoModel.FieldDefinitions);

                var sceneInfoFields = GetModelFromXml(masterTemplateModelXml).FieldDefinitions;

                var sameFields =  from a in sceneInfoFields join b in fieldDefinitions on a.Name equals b.Name select new { a, b };

                foreach (var fieldPair in sameFields)
                {
                    if (FieldDefsHaveSameDefinition(fieldPair.a, fieldPair.b))
                    {
                        // The position is kept so the field order of the scene infos survives the
                        // swap.
                        var index = fieldDefinitions.IndexOf(fieldPair.b); 
                        fieldDefinitions.RemoveAt(index);
                        fieldDefinitions.Insert(index, fieldPair.a);
                    }
                }

            }
            return GetXmlFromModel(new Selroto.Vdf.Modeling.Model(fieldDefinitions, null, null, null, null));
        }

        private static string GetXmlFromModel(Selroto.Vdf.Modeling.Model model)
        {
            var stringBuilder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            var xmlWriter = XmlWriter.Create(stringBuilder, settings);
            VdfSerializer.WriteModel(model, xmlWriter);
            xmlWriter.Close();

            return stringBuilder.ToString();
        }


        private static Selroto.Vdf.Modeling.Model GetModelFromXml(string xml)
        {
            try
            {
                // Empty or null XML gives an empty model instead of a parse error.
                if (string.IsNullOrEmpty(xml))
                {
                    return new Selroto.Vdf.Modeling.Model(null, null, null, null, null);
                }

                return VdfSerializer.ReadModel(XmlReader.Create(new StringReader(xml)));
            }
            catch (Exception)
            {
                throw;
            }

        }

        private static bool FieldDefsHaveSameDefinition(FieldDef x, FieldDef y)
        {
            // Compares structure recursively: name, media type, and sub-fields pairwise in order.
            if (x.Name != y.Name || x.TypeDef.MediaType != y.TypeDef.MediaType)
                return false;

            if (x.SubFieldDefs.Count != y.SubFieldDefs.Count)
                return false;

            return (x.SubFieldDefs.Zip(y.SubFieldDefs, FieldDefsHaveSameDefinition)).All(same => same);
        }

        public ObservableCollection<string> GetVariants(string concept)
        {
            // An unknown concept gets a fresh list holding only the empty variant, and that list
            // is not stored.
            return conceptToVariantList.ContainsKey(concept) ? conceptToVariantList[concept] : new ObservableCollection<string> { string.Empty };
        }

        /// <summary>
        /// This method will remove a concept not only from the dictionary but also from the ComboBox
        /// </summary>
        /// <param name="concept"></param>
        public void RemoveConcept(string concept)
        {
            // Ignore this call in case the master templates contains at least one scene
            // selector with the given concept.
            // That means we are faking a property change for the variant lists upon saving,
            // as the UI demands it. Effectively we will write out only the non-faked data.
            // Concepts must be deletable so other scene selectors can add the same concept.
            if (SceneSelectors.Any(sceneSelector => sceneSelector.HasConcept(concept)))
            {
                return;
            }
            
            Concepts.Remove(concept);
            conceptToVariantList.Remove(concept);
            if (ConceptsOrVariantsChanged != null)
            {
                ConceptsOrVariantsChanged();
            }
        }

        /// <summary>
        /// This method will remove a variant not only from the dictionary but also from the ComboBox
        /// </summary>
        /// <param name="concept"></param>
        /// <param name="variant"></param>
        public void RemoveVariant(string concept, string variant)
        {
            // Ignore this call in case the master templates contains at least one scene
            // selector with the given concept and variant.
            // That means we are faking a property change for the variant lists upon saving,
            // as the UI demands it. Effectively we will write out only the non-faked data.
            // Variants must be deletable so other scene selectors can add the same concept.
            if (SceneSelectors.Any(sceneSelector => sceneSelector.HasVariant(concept, variant)))
                return;

            // Throws KeyNotFoundException if the concept has no variant list.
            ConceptToVariantList[concept].Remove(variant);
            if (ConceptsOrVariantsChanged != null)
            {
                ConceptsOrVariantsChanged();
            }
        }

        [SuppressMessage("ReSharper", "ReturnValueOfPureMethodIsNotUsed")]
        public IEnumerable<string> GetAllFieldNames()
        {
            // Throws if an alternative has a null SceneInfo.
            return SceneSelectors
                .SelectMany(selector => selector.Alternatives, (selector, alternative) => new {selector, alternative})
                .SelectMany(a => a.alternative.SceneInfo.SchemaFields.Keys, (a, fieldName) => fieldName)
                .Distinct();
        }

        /// <summary>
        /// This method takes all scene infos of the scene selectors and merges their model xmls with the
        /// model xml of itself and replaces its model xml node with the new content
        /// </summary>
        public void RefreshModel()
        {
            var sceneInfoXmls = new List<string>();

            foreach (var sceneSelector in SceneSelectors)
            {
                foreach (var alternative in sceneSelector.Alternatives)
                {
                    // Alternatives without a scene info or with empty model XML are skipped.
                    if ((alternative.SceneInfo != null) && (!string.IsNullOrEmpty(alternative.SceneInfo.ModelXml)))
                    {
                        sceneInfoXmls.Add(alternative.SceneInfo.ModelXml);
                    }
                }
            }

            // The current ModelXml is used as the master side of the merge before it is replaced.
            ModelXml = MergeModels(sceneInfoXmls, ModelXml);
        }

        internal SceneInfo GetFirstSceneInfo()
        {
            SceneInfo firstSceneInfo = null;

            if (SceneSelectors != null && SceneSelectors.Count > 0)
            {
                var ss = SceneSelectors[0];
                if (ss.Alternatives != null && ss.Alternatives.Count > 0)
                {
                    firstSceneInfo = ss.Alternatives[0].SceneInfo;
                }
            }

            return firstSceneInfo;
        }

        internal IEnumerable<SceneInfo> GetAllSceneInfosFromFirstLayer()
        {
            var sceneInfos = new List<SceneInfo>();

            if (SceneSelectors != null && SceneSelectors.Count > 0)
            {
                var ss = SceneSelectors[0];
                if (ss.Alternatives != null && ss.Alternatives.Count > 0)
                {
                    foreach (var alternative in ss.Alternatives)
                    {
                        if (alternative.SceneInfo != null)
                        {
                            sceneInfos.Add(alternative.SceneInfo);
                        }
                    }
                }
            }

            return sceneInfos;
        }

        internal SceneSelector GetSceneSelectorForLayer(string layer)
        {
            return SceneSelectors.FirstOrDefault(ss => ss.Layer == layer);
        }

        internal void OnSceneInfoAddedInAlternative(SceneSelectorAlternative alternative)
        {
            // Ignored while loading, so layers are rebuilt only for a complete template.
            if (!IsComplete) return;

            // Layers come from the first alternative's scene info of each selector. Selectors
            // without one are left out.
            Layers.Clear();
            foreach (var ss in SceneSelectors)
            {
                if (ss.Alternatives.Count > 0 && ss.Alternatives[0].SceneInfo != null)
                {
                    Layers.Add(ss.Alternatives[0].SceneInfo.Layer);
                }
            }

            if (SceneInfoAdded != null)
            {
                SceneInfoAdded(alternative);
            }
        }

        private void SceneSelectors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (var ss in e.NewItems)
                    {
                        ((SceneSelector) ss).Init(this);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (SceneSelector ss in e.OldItems)
                    {
                        OnSceneSelectorRemoved(ss);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
                default:
                    // Reset and Replace are not handled, so Clear on SceneSelectors throws here.
                    throw new ArgumentOutOfRangeException("e", "There is no case for: " + e.Action);

            }
        }

        private void OnSceneSelectorRemoved(SceneSelector ss)
        {
            // remove obsolete layer
            if (Layers.Contains(ss.Layer))
            {
                Layers.Remove(ss.Layer);
            }

            // Concepts are collected first, because removing from Concepts while enumerating it
            // would throw.
            var noLongerInUse = new List<string>();
            foreach (var concept in Concepts)
            {
                // The empty concept is never removed.
                if (!string.IsNullOrEmpty(concept))
                {
                    bool found = false;
                    foreach (var sceneSelector in sceneSelectors)
                    {
                        if (sceneSelector.HasConcept(concept))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        noLongerInUse.Add(concept);
                    }
                }
            }

            foreach (var concept in noLongerInUse)
            {
                Concepts.Remove(concept);
                ConceptToVariantList.Remove(concept);
            }

            // The event fires only when something was actually removed.
            if (noLongerInUse.Count > 0 && ConceptsOrVariantsChanged != null)
            {
                ConceptsOrVariantsChanged();
            }
        }
    }
}
