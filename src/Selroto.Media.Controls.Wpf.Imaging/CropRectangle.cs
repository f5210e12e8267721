/*
 * relays drags of the template's thumbs as nine events of the control itself. OnApplyTemplate
 * looks up each named Thumb part, Hook adds a handler to that thumb's DragDelta, and the handler
 * passes the drag through Raise with this control as sender. Nothing is moved or resized here:
 * subscribers decide what each drag does to the crop frame. Thumbs are hooked only when a template
 * is applied, so no event fires before that.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Selroto.Media.Controls.Wpf.Imaging
{
    /// <summary>
    /// the crop frame on the overlay: a thumb in the middle to move it and one on each corner and
    /// edge to resize it. Each thumb's drag is raised as its own event.
    /// </summary>
    [TemplatePart(Name = "PART_Center", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_TopLeft", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_TopCenter", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_TopRight", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_CenterRight", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_BottomRight", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_CenterBottom", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_BottomLeft", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_CenterLeft", Type = typeof(Thumb))]
    public class CropRectangle : Control
    {
        static CropRectangle()
        {
            // makes the control take its default style, keyed by its own type, from the theme
            // dictionary that AssemblyInfo points to; that style supplies the template with the
            // PART_ thumbs.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CropRectangle),
                    new FrameworkPropertyMetadata(typeof(CropRectangle)));
        }

        /// <summary>
        /// each event carries the DragDeltaEventArgs of the thumb that was dragged, unchanged.
        /// </summary>
        public event DragDeltaEventHandler CenterThumbDragged;
        public event DragDeltaEventHandler TopLeftThumbDragged;
        public event DragDeltaEventHandler TopCenterThumbDragged;
        public event DragDeltaEventHandler TopRightThumbDragged;
        public event DragDeltaEventHandler CenterRightThumbDragged;
        public event DragDeltaEventHandler BottomRightThumbDragged;
        public event DragDeltaEventHandler CenterBottomThumbDragged;
        public event DragDeltaEventHandler BottomLeftThumbDragged;
        public event DragDeltaEventHandler CenterLeftThumbDragged;

        /// <summary>
        /// hooks the thumbs of the template; a missing thumb is left out.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // the lambdas read the event field when a drag happens, not when hooked, so handlers
            // added after the template was applied are still called.
            Hook("PART_Center", (s, e) => Raise(CenterThumbDragged, e));
            Hook("PART_TopLeft", (s, e) => Raise(TopLeftThumbDragged, e));
            Hook("PART_TopCenter", (s, e) => Raise(TopCenterThumbDragged, e));
            Hook("PART_TopRight", (s, e) => Raise(TopRightThumbDragged, e));
            Hook("PART_CenterRight", (s, e) => Raise(CenterRightThumbDragged, e));
            Hook("PART_BottomRight", (s, e) => Raise(BottomRightThumbDragged, e));
            Hook("PART_CenterBottom", (s, e) => Raise(CenterBottomThumbDragged, e));
            Hook("PART_BottomLeft", (s, e) => Raise(BottomLeftThumbDragged, e));
            Hook("PART_CenterLeft", (s, e) => Raise(CenterLeftThumbDragged, e));
        }

        private void Hook(string partName, DragDeltaEventHandler handler)
        {
            // a part that is absent or is not a Thumb gives null through the as cast and is
            // skipped.
            var thumb = GetTemplateChild(partName) as Thumb;
            if (thumb != null)
            {
                thumb.DragDelta += handler;
            }
        }

        private void Raise(DragDeltaEventHandler handler, DragDeltaEventArgs e)
        {
            if (handler != null)
            {
                // the sender becomes this control rather than the thumb, so subscribers get the
                // CropRectangle.
                handler(this, e);
            }
        }
    }
}
