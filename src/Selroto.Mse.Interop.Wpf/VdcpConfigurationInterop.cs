/*
 * Exposes VDCP handler configuration over COM, with no view. SetMseHost builds a VDCP handler with
 * playlist and show resolution rules, plus a completion trigger for that handler. SetPrimaryTarget
 * and SetFallbackTarget don't change the handler at once. They queue the change until the
 * trigger's task completes, and then they switch an enabled handler off and on again. HandlerPath
 * always reports the default scheduler path.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Selroto.Interop.Wpf;
using Selroto.Mse.Directory;
using Selroto.Mse.Handler;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("EC92FEBB-0986-4416-BE9C-A8A336F89891")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public sealed class VdcpConfigurationInterop : MseGuestModuleBase, IVdcpConfiguration
    {
        #region IVdcpConfiguration Members

        public String HandlerPath
        {
            get
            {
                return DefaultHandlerPath;
            }
            set
            {
                throw new NotImplementedException("This is just a placeholder for possible future functionality.");
            }
        }

        #endregion

        #region Public overrides

        /// <summary>
        /// Tells this object which MSE it should bind to.
        /// </summary>
        /// <param name="host">The host name, could be empty, but not null.</param>
        public override void SetMseHost(String host)
        {
            base.SetMseHost(host);
            var rules = new CompositeEntityResolutionRule[] { new PlaylistResolutionRule(), new ShowResolutionRule() };
            var compositeEntityResolver = new CompositeEntityResolver(this.Mse, rules);
            var handler = new VdcpHandler(this.Mse, compositeEntityResolver);
            // Each call replaces the handler and its trigger. Updates queued on an older trigger
            // still act on the newest handler, because the lambdas read this.handler only when
            // they run.
            this.handler = handler;
            handlerCompletionTrigger = CompletionTrigger.CreateFor(handler);
        }

        #endregion

        #region Private fields and construction

        /// <summary>
        /// This static value is built once from the scheduler folder followed by
        /// VdcpHandler.DefaultHandlerName.
        /// </summary>
        private static readonly String DefaultHandlerPath = "/scheduler/" + VdcpHandler.DefaultHandlerName;
        private VdcpHandler handler;
        private CompletionTrigger handlerCompletionTrigger;

        #endregion

        #region IVdcpConfiguration Members

        public void SetPrimaryTarget(String collectionStoragePath)
        {
            ExecuteUpdate(() => handler.Target.SetPrimaryCollection(collectionStoragePath));
        }

        public void SetFallbackTarget(String collectionStoragePath)
        {
            ExecuteUpdate(() => handler.Target.SetFallbackCollection(collectionStoragePath));
        }

        #endregion IVdcpConfiguration Members

        #region MseGuestModuleBase overrides

        protected override Visual CreateVisual()
        {
            throw new NotSupportedException("This class does not have a view.");
        }

        #endregion MseGuestModuleBase overrides

        #region private methods

        /// <summary>Executes an action that updates the handler.</summary>
        /// <param name="updateAction">The action to perform once the object has completed.</param>
        private void ExecuteUpdate(Action updateAction)
        {
            // Before SetMseHost, handler and the trigger are both null, so this guard throws
            // before the null trigger would be touched.
            if (handler == null)
            {
                throw new InvalidOperationException("Set the MSE connection before using this object.");
            }

            Action completeUpdateAction = () =>
            {
                updateAction();

                // Disable and re-enable the handler to process any changes made in update action
                if (handler.Enabled)
                {
                    // Setting false first and then true is the order that makes the handler take
                    // up the update; a disabled handler is left as it is.
                    handler.Enabled = false;
                    handler.Enabled = true;
                }
            };
            // ExecuteUpdate returns without waiting for the update. An exception thrown by the
            // update is captured in the discarded continuation task, not thrown to the caller.
            handlerCompletionTrigger.CompletionTask.ContinueWith(_ => completeUpdateAction(), TaskContinuationOptions.ExecuteSynchronously);
        }

        #endregion private methods
    }
}
