/*
 * Keeps name-keyed indexes of a playlist's pages and groups, and uses them to rename, copy, drop,
 * cut and protect entries. Assigning Show walks the tree from its invisible root and subscribes to
 * every group's Elements collection and to each indexed entry's property events, so later adds,
 * removes and renames update both dictionaries. Copy and drop preparation pick free names with
 * GetNextAvailableName and reserve them in reservedPageNames; InsertEntry clears a reservation
 * when the page arrives and then raises AfterInsertEntry. Deletions requested by the show are
 * filtered through EntryIsProtectedFromDeletion before they happen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.DragDrop;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Show
{
    public class PageList
    {
        /// <summary>
        /// Keyed by PageName, so lookups from strings go through PageName equality rather than
        /// plain string equality. Each value is the first entry indexed under that name; later
        /// duplicates are logged and not stored.
        /// </summary>
        private readonly Dictionary<PageName, PlaylistEntry> pages;
        private Playlist.Playlist show;
        /// <summary>
        /// Holds names handed out for copies or drops whose pages have not arrived yet.
        /// GetNextAvailableName treats them as taken, and InsertEntry removes one once its page is
        /// indexed.
        /// </summary>
        private HashSet<PageName> reservedPageNames = new HashSet<PageName>();

        /// <summary>
        /// Assigning Show through the property indexes the whole tree and subscribes to it before
        /// the playlist is flagged as a page list.
        /// </summary>
        public PageList(Playlist.Playlist show)
        {
            pages = new Dictionary<PageName, PlaylistEntry>();
            Groups = new Dictionary<string, PlaylistEntry>();

            // Must follow the dictionary setup, because the Show setter fills both dictionaries
            // through InsertEntry.
            Show = show;
            show.IsPagelist = true;
        }

        /// <summary>
        /// Leaves show null, so Show has to be assigned before CutEntries, clipboard ordering or
        /// any insert that reads show.InvisibleRoot is used.
        /// </summary>
        public PageList()
        {
            pages = new Dictionary<PageName, PlaylistEntry>();
            Groups = new Dictionary<string, PlaylistEntry>();
        }

        public event PropertyChangedEventHandler PagePropertyChanged;
        public event EventHandler<ConflictingPageRenameEventArgs> ConflictingPageRenameEvent;
        public event NotifyPropertyChangedBase.CoercePropertyChangedEventHandler CoercePageRenamedEvent;
        public event EventHandler<CancellableInsertEventArgs> AboutToInsertEntry;
        public event EventHandler<InsertEventArgs> AfterInsertEntry;

        public Playlist.Playlist Show
        {
            get { return show; }
            set
            {
                // The old show is unhooked and its whole tree removed from the indexes first, so
                // its later events cannot change this list and its names stop counting as taken.
                if (show != null)
                {
                    show.CopyEntry -= OnCopyEntry;
                    show.XmlEntryDropped -= OnXmlEntryDropped;
                    show.AboutToDeleteEntries -= OnAboutToDeleteEntries;
                    // Removing the invisible root removes every group and page below it
                    // recursively.
                    RemoveEntry(show.InvisibleRoot);
                }

                show = value;

                if (show == null)
                {
                    // With a null show the list stays empty and no events are subscribed.
                    return;
                }
                // The invisible root itself is never added to Groups, but its Elements collection
                // is watched so top-level changes are seen.
                InsertEntry(show.InvisibleRoot);

                show.CopyEntry += OnCopyEntry;
                show.AboutToDeleteEntries += OnAboutToDeleteEntries;
                show.XmlEntryDropped += OnXmlEntryDropped;
            }
        }

        public IEnumerable<string> PageNames
        {
            // Yields each entry's Page value rather than the dictionary key. It is evaluated
            // lazily, so it reflects the dictionary at enumeration time.
            get { return pages.Select(e => e.Value.Page); }
        }

        public ICollection<PlaylistEntry> Pages
        {
            // A live view of the dictionary values, not a copy.
            get { return pages.Values; }
        }

        public int PageCount
        {
            get { return pages.Count; }
        }

        /// <summary>
        /// Keyed by the group's Name with ordinary string equality; the UI name is the group's
        /// Description, which is searched separately.
        /// </summary>
        public Dictionary<string, PlaylistEntry> Groups { get; private set; }

        /// <summary>
        /// Checks run in a fixed order and the first match supplies the reason: a Finished page, an
        /// element under a locked parent, a locked group, then a group holding a finished page. Any
        /// other non-group entry is deletable and reason stays null.
        /// </summary>
        public static bool EntryIsProtectedFromDeletion(PlaylistEntry entry, out string reason)
        {
            reason = null;
            if (entry.PageStatus == "Finished")
            {
                reason = String.Format("Cannot delete the page {0}, because its page status is Finished.", entry.Page);
                return true;
            }

            // An element is blocked by its parent's lock even when the element itself is not
            // checked for a lock.
            if (entry.IsElement && entry.Parent.IsLocked)
            {
                reason = String.Format("Cannot delete the page {0}, because the parent group is locked.", entry.Page);
                return true;
            }

            if (!entry.IsGroup)
            {
                return false;
            }

            // The cast depends on IsGroup being true only for PlaylistGroup instances.
            var group = (PlaylistGroup)entry;
            if (group.IsLocked)
            {
                reason = String.Format("Cannot delete the group {0}, because it is locked.", entry.Description);
                return true;
            }

            PlaylistEntry finishedPage;
            // ContainsFinishedPages reports one finished page, which is named in the message.
            if (group.ContainsFinishedPages(out finishedPage))
            {
                reason = String.Format("Cannot delete the group {0}, because it contains a finished page ({1}).",
                    entry.Description, finishedPage.Name);
                return true;
            }

            return false;
        }

        public PlaylistEntry FindPage(string name)
        {
            // The name is wrapped in a PageName so the lookup uses the same equality as the
            // dictionary keys. The method returns null when no page matches.
            var pageName = new PageName(name);

            PlaylistEntry entry;
            return pages.TryGetValue(pageName, out entry) ? entry : null;
        }

        public string GetPath(string name)
        {
            var pageName = new PageName(name);

            PlaylistEntry entry;
            // An unknown page gives an empty string, never null.
            return (pages.TryGetValue(pageName, out entry)) ? entry.Path : string.Empty;
        }

        public string GetGroupPath(string name, bool nameIsUiName = true)
        {
            // UI names are matched against Description by a linear scan, and the first match in
            // dictionary order wins. Otherwise the name is used as the Groups key. Both branches
            // return an empty string when nothing matches.
            if (nameIsUiName)
            {
                foreach (var entry in Groups)
                {
                    if (entry.Value.Description != name)
                    {
                        continue;
                    }
                    return entry.Value.Path;
                }
                return string.Empty;
            }
            return !Groups.ContainsKey(name) ? string.Empty : Groups[name].Path;
        }

        public void MoveToNumber(int newNumber, IEnumerable<PlaylistEntry> entries)
        {
            // Only elements and videos are renamed, in PageName order, so the lowest current name
            // receives the lowest new number.
            List<PlaylistEntry> relevantEntries = RelevantForNameOperations(entries).OrderBy(e => e.Name, new NameComparer()).ToList();
            // The invariant culture keeps the number as plain digits whatever the current culture
            // is.
            var name = new PageName(newNumber.ToString(CultureInfo.InvariantCulture));

            foreach (PlaylistEntry entry in relevantEntries)
            {
                // The selected entries still occupy their own current names, so
                // GetNextAvailableName steps past them as well as past other pages and reserved
                // names.
                name = GetNextAvailableName(name);

                // Renaming raises Name changes that ElementOnPropertyChanged uses to move the
                // entry's key, so the next iteration sees this name as taken.
                entry.Name = name.ToString();
                // The next entry starts one step past the name just assigned instead of at the
                // start number again.
                name = name.DeriveByOffset(1);
            }
        }

        public void CopyToNumber(int newNumber, IEnumerable<PlaylistEntry> entries)
        {
            // Uses the same naming scheme as MoveToNumber, but the originals keep their names. New
            // names are collected first and the copies are made only after the loop.
            List<PlaylistEntry> relevantEntries = RelevantForNameOperations(entries).OrderBy(e => e.Name, new NameComparer()).ToList();

            var newNamePerEntry = new Dictionary<PlaylistEntry, string>();
            var name = new PageName(newNumber.ToString(CultureInfo.InvariantCulture));
            foreach (PlaylistEntry entry in relevantEntries)
            {
                // Chosen names are not reserved or indexed during this loop; only stepping by one
                // after each entry keeps them apart within the batch.
                name = GetNextAvailableName(name);

                newNamePerEntry[entry] = name.ToString();
                name = name.DeriveByOffset(1);
            }

            CreateCopies(newNamePerEntry);
        }

        public void MoveWithOffset(int offset, IEnumerable<PlaylistEntry> entries)
        {
            IEnumerable<PlaylistEntry> entriesWhichMayCauseOverflow = RelevantForNameOperations(entries);

            var pageNameComparer = new NameComparer();
            // The order prevents collisions inside the selection. For pages 10 and 11 with offset
            // +1, 11 moves to 12 first, then 10 finds 11 free; in ascending order 10 would hit the
            // still-occupied 11 and be skipped. Negative offsets use ascending order for the same
            // reason.
            if (offset > 0)
                entriesWhichMayCauseOverflow = entriesWhichMayCauseOverflow.OrderByDescending(e => e.Name, pageNameComparer);
            else
                entriesWhichMayCauseOverflow = entriesWhichMayCauseOverflow.OrderBy(e => e.Name, pageNameComparer);

            foreach (PlaylistEntry entry in entriesWhichMayCauseOverflow)
            {
                var oldName = new PageName(entry.Name);

                // Entries whose name is not a callup code are skipped without a warning.
                if (!oldName.IsCallupCode)
                {
                    continue;
                }
                PageName newName;

                try
                {
                    // DeriveByOffset throws OverflowException when the result would be invalid;
                    // the warning reports that as a negative name, and the loop moves on to the
                    // next entry.
                    newName = oldName.DeriveByOffset(offset);
                }
                catch (OverflowException)
                {
                    AppLog.Warning(string.Format("Cannot rename page {0} with offset {1}. Negative page names should not be used.",
                        entry.Name, offset));
                    continue;
                }

                // Only indexed pages count as occupied here; reserved names are not checked. A
                // blocked entry keeps its old name and the rest of the batch continues.
                if (pages.ContainsKey(newName))
                {
                    AppLog.Warning(string.Format("Cannot rename page {0} to page {1}. Target page exists.", entry.Name, newName));
                    continue;
                }

                entry.Name = newName.ToString();
            }
        }

        public void CopyWithOffset(int offset, IEnumerable<PlaylistEntry> entries)
        {
            // The originals keep their names, so ascending order is enough and no move order has
            // to be chosen.
            IEnumerable<PlaylistEntry> entriesInInfluenceOfRemoval =
                RelevantForNameOperations(entries).OrderBy(e => e.Name, new NameComparer());

            var newNamesForEntries = new Dictionary<PlaylistEntry, string>();
            foreach (PlaylistEntry entry in entriesInInfluenceOfRemoval)
            {
                var oldName = new PageName(entry.Name);

                if (!oldName.IsCallupCode)
                {
                    continue;
                }
                PageName newName;

                try
                {
                    newName = oldName.DeriveByOffset(offset);
                }
                catch (OverflowException)
                {
                    AppLog.Warning(string.Format("Cannot copy page {0} with offset {1}. Negative page names should not be used.",
                        entry.Name, offset));
                    continue;
                }

                // Targets are checked only against pages already indexed, because copies made in
                // this batch do not exist until CreateCopies runs.
                if (pages.ContainsKey(newName))
                {
                    // A blocked entry is left out of the copy set; the other entries are still
                    // copied.
                    AppLog.Warning(string.Format("Cannot copy page {0} to page {1}. Target page exists.", entry.Name, newName));
                }
                else
                {
                    newNamesForEntries[entry] = newName.ToString();
                }
            }

            CreateCopies(newNamesForEntries);
        }

        /// <summary>
        /// Scans every indexed page once and returns those whose TemplateName is in the set.
        /// firstFinishedPage is the first Finished match in dictionary enumeration order, not in
        /// playlist order.
        /// </summary>
        public List<PlaylistEntry> GetPagesUsingTemplates(IList<string> templateNames, out PlaylistEntry firstFinishedPage)
        {
            // An empty template list returns an empty result and leaves firstFinishedPage null.
            var templateSet = new HashSet<string>(templateNames);
            var result = new List<PlaylistEntry>();
            firstFinishedPage = null;
            if (templateSet.Count == 0)
            {
                return result;
            }

            foreach (var page in pages.Values)
            {
                if (!templateSet.Contains(page.TemplateName))
                {
                    continue;
                }

                if (firstFinishedPage == null && page.PageStatus == "Finished")
                {
                    firstFinishedPage = page;
                }
                result.Add(page);
            }
            return result;
        }

        /// <summary>
        /// Results follow the order of the input names, and a name given twice yields its entry
        /// twice. Names that match nothing are logged and left out.
        /// </summary>
        public IList<PlaylistEntry> GetEntries(IEnumerable<string> names, bool considerGroups = false)
        {
            var playlistEntries = new List<PlaylistEntry>();
            foreach (string name in names)
            {
                PlaylistEntry entry;
                // The non-short-circuit & always runs the page lookup. A found page wins over a
                // group of the same name. Otherwise, when considerGroups is true, the Groups key
                // is tried, and then the Description scan below. With considerGroups false, a
                // missed page leaves entry null.
                if (!pages.TryGetValue(new PageName(name), out entry) & considerGroups && !Groups.TryGetValue(name, out entry))
                {
                    foreach (var ge in Groups)
                    {
                        if (ge.Value.Description == name)
                        {
                            entry = ge.Value;
                            break;
                        }
                    }
                }

                if (entry != null)
                {
                    playlistEntries.Add(entry);
                }
                else
                {
                    AppLog.Warning((considerGroups ? "Cannot find a page or group named " : "Cannot find a page named ") + name);
                }
            }

            return playlistEntries;
        }

        private static IEnumerable<PlaylistEntry> RelevantForNameOperations(IEnumerable<PlaylistEntry> entries)
        {
            // Groups are excluded from renumbering and copying by number; only elements and videos
            // take part.
            return entries.Where(e => e.IsElement || e.IsVideo);
        }

        /// <summary>
        /// Depth-first, pre-order walk that moves each wanted entry from remaining into result, so
        /// result ends up in playlist order. Entries not found in the tree stay in remaining and
        /// are never added.
        /// </summary>
        private static void AddEntriesToList(
            PlaylistEntry traversalRoot, HashSet<PlaylistEntry> remaining, ICollection<PlaylistEntry> result)
        {
            // Only entries whose Elements is not null are descended into.
            foreach (PlaylistEntry entry in traversalRoot.Elements)
            {
                if (remaining.Contains(entry))
                {
                    result.Add(entry);
                    remaining.Remove(entry);
                }

                if (entry.Elements == null)
                {
                    continue;
                }

                AddEntriesToList(entry, remaining, result);
            }
        }

        public bool CopyEntriesToClipboard(
            IEnumerable<string> names, Playlist.Playlist.IClipboardAccess clipboardAccess, out string info)
        {
            // Names may refer to pages or groups. Nothing is deleted, so no protection check is
            // made.
            return CopyToClipboard(GetEntries(names, true), clipboardAccess, out info);
        }

        /// <summary>
        /// The steps run in order: a read-only check, reduction with SmallestCompatibleSubTree, a
        /// protection check that aborts the whole cut at the first protected entry, the clipboard
        /// copy, and finally deletion. A failed copy therefore deletes nothing, and info is null on
        /// success.
        /// </summary>
        public bool CutEntries(IEnumerable<string> names, Playlist.Playlist.IClipboardAccess clipboardAccess, out string info)
        {
            if (Show.IsReadOnly)
            {
                info = "Cannot cut pages from read-only show.";
                return false;
            }

            IList<PlaylistEntry> entries = Playlist.Playlist.SmallestCompatibleSubTree(GetEntries(names, true));
            if (entries.Count == 0)
            {
                info = "No pages/groups to cut.";
                return false;
            }

            foreach (PlaylistEntry entry in entries)
            {
                if (EntryIsProtectedFromDeletion(entry, out info))
                {
                    return false;
                }
            }

            if (!CopyToClipboard(entries, clipboardAccess, out info))
            {
                return false;
            }
            Show.DeleteItems(entries);
            return true;
        }

        /// <summary>
        /// Handles the show's AboutToDeleteEntries by removing protected entries from the caller's
        /// list in place and logging each reason as an error. The removals are collected first so
        /// the list is not changed while it is being enumerated.
        /// </summary>
        private static void OnAboutToDeleteEntries(IList<PlaylistEntry> entries)
        {
            var toRemove = new List<PlaylistEntry>();
            foreach (PlaylistEntry entry in entries)
            {
                string reason;
                if (!EntryIsProtectedFromDeletion(entry, out reason))
                {
                    continue;
                }
                toRemove.Add(entry);
                AppLog.Error(reason);
            }

            foreach (PlaylistEntry entry in toRemove)
            {
                entries.Remove(entry);
            }
        }

        /// <summary>
        /// Any exception from building or placing the drag object becomes info and a false result.
        /// </summary>
        private static bool CopyToClipboard(
            IEnumerable<PlaylistEntry> entries, Playlist.Playlist.IClipboardAccess clipboardAccess, out string info)
        {
            try
            {
                clipboardAccess.CopyDragObjectToClipboard(
                    DragDropObjectCreator.PlaylistDragObjectFromEntries(entries, DragDropOperation.Copy));
                info = null;
                return true;
            }
            catch (Exception ex)
            {
                info = ex.Message;
            }
            return false;
        }

        private ICollection<PlaylistEntry> GetEntriesOrderedByPlaylistPosition(IEnumerable<PlaylistEntry> entries)
        {
            // The HashSet removes duplicates. A single entry is returned as is, without checking
            // that it lies in Show's tree, while two or more are ordered by walking the tree from
            // the invisible root.
            var remaining = new HashSet<PlaylistEntry>(entries);
            var result = new List<PlaylistEntry>(remaining.Count);
            if (remaining.Count == 1)
            {
                result.Add(remaining.FirstOrDefault());
            }
            if (remaining.Count <= 1)
            {
                return result;
            }

            AddEntriesToList(Show.InvisibleRoot, remaining, result);
            return result;
        }

        /// <summary>
        /// Each copy is created beside its original, at the original's path with the last level
        /// replaced by the chosen name. The copies are made in playlist order through the original
        /// entry's own playlist connection.
        /// </summary>
        private void CreateCopies(Dictionary<PlaylistEntry, string> newNamesForEntries)
        {
            foreach (var entry in GetEntriesOrderedByPlaylistPosition(newNamesForEntries.Keys))
            {
                entry.Playlist.MseConnection.MseConnectionModel.CopyTo(entry.Path,
                    entry.Path.RemoveLastPathLevel().AddPath(newNamesForEntries[entry]), Where.After, string.Empty);
            }
        }

        private void OnXmlEntryDropped(object sender, Playlist.Playlist.ModifyDropContentEventArgs args)
        {
            if (args.Xml == null)
            {
                return;
            }

            // The snapshot lets a failed preparation undo every reservation made during this drop.
            var savedReservedPageNames = new HashSet<PageName>(reservedPageNames);
            if (!PrepareXmlForDrop(args.Xml.Root, args.RenamedEntries))
            {
                // Clearing Xml cancels the drop. Rename records already added to RenamedEntries
                // are left in place.
                args.Xml = null;
                reservedPageNames = savedReservedPageNames;
            }
        }

        /// <summary>
        /// Rewrites names in the dropped XML recursively. Each page gets a free name that is then
        /// reserved, so a later page in the same drop skips it; two pages both named 10 cannot end
        /// up with the same name. The result is false as soon as an AboutToInsertEntry handler
        /// cancels a page.
        /// </summary>
        private bool PrepareXmlForDrop(XElement root, Collection<Playlist.Playlist.RenameInfo> renamedItems)
        {
            string nodeType = root.Name.LocalName;
            XAttribute nameAttr = root.Attribute("name");
            // A node without a name attribute starts from its element's local name.
            string currentName = nameAttr != null ? nameAttr.Value : nodeType;

            if (nodeType != "group")
            {
                // The name already written in the XML is kept when it is neither indexed nor
                // reserved.
                PageName newPageName = GetNextAvailableName(new PageName(currentName));
                string newPageNameString = newPageName.ToString();
                root.SetAttributeValue("name", newPageNameString);
                if (renamedItems != null && newPageNameString != currentName)
                {
                    renamedItems.Add(new Playlist.Playlist.RenameInfo() {NewName = newPageNameString, OldName = currentName});
                }
                return PrepareInsertOfNewPage(newPageName);
            }

            Guid guid;
            // A group keeps its name only if it is a parseable GUID that no indexed group already
            // uses; otherwise it gets a fresh GUID wrapped in braces.
            if (nameAttr == null || Groups.ContainsKey(currentName) || !Guid.TryParse(currentName, out guid))
            {
                root.SetAttributeValue("name", "{" + Guid.NewGuid() + "}");
            }

            // All stops at the first failing child, so later siblings are neither renamed nor
            // reserved.
            return root.Elements().All(x => PrepareXmlForDrop(x, renamedItems));
        }

        /// <summary>
        /// Returns basePageName unchanged when it is free. Otherwise it steps with NextName until a
        /// name is neither indexed nor reserved.
        /// </summary>
        private PageName GetNextAvailableName(PageName basePageName)
        {
            while (pages.ContainsKey(basePageName) || reservedPageNames.Contains(basePageName))
            {
                basePageName = basePageName.NextName();
            }
            return basePageName;
        }

        #region Group/Page Container

        private void ElementsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replace removes the old items before inserting the new ones, so a replacement with
            // the same name does not look like a duplicate. Move keeps the same entries, and Reset
            // is not acted on.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Replace:
                    foreach (PlaylistEntry entry in e.OldItems)
                    {
                        RemoveEntry(entry);
                    }
                    foreach (PlaylistEntry entry in e.NewItems)
                    {
                        InsertEntry(entry);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (PlaylistEntry entry in e.OldItems)
                    {
                        RemoveEntry(entry);
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (PlaylistEntry entry in e.NewItems)
                    {
                        InsertEntry(entry);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Detaches this list from the entry's events first, so changes to a removed entry no
        /// longer reach the indexes or PagePropertyChanged.
        /// </summary>
        private void RemoveEntry(PlaylistEntry root)
        {
            root.CoercePropertyChanged -= ElementOnCoercePropertyChanged;
            root.PropertyChanged -= ElementOnPropertyChanged;

            if (root is PlaylistGroup)
            {
                RemoveGroup(root);
            }
            else
            {
                RemovePage(root);
            }
        }

        private void RemoveGroup(PlaylistEntry groupEntry)
        {
            // The collection handler is removed before the recursion so the group's children stop
            // being tracked.
            groupEntry.Elements.CollectionChanged -= ElementsOnCollectionChanged;
            foreach (PlaylistEntry child in groupEntry.Elements)
            {
                RemoveEntry(child);
            }

            // The Path check keeps a duplicate-named group that was never indexed from evicting
            // the group that holds the key.
            if (Groups.ContainsKey(groupEntry.Name) && (Groups[groupEntry.Name].Path == groupEntry.Path))
            {
                Groups.Remove(groupEntry.Name);
            }
        }

        private void RemovePage(PlaylistEntry page)
        {
            var pageName = new PageName(page.Name);

            // Same Path check as for groups: only the entry actually stored under the name is
            // removed.
            if (pages.ContainsKey(pageName) && (pages[pageName].Path == page.Path))
            {
                pages.Remove(pageName);
            }
        }

        /// <summary>
        /// A group has its children indexed and its Elements watched even when its name is a
        /// duplicate, but only a newly indexed group gets PropertyChanged. Groups are never
        /// subscribed to coercion; pages get both events only when indexed.
        /// </summary>
        private void InsertEntry(PlaylistEntry root)
        {
            if (root is PlaylistGroup)
            {
                if (Groups.ContainsKey(root.Name))
                {
                    AppLog.Warning("The pagelist detected a duplicate group: " + root.Name);
                }
                else if (root != show.InvisibleRoot)
                {
                    Groups[root.Name] = root;
                    root.PropertyChanged += ElementOnPropertyChanged;
                }

                root.Elements.CollectionChanged += ElementsOnCollectionChanged;
                foreach (PlaylistEntry child in root.Elements)
                {
                    InsertEntry(child);
                }
            }
            else
            {
                var pageName = new PageName(root.Name);

                // The reservation is cleared whether or not the page ends up indexed, so a name
                // cannot stay reserved after its page arrives.
                bool wasReserved = reservedPageNames.Contains(pageName);
                if (wasReserved)
                {
                    reservedPageNames.Remove(pageName);
                }

                if (pages.ContainsKey(pageName) == false)
                {
                    pages[pageName] = root;
                    root.CoercePropertyChanged += ElementOnCoercePropertyChanged;
                    root.PropertyChanged += ElementOnPropertyChanged;
                }
                else
                {
                    AppLog.Warning("The pagelist detected a duplicate page: " + root.Name);
                }

                // AfterInsertEntry fires only for pages whose names were reserved by
                // PrepareInsertOfNewPage, and it fires even if the page turned out to be a
                // duplicate.
                if (wasReserved && AfterInsertEntry != null)
                {
                    AfterInsertEntry(this, new InsertEventArgs(pageName.ToString()));
                }
            }
        }

        /// <summary>
        /// Carries the page name as a string to AboutToInsertEntry and AfterInsertEntry handlers.
        /// </summary>
        public class InsertEventArgs : EventArgs
        {
            private readonly string name;

            public InsertEventArgs(string name)
            {
                this.name = name;
            }

            public string Name
            {
                get { return name; }
            }
        }

        public class CancellableInsertEventArgs : InsertEventArgs
        {
            public CancellableInsertEventArgs(string name)
                : base(name)
            {
            }

            /// <summary>
            /// Cancel only sets the flag, so once one handler cancels, later handlers cannot undo
            /// it. PrepareInsertOfNewPage reads the flag after every handler has run.
            /// </summary>
            public bool Cancelled { get; private set; }

            public void Cancel()
            {
                Cancelled = true;
            }
        }

        /// <summary>
        /// Adapts PageName.CompareNames for the LINQ ordering calls, so sorting follows PageName
        /// rules rather than plain string order.
        /// </summary>
        private class NameComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return PageName.CompareNames(x, y);
            }
        }

        private void ElementOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Name")
            {
                var entry = (PlaylistEntry) sender;
                // Model.OldName supplies the key to move from. An unchanged name skips the
                // dictionary work but is still forwarded below.
                if (entry.Model.OldName != entry.Name)
                {
                    if (sender is PlaylistGroup)
                    {
                        HandleRenameInGroupDictionary(entry);
                    }
                    else
                    {
                        HandleRenameInPageDictionary(entry);
                    }
                }
            }

            // The event is forwarded after the dictionaries are updated, so handlers already see
            // the new name as indexed.
            if (PagePropertyChanged != null)
            {
                PagePropertyChanged(sender, args);
            }
        }

        private void HandleRenameInGroupDictionary(PlaylistEntry groupEntry)
        {
            if (Groups.ContainsKey(groupEntry.Model.OldName))
            {
                Groups.Remove(groupEntry.Model.OldName);
            }
            // The indexer assignment overwrites any group already stored under the new name.
            Groups[groupEntry.Name] = groupEntry;
        }

        private void HandleRenameInPageDictionary(PlaylistEntry page)
        {
            var oldPageName = new PageName(page.Model.OldName);
            var newPageName = new PageName(page.Name);
            if (pages.ContainsKey(oldPageName))
            {
                // The old key is removed by name alone, without comparing it with this entry's
                // Path.
                pages.Remove(oldPageName);
            }
            // As with groups, the assignment replaces whatever page was stored under the new name.
            pages[newPageName] = page;
        }

        /// <summary>
        /// Vetoes a change to Page by returning false. It first asks CoercePageRenamedEvent, then
        /// refuses a rename onto an existing page unless a ConflictingPageRenameEvent handler
        /// allows overwriting and deleting that page removes at least one item.
        /// </summary>
        private bool ElementOnCoercePropertyChanged(object sender, CoercePropertyChangedEventArgs args)
        {
            // Only Page changes are vetoed here; every other property passes through.
            if (!args.PropertyName.Equals("Page"))
            {
                return true;
            }

            if (CoercePageRenamedEvent != null && !CoercePageRenamedEvent(sender, args))
            {
                return false;
            }

            var newPageName = new PageName((string) (args.NewValue));
            var oldPageName = new PageName((string) args.OldValue);

            // Comparison goes through PageName, so old and new values that PageName treats as
            // equal are allowed without any lookup.
            if (oldPageName.Equals(newPageName))
            {
                return true;
            }

            PlaylistEntry pagePage;
            if (!pages.TryGetValue(newPageName, out pagePage))
            {
                return true;
            }

            // With no conflict handler, a rename onto an existing page is always refused.
            if (ConflictingPageRenameEvent == null)
            {
                return false;
            }

            var conflictingEvent = new ConflictingPageRenameEventArgs(pagePage.Page);
            ConflictingPageRenameEvent(this, conflictingEvent);

            // The existing page is deleted before the rename is allowed. If DeleteItems removes
            // nothing, the rename is refused and the other page stays.
            if (!conflictingEvent.AllowOverwrite || Show.DeleteItems(new List<PlaylistEntry> {pagePage}) < 1)
            {
                return false;
            }
            return conflictingEvent.AllowOverwrite;
        }

        private void OnCopyEntry(object sender, Playlist.Playlist.CopyEntryEventArgs args)
        {
            // An earlier handler has already performed or suppressed the copy.
            if (args.Handled)
            {
                return;
            }
            if (string.IsNullOrEmpty(args.SourcePath))
            {
                throw new NullReferenceException("The source path of a copy entry operation is null. Should never happen.");
            }
            if (args.Target == null)
            {
                throw new NullReferenceException("The target (relative drop entry) of a copy entry operation is null. Should never happen.");
            }

            // Copies into another playlist are left to that playlist's own handlers.
            if (args.Target.Playlist != show)
            {
                return;
            }

            // The source's last path level is the starting name, and the next free, unreserved
            // name is used for the copy.
            var newPageName = GetNextAvailableName(new PageName(args.SourcePath.GetLastPathLevel()));
            // GetNextAvailableName never returns an indexed name, so the reservation step runs. A
            // cancelled insert marks the copy handled, which suppresses it.
            if (!pages.ContainsKey(newPageName) && !PrepareInsertOfNewPage(newPageName))
            {
                args.Handled = true;
                return;
            }

            string dropTargetPath;
            if (args.Target is PlaylistGroup)
            {
                // Dropping into or after a group places the copy inside that group. Before a
                // group, or at any non-group target, the copy becomes a sibling under the target's
                // parent.
                if (args.InsertionPoint == Where.Into || args.InsertionPoint == Where.After)
                {
                    dropTargetPath = args.Target.Path.AddPath(newPageName.ToString());
                }
                else
                {
                    dropTargetPath = args.Target.Path.RemoveLastPathLevel().AddPath(newPageName.ToString());
                }
            }
            else
            {
                dropTargetPath = args.Target.Path.RemoveLastPathLevel().AddPath(newPageName.ToString());
            }

            // The target's own path is passed as the reference that InsertionPoint is measured
            // against.
            show.MseConnection.MseConnectionModel.CopyTo(
                args.SourcePath,
                dropTargetPath,
                args.InsertionPoint,
                args.Target.Path);

            // Marking the copy handled stops later handlers from copying it again.
            args.Handled = true;
        }

        /// <summary>
        /// AboutToInsertEntry handlers may veto the new page. If none does, the name is reserved
        /// until InsertEntry sees the page arrive.
        /// </summary>
        private bool PrepareInsertOfNewPage(PageName newPageName)
        {
            if (AboutToInsertEntry != null)
            {
                var eventArgs = new CancellableInsertEventArgs(newPageName.ToString());
                AboutToInsertEntry(this, eventArgs);
                if (eventArgs.Cancelled)
                {
                    return false;
                }
            }

            reservedPageNames.Add(newPageName);

            return true;
        }

        #endregion
    }
}
