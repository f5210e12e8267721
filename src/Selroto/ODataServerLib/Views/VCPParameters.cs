/*
 * Models one row of the VCPParameters view entity set, keyed by row_id, whose only member is the
 * vcp_parameters table row.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View VCPParameters of the service: one row per join of vcp_parameters.
    /// </summary>
    [EntitySetAttribute("VCPParameters")]
    [DataServiceKeyAttribute("row_id")]
    public class VCPParameters : View
    {
        private ODataServerLib.Tables.VCPParameters _vcp_parameters;

        public ODataServerLib.Tables.VCPParameters vcp_parameters
        {
            // Reading never returns null: when nothing or null was assigned, a new empty
            // Tables.VCPParameters is created and kept.
            get { return this._vcp_parameters ?? (this._vcp_parameters = new ODataServerLib.Tables.VCPParameters()); }
            set
            {
                this._vcp_parameters = value;
                this.OnPropertyChanged("vcp_parameters");
            }
        }
    }
}
