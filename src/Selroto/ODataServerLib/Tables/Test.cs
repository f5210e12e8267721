namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table sys_current_timestamp, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class Test
    {
        public DateTime current_timestamp { get; set; }
    }
}
