namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table tag, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class Tag
    {
        public int id { get; set; }
        public string name { get; set; }
        public DateTime? updated_date { get; set; }
    }
}
