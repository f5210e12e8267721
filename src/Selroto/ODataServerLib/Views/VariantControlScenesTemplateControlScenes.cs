/*
 * Models one row of the VariantControlScenesTemplateControlScenes view entity set, keyed by
 * row_id, pairing a template_control_scenes row with a variant_control_scenes row. Both properties
 * create and keep an empty table row on first read. Both call OnPropertyChanged with their own
 * name after storing a new value.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View VariantControlScenesTemplateControlScenes of the service: one row per join of template_control_scenes, variant_control_scenes.
    /// </summary>
    [EntitySetAttribute("VariantControlScenesTemplateControlScenes")]
    [DataServiceKeyAttribute("row_id")]
    public class VariantControlScenesTemplateControlScenes : View
    {
        private ODataServerLib.Tables.TemplateControlScenes _template_control_scenes;
        private ODataServerLib.Tables.VariantControlScenes _variant_control_scenes;

        public ODataServerLib.Tables.TemplateControlScenes template_control_scenes
        {
            // Never null on read: a new empty TemplateControlScenes is created and kept when the
            // field holds none.
            get { return this._template_control_scenes ?? (this._template_control_scenes = new ODataServerLib.Tables.TemplateControlScenes()); }
            set
            {
                // Store first, then notify, so listeners reading the property during the
                // notification see the assigned row.
                this._template_control_scenes = value;
                this.OnPropertyChanged("template_control_scenes");
            }
        }

        public ODataServerLib.Tables.VariantControlScenes variant_control_scenes
        {
            // Same lazy creation as template_control_scenes, so either half of the pair can be
            // read without a null check.
            get { return this._variant_control_scenes ?? (this._variant_control_scenes = new ODataServerLib.Tables.VariantControlScenes()); }
            set
            {
                this._variant_control_scenes = value;
                this.OnPropertyChanged("variant_control_scenes");
            }
        }
    }
}
