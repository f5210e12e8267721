/*
 * Exposes a show's page list to a COM host. Host calls are forwarded to the wrapped PageList, and
 * any failure is written to the trace error log and rethrown. Page list events go back to the host
 * through the one callback it sets: page status and path changes, insertions (which the callback
 * can veto beforehand) and load completion. The host can also name a VDOM subtree whose
 * listener-tree events are forwarded. That listener is registered only while a root path, a
 * callback and a complete show all exist. The registration flag and the current root path are the
 * state that SetCallback, SetPepTalkEventsRoot and the show's completion handler keep in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

using Selroto.Collections;
using Selroto.Mse.Config;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.Playlist;
using Selroto.Mse.Show;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisibleAttribute(true)]
    [Guid("6354836E-7633-4AEA-AFD3-80EF8060317B")]
    public class PageListInterop : MseGuestModuleBase, IPageList
    {
        private readonly Selroto.Mse.Show.PageList pageList;
        /// <summary>
        /// Host-side receiver of all notifications; while it is null, every event handler here
        /// returns without doing anything.
        /// </summary>
        private IPagelistCallback callback;
        /// <summary>
        /// Absolute VDOM path whose subtree events are forwarded to the callback; null means no
        /// forwarding. It is also the key used to remove the listener, so it must not change while
        /// a listener is registered.
        /// </summary>
        private string pepTalkEventsRootPath;
        /// <summary>
        /// True while OnPepTalkEvent is registered in the listener tree; it keeps registration to
        /// at most one and makes unregistering a no-op when nothing is registered.
        /// </summary>
        private bool hasRegisteredPepTalkEventsListener;


        /// <summary>
        /// Subscribes to the page list and its show at construction, so events raised before
        /// SetCallback are dropped by the handlers' null-callback checks.
        /// </summary>
        public PageListInterop(Selroto.Mse.Show.PageList pageList)
        {
            this.pageList = pageList;
            this.pageList.PagePropertyChanged += PagePropertyChanged;
            pageList.Show.PropertyChanged += ShowPropertyChanged;
            this.pageList.AboutToInsertEntry += PageListAboutToInsertEntry;
            this.pageList.AfterInsertEntry += PageListAfterInsertEntry;
        }


        /// <summary>
        /// Gets the underlying <see cref="Selroto.Mse.Show.PageList"/>.
        /// </summary>
        public Selroto.Mse.Show.PageList PageList
        {
            get { return pageList; }
        }


        public void SetCallback(IPagelistCallback hostCallback)
        {
            // Releases this module's reference on the previous host COM object before the callback
            // is replaced.
            if (callback != null && Marshal.IsComObject(callback))
                Marshal.ReleaseComObject(callback);
            // Dropping the old callback also drops the PepTalk listener; it is registered again
            // below only if the new callback and the other preconditions allow it.
            if (callback != null)
                UnregisterPepTalkListener();

            callback = hostCallback;
            // A host that attaches after the show has already completed would otherwise never get
            // PageListLoaded, because the completion notification has already passed.
            if (callback != null)
                NotifyIfPageListIsLoaded();
            TryRegisterPepTalkListener();
        }


        public string GetPath(string pageName)
        {
            try
            {
                return pageList.GetPath(pageName);
            }
            catch (Exception ex)
            {
                // The host-facing query, move and copy methods all follow this pattern: the
                // exception is written to the trace error log and rethrown so the COM caller still
                // sees the failure.
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }


        public IInteropList GetGroupNames(bool namesForUi)
        {
            try
            {
                IInteropList result;
                // For the UI, group descriptions are returned in the order Groups enumerates them;
                // otherwise the group keys are returned. The capacity is preset to the group count
                // because one item is added per group.
                if (namesForUi)
                {
                    result = new InteropList {InternalList = {Capacity = pageList.Groups.Count}};
                    foreach (var kvp in pageList.Groups)
                        result.Add(kvp.Value.Description);
                }
                else
                {
                    result = new InteropList(pageList.Groups.Keys);
                }

                return result;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }


        public string GetGroupPath(string name, bool nameIsUiName = true)
        {
            try
            {
                return pageList.GetGroupPath(name, nameIsUiName);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }


        public IPlaylistEntry GetEntry(string pageName)
        {
            try
            {
                var entry = pageList.FindPage(pageName);
                // Returns null instead of a wrapper when no page matches, since
                // PlaylistEntryInterop rejects a null entry.
                return entry == null ? null : new PlaylistEntryInterop(entry);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }


        public IInteropList GetPageNames()
        {
            try
            {
                return new InteropList(pageList.PageNames);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }
        

        /// <summary>
        /// Resolves pageNames through GetEntries, so an empty list acts on the show's current
        /// selection; placement is left to PageList.
        /// </summary>
        public void MoveToNumber(int newNumber, IInteropList pageNames)
        {
            try
            {
                pageList.MoveToNumber(newNumber, GetEntries(pageNames));
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }


        public void CopyToNumber(int newNumber, IInteropList pageNames)
        {
            try
            {
                pageList.CopyToNumber(newNumber, GetEntries(pageNames));
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }


        /// <summary>
        /// Pages are resolved the same way as in the number-based variants; offset is passed
        /// unchanged to PageList.
        /// </summary>
        public void MoveWithOffset(int offset, IInteropList pageNames)
        {
            try
            {
                pageList.MoveWithOffset(offset, GetEntries(pageNames));
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }


        public void CopyWithOffset(int offset, IInteropList pageNames)
        {
            try
            {
                pageList.CopyWithOffset(offset, GetEntries(pageNames));
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }


        public void SetPepTalkEventsRoot(string path)
        {
            // Resolves path against the show path. Null or empty gives null, a leading slash is
            // kept as absolute, "." is the show itself, and "./x" or "x" become show path + "/x".
            // For a show at /shows/s1, both "./events" and "events" give /shows/s1/events.
            string absolutePath = string.IsNullOrEmpty(path)
                                      ? null
                                      : path.StartsWith("/")
                                            ? path
                                            : path == "."
                                                  ? pageList.Show.Path
                                                  : path.StartsWith("./")
                                                        ? pageList.Show.Path + "/" + path.Substring(2)
                                                        : pageList.Show.Path + "/" + path;
            // Same root as before: the existing registration is left untouched.
            if (absolutePath == pepTalkEventsRootPath)
                return;
            // Unregisters before the field changes, because removal is keyed by the old root path;
            // a null new path leaves nothing registered.
            UnregisterPepTalkListener();
            pepTalkEventsRootPath = absolutePath;
            TryRegisterPepTalkListener();
        }


        protected override Visual CreateVisual()
        {
            throw new NotImplementedException("The PageListInterop guest module has no GUI.");
        }


        private void PagePropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            if (callback == null)
                return;
            try
            {
                // Only page status and path changes reach the host, and a path change is reported
                // as a rename. The sender is cast to PlaylistEntry, so these events must come with
                // the entry as sender.
                switch (eventArgs.PropertyName)
                {
                    case "PageStatus":
                        callback.PageStatusChanged(new PlaylistEntryInterop((PlaylistEntry)sender));
                        break;
                    case "Path":
                        callback.PageRenamed(new PlaylistEntryInterop((PlaylistEntry)sender));
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }


        /// <summary>
        /// Get the <see cref="PlaylistEntry"/>s represented by <paramref name="names"/>.
        /// If <paramref name="names"/> is empty, all selected pages are returned.
        /// </summary>
        private IEnumerable<PlaylistEntry> GetEntries(IInteropList names, bool considerGroups = false)
        {
            // Names must be this library's InteropList type, because its internal list is read
            // directly. A count of zero takes the show's selected items instead.
            return names.Count() == 0
                       ? pageList.Show.SelectedItems.Cast<PlaylistEntry>()
                       : pageList.GetEntries(((InteropList) names).InternalList, considerGroups);
        }


        private void ShowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Calls PageListLoaded on every IsComplete notification from the show. Registration is
            // retried here because a complete show is one of its preconditions.
            if (callback == null || e.PropertyName != "IsComplete")
                return;
            callback.PageListLoaded();
            TryRegisterPepTalkListener();
        }


        private void NotifyIfPageListIsLoaded()
        {
            // The queued lambda reads callback when it runs, not when it is queued.
            if (!pageList.Show.IsComplete)
                return;
            // This is delayed because the GUI most often does not notice the event if there is no dispatcher invoke in place.
            Dispatcher.BeginInvoke(
                new Action(() => callback.PageListLoaded()));
        }


        private void PageListAfterInsertEntry(object sender, Selroto.Mse.Show.PageList.InsertEventArgs insertEventArgs)
        {
            if (callback == null)
                return;
            callback.PageInserted(insertEventArgs.Name);
        }


        private void PageListAboutToInsertEntry(object sender, Selroto.Mse.Show.PageList.CancellableInsertEventArgs insertEventArgs)
        {
            if (callback == null)
                return;
            // The host vetoes an insertion by returning false; cancelling the event args tells the
            // page list to skip it.
            if (!callback.BeforePageInserted(insertEventArgs.Name))
                insertEventArgs.Cancel();
        }


        private void TryRegisterPepTalkListener()
        {
            // Needs a root path, a callback and a complete show. If any is missing, registration
            // is retried later from SetCallback, SetPepTalkEventsRoot or the show's IsComplete
            // notification.
            if (hasRegisteredPepTalkEventsListener || pepTalkEventsRootPath == null)
                return;
            if (callback == null || pageList.Show == null || !pageList.Show.IsComplete)
                return;
            // Pep talk events are detached from the Show. If they were tied to it, they'd be removed
            // during any clean up (delete/remove) operations on the Show and cause module errors.
            pageList.Show.MseConnection.MseConnectionModel.ListenerTree.AddListener(pepTalkEventsRootPath, OnPepTalkEvent);
            hasRegisteredPepTalkEventsListener = true;
        }


        private void UnregisterPepTalkListener()
        {
            // Uses the same root path and handler as AddListener, so it must run before
            // pepTalkEventsRootPath is reassigned.
            if (!hasRegisteredPepTalkEventsListener)
                return;
            pageList.Show.MseConnection.MseConnectionModel.ListenerTree.RemoveListener(pepTalkEventsRootPath, OnPepTalkEvent);
            hasRegisteredPepTalkEventsListener = false;
        }


        private void OnPepTalkEvent(object sender, VDomEventArgs args)
        {
            // The prefix check drops events outside the root. The sub path is made relative: empty
            // becomes ".", and "a/b" becomes "./a/b". The event type is passed as its enum name.
            if (callback != null && args.FullPath.StartsWith(pepTalkEventsRootPath))
                callback.PepTalkEvent(args.EventType.ToString(), args.FullPath, string.Empty != args.SubPath ? "./" + args.SubPath : ".", args.Name, args.ValueString);
        }


    }
}
