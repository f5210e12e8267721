namespace ODataServerLib.Views {
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    using ODataServerLib.Tables;
    
    
    /// <summary>
    /// There are no comments for TScriptUnitsTTemplateScripts in the schema.
    /// </summary>
    [EntitySetAttribute("TScriptUnitsTTemplateScripts")]
    [DataServiceKeyAttribute("row_id")]
    public class TScriptUnitsTTemplateScripts : View {
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.TTemplateScripts _t_template_scripts;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _t_template_scriptsInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.TScriptUnits _t_script_units;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _t_script_unitsInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public static TScriptUnitsTTemplateScripts CreateTScriptUnitsTTemplateScripts(System.Guid row_id, System.Guid transaction_id) {
            return new TScriptUnitsTTemplateScripts() {
                row_id = row_id,
                transaction_id = transaction_id};
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.TTemplateScripts t_template_scripts {
            get {
                if (((this._t_template_scripts == null) 
                            && (this._t_template_scriptsInitialized == false))) {
                    this._t_template_scripts = new ODataServerLib.Tables.TTemplateScripts();
                    this._t_template_scriptsInitialized = true;
                }
                return this._t_template_scripts;
            }
            set {
                this._t_template_scripts = value;
                this._t_template_scriptsInitialized = true;
                this.OnPropertyChanged("t_template_scripts");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.TScriptUnits t_script_units {
            get {
                if (((this._t_script_units == null) 
                            && (this._t_script_unitsInitialized == false))) {
                    this._t_script_units = new ODataServerLib.Tables.TScriptUnits();
                    this._t_script_unitsInitialized = true;
                }
                return this._t_script_units;
            }
            set {
                this._t_script_units = value;
                this._t_script_unitsInitialized = true;
                this.OnPropertyChanged("t_script_units");
            }
        }
    }
}
