/*
 * Declares the COM contract, based on IUnknown, through which a host drives an embedded video
 * timeline editor. The host opens a video, edits an entry, saves or cancels, and reads its marks.
 */
using System.Runtime.InteropServices;

namespace Selroto.VideoTimeline.PlaylistIntegration.Interop.Wpf
{
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("FD800BCA-0F66-4C01-B7DD-FC08438C9A97")]
	public interface IPlaylistIntegration
	{
		void Init(string host);
		void SetTrioSettings(string path);
		void Edit(string path);
		void Edit(string path, string fieldPath);
		void OpenVideo(string uri);
		void CloseVideo();
		void Pause();
		void Save();
		void Cancel();
		bool IsDirty();
		void SetCallback(IPlaylistIntegrationCallback hostCallback);
		string GetMarkIn();
		string GetMarkOut();
	}
}
