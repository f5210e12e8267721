namespace Selroto.Mse.Playlist
{
    /// <summary>
    /// Names of the playlist entry properties that the view shows, sorts and filters by. Each value is
    /// the name of the PlaylistEntry property, as raised in its PropertyChanged events.
    /// </summary>
    public static class VisualConsts
    {
        public const string BeginDate = "BeginDate";
        public const string BeginTime = "BeginTime";
        public const string Description = "Description";
        public const string Duration = "Duration";
        public const string Effect = "Effect";
        public const string EndTime = "EndTime";
        public const string Errors = "Errors";
        public const string EventId = "EventId";
        public const string FixedDuration = "FixedDuration";
        public const string HasTransitionLogic = "HasTransitionLogic";
        public const string Instance = "Instance";
        public const string Layer = "Layer";
        public const string Layers = "Layers";
        public const string Loop = "Loop";
        public const string MediaId = "MediaId";
        public const string Modified = "Modified";
        public const string Name = "Name";
        public const string ObjAir = "ObjAir";
        public const string Page = "Page";
        public const string PageStatus = "PageStatus";
        public const string Path = "Path";
        public const string ShowAutoDescription = "ShowAutoDescription";
        public const string Status = "Status";
        public const string TemplateDescription = "TemplateDescription";
        public const string TemplateName = "TemplateName";
        public const string Timecode = "Timecode";
    }
}
