namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View Changelog of the service: one row per join of changelog.
    /// </summary>
    [EntitySetAttribute("Changelog")]
    [DataServiceKeyAttribute("row_id")]
    public class Changelog : View
    {
        private ODataServerLib.Tables.Changelog _changelog;

        public ODataServerLib.Tables.Changelog changelog
        {
            get { return this._changelog ?? (this._changelog = new ODataServerLib.Tables.Changelog()); }
            set
            {
                this._changelog = value;
                this.OnPropertyChanged("changelog");
            }
        }
    }
}
