/*
 * Holds one engine instance's status as VizSharedMemory.GetInstanceStatus fills it from a
 * shared-memory record. Every property but GPUIndex has an internal setter, and GPUIndex holds the
 * record's position.
 */
namespace Selroto.FenleRio
{
    public class VizInstanceStatus
    {
        /// <summary>
        /// True only when the record's OnAir flag is exactly 1.
        /// </summary>
        public bool IsOnAir { get; internal set; }

        public ushort Genlock { get; internal set; }
        
        /// <summary>
        /// Filled from the record's ReadyForConnect field.
        /// </summary>
        public ushort Port { get; internal set; }
        
        public bool ConnectedToDb { get; internal set; }
        
        /// <summary>
        /// Filled from the record's CurrentFrameRate value.
        /// </summary>
        public float MaxFrameRate { get; internal set; }
        
        public bool IsInPostrenderMode { get; internal set; }
        
        public string SystemId { get; internal set; }
        
        public string VizVersionStr { get; internal set;}
        
        public string SceneFront { get; internal set; }
        
        public string SceneMid { get; internal set; }
        
        public string SceneBack { get; internal set; }
        
        public string EditorFront { get; internal set; }
        
        public string EditorMid { get; internal set; }
        
        public string EditorBack { get; internal set;}
        
        public string PostFront { get; internal set; }
        
        public string PostMid { get; internal set; }
        
        public string PostBack { get; internal set; }
        
        public int GPUIndex { get; set; }
    }
}
