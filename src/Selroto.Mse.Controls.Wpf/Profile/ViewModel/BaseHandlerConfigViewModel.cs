using System.Collections.Generic;
using Selroto.Collections;
using Selroto.Mse.Profile;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// What the handler configuration dialogs share: the publishing points the handler can store
    /// its assets on.
    /// </summary>
    public class BaseHandlerConfigViewModel : NotifyPropertyChangedBase
    {
        private PublishingPoint selectedPublishingPoint;
        private IList<PublishingPoint> publishingPoints;
        private string publishingPointsWarningMsg;

        /// <summary>
        /// The chosen publishing point, or null for none.
        /// </summary>
        public PublishingPoint SelectedPublishingPoint
        {
            get { return selectedPublishingPoint; }
            set { Set(ref selectedPublishingPoint, value, "SelectedPublishingPoint"); }
        }

        /// <summary>
        /// The publishing points to choose from; null while none are known.
        /// </summary>
        public IList<PublishingPoint> PublishingPoints
        {
            get { return publishingPoints; }
            set { Set(ref publishingPoints, value, "PublishingPoints"); }
        }

        /// <summary>
        /// Why the publishing points are missing or still loading, shown next to the list.
        /// </summary>
        public string PublishingPointsWarningMsg
        {
            get { return publishingPointsWarningMsg; }
            set { Set(ref publishingPointsWarningMsg, value, "PublishingPointsWarningMsg"); }
        }
    }
}
