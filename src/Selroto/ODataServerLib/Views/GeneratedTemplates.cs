/*
 * Publishes generated_templates rows as the GeneratedTemplates entity set keyed by row_id from
 * View. Reading generated_templates lazily creates an empty row, so it never returns null;
 * assigning, even null, stores the value and raises PropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View GeneratedTemplates of the service: one row per join of generated_templates.
    /// </summary>
    [EntitySetAttribute("GeneratedTemplates")]
    [DataServiceKeyAttribute("row_id")]
    public class GeneratedTemplates : View
    {
        private ODataServerLib.Tables.GeneratedTemplates _generated_templates;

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
