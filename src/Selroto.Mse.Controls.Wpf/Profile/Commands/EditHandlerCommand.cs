/*
 * Edits an existing Viz or video handler through the same config dialogs used for creation,
 * prefilled from the handler's view model. After a confirmed dialog, the values are copied back to
 * the model and the publishing point is set or cleared. Video handlers are then reinitialized. For
 * MVCP handlers, outputs bound to that handler's channels are also flagged as reinitializing.
 */
using System.Linq;
using System.Windows;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Mse.Controls.Wpf.Profile.Views;
using Selroto.Mse.Handler;
using Selroto.Mse.Handler.Model;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
	public class EditHandlerCommand : ProfileCommandBase
	{
		public EditHandlerCommand()
		{
			Text = "Edit Handler";
		}

		public override bool CanExecute(object parameter)
		{
			// An MvcpChannelViewModel is also a HandlerViewModel, so it is excluded explicitly.
			// base.CanExecute is consulted only after both type checks pass.
			return parameter is HandlerViewModel && !(parameter is MvcpChannelViewModel) && base.CanExecute(parameter);
		}

		protected override void ExecuteInherentLogic(object parameter)
		{
			if (parameter is HandlerViewModel && !(parameter is MvcpChannelViewModel))
			{
				var handler = parameter as HandlerViewModel;
				if (handler.Model.HandlerModel is VizHandlerModel)
				{
					var config = new VizHandlerConfigViewModel(handler)
						{
							PublishingPoints = ViewModel.PublishingPoints,
							PublishingPointsWarningMsg = ViewModel.PublishingPointsWarningMsg,
						};
					if (ViewModel.PublishingPoints != null)
					{
						// This preselects the point whose Id matches the handler's. If none
						// matches, the dialog opens with no selection. Confirming it that way
						// clears the handler's publishing point through ClearPublishingPoint.
						config.SelectedPublishingPoint = ViewModel.PublishingPoints.FirstOrDefault(point => point.Id == handler.PublishingPointId);
					}
					if(DialogHelper.ShowDialog(new VizHandlerConfig(config)) == true)
					{
						VizHandlerConfigViewModel.WriteBack(config, handler.Model);
						// WriteBack runs first. ClearPublishingPoint then empties Uri and Id only
						// when the dialog left no point selected.
						ClearPublishingPoint(config, handler.Model);
					}
				}
				else if (handler.Model.HandlerModel is VideoHandlerModel)
				{
					var config = new VideoHandlerConfigViewModel(handler as VideoHandlerViewModel)
					{
						PublishingPoints = ViewModel.PublishingPoints,
						PublishingPointsWarningMsg = ViewModel.PublishingPointsWarningMsg,
						MseCapabilities = ViewModel.MseConnection != null ? ViewModel.MseConnection.Capabilities : null
					};
					if (ViewModel.PublishingPoints != null)
					{
						config.SelectedPublishingPoint = ViewModel.PublishingPoints.FirstOrDefault(point => point.Id == handler.PublishingPointId);
					}
					var view = new VideoHandlerConfig(config) { DataContext = config };
					if (handler.Model is MvcpHandler)
					{
						// The MVCP handler is looked up by name in the profile's handler
						// collection. That found instance, not handler.Model, receives the new
						// host, port and publishing point.
						var mvcpHandler = ViewModel.Handlers.FindMvcpHandler((handler.Model as MvcpHandler).Name);
						if (DialogHelper.ShowDialog(view) == true)
						{
							mvcpHandler.Host = config.HostnameWithoutPort;
							mvcpHandler.Port = config.Port;
							SetPublishingPointAndReinitialize(config, mvcpHandler);
							// This runs after ReInitialize has been started. It marks every output
							// whose MVCP channel belongs to a handler with this name.
							SetMvcpOutputsIsReinitializing(mvcpHandler);
						}
					}
					else
					{
						if (DialogHelper.ShowDialog(view) == true)
						{
							// Other video handlers are cast to VizVideoHandler. Dialog values are
							// copied field by field before the publishing point is applied and the
							// handler is reinitialized.
							var handlerToEdit = (VizVideoHandler)handler.Model;
							handlerToEdit.Host = config.HostnameWithoutPort;
							handlerToEdit.Port = config.Port;
							handlerToEdit.ClipChannel = config.ClipChannel;
							handlerToEdit.AlternateClipChannel = config.AlternateClipChannel;
							handlerToEdit.Fullscreen = config.Fullscreen;
							handlerToEdit.FullscreenScene = config.FullscreenScene;
							handlerToEdit.UseTransitions = config.UseTransitions;
							handlerToEdit.FirePropertyChanged("DisplayName");//DisplayName can have been changed (if host name is changed)
							SetPublishingPointAndReinitialize(config, handlerToEdit);
						}
					}
				}
			}
		}

		/// <summary>
		/// The publishing point is written before ReInitialize so that reinitializing uses the new
		/// Uri and Id. When a point is selected, the ClearPublishingPoint call changes nothing.
		/// </summary>
		private void SetPublishingPointAndReinitialize(VideoHandlerConfigViewModel vm, VizAndVideoHandlerBase handler)
		{
			if (vm.SelectedPublishingPoint != null)
			{
				handler.PublishingPointUri = vm.SelectedPublishingPoint.Uri;
				handler.PublishingPointId = vm.SelectedPublishingPoint.Id;
			}
			ClearPublishingPoint(vm, handler);
			handler.ReInitialize();
		}

		/// <summary>
		/// This is to disable the context menu in an output, by binding IsReInitializing.
		/// </summary>
		private void SetMvcpOutputsIsReinitializing(MvcpHandler handler)
		{
			foreach (ProfileViewModel profileViewModel in ViewModel.Profiles)
			{
				foreach (var channelViewModel in profileViewModel.Channels)
				{
					foreach (var outputViewModel in channelViewModel.Outputs)
					{
						// Outputs whose handler is not an MvcpChannel are skipped. Matching uses
						// the owner's name with a case-sensitive Equals, not object identity.
						MvcpChannel channel = outputViewModel.Model.Handler as MvcpChannel;
						if (channel != null)
						{
							if (channel.Owner.Name.Equals(handler.Name))
							{
								outputViewModel.IsReInitializing = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Empty strings, not null, mark a handler as having no publishing point. This is how a
		/// deselected point in the dialog removes the previous one.
		/// </summary>
		private void ClearPublishingPoint(BaseHandlerConfigViewModel vm, VizAndVideoHandlerBase handler)
		{
			if (vm.SelectedPublishingPoint == null)
			{
				handler.PublishingPointUri = string.Empty;
				handler.PublishingPointId = string.Empty;
			}
		}
	}
}
