/*
 * Adds nothing to VizAndVideoHandlerBase beyond a constructor that takes a VizHandlerModel.
 */
using Selroto.Mse.Handler.Model;

namespace Selroto.Mse.Handler
{
    public class VizHandler : VizAndVideoHandlerBase
    {
        public VizHandler(VizHandlerModel model)
            : base(model) { }
    }
}
