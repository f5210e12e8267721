/*
 * Binds the children found under the feeds sub-path into one observable list of feed models.
 */
using System.Collections.ObjectModel;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Config.Model
{
    public class FeedsRootModel : VdomNodeBase
    {
        /// <summary>
        /// The list is created once and has no setter, so anyone holding the list keeps the live
        /// instance.
        /// </summary>
        private readonly ObservableCollection<FeedModel> feeds = new ObservableCollection<FeedModel>();
        [BindChildren(SubPath = "feeds")]
        public ObservableCollection<FeedModel> Feeds { get { return feeds; } }
    }
}
