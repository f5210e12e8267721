/*
 * Hosts the pilot playlist control as a COM guest module built on the shared playlist base.
 * LoadPlaylist waits modally for the playlist model to complete and then builds the per-machine
 * pilot settings manager. That manager is later driven by the GUI settings manager's
 * store-as-default and use-default events. The control is created lazily in CreateVisual and
 * rebound whenever the view model changes, and the view-model and GUI-settings subscriptions move
 * with it. Playlist XML is fetched asynchronously from MSE one request at a time, with results and
 * failures reported through the pilot callback.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

using Selroto.Controls.Wpf;
using Selroto.Mse.Controls.Wpf;
using Selroto.Mse.Controls.Wpf.Playlist;
using Selroto.Mse.Controls.Wpf.Playlist.Commands;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.PilotSettings;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("8333D280-6A7E-40EA-910A-C5770CE84867")]
    public class PilotPlaylistGuestModule : PlaylistGuestModuleBase, IInteropPilotPlaylistControl, IInterOpPlaylistControl
    {
        /// <summary>
        /// Kept so that a controller created later in CreateVisual gets the last value the host
        /// set; defaults to visible.
        /// </summary>
        private bool showOneOrTwoScaryButtons = true;
        private PilotPlaylistController pilotPlaylistController;
        private PilotSettingsManager pilotSettingsManager;
        private GUISettingsManager guiSettingsManager;
        /// <summary>
        /// Per-request state. The flag below blocks overlapping requests, and the reply handler
        /// captures this source's token, so a reply for a cancelled request is ignored even after a
        /// new request has started.
        /// </summary>
        private CancellationTokenSource getXmlCancellationTokenSource;
        private bool isRequestingXml;

        public override void LoadPlaylist(string path)
        {
            base.LoadPlaylist(path);

            // While the model is still loading, a modal dialog without buttons blocks until the
            // completion task closes it. The continuation runs synchronously on the thread that
            // completes the task.
            if (!ViewModel.ModelCompletionReporter.IsComplete)
            {
                var messageBox = new MessageDialog("Loading playlist...", string.Empty, MessageDialogButton.None);

                CompletionTrigger.CreateFor(ViewModel.ModelCompletionReporter)
                                 .CompletionTask.ContinueWith(_ => messageBox.Close(), TaskContinuationOptions.ExecuteSynchronously);

                messageBox.ShowDialog();

                // The dialog can close without completion; loading is then reported as cancelled
                // and no settings manager is created.
                if (!ViewModel.ModelCompletionReporter.IsComplete)
                    throw new OperationCanceledException();
            }

            // Settings are keyed by machine name, with one copy under the global config tree and
            // one under the playlist. For machine STUDIO1 and playlist /p/a these are
            // /config/playlists/client_settings/STUDIO1/ and /p/a/client_settings/STUDIO1/.
            string clientName = Environment.MachineName;

            // Settings for local use.

            var settingsForLocalUse = string.Format("/config/playlists/client_settings/{0}/", clientName);

            // Setting for consumers.

            string settingsForConsumers = path + "/client_settings/" + clientName + "/";

            // The GUI settings default handlers use this manager, so they rely on LoadPlaylist
            // having run.
            pilotSettingsManager = new PilotSettingsManager(ViewModel.Playlist, settingsForLocalUse, settingsForConsumers);
        }

        public void GetPlaylistXml()
        {
            // Only one request may be pending at a time; CancelGetPlaylistXml or the reply handler
            // clears the flag.
            if (isRequestingXml)
                throw new InvalidOperationException("It is not possible to request the playlist XML while another request is in progress.");

            isRequestingXml = true;
            getXmlCancellationTokenSource = new CancellationTokenSource();
            GetPlaylistXmlFromMse(getXmlCancellationTokenSource.Token);
        }

        public override void UnInit()
        {
            Disconnect();
        }

        public bool IsMosPlaylist()
        {
            return ViewModel.Playlist.PlaylistType == PlaylistType.Mos;
        }

        public void RequestMos(bool request)
        {
            if (request)
                ((PlaylistCommands)ViewModel.Playlist.Commands).MosRequest.Execute(null);
            else
                ((PlaylistCommands)ViewModel.Playlist.Commands).MosRelease.Execute(null);
        }

        public bool IsMosActive()
        {
            return ViewModel.Playlist.MosMetaData.Active;
        }

        public void CancelGetPlaylistXml()
        {
            if (getXmlCancellationTokenSource == null)
                return;
            // Clears the flag at once so a new request may start; the pending reply handler then
            // sees its token cancelled and returns without calling the pilot callback.
            getXmlCancellationTokenSource.Cancel();
            isRequestingXml = false;
        }


        // The following methods are exposed from the PilotPlaylist module and set methods require these to stay here.

        public bool GetAutoPreview()
        {
            return ViewModel.Playlist.AutoPreview;
        }

        public void SetAutoPreview(bool shouldAutoPreview)
        {
            ViewModel.Playlist.AutoPreview = shouldAutoPreview;
        }

        public int GetPlaylistPilotDatabaseId()
        {
            int id;
            // Returns -1 when the stored id is not an integer, for example when it is empty text.
            if (int.TryParse(ViewModel.Playlist.PilotDatabaseId, out id))
                return id;
            return -1;
        }

        public void SetPlaylistPilotDatabaseId(int id)
        {
            ViewModel.Playlist.PilotDatabaseId = id.ToString();
        }

        public string GetPlaylistPilotDatabaseDescription()
        {
            return ViewModel.Playlist.PilotDatabaseDescription;
        }

        public void SetPlaylistPilotDatabaseDescription(string description)
        {
            ViewModel.Playlist.PilotDatabaseDescription = description;
        }

        public void SetShowOneOrTwoScaryButtons(bool showThatScaryStuff)
        {
            showOneOrTwoScaryButtons = showThatScaryStuff;
            // Applied at once only when the control exists; otherwise CreateVisual picks up the
            // stored value.
            if (pilotPlaylistController != null)
                pilotPlaylistController.IsCleanUpButtonVisible = showOneOrTwoScaryButtons;
        }

        /// <summary>
        /// These members belong to the shared playlist interfaces but are not supported by this
        /// module, and each one throws.
        /// </summary>
        public override void SetShowPath(string showPath)
        {
            throw new NotSupportedException();
        }

        public void CreateAndSetPageViewFilter(string filterName, string minVal, string maxVal, bool showVideos, bool showStills, bool showPages)
        {
            throw new NotSupportedException();
        }

        public IPageList GetPageList()
        {
            throw new NotSupportedException();
        }

        public int TemplateDeletionIsOk(IInteropList templateNames)
        {
            throw new NotSupportedException();
        }
        
        public bool CopyEntriesToClipboard(IInteropList names, out string info)
        {
            throw new NotSupportedException();
        }
        public bool CutEntries(IInteropList names, out string info)
        {
            throw new NotSupportedException();
        }
        public bool PasteEntriesFromClipboard(out string info)
        {
            throw new NotSupportedException();
        }
        
        
        // The following methods are overridden from the PlaylistGuestModuleBase and needed specifically for this module.

        protected override Visual CreateVisual()
        {
            try
            {
                // Created once and reused; later calls return the same control.
                if (pilotPlaylistController == null)
                {
                    pilotPlaylistController = new PilotPlaylistController
                                                   {
                                                       Background = Brushes.White,
                                                       IsCleanUpButtonVisible = showOneOrTwoScaryButtons
                                                   };
                    pilotPlaylistController.PlaylistControl.PlaylistEntryAction += PlaylistControllerPlaylistEntryAction;
                    // Binds the current view model now, because UpdateDataContext does nothing
                    // while the controller is null.
                    UpdateDataContext();
                }

                return pilotPlaylistController;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        protected override void UpdateDataContext()
        {
            if (pilotPlaylistController == null)
                return;
            // Nothing to do when the control already shows this view model. Otherwise the old view
            // model's handler is removed before the new one is bound and subscribed.
            var currentViewModel = pilotPlaylistController.DataContext as PlaylistControllerViewModel;
            if (currentViewModel == ViewModel)
                return;
            if (currentViewModel != null && ViewModel != null)
                currentViewModel.PropertyChanged -= OnViewModelPropertyChanged;

            pilotPlaylistController.DataContext = ViewModel;
            SetIconProvider();
            // Moves the GUI settings event handlers to the new view model's manager.
            OnGUISettingsManagerChanged();

            if (ViewModel != null)
                ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void GetPlaylistXmlFromMse(CancellationToken token)
        {
            // Mse.GetXmlAt reports asynchronously through the local function, which has captured
            // this request's token.
            Mse.GetXmlAt(ViewModel.Playlist.Path, onXmlReceived);
            return;

            void onXmlReceived(string path, byte[] xml)
            {
                if (token.IsCancellationRequested)
                    // Cancellation was already handled when token was cancelled.
                    return;

                try
                {
                    // A null or empty reply counts as a failure; otherwise the bytes are decoded
                    // as UTF-8 before being handed to the host.
                    if (xml != null && xml.Length > 0)
                        PilotCallback.PlaylistXmlReceived(Encoding.UTF8.GetString(xml));
                    else
                        PilotCallback.GetPlaylistXmlFailed();
                }
                finally
                {
                    // Request state is reset even if the host callback throws, so later requests
                    // are not blocked.
                    isRequestingXml = false;
                    getXmlCancellationTokenSource.Dispose();
                    getXmlCancellationTokenSource = null;
                }
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a replaced GuiManager matters here, since it carries the default-settings
            // events.
            if (e.PropertyName == nameof(PlaylistControllerViewModel.GuiManager))
                OnGUISettingsManagerChanged();
        }

        private void OnGUISettingsManagerChanged()
        {
            // Detaches from the previous manager first, so a replaced manager is not left holding
            // this module's handlers. With no view model, the field keeps the detached manager.
            if (guiSettingsManager != null)
            {
                guiSettingsManager.GuiSettingsDoUseDefault -= GuiManagerOnGuiSettingsDoUseDefault;
                guiSettingsManager.GuiSettingsStoredAsDefault -= GuiManagerOnGuiSettingsStoredAsDefault;
            }
            if (ViewModel == null)
                return;
            guiSettingsManager = ViewModel.GuiManager;
            if (guiSettingsManager != null)
            {
                guiSettingsManager.GuiSettingsDoUseDefault += GuiManagerOnGuiSettingsDoUseDefault;
                guiSettingsManager.GuiSettingsStoredAsDefault += GuiManagerOnGuiSettingsStoredAsDefault;
            }
        }

        private void GuiManagerOnGuiSettingsDoUseDefault(object sender, EventArgs eventArgs)
        {
            pilotSettingsManager.LoadDefaultPilotSettings();
        }

        private void GuiManagerOnGuiSettingsStoredAsDefault(object sender, EventArgs eventArgs)
        {
            pilotSettingsManager.SavePilotSettingsAsDefault();
        }
    }
}
