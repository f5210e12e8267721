/*
 * Keeps a playlist's AutoPreview and SyncPreviewWithProgramChannel in step with two stored
 * PilotSettings, one at the playlist's own path and one at a default path. The constructor
 * subscribes to the playlist and starts loading both. Once both report completion, a playlist path
 * with no pilot_settings node receives the defaults. Afterwards changes flow both ways: playlist
 * edits are written into the playlist settings, and settings changes, including completion, are
 * pushed into the playlist. ClearBeforePreview is stored as the inverse of
 * SyncPreviewWithProgramChannel, and neither direction touches sync while
 * ForceSyncPreviewWithProgramChannel is set.
 */
namespace Selroto.Mse.Playlist.PilotSettings
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using MseClient.Common;
    using Utilities.Logging;

    public class PilotSettingsManager
    {
        private readonly Playlist playlist;
        private readonly string playlistPilotSettingsPath;
        private readonly string defaultPilotSettingsPath;

        private PilotSettings playlistPilotSettings;
        private PilotSettings defaultPilotSettings;

        /// <summary>
        /// Completion tasks of the playlist and default settings; while this is null, the two
        /// public methods return without doing anything.
        /// </summary>
        private Task[] completionDependencies;

        public PilotSettingsManager(Playlist playlist, string defaultPath, string settingsPath)
        {
            // Subscribing before loading is harmless because PlaylistOnPropertyChanged ignores
            // changes until the playlist settings are complete.
            playlist.PropertyChanged += PlaylistOnPropertyChanged;
            this.playlist = playlist;
            defaultPilotSettingsPath = defaultPath;
            playlistPilotSettingsPath = settingsPath;
            LoadPilotSettings();
        }

        public void LoadDefaultPilotSettings()
        {
            if (completionDependencies == null || defaultPilotSettings == null || playlistPilotSettings == null) return;

            // The copy waits until both loads finish; ExecuteSynchronously lets it run on the
            // thread completing the last task, or inline when both are already done.
            Task.Factory.ContinueWhenAll(completionDependencies, _ => playlistPilotSettings.CopySettings(defaultPilotSettings),
                                                    TaskContinuationOptions.ExecuteSynchronously);
        }

        public void SavePilotSettingsAsDefault()
        {
            if (completionDependencies == null || defaultPilotSettings == null || playlistPilotSettings == null) return;

            // Same waiting as above, in the other direction: the playlist's current flags are
            // written into the default settings.
            Task.Factory.ContinueWhenAll(completionDependencies, (_) => defaultPilotSettings.CopySettings(playlistPilotSettings),
                                                    TaskContinuationOptions.ExecuteSynchronously);
        }

        private void PlaylistOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Playlist edits made before loading completes are not written back, so the stored
            // values loaded from the connection are what UpdateFromPilotSettings then applies.
            if (playlistPilotSettings == null || !playlistPilotSettings.IsComplete) return;
            switch (e.PropertyName)
            {
                case "AutoPreview":
                    playlistPilotSettings.AutoPreview = playlist.AutoPreview;
                    break;
                case "SyncPreviewWithProgramChannel":
                    if (!playlist.ForceSyncPreviewWithProgramChannel)
                    {
                        // Inverted mapping: syncing preview with program means not clearing before
                        // preview, so sync true stores ClearBeforePreview false.
                        playlistPilotSettings.ClearBeforePreview = !playlist.SyncPreviewWithProgramChannel;
                    }
                    break;
            }
        }

        private void LoadPilotSettings()
        {
            try
            {
                defaultPilotSettings = new PilotSettings();
                defaultPilotSettings.EnsureSettingsPath(playlist.MseConnection, defaultPilotSettingsPath);
                defaultPilotSettings.Load(playlist.MseConnection, defaultPilotSettingsPath);

                playlistPilotSettings = new PilotSettings();
                playlist.MseConnection.EnsurePathExists(playlistPilotSettingsPath);
                // The handler is attached before Load so the IsComplete change raised by loading
                // is not missed.
                playlistPilotSettings.PropertyChanged += PilotSettingsPropertyChanged;
                playlistPilotSettings.Load(playlist.MseConnection, playlistPilotSettingsPath);

                completionDependencies = new[]
                    {
                        CompletionTrigger.CreateFor(playlistPilotSettings).CompletionTask,
                        CompletionTrigger.CreateFor(defaultPilotSettings).CompletionTask
                    };

                Task.Factory.ContinueWhenAll(completionDependencies, _ =>
                    {
                        // SettingsExists false means no pilot_settings node was found at the
                        // playlist path, so the defaults are copied in; LoadDefaultPilotSettings
                        // waits on the same tasks, which are already complete here.
                        if (!playlistPilotSettings.SettingsExists)
                            LoadDefaultPilotSettings();
                    },
                    TaskContinuationOptions.ExecuteSynchronously);
            }
            catch (Exception e)
            {
                // Logged and rethrown, so a failure while loading makes the constructor throw.
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        private void PilotSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (playlist == null) return;
            switch (e.PropertyName)
            {
                case "IsComplete":
                    // Completion applies both loaded values to the playlist at once; the other
                    // cases handle single later edits.
                    UpdateFromPilotSettings();
                    break;
                case "AutoPreview":
                    playlist.AutoPreview = playlistPilotSettings.AutoPreview;
                    break;
                case "ClearBeforePreview":
                    if (!playlist.ForceSyncPreviewWithProgramChannel)
                    {
                        playlist.SyncPreviewWithProgramChannel = !playlistPilotSettings.ClearBeforePreview;
                    }
                    break;
            }
        }

        private void UpdateFromPilotSettings()
        {
            if (playlistPilotSettings == null || !playlistPilotSettings.IsComplete) return;

            playlist.AutoPreview = playlistPilotSettings.AutoPreview;
            if (!playlist.ForceSyncPreviewWithProgramChannel)
            {
                playlist.SyncPreviewWithProgramChannel = !playlistPilotSettings.ClearBeforePreview;
            }
        }
    }
}
