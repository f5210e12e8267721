namespace ODataServerLib.Views
{
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// There are no comments for VariantPlakatVariants in the schema.
    /// </summary>
    [EntitySetAttribute("VariantPlakatVariants")]
    [DataServiceKeyAttribute("row_id")]
    public class VariantPlakatVariants : View
    {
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
        /// There are no comments for variant in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.Variant _variant;
        
        /// <summary>
        /// There are no comments for variantInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _variantInitialized;

        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public static VariantPlakatVariants CreateVariantPlakatVariants(global::System.Guid row_id, global::System.Guid transaction_id)
        {
            return new VariantPlakatVariants
            {
                row_id = row_id, 
                transaction_id = transaction_id
            };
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
    }
}
