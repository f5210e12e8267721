namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table t_mse_playlist_xml, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class TMsePlaylistXml
    {
        public int sid { get; set; }
        public string description { get; set; }
        public string content { get; set; }
        public DateTime? saved_date { get; set; }
    }
}
