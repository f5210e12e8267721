namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatStops of the service: one row per join of plakat_stops.
    /// </summary>
    [EntitySetAttribute("PlakatStops")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatStops : View
    {
        private ODataServerLib.Tables.PlakatStops _plakat_stops;

        public ODataServerLib.Tables.PlakatStops plakat_stops
        {
            get { return this._plakat_stops ?? (this._plakat_stops = new ODataServerLib.Tables.PlakatStops()); }
            set
            {
                this._plakat_stops = value;
                this.OnPropertyChanged("plakat_stops");
            }
        }
    }
}
