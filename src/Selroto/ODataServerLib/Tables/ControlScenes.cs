namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table control_scenes, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class ControlScenes
    {
        public int cid { get; set; }
        public string scene_name { get; set; }
        public string description { get; set; }
        public string background_scene { get; set; }
        public string template_xml { get; set; }
        public string layer_name { get; set; }
        public string layer_value { get; set; }
        public string load_method { get; set; }
    }
}
