using System.Windows;
using System.Windows.Controls;

namespace Selroto.Utilities.Wpf.DragDrop
{
	/// <summary>
	/// Scrolls when the pointer is within <see cref="EdgeSize"/> of an edge, faster the closer it
	/// gets: at the edge itself one step is <see cref="MaxStep"/> pixels (a whole item when the
	/// control scrolls by items).
	/// </summary>
	public class SmoothAutoScroller : IAutoScroller
	{
		public SmoothAutoScroller()
		{
			EdgeSize = 20;
			MaxStep = 10;
		}

		/// <summary>
		/// Width of the band along each edge that starts scrolling.
		/// </summary>
		public double EdgeSize { get; set; }

		/// <summary>
		/// Pixels scrolled per drag over with the pointer right at the edge.
		/// </summary>
		public double MaxStep { get; set; }

		public void AutoScroll(ItemsControl itemsControl, Point position)
		{
			if (itemsControl == null)
				return;
			ScrollViewer scrollViewer = itemsControl.FindVisualChildBreadthFirstSearch<ScrollViewer>();
			if (scrollViewer == null)
				return;

			// Logical scrolling counts offsets in items, so one step is at most one item.
			double unit = scrollViewer.CanContentScroll ? 1.0 / MaxStep : 1.0;

			double dy = Step(position.Y, itemsControl.ActualHeight);
			if (dy != 0)
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + dy * unit);

			double dx = Step(position.X, itemsControl.ActualWidth);
			if (dx != 0)
				scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + dx * unit);
		}

		/// <summary>
		/// Negative near the start edge, positive near the end edge, zero in between.
		/// </summary>
		double Step(double pos, double size)
		{
			if (size <= 2 * EdgeSize)
				return 0;
			if (pos < EdgeSize)
				return -MaxStep * (EdgeSize - pos) / EdgeSize;
			if (pos > size - EdgeSize)
				return MaxStep * (pos - (size - EdgeSize)) / EdgeSize;
			return 0;
		}
	}
}
