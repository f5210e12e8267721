namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View SeqVariant of the service: one row per join of seq_variant.
    /// </summary>
    [EntitySetAttribute("SeqVariant")]
    [DataServiceKeyAttribute("row_id")]
    public class SeqVariant : View
    {
        private ODataServerLib.Tables.SeqVariant _seq_variant;

        public ODataServerLib.Tables.SeqVariant seq_variant
        {
            get { return this._seq_variant ?? (this._seq_variant = new ODataServerLib.Tables.SeqVariant()); }
            set
            {
                this._seq_variant = value;
                this.OnPropertyChanged("seq_variant");
            }
        }
    }
}
