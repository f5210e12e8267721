/*
 * Edits a combo master template, built from several single-layer leaf templates that share one
 * background scene. CanOpenEditor checks a selection of template names and returns an error text,
 * or an empty string when the editor may open. InitializeEditor stores the playlist and the
 * selection, then builds Layers either at once or after the playlist reports IsComplete. Leaf
 * IsDirty notifications and edits to name and description update isDirty, which CanSave requires.
 * Save takes the first active leaf of each layer, merges their default variables, builds an
 * element XML and sends it over the playlist's MseConnection, replacing an existing combo template
 * or adding a new child.
 */
namespace Selroto.Mse.Controls.Wpf.ComboTemplateEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Linq;

    using Selroto.Collections;
    using Selroto.Utilities.General;
    using Selroto.Utilities.Logging;

    public class ComboTemplateEditorViewModel : NotifyPropertyChangedBase
    {
        #region Fields
        /// <summary>
        /// Playlist whose Elements are searched by name; its Path and MseConnection receive the
        /// saved XML.
        /// </summary>
        private Mse.Playlist.Playlist masterTemplateList;

        /// <summary>
        /// Background scene of the first selected template; only single-layer templates with this
        /// same scene are offered as leaves.
        /// </summary>
        private string bgscene;

        private string masterTemplateName;

        private string masterTemplateDescription;

        /// <summary>
        /// The caller's collection from InitializeEditor, read to mark leaves active; when an
        /// existing combo is loaded it is cleared and refilled in place.
        /// </summary>
        private ICollection<string> selectedTemplates;

        /// <summary>
        /// Holds only whether the current name is valid; the CanSave getter also requires isDirty.
        /// </summary>
        private bool canSave;

        private bool isDirty;

        /// <summary>
        /// Set only when an existing combo is loaded; for a new template it stays at its previous
        /// value, null on first use, so the placeholder name already counts as changed.
        /// </summary>
        private string originalMasterTemplateName;

        private string originalMasterTemplateDescription;
        #endregion

        public ComboTemplateEditorViewModel()
        {
            this.Layers = new ObservableCollection<LayerViewModel>();
            this.LayerNames = new Dictionary<string, LayerViewModel>();
        }
        #region Properties
        /// <summary>
        /// True only when the name is valid and something differs from the loaded state; setting it
        /// to true does not make it return true while nothing is dirty.
        /// </summary>
        public bool CanSave
        {
            get
            {
                return this.canSave && this.isDirty;
            }
            set
            {
                this.canSave = value;
                this.FirePropertyChanged("CanSave");
            }
        }
        
        public string MasterTemplateName
        {
            get
            {
                return this.masterTemplateName;
            }

            set
            {
                // isDirty is taken from the name comparison alone here, then the name must be
                // non-empty and contain no space, so "my combo" disables saving while "my_combo"
                // is accepted.
                this.isDirty = value != this.originalMasterTemplateName;
                this.CanSave = !string.IsNullOrEmpty(value) && !value.Contains(" ");

                this.Set(ref this.masterTemplateName, value, "MasterTemplateName");
            }
        }

        public string MasterTemplateDescription
        {
            get
            {
                return this.masterTemplateDescription;
            }

            set
            {
                // isDirty is taken from the description comparison alone; canSave is not
                // reassigned, so CanSave is raised directly to make bindings re-read it.
                this.isDirty = value != this.originalMasterTemplateDescription;

                this.FirePropertyChanged("CanSave");

                this.Set(ref this.masterTemplateDescription, value, "MasterTemplateDescription");
            }
        }

        /// <summary>
        /// One entry per distinct layer name among the eligible templates, in the order each layer
        /// is first met in the playlist.
        /// </summary>
        public ObservableCollection<LayerViewModel> Layers { get; private set; }

        /// <summary>
        /// Index by layer name into the same LayerViewModel instances held in Layers, so each layer
        /// appears only once.
        /// </summary>
        internal Dictionary<string, LayerViewModel> LayerNames { get; private set; }
        #endregion

        /// <summary>
        /// Names not found in masterTemplates are skipped. A single selected template passes if it
        /// has transition logic; several must each have exactly one layer and transition logic,
        /// share the first one's background scene and sit on distinct layers. For example A and B
        /// both on layer L1 give one distinct layer for two templates, so the "same layer" message
        /// is returned.
        /// </summary>
        public static string CanOpenEditor(IEnumerable<string> nameList, Mse.Playlist.Playlist masterTemplates)
        {
            List<Mse.Playlist.PlaylistMasterTemplate> selectedMasterTemplates = new List<Mse.Playlist.PlaylistMasterTemplate>();
            foreach (string name in nameList)
            {
                Mse.Playlist.PlaylistMasterTemplate masterTemplate = FindMasterTemplate(name, masterTemplates);
                if (masterTemplate != null)
                {
                    selectedMasterTemplates.Add(masterTemplate);
                }
            }
            
            if (selectedMasterTemplates.Count == 0)
            {
                return "No templates selected.";
            }

            if (selectedMasterTemplates.Count == 1)
            {
                if (selectedMasterTemplates[0].HasTransitionLogic)
                {
                    return string.Empty;
                }

                return string.Format(
                    "The template {0} is not a Transition Logic template.", 
                    selectedMasterTemplates[0].Name);
            }

            // The list is reused, but each check returns as soon as it gains entries, so every
            // later check starts from an empty list.
            List<Mse.Playlist.PlaylistMasterTemplate> nonConformers = new List<Mse.Playlist.PlaylistMasterTemplate>();

            nonConformers.AddRange(
                selectedMasterTemplates.Where(
                    entry =>
                        entry.Layers.Count == 0));
            if (nonConformers.Count > 0)
            {
                return "The following template(s) have no layer specified: " + string.Join(", ", nonConformers.Select(t => t.Name));
            }

            nonConformers.AddRange(
                selectedMasterTemplates.Where(
                    entry =>
                        entry.Layers.Count > 1));
            if (nonConformers.Count > 0)
            {
                return "The following template(s) is already a combo template: " + string.Join(", ", nonConformers.Select(t => t.Name));
            }

            nonConformers.AddRange(
                selectedMasterTemplates.Where(
                    entry =>
                        !entry.HasTransitionLogic));
            if (nonConformers.Count > 0)
            {
                return "The following template(s) does not have Transition Logic: " + string.Join(", ", nonConformers.Select(t => t.Name));
            }

            string bg = selectedMasterTemplates[0].BackgroundScene;

            if (selectedMasterTemplates.Any(t => t.BackgroundScene != bg))
            {
                return "Some of the Transition Logic templates have different background scenes.";
            }

            // Distinct compares the first layer of each template; fewer distinct layers than
            // templates means at least two share one.
            if (selectedMasterTemplates.Select(t => t.Layers[0]).Distinct().Count() < selectedMasterTemplates.Count)
            {
                return "Some of the templates are on the same layer.";
            }
            return string.Empty;
        }

        /// <summary>
        /// bgscene is cleared before validation, so a failed call still drops the previous
        /// background. Null or empty arguments throw ArgumentException. If the playlist is not yet
        /// complete, building waits for its IsComplete notification.
        /// </summary>
        public void InitializeEditor(Mse.Playlist.Playlist masterTemplates, ICollection<string> selectedMasterTemplates)
        {
            this.bgscene = null;

            if (selectedMasterTemplates == null || selectedMasterTemplates.Count == 0)
            {
                throw new ArgumentException("The selectedMasterTemplates argument cannot be null or empty.");
            }

            if (masterTemplates == null)
            {
                throw new ArgumentException("The masterTemplates argument cannot be null.");
            }

            this.selectedTemplates = selectedMasterTemplates;
            this.masterTemplateList = masterTemplates;
            
            if (this.masterTemplateList.IsComplete)
            {
                this.BuildMasterTemplateViewModel();
            }
            else
            {
                this.masterTemplateList.PropertyChanged += this.MasterTemplateListPropertyChanged;
            }
        }

        /// <summary>
        /// Does nothing when no layer has an active leaf. Default variables of all chosen leaves
        /// are merged in layer order, so when two leaves both define the same key, the leaf from
        /// the later layer wins; leaves with null DefaultVariables are skipped.
        /// </summary>
        public void Save()
        {
            var leafTemplates = this.FindActiveLeafTemplates();

            if (leafTemplates.Count() == 0)
            {
                return;
            }

            Dictionary<string, string> alternatives = new Dictionary<string, string>();

            foreach (Mse.Playlist.PlaylistMasterTemplate leafTemplate in leafTemplates)
            {
                if (leafTemplate.DefaultVariables != null)
                {
                    foreach (KeyValuePair<string, string> variable in leafTemplate.DefaultVariables)
                    {
                        alternatives[variable.Key] = variable.Value;
                    }
                }
            }

            this.CreateOrReplaceMasterTemplate(alternatives, leafTemplates);
        }

        /// <summary>
        /// Makes one "ref" child per leaf, whose text is the path of that leaf's first external
        /// scene selector. When an existing combo has a scene selector on the same layer, its name
        /// becomes the name attribute, so the existing selector names carry over; the literal "ref"
        /// marks "no match", so a selector actually named "ref" also leaves the attribute off.
        /// </summary>
        private static XElement CreateLayersXml(
            Mse.Playlist.PlaylistMasterTemplate existingMasterTemplate,
            IEnumerable<Mse.Playlist.PlaylistMasterTemplate> templates)
        {
            var result = new XElement("entry");
            result.SetAttributeValue("name", "layers");

            foreach (var template in templates)
            {
                string layer = template.GetFirstSceneInfo().Layer;
                string sceneSelectorNode = "ref";

                if (existingMasterTemplate != null)
                {
                    foreach (
                        Mse.Playlist.Model.SceneSelector sceneSelector in existingMasterTemplate.SceneSelectors
                        )
                    {
                        if (sceneSelector.Layer == layer)
                        {
                            sceneSelectorNode = sceneSelector.Name;
                            break;
                        }
                    }
                }

                var xelement = new XElement("ref");
                if (sceneSelectorNode != "ref")
                {
                    xelement.SetAttributeValue("name", sceneSelectorNode);
                }

                xelement.SetValue(FindExternalSceneSelectorPath(template));
                result.Add(xelement);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string for a null template, a template without scene selectors, or one
        /// whose first selector has no external scene selector.
        /// </summary>
        private static string FindExternalSceneSelectorPath(Mse.Playlist.PlaylistMasterTemplate mt)
        {
            if (mt == null)
            {
                return string.Empty;
            }

            if (mt.SceneSelectors.Count > 0
                && mt.SceneSelectors[0].ExternalSceneSelector != null)
            {
                return mt.SceneSelectors[0].ExternalSceneSelector.Path;
            }

            return string.Empty;
        }

        /// <summary>
        /// An empty description falls back to the leaf descriptions joined with ", ", for example
        /// "Lower third, Ticker". Children are added in the order default_alternatives, layers,
        /// model_xml.
        /// </summary>
        private static XElement CreateMasterTemplateXml(
            Mse.Playlist.PlaylistMasterTemplate existingMasterTemplate, 
            string name, 
            string description, 
            Dictionary<string, string> defaultAlternatives, 
            IEnumerable<Mse.Playlist.PlaylistMasterTemplate> leafTemplates)
        {
            if (string.IsNullOrEmpty(description))
            {
                description = string.Join(", ", leafTemplates.Select(t => t.Description));
            }

            var result = new XElement("element");
            result.SetAttributeValue("name", name); 
            result.SetAttributeValue("templatedescription", description); 
            result.Add(CreateDefaultAlternativesXml(defaultAlternatives));
            result.Add(CreateLayersXml(existingMasterTemplate, leafTemplates));
            result.Add(CreateVdfModelXml(leafTemplates));
            
            return result;
        }

        /// <summary>
        /// Collects the non-empty ModelXml of every scene info on each leaf's first layer and
        /// stores the single result of MergeModels as the entry text.
        /// </summary>
        private static XElement CreateVdfModelXml(IEnumerable<Mse.Playlist.PlaylistMasterTemplate> leafTemplates)
        {
            var modelXml = new XElement("entry");
            modelXml.SetAttributeValue("name", "model_xml");

            var models = new List<string>();
            foreach (Mse.Playlist.PlaylistMasterTemplate template in leafTemplates)
            {
                foreach (Mse.Playlist.Model.SceneInfo info in template.GetAllSceneInfosFromFirstLayer())
                {
                    if (!string.IsNullOrEmpty(info.ModelXml))
                    {
                        models.Add(info.ModelXml);
                    }
                }
            }

            modelXml.SetValue(Mse.Playlist.Model.MasterTemplateModel.MergeModels(models, null));
            return modelXml;
        }

        /// <summary>
        /// Returns null when no element has the name or the first match is not a
        /// PlaylistMasterTemplate; static so CanOpenEditor can use it without an initialized
        /// instance.
        /// </summary>
        private static Mse.Playlist.PlaylistMasterTemplate FindMasterTemplate(string name, Mse.Playlist.Playlist masterTemplates)
        {
            return masterTemplates.Elements.FirstOrDefault(entry => entry.Name == name) as Mse.Playlist.PlaylistMasterTemplate;
        }

        /// <summary>
        /// Writes one child entry per variable, with the key as name attribute and the value as
        /// text.
        /// </summary>
        private static XElement CreateDefaultAlternativesXml(Dictionary<string, string> defaultAlternatives)
        {
            var result = new XElement("entry");
            result.SetAttributeValue("name", "default_alternatives");

            foreach (KeyValuePair<string, string> variable in defaultAlternatives)
            {
                var entry = new XElement("entry");
                entry.SetAttributeValue("name", variable.Key);
                entry.SetValue(variable.Value);
                result.Add(entry);
            }
            
            return result;
        }

        /// <summary>
        /// Refuses and logs an error when the name is empty or an existing template with that name
        /// is not a combo template, so only combo templates are replaced. Otherwise the XML
        /// replaces the existing template at its path or is added as a child of the playlist's
        /// path.
        /// </summary>
        private void CreateOrReplaceMasterTemplate(
            Dictionary<string, string> defaultAlternatives, 
            IEnumerable<Mse.Playlist.PlaylistMasterTemplate> leafTemplates)
        {
            Mse.Playlist.PlaylistMasterTemplate existingMasterTemplate = this.FindEntry(this.MasterTemplateName);
            string xml = CreateMasterTemplateXml(existingMasterTemplate, this.MasterTemplateName, this.MasterTemplateDescription, defaultAlternatives, leafTemplates).ToString();
            if (string.IsNullOrEmpty(this.MasterTemplateName) || string.IsNullOrEmpty(xml)
                || (existingMasterTemplate != null && !existingMasterTemplate.IsComboTemplate))
            {
                AppLog.Error("Could not save the master template: " + this.MasterTemplateName);
                return;
            }

            if (existingMasterTemplate != null)
            {
                this.masterTemplateList.MseConnection.ReplaceWithXml(existingMasterTemplate.Path, xml);
            }
            else
            {
                this.masterTemplateList.MseConnection.AddChild(this.masterTemplateList.Path, xml);
            }
        }

        /// <summary>
        /// Takes at most one leaf per layer, the first active one found; layers with no active leaf
        /// add nothing. The order of the result follows Layers.
        /// </summary>
        private IEnumerable<Mse.Playlist.PlaylistMasterTemplate> FindActiveLeafTemplates()
        {
            Collection<Mse.Playlist.PlaylistMasterTemplate> result = new Collection<Mse.Playlist.PlaylistMasterTemplate>();

            foreach (LayerViewModel layer in this.Layers)
            {
                foreach (LeafSceneViewModel leaf in layer.LeafScenes.Where(leaf => leaf.IsActive))
                {
                    result.Add(this.FindEntry(leaf.Name));
                    break;
                }
            }

            return result;
        }

        private Mse.Playlist.PlaylistMasterTemplate FindEntry(string name)
        {
            return this.masterTemplateList.Elements.FirstOrDefault(c => c.Name == name) as Mse.Playlist.PlaylistMasterTemplate;
        }

        /// <summary>
        /// Rebuilds both layer collections from scratch. The first selected name decides the base:
        /// an existing combo supplies its name, description and, through its external scene
        /// selectors, the set of active leaves, while any other template starts a new combo with
        /// placeholder texts.
        /// </summary>
        private void BuildMasterTemplateViewModel()
        {
            this.Layers.Clear();
            this.LayerNames.Clear();

            var selectedMasterTemplate = this.FindEntry(this.selectedTemplates.ElementAt(0));
            this.bgscene = selectedMasterTemplate.BackgroundScene;

            if (selectedMasterTemplate.IsComboTemplate)
            {
                // The setters here still compare against the previous originals; the call at the
                // end recomputes isDirty once the originals are set.
                this.MasterTemplateName = selectedMasterTemplate.Name;
                this.originalMasterTemplateName = this.masterTemplateName;
                
                this.MasterTemplateDescription = selectedMasterTemplate.Description;
                this.originalMasterTemplateDescription = this.MasterTemplateDescription;

                // Clears the caller's collection and refills it with the leaf names the combo
                // refers to, so those leaves are marked active below.
                this.selectedTemplates.Clear();

                foreach (Mse.Playlist.Model.SceneSelector sceneSelector in selectedMasterTemplate.SceneSelectors)
                {
                    if (sceneSelector.ExternalSceneSelector != null)
                    {
                        this.selectedTemplates.Add(sceneSelector.ExternalSceneSelector.Name);
                    }
                }
            }
            else
            {
                this.MasterTemplateName = "(untitled)";
                this.MasterTemplateDescription = "(new combo template)";
            }

            // The foreach casts each element to PlaylistMasterTemplate, so every element of the
            // playlist must be one.
            foreach (Mse.Playlist.PlaylistMasterTemplate masterTemplate in this.masterTemplateList.Elements)
            {
                if (masterTemplate.BackgroundScene == this.bgscene && masterTemplate.Layers.Count == 1)
                {
                    var layerName = masterTemplate.Layers[0];

                    LayerViewModel layerViewModel;
                    if (!this.LayerNames.ContainsKey(layerName))
                    {
                        layerViewModel = new LayerViewModel(layerName);
                        this.Layers.Add(layerViewModel);
                        this.LayerNames[layerName] = layerViewModel;
                    }

                    layerViewModel = this.LayerNames[layerName];

                    var sceneSelector = masterTemplate.GetSceneSelectorForLayer(layerName);

                    // Distinct scene states in alternative order, skipping alternatives without
                    // SceneInfo, turned into one text by CommaText for the leaf's State.
                    var states = new Collection<string>();
                    foreach (Mse.Playlist.Model.SceneSelectorAlternative alternative in sceneSelector.Alternatives)
                    {
                        if (alternative.SceneInfo != null && !states.Contains(alternative.SceneInfo.State))
                        {
                            states.Add(alternative.SceneInfo.State);
                        }
                    }

                    var leafScene = new LeafSceneViewModel
                    {
                        Name = masterTemplate.Name,
                        Description = masterTemplate.TemplateDescription,
                        State = states.CommaText()
                    };

                    // Active leaves start with OriginalIsActive equal to IsActive, so they are not
                    // dirty until toggled. IsActive is set before the leaf is added to its layer,
                    // so the layer's one-active rule is not run during building.
                    if (this.selectedTemplates.Contains(leafScene.Name))
                    {
                        leafScene.IsActive = true;
                        leafScene.OriginalIsActive = true;
                    }

                    // LayerViewModel raises "IsDirty" on a leaf after each IsActive change; this
                    // handler turns that into a recomputed isDirty.
                    leafScene.PropertyChanged += this.LeafSceneViewModel_PropertyChanged;

                    // A leaf whose state text is exactly "O" goes to the top of its layer; all
                    // others are appended in playlist order.
                    if (leafScene.State == "O")
                    {
                        layerViewModel.LeafScenes.Insert(0, leafScene);
                    }
                    else
                    {
                        layerViewModel.LeafScenes.Add(leafScene);
                    }
                }
            }

            this.CheckIsDirty();
        }

        private void LeafSceneViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDirty")
            {
                this.CheckIsDirty();
            }
        }
        /// <summary>
        /// Dirty when any leaf's IsActive differs from its original, or the description or name
        /// differs from the loaded values; CanSave is raised so bindings re-read it.
        /// </summary>
        private void CheckIsDirty()
        {
            this.isDirty = false;
            if (this.CheckIsLayersDirty() || this.CheckIsDescriptionDirty() || this.originalMasterTemplateName != this.MasterTemplateName)
            {
                this.isDirty = true;
            }

            this.FirePropertyChanged("CanSave");
        }

        private bool CheckIsLayersDirty()
        {
            return this.Layers.Any(layer => layer.LeafScenes.Where(leaf => leaf.IsDirty).Any());
        }

        private bool CheckIsDescriptionDirty()
        {
            return this.originalMasterTemplateDescription != this.MasterTemplateDescription;
        }

        /// <summary>
        /// Builds once when the playlist reports IsComplete as true, then unsubscribes so later
        /// notifications do not rebuild and wipe the user's edits.
        /// </summary>
        private void MasterTemplateListPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsComplete" && this.masterTemplateList.IsComplete)
            {
                this.BuildMasterTemplateViewModel();

                this.masterTemplateList.PropertyChanged -= this.MasterTemplateListPropertyChanged;
            }
        }
    }
}
