namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table t_template_scripts, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class TTemplateScripts
    {
        public int template_id { get; set; }
        public string unitname { get; set; }
    }
}
