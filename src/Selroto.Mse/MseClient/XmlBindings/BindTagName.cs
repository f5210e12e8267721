/*
 * During FillData, passes the parser's current NodeTag to SetValue with the dispatcher's receiver;
 * SubPath only reads and writes the base class's value.
 */
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Mse.MseClient.ListenerTree;

namespace Selroto.Mse.MseClient.XmlBindings
{

    public class BindTagName : BindBase
    {
        public string SubPath {
            get { return base.SubPath;  }
            set { base.SubPath = value; }
        }

        internal override void FillData (VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            SetValue (xmlParser.NodeTag, dispatcher.Receiver);
        }
    }
}
