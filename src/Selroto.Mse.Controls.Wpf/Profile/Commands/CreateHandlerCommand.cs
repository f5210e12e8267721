/*
 * Adds a new handler to the profile view model's handler collection through a dialog. A string
 * parameter picks the path: "viz" for a Viz handler, "video" for a video handler, and anything
 * else does nothing. Each path fills a config view model with the shared publishing points and
 * shows the matching config dialog. Only when the dialog returns true is a handler created and
 * given the dialog's values.
 */
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Mse.Controls.Wpf.Profile.Views;
using Selroto.Mse.Handler;
using VideoHandlerConfig = Selroto.Mse.Controls.Wpf.Profile.Views.VideoHandlerConfig;
using Selroto.Mse.Handler.Model;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
	public class CreateHandlerCommand : ProfileCommandBase
	{
		public CreateHandlerCommand()
		{
			this.Text = "Add Handler";
		}

		protected override void ExecuteInherentLogic(object parameter)
		{
			// Non-string parameters are ignored. string.Equals is ordinal and case-sensitive, so
			// "Viz" or "VIDEO" matches neither branch.
			if (parameter is string)
			{
				var handlerType = parameter as string;
				if (handlerType.Equals("viz"))
				{
					var vizHandlerConfigViewModel = new VizHandlerConfigViewModel
					{
						PublishingPoints = this.ViewModel.PublishingPoints,
						PublishingPointsWarningMsg = this.ViewModel.PublishingPointsWarningMsg
					};
					var viewResult = DialogHelper.ShowDialog(new VizHandlerConfig(vizHandlerConfigViewModel));
					// ShowDialog gives a nullable result, and both null and false count as
					// cancelled, so no handler is created.
					if (viewResult != null && (bool)viewResult)
					{
						var handler = this.ViewModel.Handlers.CreateVizHandler();

						// CreateVizHandler can return null; the dialog's values are then
						// discarded.
						if (handler != null)
						{
							// write all changes
							VizHandlerConfigViewModel.WriteBack(vizHandlerConfigViewModel, handler);
						}
					}
				}
				else if (handlerType.Equals("video"))
				{
					// New video handlers start the dialog with clip channel 1 and alternate clip
					// channel 2. Capabilities stay null when there is no MSE connection.
					var config = new VideoHandlerConfigViewModel
					{
							ClipChannel = 1,
							AlternateClipChannel = 2,
							PublishingPoints = this.ViewModel.PublishingPoints,
							PublishingPointsWarningMsg = this.ViewModel.PublishingPointsWarningMsg,
							MseCapabilities = this.ViewModel.MseConnection != null ? this.ViewModel.MseConnection.Capabilities : null
					};
					var viewResult = DialogHelper.ShowDialog(new VideoHandlerConfig(config));
					if (viewResult != null && (bool)viewResult)
					{
						VideoHandler createdVideoHandler = null;
						// The device type chosen in the dialog selects the factory. A type not
						// listed here leaves createdVideoHandler null, so nothing below is
						// written.
						switch (config.VideoType)
						{
							case VideoDeviceType.VizVideo:
								createdVideoHandler = this.ViewModel.Handlers.CreateVideoHandler();
								if (createdVideoHandler != null)
								{
									createdVideoHandler.Fullscreen = config.Fullscreen;
									createdVideoHandler.ClipChannel = config.ClipChannel;
									createdVideoHandler.AlternateClipChannel = config.AlternateClipChannel;
									createdVideoHandler.FullscreenScene = config.FullscreenScene;
									createdVideoHandler.UseTransitions = config.UseTransitions;
								}
								break;
							// This case matches VizVideo except that Plugin is set to the literal
							// string "null".
							case VideoDeviceType.DummyServer:
								createdVideoHandler = this.ViewModel.Handlers.CreateVideoHandler();
								if (createdVideoHandler != null)
								{
									createdVideoHandler.Fullscreen = config.Fullscreen;
									createdVideoHandler.ClipChannel = config.ClipChannel;
									createdVideoHandler.AlternateClipChannel = config.AlternateClipChannel;
									createdVideoHandler.FullscreenScene = config.FullscreenScene;
									createdVideoHandler.UseTransitions = config.UseTransitions;
									createdVideoHandler.Plugin = "null";
								}
								break;
							// MVCP handlers receive only the common host, port and publishing
							// point settings below. Clip channels, fullscreen and transitions are
							// not copied.
							case VideoDeviceType.MvcpServer:
								createdVideoHandler = this.ViewModel.Handlers.CreateMvcpHandler();
								break;
						}
						if (createdVideoHandler != null)
						{
							createdVideoHandler.Host = config.HostnameWithoutPort;
							createdVideoHandler.Port = config.Port;
							// With no point selected, the handler keeps whatever publishing point
							// the factory gave it.
							if (config.SelectedPublishingPoint != null)
							{
								createdVideoHandler.PublishingPointUri = config.SelectedPublishingPoint.Uri;
								createdVideoHandler.PublishingPointId = config.SelectedPublishingPoint.Id;
							}
							// Setting Enabled to false and then true ensures a false-to-true
							// change happens after host, port and publishing point are set, even
							// if the factory returned an already enabled handler.
							createdVideoHandler.HandlerModel.Enabled = false;
							createdVideoHandler.HandlerModel.Enabled = true;
						}
					}
				}
			}
		}
	}
}
