/*
 * Models one row of the VariantPlakatData view entity set, keyed by row_id, pairing a plakat_data
 * row with its variant row. Each getter creates and keeps an empty row when none is held. Each
 * setter stores the value and then calls OnPropertyChanged with the property's name.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View VariantPlakatData of the service: one row per join of plakat_data, variant.
    /// </summary>
    [EntitySetAttribute("VariantPlakatData")]
    [DataServiceKeyAttribute("row_id")]
    public class VariantPlakatData : View
    {
        private ODataServerLib.Tables.PlakatData _plakat_data;
        private ODataServerLib.Tables.Variant _variant;

        public ODataServerLib.Tables.PlakatData plakat_data
        {
            // Reading an unset or null-assigned plakat_data yields a new empty PlakatData, which
            // is kept for later reads.
            get { return this._plakat_data ?? (this._plakat_data = new ODataServerLib.Tables.PlakatData()); }
            set
            {
                this._plakat_data = value;
                this.OnPropertyChanged("plakat_data");
            }
        }

        public ODataServerLib.Tables.Variant variant
        {
            get { return this._variant ?? (this._variant = new ODataServerLib.Tables.Variant()); }
            set
            {
                // Assigned before notifying, so a handler reading variant sees the new value.
                this._variant = value;
                this.OnPropertyChanged("variant");
            }
        }
    }
}
