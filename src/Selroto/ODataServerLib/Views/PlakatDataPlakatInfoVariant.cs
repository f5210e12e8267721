/*
 * Wraps three joined rows, variant, plakat_info and plakat_data, as one entity of the
 * PlakatDataPlakatInfoVariant set, keyed by row_id. Reads fill a missing row with a new empty
 * object. Writes store the object and then call OnPropertyChanged under the property's name.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatDataPlakatInfoVariant of the service: one row per join of variant, plakat_info, plakat_data.
    /// </summary>
    [EntitySetAttribute("PlakatDataPlakatInfoVariant")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatDataPlakatInfoVariant : View
    {
        /// <summary>
        /// Each field is null until its property is first used.
        /// </summary>
        private ODataServerLib.Tables.Variant _variant;
        private ODataServerLib.Tables.PlakatInfo _plakat_info;
        private ODataServerLib.Tables.PlakatData _plakat_data;

        public ODataServerLib.Tables.Variant variant
        {
            // A null field is replaced by a new Variant, which is then returned on every later
            // read.
            get { return this._variant ?? (this._variant = new ODataServerLib.Tables.Variant()); }
            set
            {
                // A null value is stored unchanged. The getter recreates an empty Variant the next
                // time the property is read.
                this._variant = value;
                this.OnPropertyChanged("variant");
            }
        }

        public ODataServerLib.Tables.PlakatInfo plakat_info
        {
            get { return this._plakat_info ?? (this._plakat_info = new ODataServerLib.Tables.PlakatInfo()); }
            set
            {
                this._plakat_info = value;
                this.OnPropertyChanged("plakat_info");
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
