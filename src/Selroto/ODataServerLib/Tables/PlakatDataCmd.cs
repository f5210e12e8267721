namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table plakat_data_cmd, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class PlakatDataCmd
    {
        public int dnr { get; set; }
        public string strdata { get; set; }
    }
}
