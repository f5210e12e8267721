namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Used to serialize scene related information.
    /// </summary>
    internal class SceneInfoModel : ISceneInfoBase
    {
        /// <summary>
        /// Settable only within the assembly, so external code can only read it.
        /// </summary>
        public string ScenePath { get; internal set; }
    }
}
