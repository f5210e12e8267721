using System;
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Selroto.Mse.MseClient;
using Selroto.Mse.Preview;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using Selroto.XmlWrappers;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using TaskStackItem = System.Threading.Tasks.Task<System.Windows.Media.ImageSource>;

namespace Selroto.Mse.Playlist
{
  /// <summary>
  /// Enablers for custom loading operations of thumbnails, that should happen in the MSE model layer.
  /// </summary>
  internal class ThumbnailLoader : IThumbnailLoader 
  {
    private const int DefaultCacheCapacity = 1000;
    private const string UniqueIdentifierForThumbnailUrl = "?auth";
    private const string SnapshotRequestEnd = "</snapshotrequest>";

    /// <summary>
    /// Holds the cache keys in insertion order so the oldest key is evicted first once the capacity
    /// is exceeded.
    /// </summary>
    private readonly ConcurrentQueue<string> cacheQueue = new ConcurrentQueue<string>(); // stores uris and is in sync with the Cache
    private readonly ConcurrentDictionary<string, ImageSource> cache = new ConcurrentDictionary<string, ImageSource>(); // stores images per uri
    /// <summary>
    /// Pushes and pops go through a ConcurrentStack, so the newest requested thumbnail is loaded
    /// first.
    /// </summary>
    private BlockingCollection<TaskStackItem> stack = new BlockingCollection<TaskStackItem>(new ConcurrentStack<TaskStackItem>());
    /// <summary>
    /// Defaults to the thread pool scheduler until a UI scheduler is assigned through
    /// GuiTaskScheduler.
    /// </summary>
    private TaskScheduler ui = TaskScheduler.Default;

    private readonly int cacheCapacity;

    public ThumbnailLoader() : this(DefaultCacheCapacity)
    {
    }

    /// <summary>
    /// The background loop starts here, so tasks added through LoadThumbnailForEntry run without
    /// any further call.
    /// </summary>
    internal ThumbnailLoader(int cacheLimit)
    {
      cacheCapacity = cacheLimit;
      Restart();
    }


    /// <summary>
    /// Set this flag if you don't want the thumbnails to be loaded from the atom thumbnail uri.
    /// This is useful when you know that the mse/Viz Engine/Preview will not be available in the location where the tool is used (Eg. when creating an MSE package).
    /// </summary>
    public bool DisableFetchingFromAtomThumbnailUri { get; set; }


    public IPortableDispatcher Dispatcher { get; set; }


    /// <summary>
    ///  TaskScheduler used to represent the UI thread (when running in the GUI)
    /// </summary>
    public TaskScheduler GuiTaskScheduler
    {
      get { return ui; }
      set { ui = value; }
    }


    /// <summary>
    /// Two different thumbnail providers. 
    /// </summary>
    /// <example>
    /// Eg. In Viz connector we use IBitmapProvider. This interface is really used to get thumbnails for Viz scenes,
    /// and should ideally be named VizIconProvider (but is not because of legacy issues)
    /// In Viz connector the IPlaylistEntryThumbnailProvider is probably never implemented, but should
    /// be in the cases where the Playlist class is consumed outside the scope of the Viz Connector.
    /// </example>
    public IBitmapProvider VizThumbnailProvider { get; set; }


    public IPlaylistEntryThumbnailProvider ThumbnailProvider { get; set; }


    internal ConcurrentQueue<string> CacheQueue
    {
      get { return cacheQueue; }
    }


    internal ConcurrentDictionary<string, ImageSource> Cache
    {
      get { return cache; }
    }

    private MseConnection mse;
    internal MseConnection Mse
    {
      get { return mse; }
      set
      {
        mse = value;
        // The fallback preview server config is rebuilt each time the connection is replaced, so
        // the host check follows the current connection.
        previewServerConfig = new FallbackPreviewServer(mse);
      }
    }

