/*
 * Exposes the TemplateUpdateScriptCommand entity set, keyed by row_id, around one
 * ODataServerLib.Tables.TemplateUpdateScriptCommand row. The row is created lazily on read, and
 * each assignment is reported through OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View TemplateUpdateScriptCommand of the service: one row per join of template_updatescript_command.
    /// </summary>
    [EntitySetAttribute("TemplateUpdateScriptCommand")]
    [DataServiceKeyAttribute("row_id")]
    public class TemplateUpdateScriptCommand : View
    {
        private ODataServerLib.Tables.TemplateUpdateScriptCommand _template_updatescript_command;

        public ODataServerLib.Tables.TemplateUpdateScriptCommand template_updatescript_command
        {
            // A null field becomes a new empty TemplateUpdateScriptCommand, so this getter does
            // not return null.
            get { return this._template_updatescript_command ?? (this._template_updatescript_command = new ODataServerLib.Tables.TemplateUpdateScriptCommand()); }
            set
            {
                this._template_updatescript_command = value;
                // The literal has to stay identical to the property name
                // template_updatescript_command.
                this.OnPropertyChanged("template_updatescript_command");
            }
        }
    }
}
