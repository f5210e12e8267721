/*
 * Exposes an IsAcceptedDragOver flag on a content presenter and raises PropertyChanged only when
 * it actually changes, so bindings can track whether a drag is hovering.
 */
namespace Selroto.Mse.Controls.Wpf.Vdcp
{
	using System.ComponentModel;
	using System.Windows.Controls;

	class CompositeEntityPresenter : ContentPresenter, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		bool isAcceptedDragOver;

		public bool IsAcceptedDragOver
		{
			get { return isAcceptedDragOver; }
			set
			{
				if (isAcceptedDragOver == value)
				{
					return;
				}

				isAcceptedDragOver = value;
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("IsAcceptedDragOver"));
				}
			}
		}
	}
}
