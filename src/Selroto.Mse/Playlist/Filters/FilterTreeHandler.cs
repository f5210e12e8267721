/*
 * Base for objects filled from a configuration path: Load makes sure the path exists, then binds
 * the data found there into this object.
 */
namespace Selroto.Mse.Playlist.Filters
{
	using Selroto.Collections;
	using MseClient.Common;
	using MseClient.Model;

	public class FilterTreeHandler : NotifyPropertyChangedBase, ICompletable
	{
		private bool isComplete = false;

		public virtual bool IsComplete
		{
			get { return this.isComplete; }
			set { Set(ref this.isComplete, value); }
		}

		public virtual void Load(string path, MseConnectionModel mse)
		{
			// Ensure that path exists
			mse.EnsurePathExists(path);

			// An empty path skips loading, although EnsurePathExists has already been called with
			// it.
			if (!string.IsNullOrEmpty(path))
			{
				mse.LoadData(this, path, false);
			}
		}
	}
}
