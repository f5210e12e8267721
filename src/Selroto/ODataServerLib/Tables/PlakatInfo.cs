namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table plakat_info, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class PlakatInfo
    {
        public int pid { get; set; }
        public string navn { get; set; }
        public string info { get; set; }
        public short? icon_no { get; set; }
        public short? used { get; set; }
        public short? has_template { get; set; }
    }
}
