/*
 * Base for controllers that can veto reuse of a node; by default every node may be reused.
 */
namespace Selroto.Mse.MseClient.Common
{
    public abstract class ElementDispatcherController
    {
        #region methods

        public virtual bool IsReuseAllowed(object node)
        {
            return true;
        }

        #endregion methods
    }
}
