/*
 * Guest module that shows a loaded playlist as a page list and acts for the COM host on it.
 * Loading registers the playlist in the shared pool and wraps it in a PageList whose rename events
 * are answered here. Other methods run template-deletion confirmations, clipboard operations and a
 * page-view filter. The first CreateAndSetPageViewFilter call switches the module into page view:
 * it hides the toolbar and makes UnInit only disconnect. LoadPlaylist must run before UnInit and
 * the page-list methods, which use pageList.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.Controls.Wpf.Playlist;
using Selroto.Mse.Controls.Wpf.Playlist.Filter.ViewModel;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.Filters;
using Selroto.Mse.Show;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.General;
using Selroto.Utilities.Wpf.DragDrop;


namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("54ABA759-4AF7-45bc-9B34-2D2FEAC8D438")]
    public class PagelistGuestModule : PlaylistGuestModuleBase, IInterOpPlaylistControl
    {
        private PagelistController pagelistController;
        /// <summary>
        /// The latest filter built by CreateAndSetPageViewFilter; SetFilter may apply it later,
        /// once the filter manager completes.
        /// </summary>
        private GenericPlaylistFilter tmpFilter;
        /// <summary>
        /// Set by the first CreateAndSetPageViewFilter call and never cleared afterwards.
        /// </summary>
        private bool isPageView;
        private PageList pageList;

        /// <summary>
        /// Returned to the COM caller as an int: -1 when no page uses the templates, 0 when the
        /// user cancelled, 1 when deletion may go on.
        /// </summary>
        private enum DeletionConfirmationResult
        {
            DeletionUnconfirmed = -1,
            DeletionDenied = 0,
            DeletionConfirmed = 1,
        }

        /// <summary>
        /// Adds the playlist to the pool only if no playlist is registered under that path, then
        /// builds the page list used by every later page operation.
        /// </summary>
        public override void LoadPlaylist(string path)
        {
            base.LoadPlaylist(path);
            var playlistPool = PlaylistPool.GetInstance();
            if (playlistPool.GetPlaylist(path) == null)
                playlistPool.AddPlaylist(ViewModel.Playlist);

            pageList = new PageList(ViewModel.Playlist);
            pageList.ConflictingPageRenameEvent += ConfirmOverwriteOnRename;
            pageList.CoercePageRenamedEvent += CoerceOnPageRenamed;
        }

        /// <summary>
        /// Detaches the rename handlers and clears the page list's show. In page view it only
        /// disconnects; otherwise it removes the playlist registered under the "mastertemplates"
        /// sub-path from the pool and runs the base teardown.
        /// </summary>
        public override void UnInit()
        {
            pageList.CoercePageRenamedEvent -= CoerceOnPageRenamed;
            pageList.ConflictingPageRenameEvent -= ConfirmOverwriteOnRename;
            pageList.Show = null;
            if (!isPageView)
            {
                PlaylistPool.GetInstance().RemovePlaylist(ViewModel.Playlist.Path.AddPath("mastertemplates"));
                base.UnInit();
            }
            else
                Disconnect();
        }

        public bool IsMosPlaylist()
        {
            throw new NotImplementedException();
        }

        public void RequestMos(bool request)
        {
            throw new NotImplementedException();
        }

        public bool IsMosActive()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each call returns a new wrapper around the same page list.
        /// </summary>
        public IPageList GetPageList()
        {
            return new PageListInterop(pageList);
        }

        /// <summary>
        /// Asks whether the given templates may be deleted, given the pages that use them. When no
        /// finished group is involved and the show can delete every page, Yes also deletes the
        /// pages, No keeps them (the result is still 1), and Cancel returns 0. Otherwise only a
        /// warning with OK/Cancel is shown.
        /// </summary>
        public int TemplateDeletionIsOk(IInteropList templateNames)
        {
            var names = ((InteropList)templateNames).InternalList;
            PlaylistEntry groupToDelete;
            var pages = pageList.GetPagesUsingTemplates(names,out groupToDelete);
            if (pages.Count == 0) // Then nothing to do.
                return (int) DeletionConfirmationResult.DeletionUnconfirmed;

            var containsSingleTemplate = (names.Count == 1);

            MessageBoxResult isAllowed;
            string message;

            if (groupToDelete == null && pageList.Show.CanDelete(pages))
            {
                isAllowed = MessageBox.Show(string.Format(containsSingleTemplate ? "The selected template is used by {0} page(s). Do you want to delete these pages in addition to the template?" : "{0} page(s) use one or more of the selected templates. Do you want to delete these pages in addition to the selected templates?", pages.Count),
                                       "Confirmation",
                                       MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (isAllowed == MessageBoxResult.Yes)
                    pageList.Show.DeleteItems(pages);
            }
            else
            {
                if (pages.Count == 1)
                {
                    message =
                        (containsSingleTemplate
                             ? "The selected template is used by a page named {1}."
                             : "A page named {1} uses one of the selected templates.") +
                        (groupToDelete != null
                             ? " This page is marked as finished and cannot be deleted."
                             : " This page cannot be deleted.") +
                        " Continuing will cause this page to become invalid.";
                }
                else
                {
                    message =
                        (containsSingleTemplate
                        ? "The selected template is used by {0} page(s)"
                        : "{0} page(s) use one or more of the selected templates") +
                        (groupToDelete != null
                        ? " (amongst them a page named {1} which is marked as finished)"
                        : string.Empty) + ". One or more of these pages cannot be deleted. Continuing will cause all these {0} page(s) to become invalid.";
                }
                // {0} is the page count and {1} the finished group's name, or the first page's
                // name; e.g. 3 pages with group "G" gives "3 page(s) use … (amongst them a page
                // named G …)".
                isAllowed = MessageBox.Show(string.Format(message, pages.Count, groupToDelete != null ? groupToDelete.Name : pages[0].Name) +
                                       "\n\nAre you sure you want to continue?", "Confirmation ",
                                       MessageBoxButton.OKCancel, MessageBoxImage.Question);
            }

            // Any answer but Cancel counts as confirmed, including No in the Yes/No/Cancel dialog.
            return isAllowed == MessageBoxResult.Cancel
                       ? (int)DeletionConfirmationResult.DeletionDenied
                       : (int)DeletionConfirmationResult.DeletionConfirmed;
        }

        /// <summary>
        /// The page list does the work; info receives its explanation text.
        /// </summary>
        public bool CopyEntriesToClipboard(IInteropList names, out string info)
        {
            return pageList.CopyEntriesToClipboard(((InteropList)names).InternalList, this, out info);
        }

        public bool CutEntries(IInteropList names, out string info)
        {
            return pageList.CutEntries(((InteropList)names).InternalList, this, out info);
        }

        /// <summary>
        /// Pastes by dropping the clipboard's drag object at the end of the show as a copy. It
        /// succeeds only when the drop reports Copy, and then info is null.
        /// </summary>
        public bool PasteEntriesFromClipboard(out string info)
        {
            var obj = ClipboardWrapper.GetDataObject();
            var dragObj = obj != null ? DragObjectHelper.FromDataObject(obj) : null;
            if (dragObj == null)
            {
                info = "Cannot paste. No relevant data available on the clipboard";
                return false;
            }

            var canPaste = (DragDropOperation.Copy == pageList.Show.DropRelativeToEntry(dragObj, null, Where.End, DragDropOperation.Copy));
            info = canPaste ? null : "Cannot paste.";
            return canPaste;
        }

        public override void AddGroup(string description)
        {
            // A fresh braced GUID string makes each group's identifier unique.
            ViewModel.Playlist.CreateAndAddGroup(ViewModel.Playlist.SelectedEntry, "{" + Guid.NewGuid() + "}", description, null, "group");
        }

        /// <summary>
        /// Builds an AND condition from the arguments. It adds Page &gt; minVal and Page &lt;
        /// maxVal unless a bound is empty or "all", and for each false flag it excludes Video,
        /// Image or Element types. Example: minVal "100", maxVal "all", showVideos false → Page
        /// &gt; 100 AND NOT TypeDescription = "Video". The filter is applied at once, or once the
        /// filter manager completes.
        /// </summary>
        public void CreateAndSetPageViewFilter(string filterName, string minVal, string maxVal, bool showVideos, bool showStills, bool showPages)
        {
            if (!isPageView)
            {
                isPageView = true;

                // Subscribed only on the first call, because the page-view switch happens once.
                ViewModel.OpenEditFilterDialog += () => Callback.EditFilter();
                if (pagelistController != null)
                {
                    // The controller may not exist yet; CreateVisual also hides the toolbar in
                    // page view.
                    pagelistController.PlaylistControl.ToolBarVisibility = Visibility.Collapsed;
                }
            }
            var filter = new FilterCondition { Type = ConditionType.And };
            if (!string.IsNullOrEmpty(minVal) && minVal != "all")
                filter.Filters.Add(new FieldExpression("Page", ComparisonType.GreaterThan, minVal));

            if (!string.IsNullOrEmpty(maxVal) && maxVal != "all")
                filter.Filters.Add(new FieldExpression("Page", ComparisonType.LessThan, maxVal));

            if (!showVideos)
                filter.Filters.Add(new FieldExpression("TypeDescription", ComparisonType.Equals, "Video"){Negated = true});

            if (!showStills)
                filter.Filters.Add(new FieldExpression("TypeDescription", ComparisonType.Equals, "Image"){Negated = true});

            if (!showPages)
                filter.Filters.Add(new FieldExpression("TypeDescription", ComparisonType.Equals, "Element"){Negated = true});

            tmpFilter = new VisibilityFilter(filterName, filter);
            if (!ViewModel.FilterManager.IsComplete)
                ViewModel.FilterManager.PropertyChanged += ManagerOnPropertyChanged;
            else
                SetFilter();
        }

        /// <summary>
        /// The controller is built once and reused; the settings path and page-view toolbar state
        /// are set again on every call.
        /// </summary>
        protected override Visual CreateVisual()
        {
            if (pagelistController == null)
            {
                pagelistController = new PagelistController { Background = Brushes.White };
                pagelistController.PlaylistControl.PlaylistEntryAction += PlaylistControllerPlaylistEntryAction;
                UpdateDataContext();
            }
            pagelistController.PlaylistControl.DefaultGUISettingsPath = "/config/shows";
            if (isPageView)
            {
                pagelistController.PlaylistControl.ToolBarVisibility = Visibility.Collapsed;
            }

            return pagelistController;
        }

        /// <summary>
        /// Does nothing until CreateVisual has built the controller, which calls this itself.
        /// </summary>
        protected override void UpdateDataContext()
        {
            if (pagelistController == null)
                return;

            pagelistController.DataContext = ViewModel;

            SetIconProvider();
        }

        /// <summary>
        /// Yes is the default button; any other answer refuses the overwrite.
        /// </summary>
        private static void ConfirmOverwriteOnRename(object sender, ConflictingPageRenameEventArgs e)
        {
            var isOk = MessageBox.Show(string.Format("Page {0} already exists. Overwrite?", e.ConflictingName), "Confirmation",
                                       MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            e.AllowOverwrite = (isOk == MessageBoxResult.Yes);
        }

        /// <summary>
        /// Validates a new page name and returns true only when it passes. Checks run in order and
        /// the first failure is logged: empty, non-digits in numerical callup mode, spaces, double
        /// quotes. E.g. "12 3" in numerical mode fails on the digit check, not on the space.
        /// </summary>
        private bool CoerceOnPageRenamed(object sender, CoercePropertyChangedEventArgs args)
        {
            var newValue = (string) args.NewValue;
            var reason = string.IsNullOrEmpty(newValue)
                             ? "Page names cannot be empty."
                             : NumericalCallupMode && !newValue.All(char.IsDigit)
                                   ? "Page names can only contain numerical characters."
                                   : newValue.Contains(" ")
                                         ? "Page names cannot contain spaces."
                                         : newValue.Contains("\"")
                                               ? "Page names cannot contain double quotes."
                                               : string.Empty;
            var ret = string.IsNullOrEmpty(reason);
            if (!ret)
                Selroto.Utilities.Logging.AppLog.Error("Could not rename page. " + reason);
            return ret;
        }

        /// <summary>
        /// Unsubscribes before applying so the pending filter is set once, when completion is first
        /// reported.
        /// </summary>
        private void ManagerOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "IsComplete" && ViewModel.FilterManager.IsComplete)
            {
                ViewModel.FilterManager.PropertyChanged -= ManagerOnPropertyChanged;
                SetFilter();
            }
        }

        /// <summary>
        /// A filter with the same description that is already registered is reused as-is, so a
        /// later call under the same name selects it without adding the new conditions.
        /// </summary>
        private void SetFilter()
        {
            var manager = ViewModel.FilterManager;
            if (!manager.FiltersContainsDescription(tmpFilter.Description))
                manager.AddFilter(new GenericFilterViewModel(manager, tmpFilter), true);

            manager.SetFilter(tmpFilter.Description);
        }
    }
}
