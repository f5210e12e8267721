/*
 * Combines a plakat_data row and a plakat_info row into one entity of the PlakatInfoPlakatData
 * set, keyed by row_id. Reads fill a null row with a new empty object, and writes store the object
 * before calling OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatInfoPlakatData of the service: one row per join of plakat_data, plakat_info.
    /// </summary>
    [EntitySetAttribute("PlakatInfoPlakatData")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatInfoPlakatData : View
    {
        /// <summary>
        /// Each field starts null and is managed only through its property.
        /// </summary>
        private ODataServerLib.Tables.PlakatData _plakat_data;
        private ODataServerLib.Tables.PlakatInfo _plakat_info;

        public ODataServerLib.Tables.PlakatData plakat_data
        {
            // The first read creates an empty PlakatData, and later reads return that same object.
            get { return this._plakat_data ?? (this._plakat_data = new ODataServerLib.Tables.PlakatData()); }
            set
            {
                this._plakat_data = value;
                this.OnPropertyChanged("plakat_data");
            }
        }

        public ODataServerLib.Tables.PlakatInfo plakat_info
        {
            get { return this._plakat_info ?? (this._plakat_info = new ODataServerLib.Tables.PlakatInfo()); }
            set
            {
                // The change is reported after the new plakat_info is in place, so a listener
                // reading it sees the assigned row.
                this._plakat_info = value;
                this.OnPropertyChanged("plakat_info");
            }
        }
    }
}
