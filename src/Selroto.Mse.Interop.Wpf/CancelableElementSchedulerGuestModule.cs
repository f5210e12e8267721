/*
 * Exposes an element scheduler for one MSE host to COM clients. Init creates the scheduler.
 * SetCallbacks routes the scheduler's before/after schedule events to a COM callback object.
 * SetShowPath loads the show and master-template playlists into the shared pool. Scheduling by
 * path, querying supported commands and setting the last-read element all look the entry up in
 * that pool. When the entry is missing but its parent group exists, they subscribe to the group's
 * CollectionChanged and finish the work once an entry with that path is added. Every method that
 * touches ElementScheduler needs Init to have run first, because the property stays null until
 * then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Selroto.Mse.MseClient.ElementScheduler;
using Selroto.Mse.Playlist;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Interop.Wpf
{
  [ComVisible(true)]
  [Guid("C10C1AAA-B387-434E-90D5-9E31340D6002")]
  public class CancelableElementSchedulerGuestModule : MseGuestModuleBase, IInteropCancelableElementScheduler
  {
    /// <summary>
    /// COM callback object; the scheduler event handlers are subscribed only while this is
    /// non-null.
    /// </summary>
    private ICancelableElementSchedulerCallbacks schedulerCallbacks;

    // Keep track of showPlaylist and MasterTemplatePlaylist
    private Playlist.Playlist showPlaylist;
    /// <summary>
    /// Loaded from the "mastertemplates" subpath of the show path and replaced whenever SetShowPath
    /// runs.
    /// </summary>
    private Playlist.Playlist masterTemplatePlaylist;


    // Message handling of actions when elements are not editable yet
    private readonly Dictionary<string, Tuple<string, IDictionary<string, string>, PlaylistGroup>> waitingScheduleActionPaths =
      new Dictionary<string, Tuple<string, IDictionary<string, string>, PlaylistGroup>>();

    /// <summary>
    /// Maps a command to the path waiting under it and is the reverse index of
    /// waitingScheduleActionPaths, which maps a path to its command, context and parent group. Both
    /// maps are always changed together, so there is at most one deferred schedule per command and
    /// one per path.
    /// </summary>
    private readonly Dictionary<string, string> waitingScheduleActionCommands =
      new Dictionary<string, string>();

    // Keeps track of asynchronus call of GetSupportedCommands until element is available
    private string waitingForSupportedSchedulePath;
    /// <summary>
    /// Only one supported-commands request can wait at a time; a new request unsubscribes from the
    /// previous parent before replacing it.
    /// </summary>
    private PlaylistGroup waitingForSupportedScheduleParent;

    // Keeps track of asynchronus call of SetLastReadElementByPath until element is available
    private string waitingForSetLastReadPath;
    /// <summary>
    /// An empty path here, as set by CancelWaitingForSetLastRead, means no last-read request is
    /// pending.
    /// </summary>
    private PlaylistGroup waitingForSetLastReadParent;

    /// <summary>
    /// Gets the element scheduler for the current MSE instance.
    /// </summary>
    public CancelableElementScheduler ElementScheduler { get; private set; }

    /// <summary>
    /// SetMseHost must run before the scheduler is built, since the scheduler is constructed from
    /// the Mse connection it sets. As in the other public methods, errors are traced and rethrown
    /// so the COM caller still receives them.
    /// </summary>
    public void Init(string host)
    {
      try
      {
        SetMseHost(host);
        ElementScheduler = new CancelableElementScheduler(Mse);
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }

    /// <summary>
    /// Old handlers are detached before the old COM object is released, so no event reaches a
    /// released object. Passing null detaches the handlers and leaves none attached.
    /// </summary>
    public void SetCallbacks(ICancelableElementSchedulerCallbacks callbacks)
    {
      try
      {
        // remove previous callbacks
        if (schedulerCallbacks != null)
        {
          ElementScheduler.OnBeforeSchedulePath -= OnBeforeSchedulePath;
          ElementScheduler.OnAfterSchedulePath -= OnAfterSchedulePath;
          ElementScheduler.OnBeforeScheduleXml -= OnBeforeScheduleXml;
          ElementScheduler.OnAfterScheduleXml -= OnAfterScheduleXml;

          // Only runtime-callable wrappers are released explicitly; a managed callbacks
          // implementation is simply dropped.
          if (Marshal.IsComObject(schedulerCallbacks))
          {
            Marshal.ReleaseComObject(schedulerCallbacks);
          }
        }

        // set new callbacks
        schedulerCallbacks = callbacks;

        // add new callback
        if (schedulerCallbacks != null)
        {
          ElementScheduler.OnBeforeSchedulePath += OnBeforeSchedulePath;
          ElementScheduler.OnAfterSchedulePath += OnAfterSchedulePath;
          ElementScheduler.OnBeforeScheduleXml += OnBeforeScheduleXml;
          ElementScheduler.OnAfterScheduleXml += OnAfterScheduleXml;
        }
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }

    public void SetShowPath(string path)
    {
      try
      {
        LoadAndAddPlaylistToPool(path, false, ref showPlaylist);
        LoadAndAddPlaylistToPool(path.AddPath("mastertemplates"), true, ref masterTemplatePlaylist);  
        // If the show file needs to be upgraded (due to a legacy cliplist), wait until the playlist is ready 
        // (and the data providers have been added). Otherwise, the cliplist corresponding to the show file
        // needs to be added manually to make the data providers work.
        var showLegacyConverter = new ShowLegacyConverter();
        // Runs after both playlists are loaded, on the show playlist only.
        showLegacyConverter.UpgradeEntriesWhenComplete(showPlaylist);
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      } 
    }

    /// <summary>
    /// Drops the previously held playlist from the pool by its own path. It then reuses a pooled
    /// playlist at the new path if the pool has one, or otherwise creates one and adds it. The ref
    /// parameter lets one helper update either the show or the master-template field.
    /// </summary>
    private void LoadAndAddPlaylistToPool(string path, bool isMasterTemplateList, ref Playlist.Playlist playlist)
    {
      if (playlist != null)
      {
        PlaylistPool.GetInstance().RemovePlaylist(playlist.Path);
      }

      playlist = PlaylistPool.GetInstance().GetPlaylist(path);
      if (playlist != null)
      {
        return;
      }

      playlist = new Playlist.Playlist(Mse, path, isMasterTemplateList);
      PlaylistPool.GetInstance().AddPlaylist(playlist);
    }

    /// <summary>
    /// If the entry is missing and cannot be waited for, the error is logged with a pool dump and
    /// the method returns without throwing.
    /// </summary>
    public void ScheduleElementPath(string path, string command, IInteropDictionary contextVariables, bool waitForElement)
    {
      try
      {
        var contextDictionary = InteropDictionaryToDictionary(contextVariables);

        PlaylistGroup parentGroup;
        var playlistEntry = PlaylistPool.GetInstance().FindPlaylistEntry(path, out parentGroup);

        if (playlistEntry == null)
        {
          if (waitForElement && parentGroup != null)
          {
            ScheduleElementWhenAvailable(path, command, contextDictionary, parentGroup);
          }
          else
          {
            AppLog.Error($"Failed to schedule element \"{path}\" with command \"{command}\".");
            AppLog.Debug("waitForElement: " + waitForElement);
            AppLog.Debug("parentGroup: " + (parentGroup == null ? "null" : parentGroup.Path));
            AppLog.Debug("PlaylistPool state:" + Environment.NewLine + PlaylistPool.GetInstance().DumpPoolState());
          }
          return;
        }

        // A deferred schedule waiting under the same command is dropped first, so it cannot fire
        // later and override this newer request.
        RemoveWaitingScheduleAction(command);

        ElementScheduler.SchedulePlaylistEntry(playlistEntry, command, contextDictionary);
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }

    public void ScheduleXml(string xml, string command, string originPath, IInteropDictionary contextVariables)
    {
      try
      {
        var contextDictionary = InteropDictionaryToDictionary(contextVariables);

        ElementScheduler.ScheduleElementXml(XElement.Parse(xml), command, originPath, contextDictionary);
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }

    /// <summary>
    /// Null passes through as null, meaning no context variables. Any non-null value must be an
    /// IndexableDictionary, whose inner dictionary is returned as is; other types raise
    /// ArgumentException.
    /// </summary>
    private static IDictionary<string, string> InteropDictionaryToDictionary(IInteropDictionary contextVariables)
    {
      IDictionary<string, string> contextDictionary = null;
      if (contextVariables != null)
      {
        if (!(contextVariables is IndexableDictionary))
        {
          throw new ArgumentException("contextVariables is not of correct type");
        }

        contextDictionary = (contextVariables as IndexableDictionary).Dictionary;
      }
      return contextDictionary;
    }

    public void ScheduleLastScheduled(string lastScheduledCommand, string newCommand)
    {
      try
      {
        // A null result means there is no previous action for this command pair, so nothing is
        // scheduled.
        var playlistEntry = ElementScheduler.GetPreviousLogicAction(lastScheduledCommand, newCommand);
        if (playlistEntry == null)
        {
          return;
        }

        ElementScheduler.ScheduleAction(playlistEntry);
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }

    /// <summary>
    /// Both entries are resolved before either is scheduled. If either is missing, neither is
    /// scheduled and only an error is logged.
    /// </summary>
    public void SwitchLastScheduled(string command1, string command2)
    {
      var playlistEntry1 = ElementScheduler.GetPreviousLogicAction(command1, command2);
      var playlistEntry2 = ElementScheduler.GetPreviousLogicAction(command2, command1);

      if (playlistEntry1 == null || playlistEntry2 == null)
      {
        AppLog.Error("Unable to exchange");
        return;
      }

      ElementScheduler.ScheduleAction(playlistEntry1);
      ElementScheduler.ScheduleAction(playlistEntry2);
    }

    /// <summary>
    /// Returns the list at once when the entry exists. It returns null for an empty path, or when
    /// the entry is missing. In the missing case, if the parent group is known, the answer is
    /// delivered later through OnSupportedScheduleCommands when the entry is added.
    /// </summary>
    public IInteropList SupportedScheduleCommands(string path)
    {
      try
      {
        if (string.IsNullOrEmpty(path))
        {
          return null;
        }
        PlaylistGroup parentGroup;
        var playlistEntry = PlaylistPool.GetInstance().FindPlaylistEntry(path, out parentGroup);
        if (playlistEntry == null)
        {
          if (parentGroup != null)
          {
            if (waitingForSupportedScheduleParent != null)
            {
              // Do not listen for another schedule command any more (removing any older request, if existing)
              waitingForSupportedScheduleParent.CollectionChanged -= SupportedScheduleParentOnCollectionChanged;
            }
            waitingForSupportedScheduleParent = parentGroup;
            waitingForSupportedSchedulePath = path;

            // Wait for the element requested
            parentGroup.CollectionChanged += SupportedScheduleParentOnCollectionChanged;
          }
          return null;
        }
        return GetSupportedScheduleCommands(playlistEntry);
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }

    /// <summary>
    /// Only Add actions are considered. State is cleared and the handler detached before the
    /// callback, so each wait yields one callback for its path.
    /// </summary>
    private void SupportedScheduleParentOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action != NotifyCollectionChangedAction.Add)
      {
        return;
      }

      // GetSupportedScheduleCommands should only be counted for one element
      foreach (var playlistEntry in e.NewItems.OfType<PlaylistEntry>())
      {
        if (playlistEntry.Path != waitingForSupportedSchedulePath)
        {
          continue;
        }
        waitingForSupportedSchedulePath = string.Empty;
        playlistEntry.Parent.CollectionChanged -= SupportedScheduleParentOnCollectionChanged;
        waitingForSupportedScheduleParent = null;

        schedulerCallbacks.OnSupportedScheduleCommands(playlistEntry.Path,
          GetSupportedScheduleCommands(playlistEntry));
      }
    }

    /// <summary>
    /// Tests six fixed commands in order and keeps the supported ones in that order. For example,
    /// an entry supporting only "out" and "take" yields ["take", "out"].
    /// </summary>
    private static InteropList GetSupportedScheduleCommands(PlaylistEntry entry)
    {
      var scheduleCommands = new InteropList();
      foreach (var command in new[] { "take", "out", "continue", "cue", "cue_append", "pause" })
      {
        if (entry.SupportsScheduleCommand(command))
        {
          scheduleCommands.Add(command);
        }
      }
      return scheduleCommands;
    }

    /// <summary>
    /// A null or empty path clears both the last-read element and any pending wait. If the entry is
    /// found, the pending wait is cancelled and the entry is set. If the entry is missing with wait
    /// true and a known parent, the pending wait is replaced. In any other case the current
    /// last-read element and any earlier wait are left unchanged.
    /// </summary>
    public void SetLastReadElementByPath(string path, bool wait)
    {
      try
      {
        // If string is empty we assume a nulling.
        if (string.IsNullOrEmpty(path))
        {
          CancelWaitingForSetLastRead();
          ElementScheduler.LastReadElement = null;
          return;
        }

        PlaylistGroup parentGroup;
        var playlistEntry = PlaylistPool.GetInstance().FindPlaylistEntry(path, out parentGroup);
        if (playlistEntry == null)
        {
          if (parentGroup != null && wait)
          {
            // Do not listen for another schedule command any more (removing any older request, if existing)
            CancelWaitingForSetLastRead();
            waitingForSetLastReadParent = parentGroup;
            waitingForSetLastReadPath = path;

            // Wait for the element requested
            parentGroup.CollectionChanged += LastReadParentOnCollectionChanged;
          }
          return;
        }

        CancelWaitingForSetLastRead();
        ElementScheduler.LastReadElement = playlistEntry;
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }

    /// <summary>
    /// Stops waiting for a pending SetLastReadElementByPath element, if any.
    /// </summary>
    private void CancelWaitingForSetLastRead()
    {
      if (waitingForSetLastReadParent != null)
      {
        waitingForSetLastReadParent.CollectionChanged -= LastReadParentOnCollectionChanged;
        waitingForSetLastReadParent = null;
      }
      waitingForSetLastReadPath = string.Empty;
    }

    /// <summary>
    /// Mirrors the supported-commands handler, but sets LastReadElement instead of calling back,
    /// and ignores added entries whose path is not the awaited one.
    /// </summary>
    private void LastReadParentOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action != NotifyCollectionChangedAction.Add)
      {
        return;
      }

      // Verify that the element that has been added is the one requested
      foreach (var entry in e.NewItems.OfType<PlaylistEntry>())
      {
        if (entry.Path != waitingForSetLastReadPath)
        {
          continue;
        }
        waitingForSetLastReadPath = string.Empty;
        entry.Parent.CollectionChanged -= LastReadParentOnCollectionChanged;
        waitingForSetLastReadParent = null;
        ElementScheduler.LastReadElement = entry;
      }
    }

    /// <summary>
    /// A new PlaylistEntryInterop wrapper is created on each call around the same scheduler entry.
    /// </summary>
    public IPlaylistEntry GetLastReadElement()
    {
      try
      {
        // Don't wrap null value into an interop class
        return ElementScheduler.LastReadElement == null
          ? null
          : new PlaylistEntryInterop(ElementScheduler.LastReadElement);
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }

    /// <summary>
    /// This guest has no GUI.
    /// </summary>
    protected override Visual CreateVisual()
    {
      // Any base-class path that asks for a visual fails for this module.
      throw new NotSupportedException("This guest has no GUI.");
    }

    #region Callbacks

    /// <summary>
    /// Each handler adapts a scheduler event for COM by wrapping entries in PlaylistEntryInterop or
    /// serialising the XML without formatting. The before-handlers return the callback's bool to
    /// the scheduler.
    /// </summary>
    private bool OnBeforeSchedulePath(PlaylistEntry entry, string command)
    {
      return schedulerCallbacks.OnBeforeSchedulePath(new PlaylistEntryInterop(entry), command);
    }

    private void OnAfterSchedulePath(PlaylistEntry entry, string command)
    {
      schedulerCallbacks.OnAfterSchedulePath(new PlaylistEntryInterop(entry), command);
    }

    private bool OnBeforeScheduleXml(XElement xml, string command, string originPath)
    {
      return schedulerCallbacks.OnBeforeSchduleXml(xml.ToString(SaveOptions.DisableFormatting), command, originPath);
    }

    private void OnAfterScheduleXml(XElement xml, string command, string originPath)
    {
      schedulerCallbacks.OnAfterScheduleXml(xml.ToString(SaveOptions.DisableFormatting), command, originPath);
    }

    #endregion

    #region WaitForElementAvailable methods

    /// <summary>
    /// Remove element from the wait possibility list, for schedule events when specific element
    /// becomes available.
    /// </summary>
    /// <param name="command">Command to remove</param>
    private void RemoveWaitingScheduleAction(string command)
    {
      string path;
      // A command with no deferred schedule is a no-op.
      if (!waitingScheduleActionCommands.TryGetValue(command, out path))
      {
        return;
      }
      AppLog.Debug("Canceling waiting for {0} due to new scheduling {1}", path, command);
      // Relies on the two maps being in sync: the path found for the command must be a key of
      // waitingScheduleActionPaths.
      var actionDetails = waitingScheduleActionPaths[path];
      RemoveWaitingScheduleAction(command, path, actionDetails.Item3);
    }

    /// <summary>
    /// Remove element from the wait possibility list, for schedule events when specific element
    /// becomes available.
    /// </summary>
    /// <param name="command">Command to remove</param>
    /// <param name="path">Path to remove</param>
    /// <param name="parentGroup">Removed parent form binding to change event</param>
    private void RemoveWaitingScheduleAction(string command, string path, PlaylistGroup parentGroup)
    {
      // Each deferred schedule adds its own GroupChanged subscription. Two waits under the same
      // parent therefore subscribe twice, and each removal detaches one.
      parentGroup.CollectionChanged -= GroupChanged;

      waitingScheduleActionPaths.Remove(path);
      waitingScheduleActionCommands.Remove(command);
    }

    /// <summary>
    /// Include element in the wait possibility list, for schedule events when specific element
    /// becomes available.
    /// </summary>
    /// <param name="path">Path of element</param>
    /// <param name="command">Command to schedule</param>
    /// <param name="contextDictionary">Template data fields</param>
    /// <param name="parentGroup">Parent group to add data listener to</param>
    private void ScheduleElementWhenAvailable(string path, string command,
      IDictionary<string, string> contextDictionary, PlaylistGroup parentGroup)
    {
      // Clears any wait for the same command, then any wait for the same path. For example, with
      // "A" waiting for take, a new request for "A" with out drops the take and waits with out.
      RemoveWaitingScheduleAction(command);
      Tuple<string, IDictionary<string, string>, PlaylistGroup> existingAction;
      if (waitingScheduleActionPaths.TryGetValue(path, out existingAction))
      {
        AppLog.Debug("Canceling waiting for {0} with {1} due to new scheduling {2}", path, existingAction.Item1, command);
        RemoveWaitingScheduleAction(existingAction.Item1, path, existingAction.Item3);
      }
      AppLog.Debug("Waiting for {0} to become available before scheduling {1}", path, command);

      waitingScheduleActionPaths[path] = new Tuple<string, IDictionary<string, string>, PlaylistGroup>
        (command, contextDictionary, parentGroup);
      waitingScheduleActionCommands[command] = path;

      parentGroup.CollectionChanged += GroupChanged;
    }

    /// <summary>
    /// Filters on NewItems rather than on the action, so any change that carries new items is
    /// checked. Each matching entry is scheduled with its stored command and context, then its wait
    /// is removed.
    /// </summary>
    private void GroupChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Listen only to Add events that can cause a new entry to be loaded to the playlist
      if (e.NewItems == null)
      {
        return;
      }
      foreach (var newEntry in e.NewItems.OfType<PlaylistEntry>().Select(item => item))
      {
        Tuple<string, IDictionary<string, string>, PlaylistGroup> actionDetails;
        if (!waitingScheduleActionPaths.TryGetValue(newEntry.Path, out actionDetails))
        {
          continue;
        }
        AppLog.Debug("{0} has become available to schedule {1}", newEntry.Path, actionDetails.Item1);
        ElementScheduler.SchedulePlaylistEntry(newEntry, actionDetails.Item1, actionDetails.Item2);
        RemoveWaitingScheduleAction(actionDetails.Item1, newEntry.Path, actionDetails.Item3);
      }
    }

    #endregion
  }
}
