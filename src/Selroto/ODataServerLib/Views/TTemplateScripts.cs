/*
 * Exposes the TTemplateScripts entity set, keyed by row_id, around one
 * ODataServerLib.Tables.TTemplateScripts row. That row is created on first read if it is missing,
 * and assignments raise OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View TTemplateScripts of the service: one row per join of t_template_scripts.
    /// </summary>
    [EntitySetAttribute("TTemplateScripts")]
    [DataServiceKeyAttribute("row_id")]
    public class TTemplateScripts : View
    {
        private ODataServerLib.Tables.TTemplateScripts _t_template_scripts;

        public ODataServerLib.Tables.TTemplateScripts t_template_scripts
        {
            // Reads do not yield null: a missing row becomes a new empty TTemplateScripts that is
            // kept for later reads.
            get { return this._t_template_scripts ?? (this._t_template_scripts = new ODataServerLib.Tables.TTemplateScripts()); }
            set
            {
                this._t_template_scripts = value;
                this.OnPropertyChanged("t_template_scripts");
            }
        }
    }
}
