/*
 * Hosts popup content inside a template with four pointer parts and moves the pointer that faces
 * the placement target. The two Build…Placement methods compute popup offsets in device pixels for
 * a custom placement callback. RepositionPoint then measures screen positions, picks a side and
 * slides the matching pointer along the popup edge. All three methods read the parts and DPI scale
 * gathered in OnApplyTemplate, so a template must have been applied first. OnTemplateChanged drops
 * those parts until the next OnApplyTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Selroto.UI.Styles;

namespace Selroto.UI.Controls
{
    internal class PointyPopupRoot : ContentControl
    {
        /// <summary>
        /// Minimum gap, in DIPs, kept between the moved pointer and the side pointers' extent when
        /// its position is clamped.
        /// </summary>
        private const double MinMargin = 3;

        /// <summary>
        /// Device pixels per DIP on each axis, read from the composition target; for example 1.5 at
        /// 144 DPI, and 1.0 until a presentation source exists.
        /// </summary>
        private double dpiXScale = 1.0, dpiYScale = 1.0;
        private FrameworkElement root;
        /// <summary>
        /// Indexed by PointyPopupPosition; each handle's RenderTransform is the TranslateTransform
        /// at the same index.
        /// </summary>
        private UIElement[] pointHandles = new UIElement[4];
        private TranslateTransform[] pointTransforms = new TranslateTransform[4];

        /// <summary>
        /// The values double as indices into pointHandles and pointTransforms, and Right + 1 is the
        /// array length used by the loops.
        /// </summary>
        private enum PointyPopupPosition
        {
            Top = 0,
            Bottom = 1,
            Left = 2,
            Right = 3,
        }

        static PointyPopupRoot()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PointyPopupRoot), new FrameworkPropertyMetadata(typeof(PointyPopupRoot)));
        }
        
        public void RepositionPoint(PopupPrimaryAxis axis, UIElement placementTarget, Size targetSize, Point popupPoint)
        {
            // Falls back to this control when Parent is not a Visual, so a popup point with no
            // target can still be resolved to screen coordinates.
            Visual popupRoot = Parent as Visual ?? this;
            Point ptRoot = root.PointToScreen(new Point(0, 0));
            Point ptTarget = placementTarget != null
                ? placementTarget.PointToScreen(popupPoint)
                : popupRoot.PointToScreen(popupPoint);

            switch (axis)
            {
                case PopupPrimaryAxis.None:
                    // With no primary axis given, a target whose screen Y lies strictly inside the
                    // root's vertical span sits beside the popup, so a side pointer is used;
                    // otherwise a top or bottom pointer is used.
                    if (ptRoot.Y < ptTarget.Y && ptTarget.Y < ptRoot.Y + root.RenderSize.Height)
                        axis = PopupPrimaryAxis.Horizontal;
                    else
                        axis = PopupPrimaryAxis.Vertical;
                    break;
            }

			int handleIndex = -1;
			double newX = 0, newY = 0;
			if (axis == PopupPrimaryAxis.Vertical)
			{
				// Screen points are in device pixels, hence the division by the scale. For
				// example, a target 150 px right of the root with width 40 at scale 1.5 gives (150
				// + 20) / 1.5 ≈ 113.3, and a 16-wide pointer then moves to 105.3 so its centre
				// lines up.
				newX = (ptTarget.X - ptRoot.X + targetSize.Width * 0.5) / dpiXScale;
				// A root at or below the target's Y puts the pointer on the top edge.
				if (ptRoot.Y >= ptTarget.Y)
				{
					handleIndex = (int)PointyPopupPosition.Top;
					newX -= pointHandles[handleIndex].RenderSize.Width * 0.5;
				}
				else
				{
					handleIndex = (int)PointyPopupPosition.Bottom;
					newX -= pointHandles[handleIndex].RenderSize.Width * 0.5;
				}
				double leftWidth = pointHandles[(int)PointyPopupPosition.Left].RenderSize.Width;
				double rightWidth = pointHandles[(int)PointyPopupPosition.Right].RenderSize.Width;
				// Keeps the pointer on the root edge, MinMargin clear of the side pointers at both
				// ends. With side widths of 10 and a root width of 200, the allowed range is 13 to
				// 200 - 10 - 16 - 3 = 171.
				newX = Math.Min(
				    Math.Max(newX, leftWidth + MinMargin),
				    root.RenderSize.Width - rightWidth - pointHandles[handleIndex].RenderSize.Width - MinMargin);
			}
			else
			{
				// Same computation on the vertical axis, centring the side pointer on the target's
				// middle.
				newY = (ptTarget.Y - ptRoot.Y + targetSize.Height * 0.5) / dpiYScale;
				if (ptRoot.X >= ptTarget.X)
				{
					handleIndex = (int)PointyPopupPosition.Left;
					newY -= pointHandles[handleIndex].RenderSize.Height * 0.5;
				}
				else
				{
					handleIndex = (int)PointyPopupPosition.Right;
					newY -= pointHandles[handleIndex].RenderSize.Height * 0.5;
				}
				double upHeight = pointHandles[(int)PointyPopupPosition.Left].RenderSize.Height;
				double downHeight = pointHandles[(int)PointyPopupPosition.Right].RenderSize.Height;
				newY = Math.Min(
				    Math.Max(newY, upHeight + MinMargin),
				    root.RenderSize.Height - downHeight - pointHandles[handleIndex].RenderSize.Height - MinMargin);
			}
			// Hidden rather than Collapsed keeps every pointer in layout, so its RenderSize stays
			// usable for the next placement. Only the chosen pointer gets the new offset; the
			// others keep their last translation.
			for (int i = 0; i < (int)PointyPopupPosition.Right + 1; ++i)
			{
				pointHandles[i].Visibility = (i == handleIndex) ? Visibility.Visible : Visibility.Hidden;
				if (i == handleIndex)
				{
					pointTransforms[i].X = newX;
					pointTransforms[i].Y = newY;
				}
			}
        }

        /// <summary>
        /// Places the popup to the left of the target, or to the right when right is set, centred
        /// vertically, with the offset in device pixels for a CustomPopupPlacement.
        /// </summary>
        public CustomPopupPlacement BuildHorizontalPlacement(Size popupSize, Size targetSize, Point offset, 
            VerticalAlignment pointerAlignment, double pointerDistance, bool right)
        {
            double popupOffsetX = 0;
            PointyPopupPosition handlePosition = PointyPopupPosition.Left;
            if (right)
            {
                popupOffsetX = targetSize.Width;
                handlePosition = PointyPopupPosition.Right;
            }
            else
                popupOffsetX = -popupSize.Width;

            double popupOffsetY = (targetSize.Height - popupSize.Height) * 0.5;
            // The larger of pointerDistance and the pointer's height, negated and scaled, serves
            // as a lower bound on the vertical offset.
            double thickness = Math.Max(pointerDistance, pointHandles[(int)handlePosition].RenderSize.Height);
            thickness = -1 * thickness * dpiYScale;
            switch (pointerAlignment)
            {
                // Top alignment limits how far a tall popup rises above the target. With target
                // height 20, popup height 200 and thickness -10 at scale 1, the offset -90 becomes
                // -10.
                case VerticalAlignment.Top:
                    if (popupOffsetY < thickness)
                        popupOffsetY = thickness;
                    break;

                case VerticalAlignment.Bottom:
                    double newPopupOffsetY = 2 * popupOffsetY - thickness;
                    if (popupOffsetY < thickness)
                        popupOffsetY = newPopupOffsetY;
                    break;
            }
            // Offset and Margin are in DIPs, so they are scaled to device pixels before being
            // added, with the margin subtracted.
            popupOffsetX += dpiXScale * (offset.X - Margin.Left);
            popupOffsetY += dpiYScale * (offset.Y - Margin.Top);
            return new CustomPopupPlacement(new Point(popupOffsetX, popupOffsetY), PopupPrimaryAxis.Horizontal);
        }

        /// <summary>
        /// Mirror of BuildHorizontalPlacement for popups above or below the target, using pointer
        /// widths and the X scale.
        /// </summary>
        public CustomPopupPlacement BuildVerticalPlacement(Size popupSize, Size targetSize, Point offset, 
            HorizontalAlignment pointerAlignment, double pointerDistance, bool bottom)
        {
            double popupOffsetY = 0;
            PointyPopupPosition handlePosition = PointyPopupPosition.Top;
            if (bottom)
            {
                popupOffsetY = targetSize.Height;
                handlePosition = PointyPopupPosition.Bottom;
            }
            else
                popupOffsetY = -popupSize.Height;

            double popupOffsetX = (targetSize.Width - popupSize.Width) * 0.5;
            double thickness = Math.Max(pointerDistance, pointHandles[(int)handlePosition].RenderSize.Width);
            thickness = -1 * thickness * dpiXScale;
            switch (pointerAlignment)
            {
                case HorizontalAlignment.Left:
                    if (popupOffsetX < thickness)
                        popupOffsetX = thickness;
                    break;

                case HorizontalAlignment.Right:
                    double newPopupOffsetX = 2 * popupOffsetX - thickness;
                    if (popupOffsetX < thickness)
                        popupOffsetX = newPopupOffsetX;
                    break;
            }
            popupOffsetX += dpiXScale * (offset.X - Margin.Left);
            popupOffsetY += dpiYScale * (offset.Y - Margin.Top);
            return new CustomPopupPlacement(new Point(popupOffsetX, popupOffsetY), PopupPrimaryAxis.Vertical);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // PresentationSource is null before the control is connected to a window, which leaves
            // the previous scale in place.
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                dpiXScale = source.CompositionTarget.TransformToDevice.M11;
                dpiYScale = source.CompositionTarget.TransformToDevice.M22;
            }
            
            root = UIHelpers.GetTemplatePart<FrameworkElement>(this, "PART_Root", true);
            // needed for size calculation of pointers
            pointHandles[(int)PointyPopupPosition.Top] = UIHelpers.GetTemplatePart<UIElement>(this, "PART_UpPointer", true);
            pointHandles[(int)PointyPopupPosition.Bottom] = UIHelpers.GetTemplatePart<UIElement>(this, "PART_DownPointer", true);
            pointHandles[(int)PointyPopupPosition.Right] = UIHelpers.GetTemplatePart<UIElement>(this, "PART_RightPointer", true);
            pointHandles[(int)PointyPopupPosition.Left] = UIHelpers.GetTemplatePart<UIElement>(this, "PART_LeftPointer", true);
            // Each template application creates a fresh transform per handle, and RepositionPoint
            // later moves that transform.
            for (int i = 0; i < (int)PointyPopupPosition.Right + 1; ++i)
            {
                pointTransforms[i] = new TranslateTransform();
                pointHandles[i].RenderTransform = pointTransforms[i];
            }
        }

        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);
            // Drops the old template's parts so nothing uses them before OnApplyTemplate fetches
            // the new ones; pointTransforms are left here and replaced there.
            root = null;
            for (int i = 0; i < (int)PointyPopupPosition.Right + 1; ++i)
                pointHandles[i] = null;
        }
    }
}
