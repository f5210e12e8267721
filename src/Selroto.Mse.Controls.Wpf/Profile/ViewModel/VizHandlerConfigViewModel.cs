using Selroto.Mse.Handler;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// The values of the Viz handler dialog. They reach the handler only through
    /// <see cref="WriteBack"/>, so a cancelled dialog changes nothing.
    /// </summary>
    public class VizHandlerConfigViewModel : BaseHandlerConfigViewModel
    {
        private string host = string.Empty;

        /// <summary>
        /// A dialog for a new handler.
        /// </summary>
        public VizHandlerConfigViewModel()
        {
        }

        /// <summary>
        /// A dialog seeded from an existing handler.
        /// </summary>
        public VizHandlerConfigViewModel(HandlerViewModel handler)
        {
            host = handler.Model.Host ?? string.Empty;
        }

        /// <summary>
        /// The host of the Viz engine.
        /// </summary>
        public string Host
        {
            get { return host; }
            set { Set(ref host, value, "Host"); }
        }

        /// <summary>
        /// Writes the dialog values to the handler. A publishing point is written only when one is
        /// selected; the fields of a deselected one are left as they are.
        /// </summary>
        public static void WriteBack(VizHandlerConfigViewModel config, VizAndVideoHandlerBase handler)
        {
            handler.Host = config.Host;
            if (config.SelectedPublishingPoint != null)
            {
                handler.PublishingPointUri = config.SelectedPublishingPoint.Uri;
                handler.PublishingPointId = config.SelectedPublishingPoint.Id;
            }
        }
    }
}
