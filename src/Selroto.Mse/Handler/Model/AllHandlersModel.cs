/*
 * Root model for the "/scheduler" node. The constructor asks the connection to load data into this
 * object. BindChildren then uses HandlerModelFactory to choose, per child element, which handler
 * model class to instantiate, so HandlerCollection holds typed models. IsComplete raises a change
 * on every assignment.
 */
namespace Selroto.Mse.Handler.Model
{
    using System;
    using System.Collections.ObjectModel;

    using Selroto.Collections;
    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.Model;
    using Selroto.Mse.MseClient.XmlBindings;
    using Selroto.Mse.MseClient.XmlParser;

    public class AllHandlersModel : NotifyPropertyChangedBase, ICompletable
    {
        private readonly ObservableCollection<HandlerBaseModel> handlerCollection = 
            new ObservableCollection<HandlerBaseModel>();

        private bool isComplete;

        public AllHandlersModel(MseConnectionModel mseConnection)
        {
            // Loading starts inside the constructor, so the connection must be usable at the
            // moment of construction.
            mseConnection.LoadData(this, "/scheduler");
        }

        [BindChildren(ElementFactory = typeof(HandlerModelFactory))]
        public ObservableCollection<HandlerBaseModel> HandlerCollection
        {
            get { return this.handlerCollection; }
        }

        public bool IsComplete
        {
            get
            {
                return this.isComplete;
            }

            set
            {
                this.isComplete = value;
                this.FirePropertyChanged("IsComplete");
            }
        }

        /// <summary>
        /// Maps each child element to a handler model type from its tag and its "type" attribute,
        /// then creates the instance by reflection.
        /// </summary>
        private class HandlerModelFactory : IElementFactoryEx
        {
            public Type GetElementType(VdomParser parser)
            {
                // Only elements tagged "handler" get a type. Any other tag, handler_template
                // included, yields null.
                if (parser.NodeTag != "handler")
                {
                    return null;
                }

                var type = parser.GetAttributeValue("type");

                // Example: an element tagged handler with type="video" becomes a
                // VizVideoHandlerModel; with type="vdcp_client" it becomes a VdcpHandlerModel.
                switch (type)
                {
                    case "viz":
                        return typeof(VizHandlerModel);
                    case "video":
                        return typeof(VizVideoHandlerModel);
                    case "mvcp_server":
                        return typeof(MvcpHandlerModel);
                    case "vdcp_client":
                        return typeof(VdcpHandlerModel);
                    // These four scheduler types have no dedicated model and share the plain
                    // HandlerBaseModel.
                    case "timetrigger":
                    case "timematch":
                    case "relative":
                    case "carousel":
                        return typeof(HandlerBaseModel);
                    default:
                        // Any other type value yields null, so no model class is chosen for it.
                        return null;
                }
            }

            public object CreateElement(VdomParser parser)
            {
                var elementType = this.GetElementType(parser);
                // When a type was found, InvokeMember with CreateInstance calls its parameterless
                // constructor. A null type returns null without any reflection.
                return elementType == null ? null : 
                    elementType.InvokeMember(
                        string.Empty, System.Reflection.BindingFlags.CreateInstance, null, null, null);
            }
        }
    }
}
