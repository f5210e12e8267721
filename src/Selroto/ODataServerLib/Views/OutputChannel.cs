/*
 * Publishes output_channel rows as the OutputChannel entity set keyed by row_id. Until a row is
 * assigned, reading output_channel creates and keeps one with channel_id 0 and channel_name null;
 * assigning raises PropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View OutputChannel of the service: one row per join of output_channel.
    /// </summary>
    [EntitySetAttribute("OutputChannel")]
    [DataServiceKeyAttribute("row_id")]
    public class OutputChannel : View
    {
        private ODataServerLib.Tables.OutputChannel _output_channel;

        public ODataServerLib.Tables.OutputChannel output_channel
        {
            get { return this._output_channel ?? (this._output_channel = new ODataServerLib.Tables.OutputChannel()); }
            set
            {
                this._output_channel = value;
                this.OnPropertyChanged("output_channel");
            }
        }
    }
}
