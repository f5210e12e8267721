using Selroto.Mse.MseClient.ListenerTree;

namespace Selroto.Mse.MseClient.XmlBindings
{
    /// <summary>
    /// The dispatcher is settable, so it can be assigned after the object is created.
    /// </summary>
    public interface IDispatcherHolder
    {
        ElementDispatcher Dispatcher { get; set; }
    }

    /// <summary>
    /// IsReuseAllowed is the only member.
    /// </summary>
    public interface IDispatcherAware
    {
        /// <summary>
        /// If this method returns true the object will be flagged for reuse by the serializer which means that it will call help
        /// method Reset() to prepare the for reuse. <para />
        /// Warning: Only return true from this method if your object is tested and supports the Reset() lifecycle operations. <para />
        /// </summary>
        /// <returns> True if re-use is allowed</returns>
        bool IsReuseAllowed();
    }


}
