/*
 * During FillData, passes the parser's current node name to SetValue with the dispatcher's
 * receiver.
 */
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Mse.MseClient.ListenerTree;

namespace Selroto.Mse.MseClient.XmlBindings
{

    public class BindName : BindBase
    {
        internal override void FillData (VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            SetValue (xmlParser.NodeName, dispatcher.Receiver);
        }
    }
}
