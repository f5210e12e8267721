/*
 * Binding that passes a node's child text, unchanged, to the inherited SetValue for the
 * dispatcher's receiver. It re-declares SubPath with a public getter and setter, both forwarding
 * to the base property.
 */
namespace Selroto.Mse.MseClient.XmlBindings
{
    using Selroto.Mse.MseClient.ListenerTree;
    using Selroto.Mse.MseClient.XmlParser;

    public class BindText : BindBase
    {
        #region properties

        /// <summary>
        /// Gets or sets SubPath.
        /// </summary>
        public new string SubPath
        {
            get
            {
                return base.SubPath;
            }

            set
            {
                base.SubPath = value;
            }
        }

        #endregion properties

        #region methods

        internal override void FillData(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            this.SetValue(xmlParser.ChildText, dispatcher.Receiver);
        }

        #endregion methods
    }
}
