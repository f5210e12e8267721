/*
 * Exposes the SeqPlakatData entity set, keyed by row_id, as one
 * ODataServerLib.Tables.SeqPlakatData row. The row is created lazily, and assignments are reported
 * via OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View SeqPlakatData of the service: one row per join of seq_plakat_data.
    /// </summary>
    [EntitySetAttribute("SeqPlakatData")]
    [DataServiceKeyAttribute("row_id")]
    public class SeqPlakatData : View
    {
        private ODataServerLib.Tables.SeqPlakatData _seq_plakat_data;

        public ODataServerLib.Tables.SeqPlakatData seq_plakat_data
        {
            // The first read allocates an empty SeqPlakatData, and later reads return that same
            // instance.
            get { return this._seq_plakat_data ?? (this._seq_plakat_data = new ODataServerLib.Tables.SeqPlakatData()); }
            set
            {
                this._seq_plakat_data = value;
                this.OnPropertyChanged("seq_plakat_data");
            }
        }
    }
}
