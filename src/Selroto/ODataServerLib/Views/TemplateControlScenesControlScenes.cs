namespace ODataServerLib.Views
{
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// There are no comments for TemplateControlScenesControlScenes in the schema.
    /// </summary>
    [EntitySetAttribute("TemplateControlScenesControlScenes")]
    [DataServiceKeyAttribute("row_id")]
    public class TemplateControlScenesControlScenes : View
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
        /// There are no comments for template_control_scenes in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.TemplateControlScenes _template_control_scenes;
        
        /// <summary>
        /// There are no comments for template_control_scenesInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _template_control_scenesInitialized;

        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public static TemplateControlScenesControlScenes CreateTemplateControlScenesControlScenes(global::System.Guid row_id, global::System.Guid transaction_id)
        {
            return new TemplateControlScenesControlScenes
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
        /// There are no comments for template_control_scenes in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.TemplateControlScenes template_control_scenes
        {
            get
            {
                if ((this._template_control_scenes == null) 
                            && (this._template_control_scenesInitialized == false))
                {
                    this._template_control_scenes = new ODataServerLib.Tables.TemplateControlScenes();
                    this._template_control_scenesInitialized = true;
                }
                return this._template_control_scenes;
            }
            set
            {
                this._template_control_scenes = value;
                this._template_control_scenesInitialized = true;
                this.OnPropertyChanged("template_control_scenes");
            }
        }
    }
}
