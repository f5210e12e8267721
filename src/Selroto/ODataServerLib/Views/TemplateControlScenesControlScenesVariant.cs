/*
 * Represents the TemplateControlScenesControlScenesVariant entity set, keyed by row_id, as three
 * joined rows: variant, control_scenes and template_control_scenes. Each property returns its
 * stored row, or a new empty one if the field is null. Each setter stores the value first and then
 * calls OnPropertyChanged with the property's name.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View TemplateControlScenesControlScenesVariant of the service: one row per join of variant, control_scenes, template_control_scenes.
    /// </summary>
    [EntitySetAttribute("TemplateControlScenesControlScenesVariant")]
    [DataServiceKeyAttribute("row_id")]
    public class TemplateControlScenesControlScenesVariant : View
    {
        /// <summary>
        /// The fields follow the join order in the summary and are null until first used.
        /// </summary>
        private ODataServerLib.Tables.Variant _variant;
        private ODataServerLib.Tables.ControlScenes _control_scenes;
        private ODataServerLib.Tables.TemplateControlScenes _template_control_scenes;

        public ODataServerLib.Tables.Variant variant
        {
            // Only the first read on an unassigned view allocates a Variant; later reads return
            // the stored instance.
            get { return this._variant ?? (this._variant = new ODataServerLib.Tables.Variant()); }
            set
            {
                this._variant = value;
                this.OnPropertyChanged("variant");
            }
        }

        public ODataServerLib.Tables.ControlScenes control_scenes
        {
            get { return this._control_scenes ?? (this._control_scenes = new ODataServerLib.Tables.ControlScenes()); }
            set
            {
                // A null value is kept as is, and the next read replaces it with an empty
                // ControlScenes.
                this._control_scenes = value;
                this.OnPropertyChanged("control_scenes");
            }
        }

        public ODataServerLib.Tables.TemplateControlScenes template_control_scenes
        {
            get { return this._template_control_scenes ?? (this._template_control_scenes = new ODataServerLib.Tables.TemplateControlScenes()); }
            set
            {
                this._template_control_scenes = value;
                // The notification follows the assignment, so a listener reading
                // template_control_scenes sees the new row.
                this.OnPropertyChanged("template_control_scenes");
            }
        }
    }
}
