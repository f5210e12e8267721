/*
 * A ListBox whose items are gradient stops, each drawn as a draggable GradientPickerThumb along a
 * horizontal strip. When a thumb's container is prepared, its GradientStop is added to the
 * template's gradient brush, and when the container is cleared the stop is removed, so the brush
 * follows the items. Mouse handlers on the template's container do several jobs: clicking between
 * thumbs adds a stop with an interpolated colour, dragging moves a thumb under mouse capture,
 * dragging it far above or below the strip removes it, and double-clicking marks it for colour
 * editing. Arrow keys nudge the selected thumb, and Delete removes it while more than two stops
 * remain. The item hooks and mouse handlers read the gradient and container fields that
 * OnApplyTemplate fills in.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Selroto.UI.Styles;

namespace Selroto.UI.Controls
{
    /// <summary>
    /// The template supplies the brush that renders the stops and the element whose width turns
    /// mouse X into a 0–1 stop offset.
    /// </summary>
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(GradientPickerThumb))]
    [TemplatePart(Name = "PART_GradientDetail", Type = typeof(LinearGradientBrush))]
    [TemplatePart(Name = "PART_Container", Type = typeof(FrameworkElement))]
    public class GradientPicker : ListBox
    {
        /// <summary>
        /// Shares ColorPicker's alpha property; the coerce callback maps SupportNoColor to
        /// NoAlphaSupport, and the change callback re-adjusts every realized thumb's colour.
        /// </summary>
        public static readonly DependencyProperty AlphaModeProperty =
            ColorPicker.AlphaModeProperty.AddOwner(typeof(GradientPicker),
                new FrameworkPropertyMetadata(AlphaSupportMode.NoAlphaSupport,
                    AlphaModeChanged, AlphaModeCoerce));

        /// <summary>
        /// Vertical distance in pixels outside the container within which a dragged thumb still
        /// counts as on the strip; beyond it the drag removes the stop.
        /// </summary>
        private const double MARGIN = 15;

        /// <summary>
        /// Gap between the grabbed thumb's location and the click location, so the thumb keeps its
        /// offset from the pointer during a drag. Example: thumb at 0.40 clicked at 0.42 gives
        /// -0.02, and moving the pointer to 0.50 puts the thumb at 0.48.
        /// </summary>
        private double activeOffset;
        private GradientPickerThumb activeThumb;
        private FrameworkElement container;
        private LinearGradientBrush gradient;
        private Point mouseClickPoint;
        /// <summary>
        /// Set by a double-click on a thumb and consumed by the next mouse-up, which then opens
        /// colour selection instead of ending a drag.
        /// </summary>
        private bool pendingColorSelect;

        static GradientPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GradientPicker),
                new FrameworkPropertyMetadata(typeof(GradientPicker)));
        }

        /// <summary>
        ///     Controls how the picker behaves when it comes to the alpha channel
        /// </summary>
        public AlphaSupportMode AlphaMode
        {
            get => (AlphaSupportMode)GetValue(AlphaModeProperty);
            set => SetValue(AlphaModeProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as-casts leave the fields null when a part is missing or has another type.
            gradient = Template.FindName("PART_GradientDetail", this) as LinearGradientBrush;

            container = Template.FindName("PART_Container", this) as FrameworkElement;
            if (container != null)
            {
                // Preview tunnels from the container down to the thumbs, so the container sees the
                // press before any thumb handles it.
                container.PreviewMouseLeftButtonDown += Container_MouseLeftButtonDown;
                container.MouseLeftButtonUp += Container_MouseLeftButtonUp;
                container.MouseMove += Container_MouseMove;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GradientPickerThumb();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is GradientPickerThumb;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var thumb = (GradientPickerThumb)element;
            thumb.ParentContainer = null;
            // Detaching the stop keeps the brush from drawing colours for items that no longer
            // exist.
            gradient.GradientStops.Remove(thumb.GradientStop);

            base.ClearContainerForItemOverride(element, item);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var thumb = (GradientPickerThumb)element;
            gradient.GradientStops.Add(thumb.GradientStop);
            thumb.ParentContainer = container;

            base.PrepareContainerForItemOverride(element, item);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // ItemCollection implements this interface, so the cast holds for any items source.
            var view = (IEditableCollectionViewAddNewItem)Items;

            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                    // Each key press moves the thumb by 0.01, one hundredth of the strip width.
                    if (SelectedItem != null)
                    {
                        ((GradientPickerThumb)ItemContainerGenerator.ContainerFromItem(SelectedItem)).Location +=
                            e.Key == Key.Right ? .01 : -.01;
                    }

                    e.Handled = true;
                    break;

                case Key.Delete:
                    // A gradient needs two ends, so the last two stops cannot be deleted.
                    if (SelectedItem != null && Items.Count > 2)
                    {
                        view.Remove(SelectedItem);
                    }

                    e.Handled = true;
                    break;

                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// Drops the old template's parts and unhooks the old container, so that element no longer
        /// drives this control; OnApplyTemplate hooks up the new one.
        /// </summary>
        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            if (gradient != null)
            {
                gradient = null;
            }

            if (container != null)
            {
                container.PreviewMouseLeftButtonDown -= Container_MouseLeftButtonDown;
                container.MouseLeftButtonUp -= Container_MouseLeftButtonUp;
                container.MouseMove -= Container_MouseMove;
                container = null;
            }

            base.OnTemplateChanged(oldTemplate, newTemplate);
        }

        protected virtual void OnAlphaModeChanged(AlphaSupportMode oldValue, AlphaSupportMode newValue)
        {
            for (var i = 0; i < Items.Count; i++)
            {
                // Items without a generated container return null here and are skipped.
                var thumb = ItemContainerGenerator.ContainerFromIndex(i) as GradientPickerThumb;
                if (thumb != null)
                {
                    thumb.Color = ColorUtilities.AdjustColor(thumb.Color, newValue);
                }
            }
        }

        private static object AlphaModeCoerce(DependencyObject d, object value)
        {
            if ((AlphaSupportMode)value == AlphaSupportMode.SupportNoColor)
            {
                return AlphaSupportMode.NoAlphaSupport;
            }
            return value;
        }

        private static void AlphaModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GradientPicker)d).OnAlphaModeChanged((AlphaSupportMode)e.OldValue, (AlphaSupportMode)e.NewValue);
        }

        /// <summary>
        /// Adds a stop through the editable view when it can create items, which also gives the
        /// caller the generated container; otherwise a bare thumb is added directly. The new thumb
        /// copies from, becomes the active and selected thumb, and only then is the new item
        /// committed.
        /// </summary>
        private GradientPickerThumb AddGradientPoint(GradientPickerThumb from)
        {
            GradientPickerThumb newThumb = null;

            // Try to use editable view (ListCollectionView)
            var view = (IEditableCollectionViewAddNewItem)Items;
            if (view.CanAddNewItem)
            {
                var newItem = view.AddNew();
                newThumb = ItemContainerGenerator.ContainerFromItem(newItem) as GradientPickerThumb;
            }
            else
            {
                // Else create a new GradientPickerThumb manually
                newThumb = new GradientPickerThumb();
                Items.Add(newThumb);
            }

            if (from != null)
            {
                newThumb.Copy(from);
            }

            activeThumb = newThumb;
            activeThumb.IsSelected = true;

            // Try to commit the new item in the editable view (ListCollectionView)
            if (view.CanAddNewItem)
            {
                view.CommitNew();
            }

            return newThumb;
        }

        private void Container_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseClickPoint = e.GetPosition(container);

            // Fraction of the strip width where the click landed, in the same 0–1 range as stop
            // offsets.
            var location = mouseClickPoint.X / container.ActualWidth;

            var hit = VisualTreeHelper.HitTest(container, mouseClickPoint);
            if (hit == null)
            {
                return;
            }

            // If clicked on existing thumb
            activeThumb = UIHelpers.FindVisualAncestor<GradientPickerThumb>(hit.VisualHit, true);
            // A double-click on a thumb only sets the pending flag; the colour editor opens on
            // mouse-up.
            if (e.ClickCount >= 2 && activeThumb != null)
            {
                pendingColorSelect = true;
                e.Handled = true;
                return;
            }

            // If clicked in middle of thumbs, add new point
            if (activeThumb == null && gradient.GradientStops.Count >= 2)
            {
                // Finds the nearest stops at or left and at or right of the click. With stops at
                // 0.2 red and 0.8 blue and a click at 0.5, lowPos is 0.2 and highPos is 0.8, so p
                // = 0.3 / 0.6 = 0.5. A click at 0.1 leaves lowPos at 0 with the first stop's
                // colour, so red is mixed with itself.
                var stops = gradient.GradientStops.OrderBy(a => a.Offset);
                var lowColor = stops.First().Color;
                var highColor = stops.Last().Color;
                double lowPos = 0, highPos = 1;

                foreach (var stop in stops)
                {
                    if (stop.Offset <= location && stop.Offset >= lowPos)
                    {
                        lowPos = stop.Offset;
                        lowColor = stop.Color;
                    }

                    if (stop.Offset >= location && stop.Offset <= highPos)
                    {
                        highPos = stop.Offset;
                        highColor = stop.Color;
                    }
                }

                var p = (location - lowPos) / (highPos - lowPos);
                var thumb = AddGradientPoint(null);
                thumb.Location = location;
                thumb.Color = ColorUtilities.Mix(lowColor, highColor, p);
                activeThumb = thumb;
            }

            if (activeThumb != null)
            {
                // Dragging starts from here for both a grabbed existing thumb and a newly added
                // one.
                activeOffset = activeThumb.Location - location;
                activeThumb.IsSelected = true;
                activeThumb.IsSelectingColor = false;
                activeThumb.Focus();
                // Capture keeps move and up events coming when the pointer leaves the strip, which
                // the drag-off removal needs.
                container.CaptureMouse();
                e.Handled = true;
            }
        }

        private void Container_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (pendingColorSelect)
            {
                // Turns on colour selection for this thumb and turns it off on every other
                // realized thumb.
                SetIsSelectingColorForSingleThumb(activeThumb);
                container.ReleaseMouseCapture();
                pendingColorSelect = false;
                e.Handled = true;
            }
            else
            {
                if (container.IsMouseCaptured)
                {
                    // Releasing capture ends the drag; move events stop acting once capture is
                    // gone.
                    activeThumb.IsDragging = false;
                    container.ReleaseMouseCapture();
                    e.Handled = true;
                }
            }
        }

        private void Container_MouseMove(object sender, MouseEventArgs e)
        {
            //Check if mouse is on container, used to remove points
            var onContainer = false;

            if (activeThumb == null || !container.IsMouseCaptured)
            {
                return;
            }

            var mouseMovePoint = e.GetPosition(container);
            // With a container 20 pixels high, Y from -15 through 35 counts as on the strip.
            onContainer = mouseMovePoint.Y >= -MARGIN && mouseMovePoint.Y <= container.ActualHeight + MARGIN;

            // An index of -1 means the thumb was removed earlier in this drag. Dragging back onto
            // the strip re-adds a copy, and AddGradientPoint makes that copy the active thumb, so
            // the next line moves the copy.
            var index = ItemContainerGenerator.IndexFromContainer(activeThumb);
            if (!onContainer && index != -1 && Items.Count > 2)
            {
                RemoveGradientPoint(activeThumb);
            }
            else if (onContainer && index == -1)
            {
                AddGradientPoint(activeThumb);
            }

            activeThumb.Location = mouseMovePoint.X / container.ActualWidth + activeOffset;
            activeThumb.IsDragging = true;
            // Forces mouse-over state to update, since the thumb has moved under a still pointer.
            Mouse.Synchronize();
            e.Handled = true;
        }

        private void RemoveGradientPoint(GradientPickerThumb thumb)
        {
            var view = (IEditableCollectionViewAddNewItem)Items;
            if (view.CanRemove)
            {
                // The view removes items, not containers, so the thumb is mapped back to its item
                // first.
                view.Remove(ItemContainerGenerator.ItemFromContainer(thumb));
            }
            else
            {
                Items.Remove(thumb);
            }
        }

        private void SetIsSelectingColorForSingleThumb(GradientPickerThumb targetThumb)
        {
            targetThumb.IsSelectingColor = true;
            foreach (var item in Items)
            {
                var thumb = ItemContainerGenerator.ContainerFromItem(item) as GradientPickerThumb;
                if (thumb != targetThumb && thumb != null)
                {
                    thumb.IsSelectingColor = false;
                }
            }
        }
    }
}
