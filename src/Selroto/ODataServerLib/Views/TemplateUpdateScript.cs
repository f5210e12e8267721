namespace ODataServerLib.Views
{
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// There are no comments for TemplateUpdateScript in the schema.
    /// </summary>
    [EntitySetAttribute("TemplateUpdateScript")]
    [DataServiceKeyAttribute("row_id")]
    public class TemplateUpdateScript : View
    {
        /// <summary>
        /// There are no comments for template_updatescript in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.TemplateUpdateScript _template_updatescript;
        
        /// <summary>
        /// There are no comments for template_updatescriptInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _template_updatescriptInitialized;

        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public static TemplateUpdateScript CreateTemplateUpdateScript(global::System.Guid row_id, global::System.Guid transaction_id)
        {
            return new TemplateUpdateScript
            {
                row_id = row_id, 
                transaction_id = transaction_id
            };
        }

        /// <summary>
        /// There are no comments for template_updatescript in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.TemplateUpdateScript template_updatescript
        {
            get
            {
                if ((this._template_updatescript == null) 
                            && (this._template_updatescriptInitialized == false))
                {
                    this._template_updatescript = new ODataServerLib.Tables.TemplateUpdateScript();
                    this._template_updatescriptInitialized = true;
                }
                return this._template_updatescript;
            }
            set
            {
                this._template_updatescript = value;
                this._template_updatescriptInitialized = true;
                this.OnPropertyChanged("template_updatescript");
            }
        }
    }
}
