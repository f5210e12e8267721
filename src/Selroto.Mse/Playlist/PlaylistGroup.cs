/*
 * Presents one group node of a playlist tree by wrapping a PlaylistGroupModel. It forwards most
 * properties to that model and turns its string flags into booleans. A CollectionWrapper keeps an
 * unsorted list of child view models in step with the model's child list, using this group as the
 * factory that builds each child. Elements is a sorted view over that list. The wrapper's add,
 * remove, replace and move callbacks keep selection across remote deletes and moves, the running
 * carousel duration, filtering and visibility counts up to date. A static cached entry lets a
 * child removed during a move event be reused by whichever group receives its model next.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.Handler;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.Playlist.Model;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using Selroto.Vdf.Serializing;

namespace Selroto.Mse.Playlist
{
	public class PlaylistGroup : PlaylistEntry, IViewModelFactory<PlaylistEntry, IPlaylistModelEntry>
	{
		/// <summary>
		/// Static, so it is shared by every group: during a moved event the removed child view
		/// model waits here until CreateViewModel on the receiving group picks it up, or disposes
		/// it when the next model built does not match.
		/// </summary>
		private static PlaylistEntry cachedEntry;

		/// <summary>
		/// Child view models in model order, filled by the collection wrapper; elements is the
		/// sorted view built over this list.
		/// </summary>
		private readonly ObservableCollection<PlaylistEntry> unsortedCollection = new ObservableCollection<PlaylistEntry>();

		private readonly CollectionWrapper<PlaylistEntry, IPlaylistModelEntry> collectionWrapper;

		private readonly PlaylistGroupModel entryGroup;

		private readonly SortedObservableCollection<PlaylistEntry> elements;

		private bool hasErrorInChildNode;

		private bool isHiddenSectionHeader;

		/// <summary>
		/// Running total in seconds: ItemAdded and ItemRemoved adjust it one child at a time, and
		/// CalculateTotalCarouselDuration rebuilds it from playable children only.
		/// </summary>
		private double carouselDuration;

		public PlaylistGroup(Playlist playlist, PlaylistGroup parent, IPlaylistModelEntry entry) : base(playlist, parent, entry)
		{
			// When the entry is not a PlaylistGroupModel, entryGroup is null, no wrapper or event
			// handlers are attached, and Elements stays empty.
			entryGroup = entry as PlaylistGroupModel;
			// Starts with the playlist's criteria and is switched to PreferredSortingCriteria
			// after wiring; that property is virtual, so a derived override runs before the
			// derived constructor body.
			elements = new SortedObservableCollection<PlaylistEntry>(Playlist.Sorting, unsortedCollection);
			if (EntryGroup != null) {
				EntryGroup.PropertyChanged += EntryGroupPropertyChanged;
				collectionWrapper = new CollectionWrapper<PlaylistEntry, IPlaylistModelEntry>(EntryGroup.Elements, unsortedCollection, this);
				collectionWrapper.ItemAdded += CollectionWrapperItemAdded;
				collectionWrapper.ItemRemoved += CollectionWrapperItemRemoved;
				collectionWrapper.ItemAboutToBeRemoved += CollectionWrapperItemAboutToBeRemoved;
				collectionWrapper.ItemAboutToBeReplaced += CollectionWrapperItemAboutToBeReplaced;
				CollectionWrapper.ItemMoved += CollectionWrapperItemMoved;
			}
			elements.Sorting = PreferredSortingCriteria;
		}

		/// <summary>
		/// Creates a fresh, empty group model so a group can be built from a description alone.
		/// </summary>
		public PlaylistGroup(Playlist playlist, PlaylistGroup parent, string description) : this(playlist, parent, new PlaylistGroupModel())
		{
			EntryGroup.Description = description;
		}

		public override SortedObservableCollection<PlaylistEntry> Elements {
			get { return elements; }
		}

		public override string Instance {
			get {
				if (EntryGroup != null)
					return EntryGroup.Instance;
				return String.Empty;
			}
			set { EntryGroup.Instance = value; }
		}

		/// <summary>
		/// The literal instance "carousel" decides at once; otherwise the profile handlers resolve
		/// the instance name, and without profiles the answer is false.
		/// </summary>
		public override bool IsCarousel {
			get {
				if (Instance == "carousel")
					return true;
				if (Playlist.Profiles == null)
					return false;
				return Playlist.Profiles.Handlers.ResolvePlayoutType(Instance) == PlayoutTypes.Carousel;
			}
		}

		public override bool CanBeLooped {
			get { return IsCarousel; }
		}

		public override string MediaId {
			get { return EntryGroup.MediaId; }
			set { EntryGroup.MediaId = value; }
		}

		public override string CommandType {
			get { return EntryGroup.CommandType; }
			set { EntryGroup.CommandType = value; }
		}

		public override string Error {
			get { return EntryGroup.Error; }
		}

		public override string EventId {
			get { return EntryGroup.EventId; }
			set { EntryGroup.EventId = value; }
		}

		/// <summary>
		/// The model stores flags as text; bool.ToString gives "True"/"False", so it is lowercased
		/// to "true"/"false" before storing.
		/// </summary>
		public override bool Locked {
			get { return Playlist.StrToBool(EntryGroup.Locked); }
			set { EntryGroup.Locked = value.ToString().ToLowerInvariant(); }
		}

		public override bool Marked {
			get { return Playlist.StrToBool(EntryGroup.Marked); }
			set { EntryGroup.Marked = value.ToString().ToLowerInvariant(); }
		}

		public string Presentation {
			get { return EntryGroup.Presentation; }
			set { EntryGroup.Presentation = value; }
		}

		public override bool IsRelative {
			get {
				if (Instance == "relative")
					return true;
				if (Playlist.Profiles == null)
					return false;
				return IsRelativeGroup(Instance, Playlist.Profiles.Handlers);
			}
			// Clearing the flag empties Instance, which also makes IsPlayable false, because
			// IsPlayable only checks for a non-empty Instance.
			set { Instance = value ? "relative" : string.Empty; }
		}

		public override bool IsExpandable {
			get { return true; }
		}

		public override ObservableCollection<string> Channels {
			get { return Playlist.AllChannels; }
		}

		/// <summary>
		/// Reading always gives an empty string; writing pushes the value to direct non-group
		/// children only, nested groups are not recursed, and Playlist.PROGRAM is stored as empty.
		/// </summary>
		public override string Channel {
			get { return String.Empty; }
			set {
				string channelValue = value == Playlist.PROGRAM ? String.Empty : value;
				foreach (PlaylistEntry element in Elements) {
					if (!element.IsGroup) {
						element.Channel = channelValue;
					}
				}
			}
		}

		public override bool IsGroup {
			get { return true; }
		}
		
		public override string Page {
			get { return Description; }
			set { Description = value; }
		}

		public override bool CanModifyPageProperty {
			get { return true; }
		}

		public override string Description {
			get {
				return EntryGroup.Description;
			}
			set { EntryGroup.Description = value; }
		}

		public string CarouselDuration {
			get {
				// Formats the running total, for example 83.5 seconds becomes "00:01:23.50".
				return TimeSpan.FromSeconds(carouselDuration).ToString(@"hh\:mm\:ss\.ff");
			}
			// Nothing is stored here: the setter spreads the given total over the children's
			// durations, and the shown text changes only when carouselDuration is next updated.
			set { RecalculateCarouselDurations(value); }
		}

		public override bool CanHaveThumbnail {
			get { return false; }
		}

		public bool IsLocked {
			// Separate from Locked: it reads the model's GroupStatus and is true only for "1".
			get { return EntryGroup.GroupStatus == "1"; }
		}
		
		public override string TypeDescription {
			get { return "Group"; }
		}

		public override bool HasItems {
			get { return Elements.Count > 0; }
		}

		public override bool HasVisibleItems {
			get { return Elements.Any(element => element.IsVisible); }
		}

		/// <summary>
		/// First and last refer to the sorted order, not the model order.
		/// </summary>
		public override ITreeNode FirstChild {
			get {
				if (!HasItems)
					return null;
				return Elements[0];
			}
		}

		public override ITreeNode LastChild {
			get {
				if (!HasItems)
					return null;
				return Elements[Elements.Count - 1];
			}
		}

		public virtual bool IsRunnable {
			get { return EntryGroup.IsRunnable; }
		}

		public override bool IsPlayable {
			get { return !string.IsNullOrEmpty(Instance); }
		}

		public override string DraggableType {
			get { return "group"; }
		}

		public override bool IsReadOnly {
			// Groups placed directly under a section are read-only whatever the base rule says.
			get { return Parent is PlaylistSection || base.IsReadOnly; }
		}

		public override string StoryNum {
			get { return EntryGroup.StoryNum; }
		}

		private bool HasElementRunning {
			get { return Elements.Any(element => element.CurrentRunningCursor); }
		}

		/// <summary>
		/// Only time-trigger playlists get a real status; every other playout type reports Idle.
		/// Reading this raises PlayingStatus on every child, so the getter has side effects.
		/// </summary>
		public override PlayingState PlayingStatus {
			get {
				if (Playlist.PlayoutType == PlayoutTypes.TimeTrigger) {
					// We can't fire a message on this playlist group when its PlayingStatus changes because the playing status of this playlist group
					// is affected by its child elements, so we have to fire a message on these for this update to be reflected in the UI.
					foreach (PlaylistEntry element in elements) {
						element.FirePropertyChanged("PlayingStatus");
					}
					// Checks run in order: a timeline error wins over running, and running wins
					// over played.
					if (HasTimelineError) {
						return PlayingState.NotScheduled;
					}
					if (HasElementRunning || CurrentRunningCursor) {
						return PlayingState.Playing;
					}
					// The count check matters because All on an empty list is true; an empty group
					// counts as Played only once TakeCount is above zero.
					if ((Elements.Count > 0 && Elements.All(element => element.PlayingStatus == PlayingState.Played)) || TakeCount > 0) {
						return PlayingState.Played;
					}
				}
				return PlayingState.Idle;
			}
		}

		public override Brush BackgroundBrush
		{
			get { return base.BackgroundBrush ?? SystemColors.ControlLightBrush; }
		}

		public bool HasErrorInChildNode {
			get { return hasErrorInChildNode; }
			set { base.Set(ref hasErrorInChildNode, value, "HasErrorInChildNode"); }
		}

		/// <summary>
		/// Counts rows a collapsed-aware tree view would show: a collapsed group adds 0. A hidden
		/// child adds no row of its own but still adds its subtree. Example: an expanded group with
		/// visible child A (expanded, two visible children) and hidden child B gives 1 + 2 + 0 = 3.
		/// </summary>
		internal override int VisualSubtreeSize {
			get {
				if (!IsExpanded)
					return 0;

				int size = 0;
				foreach (PlaylistEntry child in Elements) {
					if (child.IsVisible) {
						++size;
					}
					size += child.VisualSubtreeSize;
				}
				return size;
			}
		}

		/// <summary>
		/// Counts every descendant, ignoring expansion and visibility; the same tree as above gives
		/// 2 + 2 = 4 if B has no children.
		/// </summary>
		internal override int SubtreeSize {
			get {
				int size = 0;
				foreach (PlaylistEntry child in Elements) {
					++size;
					size += child.SubtreeSize;
				}
				return size;
			}
		}

		protected virtual SortingCriteria<PlaylistEntry> PreferredSortingCriteria
		{
			get { return Playlist.Sorting; }
		}

		protected CollectionWrapper<PlaylistEntry, IPlaylistModelEntry> CollectionWrapper
		{
			get { return collectionWrapper; }
		}

		protected PlaylistGroupModel EntryGroup
		{
			get { return entryGroup; }
		}

		protected ObservableCollection<PlaylistEntry> UnsortedCollection
		{
			get { return unsortedCollection; }
		}

		internal override bool IsHiddenSectionHeader
		{
			get { return isHiddenSectionHeader; }
			// Visibility is sampled before and after the flag changes, so IsVisible is raised only
			// when it actually flips, and a selected group that has just become hidden is
			// deselected.
			set
			{
				if (value == isHiddenSectionHeader)
					return;

				var wasVisible = IsVisible;
				isHiddenSectionHeader = value;
				FirePropertyChanged("IsHiddenSectionHeader");
				if (IsVisible != wasVisible)
				{
					FirePropertyChanged("IsVisible");
				}
				if (!IsVisible && wasVisible && Playlist != null && IsSelected)
				{
					IsSelected = false;
				}
			}
		}

		/// <summary>
		/// A hidden section header hands visibility questions and changes to its parent, so
		/// children follow the section rather than the invisible header.
		/// </summary>
		internal bool AllowsChildVisibility {
			get
			{
				if (IsHiddenSectionHeader) {
					return Parent.IsVisible;
				}
				return IsVisible;
			}
			set
			{
				if (IsHiddenSectionHeader)
				{
					Parent.IsVisible = value;
				}
				else
				{
					IsVisible = value;
				}
			}
		}

		/// <summary>
		/// Only playable children count here, unlike the per-item updates in ItemAdded and
		/// ItemRemoved.
		/// </summary>
		internal void CalculateTotalCarouselDuration() {
			carouselDuration = 0.0;
			foreach (PlaylistEntry element in Elements) {
				if (element.IsPlayable) {
					carouselDuration += DurationAsDouble(element.Model.Duration);
				}
			}
			FirePropertyChanged("CarouselDuration");
		}

		internal override void UpdateChannels() {
			foreach (PlaylistEntry element in Elements)
			{
				element.UpdateChannels();
				element.FirePropertyChanged("Channel");
				element.FirePropertyChanged("ChannelWarning");
			}
		}

		/// <summary>
		/// Takes on the playlist's current criteria if they differ, otherwise sorts again with the
		/// same ones, then repeats for each child group so the whole subtree is ordered.
		/// </summary>
		internal virtual void EnsureSortedElements() {
			if (elements.Sorting != Playlist.Sorting) {
				elements.Sorting = Playlist.Sorting;
			} else {
				elements.Sort();
			}
			foreach (var childEntry in elements)
			{
				var group = childEntry as PlaylistGroup;
				if (group != null)
				{
					group.EnsureSortedElements();
				}
			}
		}

		/// <summary>
		/// Does nothing while sorting is off. Re-sorting is triggered by the sort property, by
		/// Name, or by Description when the changed entry is a group or the playlist is not a show.
		/// A root group re-assigns the playlist criteria; a nested group re-sorts only its own
		/// subtree.
		/// </summary>
		internal void SortIfPropertyChangeAffectsSorting(string propertyName, bool isGroup) {
			if (Playlist.Sorting.Order == SortOrder.None) return;
			if (propertyName.Equals(Playlist.SortPropertyName)
				|| propertyName.Equals("Name")
				|| ((isGroup || Playlist.PlaylistType != PlaylistType.Show) && propertyName.Equals("Description")))
			{
				if (Parent == null) {
					Playlist.Sorting = elements.Sorting; // Force a re-sort
				} else {
					EnsureSortedElements();
				}
			}
		}

		/// <summary>
		/// The alias lets one change match a filter written against another property name; for a
		/// group entry HasVisibleItems on this group is raised as well, since its visible children
		/// may have changed.
		/// </summary>
		internal void FilterIfPropertyChangeAffectsFiltering(PlaylistEntry entry, string propertyName, string aliasPropertyName = null) {
			if (Playlist.VisibilityFilter != null && entry != null) {
				if (Playlist.VisibilityFilter.DependsOnProperty(propertyName) || (!String.IsNullOrEmpty(aliasPropertyName) && Playlist.VisibilityFilter.DependsOnProperty(aliasPropertyName))) {
					Playlist.ExecuteFilters(entry, true);
					if (entry.IsGroup) {
						FirePropertyChanged("HasVisibleItems");
					}
				}
			}
		}

		/// <summary>
		/// The order is mirrored: when showing, the group is shown before its children; when
		/// hiding, the children are hidden before the group. Children that do not want to be
		/// visible are left alone.
		/// </summary>
		internal override void ChangeVisibility(bool becomesVisible) {
			if (becomesVisible) {
				base.ChangeVisibility(true);
			}
			foreach (var child in Elements.Where(child => child.WantsToBeVisible)) {
				child.ChangeVisibility(becomesVisible);
			}
			if (!becomesVisible) {
				base.ChangeVisibility(false);

			}
		}

		public void AddChild(PlaylistEntry entryVm) {
			InsertChild(entryVm, -1);
		}

		/// <summary>
		/// A negative index appends. This changes the sorted view only; the model's child list is
		/// not touched here.
		/// </summary>
		public void InsertChild(PlaylistEntry entryVm, int index) {
			if (index < 0) {
				elements.Add(entryVm);
			} else {
				elements.Insert(index, entryVm);
			}
		}

		public bool ContainsFinishedPages() {
			return FirstContainedFinishedPage() != null;
		}

		/// <summary>
		/// Searches depth-first and gives back the first finished page found, or null.
		/// </summary>
		public bool ContainsFinishedPages(out PlaylistEntry firstContainedFinishedPage) {
			firstContainedFinishedPage = FirstContainedFinishedPage();
			return firstContainedFinishedPage != null;
		}

		/// <summary>
		/// The model handler is detached and the wrapper disposed before the children, so no
		/// wrapper callback reaches a disposed child.
		/// </summary>
		public override void Dispose() {
			if (EntryGroup != null) {
				EntryGroup.PropertyChanged -= EntryGroupPropertyChanged;
			}
			if (CollectionWrapper != null) {
				CollectionWrapper.Dispose();
			}
			base.Dispose();
			if (elements != null) {
				foreach (var item in elements) {
					item.Dispose();
				}
			}
		}

		public PlaylistEntry CreateViewModel(IPlaylistModelEntry entry) {
			// Cached entries that are used will be removed from the cache.
			// The unused cached entry will be disposed at the end of this method if it was in the cache

			// Optimization: if the entry to be re-used from the cache is the newly moved entry
			// It is important not to to use one of it's children if it is a group
			// so the root group is re-used even if it has sibling entries
			if (cachedEntry != null && cachedEntry.Playlist == Playlist && ReferenceEquals(cachedEntry.Model, entry)) {
				var moved = cachedEntry;
				moved.Parent = this;
				cachedEntry = null;
				return moved;
			}

			if (cachedEntry != null) {
				// The used cached entry was not of interest, dispose it.
				cachedEntry.Dispose();
				cachedEntry = null;
			}

			#region Construct view model

			// The type checks below do not exclude one another: when a model matches several, the
			// last assignment wins, so their order matters.
			PlaylistEntry viewModel = null;

			var groupEntry = entry as PlaylistGroupModel;
			if (groupEntry != null)
			{
				PlaylistGroup group;
				// Video composite groups start collapsed; other groups follow the playlist's
				// ExpandGroups setting.
				if (!IsVideoCompositeGroup(groupEntry, Playlist.Profiles != null ? Playlist.Profiles.Handlers : null))
				{
					group = new PlaylistGroup(Playlist, this, entry) { IsExpanded = Playlist.ExpandGroups };
				}
				else
				{
					group = new PlaylistVideoCompositeGroup(Playlist, this, entry) { IsExpanded = false};
				}
				viewModel = group;
			}

			var master = entry as PlaylistMasterTemplateModel;
			if (master != null) {
				viewModel = new PlaylistMasterTemplate(Playlist, this, master);
			}

			var element = entry as PlaylistElementModel;
			if (element != null) {
				viewModel = new PlaylistElement(Playlist, this, element);
			}

			var refModel = entry as PlaylistRefModel;
			if (refModel != null) {
				viewModel = new PlaylistRef(Playlist, this, refModel);
			}

			if (entry is PlaylistVideoModel) {
				viewModel = new PlaylistVideo(Playlist, this, entry);
			}

			if (entry is PlaylistSectionModel) {
				viewModel = new PlaylistSection(Playlist, this, entry);
			}

			if (entry is PlaylistVizCommandModel) {
				viewModel = new PlaylistVizCommand(Playlist, this, entry);
			}

			if (entry is UnknownEntryModel) {
				viewModel = new UnknownEntry(Playlist, this, entry);
			}

			// Any model type not handled above is rejected with an exception rather than left
			// without a view model.
			if (viewModel == null) {
				throw new Exception("What? A totally unknown IPlaylistEntry has been given to the view model: " + entry.GetType());
			}

			viewModel.ExternalDataProvider.BuildExternalDataFromSourceData();

			#endregion

			// New entries ask for focus only while the connection has a current event command.
			viewModel.WantFocus = Playlist.MseConnection.MseConnectionModel.CurrentEventCommand != null;
			return viewModel;

		}

		/// <summary>
		/// Applies the same test as the model overload to raw XML: the instance must resolve to
		/// relative, and then either presentation="composite" or the first child element is a video
		/// with a non-empty timecode. Only the first child is inspected here.
		/// </summary>
		internal static bool IsVideoCompositeGroup(XElement groupElement, Handlers handlers) {
			var instanceAttribute = groupElement.Attribute("instance");
			if (!IsRelativeGroup(instanceAttribute != null ? instanceAttribute.Value : string.Empty, handlers)) {
				return false;
			}
			var presentationCompositeAttribute = groupElement.Attribute("presentation");
			if (presentationCompositeAttribute != null && presentationCompositeAttribute.Value == "composite") {
				return true;
			}
			XElement firstChild = groupElement.Elements().FirstOrDefault();
			return firstChild != null && firstChild.Name.LocalName == "video" && !string.IsNullOrEmpty(firstChild.AttrIfExists("timecode"));
		}

		/// <summary>
		/// The literal "relative" decides at once; otherwise handlers resolve the instance, and
		/// without handlers the answer is false.
		/// </summary>
		private static bool IsRelativeGroup(string instance, Handlers handlers) {
			if (instance == "relative") {
				return true;
			}
			return handlers != null && handlers.ResolvePlayoutType(instance) == PlayoutTypes.Relative;
		}

		private static bool IsVideoCompositeGroup(PlaylistGroupModel group, Handlers handlers) {
			if (!IsRelativeGroup(group.Instance, handlers)) {
				return false;
			}
			if (group.Presentation == "composite") {
				return true;
			}
			// Unlike the XML overload, any video child with a timecode qualifies, not only the
			// first.
			return group.Elements.FirstOrDefault(child => child is PlaylistVideoModel && !string.IsNullOrEmpty(child.Timecode)) != null;
		}

		// The notion of restricted property changed can only be controlled via Overrides for now.
		[SuppressMessage("Gendarme.Rules.Smells", "AvoidEmptyInterfaceTypesRule", Justification = "WORKAROUND")]
		internal override void OnPageRenameIsRestrictedChanged() { }

		/// <summary>
		/// Pre-order: a child group's own PageStatus is checked before its descendants.
		/// </summary>
		private PlaylistEntry FirstContainedFinishedPage() {
			foreach (PlaylistEntry child in Elements) {
				if (child.PageStatus == "Finished") {
					return child;
				}
				if (child.IsGroup) {
					var recursiveResult = ((PlaylistGroup)child).FirstContainedFinishedPage();
					if (recursiveResult != null) {
						return recursiveResult;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Example: a total of "60", fixed children whose durations sum to 20 and four other
		/// playable children gives each of the four (60 - 20) / 4 = 10, written as "10". Fixed
		/// children contribute their current Duration. When the fixed sum equals the total, each
		/// share is 0, which "#.###" writes as an empty string; DurationAsDouble reads that back as
		/// 0.
		/// </summary>
		private void RecalculateCarouselDurations(string totalDuration) {
			TimeCode parsedDuration;
			if (!TimeCode.TryParse(totalDuration, out parsedDuration, 1000.0)) {
				AppLog.Error("The duration " + totalDuration + " is invalid. Use seconds (ss.ff) or timecode (hh:mm:ss.ff).");
				return;
			}
			double newTotalDuration = DurationAsDouble(totalDuration);
			double fixedDuration = 0.0;
			var nonFixedDurationElements = new Collection<PlaylistEntry>();
			foreach (PlaylistEntry entry in Elements) {
				if (!entry.IsPlayable) continue;
				if (!string.IsNullOrEmpty(entry.Model.FixedDuration)) {
					fixedDuration += DurationAsDouble(entry.Model.Duration);
					continue;
				}
				nonFixedDurationElements.Add(entry);
			}
			if (nonFixedDurationElements.Count == 0) {
				AppLog.Warning("There are no elements with a non-fixed duration.");
				return;
			}
			if (fixedDuration <= newTotalDuration) {
				var newDuration = (newTotalDuration - fixedDuration) / nonFixedDurationElements.Count;
				foreach (var entry in nonFixedDurationElements) {
					entry.Model.Duration = newDuration.ToString("#.###", CultureInfo.InvariantCulture);
				}
			} else {
				AppLog.Error("The duration of the fixed elements is larger than the total duration.");
			}
		}

		/// <summary>
		/// Plain decimal seconds are tried first with the invariant culture, so "12.5" gives 12.5.
		/// Text with a colon falls through to a 25 fps timecode, converted by way of its TimeSpan.
		/// Empty or unparsable text gives 0.
		/// </summary>
		private static double DurationAsDouble(string duration) {
			if (string.IsNullOrEmpty(duration)) {
				return 0.0;
			}
			double asDouble;
			if (double.TryParse(duration, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out asDouble)) {
				return asDouble;
			}
			TimeCode timeCode;
			if (!TimeCode.TryParse(duration, out timeCode, 25.0)) {
				return 0.0;
			}
			return timeCode.ToTimeSpan().TotalSeconds;
		}

		/// <summary>
		/// Runs after the wrapper has inserted the child: filtering and cursor states first, then
		/// channels, active exposure, the visible-child bookkeeping, restoring selection, and
		/// finally the duration total.
		/// </summary>
		private void CollectionWrapperItemAdded(PlaylistEntry entryVm) {
			var group = Model as PlaylistGroupModel;
			LogEntryEvent(entryVm, "ADDED");

			Playlist.ExecuteFilters(entryVm, false);
			SetCursorStates(entryVm);

			entryVm.UpdateChannels();

			// If the Selroto.Vdom.Operate.ActiveExposure was set before the entry was added
			// the entryVm needs to be refreshed.
			if (entryVm.Name == group.ActiveExposure) {
				entryVm.ActiveCursor = true;
			}

			if (entryVm.WantsToBeVisible && !entryVm.IsHiddenSectionHeader) {
				Playlist.HandleVisibleChildAddedOrRemoved(entryVm.Parent, true);
			}

			// WasSelected is set when the entry was moved while selected; the path match covers an
			// entry that was selected when another client deleted it.
			if (entryVm.WasSelected || entryVm.Path == Playlist.SelectedPathThatWasDeleted) {
				// This is the entry that was selected when it was deleted in another client.
				if (entryVm.Path == Playlist.SelectedPathThatWasDeleted) {
					Playlist.SelectedPathThatWasDeleted = null;
					Playlist.SelectedEntryThatWasSelectedOnDelete = null;
					Playlist.ClearSelections();
				}
				entryVm.WantFocus = true;
				entryVm.IsSelected = true;
				entryVm.FirePropertyChanged("IsSelected");
			}

			carouselDuration += DurationAsDouble(entryVm.Model.Duration);
			FirePropertyChanged("CarouselDuration");
		}

		/// <summary>
		/// Runs before a child leaves: it forgets any earlier remembered deletion. On a removed
		/// event that takes away the selected entry or one of its ancestors, it records the
		/// selected path and picks what to select next. On a moved event it marks the entry so the
		/// re-added view model selects itself again.
		/// </summary>
		private void CollectionWrapperItemAboutToBeRemoved(PlaylistEntry entry) {
			Playlist.SelectedPathThatWasDeleted = null;
			Playlist.SelectedEntryThatWasSelectedOnDelete = null;
			if (Playlist.CurrentSelectedEntry != null) {
				if (ReferenceEquals(entry, Playlist.CurrentSelectedEntry) || entry.IsAncestorOf(Playlist.CurrentSelectedEntry)) {
					// The entry is the selected entry, or an ancestor of it.
					// The selected entry may have changed to something else since.
					// That is not a problem, since it will be reset during "moved" events.
					if (Playlist.MseConnection.MseConnectionModel.CurrentEvent == VdomEventType.removed) {
						Playlist.SelectedPathThatWasDeleted = Playlist.CurrentSelectedEntry.Path;
						PlaylistEntry selectAfterwards = Playlist.FindWhatToSelectAfterDeletion(entry);
						Playlist.SelectedEntryThatWasSelectedOnDelete = selectAfterwards ?? Playlist.CurrentSelectedEntry;

						// Store selected entry and skip updating selection. The new view model is yet to be created.
						Playlist.DoSelectAndFocusOnEntry(selectAfterwards);
					}
				}
			}

			if (entry.IsSelected && Playlist.MseConnection.MseConnectionModel.CurrentEvent == VdomEventType.moved) {
				entry.IsSelected = false;
				entry.WasSelected = true; // The new view model that will be created needs to know it was selected
			}
		}

		/// <summary>
		/// Only records the selected path, so that ItemAdded can select the replacement if it comes
		/// back with the same path.
		/// </summary>
		private void CollectionWrapperItemAboutToBeReplaced(PlaylistEntry oldEntry, PlaylistEntry newEntry) {
			Playlist.SelectedPathThatWasDeleted = null;
			Playlist.SelectedEntryThatWasSelectedOnDelete = null;
			if (Playlist.CurrentSelectedEntry != null) {
				if (ReferenceEquals(oldEntry, Playlist.CurrentSelectedEntry) || oldEntry.IsAncestorOf(Playlist.CurrentSelectedEntry)) {
					Playlist.SelectedPathThatWasDeleted = Playlist.CurrentSelectedEntry.Path;
				}
			}
		}

		/// <summary>
		/// During a moved event the entry is parked in the static cache for CreateViewModel to
		/// reuse; any other removal disposes it at once.
		/// </summary>
		private void CollectionWrapperItemRemoved(PlaylistEntry entry) {
			LogEntryEvent(entry, "REMOVED");

			entry.IsSelected = false;

			if (entry.WantsToBeVisible && !entry.IsHiddenSectionHeader) {
				Playlist.HandleVisibleChildAddedOrRemoved(entry.Parent, false);
			}

			FirePropertyChanged("PlayingStatus");

			carouselDuration -= DurationAsDouble(entry.Model.Duration);
			FirePropertyChanged("CarouselDuration");

			// don't throw away entry if we are moving it
			if (Playlist.MseConnection.MseConnectionModel.CurrentEvent == VdomEventType.moved) {
				cachedEntry = entry;
			}
			else {
				entry.Dispose();
			}
		}

		private void CollectionWrapperItemMoved(PlaylistEntry entry) {
			LogEntryEvent(entry, "MOVED");
		}

		/// <summary>
		/// Writes a verbose trace only when a tracer exists and the playlist is complete. Empty
		/// optional parts are left out, for example "PlaylistEntry ADDED: 'Intro' [e1] (Instance
		/// ID: 7, Parent Name: g, Sibling Count: 3, Index: 0)". The entry must have a parent at
		/// this point.
		/// </summary>
		private void LogEntryEvent(PlaylistEntry entry, string action) {
			if (Playlist.EntryOperationTracer != null && Playlist.IsComplete) {
				var sb = new StringBuilder();
				sb.Append("PlaylistEntry ");
				sb.Append(action);
				sb.Append(": ");
				if (!string.IsNullOrEmpty(entry.Description)) {
					sb.Append("'");
					sb.Append(entry.Description);
					sb.Append("' ");
				}
				sb.Append("[");
				sb.Append(entry.Name);
				sb.Append("] (");
				if (!string.IsNullOrEmpty(entry.Model.ObjectId)) {
					sb.Append("Object ID: ");
					sb.Append(entry.Model.ObjectId);
					sb.Append(", ");
				}
				if (!string.IsNullOrEmpty(entry.InstanceId)) {
					sb.Append("Instance ID: ");
					sb.Append(entry.InstanceId);
					sb.Append(", ");
				}
				string cachedEntryName = cachedEntry == null ? null : cachedEntry.Name;
				if (!string.IsNullOrEmpty(cachedEntryName)) {
					sb.Append("Cached Entry Name: ");
					sb.Append(cachedEntryName);
					sb.Append(", ");
				}
				int entryElementsCount = entry.Elements != null ? entry.Elements.Count : 0;
				if (entryElementsCount > 0) {
					sb.Append("Child Count: ");
					sb.Append(entryElementsCount);
					sb.Append(", ");
				}
				sb.Append("Parent Name: ");
				sb.Append(entry.Parent.Name);
				sb.Append(", ");
				sb.Append("Sibling Count: ");
				sb.Append(entry.Parent.Elements.Count);
				sb.Append(", ");
				sb.Append("Index: ");
				sb.Append(entry.Index);
				sb.Append(")");

				Playlist.EntryOperationTracer.TraceEvent(TraceEventType.Verbose, 0, sb.ToString());
			}
		}

		/// <summary>
		/// A channel change on the model is pushed down so every child recomputes and re-raises its
		/// channel state.
		/// </summary>
		private void EntryGroupPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "Channel") {
				UpdateChannels();
			}
		}
	}
}
