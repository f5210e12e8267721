namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table variant, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class Variant
    {
        public int pid { get; set; }
        public int kid { get; set; }
        public int vid { get; set; }
        public string everest_scene { get; set; }
        public string name { get; set; }
        public short? used { get; set; }
        public string material { get; set; }
        public int? externalid { get; set; }
        public string externalname { get; set; }
        public int? stop_points { get; set; }
        public string customcommands { get; set; }
        public int? custom_id { get; set; }
        public short? category_id { get; set; }
    }
}
