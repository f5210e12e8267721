namespace Selroto.Mse.Handler
{
    #region Using Directives

    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System;
    using Selroto.Collections;
    using Selroto.Mse.Directory.Model;
    using Selroto.Mse.MseClient.Common;
    using System.Threading.Tasks;
    using System.Linq;
    using Selroto.Utilities;

    #endregion // Using Directives



    /// <summary>
    /// This class monitors the VDCP-related properties of a <see cref="Handlers"/> object and reacts
    /// to changes of those properties to provide a live collection of the target paths of the
    /// indexing information for all the VDCP handlers. This is useful for situations in which a framework
    /// needs to update a collection of indexing information, but doesn't want to have to own all the loading
    /// logic that handles different VDCP setups. Without a specialized helper class these VDCP decisions would
    /// have to be made manually at points in the chain when the VDCP-related properties of the <see cref="Handlers"/>
    /// class are loaded/changed. This class simplifies that for consumers by providing all the updated path information
    /// in one collection.
    /// </summary>
    public sealed class VdcpTargetMonitor : ICompletable
    {
        #region Fields

        private readonly Handlers handlers;

        private readonly ObservableCollection<string> targetedCollectionStoragePaths;
        private readonly ReadOnlyObservableCollection<string> readOnlyTargetedCollectionStoragePaths;
        private readonly ObservableCollectionItemTracker<VdcpHandler> handlerCollectionTracker;

        private readonly Dictionary<VdcpHandler, Tuple<NestedPropertyMonitor<string>, NestedPropertyMonitor<string>>> monitors;

        private bool isDisposeCalled;

        /// <summary>
        /// Paths are yielded in this order, primary first and then fallback.
        /// </summary>
        static readonly Selroto.Mse.Directory.ElementCollectionTargetKind[] AllElementCollectionTargetKinds = new Selroto.Mse.Directory.ElementCollectionTargetKind[] 
        { 
            Directory.ElementCollectionTargetKind.Primary, 
            Directory.ElementCollectionTargetKind.Fallback
        };
        #endregion // Fields



        #region Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="handlers">The <see cref="Handlers"/> object for which to monitor the VDCP-related path properties
        /// of its <see cref="VdcpHandler"/> objects.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="handlers"/> is null.</exception>
        public VdcpTargetMonitor(Handlers handlers)
        {
            if (handlers == null)
            {
                throw new System.ArgumentNullException("handlers");
            }

            this.handlers = handlers;

            targetedCollectionStoragePaths = new ObservableCollection<string>();
            readOnlyTargetedCollectionStoragePaths = new ReadOnlyObservableCollection<string>(targetedCollectionStoragePaths);
            monitors = new Dictionary<VdcpHandler, Tuple<NestedPropertyMonitor<string>, NestedPropertyMonitor<string>>>();

            // The tracker is created last, because its start and stop callbacks use the monitors
            // dictionary and the path collection.
            handlerCollectionTracker = new ObservableCollectionItemTracker<VdcpHandler>(
                new ObservableCollectionItemTrackerActionPlan<VdcpHandler>
                {
                    OnTrackingStarted = StartMonitoringVdcpHandler,
                    OnTrackingStopped = StopMonitoringVdcpHandler
                },
                this.handlers.VdcpHandlers);

            // ExecuteSynchronously runs the continuation on the thread that completes the task, so
            // PropertyChanged is raised on that thread.
            CompletionTrigger.CreateFor(this.handlers).CompletionTask.ContinueWith(
                _ =>
                {
                    OnHandlersCompleted();
                },
                TaskContinuationOptions.ExecuteSynchronously);
        }
        #endregion // Constructors



        #region Events

        /// <summary>
        /// Raised when the value of the <see cref="IsComplete"/> property changes. Because this
        /// object cannot be non-complete, this is only raised once and never again.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events



        #region Public methods

        /// <summary>
        /// Releases any resources used by an instance of this class.
        /// </summary>
        public void Dispose()
        {
            // This is set before Stop so that stop callbacks raised during disposal return early
            // and leave the list as it is.
            isDisposeCalled = true;

            handlerCollectionTracker.Stop();
        }

        /// <summary>
        /// Determines which <see cref="VdcpHandler"/> instances' targets under a given storage path
        /// are configured with its VDCP primary or fallback paths.
        /// </summary>
        /// <param name="storagePath">The full storage path to compare against the VDCP paths of the tracked
        /// <see cref="VdcpHandler"/> objects.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="storagePath"/> is null.</exception>
        public Collection<VdcpHandler> GetTargetingHandlers(string storagePath)
        {
            if (storagePath == null)
            {
                throw new System.ArgumentNullException("storagePath");
            }

            var collection = new Collection<VdcpHandler>();

            foreach (var handler in handlers.VdcpHandlers)
            {
                // A handler yields at most two paths and is added at most once, even if both its
                // primary and its fallback match. Paths are compared with ordinal, case-sensitive
                // string equality.
                if (GetTargetPaths(handler).Contains(storagePath))
                {
                    collection.Add(handler);
                }
            }

            return collection;
        }
        #endregion // Public methods



        #region Public properties

        /// <summary>
        /// Gets a read-only live collection of storage paths that are members of the tracked loaded <see cref="VdcpHandler"/> instances'
        /// targets' VDCP primary or fallback paths.
        /// </summary>
        public ReadOnlyObservableCollection<string> TargetedCollectionStoragePaths
        {
            get { return readOnlyTargetedCollectionStoragePaths; }
        }

        /// <summary>
        /// Gets a value indicating whether this object has completed loading all of its required behaviors
        /// and is therefore in a state that is considered complete. Getting the value of this property
        /// simply gets the value of the <seealso cref="Handlers.IsComplete"/> property of the <see cref="Handlers"/> this
        /// object is monitoring.
        /// </summary>
        public bool IsComplete
        {
            get { return handlers.IsComplete; }
            set
            {
                // The setter always throws; completion state comes only from the monitored
                // handlers.
                throw new System.NotSupportedException("Changing of the value of the IsComplete property is not allowed externally, as this object manages its own state.");
            }
        }
        #endregion // Public properties



        #region Private methods


        private static IEnumerable<string> GetTargetPaths(VdcpHandler handler)
        {
            foreach (var kind in AllElementCollectionTargetKinds)
            {
                var resolvedCompositeEntity = handler.Target.GetCollectionTarget(kind);

                // Missing targets, missing directory items and null or empty paths are skipped, so
                // such values never enter the list.
                if (resolvedCompositeEntity != null && 
                    resolvedCompositeEntity.DirectoryItem != null &&
                    !String.IsNullOrEmpty(resolvedCompositeEntity.DirectoryItem.RefPath))
                {
                    yield return resolvedCompositeEntity.DirectoryItem.RefPath;
                }
            }
        }

        void StartMonitoringVdcpHandler(VdcpHandler handler)
        {
            var primaryPathMonitor =
                NestedPropertyMonitor
                    .StartingAt(handler.Target)
                    .Via(x => x.PrimaryCollection, "PrimaryCollection")
                    .Via(x => x.DirectoryItem, "DirectoryItem")
                    .Monitor(x => x.RefPath, "RefPath");

            primaryPathMonitor.MonitoredPropertyChanged += OnVdcpHandlerMonitoredPropertyChanged;

            var fallbackPathMonitor =
                NestedPropertyMonitor
                    .StartingAt(handler.Target)
                    .Via(x => x.FallbackCollection, "FallbackCollection")
                    .Via(x => x.DirectoryItem, "DirectoryItem")
                    .Monitor(x => x.RefPath, "RefPath");

            fallbackPathMonitor.MonitoredPropertyChanged += OnVdcpHandlerMonitoredPropertyChanged;

            // Dictionary.Add throws if the same handler instance is started twice without a stop
            // in between.
            monitors.Add(handler, Tuple.Create(primaryPathMonitor, fallbackPathMonitor));

            // A newly tracked handler's paths are added at once, before any of its properties
            // change.
            UpdateTargetedCollections();
        }

        void OnVdcpHandlerMonitoredPropertyChanged(object sender, MonitoredNestedPropertyChangedEventArgs<string> e)
        {
            UpdateTargetedCollections();
        }

        void StopMonitoringVdcpHandler(VdcpHandler handler)
        {
            // The indexer throws KeyNotFoundException if the handler was never started. Start and
            // stop calls must therefore come in pairs.
            var monitorPair = monitors[handler];

            monitors.Remove(handler);

            // Disposing both monitors ends their change events for this handler before the list is
            // rebuilt without it.
            monitorPair.Item1.Dispose();
            monitorPair.Item2.Dispose();

            if (isDisposeCalled)
            {
                // If the whole object is being disposed, there is no need to
                // update the tartgeted collections list.
                return;
            }

            UpdateTargetedCollections();
        }

        void UpdateTargetedCollections()
        {
            // The list is always rebuilt from every handler, not only the one that changed, so a
            // path stays listed while any handler still targets it.
            var allPathsSnapshot =
                handlers.VdcpHandlers.SelectMany((handler) => GetTargetPaths(handler)).ToArray();

            // Except is set-based, so a path that several handlers share, or that is both a
            // primary and a fallback, is added only once. The new paths are taken before anything
            // is removed. Example: the list holds A and B and the handlers now yield B, C, C; A is
            // removed and one C is added, giving B and C.
            var newTargetsSnapshot = allPathsSnapshot.Except(this.targetedCollectionStoragePaths).ToArray();

            // ToArray takes a snapshot before removing items, because Except is lazy and would
            // otherwise read the collection while it is being changed.
            foreach (var path in targetedCollectionStoragePaths.Except(allPathsSnapshot).ToArray())
            {
                targetedCollectionStoragePaths.Remove(path);
            }

            foreach (var path in newTargetsSnapshot)
            {
                targetedCollectionStoragePaths.Add(path);
            }
        }

        void OnHandlersCompleted()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("IsComplete"));
            }
        }
        #endregion // Private methods
    }
}
