/*
 * Keeps the list of collections a VDCP handler could target, merges duplicate candidates, and
 * tracks which candidate is the handler's current primary or fallback target. Candidates come in
 * through RegisterCandidate, either by path or as an already resolved entity. Each one is merged
 * into an existing equal candidate or else inserted. The handler's Target is watched: when its
 * primary or fallback collection changes, the old holder loses that selection and the new target
 * is registered and marked. CollectionView shows only endorsed, unselected candidates that have a
 * directory item, sorted by endorsement. IsLoading reports whether any candidate's entity is still
 * incomplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using Selroto.Collections;
using Selroto.Mse.Directory;

namespace Selroto.Mse.Controls.Wpf.Vdcp
{
    public sealed class VdcpTargetCandidateListViewModel : INotifyPropertyChanged
    {
        private readonly VdcpConfigurationViewModel vdcpConfigurationViewModel;
        private readonly ObservableCollection<VdcpTargetCandidate> collection;
        private readonly ReadOnlyObservableCollection<VdcpTargetCandidate> readOnlyCollection;
        private readonly ICollectionView collectionView;
        /// <summary>
        /// Decides when two resolved entities count as the same candidate; FindMatches uses it to
        /// detect duplicates for merging.
        /// </summary>
        private readonly ResolvedCompositeEntityConditionalEqualityComparer candidateComparer;
        /// <summary>
        /// One register shared by every candidate created here; it is passed to each new
        /// VdcpTargetCandidate.
        /// </summary>
        private readonly VdcpTargetCandidatePriorityRegister nextPriorities;
        private readonly Selroto.Utilities.Wpf.DelegateCommand<VdcpTargetCandidate> dismissCandidateCommand;

        private bool isLoading;
        /// <summary>
        /// The handler whose Target is currently observed; it stays null until the configuration
        /// supplies one.
        /// </summary>
        private Mse.Handler.VdcpHandler handler;

        public VdcpTargetCandidateListViewModel(VdcpConfigurationViewModel vdcpConfigurationViewModel)
        {
            if (vdcpConfigurationViewModel == null) { throw new ArgumentNullException("vdcpConfigurationViewModel"); }

            this.vdcpConfigurationViewModel = vdcpConfigurationViewModel;
            this.collection = new ObservableCollection<VdcpTargetCandidate>();
            this.readOnlyCollection = new ReadOnlyObservableCollection<VdcpTargetCandidate>(this.collection);
            // Filter and sort apply to this view only; the underlying Collection keeps insertion
            // order.
            this.collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.readOnlyCollection);
            this.collectionView.Filter = item => this.IsCandidateVisible(item as VdcpTargetCandidate);
// HACK: http://stackoverflow.com/questions/99838/how-to-stop-xamldatagrid-from-overriding-my-sorting-on-itemssource
            (this.collectionView as System.Windows.Data.ListCollectionView).CustomSort = new VdcpTargetCandidateEndorsementComparer();
            this.candidateComparer = new ResolvedCompositeEntityConditionalEqualityComparer();
            this.nextPriorities = new VdcpTargetCandidatePriorityRegister();
            this.dismissCandidateCommand = new Selroto.Utilities.Wpf.DelegateCommand<VdcpTargetCandidate>(this.Dismiss, this.CanDismissCandidate);

            // The subscription comes first so later Handler replacements are picked up. SetHandler
            // then attaches to the current handler and seeds its primary and fallback candidates.
            this.vdcpConfigurationViewModel.PropertyChanged += this.OnVdcpConfigurationViewModelPropertyChanged;
            this.SetHandler(vdcpConfigurationViewModel.Handler);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ReadOnlyObservableCollection<VdcpTargetCandidate> Collection
        {
            get { return this.readOnlyCollection; }
        }

        public ICollectionView CollectionView
        {
            get { return this.collectionView; }
        }

        public bool IsLoading
        {
            get { return this.isLoading; }
            private set
            {
                // PropertyChanged is raised only on a real change, so the frequent Refresh calls
                // don't notify bindings needlessly.
                if (this.isLoading == value) { return; }

                this.isLoading = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsLoading"));
            }
        }

        public ICommand DismissCandidateCommand
        {
            get { return this.dismissCandidateCommand; }
        }

        public VdcpTargetCandidate RegisterCandidate(string collectionPath, VdcpTargetCandidateEndorsement endorsement)
        {
            if (collectionPath == null) { throw new ArgumentNullException("collectionPath"); }

            // The entity is resolved and monitored through the handler factory's resolver. An
            // entity that is not yet complete keeps IsLoading true until its properties change.
            var item = this.vdcpConfigurationViewModel.AllHandlers.VdcpHandlerFactory.CompositeEntityResolver.ResolveAndMonitorByPath(collectionPath);
            return this.RegisterCandidate(item, endorsement);
        }

        public VdcpTargetCandidate RegisterCandidate(ResolvedCompositeEntity entity, VdcpTargetCandidateEndorsement endorsement)
        {
            if (entity == null) { throw new ArgumentNullException("entity"); }

            var candidate = new VdcpTargetCandidate(this.nextPriorities, entity, endorsement);
            // If an equal candidate already exists, TryMerge folds the new one into it and swaps
            // in the existing instance. The caller then receives the instance held in the
            // collection, and the new object is never subscribed.
            if (!this.TryMerge(ref candidate))
            {
                candidate.PropertyChanged += this.OnCandidatePropertyChanged;
                candidate.Entity.PropertyChanged += this.OnCandidateCompositeEntityPropertyChanged;

                // New candidates go to the front of the underlying collection; the view's
                // CustomSort decides the displayed order.
                this.collection.Insert(0, candidate);
                this.Refresh();
            }

            return candidate;
        }

        public void Dismiss(VdcpTargetCandidate candidate)
        {
            if (candidate == null) { throw new ArgumentNullException("candidate"); }

            // Clearing the endorsement hides the candidate from the view even if it stays in the
            // collection.
            candidate.Endorsement = VdcpTargetCandidateEndorsement.None;

            // A candidate that is still the handler's primary or fallback target is kept, so
            // OnVdcpTargetChanged can still find it and clear its flag.
            if (candidate.SelectedAs != VdcpTargetKinds.None) { return; }

            this.Remove(candidate);
        }

        public void DismissAll()
        {
            // The loop works on a snapshot because Dismiss can remove items from the collection.
            foreach (var candidate in this.collection.ToArray())
            {
                this.Dismiss(candidate);
            }
        }

        private void Remove(VdcpTargetCandidate candidate)
        {
            // A candidate that is not in the collection is ignored, and its subscriptions are left
            // untouched.
            if (!this.collection.Remove(candidate)) { return; }

            this.OnCandidateRemoved(candidate);
        }

        private bool IsCandidateVisible(VdcpTargetCandidate candidate)
        {
            // For example, a candidate endorsed Historical but currently selected as Fallback
            // stays hidden until the handler picks a different fallback.
            return candidate.Endorsement != VdcpTargetCandidateEndorsement.None && candidate.SelectedAs == VdcpTargetKinds.None && candidate.Entity.DirectoryItem != null;
        }

        private void OnVdcpConfigurationViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means all properties changed, so the handler is
            // re-read in that case too.
            if (e.PropertyName == "Handler" || string.IsNullOrEmpty(e.PropertyName))
            {
                this.SetHandler(this.vdcpConfigurationViewModel.Handler);
            }
        }

        private void SetHandler(Mse.Handler.VdcpHandler handler)
        {
            var newHandler = handler;
            var oldHandler = this.handler;

            // The same handler needs no rewiring, and its selections stay as they are.
            if (newHandler == oldHandler) { return; }

            if (oldHandler != null)
            {
                oldHandler.Target.PropertyChanged -= this.OnHandlerTargetPropertyChanged;
            }

            // Selections belong to the old handler, so every SelectedAs is cleared before
            // switching; endorsements are left unchanged.
            foreach (var candidate in this.Collection.Where(candidate => candidate.SelectedAs != VdcpTargetKinds.None))
            {
                candidate.SelectedAs = VdcpTargetKinds.None;
            }

            this.handler = newHandler;

            if (newHandler != null)
            {
                newHandler.Target.PropertyChanged += this.OnHandlerTargetPropertyChanged;
                // Seeds the selections from the new handler's current primary and fallback
                // targets.
                this.OnVdcpTargetChanged(ElementCollectionTargetKind.Primary);
                this.OnVdcpTargetChanged(ElementCollectionTargetKind.Fallback);
            }
        }

        private void OnHandlerTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each check is separate, so one notification with an empty name re-evaluates both
            // target kinds.
            if (e.PropertyName == "PrimaryCollection" || string.IsNullOrEmpty(e.PropertyName))
            {
                this.OnVdcpTargetChanged(ElementCollectionTargetKind.Primary);
            }

            if (e.PropertyName == "FallbackCollection" || string.IsNullOrEmpty(e.PropertyName))
            {
                this.OnVdcpTargetChanged(ElementCollectionTargetKind.Fallback);
            }
        }

        private void OnVdcpTargetChanged(ElementCollectionTargetKind elementCollectionTargetKind)
        {
            // SelectedAs is a flag set, so one candidate can hold Primary and Fallback at the same
            // time.
            var vdcpTargetKind = elementCollectionTargetKind == ElementCollectionTargetKind.Primary ? VdcpTargetKinds.Primary : VdcpTargetKinds.Fallback;
            // SingleOrDefault assumes at most one candidate holds each flag; a second holder would
            // make it throw InvalidOperationException.
            var candidate = this.Collection.SingleOrDefault(x => (x.SelectedAs & vdcpTargetKind) != 0);
            if (candidate != null)
            {
                var oldVdcpTargetKind = candidate.SelectedAs;
                // Only the changed flag is removed. For example, a candidate with Primary|Fallback
                // that loses Primary keeps Fallback and stays selected.
                candidate.SelectedAs = oldVdcpTargetKind & ~vdcpTargetKind;

                // Once it is no longer any target, it drops Current and Preview and becomes
                // Historical. That non-None endorsement makes it visible in the view again.
                if (candidate.SelectedAs == VdcpTargetKinds.None)
                {
                    candidate.Endorsement &= ~VdcpTargetCandidateEndorsement.Current;
                    candidate.Endorsement &= ~VdcpTargetCandidateEndorsement.Preview;
                    candidate.Endorsement |= VdcpTargetCandidateEndorsement.Historical;
                }
            }

            // The handler is used without a null check; this method runs only after SetHandler has
            // set a handler, and the Target subscription exists only while one is set.
            var resolvedCompositeEntity = this.handler.Target.GetCollectionTarget(elementCollectionTargetKind);
            // No current target of this kind leaves that selection empty.
            if (resolvedCompositeEntity == null) { return; }

            // Registering with no endorsement reuses an existing equal candidate when there is
            // one, so a collection already in the list gets the selection instead of a duplicate
            // row.
            var newCandidate = this.RegisterCandidate(resolvedCompositeEntity, VdcpTargetCandidateEndorsement.None);
            newCandidate.SelectedAs |= vdcpTargetKind;
        }

        private bool CanDismissCandidate(VdcpTargetCandidate candidate)
        {
            // The command is enabled only for candidates that are still in the collection.
            return this.collection.Contains(candidate);
        }

        private void Refresh()
        {
            // Recomputed from scratch on every change: it is true while at least one candidate's
            // entity is not complete.
            this.IsLoading = this.collection.Any(candidate => !candidate.Entity.IsComplete);
            // Candidate flags change without any collection change, so the filter and sort have to
            // be re-run here.
            this.collectionView.Refresh();
        }

        private IEnumerable<VdcpTargetCandidate> FindMatches(ResolvedCompositeEntity entity)
        {
            return this.collection.Where(candidate => (this.candidateComparer.Equals(candidate.Entity, entity)));
        }

        private bool TryMerge(ref VdcpTargetCandidate candidate)
        {
            // The candidate itself is excluded, which matters on the entity-change path where it
            // is already in the collection. The first other equal candidate absorbs it.
            var match = this.FindMatches(candidate.Entity).Except(Enumerable.Repeat(candidate, 1)).FirstOrDefault();
            if (match == null) { return false; }

            match.Merge(candidate);
            // The ref parameter lets the caller carry on with the surviving instance.
            candidate = match;
            return true;
        }

        private void OnCandidateRemoved(VdcpTargetCandidate candidate)
        {
            // Detaches both handlers attached in RegisterCandidate, so a removed candidate no
            // longer triggers Refresh or merging.
            candidate.Entity.PropertyChanged -= this.OnCandidateCompositeEntityPropertyChanged;
            candidate.PropertyChanged -= this.OnCandidatePropertyChanged;
            this.Refresh();
        }

        private void OnCandidatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Refresh();
        }

        private void OnCandidateCompositeEntityPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Single requires exactly one candidate to own the changed entity; candidates merged
            // away are removed, which keeps the match unique.
            var candidate = this.collection.Single(candidateInCollection => candidateInCollection.Entity == sender);
            var candidateBeforeMerge = candidate;
            // If the entity's change now makes the comparer treat it as equal to another
            // candidate, that candidate absorbs it and this one is removed. Removal also
            // refreshes. Otherwise only IsLoading and the view are updated.
            if (this.TryMerge(ref candidate))
            {
                this.Remove(candidateBeforeMerge);
            }
            else { this.Refresh(); }
        }

        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null) { this.PropertyChanged(this, e); }
        }
    }
}
