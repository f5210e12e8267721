namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table changelog, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class Changelog
    {
        public long change_id { get; set; }
        public long resource_id { get; set; }
        public string resource_type { get; set; }
        public string change_type { get; set; }
        public DateTime? changed { get; set; }
        public string changed_by { get; set; }
    }
}
