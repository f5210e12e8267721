/*
 * During FillData, passes the dispatcher's Path to SetValue with the dispatcher's receiver,
 * ignoring the parser's position.
 */
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Mse.MseClient.ListenerTree;

namespace Selroto.Mse.MseClient.XmlBindings
{

    public class BindPath : BindBase
    {
        internal override void FillData (VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            SetValue (dispatcher.Path, dispatcher.Receiver);
        }
    }
}