    private FallbackPreviewServer previewServerConfig;
    /// <summary>
    /// Returns true when the Preview server is configured, otherwise false.
    /// </summary>
    public bool HasValidPreviewServerConfig()
    {
      return previewServerConfig != null && (!string.IsNullOrEmpty(previewServerConfig.PreviewServerHost));
    }


    /// <summary>
    /// Loads images from artist entered thumbnails, atom feed entry and scripted thumbnail sources.
    /// </summary>
    /// <param name="entry"></param>
    /// <param name="forceLoading"> Set to true if you are requesting the thumbnail through the Playlist_ForceLoadThumbnailForEligibleScene action,
    /// using this parameter will also trigger updates of the thumbnail uris.
    /// Set to false if you just want to lazy load the thumbnails, which will not update the thumbnail.</param>
    /// <returns>A task that when started loads the thumbnail.</returns>
    public TaskStackItem LoadThumbnailForEntry(PlaylistEntry entry, bool forceLoading)
    {
      // The error hint is cleared before queuing, because the loaders append messages to it during
      // the run.
      entry.ThumbnailErrorHint = string.Empty;
      var loadThumbnail = CreateTaskForLoadingThumbnailForEntry(entry, forceLoading);
      // The task is created unstarted; the background loop calls Start on it, so callers must not
      // start it themselves.
      stack.Add(loadThumbnail);
      return loadThumbnail;
    }
    
    
    public ImageSource TryGetThumbnailFromEntry(PlaylistEntry entry)
    {
      return LoadThumbnailFromImageNode(entry);
    }


    public void Cancel()
    {
      try
      {
        // Cancelling replaces the stack, so tasks queued but not yet popped are dropped and their
        // Task never completes.
        Restart();
      }
      catch (Exception exception)
      {
        AppLog.Exception(exception);
      }
    }

    public void Dispose()
    {
      // Only stops the background loop; a task that is already running finishes on its own.
      backgroundStackPopperCancellationTokenSource.Cancel();
    }
    private CancellationTokenSource backgroundStackPopperCancellationTokenSource; 


    /// <summary>
    /// Adds the playout context to the snapshot request in the uri's query, but only when the
    /// request carries no context yet; otherwise the uri is returned unchanged.
    /// </summary>
    private static string ReplaceContext(PlaylistEntry entry, string thumbnailUri)
    {
      var context = entry.GetPlayoutContext();

      if (context.Count > 0)
      {
        var uri = new Uri(thumbnailUri);
        var query = uri.GetComponents(UriComponents.Query, UriFormat.Unescaped);

        var existingSnapshot = new SnapshotRequest(ExtractSnapshotXml(query));

        if (existingSnapshot.GetContext().Count == 0) // only add context if the request doesn't already have a context set
        {
          existingSnapshot.SetContext(context);

          var updatedSnapshotContext = ExtractSnapshotXml(existingSnapshot.ToXml());

          if (!string.IsNullOrEmpty(updatedSnapshotContext))
          {
            if (string.IsNullOrEmpty(query))
              query = "s=" + updatedSnapshotContext;
            else
              ReplaceSnapshotXml(ref query, updatedSnapshotContext);

            // Renames an existing sc parameter so that it no longer takes part in the request.
            var uriBuilder = new UriBuilder(uri) 
            { Query = query.Replace("&sc=", "&sc_not_in_use=") };
            return Uri.EscapeUriString(uriBuilder.Uri.ToString());
          }
        }
      }
      return thumbnailUri;
    }

