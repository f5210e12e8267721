namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table generated_templates, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class GeneratedTemplates
    {
        public int gid { get; set; }
        public string navn { get; set; }
        public string project { get; set; }
        public string scene_name { get; set; }
        public short? live_update { get; set; }
        public string guid { get; set; }
        public string thumbnail { get; set; }
        public DateTime? created { get; set; }
        public string created_by { get; set; }
        public DateTime? modified { get; set; }
        public string modified_by { get; set; }
        public string custom_logic { get; set; }
    }
}
