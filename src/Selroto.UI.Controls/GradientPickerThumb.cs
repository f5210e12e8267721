using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Selroto.UI.Styles;

namespace Selroto.UI.Controls
{
    /// <summary>
    /// Represents the thumb control for selecting a gradient stop.
    /// </summary>
    [TemplatePart(Name = "PART_ColorPicker", Type = typeof(ColorPicker))]
    [DefaultProperty("SelectedColor")]
    public class GradientPickerThumb : ListBoxItem
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Color), typeof(GradientPickerThumb), new FrameworkPropertyMetadata(default(Color), ColorChanged));
        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register(nameof(IsDragging), typeof(bool), typeof(GradientPickerThumb), new FrameworkPropertyMetadata(false, IsDraggingChanged));
        public static readonly DependencyProperty IsSelectingColorProperty = DependencyProperty.Register(nameof(IsSelectingColor), typeof(bool), typeof(GradientPickerThumb), new FrameworkPropertyMetadata(false, IsSelectingColorChanged));
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register(nameof(Location), typeof(double), typeof(GradientPickerThumb), new FrameworkPropertyMetadata(0.0, LocationChanged, LocationCoerce));

        static GradientPickerThumb()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GradientPickerThumb), new FrameworkPropertyMetadata(typeof(GradientPickerThumb)));
        }

        public GradientPickerThumb()
        {
            AllowDrop = true;

            // Create the gradient stop of the grandient thumb
            gradientStop = new GradientStop(Color, Location);
        }

        /// <summary>
        /// Builds its own gradient stop and takes the color and location of o; the new stop is kept
        /// in step through the change callbacks.
        /// </summary>
        public GradientPickerThumb(GradientPickerThumb o)
        {
            // copy constructor needed for cloning DataTemplates
            gradientStop = new GradientStop(Color, Location);
            // Color is set after the stop exists, because ColorChanged writes into gradientStop.
            Color = o.Color;
            Location = o.Location;
        }

        /// <summary>
        /// Gets or sets the color of the gradient thumb.
        /// </summary>
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Gets gradient stop for the gradient thumb.
        /// </summary>
        public GradientStop GradientStop
        {
            get { return gradientStop; }
        }

        /// <summary>
        /// Gets or sets true if the gradient thumb is being dragged.
        /// </summary>
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }

        /// <summary>
        /// Gets or sets true if the gradient thumb color is being updated.
        /// </summary>
        public bool IsSelectingColor
        {
            get { return (bool)GetValue(IsSelectingColorProperty); }
            set { SetValue(IsSelectingColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the location of the gradient thumb.
        /// </summary>
        public double Location
        {
            get { return (double)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parent container.
        /// </summary>
        internal FrameworkElement ParentContainer { get; set; }

        /// <summary>
        /// Called after the control template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The translate transform is what UpdateLocation moves, so it must be in place before
            // any position is shown.
            RenderTransform = translate;
            // The part is fetched with true as the second argument, which marks PART_ColorPicker
            // as needed by OnIsSelectingColorChanged.
            colorPicker = this.GetTemplatePart<ColorPicker>("PART_ColorPicker", true);
        }

        /// <summary>
        /// Copies the content of a gradient thumb.
        /// </summary>
        /// <param name="o">Gradient thumb to copy.</param>
        public void Copy(GradientPickerThumb o)
        {
            Color = o.Color;
            Location = o.Location;
        }
        #region Event Handeling

        /// <summary>
        /// Called before the MouseDowm event occurs.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Marks the press as handled so it goes no further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Called after OnRenderSizeChanged event occurs.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The pixel offset depends on this thumb's own width, so a resize has to recompute it.
            UpdateLocation();
        }

        /// <summary>
        /// Called after OnTemapleChanged event occurs.
        /// </summary>
        /// <param name="oldTemplate"></param>
        /// <param name="newTemplate"></param>
        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);

            // Drops the old template's picker; OnApplyTemplate finds the new one.
            if (oldTemplate != null && colorPicker != null)
            {
                colorPicker = null;
            }
        }

        /// <summary>
        /// Called before the DragEnter event occurs.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            Color? dragColor = GetDragColor(e.Data);
            if (dragColor != null)
            {
                // Copy is offered only when the source allows it; otherwise the effects it set are
                // left alone.
                if (e.AllowedEffects.HasFlag(DragDropEffects.Copy))
                {
                    e.Effects = DragDropEffects.Copy;
                }

                // Keeps the current color so OnDragLeave can undo the preview if the drop never
                // comes.
                colorBeforePreview = Color;
                // Shows the dragged color as a live preview while the drag hovers.
                Color = dragColor.Value;
                e.Handled = true;
            }
            else
            {
                // Text that does not parse as a color is refused, so no drop cursor is shown.
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
            base.OnDragEnter(e);
        }
        /// <summary>
        /// Called before the DragOver event occurs.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {

            e.Handled = true;

            Color? dragColor = GetDragColor(e.Data);
            if (dragColor != null)
            {
                if (e.AllowedEffects.HasFlag(DragDropEffects.Copy))
                {
                    e.Effects = DragDropEffects.Copy;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            base.OnDragOver(e);
        }

        /// <summary>
        /// Called before the DragLeave event occurs.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            if (GetDragColor(e.Data) != null)
            {
                // Restores the color that was in place before OnDragEnter started the preview.
                Color = colorBeforePreview;
                e.Handled = true;
            }

            base.OnDragLeave(e);
        }

        /// <summary>
        /// Called before the Drop event occurs.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            Color? dragColor = GetDragColor(e.Data);
            if (dragColor != null)
            {
                // Makes the previewed color final; colorBeforePreview is not used again for this
                // drag.
                Color = dragColor.Value;
                e.Handled = true;
            }

            base.OnDrop(e);
        }

        #endregion

        #region Property Change Event Handlers

        /// <summary>
        /// Called when ColorProperty is changed.
        /// </summary>
        private static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GradientPickerThumb)d).OnColorChanged((Color)e.OldValue, (Color)e.NewValue);
        }

        /// <summary>
        /// Called when IsDraggingProperty is changed.
        /// </summary>
        private static void IsDraggingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GradientPickerThumb)d).OnIsDraggingChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Called when IsSelectingColorProperty is changed.
        /// </summary>
        private static void IsSelectingColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GradientPickerThumb)d).OnIsSelectingColorChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Called when LocationProperty is changed.
        /// </summary>
        private static void LocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GradientPickerThumb)d).OnLocationChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Clamps Location to 0..1, but inside that range ignores moves smaller than 0.005 so
        /// dragging does not jitter the stop. Example: old 0.500, new 0.503 stays 0.500; new 0.506
        /// becomes 0.506. A request of exactly 0 or 1, or beyond, is always applied so the thumb
        /// can still reach either end.
        /// </summary>
        private static object LocationCoerce(DependencyObject d, object value)
        {
            double oldValue = ((GradientPickerThumb)d).Location;
            double newValue = (double)value;
            // Values outside 0..1 are pinned to the nearest end, so -0.2 gives 0 and 1.7 gives 1.
            double fixedValue = Math.Max(0.0, Math.Min(newValue, 1.0));
            if (newValue > 0 && newValue < 1 && Math.Abs(fixedValue - oldValue) < 0.005)
            {
                return oldValue;
            }

            return fixedValue;
        }
        #endregion Property Change Event Handlers

        /// <summary>
        /// Performs additional actions when the ColorPropertyChanged event is called.
        /// </summary>
        private void OnColorChanged(Color oldValue, Color newValue)
        {
            // Keeps the shared gradient stop's color matching the thumb.
            gradientStop.Color = newValue;
        }

        /// <summary>
        /// Performs additional actions when the IsDraggingPropertyChanged event is called.
        /// </summary>
        private void OnIsDraggingChanged(bool oldValue, bool newValue)
        {

        }

        /// <summary>
        /// Performs additional actions when the IsSelectingColorPropertyChanged event is called.
        /// </summary>
        private void OnIsSelectingColorChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                // Starts the color picker from the thumb's current color whenever color selection
                // begins.
                colorPicker.SelectedColor = Color;
            }
        }

        /// <summary>
        /// Performs additional actions when the LocationPropertyChanged event is called.
        /// </summary>
        private void OnLocationChanged(double oldValue, double newValue)
        {
            // Keeps the gradient stop's offset matching the clamped Location.
            gradientStop.Offset = newValue;
            UpdateLocation();
        }

        /// <summary>
        /// Updates the location of the gradient thumb based on the dependency property Location.
        /// </summary>
        private void UpdateLocation()
        {
            // Without a parent strip there is no width to scale by; the position is applied later,
            // when the render size changes.
            if (ParentContainer == null)
            {
                return;
            }

            double location = Math.Max(0.0, Math.Min(Location, 1.0));
            // Centers the thumb over its stop: with a 200 wide strip, Location 0.25 and a 10 wide
            // thumb, X = 200 * 0.25 - 5 = 45.
            translate.X = ParentContainer.ActualWidth * location - 0.5 * ActualWidth;
        }

        /// <summary>
        /// Returns null for any data that is not text or does not parse as a color, since any
        /// exception is swallowed here. The alpha channel is removed from parsed colors.
        /// </summary>
        private Color? GetDragColor(IDataObject data)
        {
            try
            {
                if (data.GetData(typeof(string)) is string colorStr)
                {
                    Color color = (Color)ColorConverter.ConvertFromString(colorStr);
                    return ColorUtilities.AdjustColor(color, AlphaSupportMode.NoAlphaSupport);
                }
            }
            catch
            { }

            return null;
        }



        private readonly TranslateTransform translate = new TranslateTransform();
        private readonly GradientStop gradientStop;
        private ColorPicker colorPicker;
        private Color colorBeforePreview = new Color();
    }
}