    /// <summary>
    /// Splices the new snapshot request in place of the old one; when no request is found at a
    /// position above zero, it is appended as an s parameter.
    /// </summary>
    private static void ReplaceSnapshotXml(ref string source, string newSnapshotRequest)
    {
      var start = source.IndexOf("<snapshotrequest");
      var end = source.IndexOf(SnapshotRequestEnd) + SnapshotRequestEnd.Length;

      // A start of zero is not accepted as a match, so a query that begins with the tag gets an
      // appended parameter instead. When the end tag is missing, IndexOf gives -1 and end equals
      // Length-1, which fails the check.
      if (start > 0 && end > (SnapshotRequestEnd.Length) && !string.IsNullOrEmpty(newSnapshotRequest))
      {
        var result = new StringBuilder();
        result.Append(source.Substring(0, start));
        result.Append(newSnapshotRequest);
        result.Append(source.Substring(end));
        source = result.ToString();
      }
      else
        source = source + "&s=" + newSnapshotRequest;
    }

    /// <summary>
    /// Returns the text from "&lt;snapshotrequest" up to and including its end tag, or empty when
    /// either is missing. For "s=&lt;snapshotrequest&gt;x&lt;/snapshotrequest&gt;" it gives
    /// everything from index 2.
    /// </summary>
    private static string ExtractSnapshotXml(string source)
    {
      var start = source.IndexOf("<snapshotrequest");
      var end = source.IndexOf(SnapshotRequestEnd) + SnapshotRequestEnd.Length;

      if (start > 0 && end > (SnapshotRequestEnd.Length))
      {
        return source.Substring(start, end - start);
      }
      return string.Empty;
    }

    private static Stream DownloadUriToStream(string uri, IUriGetter uriGetter, PlaylistEntry entry)
    {
      try
      {
        var downLoadData = uriGetter.DownloadData(uri);

        // A download that reports an exception may still carry bytes, so the content is returned
        // whenever it is present.
        if (downLoadData.Exception != null)
        {
          var message = string.Format("{0} when downloading data from {1}.", downLoadData.Exception.Message, uri);
          AppLog.Info(message);
          entry.ThumbnailErrorHint = entry.ThumbnailErrorHint + " " + message;
        }

        var contentAsBytes = downLoadData.ByteContent;
        return contentAsBytes == null ? null : new MemoryStream(contentAsBytes);
      }
      catch (Exception exception)
      {
        var message = string.Format("Unable to load thumbnail uri: {0} ({1})", exception.Message, uri);
        AppLog.Info(message);
        // An exception replaces the hint, while a reported download error is appended to it.
        entry.ThumbnailErrorHint = message;
        return null;
      }
    }

    /// <summary>
    /// Returns the image when one was fetched. Otherwise null.
    /// </summary>
    private ImageSource LoadThumbnailUri(string uri, IUriGetter uriGetter, bool forceLoading, PlaylistEntry entry)
    {
      try
      {
        if (string.IsNullOrEmpty(uri))
        {
          AppLog.Info("Loading thumbnail from uri failed: {1} ({0})", uri, "The uri is empty.");
          return null;
        }

        if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
        {
          var message = string.Format("Loading thumbnail from uri failed: {1} ({0})", uri, "The uri is not well formed.");
          AppLog.Info(message);
          entry.ThumbnailErrorHint = entry.ThumbnailErrorHint + " " + message;
          return null;
        }

        var image = LookInCache(uri);

        // forceLoading downloads again even when the uri is cached.
        if ((image == null) || forceLoading)
        {
          var stream = DownloadUriToStream(uri, uriGetter, entry);
          if (stream != null)
            image = CreateImage(stream);
        }
        return image;
      } 
      catch (Exception exception)
      {
        AppLog.Info("Loading thumbnail from uri failed: {1} ({0})", uri, exception.Message);
      }
      return null;
    }

