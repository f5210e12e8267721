namespace ODataServerLib.Views {
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    using ODataServerLib.Tables;
    
    
    /// <summary>
    /// There are no comments for PlakatInfoGeneratedTemplates in the schema.
    /// </summary>
    [EntitySetAttribute("PlakatInfoGeneratedTemplates")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatInfoGeneratedTemplates : View {
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.GeneratedTemplates _generated_templates;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _generated_templatesInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.PlakatVariants _plakat_variants;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _plakat_variantsInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.PlakatInfo _plakat_info;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _plakat_infoInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public static PlakatInfoGeneratedTemplates CreatePlakatInfoGeneratedTemplates(System.Guid row_id, System.Guid transaction_id) {
            return new PlakatInfoGeneratedTemplates() {
                row_id = row_id,
                transaction_id = transaction_id};
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.GeneratedTemplates generated_templates {
            get {
                if (((this._generated_templates == null) 
                            && (this._generated_templatesInitialized == false))) {
                    this._generated_templates = new ODataServerLib.Tables.GeneratedTemplates();
                    this._generated_templatesInitialized = true;
                }
                return this._generated_templates;
            }
            set {
                this._generated_templates = value;
                this._generated_templatesInitialized = true;
                this.OnPropertyChanged("generated_templates");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.PlakatVariants plakat_variants {
            get {
                if (((this._plakat_variants == null) 
                            && (this._plakat_variantsInitialized == false))) {
                    this._plakat_variants = new ODataServerLib.Tables.PlakatVariants();
                    this._plakat_variantsInitialized = true;
                }
                return this._plakat_variants;
            }
            set {
                this._plakat_variants = value;
                this._plakat_variantsInitialized = true;
                this.OnPropertyChanged("plakat_variants");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.PlakatInfo plakat_info {
            get {
                if (((this._plakat_info == null) 
                            && (this._plakat_infoInitialized == false))) {
                    this._plakat_info = new ODataServerLib.Tables.PlakatInfo();
                    this._plakat_infoInitialized = true;
                }
                return this._plakat_info;
            }
            set {
                this._plakat_info = value;
                this._plakat_infoInitialized = true;
                this.OnPropertyChanged("plakat_info");
            }
        }
    }
}
