namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table template_controls, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class TemplateControls
    {
        public int gid { get; set; }
        public string controls { get; set; }
        public string template_xml { get; set; }
    }
}
