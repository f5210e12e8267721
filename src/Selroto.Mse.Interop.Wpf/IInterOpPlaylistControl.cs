using System;
using System.Runtime.InteropServices;
using Selroto.Interop.Wpf;
using Selroto.Mse.Controls.Wpf.Playlist;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// The COM interface of the playlist control.
    /// </summary>
    [Guid("8032a51c-5961-41f5-9582-c77d98ea4d93")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInterOpPlaylistControl
    {
        bool EnableFetchingFromAtomThumbnailUri { get; set; }
        void LoadPlaylist(String path);
        void Init(String host);
        void UnInit();

        void SetElementScheduler(IInteropCancelableElementScheduler scheduler);
        void SetShowPath(String showPath);

        void Take();
        void Out();
        void Cue();
        void PauseVideo();
        void StopVideo();

        void SelectFirstElement();
        void SelectNextElement();
        void SelectPreviousElement();
        void SelectFirstGroup();
        void SelectNextGroup();
        void SelectPreviousGroup();
        void SelectFirst();
        void SelectElementAfterLastLocallyTaken();
        void SelectNextReady();
        void SelectPreviousReady();

        /// <summary>
        /// When wait is true, the call waits for the entry to appear before selecting it.
        /// </summary>
        bool SelectEntry(String path, bool wait);

        void SetConcept(String concept);
        String GetConcept();

        void Initialize();
        void InitializeSelected();
        void InitializeOnChannel(String channel);

        String GetStoragePath();
        String GetSelectedEntryPath();
        IInteropList GetSelectedElements();

        void SetCallback(IPlaylistCallback hostCallback);

        void SelectFirstRunnable();
        void SelectNextRunnable();
        void SelectPreviousRunnable();
        void Continue();
        void Cut();

        void Update();

        void UpdateLastLocallyTaken();
        void CleanupChannels();

        /// <summary>Get the context used when rehearsing.</summary>
        IInteropDictionary GetPlaylistContext();
        void SetAttributeOnSelectedItems(String name, String value);
        void SetChannelOnSelectedItems(String channelName);
        void SetSceneTransitions(String transitions);
        void SetSceneTransitionPath(String path);

        void ScheduleVizCommandOnSelectedEntry(String command);

        /// <summary>Called in response to <see cref="IPlaylistCallback.RequestSceneIcon"/>.</summary>
        /// <param name="scenePath">Full path of the scene.</param>
        /// <param name="data">Icon data or <code>null</code> to indicate that no icon is available.</param>
        void RequestSceneIconCallback(String scenePath, byte[] data);

        /// <summary>
        /// Restarts rehearsal and playout.
        /// </summary>
        void Activate();

        /// <summary>
        /// Stops rehearsal and playout.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Reexports and reloads thumbnails for the selected list of Viz templates.
        /// </summary>
        /// <param name="templates">A comma separated list of template names relative to the Viz project path.</param>
        void ReloadThumbnails(String templates);

        /// <summary>
        /// Controls whether playout reactivates automatically, as Activate does on demand.
        /// </summary>
        void SetAutoReactivate(bool shouldReactivate);
        void SetTrioSettings(String path);

        /// <summary>
        /// Set a tracer for playlist entry operations. Can be set to null to stop tracing.
        /// </summary>
        /// <param name="tracer">Valid object or null</param>
        void SetEntryOperationTracer(ITraceSource tracer);
        String GetPlaylistEntryType(String path);
        String GetVideoPath(String compositePath);

        /// <summary>Sets a tree filter using the provided filter name.</summary>
        /// <param name="filterName">Filter name.</param>
        void SetFilterByName(String filterName);

        /// <summary>Opens the effects dialog.</summary>
        void OpenEffectsDialog();

        /// <summary>Set the default scene effect used in the effects dialog.</summary>
        /// <param name="effect">The effect as a string as stored in the playlist. See PlaylistEntryEffect.</param>
        void SetDefaultSceneEffect(String effect);

        /// <summary>Set the default video effect used in the effects dialog.</summary>
        /// <param name="effect">The effect as a string as stored in the playlist. See PlaylistEntryEffect.</param>
        void SetDefaultVideoEffect(String effect);
        /// <summary>
        /// onlyVisible picks whether filtered-out entries are counted; LookupTopLevelEntry indexes
        /// by the same rule.
        /// </summary>
        int GetTopLevelCount(bool onlyVisible);
        IPlaylistEntry LookupTopLevelEntry(int index, bool onlyVisible);
        bool GetIsComplete();
        void FindNext(String phrase);
        void SetGUISettingsPath(String path);
        void CreateAndSetPageViewFilter(String filterName, String minVal, String maxVal, bool showVideos, bool showStills, bool showPages);
        /// <summary>
        /// force skips the check that could otherwise stop the deletion.
        /// </summary>
        void DeleteSelected(bool force);
        void DeleteAll(bool force);
        void AddGroup(string description);
        IPlaylistEntry GetSelectedEntry();
        void SetColumnVisible(String header, bool visible);
        void JumpToExternalCursor();
        void OpenSelectedItemInVdomConfig();
        void GoToFirstItemInOrAfterGroupByStoryId(String id);
        void Read();
        void DisablePlayout(bool disable);
        void ReplaceChannel(string oldChannel, string newChannel, bool all);
        bool IsMosPlaylist();
        void RequestMos(bool request);
        bool IsMosActive();
        IPageList GetPageList();

        /// <summary>Checks if any of the given templates are in use by the current playlist.</summary>
        /// <param name="templateNames">The names of the templates that should be checked.</param>
        int TemplateDeletionIsOk(IInteropList templateNames);
        /// <summary>
        /// Each clipboard call reports a message through info in addition to its success flag.
        /// </summary>
        bool CopyEntriesToClipboard(IInteropList names, out String info);
        bool CutEntries(IInteropList names, out String info);
        bool PasteEntriesFromClipboard(out String info);
    }
}
