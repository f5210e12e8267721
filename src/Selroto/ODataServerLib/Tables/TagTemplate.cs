namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table tag_template, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class TagTemplate
    {
        public int tag_id { get; set; }
        public int template_id { get; set; }
    }
}
