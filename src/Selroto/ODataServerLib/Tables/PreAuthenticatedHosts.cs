namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table pre_authenticated_hosts, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class PreAuthenticatedHosts
    {
        public int id { get; set; }
        public string uri { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }
}
