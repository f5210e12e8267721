using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;

namespace Selroto.Interop.Wpf
{
    /// <summary>
    /// Hosts a guest module's visual in an <see cref="HwndSource"/> created as a child of the host's
    /// window.
    /// </summary>
    [ComVisible(true)]
    public class GuestUI : IGuestUI
    {
        const int WS_CHILD = 0x40000000;
        const int WS_VISIBLE = 0x10000000;
        const int WS_CLIPCHILDREN = 0x02000000;

        readonly HwndSource source;

        public GuestUI(IGuestUIParameters parameters, Visual visual)
        {
            var sourceParameters = new HwndSourceParameters("GuestUI")
            {
                ParentWindow = parameters.ParentWindow,
                WindowStyle = WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN,
                PositionX = 0,
                PositionY = 0,
                Width = parameters.Width,
                Height = parameters.Height
            };
            source = new HwndSource(sourceParameters) { RootVisual = visual };
        }

        /// <summary>
        /// Set by modules that offer the host an API of their own on this UI.
        /// </summary>
        public object GuestSpecificApi { get; set; }
    }
}
