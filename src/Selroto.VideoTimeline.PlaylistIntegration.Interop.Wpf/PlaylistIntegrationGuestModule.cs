/*
 * Exposes a video timeline editor control to a COM host as an MSE guest module and forwards each
 * host call to the control's integrator. The constructor builds the control and subscribes to
 * three integrator events, which are relayed to the host through the callback given to
 * SetCallback. Init should come first, since SetTrioSettings and Edit both pass Mse onward. Edit
 * uses an entry already in the playlist pool, or it loads a PlaylistVideo and assigns it once its
 * IsComplete property changes and the video exists.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Selroto.Utilities.Logging;
using Selroto.Mse.Config;
using Selroto.Mse.Interop.Wpf;
using Selroto.Mse.Playlist;

namespace Selroto.VideoTimeline.PlaylistIntegration.Interop.Wpf
{
	public class PlaylistIntegrationGuestModule : MseGuestModuleBase, IPlaylistIntegration
	{
		private VideoTimelineEditorUserControl userControl;
		private PlaylistVideo video;
		private IPlaylistIntegrationCallback callback;
		private TrioSettings trioSettings;

		public PlaylistIntegrationGuestModule()
		{
			CreateUserControl();
		}

		private PlaylistVideoTimelineIntegrator VideoTimelineIntegrator
		{
			get { return userControl.Integrator; }
		}

		public void Init(string host)
		{
			SetMseHost(host);
		}

		public void SetTrioSettings(string path)
		{
			// Unsubscribing the replaced settings object stops its later change events from
			// overwriting the integrator's flag.
			if (trioSettings != null)
			{
				trioSettings.PropertyChanged -= TrioSettingsPropertyChanged;
			}
			trioSettings = new TrioSettings();
			trioSettings.PropertyChanged += TrioSettingsPropertyChanged;
			trioSettings.Load(Mse, path);
			// The value is copied once after loading; later changes arrive through
			// TrioSettingsPropertyChanged.
			VideoTimelineIntegrator.ReloadPageOnServerChange = trioSettings.ReloadPageOnServerChange;
		}

		public void Edit(string path)
		{
			userControl.HideMessage();
			var playlistEntry = PlaylistPool.GetInstance().FindPlaylistEntry(path);
			// A pooled entry is assigned at once; otherwise EntryToOperateOn keeps its old value
			// until VideoPropertyChanged sets it.
			if (playlistEntry != null)
			{
				VideoTimelineIntegrator.EntryToOperateOn = playlistEntry;
			}
			else
			{
				LoadVideoAndSetEntryWhenComplete(path);
			}
		}

		/// <summary>
		/// Not implemented.
		/// </summary>
		public void Edit(string path, string fieldPath)
		{
			throw new NotImplementedException("PlaylistIntegrationGuestModule.Edit is not implemented.");
		}

		public void OpenVideo(string uri)
		{
			userControl.HideMessage();
			try
			{
				// Only format errors are caught: they are logged and the previous VideoUri stays;
				// a null uri throws ArgumentNullException to the caller.
				VideoTimelineIntegrator.VideoUri = new Uri(uri);
			}
			catch (UriFormatException e)
			{
				AppLog.Error("{0} \"{1}\"", e.Message, uri);
			}
		}

		public void CloseVideo()
		{
			if (userControl != null)
			{
				userControl.CloseVideo();
			}
		}

		public void Pause()
		{
			if (userControl != null)
			{
				userControl.Pause();
			}
		}

		public void Save()
		{
			VideoTimelineIntegrator.Save();
		}

		public void Cancel()
		{
			VideoTimelineIntegrator.Cancel();
		}

		public bool IsDirty()
		{
			return VideoTimelineIntegrator.IsDirty;
		}

		public string GetMarkIn()
		{
			// An unsaved edited mark takes precedence over the entry's stored mark; with neither,
			// for example before any entry is set, the result is an empty string, not null.
			if (VideoTimelineIntegrator.DirtyMarkIn != null)
			{
				return VideoTimelineIntegrator.DirtyMarkIn.ToString();
			}
			var entry = VideoTimelineIntegrator.EntryToOperateOn;
			if ((entry != null) && (entry.MarkIn != null))
			{
				return entry.MarkIn;
			}
			return String.Empty;
		}

		public string GetMarkOut()
		{
			// Same precedence as GetMarkIn, applied to the out point.
			if (VideoTimelineIntegrator.DirtyMarkOut != null)
			{
				return VideoTimelineIntegrator.DirtyMarkOut.ToString();
			}
			var entry = VideoTimelineIntegrator.EntryToOperateOn;
			if ((entry != null) && (entry.MarkOut != null))
			{
				return entry.MarkOut;
			}
			return String.Empty;
		}

		public void SetCallback(IPlaylistIntegrationCallback hostCallback)
		{
			if (callback != null)
			{
				// Only a runtime-callable wrapper is released, which drops this module's reference
				// to the previous host callback; a managed callback is simply replaced.
				if (System.Runtime.InteropServices.Marshal.IsComObject(callback))
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(callback);
				}
			}
			callback = hostCallback;
		}

		protected override Visual CreateVisual()
		{
			return userControl;
		}

		private void LoadVideoAndSetEntryWhenComplete(string path)
		{
			// Detaching from the previous video keeps a late IsComplete from a superseded load
			// from overwriting the entry chosen by a newer Edit.
			if (video != null)
			{
				video.PropertyChanged -= VideoPropertyChanged;
			}
			video = new PlaylistVideo(Mse, path);
			video.PropertyChanged += VideoPropertyChanged;
		}

		private void VideoPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "IsComplete")
			{
				return;
			}
			if (video.Exists)
			{
				VideoTimelineIntegrator.EntryToOperateOn = video;
				return;
			}
			// Edit and OpenVideo call HideMessage first, which clears this message.
			userControl.ShowMessage("Sorry, cannot find the video in the Media Sequencer.");
		}

		/// <summary>
		/// This handler and the two other integrator relays dereference callback, so SetCallback
		/// must run before the integrator raises its events.
		/// </summary>
		private void IntegratorIsDirtyChanged(bool newValue)
		{
			callback.IsDirtyChanged(newValue);
		}

		private void IntegratorRequestEditItem(string path)
		{
			callback.EditElement(path);
		}

		private void CreateUserControl()
		{
			// Makes creation idempotent, so the handlers below are attached only once.
			if (userControl != null)
			{
				return;
			}
			userControl = new VideoTimelineEditorUserControl
			{
				Integrator =
				{
					SaveExplicitly = true
				}
			};
			VideoTimelineIntegrator.HasBecomeCompositeGroup += IntegratorHasBecomeCompositeGroup;
			VideoTimelineIntegrator.IsDirtyChanged += IntegratorIsDirtyChanged;
			VideoTimelineIntegrator.RequestEditItem += IntegratorRequestEditItem;
		}

		private void IntegratorHasBecomeCompositeGroup()
		{
			callback.HasBecomeCompositeGroup();
		}

		private void TrioSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only this property is mirrored; other settings changes are ignored here.
			if (e.PropertyName == "ReloadPageOnServerChange")
			{
				VideoTimelineIntegrator.ReloadPageOnServerChange = trioSettings.ReloadPageOnServerChange;
			}
		}
	}
}
