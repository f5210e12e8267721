using System.Runtime.InteropServices;
using Selroto.Mse.Interop.Wpf;

namespace Selroto.VideoTimeline.PlaylistIntegration.Interop.Wpf
{
	/// <summary>
	/// The channel timecode monitor as the host drives it: the Mse host first, then the channel to
	/// watch and the output status settings. Tracer is the module's trace source.
	/// IUnknown-based, so the member order must not change.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("007A9A79-0D5C-4FE8-A06B-3487B665E7E3")]
	public interface IVideoControl
	{
		void SetMseHost(string host);
		void SetChannel(string channelName);
		void SetSettingsPath(string vdomPath);
		ITraceSource Tracer { get; }
	}
}
