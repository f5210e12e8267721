/*
 * Exposes the PlakatDataStruct entity set, keyed by row_id, around a single
 * ODataServerLib.Tables.PlakatDataStruct row. The row is created lazily on first read, and
 * assignments are reported through OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatDataStruct of the service: one row per join of plakat_data_struct.
    /// </summary>
    [EntitySetAttribute("PlakatDataStruct")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatDataStruct : View
    {
        private ODataServerLib.Tables.PlakatDataStruct _plakat_data_struct;

        public ODataServerLib.Tables.PlakatDataStruct plakat_data_struct
        {
            // If the field is null, a new empty PlakatDataStruct is created and kept, so this
            // getter does not return null.
            get { return this._plakat_data_struct ?? (this._plakat_data_struct = new ODataServerLib.Tables.PlakatDataStruct()); }
            set
            {
                this._plakat_data_struct = value;
                this.OnPropertyChanged("plakat_data_struct");
            }
        }
    }
}
