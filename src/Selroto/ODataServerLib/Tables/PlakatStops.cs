namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table plakat_stops, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class PlakatStops
    {
        public int dnr { get; set; }
        public string data { get; set; }
    }
}
