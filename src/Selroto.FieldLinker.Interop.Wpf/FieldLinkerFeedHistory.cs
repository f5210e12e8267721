/*
 * Keeps a bounded, duplicate-free list of feed URI strings ordered oldest to newest, which can be
 * seeded from feeds loaded through the MSE connection, and hands the list back newest first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Selroto.Mse.Config.Model;
using Selroto.Mse.MseClient;
using Selroto.Vdf.Modeling;

namespace Selroto.FieldLinker.Interop.Wpf
{
	public class FieldLinkerFeedHistory
	{
		private readonly MseConnection mseConnection;

		public FieldLinkerFeedHistory(MseConnection mseConnection, int maxHistory)
		{
			this.mseConnection = mseConnection;
			MaxHistory = maxHistory;
		}

		internal int MaxHistory { private get; set; }

		private ObservableCollection<FeedModel> feedModels;
		/// <summary>
		/// Created empty on first access, so URIs can be added before SetSettingsRootPath or
		/// without ever calling it.
		/// </summary>
		private ObservableCollection<FeedModel> FeedModels => feedModels ?? (feedModels = new ObservableCollection<FeedModel>());

		public void SetSettingsRootPath(string path)
		{
			var feedsRootModel = new FeedsRootModel();
			mseConnection.Load(feedsRootModel, path, false);
			// Replaces any entries added earlier instead of merging with them.
			feedModels = feedsRootModel.Feeds;
		}

		public void AddFeedFromFieldDef(FieldDef fieldDef)
		{
			if (fieldDef == null || fieldDef.FeedUri == null) return;

			var newFeedUri = fieldDef.FeedUri.ToString();
			AddFeedUriString(newFeedUri);
		}

		public void AddFeedUriString(string newFeedUri)
		{
			if (FeedModels.All(f => f.UriString != newFeedUri))
			{
				FeedModels.Add(new FeedModel() { UriString = newFeedUri });

				// Removes the oldest entries from the front: with MaxHistory 3 and 4 entries, the
				// first entry is taken and removed.
				if (feedModels.Count > MaxHistory)
				{
					foreach (FeedModel fm in feedModels.Take(feedModels.Count - MaxHistory).ToList())
					{
						feedModels.Remove(fm);
					}
				}
			}
			else
			{
				var feedModel = FeedModels.Last(f => f.UriString == newFeedUri);
				// A repeated URI is moved to the end, which marks it as the most recent.
				feedModels.Move(feedModels.IndexOf(feedModel), feedModels.Count - 1);
			}
		}

		public ReadOnlyCollection<string> GetFeedUriStrings()
		{
			return new ReadOnlyCollection<string>(FeedModels.Select(f => f.UriString).Reverse().ToList());
		}
	}
}
