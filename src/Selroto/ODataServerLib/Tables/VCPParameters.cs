namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table vcp_parameters, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class VCPParameters
    {
        public string name { get; set; }
        public string value { get; set; }
        public string description { get; set; }
        public string xsdtype { get; set; }
    }
}
