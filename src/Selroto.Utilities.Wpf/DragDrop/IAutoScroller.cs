using System.Windows;
using System.Windows.Controls;

namespace Selroto.Utilities.Wpf.DragDrop
{
	/// <summary>
	/// Scrolls an items control while something is dragged near its edges, so entries out of
	/// view can be reached as drop targets.
	/// </summary>
	public interface IAutoScroller
	{
		/// <summary>
		/// Called on every drag over with the pointer position relative to the control.
		/// </summary>
		void AutoScroll(ItemsControl itemsControl, Point position);
	}
}
