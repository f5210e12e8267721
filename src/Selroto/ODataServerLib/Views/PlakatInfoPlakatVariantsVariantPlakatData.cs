namespace ODataServerLib.Views
{
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// There are no comments for PlakatInfoPlakatVariantsVariantPlakatData in the schema.
    /// </summary>
    [EntitySetAttribute("PlakatInfoPlakatVariantsVariantPlakatData")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatInfoPlakatVariantsVariantPlakatData : View
    {
        /// <summary>
        /// There are no comments for plakat_data in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.PlakatData _plakat_data;
        
        /// <summary>
        /// There are no comments for plakat_dataInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _plakat_dataInitialized;
        
        /// <summary>
        /// There are no comments for variant in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.Variant _variant;
        
        /// <summary>
        /// There are no comments for variantInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _variantInitialized;
        
        /// <summary>
        /// There are no comments for plakat_variants in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.PlakatVariants _plakat_variants;
        
        /// <summary>
        /// There are no comments for plakat_variantsInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _plakat_variantsInitialized;
        
        /// <summary>
        /// There are no comments for plakat_info in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.PlakatInfo _plakat_info;
        
        /// <summary>
        /// There are no comments for plakat_infoInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _plakat_infoInitialized;

        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public static PlakatInfoPlakatVariantsVariantPlakatData CreatePlakatInfoPlakatVariantsVariantPlakatData(global::System.Guid row_id, global::System.Guid transaction_id)
        {
            return new PlakatInfoPlakatVariantsVariantPlakatData
            {
                row_id = row_id, 
                transaction_id = transaction_id
            };
        }

        /// <summary>
        /// There are no comments for plakat_data in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.PlakatData plakat_data
        {
            get
            {
                if ((this._plakat_data == null) 
                            && (this._plakat_dataInitialized == false))
                {
                    this._plakat_data = new ODataServerLib.Tables.PlakatData();
                    this._plakat_dataInitialized = true;
                }
                return this._plakat_data;
            }
            set
            {
                this._plakat_data = value;
                this._plakat_dataInitialized = true;
                this.OnPropertyChanged("plakat_data");
            }
        }

        /// <summary>
        /// There are no comments for variant in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.Variant variant
        {
            get
            {
                if ((this._variant == null) 
                            && (this._variantInitialized == false))
                {
                    this._variant = new ODataServerLib.Tables.Variant();
                    this._variantInitialized = true;
                }
                return this._variant;
            }
            set
            {
                this._variant = value;
                this._variantInitialized = true;
                this.OnPropertyChanged("variant");
            }
        }

        /// <summary>
        /// There are no comments for plakat_variants in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.PlakatVariants plakat_variants
        {
            get
            {
                if ((this._plakat_variants == null) 
                            && (this._plakat_variantsInitialized == false))
                {
                    this._plakat_variants = new ODataServerLib.Tables.PlakatVariants();
                    this._plakat_variantsInitialized = true;
                }
                return this._plakat_variants;
            }
            set
            {
                this._plakat_variants = value;
                this._plakat_variantsInitialized = true;
                this.OnPropertyChanged("plakat_variants");
            }
        }

        /// <summary>
        /// There are no comments for plakat_info in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.PlakatInfo plakat_info
        {
            get
            {
                if ((this._plakat_info == null) 
                            && (this._plakat_infoInitialized == false))
                {
                    this._plakat_info = new ODataServerLib.Tables.PlakatInfo();
                    this._plakat_infoInitialized = true;
                }
                return this._plakat_info;
            }
            set
            {
                this._plakat_info = value;
                this._plakat_infoInitialized = true;
                this.OnPropertyChanged("plakat_info");
            }
        }
    }
}
