namespace ODataServerLib.Views
{
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// There are no comments for KonseptVariantPlakatVariantsControlScenes in the schema.
    /// </summary>
    [EntitySetAttribute("KonseptVariantPlakatVariantsControlScenes")]
    [DataServiceKeyAttribute("row_id")]
    public class KonseptVariantPlakatVariantsControlScenes : View
    {
        /// <summary>
        /// There are no comments for control_scenes in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.ControlScenes _control_scenes;
        
        /// <summary>
        /// There are no comments for control_scenesInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _control_scenesInitialized;
        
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
        
        /// <summary>
        /// There are no comments for konsept in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.Konsept _konsept;
        
        /// <summary>
        /// There are no comments for konseptInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _konseptInitialized;

        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public static KonseptVariantPlakatVariantsControlScenes CreateKonseptVariantPlakatVariantsControlScenes(global::System.Guid row_id, global::System.Guid transaction_id)
        {
            return new KonseptVariantPlakatVariantsControlScenes
            {
                row_id = row_id, 
                transaction_id = transaction_id
            };
        }

        /// <summary>
        /// There are no comments for control_scenes in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.ControlScenes control_scenes
        {
            get
            {
                if ((this._control_scenes == null) 
                            && (this._control_scenesInitialized == false))
                {
                    this._control_scenes = new ODataServerLib.Tables.ControlScenes();
                    this._control_scenesInitialized = true;
                }
                return this._control_scenes;
            }
            set
            {
                this._control_scenes = value;
                this._control_scenesInitialized = true;
                this.OnPropertyChanged("control_scenes");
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
        /// There are no comments for konsept in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.Konsept konsept
        {
            get
            {
                if ((this._konsept == null) 
                            && (this._konseptInitialized == false))
                {
                    this._konsept = new ODataServerLib.Tables.Konsept();
                    this._konseptInitialized = true;
                }
                return this._konsept;
            }
            set
            {
                this._konsept = value;
                this._konseptInitialized = true;
                this.OnPropertyChanged("konsept");
            }
        }
    }
}
