/*
 * Exposes the PlakatDataCmd entity set, keyed by row_id, as a wrapper around one
 * ODataServerLib.Tables.PlakatDataCmd row. Its single property creates that row lazily on first
 * read and passes every assignment to OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatDataCmd of the service: one row per join of plakat_data_cmd.
    /// </summary>
    [EntitySetAttribute("PlakatDataCmd")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatDataCmd : View
    {
        private ODataServerLib.Tables.PlakatDataCmd _plakat_data_cmd;

        public ODataServerLib.Tables.PlakatDataCmd plakat_data_cmd
        {
            // The getter cannot return null, because a null field is first filled with a new,
            // empty PlakatDataCmd.
            get { return this._plakat_data_cmd ?? (this._plakat_data_cmd = new ODataServerLib.Tables.PlakatDataCmd()); }
            set
            {
                this._plakat_data_cmd = value;
                this.OnPropertyChanged("plakat_data_cmd");
            }
        }
    }
}
