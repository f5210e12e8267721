namespace ODataServerLib.Views {
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    using ODataServerLib.Tables;
    
    
    /// <summary>
    /// There are no comments for TemplateControls in the schema.
    /// </summary>
    [EntitySetAttribute("TemplateControls")]
    [DataServiceKeyAttribute("row_id")]
    public class TemplateControls : View {
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.TemplateControls _template_controls;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _template_controlsInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public static TemplateControls CreateTemplateControls(System.Guid row_id, System.Guid transaction_id) {
            return new TemplateControls() {
                row_id = row_id,
                transaction_id = transaction_id};
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.TemplateControls template_controls {
            get {
                if (((this._template_controls == null) 
                            && (this._template_controlsInitialized == false))) {
                    this._template_controls = new ODataServerLib.Tables.TemplateControls();
                    this._template_controlsInitialized = true;
                }
                return this._template_controls;
            }
            set {
                this._template_controls = value;
                this._template_controlsInitialized = true;
                this.OnPropertyChanged("template_controls");
            }
        }
    }
}
