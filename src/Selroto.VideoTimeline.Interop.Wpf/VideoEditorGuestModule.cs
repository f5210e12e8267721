/*
 * Hosts a WPF timeline editor as a COM-visible guest module and loads one video asset into it. A
 * host call to SetAssetEntryWithFallbackAndEventXml starts an async pipeline: cancel the previous
 * load and await its cleanup, fetch the asset entry or parse fallback XML, load the preview video,
 * download or take the overlay timeline, pass it through the optional update service, parse it and
 * populate the view model on the dispatcher. Two cancellation sources are shared.
 * loadingCancellationSource ends a whole load when a new load starts, the host service is cleared
 * or the session ends. timelineLoadingCancellationSource is tripped by the editor's abort button
 * and only cuts the overlay download and the update call short. In the other direction,
 * SaveTimeline and GetEventXml serialize the view model back into timeline XML.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Selroto.Interop.Wpf;
using Selroto.VideoTimeline.Controls.Wpf;
using Selroto.Web.OpenSearch;

namespace Selroto.VideoTimeline.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("FEBA1259-9A1C-431B-B5CB-2B2B0B1A44CD")]
    public class VideoEditorGuestModule : GuestModuleBase, IVideoEditorInterop, IDisposable
    {
        /// <summary>
        /// The control returned as this module's visual; its Dispatcher is where every view model
        /// update from background continuations is posted.
        /// </summary>
        private readonly VideoTimelineEditor timelineEditor;
        /// <summary>
        /// Every report to the host goes through this mediator: save results, change notifications
        /// and logged errors.
        /// </summary>
        private readonly HostMediator hostMediator;
        private readonly IAssetMediator assetMediator;
        private readonly UnhandledExceptionSentinel sentinel;
        /// <summary>
        /// Runs the throttled layer-change notifications; it is a dispatcher scheduler unless one
        /// is injected.
        /// </summary>
        private readonly IScheduler scheduler;

        /// <summary>
        /// Starts as a default VideoEditorConfig and is replaced by SetVideoEditorConfig.
        /// </summary>
        private IVideoEditorConfig configuration;
        private VideoTimelineEditorViewModel viewModel;
        private PreviewOverlayManager previewOverlayManager;
        private PlayableRelativeTimelineProcessor playableRelativeTimelineProcessor;
        /// <summary>
        /// Null until SetVideoEditorConfig runs, and reset to null when the host service is
        /// cleared; while it is null, UpdateTimelineXmlAsync passes the timeline through unchanged.
        /// </summary>
        private PlayableRelativeTimelineUpdater timelineUpdateServiceClient;
        private IDisposable layersChangedDisposable;

        private IVideoHostServiceInterop delphiHost;
        /// <summary>
        /// Set by a successful asset fetch and cleared by CleanupState; SaveTimeline,
        /// GetAssetEntry, GetPreparedFeed and PlayTimelineEditor all read it.
        /// </summary>
        private AssetItem assetItem;
        /// <summary>
        /// Replaced at the start of each load. Cancelling it aborts that load at its next check,
        /// and the load then ends silently.
        /// </summary>
        private CancellationTokenSource loadingCancellationSource;
        /// <summary>
        /// Its token is captured when a load begins and linked with the main token. The abort
        /// button cancels it and swaps in a new source, so a click affects only the current load.
        /// </summary>
        private CancellationTokenSource timelineLoadingCancellationSource;

        /// <summary>
        /// Uses the real asset mediator and VdfService; the null scheduler falls back to the
        /// current dispatcher.
        /// </summary>
        public VideoEditorGuestModule()
            : this(new AssetMediator(), null, new VdfService())
        {
        }

        internal VideoEditorGuestModule(
            IAssetMediator assetMediator, IScheduler scheduler, IVdfService vdfService)
        {
            // Installs a dispatcher context when none exists, so that ConfigureAwait(true)
            // continuations in the load pipeline resume on this thread's dispatcher.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }
            this.scheduler = scheduler ?? new DispatcherScheduler(Dispatcher.CurrentDispatcher);

            this.assetMediator = assetMediator;

            // Both sources exist from construction, so Cancel calls made before the first load
            // never meet a null field.
            loadingCancellationSource = new CancellationTokenSource();
            timelineLoadingCancellationSource = new CancellationTokenSource();

            sentinel = new UnhandledExceptionSentinel();

            hostMediator = new HostMediator(vdfService);
            // When the session ends, the running load is cancelled and the state is cleaned up.
            hostMediator.SessionEnded += HostMediatorOnSessionEnded;
            timelineEditor = new VideoTimelineEditor();
            timelineEditor.InternalError += OnTimelineEditorInternalError;
            timelineEditor.AbortButtonClicked += OnTimelineEditorAbortButtonClicked;
            
            configuration = new VideoEditorConfig();
            
            // Must run last: it binds to timelineEditor and subscribes using the scheduler, and
            // both are assigned above.
            CreateViewModel(vdfService);
        }
        
        /// <summary>
        /// The most recent load or cleanup task. CleanupState awaits it, so a new load begins only
        /// after the previous one has finished.
        /// </summary>
        internal Task LoadingTask { get; private set; }

        public string GetAssetEntry()
        {
            return assetItem == null ? string.Empty : assetItem.AssetXml;
        }

        public IVideoEditorConfig GetVideoEditorConfig()
        {
            return configuration;
        }

        /// <summary>
        /// Stores the config before checking the preview URI. If the URI is malformed, the new
        /// config stays stored while the earlier overlay manager and update client remain in use.
        /// </summary>
        public void SetVideoEditorConfig(IVideoEditorConfig videoEditorConfig)
        {
            if (videoEditorConfig == null)
            {
                throw new ArgumentNullException("videoEditorConfig");
            }

            configuration = videoEditorConfig;

            Uri previewServerUri;
            var uriString = configuration.GetPreviewServerUri();
            try
            {
                previewServerUri = new Uri(uriString);
            }
            catch (UriFormatException e)
            {
                throw new UriFormatException(string.Format("The preview server uri ({0}) is malformed.", uriString), e);
            }

            // The frame rate from the config drives how the preview loader samples frames from the
            // preview server.
            var previewLoader = new PreviewLoader(previewServerUri, configuration.GetPreviewFramesPerSecond());
            var previewPresenter = timelineEditor.GetSecondaryEventPreviewPresenter();
            previewOverlayManager = new HtmlVideoPlayerIntegratedPreviewOverlayManager(viewModel, previewLoader, previewPresenter);
            // The update client shares the asset mediator and takes the update service URI as a
            // raw string; HasUpdateServiceUri decides later whether it is called.
            timelineUpdateServiceClient = new PlayableRelativeTimelineUpdater(assetMediator, configuration.GetTimelineUpdateServiceUri());
        }

        /// <summary>
        /// Returns a new request id at once; the outcome reaches the host later through
        /// TimelineSaved with the same id. Without an asset or a timeline URI, failure is reported
        /// synchronously and an empty id is returned. GetPreparedFeed can also throw here before
        /// any request is sent.
        /// </summary>
        public string SaveTimeline()
        {
            string requestId = string.Empty;
            if (assetItem != null && assetItem.PlayableRelativeTimelineUri != null)
            {
                var relativeTimelineUri = assetItem.PlayableRelativeTimelineUri;
                var feed = GetPreparedFeed();
                requestId = Guid.NewGuid().ToString();
                // ObserveOn uses the dispatcher of the calling thread, so both callbacks run on
                // that thread.
                assetMediator.SavePlayableRelativeTimeline(relativeTimelineUri, feed)
                        .ObserveOn(Dispatcher.CurrentDispatcher)
                        .Subscribe(response =>
                                  {
                                      try
                                      {
                                          hostMediator.TimelineSaved(true, requestId, null);
                                      }
                                      finally 
                                      {
                                          // The response is closed even when TimelineSaved throws.
                                          response.Close();
                                      }
                                  },
                                   ex =>
                                   {
                                       // On failure the host gets the message twice: once as a
                                       // logged error and once as the failure text of
                                       // TimelineSaved.
                                       var message = string.Format("An error occurred while sending timeline to the server on {0}: {1}",
                                           relativeTimelineUri, ex.Message);
                                       hostMediator.LogErrorToHost(message);
                                       hostMediator.TimelineSaved(false, requestId, message);
                                   });
            }
            else
            {
                hostMediator.TimelineSaved(false, requestId, null);
            }
            return requestId;
        }
        
        public void SetAssetEntryUri(string uri, bool fetchOverlayTimeline = true)
        {
            // An empty event XML means no local timeline, so only a downloaded timeline can supply
            // overlays.
            SetAssetEntryAndEventXml(uri, string.Empty, fetchOverlayTimeline);
        }
        
        public void SetAssetEntryAndEventXml(string uri, string xml, bool fetchOverlayTimeline = true)
        {
            // This overload rejects a null URI, whereas the fallback overload accepts one when
            // fallback XML is given.
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            
            SetAssetEntryWithFallbackAndEventXml(uri, string.Empty, xml, fetchOverlayTimeline);
        }
        
        public void SetAssetEntryWithFallbackAndEventXml(string uri, string fallbackAssetXml, string secondaryEventFeedXml, bool fetchOverlayTimeline = true)
        {
            // A null URI is allowed only with fallback XML. An empty URI string is not null, so it
            // passes this check and then fails TryCreate below with a UriFormatException.
            if (uri == null && string.IsNullOrEmpty(fallbackAssetXml))
            {
                throw new ArgumentException("Both the asset URL and the fallback XML are null or empty.");
            }

            Uri assetUri = null;
            if (uri != null && !Uri.TryCreate(uri, UriKind.Absolute, out assetUri))
            {
                throw new UriFormatException(string.Format("The URL of the asset entry ({0}) is malformed.", uri));
            }
            
            // Not awaited; the task is stored so that the next load or cleanup waits for it.
            LoadingTask = SetAssetEntryWithFallbackAndEventXmlAsync(
                assetUri, fallbackAssetXml, secondaryEventFeedXml, fetchOverlayTimeline);

            // Cancellation and TimelineEditorInitializationException are swallowed inside the
            // load, so only other errors fault the task. Their first inner exception is rethrown
            // on the editor's dispatcher, where it surfaces as a UI-thread exception.
            LoadingTask.ContinueWith(failedTask =>
                timelineEditor.Dispatcher.Invoke(() => { throw failedTask.Exception.InnerException; }),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        public void SetVideoPreviewAndEventXml(string uri, string xml)
        {
            // Always throws, so SetVideoPreviewUri below always throws too.
            throw new System.NotSupportedException("The Timeline Editor no longer support anything other than assets.");
        }

        public void SetVideoPreviewUri(string uri)
        {
            SetVideoPreviewAndEventXml(uri, string.Empty);
        }

        public string GetEventXml()
        {
            // Throws InvalidOperationException when neither an asset URI nor a video preview is
            // open.
            return GetPreparedFeed().ToString();
        }

        /// <summary>
        /// The mediator and the sentinel are updated first. A null service detaches the host: the
        /// load is cancelled, the cleanup becomes the new LoadingTask, and the update client is
        /// dropped.
        /// </summary>
        public void SetVideoHostService(IVideoHostServiceInterop service)
        {
            hostMediator.SetHostService(service);
            delphiHost = service;
            sentinel.SetHost(delphiHost);
            if (service == null)
            {
                loadingCancellationSource.Cancel();
                // CleanupState is called before LoadingTask is reassigned, so it awaits the
                // previous load rather than itself.
                LoadingTask = CleanupState();
                timelineUpdateServiceClient = null;
            }
        }

        public void ShowMessage(string message)
        {
            timelineEditor.ShowMessage(message, false);
        }

        public void HideMessage()
        {
            timelineEditor.HideMessage();
        }

        public void EnableHostService(bool isEnable)
        {
            viewModel.IsTimelineEditingEnabled = isEnable;
        }
        
        public void Clear()
        {
            viewModel.VideoPlayer.CloseVideo();
        }

        public string GetTimelineName()
        {
            // Falls back to the video title when the timeline name is null or empty.
            return string.IsNullOrEmpty(viewModel.TimelineName) ? viewModel.VideoTitle : viewModel.TimelineName;
        }

        public void Dispose()
        {
            layersChangedDisposable.Dispose();
            previewOverlayManager.Dispose();
            timelineEditor.Dispose();
        }
        
        protected override Visual CreateVisual()
        {
            return timelineEditor;
        }
        
        private void CreateViewModel(IVdfService vdfservice)
        {
            // The view model reports through the same host mediator that this module uses.
            viewModel = new VideoTimelineEditorViewModel(hostMediator) { VdfService = vdfservice, LoadedAction = VideoPlayerLoadedAction.NextChange };
            // The view model's command and key bindings are attached to the editor so that its
            // shortcuts work inside the hosted control.
            timelineEditor.CommandBindings.AddRange(viewModel.CommandBindings);
            playableRelativeTimelineProcessor = new PlayableRelativeTimelineProcessor(vdfservice);
            foreach (var keyBinding in viewModel.KeyBindings)
            {
                timelineEditor.InputBindings.Add(keyBinding);
            }

            viewModel.VideoPlayer = timelineEditor;
            // Adapts the EventHandler-based LayersChangedEvent into an observable of its
            // EventArgs.
            var observable = Observable.FromEvent<EventHandler, EventArgs>(
                d => (s, e) => d(e), h => viewModel.LayersChangedEvent += h, h => viewModel.LayersChangedEvent -= h);
            // Throttle sends TimelineChanged only after 500 ms pass with no further change. For
            // example, changes at 0, 200 and 400 ms produce one notification at about 900 ms.
            layersChangedDisposable = observable.Throttle(TimeSpan.FromMilliseconds(500), scheduler)
                .ObserveOn(scheduler).Subscribe(_ => { hostMediator.TimelineChanged(); });

            timelineEditor.DataContext = viewModel;
        }

        /// <summary>
        /// Posted with BeginInvoke, so it can be called from thread-pool continuations; the update
        /// runs later on the UI thread.
        /// </summary>
        private void SetLoadingStatus(string statusMessage, bool showAbortButton)
        {
            timelineEditor.Dispatcher.BeginInvoke((Action)(() => 
            {
                viewModel.LoadingStatus = statusMessage;
                timelineEditor.SetAbortButtonVisibility(showAbortButton);
            }));
        }
        
        /// <summary>
        /// The background media comes from the asset URI when one is loaded, otherwise from the
        /// player's VideoPreview. The feed passes through the host mediator's outbound preparation
        /// before it is returned.
        /// </summary>
        private XElement GetPreparedFeed()
        {
            var timeline = PlayableRelativeTimelineData.CreateAndPopulateFrom(viewModel);
            
            if (assetItem != null && assetItem.AssetUri != null)
            {
                timeline.BackgroundMediaUrl = assetItem.AssetUri;
            }
            else 
            {
                timeline.BackgroundMediaUrl = viewModel.VideoPreview;
            }
            if (timeline.BackgroundMediaUrl == null)
            {
                throw new InvalidOperationException(
                    "No timeline is currently active (no background media opened, as " +
                    "both the asset entry and the video preview URL in the player are null). " +
                    "Open a video in the Timeline Editor to create a timeline.");
            }
            var feed = playableRelativeTimelineProcessor.ToXml(timeline);
            hostMediator.PrepareOutboundSecondaryEventFeed(feed);
            return feed;
        }
        
        /// <summary>
        /// The await order is deliberate. Continuations up to ProcessAssetEntryAsync keep the
        /// dispatcher context because they touch the view model. After that, ConfigureAwait(false)
        /// lets the rest run on the pool, and UI work is posted back through the Dispatcher.
        /// </summary>
        private async Task SetAssetEntryWithFallbackAndEventXmlAsync(
            Uri assetUri, string fallbackAssetXml, string localTimelineXml, bool fetchOverlayTimeline)
        {
            try
            {
                // If a loading task is still running, abort it.
                loadingCancellationSource.Cancel();
                // A fresh source per load keeps the previous load's token cancelled while this one
                // proceeds.
                loadingCancellationSource = new CancellationTokenSource();
                var mainLoadingCancellationToken = loadingCancellationSource.Token;

                await CleanupState().ConfigureAwait(true);
                // Checked again after cleanup, because another load or a session end may have
                // cancelled this one while the previous load was awaited.
                mainLoadingCancellationToken.ThrowIfCancellationRequested();

                timelineEditor.BeginTimelineEditorInitialization();

                // Captured now: an abort click replaces the field, but this token still records
                // the click for this load.
                var timelineLoadingCancellationToken = timelineLoadingCancellationSource.Token;
                // The linked token guards only the overlay download and the update call, so either
                // the abort button or a new load can cut those short.
                var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                    mainLoadingCancellationToken,
                    timelineLoadingCancellationToken);

                SetLoadingStatus("Loading the video description", false);
                // With no URI, or when fetching fails, a non-empty fallback XML is parsed instead;
                // any failure arrives here as a TimelineEditorInitializationException.
                assetItem = await FetchAssetEntryAsync(
                    assetUri, fallbackAssetXml, mainLoadingCancellationToken).ConfigureAwait(true);

                mainLoadingCancellationToken.ThrowIfCancellationRequested();
                var playableRelativeTimelineUri = await ProcessAssetEntryAsync(assetItem, mainLoadingCancellationToken);

                XElement timelineXml = null;
                SetLoadingStatus("Loading timeline elements", true);
                // A downloaded timeline takes precedence; the local XML is used only when fetching
                // is off or the asset has no timeline URI.
                if (fetchOverlayTimeline && playableRelativeTimelineUri != null)
                {
                    try
                    {
                        timelineXml = await DownloadTimelineAsync(playableRelativeTimelineUri, linkedTokenSource.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation by a new load ends the whole load silently. Cancellation by
                        // the abort button only warns the user and continues without overlays.
                        mainLoadingCancellationToken.ThrowIfCancellationRequested();

                        if (timelineLoadingCancellationToken.IsCancellationRequested)
                        {
                            timelineXml = null;
                            ReportWarning("Loading of timeline elements aborted by user. The video was loaded without overlays.");
                        }
                    }

                    mainLoadingCancellationToken.ThrowIfCancellationRequested();
                }
                else if (!string.IsNullOrEmpty(localTimelineXml))
                {
                    // Malformed local XML throws XmlException here. That exception reaches the
                    // general catch, which reports it, rethrows it, and raises it on the
                    // dispatcher.
                    timelineXml = XElement.Parse(localTimelineXml);
                }

                // The timeline is still null after a 404, after a failed or aborted download, or
                // when no source was given. In those cases an empty timeline with only the
                // background media is built. assetUri is null when the asset came from fallback
                // XML.
                if (timelineXml == null)
                {
                    var emptyTimelineData = new PlayableRelativeTimelineData { BackgroundMediaUrl = assetUri };
                    timelineXml = playableRelativeTimelineProcessor.ToXml(emptyTimelineData);
                }
                else
                {
                    // The timeline's background media link is replaced with the asset URI, whether
                    // the XML was downloaded or supplied locally.
                    timelineXml = playableRelativeTimelineProcessor.SetBackgroundMediaLink(timelineXml, assetUri);
                }

                SetLoadingStatus("Calling update service", true);
                try
                {
                    timelineXml = await UpdateTimelineXmlAsync(timelineXml, linkedTokenSource.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    mainLoadingCancellationToken.ThrowIfCancellationRequested();

                    // After a user abort, timelineXml keeps the pre-update XML, so loading
                    // continues with the timeline as it was downloaded.
                    if (timelineLoadingCancellationToken.IsCancellationRequested)
                    {
                        ReportWarning("Update service aborted by user. The video was loaded with an incomplete timeline");
                    }
                }
                
                mainLoadingCancellationToken.ThrowIfCancellationRequested();
                // Parsing uses only the main token, so the abort button no longer applies from
                // this point.
                var timelineData = await ParsePlayableRelativeTimelineAsync(timelineXml, mainLoadingCancellationToken).ConfigureAwait(false);
                
                Exception exception = null;
                // Awaiting the operation waits until the delegate has run on the UI thread. An
                // exception there is stored in a local variable and rethrown below, so it reaches
                // this method's catch blocks instead of the dispatcher.
                await timelineEditor.Dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        // Checked again on the UI thread, because a new load may have started
                        // between posting this delegate and running it.
                        mainLoadingCancellationToken.ThrowIfCancellationRequested();
                        SetupTimelineEditorFromTimelineXml(timelineData);
                        PlayTimelineEditor();
                    }
                    catch (Exception e)
                    {
                        exception = e; // pass exception to the outer scope
                    }
                }));
                if (exception != null)
                {
                    throw exception;
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore.
            }
            catch (TimelineEditorInitializationException ex)
            {
                // Known initialization failures are shown with their UI message when one exists,
                // and are not rethrown, so LoadingTask completes normally.
                AbortLoadingAndReportError(ex.FormattedMessageForUI ?? ex.Message);
            }
            catch (Exception ex)
            {
                AbortLoadingAndReportError(ex.Message);
                // Rethrowing faults LoadingTask, which the continuation in
                // SetAssetEntryWithFallbackAndEventXml then raises on the dispatcher.
                throw;
            }
        }

        /// <summary>
        /// Fatal path: posted to the UI thread, it stops the view model's loading with the message
        /// and logs the message to the host.
        /// </summary>
        private void AbortLoadingAndReportError(string errorMessage)
        {
            timelineEditor.Dispatcher.BeginInvoke((Action)(() =>
                                                {
                                                    viewModel.AbortTimelineLoading(errorMessage);
                                                    hostMediator.LogErrorToHost(errorMessage);
                                                }));
        }

        /// <summary>
        /// Non-fatal path: shows the exception message in the red box and logs it, while the load
        /// carries on.
        /// </summary>
        private void ReportError(Exception exception)
        {
            timelineEditor.Dispatcher.BeginInvoke((Action)(() =>
                                                {
                                                    viewModel.ShowRedErrorMessageBox(exception.Message);
                                                    hostMediator.LogErrorToHost(exception.Message);
                                                }));
        }
        
        private void ReportWarning(string message)
        {
            timelineEditor.Dispatcher.BeginInvoke((Action)(() =>
                                                {
                                                    viewModel.ShowRedErrorMessageBox(message);
                                                    hostMediator.LogErrorToHost(message);
                                                }));
        }

        /// <summary>
        /// The URI is tried first, then the fallback. With a null URI and fallback XML, the URI
        /// step is skipped. If the URI fails and the fallback is empty, the outer message names
        /// only the download. If both fail, the message has two lines. Cancellation always passes
        /// through unwrapped.
        /// </summary>
        private async Task<AssetItem> FetchAssetEntryAsync(Uri assetUri, string fallbackAssetXml, CancellationToken cancellationToken)
        {
            Exception fetchAssetException = null;
            Exception fallbackParsingException = null;
            try
            {
                try
                {
                    // Try the asset entry URI first
                    if (assetUri != null)
                    {
                        return await assetMediator.FetchAssetEntryAsync(assetUri, cancellationToken).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    fetchAssetException = ex;
                    // No fallback? Fail now.
                    if (string.IsNullOrEmpty(fallbackAssetXml))
                    {
                        throw;
                    }
                }

                // Perhaps there is an asset entry available in the fallback
                try
                {
                    using (var reader = new System.IO.StringReader(fallbackAssetXml))
                    using (var xml = XmlReader.Create(reader))
                    {
                        // Returns from inside the using blocks, so the reader and the XmlReader
                        // are disposed after parsing.
                        return AssetMediator.ParseAssetItem(xml);
                    }
                }
                catch (Exception ex)
                {
                    fallbackParsingException = ex;
                    // Records the parse failure for the combined message and lets the outer catch
                    // wrap it.
                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var msgBuilder = new System.Text.StringBuilder();
                if (fetchAssetException != null)
                {
                    msgBuilder.AppendFormat("An error occurred while downloading the video metadata from the URL \"{0}\" or while parsing it.", assetUri);
                    msgBuilder.AppendFormat(" Message from the system is: {0}", fetchAssetException.Message);
                }
                if (fallbackParsingException != null)
                {
                    if (msgBuilder.Length > 0)
                    {
                        msgBuilder.AppendLine();
                    }
                    msgBuilder.Append("An error occurred while parsing the fallback video metadata.");
                    msgBuilder.AppendFormat(" Message from the system is: {0}", fallbackParsingException.Message);
                }
                // Every non-cancel failure becomes a TimelineEditorInitializationException, which
                // the load shows and does not rethrow.
                throw new TimelineEditorInitializationException(msgBuilder.ToString(), ex);
            }
        }

        /// <summary>
        /// Sets the title and frame rate first. With a preview URI, the video is loaded at the
        /// asset duration and then limited to a non-zero preview duration; without one, an
        /// independent timeline of the asset duration is initialized. Returns the asset's timeline
        /// URI, which may be null.
        /// </summary>
        private async Task<Uri> ProcessAssetEntryAsync(AssetItem assetItem, CancellationToken cancellationToken)
        {
            SetLoadingStatus("Loading initial video data", false);
            viewModel.VideoTitle = assetItem.Title;
            viewModel.FrameRate = assetItem.FrameRate;
            try
            {
                if (assetItem.PreviewUri != null)
                {
                    // ConfigureAwait(true) keeps LimitMediaDuration on the captured UI context.
                    await viewModel.LoadVideo(assetItem.PreviewUri, cancellationToken, assetItem.Duration).ConfigureAwait(true);
                    if (assetItem.PreviewDuration != TimeSpan.Zero)
                    {
                        viewModel.VideoPlayer.LimitMediaDuration(assetItem.PreviewDuration);
                    }
                }
                else
                {
                    await viewModel.InitializeIndependentTimeline(cancellationToken, assetItem.Duration).ConfigureAwait(false);
                }

                return assetItem.PlayableRelativeTimelineUri;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (MediaLoadingFailedException ex)
            {
                // The user-facing details add the preview source URI, while the plain message
                // stays as the original text.
                var detailsForUser = ex.Message + "\n\nSource uri:\n" + assetItem.PreviewUri;
                throw new TimelineEditorInitializationException(ex.Message, detailsForUser, ex);
            }
            catch (Exception ex)
            {
                throw new TimelineEditorInitializationException(
                    string.Format("Error processing the asset entry of the video. Message from the system is: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Returns null for a 404 and for any non-cancel failure, which is reported through
        /// ReportError, so the load continues without overlays.
        /// </summary>
        private async Task<XElement> DownloadTimelineAsync(Uri playableRelativeTimelineUri, CancellationToken cancel)
        {
            cancel.ThrowIfCancellationRequested();
            try
            {
                byte[] responseData;
                try
                {
                    var wc = new System.Net.WebClient();
                    // Cancelling the token calls WebClient.CancelAsync, which makes the download
                    // fail with a RequestCanceled WebException.
                    cancel.Register(wc.CancelAsync);
                    responseData = await wc.DownloadDataTaskAsync(playableRelativeTimelineUri).ConfigureAwait(false);
                }
                catch (System.Net.WebException e)
                {
                    if (e.Status == System.Net.WebExceptionStatus.RequestCanceled)
                    {
                        // Converted so that callers see a cancellation and not a download error.
                        throw new OperationCanceledException(e.Message);
                    }
                    
                    // When the HTTP response code isn't 200 (completed successfully), there is no timeline data.
                    // However, 404 should be treated as a success as there is simply no overlays in the timeline.
                    var httpResponse = e.Response as System.Net.HttpWebResponse;
                    // A 404 ProtocolError returns null quietly. A 500 or a timeout is rethrown,
                    // and the outer catch reports it before returning null.
                    if (e.Status != System.Net.WebExceptionStatus.ProtocolError 
                        || httpResponse == null || httpResponse.StatusCode != System.Net.HttpStatusCode.NotFound)
                    {
                        throw;
                    }
                    return null;
                }
                using (var ms = new System.IO.MemoryStream(responseData))
                {
                    // An unparsable response body throws here and is reported the same way as a
                    // failed download.
                    return XElement.Load(ms);
                }
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    throw;
                }
                var errMessage = string.Format("An error occurred when downloading the timeline elements from \"{0}\". Message from the system is: {1}",
                                               playableRelativeTimelineUri, ex.Message);
                ReportError(new TimelineEditorInitializationException(errMessage, ex));
                return null;
            }
        }

        /// <summary>
        /// Skipped when there is no client or no update URI. A failure is reported and the input
        /// XML is returned, so the load continues without the update.
        /// </summary>
        private async Task<XElement> UpdateTimelineXmlAsync(XElement playableRelativeTimelineXml, CancellationToken cancel)
        {
            if (timelineUpdateServiceClient == null || !timelineUpdateServiceClient.HasUpdateServiceUri)
            {
                return playableRelativeTimelineXml;
            }

            try
            {
                return await timelineUpdateServiceClient.Update(playableRelativeTimelineXml, cancel).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var errMessage = string.Format(
                    "An error occurred while calling the timeline update service at \"{0}\". Message from the system is: {1}",
                    timelineUpdateServiceClient.TimelineUpdateServiceUri, ex.Message);
                ReportError(new TimelineEditorInitializationException(errMessage, ex));
                // Continue without the latest update.
                return playableRelativeTimelineXml;
            }
        }

        /// <summary>
        /// The host mediator sees the inbound feed before the processor parses it; any parse
        /// failure is wrapped as an initialization error.
        /// </summary>
        private async Task<PlayableRelativeTimelineData> ParsePlayableRelativeTimelineAsync(XElement timelineXml, CancellationToken cancellationToken)
        {
            SetLoadingStatus("Loading secondary events", false);
            try
            {
                hostMediator.PrepareInboundSecondaryEventFeed(timelineXml);
                return await playableRelativeTimelineProcessor
                    .LoadFromXmlAsync(timelineXml, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TimelineEditorInitializationException(
                    string.Format("An error occurred. Message from the system is: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Runs inside the dispatcher delegate. The status update here is queued behind that
        /// delegate, so it appears only after the setup finishes.
        /// </summary>
        private void SetupTimelineEditorFromTimelineXml(PlayableRelativeTimelineData timelineData)
        {
            SetLoadingStatus("Initializing the editor", false);
            try
            {
                timelineData.SetupTimelineEditor(viewModel);
            }
            catch (Exception ex)
            {
                throw new TimelineEditorInitializationException(
                    string.Format("An error occurred while updating data elements. Message from the system is: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// First awaits the previous load and ignores its faults. Then it resets the view model
        /// between BeginInternalTimelineDataChanges and EndInternalTimelineDataChanges, and the
        /// finally block makes sure End is called even if a reset throws.
        /// </summary>
        private async Task CleanupState()
        {
            if (LoadingTask != null)
            {
                try
                {
                    await LoadingTask;
                }
                catch (Exception)
                {
                    // Ignore a previous loading task's loading errors.
                }
            }
            
            assetItem = null;

            viewModel.BeginInternalTimelineDataChanges();

            try
            {
                viewModel.VideoTitle = string.Empty;
                viewModel.MarkIn = TimeSpan.Zero;
                viewModel.MarkOut = TimeSpan.Zero;
                viewModel.PosterFramePosition = TimeSpan.Zero;

                viewModel.VideoPlayer.CloseVideo();
                viewModel.RemoveAllItems();
                viewModel.IsEnabled = false;
            }
            finally
            {
                viewModel.EndInternalTimelineDataChanges();
            }
        }

        /// <summary>
        /// Enables the editor only when an asset is loaded, the video loaded without an error
        /// message, and the control is loaded; otherwise it stays disabled from cleanup, with no
        /// error.
        /// </summary>
        private void PlayTimelineEditor()
        {
            try
            {
                if (assetItem != null && String.IsNullOrEmpty(viewModel.VideoLoadingErrorMessage) && timelineEditor.IsLoaded)
                {
                    timelineEditor.EndTimelineEditorInitialization();

                    viewModel.IsEnabled = true;

                    timelineEditor.VCP4155LoopToggleButtonUpdateHack(viewModel.IsVideoLoopEnabled);
                }
            }
            catch (Exception ex)
            {
                throw new TimelineEditorInitializationException(
                    string.Format("An error occurred while setting timeline editor to play. Message from the system is: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Cancels the running load's overlay download or update, and installs a fresh source so
        /// that the next load starts uncancelled.
        /// </summary>
        private void OnTimelineEditorAbortButtonClicked(object sender, EventArgs e)
        {
            timelineLoadingCancellationSource.Cancel();
            timelineLoadingCancellationSource = new CancellationTokenSource();
        }

        private void OnTimelineEditorInternalError(object sender, InternalErrorEventArgs e)
        {
            hostMediator.LogErrorToHost(e.ErrorMessage);
        }

        /// <summary>
        /// Unlike SetVideoHostService(null), this keeps the update client and does not store the
        /// cleanup in LoadingTask.
        /// </summary>
        private async void HostMediatorOnSessionEnded(object sender, EventArgs eventArgs)
        {
            loadingCancellationSource.Cancel();
            await CleanupState().ConfigureAwait(true);
        }
    }
}
