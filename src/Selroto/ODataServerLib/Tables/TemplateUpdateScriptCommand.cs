namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table template_updatescript_command, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class TemplateUpdateScriptCommand
    {
        public int template_id { get; set; }
        public int command_id { get; set; }
        public int? timeout { get; set; }
    }
}
