/*
 * Builds the playlist control's commands from one controller view model, pairing each action on
 * vm.Playlist or on the view model with a can-execute predicate. The predicates are composed from
 * small private checks: a profile is set, a single entry is selected, that entry has no channel
 * warning, playout is not disabled, and the entry supports the named schedule command. Selection
 * is read through GetSelectedEntry, which yields an entry only when exactly one item is selected,
 * so every check built on it fails for zero or several selected items. Removal and rename add
 * their own confirmation and permission logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.Playlist;
using Selroto.Mse.Utils;

namespace Selroto.Mse.Controls.Wpf.Playlist.Commands
{
    public class PlaylistCommands : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The lambdas read vm.Playlist each time they run or are queried, not once at
        /// construction, so they follow whatever playlist the view model holds at that moment.
        /// </summary>
        private readonly PlaylistControllerViewModel vm;

        public PlaylistCommands(PlaylistControllerViewModel pcvm)
        {
            vm = pcvm;

            #region tortoise commands
            // Both MOS commands require a MOS playlist and split on MosMetaData.Active, so at most
            // one of Request and Release is enabled at a time.
            MosRequest = new RelayCommand(_ => vm.Playlist.MosRequest(),
                _ => vm.Playlist.PlaylistType == PlaylistType.Mos && !vm.Playlist.MosMetaData.Active);
            MosRelease = new RelayCommand(_ => vm.Playlist.MosRelease(),
                _ => vm.Playlist.PlaylistType == PlaylistType.Mos && vm.Playlist.MosMetaData.Active);
            // The parameter is the search text. The "as string" cast turns a non-string parameter
            // into null, which disables the command, as does an empty playlist.
            FindNext =
                new RelayCommand(p => vm.Playlist.DoFindNext(p as string, false, true),
                    p => (vm.Playlist.Elements.Count > 0 && !string.IsNullOrEmpty(p as string)));
            FindPrevious =
                new RelayCommand(p => vm.Playlist.DoFindPrevious(p as string, true),
                    p => (vm.Playlist.Elements.Count > 0 && !string.IsNullOrEmpty(p as string)));
            // Activation is refused once the playlist is active in the current profile, while Deactivate
            // accepts active in the current or in another profile.
            Activate = new RelayCommand(ExecuteActivate, p => HasProfile() && vm.Playlist.PlaylistProfileStatus != PlaylistProfileStatus.ActiveInCurrent);
            Deactivate = new RelayCommand(_ => vm.Playlist.Deactivate(),
                    _ => (vm.Playlist.PlaylistProfileStatus == PlaylistProfileStatus.ActiveInCurrent
                        || vm.Playlist.PlaylistProfileStatus == PlaylistProfileStatus.ActiveInOther));
            // Initialize and CleanupChannels are refused for local playlists, and both also need a
            // profile and enabled playout.
            Initialize = new RelayCommand(_ => vm.Playlist.Initialize(),
                _ => NotLocal() && HasProfile() && !vm.Playlist.DisablePlayout);
            // The && chain runs OneSelected first, so GetSelectedEntry() is non-null by the time
            // IsElement is read. The playout predicates below rely on the same ordering.
            InitializeElement = new RelayCommand(_ => vm.Playlist.InitializeElement(GetSelectedEntry()),
                _ => OneSelected() && HasProfile() && GetSelectedEntry().IsElement && !vm.Playlist.DisablePlayout);
            InitializeSelected =
                new RelayCommand(_ => vm.Playlist.InitializeSelected(),
                    _ => HasProfile() && vm.Playlist.SelectedItems.Count > 0 && !vm.Playlist.DisablePlayout);
            InitializeOnChannel =
                new RelayCommand(p => vm.Playlist.InitializeOnChannel(p as string),
                    _ => HasProfile() && !vm.Playlist.DisablePlayout);
            CleanupChannels = new RelayCommand(_ => vm.Playlist.CleanChannels(),
                _ => NotLocal() && HasProfile() && !vm.Playlist.DisablePlayout);
            // The group commands accept zero or one selected item. With zero, GetSelectedEntry()
            // yields null and CreateAndAddGroup receives null as its first argument. They are
            // refused when the single selected entry sits inside a video composite group.
            AddGroup = new RelayCommand(_ => vm.Playlist.CreateAndAddGroup(GetSelectedEntry(), null, null, null, null),
                    _ => (!vm.Playlist.IsReadOnly && vm.Playlist.SelectedItems.Count < 2 && !IsInsideVideoCompositeGroup()));
            AddRelativeGroup = new RelayCommand(_ => vm.Playlist.CreateAndAddGroup(GetSelectedEntry(), null, "Clip", "relative", null),
                    _ => (!vm.Playlist.IsReadOnly && vm.Playlist.SelectedItems.Count < 2 && !IsInsideVideoCompositeGroup()));
            // Each execution makes a new GUID and wraps its default hyphenated text in braces,
            // giving a 38-character string.
            AddShowGroup = new RelayCommand(_ => vm.Playlist.CreateAndAddGroup(GetSelectedEntry(), "{" + Guid.NewGuid().ToString() + "}", null, null, presentation: "group"),
                    _ => (!vm.Playlist.IsReadOnly && vm.Playlist.SelectedItems.Count < 2 && !IsInsideVideoCompositeGroup()));
            RemoveSelectedItems =
                new RelayCommand(ExecuteRemoveSelectedItems, _ => CanExecuteRemove());
            RenameSelectedItem = new RelayCommand(ExecuteRename, CanExecuteRename);
            // Enable and Disable split on HasChannelAllocation, so only one of them is enabled at
            // a time.
            EnableChannelAllocator = new RelayCommand(_ => vm.Playlist.SetChannelAllocatorState(true),
                _ => HasProfile() && !vm.Playlist.HasChannelAllocation);
            DisableChannelAllocator = new RelayCommand(_ => vm.Playlist.SetChannelAllocatorState(false),
                _ => HasProfile() && vm.Playlist.HasChannelAllocation);
            ToggleSectionHeaders = new RelayCommand(_ => vm.Playlist.HideSectionHeads = !vm.Playlist.HideSectionHeads);
            // The predicate admits only a single selected PlaylistVideoCompositeGroup, and the
            // cast in the action relies on that.
            EditCompositeVideo = new RelayCommand(_ => vm.FireOpenEditCompositeVideoEditorEvent((PlaylistVideoCompositeGroup)GetSelectedEntry()),
                _ => OneSelected() && GetSelectedEntry() is PlaylistVideoCompositeGroup);
            OpenEffectsDialog = new RelayCommand(_ => vm.OpenEffectsDialog(),
                _ => NotLocal());
            // HasNoChannelWarning requires a single selected entry without a channel warning.
            // Take, Out, Cut, Continue and Update use it, while Read, Cue, CueB2B and the video
            // commands do not. Read, Update and StopVideo also skip the DisablePlayout check.
            Take = new RelayCommand(_ => vm.Playlist.Take(GetSelectedEntry()),
                _ => (OneSelected() && HasProfile() && HasNoChannelWarning() && GetSelectedEntry().SupportsScheduleCommand("take") && !vm.Playlist.DisablePlayout));
            Read = new RelayCommand(_ => vm.Playlist.Read(GetSelectedEntry()),
                _ => (OneSelected() && HasProfile() && GetSelectedEntry().SupportsScheduleCommand("read")));
            // When restrictions exist, the flag that matches the list kind decides. For a pagelist
            // with DirectTakeOutFromPagelist set to true, Out is disabled. When UserRestrictions
            // is null, Out is not restricted.
            Out = new RelayCommand(_ => vm.Playlist.Out(GetSelectedEntry()),
                _ =>
                (OneSelected()
                && HasProfile()
                && HasNoChannelWarning()
                && GetSelectedEntry().SupportsScheduleCommand("out")
                && !vm.Playlist.DisablePlayout
                // check user restrictions
                && (vm.Playlist.UserRestrictions == null
                || !(vm.Playlist.IsPagelist ? vm.Playlist.UserRestrictions.DirectTakeOutFromPagelist : vm.Playlist.UserRestrictions.DirectTakeOutFromPlaylist))));
            Cut = new RelayCommand(_ => vm.Playlist.Cut(GetSelectedEntry()),
                _ => (OneSelected() && HasProfile() && HasNoChannelWarning() && GetSelectedEntry().SupportsScheduleCommand("cut") && !vm.Playlist.DisablePlayout));
            Continue = new RelayCommand(_ => vm.Playlist.Continue(GetSelectedEntry()),
                _ => (OneSelected() && HasProfile() && HasNoChannelWarning() && GetSelectedEntry().SupportsScheduleCommand("continue") && !vm.Playlist.DisablePlayout));
            // CueB2B checks the entry's support for "cue_append" rather than "cue".
            CueB2B = new RelayCommand(_ => vm.Playlist.CueB2B(GetSelectedEntry()),
                _ => (OneSelected() && HasProfile() && GetSelectedEntry().SupportsScheduleCommand("cue_append") && !vm.Playlist.DisablePlayout));
            Cue = new RelayCommand(c => vm.Playlist.SchedulePlayoutCommand(GetSelectedEntry(), "cue"),
                _ => (OneSelected() && HasProfile() && GetSelectedEntry().SupportsScheduleCommand("cue") && !vm.Playlist.DisablePlayout));
            Update = new RelayCommand(_ => vm.Playlist.Update(GetSelectedEntry()),
                _ => (OneSelected() && HasProfile() && HasNoChannelWarning() && GetSelectedEntry().SupportsScheduleCommand("update")));
            // The entry checked here is the last locally taken one, but HasNoChannelWarning still
            // requires a single selected entry without a warning. Both conditions must hold.
            UpdateLastLocallyTaken = new RelayCommand(_ => ExecuteUpdateLastLocallyTaken(),
                _ => (HasProfile() && HasNoChannelWarning() && (GetLastLocallyTakenEntry() != null) && (GetLastLocallyTakenEntry().SupportsScheduleCommand("update"))));
            PrepareVideo = new RelayCommand(c => vm.Playlist.SchedulePlayoutCommand(GetSelectedEntry(), "prepare"),
                _ => (OneSelected() && HasProfile() && GetSelectedEntry().SupportsScheduleCommand("prepare") && !vm.Playlist.DisablePlayout));
            PauseVideo = new RelayCommand(c => vm.Playlist.SchedulePlayoutCommand(GetSelectedEntry(), "pause"),
                _ => (OneSelected() && HasProfile() && GetSelectedEntry().SupportsScheduleCommand("pause") && !vm.Playlist.DisablePlayout));
            StopVideo = new RelayCommand(c => vm.Playlist.SchedulePlayoutCommand(GetSelectedEntry(), "stop"),
                _ => (OneSelected() && HasProfile() && GetSelectedEntry().SupportsScheduleCommand("stop")));
            // The schedule command name comes from the parameter, and a non-string parameter
            // arrives as null. Unlike the named commands, this predicate does not ask whether the
            // entry supports the command.
            ScheduleVizCommandOnSelectedEntry =
                new RelayCommand(c => vm.Playlist.SchedulePlayoutCommand(GetSelectedEntry(), c as string), _ => (OneSelected() && HasProfile() && !vm.Playlist.DisablePlayout));
            SetExternalCursor = new RelayCommand(_ => vm.Playlist.SetExternalCursor(GetSelectedEntry()),
                _ => (OneSelected() && HasProfile()));
            ClearExternalCursor = new RelayCommand(_ => vm.Playlist.ClearExternalCursor(), _ => (HasProfile()));
            // The carousel commands leave enablement wholly to the playlist's CanStart, CanPause
            // and CanStop flags.
            StartPlaylistCarousel = new RelayCommand(_ => vm.Playlist.StartCarousel(), _ => vm.Playlist.CanStart);
            PausePlaylistCarousel = new RelayCommand(_ => vm.Playlist.PauseCarousel(), _ => vm.Playlist.CanPause);
            StopPlaylistCarousel = new RelayCommand(_ => vm.Playlist.StopCarousel(), _ => vm.Playlist.CanStop);
            SchedulePlaylist = new RelayCommand(_ => vm.Playlist.SchedulePlaylist(),
                _ => HasProfile() && !vm.Playlist.DisablePlayout);
            StopPlaylist = new RelayCommand(_ => vm.Playlist.StopPlaylist(),
                _ => HasProfile() && !vm.Playlist.DisablePlayout);
            #endregion

            #region local commands
            // The local commands only change the view, so most of them need nothing more than a
            // non-empty playlist.
            ExpandAll = new RelayCommand(_ => vm.Playlist.DoExpandAll(), _ => HasElements());
            CollapseAll = new RelayCommand(_ => vm.Playlist.DoCollapseAll(), _ => HasElements());
            // Each selection command passes SelectEntries a predicate on each entry, starting from
            // InvisibleRoot. SelectAll passes a constant true and SelectNone a constant false.
            SelectAll =
                new RelayCommand(_ => vm.Playlist.SelectEntries(e => true, vm.Playlist.InvisibleRoot),
                    _ => HasElements());
            // The predicate negates each entry's current IsSelected, so the selected and
            // unselected entries swap.
            SelectInverse = new RelayCommand(_ => vm.Playlist.SelectEntries(e => !e.IsSelected, vm.Playlist.InvisibleRoot),
                    _ => HasElements());
            SelectNone =
                new RelayCommand(_ => vm.Playlist.SelectEntries(e => false, vm.Playlist.InvisibleRoot),
                    _ => HasElements());
            SelectElementAfterLastLocallyTaken = new RelayCommand(_ => vm.Playlist.SelectElementAfterLastLocallyTaken(false),
                    _ => (HasElements() && GetLastLocallyTakenEntry() != null));
            SelectNextReady = new RelayCommand(_ => vm.Playlist.SelectNextReady(false), _ => HasElements());
            SelectPreviousReady = new RelayCommand(_ => vm.Playlist.SelectPreviousReady(false), _ => HasElements());
            ReloadThumbnail = new RelayCommand(_ => GetSelectedEntry().ReloadThumbnail(), _ => OneSelected());
            ReloadAllThumbnails = new RelayCommand(_ => vm.Playlist.ReloadThumbnails(vm.Playlist.InvisibleRoot));
            // Enabled only when a single selected entry has a non-empty ThumbnailErrorHint, so the
            // clipboard is never given null or empty text.
            CopyThumbnailError = new RelayCommand(_ => Clipboard.SetText(GetSelectedEntry().ThumbnailErrorHint),
                _ => OneSelected() && !string.IsNullOrEmpty(GetSelectedEntry().ThumbnailErrorHint));
            // The action does nothing. The command exists for its can-execute state, which is true
            // when the single selected entry is a video or a video composite.
            IsSelectedVideo = new RelayCommand(_ => { }, _ => OneSelected() && (GetSelectedEntry().IsVideo || GetSelectedEntry().IsVideoComposite));
            // The command needs a filter manager whose visibility filter is not null or empty by
            // GenericFilterViewModel's test.
            EditFilter = new RelayCommand(_ => vm.EditFilter(), _ => vm.FilterManager != null && !Filter.ViewModel.GenericFilterViewModel.IsNullOrEmpty(vm.FilterManager.VisibilityFilter));
            OpenVdomConfig = new RelayCommand(_ => vm.OpenSelectedEntryInVdomConfig(), _ => OneSelected());
            OpenVdcpConfiguration = new RelayCommand(_ => vm.OpenVdcpConfiguration(), _ => NotLocal());
            #endregion
        }

        public ICommand OpenVdomConfig { get; private set; }
        public ICommand OpenEffectsDialog { get; private set; }
        public ICommand IsSelectedVideo { get; private set; }
        public ICommand CopyThumbnailError { get; private set; }
        public ICommand ReloadThumbnail { get; private set; }
        public ICommand ReloadAllThumbnails { get; private set; }
        public ICommand ExpandAll { get; private set; }
        public ICommand CollapseAll { get; private set; }
        public ICommand MosRequest { get; private set; }
        public ICommand MosRelease { get; private set; }
        public ICommand FindNext { get; private set; }
        public ICommand FindPrevious { get; private set; }
        public ICommand Activate { get; private set; }
        public ICommand Deactivate { get; private set; }
        public ICommand Initialize { get; private set; }
        public ICommand InitializeElement { get; private set; }
        public ICommand InitializeSelected { get; private set; }
        public ICommand InitializeOnChannel { get; private set; }
        public ICommand CleanupChannels { get; private set; }
        public ICommand AddGroup { get; private set; }
        public ICommand AddShowGroup { get; private set; }
        public ICommand AddRelativeGroup { get; private set; }
        public ICommand RemoveSelectedItems { get; private set; }
        public ICommand RenameSelectedItem { get; private set; }
        public ICommand EnableChannelAllocator { get; private set; }
        public ICommand DisableChannelAllocator { get; private set; }
        public ICommand ToggleSectionHeaders { get; private set; }
        public ICommand EditCompositeVideo { get; private set; }
        public ICommand ScheduleVizCommandOnSelectedEntry { get; private set; }
        public ICommand Take { get; private set; }
        public ICommand Read { get; private set; }
        public ICommand Out { get; private set; }
        public ICommand Cut { get; private set; }
        public ICommand CueB2B { get; private set; }
        public ICommand PrepareVideo { get; private set; }
        public ICommand Cue { get; private set; }
        public ICommand Update { get; private set; }
        public ICommand UpdateLastLocallyTaken { get; private set; }
        public ICommand PauseVideo { get; private set; }
        public ICommand StopVideo { get; private set; }
        public ICommand Continue { get; private set; }
        public ICommand SetExternalCursor { get; private set; }
        public ICommand ClearExternalCursor { get; private set; }
        public ICommand StartPlaylistCarousel { get; private set; }
        public ICommand PausePlaylistCarousel { get; private set; }
        public ICommand StopPlaylistCarousel { get; private set; }
        public ICommand SchedulePlaylist { get; private set; }
        public ICommand StopPlaylist { get; private set; }
        /// <summary>
        /// SelectAll and SelectNone have public setters that go through Set with the property name.
        /// The other commands are assigned once in the constructor.
        /// </summary>
        private ICommand selectAll;

        public ICommand SelectAll
        {
            get { return selectAll; }
            set { Set(ref selectAll, value, "SelectAll"); }
        }

        private ICommand selectNone;

        public ICommand SelectNone
        {
            get { return selectNone; }
            set { Set(ref selectNone, value, "SelectNone"); }
        }

        public ICommand SelectElementAfterLastLocallyTaken { get; private set; }
        public ICommand SelectNextReady { get; private set; }
        public ICommand SelectPreviousReady { get; set; }
        public ICommand SelectInverse { get; private set; }
        public ICommand EditFilter { get; private set; }
        public ICommand OpenVdcpConfiguration { get; private set; }

        /// <summary>
        /// A null entry cannot be renamed. Otherwise the entry must be writable, must not be a
        /// pilot data element, and must be enabled.
        /// </summary>
        private static bool CanRenameEntry(PlaylistEntry item)
        {
            if (item == null) return false;
            return !item.IsReadOnly && !item.IsPilotDataElement && item.IsEnabled;
        }

        private bool NotLocal()
        {
            return !vm.Playlist.IsLocal;
        }

        /// <summary>
        /// This is true only for exactly one selected item, because GetSelectedEntry returns null
        /// otherwise.
        /// </summary>
        private bool OneSelected()
        {
            return GetSelectedEntry() != null;
        }

        private bool HasProfile()
        {
            return vm.Playlist.CurrentProfile != null;
        }

        /// <summary>
        /// This also requires a single selection, so any predicate using it is false for zero or
        /// several selected items.
        /// </summary>
        private bool HasNoChannelWarning()
        {
            return (OneSelected() && !GetSelectedEntry().ChannelWarning);
        }

        private bool HasElements()
        {
            return vm.Playlist.Elements.Count > 0;
        }

        private PlaylistEntry GetSelectedEntry()
        {
            // The count check comes first. With two items selected this returns null even though
            // LastSelectedItem is set.
            return vm.Playlist.SelectedItems.Count == 1 ? (PlaylistEntry) vm.Playlist.LastSelectedItem : null;
        }

        private PlaylistEntry GetLastLocallyTakenEntry()
        {
            return vm.Playlist.GetLastLocallyTakenEntry();
        }

        private void ExecuteActivate(object param)
        {
            vm.Playlist.Activate();
        }

        private bool IsInsideVideoCompositeGroup()
        {
            // Checking the count before reading Parent keeps GetSelectedEntry() from being
            // dereferenced when it is null. With zero or several selected items the result is
            // false, so the group commands are not blocked by it.
            return vm.Playlist.SelectedItems.Count == 1 ? GetSelectedEntry().Parent is PlaylistVideoCompositeGroup : false;
        }

        /// <summary>
        /// The parameter skips the confirmation only when it is a boxed true. Null, false or any
        /// non-bool shows the dialog, and on Cancel the focus goes back to the selected entry.
        /// </summary>
        private void ExecuteRemoveSelectedItems(object force)
        {
            bool userSaysYes = false;
            if (force is bool)
                userSaysYes = (bool)force;
            if (userSaysYes || UserAllowRemove())
            {
                vm.Playlist.DeleteSelectedItems();
            }
            else
                vm.Playlist.FocusOnSelectedEntry();
        }

        /// <summary>
        /// The read-only, null and empty checks run before the cast, so CanDelete is only asked
        /// about a non-empty selection of a writable playlist.
        /// </summary>
        private bool CanExecuteRemove()
        {
            if (vm.Playlist.IsReadOnly)
                return false;

            if (vm.Playlist.SelectedItems == null)
                return false;

            if (vm.Playlist.SelectedItems.Count == 0)
                return false;

            IEnumerable<PlaylistEntry> selection = vm.Playlist.SelectedItems.Cast<PlaylistEntry>();

            return vm.Playlist.CanDelete(selection);
        }

        private bool UserAllowRemove()
        {
            if (vm.Playlist.SelectedItems.Count == 0)
            {
                return false;
            }
            // The number shown comes from CountSelectedForDeletion rather than from
            // SelectedItems.Count.
            int numItemsToDelete = vm.Playlist.CountSelectedForDeletion();

            string message = "You are about to delete {0} item(s).";
            // The extra warning starts above 2000. For example, 2001 items gives "You are about to
            // delete 2001 item(s). This may take some time and affect other clients as well."
            if (numItemsToDelete > 2000)
            {
                message += " This may take some time and affect other clients as well.";
            }
            return MessageBox.Show(String.Format(message, numItemsToDelete), "Remove items?", MessageBoxButton.OKCancel) ==
            MessageBoxResult.OK;
        }

        /// <summary>
        /// This works in two modes. A single PlaylistEntry parameter is checked directly. Anything
        /// else is treated as a collection of tree nodes, falling back to the current selection,
        /// and each member is checked.
        /// </summary>
        private bool CanExecuteRename(object param)
        {
            if (param is PlaylistEntry)
            {
                var pEntry = param as PlaylistEntry;
                if (pEntry!=null && ((pEntry.Playlist == null) || pEntry.Playlist.IsReadOnly))
                    return false;
                // In a pagelist the entry must also allow page property changes.
                if ((pEntry != null) && pEntry.Playlist.IsPagelist && !pEntry.CanModifyPageProperty)
                    return false;
                return CanRenameEntry(pEntry);
            }
            // Each member is cast to PlaylistEntry and passed back into this method, so it goes
            // through the single-entry branch. An empty or null collection gives false.
            ICollection<ITreeNode> list = param as ICollection<ITreeNode> ?? vm.Playlist.SelectedItems;
            return list != null && list.Count > 0 && list.Cast<PlaylistEntry>().All(CanExecuteRename);
        }

        private void ExecuteRename(object param)
        {
            // Permission is checked again here, so the command declines to act even when executed
            // without a prior CanExecute query.
            if (CanExecuteRename(param))
            {
                ICollection<ITreeNode> list = param as ICollection<ITreeNode> ?? vm.Playlist.SelectedItems;
                if (list != null && list.Count > 0)
                    foreach (var entry in list.OfType<PlaylistEntry>())
                    {
                        if (entry != null)
                        {
                            entry.IsInEditMode = true;
                            break;
                        }
                    }
            }
        }

        private void ExecuteUpdateLastLocallyTaken()
        {
            // The entry is fetched again at execution time and checked for null, because it can
            // differ from the one seen when CanExecute ran.
            var entry = GetLastLocallyTakenEntry();
            if (entry != null)
                vm.Playlist.Update(entry);
        }
    }
}
