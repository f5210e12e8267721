/*
 * Represents the PlakatDataPlakatInfoKonseptVariant entity set, keyed by row_id, as four joined
 * rows: variant, konsept, plakat_info and plakat_data. Every property reads its backing field and
 * creates a new empty row of its table type when that field is null. Every property also stores
 * assigned values before raising OnPropertyChanged with its name.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatDataPlakatInfoKonseptVariant of the service: one row per join of variant, konsept, plakat_info, plakat_data.
    /// </summary>
    [EntitySetAttribute("PlakatDataPlakatInfoKonseptVariant")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatDataPlakatInfoKonseptVariant : View
    {
        /// <summary>
        /// These fields start null and are filled either by the lazy getters or by the setters.
        /// </summary>
        private ODataServerLib.Tables.Variant _variant;
        private ODataServerLib.Tables.Konsept _konsept;
        private ODataServerLib.Tables.PlakatInfo _plakat_info;
        private ODataServerLib.Tables.PlakatData _plakat_data;

        public ODataServerLib.Tables.Variant variant
        {
            // Creating the Variant on first read means callers can set its members without a null
            // check.
            get { return this._variant ?? (this._variant = new ODataServerLib.Tables.Variant()); }
            set
            {
                this._variant = value;
                // The property name is passed as a literal string, so it has to stay in step with
                // the property's declared name.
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
            // The first read of plakat_data on an unassigned view yields an empty PlakatData that
            // is kept for later reads.
            get { return this._plakat_data ?? (this._plakat_data = new ODataServerLib.Tables.PlakatData()); }
            set
            {
                this._plakat_data = value;
                this.OnPropertyChanged("plakat_data");
            }
        }
    }
}
