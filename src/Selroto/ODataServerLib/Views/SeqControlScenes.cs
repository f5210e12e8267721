/*
 * Exposes the SeqControlScenes entity set, keyed by row_id, around one
 * ODataServerLib.Tables.SeqControlScenes row held under the name seq_control_scene_id. The row is
 * created lazily on read, and writes are reported via OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View SeqControlScenes of the service: one row per join of seq_control_scene_id.
    /// </summary>
    [EntitySetAttribute("SeqControlScenes")]
    [DataServiceKeyAttribute("row_id")]
    public class SeqControlScenes : View
    {
        private ODataServerLib.Tables.SeqControlScenes _seq_control_scene_id;

        /// <summary>
        /// The getter returns the stored row, or a new empty SeqControlScenes when none has been
        /// set.
        /// </summary>
        public ODataServerLib.Tables.SeqControlScenes seq_control_scene_id
        {
            get { return this._seq_control_scene_id ?? (this._seq_control_scene_id = new ODataServerLib.Tables.SeqControlScenes()); }
            set
            {
                this._seq_control_scene_id = value;
                this.OnPropertyChanged("seq_control_scene_id");
            }
        }
    }
}
