/*
 * Publishes one joined row of plakat_variants, template_controls and generated_templates as a
 * single entity keyed by row_id, with each table's columns in its own nested object. The three
 * properties work alike and independently: reading creates a missing part, and assigning raises
 * PropertyChanged with that property's name.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View GeneratedTemplatesTemplateControlsPlakatVariants of the service: one row per join of plakat_variants, template_controls, generated_templates.
    /// </summary>
    [EntitySetAttribute("GeneratedTemplatesTemplateControlsPlakatVariants")]
    [DataServiceKeyAttribute("row_id")]
    public class GeneratedTemplatesTemplateControlsPlakatVariants : View
    {
        private ODataServerLib.Tables.PlakatVariants _plakat_variants;
        private ODataServerLib.Tables.TemplateControls _template_controls;
        private ODataServerLib.Tables.GeneratedTemplates _generated_templates;

        public ODataServerLib.Tables.PlakatVariants plakat_variants
        {
            // If no object was assigned, the first read stores and returns a new PlakatVariants
            // with default values, pid and kid 0 and every string null, so a null check never
            // detects an unset part.
            get { return this._plakat_variants ?? (this._plakat_variants = new ODataServerLib.Tables.PlakatVariants()); }
            set
            {
                this._plakat_variants = value;
                this.OnPropertyChanged("plakat_variants");
            }
        }

        public ODataServerLib.Tables.TemplateControls template_controls
        {
            get { return this._template_controls ?? (this._template_controls = new ODataServerLib.Tables.TemplateControls()); }
            set
            {
                this._template_controls = value;
                this.OnPropertyChanged("template_controls");
            }
        }

        public ODataServerLib.Tables.GeneratedTemplates generated_templates
        {
            get { return this._generated_templates ?? (this._generated_templates = new ODataServerLib.Tables.GeneratedTemplates()); }
            set
            {
                this._generated_templates = value;
                this.OnPropertyChanged("generated_templates");
            }
        }
    }
}
