namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table PlakatDataThumbnailVariants, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class PlakatDataThumbnailVariants
    {
        public int dnr { get; set; }
        public int? pid { get; set; }
        public int? kid { get; set; }
        public int? vid { get; set; }
        public string thumbnail { get; set; }
    }
}
