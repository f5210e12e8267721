/*
 * Holds one plakat_data row as plain auto-properties with no change notification. The non-nullable
 * int columns always hold a value, 0 when unset, while the int?, short? and DateTime? columns can
 * hold null.
 */
namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table plakat_data, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class PlakatData
    {
        public int dnr { get; set; }
        public int pid { get; set; }
        public int konsept { get; set; }
        public int? gruppe { get; set; }
        public string description { get; set; }
        public DateTime? saved_date { get; set; }
        public int variant { get; set; }
        public short? status { get; set; }
        public short? lib_template { get; set; }
        public int? custom_stops { get; set; }
        public string content { get; set; }
        public string thumbnail { get; set; }
        public string default_alternatives { get; set; }
        public string content_data { get; set; }
    }
}
