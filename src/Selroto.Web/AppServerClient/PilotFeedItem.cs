using System;
using System.ServiceModel.Syndication;

namespace Selroto.Web.AppServerClient
{
    /// <summary>
    /// Data transfer object for loading an element in the list of elements from an atom feed loaded from the server. 
    /// This is the only way to get hold of a <see cref="Guid"/> instance Id since it will only exist from 
    /// the time the element is saved to the server. The format of the Id is unspecified by the protocol and 
    /// generally is rather an uri that contains GUID in it.
    /// We also use the opportunity to set the useful links into the strongly typed uri properties. 
    /// </summary>
    public class PilotFeedItem
    {
        /// <summary>
        /// All properties are filled from the item once, in the constructor.
        /// </summary>
        public PilotFeedItem(SyndicationItem item)
	    {
            LoadData(item);
	    }

        #region Properties

        /// <summary>
        /// Gets or sets the name of the template that was used when the scene that is described in the feed item was created.
        /// </summary>
        public string TemplateName { get; set; }

        /// <summary>
        /// Gets or sets the summary text of the feed item.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Gets or sets the edit uri.
        /// </summary>
        public Uri EditUri { get; set; }

        /// <summary>
        /// Gets or sets the model uri.
        /// </summary>
        public Uri ModelUri { get; set; }

        /// <summary>
        /// Gets or sets the uri for fetching update scripts corresponding to the exposed entities in the <see cref="ModelUri"/>.
        /// </summary>
        public Uri UpdateScriptUri { get; set; }

        /// <summary>
        /// Gets or sets the thumbnail uri.
        /// </summary>
        public Uri ThumbnailUri { get; set; }

        /// <summary>
        /// Gets or sets the payload uri.
        /// </summary>
        public Uri PayloadUri { get; set; }

        /// <summary>
        /// Gets or sets the id of the feed item.
        /// </summary>
        public string FeedId { get; set; }

        #endregion

        private void LoadData(SyndicationItem item)
        {
            FeedId = item.Id;

            if(item.Title != null)
            {
                TemplateName = item.Title.Text;
            }

            if(item.Summary != null)
            {
                Summary = item.Summary.Text;
            }

            // A link with an unknown relationship type is ignored. When a type repeats, the last
            // link of that type wins.
            foreach(var link in item.Links)
            {
                switch(link.RelationshipType)
                {
                    case "edit":
                        EditUri = link.Uri;
                        break;
                    case "model":
                        ModelUri = link.Uri;
                        break;
                    case "updatescript":
                        UpdateScriptUri = link.Uri;
                        break;
                    case "thumb":
                        ThumbnailUri = link.Uri;
                        break;
                    case "payload":
                        PayloadUri = link.Uri;
                        break;
                }
            }
        }
    }
}
