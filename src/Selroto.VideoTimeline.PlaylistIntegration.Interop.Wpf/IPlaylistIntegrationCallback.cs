using System.Runtime.InteropServices;

namespace Selroto.VideoTimeline.PlaylistIntegration.Interop.Wpf
{
	/// <summary>
	/// Implemented by the host and handed over through IPlaylistIntegration.SetCallback; the
	/// module reports dirty-state changes, edit requests for overlay elements, and a video that
	/// became a composite group. IUnknown-based, so the member order must not change.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("3ECB18DB-218D-407D-8FDD-E2004D44CCB2")]
	public interface IPlaylistIntegrationCallback
	{
		void IsDirtyChanged(bool isDirty);
		void EditElement(string path);
		void HasBecomeCompositeGroup();
	}
}
