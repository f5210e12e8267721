/*
 * Exposes a WPF playlist control to COM callers. Loading a playlist also adds it to a shared pool,
 * MOS calls go through the playlist's command set, and the clipboard, page-list and
 * template-deletion calls throw NotSupportedException. The visual is created once and bound to the
 * view model whenever the data context is updated.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Selroto.Mse.Controls.Wpf.Playlist;
using Selroto.Mse.Controls.Wpf.Playlist.Commands;
using Selroto.Mse.Playlist;

namespace Selroto.Mse.Interop.Wpf
{
	[ComVisible(true)]
	[Guid("B8E79B28-8B4A-3E54-852F-17A94107B32B")]
	public class PlaylistGuestModule : PlaylistGuestModuleBase, IInterOpPlaylistControl
	{
		#region PlaylistGuestModuleBase overrides

		public override void LoadPlaylist(string path)
		{
			base.LoadPlaylist(path);
			// Runs after the base load so ViewModel.Playlist is the newly loaded playlist when it
			// goes into the pool.
			PlaylistPool.GetInstance().AddPlaylist(ViewModel.Playlist);
		}

		#endregion

		#region IInterOpPlaylistControl implementation

		public void RequestMos(bool request)
		{
			// True runs the MosRequest command and false runs MosRelease, each with a null
			// parameter; the cast requires Commands to be a PlaylistCommands.
			if (request)
			{
				((PlaylistCommands) ViewModel.Playlist.Commands).MosRequest.Execute(null);
			}
			else
			{
				((PlaylistCommands) ViewModel.Playlist.Commands).MosRelease.Execute(null);
			}
		}

		public bool IsMosActive()
		{
			return ViewModel.Playlist.MosMetaData.Active;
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

		public bool IsMosPlaylist()
		{
			return ViewModel.Playlist.PlaylistType == PlaylistType.Mos;
		}

		public void CreateAndSetPageViewFilter(string filterName, string minVal, string maxVal, bool showVideos, bool showStills, bool showPages)
		{
			//Not implemented
		}

		#endregion


		#region Visual stuff

		private PlaylistController playlistController;

		protected override Visual CreateVisual()
		{
			// Building the controller only once keeps a single event subscription and returns the
			// same visual on repeated calls.
			if (playlistController == null)
			{
				playlistController = new PlaylistController { Background = Brushes.White, ToolBarVisibility = Visibility.Visible };
				playlistController.PlaylistEntryAction += PlaylistControllerPlaylistEntryAction;
				UpdateDataContext();
			}
			return playlistController;
		}

		protected override void UpdateDataContext()
		{
			// Before CreateVisual has run there is nothing to bind; CreateVisual calls this method
			// itself once the controller exists.
			if (playlistController == null)
				return;
			playlistController.DataContext = ViewModel;
			SetIconProvider();
		}

		#endregion
	}
}
