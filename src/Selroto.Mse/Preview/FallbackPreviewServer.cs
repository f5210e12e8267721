/*
 * Loads the preview server configuration at /config/preview_server into a PreviewServerModel and
 * exposes its host and settings. Model property changes are forwarded, with "Host" renamed to
 * "PreviewServerHost" to match this class's property.
 */
using System.ComponentModel;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.Preview.Model;

namespace Selroto.Mse.Preview
{
	public class FallbackPreviewServer : NotifyPropertyChangedBase
	{
		private PreviewServerModel previewServerModel;

		public FallbackPreviewServer(MseConnection mse)
		{
			PreviewServerModel = new PreviewServerModel();
			// Runs before Load so the path exists by the time it is read.
			mse.EnsurePathExists("/config/preview_server");
			mse.Load(PreviewServerModel, "/config/preview_server", false);
		}

		public string PreviewServerHost
		{
			get { return PreviewServerModel.Host; }
			set
			{
				PreviewServerModel.Host = value;
			}
		}

		public ObservableDictionary<string, string> PreviewServerSettings
		{
			get { return PreviewServerModel.Settings; }
		}

		public PreviewServerModel PreviewServerModel
		{
			get { return previewServerModel; }
			set
			{
				// Unhooks the old model before the swap, so a replaced model no longer raises
				// changes through this object.
				if (previewServerModel != null)
				{
					PreviewServerModel.PropertyChanged -= PreviewServerModelPropertyChanged;
				}
				previewServerModel = value;
				if (previewServerModel != null)
				{
					PreviewServerModel.PropertyChanged += PreviewServerModelPropertyChanged;
				}
			}
		}


		private void PreviewServerModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Host":
					FirePropertyChanged("PreviewServerHost");
					break;
				default:
					FirePropertyChanged(e.PropertyName);
					break;
			}
		}
	}
}
