namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table seq_gen_template_id, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class SeqGenTemplateId
    {
        public int start_with { get; set; }
        public int increment_by { get; set; }
        public int min_value { get; set; }
        public int max_value { get; set; }
        public int cache { get; set; }
        public long value { get; set; }
    }
}
