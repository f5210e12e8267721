/*
 * When the dispatcher reports that its element Exists, FillData passes the string "true" to
 * SetValue with the receiver; otherwise it sets nothing.
 */
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Mse.MseClient.ListenerTree;

namespace Selroto.Mse.MseClient.XmlBindings
{

    public class BindExists : BindBase
    {
        public string SubPath {
            get { return base.SubPath;  }
            set { base.SubPath = value; }
        }

        internal override void FillData (VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            if (dispatcher.Exists) {
                SetValue ("true", dispatcher.Receiver);
            }
        }
    }
}
