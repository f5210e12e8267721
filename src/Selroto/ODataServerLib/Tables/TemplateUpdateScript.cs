namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table template_updatescript, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class TemplateUpdateScript
    {
        public string update_script { get; set; }
        public int template_id { get; set; }
        public DateTime? modified_date { get; set; }
        public string update_uri { get; set; }
        public short? runmode { get; set; }
    }
}
