namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table plakat_data_struct, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class PlakatDataStruct
    {
        public int dnr { get; set; }
        public string data { get; set; }
    }
}
