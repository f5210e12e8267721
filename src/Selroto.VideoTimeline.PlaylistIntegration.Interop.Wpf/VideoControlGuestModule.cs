/*
 * Exposes a video control as an MSE guest module that watches one named output channel and reports
 * its status through a trace source. SetMseHost passes the host to the base, the tracer and the
 * control, and it must precede SetSettingsPath, which throws while Mse is still null.
 */
using Selroto.Collections;
using Selroto.Mse.Handler;
using Selroto.Mse.Interop.Wpf;

namespace Selroto.VideoTimeline.PlaylistIntegration.Interop.Wpf
{
	public class VideoControlGuestModule : MseGuestModuleBase, IVideoControl
	{
		private readonly VideoControl userControl;
		private readonly TraceSourceGuestModule tracer;

		public VideoControlGuestModule()
		{
			tracer = new TraceSourceGuestModule();
			tracer.Initialize("timecodemonitor", "Time Code Monitor");
			userControl = new VideoControl
			{
				OutputStatusTracer = tracer.Source,
			};
		}

		public ITraceSource Tracer
		{
			get { return tracer; }
		}

		public void SetChannel(string channelName)
		{
			userControl.ChannelToWatch = channelName;
		}

		public void SetSettingsPath(string vdomPath)
		{
			if (Mse == null)
			{
				throw new System.InvalidOperationException("You need to set the MSE host before the settings path.");
			}
			userControl.SetOutputChannelStatusSettings(new OutputChannelStatusSettings(Mse, vdomPath));
		}

		public override void SetMseHost(string host)
		{
			base.SetMseHost(host);
			tracer.SetMseHost(host);
			// Mse is read after base.SetMseHost, so the control receives the newly set connection.
			userControl.Mse = Mse;
		}

		protected override System.Windows.Media.Visual CreateVisual()
		{
			return userControl;
		}
	}
}
