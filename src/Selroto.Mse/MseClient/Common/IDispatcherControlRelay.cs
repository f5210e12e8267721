/*
 * Lets an object pass element dispatcher controllers along, with one method to register a
 * controller and one to remove it.
 */
using Selroto.Collections;
using Selroto.Mse.MseClient.ListenerTree;

namespace Selroto.Mse.MseClient.Common
{
    public interface IDispatcherControlRelay
    {
        void RegisterDispatcherController(ElementDispatcherController controller);
        void RemoveRegisteredDispatcherController(ElementDispatcherController controller);
	}
}
