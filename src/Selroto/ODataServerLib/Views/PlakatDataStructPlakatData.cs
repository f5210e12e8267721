/*
 * Pairs a plakat_data row with a plakat_data_struct row as one entity of the
 * PlakatDataStructPlakatData set, keyed by row_id. Both properties create an empty row on first
 * read and notify via OnPropertyChanged after each assignment.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatDataStructPlakatData of the service: one row per join of plakat_data, plakat_data_struct.
    /// </summary>
    [EntitySetAttribute("PlakatDataStructPlakatData")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatDataStructPlakatData : View
    {
        /// <summary>
        /// The two fields are independent, so setting one does not affect the other.
        /// </summary>
        private ODataServerLib.Tables.PlakatData _plakat_data;
        private ODataServerLib.Tables.PlakatDataStruct _plakat_data_struct;

        public ODataServerLib.Tables.PlakatData plakat_data
        {
            // Reading plakat_data before any assignment allocates an empty PlakatData and stores
            // it in the field.
            get { return this._plakat_data ?? (this._plakat_data = new ODataServerLib.Tables.PlakatData()); }
            set
            {
                this._plakat_data = value;
                this.OnPropertyChanged("plakat_data");
            }
        }

        public ODataServerLib.Tables.PlakatDataStruct plakat_data_struct
        {
            get { return this._plakat_data_struct ?? (this._plakat_data_struct = new ODataServerLib.Tables.PlakatDataStruct()); }
            set
            {
                // Store first and notify second, so a listener that reads plakat_data_struct gets
                // the new object.
                this._plakat_data_struct = value;
                this.OnPropertyChanged("plakat_data_struct");
            }
        }
    }
}
