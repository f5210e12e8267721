namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table search_providers, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class SearchProviders
    {
        public int id { get; set; }
        public string name { get; set; }
        public string uri { get; set; }
        public string source { get; set; }
        public string active { get; set; }
    }
}
