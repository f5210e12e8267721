/*
 * Exposes control_scenes rows as the ControlScenes entity set keyed by the inherited row_id. The
 * getter creates an empty row object on first read, so it never returns null, and the setter
 * raises PropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View ControlScenes of the service: one row per join of control_scenes.
    /// </summary>
    [EntitySetAttribute("ControlScenes")]
    [DataServiceKeyAttribute("row_id")]
    public class ControlScenes : View
    {
        private ODataServerLib.Tables.ControlScenes _control_scenes;

        public ODataServerLib.Tables.ControlScenes control_scenes
        {
            get { return this._control_scenes ?? (this._control_scenes = new ODataServerLib.Tables.ControlScenes()); }
            set
            {
                this._control_scenes = value;
                this.OnPropertyChanged("control_scenes");
            }
        }
    }
}