    /// <summary>
    /// Creates a task (encapsulating work) that loads the thumbnail. The task should be applied to the tasks stack.
    /// </summary>
    /// <param name="playlistEntry"></param>
    /// <param name="forceLoading"></param>
    /// <returns></returns>
    private TaskStackItem CreateTaskForLoadingThumbnailForEntry(PlaylistEntry playlistEntry, bool forceLoading)
    {
      // Lambda closure representing the batch operation of collecting different kinds of thumbnails
      return new TaskStackItem(param =>
      {
        var entry = ((PlaylistEntry)param);
        var result = LoadThumbnailFromAttributeThumbnailUri(entry, forceLoading);
        if (result == null)
        {
          result = LoadThumbnailFromAtomEntryThumbnailUri(entry, forceLoading)
                   ?? LoadFromVizThumbnailProvider(entry, forceLoading)
                   ?? LoadFromThumbnailProvider(entry, forceLoading);
        }
        // Clears the progress text even when every source failed.
        playlistEntry.ThumbnailLoadingProgress = string.Empty;
        return result;
      }, playlistEntry);
    }

    private ImageSource LoadThumbnailFromImageNode(PlaylistEntry entry)
    {
      try
      {
        if (!entry.Model.ThumbnailData.IsNullOrZeroLength())
        {
          return CreateImage(new MemoryStream(entry.Model.ThumbnailData));
        }
      }
      catch (Exception exception)
      {
        AppLog.Info(string.Format("{0} Happened while loading thumbnail image for element at: {1}", exception.Message, entry.Path));
      }
      return null;
    }

    private ImageSource LoadThumbnailFromAttributeThumbnailUri(PlaylistEntry entry, bool forceLoading)
    {
      try
      {
        var cachedAttributeThumbnailUri = entry.ThumbnailUri;
        entry.ThumbnailLoadingProgress = string.Format("Fetching thumbnail from thumbnail uri: {0} for scene {1} ", cachedAttributeThumbnailUri, entry.Name);
        if (!string.IsNullOrEmpty(cachedAttributeThumbnailUri))
        {
          var image = LookInCache(cachedAttributeThumbnailUri);
          if ((image == null) || forceLoading)
          {
            image = LoadThumbnailUri(cachedAttributeThumbnailUri, entry.Playlist.UriGetter, forceLoading, entry);
            if (image != null)
            {
              AddToCache(cachedAttributeThumbnailUri, image);
            }
          }
          return image;
        }
      }
      catch (Exception exception)
      {
        AppLog.Info(string.Format("{0} Happened while loading thumbnail uri for element at: {1}", exception.Message, entry.Path));
      }
      return null;
    }

    private void AddToCache(string id, ImageSource thumbnail)
    {
      // Everything from the last "?auth" on is cut off, so uris that differ only in that part
      // share one cache entry. LookInCache applies the same rule.
      var index = id.LastIndexOf(UniqueIdentifierForThumbnailUrl);
      if (index > 0) id = id.Substring(0, index);
      if (!cache.ContainsKey(id))
      {
        cacheQueue.Enqueue(id);
        // The entry is added before the count check, so the cache briefly holds capacity+1
        // entries; evicting the oldest key brings it back to capacity.
        if (cacheQueue.Count > cacheCapacity)
        {
          string removedKey;
          cacheQueue.TryDequeue(out removedKey);
          if (!string.IsNullOrEmpty(removedKey))
          {
            ImageSource removedValue; cache.TryRemove(removedKey, out removedValue);
          }
        }
      }

      // An existing key only has its image replaced; its place in the eviction order stays the
      // same.
      cache[id] = thumbnail;
    }
    

