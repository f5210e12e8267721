namespace ODataServerLib.Views
{
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// There are no comments for SearchProviders in the schema.
    /// </summary>
    [EntitySetAttribute("SearchProviders")]
    [DataServiceKeyAttribute("row_id")]
    public class SearchProviders : View
    {
        /// <summary>
        /// There are no comments for search_providers in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.SearchProviders _search_providers;
        
        /// <summary>
        /// There are no comments for search_providersInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _search_providersInitialized;

        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public static SearchProviders CreateSearchProviders(global::System.Guid row_id, global::System.Guid transaction_id)
        {
            return new SearchProviders
            {
                row_id = row_id, 
                transaction_id = transaction_id
            };
        }

        /// <summary>
        /// There are no comments for search_providers in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.SearchProviders search_providers
        {
            get
            {
                if ((this._search_providers == null) 
                            && (this._search_providersInitialized == false))
                {
                    this._search_providers = new ODataServerLib.Tables.SearchProviders();
                    this._search_providersInitialized = true;
                }
                return this._search_providers;
            }
            set
            {
                this._search_providers = value;
                this._search_providersInitialized = true;
                this.OnPropertyChanged("search_providers");
            }
        }
    }
}
