using System;

namespace Selroto.Mse.Controls.Wpf.Vdcp
{
	/// <summary>
	/// Asks the listeners whether the user may leave a VDCP handler that was disabled by hand.
	/// Leaving is refused unless a listener sets <see cref="IsAllowed"/>.
	/// </summary>
	public class AbandoningDisabledHandlerEventArgs : EventArgs
	{
		/// <summary>
		/// Gets/sets a value indicating whether leaving the disabled handler is allowed.
		/// </summary>
		public bool IsAllowed { get; set; }
	}
}
