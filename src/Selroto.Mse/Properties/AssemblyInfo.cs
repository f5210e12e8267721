using System.Runtime.CompilerServices;

// The WPF controls and the guest modules use the playlist's thumbnail loader, entry tracer and
// trace settings, which stay internal to this assembly.
[assembly: InternalsVisibleTo("Selroto.Mse.Controls.Wpf")]
[assembly: InternalsVisibleTo("Selroto.Mse.Interop.Wpf")]
