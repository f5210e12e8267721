/*
 * Keeps one entry per timeline item in the requests dictionary, from the moment the item is added
 * until it is removed or Stop runs. The constructor subscribes to the view model's events, then
 * feeds every existing item through OnItemAdded. Id changes, duration-changing drags, host edits
 * and RefreshAll all go through LoadPreview, which swaps the item's subscription. Stop detaches
 * the view-model handlers first and then removes each tracked item, which also stops its presenter
 * preview.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Shows every item of the timeline as an overlay on the HTML video player: each added item
    /// is handed to the presenter and its preview images are requested from the source, again
    /// when its id changes, its length changed by a drag, or the host edited it. Results are
    /// applied on the thread that created the manager; a failure becomes the item's preview error.
    /// </summary>
    public class HtmlVideoPlayerIntegratedPreviewOverlayManager : PreviewOverlayManager
    {
        /// <summary>
        /// Width and height passed to every LoadPreviews call.
        /// </summary>
        private const int PreviewWidth = 480;
        private const int PreviewHeight = 270;

        private readonly VideoTimelineEditorViewModel viewModel;
        private readonly PreviewImageSource previewImageSource;
        private readonly ISecondaryEventPreviewPresenter presenter;
        /// <summary>
        /// Captured from the constructor's thread; ObserveOn uses it so PreviewImageSet and
        /// PreviewErrorMessage are only set on that thread.
        /// </summary>
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// A key means the item is tracked and its handlers are attached. The value is the running
        /// subscription, or null when no request runs, for example when the item has no id.
        /// OnItemAdded, OnItemRemoved and LoadPreview all use key membership as their guard.
        /// </summary>
        private readonly Dictionary<SecondaryEventItem, IDisposable> requests = new Dictionary<SecondaryEventItem, IDisposable>();
        /// <summary>
        /// Makes a second Stop call do nothing.
        /// </summary>
        private bool isStopped;

        public HtmlVideoPlayerIntegratedPreviewOverlayManager(VideoTimelineEditorViewModel viewModel,
                                                              PreviewImageSource previewImageSource,
                                                              ISecondaryEventPreviewPresenter presenter)
        {
            if (viewModel == null) throw new ArgumentNullException("viewModel");
            if (previewImageSource == null) throw new ArgumentNullException("previewImageSource");
            if (presenter == null) throw new ArgumentNullException("presenter");

            this.viewModel = viewModel;
            this.previewImageSource = previewImageSource;
            this.presenter = presenter;
            dispatcher = Dispatcher.CurrentDispatcher;

            viewModel.ItemAdded += OnItemAdded;
            viewModel.ItemRemoved += OnItemRemoved;
            viewModel.ItemEdited += LoadPreview;
            // Existing items are fed in after the handlers are attached; the duplicate check in
            // OnItemAdded stops an item from being attached twice.
            foreach (var item in viewModel.GetAllItems())
            {
                OnItemAdded(item);
            }
        }

        public override void Stop()
        {
            if (isStopped)
            {
                return;
            }
            isStopped = true;
            viewModel.ItemAdded -= OnItemAdded;
            viewModel.ItemRemoved -= OnItemRemoved;
            viewModel.ItemEdited -= LoadPreview;
            // OnItemRemoved removes keys, so the loop runs over a snapshot of the keys, since
            // changing a Dictionary while enumerating it throws.
            foreach (var item in requests.Keys.ToList())
            {
                OnItemRemoved(item);
            }
        }

        public override void RefreshAll()
        {
            // LoadPreview writes requests[item], so this loop also enumerates a snapshot of the
            // keys.
            foreach (var item in requests.Keys.ToList())
            {
                LoadPreview(item);
            }
        }

        private void OnItemAdded(SecondaryEventItem item)
        {
            // A second add would attach the item's handlers twice.
            if (requests.ContainsKey(item))
            {
                return;
            }
            // The item is registered with no request before LoadPreview runs, because LoadPreview
            // ignores items it does not track.
            requests.Add(item, null);
            item.PropertyChanged += OnItemPropertyChanged;
            item.ManipulationEnded += OnItemManipulationEnded;
            presenter.PreviewSecondaryEventItem(item);
            LoadPreview(item);
        }

        private void OnItemRemoved(SecondaryEventItem item)
        {
            IDisposable request;
            if (!requests.TryGetValue(item, out request))
            {
                return;
            }
            if (request != null)
            {
                request.Dispose();
            }
            // Once the key is gone, later LoadPreview calls for this item return at once.
            requests.Remove(item);
            item.PropertyChanged -= OnItemPropertyChanged;
            item.ManipulationEnded -= OnItemManipulationEnded;
            presenter.StopPreviewingSecondaryEventItem(item);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only an id change reloads. Other property names, including the PreviewImageSet and
            // PreviewErrorMessage this class sets, are ignored.
            if (e.PropertyName == "Id")
            {
                LoadPreview((SecondaryEventItem)sender);
            }
        }

        private void OnItemManipulationEnded(object sender, ManipulationEndedEventArgs e)
        {
            var item = (SecondaryEventItem)sender;
            // A move keeps the duration, so it needs no reload. A resize from 10 s to 15 s differs
            // from OldDuration, so previews are loaded again.
            if (item.Duration != e.OldDuration)
            {
                LoadPreview(item);
            }
        }

        /// <summary>
        /// Replaces any request still running for the item.
        /// </summary>
        private void LoadPreview(SecondaryEventItem item)
        {
            IDisposable previous;
            // Covers removed items and host edits of items that were never added.
            if (!requests.TryGetValue(item, out previous))
            {
                return;
            }
            if (previous != null)
            {
                previous.Dispose();
            }

            // With no id there is nothing to load. The entry stays, with no request, so a later Id
            // change can still start one; the current preview set and error are left as they are.
            if (string.IsNullOrEmpty(item.Id))
            {
                requests[item] = null;
                return;
            }

            IObservable<IList<PreviewImage>> images;
            try
            {
                // ToList gathers every emitted image into one list and emits it once, when the
                // source completes.
                images = previewImageSource.LoadPreviews(item.Id, PreviewWidth, PreviewHeight, item.Duration, false).ToList();
            }
            catch (Exception ex)
            {
                // A synchronous throw becomes an error notification, so it reaches the same
                // handler and ends up as the item's preview error.
                images = Observable.Throw<IList<PreviewImage>>(ex);
            }

            requests[item] = images
                .ObserveOn(dispatcher)
                .Subscribe(
                    list =>
                    {
                        // A result sets either the image set or the error message and clears the
                        // other.
                        item.PreviewErrorMessage = null;
                        item.PreviewImageSet = new PreviewImageSet(list);
                    },
                    ex =>
                    {
                        item.PreviewImageSet = null;
                        item.PreviewErrorMessage = ex.Message;
                    });
        }
    }
}
