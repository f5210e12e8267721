namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table output_channel, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class OutputChannel
    {
        public short channel_id { get; set; }
        public string channel_name { get; set; }
    }
}
