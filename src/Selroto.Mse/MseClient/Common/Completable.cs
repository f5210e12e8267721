/*
 * Holds a completion flag that can only go from false to true, raising PropertyChanged once when
 * it does; any later attempt to reset it throws.
 */
using System.ComponentModel;

namespace Selroto.Mse.MseClient.Common
{
	public sealed class Completable : ICompletable, INotifyPropertyChanged
	{
		private bool isComplete;
		public bool IsComplete
		{
			get
			{
				return this.isComplete;
			}
			set
			{
				// Repeating the current value is a no-op, so setting true twice neither raises the
				// event nor throws.
				if (value == this.isComplete)
				{
					return;
				}
				// Getting here with the flag already true means the caller is setting false.
				if (this.isComplete)
				{
					throw new System.InvalidOperationException("An ICompletable completes once and stays complete forever.");
				}
				this.isComplete = value;
				this.OnPropertyChanged("IsComplete");
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
