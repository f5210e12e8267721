/*
 * Combines a generated_templates row and a template_controls row into one entity of the
 * TemplateControlsGeneratedTemplates set, keyed by row_id. Both properties create an empty row on
 * first read if none is set. Both store assignments before notifying through OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View TemplateControlsGeneratedTemplates of the service: one row per join of generated_templates, template_controls.
    /// </summary>
    [EntitySetAttribute("TemplateControlsGeneratedTemplates")]
    [DataServiceKeyAttribute("row_id")]
    public class TemplateControlsGeneratedTemplates : View
    {
        /// <summary>
        /// The two fields are independent and start null.
        /// </summary>
        private ODataServerLib.Tables.GeneratedTemplates _generated_templates;
        private ODataServerLib.Tables.TemplateControls _template_controls;

        public ODataServerLib.Tables.GeneratedTemplates generated_templates
        {
            // A null _generated_templates is replaced by a new GeneratedTemplates, which is also
            // what later reads return.
            get { return this._generated_templates ?? (this._generated_templates = new ODataServerLib.Tables.GeneratedTemplates()); }
            set
            {
                this._generated_templates = value;
                this.OnPropertyChanged("generated_templates");
            }
        }

        public ODataServerLib.Tables.TemplateControls template_controls
        {
            get { return this._template_controls ?? (this._template_controls = new ODataServerLib.Tables.TemplateControls()); }
            set
            {
                // Setting null is allowed, and the following read then creates a fresh empty
                // TemplateControls.
                this._template_controls = value;
                this.OnPropertyChanged("template_controls");
            }
        }
    }
}
