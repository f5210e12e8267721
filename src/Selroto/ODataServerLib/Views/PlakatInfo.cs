namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatInfo of the service: one row per join of plakat_info.
    /// </summary>
    [EntitySetAttribute("PlakatInfo")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatInfo : View
    {
        private ODataServerLib.Tables.PlakatInfo _plakat_info;

        public ODataServerLib.Tables.PlakatInfo plakat_info
        {
            get { return this._plakat_info ?? (this._plakat_info = new ODataServerLib.Tables.PlakatInfo()); }
            set
            {
                this._plakat_info = value;
                this.OnPropertyChanged("plakat_info");
            }
        }
    }
}
