namespace ODataServerLib.Views
{
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// There are no comments for PreAuthenticatedHosts in the schema.
    /// </summary>
    [EntitySetAttribute("PreAuthenticatedHosts")]
    [DataServiceKeyAttribute("row_id")]
    public class PreAuthenticatedHosts : View
    {
        /// <summary>
        /// There are no comments for pre_authenticated_hosts in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.PreAuthenticatedHosts _pre_authenticated_hosts;
        
        /// <summary>
        /// There are no comments for pre_authenticated_hostsInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _pre_authenticated_hostsInitialized;

        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public static PreAuthenticatedHosts CreatePreAuthenticatedHosts(global::System.Guid row_id, global::System.Guid transaction_id)
        {
            return new PreAuthenticatedHosts
            {
                row_id = row_id, 
                transaction_id = transaction_id
            };
        }

        /// <summary>
        /// There are no comments for pre_authenticated_hosts in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.PreAuthenticatedHosts pre_authenticated_hosts
        {
            get
            {
                if ((this._pre_authenticated_hosts == null) 
                            && (this._pre_authenticated_hostsInitialized == false))
                {
                    this._pre_authenticated_hosts = new ODataServerLib.Tables.PreAuthenticatedHosts();
                    this._pre_authenticated_hostsInitialized = true;
                }
                return this._pre_authenticated_hosts;
            }
            set
            {
                this._pre_authenticated_hosts = value;
                this._pre_authenticated_hostsInitialized = true;
                this.OnPropertyChanged("pre_authenticated_hosts");
            }
        }
    }
}
