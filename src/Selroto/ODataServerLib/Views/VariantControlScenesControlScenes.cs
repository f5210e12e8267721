namespace ODataServerLib.Views
{
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// There are no comments for VariantControlScenesControlScenes in the schema.
    /// </summary>
    [EntitySetAttribute("VariantControlScenesControlScenes")]
    [DataServiceKeyAttribute("row_id")]
    public class VariantControlScenesControlScenes : View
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
        /// There are no comments for variant_control_scenes in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.VariantControlScenes _variant_control_scenes;
        
        /// <summary>
        /// There are no comments for variant_control_scenesInitialized in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private bool _variant_control_scenesInitialized;

        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public static VariantControlScenesControlScenes CreateVariantControlScenesControlScenes(global::System.Guid row_id, global::System.Guid transaction_id)
        {
            return new VariantControlScenesControlScenes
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
        /// There are no comments for variant_control_scenes in the schema.
        /// </summary>
        [GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.VariantControlScenes variant_control_scenes
        {
            get
            {
                if ((this._variant_control_scenes == null) 
                            && (this._variant_control_scenesInitialized == false))
                {
                    this._variant_control_scenes = new ODataServerLib.Tables.VariantControlScenes();
                    this._variant_control_scenesInitialized = true;
                }
                return this._variant_control_scenes;
            }
            set
            {
                this._variant_control_scenes = value;
                this._variant_control_scenesInitialized = true;
                this.OnPropertyChanged("variant_control_scenes");
            }
        }
    }
}
