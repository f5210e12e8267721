namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Describes information about an onscene settings for an element in a model.
    /// </summary>
    public interface ISceneInfoBase
    {
        /// <summary>
        /// The scene path this element's on-scene settings refer to.
        /// </summary>
        string ScenePath { get; }
    }
}
