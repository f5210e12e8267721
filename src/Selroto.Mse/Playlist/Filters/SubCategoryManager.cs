/*
 * Holds a subcategory dictionary filled from child elements by binding, with an IsComplete flag
 * that raises change notification when set.
 */
namespace Selroto.Mse.Playlist.Filters
{
	using MseClient.Common;
	using MseClient.XmlBindings;
	using Selroto.Collections;

	public class SubCategoryManager : NotifyPropertyChangedBase, ICompletable
	{
		private bool isComplete = false;

		public SubCategoryManager()
		{
			SubCategories = new ObservableDictionary<string, string>();
		}

		public virtual bool IsComplete
		{
			get { return this.isComplete; }
			set { Set(ref this.isComplete, value); }
		}

		[BindChildren]
		public ObservableDictionary<string, string> SubCategories { get; set; }
	}
}
