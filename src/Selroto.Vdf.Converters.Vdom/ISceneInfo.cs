/*
 * Declares read-only scene properties on top of ISceneInfoBase: a transition-logic flag, layer
 * name, background scene path, state, location, an optional jump tag and a list of directors.
 */
using System.Collections.Generic;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Converters.Vdom
{
    public interface ISceneInfo : ISceneInfoBase
    {
        bool IsTransitionLogic { get; }
        string LayerName { get; }
        string BackgroundScenePath { get; }
        string State { get; }
        string Location { get; }
        bool HasJumpToTag { get; }
        string JumpToTag { get; }
        List<Director> Directors { get; }
    }
}
