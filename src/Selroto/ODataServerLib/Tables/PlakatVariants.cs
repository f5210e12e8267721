namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table plakat_variants, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class PlakatVariants
    {
        public int pid { get; set; }
        public int kid { get; set; }
        public string scene_path { get; set; }
        public string default_background { get; set; }
        public short? used { get; set; }
        public short? variant { get; set; }
        public string thumbnail { get; set; }
    }
}
