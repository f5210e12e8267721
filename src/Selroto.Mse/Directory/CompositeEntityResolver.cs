/*
 * Resolves composite entities, either by collection path or by collection type and name, against
 * flattened views of directories loaded by resolution rules, one rule per type. Resolutions stay
 * current as those views change. The constructor loads each rule's directory. Once all have
 * completed, it subscribes to their flattened views and sets IsComplete. Requests for equal pivots
 * share one ResolutionJob, whose representative entity is resolved after loading. The job copies
 * the representative's DirectoryItem and IsComplete to every caller's entity, which it holds only
 * weakly. Jobs whose caller entities were all collected are dropped when the next request arrives.
 */
using Selroto.Mse.Directory.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Selroto.Mse.MseClient;
using System.Collections.Specialized;
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Directory
{
    public class CompositeEntityResolver : ICompletable, INotifyPropertyChanged
    {

        private readonly MseConnection mseConnection;

        /// <summary>
        /// Keyed by each rule's ResolvedCollectionType; the constructor rejects a second rule for
        /// the same type, so a type maps to exactly one rule.
        /// </summary>
        private readonly Dictionary<string, ResolutionRuleData> resolutionRules;

        /// <summary>
        /// Snapshot of the rule keys taken in the constructor; no rule is added later, so it stays
        /// in step with resolutionRules.
        /// </summary>
        private readonly ReadOnlyCollection<string> resolvedCollectionTypes;

        /// <summary>
        /// Lookups use the pivot type's own equality, so path requests that compare equal share one
        /// job.
        /// </summary>
        private readonly Dictionary<CompositeEntityPivotInformation, ResolutionJob> pathResolutionJobs;

        /// <summary>
        /// Same sharing as the path table, but for type-and-name pivots whose type has a rule.
        /// </summary>
        private readonly Dictionary<CompositeEntityPivotInformation, ResolutionJob> nameResolutionJobs;

        /// <summary>
        /// Finishes only after OnDirectoriesLoaded has run; each new job's resolution is chained
        /// onto it, so no job is searched against a directory still loading.
        /// </summary>
        private readonly Task directoryLoadingTask;

        /// <summary>
        /// Set only by OnDirectoriesLoaded.
        /// </summary>
        private bool isComplete;


        public CompositeEntityResolver(MseConnection mseConnection,
            IEnumerable<CompositeEntityResolutionRule> resolutionRules)
        {
            if (mseConnection == null) throw new ArgumentNullException("mseConnection");
            if (resolutionRules == null) throw new ArgumentNullException("resolutionRules");

            this.mseConnection = mseConnection;

            this.pathResolutionJobs = new Dictionary<CompositeEntityPivotInformation, ResolutionJob>();
            this.nameResolutionJobs = new Dictionary<CompositeEntityPivotInformation, ResolutionJob>();

            this.resolutionRules = new Dictionary<string, ResolutionRuleData>();
            foreach (var resolutionRule in resolutionRules)
            {
                if (resolutionRule == null)
                {
                    throw new ArgumentException("The specified collection of resolution rules contains a null element.",
                        "resolutionRules");
                }
                // A duplicate type throws before its directory is loaded, so the rejected rule
                // never touches the connection.
                if (this.resolutionRules.ContainsKey(resolutionRule.ResolvedCollectionType))
                {
                    throw new ArgumentException(
                        "The specified collection of resolution rules contains more than one rule for the same collection type. There should be at most on rule for each type.",
                        "resolutionRules");
                }

                // The directory is obtained now, but its items may still be arriving; its
                // completion is awaited below through CompletionTrigger.
                IDirectoryModel directory = resolutionRule.LoadDirectory(this.mseConnection);
                ResolutionRuleData ruleData = new ResolutionRuleData(resolutionRule, directory);
                this.resolutionRules.Add(resolutionRule.ResolvedCollectionType, ruleData);
            }

            this.resolvedCollectionTypes =
                new ReadOnlyCollection<string>(this.resolutionRules.Keys.ToList());

            this.isComplete = false;
            // With rules, completion waits for every directory's completion task, and
            // OnDirectoriesLoaded is asked to run on the thread that finishes the last one.
            if (this.resolutionRules.Count > 0)
            {
                Task[] directoryLoadingTasks =
                    this.resolutionRules.Values.Select(ruleData => CompletionTrigger.CreateFor(ruleData.Directory).CompletionTask)
                        .ToArray();
                this.directoryLoadingTask = Task.Factory.ContinueWhenAll(directoryLoadingTasks, 
                    _ => this.OnDirectoriesLoaded(), TaskContinuationOptions.ExecuteSynchronously);
            }
            else
            {
                // With no rules there is nothing to load, so completion happens inside the
                // constructor, before any PropertyChanged handler can be attached; the
                // already-finished task lets later jobs resolve immediately.
                this.OnDirectoriesLoaded();
                this.directoryLoadingTask = Task.FromResult(0);
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;


        public bool IsComplete
        {
            get { return this.isComplete; }
            // Every call throws; the value only changes through OnDirectoriesLoaded.
            set { throw new NotSupportedException("Changing of the value of the IsComplete property is not allowed externally, as this object manages its own state."); }
        }

        public ReadOnlyCollection<string> ResolvedCollectionTypes
        {
            get { return this.resolvedCollectionTypes; }
        }

        /// <summary>
        /// Enumerated lazily, so callers see the dictionaries as they are at enumeration time;
        /// Union compares jobs by reference, as ResolutionJob has no equality override.
        /// </summary>
        private IEnumerable<ResolutionJob> AllJobs
        {
            get
            {
                return Enumerable.Empty<ResolutionJob>()
                    .Union(this.pathResolutionJobs.Values)
                    .Union(this.nameResolutionJobs.Values);
            }
        }


        /// <summary>
        /// Path requests need no matching rule: DoResolve searches every rule's view, and a path
        /// found nowhere ends complete with no DirectoryItem.
        /// </summary>
        public ResolvedCompositeEntity ResolveAndMonitorByPath(string collectionPath)
        {
            if (collectionPath == null) throw new ArgumentNullException("collectionPath");

            var pivotInformation = CompositeEntityPivotInformation.CreateWithPath(collectionPath);
            return ResolveAndMonitor(this.pathResolutionJobs, pivotInformation);
        }

        public ResolvedCompositeEntity ResolveAndMonitorByName(string collectionType, string collectionName)
        {
            if (collectionType == null) throw new ArgumentNullException("collectionType");
            if (collectionName == null) throw new ArgumentNullException("collectionName");

            CompositeEntityPivotInformation pivotInformation = 
                CompositeEntityPivotInformation.CreateWithTypeAndName(collectionType, collectionName);
            if (!this.resolutionRules.ContainsKey(collectionType))
            {
                // If we do not have a rule for it, it means it cannot possibly refer to one of the directories that
                // we have loaded and is thus considered already resolved (but unresolved).
                return new ResolvedCompositeEntity(pivotInformation) { IsComplete = true };
            }

            return ResolveAndMonitor(this.nameResolutionJobs, pivotInformation);
        }

        /// <summary>
        /// Returns a new entity on every call, never the representative; the caller must keep a
        /// reference, because the job holds it weakly and stops updating it once it is collected.
        /// </summary>
        private ResolvedCompositeEntity ResolveAndMonitor(
            Dictionary<CompositeEntityPivotInformation, ResolutionJob> jobDictionary, 
            CompositeEntityPivotInformation pivotInformation)
        {
            // Purging first means a pivot whose earlier entities were all collected gets a fresh
            // job and a fresh search.
            Purge();

            ResolutionJob job;
            if (!jobDictionary.TryGetValue(pivotInformation, out job))
            {
                job = new ResolutionJob(new ResolvedCompositeEntity(pivotInformation));
                jobDictionary.Add(pivotInformation, job);

                // Only a newly created job schedules a search; if loading is already done, the
                // continuation can run inline here, before AddResolution below.
                directoryLoadingTask.ContinueWith(_ => DoResolve(job), TaskContinuationOptions.ExecuteSynchronously);
            }

            ResolvedCompositeEntity entity = new ResolvedCompositeEntity(pivotInformation);
            // AddResolution copies the representative's current item and completion, so a caller
            // joining an already resolved job sees the result at once.
            job.AddResolution(entity);
            return entity;
        }

        private void Purge()
        {
            PurgeJobDictionary(this.pathResolutionJobs);
            PurgeJobDictionary(this.nameResolutionJobs);
        }

        /// <summary>
        /// Keys are copied to an array first because removing from a Dictionary while enumerating
        /// it throws; PurgeAndCheckIfEmpty also prunes each job as a side effect.
        /// </summary>
        private void PurgeJobDictionary(Dictionary<CompositeEntityPivotInformation, ResolutionJob> jobDictionary)
        {
            foreach (var key in jobDictionary.Where(pair => pair.Value.PurgeAndCheckIfEmpty())
                .Select(pair => pair.Key).ToArray())
            {
                jobDictionary.Remove(key);
            }
        }

        /// <summary>
        /// Tries rules in the dictionary's enumeration order and stops at the first match;
        /// IsComplete is set even when nothing matched, marking the search finished but unresolved.
        /// </summary>
        private void DoResolve(ResolutionJob job)
        {
            foreach (ResolutionRuleData ruleData in this.resolutionRules.Values)
            {
                CompositeEntityResolutionRule rule = ruleData.Rule;
                if (DoResolve(job, rule, ruleData.FlatDirectory))
                    break;
            }

            job.Representative.IsComplete = true;
        }

        /// <summary>
        /// On a match the item is stored on the representative, whose PropertyChanged copies it to
        /// every live caller entity, and true is returned.
        /// </summary>
        private bool DoResolve(ResolutionJob job, CompositeEntityResolutionRule rule, 
            IEnumerable<IDirectoryItemModel> directoryItemsToCheck)
        {
            CompositeEntityPivotInformationKind pivotKind = job.Representative.PivotInformation.PivotKind;

            // A type-and-name pivot is checked only against its own type's rule; for example,
            // pivot type "X" returns false at once for every rule whose type is not "X".
            if (pivotKind == CompositeEntityPivotInformationKind.CollectionTypeAndName &&
                rule.ResolvedCollectionType != job.Representative.PivotInformation.CollectionType)
            {
                return false;
            }

            foreach (var directoryItem in directoryItemsToCheck)
            {
                if (directoryItem.RefPath == null)
                {
                    // Items without a reference path are not resolved, so they are skipped.
                    continue;
                }
                // Path pivots match by exact string equality with RefPath, so paths differing only
                // in case do not match.
                if (pivotKind == CompositeEntityPivotInformationKind.CollectionPath &&
                    directoryItem.RefPath != job.Representative.PivotInformation.CollectionPath)
                {
                    continue;
                }
                // How a name matches is left to the rule.
                if (pivotKind == CompositeEntityPivotInformationKind.CollectionTypeAndName &&
                    !rule.DoesMatchName(directoryItem, job.Representative.PivotInformation.CollectionName))
                {
                    continue;
                }
                // The first qualifying item wins; later items are not looked at.
                job.Representative.DirectoryItem = directoryItem;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Views are subscribed only after every directory has loaded; items present by then are
        /// covered by the job continuations, which run after this method.
        /// </summary>
        private void OnDirectoriesLoaded()
        {
            this.isComplete = true;

            foreach (ResolutionRuleData ruleData in this.resolutionRules.Values)
            {
                // Each handler closes over its own ruleData, so events from a view are handled
                // with that view's rule.
                ruleData.ChangeHandler =
                    (sender, args) => OnDirectoryItemsChanged(ruleData, args);
                ((INotifyCollectionChanged)ruleData.FlatDirectory).CollectionChanged += ruleData.ChangeHandler;
            }

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("IsComplete"));
        }

        private void OnDirectoryItemsChanged(ResolutionRuleData ruleData, NotifyCollectionChangedEventArgs e)
        {
            // Add and Replace rely on NewItems, and Remove and Replace on OldItems, as the event
            // arguments supply them for those actions.
            switch (e.Action)
            {
                    // A move keeps the same items in the view, so no resolution is redone.
                    case NotifyCollectionChangedAction.Move:
                    return;
                    case NotifyCollectionChangedAction.Add:
                    OnDirectoryItemsAdded(ruleData, e.NewItems.Cast<IDirectoryItemModel>());
                    return;

                    case NotifyCollectionChangedAction.Remove:
                    OnDirectoryItemsRemoved(ruleData, e.OldItems.Cast<IDirectoryItemModel>());
                    return;

                    // Removal runs first so jobs pointing at old items are cleared and can then
                    // resolve again, possibly to a new item.
                    case NotifyCollectionChangedAction.Replace:
                    OnDirectoryItemsRemoved(ruleData, e.OldItems.Cast<IDirectoryItemModel>());
                    OnDirectoryItemsAdded(ruleData, e.NewItems.Cast<IDirectoryItemModel>());
                    return;

                    case NotifyCollectionChangedAction.Reset:
                    // Find all of the items that were referenced, but no longer exist
                    IEnumerable<IDirectoryItemModel> removedItems =
                        this.AllJobs.Select(job => job.Representative.DirectoryItem)
                            .Where(directoryItem => directoryItem != null)
                            .Except(ruleData.FlatDirectory)
                            .Except(this.resolutionRules.Values.Where(other => other != ruleData)
                                .SelectMany(other => other.FlatDirectory));
                    // Items still present in another rule's view are excluded, so a reset here
                    // does not clear jobs resolved from other directories. For example, a job on
                    // item A from another view keeps A, because the second Except removes it from
                    // the list.
                    OnDirectoryItemsRemoved(ruleData, removedItems);

                    // Check the entire new collection for unresolved jobs.
                    OnDirectoryItemsAdded(ruleData, ruleData.FlatDirectory);
                    return;
            }
        }

        /// <summary>
        /// Only jobs still unresolved are retried, and only against the given items with this rule;
        /// a resolved job keeps its item even if an added item would also match.
        /// </summary>
        private void OnDirectoryItemsAdded(ResolutionRuleData ruleData,
            IEnumerable<IDirectoryItemModel> directoryItemsToCheck)
        {
            foreach (ResolutionJob job in this.AllJobs.Where(job => job.Representative.DirectoryItem == null))
            {
                DoResolve(job, ruleData.Rule, directoryItemsToCheck);
            }
        }

        private void OnDirectoryItemsRemoved(ResolutionRuleData ruleData,
            IEnumerable<IDirectoryItemModel> directoryItemsToCheck)
        {
            // Hashing the removed items makes each job's membership check a set lookup.
            HashSet<IDirectoryItemModel> itemsToRemove = 
                new HashSet<IDirectoryItemModel>(directoryItemsToCheck);

            foreach (ResolutionJob job in this.AllJobs)
            {
                if (itemsToRemove.Contains(job.Representative.DirectoryItem))
                {
                    // Clearing reaches caller entities through the representative; nothing is
                    // searched again here, so the job stays unresolved until a later add or reset
                    // supplies a match.
                    job.Representative.DirectoryItem = null;
                }
            }
        }


        /// <summary>
        /// Pairs a rule with its directory and a flattened live view of that directory's items,
        /// which both the first search and change tracking scan.
        /// </summary>
        private class ResolutionRuleData
        {
            private readonly CompositeEntityResolutionRule rule;

            private readonly IDirectoryModel directory;

            private readonly DirectoryFlattener directoryFlattener;

            private NotifyCollectionChangedEventHandler changeHandler;


            public ResolutionRuleData(CompositeEntityResolutionRule rule, IDirectoryModel directory)
            {
                this.rule = rule;
                this.directory = directory;
                // The flattener is built before the directory finishes loading; its FlatView is
                // the collection subscribed to in OnDirectoriesLoaded.
                this.directoryFlattener = new DirectoryFlattener(this.directory);
            }


            public CompositeEntityResolutionRule Rule
            {
                get { return this.rule; }
            }

            public IDirectoryModel Directory
            {
                get { return this.directory; }
            }

            public ReadOnlyObservableCollection<IDirectoryItemModel> FlatDirectory
            {
                get { return this.directoryFlattener.FlatView; }
            }

            /// <summary>
            /// Holds the delegate attached to FlatDirectory in OnDirectoriesLoaded.
            /// </summary>
            public NotifyCollectionChangedEventHandler ChangeHandler
            {
                get { return this.changeHandler; }
                set { this.changeHandler = value; }
            }
        }

        /// <summary>
        /// Shares one search per pivot among many callers: only the representative is resolved
        /// directly, and its changes are copied to every caller entity still alive.
        /// </summary>
        private class ResolutionJob
        {
            /// <summary>
            /// WeakReference has no equality override, so each added reference is its own set
            /// element; weak holding lets callers' dropped entities be collected.
            /// </summary>
            private readonly HashSet<WeakReference> resolutionWeakReferences;

            private readonly ResolvedCompositeEntity representative;


            public ResolutionJob(ResolvedCompositeEntity representative)
            {
                this.representative = representative;
                this.resolutionWeakReferences = new HashSet<WeakReference>();

                // The representative is held strongly and never given to callers, so this
                // subscription lasts as long as the job's dictionary entry.
                this.representative.PropertyChanged += RepresentativePropertyChanged;
            }


            public ResolvedCompositeEntity Representative
            {
                get { return this.representative; }
            }


            /// <summary>
            /// Target is read once per reference, so an entity collected between the null filter
            /// and its use cannot reach callers as null.
            /// </summary>
            private IEnumerable<ResolvedCompositeEntity> AliveResolutions
            {
                get
                {
                    return this.resolutionWeakReferences
                        .Select(weakReference => weakReference.Target)
                        .Where(resolution => resolution != null)
                        .Cast<ResolvedCompositeEntity>();
                }
            }


            public void AddResolution(ResolvedCompositeEntity resolution)
            {
                resolution.DirectoryItem = Representative.DirectoryItem;
                resolution.IsComplete = Representative.IsComplete;

                WeakReference weakReference = new WeakReference(resolution);
                resolutionWeakReferences.Add(weakReference);
            }

            /// <summary>
            /// Prunes dead references, then returns true when no caller entity remains, which makes
            /// PurgeJobDictionary drop the job.
            /// </summary>
            public bool PurgeAndCheckIfEmpty()
            {
                resolutionWeakReferences.RemoveWhere(weakRef => weakRef.IsAlive == false);
                return resolutionWeakReferences.Count == 0;
            }


            /// <summary>
            /// Only IsComplete is recognised by name; any other property name is treated as a
            /// DirectoryItem change and copies that value.
            /// </summary>
            private void RepresentativePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                Action<ResolvedCompositeEntity> eventHandler;
                switch (e.PropertyName)
                {
                    case "IsComplete":
                    eventHandler = resolution => resolution.IsComplete = Representative.IsComplete;
                    break;
                    default:
                    eventHandler = resolution => resolution.DirectoryItem = Representative.DirectoryItem;
                    break;
                }

                foreach (ResolvedCompositeEntity resolution in this.AliveResolutions)
                {
                    eventHandler(resolution);
                }
            }
        }
    }
}
