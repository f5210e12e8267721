using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Selroto.Collections.Trees;

namespace Selroto.Utilities.Wpf.DragDrop
{
	/// <summary>
	/// Draws the insertion marker (a data template) over an item container: along its top edge
	/// for AboveEntry, along its bottom edge for BelowEntry and across its middle for InsideEntry.
	/// The marker is indented by the given amount and sees the insertion point as its content.
	/// </summary>
	public class InsertionAdorner : Adorner
	{
		private readonly bool isSeparatorHorizontal;
		private readonly double indent;
		private readonly AdornerLayer adornerLayer;
		private readonly ContentPresenter presenter;

		/// <summary>
		/// Creates the marker and adds it to the adorner layer at once.
		/// </summary>
		/// <param name="isSeparatorHorizontal">True for a marker across the item (a vertical list), false for one beside it.</param>
		public InsertionAdorner(bool isSeparatorHorizontal, Where insertionPoint, UIElement adornedElement,
			DataTemplate template, AdornerLayer adornerLayer, double indent)
			: base(adornedElement)
		{
			this.isSeparatorHorizontal = isSeparatorHorizontal;
			this.indent = indent;
			this.adornerLayer = adornerLayer;
			IsHitTestVisible = false;

			presenter = new ContentPresenter { ContentTemplate = template, Content = insertionPoint };
			AddVisualChild(presenter);
			InsertionPoint = insertionPoint;

			adornerLayer.Add(this);
		}

		/// <summary>
		/// Where the dragged data would go relative to the adorned item.
		/// </summary>
		public Where InsertionPoint
		{
			get { return (Where)presenter.Content; }
			set
			{
				presenter.Content = value;
				InvalidateArrange();
			}
		}

		/// <summary>
		/// Removes the marker from its layer.
		/// </summary>
		public void Detach()
		{
			adornerLayer.Remove(this);
		}

		protected override int VisualChildrenCount
		{
			get { return 1; }
		}

		protected override Visual GetVisualChild(int index)
		{
			return presenter;
		}

		protected override Size MeasureOverride(Size constraint)
		{
			presenter.Measure(constraint);
			return AdornedElement.RenderSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			Size item = AdornedElement.RenderSize;
			Size marker = presenter.DesiredSize;
			Rect rect;
			if (isSeparatorHorizontal)
			{
				double width = System.Math.Max(0, item.Width - indent);
				rect = new Rect(indent, Offset(item.Height, marker.Height), width, marker.Height);
			}
			else
			{
				double height = System.Math.Max(0, item.Height - indent);
				rect = new Rect(Offset(item.Width, marker.Width), indent, marker.Width, height);
			}
			presenter.Arrange(rect);
			return finalSize;
		}

		/// <summary>
		/// The marker's start along the item: centred on the leading edge, the trailing edge or
		/// the middle.
		/// </summary>
		double Offset(double itemSize, double markerSize)
		{
			switch (InsertionPoint)
			{
				case Where.AboveEntry:
					return -markerSize / 2;
				case Where.BelowEntry:
					return itemSize - markerSize / 2;
				default:
					return (itemSize - markerSize) / 2;
			}
		}
	}
}