    private ImageSource LoadThumbnailFromAtomEntryThumbnailUri(PlaylistEntry entry, bool forceLoading)
    {
      try
      {
        if (!DisableFetchingFromAtomThumbnailUri && entry.Playlist != null && entry.Playlist.MseConnection != null)
        {
          entry.ThumbnailLoadingProgress = 
            string.Format("Fetching thumbnail from Viz Preview Server: {0} for entry {1}", 
                          previewServerConfig == null ? string.Empty : previewServerConfig.PreviewServerHost, entry.Name);
          
          var tcs = new TaskCompletionSource<ImageSource>();

          if (!string.IsNullOrEmpty(entry.AtomThumbnailUri))
          {
            // With a known atom thumbnail uri the image is loaded directly; otherwise the entry
            // uri is looked up first through the connection.
            Task.Factory.StartNew(() => LoadThumbnailFromUri(entry, tcs, forceLoading));
          }
          else
          {
            // GetUriAt runs on the GUI scheduler, and its callback then continues on the thread
            // pool.
            Task.Factory.StartNew(() => // to avoid crossthreading - Call and result on the dispatcher thread (main thread)
              entry.Playlist.MseConnection.GetUriAt(entry.Path, entry.CollectionPath,
              (uri) => OnGotEntryUri(entry, uri, tcs, forceLoading)),
              CancellationToken.None,
              TaskCreationOptions.None,
              ui).ContinueWith(task =>
              {
                AppLog.Exception(task.Exception);
                tcs.TrySetResult(null);
              }, TaskContinuationOptions.OnlyOnFaulted);
          }
          // wait for result
          if (tcs.Task.Wait(20000))
            return tcs.Task.Result;
          var timeoutMessage = "Timeout while waiting for thumbnail from entry uri: " + entry.Path;
          AppLog.Info(timeoutMessage);
          entry.ThumbnailErrorHint = entry.ThumbnailErrorHint + " " + timeoutMessage;
          return null;
        }
      }
      catch (Exception exception)
      {
        AppLog.Info(string.Format("{0} Happened while loading thumbnail uri for element at: {1}", exception.Message, entry.Path));
      }
      return null;
    }


