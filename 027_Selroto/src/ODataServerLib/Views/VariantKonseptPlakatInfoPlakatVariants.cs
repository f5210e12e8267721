namespace ODataServerLib.Views {
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    using ODataServerLib.Tables;
    
    
    /// <summary>
    /// There are no comments for VariantKonseptPlakatInfoPlakatVariants in the schema.
    /// </summary>
    [EntitySetAttribute("VariantKonseptPlakatInfoPlakatVariants")]
    [DataServiceKeyAttribute("row_id")]
    public class VariantKonseptPlakatInfoPlakatVariants : View {
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private PlakatVariants _plakat_variants;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _plakat_variantsInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private PlakatInfo _plakat_info;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _plakat_infoInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private Konsept _konsept;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _konseptInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private Variant _variant;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _variantInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public static VariantKonseptPlakatInfoPlakatVariants CreateVariantKonseptPlakatInfoPlakatVariants(System.Guid row_id, System.Guid transaction_id) {
            return new VariantKonseptPlakatInfoPlakatVariants() {
                row_id = row_id,
                transaction_id = transaction_id};
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public PlakatVariants plakat_variants {
            get {
                if (((this._plakat_variants == null) 
                            && (this._plakat_variantsInitialized == false))) {
                    this._plakat_variants = new PlakatVariants();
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
        public PlakatInfo plakat_info {
            get {
                if (((this._plakat_info == null) 
                            && (this._plakat_infoInitialized == false))) {
                    this._plakat_info = new PlakatInfo();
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
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public Konsept konsept {
            get {
                if (((this._konsept == null) 
                            && (this._konseptInitialized == false))) {
                    this._konsept = new Konsept();
                    this._konseptInitialized = true;
                }
                return this._konsept;
            }
            set {
                this._konsept = value;
                this._konseptInitialized = true;
                this.OnPropertyChanged("konsept");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public Variant variant {
            get {
                if (((this._variant == null) 
                            && (this._variantInitialized == false))) {
                    this._variant = new Variant();
                    this._variantInitialized = true;
                }
                return this._variant;
            }
            set {
                this._variant = value;
                this._variantInitialized = true;
                this.OnPropertyChanged("variant");
            }
        }
    }
}
