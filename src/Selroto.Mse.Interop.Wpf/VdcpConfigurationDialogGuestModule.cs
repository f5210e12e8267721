/*
 * Hosts the VDCP configuration dialog as a COM guest module. SetMseHost must run first, because it
 * builds the view model that every public member checks for, and CreateVisual binds the view to
 * whichever view model exists. GetMseConnection reuses the pooled connection only when that
 * connection already offers a VDCP handler factory. Otherwise it builds a new connection with its
 * own factory. In both cases it keeps that factory's entity resolver in the only place where
 * compositeEntityResolver is set. The candidate methods resolve a collection path through that
 * resolver and register the result with an endorsement flag, and ClearManuallyAddedCandidates
 * strips those flags again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Selroto.Interop.Wpf;
using Selroto.Mse.Controls.Wpf.Vdcp;
using Selroto.Mse.Directory;
using Selroto.Mse.Handler;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("EB0352CC-2F23-48E8-9F29-F60B99F8C7D3")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class VdcpConfigurationDialogGuestModule : MseGuestModuleBase, IVdcpConfigurationDialog
    {
        #region IVdcpConfigurationDialog Members

        public String HandlerName
        {
            get
            {
                CheckViewModelExistence();
                // An empty string, not null, stands for "no handler", which matches the setter,
                // where a null or empty value clears the handler.
                return (viewModel.Handler == null) ? String.Empty : viewModel.Handler.Name;
            }
            set
            {
                CheckViewModelExistence();
                // The change waits for the view model's completion task. With ExecuteSynchronously
                // the continuation runs on the completing thread, or at once if the task is
                // already done, so the setter can return before the handler changes.
                var trigger = CompletionTrigger.CreateFor(viewModel);
                trigger.CompletionTask.ContinueWith(_ =>
                {
                    VdcpHandler handler = null;
                    if (!String.IsNullOrEmpty(value))
                    {
                        // The name comparison is ordinal and case-sensitive: with "vdcp1" present,
                        // setting "VDCP1" finds no match and leads to CreateVdcpHandler("VDCP1").
                        handler = viewModel.AllHandlers.VdcpHandlers.FirstOrDefault(handlerCandidate => handlerCandidate.Name == value);
                        if (handler == null)
                        {
                            handler = viewModel.AllHandlers.CreateVdcpHandler(value);
                        }
                    }
                    // For a null or empty value, handler is still null here, which clears the
                    // selection.
                    viewModel.Handler = handler;
                }, TaskContinuationOptions.ExecuteSynchronously);
            }
        }

        /// <summary>
        /// Tells the dialog which Media Sequencer host it should connect to.
        /// </summary>
        /// <param name="host">The host name, could be empty, but not <code>null</code>.</param>
        public override void SetMseHost(String host)
        {
            base.SetMseHost(host);
            // Each call replaces the view model; an already built view is rebound to it here,
            // while a view built later picks it up in CreateVisual.
            viewModel = new VdcpConfigurationViewModel(Mse);
            if (view != null)
            {
                view.DataContext = viewModel;
            }
        }

        public void AddCandidateOpenedInClient(String collectionPath, Boolean isForeground)
        {
            // For example, isForeground false registers the candidate with OpenInBackground.
            var endorsement = isForeground ? VdcpTargetCandidateEndorsement.OpenInForeground : VdcpTargetCandidateEndorsement.OpenInBackground;
            ResolveAndAddAsCandidate(collectionPath, endorsement);
        }

        public void AddPrimeCandidate(String collectionPath)
        {
            ResolveAndAddAsCandidate(collectionPath, VdcpTargetCandidateEndorsement.Prime);
        }

        public void ClearManuallyAddedCandidates()
        {
            CheckViewModelExistence();
            // The loop walks a snapshot taken with ToArray rather than the live collection while
            // it rewrites endorsements.
            foreach (var targetCandidate in viewModel.TargetCandidates.Collection.ToArray())
            {
                /* Clear the flags set by the manual candidate registration methods */
                var manualEnumFlags = VdcpTargetCandidateEndorsement.OpenInBackground |
                                      VdcpTargetCandidateEndorsement.OpenInForeground |
                                      VdcpTargetCandidateEndorsement.Prime;
                // Only the three manual flags are cleared and any other bits survive, so a
                // candidate endorsed as Prime plus another flag keeps the other flag; candidates
                // stay in the collection.
                targetCandidate.Endorsement &= ~manualEnumFlags;
            }
        }

        public Boolean CanNavigateAway()
        {
            CheckViewModelExistence();
            return viewModel.CanNavigateAway();
        }

        #endregion

        #region Private fields and construction

        private VdcpConfigurationViewModel viewModel;
        private VdcpConfigurationView view;
        private CompositeEntityResolver compositeEntityResolver;

        #endregion

        #region MseGuestModuleBase overrides

        protected override MseConnection GetMseConnection(String host, MseConnectionPool connectionPool)
        {
            var connection = base.GetMseConnection(host, connectionPool);
            // The as-cast yields null when the service is missing or has another type, which
            // selects the fallback below.
            var handlerFactory = connection.ServiceLocator.GetService(typeof(VdcpHandlerFactory)) as VdcpHandlerFactory;

            // The pooled connection is dropped for a new one on the pool's dispatcher, whose
            // factory uses the default VDCP resolution rules and is registered under its runtime
            // type, VdcpHandlerFactory, so later lookups find it.
            if (handlerFactory == null)
            {
                // create new connection instead of this one
                connection = new MseConnection(connectionPool.Dispatcher);
                // This local only feeds the new factory; the field is assigned after the if-block
                // from the factory, so both branches set it.
                var compositeEntityResolver = new CompositeEntityResolver(connection, Handlers.DefaultVdcpTargetResolutionRules);
                handlerFactory = new VdcpHandlerFactory(connection, compositeEntityResolver);
                connection.ServiceLocator.AddService(handlerFactory.GetType(), handlerFactory);
            }

            // save off the resolver of the handler factory for later use
            this.compositeEntityResolver = handlerFactory.CompositeEntityResolver;

            return connection;
        }

        protected override Visual CreateVisual()
        {
            // The view is built once and reused on later calls; if SetMseHost hasn't run yet, it
            // is bound to a null view model until SetMseHost rebinds it.
            if (view == null)
            {
                view = new VdcpConfigurationView();
                view.DataContext = viewModel;
            }
            return view;
        }

        #endregion

        #region Private methods

        private void CheckViewModelExistence()
        {
            if (viewModel == null)
            {
                throw new InvalidOperationException("Set the Media Sequencer host name before doing anything else.");
            }
        }

        private void ResolveAndAddAsCandidate(string collectionPath, VdcpTargetCandidateEndorsement endorsement)
        {
            if (collectionPath == null)
            {
                // The null check comes before the view model check, so a null path reports
                // ArgumentNullException even when no host has been set.
                throw new ArgumentNullException("collectionPath");
            }

            CheckViewModelExistence();
            // Depends on compositeEntityResolver having been set by GetMseConnection; the entity
            // is resolved, monitored and then registered with the given endorsement.
            var resolvedEntity = compositeEntityResolver.ResolveAndMonitorByPath(collectionPath);
            viewModel.TargetCandidates.RegisterCandidate(resolvedEntity, endorsement);
        }

        #endregion
    }
}
