namespace ODataServerLib.Views
{
    using System;
    using System.Data.Services.Common;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// There are no comments for Category in the schema.
    /// </summary>
    [EntitySetAttribute("Category")]
    [DataServiceKeyAttribute("row_id")]
    public class Category : View
    {
        /// <summary>
        /// There are no comments for category in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.Category _category;
        
        /// <summary>
        /// There are no comments for categoryInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _categoryInitialized;

        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public static Category CreateCategory(global::System.Guid row_id, global::System.Guid transaction_id)
        {
            return new Category
            {
                row_id = row_id, 
                transaction_id = transaction_id
            };
        }

        /// <summary>
        /// There are no comments for category in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.Category category
        {
            get
            {
                if ((this._category == null) 
                            && (this._categoryInitialized == false))
                {
                    this._category = new ODataServerLib.Tables.Category();
                    this._categoryInitialized = true;
                }
                return this._category;
            }
            set
            {
                this._category = value;
                this._categoryInitialized = true;
                this.OnPropertyChanged("category");
            }
        }
    }
}
