namespace ODataServerLib.Views {
    public class Container : System.Data.Services.Client.DataServiceContext {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<Transaction> _Transaction;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PreAuthenticatedHosts> _PreAuthenticatedHosts;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<Category> _Category;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<VariantPlakatVariants> _VariantPlakatVariants;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<VariantPlakatVariantsKonsept> _VariantPlakatVariantsKonsept;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<SearchProviders> _SearchProviders;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatInfoPlakatVariantsVariantPlakatData> _PlakatInfoPlakatVariantsVariantPlakatData;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<VariantControlScenesControlScenes> _VariantControlScenesControlScenes;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<KonseptVariantPlakatVariantsControlScenes> _KonseptVariantPlakatVariantsControlScenes;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<KonseptVariantVariantControlScenesControlScenes> _KonseptVariantVariantControlScenesControlScenes;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<VariantControlScenes> _VariantControlScenes;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<Variant> _Variant;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TemplateUpdateScript> _TemplateUpdateScript;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TemplateControlScenesControlScenes> _TemplateControlScenesControlScenes;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants> _GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<GeneratedTemplatesKonseptPlakatInfoPlakatVariants> _GeneratedTemplatesKonseptPlakatInfoPlakatVariants;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<VariantKonseptPlakatInfoPlakatVariants> _VariantKonseptPlakatInfoPlakatVariants;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatInfoGeneratedTemplates> _PlakatInfoGeneratedTemplates;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TemplateControlScenes> _TemplateControlScenes;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TemplateControls> _TemplateControls;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<KonseptPlakatVariantsVariant> _KonseptPlakatVariantsVariant;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TScriptUnits> _TScriptUnits;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TScriptUnitsTTemplateScripts> _TScriptUnitsTTemplateScripts;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TMsePlaylistXml> _TMsePlaylistXml;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<KonseptPlakatInfoPlakatVariants> _KonseptPlakatInfoPlakatVariants;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatVariants> _PlakatVariants;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatStops> _PlakatStops;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatInfo> _PlakatInfo;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatDataStructPlakatData> _PlakatDataStructPlakatData;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatDataStruct> _PlakatDataStruct;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatInfoPlakatData> _PlakatInfoPlakatData;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatDataPlakatInfoVariant> _PlakatDataPlakatInfoVariant;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatDataPlakatInfoKonseptVariant> _PlakatDataPlakatInfoKonseptVariant;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatDataCmd> _PlakatDataCmd;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatData> _PlakatData;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<VCPParameters> _VCPParameters;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<Changelog> _Changelog;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TemplateControlsGeneratedTemplates> _TemplateControlsGeneratedTemplates;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatDataPlakatInfoKonseptPlakatVariantsVariant> _PlakatDataPlakatInfoKonseptPlakatVariantsVariant;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<GeneratedTemplates> _GeneratedTemplates;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<ControlScenes> _ControlScenes;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<Konsept> _Konsept;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatVariantsVariantTemplateControlScenes> _PlakatVariantsVariantTemplateControlScenes;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TagTemplate> _TagTemplate;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TTemplateScripts> _TTemplateScripts;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatVariantsPlakatInfo> _PlakatVariantsPlakatInfo;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatInfoKonseptPlakatVariants> _PlakatInfoKonseptPlakatVariants;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<Tag> _Tag;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TagTemplateTag> _TagTemplateTag;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<GeneratedTemplatesTemplateControlsPlakatVariants> _GeneratedTemplatesTemplateControlsPlakatVariants;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<VariantControlScenesTemplateControlScenes> _VariantControlScenesTemplateControlScenes;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TemplateControlScenesControlScenesVariant> _TemplateControlScenesControlScenesVariant;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<VariantPlakatData> _VariantPlakatData;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<VariantCategoryOutputChannel> _VariantCategoryOutputChannel;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<OutputChannel> _OutputChannel;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel> _PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<TemplateUpdateScriptCommand> _TemplateUpdateScriptCommand;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<SeqVariant> _SeqVariant;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<SeqPlakatData> _SeqPlakatData;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<SeqGenTemplateId> _SeqGenTemplateId;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<SeqControlScenes> _SeqControlScenes;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<PlakatDataKonseptVariantGeneratedTemplates> _PlakatDataKonseptVariantGeneratedTemplates;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceQuery<Test> _Test;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public Container(global::System.Uri serviceRoot) : 
                base(serviceRoot, global::System.Data.Services.Common.DataServiceProtocolVersion.V2) {
            this.ResolveName = new global::System.Func<global::System.Type, string>(this.ResolveNameFromType);
            this.Format.LoadServiceModel = GeneratedEdmModel.GetInstance;
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        protected string ResolveNameFromType(global::System.Type clientType) {
            return clientType.FullName;
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<Transaction> Transaction {
            get {
                if ((this._Transaction == null)) {
                    this._Transaction = base.CreateQuery<Transaction>("Transaction");
                }
                return this._Transaction;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PreAuthenticatedHosts> PreAuthenticatedHosts {
            get {
                if ((this._PreAuthenticatedHosts == null)) {
                    this._PreAuthenticatedHosts = base.CreateQuery<PreAuthenticatedHosts>("PreAuthenticatedHosts");
                }
                return this._PreAuthenticatedHosts;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<Category> Category {
            get {
                if ((this._Category == null)) {
                    this._Category = base.CreateQuery<Category>("Category");
                }
                return this._Category;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<VariantPlakatVariants> VariantPlakatVariants {
            get {
                if ((this._VariantPlakatVariants == null)) {
                    this._VariantPlakatVariants = base.CreateQuery<VariantPlakatVariants>("VariantPlakatVariants");
                }
                return this._VariantPlakatVariants;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<VariantPlakatVariantsKonsept> VariantPlakatVariantsKonsept {
            get {
                if ((this._VariantPlakatVariantsKonsept == null)) {
                    this._VariantPlakatVariantsKonsept = base.CreateQuery<VariantPlakatVariantsKonsept>("VariantPlakatVariantsKonsept");
                }
                return this._VariantPlakatVariantsKonsept;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<SearchProviders> SearchProviders {
            get {
                if ((this._SearchProviders == null)) {
                    this._SearchProviders = base.CreateQuery<SearchProviders>("SearchProviders");
                }
                return this._SearchProviders;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatInfoPlakatVariantsVariantPlakatData> PlakatInfoPlakatVariantsVariantPlakatData {
            get {
                if ((this._PlakatInfoPlakatVariantsVariantPlakatData == null)) {
                    this._PlakatInfoPlakatVariantsVariantPlakatData = base.CreateQuery<PlakatInfoPlakatVariantsVariantPlakatData>("PlakatInfoPlakatVariantsVariantPlakatData");
                }
                return this._PlakatInfoPlakatVariantsVariantPlakatData;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<VariantControlScenesControlScenes> VariantControlScenesControlScenes {
            get {
                if ((this._VariantControlScenesControlScenes == null)) {
                    this._VariantControlScenesControlScenes = base.CreateQuery<VariantControlScenesControlScenes>("VariantControlScenesControlScenes");
                }
                return this._VariantControlScenesControlScenes;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<KonseptVariantPlakatVariantsControlScenes> KonseptVariantPlakatVariantsControlScenes {
            get {
                if ((this._KonseptVariantPlakatVariantsControlScenes == null)) {
                    this._KonseptVariantPlakatVariantsControlScenes = base.CreateQuery<KonseptVariantPlakatVariantsControlScenes>("KonseptVariantPlakatVariantsControlScenes");
                }
                return this._KonseptVariantPlakatVariantsControlScenes;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<KonseptVariantVariantControlScenesControlScenes> KonseptVariantVariantControlScenesControlScenes {
            get {
                if ((this._KonseptVariantVariantControlScenesControlScenes == null)) {
                    this._KonseptVariantVariantControlScenesControlScenes = base.CreateQuery<KonseptVariantVariantControlScenesControlScenes>("KonseptVariantVariantControlScenesControlScenes");
                }
                return this._KonseptVariantVariantControlScenesControlScenes;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<VariantControlScenes> VariantControlScenes {
            get {
                if ((this._VariantControlScenes == null)) {
                    this._VariantControlScenes = base.CreateQuery<VariantControlScenes>("VariantControlScenes");
                }
                return this._VariantControlScenes;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<Variant> Variant {
            get {
                if ((this._Variant == null)) {
                    this._Variant = base.CreateQuery<Variant>("Variant");
                }
                return this._Variant;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TemplateUpdateScript> TemplateUpdateScript {
            get {
                if ((this._TemplateUpdateScript == null)) {
                    this._TemplateUpdateScript = base.CreateQuery<TemplateUpdateScript>("TemplateUpdateScript");
                }
                return this._TemplateUpdateScript;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TemplateControlScenesControlScenes> TemplateControlScenesControlScenes {
            get {
                if ((this._TemplateControlScenesControlScenes == null)) {
                    this._TemplateControlScenesControlScenes = base.CreateQuery<TemplateControlScenesControlScenes>("TemplateControlScenesControlScenes");
                }
                return this._TemplateControlScenesControlScenes;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants> GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants {
            get {
                if ((this._GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants == null)) {
                    this._GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants = base.CreateQuery<GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants>("GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants");
                }
                return this._GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<GeneratedTemplatesKonseptPlakatInfoPlakatVariants> GeneratedTemplatesKonseptPlakatInfoPlakatVariants {
            get {
                if ((this._GeneratedTemplatesKonseptPlakatInfoPlakatVariants == null)) {
                    this._GeneratedTemplatesKonseptPlakatInfoPlakatVariants = base.CreateQuery<GeneratedTemplatesKonseptPlakatInfoPlakatVariants>("GeneratedTemplatesKonseptPlakatInfoPlakatVariants");
                }
                return this._GeneratedTemplatesKonseptPlakatInfoPlakatVariants;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<VariantKonseptPlakatInfoPlakatVariants> VariantKonseptPlakatInfoPlakatVariants {
            get {
                if ((this._VariantKonseptPlakatInfoPlakatVariants == null)) {
                    this._VariantKonseptPlakatInfoPlakatVariants = base.CreateQuery<VariantKonseptPlakatInfoPlakatVariants>("VariantKonseptPlakatInfoPlakatVariants");
                }
                return this._VariantKonseptPlakatInfoPlakatVariants;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatInfoGeneratedTemplates> PlakatInfoGeneratedTemplates {
            get {
                if ((this._PlakatInfoGeneratedTemplates == null)) {
                    this._PlakatInfoGeneratedTemplates = base.CreateQuery<PlakatInfoGeneratedTemplates>("PlakatInfoGeneratedTemplates");
                }
                return this._PlakatInfoGeneratedTemplates;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TemplateControlScenes> TemplateControlScenes {
            get {
                if ((this._TemplateControlScenes == null)) {
                    this._TemplateControlScenes = base.CreateQuery<TemplateControlScenes>("TemplateControlScenes");
                }
                return this._TemplateControlScenes;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TemplateControls> TemplateControls {
            get {
                if ((this._TemplateControls == null)) {
                    this._TemplateControls = base.CreateQuery<TemplateControls>("TemplateControls");
                }
                return this._TemplateControls;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<KonseptPlakatVariantsVariant> KonseptPlakatVariantsVariant {
            get {
                if ((this._KonseptPlakatVariantsVariant == null)) {
                    this._KonseptPlakatVariantsVariant = base.CreateQuery<KonseptPlakatVariantsVariant>("KonseptPlakatVariantsVariant");
                }
                return this._KonseptPlakatVariantsVariant;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TScriptUnits> TScriptUnits {
            get {
                if ((this._TScriptUnits == null)) {
                    this._TScriptUnits = base.CreateQuery<TScriptUnits>("TScriptUnits");
                }
                return this._TScriptUnits;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TScriptUnitsTTemplateScripts> TScriptUnitsTTemplateScripts {
            get {
                if ((this._TScriptUnitsTTemplateScripts == null)) {
                    this._TScriptUnitsTTemplateScripts = base.CreateQuery<TScriptUnitsTTemplateScripts>("TScriptUnitsTTemplateScripts");
                }
                return this._TScriptUnitsTTemplateScripts;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TMsePlaylistXml> TMsePlaylistXml {
            get {
                if ((this._TMsePlaylistXml == null)) {
                    this._TMsePlaylistXml = base.CreateQuery<TMsePlaylistXml>("TMsePlaylistXml");
                }
                return this._TMsePlaylistXml;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<KonseptPlakatInfoPlakatVariants> KonseptPlakatInfoPlakatVariants {
            get {
                if ((this._KonseptPlakatInfoPlakatVariants == null)) {
                    this._KonseptPlakatInfoPlakatVariants = base.CreateQuery<KonseptPlakatInfoPlakatVariants>("KonseptPlakatInfoPlakatVariants");
                }
                return this._KonseptPlakatInfoPlakatVariants;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatVariants> PlakatVariants {
            get {
                if ((this._PlakatVariants == null)) {
                    this._PlakatVariants = base.CreateQuery<PlakatVariants>("PlakatVariants");
                }
                return this._PlakatVariants;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatStops> PlakatStops {
            get {
                if ((this._PlakatStops == null)) {
                    this._PlakatStops = base.CreateQuery<PlakatStops>("PlakatStops");
                }
                return this._PlakatStops;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatInfo> PlakatInfo {
            get {
                if ((this._PlakatInfo == null)) {
                    this._PlakatInfo = base.CreateQuery<PlakatInfo>("PlakatInfo");
                }
                return this._PlakatInfo;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatDataStructPlakatData> PlakatDataStructPlakatData {
            get {
                if ((this._PlakatDataStructPlakatData == null)) {
                    this._PlakatDataStructPlakatData = base.CreateQuery<PlakatDataStructPlakatData>("PlakatDataStructPlakatData");
                }
                return this._PlakatDataStructPlakatData;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatDataStruct> PlakatDataStruct {
            get {
                if ((this._PlakatDataStruct == null)) {
                    this._PlakatDataStruct = base.CreateQuery<PlakatDataStruct>("PlakatDataStruct");
                }
                return this._PlakatDataStruct;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatInfoPlakatData> PlakatInfoPlakatData {
            get {
                if ((this._PlakatInfoPlakatData == null)) {
                    this._PlakatInfoPlakatData = base.CreateQuery<PlakatInfoPlakatData>("PlakatInfoPlakatData");
                }
                return this._PlakatInfoPlakatData;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatDataPlakatInfoVariant> PlakatDataPlakatInfoVariant {
            get {
                if ((this._PlakatDataPlakatInfoVariant == null)) {
                    this._PlakatDataPlakatInfoVariant = base.CreateQuery<PlakatDataPlakatInfoVariant>("PlakatDataPlakatInfoVariant");
                }
                return this._PlakatDataPlakatInfoVariant;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatDataPlakatInfoKonseptVariant> PlakatDataPlakatInfoKonseptVariant {
            get {
                if ((this._PlakatDataPlakatInfoKonseptVariant == null)) {
                    this._PlakatDataPlakatInfoKonseptVariant = base.CreateQuery<PlakatDataPlakatInfoKonseptVariant>("PlakatDataPlakatInfoKonseptVariant");
                }
                return this._PlakatDataPlakatInfoKonseptVariant;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatDataCmd> PlakatDataCmd {
            get {
                if ((this._PlakatDataCmd == null)) {
                    this._PlakatDataCmd = base.CreateQuery<PlakatDataCmd>("PlakatDataCmd");
                }
                return this._PlakatDataCmd;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatData> PlakatData {
            get {
                if ((this._PlakatData == null)) {
                    this._PlakatData = base.CreateQuery<PlakatData>("PlakatData");
                }
                return this._PlakatData;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<VCPParameters> VCPParameters {
            get {
                if ((this._VCPParameters == null)) {
                    this._VCPParameters = base.CreateQuery<VCPParameters>("VCPParameters");
                }
                return this._VCPParameters;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<Changelog> Changelog {
            get {
                if ((this._Changelog == null)) {
                    this._Changelog = base.CreateQuery<Changelog>("Changelog");
                }
                return this._Changelog;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TemplateControlsGeneratedTemplates> TemplateControlsGeneratedTemplates {
            get {
                if ((this._TemplateControlsGeneratedTemplates == null)) {
                    this._TemplateControlsGeneratedTemplates = base.CreateQuery<TemplateControlsGeneratedTemplates>("TemplateControlsGeneratedTemplates");
                }
                return this._TemplateControlsGeneratedTemplates;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatDataPlakatInfoKonseptPlakatVariantsVariant> PlakatDataPlakatInfoKonseptPlakatVariantsVariant {
            get {
                if ((this._PlakatDataPlakatInfoKonseptPlakatVariantsVariant == null)) {
                    this._PlakatDataPlakatInfoKonseptPlakatVariantsVariant = base.CreateQuery<PlakatDataPlakatInfoKonseptPlakatVariantsVariant>("PlakatDataPlakatInfoKonseptPlakatVariantsVariant");
                }
                return this._PlakatDataPlakatInfoKonseptPlakatVariantsVariant;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<GeneratedTemplates> GeneratedTemplates {
            get {
                if ((this._GeneratedTemplates == null)) {
                    this._GeneratedTemplates = base.CreateQuery<GeneratedTemplates>("GeneratedTemplates");
                }
                return this._GeneratedTemplates;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<ControlScenes> ControlScenes {
            get {
                if ((this._ControlScenes == null)) {
                    this._ControlScenes = base.CreateQuery<ControlScenes>("ControlScenes");
                }
                return this._ControlScenes;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<Konsept> Konsept {
            get {
                if ((this._Konsept == null)) {
                    this._Konsept = base.CreateQuery<Konsept>("Konsept");
                }
                return this._Konsept;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatVariantsVariantTemplateControlScenes> PlakatVariantsVariantTemplateControlScenes {
            get {
                if ((this._PlakatVariantsVariantTemplateControlScenes == null)) {
                    this._PlakatVariantsVariantTemplateControlScenes = base.CreateQuery<PlakatVariantsVariantTemplateControlScenes>("PlakatVariantsVariantTemplateControlScenes");
                }
                return this._PlakatVariantsVariantTemplateControlScenes;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TagTemplate> TagTemplate {
            get {
                if ((this._TagTemplate == null)) {
                    this._TagTemplate = base.CreateQuery<TagTemplate>("TagTemplate");
                }
                return this._TagTemplate;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TTemplateScripts> TTemplateScripts {
            get {
                if ((this._TTemplateScripts == null)) {
                    this._TTemplateScripts = base.CreateQuery<TTemplateScripts>("TTemplateScripts");
                }
                return this._TTemplateScripts;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatVariantsPlakatInfo> PlakatVariantsPlakatInfo {
            get {
                if ((this._PlakatVariantsPlakatInfo == null)) {
                    this._PlakatVariantsPlakatInfo = base.CreateQuery<PlakatVariantsPlakatInfo>("PlakatVariantsPlakatInfo");
                }
                return this._PlakatVariantsPlakatInfo;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatInfoKonseptPlakatVariants> PlakatInfoKonseptPlakatVariants {
            get {
                if ((this._PlakatInfoKonseptPlakatVariants == null)) {
                    this._PlakatInfoKonseptPlakatVariants = base.CreateQuery<PlakatInfoKonseptPlakatVariants>("PlakatInfoKonseptPlakatVariants");
                }
                return this._PlakatInfoKonseptPlakatVariants;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<Tag> Tag {
            get {
                if ((this._Tag == null)) {
                    this._Tag = base.CreateQuery<Tag>("Tag");
                }
                return this._Tag;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TagTemplateTag> TagTemplateTag {
            get {
                if ((this._TagTemplateTag == null)) {
                    this._TagTemplateTag = base.CreateQuery<TagTemplateTag>("TagTemplateTag");
                }
                return this._TagTemplateTag;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<GeneratedTemplatesTemplateControlsPlakatVariants> GeneratedTemplatesTemplateControlsPlakatVariants {
            get {
                if ((this._GeneratedTemplatesTemplateControlsPlakatVariants == null)) {
                    this._GeneratedTemplatesTemplateControlsPlakatVariants = base.CreateQuery<GeneratedTemplatesTemplateControlsPlakatVariants>("GeneratedTemplatesTemplateControlsPlakatVariants");
                }
                return this._GeneratedTemplatesTemplateControlsPlakatVariants;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<VariantControlScenesTemplateControlScenes> VariantControlScenesTemplateControlScenes {
            get {
                if ((this._VariantControlScenesTemplateControlScenes == null)) {
                    this._VariantControlScenesTemplateControlScenes = base.CreateQuery<VariantControlScenesTemplateControlScenes>("VariantControlScenesTemplateControlScenes");
                }
                return this._VariantControlScenesTemplateControlScenes;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TemplateControlScenesControlScenesVariant> TemplateControlScenesControlScenesVariant {
            get {
                if ((this._TemplateControlScenesControlScenesVariant == null)) {
                    this._TemplateControlScenesControlScenesVariant = base.CreateQuery<TemplateControlScenesControlScenesVariant>("TemplateControlScenesControlScenesVariant");
                }
                return this._TemplateControlScenesControlScenesVariant;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<VariantPlakatData> VariantPlakatData {
            get {
                if ((this._VariantPlakatData == null)) {
                    this._VariantPlakatData = base.CreateQuery<VariantPlakatData>("VariantPlakatData");
                }
                return this._VariantPlakatData;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<VariantCategoryOutputChannel> VariantCategoryOutputChannel {
            get {
                if ((this._VariantCategoryOutputChannel == null)) {
                    this._VariantCategoryOutputChannel = base.CreateQuery<VariantCategoryOutputChannel>("VariantCategoryOutputChannel");
                }
                return this._VariantCategoryOutputChannel;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<OutputChannel> OutputChannel {
            get {
                if ((this._OutputChannel == null)) {
                    this._OutputChannel = base.CreateQuery<OutputChannel>("OutputChannel");
                }
                return this._OutputChannel;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel> PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel {
            get {
                if ((this._PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel == null)) {
                    this._PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel = base.CreateQuery<PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel>("PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel");
                }
                return this._PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<TemplateUpdateScriptCommand> TemplateUpdateScriptCommand {
            get {
                if ((this._TemplateUpdateScriptCommand == null)) {
                    this._TemplateUpdateScriptCommand = base.CreateQuery<TemplateUpdateScriptCommand>("TemplateUpdateScriptCommand");
                }
                return this._TemplateUpdateScriptCommand;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<SeqVariant> SeqVariant {
            get {
                if ((this._SeqVariant == null)) {
                    this._SeqVariant = base.CreateQuery<SeqVariant>("SeqVariant");
                }
                return this._SeqVariant;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<SeqPlakatData> SeqPlakatData {
            get {
                if ((this._SeqPlakatData == null)) {
                    this._SeqPlakatData = base.CreateQuery<SeqPlakatData>("SeqPlakatData");
                }
                return this._SeqPlakatData;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<SeqGenTemplateId> SeqGenTemplateId {
            get {
                if ((this._SeqGenTemplateId == null)) {
                    this._SeqGenTemplateId = base.CreateQuery<SeqGenTemplateId>("SeqGenTemplateId");
                }
                return this._SeqGenTemplateId;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<SeqControlScenes> SeqControlScenes {
            get {
                if ((this._SeqControlScenes == null)) {
                    this._SeqControlScenes = base.CreateQuery<SeqControlScenes>("SeqControlScenes");
                }
                return this._SeqControlScenes;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<PlakatDataKonseptVariantGeneratedTemplates> PlakatDataKonseptVariantGeneratedTemplates {
            get {
                if ((this._PlakatDataKonseptVariantGeneratedTemplates == null)) {
                    this._PlakatDataKonseptVariantGeneratedTemplates = base.CreateQuery<PlakatDataKonseptVariantGeneratedTemplates>("PlakatDataKonseptVariantGeneratedTemplates");
                }
                return this._PlakatDataKonseptVariantGeneratedTemplates;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceQuery<Test> Test {
            get {
                if ((this._Test == null)) {
                    this._Test = base.CreateQuery<Test>("Test");
                }
                return this._Test;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTransaction(Transaction transaction) {
            base.AddObject("Transaction", transaction);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPreAuthenticatedHosts(PreAuthenticatedHosts preAuthenticatedHosts) {
            base.AddObject("PreAuthenticatedHosts", preAuthenticatedHosts);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToCategory(Category category) {
            base.AddObject("Category", category);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVariantPlakatVariants(VariantPlakatVariants variantPlakatVariants) {
            base.AddObject("VariantPlakatVariants", variantPlakatVariants);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVariantPlakatVariantsKonsept(VariantPlakatVariantsKonsept variantPlakatVariantsKonsept) {
            base.AddObject("VariantPlakatVariantsKonsept", variantPlakatVariantsKonsept);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToSearchProviders(SearchProviders searchProviders) {
            base.AddObject("SearchProviders", searchProviders);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatInfoPlakatVariantsVariantPlakatData(PlakatInfoPlakatVariantsVariantPlakatData plakatInfoPlakatVariantsVariantPlakatData) {
            base.AddObject("PlakatInfoPlakatVariantsVariantPlakatData", plakatInfoPlakatVariantsVariantPlakatData);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVariantControlScenesControlScenes(VariantControlScenesControlScenes variantControlScenesControlScenes) {
            base.AddObject("VariantControlScenesControlScenes", variantControlScenesControlScenes);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToKonseptVariantPlakatVariantsControlScenes(KonseptVariantPlakatVariantsControlScenes konseptVariantPlakatVariantsControlScenes) {
            base.AddObject("KonseptVariantPlakatVariantsControlScenes", konseptVariantPlakatVariantsControlScenes);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToKonseptVariantVariantControlScenesControlScenes(KonseptVariantVariantControlScenesControlScenes konseptVariantVariantControlScenesControlScenes) {
            base.AddObject("KonseptVariantVariantControlScenesControlScenes", konseptVariantVariantControlScenesControlScenes);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVariantControlScenes(VariantControlScenes variantControlScenes) {
            base.AddObject("VariantControlScenes", variantControlScenes);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVariant(Variant variant) {
            base.AddObject("Variant", variant);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTemplateUpdateScript(TemplateUpdateScript templateUpdateScript) {
            base.AddObject("TemplateUpdateScript", templateUpdateScript);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTemplateControlScenesControlScenes(TemplateControlScenesControlScenes templateControlScenesControlScenes) {
            base.AddObject("TemplateControlScenesControlScenes", templateControlScenesControlScenes);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToGeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants(GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants generatedTemplatesVariantKonseptPlakatInfoPlakatVariants) {
            base.AddObject("GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants", generatedTemplatesVariantKonseptPlakatInfoPlakatVariants);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToGeneratedTemplatesKonseptPlakatInfoPlakatVariants(GeneratedTemplatesKonseptPlakatInfoPlakatVariants generatedTemplatesKonseptPlakatInfoPlakatVariants) {
            base.AddObject("GeneratedTemplatesKonseptPlakatInfoPlakatVariants", generatedTemplatesKonseptPlakatInfoPlakatVariants);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVariantKonseptPlakatInfoPlakatVariants(VariantKonseptPlakatInfoPlakatVariants variantKonseptPlakatInfoPlakatVariants) {
            base.AddObject("VariantKonseptPlakatInfoPlakatVariants", variantKonseptPlakatInfoPlakatVariants);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatInfoGeneratedTemplates(PlakatInfoGeneratedTemplates plakatInfoGeneratedTemplates) {
            base.AddObject("PlakatInfoGeneratedTemplates", plakatInfoGeneratedTemplates);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTemplateControlScenes(TemplateControlScenes templateControlScenes) {
            base.AddObject("TemplateControlScenes", templateControlScenes);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTemplateControls(TemplateControls templateControls) {
            base.AddObject("TemplateControls", templateControls);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToKonseptPlakatVariantsVariant(KonseptPlakatVariantsVariant konseptPlakatVariantsVariant) {
            base.AddObject("KonseptPlakatVariantsVariant", konseptPlakatVariantsVariant);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTScriptUnits(TScriptUnits tScriptUnits) {
            base.AddObject("TScriptUnits", tScriptUnits);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTScriptUnitsTTemplateScripts(TScriptUnitsTTemplateScripts tScriptUnitsTTemplateScripts) {
            base.AddObject("TScriptUnitsTTemplateScripts", tScriptUnitsTTemplateScripts);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTMsePlaylistXml(TMsePlaylistXml tMsePlaylistXml) {
            base.AddObject("TMsePlaylistXml", tMsePlaylistXml);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToKonseptPlakatInfoPlakatVariants(KonseptPlakatInfoPlakatVariants konseptPlakatInfoPlakatVariants) {
            base.AddObject("KonseptPlakatInfoPlakatVariants", konseptPlakatInfoPlakatVariants);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatVariants(PlakatVariants plakatVariants) {
            base.AddObject("PlakatVariants", plakatVariants);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatStops(PlakatStops plakatStops) {
            base.AddObject("PlakatStops", plakatStops);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatInfo(PlakatInfo plakatInfo) {
            base.AddObject("PlakatInfo", plakatInfo);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatDataStructPlakatData(PlakatDataStructPlakatData plakatDataStructPlakatData) {
            base.AddObject("PlakatDataStructPlakatData", plakatDataStructPlakatData);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatDataStruct(PlakatDataStruct plakatDataStruct) {
            base.AddObject("PlakatDataStruct", plakatDataStruct);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatInfoPlakatData(PlakatInfoPlakatData plakatInfoPlakatData) {
            base.AddObject("PlakatInfoPlakatData", plakatInfoPlakatData);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatDataPlakatInfoVariant(PlakatDataPlakatInfoVariant plakatDataPlakatInfoVariant) {
            base.AddObject("PlakatDataPlakatInfoVariant", plakatDataPlakatInfoVariant);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatDataPlakatInfoKonseptVariant(PlakatDataPlakatInfoKonseptVariant plakatDataPlakatInfoKonseptVariant) {
            base.AddObject("PlakatDataPlakatInfoKonseptVariant", plakatDataPlakatInfoKonseptVariant);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatDataCmd(PlakatDataCmd plakatDataCmd) {
            base.AddObject("PlakatDataCmd", plakatDataCmd);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatData(PlakatData plakatData) {
            base.AddObject("PlakatData", plakatData);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVCPParameters(VCPParameters vCPParameters) {
            base.AddObject("VCPParameters", vCPParameters);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToChangelog(Changelog changelog) {
            base.AddObject("Changelog", changelog);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTemplateControlsGeneratedTemplates(TemplateControlsGeneratedTemplates templateControlsGeneratedTemplates) {
            base.AddObject("TemplateControlsGeneratedTemplates", templateControlsGeneratedTemplates);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatDataPlakatInfoKonseptPlakatVariantsVariant(PlakatDataPlakatInfoKonseptPlakatVariantsVariant plakatDataPlakatInfoKonseptPlakatVariantsVariant) {
            base.AddObject("PlakatDataPlakatInfoKonseptPlakatVariantsVariant", plakatDataPlakatInfoKonseptPlakatVariantsVariant);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToGeneratedTemplates(GeneratedTemplates generatedTemplates) {
            base.AddObject("GeneratedTemplates", generatedTemplates);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToControlScenes(ControlScenes controlScenes) {
            base.AddObject("ControlScenes", controlScenes);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToKonsept(Konsept konsept) {
            base.AddObject("Konsept", konsept);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatVariantsVariantTemplateControlScenes(PlakatVariantsVariantTemplateControlScenes plakatVariantsVariantTemplateControlScenes) {
            base.AddObject("PlakatVariantsVariantTemplateControlScenes", plakatVariantsVariantTemplateControlScenes);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTagTemplate(TagTemplate tagTemplate) {
            base.AddObject("TagTemplate", tagTemplate);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTTemplateScripts(TTemplateScripts tTemplateScripts) {
            base.AddObject("TTemplateScripts", tTemplateScripts);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatVariantsPlakatInfo(PlakatVariantsPlakatInfo plakatVariantsPlakatInfo) {
            base.AddObject("PlakatVariantsPlakatInfo", plakatVariantsPlakatInfo);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatInfoKonseptPlakatVariants(PlakatInfoKonseptPlakatVariants plakatInfoKonseptPlakatVariants) {
            base.AddObject("PlakatInfoKonseptPlakatVariants", plakatInfoKonseptPlakatVariants);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTag(Tag tag) {
            base.AddObject("Tag", tag);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTagTemplateTag(TagTemplateTag tagTemplateTag) {
            base.AddObject("TagTemplateTag", tagTemplateTag);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToGeneratedTemplatesTemplateControlsPlakatVariants(GeneratedTemplatesTemplateControlsPlakatVariants generatedTemplatesTemplateControlsPlakatVariants) {
            base.AddObject("GeneratedTemplatesTemplateControlsPlakatVariants", generatedTemplatesTemplateControlsPlakatVariants);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVariantControlScenesTemplateControlScenes(VariantControlScenesTemplateControlScenes variantControlScenesTemplateControlScenes) {
            base.AddObject("VariantControlScenesTemplateControlScenes", variantControlScenesTemplateControlScenes);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTemplateControlScenesControlScenesVariant(TemplateControlScenesControlScenesVariant templateControlScenesControlScenesVariant) {
            base.AddObject("TemplateControlScenesControlScenesVariant", templateControlScenesControlScenesVariant);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVariantPlakatData(VariantPlakatData variantPlakatData) {
            base.AddObject("VariantPlakatData", variantPlakatData);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVariantCategoryOutputChannel(VariantCategoryOutputChannel variantCategoryOutputChannel) {
            base.AddObject("VariantCategoryOutputChannel", variantCategoryOutputChannel);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToOutputChannel(OutputChannel outputChannel) {
            base.AddObject("OutputChannel", outputChannel);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel(PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel plakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel) {
            base.AddObject("PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel", plakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTemplateUpdateScriptCommand(TemplateUpdateScriptCommand templateUpdateScriptCommand) {
            base.AddObject("TemplateUpdateScriptCommand", templateUpdateScriptCommand);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToSeqVariant(SeqVariant seqVariant) {
            base.AddObject("SeqVariant", seqVariant);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToSeqPlakatData(SeqPlakatData seqPlakatData) {
            base.AddObject("SeqPlakatData", seqPlakatData);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToSeqGenTemplateId(SeqGenTemplateId seqGenTemplateId) {
            base.AddObject("SeqGenTemplateId", seqGenTemplateId);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToSeqControlScenes(SeqControlScenes seqControlScenes) {
            base.AddObject("SeqControlScenes", seqControlScenes);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToPlakatDataKonseptVariantGeneratedTemplates(PlakatDataKonseptVariantGeneratedTemplates plakatDataKonseptVariantGeneratedTemplates) {
            base.AddObject("PlakatDataKonseptVariantGeneratedTemplates", plakatDataKonseptVariantGeneratedTemplates);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTest(Test test) {
            base.AddObject("Test", test);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private abstract class GeneratedEdmModel {
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private const string ModelPart0 = "<edmx:Edmx Version=\"3.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2" +
"009/11/edmx\"><edmx:DataServices m:DataServiceVersion=\"3.0\" m:MaxDataServiceVer" +
"sion=\"3.0\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/meta" +
"data\"><Schema Namespace=\"ODataServerLib.Tables\" xmlns=\"http://schemas.microsof" +
"t.com/ado/2009/11/edm\"><ComplexType Name=\"Konsept\"><Property Name=\"audit_date\"" +
" Type=\"Edm.DateTime\" /><Property Name=\"default_scene\" Type=\"Edm.String\" /><Pr" +
"operty Name=\"default_material\" Type=\"Edm.String\" /><Property Name=\"active\" Ty" +
"pe=\"Edm.Int16\" /><Property Name=\"used\" Type=\"Edm.Int16\" /><Property Name=\"navn" +
"\" Type=\"Edm.String\" /><Property Name=\"kid\" Type=\"Edm.Int32\" Nullable=\"false\" " +
"/></ComplexType><ComplexType Name=\"PlakatVariants\"><Property Name=\"thumbnail\" Ty" +
"pe=\"Edm.String\" /><Property Name=\"variant\" Type=\"Edm.Int16\" /><Property Name=\"" +
"used\" Type=\"Edm.Int16\" /><Property Name=\"default_background\" Type=\"Edm.String\" " +
"/><Property Name=\"scene_path\" Type=\"Edm.String\" /><Property Name=\"kid\" Type=\"Ed" +
"m.Int32\" Nullable=\"false\" /><Property Name=\"pid\" Type=\"Edm.Int32\" Nullable=\"fal" +
"se\" /></ComplexType><ComplexType Name=\"PlakatData\"><Property Name=\"content_data" +
"\" Type=\"Edm.String\" /><Property Name=\"default_alternatives\" Type=\"Edm.String\" />" +
"<Property Name=\"thumbnail\" Type=\"Edm.String\" /><Property Name=\"content\" Type=\"E" +
"dm.String\" /><Property Name=\"custom_stops\" Type=\"Edm.Int32\" /><Property Name=" +
"\"lib_template\" Type=\"Edm.Int16\" /><Property Name=\"status\" Type=\"Edm.Int16\" /><P" +
"roperty Name=\"variant\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"sav" +
"ed_date\" Type=\"Edm.DateTime\" /><Property Name=\"description\" Type=\"Edm.String\" />" +
"<Property Name=\"gruppe\" Type=\"Edm.Int32\" /><Property Name=\"konsept\" Type=\"Edm.I" +
"nt32\" Nullable=\"false\" /><Property Name=\"pid\" Type=\"Edm.Int32\" Nullable=\"false\"" +
" /><Property Name=\"dnr\" Type=\"Edm.Int32\" Nullable=\"false\" /></ComplexType><Comple" +
"xType Name=\"PlakatInfo\"><Property Name=\"has_template\" Type=\"Edm.Int16\" /><Propert" +
"y Name=\"used\" Type=\"Edm.Int16\" /><Property Name=\"icon_no\" Type=\"Edm.Int16\" /><Pr" +
"operty Name=\"info\" Type=\"Edm.String\" /><Property Name=\"navn\" Type=\"Edm.String\" /" +
"><Property Name=\"pid\" Type=\"Edm.Int32\" Nullable=\"false\" /></ComplexType><Complex" +
"Type Name=\"Variant\"><Property Name=\"category_id\" Type=\"Edm.Int16\" /><Property Na" +
"me=\"custom_id\" Type=\"Edm.Int32\" /><Property Name=\"customcommands\" Type=\"Edm.Stri" +
"ng\" /><Property Name=\"stop_points\" Type=\"Edm.Int32\" /><Property Name=\"externaln" +
"ame\" Type=\"Edm.String\" /><Property Name=\"externalid\" Type=\"Edm.Int32\" /><Propert" +
"y Name=\"material\" Type=\"Edm.String\" /><Property Name=\"used\" Type=\"Edm.Int16\" /><" +
"Property Name=\"name\" Type=\"Edm.String\" /><Property Name=\"everest_scene\" Type=\"Edm" +
".String\" /><Property Name=\"vid\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Na" +
"me=\"kid\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"pid\" Type=\"Edm.Int3" +
"2\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"Category\"><Property Name" +
"=\"modified_by\" Type=\"Edm.String\" /><Property Name=\"modified\" Type=\"Edm.DateTime\"" +
" /><Property Name=\"created_by\" Type=\"Edm.String\" /><Property Name=\"created\" Type" +
"=\"Edm.DateTime\" /><Property Name=\"channel_id\" Type=\"Edm.Int16\" /><Property Name=" +
"\"category_name\" Type=\"Edm.String\" /><Property Name=\"category_id\" Type=\"Edm.Int1" +
"6\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"VCPParameters\"><Property " +
"Name=\"xsdtype\" Type=\"Edm.String\" /><Property Name=\"description\" Type=\"Edm.Strin" +
"g\" /><Property Name=\"value\" Type=\"Edm.String\" /><Property Name=\"name\" Type=\"Edm." +
"String\" /></ComplexType><ComplexType Name=\"Changelog\"><Property Name=\"changed_by\"" +
" Type=\"Edm.String\" /><Property Name=\"changed\" Type=\"Edm.DateTime\" /><Property Na" +
"me=\"change_type\" Type=\"Edm.String\" /><Property Name=\"resource_type\" Type=\"Edm.S" +
"tring\" /><Property Name=\"resource_id\" Type=\"Edm.Int64\" Nullable=\"false\" /><Prope" +
"rty Name=\"change_id\" Type=\"Edm.Int64\" Nullable=\"false\" /></ComplexType><ComplexT" +
"ype Name=\"TScriptUnits\"><Property Name=\"modified_date\" Type=\"Edm.DateTime\" /><Pr" +
"operty Name=\"modified_by\" Type=\"Edm.String\" /><Property Name=\"created_date\" Typ" +
"e=\"Edm.DateTime\" /><Property Name=\"created_by\" Type=\"Edm.String\" /><Property Nam" +
"e=\"file_hash\" Type=\"Edm.String\" /><Property Name=\"content\" Type=\"Edm.String\" /" +
"><Property Name=\"unitname\" Type=\"Edm.String\" /></ComplexType><ComplexType Name=\"" +
"TMsePlaylistXml\"><Property Name=\"saved_date\" Type=\"Edm.DateTime\" /><Property Nam" +
"e=\"content\" Type=\"Edm.String\" /><Property Name=\"description\" Type=\"Edm.String" +
"\" /><Property Name=\"sid\" Type=\"Edm.Int32\" Nullable=\"false\" /></ComplexType><Comp" +
"lexType Name=\"PreAuthenticatedHosts\"><Property Name=\"password\" Type=\"Edm.String\"" +
" /><Property Name=\"username\" Type=\"Edm.String\" /><Property Name=\"uri\" Type=\"Edm." +
"String\" /><Property Name=\"id\" Type=\"Edm.Int32\" Nullable=\"false\" /></ComplexType" +
"><ComplexType Name=\"SearchProviders\"><Property Name=\"active\" Type=\"Edm.String\" /" +
"><Property Name=\"source\" Type=\"Edm.String\" /><Property Name=\"uri\" Type=\"Edm.Str" +
"ing\" /><Property Name=\"name\" Type=\"Edm.String\" /><Property Name=\"id\" Type=\"Edm" +
".Int32\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"GeneratedTemplates\">" +
"<Property Name=\"custom_logic\" Type=\"Edm.String\" /><Property Name=\"modified_by\" Ty" +
"pe=\"Edm.String\" /><Property Name=\"modified\" Type=\"Edm.DateTime\" /><Property Name" +
"=\"created_by\" Type=\"Edm.String\" /><Property Name=\"created\" Type=\"Edm.DateTime\" " +
"/><Property Name=\"thumbnail\" Type=\"Edm.String\" /><Property Name=\"guid\" Type=\"Edm" +
".String\" /><Property Name=\"live_update\" Type=\"Edm.Int16\" /><Property Name=\"scene_" +
"name\" Type=\"Edm.String\" /><Property Name=\"project\" Type=\"Edm.String\" /><Property" +
" Name=\"navn\" Type=\"Edm.String\" /><Property Name=\"gid\" Type=\"Edm.Int32\" Nullable=" +
"\"false\" /></ComplexType><ComplexType Name=\"TemplateControls\"><Property Name=\"tem" +
"plate_xml\" Type=\"Edm.String\" /><Property Name=\"controls\" Type=\"Edm.String\" /><Pr" +
"operty Name=\"gid\" Type=\"Edm.Int32\" Nullable=\"false\" /></ComplexType><ComplexType" +
" Name=\"TemplateControlScenes\"><Property Name=\"cid\" Type=\"Edm.Int32\" Nullable=\"fals" +
"e\" /><Property Name=\"gid\" Type=\"Edm.Int32\" Nullable=\"false\" /></ComplexType><Com" +
"plexType Name=\"ControlScenes\"><Property Name=\"load_method\" Type=\"Edm.String\" /><P" +
"roperty Name=\"layer_value\" Type=\"Edm.String\" /><Property Name=\"layer_name\" Type=" +
"\"Edm.String\" /><Property Name=\"template_xml\" Type=\"Edm.String\" /><Property Name=" +
"\"background_scene\" Type=\"Edm.String\" /><Property Name=\"description\" Type=\"Edm.St" +
"ring\" /><Property Name=\"scene_name\" Type=\"Edm.String\" /><Property Name=\"cid\" Typ" +
"e=\"Edm.Int32\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"TemplateUpdateS" +
"cript\"><Property Name=\"runmode\" Type=\"Edm.Int16\" /><Property Name=\"update_uri\" Ty" +
"pe=\"Edm.String\" /><Property Name=\"modified_date\" Type=\"Edm.DateTime\" /><Property " +
"Name=\"template_id\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"update_sc" +
"ript\" Type=\"Edm.String\" /></ComplexType><ComplexType Name=\"VariantControlScenes\">" +
"<Property Name=\"cid\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"variant" +
"_id\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"concept_id\" Type=\"Edm.I" +
"nt32\" Nullable=\"false\" /><Property Name=\"template_id\" Type=\"Edm.Int32\" Nullable=" +
"\"false\" /></ComplexType><ComplexType Name=\"PlakatDataCmd\"><Property Name=\"strdata" +
"\" Type=\"Edm.String\" /><Property Name=\"dnr\" Type=\"Edm.Int32\" Nullable=\"false\" />" +
"</ComplexType><ComplexType Name=\"PlakatDataStruct\"><Property Name=\"data\" Type=\"Ed" +
"m.String\" /><Property Name=\"dnr\" Type=\"Edm.Int32\" Nullable=\"false\" /></ComplexTyp" +
"e><ComplexType Name=\"PlakatStops\"><Property Name=\"data\" Type=\"Edm.String\" /><Prop" +
"erty Name=\"dnr\" Type=\"E";
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private const string ModelPart1 = "dm.Int32\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"OutputChannel\">" +
"<Property Name=\"channel_name\" Type=\"Edm.String\" /><Property Name=\"channel_id\" Ty" +
"pe=\"Edm.Int16\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"PlakatDataThumb" +
"nailVariants\"><Property Name=\"thumbnail\" Type=\"Edm.String\" /><Property Name=\"vid" +
"\" Type=\"Edm.Int32\" /><Property Name=\"kid\" Type=\"Edm.Int32\" /><Property Name=\"pid" +
"\" Type=\"Edm.Int32\" /><Property Name=\"dnr\" Type=\"Edm.Int32\" Nullable=\"false\" /></" +
"ComplexType><ComplexType Name=\"TTemplateScripts\"><Property Name=\"unitname\" Type=\"" +
"Edm.String\" /><Property Name=\"template_id\" Type=\"Edm.Int32\" Nullable=\"false\" /></" +
"ComplexType><ComplexType Name=\"Tag\"><Property Name=\"updated_date\" Type=\"Edm.DateT" +
"ime\" /><Property Name=\"name\" Type=\"Edm.String\" /><Property Name=\"id\" Type=\"Edm.In" +
"t32\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"TagTemplate\"><Property Na" +
"me=\"template_id\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"tag_id\" Typ" +
"e=\"Edm.Int32\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"TemplateUpdateSc" +
"riptCommand\"><Property Name=\"timeout\" Type=\"Edm.Int32\" /><Property Name=\"command" +
"_id\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"template_id\" Type=\"Edm." +
"Int32\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"SeqVariant\"><Property N" +
"ame=\"value\" Type=\"Edm.Int64\" Nullable=\"false\" /><Property Name=\"cache\" Type=\"Ed" +
"m.Int32\" Nullable=\"false\" /><Property Name=\"max_value\" Type=\"Edm.Int32\" Nullable=" +
"\"false\" /><Property Name=\"min_value\" Type=\"Edm.Int32\" Nullable=\"false\" /><Proper" +
"ty Name=\"increment_by\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"start_" +
"with\" Type=\"Edm.Int32\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"SeqPlak" +
"atData\"><Property Name=\"value\" Type=\"Edm.Int64\" Nullable=\"false\" /><Property Nam" +
"e=\"cache\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"max_value\" Type=\"E" +
"dm.Int32\" Nullable=\"false\" /><Property Name=\"min_value\" Type=\"Edm.Int32\" Nullable" +
"=\"false\" /><Property Name=\"increment_by\" Type=\"Edm.Int32\" Nullable=\"false\" /><Pr" +
"operty Name=\"start_with\" Type=\"Edm.Int32\" Nullable=\"false\" /></ComplexType><Comple" +
"xType Name=\"SeqGenTemplateId\"><Property Name=\"value\" Type=\"Edm.Int64\" Nullable=\"f" +
"alse\" /><Property Name=\"cache\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name" +
"=\"max_value\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"min_value\" Type" +
"=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"increment_by\" Type=\"Edm.Int32\" Nul" +
"lable=\"false\" /><Property Name=\"start_with\" Type=\"Edm.Int32\" Nullable=\"false\" /></" +
"ComplexType><ComplexType Name=\"SeqControlScenes\"><Property Name=\"value\" Type=\"Edm" +
".Int64\" Nullable=\"false\" /><Property Name=\"cache\" Type=\"Edm.Int32\" Nullable=\"fals" +
"e\" /><Property Name=\"max_value\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name" +
"=\"min_value\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"increment_by\" T" +
"ype=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"start_with\" Type=\"Edm.Int32\" Nu" +
"llable=\"false\" /></ComplexType><ComplexType Name=\"Test\"><Property Name=\"current_t" +
"imestamp\" Type=\"Edm.DateTime\" Nullable=\"false\" /></ComplexType></Schema><Schema Nam" +
"espace=\"ODataServerLib\" xmlns=\"http://schemas.microsoft.com/ado/2009/11/edm\"><Enti" +
"tyType Name=\"View\" Abstract=\"true\"><Key><PropertyRef Name=\"row_id\" /></Key><Proper" +
"ty Name=\"row_id\" Type=\"Edm.Guid\" Nullable=\"false\" /><Property Name=\"transaction_id" +
"\" Type=\"Edm.Guid\" Nullable=\"false\" /></EntityType></Schema><Schema Namespace=\"ODat" +
"aServerLib.Views\" xmlns=\"http://schemas.microsoft.com/ado/2009/11/edm\"><EntityType" +
" Name=\"Transaction\"><Key><PropertyRef Name=\"transaction_id\" /></Key><Property Name" +
"=\"transaction_id\" Type=\"Edm.Guid\" Nullable=\"false\" /></EntityType><EntityType Name" +
"=\"PreAuthenticatedHosts\" BaseType=\"ODataServerLib.View\"><Property Name=\"pre_authe" +
"nticated_hosts\" Type=\"ODataServerLib.Tables.PreAuthenticatedHosts\" /></EntityType><" +
"EntityType Name=\"Category\" BaseType=\"ODataServerLib.View\"><Property Name=\"category" +
"\" Type=\"ODataServerLib.Tables.Category\" /></EntityType><EntityType Name=\"VariantPla" +
"katVariants\" BaseType=\"ODataServerLib.View\"><Property Name=\"plakat_variants\" Type=" +
"\"ODataServerLib.Tables.PlakatVariants\" /><Property Name=\"variant\" Type=\"ODataServe" +
"rLib.Tables.Variant\" /></EntityType><EntityType Name=\"VariantPlakatVariantsKonsept\" " +
"BaseType=\"ODataServerLib.View\"><Property Name=\"konsept\" Type=\"ODataServerLib.Table" +
"s.Konsept\" /><Property Name=\"plakat_variants\" Type=\"ODataServerLib.Tables.PlakatVar" +
"iants\" /><Property Name=\"variant\" Type=\"ODataServerLib.Tables.Variant\" /></EntityTy" +
"pe><EntityType Name=\"SearchProviders\" BaseType=\"ODataServerLib.View\"><Property Name" +
"=\"search_providers\" Type=\"ODataServerLib.Tables.SearchProviders\" /></EntityType><En" +
"tityType Name=\"VariantControlScenesControlScenes\" BaseType=\"ODataServerLib.View\"><P" +
"roperty Name=\"control_scenes\" Type=\"ODataServerLib.Tables.ControlScenes\" /><Property" +
" Name=\"variant_control_scenes\" Type=\"ODataServerLib.Tables.VariantControlScenes\" /><" +
"/EntityType><EntityType Name=\"KonseptVariantPlakatVariantsControlScenes\" BaseType=\"O" +
"DataServerLib.View\"><Property Name=\"control_scenes\" Type=\"ODataServerLib.Tables.Con" +
"trolScenes\" /><Property Name=\"plakat_variants\" Type=\"ODataServerLib.Tables.PlakatVar" +
"iants\" /><Property Name=\"variant\" Type=\"ODataServerLib.Tables.Variant\" /><Property " +
"Name=\"konsept\" Type=\"ODataServerLib.Tables.Konsept\" /></EntityType><EntityType Name=" +
"\"PlakatInfoPlakatVariantsVariantPlakatData\" BaseType=\"ODataServerLib.View\"><Propert" +
"y Name=\"plakat_data\" Type=\"ODataServerLib.Tables.PlakatData\" /><Property Name=\"vari" +
"ant\" Type=\"ODataServerLib.Tables.Variant\" /><Property Name=\"plakat_variants\" Type=" +
"\"ODataServerLib.Tables.PlakatVariants\" /><Property Name=\"plakat_info\" Type=\"ODataSe" +
"rverLib.Tables.PlakatInfo\" /></EntityType><EntityType Name=\"KonseptVariantVariantCont" +
"rolScenesControlScenes\" BaseType=\"ODataServerLib.View\"><Property Name=\"control_scene" +
"s\" Type=\"ODataServerLib.Tables.ControlScenes\" /><Property Name=\"variant_control_scen" +
"es\" Type=\"ODataServerLib.Tables.VariantControlScenes\" /><Property Name=\"variant\" Ty" +
"pe=\"ODataServerLib.Tables.Variant\" /><Property Name=\"konsept\" Type=\"ODataServerLib." +
"Tables.Konsept\" /></EntityType><EntityType Name=\"VariantControlScenes\" BaseType=\"ODat" +
"aServerLib.View\"><Property Name=\"variant_control_scenes\" Type=\"ODataServerLib.Tables" +
".VariantControlScenes\" /></EntityType><EntityType Name=\"Variant\" BaseType=\"ODataSer" +
"verLib.View\"><Property Name=\"variant\" Type=\"ODataServerLib.Tables.Variant\" /></Entit" +
"yType><EntityType Name=\"TemplateUpdateScript\" BaseType=\"ODataServerLib.View\"><Proper" +
"ty Name=\"template_updatescript\" Type=\"ODataServerLib.Tables.TemplateUpdateScript\" />" +
"</EntityType><EntityType Name=\"TemplateControlScenesControlScenes\" BaseType=\"ODataSe" +
"rverLib.View\"><Property Name=\"control_scenes\" Type=\"ODataServerLib.Tables.ControlSce" +
"nes\" /><Property Name=\"template_control_scenes\" Type=\"ODataServerLib.Tables.Template" +
"ControlScenes\" /></EntityType><EntityType Name=\"GeneratedTemplatesVariantKonseptPlaka" +
"tInfoPlakatVariants\" BaseType=\"ODataServerLib.View\"><Property Name=\"plakat_variants" +
"\" Type=\"ODataServerLib.Tables.PlakatVariants\" /><Property Name=\"plakat_info\" Type=\"" +
"ODataServerLib.Tables.PlakatInfo\" /><Property Name=\"konsept\" Type=\"ODataServerLib.Ta" +
"bles.Konsept\" /><Property Name=\"variant\" Type=\"ODataServerLib.Tables.Variant\" /><Pro" +
"perty Name=\"generated_templates\" Type=\"ODataServerLib.Tables.GeneratedTemplates\" /></" +
"EntityType><EntityType Name=\"GeneratedTemplatesKonseptPlakatInfoPlakatVariants\" BaseTy" +
"pe=\"ODataServerLib.View\"><Property Name=\"plakat_variants\" Type=\"ODataServerLib.Table" +
"s.PlakatVariant";
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private const string ModelPart2 = "s\" /><Property Name=\"plakat_info\" Type=\"ODataServerLib.Tables.PlakatInfo\" />" +
"<Property Name=\"konsept\" Type=\"ODataServerLib.Tables.Konsept\" /><Property Name=\"ge" +
"nerated_templates\" Type=\"ODataServerLib.Tables.GeneratedTemplates\" /></EntityType><E" +
"ntityType Name=\"VariantKonseptPlakatInfoPlakatVariants\" BaseType=\"ODataServerLib.Vie" +
"w\"><Property Name=\"plakat_variants\" Type=\"ODataServerLib.Tables.PlakatVariants\" /><P" +
"roperty Name=\"plakat_info\" Type=\"ODataServerLib.Tables.PlakatInfo\" /><Property Name=" +
"\"konsept\" Type=\"ODataServerLib.Tables.Konsept\" /><Property Name=\"variant\" Type=\"OD" +
"ataServerLib.Tables.Variant\" /></EntityType><EntityType Name=\"PlakatInfoGeneratedTemp" +
"lates\" BaseType=\"ODataServerLib.View\"><Property Name=\"generated_templates\" Type=\"OD" +
"ataServerLib.Tables.GeneratedTemplates\" /><Property Name=\"plakat_variants\" Type=\"ODa" +
"taServerLib.Tables.PlakatVariants\" /><Property Name=\"plakat_info\" Type=\"ODataServerLi" +
"b.Tables.PlakatInfo\" /></EntityType><EntityType Name=\"TemplateControlScenes\" BaseType" +
"=\"ODataServerLib.View\"><Property Name=\"template_control_scenes\" Type=\"ODataServerLib" +
".Tables.TemplateControlScenes\" /></EntityType><EntityType Name=\"TemplateControls\" Bas" +
"eType=\"ODataServerLib.View\"><Property Name=\"template_controls\" Type=\"ODataServerLib." +
"Tables.TemplateControls\" /></EntityType><EntityType Name=\"KonseptPlakatVariantsVariant" +
"\" BaseType=\"ODataServerLib.View\"><Property Name=\"variant\" Type=\"ODataServerLib.Tabl" +
"es.Variant\" /><Property Name=\"plakat_variants\" Type=\"ODataServerLib.Tables.PlakatVar" +
"iants\" /><Property Name=\"konsept\" Type=\"ODataServerLib.Tables.Konsept\" /></EntityTyp" +
"e><EntityType Name=\"TScriptUnits\" BaseType=\"ODataServerLib.View\"><Property Name=\"t_s" +
"cript_units\" Type=\"ODataServerLib.Tables.TScriptUnits\" /></EntityType><EntityType Nam" +
"e=\"TScriptUnitsTTemplateScripts\" BaseType=\"ODataServerLib.View\"><Property Name=\"t_te" +
"mplate_scripts\" Type=\"ODataServerLib.Tables.TTemplateScripts\" /><Property Name=\"t_sc" +
"ript_units\" Type=\"ODataServerLib.Tables.TScriptUnits\" /></EntityType><EntityType Name" +
"=\"TMsePlaylistXml\" BaseType=\"ODataServerLib.View\"><Property Name=\"t_mse_playlist_xm" +
"l\" Type=\"ODataServerLib.Tables.TMsePlaylistXml\" /></EntityType><EntityType Name=\"Kon" +
"septPlakatInfoPlakatVariants\" BaseType=\"ODataServerLib.View\"><Property Name=\"plakat_" +
"variants\" Type=\"ODataServerLib.Tables.PlakatVariants\" /><Property Name=\"plakat_info" +
"\" Type=\"ODataServerLib.Tables.PlakatInfo\" /><Property Name=\"konsept\" Type=\"ODataSer" +
"verLib.Tables.Konsept\" /></EntityType><EntityType Name=\"PlakatVariants\" BaseType=\"OD" +
"ataServerLib.View\"><Property Name=\"plakat_variants\" Type=\"ODataServerLib.Tables.Plak" +
"atVariants\" /></EntityType><EntityType Name=\"PlakatStops\" BaseType=\"ODataServerLib.V" +
"iew\"><Property Name=\"plakat_stops\" Type=\"ODataServerLib.Tables.PlakatStops\" /></Enti" +
"tyType><EntityType Name=\"PlakatInfo\" BaseType=\"ODataServerLib.View\"><Property Name=" +
"\"plakat_info\" Type=\"ODataServerLib.Tables.PlakatInfo\" /></EntityType><EntityType Nam" +
"e=\"PlakatDataStructPlakatData\" BaseType=\"ODataServerLib.View\"><Property Name=\"plaka" +
"t_data\" Type=\"ODataServerLib.Tables.PlakatData\" /><Property Name=\"plakat_data_struc" +
"t\" Type=\"ODataServerLib.Tables.PlakatDataStruct\" /></EntityType><EntityType Name=\"Pl" +
"akatDataStruct\" BaseType=\"ODataServerLib.View\"><Property Name=\"plakat_data_struct\"" +
" Type=\"ODataServerLib.Tables.PlakatDataStruct\" /></EntityType><EntityType Name=\"Plak" +
"atInfoPlakatData\" BaseType=\"ODataServerLib.View\"><Property Name=\"plakat_data\" Type" +
"=\"ODataServerLib.Tables.PlakatData\" /><Property Name=\"plakat_info\" Type=\"ODataServe" +
"rLib.Tables.PlakatInfo\" /></EntityType><EntityType Name=\"PlakatDataPlakatInfoVariant" +
"\" BaseType=\"ODataServerLib.View\"><Property Name=\"variant\" Type=\"ODataServerLib.Tab" +
"les.Variant\" /><Property Name=\"plakat_info\" Type=\"ODataServerLib.Tables.PlakatInfo\" " +
"/><Property Name=\"plakat_data\" Type=\"ODataServerLib.Tables.PlakatData\" /></EntityTyp" +
"e><EntityType Name=\"PlakatDataPlakatInfoKonseptVariant\" BaseType=\"ODataServerLib.Vie" +
"w\"><Property Name=\"variant\" Type=\"ODataServerLib.Tables.Variant\" /><Property Name=" +
"\"konsept\" Type=\"ODataServerLib.Tables.Konsept\" /><Property Name=\"plakat_info\" Type=" +
"\"ODataServerLib.Tables.PlakatInfo\" /><Property Name=\"plakat_data\" Type=\"ODataServer" +
"Lib.Tables.PlakatData\" /></EntityType><EntityType Name=\"PlakatDataCmd\" BaseType=\"ODa" +
"taServerLib.View\"><Property Name=\"plakat_data_cmd\" Type=\"ODataServerLib.Tables.Plaka" +
"tDataCmd\" /></EntityType><EntityType Name=\"PlakatData\" BaseType=\"ODataServerLib.View" +
"\"><Property Name=\"plakat_data\" Type=\"ODataServerLib.Tables.PlakatData\" /></EntityTyp" +
"e><EntityType Name=\"VCPParameters\" BaseType=\"ODataServerLib.View\"><Property Name=\"v" +
"cp_parameters\" Type=\"ODataServerLib.Tables.VCPParameters\" /></EntityType><EntityType " +
"Name=\"Changelog\" BaseType=\"ODataServerLib.View\"><Property Name=\"changelog\" Type=\"O" +
"DataServerLib.Tables.Changelog\" /></EntityType><EntityType Name=\"TemplateControlsGene" +
"ratedTemplates\" BaseType=\"ODataServerLib.View\"><Property Name=\"generated_templates\"" +
" Type=\"ODataServerLib.Tables.GeneratedTemplates\" /><Property Name=\"template_controls" +
"\" Type=\"ODataServerLib.Tables.TemplateControls\" /></EntityType><EntityType Name=\"Pla" +
"katDataPlakatInfoKonseptPlakatVariantsVariant\" BaseType=\"ODataServerLib.View\"><Proper" +
"ty Name=\"variant\" Type=\"ODataServerLib.Tables.Variant\" /><Property Name=\"plakat_var" +
"iants\" Type=\"ODataServerLib.Tables.PlakatVariants\" /><Property Name=\"konsept\" Type=" +
"\"ODataServerLib.Tables.Konsept\" /><Property Name=\"plakat_info\" Type=\"ODataServerLib" +
".Tables.PlakatInfo\" /><Property Name=\"plakat_data\" Type=\"ODataServerLib.Tables.Plakat" +
"Data\" /></EntityType><EntityType Name=\"GeneratedTemplates\" BaseType=\"ODataServerLib.V" +
"iew\"><Property Name=\"generated_templates\" Type=\"ODataServerLib.Tables.GeneratedTempla" +
"tes\" /></EntityType><EntityType Name=\"ControlScenes\" BaseType=\"ODataServerLib.View\">" +
"<Property Name=\"control_scenes\" Type=\"ODataServerLib.Tables.ControlScenes\" /></Entity" +
"Type><EntityType Name=\"Konsept\" BaseType=\"ODataServerLib.View\"><Property Name=\"konse" +
"pt\" Type=\"ODataServerLib.Tables.Konsept\" /></EntityType><EntityType Name=\"PlakatVaria" +
"ntsVariantTemplateControlScenes\" BaseType=\"ODataServerLib.View\"><Property Name=\"temp" +
"late_control_scenes\" Type=\"ODataServerLib.Tables.TemplateControlScenes\" /><Property N" +
"ame=\"variant\" Type=\"ODataServerLib.Tables.Variant\" /><Property Name=\"plakat_variant" +
"s\" Type=\"ODataServerLib.Tables.PlakatVariants\" /></EntityType><EntityType Name=\"TagT" +
"emplate\" BaseType=\"ODataServerLib.View\"><Property Name=\"tag_template\" Type=\"ODataS" +
"erverLib.Tables.TagTemplate\" /></EntityType><EntityType Name=\"TTemplateScripts\" BaseT" +
"ype=\"ODataServerLib.View\"><Property Name=\"t_template_scripts\" Type=\"ODataServerLib." +
"Tables.TTemplateScripts\" /></EntityType><EntityType Name=\"PlakatVariantsPlakatInfo\" B" +
"aseType=\"ODataServerLib.View\"><Property Name=\"plakat_info\" Type=\"ODataServerLib.Tab" +
"les.PlakatInfo\" /><Property Name=\"plakat_variants\" Type=\"ODataServerLib.Tables.Plaka" +
"tVariants\" /></EntityType><EntityType Name=\"PlakatInfoKonseptPlakatVariants\" BaseType=" +
"\"ODataServerLib.View\"><Property Name=\"plakat_variants\" Type=\"ODataServerLib.Tables." +
"PlakatVariants\" /><Property Name=\"konsept\" Type=\"ODataServerLib.Tables.Konsept\" /><P" +
"roperty Name=\"plakat_info\" Type=\"ODataServerLib.Tables.PlakatInfo\" /></EntityType><En" +
"tityType Name=\"Tag\" BaseType=\"ODataServerLib.View\"><Property Name=\"tag\" Type=\"ODataS" +
"erverLib.Tables.Tag\" /></EntityType><EntityType Name=\"TagTemplateTag\" BaseType=\"ODat" +
"aServerLib.View\"><Property Name=\"tag\" Type=\"ODataServerLib.Tables.Tag\" /><Property Na" +
"me=\"tag_template\" Type=\"ODataServerLib.Tables";
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private const string ModelPart3 = ".TagTemplate\" /></EntityType><EntityType Name=\"GeneratedTemplatesTemplateControl" +
"sPlakatVariants\" BaseType=\"ODataServerLib.View\"><Property Name=\"plakat_variants\" Ty" +
"pe=\"ODataServerLib.Tables.PlakatVariants\" /><Property Name=\"template_controls\" Type=" +
"\"ODataServerLib.Tables.TemplateControls\" /><Property Name=\"generated_templates\" Type" +
"=\"ODataServerLib.Tables.GeneratedTemplates\" /></EntityType><EntityType Name=\"VariantC" +
"ontrolScenesTemplateControlScenes\" BaseType=\"ODataServerLib.View\"><Property Name=\"te" +
"mplate_control_scenes\" Type=\"ODataServerLib.Tables.TemplateControlScenes\" /><Property" +
" Name=\"variant_control_scenes\" Type=\"ODataServerLib.Tables.VariantControlScenes\" /></" +
"EntityType><EntityType Name=\"TemplateControlScenesControlScenesVariant\" BaseType=\"ODa" +
"taServerLib.View\"><Property Name=\"variant\" Type=\"ODataServerLib.Tables.Variant\" /><P" +
"roperty Name=\"control_scenes\" Type=\"ODataServerLib.Tables.ControlScenes\" /><Property " +
"Name=\"template_control_scenes\" Type=\"ODataServerLib.Tables.TemplateControlScenes\" /><" +
"/EntityType><EntityType Name=\"VariantPlakatData\" BaseType=\"ODataServerLib.View\"><Prop" +
"erty Name=\"plakat_data\" Type=\"ODataServerLib.Tables.PlakatData\" /><Property Name=\"va" +
"riant\" Type=\"ODataServerLib.Tables.Variant\" /></EntityType><EntityType Name=\"VariantC" +
"ategoryOutputChannel\" BaseType=\"ODataServerLib.View\"><Property Name=\"output_channel\"" +
" Type=\"ODataServerLib.Tables.OutputChannel\" /><Property Name=\"category\" Type=\"ODataS" +
"erverLib.Tables.Category\" /><Property Name=\"variant\" Type=\"ODataServerLib.Tables.Vari" +
"ant\" /></EntityType><EntityType Name=\"OutputChannel\" BaseType=\"ODataServerLib.View\">" +
"<Property Name=\"output_channel\" Type=\"ODataServerLib.Tables.OutputChannel\" /></Entity" +
"Type><EntityType Name=\"PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel" +
"\" BaseType=\"ODataServerLib.View\"><Property Name=\"output_channel\" Type=\"ODataServerL" +
"ib.Tables.OutputChannel\" /><Property Name=\"category\" Type=\"ODataServerLib.Tables.Cat" +
"egory\" /><Property Name=\"generated_templates\" Type=\"ODataServerLib.Tables.GeneratedT" +
"emplates\" /><Property Name=\"variant\" Type=\"ODataServerLib.Tables.Variant\" /><Propert" +
"y Name=\"konsept\" Type=\"ODataServerLib.Tables.Konsept\" /><Property Name=\"plakat_data" +
"\" Type=\"ODataServerLib.Tables.PlakatData\" /></EntityType><EntityType Name=\"TemplateU" +
"pdateScriptCommand\" BaseType=\"ODataServerLib.View\"><Property Name=\"template_updatesc" +
"ript_command\" Type=\"ODataServerLib.Tables.TemplateUpdateScriptCommand\" /></EntityType" +
"><EntityType Name=\"SeqVariant\" BaseType=\"ODataServerLib.View\"><Property Name=\"seq_va" +
"riant\" Type=\"ODataServerLib.Tables.SeqVariant\" /></EntityType><EntityType Name=\"SeqP" +
"lakatData\" BaseType=\"ODataServerLib.View\"><Property Name=\"seq_plakat_data\" Type=\"OD" +
"ataServerLib.Tables.SeqPlakatData\" /></EntityType><EntityType Name=\"SeqGenTemplateId\"" +
" BaseType=\"ODataServerLib.View\"><Property Name=\"seq_gen_template_id\" Type=\"ODataServ" +
"erLib.Tables.SeqGenTemplateId\" /></EntityType><EntityType Name=\"SeqControlScenes\" Bas" +
"eType=\"ODataServerLib.View\"><Property Name=\"seq_control_scene_id\" Type=\"ODataServerL" +
"ib.Tables.SeqControlScenes\" /></EntityType><EntityType Name=\"PlakatDataKonseptVariant" +
"GeneratedTemplates\" BaseType=\"ODataServerLib.View\"><Property Name=\"generated_template" +
"s\" Type=\"ODataServerLib.Tables.GeneratedTemplates\" /><Property Name=\"variant\" Type=" +
"\"ODataServerLib.Tables.Variant\" /><Property Name=\"konsept\" Type=\"ODataServerLib.Tab" +
"les.Konsept\" /><Property Name=\"plakat_data\" Type=\"ODataServerLib.Tables.PlakatData\" /" +
"></EntityType><EntityType Name=\"Test\" BaseType=\"ODataServerLib.View\"><Property Name=" +
"\"sys_current_timestamp\" Type=\"ODataServerLib.Tables.Test\" /></EntityType></Schema><S" +
"chema Namespace=\"ODataWebV3.ODataServerLib.Model\" xmlns=\"http://schemas.microsoft.com" +
"/ado/2009/11/edm\"><EntityContainer Name=\"Container\" m:IsDefaultEntityContainer=\"true" +
"\"><EntitySet Name=\"Transaction\" EntityType=\"ODataServerLib.Views.Transaction\" /><Ent" +
"itySet Name=\"PreAuthenticatedHosts\" EntityType=\"ODataServerLib.Views.PreAuthenticated" +
"Hosts\" /><EntitySet Name=\"Category\" EntityType=\"ODataServerLib.Views.Category\" /><En" +
"titySet Name=\"VariantPlakatVariants\" EntityType=\"ODataServerLib.Views.VariantPlakatVa" +
"riants\" /><EntitySet Name=\"VariantPlakatVariantsKonsept\" EntityType=\"ODataServerLib." +
"Views.VariantPlakatVariantsKonsept\" /><EntitySet Name=\"SearchProviders\" EntityType=\"" +
"ODataServerLib.Views.SearchProviders\" /><EntitySet Name=\"PlakatInfoPlakatVariantsVaria" +
"ntPlakatData\" EntityType=\"ODataServerLib.Views.PlakatInfoPlakatVariantsVariantPlakatDa" +
"ta\" /><EntitySet Name=\"VariantControlScenesControlScenes\" EntityType=\"ODataServerLib" +
".Views.VariantControlScenesControlScenes\" /><EntitySet Name=\"KonseptVariantPlakatVaria" +
"ntsControlScenes\" EntityType=\"ODataServerLib.Views.KonseptVariantPlakatVariantsControl" +
"Scenes\" /><EntitySet Name=\"KonseptVariantVariantControlScenesControlScenes\" EntityTyp" +
"e=\"ODataServerLib.Views.KonseptVariantVariantControlScenesControlScenes\" /><EntitySet " +
"Name=\"VariantControlScenes\" EntityType=\"ODataServerLib.Views.VariantControlScenes\" />" +
"<EntitySet Name=\"Variant\" EntityType=\"ODataServerLib.Views.Variant\" /><EntitySet Name" +
"=\"TemplateUpdateScript\" EntityType=\"ODataServerLib.Views.TemplateUpdateScript\" /><Ent" +
"itySet Name=\"TemplateControlScenesControlScenes\" EntityType=\"ODataServerLib.Views.Tem" +
"plateControlScenesControlScenes\" /><EntitySet Name=\"GeneratedTemplatesVariantKonseptPl" +
"akatInfoPlakatVariants\" EntityType=\"ODataServerLib.Views.GeneratedTemplatesVariantKons" +
"eptPlakatInfoPlakatVariants\" /><EntitySet Name=\"GeneratedTemplatesKonseptPlakatInfoPla" +
"katVariants\" EntityType=\"ODataServerLib.Views.GeneratedTemplatesKonseptPlakatInfoPlakat" +
"Variants\" /><EntitySet Name=\"VariantKonseptPlakatInfoPlakatVariants\" EntityType=\"ODat" +
"aServerLib.Views.VariantKonseptPlakatInfoPlakatVariants\" /><EntitySet Name=\"PlakatInfo" +
"GeneratedTemplates\" EntityType=\"ODataServerLib.Views.PlakatInfoGeneratedTemplates\" /><" +
"EntitySet Name=\"TemplateControlScenes\" EntityType=\"ODataServerLib.Views.TemplateContro" +
"lScenes\" /><EntitySet Name=\"TemplateControls\" EntityType=\"ODataServerLib.Views.Templa" +
"teControls\" /><EntitySet Name=\"KonseptPlakatVariantsVariant\" EntityType=\"ODataServerL" +
"ib.Views.KonseptPlakatVariantsVariant\" /><EntitySet Name=\"TScriptUnits\" EntityType=\"O" +
"DataServerLib.Views.TScriptUnits\" /><EntitySet Name=\"TScriptUnitsTTemplateScripts\" Ent" +
"ityType=\"ODataServerLib.Views.TScriptUnitsTTemplateScripts\" /><EntitySet Name=\"TMsePlay" +
"listXml\" EntityType=\"ODataServerLib.Views.TMsePlaylistXml\" /><EntitySet Name=\"Konsept" +
"PlakatInfoPlakatVariants\" EntityType=\"ODataServerLib.Views.KonseptPlakatInfoPlakatVaria" +
"nts\" /><EntitySet Name=\"PlakatVariants\" EntityType=\"ODataServerLib.Views.PlakatVarian" +
"ts\" /><EntitySet Name=\"PlakatStops\" EntityType=\"ODataServerLib.Views.PlakatStops\" /><" +
"EntitySet Name=\"PlakatInfo\" EntityType=\"ODataServerLib.Views.PlakatInfo\" /><EntitySet " +
"Name=\"PlakatDataStructPlakatData\" EntityType=\"ODataServerLib.Views.PlakatDataStructPla" +
"katData\" /><EntitySet Name=\"PlakatDataStruct\" EntityType=\"ODataServerLib.Views.PlakatD" +
"ataStruct\" /><EntitySet Name=\"PlakatInfoPlakatData\" EntityType=\"ODataServerLib.Views." +
"PlakatInfoPlakatData\" /><EntitySet Name=\"PlakatDataPlakatInfoVariant\" EntityType=\"ODat" +
"aServerLib.Views.PlakatDataPlakatInfoVariant\" /><EntitySet Name=\"PlakatDataPlakatInfoKo" +
"nseptVariant\" EntityType=\"ODataServerLib.Views.PlakatDataPlakatInfoKonseptVariant\" /><" +
"EntitySet Name=\"PlakatDataCmd\" EntityType=\"ODataServerLib.Views.PlakatDataCmd\" /><Enti" +
"tySet Name=\"PlakatData\" EntityType=\"ODataServerLib.Views.PlakatData\" /><EntitySet Name" +
"=\"VCPParameters\" EntityType=\"OData";
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private const string ModelPart4 = "ServerLib.Views.VCPParameters\" /><EntitySet Name=\"Changelog\" EntityType=\"ODa" +
"taServerLib.Views.Changelog\" /><EntitySet Name=\"TemplateControlsGeneratedTemplates\" E" +
"ntityType=\"ODataServerLib.Views.TemplateControlsGeneratedTemplates\" /><EntitySet Name=" +
"\"PlakatDataPlakatInfoKonseptPlakatVariantsVariant\" EntityType=\"ODataServerLib.Views.P" +
"lakatDataPlakatInfoKonseptPlakatVariantsVariant\" /><EntitySet Name=\"GeneratedTemplates" +
"\" EntityType=\"ODataServerLib.Views.GeneratedTemplates\" /><EntitySet Name=\"ControlScen" +
"es\" EntityType=\"ODataServerLib.Views.ControlScenes\" /><EntitySet Name=\"Konsept\" Enti" +
"tyType=\"ODataServerLib.Views.Konsept\" /><EntitySet Name=\"PlakatVariantsVariantTemplate" +
"ControlScenes\" EntityType=\"ODataServerLib.Views.PlakatVariantsVariantTemplateControlSc" +
"enes\" /><EntitySet Name=\"TagTemplate\" EntityType=\"ODataServerLib.Views.TagTemplate\" /" +
"><EntitySet Name=\"TTemplateScripts\" EntityType=\"ODataServerLib.Views.TTemplateScripts\"" +
" /><EntitySet Name=\"PlakatVariantsPlakatInfo\" EntityType=\"ODataServerLib.Views.Plakat" +
"VariantsPlakatInfo\" /><EntitySet Name=\"PlakatInfoKonseptPlakatVariants\" EntityType=\"O" +
"DataServerLib.Views.PlakatInfoKonseptPlakatVariants\" /><EntitySet Name=\"Tag\" EntityTyp" +
"e=\"ODataServerLib.Views.Tag\" /><EntitySet Name=\"TagTemplateTag\" EntityType=\"ODataServ" +
"erLib.Views.TagTemplateTag\" /><EntitySet Name=\"GeneratedTemplatesTemplateControlsPlaka" +
"tVariants\" EntityType=\"ODataServerLib.Views.GeneratedTemplatesTemplateControlsPlakatVar" +
"iants\" /><EntitySet Name=\"VariantControlScenesTemplateControlScenes\" EntityType=\"ODat" +
"aServerLib.Views.VariantControlScenesTemplateControlScenes\" /><EntitySet Name=\"Templat" +
"eControlScenesControlScenesVariant\" EntityType=\"ODataServerLib.Views.TemplateControlSc" +
"enesControlScenesVariant\" /><EntitySet Name=\"VariantPlakatData\" EntityType=\"ODataServ" +
"erLib.Views.VariantPlakatData\" /><EntitySet Name=\"VariantCategoryOutputChannel\" Entity" +
"Type=\"ODataServerLib.Views.VariantCategoryOutputChannel\" /><EntitySet Name=\"OutputChan" +
"nel\" EntityType=\"ODataServerLib.Views.OutputChannel\" /><EntitySet Name=\"PlakatDataKons" +
"eptVariantGeneratedTemplatesCategoryOutputChannel\" EntityType=\"ODataServerLib.Views.Pla" +
"katDataKonseptVariantGeneratedTemplatesCategoryOutputChannel\" /><EntitySet Name=\"Templ" +
"ateUpdateScriptCommand\" EntityType=\"ODataServerLib.Views.TemplateUpdateScriptCommand\" /" +
"><EntitySet Name=\"SeqVariant\" EntityType=\"ODataServerLib.Views.SeqVariant\" /><EntitySe" +
"t Name=\"SeqPlakatData\" EntityType=\"ODataServerLib.Views.SeqPlakatData\" /><EntitySet Na" +
"me=\"SeqGenTemplateId\" EntityType=\"ODataServerLib.Views.SeqGenTemplateId\" /><EntitySet " +
"Name=\"SeqControlScenes\" EntityType=\"ODataServerLib.Views.SeqControlScenes\" /><Entity" +
"Set Name=\"PlakatDataKonseptVariantGeneratedTemplates\" EntityType=\"ODataServerLib.Views" +
".PlakatDataKonseptVariantGeneratedTemplates\" /><EntitySet Name=\"Test\" EntityType=\"ODa" +
"taServerLib.Views.Test\" /></EntityContainer></Schema></edmx:DataServices></edmx:Edmx>";
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private static string GetConcatenatedEdmxString() {
                return string.Concat(new string[] {
                                ModelPart0,
                                ModelPart1,
                                ModelPart2,
                                ModelPart3,
                                ModelPart4});
            }
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public static Microsoft.Data.Edm.IEdmModel GetInstance() {
                return ParsedModel;
            }
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private static Microsoft.Data.Edm.IEdmModel LoadModelFromString() {
                System.Xml.XmlReader reader = CreateXmlReader(GetConcatenatedEdmxString());
                try {
                    return Microsoft.Data.Edm.Csdl.EdmxReader.Parse(reader);
                }
                finally {
                    ((System.IDisposable)(reader)).Dispose();
                }
            }
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private static System.Xml.XmlReader CreateXmlReader(string edmxToParse) {
                return System.Xml.XmlReader.Create(new System.IO.StringReader(edmxToParse));
            }
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private static Microsoft.Data.Edm.IEdmModel ParsedModel = LoadModelFromString();
        }
    }
}
