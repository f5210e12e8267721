namespace ODataServerLib.Views
{
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// There are no comments for Variant in the schema.
    /// </summary>
    [EntitySetAttribute("Variant")]
    [DataServiceKeyAttribute("row_id")]
    public class Variant : View
    {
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
        public static Variant CreateVariant(global::System.Guid row_id, global::System.Guid transaction_id)
        {
            return new Variant
            {
                row_id = row_id, 
                transaction_id = transaction_id
            };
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
