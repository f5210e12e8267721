using System;
using System.Collections.Generic;
using System.Linq;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Feeds.Models;

namespace Selroto.Browsing.Feeds.GraphicHub
{
    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// Graphic Hub root folder needs to find the actual root folder on the remote location.
    /// </summary>
    public class VizGhRootFeedFolder : VizGhFeedFolder
    {
        public VizGhRootFeedFolder(string filterTerm, FeedFolderMetaData metaData = null) : base(filterTerm, metaData)
        {

        }

        /// <summary>
        /// Try to find the root remote folder.
        /// </summary>
        public override ICollection<IEntry> Refresh(IRefreshContext context)
        {
            // Only the first folder entry counts as root; other entries are ignored.
            var rootFolder = base.Refresh(context).OfType<VizGhFeedFolder>().FirstOrDefault();
            if (rootFolder == null)
            {
                throw new NullReferenceException(string.Format("No Viz Graphic Hub root folder could be found in the feed at: {0}", context.Path));
            }

            Title = rootFolder.Title;
            // Rewrites the shared context path so the nested refresh reads the root folder's
            // location; the caller sees the changed path afterwards.
            context.Path = rootFolder.Path;           
            return rootFolder.Refresh(context);
        }

    }
}