    // Load the image from the entry's atom thumbnail uri, with its thumbnail context replaced by the playout context
    private void LoadThumbnailFromUri(PlaylistEntry entry, TaskCompletionSource<ImageSource> tcs, bool forceLoading)
    {
      Task.Factory.StartNew(() =>
      {
        try
        {
          ImageSource img = null;
          // replace thumbnail context in entry.AtomThumbnailUri with playout context
          var updatedThumbnailUri = ReplaceContext(entry, entry.AtomThumbnailUri);

          if (!string.IsNullOrEmpty(updatedThumbnailUri)) img = LoadThumbnailUri(updatedThumbnailUri, entry.Playlist.UriGetter, forceLoading, entry);
          if (img != null)
          {
            AddToCache(updatedThumbnailUri, img);
            tcs.SetResult(img);
            return;
          }
        }
        catch (Exception exception)
        {
          AppLog.Exception(exception);
        }
        //We add the exception handling to the taskcompletion sourve so that we don't get unobserved exceptions.
        tcs.SetResult(null);
        return;
      }).ContinueWith(task => AppLog.Exception(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }



    

    private ImageSource LoadFromThumbnailProvider(PlaylistEntry entry, bool forceLoading)
    {
      ImageSource img = null;
      try
      {
        if (ThumbnailProvider != null)
        {
          entry.ThumbnailLoadingProgress = string.Format("Fetching thumbnail from thumbnail provider for scene {0} ", entry.Name);

          img = ThumbnailProvider.GetThumbnail(entry, forceLoading) as ImageSource;
          
          if (img == null)
          {
            var tcs = new TaskCompletionSource<ImageSource>();

            ThumbnailProvider.GetThumbnailAsync(entry, (sender, icon) => tcs.SetResult(icon as ImageSource), forceLoading);

            // A time out is needed here, because the asynchronous call to the thumbnail provider sometimes never completed.
            if (tcs.Task.Wait(20000))
              img = tcs.Task.Result;
            else
            {
              var message = "Timeout while waiting for ThumbnailProvider: " + entry.Description;
              AppLog.Info(message);
              entry.ThumbnailErrorHint = entry.ThumbnailErrorHint + " " + message;
            }
          }
        } 
      }
      catch (Exception exception)
      {
        AppLog.Info(string.Format("{0} Happened while loading thumbnail for element at: {1}", exception.Message, entry.Path));
      }
      return img;
    }

    private ImageSource LoadFromVizThumbnailProvider(PlaylistEntry entry, bool forceLoading)
    {
      ImageSource img = null;
      try
      {
        if (VizThumbnailProvider != null)
        {
          // Resolving allows for the Preview to load the uri directly if needed.
          var resolvedScene = entry.ResolveScenePath();
          entry.ThumbnailLoadingProgress = string.Format("Fetching thumbnail from icon provider for scene {0}", entry.Name);

          // These two scene names are skipped; they get no icon from the Viz provider.
          if (!string.IsNullOrEmpty(resolvedScene) && resolvedScene != "selroto_stillstore" && resolvedScene != "mse_viz_video")
          {
            img = LookInCache(resolvedScene);

            if ((img == null) || forceLoading)
            {
              var tcs = new TaskCompletionSource<ImageSource>();
              VizThumbnailProvider.GetBitmapAsync(resolvedScene, (sender, icon) => tcs.SetResult(icon as ImageSource),forceLoading);

              // The wait is capped at one second; on timeout the callback may still set the result
              // later, but nothing reads it.
              if (tcs.Task.Wait(1000))
              {
                img = tcs.Task.Result;
                if (img != null)
                {
                  AddToCache(resolvedScene, img);
                }
                else
                {
                  var message = "VizIconProvider did not return anything for: " + resolvedScene;
                  AppLog.Info(message);
                  entry.ThumbnailErrorHint = entry.ThumbnailErrorHint + " " + message;
                }
              }
              else
              {
                var message = "Timeout while waiting for viz scene icon: " + resolvedScene;
                AppLog.Info(message);
                entry.ThumbnailErrorHint = entry.ThumbnailErrorHint + " " + message;
              }
            }
          }
          else
          {
            entry.ThumbnailErrorHint += " VizIconProvider: No scenepath could be resolved.";
          }
        }
      }
      catch (Exception exception)
      {
        AppLog.Info(string.Format("{0} Happened while loading thumbnail uri for element at: {1}", exception.Message, entry.Path));
      }
      return img;
    }

    private ImageSource CreateImage(Stream stream = null)
    {
      try
      {
        // When a dispatcher is injected and we are already on its thread, create the image right away.
        if (Dispatcher != null && Dispatcher.CheckAccess())
        {
          var image = new System.Windows.Media.Imaging.BitmapImage();
          image.BeginInit();
          image.StreamSource = stream;
          image.EndInit();
          if (image.CanFreeze) image.Freeze();
          return image;
        }
        else
        {
          // Execute on the UI thraed
          return Task.Factory.StartNew<ImageSource>(() =>
            {
              var image = new System.Windows.Media.Imaging.BitmapImage();
              image.BeginInit();
              image.StreamSource = stream;
              image.EndInit();
              if (image.CanFreeze) image.Freeze();
              return image;
            },
            CancellationToken.None,
            TaskCreationOptions.None,
            ui).Result;
        }
      }
      catch (Exception exception)
      {
        AppLog.Exception(exception);
      }

      return null;
    }

    // When an entry uri has been loaded get the content, extract the thumbnail uri ($entry/media:group/media:thumbnail) and set it on the entry
    // Then load a the image from the thumbnail uri
    private void OnGotEntryUri(PlaylistEntry entry, string uri, TaskCompletionSource<ImageSource> tcs, bool forceLoading)
    {
      Task.Factory.StartNew(() => //call preview
      {
        ImageSource img = null;
        //We add the exception handling to the taskcompletion sourve so that we don't get unobserved exceptions.
        try
        {
          if (!string.IsNullOrEmpty(uri) && (entry.Playlist.UriGetter != null))
          {
            var result = entry.Playlist.UriGetter.GetUri(uri).Content;

            if (!string.IsNullOrEmpty(result))
            {
              XDocument doc = XDocument.Parse(result);
              var nsmgr = new XmlNamespaceManager(new NameTable());
              nsmgr.AddNamespace("media", "http://search.yahoo.com/mrss/");
              var thumbnailUrls = (IEnumerable)doc.XPathEvaluate("//media:thumbnail/@url", nsmgr);
              // Takes the first media:thumbnail url attribute in the MRSS namespace; the result is
              // stored on the entry, so later loads use the direct path.
              entry.AtomThumbnailUri = (string)thumbnailUrls.Cast<XAttribute>().FirstOrDefault();

              if (string.IsNullOrEmpty(entry.AtomThumbnailUri))
              {
                // The hint tells apart three cases: no preview host, a malformed host, or a feed
                // without a thumbnail.
                if (previewServerConfig != null && string.IsNullOrEmpty(previewServerConfig.PreviewServerHost))
                {
                  entry.ThumbnailErrorHint += " No PreviewServer configured.";
                }
                else if (previewServerConfig != null && !Uri.IsWellFormedUriString(previewServerConfig.PreviewServerHost, UriKind.Absolute))
                {
                  entry.ThumbnailErrorHint += string.Format(" The preview server uri is not well formed: '{0}'.", previewServerConfig.PreviewServerHost);
                }
                else
                {
                  entry.ThumbnailErrorHint += " No ThumbnailUri in the feed entry for the element.";
                }

                //Still set tcs.SetResult to continue processing on VIZ GetUriAt.
                tcs.SetResult(null);
                return;
              }

              // replace thumbnail context in entry.AtomThumbnailUri with playout context
              var updatedThumbnailUri = ReplaceContext(entry, entry.AtomThumbnailUri);
              if (!string.IsNullOrEmpty(updatedThumbnailUri))
                img = LoadThumbnailUri(updatedThumbnailUri, entry.Playlist.UriGetter, forceLoading, entry);

              if (img != null)
              {
                AddToCache(updatedThumbnailUri, img);
                tcs.SetResult(img);
                return;
              }
            }
          }
        }
        catch (Exception exception)
        {
          AppLog.Exception(exception);
        }

        //We add the exception handling to the taskcompletion sourve so that we don't get unobserved exceptions.
        tcs.SetResult(null);
        return;
      }).ContinueWith(task => AppLog.Exception(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Try to load the uri from the cache.
    /// </summary>
    /// <returns>An image if it exists, otherwise null.</returns>
    private ImageSource LookInCache(string uri)
    {
      ImageSource img;
      var index = uri.LastIndexOf(UniqueIdentifierForThumbnailUrl);
      if (index > 0) uri = uri.Substring(0, index);
      cache.TryGetValue(uri, out img);
      return img;
    }

    private void Restart()
    {
      // cancel and restart the backgroung task
      if (this.backgroundStackPopperCancellationTokenSource != null)
      {
        // The old loop sees cancellation and exits, and the new stack is created before the new
        // loop starts, so old items are never consumed.
        this.backgroundStackPopperCancellationTokenSource.Cancel(false);
        this.stack = new BlockingCollection<TaskStackItem>(new ConcurrentStack<TaskStackItem>());
      }

      this.backgroundStackPopperCancellationTokenSource = new CancellationTokenSource();

      CancellationToken cancellationToken = this.backgroundStackPopperCancellationTokenSource.Token;

      Task.Factory.StartNew(() =>
      {
        try
        {
          // Runs one task at a time, waiting for each before taking the next, so at most one entry
          // loads at a time.
          foreach (var task in stack.GetConsumingEnumerable(cancellationToken))
          {
            try
            {
              task.Start();
              // Cancelling stops the wait but not the running task.
              task.Wait(cancellationToken);
            }
            catch (OperationCanceledException)
            {
              return;// Cancelled
            }
            catch (Exception exception)
            {
              AppLog.Exception(exception);
            }
          }
        }
        catch (OperationCanceledException)
        {
          return; // Cancelled
        }
        catch (Exception exception)
        {
            AppLog.Exception(exception);
        }

      }, cancellationToken);
    }
  }
}
