/*
 * Models one row of the VariantCategoryOutputChannel view entity set, keyed by row_id, holding one
 * row each of the output_channel, category and variant tables. Each of the three properties works
 * the same way. Its getter creates and keeps an empty table row when none is held. Its setter
 * stores the row and then calls OnPropertyChanged with the property's own name.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View VariantCategoryOutputChannel of the service: one row per join of output_channel, category, variant.
    /// </summary>
    [EntitySetAttribute("VariantCategoryOutputChannel")]
    [DataServiceKeyAttribute("row_id")]
    public class VariantCategoryOutputChannel : View
    {
        private ODataServerLib.Tables.OutputChannel _output_channel;
        private ODataServerLib.Tables.Category _category;
        private ODataServerLib.Tables.Variant _variant;

        public ODataServerLib.Tables.OutputChannel output_channel
        {
            // Reading never returns null; an unset or null-assigned channel is replaced by a new
            // empty OutputChannel that later reads return.
            get { return this._output_channel ?? (this._output_channel = new ODataServerLib.Tables.OutputChannel()); }
            set
            {
                // The field is assigned before OnPropertyChanged runs, so a handler that reads
                // output_channel sees the new row. The string has to match the property name.
                this._output_channel = value;
                this.OnPropertyChanged("output_channel");
            }
        }

        public ODataServerLib.Tables.Category category
        {
            // Category and variant use the same lazy creation, so reading an unset member gives an
            // empty row rather than null.
            get { return this._category ?? (this._category = new ODataServerLib.Tables.Category()); }
            set
            {
                this._category = value;
                this.OnPropertyChanged("category");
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
    }
}
