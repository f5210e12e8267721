namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatData of the service: one row per join of plakat_data.
    /// </summary>
    [EntitySetAttribute("PlakatData")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatData : View
    {
        private ODataServerLib.Tables.PlakatData _plakat_data;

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
