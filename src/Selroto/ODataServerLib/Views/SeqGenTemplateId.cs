/*
 * Exposes the SeqGenTemplateId entity set, keyed by row_id, around one
 * ODataServerLib.Tables.SeqGenTemplateId row. The row is created empty on first read, and each
 * assignment is reported through OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View SeqGenTemplateId of the service: one row per join of seq_gen_template_id.
    /// </summary>
    [EntitySetAttribute("SeqGenTemplateId")]
    [DataServiceKeyAttribute("row_id")]
    public class SeqGenTemplateId : View
    {
        private ODataServerLib.Tables.SeqGenTemplateId _seq_gen_template_id;

        public ODataServerLib.Tables.SeqGenTemplateId seq_gen_template_id
        {
            // A null field is replaced by a new SeqGenTemplateId, so callers can use the result
            // without checking for null.
            get { return this._seq_gen_template_id ?? (this._seq_gen_template_id = new ODataServerLib.Tables.SeqGenTemplateId()); }
            set
            {
                this._seq_gen_template_id = value;
                this.OnPropertyChanged("seq_gen_template_id");
            }
        }
    }
}
