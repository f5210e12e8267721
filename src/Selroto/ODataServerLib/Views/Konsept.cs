namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View Konsept of the service: one row per join of konsept.
    /// </summary>
    [EntitySetAttribute("Konsept")]
    [DataServiceKeyAttribute("row_id")]
    public class Konsept : View
    {
        private ODataServerLib.Tables.Konsept _konsept;

        public ODataServerLib.Tables.Konsept konsept
        {
            get { return this._konsept ?? (this._konsept = new ODataServerLib.Tables.Konsept()); }
            set
            {
                this._konsept = value;
                this.OnPropertyChanged("konsept");
            }
        }
    }
}
