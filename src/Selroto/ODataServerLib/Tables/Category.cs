namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table category, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class Category
    {
        public short category_id { get; set; }
        public string category_name { get; set; }
        public short? channel_id { get; set; }
        public DateTime? created { get; set; }
        public string created_by { get; set; }
        public DateTime? modified { get; set; }
        public string modified_by { get; set; }
    }
}
