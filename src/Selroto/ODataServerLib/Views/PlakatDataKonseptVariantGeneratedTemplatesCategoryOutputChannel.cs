/*
 * Builds one entity of the PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel set,
 * keyed by row_id, from six table rows: output_channel, category, generated_templates, variant,
 * konsept and plakat_data. Each row sits in a separate field behind a property, and all six
 * properties use the same pattern. A read fills a null field with a new, empty row of the matching
 * table type, so no read yields null. A write stores the given object and only then raises
 * OnPropertyChanged under the property's name.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel of the service: one row per join of output_channel, category, generated_templates, variant, konsept, plakat_data.
    /// </summary>
    [EntitySetAttribute("PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatDataKonseptVariantGeneratedTemplatesCategoryOutputChannel : View
    {
        /// <summary>
        /// The field order follows the join list in the summary. Each field is null until its
        /// property is first read or set.
        /// </summary>
        private ODataServerLib.Tables.OutputChannel _output_channel;
        private ODataServerLib.Tables.Category _category;
        private ODataServerLib.Tables.GeneratedTemplates _generated_templates;
        private ODataServerLib.Tables.Variant _variant;
        private ODataServerLib.Tables.Konsept _konsept;
        private ODataServerLib.Tables.PlakatData _plakat_data;

        public ODataServerLib.Tables.OutputChannel output_channel
        {
            // If nothing has been assigned yet, this allocates an empty OutputChannel and keeps
            // it. A second read returns the same object rather than a new one.
            get { return this._output_channel ?? (this._output_channel = new ODataServerLib.Tables.OutputChannel()); }
            set
            {
                // A null assignment is stored as is. The next read then replaces it with a fresh
                // empty OutputChannel, so clearing a property effectively resets it.
                this._output_channel = value;
                // The notification comes after the store, so a listener that reads output_channel
                // sees the new value. If null was assigned, that listener gets a newly created
                // empty row instead.
                this.OnPropertyChanged("output_channel");
            }
        }

        public ODataServerLib.Tables.Category category
        {
            get { return this._category ?? (this._category = new ODataServerLib.Tables.Category()); }
            set
            {
                this._category = value;
                this.OnPropertyChanged("category");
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
            // This is the same lazy pattern as the other five properties. A read on a new view
            // yields a default PlakatData, not null.
            get { return this._plakat_data ?? (this._plakat_data = new ODataServerLib.Tables.PlakatData()); }
            set
            {
                this._plakat_data = value;
                this.OnPropertyChanged("plakat_data");
            }
        }
    }
}
