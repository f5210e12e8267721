namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table template_control_scenes, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class TemplateControlScenes
    {
        public int gid { get; set; }
        public int cid { get; set; }
    }
}
