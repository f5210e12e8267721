namespace ODataServerLib.Views {
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    using ODataServerLib.Tables;
    
    
    /// <summary>
    /// There are no comments for TemplateControlScenes in the schema.
    /// </summary>
    [EntitySetAttribute("TemplateControlScenes")]
    [DataServiceKeyAttribute("row_id")]
    public class TemplateControlScenes : View {
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.TemplateControlScenes _template_control_scenes;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _template_control_scenesInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public static TemplateControlScenes CreateTemplateControlScenes(System.Guid row_id, System.Guid transaction_id) {
            return new TemplateControlScenes() {
                row_id = row_id,
                transaction_id = transaction_id};
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.TemplateControlScenes template_control_scenes {
            get {
                if (((this._template_control_scenes == null) 
                            && (this._template_control_scenesInitialized == false))) {
                    this._template_control_scenes = new ODataServerLib.Tables.TemplateControlScenes();
                    this._template_control_scenesInitialized = true;
                }
                return this._template_control_scenes;
            }
            set {
                this._template_control_scenes = value;
                this._template_control_scenesInitialized = true;
                this.OnPropertyChanged("template_control_scenes");
            }
        }
    }
}
