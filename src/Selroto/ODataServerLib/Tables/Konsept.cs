namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table konsept, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class Konsept
    {
        public int kid { get; set; }
        public string navn { get; set; }
        public short? used { get; set; }
        public short? active { get; set; }
        public string default_material { get; set; }
        public string default_scene { get; set; }
        public DateTime? audit_date { get; set; }
    }
}
