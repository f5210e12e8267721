namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table variant_control_scenes, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class VariantControlScenes
    {
        public int template_id { get; set; }
        public int concept_id { get; set; }
        public int variant_id { get; set; }
        public int cid { get; set; }
    }
}
