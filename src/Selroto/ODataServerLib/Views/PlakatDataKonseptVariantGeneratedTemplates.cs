/*
 * Combines four table rows into one entity of the PlakatDataKonseptVariantGeneratedTemplates set,
 * which is keyed by row_id: generated_templates, variant, konsept and plakat_data. Each row lives
 * in its own private field behind a property. The getter fills a null field with a new empty table
 * object. The setter stores the value and then calls OnPropertyChanged with the property's own
 * name. The four properties share no state, so assigning one leaves the others untouched.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatDataKonseptVariantGeneratedTemplates of the service: one row per join of generated_templates, variant, konsept, plakat_data.
    /// </summary>
    [EntitySetAttribute("PlakatDataKonseptVariantGeneratedTemplates")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatDataKonseptVariantGeneratedTemplates : View
    {
        /// <summary>
        /// These fields start null, and only the properties below assign them.
        /// </summary>
        private ODataServerLib.Tables.GeneratedTemplates _generated_templates;
        private ODataServerLib.Tables.Variant _variant;
        private ODataServerLib.Tables.Konsept _konsept;
        private ODataServerLib.Tables.PlakatData _plakat_data;

        public ODataServerLib.Tables.GeneratedTemplates generated_templates
        {
            // On a fresh view the first read allocates an empty GeneratedTemplates, and later
            // reads return that same instance. This lazy creation does not call OnPropertyChanged.
            get { return this._generated_templates ?? (this._generated_templates = new ODataServerLib.Tables.GeneratedTemplates()); }
            set
            {
                this._generated_templates = value;
                // The literal is the only link between this notification and the property, so
                // renaming the property means editing this string too.
                this.OnPropertyChanged("generated_templates");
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

        public ODataServerLib.Tables.Konsept konsept
        {
            get { return this._konsept ?? (this._konsept = new ODataServerLib.Tables.Konsept()); }
            set
            {
                this._konsept = value;
                this.OnPropertyChanged("konsept");
            }
        }

        public ODataServerLib.Tables.PlakatData plakat_data
        {
            get { return this._plakat_data ?? (this._plakat_data = new ODataServerLib.Tables.PlakatData()); }
            set
            {
                this._plakat_data = value;
                this.OnPropertyChanged("plakat_data");
            }
        }
    }
}
