/*
 * Presents template_control_scenes, variant and plakat_variants as one joined entity of the
 * PlakatVariantsVariantTemplateControlScenes set, keyed by row_id. Every property follows one
 * pattern. The getter supplies a new empty table row when the field is null. The setter stores the
 * value and then calls OnPropertyChanged with the property's name.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatVariantsVariantTemplateControlScenes of the service: one row per join of template_control_scenes, variant, plakat_variants.
    /// </summary>
    [EntitySetAttribute("PlakatVariantsVariantTemplateControlScenes")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatVariantsVariantTemplateControlScenes : View
    {
        /// <summary>
        /// Each field is null until its property is first read or assigned.
        /// </summary>
        private ODataServerLib.Tables.TemplateControlScenes _template_control_scenes;
        private ODataServerLib.Tables.Variant _variant;
        private ODataServerLib.Tables.PlakatVariants _plakat_variants;

        public ODataServerLib.Tables.TemplateControlScenes template_control_scenes
        {
            // This is the first read on a new view, for example: the field is null, so a
            // TemplateControlScenes is created, stored and returned.
            get { return this._template_control_scenes ?? (this._template_control_scenes = new ODataServerLib.Tables.TemplateControlScenes()); }
            set
            {
                // If null is stored here, the getter rebuilds an empty TemplateControlScenes on
                // the next read.
                this._template_control_scenes = value;
                this.OnPropertyChanged("template_control_scenes");
            }
        }

        public ODataServerLib.Tables.Variant variant
        {
            get { return this._variant ?? (this._variant = new ODataServerLib.Tables.Variant()); }
            set
            {
                this._variant = value;
                this.OnPropertyChanged("variant");
            }
        }

        public ODataServerLib.Tables.PlakatVariants plakat_variants
        {
            get { return this._plakat_variants ?? (this._plakat_variants = new ODataServerLib.Tables.PlakatVariants()); }
            set
            {
                this._plakat_variants = value;
                // The literal ties this notification to the plakat_variants property, so it has to
                // change together with the property's name.
                this.OnPropertyChanged("plakat_variants");
            }
        }
    }
}
